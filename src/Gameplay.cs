/*
 * Runs a 4×4 sliding-number game in which cells hold exponents and pointer swipes are queued as
 * directions. MoveDir reorients the board so every direction becomes a slide along the first
 * index, merges each line with ChopLine, and reports for each old cell where its tile went. OnMove
 * turns that movement map into tweens, score and an undo entry. Update then waits out the tweens,
 * spawns a tile, checks for the end and has RefreshBoard recreate every pooled tile from the value
 * map. Undo, magic and cleaner tools spend counts kept in the player profile and refill by two
 * from rewarded videos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using Facebook.Unity;

public class Gameplay : MonoBehaviour
{
	static Gameplay s_instance = null;

	/// <summary>
	/// Finds the scene's Gameplay component on first access and caches it for later calls.
	/// </summary>
	public static Gameplay Instance
	{
		get
		{
			if(s_instance == null )
			{
				s_instance = FindObjectOfType<Gameplay>();
			}

			return s_instance;
		}
	}

	[SerializeField]
	Canvas m_mainCanvas;
	[SerializeField]
	GameObjectPool m_tileNumberPools;
	[SerializeField]
	TextMeshProUGUI m_scoreText, m_bestscoreText;
	[SerializeField]
	Button m_buttonUndo, m_buttonReplay, m_buttonHome;
	[SerializeField]
	TextMeshProUGUI m_textTime;

	[SerializeField]
	Image imageEndgame;
	[SerializeField]
	Sprite spriteVictory, spriteGameover;

	float m_currentTime;

	[SerializeField]
	GameBoard2 m_gameBoard;
	
	ResultScene m_resultScene;
	WinPopup m_winPopup;

	int m_boardSize;
	/// <summary>
	/// Cell exponents: -1 marks an empty cell and v stands for a tile of face value 2^v, so 1 is a
	/// 2 and 11 is 2048.
	/// </summary>
	int[,] m_mapValue;
	/// <summary>
	/// Per-cell flags set when a cell merges or receives a new tile; RefreshBoard plays the pulse
	/// or pop-in animation for them and clears each flag as it uses it.
	/// </summary>
	bool[,] m_signalMergeMap,
		m_signalNewMap;

	/// <summary>
	/// Tile visuals indexed like m_mapValue; OnMove reads them to tween the existing tiles before
	/// RefreshBoard replaces them.
	/// </summary>
	TileNumber[,] m_mapTiles;
	/// <summary>
	/// Starts at -100 so the Score = 0 in StartGame differs from the stored value and writes the
	/// score text.
	/// </summary>
	int m_score = -100,
		m_currentMaxValue = -1;

	int Score
	{
		get
		{
			return m_score;
		}
		// The text changes only when the value changes, but the stored high score is checked on
		// every assignment, so any score above it is saved as the best for the last playing mode.
		set
		{
			if(m_score != value)
			{
				m_score = value;
				m_scoreText.text = m_score.ToString();
			}

			if(m_score > LocalPlayerProfile.Instance.gameData.lastPlayingHighScore)
			{
				LocalPlayerProfile.Instance.UpdateBestScore(LocalPlayerProfile.Instance.gameData.lastPlayingMode, m_score);
				m_bestscoreText.text = m_score.ToString();
			}
		}
	}

	UndoStack m_undoStack;

	[SerializeField]
	TextMeshProUGUI m_textTutorial;
	const string STRING_TURTORIAL_1 = "Slide down to get 4", 
	STRING_TURTORIAL_2 = "Slide left to get 8",
	STRING_TURTORIAL_3 = "Let play and get 2048";
	[SerializeField]
	RectTransform m_handPoint;
	int m_tutorialStep;

	[SerializeField]
	PopupConfirm m_popupConfirm;

	bool m_isUsingMagic;
	int m_adsType;

	[SerializeField]
	RectTransform m_bottomContainer;

	/// <summary>
	/// When GameDefines.Deviation exceeds 1 the camera view grows and the bottom container shrinks
	/// by the same factor; for 1.2 the orthographic size becomes 5.76 and the container scale is
	/// divided by 1.2.
	/// </summary>
	void Start()
	{
		if(GameDefines.Deviation > 1)
		{
			Camera.main.orthographicSize = 4.8f * GameDefines.Deviation;
			Vector3 scale = m_bottomContainer.localScale;
			scale.x = scale.x/GameDefines.Deviation;
			scale.y = scale.y/GameDefines.Deviation;
			m_bottomContainer.localScale = scale;
		}

		SoundManager.Instance.PlayMusic(); 
		
		m_gameBoard.CreateBoard();

		// Every grid and the undo stack are sized from this value, so it must be set before they
		// are created.
		m_boardSize = 4;
		m_mapValue = new int[m_boardSize, m_boardSize];
		m_signalMergeMap = new bool[m_boardSize, m_boardSize];
		m_signalNewMap = new bool[m_boardSize, m_boardSize];

		m_undoStack = new UndoStack(6, m_boardSize);

		m_mapTiles = new TileNumber[m_boardSize, m_boardSize];

		// With -1 the tutorial is off here, which hides the hand pointer and leaves replay and
		// home enabled.
		m_tutorialStep = -1;
		m_handPoint.transform.parent.gameObject.SetActive(m_tutorialStep >= 0);
		m_buttonReplay.interactable = m_tutorialStep == -1;
		m_buttonHome.interactable = m_tutorialStep == -1;

		m_dragonProgressView.Init();
		m_dragonProgressView.UnlockAt(1);
		m_dragonProgressView.gameObject.SetActive(false);

		m_text_numUndo.text = LocalPlayerProfile.Instance.UndoNumber.ToString();
		m_text_numMagic.text = LocalPlayerProfile.Instance.MagicNumber.ToString();
		m_text_numCleaner.text = LocalPlayerProfile.Instance.CleanerNumber.ToString();

		StartGame();
	}

	bool m_bEnded = false,
		m_bWin = false,
		m_bMoving = false;

	/// <summary>
	/// Queued swipe direction with at most one of the two nonzero; OnMove consumes it once no move
	/// animation is running.
	/// </summary>
	int m_pendingX = 0,
		m_pendingY = 0;
	/// <summary>
	/// Seconds left in the current move animation, set to the duration of the longest tile slide.
	/// </summary>
	float m_moveCountdown = 0;

	Vector2 m_beginDragPos;
	float m_beginDragTime;

	bool m_canPlaySoundNew;

	/// <summary>
	/// Drives the turn cycle: while a move animates it counts down, and at zero it spawns the next
	/// tile, checks for the end and rebuilds the board; otherwise it applies a queued swipe.
	/// </summary>
	void Update()
	{
		if(m_bEnded)
			return;

		UpdateTimer();

		bool hasPendingInput = m_pendingX != 0 || m_pendingY != 0;

		if(m_bMoving)
		{
			// A queued swipe makes the running animation finish three times faster, and any key
			// press ends it at once.
			m_moveCountdown -= Time.deltaTime*(hasPendingInput ? 3 : 1);

			if(m_moveCountdown <= 0)
			{
				m_bMoving = false;

				UpdateScore();

				// The random spawn is skipped during the tutorial, which places fixed tiles
				// instead. A full board, or a board where no direction moves anything, ends the
				// game.
				if(!m_bEnded && m_tutorialStep == -1)
				{
					//no more space or no more moves
					if(!RandomNextCells() || CheckEnd())
						EndGame();
				}

				// Sets up the second tutorial step: the first slide leaves a merged 4 at [3,1], so
				// this 4 at [3,3] joins it into an 8 at [3,0] on a slide toward second index 0.
				if(m_tutorialStep == 2)
				{
					m_mapValue[1, 2] = 1;
					m_mapValue[3, 3] = 2;
					m_signalNewMap[1, 2] = true;
					m_signalNewMap[3, 3] = true;
				}

				RefreshBoard();
			}
			else if(Input.anyKeyDown)
			{
				m_moveCountdown = 0;
			}
		}
		else
		{
			if(hasPendingInput)
			{
				OnMove(m_pendingX, m_pendingY);
				m_pendingX = 0;
				m_pendingY = 0;
			}
		}

		// While the confirmation popup is open, drags and tutorial steps are not processed, though
		// a running move still completes above.
		if(m_popupConfirm.gameObject.activeSelf)
			return;

		// A held drag counts as a swipe once the pointer has travelled more than 40 pixels,
		// without waiting for release.
		if(m_isDragging && Vector2.Distance(Input.mousePosition, m_beginTouchPos) > 40)
		{
			OnTapUp(0, Input.mousePosition);
			m_isDragging = false;
		}

		// Runs after this frame's swipe is captured and before OnMove consumes it on the next
		// frame, so the tutorial can clear any swipe it does not expect.
		UpdateTutorial();
	}

	private void OnApplicationQuit()
	{
		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Game End");
		FB.LogAppEvent("End Game");
	}

	public void OnTapDown(int touchId, Vector2 touchPos)
	{
		RectTransform canvasT = m_mainCanvas.transform as RectTransform; //RootCanvas   
		Vector2 pos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasT, touchPos, m_mainCanvas.worldCamera, out pos);

		m_beginDragPos = pos;
		m_beginDragTime = Time.time;
	}

	/// <summary>
	/// Converts the release point into canvas space and queues a swipe only when the gesture took
	/// at most one second and covered more than 10 canvas units.
	/// </summary>
	public void OnTapUp(int touchId, Vector2 touchPos)
	{
		RectTransform canvasT = m_mainCanvas.transform as RectTransform; //RootCanvas   
		Vector2 pos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasT, touchPos, m_mainCanvas.worldCamera, out pos);

		if (m_resultScene != null && m_resultScene.gameObject.activeSelf)
			return;
		if (m_winPopup != null && m_winPopup.gameObject.activeSelf)
			return;

		if(Time.time - m_beginDragTime > 1f)
			return;

		Vector2 delta = pos - m_beginDragPos;

		if(delta.sqrMagnitude > 100)
		{
			// Directions follow the diagonals: delta (-20, -15) gives a product of 300 and queues
			// m_pendingX = 1, while delta (20, -15) gives a negative product and queues m_pendingY
			// = -1. A delta lying exactly on an axis gives a product of zero and queues nothing.
			if (delta.x * delta.y > 0) //1,4
			{
				m_pendingX = delta.x < 0 ? 1 : - 1;
				m_pendingY = 0;
			}
			else if (delta.x * delta.y < 0) //2,3
			{
				m_pendingY = delta.x < 0 ? 1 : -1;
				m_pendingX = 0;
			}
		}
	}

	/// <summary>
	/// Resets flags, score, maps and pooled tiles, then either lets the tutorial place its tiles or
	/// spawns two random tiles, and refreshes the board with undo disabled.
	/// </summary>
	public void StartGame()
	{
		m_bEnded = false;
		m_bWin = false;

		m_bestscoreText.text = LocalPlayerProfile.Instance.gameData.lastPlayingHighScore.ToString();

		Score = 0;

		m_bMoving = false;
		m_pendingX = 0;
		m_pendingY = 0;

		m_tileNumberPools.ClearAll();

		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			m_mapValue[x, y] = -1;
			m_mapTiles[x, y] = null;

			m_signalMergeMap[x, y] = false;
			m_signalNewMap[x, y] = false;
		}

		if(m_tutorialStep >= 0)
			UpdateTutorial();
		else
		{
			RandomNextCells();
			RandomNextCells();
		}

		m_buttonUndo.interactable = false;

		RefreshBoard();
		UpdateScore();

		m_pendingX = 0;
		m_pendingY = 0;

		GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Game");
		FB.LogAppEvent("Start Game");
	}

	Transform GetTilePosFromCell(int x, int y)
	{
		return m_gameBoard.BackgroundTiles[x, y];
	}

	/// <summary>
	/// Picks a random empty cell, encoded as x*size + y, and gives it exponent 1 or 2 (a 2 or a 4),
	/// since Random.Range with ints excludes the upper bound. Returns false when no cell is empty;
	/// the maximum tracker is updated only when isFirst is true.
	/// </summary>
	bool RandomNextCells(bool isFirst = false)
	{
		List<int> emptyPos = new List<int>();
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			if(m_mapValue[x, y] == -1)
			{
				emptyPos.Add(x*m_boardSize + y);
			}
		}

		if(emptyPos.Count == 0)
			return false;

		int i = Random.Range(0, emptyPos.Count);
		int value = Random.Range(1, 3);
		int x1 = emptyPos[i] / m_boardSize;
		int y1 = emptyPos[i] % m_boardSize;

		m_mapValue[x1, y1] = value;

		m_signalNewMap[x1, y1] = true;

		if(isFirst)
			UpdateMaxValue(value);

		return true;
	}

	/// <summary>
	/// Guarded by m_bEnded so the end screen and the music stop happen once per game.
	/// </summary>
	void EndGame()
	{
		if(m_bEnded)
			return;
		m_bEnded = true;
		
		ShowEndGame();

		SoundManager.Instance.StopMusic();
	}

	void UpdateScoreToLeaderBoard()
	{
		
	}

	void ShowEndGame(bool isWin = false)
	{
		LocalPlayerProfile.Instance.UpdateBestScore(LocalPlayerProfile.Instance.gameData.lastPlayingMode, m_score);
		UpdateScoreToLeaderBoard();

		// The end panel is moved next to the confirmation popup and centered there before being
		// shown.
		GameObject endgame = imageEndgame.transform.parent.gameObject;
		endgame.transform.SetParent(m_popupConfirm.transform.parent);
		endgame.transform.localPosition = Vector3.zero;
		endgame.SetActive(true);
		m_buttonUndo.interactable = false;

		if(isWin)
		{
			imageEndgame.sprite = spriteVictory;
			imageEndgame.SetNativeSize();
			SoundManager.Instance.PlayEffect(SoundManager.Effect.WIN);
		}
		else
		{
			imageEndgame.sprite = spriteGameover;
			imageEndgame.SetNativeSize();
			SoundManager.Instance.PlayEffect(SoundManager.Effect.LOSE);
		}
	}

	/// <summary>
	/// Cancels tweens on the pooled object so a tween from its previous use, such as the cleaner's
	/// shrink, does not keep running on the new tile.
	/// </summary>
	TileNumber NewTileNumber()
	{
		TileNumber res = m_tileNumberPools.New<TileNumber>();
		LeanTween.cancel(res.gameObject);
		return res;
	}

	/// <summary>
	/// Remaps a grid so the requested direction becomes a slide toward first index 0: dx = -1 turns
	/// src's second index into the first (slide toward second index 0), dx = 1 does it reversed
	/// (toward second index n-1), dy = -1 flips the first index (toward first index n-1), and
	/// anything else copies. The dx = -1 and dx = 1 remaps undo each other, and the flip undoes
	/// itself.
	/// </summary>
	void Rotate(int[,] src, int[,] dst, int dx, int dy)
	{
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			if(dx == -1)
			{
				dst[y, m_boardSize - 1 - x] = src[x, y];
			}
			else if (dx == 1)
			{
				dst[m_boardSize - 1 - y, x] = src[x, y];
			}
			else if (dy == -1)
			{
				dst[m_boardSize - 1 - x, y] = src[x, y];
			}
			else
			{
				dst[x, y] = src[x, y];
			}
		}
	}

	//Return true if something moves
	bool ChopLine(int[] lineValue, int[] lineTarget)
	{
		// Slides one line toward index 0 in place and fills lineTarget with the index each
		// original cell ends at, or -1 for an empty cell. Cells move only to lower indices that
		// were already settled, so each cell is handled once. lineCombined stops a cell merging
		// twice: [1,1,2,-1] first gives index 0 exponent 2, then the exponent-2 cell from index 2
		// meets that merged cell, stops at index 1, and the line becomes [2,2,-1,-1].
		bool[] lineCombined = new bool[lineTarget.Length];
		for (int y = 0; y < m_boardSize; y++)
		{
			lineCombined[y] = false;
			if(lineValue[y] != -1)
			{
				lineTarget[y] = y;
			}
			else
			{
				lineTarget[y] = -1;
			}
		}

		bool doing = false;
		bool moved = false;
		while(!doing)
		{
			doing = true;
			for (int y = 0; y < m_boardSize; y++)
			{
				if(lineValue[y] == -1)
					continue;

				//find the closest partner
				int tarId = y;
				// Scans down from y to the first occupied cell: an equal, unmerged value is the
				// merge target, otherwise the cell one index higher; with no occupied cell the
				// scan stops at index 0.
				for (; tarId >= 0; tarId--)
				{
					if(tarId != y && lineValue[tarId] != -1)
					{
						if(lineValue[tarId] == lineValue[y])
						{
							//combine
							if(lineCombined[tarId])
								tarId++;
						}
						else
						{
							//find cell cannot combine
							tarId++;
						}
						break;
					}

					if(tarId == 0)
						break;
				}

				//if found combine or new pos
				if(tarId != y && lineValue[tarId] != -1)
				{
					// Reached only for a merge, because a stop beside a cell that cannot take this
					// value lands on an empty cell or on y itself.
					lineCombined[tarId] = true;
					lineValue[tarId] ++;
					lineValue[y] = -1;

					lineTarget[y] = tarId;
					moved = true;
				}
				else if(tarId != y )
				{
					lineValue[tarId] = lineValue[y];
					lineValue[y] = -1;
					lineTarget[y] = tarId;
					moved =true;
				}
			}
		} 

		return moved;
	}

	/// <summary>
	/// Applies a move to srcMap in place and fills moveMap, in srcMap coordinates, with the code
	/// x*size + y of the cell each tile ends at, or -1 where a cell was empty. Returns whether any
	/// line changed.
	/// </summary>
	bool MoveDir(int dx, int dy, int[,] srcMap, int[,] moveMap)
	{
		// dx2 and dy2 select the inverse remap that brings the result back to srcMap's
		// orientation.
		int dx2 = 0, dy2 = 0;
		if(dx == -1)
		{
			dx2 = -dx;
		}
		else if (dx == 1)
		{
			dx2 = -dx;
		}
		else if (dy == -1)
		{
			dy2 = dy;
		}
		else
		{
			dy2 = dy;
		}

		int[,] tmp = new int[m_boardSize, m_boardSize];
		int[,] rotated = new int[m_boardSize, m_boardSize];
		int[] lineValue = new int[m_boardSize];
		int[] lineTarget = new int[m_boardSize];
		int[,] sameMap = new int[m_boardSize, m_boardSize];

		Rotate(srcMap, rotated, dx, dy);
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			tmp[x, y] = -1;
			// moveMap first holds each cell's own code; remapping it into sameMap records which
			// original cell sits at each remapped position.
			moveMap[x, y] = x*m_boardSize + y;
		}

		Rotate(moveMap, sameMap, dx, dy);

		int cellMoved = 0;
		for (int x = 0; x < m_boardSize; x++)
		{
			for (int y = 0; y < m_boardSize; y++)
			{
				// Each column x of the remapped grid is one line running along the first index.
				lineValue[y] = rotated[y, x];
			}

			if(ChopLine(lineValue, lineTarget))
			{
				cellMoved++;
			}
			
			for (int y = 0; y < m_boardSize; y++)
			{
				tmp[y, x] = lineValue[y];
				
				int oldX = sameMap[y, x] / m_boardSize;
				int oldY = sameMap[y, x] % m_boardSize;

				if(lineTarget[y] == -1)
				{
					moveMap[oldX, oldY] = -1;
				}
				else
				{
					// The destination is translated back to an original-coordinate code through
					// sameMap.
					moveMap[oldX, oldY] = sameMap[lineTarget[y], x];
				}
			}
		}

		Rotate(tmp, srcMap, dx2, dy2);
		
		return cellMoved > 0;
	}

	void UpdateScore()
	{

	}

	void OnWin()
	{
		m_bEnded = true;
		ShowEndGame(true);
	}

	/// <summary>
	/// Performs one swipe: moves the value map, tweens each tile to its destination, adds merge
	/// scores, restacks sprites, pushes the previous state to undo and starts the move countdown.
	/// Returns false, with the board unchanged, when no tile moves.
	/// </summary>
	bool OnMove(int dx, int dy)
	{
		int[,] oldMap = new int[m_boardSize, m_boardSize];
		int oldScore = m_score,
			oldMaxVal = m_currentMaxValue;

		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			oldMap[x, y] = m_mapValue[x, y];

			m_signalMergeMap[x, y] = false;
		}

		// start move
		int[,] moveMap = new int[m_boardSize, m_boardSize];
		MoveDir(dx, dy, m_mapValue, moveMap);
		int moveCount = 0;

		m_moveCountdown = 0;
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			if(moveMap[x, y] == -1)
			{
				//nothing here
				continue;
			}

			if(m_mapTiles[x, y] == null)
			{
				Debug.LogWarning("Why");
				continue;
			}

			// moveMap codes decode to (y2, x2) in map indices, while background tiles are indexed
			// with the two indices swapped, hence the swapped arguments to GetTilePosFromCell.
			int y2 = moveMap[x, y] / m_boardSize;
			int x2 = moveMap[x, y] % m_boardSize;

			// Manhattan distance in cells; each cell costs 0.16/4 = 0.04 s, so a three-cell slide
			// lasts 0.12 s, and the countdown keeps the longest slide.
			int distance = Mathf.Abs(x2 - y) + Mathf.Abs(y2 - x);

			if(distance == 0)
			{
				continue;
			}
			
			moveCount ++;

			float moveDuration = (distance*0.16f/m_boardSize);
			if(m_moveCountdown < moveDuration)
				m_moveCountdown = moveDuration;

			// Offset between the source and destination cells, used as the tile's new local
			// position.
			Vector2 move = GetTilePosFromCell(x2, y2).localPosition - GetTilePosFromCell(y, x).localPosition;
			TileNumber currentRenderer = m_mapTiles[x, y];

			// The destination now holds a higher exponent than this tile had, so a merge happened.
			// Score adds the new face value once per merged cell: two 2s (v = 1) make v = 2 and add 4.
			if(m_mapValue[y2, x2] > oldMap[x, y] && !m_signalMergeMap[y2, x2])
			{
				m_signalMergeMap[y2, x2] = true;
				Score += (int)Mathf.Pow(2, m_mapValue[y2, x2]);

				UpdateMaxValue(m_mapValue[y2, x2]);
			}

			LeanTween.moveLocal(currentRenderer.gameObject, move, moveDuration);
		}
		if(moveCount == 0)
		{
			Debug.Log("Can't move this way!");
			return false;
		}

		int z_index = 0;
		// Gives tiles increasing sorting orders along a fixed traversal so overlapping tiles draw
		// in a stable order; the traversal order switches when dx is nonzero.
		for (int i = 0; i < m_boardSize; i++)
		for (int j = 0; j < m_boardSize; j++)
		{
			TileNumber t = dx != 0 ? m_mapTiles[j, i] : m_mapTiles[i, j];
			if(t != null && t.gameObject.activeSelf)
				t.SortingOrder = 1000 + z_index;
			z_index++;
		}

		// The undo entry holds the state from before this move, captured at the top.
		m_undoStack.Add(oldMap, oldScore, oldMaxVal);

		m_bMoving = true;
		m_buttonUndo.interactable = m_tutorialStep == -1;

		SoundManager.Instance.PlayEffect(SoundManager.Effect.SWEEP);

		return true;
	}

	void SaveCurrentToUndo()
	{
		int[,] oldMap = new int[m_boardSize, m_boardSize];
		
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			oldMap[x, y] = m_mapValue[x, y];
		}

		m_undoStack.Add(oldMap, m_score, m_currentMaxValue);
	}

	IEnumerator RefreshBoardAfter(float second)
	{
		yield return new WaitForSeconds(second);
		RefreshBoard();
	}

	/// <summary>
	/// Rebuilds every tile from m_mapValue after returning all pooled tiles; merged cells pulse and
	/// new cells pop in from zero scale. At most one merge sound plays per refresh, and it is the
	/// new-number sound, with analytics events, when UpdateMaxValue has reached a new maximum since
	/// the last one.
	/// </summary>
	void RefreshBoard()
	{
		m_tileNumberPools.ClearAll();
		bool canPlayScoreSound = false;
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			if(m_mapValue[x, y] != -1)
			{
				TileNumber num = NewTileNumber();
				num.Init(m_mapValue[x, y], GetTilePosFromCell(y, x));
				num.SetIndex(x, y);

				m_mapTiles[x, y] = num;

				if(m_signalMergeMap[x, y])
				{
					num.transform.localScale = Vector3.one;
					LeanTween.scale(num.gameObject, Vector3.one*1.1f, 0.1f).setLoopPingPong(1);
					m_signalMergeMap[x, y] = false;

					if(canPlayScoreSound == false)
					{
						if(m_canPlaySoundNew)
						{
							SoundManager.Instance.PlayEffect(SoundManager.Effect.NEW_NUMBER);
							m_canPlaySoundNew = false;

							GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Upgrade", Mathf.Pow(2, m_mapValue[x, y]));
							FB.LogAppEvent("Upgrade", Mathf.Pow(2, m_mapValue[x, y]));
						}
						else
						{
							SoundManager.Instance.PlayEffect(SoundManager.Effect.SCORE);
						}

						canPlayScoreSound = true;
					}
				}
				if (m_signalNewMap[x, y])
				{
					num.transform.localScale = Vector3.zero;
					LeanTween.scale(num.gameObject, Vector3.one, 0.1f);
					m_signalNewMap[x, y] = false;
				}
			}
			else
			{
				m_mapTiles[x, y] = null;
			}
		}
	}

	/// <summary>
	/// Returns true when no direction moves anything. The trials share tmpMap; a later trial runs
	/// only after an earlier one returned false, which leaves the copy unchanged.
	/// </summary>
	bool CheckEnd()
	{
		int[,] tmpMap = new int[m_boardSize, m_boardSize];
		int[,] moveMap = new int[m_boardSize, m_boardSize];
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			tmpMap[x, y] = m_mapValue[x, y];
		}

		if(MoveDir(1, 0, tmpMap, moveMap))
		{
			return false;
		}

		if(MoveDir(-1, 0, tmpMap, moveMap))
		{
			return false;
		}

		if(MoveDir(0, 1, tmpMap, moveMap))
		{
			return false;
		}

		if(MoveDir(0, -1, tmpMap, moveMap))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Shows an interstitial, then reloads the Gameplay scene at once when the game has ended,
	/// otherwise after confirmation.
	/// </summary>
	public void OnQuit()
	{
        IronSource.Agent.showInterstitial();
        if (m_bEnded)
		{
			SceneManager.LoadScene("Gameplay");
		}
		else
		{
			m_popupConfirm.Show("Main menu?", () =>
			{
				UpdateScoreToLeaderBoard();
				SceneManager.LoadScene("Gameplay");
			});
		}
	}

	/// <summary>
	/// Spending an undo restores board, score and current maximum from the last saved entry;
	/// m_realMaxValue is not rolled back, so the magic limit keeps the highest exponent reached.
	/// With no undos left, a debug build grants two and a release build shows a rewarded video
	/// whose reward handler reads m_adsType = 1.
	/// </summary>
	public void OnUndo()
	{
		if(LocalPlayerProfile.Instance.UndoNumber > 0)
		{
			UndoStack.UndoEntry entry = m_undoStack.GetLast(true);
			if(entry != null)
			{
				for (int x = 0; x < m_boardSize; x++)
				for (int y = 0; y < m_boardSize; y++)
				{
					m_mapValue[x, y] = entry.board[x, y];
				}

				m_buttonUndo.interactable = m_undoStack.CheckCanUndo();
				Score = entry.score;

				m_currentMaxValue = entry.maxVal;

				RefreshBoard();
				UpdateScore();

				UpdateUndoNumber(LocalPlayerProfile.Instance.UndoNumber - 1);
			}
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				UpdateUndoNumber(LocalPlayerProfile.Instance.UndoNumber + 2);
			}
			else
			{
				m_adsType = 1;
				IronSource.Agent.showRewardedVideo();
			}
		}
	}

	public void OnReplay()
	{
		if (m_bEnded)
		{
			SceneManager.LoadScene("Gameplay");
		}
		else
		{
			m_popupConfirm.Show("Restart?", () =>
			{
				UpdateScoreToLeaderBoard();
				SceneManager.LoadScene("Gameplay");
			});
		}
	}

	[SerializeField]
	GameObject m_toolContainer;
	[SerializeField]
	TextMeshProUGUI m_textGuideMagic;
	const float m_toolY1 = -58, m_toolY2 = 58;

	const string TILE_CAN_MAGIC = "TileCanMagic";
	const string TILE_NOT_MAGIC = "TileNotMagic";
	
	/// <summary>
	/// Shows seconds since the scene loaded, so a reload restarts the clock.
	/// </summary>
	void UpdateTimer()
	{
		m_currentTime = Time.timeSinceLevelLoad;

        m_textTime.text = Utils.TimeToString((int)m_currentTime, false);
	}

	/// <summary>
	/// Step 0 places two 2s with the same second index and moves to step 1. Step 1 waits for
	/// m_pendingY = -1, step 2 waits for m_pendingX = -1 and then ends the tutorial. Any other
	/// queued swipe is cleared, so only the expected direction reaches OnMove.
	/// </summary>
	void UpdateTutorial()
	{
		if(m_tutorialStep == 0)
		{
			m_mapValue[1, 1] = 1;
			m_mapValue[3, 1] = 1;

			m_signalNewMap[1, 1] = true;
			m_signalNewMap[3, 1] = true;

			m_tutorialStep = 1;
			m_textTutorial.text = STRING_TURTORIAL_1;
			m_handPoint.anchoredPosition = new Vector2(-10, -163);
			LeanTween.moveY(m_handPoint, -550, 1).setLoopClamp().setEaseOutQuart();
		}
		else if(m_tutorialStep == 1)
		{
			if(m_pendingX == 0 && m_pendingY == -1)
			{
				//Turn off turorial 1
				m_tutorialStep = 2;
				m_textTutorial.text = STRING_TURTORIAL_2;

				LeanTween.cancel(m_handPoint);
				m_handPoint.anchoredPosition = new Vector2(310, -524);
				LeanTween.moveX(m_handPoint, -35, 1).setLoopClamp().setEaseOutQuart();
			}
			else
			{
				m_pendingX = 0;
				m_pendingY = 0;
			}
		}
		else if(m_tutorialStep == 2)
		{
			if(m_pendingX == -1 && m_pendingY == 0)
			{
				m_tutorialStep = -1;
				m_textTutorial.text = STRING_TURTORIAL_3;
				LeanTween.cancel(m_handPoint);
				m_handPoint.gameObject.SetActive(false);
				StartCoroutine(TurnOffTutorialText());

				LocalPlayerProfile.Instance.FinishTutorial = true;
				m_buttonReplay.interactable = true;
				m_buttonHome.interactable = true;
			}
			else
			{
				m_pendingX = 0;
				m_pendingY = 0;
			}
		}
	}

	/// <summary>
	/// Waits four seconds, then lowers the image and text alpha by 0.75 per second until the image
	/// alpha drops to 0.1, about 1.2 seconds from full, and hides the image's parent object.
	/// </summary>
	IEnumerator TurnOffTutorialText()
	{
		yield return new WaitForSeconds(4);
		Image image = m_textTutorial.transform.parent.GetComponent<Image>();
		while(image.color.a > 0.1f)
		{
			Color newC = image.color;
			newC.a -= Time.deltaTime*0.75f;
			image.color = newC;

			newC = m_textTutorial.color;
			newC.a -= Time.deltaTime*0.75f;
			m_textTutorial.color = newC;

			yield return null;
		}
		image.transform.parent.gameObject.SetActive(false);
	}

	Color m_colorGrayTile = new Color(0.5f, 0.5f, 0.5f);
	/// <summary>
	/// Hit-tests the cell under the pointer with a zero-length 2D raycast and reads the tags
	/// UpdateMapColor assigned. A tile whose exponent is below m_realMaxValue gains one level,
	/// after the board is saved to undo, and replays the merge pulse; a gray cell cancels magic
	/// mode.
	/// </summary>
	void UseMagic()
	{
		Vector3 ray = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		RaycastHit2D hit = Physics2D.Raycast(ray, Vector2.zero);
		if(hit && hit.collider.tag == TILE_CAN_MAGIC)
		{
			TileNumber num = hit.collider.transform.GetChild(0).GetComponent<TileNumber>();
			if(m_mapValue[num.Row, num.Column] < m_realMaxValue)
			{
				SaveCurrentToUndo();

				m_mapValue[num.Row, num.Column]++;
				m_signalMergeMap[num.Row, num.Column] = true;
				
				UpdateMagicNumber(LocalPlayerProfile.Instance.MagicNumber - 1);
				SetMagic(false);
				RefreshBoard();
			}
		}
		else if(hit && hit.collider.tag == TILE_NOT_MAGIC)
		{
			SetMagic(false);
		}
	}

	/// <summary>
	/// Slides the tool bar between y = -58 and 58, fades the guide text between alphas 1 and 0
	/// depending on the mode, and recolors the board.
	/// </summary>
	void SetMagic(bool usingMagic)
	{
		m_isUsingMagic = usingMagic;
		float magicY = !m_isUsingMagic ? m_toolY1 : m_toolY2;
		LeanTween.moveLocalY(m_toolContainer, magicY, 0.2f);

		float targetAlpha = !m_isUsingMagic ? 1 : 0;
		float currentAlpha = 1 - targetAlpha;
		StartCoroutine(Utils.FadeAlphaText(m_textGuideMagic, targetAlpha, currentAlpha, 0.2f));

		UpdateMapColor();
	}

	public void OnMagic_Clicked()
	{
		if(LocalPlayerProfile.Instance.MagicNumber > 0)
		{
			SetMagic(true);
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				UpdateMagicNumber(LocalPlayerProfile.Instance.MagicNumber + 2);
			}
			else
			{
				m_adsType = 2;
				IronSource.Agent.showRewardedVideo();
			}
		}
	}

	public void OnCancelMagic_Clicked()
	{
		SetMagic(false);
	}

	/// <summary>
	/// In magic mode, grays empty cells and tiles already at m_realMaxValue and tags them as not
	/// upgradable, and tags the rest as upgradable; tiles are read as the first child of each
	/// background cell. Outside magic mode all colors reset to white.
	/// </summary>
	void UpdateMapColor()
	{
		if(m_isUsingMagic)
		{
			for (int i = 0; i < m_boardSize; i++)
			{
				for (int j = 0; j < m_boardSize; j++)
				{
					Transform trans = m_gameBoard.BackgroundTiles[i, j];
					if(trans.childCount == 0)
					{
						//EMPTY
						trans.GetComponent<SpriteRenderer>().color = m_colorGrayTile;
						trans.gameObject.tag = TILE_NOT_MAGIC;
					}
					else
					{
						TileNumber num = trans.GetChild(0).GetComponent<TileNumber>();
						if(m_mapValue[num.Row, num.Column] < m_realMaxValue)
						{
							//CAN UP TO YOU'RE LEVEL
							trans.GetComponent<SpriteRenderer>().color = Color.white;
							num.Color = Color.white;
							trans.gameObject.tag = TILE_CAN_MAGIC;
						}
						else
						{
							trans.GetComponent<SpriteRenderer>().color = m_colorGrayTile;
							num.Color = m_colorGrayTile;
							trans.gameObject.tag = TILE_NOT_MAGIC;
						}
					}
				}
			}
		}
		else
		{
			//RESET TO NORMAL
			for (int i = 0; i < m_boardSize; i++)
			for (int j = 0; j < m_boardSize; j++)
			{
				m_gameBoard.BackgroundTiles[i, j].GetComponent<SpriteRenderer>().color = Color.white;
				if(m_mapTiles[i, j] != null)
				{
					m_mapTiles[i, j].Color = Color.white;
				}
			}
		}
	}

	bool m_isDragging;
	Vector2 m_beginTouchPos;
	/// <summary>
	/// During magic mode a press applies magic; otherwise it starts a drag that Update turns into a
	/// swipe.
	/// </summary>
	public void OnMouseDown_TouchArea()
	{
		if(m_isUsingMagic)
		{
			UseMagic();
		}
		else
		{
			m_isDragging = true;
			m_beginTouchPos = Input.mousePosition;
			OnTapDown(0, Input.mousePosition);
		}
	}

	public void OnMouseUp_TouchArea()
	{
		m_isDragging = false;
	}
	
	/// <summary>
	/// Returns the smallest exponent on the board, stopping early at 1 since no tile goes lower; an
	/// empty board gives 11.
	/// </summary>
	int GetMinValue()
	{
		int res = 11;
		for (int x = 0; x < m_boardSize; x++)
		for (int y = 0; y < m_boardSize; y++)
		{
			if(m_mapValue[x, y] != -1 && m_mapValue[x, y] < res)
			{
				res = m_mapValue[x, y];
				
				//Don't find smaller than 1
				if(res == 1)
				{
					return res;
				}
			}
		}
		return res;
	}

	/// <summary>
	/// Acts only once the current maximum exceeds 2 (a tile above 4), and removes every tile with
	/// the smallest exponent if that is 1 or 2, e.g. all 2s when any are present. The board is
	/// saved to undo and a cleaner spent first; tiles shrink over 0.2 s and the board rebuilds
	/// after 0.3 s, once the shrink has finished.
	/// </summary>
	void UseCleaner()
	{
		if(m_currentMaxValue > 2)
		{
			int resValue = GetMinValue();

			//In current: only clean 1 & 2
			if(resValue < 3)
			{
				SaveCurrentToUndo();
				
				UpdateCleanerNumber(LocalPlayerProfile.Instance.CleanerNumber - 1);

				for (int x = 0; x < m_boardSize; x++)
				for (int y = 0; y < m_boardSize; y++)
				{
					if(m_mapValue[x, y] == resValue)
					{
						m_mapValue[x, y] = -1;
						// The tile is held in a per-cell local so each completion callback resets
						// its own object.
						TileNumber tile = m_mapTiles[x, y];
						LeanTween.scale(tile.gameObject, Vector3.zero, 0.2f).setOnComplete( () =>
						{
							tile.transform.localScale = Vector3.one;
							tile.gameObject.SetActive(false);
						});
					}
				}

				StartCoroutine(RefreshBoardAfter(0.3f));
			}
		}
	}

	public void OnCleaner_Clicked()
	{
		if(LocalPlayerProfile.Instance.CleanerNumber > 0)
		{
			UseCleaner();
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				//for test
				UpdateCleanerNumber(LocalPlayerProfile.Instance.CleanerNumber + 2);
			}
			else
			{
				m_adsType = 3;
				IronSource.Agent.showRewardedVideo();
			}
		}
	}

	//max in game
	int m_realMaxValue = -1;
	/// <summary>
	/// m_currentMaxValue follows this board and undo can lower it; m_realMaxValue is the highest
	/// reached in this scene and drives the progress slider (exponent 5 gives 5/11 ≈ 0.45) and the
	/// dragon unlocks. Reaching exponent 11, a 2048 tile, wins unless m_bWin is set.
	/// </summary>
	public void UpdateMaxValue(int newValue)
	{
		if (newValue > m_currentMaxValue)
		{
			m_currentMaxValue = newValue;
			m_canPlaySoundNew = true;

			if (m_currentMaxValue > m_realMaxValue)
			{
				m_realMaxValue = m_currentMaxValue;

				m_sliderProgress.value = m_realMaxValue / 11f;
				m_textProgress.text = m_realMaxValue.ToString() +"/";

				m_dragonProgressView.UnlockAt(m_realMaxValue);
			}

			if(!m_bWin)
			{
				if(m_currentMaxValue >= 11)
				{
					OnWin();
				}
			}
		}
	}

	[SerializeField]
	Slider m_sliderProgress;
	[SerializeField]
	TextMeshProUGUI m_textProgress;
	[SerializeField]
	DragonProgressView m_dragonProgressView;
	public void OnProgress_Clicked()
	{
		m_dragonProgressView.gameObject.SetActive(true);
	}

	[SerializeField]
	TextMeshProUGUI m_text_numUndo, m_text_numMagic, m_text_numCleaner;
	void UpdateUndoNumber(int number)
	{
		LocalPlayerProfile.Instance.UndoNumber = number;
		m_text_numUndo.text = number.ToString();
	}

	void UpdateMagicNumber(int number)
	{
		LocalPlayerProfile.Instance.MagicNumber = number;
		m_text_numMagic.text = number.ToString();
	}

	void UpdateCleanerNumber(int number)
	{
		LocalPlayerProfile.Instance.CleanerNumber = number;
		m_text_numCleaner.text = number.ToString();
	}

	/// <summary>
	/// Grants two of the tool chosen by m_adsType: 1 undo, 2 magic, 3 cleaner.
	/// </summary>
	public void Instance_onRewardAds(IronSourcePlacement adsRewards)
	{
		Debug.Log("Instance_onRewardAds " + m_adsType + "-" + LocalPlayerProfile.Instance.UndoNumber+":"+LocalPlayerProfile.Instance.MagicNumber+":"+LocalPlayerProfile.Instance.CleanerNumber);
		if(m_adsType == 1)
		{
			UpdateUndoNumber(LocalPlayerProfile.Instance.UndoNumber + 2);
		}
		else if(m_adsType == 2)
		{
			UpdateMagicNumber(LocalPlayerProfile.Instance.MagicNumber + 2);
		}
		else if(m_adsType == 3)
		{
			UpdateCleanerNumber(LocalPlayerProfile.Instance.CleanerNumber + 2);
		}
		Debug.Log("Instance_onRewardAds " + m_adsType + "-" + LocalPlayerProfile.Instance.UndoNumber+":"+LocalPlayerProfile.Instance.MagicNumber+":"+LocalPlayerProfile.Instance.CleanerNumber);
		RefreshBoard();
	}

	/// <summary>
	/// The reward handler is attached only while enabled; OnDisable removes the same handler.
	/// </summary>
	private void OnEnable()
	{
		IRONSOURCE_PACKER.Singleton_Template<IRONSOURCE_PACKER.IronSourceEventHandler>.Instance.onRewardAds += Instance_onRewardAds;
	}
	private void OnDisable()
	{
		IRONSOURCE_PACKER.Singleton_Template<IRONSOURCE_PACKER.IronSourceEventHandler>.Instance.onRewardAds -= Instance_onRewardAds;
	}
}
