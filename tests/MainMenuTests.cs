/*
 * Drives the main menu scene end to end the way a player would: Harness.Play presses, types and
 * calls on objects named by their path, Until waits for the server's answers, and the shown texts
 * are read back. Each test starts from NewPhone, a server started in this process, and the main
 * menu level loaded. Most tests first register a player, which logs in and reaches the start menu.
 * StartGame restarts the game so a test can check what survives: saved credentials, options,
 * purchases and the profile's choices. Dispose resets Engine and stops the server.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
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
/// Issue 11's jobs from the start's "MPMainMenu" scene, driven through the console screen as a player
/// at the running start drives it, against the server stand-in started in this process.
/// </summary>
[Collection("Engine")]
public class MainMenuTests : IDisposable
{
	/// <summary>
	/// Path prefixes for the menus spawned under the interface manager and for the start menu's
	/// buttons, joined with child names to find objects.
	/// </summary>
	const string Menus = "InterfaceManager/menuHolder/";
	const string StartMenu = "Canvas/MainMenu/startMenu/";
	/// <summary>
	/// The server this test started. Its state is read under _server.Lock.
	/// </summary>
	readonly GameServer _server;

	/// <summary>
	/// Order matters here: the server is up and the scenes are registered before the main menu
	/// loads and starts talking to it.
	/// </summary>
	public MainMenuTests()
	{
		NewPhone();
		_server = StartServer();
		Scenes.Register();
		StartGame();
	}

	public void Dispose()
	{
		Engine.Reset();
		_server.Stop();
	}

	/// <summary>
	/// The game starts (again: quitting destroys every object) as a new process, whose statics are
	/// fresh: LanguageManager and SaveAndLoad keep their first instance by a flag that Engine.Reset
	/// does not clear.
	/// </summary>
	static void StartGame()
	{
		Engine.Reset();
		FreshStatics();
		Engine.LoadSceneNow(GameModel.MAIN_MENU_LEVEL);
		// One 1/30 s frame lets the loaded scene's objects start up before a test looks at them.
		Engine.Step(1f / 30f);
	}

	/// <summary>Ann registers from the register menu, which logs her in and saves her credentials.</summary>
	static void Register()
	{
		Play("press Canvas/MainMenu/loginStartMenu/RegisterButton",
			"type Canvas/MainMenu/registerMenu/RegisterEmail ann@example.org",
			"type Canvas/MainMenu/registerMenu/RegisterUser Ann");
		// The server's answers mark the e-mail and the name free.
		Until(() => Shown("Canvas/MainMenu/registerMenu/RegisterEmail/_checkImage") && Shown("Canvas/MainMenu/registerMenu/RegisterUser/_checkImage"), "the checks");
		Play("type Canvas/MainMenu/registerMenu/RegisterPass secret1", "press Canvas/MainMenu/registerMenu/RegisterButton");
		// Registration is over once the start menu's battle button shows.
		Until(() => Shown(StartMenu + "battleButton"), "the start menu");
	}

	[Fact]
	public void TheFirstScreenIsTheLoginStartAndSavedCredentialsLogInByThemselves()
	{
		// Before any login, the login start screen shows and the start menu does not.
		Assert.True(Shown("Canvas/MainMenu/loginStartMenu/loginStratego"));
		Assert.False(Shown(StartMenu + "battleButton"));
		Assert.Equal(LanguageTypes.English, LanguageManager.Instance.GetSelectedLanguage());
		Register();

		// The restart finds the saved credentials and logs in without a button being pressed. The
		// wait checks that the count's text is not empty, since the field is empty until the
		// answer comes.
		StartGame();
		Until(() => Shown(StartMenu + "playersOnlineText") && TextAt(StartMenu + "playersOnlineText") != "", "the players online");
		Assert.Equal("0 players online", TextAt(StartMenu + "playersOnlineText"));
		Assert.False(Shown("Canvas/MainMenu/loginStartMenu"));
	}

	[Fact]
	public void TheOptionsChosenHoldAfterARestartAndReplayLoadsTheTutorial()
	{
		Register();
		string units = Menus + "UnitSelectMenu(Clone)/scrollContent/UnitSelectItem(Clone)#2/";
		string boards = Menus + "BoardSelectMenu(Clone)/scrollContent/UnitSelectItem(Clone)#2/";
		Play("press " + StartMenu + "settingsButton",
			"call OptionsMenuScript.SoundButtonsPressed false",
			"call OptionsMenuScript.MusicButtonsPressed false",
			"press " + Menus + "OptionsMenu(Clone)/numberingToggle/OneHighest",
			"call OptionsMenuScript.OpenUnitSelectMenu",
			"call " + units + "ShopMenuItem.Pressed");
		// The style is bought first; then it is picked.
		Until(() => Shown(Menus + "PurchaseSuccesMenu(Clone)"), "the unit style bought");
		// Pressing the item again after the purchase selects it, and going back from the menu
		// keeps the choice.
		Play("call PurchaseSuccesMenu.ClosePressed", "call " + units + "ShopMenuItem.Pressed", "call UnitSelectMenu.SelectMenuBackPressed",
			"call OptionsMenuScript.OpenBackgroundSelectMenu", "call " + boards + "ShopMenuItem.Pressed");
		Until(() => Shown(Menus + "PurchaseSuccesMenu(Clone)"), "the board bought");
		Play("call PurchaseSuccesMenu.ClosePressed", "call " + boards + "ShopMenuItem.Pressed", "call BoardSelectMenu.SelectMenuBackPressed");
		// The board pick is checked on the server's record, read under its lock.
		Until(() => { lock (_server.Lock) return _server.ByName("Ann").BoardId == 72; }, "the board picked");
		Play("call OptionsMenuScript.ResumePressed");

		// After the restart, each option is read back from the options menu's toggles, the sound
		// engine and the profile, showing each one was kept.
		StartGame();
		Until(() => Shown(StartMenu + "settingsButton"), "the start menu");
		Play("press " + StartMenu + "settingsButton");
		Assert.False(GameObject.Find(Menus + "OptionsMenu(Clone)/SFXToggle").GetComponent<Toggle>().isOn);
		Assert.False(GameObject.Find(Menus + "OptionsMenu(Clone)/MusicTogle").GetComponent<Toggle>().isOn);
		Assert.True(SoundEngine.Instance.MuteMusic && SoundEngine.Instance.MuteAudio);
		Assert.True(GameObject.Find(Menus + "OptionsMenu(Clone)/numberingToggle/OneHighest").GetComponent<Toggle>().isOn);
		Assert.Equal(228, MultiplayerManager.Profiles.UserProfileData.unitStyleId);
		Assert.Equal(72, MultiplayerManager.Profiles.UserProfileData.boardStyleId);

		// The tutorial's level: an empty scene where the start has no builder for it yet.
		if (!Engine.HasScene(GameModel.TUTORIAL_LEVEL)) Engine.RegisterScene(GameModel.TUTORIAL_LEVEL, () => { });
		// The wait lets the level load that ReplayPressed starts finish before loadedLevelName is
		// read.
		Play("call OptionsMenuScript.ReplayPressed", "wait 0.1");
		Assert.Equal(GameModel.TUTORIAL_LEVEL, Application.loadedLevelName);
	}

	[Fact]
	public void TheProfileShowsItsStatisticsChangesItsLooksAndResetsProgress()
	{
		Register();
		Play("press " + StartMenu + "profileButton");
		// A newly registered player shows a rating of 1000 and no wins.
		Assert.Equal("Ann", TextAt(Menus + "UserProfileMenu(Clone)/friendName"));
		Assert.Equal("1000", TextAt(Menus + "UserProfileMenu(Clone)/ratingValue"));
		Assert.Equal("0", TextAt(Menus + "UserProfileMenu(Clone)/winsValue"));

		// An avatar owned; then a unit style that is locked goes to the purchase.
		string avatars = Menus + "AvatarMenu(Clone)/scrollContent/AvatarMenuItem2(Clone)#2/";
		Play("call UserProfileMenu.AvatarPressed", "call " + avatars + "ShopMenuItem.Pressed", "call AvatarMenu.SelectMenuBackPressed");
		Until(() => Shown(Menus + "UserProfileMenu(Clone)") && MultiplayerManager.Profiles.UserProfileData.avatarImageId == "231", "the avatar");
		Play("call UserProfileMenu.UnitStylePressed", "call " + Menus + "UnitSelectMenu(Clone)/scrollContent/UnitSelectItem(Clone)#2/ShopMenuItem.Pressed");
		Until(() => Shown(Menus + "PurchaseSuccesMenu(Clone)"), "the unit style bought");
		Play("call PurchaseSuccesMenu.ClosePressed", "call UnitSelectMenu.ApplyPressed");
		Until(() => MultiplayerManager.Profiles.UserProfileData.unitStyleId == 228, "the unit style");

		// MuteMusic is set first so the reset's effect can show: resetting progress turns it off
		// again.
		GameModel.Instance.MuteMusic = true;
		Play("press Canvas/MainMenu/topRightButtons/ResetProgressButton", "press Canvas/MainMenu/resetProgressMenu/ResetButton");
		Assert.False(GameModel.Instance.MuteMusic);
		Assert.False(Shown("Canvas/MainMenu/resetProgressMenu"));
	}

	[Fact]
	public void EachShopCategoryOpensItsShopAndAPurchaseShowsItsSuccess()
	{
		Register();
		// The category number goes after the #, counting from 1. shops lists the shop each
		// category opens, in the same order.
		string categories = Menus + "MainShopMenu(Clone)/scrollContent/BigShopMenuItem(Clone)#";
		string[] shops = { "BattlecoinsShopMenu", "AvatarShopMenu", "SetupSlotShopMenu", "BoardShopMenu", "UnitShopMenu", "RemoveAdsShopMenu" };
		// A shop lists its rows once it has opened.
		Play("press " + StartMenu + "ShopButton", "wait 0.5");
		for (int i = 0; i < shops.Length; i++)
		{
			Play("call " + categories + (i + 1) + "/ShopMenuItem.Pressed", "wait 0.5");
			Assert.True(Shown(Menus + shops[i] + "(Clone)"), shops[i]);
			Play("call " + shops[i] + ".BackPressed", "wait 0.5");
			Assert.False(Shown(Menus + shops[i] + "(Clone)"), shops[i]);
		}

		// Category 2 opens the avatar shop. Its first item is bought, and the balance in the
		// bottom bar must settle at 400.
		Play("call " + categories + "2/ShopMenuItem.Pressed", "wait 0.5", "call " + Menus + "AvatarShopMenu(Clone)/scrollContent/ShopMenuItem(Clone)#1/ShopMenuItem.Pressed");
		Until(() => Shown(Menus + "PurchaseSuccesMenu(Clone)"), "the purchase's success");
		Assert.Equal("You bought this avatar!", TextAt(Menus + "PurchaseSuccesMenu(Clone)/itemDescriptionText"));
		Until(() => TextAt("InterfaceManager/bottomBar/coinAmount") == "400", "the balance");
	}

	[Fact]
	public void AFriendRequestShowsOnTheMessageBadgeAndInMessagesAndTheFriendsAndLeaderboardOpen()
	{
		Register();
		// A second player registers through the web API and logs in with a SmartFox client of its
		// own, so that it can send the friend request.
		SmartFox bob = new SmartFox();
		try
		{
			using (HttpClient http = new HttpClient())
			{
				string reply = http.GetStringAsync("http://127.0.0.1:" + _server.Port + "/RegisterPlayer?authTypeId=1&password=secret1&displayName=Bob&email=bob@example.org").Result;
				string token = (string)JsonNode.Parse(reply)["RegisterPlayerResult"]["User"]["UserToken"];
				// The login is sent only once the connection event arrives.
				bob.AddEventListener(SFSEvent.CONNECTION, e => bob.Send(new LoginRequest(token, "", GameServer.Zone)));
			}
			bool loggedIn = false;
			bob.AddEventListener(SFSEvent.LOGIN, e => loggedIn = true);
			bob.Connect(new ConfigData { Host = "127.0.0.1", Port = _server.RealtimePort, Zone = GameServer.Zone });
			// A SmartFox client handles its events only in ProcessEvents, so the wait pumps them
			// itself.
			Until(() => { bob.ProcessEvents(); return loggedIn; }, "Bob's login");
			ISFSObject request = new SFSObject();
			request.PutUtfString("username", "Ann");
			bob.Send(new ExtensionRequest("addFriend", request));

			// The badge text is empty until the request arrives, hence the second condition.
			Until(() => Shown(StartMenu + "messagesButton/_messageCount") && TextAt(StartMenu + "messagesButton/_messageCount") != "", "the message badge");
			Assert.Equal("1", TextAt(StartMenu + "messagesButton/_messageCount"));
			Play("press " + StartMenu + "messagesButton");
			Assert.Equal("Bob wants to be your friend.", TextAt(Menus + "MessageMenu(Clone)/ActiveContainer/Bob/Message"));

			Play("call MessagesMenu.ClosePressed", "press " + StartMenu + "friendsButton");
			Assert.True(Shown(Menus + "BuddyListMenu(Clone)"));
			Play("call BuddyListMenu.ClosePressed", "press " + StartMenu + "leaderboardButton");
			Assert.True(Shown(Menus + "LeaderBoard(Clone)"));
		}
		finally { bob.Disconnect(); }
	}

	/// <summary>The landscapes' cycle hands over to the desert 12.75 s after it starts, also after the menu was hidden.</summary>
	[Fact]
	public void TheBackgroundsTakeTurnsAgainOnceTheMenuIsHiddenAndShown()
	{
		GameObject background = GameObject.Find("Canvas/MainMenuAnimation");
		// Hiding and showing the object starts its cycle again. After 13 s, past the 12.75 s
		// hand-over, the desert image must be fully opaque.
		background.SetActive(false);
		background.SetActive(true);
		Engine.Run(13f);
		Assert.Equal(1f, background.transform.Find("DesertBg").GetComponent<Image>().color.a);
	}

	[Fact]
	public void QuittingThroughTheCloseGamePopupEndsTheProgram()
	{
		Play("call InterfaceManager.ShowCloseGameMenu");
		Assert.Equal("Quit game", TextAt("InterfaceManager/closeGameMenu/popupTitle"));
		// Showing the popup alone does not quit. Only its left button asks to quit.
		Assert.False(Engine.QuitRequested);

		Play("press InterfaceManager/closeGameMenu/leftButton");
		Assert.True(Engine.QuitRequested);
	}
}
