/*
 * Drives the main menu scene: it decides which menu to show, runs the login flows and starts
 * levels. Awake records state and analytics, finds the InterfaceManager and hides the start menu.
 * Start sets up music, subscribes to the menus and managers through HandleListeners(true), and
 * then HandleConnection picks the start menu, an automatic login or the login start screen. Login
 * paths show the loader and end in LoginCompleted, which closes the login menus and shows the
 * start menu. Battle buttons go through AdManager, whose OnContinueAfterAd leads to LoadLevel, and
 * OnDestroy removes every subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    #region Fields

    public StartMenu startMenu;

    public LoginMenu loginMenu;
    public RegisterMenu registerMenu;
    public LoginStartMenu loginStartMenu;
    public MainMenuTopRightButtonScript topRightButtons;
    [SerializeField]
    Text debugText;

    /// <summary>
    /// Found once in Awake; HandleListeners and most handlers dereference it, so an
    /// InterfaceManager must be in the scene.
    /// </summary>
    InterfaceManager interfaceManager;
    string[] _terrainTypes = { "GRASS", "DESERT", "SNOW" };
    
    #endregion

    #region Unity Functions

    void Awake()
    {
        GameState.SetState("mainMenu");

        // Returns screen dimming to the device's own setting.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Show", 1f);

        // GameStartup is tracked on every Awake of this scene, with FIRST5MIN_GameStartup added
        // while GetTimeElapsedAfterInstall is below 300.
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_GameStartup");
        }

        ApiManager.AnalyticsAPI.Track("GameStartup");


        interfaceManager = (InterfaceManager)FindObjectOfType(typeof(InterfaceManager));

        // Stays hidden until HandleConnection or LoginCompleted shows it.
        startMenu.gameObject.SetActive(false);
    }

    /// <summary>
    /// The two branches mirror each other handler for handler. A subscription added to one branch
    /// and not the other stays attached to AdManager, MultiplayerManager or the menus after this
    /// object is destroyed.
    /// </summary>
    protected virtual void HandleListeners(bool add)
    {
        if (add)
        {
            AdManager.Instance.OnContinueAfterAd += ContinueStartingBattle;
            interfaceManager.OnLoadLevel += LoadLevel;
            interfaceManager.OnBattleClicked += BattleClicked;
            interfaceManager.OnQuickBattleClicked += QuickBattleClicked;

            startMenu.OnBattleClicked += BattleClicked;
            startMenu.OnQuickBattleClicked += QuickBattleClicked;
            startMenu.OnBuddyListPressed += BuddyListPressed;
            startMenu.OnLeaderboardPressed += OnLeaderboardPressed;

            loginStartMenu.onOpenLogin += loginStartMenu_onOpenLogin;
            loginStartMenu.OnLoginWithFacebook += loginStartMenu_OnLoginWithFacebook;
            // The same handler opens the register menu from both login screens.
            loginStartMenu.onOpenRegister += loginMenu_onOpenRegister;
            loginStartMenu.OnToggleTutorialButton += ToggleTutorialButton;


            loginMenu.onLogin += LoginWithStrategoAccount;
            loginMenu.onOpenRegister += loginMenu_onOpenRegister;
            loginMenu.onForgotPasswordPressed += OpenForgotPasswordMenu;
            registerMenu.onRegister += Register;

            //Multiplayer Stuff
            MultiplayerManager.Instance.OnLoginCompleted += LoginCompleted;

            MultiplayerManager.Exceptions.OnLoadLevel += LoadLevel;
            MultiplayerManager.Challenge.OnChallengeAccepted += OnChallengeAccepted;
            MultiplayerManager.Connection.OnConnectionLostAfterPause += ConnectionLostAfterPause;
        }
        else
        {
            AdManager.Instance.OnContinueAfterAd -= ContinueStartingBattle;
            interfaceManager.OnLoadLevel -= LoadLevel;
            interfaceManager.OnBattleClicked -= BattleClicked;
            interfaceManager.OnQuickBattleClicked -= QuickBattleClicked;

            startMenu.OnBattleClicked -= BattleClicked;
            startMenu.OnQuickBattleClicked -= QuickBattleClicked;
            startMenu.OnBuddyListPressed -= BuddyListPressed;
            startMenu.OnLeaderboardPressed -= OnLeaderboardPressed;
      
            loginStartMenu.onOpenLogin -= loginStartMenu_onOpenLogin;
            loginStartMenu.OnLoginWithFacebook -= loginStartMenu_OnLoginWithFacebook;
            loginStartMenu.onOpenRegister -= loginMenu_onOpenRegister;
            loginStartMenu.OnToggleTutorialButton -= ToggleTutorialButton;
            

            loginMenu.onLogin -= LoginWithStrategoAccount;
            loginMenu.onOpenRegister -= loginMenu_onOpenRegister;
            loginMenu.onForgotPasswordPressed -= OpenForgotPasswordMenu;
            registerMenu.onRegister -= Register;

            //Multiplayer Stuff
            MultiplayerManager.Instance.OnLoginCompleted -= LoginCompleted;

            MultiplayerManager.Exceptions.OnLoadLevel -= LoadLevel;
            MultiplayerManager.Challenge.OnChallengeAccepted -= OnChallengeAccepted;
            MultiplayerManager.Connection.OnConnectionLostAfterPause -= ConnectionLostAfterPause;
        }
    }

    private void OpenForgotPasswordMenu()
    {
        interfaceManager.ShowForgotPasswordMenu();
    }

    void loginStartMenu_OnLoginWithFacebook()
    {
        Debug.Log("loginStartMenu_OnLoginWithFacebook");
        LoginWithFacebookAccount();
    }

    void OnLeaderboardPressed()
    {
        interfaceManager.ShowLeaderboar();
    }

    void Start()
    {
        AdManager.Instance.ClearLevelToStart();

        if (SoundEngine.Instance)
        {
            // With no earlier level recorded, music starts at volume 0. The next check then sees
            // 0, stops and restarts it, and FadeMusic follows. Returning with the music audible
            // skips both steps and only fades.
            if (GameModel.Instance.LastPlayedLevelName == string.Empty)
            {
                SoundEngine.Instance.PlayMusic("Music");
                SoundEngine.Instance.SetVolume("Music", 0f);
            }

            if (SoundEngine.Instance.GetVolume("Music") == 0f)
            {
                SoundEngine.Instance.StopAudio("Music");
                SoundEngine.Instance.PlayMusic("Music");
            }

            SoundEngine.Instance.FadeMusic("Music", 0.5f);
        }

        // Returning from Tutorial_0 with OpenBattleSettingsMenu set starts the battle flow at
        // once.
        if (GameModel.Instance.LastPlayedLevelName == "Tutorial_0")
        {
            if (GameModel.Instance.OpenBattleSettingsMenu)
            {
                BattleClicked();
            }
        }

        GameModel.Instance.LevelToLoadAfterTutorial = "MPMainMenu";

        // Subscribing before HandleConnection lets an automatic login started there reach
        // LoginCompleted.
        HandleListeners(true);

        HandleConnection();
    }

    private void ConnectionLostAfterPause()
    {
        LoadLevel("MPMainMenu");
    }

    /// <summary>
    /// The argument order changes here: LoginHandler.Register takes the email before the password.
    /// </summary>
    void Register(string username, string password, string email)
    {
        interfaceManager.ShowLoader("LOADER_CONNECTING_TO_SERVER", true);
        MultiplayerManager.LoginHandler.Register(username, email, password, 1);
    }

    void LoginWithStrategoAccount(string email, string password)
    {
        // HandleConnection later replays saved data whose authTypeId is not 2 through Login, so
        // data built here takes that path.
        LoginData loginData = new LoginData(email, password, 1);
        Login(loginData);        
    }

    void Login(LoginData loginData)
    {
        // LoginCompleted is the handler here that hides this loader.
        interfaceManager.ShowLoader("LOADER_CONNECTING_TO_SERVER", true);
        startMenu.Close();
        Debug.Log("^^^^^^^^^ MainMenu; Login; loginStartMenu.Close");
        loginStartMenu.Close();
        MultiplayerManager.LoginHandler.Login(loginData);
    }

    void LoginWithFacebookAccount()
    {
        interfaceManager.ShowLoader("LOADER_CONNECTING_TO_SERVER", true);
        Debug.Log("^^^^^^^^^ MainMenu; LoginWithFacebookAccount; loginStartMenu.Close");
        loginStartMenu.Close();
        MultiplayerManager.LoginHandler.LoginWithFacebookAccount();
    }

    void loginMenu_onOpenRegister()
    {
        registerMenu.Show();
        loginMenu.Close();
    }

    private void ToggleTutorialButton(bool show)
    {
        topRightButtons.ShowTutorialButton(show);
    }

    void loginStartMenu_onOpenLogin()
    {
        loginMenu.Show();
    }

    void HandleConnection()
    {
        // There are three cases. If already connected, it leaves the current room and shows the
        // start menu. Saved login data with authTypeId 2 goes through LoginWithFacebookAccount,
        // and any other saved data goes through Login. With no saved data, it shows the login
        // start screen.
        if (MultiplayerManager.Connection.IsConnected)
        {
            MultiplayerManager.Instance.LeaveRoom();
            startMenu.Show();

        }
        else
        {
            if (MultiplayerManager.LoginHandler.SavedLoginData != null)
            {
                if (MultiplayerManager.LoginHandler.SavedLoginData.authTypeId == 2)
                {
                    LoginWithFacebookAccount();
                }
                else
                {
                    Login(MultiplayerManager.LoginHandler.SavedLoginData);
                }
            }
            else
            {
                loginStartMenu.Show();
            }
        }

        
    }

    void LoginCompleted()
    {
        interfaceManager.HideLoader();
        Debug.Log("^^^^^^^^^ MainMenu; LoginCompleted; loginStartMenu.Close");
        // All three login menus close, whichever one led here, so LoginCompleted serves every
        // login path.
        loginStartMenu.Close();
        loginMenu.Close();
        registerMenu.Close();
        startMenu.Show();
    }

    public void ProfileClicked()
    {
        ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Profile", 1);
        Debug.Log("ProfileClicked !!!");

        interfaceManager.OpenUserProfileMenu();
    }

    public void MessagesClicked()
    {
        ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Messages", 1);
        Debug.Log("MessagesClicked !!!");
        interfaceManager.ShowMessageMenu();
    }

    public void ShopClicked()
    {
        ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Shop", 1f);
        interfaceManager.ShowMainShopMenu();
    }

    public void SettingsClicked()
    {
        ApiManager.AnalyticsAPI.Track("Flow:MainMenu:Options", 1);
        Debug.Log("SettingsClicked!!");
        interfaceManager.OnOptionsClicked();
    }

    public void BattleClicked()
    {
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_BattleClicked");
        }
        ApiManager.AnalyticsAPI.Track("BattleClicked");

        Debug.Log("MainMenu: Battle Clicked!");
        // The level is not loaded here; it starts when AdManager raises OnContinueAfterAd, which
        // ContinueStartingBattle handles.
        AdManager.Instance.ShowAdBeforeLevel(GameModel.Instance.GetLevelName(9));
    }

    private void QuickBattleClicked()
    {
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_QuickBattleClicked");
        }
        ApiManager.AnalyticsAPI.Track("QuickBattleClicked");

        Debug.Log("MainMenu: QuickBattle Clicked!");
        // Same ad-first flow as BattleClicked, with a different level name.
        AdManager.Instance.ShowAdBeforeLevel(GameModel.Instance.GetLevelName(11));
    }

    public void UpsellSingleplayerClicked()
    {
        ApiManager.AnalyticsAPI.Track("SingleplayerUpsellClicked");

        Application.OpenURL(GameModel.Instance.SingleplayerStoreUrl);
    }


    public void LoadTutorial()
    {
        GameModel.Instance.LevelToLoadAfterTutorial = "MPMainMenu";
        LoadLevel("Tutorial_0");
    }

    void ContinueStartingBattle(string _levelName)
    {
        // Only the ad-driven path resets ChallangeType to NONE; OnChallengeAccepted loads without
        // changing it.
        MultiplayerManager.Battle.ChallangeType = ChallangeTypes.NONE;
        LoadLevel(_levelName);
    }

    void OnChallengeAccepted(int gameVariationId, bool resume)
    {
        LoadLevel(GameModel.Instance.GetLevelName(gameVariationId));
    }

    /// <summary>
    /// Records the current scene as LastPlayedLevelName, which the next Start reads for its music
    /// and tutorial checks; loading a battle from here stores this menu scene's name. The loader is
    /// shown with an empty key, and the scene named in LevelToLoad loads asynchronously.
    /// </summary>
    void LoadLevel(string levelName)
    {
        GameModel.Instance.LastPlayedLevelName = Application.loadedLevelName;
        GameModel.Instance.LevelToLoad = levelName;
        interfaceManager.ShowLoader(string.Empty, true);
        Application.LoadLevelAsync(GameModel.Instance.LevelToLoad);
    }

    void BuddyListPressed()
    {
        interfaceManager.ShowBuddyList();
    }

    void ShowStartMenu()
    {
        startMenu.Show();
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        // Mirrors Start's HandleListeners(true).
        HandleListeners(false);
    }

    #endregion
}
