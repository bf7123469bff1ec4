using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tutorial's job through the scenes the start builds: the player reads each story panel to its
/// end and makes each move the tutorial asks for by tapping the piece it lets move and its square.
/// </summary>
[Collection("Engine")]
public class TutorialTests
{
	static void Tap(Component c)
	{
		Vector3 point = Camera.main.WorldToScreenPoint(c.transform.position);
		Engine.Run(ConsoleScreen.Execute("tap " + Mathf.RoundToInt(point.x) + " " + Mathf.RoundToInt(point.y)));
	}

	[Fact]
	public void TheTutorialRunsThroughEveryStepAndStoryAndGoesBackToTheMainMenu()
	{
		Engine.Reset();
		Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N")));
		Environment.SetEnvironmentVariable("GAMESERVER_URL", "http://127.0.0.1:9/");
		Scenes.Register();
		Engine.LoadSceneNow(GameModel.MAIN_MENU_LEVEL);
		List<string> opened = new List<string>();
		MenuBase.MenuDelegate onOpen = opened.Add;
		MenuBase.OnMenuOpen += onOpen;
		try
		{
			Application.LoadLevel(GameModel.TUTORIAL_LEVEL);
			Engine.Run(1f);
			int moves = 0, moved = 0;
			HashSet<string> texts = new HashSet<string>();
			UnityEngine.Object.FindObjectOfType<BoardManager>().OnUnitMoved += () => moved++;
			for (int i = 0; i < 200 && Application.loadedLevelName == GameModel.TUTORIAL_LEVEL; i++)
			{
				foreach (StoryMenu story in UnityEngine.Object.FindObjectsOfType<StoryMenu>()) texts.Add(story.transform.Find("Menu/Content/Text").GetComponent<Text>().text);
				Button next = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == "NextButton");
				if (next != null)
				{
					next.onClick.Invoke();
					Engine.Run(1f);
					continue;
				}
				foreach (UnitScript unit in UnityEngine.Object.FindObjectsOfType<UnitScript>().Where(u => u.infoObject.playerId == 1 && u.GetComponent<BoxCollider2D>().enabled).ToList())
				{
					Tap(unit);
					TileScript target = UnityEngine.Object.FindObjectsOfType<TileScript>().FirstOrDefault(t => t.Highlighted);
					if (target != null)
					{
						Tap(target);
						moves++;
						break;
					}
				}
				Engine.Run(3f);
			}

			Assert.Equal(GameModel.MAIN_MENU_LEVEL, Application.loadedLevelName);
			Assert.Equal(Enumerable.Range(0, 17).Select(n => "StoryMenu_" + n), opened.Where(n => n.StartsWith("StoryMenu_")).Distinct());
			// The player's 19 moves and the computer's 17 scripted ones.
			Assert.Equal(19, moves);
			Assert.Equal(36, moved);
			// Each of the 17 panels shows its own English text, not its key.
			Assert.Equal(17, texts.Count(t => t.Length > 0 && !t.StartsWith("TUTORIAL_TEXT_")));
			Assert.Contains("AttackAnimation(Clone)", opened);
			Assert.True(GameModel.Instance.PlayedTutorial);
		}
		finally
		{
			MenuBase.OnMenuOpen -= onOpen;
		}
	}
}

/// <summary>
/// The battle levels' jobs through the scenes the start builds, against the server stand-in started in
/// this process. The game plays Ann by tapping the board and pressing the menus' buttons; Bob plays
/// through an Sfs2X client of his own.
/// </summary>
[Collection("Engine")]
public class BattleLevelTests : IDisposable
{
	readonly GameServer _server;
	readonly SmartFox _bob = new SmartFox();
	readonly List<SFSEvent> _bobEvents = new List<SFSEvent>();
	int _bobId;

	public BattleLevelTests()
	{
		Engine.Reset();
		Harness.NewPhone();
		_server = Harness.StartServer();
		Scenes.Register();
		Engine.LoadSceneNow(GameModel.MAIN_MENU_LEVEL);
		// As the main menu sets it when it wakes (the game state is static).
		GameState.SetState(GameState.MAIN_MENU);
	}

