// The battle levels' scenes and the tutorial's (the engine's part, as Scenes.cs): what each holds for
// the game's code to find. The board: BoardManager, at half scale so that a square is 96 pixels, with its
// 10x10 squares (a battle's lakes blocked) under the object tagged "board", and its unit holder.
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public static partial class Scenes
{
	static readonly int[] Lakes = { 42, 43, 46, 47, 52, 53, 56, 57 };

	/// <summary>The stories whose panel only tells what to do on the board: the move closes them, so they have no next button.</summary>
	static readonly int[] MoveStories = { 2, 5, 7, 8, 11, 12, 14, 15 };
	const int StoryCount = 17;
	const int ProgressDotCount = 16;

	static partial void Levels()
	{
		Engine.RegisterScene(GameModel.BATTLE_LEVEL, () => Level<LevelManager>("LevelManager", false));
		Engine.RegisterScene(GameModel.QUICK_BATTLE_LEVEL, () => Level<QuickBattleManager>("QuickBattleManager", false));
		Engine.RegisterScene(GameModel.TUTORIAL_LEVEL, TutorialScene);
	}

	/// <summary>A level: the interface, the board, then its level manager, which finds them when it wakes.</summary>
	static T Level<T>(string name, bool tutorial) where T : LevelManager
	{
		CameraAndEventSystem();
		Persistent();
		Interface();
		Board(tutorial);
		return new GameObject(name).AddComponent<T>();
	}

	static void TutorialScene()
	{
		GameObject stories = new GameObject("StoryManager");
		stories.SetActive(false);
		for (int i = 0; i < StoryCount; i++)
		{
			GameObject panel = Child(stories, "StoryMenu_" + i);
			panel.SetActive(false);
			Child(panel, "Menu/Content/Title", typeof(Text), typeof(MultiLanguageComponent));
			Child(panel, "Menu/Content/Text", typeof(Text), typeof(MultiLanguageComponent));
			Child(panel, "Character", typeof(SkeletonAnimation));
			StoryMenu story = panel.AddComponent<StoryMenu>();
			story.tutorial = true;
			if (System.Array.IndexOf(MoveStories, i) < 0)
			{
				Button(panel, "Menu/NextButton", "NEXT").onClick.AddListener(story.NextClicked);
			}
		}
		stories.AddComponent<StoryManager>();
		stories.SetActive(true);

		// The level manager is made after the story manager, which it holds, and with its progress dots.
		CameraAndEventSystem();
		Persistent();
		Interface();
		Board(true);
		GameObject manager = new GameObject("TutorialManager");
		manager.SetActive(false);
		for (int i = 0; i < ProgressDotCount; i++)
		{
			GameObject dot = Child(manager, "ProgressDots/ProgressDot_" + i);
			Child(dot, "EmptyDot", typeof(Image)).GetComponent<Image>().sprite = Art("ProgressDotEmpty");
			Child(dot, "FilledDot", typeof(Image)).GetComponent<Image>().sprite = Art("ProgressDotFilled");
			dot.AddComponent<ProgressDot>();
		}
		manager.AddComponent<TutorialManager>();
		manager.SetActive(true);
	}

	/// <summary>The managers the levels use, where they are not alive yet (a level loaded first, as in a test).</summary>
	static void Persistent()
	{
		Manager<SoundEngine>("SoundEngine");
		Manager<GameModel>("GameModel");
		Manager<UnitSetupGenerator>("UnitSetupGenerator");
		Manager<StrategoAPI>("StrategoAPI");
		Manager<SaveAndLoad>("SaveAndLoad");
		Manager<ApplicationManager>("ApplicationManager");
		Manager<ResizeManager>("ResizeManager");
		Manager<LanguageManager>("LanguageManager");
		Manager<EventManager>("EventManager");
		Manager<ItemLibrary>("ItemLibrary");
		Manager<AdManager>("AdManager");
		Manager<ResourcePool>("ResourcePool");
		Multiplayer();
	}

	/// <summary>
	/// InterfaceManager with what its fields hold, each on a child of the field's name, as are the top
	/// bar's two players and their parts (two of a kind must not share one), and the bottom bar, hidden
	/// until a shop slides it in; its menus it makes itself.
	/// </summary>
	static InterfaceManager Interface()
	{
		GameObject root = new GameObject("InterfaceManager");
		root.SetActive(false);
		// The bottom bar shows the battle coins while a shop has slid it in.
		GameObject bottomBar = Child(root, "bottomBar");
		bottomBar.SetActive(false);
		BottomBar coins = bottomBar.AddComponent<BottomBar>();
		Button(bottomBar, "CoinsButton", null).onClick.AddListener(coins.CoinsPressed);
		Child(root, "loader", typeof(Loader)).SetActive(false);
		Child(root, "shopLoader", typeof(Loader)).SetActive(false);
		GameObject startBattleLoader = Child(root, "startBattleLoader");
		startBattleLoader.SetActive(false);
		Child(startBattleLoader, "searching/Text", typeof(Text)).GetComponent<Text>().text = "Searching for an opponent...";
		Child(startBattleLoader, "opponentFound/Text", typeof(Text)).GetComponent<Text>().text = "Opponent found";
		StartBattleLoader battleLoader = startBattleLoader.AddComponent<StartBattleLoader>();
		Button(startBattleLoader, "searching/AbortButton", "ABORT").onClick.AddListener(battleLoader.AbortSearchPressed);
		foreach (string popup in new[] { "notificationMenu", "closeGameMenu" })
		{
			GameObject notification = Child(root, popup);
			notification.SetActive(false);
			NotificationMenu menu = notification.AddComponent<NotificationMenu>();
			Button(notification, "leftButton", null).onClick.AddListener(menu.RedButtonClicked);
			Button(notification, "rightButton", null).onClick.AddListener(menu.BlueButtonClicked);
		}
		foreach (string side in new[] { "playerLeft", "playerRight" })
		{
			Child(root, "topbar/" + side + "/timer", typeof(Text));
			Child(root, "topbar/" + side + "/Icon", typeof(Image), typeof(AvatarScript));
			Child(root, "topbar/" + side + "/readyText", typeof(Text), typeof(MultiLanguageComponent));
		}
		GameObject quitButton = Child(root, "quitButton");
		InterfaceManager interfaceManager = root.AddComponent<InterfaceManager>();
		Button(quitButton, null, "CLOSE_GAME_TITLE").onClick.AddListener(interfaceManager.QuitButtonClicked);
		root.SetActive(true);
		return interfaceManager;
	}

	/// <summary>The board: BoardManager (set up as the scene sets it before it wakes) over the squares.</summary>
	static BoardManager Board(bool tutorial)
	{
		GameObject board = new GameObject("BoardManager");
		board.SetActive(false);
		board.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		board.AddComponent<FieldManager>();
		GameObject tiles = Child(board, "Board");
		tiles.tag = "board";
		for (int square = 0; square < 100; square++)
		{
			GameObject tile = Child(tiles, "Tile_" + StrategoUtil.GetXFromSquare(square) + "_" + StrategoUtil.GetYFromSquare(square));
			tile.transform.localPosition = new Vector3(StrategoUtil.GetXFromSquare(square), StrategoUtil.GetYFromSquare(square), 0);
			foreach (string part in new[] { "Highlight", "TouchHighlight", "tileImage0", "tileImage1", "tileImage2", "darkOverlay", "RedHighlight" })
			{
				GameObject art = Child(tile, part, typeof(SpriteRenderer));
				art.SetActive(part != "darkOverlay" && part != "RedHighlight");
				// The marks a player reads the board by: a square to move to, one not allowed, and the darkened field.
				if (part == "Highlight" || part == "darkOverlay" || part == "RedHighlight") art.GetComponent<SpriteRenderer>().sprite = Art(part);
			}
			tile.AddComponent<GridScript>();
			tile.AddComponent<BoxCollider2D>();
			// The tutorial's board has no lakes: its armies stand where a battle's lakes are.
			bool lake = !tutorial && System.Array.IndexOf(Lakes, square) >= 0;
			tile.AddComponent<Tile>().blocked = lake;
			tile.AddComponent<TileScript>().Blocked = lake;
		}
		BoardManager boardManager = board.AddComponent<BoardManager>();
		boardManager.tileWidth = 1;
		boardManager.tileHeight = 1;
		boardManager.IsTutorial = tutorial;
		board.SetActive(true);
		return boardManager;
	}

	/// <summary>Blank art by its name.</summary>
	static Sprite Art(string name)
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.name = name;
		return Sprite.Create(texture, new Rect(0, 0, 1, 1), Vector2.zero);
	}

	/// <summary>The object at a path of names under parent, made where missing, with the given components.</summary>
	static GameObject Child(GameObject parent, string path, params System.Type[] components)
	{
		Transform t = parent.transform;
		foreach (string name in path.Split('/'))
		{
			Transform next = t.Find(name);
			if (next == null)
			{
				next = new GameObject(name).transform;
				next.SetParent(t, false);
			}
			t = next;
		}
		foreach (System.Type component in components)
		{
			if (t.gameObject.GetComponent(component) == null) t.gameObject.AddComponent(component);
		}
		return t.gameObject;
	}

	/// <summary>A text showing a language key (set before the text wakes).</summary>
	static GameObject Label(GameObject parent, string path, string key)
	{
		GameObject label = Child(parent, path, typeof(Text));
		bool active = label.activeSelf;
		label.SetActive(false);
		label.AddComponent<MultiLanguageComponent>().key = key;
		label.SetActive(active);
		return label;
	}

	/// <summary>A button (at path under parent, or parent itself) with a label showing a language key.</summary>
	static Button Button(GameObject parent, string path, string key)
	{
		GameObject button = path == null ? parent : Child(parent, path, typeof(Image));
		if (button.GetComponent<Image>() == null) button.AddComponent<Image>();
		if (key != null) Label(button, "Text", key);
		return button.GetComponent<Button>() ?? button.AddComponent<Button>();
	}
}
