using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

/// <summary>
/// Issue 8's jobs (accounts, profile, shop, saved setups, rankings) from the start's "MPMainMenu"
/// scene, driven through the console screen as a player drives the running start, against the server
/// stand-in started in this process on a free port. Services reaches it through Request and reports
/// each call to ConnectionHandler as the scene joins them.
/// </summary>
[Collection("Engine")]
public class ServicesTests : IDisposable
{
	const string Menus = "InterfaceManager/menuHolder/";
	const string StartMenu = "Canvas/MainMenu/startMenu/";
	const string Register = "Canvas/MainMenu/registerMenu/";
	const string Login = "Canvas/MainMenu/loginMenu/";
	const string Popup = "InterfaceManager/notificationMenu/";
	readonly GameServer _server;
	SmartFox _bob;

	public ServicesTests()
	{
		_server = StartServer();
		Scenes.Register();
	}

	public void Dispose()
	{
		if (_bob != null) _bob.Disconnect();
		Environment.SetEnvironmentVariable("SIGNIN_TEST_ID", null);
		Environment.SetEnvironmentVariable("SIGNIN_TEST_NAME", null);
		Environment.SetEnvironmentVariable("MIN_BUILD_VERSION", null);
		Engine.Reset();
		_server.Stop();
	}

	#region Helpers

