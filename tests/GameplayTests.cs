/*
 * Drives the 2048 game scene through the host's commands. Each test starts from SceneTest's fresh
 * scene, often writes a board with SetBoard, then acts with swipes and button commands. It checks
 * the result through cells, on-screen texts and the captured console log. Restart, or "replay"
 * followed by "yes", gives a new run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameplayTests : SceneTest
{
	[Fact]
	public void NewGame_ShowsTwoTilesScoreCountsAndTimer_QuitIsLogged()
	{
		// A fresh game has two tiles, zero scores and 2 of each power-up.
		Assert.Equal(2, TileCount);
		Assert.Equal("0", Text("m_scoreText"));
		Assert.Equal("0", Text("m_bestscoreText"));
		Assert.Equal("2 2 2", Text("m_text_numUndo") + " " + Text("m_text_numMagic") + " " + Text("m_text_numCleaner"));
		Assert.Contains("[sound] play music", Log);
		Assert.Contains("[GameAnalytics] Start Game", Log);
		Host.Do("wait 2");
		Assert.Equal("00:02", Text("m_textTime"));

		// Broadcasting OnApplicationQuit quits the game, and both end-of-game events must be
		// logged.
		Engine.Broadcast("OnApplicationQuit");
		Assert.Contains("[GameAnalytics] Complete Game End", Log);
		Assert.Contains("[FB] End Game", Log);
	}

	[Fact]
	public void Swipe_SlidesAndMergesEachTileOnce_AddsANewTile()
	{
		// On "ul" each row slides left and a tile merges at most once, so 2 2 2 gives 4 2 and 2 2
		// 2 2 gives 4 4, not 8.
		SetBoard("2 2 2 .", "2 2 2 2", ". 2 2 .", "4 . . 4");
		Host.Do("swipe ul");
		Assert.Equal("4 2 4 4 4 8", string.Join(" ", Host.Cell(0, 0), Host.Cell(0, 1), Host.Cell(1, 0), Host.Cell(1, 1), Host.Cell(2, 0), Host.Cell(3, 0)));
		// Six tiles remain plus one new tile, and the score sums the merges: 4+4+4+4+8 = 24.
		Assert.Equal(7, TileCount);
		Assert.Equal("24", Text("m_scoreText"));
		Assert.Equal("24", Text("m_bestscoreText"));
	}

	[Fact]
	public void Swipe_ThatMovesNothing_LeavesAllAsItWas()
	{
		SetBoard("2 . . .", "4 . . .");
		Host.Do("swipe ul");
		Assert.Equal("2 . . .|4 . . .", Row(0) + "|" + Row(1));
		Assert.Equal(2, TileCount);
		Assert.Contains("Can't move this way!", Log);
		// With the button forced on, undo with no stored move must spend nothing.
		Host.Set(Host.Get<Button>(Game, "m_buttonUndo"), "interactable", true);
		Host.Do("undo");
		Assert.Equal("2", Text("m_text_numUndo"));
	}

	[Fact]
	public void BestScore_IsSavedForTheModeAndKeptByANewRun()
	{
		SetBoard("4 4 . .");
		Host.Do("swipe ul");
		// After the restart the best score still reads 8, not the 500 written under key 1.
		LocalPlayerProfile.Instance.UpdateBestScore(1, 500);
		Restart();
		Assert.Equal("8", Text("m_bestscoreText"));
		Assert.Equal("0", Text("m_scoreText"));
	}

	[Fact]
	public void EndCheck_FullBoardEndsOnlyWithoutAMergeLeft_ThenReplayNeedsNoConfirm()
	{
		// After the slide the new tile fills the board, but the two 2s atop column 0 can still
		// merge, so no end screen shows.
		SetBoard("2 4 2 4", "2 4 2 4", "4 2 4 16", ". 2 4 8");
		Host.Do("swipe ul");
		Assert.Null(EndScreen);

		// No neighbours match, and the new tile lands beside 8 and 16, so whether it is 2 or 4 no
		// merge is left.
		SetBoard("2 4 2 4", "4 2 4 2", "2 4 2 16", ". 4 2 8");
		Host.Do("swipe ul");
		Assert.Equal("game over", EndScreen);
		Assert.Contains("[sound] LOSE", Log);

		Gameplay ended = Game;
		Host.Do("replay");
		Assert.NotSame(ended, Game);
		Assert.Null(EndScreen);
	}

	[Fact]
	public void Reaching2048_ShowsVictory()
	{
		SetBoard("1024 1024 . .");
		Host.Do("swipe ul");
		Assert.Equal("victory", EndScreen);
		Assert.Contains("[sound] WIN", Log);
	}

	[Fact]
	public void Undo_RestoresBoardAndScore_SpendsOne()
	{
		SetBoard(". 2 2 .");
		Host.Do("swipe ul");
		Assert.Equal("4", Text("m_scoreText"));
		Host.Do("undo");
		Assert.Equal(". 2 2 .", Row(0));
		Assert.Equal(2, TileCount);
		Assert.Equal("0", Text("m_scoreText"));
		Assert.Equal("1", Text("m_text_numUndo"));
	}

	[Fact]
	public void Undo_KeepsTheLastSixMoves()
	{
		LocalPlayerProfile.Instance.UndoNumber = 10;
		Restart();
		string[] directions = { "ul", "dr", "ur", "dl" };
		// Split yields one piece more than there are matches, so this swipes until seven sweep
		// sounds are logged.
		for (int i = 0; Log.Split("[sound] SWEEP").Length <= 7; i++)
			Host.Do("swipe " + directions[i % 4]);
		for (int i = 0; i < 7; i++)
			Host.Do("undo");
		// 10 - 6 = 4: only six moves are kept, so the seventh undo spends nothing.
		Assert.Equal("4", Text("m_text_numUndo"));
		Assert.False(Host.Get<Button>(Game, "m_buttonUndo").interactable);
	}

	[Fact]
	public void PowerUpsAtZero_RewardTwo_OncePerVideoAfterAReload()
	{
		SetBoard(". 2 2 .");
		Host.Do("swipe ul");
		LocalPlayerProfile.Instance.UndoNumber = 0;
		LocalPlayerProfile.Instance.MagicNumber = 0;
		LocalPlayerProfile.Instance.CleanerNumber = 0;
		Host.Do("undo");
		Host.Do("magic");
		Host.Do("cleaner");
		// Each power-up at zero plays one rewarded video and refills to 2.
		Assert.Equal(3, Log.Split("[ironSource] rewarded video").Length - 1);
		Assert.Equal("2 2 2", Text("m_text_numUndo") + " " + Text("m_text_numMagic") + " " + Text("m_text_numCleaner"));

		Host.Do("replay");
		Host.Do("yes");
		LocalPlayerProfile.Instance.CleanerNumber = 0;
		Host.Do("cleaner");
		Assert.Equal(2, LocalPlayerProfile.Instance.CleanerNumber);

		Debug.isDebugBuild = true;
		LocalPlayerProfile.Instance.MagicNumber = 0;
		Host.Do("magic");
		Assert.Equal(4, Log.Split("[ironSource] rewarded video").Length - 1);
		Assert.Equal("2", Text("m_text_numMagic"));
	}

	[Fact]
	public void Magic_RaisesOnlyATileBelowTheHighest_CancelEndsIt()
	{
		SetBoard("4 4 . .", "2 . . .");
		Host.Do("swipe ul");
		Host.Do("magic");
		// The 8 is the highest tile, so magic leaves it and spends nothing.
		Host.Do("cell 0 0");
		Assert.Equal("8", Host.Cell(0, 0));
		Host.Do("magic");
		Host.Do("cell 1 0");
		Assert.Equal("4", Host.Cell(1, 0));
		Assert.Equal("1", Text("m_text_numMagic"));

		Host.Do("magic");
		// Cancel ends magic mode, so the next cell tap changes nothing.
		Host.Do("cancel");
		Host.Do("cell 1 0");
		Assert.Equal("4", Host.Cell(1, 0));
		Assert.Equal("1", Text("m_text_numMagic"));
	}

	[Fact]
	public void Cleaner_RemovesEverySmallestTile_OnlyWhenItIs2Or4AndATileAbove4Exists()
	{
		SetBoard("2 4 . .", "2 . . .");
		// m_currentMaxValue is set by hand to the highest tile's exponent, the form SetBoard
		// stores, so 4 = 2^2 gives 2. The smallest tile here is 2, but none is above 4, so none
		// goes.
		Host.Set(Game, "m_currentMaxValue", 2);
		Host.Do("cleaner");
		Assert.Equal(3, TileCount);

		SetBoard("8 16 . .");
		Host.Set(Game, "m_currentMaxValue", 4);
		// The smallest tile is 8, not 2 or 4, so nothing goes and no cleaner is spent.
		Host.Do("cleaner");
		Assert.Equal(2, TileCount);
		Assert.Equal("2", Text("m_text_numCleaner"));

		SetBoard("8 2 2 4", "2 . . .");
		Host.Set(Game, "m_currentMaxValue", 3);
		Host.Do("cleaner");
		Assert.Equal("8 . . 4|. . . .", Row(0) + "|" + Row(1));
		Assert.Equal("1", Text("m_text_numCleaner"));
	}

	[Fact]
	public void ReplayAndHome_ReloadOnlyAfterYes_HomeShowsAnInterstitial()
	{
		Gameplay first = Game;
		Host.Do("replay");
		// Replay first asks for confirmation, and "no" keeps the same Gameplay and hides the
		// popup.
		Assert.Equal("Restart?", Host.Get<TMPro.TextMeshProUGUI>(Host.Get<PopupConfirm>(Game, "m_popupConfirm"), "m_textMessage").text);
		Host.Do("no");
		Assert.Same(first, Game);
		Assert.False(Host.Get<PopupConfirm>(Game, "m_popupConfirm").gameObject.activeSelf);

		Host.Do("home");
		Assert.Contains("[ironSource] interstitial", Log);
		Host.Do("yes");
		Assert.NotSame(first, Game);
		Assert.Equal(2, TileCount);
	}

	[Fact]
	public void Progress_FollowsTheHighestTile_UpgradeIsLogged()
	{
		SetBoard("4 4 . .");
		Host.Do("swipe ul");
		// 8 = 2^3, so progress reads 3 of 11 steps, with 2^11 being 2048.
		Assert.Equal("3/", Text("m_textProgress"));
		Assert.Equal(3/11f, Host.Get<Slider>(Game, "m_sliderProgress").value);
		Assert.Contains("[GameAnalytics] Upgrade 8", Log);
		Assert.Contains("[sound] NEW_NUMBER", Log);

		Host.Do("progress");
		DragonProgressView view = Host.Get<DragonProgressView>(Game, "m_dragonProgressView");
		Assert.Equal(3, Host.Get<GameObject[]>(view, "m_stageLocks").Count(stageLock => !stageLock.activeSelf));
		Host.Do("close");
		Assert.False(view.gameObject.activeSelf);
	}
}
