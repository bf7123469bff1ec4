using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Harness;

/// <summary>
/// The menu framework's rules that every menu's job rests on, through the game's own menus made as
/// InterfaceManager makes them.
/// </summary>
[Collection("Engine")]
public class MenuTests
{
	/// <summary>
	/// As InterfaceManager.CreateMenu: the prefab's clone under the menu holder, hidden until shown.
	/// </summary>
	static T CreateMenu<T>(string path, Transform menuHolder) where T : MenuBase
	{
		T menu = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(path))).GetComponent<T>();
		menu.transform.SetParent(menuHolder, false);
		menu.gameObject.SetActive(false);
		return menu;
	}

	/// <summary>
	/// The object at a path of names under parent, made where missing, with the given components.
	/// </summary>
	static GameObject Child(Transform parent, string path, params System.Type[] components)
	{
		foreach (string name in path.Split('/'))
		{
			Transform next = parent.Find(name);
			if (next == null)
			{
				next = new GameObject(name).transform;
				next.SetParent(parent, false);
			}
			parent = next;
		}
		foreach (System.Type component in components) parent.gameObject.AddComponent(component);
		return parent.gameObject;
	}

	/// <summary>
	/// The start's "MPMainMenu" scene (its managers and MultiplayerManager with the handlers) against
	/// the server stand-in on a free loopback port.
	/// </summary>
	static GameServer StartMainMenuScene()
	{
		Engine.Reset();
		NewPhone();
		GameServer server = StartServer();
		Scenes.Register();
		FreshStatics();
		Engine.LoadSceneNow("MPMainMenu");
		return server;
	}

	[Fact]
	public void OpenShowsTheMenuOnTopWithItsPanelRestoredAndCloseHidesItTellingOnce()
	{
		Engine.Reset();
		List<string> opened = new List<string>(), closed = new List<string>();
		MenuBase.MenuDelegate onOpen = opened.Add, onClose = closed.Add;
		MenuBase.OnMenuOpen += onOpen;
		MenuBase.OnMenuClose += onClose;
		try
		{
			Transform holder = new GameObject("menuHolder").transform;
			GuideMenu guide = CreateMenu<GuideMenu>("Menus/GuideMenu", holder);
			CreateMenu<GuideMenu>("Menus/GuideMenu", holder).Show();
			// The attack animation's close tween leaves a panel shrunk to nothing.
			guide.menu.transform.localScale = Vector3.zero;

			guide.Show();
			Engine.Run(1f);

			Assert.True(guide.gameObject.activeInHierarchy);
			Assert.Equal(holder.childCount - 1, guide.transform.GetSiblingIndex());
			Assert.Equal(Vector3.one, guide.menu.transform.localScale);
			Assert.Equal(new[] { "GuideMenu(Clone)", "GuideMenu(Clone)" }, opened);

			guide.ClosePressed();
			guide.Close();

			Assert.False(guide.gameObject.activeInHierarchy);
			Assert.Equal(new[] { "GuideMenu(Clone)" }, closed);
		}
		finally
		{
			MenuBase.OnMenuOpen -= onOpen;
			MenuBase.OnMenuClose -= onClose;
		}
	}

	/// <summary>
	/// LoginMenu as the main menu scene holds it: its e-mail field an InputFieldActiveFix.
	/// </summary>
	[Fact]
	public void TheLoginMenuFollowsThePlayersOwnEditsAndRisesAboveTheKeyboardWhileTheyType()
	{
		Engine.Reset();
		new GameObject("EventSystem").AddComponent<EventSystem>();
		new GameObject("GameModel").AddComponent<GameModel>();
		GameObject scene = new GameObject("LoginMenu");
		InputFieldActiveFix email = new GameObject("LoginEmail").AddComponent<InputFieldActiveFix>();
		email.transform.SetParent(scene.transform, false);
		LoginMenu login = scene.AddComponent<LoginMenu>();
		GameObject clearButton = login.transform.Find("ClearButton").gameObject;
		Engine.Run(0.1f);
		Assert.False(clearButton.activeSelf);

		email.text = "set@by.code";
		Assert.False(clearButton.activeSelf);

		ConsoleScreen.Execute("press LoginMenu/LoginEmail");
		Engine.Run(0.5f);
		Assert.Equal(new Vector3(0, 165, 0), login.menu.transform.localPosition);

		ConsoleScreen.Execute("type LoginMenu/LoginEmail player@example.org");
		Engine.Run(0.5f);
		Assert.True(clearButton.activeSelf);
		Assert.Equal(Vector3.zero, login.menu.transform.localPosition);

		email.ClearField();
		Assert.False(clearButton.activeSelf);
		Assert.Equal(string.Empty, email.text);
	}

	/// <summary>
	/// A story panel as the tutorial scene holds it: its title, its text and its character. Past its
	/// last text it closes, each time it is shown.
	/// </summary>
	[Fact]
	public void OpenCompletedComesOnceTheOpeningTweenHasEndedAndEachShowClosesPastTheLastText()
	{
		Engine.Reset();
		new GameObject("LanguageManager").AddComponent<LanguageManager>();
		new GameObject("SoundEngine").AddComponent<SoundEngine>();
		GameObject panel = new GameObject("StoryMenu_0");
		Child(panel.transform, "Menu/Content/Title", typeof(Text), typeof(MultiLanguageComponent));
		Child(panel.transform, "Menu/Content/Text", typeof(Text), typeof(MultiLanguageComponent));
		SkeletonAnimation character = Child(panel.transform, "Character", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
		StoryMenu story = panel.AddComponent<StoryMenu>();
		panel.SetActive(false);

		story.Show(0);
		Engine.Run(0.1f);
		Assert.False(character.gameObject.activeSelf);

		Engine.Run(0.5f);
		Assert.True(character.gameObject.activeSelf);
		Assert.NotNull(character.state.GetCurrent(0));

		story.NextClicked();
		Engine.Run(1f);
		Assert.False(panel.activeSelf);
		story.Show(0);
		story.NextClicked();
		Engine.Run(1f);
		Assert.False(panel.activeSelf);
	}

	/// <summary>
	/// NotificationMenu has its own Awake and never lets MenuBase's run.
	/// </summary>
	[Fact]
	public void APopupWhoseAwakeSkipsTheBaseOneShowsItsTextsAndItsButtonClosesIt()
	{
		GameServer server = StartMainMenuScene();
		try
		{
			NotificationMenu popup = new GameObject("notificationMenu").AddComponent<NotificationMenu>();
			popup.gameObject.SetActive(false);
			bool done = false;

			popup.Show("Title", "Message", "OK", () => done = true);
			Engine.Run(0.5f);

			Assert.True(popup.gameObject.activeInHierarchy);
			Assert.Equal(new[] { "Title", "Message", "OK" }, new[] { popup.popupTitle.text, popup.popupText.text, popup.buttonRedText.text });
			Assert.True(popup.leftButton.activeSelf);
			Assert.False(popup.rightButton.activeSelf);

			popup.RedButtonClicked();

			Assert.False(popup.gameObject.activeInHierarchy);
			Assert.True(done);
		}
		finally { server.Stop(); }
	}

	/// <summary>
	/// Shown items stand in the list's ActiveContainer; the ones a later list needs no more are
	/// parked, out of sight, in its InactiveContainer and reused instead of new ones.
	/// </summary>
	[Fact]
	public void AListMenuShowsOnlyItsCurrentItemsAndReusesTheParkedOnes()
	{
		GameServer server = StartMainMenuScene();
		try
		{
			RecentlyMetMenu menu = CreateMenu<RecentlyMetMenu>("Menus/RecentlyMetMenu", new GameObject("menuHolder").transform);
			Transform shown = menu.transform.Find("ActiveContainer"), parked = menu.transform.Find("InactiveContainer");
			List<ProfileData> met = MultiplayerManager.Profiles.RecentlyMetList;
			foreach (string name in new[] { "Ann", "Bob", "Cid" }) met.Add(new ProfileData { displayName = name, avatarImageId = "1" });

			menu.Show();
			Engine.Run(0.5f);
			Assert.Equal(new[] { "Ann", "Bob", "Cid" }, shown.Cast<Transform>().Select(t => t.name));
			Assert.Equal(3, menu.GetComponentsInChildren<RecentlyMetMenuItem>().Length);

			met.RemoveRange(0, 2);
			menu.Close();
			menu.Show();
			Engine.Run(0.5f);

			Assert.Equal(new[] { "Cid" }, shown.Cast<Transform>().Select(t => t.name));
			Assert.Equal(2, parked.childCount);
			Assert.False(parked.gameObject.activeInHierarchy);
			Assert.False(menu.transform.Find("ItemParent").gameObject.activeSelf);
		}
		finally { server.Stop(); }
	}

	/// <summary>
	/// Issue 7's job on the start's main menu scene, in Dutch: each menu InterfaceManager or MainMenu opens
	/// comes up through its own Show path with the texts its code sets in the selected language, and its
	/// close button's method hides it. Bob, a second player, holds the name a sign-in asks for and becomes
	/// a friend. The battle's own menus (chat's lines, the opponent's profile, the setups) are the levels'.
	/// </summary>
	[Fact]
	public void EachMenuOpensThroughItsShowPathWithTheSelectedLanguagesTextsAndClosesThroughItsButton()
	{
		const string Main = "Canvas/MainMenu/", Menus = "InterfaceManager/menuHolder/", Popup = "InterfaceManager/notificationMenu/";
		string signInId = Environment.GetEnvironmentVariable("SIGNIN_TEST_ID"), signInName = Environment.GetEnvironmentVariable("SIGNIN_TEST_NAME");
		GameServer server = StartMainMenuScene();
		SmartFox bob = new SmartFox();
		ILanguage nl = new NL();
		try
		{
			LanguageManager.Instance.SetLanguage(LanguageTypes.Dutch);
			string reply = new HttpClient().GetStringAsync("http://127.0.0.1:" + server.Port + "/RegisterPlayer?authTypeId=1&password=secret1&displayName=Bob&email=bob@example.org").Result;
			string token = (string)JsonNode.Parse(reply)["RegisterPlayerResult"]["User"]["UserToken"];

			// A new sign-in asks for a name; the one it suggests is Bob's.
			Environment.SetEnvironmentVariable("SIGNIN_TEST_ID", "fb-ann");
			Environment.SetEnvironmentVariable("SIGNIN_TEST_NAME", "Bob");
			Engine.Run(0.1f);
			Play("press " + Main + "loginStartMenu/Loginfacebook");
			string taken = Menus + "UsernameMenu(Clone)/inputField/_invalidText";
			Until(() => Shown(taken) && TextAt(taken) == nl.getText("USERNAME_EXISTS"), "the username menu telling the name is taken");
			// Its close goes back to the main menu, which the scene loads anew.
			Play("call UsernameMenu.ClosePressed");
			Assert.False(Shown(Menus + "UsernameMenu(Clone)"));
			Until(() => Shown(Main + "loginStartMenu/loginStratego"), "the login start again");

			Play("press " + Main + "loginStartMenu/loginStratego", "press " + Main + "loginMenu/ForgotPasswordButton",
				"type " + Menus + "ForgotPasswordMenu(Clone)/emailInputField nobody", "call ForgotPasswordMenu.SubmitEmailPressed");
			Assert.Equal(nl.getText("EMAIL_INVALID_TITLE"), TextAt(Popup + "popupTitle"));
			Play("press " + Popup + "rightButton", "call ForgotPasswordMenu.ClosePressed", "press " + Main + "loginMenu/CloseButton");
			Assert.False(Shown("InterfaceManager/notificationMenu") || Shown(Menus + "ForgotPasswordMenu(Clone)") || Shown(Main + "loginMenu"));

			Play("press " + Main + "loginStartMenu/RegisterButton", "type " + Main + "registerMenu/RegisterEmail ann");
			Assert.Equal(nl.getText("EMAIL_INVALID"), TextAt(Main + "registerMenu/RegisterEmail/_invalidText"));
			Play("press " + Main + "registerMenu/CloseButton");
			Assert.False(Shown(Main + "registerMenu"));
			Play("press " + Main + "loginStartMenu/RegisterButton", "type " + Main + "registerMenu/RegisterEmail ann@example.org",
				"type " + Main + "registerMenu/RegisterUser Ann");
			Until(() => Shown(Main + "registerMenu/RegisterEmail/_checkImage") && Shown(Main + "registerMenu/RegisterUser/_checkImage"), "the checks");
			Play("type " + Main + "registerMenu/RegisterPass secret1", "press " + Main + "registerMenu/RegisterButton");
			Until(() => Shown(Main + "startMenu/playersOnlineText") && TextAt(Main + "startMenu/playersOnlineText") != "", "the start menu");
			Assert.Equal(nl.getText("PLAYERS_ONLINE").Replace("[PlayersOnline]", "0"), TextAt(Main + "startMenu/playersOnlineText"));

			// The shop: its categories, the remove-ads shop, and a purchase's success over the avatar shop,
			// which parks the bought avatar out of sight (its Awake skips the list menu's).
			string categories = Menus + "MainShopMenu(Clone)/scrollContent/BigShopMenuItem(Clone)#";
			Play("press " + Main + "startMenu/ShopButton", "wait 0.5");
			Assert.Equal(nl.getText("BATTLECOINS").ToUpper(), TextAt(Menus + "MainShopMenu(Clone)/scrollContent/BigShopMenuItem(Clone)/_description"));
			Play("call " + categories + "6/ShopMenuItem.Pressed", "wait 0.5");
			Assert.Equal(nl.getText("REMOVE_ADS_FOR_DAYS").Replace("[x]", "30"), TextAt(Menus + "RemoveAdsShopMenu(Clone)/scrollContent/ShopMenuItem(Clone)/_description"));
			Play("call RemoveAdsShopMenu.BackPressed", "wait 0.5", "call " + categories + "2/ShopMenuItem.Pressed", "wait 0.5",
				"call " + Menus + "AvatarShopMenu(Clone)/scrollContent/ShopMenuItem(Clone)#1/ShopMenuItem.Pressed");
			Until(() => Shown(Menus + "PurchaseSuccesMenu(Clone)"), "the purchase's success");
			Assert.Equal(nl.getText("PURCHASE_SUCCESSFULL_TEXT").Replace("[amount]", nl.getText("THIS")).Replace("[itemType]", nl.getText("AVATAR")),
				TextAt(Menus + "PurchaseSuccesMenu(Clone)/itemDescriptionText"));
			Play("call PurchaseSuccesMenu.ClosePressed");
			Assert.False(Shown(Menus + "AvatarShopMenu(Clone)/InactiveContainer"));
			Play("call AvatarShopMenu.ClosePressed");
			Assert.False(Shown(Menus + "PurchaseSuccesMenu(Clone)") || Shown(Menus + "AvatarShopMenu(Clone)"));

			// Bob's friend request in the messages; accepted, he is a friend, whose profile leads to a challenge.
			bob.AddEventListener(SFSEvent.CONNECTION, e => bob.Send(new LoginRequest(token, "", GameServer.Zone)));
			bob.AddEventListener(SFSEvent.LOGIN, e =>
			{
				ISFSObject request = new SFSObject();
				request.PutUtfString("username", "Ann");
				bob.Send(new ExtensionRequest("addFriend", request));
			});
			bob.Connect(new ConfigData { Host = "127.0.0.1", Port = server.RealtimePort, Zone = GameServer.Zone });
			Until(() => { bob.ProcessEvents(); return Shown(Main + "startMenu/messagesButton/_messageCount"); }, "Bob's friend request");
			Play("press " + Main + "startMenu/messagesButton");
			Assert.Equal(nl.getText("INVITE_FRIEND_MESSAGE").Replace("[user]", "Bob"), TextAt(Menus + "MessageMenu(Clone)/ActiveContainer/Bob/Message"));
			Play("call " + Menus + "MessageMenu(Clone)/ActiveContainer/Bob/MessageMenuItem.OnAcceptMessage", "call MessagesMenu.ClosePressed");
			Assert.False(Shown(Menus + "MessageMenu(Clone)"));
			Play("press " + Main + "startMenu/friendsButton");
			FriendListItem friend = null;
			Until(() => (friend = UnityEngine.Object.FindObjectsOfType<FriendListItem>().FirstOrDefault(i => i.name == "Bob")) != null, "Bob in the friends' list");
			friend.ButtonPressedFunc();
			Until(() => Shown(Menus + "BuddyProfileMenu(Clone)/friendName") && TextAt(Menus + "BuddyProfileMenu(Clone)/friendName") == "Bob", "Bob's profile");
			Play("call BuddyProfileMenu.ChallengePressed");
			Assert.False(Shown(Menus + "BuddyProfileMenu(Clone)"));

			// The rest have no text of the code's own: each opens through its path and its close method hides it.
			string[][] walks =
			{
				new[] { "ChallengeMenu", "call ChallengeMenu.ClosePressed" },
				new[] { "SearchMenu", "call BuddyListMenu.SearchPressed", "call SearchMenu.ClosePressed" },
				new[] { "RecentlyMetMenu", "call BuddyListMenu.OnRecentlyMet", "call RecentlyMetMenu.ClosePressed" },
				new[] { "EmailMenu", "call BuddyListMenu.EmailPressed", "call EmailMenu.ClosePressed" },
				new[] { "BuddyListMenu", "call BuddyListMenu.ClosePressed" },
				new[] { "LeaderBoard", "press " + Main + "startMenu/leaderboardButton", "call LeaderBoard.ClosePressed" },
				new[] { "OptionsMenu", "press " + Main + "startMenu/settingsButton", "call OptionsMenuScript.ClosePressed" },
				new[] { "AvatarMenu", "press " + Main + "startMenu/profileButton", "call UserProfileMenu.AvatarPressed", "call AvatarMenu.ClosePressed" },
				new[] { "UnitSelectMenu", "press " + Main + "startMenu/profileButton", "call UserProfileMenu.UnitStylePressed", "call UnitSelectMenu.ClosePressed" },
				new[] { "BoardSelectMenu", "press " + Main + "startMenu/profileButton", "call UserProfileMenu.BoardStylePressed", "call BoardSelectMenu.ClosePressed" },
				new[] { "ChatMenu", "call InterfaceManager.ChatButtonClicked", "call ChatMenu.ClosePressed" },
				new[] { "UserProfileMenu", "press " + Main + "startMenu/profileButton", "call UserProfileMenu.ClosePressed" },
			};
			foreach (string[] walk in walks)
			{
				Play(walk.Skip(1).Take(walk.Length - 2).ToArray());
				Assert.True(Shown(Menus + walk[0] + "(Clone)"), walk[0] + " opens");
				Play(walk[walk.Length - 1]);
				Assert.False(Shown(Menus + walk[0] + "(Clone)"), walk[0] + " closes");
			}

			// The profile's log out asks first, in Dutch; no keeps the player in.
			Play("press " + Main + "startMenu/profileButton", "call UserProfileMenu.LogoutPressed");
			Assert.Equal(nl.getText("LOGOUT").ToUpper(), TextAt(Popup + "popupTitle"));
			Assert.Equal(nl.getText("NO"), TextAt(Popup + "buttonBlueText"));
			Play("press " + Popup + "rightButton");
			Assert.False(Shown("InterfaceManager/notificationMenu"));
			Assert.True(Shown(Main + "startMenu/battleButton"));
		}
		finally
		{
			LanguageManager.Instance.SetLanguage(LanguageTypes.English);
			Environment.SetEnvironmentVariable("SIGNIN_TEST_ID", signInId);
			Environment.SetEnvironmentVariable("SIGNIN_TEST_NAME", signInName);
			bob.Disconnect();
			server.Stop();
		}
	}
}