	/// <summary>
	/// The game starts as a new process, on a phone whose PlayerPrefs are empty, or hold the saved
	/// credentials of the player with that e-mail. Statics that a new process would have fresh are
	/// made so: LanguageManager's and SaveAndLoad's first-instance flags and the sign-in plug-in's
	/// listeners and state.
	/// </summary>
	void StartGame(string savedEmail = null, bool accepted = true)
	{
		Engine.Reset();
		FreshStatics();
		foreach (FieldInfo field in typeof(SPFacebook).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			field.SetValue(SPFacebook.instance, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
		}
		if (savedEmail != null)
		{
			PlayerPrefs.SetString("SavedEmail", savedEmail);
			PlayerPrefs.SetString("SavedPassword", "secret1");
			PlayerPrefs.SetInt("SavedAuthTypeId", AuthTypeId.STRATEGO);
		}
		Engine.LoadSceneNow(GameModel.MAIN_MENU_LEVEL);
		Engine.Step(1f / 30f);
		if (savedEmail != null && accepted) Until(() => Shown(StartMenu + "battleButton"), "the start menu");
	}

	/// <summary>The game starts on a new phone: its PlayerPrefs empty, or holding only saved credentials (which the server may refuse).</summary>
	void NewPhone(string savedEmail = null, bool accepted = true)
	{
		Harness.NewPhone();
		StartGame(savedEmail, accepted);
	}

	/// <summary>A player of the server, registered through its web API with the password secret1; answers the player's token.</summary>
	string NewPlayer(string name)
	{
		using (HttpClient http = new HttpClient())
		{
			http.GetStringAsync("http://127.0.0.1:" + _server.Port + "/RegisterPlayer?authTypeId=1&password=secret1&displayName=" + name + "&email=" + name.ToLower() + "@example.org").Wait();
		}
		lock (_server.Lock) return _server.ByName(name).Token;
	}

	/// <summary>Console commands, each followed by the frames of the pause it asks for.</summary>
	void Play(params string[] lines)
	{
		foreach (string line in lines)
		{
			for (float end = Time.time + ConsoleScreen.Execute(line); Time.time < end; ) Frame();
		}
	}

	void Frame()
	{
		Engine.Step(1f / 30f);
		if (_bob != null) _bob.ProcessEvents();
		Thread.Sleep(10);
	}

	/// <summary>Runs frames until done holds (10 s at most).</summary>
	void Until(Func<bool> done, string what)
	{
		Harness.Until(done, what, Frame);
	}

	T Kept<T>(Func<GameServer, T> read)
	{
		lock (_server.Lock) return read(_server);
	}

	static string Text(string key) { return LanguageManager.Instance.GetText(key); }

	/// <summary>The popup's title, once it shows one.</summary>
	string PopupTitle()
	{
		Until(() => Shown(Popup + "popupTitle"), "a popup");
		return TextAt(Popup + "popupTitle");
	}

	void LogInFromTheLoginMenu(string email, string password)
	{
		Play("press Canvas/MainMenu/loginStartMenu/loginStratego", "type " + Login + "LoginEmail " + email, "type " + Login + "LoginPass " + password,
			"press " + Login + "SignInButton");
	}

	#endregion

	#region The jobs

	[Fact]
	public void ANewAccountIsRegisteredFromTheRegisterMenuOnceItsChecksPass()
	{
		NewPlayer("Bob");
		NewPhone();
		Play("press Canvas/MainMenu/loginStartMenu/RegisterButton",
			"type " + Register + "RegisterEmail BOB@example.org", "type " + Register + "RegisterUser bob", "type " + Register + "RegisterPass short");
		Until(() => Shown(Register + "RegisterUser/_invalidText"), "the name's check");
		Until(() => Shown(Register + "RegisterEmail/_invalidText"), "the e-mail's check");
		Assert.Equal(Text("EMAIL_EXISTS"), TextAt(Register + "RegisterEmail/_invalidText"));
		Assert.Equal(Text("USERNAME_EXISTS"), TextAt(Register + "RegisterUser/_invalidText"));
		Assert.Equal(Text("PASSWORDS_INVALID"), TextAt(Register + "RegisterPass/_invalidText"));
		Assert.False(GameObject.Find(Register + "RegisterButton").GetComponent<Button>().interactable);

		// The server's answers mark the e-mail and the name free and turn the button on, the name typed last; the name keeps its ï.
		Play("type " + Register + "RegisterEmail ann@example.org", "type " + Register + "RegisterPass secret1", "type " + Register + "RegisterUser Anaïs");
		Until(() => GameObject.Find(Register + "RegisterButton").GetComponent<Button>().interactable, "the checks");
		Play("press " + Register + "RegisterButton");
		Until(() => Shown(StartMenu + "battleButton"), "the start menu");
		Assert.Equal("ann@example.org", Kept(s => s.ByName("Anaïs").Email));
	}

	/// <summary>The server lets in game version 1.0 where its lowest is 1.0.0 (two- and three-part versions compare on one scale).</summary>
	[Fact]
	public void ALoginFromTheLoginMenuIsSavedForTheNextStartAndAWrongPasswordShowsTheError()
	{
		NewPlayer("Ann");
		NewPhone();
		LogInFromTheLoginMenu("ann@example.org", "wrong1");
		Assert.Equal("Ooops", PopupTitle());
		Assert.EndsWith("Wrong e-mail address or password", TextAt(Popup + "popupText"));

		Play("press " + Popup + "rightButton", "type " + Login + "LoginPass secret1", "press " + Login + "SignInButton");
		Until(() => Shown(StartMenu + "battleButton"), "the start menu");
		StartGame();
		Until(() => Shown(StartMenu + "battleButton"), "the start menu after a restart");
		Assert.False(Shown("Canvas/MainMenu/loginStartMenu"));
	}

	[Fact]
	public void ForgotPasswordMailsAKnownAddressAndRefusesAnUnknownOrInvalidOne()
	{
		NewPlayer("Ann");
		NewPhone();
		string field = Menus + "ForgotPasswordMenu(Clone)/emailInputField";
		Play("press Canvas/MainMenu/loginStartMenu/loginStratego", "press " + Login + "ForgotPasswordButton",
			"type " + field + " ann@example.org", "call ForgotPasswordMenu.SubmitEmailPressed");
		Assert.Equal(Text("EMAIL_SENT"), PopupTitle());

		Play("press " + Popup + "rightButton", "press " + Login + "ForgotPasswordButton", "type " + field + " nobody@example.org", "call ForgotPasswordMenu.SubmitEmailPressed");
		Assert.Equal(Text("UNKNOWN_EMAIL"), PopupTitle());

		Play("press " + Popup + "rightButton", "press " + Login + "ForgotPasswordButton", "type " + field + " nobody@", "call ForgotPasswordMenu.SubmitEmailPressed");
		Assert.Equal(Text("EMAIL_INVALID_TITLE"), PopupTitle());
		Assert.True(Shown(field));
	}

	/// <summary>
	/// A sign-in identity with no player asks for a name and registers it, and signs in again after a log
	/// out; Ann links another identity
	/// to her account, and Bob, trying to link that one too, is told it is already linked.
	/// </summary>
	[Fact]
	public void ASocialSignInWithNoPlayerAsksForANameAndAnIdentityLinksToOneAccountOnly()
	{
		Environment.SetEnvironmentVariable("SIGNIN_TEST_ID", "fb-1");
		Environment.SetEnvironmentVariable("SIGNIN_TEST_NAME", "Finn");
		NewPhone();
		Play("press Canvas/MainMenu/loginStartMenu/Loginfacebook");
		Until(() => Shown(Menus + "UsernameMenu(Clone)/inputField"), "the name asked for");
		Assert.Equal("Finn", GameObject.Find(Menus + "UsernameMenu(Clone)/inputField").GetComponent<InputField>().text);
		Play("call UsernameMenu.OnUsePressed");
		Until(() => Shown(StartMenu + "battleButton"), "the start menu");
		Assert.Equal("fb-1", Kept(s => s.ByName("Finn").SocialIds[AuthTypeId.FACEBOOK]));
		Play("press " + StartMenu + "profileButton", "call UserProfileMenu.LogoutPressed", "press " + Popup + "leftButton");
		Until(() => Shown("Canvas/MainMenu/loginStartMenu/Loginfacebook"), "the login start screen");
		Play("press Canvas/MainMenu/loginStartMenu/Loginfacebook");
		Until(() => Shown(StartMenu + "battleButton"), "the start menu after signing in again");
		Assert.Equal("Finn", MultiplayerManager.Profiles.UserProfileData.displayName);
		// The identity's access token is not saved: the next start signs in through the plug-in again.
		Assert.Equal(string.Empty, PlayerPrefs.GetString("SavedPassword"));
		StartGame();
		Until(() => Shown(StartMenu + "battleButton"), "the start menu after a restart");

		Environment.SetEnvironmentVariable("SIGNIN_TEST_ID", "fb-2");
		foreach (string name in new[] { "Ann", "Bob" })
		{
			NewPlayer(name);
			NewPhone(name.ToLower() + "@example.org");
			Play("press " + StartMenu + "profileButton", "call UserProfileMenu.FacebookConnectPressed");
			Assert.Equal(name == "Ann" ? Text("FACEBOOK_CONNECTED_TITLE") : "Ooops", PopupTitle());
		}
		Assert.Equal("Facebook account is already linked with another account", TextAt(Popup + "popupText"));
		Assert.Equal("fb-2", Kept(s => s.ByName("Ann").SocialIds[AuthTypeId.FACEBOOK]));
		Assert.Empty(Kept(s => s.ByName("Bob").SocialIds));
	}

	[Fact]
	public void LoggingOutFromTheProfileGoesBackToTheLoginStartAndForgetsTheCredentials()
	{
		NewPlayer("Ann");
		NewPhone("ann@example.org");
		Play("press " + StartMenu + "profileButton", "call UserProfileMenu.LogoutPressed");
		Assert.Equal(Text("LOGOUT").ToUpper(), PopupTitle());
		Play("press " + Popup + "leftButton");
		Until(() => Shown("Canvas/MainMenu/loginStartMenu/loginStratego"), "the login start screen");
		Assert.False(Shown(StartMenu + "battleButton"));
		Assert.False(PlayerPrefs.HasKey("SavedEmail"));
	}

	/// <summary>
	/// A setup slot bought with battle coins lowers the balance and adds a slot; the remove-ads item
	/// costs more than is left and shows the not-enough-coins popup, whose yes opens the battle coin
	/// shop; a pack bought there ends unpaid and credits nothing, and one the store pays is credited.
	/// </summary>
	[Fact]
	public void BuyingWithBattleCoinsOwnsTheItemAndTooFewCoinsOfferTheCoinShop()
	{
		NewPlayer("Ann");
		NewPhone("ann@example.org");
		string shops = Menus + "MainShopMenu(Clone)/scrollContent/BigShopMenuItem(Clone)#";
		Play("press " + StartMenu + "ShopButton", "wait 0.5", "call " + shops + "3/ShopMenuItem.Pressed", "wait 0.5",
			"call " + Menus + "SetupSlotShopMenu(Clone)/scrollContent/ShopMenuItem(Clone)#1/ShopMenuItem.Pressed");
		Until(() => Shown(Menus + "PurchaseSuccesMenu(Clone)"), "the purchase's success");
		Assert.Equal(350, Kept(s => s.ByName("Ann").BattleCoins));
		Assert.Equal(3, BoardSetupHandler.Instance.BoardSetupList.Count);

		Play("call PurchaseSuccesMenu.ClosePressed", "press " + StartMenu + "ShopButton", "wait 0.5", "call " + shops + "6/ShopMenuItem.Pressed", "wait 0.5",
			"call " + Menus + "RemoveAdsShopMenu(Clone)/scrollContent/ShopMenuItem(Clone)/ShopMenuItem.Pressed");
		Assert.Equal(Text("NOT_ENOUGH_COINS_TITLE"), PopupTitle());
		Play("press " + Popup + "rightButton", "wait 0.5");
		string pack = "call " + Menus + "BattlecoinsShopMenu(Clone)/scrollContent/ShopMenuItem(Clone)#1/ShopMenuItem.Pressed";
		Play(pack, "wait 0.5");
		Assert.Equal(350, ItemHandler.Instance.BattleCoins);

		AppStore.PayNextPurchase();
		Play(pack);
		Until(() => ItemHandler.Instance.BattleCoins == 1350, "the paid pack");
		Assert.Equal(1350, Kept(s => s.ByName("Ann").BattleCoins));
	}

	/// <summary>A finger's tap on the piece's square.</summary>
	void Tap(Component piece)
	{
		Vector3 point = Camera.main.WorldToScreenPoint(piece.transform.position);
		Play("tap " + Mathf.RoundToInt(point.x) + " " + Mathf.RoundToInt(point.y));
	}

	static string Formation()
	{
		return string.Join(" ", UnityEngine.Object.FindObjectsOfType<UnitScript>().Where(u => u.infoObject != null && u.infoObject.playerId == 1)
			.OrderBy(u => u.infoObject.y * 10 + u.infoObject.x).Select(u => u.infoObject.rank));
	}

	/// <summary>
	/// In the battle level's setup mode, paired with Bob (a client of his own): the setup is saved into
	/// a slot, the board changed and the setup loaded back, renamed, and its slot cleared.
	/// </summary>
	[Fact]
	public void ABoardSetupIsSavedIntoASlotLoadedBackRenamedAndCleared()
	{
		NewPlayer("Ann");
		string token = NewPlayer("Bob");
		_bob = new SmartFox();
		_bob.AddEventListener(SFSEvent.CONNECTION, e => _bob.Send(new LoginRequest(token, "", GameServer.Zone)));
		_bob.Connect(new ConfigData { Host = "127.0.0.1", Port = _server.RealtimePort, Zone = GameServer.Zone });
		NewPhone("ann@example.org");
		Play("press " + StartMenu + "battleButton");
		Until(() => Kept(s => s.ByName("Ann").Searching) == GameVariationId.BATTLE, "Ann's search");
		ISFSObject find = new SFSObject();
		find.PutInt("gameId", 1);
		find.PutInt("gameVariationId", GameVariationId.BATTLE);
		_bob.Send(new ExtensionRequest("findOpponent", find));
		Until(() => Shown(Menus + "BattleFormationMenu(Clone)/SaveBtn"), "the setup mode");
		Frame();

		string menu = Menus + "Load-Save-SetupMenu(Clone)/ActiveContainer/";
		string saved = Formation();
		Play("call BattleFormationMenu.SavePressed", "call " + menu + "#1/LoadSaveSetupMenuItem.onButtonPressed", "type " + menu + "#1/input Wall",
			"call LoadSaveSetupMenu.OnSubmit");
		Until(() => Kept(s => s.ByName("Ann").Setups.Count) == 1, "the setup saved");

		List<UnitScript> pieces = UnityEngine.Object.FindObjectsOfType<UnitScript>().Where(u => u.infoObject != null && u.infoObject.playerId == 1).ToList();
		Tap(pieces.First(u => u.infoObject.y == 3));
		Tap(pieces.First(u => u.infoObject.y == 0 && u.infoObject.rank != pieces.First(p => p.infoObject.y == 3).infoObject.rank));
		Assert.NotEqual(saved, Formation());
		Play("call BattleFormationMenu.LoadPressed", "call " + menu + "Wall/LoadSaveSetupMenuItem.onButtonPressed", "call LoadSaveSetupMenu.OnSubmit");
		Until(() => Formation() == saved, "the saved setup on the board");

		// The setup in use comes up selected; a name typed into the empty slot and left there is
		// dropped once the setup is selected again, so the setup may take it.
		Play("call BattleFormationMenu.SavePressed");
		Assert.True(Shown(menu + "Wall/input"));
		Play("call " + menu + "/LoadSaveSetupMenuItem.onButtonPressed", "type " + menu + "/input Fort",
			"call " + menu + "Wall/LoadSaveSetupMenuItem.onButtonPressed", "type " + menu + "Wall/input Fort");
		Assert.True(GameObject.Find(Menus + "Load-Save-SetupMenu(Clone)/InviteButton").GetComponent<Button>().interactable);
		Play("call LoadSaveSetupMenu.OnSubmit");
		Until(() => Kept(s => s.ByName("Ann").Setups[0].Name) == "Fort", "the setup renamed");
		Play("call BattleFormationMenu.LoadPressed");
		Until(() => Shown(menu + "Fort"), "the renamed slot");
		Play("call " + menu + "Fort/LoadSaveSetupMenuItem.OnClearPressed");
		Until(() => Kept(s => s.ByName("Ann").Setups.Count) == 0, "the slot cleared");
		Until(() => BoardSetupHandler.Instance.BoardSetupList.All(b => b.isNew), "two empty slots");
	}

	/// <summary>
	/// The leaderboard opens on the friends page, Ann (above every league's range: the top league's)
	/// and her friend Bob by rating; each league's page lists its own players, and Ann's row is added
	/// to her own league's page only. The search lists display names from three typed letters.
	/// </summary>
	[Fact]
	public void TheLeaderboardShowsEachLeagueAndTheFriendsAndTheSearchListsNames()
	{
		NewPlayer("Ann");
		NewPlayer("Bob");
		NewPlayer("Bobby");
		lock (_server.Lock)
		{
			var ann = _server.ByName("Ann");
			var bob = _server.ByName("Bob");
			ann.Rating = 2500;
			bob.Rating = 1300;
			ann.Buddies.Add(bob);
			bob.Buddies.Add(ann);
		}
		NewPhone("ann@example.org");
		Func<string> rows = () => string.Join(" ", GameObject.Find(Menus + "LeaderBoard(Clone)/ActiveContainer").GetComponentsInChildren<LeaderBoardItem>().Select(i => i.name));
		Play("press " + StartMenu + "leaderboardButton");
		Until(() => rows() == "Ann Bob", "the friends page");
		foreach (string page in new[] { "1 Bobby", "2 Bob", "4 Ann" })
		{
			Play("call LeaderBoard.OpenLeaderboardList " + page.Split(' ')[0]);
			Until(() => rows() == page.Split(' ')[1], "league " + page);
		}

		string search = Menus + "SearchMenu(Clone)/";
		Play("call LeaderBoard.ClosePressed", "press " + StartMenu + "friendsButton", "call BuddyListMenu.SearchPressed", "type " + search + "inputfieldFix bo");
		Assert.False(Shown(search + "ActiveContainer/Bob"));
		Play("type " + search + "inputfieldFix bob");
		Until(() => Shown(search + "ActiveContainer/Bobby"), "the names found");
		Assert.Equal(new[] { "Bob", "Bobby" }, GameObject.Find(search + "ActiveContainer").GetComponentsInChildren<SearchMenuItem>().Select(i => i.name));
	}

	#endregion

	#region The rules the jobs rest on

	/// <summary>
	/// A game older than the server's lowest version is sent to update; credentials saved on the phone
	/// that the server refuses are forgotten, and the start shows the login start screen.
	/// </summary>
	[Fact]
	public void AnOlderGameIsSentToUpdateAndRefusedSavedCredentialsAreForgotten()
	{
		NewPlayer("Ann");
		Environment.SetEnvironmentVariable("MIN_BUILD_VERSION", "1.0.1");
		NewPhone();
		LogInFromTheLoginMenu("ann@example.org", "secret1");
		Assert.Equal(Text("EXCEPTION_TITLE_UPDATE_NEEDED"), PopupTitle());
		Assert.False(Shown(StartMenu + "battleButton"));

		Environment.SetEnvironmentVariable("MIN_BUILD_VERSION", null);
		lock (_server.Lock) _server.ByName("Ann").Password = "changed";
		NewPhone("ann@example.org", false);
		Assert.Equal("Ooops", PopupTitle());
		Assert.False(PlayerPrefs.HasKey("SavedEmail"));
		Assert.False(Shown(StartMenu + "battleButton"));
	}

	/// <summary>
	/// Setups of quick battles are deleted at login, one request after the other through
	/// BoardSetupHandler's queue, each deleted slot left empty.
	/// </summary>
	[Fact]
	public void QuickBattleSetupsAreDeletedAtLoginOneAfterTheOther()
	{
		NewPlayer("Ann");
		lock (_server.Lock)
		{
			var ann = _server.ByName("Ann");
			ann.SetupSlots = 3;
			ann.Setups.Add(new BoardSetup { Id = 101, Name = "Quick", Content = "<Units/>", GameVariationId = GameVariationId.QUICK_BATTLE });
			ann.Setups.Add(new BoardSetup { Id = 102, Name = "Wall", Content = "<Units/>" });
			ann.Setups.Add(new BoardSetup { Id = 103, Name = "Quick", Content = "<Units/>", GameVariationId = GameVariationId.QUICK_BATTLE });
		}
		NewPhone("ann@example.org");
		Until(() => Kept(s => s.ByName("Ann").Setups.Count) == 1, "the quick battle setups deleted");
		Assert.Equal("Wall", Kept(s => s.ByName("Ann").Setups[0].Name));
		Until(() => BoardSetupHandler.Instance.BoardSetupList.Count(b => b.isNew) == 2, "the empty slots");
		Assert.Equal(new[] { "Wall", null, null }, BoardSetupHandler.Instance.BoardSetupList.Select(b => b.name));
	}

	/// <summary>
	/// A web API that refuses the connection shows the connection's error; one that takes the call and
	/// never answers is given up after the login's time-out (ConnectionHandler counts each call
	/// Services sends and receives), its calls dropped.
	/// </summary>
	[Fact]
	public void AnUnreachableWebApiShowsTheErrorAndASilentOneTimesOut()
	{
		NewPlayer("Ann");
		_server.Stop();
		NewPhone();
		LogInFromTheLoginMenu("ann@example.org", "secret1");
		Assert.Equal("Ooops", PopupTitle());

		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		try
		{
			Environment.SetEnvironmentVariable("GAMESERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
			Play("press " + Login + "SignInButton");
			Engine.Run(7f, 0.5f);
			Assert.Equal("Ooops", TextAt(Popup + "popupTitle"));
			Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Request>().Length);
			Engine.Run(2f, 0.5f);
			Assert.Equal(Text("EXCEPTION_TITLE_RECONNECTION_TIME_OUT"), PopupTitle());
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<Request>());
		}
		finally { silent.Stop(); }
	}

	#endregion
}
