using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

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
	/// the server stand-in on a free loopback port, with the flag library the menus' items read.
	/// </summary>
	static GameServer StartMainMenuScene()
	{
		Engine.Reset();
		Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N")));
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		GameServer server = GameServer.Start(port);
		Environment.SetEnvironmentVariable("GAMESERVER_URL", "http://127.0.0.1:" + port + "/");
		Scenes.Register();
		Engine.LoadSceneNow("MPMainMenu");
		new GameObject("FlagLibrary").AddComponent<FlagLibrary>();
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
	/// A story panel as the tutorial scene holds it: its title, its text and its character.
	/// </summary>
	[Fact]
	public void OpenCompletedComesOnceTheOpeningTweenHasEnded()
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
}