	public void Dispose()
	{
		_bob.Disconnect();
		Engine.Reset();
		_server.Stop();
	}

	#region Helpers

	/// <summary>Runs frames until done holds (10 s at most); a frame is 1/30 s of game time.</summary>
	void Until(Func<bool> done, string what)
	{
		Harness.Until(done, what, Frame);
	}

	void Frame()
	{
		Engine.Step(1f / 30f);
		_bob.ProcessEvents();
		Thread.Sleep(5);
	}

	/// <summary>Ann registers, as the register menu has it done, and Bob logs in through his own client.</summary>
	void LogIn()
	{
		bool loggedIn = false;
		MultiplayerManager.Smartfox.OnLoginCompleted += () => loggedIn = true;
		MultiplayerManager.LoginHandler.Register("Ann", "ann@example.org", "secret1", AuthTypeId.STRATEGO);
		Until(() => loggedIn, "Ann's login");

		string token;
		using (HttpClient http = new HttpClient())
		{
			string reply = http.GetStringAsync("http://127.0.0.1:" + _server.Port + "/RegisterPlayer?authTypeId=1&password=secret1&displayName=Bob&email=bob@example.org").Result;
			JsonNode user = JsonNode.Parse(reply)["RegisterPlayerResult"]["User"];
			token = (string)user["UserToken"];
			_bobId = (int)user["PlayerId"];
		}
		foreach (string type in new[] { SFSEvent.LOGIN, SFSEvent.EXTENSION_RESPONSE, SFSEvent.INVITATION })
		{
			_bob.AddEventListener(type, e => _bobEvents.Add(e));
		}
		_bob.AddEventListener(SFSEvent.CONNECTION, e => _bob.Send(new LoginRequest(token, "", GameServer.Zone)));
		_bob.Connect(new ConfigData { Host = "127.0.0.1", Port = _server.RealtimePort, Zone = GameServer.Zone });
		Until(() => _bobEvents.Any(e => e.Type == SFSEvent.LOGIN), "Bob's login");
	}

	/// <summary>Ann, logged in, searches in the battle level and, paired with Bob, is in setup mode.</summary>
	void PairedInSetupMode()
	{
		LogIn();
		Application.LoadLevel(GameModel.BATTLE_LEVEL);
		Until(() => Kept(k => k.ByName("Ann").Searching) == GameVariationId.BATTLE, "Ann's search");
		BobSends("findOpponent", "gameId", 1, "gameVariationId", GameVariationId.BATTLE);
		Until(() => Shown<BattleFormationMenu>() != null, "the setup menu");
		Frame();
	}

	void BobSends(string cmd, params object[] keysAndValues)
	{
		ISFSObject p = new SFSObject();
		for (int i = 0; i < keysAndValues.Length; i += 2)
		{
			object value = keysAndValues[i + 1];
			if (value is int) p.PutInt((string)keysAndValues[i], (int)value);
			else if (value is bool) p.PutBool((string)keysAndValues[i], (bool)value);
			else p.PutIntArray((string)keysAndValues[i], (int[])value);
		}
		_bob.Send(new ExtensionRequest(cmd, p));
	}

	/// <summary>The parameters of Bob's last answer of that command, or null.</summary>
	ISFSObject BobGot(string cmd)
	{
		SFSEvent e = _bobEvents.LastOrDefault(x => x.Type == SFSEvent.EXTENSION_RESPONSE && (string)x.Params["cmd"] == cmd);
		return e != null ? (ISFSObject)e.Params["params"] : null;
	}

	int BobCount(string cmd)
	{
		return _bobEvents.Count(x => x.Type == SFSEvent.EXTENSION_RESPONSE && (string)x.Params["cmd"] == cmd);
	}

	/// <summary>A console command, then the frames of a person's pace that it asks for.</summary>
	void Command(string command)
	{
		for (float end = Time.time + ConsoleScreen.Execute(command); Time.time < end; ) Frame();
	}

	/// <summary>A finger's tap on the object's square, as the console's tap command does it.</summary>
	void Tap(Component c)
	{
		Vector3 point = Camera.main.WorldToScreenPoint(c.transform.position);
		Command("tap " + Mathf.RoundToInt(point.x) + " " + Mathf.RoundToInt(point.y));
	}

