// The start: a console program that plays Unity's part for the "Gameplay" scene. It builds the
// scene's objects and sets their serialized fields as the scene file would, runs the frame loop,
// turns the commands read from standard input into touches and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Object = UnityEngine.Object;

/// <summary>
/// Keeps no game state of its own: Do and Show look up Gameplay, the popup and the promotions again
/// on each call, because Start and any scene load build new objects.
/// </summary>
public static class Host
{
	// An exact binary fraction, so timers add up without drift.
	const float FRAME_TIME = 1f/32;
	/// <summary>
	/// Private and static fields too, so Set, Get and Wire can reach the private [SerializeField]
	/// fields that a scene file would fill.
	/// </summary>
	const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	static void Main()
	{
		Start();
		Console.WriteLine(Show());
		string line;
		while((line = Console.ReadLine()) != null && line.Trim() != "exit")
		{
			Do(line);
			Console.WriteLine(Show());
		}
		Engine.Broadcast("OnApplicationQuit");
	}

	/// <summary>
	/// Builds the "Gameplay" scene anew and runs its first frames.
	/// </summary>
	public static void Start()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.Reset();
		// Any SceneManager.LoadScene the game makes rebuilds through BuildScene at the start of
		// the next frame. The scene name is ignored, so every load builds this same scene.
		SceneManager.builder = BuildScene;
		BuildScene("Gameplay");
		// Sixteen frames of 1/32 s, which send every Start and let the opening tweens and
		// coroutines run. Awake and OnEnable already ran while BuildScene added components.
		Frames(0.5f);
	}

	static void BuildScene(string sceneName)
	{
		// On the 1920-pixel-high screen this makes one world unit 1920/(2*4.8) = 200 pixels, the
		// scale Touch relies on.
		New<Camera>("Main Camera", null).orthographicSize = 4.8f;
		Canvas canvas = New<Canvas>("Canvas", null);
		canvas.transform.localPosition = new Vector3(Screen.width/2f, Screen.height/2f, 0);

		GameObject tilePrefab = new GameObject("TileNumber", typeof(SpriteRenderer));
		tilePrefab.SetActive(false);
		// Sprites are named 2, 4, ... 2048 (1 << v for v = 1..11), so Cell prints a tile's number
		// from its sprite's name. For example, value 3 takes m_numberSprites[2], named 8.
		Set(tilePrefab.AddComponent<TileNumber>(), "m_numberSprites", Enumerable.Range(1, 11).Select(v => new Sprite { name = (1 << v).ToString() }).ToArray());
		GameObjectPool pool = New<GameObjectPool>("TilePool", null);
		Set(pool, "m_prefab", tilePrefab);

		// New adds each component to an active object, so Gameplay's Awake and OnEnable run here,
		// before the Set calls that follow. All its fields are in place by Start, which the first
		// frame sends.
		Gameplay gameplay = New<Gameplay>("Gameplay", canvas.transform);
		Set(gameplay, "m_mainCanvas", canvas);
		Set(gameplay, "m_tileNumberPools", pool);
		Set(gameplay, "m_gameBoard", New<GameBoard2>("Board", null));
		Set(gameplay, "spriteVictory", new Sprite { name = "victory" });
		Set(gameplay, "spriteGameover", new Sprite { name = "game over" });
		Set(gameplay, "m_handPoint", New<RectTransform>("HandPoint", New<RectTransform>("Tutorial", canvas.transform)));
		RectTransform endPanel = New<RectTransform>("EndGame", canvas.transform);
		endPanel.gameObject.SetActive(false);
		Set(gameplay, "imageEndgame", New<Image>("EndImage", endPanel));
		// Comes after the Set calls because Wire leaves any field that already holds a value. Each
		// serialized field still empty gets a new child here.
		Wire(gameplay);
		Get<PopupConfirm>(gameplay, "m_popupConfirm").gameObject.SetActive(false);
		DragonProgressView progressView = Get<DragonProgressView>(gameplay, "m_dragonProgressView");
		// A GameObject array is neither a GameObject nor a Component field, so Wire leaves it
		// empty. The eleven locks, one per stage, are made here, and Show counts the inactive
		// ones.
		Set(progressView, "m_stageLocks", Enumerable.Range(1, 11).Select(i => New<RectTransform>("Lock" + i, progressView.transform).gameObject).ToArray());

		SoundManager sound = New<SoundManager>("SoundManager", null);
		// There is one clip per Effect, named after it and in enum order, so (int)effect finds its
		// own clip: SCORE, the fifth, is index 4.
		Set(sound, "m_effectClips", Enum.GetNames(typeof(SoundManager.Effect)).Select(n => new AudioClip { name = n }).ToArray());
		Wire(sound);
		Get<AudioSource>(sound, "m_musicSource").clip = new AudioClip { name = "music" };

		IGPController igp = New<IGPController>("IGP", canvas.transform);
		Set(igp, "thisGameID", ThisGameID.Game3);
		Wire(igp);

		// A copy destroys itself in Awake while the first banner lives on.
		IGPControl120x52 banner = New<IGPControl120x52>("Banner", null);
		if(banner == IGPControl120x52.instance)
		{
			Set(banner, "timeInter", 10);
			Set(banner, "timeInterChange", 30);
			Set(banner, "thisGameID", ThisGame120x52ID.Game3);
			Wire(banner);
		}
	}

	/// <summary>
	/// The object carries a RectTransform and is parented before T is added, so
	/// New&lt;RectTransform&gt; returns that transform and a script's Awake already sees its
	/// parent.
	/// </summary>
	static T New<T>(string name, Transform parent) where T : Component
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	/// <summary>
	/// Sets each serialized reference still empty to a new child with that component, and does the
	/// same inside the game's own components.
	/// </summary>
	static void Wire(Component owner)
	{
		foreach(FieldInfo field in owner.GetType().GetFields(FIELDS))
		{
			Type type = field.FieldType;
			bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
			if(!serialized || field.GetValue(owner) != null || !(type == typeof(GameObject) || type.IsSubclassOf(typeof(Component))))
				continue;
			GameObject go = New<RectTransform>(field.Name, owner.transform).gameObject;
			// The child already has a RectTransform, so a RectTransform field takes it from
			// GetComponent instead of adding a second transform. A GameObject field gets the bare
			// child.
			Component value = type == typeof(GameObject) ? null : go.GetComponent(type) ?? go.AddComponent(type);
			field.SetValue(owner, (object)value ?? go);
			if(value is MonoBehaviour && type.Assembly == typeof(Gameplay).Assembly)
				Wire(value);
		}
	}

	/// <summary>
	/// Looks the field up by exact name on the runtime type. An unknown name gives a null FieldInfo
	/// and so a NullReferenceException.
	/// </summary>
	public static void Set(object owner, string field, object value)
	{
		owner.GetType().GetField(field, FIELDS).SetValue(owner, value);
	}

	public static T Get<T>(object owner, string field)
	{
		return (T)owner.GetType().GetField(field, FIELDS).GetValue(owner);
	}

	/// <summary>
	/// Runs ceil(seconds*32) frames of exactly 1/32 s: 0.5 gives 16, 0.1 gives 4 (elapsed 0,
	/// .03125, .0625, .09375), and zero or less gives none.
	/// </summary>
	public static void Frames(float seconds)
	{
		for(float elapsed = 0; elapsed < seconds; elapsed += FRAME_TIME)
			Engine.Frame(FRAME_TIME);
	}

	/// <summary>
	/// Does what a user's touch would, then runs half a second of frames (wait runs its own).
	/// </summary>
	public static void Do(string line)
	{
		// Extra spaces drop out of words, but the switch matches the whole trimmed line, so "swipe
		// ul" with two spaces is reported as unknown.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 0)
			return;
		Gameplay gameplay = Object.FindObjectOfType<Gameplay>();
		PopupConfirm popup = Get<PopupConfirm>(gameplay, "m_popupConfirm");
		IGPController igp = IGPController.instance;
		IGPControl120x52 banner = IGPControl120x52.instance;
		switch(line.Trim())
		{
			case "swipe ul": case "swipe ur": case "swipe dl": case "swipe dr":
				Vector3 start = new Vector3(Screen.width/2f, Screen.height/2f, 0);
				Input.mousePosition = start;
				gameplay.OnMouseDown_TouchArea();
				// words[1] holds two letters: the first picks down or up, the second left or
				// right, each 100 pixels from the centre. "dl" ends at (440, 860).
				Input.mousePosition = start + new Vector3(words[1][1] == 'l' ? -100 : 100, words[1][0] == 'd' ? -100 : 100, 0);
				Frames(0.5f);
				gameplay.OnMouseUp_TouchArea();
				break;
			case "undo": Press(gameplay, "m_buttonUndo", gameplay.OnUndo); break;
			case "replay": Press(gameplay, "m_buttonReplay", gameplay.OnReplay); break;
			case "home": Press(gameplay, "m_buttonHome", gameplay.OnQuit); break;
			case "magic": gameplay.OnMagic_Clicked(); break;
			case "cancel": gameplay.OnCancelMagic_Clicked(); break;
			case "cleaner": gameplay.OnCleaner_Clicked(); break;
			case "progress": gameplay.OnProgress_Clicked(); break;
			case "close": Get<DragonProgressView>(gameplay, "m_dragonProgressView").gameObject.SetActive(false); break;
			// Acts only while the popup is shown, so a stray yes cannot run the last stored action
			// again.
			case "yes": if(popup.gameObject.activeSelf) popup.OnYes_Clicked(); break;
			case "no": if(popup.gameObject.activeSelf) popup.OnNo_Clicked(); break;
			case "igp show": igp.OnShow(); break;
			case "igp hide": if(Shown(igp)) igp.OnHide(); break;
			case "igp next": if(Shown(igp)) igp.SetUpNextVideo(); break;
			case "igp store": if(Shown(igp)) igp.GotoStore(); break;
			case "banner": if(Shown(banner)) banner.GotoStore(); break;
			case "pause":
				Engine.Broadcast("OnApplicationPause", true);
				Engine.Broadcast("OnApplicationPause", false);
				break;
			default:
				if(words[0] == "cell" && words.Length == 3)
					Touch(gameplay, int.Parse(words[1]), int.Parse(words[2]));
				else if(words[0] == "wait" && words.Length == 2)
				{
					Frames(float.Parse(words[1], CultureInfo.InvariantCulture));
					// Returns before the shared half second, so "wait 2" runs exactly 64 frames.
					return;
				}
				else
					Console.WriteLine("unknown command: " + line);
				break;
		}
		Frames(0.5f);
	}

	// A button answers only while it is shown and interactable.
	static void Press(Gameplay gameplay, string buttonField, Action onClick)
	{
		Button button = Get<Button>(gameplay, buttonField);
		if(button.interactable && button.gameObject.activeInHierarchy)
			onClick();
	}

	// Presses on board cell [x, y] at its screen point.
	static void Touch(Gameplay gameplay, int x, int y)
	{
		Vector3 world = Get<GameBoard2>(gameplay, "m_gameBoard").BackgroundTiles[x, y].position;
		// This is the camera's mapping inverted, with camera and board at the origin. Cell [0, 0]
		// at world (0, 2.1) lands on screen (540, 1380) at 200 pixels a unit.
		float pixels = Screen.height/(2*Camera.main.orthographicSize);
		Input.mousePosition = new Vector3(Screen.width/2f + world.x*pixels, Screen.height/2f + world.y*pixels, 0);
		gameplay.OnMouseDown_TouchArea();
		gameplay.OnMouseUp_TouchArea();
	}

	static bool Shown(Component promotion)
	{
		return Get<RectTransform>(promotion, "IGPPanel").gameObject.activeSelf;
	}

	/// <summary>
	/// What board cell [x, y] shows: its tile's number, or "." when empty.
	/// </summary>
	public static string Cell(int x, int y)
	{
		Transform cell = Get<GameBoard2>(Object.FindObjectOfType<Gameplay>(), "m_gameBoard").BackgroundTiles[x, y];
		bool shown = cell.childCount > 0 && cell.GetChild(0).gameObject.activeSelf;
		return shown ? cell.GetChild(0).GetComponent<SpriteRenderer>().sprite.name : ".";
	}

	public static string Show()
	{
		Gameplay gameplay = Object.FindObjectOfType<Gameplay>();
		Func<Component, string, string> text = (owner, field) => Get<TextMeshProUGUI>(owner, field).text;
		StringBuilder screen = new StringBuilder();
		// Row x lists cells [x, 0] to [x, 3], each padded to six characters, so the diamond prints
		// as a square grid.
		for(int x = 0; x < 4; x++)
			screen.AppendLine(string.Concat(Enumerable.Range(0, 4).Select(y => Cell(x, y).PadLeft(6))));
		screen.AppendLine($"score {text(gameplay, "m_scoreText")}  best {text(gameplay, "m_bestscoreText")}  time {text(gameplay, "m_textTime")}  progress {text(gameplay, "m_textProgress")}");
		screen.AppendLine($"undo {text(gameplay, "m_text_numUndo")}  magic {text(gameplay, "m_text_numMagic")}  cleaner {text(gameplay, "m_text_numCleaner")}");
		PopupConfirm popup = Get<PopupConfirm>(gameplay, "m_popupConfirm");
		if(popup.gameObject.activeSelf)
			screen.AppendLine("popup: " + text(popup, "m_textMessage") + " (yes/no)");
		Image endImage = Get<Image>(gameplay, "imageEndgame");
		if(endImage.transform.parent.gameObject.activeSelf)
			screen.AppendLine("end screen: " + endImage.sprite.name);
		DragonProgressView progressView = Get<DragonProgressView>(gameplay, "m_dragonProgressView");
		if(progressView.gameObject.activeSelf)
			screen.AppendLine($"progress view: {Get<GameObject[]>(progressView, "m_stageLocks").Count(l => !l.activeSelf)} of 11 stages unlocked");
		IGPController igp = IGPController.instance;
		screen.AppendLine(!Shown(igp) ? "igp: hidden" : $"igp: {Get<Text>(igp, "gameNameText").text} \"{Get<Text>(igp, "promotionText").text}\" video {Get<MediaPlayerCtrl>(igp, "videoManager").m_strFileName}");
		IGPControl120x52 banner = IGPControl120x52.instance;
		Sprite icon = Get<Image>(banner, "icon").sprite;
		screen.Append(!Shown(banner) ? "banner: hidden" : $"banner: {Get<Text>(banner, "gameNameText").text}  people {Get<Text>(banner, "numPeopleText").text}  icon {(icon == null ? "none" : icon.name)}  video {Get<MediaPlayerCtrl>(banner, "videoManager").m_strFileName}");
		return screen.ToString();
	}
}
