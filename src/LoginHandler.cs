/*
 * Runs sign-in and sign-up against the multiplayer service, for stored credentials, Facebook, Game
 * Center and Google Play. Login starts two asynchronous loads, assets and Smartfox config, and
 * TryToLogin sends the service login only once both completion callbacks have set their flags. A
 * successful login passes a minimum build version check, then stores the credentials in
 * PlayerPrefs and raises OnLoginComplete. If the server has no player for the credentials,
 * OnException asks the UI for a username, and Register followed by RegisterCompleted logs in again
 * with the same data. Each provider flow builds a LoginData from the provider's ids and hands it
 * to Login, so _loginDataToSave is the state these callbacks share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageGenre
{
	/// <summary>
	/// String keys for two message kinds. Nothing in this class reads them.
	/// </summary>
	public const string FRIEND_REQUEST = "friendRequest";
    public const string FRIEND_ONLINE = "friendOnline";
}

/// <summary>
/// Talks to the UI only through the public delegate fields below. Each one is null-checked before
/// it is invoked, so a listener may leave any of them unset.
/// </summary>
public class LoginHandler : Singleton<LoginHandler> {

	/// <summary>
	/// Passed to _timer.StartTimer while waiting for Game Center authentication. When it runs out,
	/// OnGameCenterTimeout shows the unresponsive popup.
	/// </summary>
	private const int GAMECENTER_WAIT_TIME = 30;
	/// <summary>
	/// Passed to _timer.StartTimer when OnFacebookInitComplete starts a Facebook login.
	/// </summary>
	private const int FACEBOOK_WAIT_TIME = 120;
	
	public delegate void LoginDelegate(JSONObject result);
    public LoginDelegate OnLoginComplete;

	public delegate void LogoutDelegate();
	public LogoutDelegate OnLogoutComplete;
	
	public delegate void UsernameNeededDelegate(LoginData loginData, string username);
	public UsernameNeededDelegate OnUsernameNeeded;

	/// <summary>
	/// Every call in this class passes a text id, showIcon true and a null timer, and leaves the
	/// optional parameters at their defaults.
	/// </summary>
	public delegate void LoaderDelegate(string textIds, bool showIcon, TimerComponent timer, string extraText = "", bool enableTopbar = true);
	public LoaderDelegate OnShowLoader;
	
	public delegate void HideLoaderDelegate();
	public HideLoaderDelegate HideLoader;
	
	public delegate void NotificationDelegate(DefaultMenuSettings menuSettings);
	public NotificationDelegate ShowNotificationPopup;

	/// <summary>
	/// This flag and _assetsLoaded are the two gates of TryToLogin. Login resets both before it
	/// issues the requests.
	/// </summary>
	private bool _smartfoxConfigLoaded = false;
	private bool _assetsLoaded = false;
	
	/// <summary>
	/// Set by OnPlayerAuthenticated even when authentication fails, so it means the result has
	/// arrived. _gameCenterLoginSucces holds whether that result was a success.
	/// </summary>
	private bool _gameCenterReady = false;
	private bool _gameCenterLoginSucces = false;
	/// <summary>
	/// Set by OnUserInfoLoaded. Game Center login goes ahead only when this flag and
	/// _gameCenterReady are both true.
	/// </summary>
	private bool _gameCenterUserInfoLoaded = false;

	/// <summary>
	/// Follows the last Google Play connection result, while _googlePlayPlayerConnected is only
	/// ever set to true. LoginWithGooglePlay needs both.
	/// </summary>
	private bool _googlePlayConnected = false;
	private bool _googlePlayPlayerConnected = false;
	
	private TimerComponent _timer;
	
	/// <summary>
	/// Credentials of the login or registration in progress. TryToLogin, OnException and
	/// FacebookRegisterOrConnect dereference it. Logout, LoginWithFacebookAccount and
	/// FacebookRegisterOrConnect set it to null, so a new flow must assign it before the server
	/// answers.
	/// </summary>
	private LoginData _loginDataToSave;

	/// <summary>
	/// True only between ConnectWithFacebookAccount and the next Login or Logout. While it is true,
	/// LoginWithFacebook links the Facebook account to the current profile instead of logging in.
	/// </summary>
	private bool _linkingAccount = false;
	/// <summary>
	/// -1 means no Smartfox session. SessionDuration checks for this value.
	/// </summary>
	private float _inlogTime = -1f;
	
	/// <summary>
	/// Needs a TimerComponent on the same GameObject, because the Game Center and Facebook waits
	/// use _timer. The Google Play connection is requested right here, so its callbacks may arrive
	/// before any login is asked for.
	/// </summary>
	public override void SingletonAwake ()
	{
		_timer = GetComponent<TimerComponent>();
		
		MultiplayerManager.Service.OnSmartfoxConfigLoaded += SmartfoxConfigLoaded;
		MultiplayerManager.Service.OnAssetsLoaded += AssetsLoaded;
		MultiplayerManager.Service.OnLoginCompleted += LoginCompleted;
        MultiplayerManager.Service.OnRegisterOrConnect += FacebookRegisterOrConnect;
		
        MultiplayerManager.Service.OnLinkAuthenticationCompleted += OnLinkAuthenticationCompleted;
		MultiplayerManager.Service.OnFacebookAccountAlreadyLinked += OnFacebookAccountAlreadyLinked;
		
		MultiplayerManager.Service.OnRegisterCompleted += RegisterCompleted;
		MultiplayerManager.Service.OnDisplayNameAvailable += DisplayNameChecked;
		
		MultiplayerManager.Service.OnException += OnException;
			
		// The Smartfox login only records the start time for SessionDuration. The service login
		// result arrives through LoginCompleted.
		MultiplayerManager.Smartfox.OnLoginCompleted += SmartfoxLoggedIn;
			

        SPFacebook.instance.OnAuthCompleteAction += OnFacebookLogin;
        SPFacebook.instance.OnFocusChangedAction += OnFacebookFocusChanged;
        SPFacebook.instance.OnInitCompleteAction += OnFacebookInitComplete;
        SPFacebook.instance.OnUserDataRequestCompleteAction += OnUserDataLoaded;
		
		_gameCenterReady = false;
		_gameCenterLoginSucces = false;
		_gameCenterUserInfoLoaded = false;
		
		_googlePlayConnected = false;
		_googlePlayPlayerConnected = false;
	
		//Subsribe to events that' triggered when connection to Google Play is complete
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		//Subsribe to events that' triggered when player is connected to the Google Play profile
		GooglePlayConnection.instance.addEventListener("player_connected", OnPlayerConnected);
		//Connect player with Google Play profile
		GooglePlayConnection.instance.connect();
	}

	private void SmartfoxLoggedIn()
	{
		// Uses realtimeSinceStartup, which keeps counting while Time.timeScale is 0, for example
		// while Facebook has focus.
		_inlogTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Acts only on the server error that means the account does not exist, matched as a substring
	/// of the message. Every other error code and message is ignored here.
	/// </summary>
	private void OnException(int errorCode, string errorMessage)
	{
		if(errorMessage.Contains("No player found in database. Client should do RegisterPlayer"))
		{
            			// Stored credentials that the server no longer recognises are cleared by
            			// Logout, which sends the user back to the main menu instead of asking for
            			// a username.
            			if(SavedLoginData != null)
            			{
				Debug.Log("LoginHandler; OnException; there is saved login data but the account doesn't exist on the server (this is probably because of switching between live and dev) return to login menu");
				Logout();
                return;
            }

			// Reads _loginDataToSave.authTypeId, so it needs the login in progress to have set
			// that field.
			Debug.Log("OnException OnUsernameNeeded; _loginDataToSave.authTypeId = " + _loginDataToSave.authTypeId);
			if(OnUsernameNeeded != null)
			{
				// 2 is the auth type LoginWithFacebook assigns. The suggested name is the Facebook
				// username, or the first name when the username is empty.
				if(_loginDataToSave.authTypeId == 2)
				{
					if(SPFacebook.instance.userInfo != null)
					{
						string fbUserName = SPFacebook.instance.userInfo.username;
						Debug.Log("LoginHandler; OnException; 1 username = " + fbUserName);
						Debug.Log("LoginHandler; OnException; SPFacebook.instance.userInfo.first_name = " + SPFacebook.instance.userInfo.first_name);
						if (fbUserName == string.Empty)
						{
							// Spaces become underscores, so a first name "A B" is suggested as
							// "A_B".
							fbUserName = SPFacebook.instance.userInfo.first_name.Replace(" ", "_");
						}
						Debug.Log("LoginHandler; OnException; 2 username = " + fbUserName);
					OnUsernameNeeded(_loginDataToSave, fbUserName);
					}else
					{
						// With no Facebook user info there is no name to suggest, so the Facebook
						// login restarts from the beginning.
						Debug.Log("LoginHandler; OnException; came here by trying to log in with saved facebook data from dev and faild to log in through live, try log in with facebook normally");
						LoginWithFacebookAccount();

					}
				}else if(_loginDataToSave.authTypeId == 9)
				{
					OnUsernameNeeded(_loginDataToSave, GameCenterManager.Player.DisplayName);
				}else if(_loginDataToSave.authTypeId == 3)
				{
					OnUsernameNeeded(_loginDataToSave, GooglePlayManager.instance.player.name);
				}
			}
		}
	}

	private void LoginCompleted(JSONObject result)
	{
		// Login lowered the timeout to 8. It goes back to 60 for the session that follows.
		Singleton<ConnectionHandler>.Instance.TimeoutMax = 60;
		if(UpdateIsNeeded(result))
		{
			Debug.Log("LoginCompleted Update is needed!");
			// Code 1007 goes to ExceptionHandler. The credentials are not saved and
			// OnLoginComplete is not raised.
			Singleton<ExceptionHandler>.Instance.HandleException(1007, string.Empty);
		}else
		{
			// The SavedLoginData setter writes the three PlayerPrefs keys, with an empty password
			// for Facebook logins.
			SavedLoginData = _loginDataToSave;

			if(OnLoginComplete != null)
				OnLoginComplete(result);
		}
	}

	/// <summary>
	/// A response without MinBuildVersion never requires an update. Otherwise the two versions are
	/// compared as integers from GetVersionNumber.
	/// </summary>
	private bool UpdateIsNeeded(JSONObject result)
	{
		if(!result.HasField("MinBuildVersion"))
		{
			return false;
		}
		string currentGameVersion = GameModel.Instance.VersionNr;
		string minNeededGameVersion = result["MinBuildVersion"]["Version"].str;
		Debug.Log(" - - - - - LoginHandler; currentGameVersion = " + currentGameVersion + ", minNeededGameVersion = " + minNeededGameVersion);
		// For example, minimum "1.5" gives 1005000 and current "1.4.7" gives 1004007, so an update
		// is needed. An equal version does not need one.
		if(GetVersionNumber(minNeededGameVersion) > GetVersionNumber(currentGameVersion))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Two parts give major*1000000 + minor*1000, so "1.4" becomes 1004000. Three parts also add
	/// the patch, so "1.4.2" becomes 1004002. Every part must be a plain integer for int.Parse.
	/// </summary>
	private int GetVersionNumber(string versionString)
	{
		string[] versionStringArray = versionString.Split('.');
		int versionNumber = 0;

		if (versionStringArray.Length == 2)
		{
			versionNumber = versionNumber + (int.Parse(versionStringArray[0]) * 1000000);
			versionNumber = versionNumber + (int.Parse(versionStringArray[1]) * 1000);
		}else
		{
			versionNumber = versionNumber + (int.Parse(versionStringArray[0]) * 1000000);
			versionNumber = versionNumber + (int.Parse(versionStringArray[1]) * 1000);
			versionNumber = versionNumber + (int.Parse(versionStringArray[2]) * 1);
		}

		return versionNumber;
	}
	
	private void RegisterCompleted(JSONObject result)
	{
		Debug.Log("+++++++ LoginHandler; RegisterCompleted");
		
		// Below 300 from GetTimeElapsedAfterInstall, a FIRST5MIN_ event is tracked as well as the
		// general one. The same check comes before each tracked event in this class.
		if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
		{
			ApiManager.AnalyticsAPI.Track("FIRST5MIN_RegisterCompleted", null);
		}
		
		ApiManager.AnalyticsAPI.Track("RegisterCompleted", null);
		
		// Logs in with the credentials Register stored, so a new account continues straight into
		// the normal login path.
		Login(_loginDataToSave);
	}

	/// <summary>
	/// Runs after a Facebook account is linked to the current profile. It shows a confirmation
	/// popup and copies the Facebook id into the profile, or requests the user data first when it
	/// is not loaded yet.
	/// </summary>
	private void OnLinkAuthenticationCompleted(JSONObject result)
	{
		Debug.Log("+++++++ OnLinkAuthenticationCompleted");
        
		DefaultMenuSettings nms = new DefaultMenuSettings();
		nms.titleText = LanguageManager.Instance.GetText("FACEBOOK_CONNECTED_TITLE");
		nms.messageText = LanguageManager.Instance.GetText("FACEBOOK_CONNECTED_MESSAGE");
		nms.useButtonBlue = true;
		nms.buttonBlueText = LanguageManager.Instance.GetText("OK");
		nms.useButtonRed = false;

        if (SPFacebook.instance.userInfo == null)
        {
            Debug.Log("=============================== OnFacebookInit load user data now");
            SPFacebook.instance.LoadUserData();
        }
        else
        {
            Debug.Log("LoginWithFacebook SET facebook id = " + SPFacebook.instance.userInfo.id);
            // Setting facebookId is what makes IsLoggedInWithFacebook return true.
            Singleton<Profiles>.Instance.UserProfileData.facebookId = SPFacebook.instance.userInfo.id;
        }

		if(ShowNotificationPopup != null)
			ShowNotificationPopup(nms);
	}
	
	private void DisplayNameChecked(bool available)
	{
		Debug.Log("DisplayNameChecked " + available);
	}

	private void AssetsLoaded(JSONObject response)
	{
		// The assets and config requests can finish in either order. Each handler sets its own
		// flag, and whichever finishes second triggers the login in TryToLogin.
		_assetsLoaded = true;
		
		TryToLogin();
	}

	private void SmartfoxConfigLoaded(string serverIp, int serverPort, string zoneName)
	{
		// Smartfox gets the server address and zone before the service login, because that login
		// ends in a Smartfox login.
		MultiplayerManager.Smartfox.SetConfigInfo(serverIp, serverPort, zoneName);
		
        _smartfoxConfigLoaded = true;
		
		TryToLogin();
	}

    private void TryToLogin()
	{
		if(_smartfoxConfigLoaded && _assetsLoaded)
        	{
			MultiplayerManager.Service.Login(_loginDataToSave.email, _loginDataToSave.password, _loginDataToSave.authTypeId, (int)GameModel.Instance.PlatformType);
        }
	}

	/// <summary>
	/// Clears both readiness flags before issuing the requests, so flags left from an earlier
	/// attempt cannot start the login early. The short timeout covers only these requests.
	/// LoginCompleted raises it again.
	/// </summary>
	public void Login(LoginData loginData)
	{
		_linkingAccount = false;
	    _loginDataToSave = loginData;
		_assetsLoaded = false;
		_smartfoxConfigLoaded = false;
		Singleton<ConnectionHandler>.Instance.TimeoutMax = 8;
		MultiplayerManager.Service.GetAssets();
		MultiplayerManager.Service.LoadSmartfoxConfig();
	}
	
	public void Register(string userName, string email, string password, int authTypeId)
	{
		if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
		{
			ApiManager.AnalyticsAPI.Track("FIRST5MIN_RegisterUsername", null);
		}
		
		ApiManager.AnalyticsAPI.Track("RegisterUsername", null);

		// Kept so that RegisterCompleted, or OnException on a later failure, can log in with the
		// same credentials.
		_loginDataToSave = new LoginData(email, password, authTypeId);
		MultiplayerManager.Service.Register(userName, email, password, authTypeId);
	}
	
	/// <summary>
	/// Clears the Facebook session, all login state, the stored credentials and the session timer.
	/// Then it logs out of Smartfox and disconnects, starts loading the main menu asynchronously,
	/// and raises OnLogoutComplete right away, without waiting for the level load.
	/// </summary>
	public void Logout()
	{
        if (SPFacebook.instance.IsLoggedIn)
        {
            SPFacebook.instance.Logout();
        }
		
		_linkingAccount = false;
		_loginDataToSave = null;
		SavedLoginData = null;
		_inlogTime = -1f;

		MultiplayerManager.Smartfox.Logout();
		MultiplayerManager.Smartfox.Disconnect();

		GameModel.Instance.LevelToLoad = "MPMainMenu";
		Application.LoadLevelAsync(GameModel.Instance.LevelToLoad);
		
		if(OnLogoutComplete != null)
			OnLogoutComplete();
	}

	/// <summary>
	/// Returns a LoginData only when all three keys exist, and builds a new instance on every read.
	/// Assigning null deletes all three keys, so the next read returns null.
	/// </summary>
	public LoginData SavedLoginData
	{
		get
		{
			if(PlayerPrefs.HasKey("SavedEmail") && PlayerPrefs.HasKey("SavedPassword") && PlayerPrefs.HasKey("SavedAuthTypeId"))
			{
				return new LoginData(PlayerPrefs.GetString("SavedEmail"), PlayerPrefs.GetString("SavedPassword"), PlayerPrefs.GetInt("SavedAuthTypeId"));
			}

			return null;
		}
		
		set
		{
			if(value == null)
			{
				PlayerPrefs.DeleteKey("SavedEmail");
				PlayerPrefs.DeleteKey("SavedPassword");
				PlayerPrefs.DeleteKey("SavedAuthTypeId");
			}
			else
			{
				PlayerPrefs.SetString("SavedEmail", value.email);
				// A Facebook login signs in through Facebook again at the next start, so its access token is not kept.
				PlayerPrefs.SetString("SavedPassword", value.authTypeId == AuthTypeId.FACEBOOK ? string.Empty : value.password);
				PlayerPrefs.SetInt("SavedAuthTypeId", value.authTypeId);
			}
		}
	}

	public bool IsLoggedInWithFacebook
	{
		get
		{
			// True when a profile exists and its facebookId is not the empty string.
			if (Singleton<Profiles>.Instance.UserProfileData != null && Singleton<Profiles>.Instance.UserProfileData.facebookId != string.Empty)
            {
                return true;
            }
            else
            {
                return false;
		}
	}
	}

	public bool IsLoggedInWithGameCenter
	{
		get
		{
			// Reads the stored credentials, so it stays true across restarts until Logout clears
			// them.
			if(SavedLoginData != null && SavedLoginData.authTypeId == 9)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    
	/// <summary>
	/// Seconds since the Smartfox login, or -1 before that login and after Logout.
	/// </summary>
	public float SessionDuration
	{
		get
		{
			if(_inlogTime == -1)
			{
				return -1;
			}
			
			return (Time.realtimeSinceStartup - _inlogTime);
		}
	}

// ---------- Facebook ---------- //

	private void FacebookRegisterOrConnect(JSONObject userObj)
    {
		// First and last name are joined and all spaces removed, so "A" + "B C" becomes "ABC".
		string fbUserName = userObj["FirstName"].str + userObj["LastName"].str;
		fbUserName = fbUserName.Replace(" ", string.Empty);
		
        // Copies the pending credentials and then clears the field, so the UI must pass the
        // LoginData it receives back in when it registers.
        LoginData ld = new LoginData(_loginDataToSave.email, _loginDataToSave.password, _loginDataToSave.authTypeId);
        _loginDataToSave = null;
        if (OnUsernameNeeded != null)
			OnUsernameNeeded(ld, fbUserName);
    }

	private void OnFacebookAccountAlreadyLinked()
	{
		Debug.Log("+++++++ OnFacebookAccountAlreadyLinked");
		// Code 666 goes to ExceptionHandler with this message.
		Singleton<ExceptionHandler>.Instance.HandleException(666, "Facebook account is already linked with another account");
	}

    public void ConnectWithFacebookAccount()
    {
        Debug.Log("+++++++ ConnectWithFacebookAccount");
        // Set before the shared Facebook login path, so that LoginWithFacebook links instead of
        // logging in once Facebook is authorised.
        _linkingAccount = true;
        LoginWithFacebookAccount();
    }

	public void LoginWithFacebookAccount()
	{
        Debug.Log("LoginHandler; LoginWithFacebookAccount , IsInited= " + SPFacebook.instance.IsInited + ", IsLoggedIn= " + SPFacebook.instance.IsLoggedIn);
		// If Facebook is not initialised, Init is called and the flow continues in
		// OnFacebookInitComplete. If a user is already logged in, it goes straight to user data.
		// Otherwise Login is called and the flow continues in OnFacebookLogin.
		_loginDataToSave = null;
        if (!SPFacebook.instance.IsInited)
        {
            SPFacebook.instance.Init();
        }
        else
        {
            Debug.Log("LoginHandler; LoginWithFacebookAccount , do facebooklogin");
            if (SPFacebook.instance.IsLoggedIn)
            {
                GetUserDataAndLoginFB();
            }
            else
            {
                SPFacebook.instance.Login();
            }
        }
	}

	private void LoginWithFacebook()
	{
        // The Facebook user id serves as the email and the access token as the password, with auth
        // type 2.
        _loginDataToSave = new LoginData(SPFacebook.instance.UserId,
                                        SPFacebook.instance.AccessToken,
                                        2);

		if(_linkingAccount)
		{
			if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
			{
				var data = new Dictionary<string, object>();
				data.Add("Type", "Facebook");
				data.Add("LinkAccount", true);
				ApiManager.AnalyticsAPI.Track("FIRST5MIN_LoginSucces", data);
			}
			
			var data2 = new Dictionary<string, object>();
			data2.Add("Type", "Facebook");
			data2.Add("LinkAccount", true);
			ApiManager.AnalyticsAPI.Track("LoginSucces", data2);

	        LinkAuthentication(_loginDataToSave);
		}else
		{
			if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
			{
				var data = new Dictionary<string, object>();
				data.Add("Type", "Facebook");
				data.Add("LinkAccount", false);
				ApiManager.AnalyticsAPI.Track("FIRST5MIN_LoginSucces", data);
			}
			
			var data2 = new Dictionary<string, object>();
			data2.Add("Type", "Facebook");
			data2.Add("LinkAccount", false);
			ApiManager.AnalyticsAPI.Track("LoginSucces", data2);

			Login(_loginDataToSave);
		}
	}

	private void LinkAuthentication(LoginData loginData)
	{
		Debug.Log("+++++++ LinkAuthentication");
		// Linking needs the userToken of the profile that is logged in now, so it works only
		// inside an existing session.
		Singleton<Services>.Instance.LinkAuthentication(loginData.email, loginData.password, Singleton<Profiles>.Instance.UserProfileData.userToken);
	}

    /// <summary>
    /// The FBResult is only logged. GetUserDataAndLoginFB decides the next step from IsLoggedIn.
    /// </summary>
    private void OnFacebookLogin(FBResult result)
    {
        Debug.Log("=========================== OnFacebookLogin IsLoggedIn= " + SPFacebook.instance.IsLoggedIn +
                                                                    ", UserId= " + SPFacebook.instance.UserId +
                                                                    ", result = " + result.Text +
                                                                    ", error = " + result.Error);

        GetUserDataAndLoginFB();
    }

    private void GetUserDataAndLoginFB()
    {
        if (SPFacebook.instance.IsLoggedIn)
        {
            // Without user info, a loader is shown and the data is requested. Its completion runs
            // OnFacebookInitComplete, and that method performs the login.
            if (SPFacebook.instance.userInfo == null)
            {
		if(OnShowLoader != null) OnShowLoader("WAIT_FOR_FACEBOOK", true, null);
         
                Debug.Log("=============================== OnFacebookInit load user data now");
                SPFacebook.instance.LoadUserData();
            }
            else
            {
		if(HideLoader != null) HideLoader();
                Debug.Log("Facebook login success , id= " + SPFacebook.instance.UserId);
                LoginWithFacebook();
            }
        }
        else
        {
            // A failed Facebook login deletes the stored credentials, so the next start does not
            // try them again. Code 3002 goes to ExceptionHandler.
            SavedLoginData = null;
            if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
			{
				var data = new Dictionary<string, object>();
				data.Add("Type", "Facebook");
				data.Add("Reason", "NotLoggedIn");
				ApiManager.AnalyticsAPI.Track("FIRST5MIN_LoginFailed", data);
			}
			
			var data2 = new Dictionary<string, object>();
			data2.Add("Type", "Facebook");
			data2.Add("Reason", "NotLoggedIn");
			ApiManager.AnalyticsAPI.Track("LoginFailed", data2);
			
			Singleton<ExceptionHandler>.Instance.HandleException(3002, "Facebook login failed!!!");
            
		}
	}

    private void OnFacebookFocusChanged(bool focus)
    {
        Debug.Log("OnFacebookFocusChanged " + focus);
        if (!focus)
        {
            Time.timeScale = 0f; //do not remove time-stop on chaging focus
        }
        else
        {
            Time.timeScale = 1f;
        }

    }

	/// <summary>
	/// The common step after Init and after user data loads. It logs in to Facebook if needed,
	/// otherwise loads the user data, and with both in place stops the timer, hides the loader and
	/// continues in LoginWithFacebook.
	/// </summary>
	private void OnFacebookInitComplete ()
	{
        Debug.Log("============================== OnFacebookInit; SPFacebook.instance.IsInited = " + SPFacebook.instance.IsInited);
        if (SPFacebook.instance.IsInited)
        {
            Debug.Log("=============================== OnFacebookInit; SPFacebook.instance.IsLoggedIn = " + SPFacebook.instance.IsLoggedIn);
            Debug.Log("=============================== OnFacebookInit; SPFacebook.instance.userInfo = " + SPFacebook.instance.userInfo);
            if (!SPFacebook.instance.IsLoggedIn)
            {
                Debug.Log("=============================== OnFacebookInit would try to login now");
                _timer.StartTimer(FACEBOOK_WAIT_TIME, OnFacebookTimeout);
                
            if(OnShowLoader != null) OnShowLoader("WAIT_FOR_FACEBOOK", true, null);
                // Authorisation completes in OnFacebookLogin, which returns through
                // GetUserDataAndLoginFB.
                SPFacebook.instance.Login();
            }
            else if (SPFacebook.instance.userInfo == null)
            {
                Debug.Log("=============================== OnFacebookInit load user data now");
                SPFacebook.instance.LoadUserData();
            }
            else
            {
                Debug.Log(" ****** trying to log in with facebook");
                _timer.StopTimer();
                if (HideLoader != null) HideLoader();
                LoginWithFacebook();
                
                // Reads userInfo.gender, which the branch condition guarantees is loaded.
                ApiManager.AnalyticsAPI.TrackGender(SPFacebook.instance.userInfo.gender);
			}
        }
        else
        {
		    if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
			{
				var data = new Dictionary<string, object>();
				data.Add("Type", "Facebook");
				data.Add("Reason", "NotInited");
				ApiManager.AnalyticsAPI.Track("FIRST5MIN_LoginFailed", data);
			}
			
			var data2 = new Dictionary<string, object>();
			data2.Add("Type", "Facebook");
			data2.Add("Reason", "NotInited");
			ApiManager.AnalyticsAPI.Track("LoginFailed", data2);
			
			// An Init that finishes without IsInited is tracked as a failure and sent to
			// ExceptionHandler with code 3002.
			Singleton<ExceptionHandler>.Instance.HandleException(3002, "Facebook init failed!!!");
			
			
                
        }
	}
	
	private void OnFacebookTimeout()
	{
	}
	
	void OnUserDataLoaded (FBResult result)
	{
        // The handler removes itself, so only the first user data load runs
        // OnFacebookInitComplete.
        SPFacebook.instance.OnUserDataRequestCompleteAction -= OnUserDataLoaded;
        Debug.Log("OnUserDataLoaded " + result.Text + " rfffff " + SPFacebook.instance.UserId);
		OnFacebookInitComplete();
	}

// ---------- GameCenter ---------- //

	public void InitGameCenter()
	{
		// Handlers are added to GameCenterManager each time this runs. The authentication and
		// user-info results then arrive through OnPlayerAuthenticated and OnUserInfoLoaded.
		Debug.Log("LoginHandler; InitGameCenter; called");
		GameCenterManager.OnUserInfoLoaded += OnUserInfoLoaded;
		GameCenterManager.OnAuthFinished += OnPlayerAuthenticated;
		GameCenterManager.Init();
	}
	
	public void LoginWithGameCenter()
	{
		Debug.Log("LoginHandler; LoginWithGameCenter; _gameCenterReady = " + _gameCenterReady);
		Debug.Log("LoginHandler; LoginWithGameCenter; _gameCenterUserInfoLoaded = " + _gameCenterUserInfoLoaded);
		
		// The first call only starts initialisation, and the callbacks finish the login through
		// RetryGameCenterLogin.
		if(!GameCenterManager.IsInitialized)
		{
			if(OnShowLoader != null) OnShowLoader("WAIT_FOR_GAMECENTER", true, null);
			InitGameCenter();
			return;
		}
		
		// If initialisation has run but a result is still missing, the timer and loader start.
		// OnPlayerAuthenticated stops them, or OnGameCenterTimeout shows a popup when time runs
		// out.
		if(!_gameCenterReady || !_gameCenterUserInfoLoaded)
		{
			_timer.StartTimer(GAMECENTER_WAIT_TIME, OnGameCenterTimeout);
			if(OnShowLoader != null) OnShowLoader("WAIT_FOR_GAMECENTER", true, null);
		}else
		{
			Debug.Log("LoginHandler; LoginWithGameCenter; _gameCenterLoginSucces = " + _gameCenterLoginSucces);
			if(_gameCenterLoginSucces)
			{
				GK_Player player = GameCenterManager.Player;
				// The Game Center player id serves as both email and password, with auth type 9.
				_loginDataToSave = new LoginData(player.Id, player.Id, 9);
				Login(_loginDataToSave);
			}else
			{
				DefaultMenuSettings nms = new DefaultMenuSettings();
				nms.useButtonBlue = true;
				nms.buttonBlueText = LanguageManager.Instance.GetText("OK");
				nms.useButtonRed = false;
				
				nms.titleText = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TITLE");
				string message = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TEXT");
				nms.messageText = message;
				
				if(ShowNotificationPopup != null)
					ShowNotificationPopup(nms);
			}
		}
	}

	/// <summary>
	/// Does nothing until both Game Center results have arrived. Both callbacks call it, so
	/// whichever arrives second performs the login or shows the unavailable popup.
	/// </summary>
	public void RetryGameCenterLogin()
	{
		Debug.Log("LoginHandler; RetrieGameCenterLogin; _gameCenterReady = " + _gameCenterReady);
		Debug.Log("LoginHandler; RetrieGameCenterLogin; _gameCenterUserInfoLoaded = " + _gameCenterUserInfoLoaded);
		
		if(_gameCenterReady && _gameCenterUserInfoLoaded)
		{
			Debug.Log("LoginHandler; RetrieGameCenterLogin; _gameCenterLoginSucces = " + _gameCenterLoginSucces);
			if(_gameCenterLoginSucces)
			{
				GK_Player player = GameCenterManager.Player;
				_loginDataToSave = new LoginData(player.Id, player.Id, 9);
				Login(_loginDataToSave);
			}else
			{
				DefaultMenuSettings nms = new DefaultMenuSettings();
				nms.useButtonBlue = true;
				nms.buttonBlueText = LanguageManager.Instance.GetText("OK");
				nms.useButtonRed = false;
				
				nms.titleText = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TITLE");
				string message = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TEXT");
				nms.messageText = message;
				
				if(ShowNotificationPopup != null)
					ShowNotificationPopup(nms);
			}
		}
	}

	private void OnGameCenterTimeout()
	{
		Debug.Log("LoginHandler; OnGameCenterTimeout; called");
		
		DefaultMenuSettings nms = new DefaultMenuSettings();
		nms.useButtonBlue = true;
		nms.buttonBlueText = LanguageManager.Instance.GetText("OK");
		nms.useButtonRed = false;
		
		nms.titleText = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TITLE");
		string message = LanguageManager.Instance.GetText("GAME_CENTER_UNRESPONSIVE");
		nms.messageText = message;
		
		if(ShowNotificationPopup != null)
			ShowNotificationPopup(nms);
	}
	
	/// <summary>
	/// A failed user-info load shows the unavailable popup and leaves the flag false, so the
	/// RetryGameCenterLogin call that follows does nothing.
	/// </summary>
	void OnUserInfoLoaded (ISN_Result result)  
	{
		if(result.IsSucceeded)
		{
			_gameCenterUserInfoLoaded = true;
		}else
		{
			_gameCenterUserInfoLoaded = false;
			
			DefaultMenuSettings nms = new DefaultMenuSettings();
			nms.useButtonBlue = true;
			nms.buttonBlueText = LanguageManager.Instance.GetText("OK");
			nms.useButtonRed = false;
			
			nms.titleText = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TITLE");
			string message = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TEXT");
			nms.messageText = message;
			
			if(ShowNotificationPopup != null)
				ShowNotificationPopup(nms);
		}
		RetryGameCenterLogin();
		
		Debug.Log("LoginHandler; OnUserInfoLoaded; result.IsSucceeded = " + result.IsSucceeded);
	}
	
	
	void OnPlayerAuthenticated (ISN_Result result)  
	{
	    // Stops the wait started in LoginWithGameCenter, whatever the result.
	    _timer.StopTimer();
        if(HideLoader != null) HideLoader();
        if(result.IsSucceeded)
		{
			_gameCenterLoginSucces = true;
		}else
		{
		    _gameCenterLoginSucces = false;

		    DefaultMenuSettings nms = new DefaultMenuSettings();
			nms.useButtonBlue = true;
			nms.buttonBlueText = LanguageManager.Instance.GetText("OK");
			nms.useButtonRed = false;
			
			nms.titleText = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TITLE");
			string message = LanguageManager.Instance.GetText("GAME_CENTER_UNAVAILBLE_TEXT");
			nms.messageText = message;
			
			if(ShowNotificationPopup != null)
				ShowNotificationPopup(nms);
		}
        
	    // Marked ready even after a failure, so a later LoginWithGameCenter shows the unavailable
	    // popup instead of waiting again.
	    _gameCenterReady = true;

	    RetryGameCenterLogin();
	    

        Debug.Log("LoginHandler; OnPlayerAuthenticated; result.IsSucceeded = " + result.IsSucceeded);
	}


    // *** Google Play *** //
    public void LoginWithGooglePlay()
	{
		Debug.Log("LoginHandler; LoginWithGooglePlay; _googlePlayConnected = " + _googlePlayConnected);
		Debug.Log("LoginHandler; LoginWithGooglePlay; _googlePlayPlayerConnected = " + _googlePlayPlayerConnected);
		
		// Logs in only when both the service and the player are connected. Otherwise it asks for a
		// new connection, and the user has to call this method again after the callbacks arrive.
		if(_googlePlayConnected && _googlePlayPlayerConnected)
		{
			//Get current player
			GooglePlayerTemplate player = GooglePlayManager.instance.player;
			// The Google Play player id serves as both email and password, with auth type 3.
			_loginDataToSave = new LoginData(player.playerId, player.playerId, 3);
			Login(_loginDataToSave);
		}else
		{
			Debug.Log("LoginHandler; LoginWithGooglePlay; trying to connect with GooglePlay");
			GooglePlayConnection.instance.connect();
		}
	}
	
	//Event that are going to be fired after trying to connect with google Play Service
	void ActionConnectionResultReceived (GooglePlayConnectionResult result)
	{
		if(result.IsSuccess)
		{
			Debug.Log("LoginHandler; ActionConnectionResultReceived; Connected!");
		}else
		{
			Debug.Log("LoginHandler; ActionConnectionResultReceived; Cnnection failed with code: " + result.code.ToString());
		}
		// A failed connection result sets the flag back to false, even after an earlier success.
		_googlePlayConnected = result.IsSuccess;
	}
	
	private void OnPlayerConnected() 
	{
        // Only records the connection. It does not start a login.
        _googlePlayPlayerConnected = true;
		Debug.Log("LoginHandler; OnPlayerConnected; GooglePlayManager.instance.player.name = " + GooglePlayManager.instance.player.name + ", GooglePlayManager.instance.currentAccount = " + GooglePlayManager.instance.currentAccount);
	}
	
}
