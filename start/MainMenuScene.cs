// The "MPMainMenu" scene's own objects (the engine's part, as Scenes.cs): what the scene holds for
// MainMenu, its menus and InterfaceManager to find, and the buttons it wires to their methods. A field
// the engine fills by itself (a child named after it) is made here only where the code needs more of it:
// a component beside the field's own (the start menu's avatar image and online count text, LoginEmail's
// InputFieldActiveFix, the register fields' RegisterInputField), one of two fields of a kind that must not
// share an object (the two toasts), or a button wired to a method. InterfaceManager is the one every scene
// holds; Interface, Child and Button are in LevelScenes.cs.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Under the canvas, drawn in this order: the moving background, MainMenu with its menus, and the
	/// friends' toasts. They wake together once all are there, as a scene's objects do.
	/// </summary>
	static void MainMenuObjects()
	{
		GameObject canvas = new GameObject("Canvas");
		canvas.SetActive(false);
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1080f, 1920f);

		GameObject background = Child(canvas, "MainMenuAnimation");
		((RectTransform)background.transform).sizeDelta = new Vector2(1080f, 1920f);
		foreach (string landscape in new[] { "GrassBg", "CityBg", "DesertBg" })
		{
			// The three landscapes' art, of one 16:9 size.
			((RectTransform)Child(background, landscape, typeof(Image)).transform).sizeDelta = new Vector2(3413f, 1920f);
		}
		background.AddComponent<MainMenuAnimation>();

		MainMenuMenus(Child(canvas, "MainMenu"));
		Toasts(Child(canvas, "MessageNotifications"));
		// InterfaceManager, as every scene holds it, wakes first: MainMenu finds it as it wakes.
		Interface();
		canvas.SetActive(true);
	}

	/// <summary>The toasts of a friend coming online and of a friend request, each a panel with an avatar.</summary>
	static void Toasts(GameObject root)
	{
		foreach (string name in new[] { "_friendOnlineNotification", "_friendRequestNotification" })
		{
			GameObject toast = Child(root, name);
			((RectTransform)toast.transform).sizeDelta = new Vector2(400f, 100f);
			Child(toast, "_avatar", typeof(Image), typeof(AvatarScript));
			toast.AddComponent<Notification>();
		}
		root.AddComponent<MessageNotifications>();
	}

	/// <summary>MainMenu with its menus (hidden until it shows one), the reset progress menu and the top-right buttons.</summary>
	static void MainMenuMenus(GameObject root)
	{
		GameObject start = Child(root, "startMenu");
		Child(start, "avatar", typeof(Image), typeof(AvatarScript));
		Child(start, "playersOnlineText", typeof(Text), typeof(MultiLanguageComponent));
		StartMenu startMenu = start.AddComponent<StartMenu>();
		Button(startMenu.battleButton.gameObject, null, null).onClick.AddListener(startMenu.BattleClicked);
		Button(startMenu.quickBattleButton.gameObject, null, null).onClick.AddListener(startMenu.QuickBattleClicked);
		Button(startMenu.friendsButton.gameObject, null, null).onClick.AddListener(startMenu.BuddiesPressed);
		Button(startMenu.leaderboardButton.gameObject, null, null).onClick.AddListener(startMenu.LeaderboardPressed);

		LoginStartMenu loginStartMenu = Child(root, "loginStartMenu", typeof(LoginStartMenu)).GetComponent<LoginStartMenu>();
		Button(loginStartMenu.gameObject, "loginStratego", null).onClick.AddListener(loginStartMenu.onLoginStratego);
		Button(loginStartMenu.gameObject, "Loginfacebook", null).onClick.AddListener(loginStartMenu.LoginWithFacebook);
		Button(loginStartMenu.gameObject, "LoginMobileService", null).onClick.AddListener(loginStartMenu.OnLoginMobileService);
		Button(loginStartMenu.gameObject, "RegisterButton", null).onClick.AddListener(loginStartMenu.onRegisterStratego);

		GameObject login = Child(root, "loginMenu");
		InputFieldActiveFix loginEmail = Child(login, "LoginEmail", typeof(InputFieldActiveFix)).GetComponent<InputFieldActiveFix>();
		LoginMenu loginMenu = login.AddComponent<LoginMenu>();
		loginEmail.onEndEdit.AddListener(text => loginMenu.onSubmitInput());
		Button(loginMenu.gameObject, "SignInButton", null).onClick.AddListener(loginMenu.Login);
		Button(loginMenu.gameObject, "ClearButton", null).onClick.AddListener(loginEmail.ClearField);
		Button(login, "RegisterButton", null).onClick.AddListener(loginMenu.Register);
		Button(login, "ForgotPasswordButton", null).onClick.AddListener(loginMenu.OnForgotPasswordPressed);
		Button(login, "CloseButton", null).onClick.AddListener(loginMenu.ClosePressed);

		GameObject register = Child(root, "registerMenu");
		InputField email = Child(register, "RegisterEmail", typeof(InputField), typeof(RegisterInputField)).GetComponent<InputField>();
		InputField user = Child(register, "RegisterUser", typeof(InputField), typeof(RegisterInputField)).GetComponent<InputField>();
		InputField password = Child(register, "RegisterPass", typeof(InputField), typeof(RegisterInputField)).GetComponent<InputField>();
		RegisterMenu registerMenu = register.AddComponent<RegisterMenu>();
		email.onValueChanged.AddListener(text => registerMenu.OnValueChangedEmail());
		email.onEndEdit.AddListener(text => registerMenu.CheckEmail());
		user.onValueChanged.AddListener(text => registerMenu.OnValueChangedUsername());
		user.onEndEdit.AddListener(text => registerMenu.CheckUsername());
		password.onValueChanged.AddListener(text => registerMenu.OnValueChangedPassword1());
		password.onEndEdit.AddListener(text => registerMenu.CheckPassword1());
		Button(registerMenu.gameObject, "RegisterButton", null).onClick.AddListener(registerMenu.RegisterPressed);
		Button(register, "CloseButton", null).onClick.AddListener(registerMenu.ClosePressed);

		// Nothing in the code opens the reset progress menu: a button of the scene does.
		ResetProgressMenu resetProgressMenu = Child(root, "resetProgressMenu", typeof(ResetProgressMenu)).GetComponent<ResetProgressMenu>();
		Button(resetProgressMenu.gameObject, "ResetButton", null).onClick.AddListener(resetProgressMenu.OnResetPressed);
		Button(resetProgressMenu.gameObject, "ExitButton", null).onClick.AddListener(resetProgressMenu.OnExitPressed);

		MainMenuTopRightButtonScript topRightButtons = Child(root, "topRightButtons", typeof(MainMenuTopRightButtonScript)).GetComponent<MainMenuTopRightButtonScript>();
		Button(topRightButtons.gameObject, "ResetProgressButton", null).onClick.AddListener(resetProgressMenu.Show);
		MainMenu mainMenu = root.AddComponent<MainMenu>();
		Button(topRightButtons.tutorialButton, null, null).onClick.AddListener(mainMenu.LoadTutorial);
		Button(startMenu.profileButton.gameObject, null, null).onClick.AddListener(mainMenu.ProfileClicked);
		Button(startMenu.messagesButton.gameObject, null, null).onClick.AddListener(mainMenu.MessagesClicked);
		startMenu.messagesButton.gameObject.AddComponent<MessageButtonIndicator>();
		Button(startMenu.settingsButton.gameObject, null, null).onClick.AddListener(mainMenu.SettingsClicked);
		Button(startMenu.gameObject, "ShopButton", null).onClick.AddListener(mainMenu.ShopClicked);
		foreach (MenuBase menu in new MenuBase[] { loginStartMenu, loginMenu, registerMenu, resetProgressMenu })
		{
			menu.gameObject.SetActive(false);
		}
	}
}