	static List<UnitScript> Units(int playerId)
	{
		return UnityEngine.Object.FindObjectsOfType<UnitScript>().Where(u => u.infoObject != null && u.infoObject.playerId == playerId).ToList();
	}

	static UnitScript UnitAt(int x, int y)
	{
		return UnityEngine.Object.FindObjectsOfType<UnitScript>().FirstOrDefault(u => u.infoObject != null && u.infoObject.x == x && u.infoObject.y == y);
	}

	/// <summary>Ann moves as a player does: she taps a piece of hers that shows a square to move to, then that square.</summary>
	Vector2 AnnMoves(Func<UnitScript, bool> which)
	{
		foreach (UnitScript unit in Units(GameModel.Instance.HumanPlayerId).Where(which).ToList())
		{
			Tap(unit);
			TileScript target = UnityEngine.Object.FindObjectsOfType<TileScript>().FirstOrDefault(t => t.Highlighted);
			if (target != null)
			{
				Vector2 to = new Vector2(target.gridX, target.gridY);
				Tap(target);
				return to;
			}
		}
		throw new InvalidOperationException("Ann has no move");
	}

	/// <summary>What the server keeps, read under its lock.</summary>
	T Kept<T>(Func<GameServer, T> read)
	{
		lock (_server.Lock) return read(_server);
	}

