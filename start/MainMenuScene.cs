// The "MPMainMenu" scene's own objects (the engine's part, as Scenes.cs): what the scene holds for
// MainMenu, its menus and InterfaceManager to find, and the buttons it wires to their methods. A field
// the engine fills by itself (a child named after it) is made here only where the code needs more of it:
// a component beside the field's own (the start menu's avatar image and online count text, LoginEmail's
// InputFieldActiveFix, the register fields' RegisterInputField), one of two fields of a kind that must not
// share an object (the two toasts), or a button wired to a method. InterfaceManager is the one every scene
// holds (LevelScenes.cs).
using UnityEngine;
using UnityEngine.Events;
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

		GameObject background = Part(canvas, "MainMenuAnimation");
		((RectTransform)background.transform).sizeDelta = new Vector2(1080f, 1920f);
		foreach (string landscape in new[] { "GrassBg", "CityBg", "DesertBg" })
		{
			// The three landscapes' art, of one 16:9 size.
			((RectTransform)Part(background, landscape, typeof(Image)).transform).sizeDelta = new Vector2(3413f, 1920f);
		}
		background.AddComponent<MainMenuAnimation>();

		MainMenuMenus(Part(canvas, "MainMenu"));
		Toasts(Part(canvas, "MessageNotifications"));
		// InterfaceManager, as every scene holds it, wakes first: MainMenu finds it as it wakes.
		Interface();
		canvas.SetActive(true);
	}

	/// <summary>The toasts of a friend coming online and of a friend request, each a panel with an avatar.</summary>
	static void Toasts(GameObject root)
	{
		foreach (string name in new[] { "_friendOnlineNotification", "_friendRequestNotification" })
		{
			GameObject toast = Part(root, name);
			((RectTransform)toast.transform).sizeDelta = new Vector2(400f, 100f);
			Part(toast, "_avatar", typeof(Image), typeof(AvatarScript));
			toast.AddComponent<Notification>();
		}
		root.AddComponent<MessageNotifications>();
	}

	/// <summary>MainMenu with its menus (hidden until it shows one), the reset progress menu and the top-right buttons.</summary>
	static void MainMenuMenus(GameObject root)
	{
		GameObject start = Part(root, "startMenu");
		Part(start, "avatar", typeof(Image), typeof(AvatarScript));
		Part(start, "playersOnlineText", typeof(Text), typeof(MultiLanguageComponent));
		StartMenu startMenu = start.AddComponent<StartMenu>();
		Wire(startMenu.battleButton.gameObject, startMenu.BattleClicked);
		Wire(startMenu.quickBattleButton.gameObject, startMenu.QuickBattleClicked);
		Wire(startMenu.friendsButton.gameObject, startMenu.BuddiesPressed);
		Wire(startMenu.leaderboardButton.gameObject, startMenu.LeaderboardPressed);

		LoginStartMenu loginStartMenu = Part(root, "loginStartMenu", typeof(LoginStartMenu)).GetComponent<LoginStartMenu>();
		Wire(Find(loginStartMenu, "loginStratego"), loginStartMenu.onLoginStratego);
		Wire(Find(loginStartMenu, "Loginfacebook"), loginStartMenu.LoginWithFacebook);
		Wire(Find(loginStartMenu, "LoginMobileService"), loginStartMenu.OnLoginMobileService);
		Wire(Part(loginStartMenu.gameObject, "RegisterButton"), loginStartMenu.onRegisterStratego);

		GameObject login = Part(root, "loginMenu");
		InputFieldActiveFix loginEmail = Part(login, "LoginEmail", typeof(InputFieldActiveFix)).GetComponent<InputFieldActiveFix>();
		LoginMenu loginMenu = login.AddComponent<LoginMenu>();
		loginEmail.onEndEdit.AddListener(text => loginMenu.onSubmitInput());
		Wire(Find(loginMenu, "SignInButton"), loginMenu.Login);
		Wire(Find(loginMenu, "ClearButton"), loginEmail.ClearField);
		Wire(Part(login, "RegisterButton"), loginMenu.Register);
		Wire(Part(login, "ForgotPasswordButton"), loginMenu.OnForgotPasswordPressed);
		Wire(Part(login, "CloseButton"), loginMenu.ClosePressed);

		GameObject register = Part(root, "registerMenu");
		InputField email = Part(register, "RegisterEmail", typeof(InputField), typeof(RegisterInputField)).GetComponent<InputField>();
		InputField user = Part(register, "RegisterUser", typeof(InputField), typeof(RegisterInputField)).GetComponent<InputField>();
		InputField password = Part(register, "RegisterPass", typeof(InputField), typeof(RegisterInputField)).GetComponent<InputField>();
		RegisterMenu registerMenu = register.AddComponent<RegisterMenu>();
		email.onValueChanged.AddListener(text => registerMenu.OnValueChangedEmail());
		email.onEndEdit.AddListener(text => registerMenu.CheckEmail());
		user.onValueChanged.AddListener(text => registerMenu.OnValueChangedUsername());
		user.onEndEdit.AddListener(text => registerMenu.CheckUsername());
		password.onValueChanged.AddListener(text => registerMenu.OnValueChangedPassword1());
		password.onEndEdit.AddListener(text => registerMenu.CheckPassword1());
		Wire(Find(registerMenu, "RegisterButton"), registerMenu.RegisterPressed);
		Wire(Part(register, "CloseButton"), registerMenu.ClosePressed);

		// Nothing in the code opens the reset progress menu: a button of the scene does.
		ResetProgressMenu resetProgressMenu = Part(root, "resetProgressMenu", typeof(ResetProgressMenu)).GetComponent<ResetProgressMenu>();
		Wire(Part(resetProgressMenu.gameObject, "ResetButton"), resetProgressMenu.OnResetPressed);
		Wire(Part(resetProgressMenu.gameObject, "ExitButton"), resetProgressMenu.OnExitPressed);

		MainMenuTopRightButtonScript topRightButtons = Part(root, "topRightButtons", typeof(MainMenuTopRightButtonScript)).GetComponent<MainMenuTopRightButtonScript>();
		Wire(Part(topRightButtons.gameObject, "ResetProgressButton"), resetProgressMenu.Show);
		MainMenu mainMenu = root.AddComponent<MainMenu>();
		Wire(topRightButtons.tutorialButton, mainMenu.LoadTutorial);
		Wire(startMenu.profileButton.gameObject, mainMenu.ProfileClicked);
		Wire(startMenu.messagesButton.gameObject, mainMenu.MessagesClicked);
		startMenu.messagesButton.gameObject.AddComponent<MessageButtonIndicator>();
		Wire(startMenu.settingsButton.gameObject, mainMenu.SettingsClicked);
		Wire(Part(startMenu.gameObject, "ShopButton"), mainMenu.ShopClicked);
		foreach (MenuBase menu in new MenuBase[] { loginStartMenu, loginMenu, registerMenu, resetProgressMenu })
		{
			menu.gameObject.SetActive(false);
		}
	}

	/// <summary>A child named after the field it stands for (the engine fills that field with it), with the components given.</summary>
	static GameObject Part(GameObject parent, string name, params System.Type[] components)
	{
		GameObject part = new GameObject(name);
		part.transform.SetParent(parent.transform, false);
		foreach (System.Type component in components) part.AddComponent(component);
		return part;
	}

	static GameObject Find(Component owner, string name)
	{
		return owner.transform.Find(name).gameObject;
	}

	/// <summary>A button on the object that calls the method, as the scene wires it.</summary>
	static void Wire(GameObject button, UnityAction method)
	{
		(button.GetComponent<Button>() ?? button.AddComponent<Button>()).onClick.AddListener(method);
	}
}