	static T Shown<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(m => m.gameObject.activeInHierarchy);
	}

	#endregion

	#region Job 1: quick battle

	/// <summary>
	/// Ann searches in the quick battle level and is paired with Bob; her random army goes to the
	/// server and the board shows both armies, hers with their ranks and Bob's hidden. She moves by
	/// tapping, her turn's timer running; Bob's scout attacks down a lane, the attack animation shows
	/// the result and the survivor stays revealed, the loser in the graveyard; Bob surrenders, and Ann
	/// sees the victory screen while Bob is told of his defeat.
	/// </summary>
	[Fact]
	public void AQuickBattleIsPlayedByTappingToTheVictoryScreen()
	{
		LogIn();
		List<UnitInfoObject> annsArmy = null;
		UnitSetupGenerator.Instance.OnSetupGeneratedPlayer1 += (id, original, units) => annsArmy = units;
		Application.LoadLevel(GameModel.QUICK_BATTLE_LEVEL);
		Until(() => Kept(k => k.ByName("Ann").Searching) == GameVariationId.QUICK_BATTLE, "Ann's search");
		Assert.NotNull(Shown<StartBattleLoader>());

		BobSends("findOpponent", "gameId", 1, "gameVariationId", GameVariationId.QUICK_BATTLE);
		Until(() => annsArmy != null, "Ann's army");
		Assert.Equal(10, annsArmy.Count);
		// Bob's scout stands at the head of a lane (in the server's squares, Ann's columns mirrored) where Ann has a piece.
		UnitInfoObject lanePiece = annsArmy.Where(u => new[] { 0, 1, 4, 5, 8, 9 }.Contains(u.x) && !annsArmy.Any(o => o.x == u.x && o.y > u.y))
			.First(u => u.rank != StrategoPiece.FLAG);
		int lane = 9 - lanePiece.x;
		int[] bobsSetup = new int[40];
		bobsSetup[lane] = StrategoPiece.SCOUT + 1;
		int[] others = { 2, 3, 3, 11, 11, 10, 9, 1, 0 };
		for (int i = 0, square = 0; i < others.Length; square++)
		{
			if (square != lane) bobsSetup[square] = others[i++] + 1;
		}
		BobSends("setupGame", "setup", bobsSetup);
		BobSends("ready", "playerId", _bobId, "ready", true, "boardStyle", 62, "unitStyle", 229);
		Until(() => BobGot("gameBoard") != null, "the board");
		BobSends("readyToPlay");
		Until(() => GameState.State == GameState.BATTLE_BUSY, "the battle's start");

		Assert.Null(Shown<StartBattleLoader>());
		Assert.Equal(1, GameModel.Instance.HumanPlayerId);
		Assert.Equal(10, Units(1).Count);
		Assert.Equal(10, Units(2).Count);
		Assert.All(Units(1), u => Assert.Equal(StrategoUtil.GetRankLabel(u.infoObject.rank), u.fieldUnitLabel.text.text));
		Assert.All(Units(2), u => Assert.False(u.fieldUnitLabel.text.gameObject.activeSelf));
		Engine.Step(1f);
		Assert.Matches("\\d\\d:\\d\\d", UnityEngine.Object.FindObjectOfType<TopBar>().GetComponentsInChildren<TopbarPlayerTimer>()[0].GetComponent<Text>().text);

		// Ann moves a piece off the lane, and the move reaches Bob.
		Vector2 to = AnnMoves(u => u.infoObject.x != lanePiece.x);
		Until(() => BobGot("moveResult") != null, "Ann's move at Bob");
		Until(() => UnitAt((int)to.x, (int)to.y) != null, "Ann's piece on its new square");

		// Bob's scout runs down the lane onto Ann's first piece.
		UnitInfoObject target = Units(1).Select(u => u.infoObject).Where(u => u.x == lanePiece.x).OrderByDescending(u => u.y).First();
		int targetRank = target.rank;
		BobSends("makeMove", "from", 60 + lane, "to", target.y * 10 + lane);
		Until(() => Shown<AttackAnimationMenu>() != null, "the attack animation");
		AttackAnimationMenu attack = Shown<AttackAnimationMenu>();
		float shown = Time.time;
		int result = Move.winner(2, targetRank);
		Until(() => attack.resultTxt.gameObject.activeSelf && attack.resultTxt.GetComponent<Text>().text != "", "the battle's result");
		Assert.Equal(LanguageManager.Instance.GetText("result_" + (result == Move.TIE ? 0 : result == Move.WIN ? 2 : 1)), attack.resultTxt.GetComponent<Text>().text);
		Until(() => !attack.gameObject.activeSelf, "the animation's end");
		// It closes 2.3 s after the winner's background (at 1.66 s), the result shown meanwhile.
		Assert.True(Time.time - shown >= 1.66f + 2.3f, "closed after " + (Time.time - shown) + " s");
		Frame();
		UnitScript survivor = UnitAt(target.x, target.y);
		if (result == Move.LOSS)
		{
			Assert.Equal(1, survivor.infoObject.playerId);
		}
		else if (result == Move.WIN)
		{
			Assert.Equal(2, survivor.infoObject.playerId);
			Assert.Equal("2", survivor.fieldUnitLabel.text.text);
			Assert.True(survivor.fieldUnitLabel.text.gameObject.activeSelf);
		}
		UnityEngine.Object.FindObjectOfType<InterfaceManager>().ShowGaveyardMenu();
		GraveyardMenu graveyard = Shown<GraveyardMenu>();
		Transform defeated = result == Move.LOSS ? graveyard.player2Units.Find("Unit_2") : graveyard.player1Units.Find("Unit_" + targetRank);
		Assert.StartsWith("1/", defeated.GetComponentInChildren<Text>(true).text);

		BobSends("surrender");
		Until(() => Shown<VictoryDefeatMenu>() != null, "the victory screen");
		Assert.Equal(1, BobGot("gameOver").GetInt("winner"));
		Assert.Equal(LanguageManager.Instance.GetText("VICTORY").ToUpper(), Shown<VictoryDefeatMenu>().textBanner.GetComponent<Text>().text);
		Assert.Equal(LanguageManager.Instance.GetText("SURRENDER_WON").ToUpper(), Shown<VictoryDefeatMenu>().textTitle.GetComponent<Text>().text);
		Assert.Equal(GameState.BATTLE_ENDED, GameState.State);
	}

	#endregion

	#region Job 2: regular battle

	static string Formation(IEnumerable<UnitInfoObject> units)
	{
		return string.Join(" ", units.OrderBy(u => u.y * 10 + u.x).Select(u => u.rank + "@" + u.x + "," + u.y));
	}

	/// <summary>Ann swaps two of her pieces of different rank by tapping them; their squares are swapped.</summary>
	void AnnSwaps(UnitScript first, UnitScript second)
	{
		Vector2 firstAt = first.GetGridPos(), secondAt = second.GetGridPos();
		Tap(first);
		Tap(second);
		Assert.Equal(secondAt, first.GetGridPos());
		Assert.Equal(firstAt, second.GetGridPos());
	}

	/// <summary>
	/// Ann searches in the battle level and, paired with Bob, arranges her army in setup mode while the
	/// setup timer runs: she swaps two pieces by tapping them and saves the setup from the save menu,
	/// swaps again, then loads the saved setup from the load menu, and presses ready. Bob's setup and
	/// ready start the battle with her saved army on the board; she moves, Bob surrenders, and the
	/// victory screen shows her rating before and after.
	/// </summary>
	[Fact]
	public void ARegularBattleIsArrangedInSetupModeThenPlayed()
	{
		PairedInSetupMode();
		Assert.Equal(40, Units(1).Count);
		Assert.Matches("06:\\d\\d", Shown<BattleFormationMenu>().setupTimer.GetComponent<Text>().text);

		UnitScript front = Units(1).First(u => u.infoObject.y == 3);
		AnnSwaps(front, Units(1).First(u => u.infoObject.rank != front.infoObject.rank));
		string saved = Formation(Units(1).Select(u => u.infoObject));
		Shown<BattleFormationMenu>().SavePressed();
		Until(() => Shown<LoadSaveSetupMenu>() != null, "the save menu");
		Shown<LoadSaveSetupMenu>().GetComponentsInChildren<LoadSaveSetupMenuItem>()[0].onButtonPressed();
		Command("type InterfaceManager/menuHolder/Load-Save-SetupMenu(Clone)/ActiveContainer/#1/input Wall");
		Shown<LoadSaveSetupMenu>().OnSubmit();
		Until(() => Kept(k => k.ByName("Ann").Setups.Count) == 1, "the setup saved");
		AnnSwaps(front, Units(1).First(u => u.infoObject.rank != front.infoObject.rank));
		Assert.NotEqual(saved, Formation(Units(1).Select(u => u.infoObject)));

		Shown<BattleFormationMenu>().LoadPressed();
		Until(() => Shown<LoadSaveSetupMenu>() != null && Shown<LoadSaveSetupMenu>().transform.Find("ActiveContainer/Wall") != null, "the load menu");
		LoadSaveSetupMenu loadMenu = Shown<LoadSaveSetupMenu>();
		loadMenu.transform.Find("ActiveContainer/Wall").GetComponent<LoadSaveSetupMenuItem>().onButtonPressed();
		loadMenu.OnSubmit();
		Until(() => Formation(Units(1).Select(u => u.infoObject)) == saved, "the saved setup on the board");

		Shown<BattleFormationMenu>().BattleClicked();
		int[] bobsSetup = new int[40];
		new[] { 1, 12, 4, 3, 11, 12, 11, 10, 9, 2 }.CopyTo(bobsSetup, 0);
		BobSends("setupGame", "setup", bobsSetup);
		BobSends("ready", "playerId", _bobId, "ready", true, "boardStyle", 62, "unitStyle", 229);
		Until(() => BobGot("gameBoard") != null, "the board");
		BobSends("readyToPlay");
		Until(() => GameState.State == GameState.BATTLE_BUSY, "the battle's start");
		Assert.Null(Shown<BattleFormationMenu>());
		Assert.Equal(saved, Formation(Units(1).Select(u => u.infoObject)));
		Assert.Equal(10, Units(2).Count);

		AnnMoves(u => true);
		Until(() => BobGot("moveResult") != null, "Ann's move at Bob");
		int rating = MultiplayerManager.Profiles.UserProfileData.rating;
		BobSends("surrender");
		Until(() => Shown<VictoryDefeatMenu>() != null, "the victory screen");
		VictoryDefeatMenu victory = Shown<VictoryDefeatMenu>();
		Assert.Equal(rating.ToString(), victory.textELORankOldValue.GetComponent<Text>().text);
		Until(() => victory.textELORankValue.GetComponent<Text>().text != rating.ToString(), "the new rating");
		Assert.Equal(Kept(k => k.ByName("Ann").Rating).ToString(), victory.textELORankValue.GetComponent<Text>().text);
	}

	#endregion

	#region The rules the jobs rest on

	/// <summary>Game time passes in long frames, the server keeping the connection alive in each.</summary>
	void Pass(float seconds)
	{
		_server.KeepAliveSeconds = 0.05;
		for (float end = Time.time + seconds; Time.time < end; )
		{
			Engine.Step(Mathf.Min(8f, end - Time.time));
			_bob.ProcessEvents();
			Thread.Sleep(110);
		}
	}

	/// <summary>Ann taps one of her pieces and the square it is to go to.</summary>
	void AnnMovesTo(UnitScript unit, int x, int y)
	{
		Tap(unit);
		TileScript tile = UnityEngine.Object.FindObjectsOfType<TileScript>().First(t => t.gridX == x && t.gridY == y);
		Assert.True(tile.Highlighted, "no move to " + x + "," + y);
		Tap(tile);
	}

	/// <summary>
	/// On seat 2 Ann's army stands in the board's rows 6-9 and is drawn at the bottom: each square
	/// she taps is the one the server gets, also after she picks another board style. Bob's reply,
	/// sent while her move still slides, is played once her move has ended; her piece walks down a
	/// lane and takes Bob's flag, which ends the battle for both with the flag's victory.
	/// </summary>
	[Fact]
	public void OnSeatTwoTheTappedSquaresReachTheServerAndTakingTheFlagWins()
	{
		LogIn();
		List<UnitInfoObject> annsArmy = null;
		UnitSetupGenerator.Instance.OnSetupGeneratedPlayer1 += (id, original, units) => annsArmy = units;
		BobSends("findOpponent", "gameId", 1, "gameVariationId", GameVariationId.QUICK_BATTLE);
		Until(() => Kept(k => k.ByName("Bob").Searching) == GameVariationId.QUICK_BATTLE, "Bob's search");
		Application.LoadLevel(GameModel.QUICK_BATTLE_LEVEL);
		Until(() => annsArmy != null, "Ann's army");
		// Ann's front piece that can move, in a lane; Bob's flag stands at the lane's other end, his
		// scout on his back row.
		UnitInfoObject walker = annsArmy.Where(u => new[] { 0, 1, 4, 5, 8, 9 }.Contains(u.x) && u.rank != StrategoPiece.FLAG && u.rank != StrategoPiece.BOMB
			&& !annsArmy.Any(o => o.x == u.x && o.y > u.y)).First();
		int lane = walker.x;
		int[] bobsSetup = new int[40];
		bobsSetup[9 - lane] = StrategoPiece.FLAG + 1;
		bobsSetup[35] = StrategoPiece.SCOUT + 1;
		BobSends("setupGame", "setup", bobsSetup);
		BobSends("ready", "playerId", _bobId, "ready", true, "boardStyle", 62, "unitStyle", 229);
		Until(() => BobGot("gameBoard") != null, "the board");
		BobSends("readyToPlay");
		Until(() => GameState.State == GameState.BATTLE_BUSY, "the battle's start");
		Assert.Equal(2, GameModel.Instance.HumanPlayerId);

		UnitScript piece = UnitAt(lane, 9 - walker.y);
		Assert.Equal(walker.rank, piece.infoObject.rank);
		Assert.True(Camera.main.WorldToScreenPoint(piece.transform.position).y < Screen.height / 2f, "Ann's army at the bottom");
		Assert.True(Camera.main.WorldToScreenPoint(UnitAt(lane, 3).transform.position).y > Screen.height / 2f, "Bob's at the top");

		int bobMoves = 0;
		for (int y = piece.infoObject.y - 1; y >= 3; y--)
		{
			if (bobMoves == 1)
			{
				// Ann picks another board style in the battle (as the board select menu applies it):
				// the board takes the style, and its squares keep their rows.
				MultiplayerManager.Profiles.UserProfileData.UpdateBoardStyleId(72);
				UnityEngine.Object.FindObjectOfType<InterfaceManager>().OnSettingsApplied();
				Frame();
				Frame();
				Assert.NotNull(GameObject.Find("BoardManager/BoardStyle_72"));
			}
			// Bob's scout goes back and forth on his back row.
			int from = bobMoves % 2 == 0 ? 4 : 14, to = bobMoves % 2 == 0 ? 14 : 4;
			BobSends("makeMove", "from", from, "to", to);
			bobMoves++;
			Until(() => UnitAt(to % 10, to / 10) != null && piece.GetComponent<BoxCollider2D>().enabled, "Bob's move on Ann's board");
			AnnMovesTo(piece, lane, y);
			Until(() => BobCount("moveResult") + BobCount("battleResult") == 2 * bobMoves, "Ann's move at Bob");
			Assert.Equal((y + 1) * 10 + lane, (BobGot("battleResult") ?? BobGot("moveResult")).GetInt("from"));
		}

		Until(() => Shown<VictoryDefeatMenu>() != null, "the victory screen");
		Assert.Equal(2, BobGot("gameOver").GetInt("winner"));
		Assert.Equal("FLAG_CAPTURED", BobGot("gameOver").GetUtfString("reason"));
		Assert.Equal(LanguageManager.Instance.GetText("FLAG_CAPTURED_WON").ToUpper(), Shown<VictoryDefeatMenu>().textTitle.GetComponent<Text>().text);
		Assert.True(Shown<VictoryDefeatMenu>().bannerBlue.gameObject.activeSelf);
	}

	/// <summary>
	/// A challenge Bob accepted loads the battle level (as the main menu does), which starts from the
	/// battle the challenge made, without a search: the setup menu opens with Bob as the opponent.
	/// </summary>
	[Fact]
	public void AnAcceptedChallengesBattleStartsWithoutASearch()
	{
		LogIn();
		int variation = 0;
		MultiplayerManager.Challenge.OnChallengeSend += (name, timer) => { };
		MultiplayerManager.Challenge.OnChallengeAccepted += (gameVariationId, resume) => variation = gameVariationId;
		MultiplayerManager.Challenge.SendChallenge("Bob", GameVariationId.BATTLE);
		Until(() => _bobEvents.Any(e => e.Type == SFSEvent.INVITATION), "the invitation");
		_bob.Send(new InvitationReplyRequest((Sfs2X.Entities.Invitation.Invitation)_bobEvents.Last(e => e.Type == SFSEvent.INVITATION).Params["invitation"], true));
		Until(() => variation != 0 && BobGot("initGame") != null, "the challenge's battle");

		Application.LoadLevel(GameModel.Instance.GetLevelName(variation));
		Until(() => Shown<BattleFormationMenu>() != null, "the setup menu");
		Assert.Equal(0, Kept(k => k.ByName("Ann").Searching));
		Assert.Null(Shown<StartBattleLoader>());
		Assert.Equal("Bob", GameObject.Find("InterfaceManager/topbar/playerRight/nameText").GetComponent<Text>().text);
		Assert.Equal(40, Units(1).Count);
	}

	/// <summary>Ann leaves her setup as it is: when the setup timer runs out, her setup goes as if she pressed ready.</summary>
	[Fact]
	public void TheSetupTimerStartsTheBattleWhenReadyIsNotPressed()
	{
		PairedInSetupMode();
		string arranged = Formation(Units(1).Select(u => u.infoObject));
		int[] bobsSetup = new int[40];
		new[] { 1, 12, 3 }.CopyTo(bobsSetup, 0);
		BobSends("setupGame", "setup", bobsSetup);
		BobSends("ready", "playerId", _bobId, "ready", true, "boardStyle", 62, "unitStyle", 229);

		Pass(385f);
		Assert.Null(BobGot("gameBoard"));
		Pass(8f);
		Until(() => BobGot("gameBoard") != null, "the board");
		BobSends("readyToPlay");
		Until(() => GameState.State == GameState.BATTLE_BUSY, "the battle's start");
		Assert.Equal(arranged, Formation(Units(1).Select(u => u.infoObject)));
	}

	#endregion
}
