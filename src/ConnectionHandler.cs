/*
 * Watches the Smartfox connection and reacts when it fails. While connected and logged in, Update
 * counts the time since the last server response. When that passes 10 it checks the user token
 * through the web service, and when it passes 14 it disconnects and handles the loss. While
 * disconnected, it times pending service calls, counted by CallSend and CallReceived, and raises
 * an exception after _timeoutMax. Lost connections are routed by reason and game state to an error
 * or a reconnect attempt, which retries the token check every 5 seconds until it succeeds and the
 * battle is rejoined. A coroutine sends a keep-alive every 60 seconds.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Requests;
using System.Collections.Generic;
using System.Collections;
using System.Net;

public class ConnectionHandler : Singleton<ConnectionHandler>
{
	#region events

    public delegate void VoidDelegate();
	public VoidDelegate OnConnectionLostAfterPause;
	public VoidDelegate OnGameResumed;

    public delegate void ConnectionQualityDelegate(float percentage);
    public ConnectionQualityDelegate OnConnectionQuality;

    public delegate void LoaderDelegate(string textIds, bool showIcon, TimerComponent timer, string extraText = "", bool enableTopbar = true);
    public LoaderDelegate OnShowLoader;
	
    public delegate void HideLoaderDelegate();
    public HideLoaderDelegate OnHideLoader;

    public delegate void ConnectionLostDelegate();
    public ConnectionLostDelegate OnConnectionLost;

	#endregion
		
	#region Lag

    private float _connectionQuality = 100;
    private float _connectionQualityMain = 100;
    private float _qualityStepPerSecond = 10;
    private float[] _lagValues = new float[2];

    private float _lastTime;

    private float _timeLeft;
    private float _lastTimeLeft;    
    /// <summary>
    /// Seconds that pending calls may wait while disconnected; can be changed through TimeoutMax.
    /// </summary>
    private int _timeoutMax = 8;
    
    private string sendMethods = string.Empty;
    private string receivedMethods = string.Empty;
	
	private bool _checkingInternet;
	
	#endregion
	
	private bool _pingpongTimeout1Active;                       //1st timeout (10 seconds) to be sure you checked your internet connection
	
	private const int PING_PONG_TIMEOUT1 = 6;
    private const int PING_PONG_TIMEOUT2 = 10;
    private bool _pingpongActive;
    private float _pingpongTime;
    private int _lagValue;
	
	//Variables to know what kind of call is pending on the connection. Also what happens when the connection fails.
	private int _callPending;
	/// <summary>
	/// Seconds accumulated in Update while disconnected with calls pending. Any CallReceived resets
	/// it, even for token checks.
	/// </summary>
	private float _timeoutTime;


	#region timers
	[SerializeField] private TimerComponent _timer;								//connection try timer
	[SerializeField] private TimerComponent _timerPlayerDisappeared;
	#endregion




	/*
	 * init
	 */


    public override void SingletonAwake()
    {
		MultiplayerManager.Smartfox.OnGameStarted += GameStartedOrResumed;
		MultiplayerManager.Smartfox.OnGameResumed += GameStartedOrResumed;
		MultiplayerManager.Smartfox.OnGameResumed += GameResumed;
		MultiplayerManager.Smartfox.OnConnectionLost += ConnectionLost;
        
        MultiplayerManager.Smartfox.OnConnected += Connected;
        MultiplayerManager.Smartfox.OnLoginCompleted += SmartfoxLoginCompleted;
        
        MultiplayerManager.Smartfox.OnPlayerDisappeared += PlayerDisappeared;
        MultiplayerManager.Smartfox.OnOpponentLeftRoom += OpponentLeft;
        
        MultiplayerManager.Smartfox.OnConnectionFailed += ConnectionFailed;
        
        MultiplayerManager.Service.OnVerifyUserTokenCompleted += OnInternetAvailable;
        MultiplayerManager.Service.OnException += OnServiceException;
        
        MultiplayerManager.Smartfox.OnSmartfoxResponse += OnSmartfoxResponse;
		
        ApplicationManager.Instance.OnActivated += GameActivated;
		
		StartCoroutine(KeepAliveInterval());
    }

    private void Reset()
    {
        _checkingInternet = false;
        // Starting at -10 gives 20 seconds before the token check at 10, and 24 seconds before the
        // ping-pong timeout at 14.
        _pingpongTime = -10f;
		_pingpongTimeout1Active = false;
        _callPending = 0;
        _timeoutTime = 0;

		
		// Stopping both timers keeps an older reconnect or disappearance countdown from firing
		// after a game starts or the connection is restored.
		_timer.StopTimer();
		_timerPlayerDisappeared.StopTimer();
    }
	
	private void SmartfoxLoginCompleted()
    {
        // Silence is only timed after login; Connected turns it off again so the time between
        // connect and login is never counted.
        _pingpongActive = true;
    }
	
	private void Connected()
	{
        _pingpongActive = false;
        Reset();
	}
	
    private void GameStartedOrResumed()
    {
		Reset();
    }

    private void OnTimerFinished()
    {
		TimeOutReconnecting();
    }

    private void OnTimerFinishedPlayerDisappeared()
    {
    }
	
	private IEnumerator KeepAliveInterval()
    {
		
		yield return new WaitForSeconds(60f);
		
		Singleton<SmartfoxComponent>.Instance.KeepAlive();
		
		// Restarts itself, so a keep-alive is sent every 60 seconds until StopAllCoroutines ends
		// the chain.
		StartCoroutine(KeepAliveInterval());
    }
	
	
	private void TimeOutReconnecting()
    {
		MultiplayerManager.Exceptions.HandleException(1004, string.Empty);
    }
	
	private void GameActivated(int inactiveDuration)
    {
		
        // Listeners are told only after an inactive period of more than 300.
        if (inactiveDuration > 300 && OnConnectionLostAfterPause != null)
		{
            OnConnectionLostAfterPause();
		}
    }

    #region listeners
    
    private void ConnectionFailed()
    {
        Debug.Log("----ConnectionHandler; ConnectionFailed");
        MultiplayerManager.Exceptions.HandleException(1006, string.Empty);
    }
    
    private void OnSmartfoxResponse()
    {
        // Any server response restarts the silence count used by Update.
        _pingpongTime = 0;
    }

    private void HandleDefaultLostConnection()
    {
        // In battle a reconnect is attempted. Elsewhere an exception is raised with a message
        // chosen by state.
        switch (GameState.State)
        {
	        case "battleBusy":
				TryReconnectingGame();
	            break;
	        case "opponentFound":
				MultiplayerManager.Exceptions.HandleException(1002, LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_DEFAULT"));
	            break;
	        default:
				MultiplayerManager.Exceptions.HandleException(1002, LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_ACCOUNT"));
	            break;
        }
    }
    
    #region multiplayerEvents
    
    private void PlayerDisappeared()
    {
        Debug.Log("----ConnectionHandler; PlayerDisappeared; gamestate= " + GameState.State);
        if (GameState.State == "battleBusy" && OnShowLoader != null)
        {
			// The callback is empty; the timer only drives the loader's countdown.
			_timerPlayerDisappeared.StartTimer(150, OnTimerFinishedPlayerDisappeared);
            _lastTimeLeft = 150;
			OnShowLoader("LOADER_OPPONENT_LEFT", false, _timerPlayerDisappeared, LanguageManager.Instance.GetText("LOADER_OPPONENT_LEFT_TEXT2"), false);
        }
    }
    
    private void OpponentLeft()
    {
        Debug.Log("----ConnectionHandler; OpponentLeft; gamestate= " + GameState.State);
    }
    
    #endregion
    
    #region service
    
    private void KillAllRequests()
    {
        MultiplayerManager.Service.KillAllRequests();
    }
    
    #endregion
    
    #endregion
    
    #region lag
    
    public void CallSend(string method)
    {
        // Token checks are left out so internet probes never count as pending game calls.
        if (method == "VerifyUsertoken")
            return;
		
        _callPending++;

        _connectionQuality = 100;
    }
    
    public void CallReceived(string method)
	{
        _timeoutTime = 0;
        if (method == "VerifyUsertoken")
            return;
		
        _callPending--;
    }
    
    /// <summary>
    /// Connection lost; Show who to handle it
    /// </summary>
    private void ConnectionLost(string reason)
    {        
        _pingpongActive = false;
        
        // Manual disconnects raise nothing.
        if (reason == "manual")
            return;
        
        string exceptionMessage = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_DEFAULT");
        
        switch (reason)
        {
            case "idle":
                // Idle disconnects are reported only from the main menu and are silent in every
                // other state.
                if (GameState.State != "mainMenu")
                {
                    return;
                }
                exceptionMessage = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_IDLE");
                break;
            case "kick":
                exceptionMessage = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_KICKED");
                break;
			case "ban":
                exceptionMessage = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_BANNED");
                break;
            case "unknown":
                HandleDefaultLostConnection();
                return;
            default:
                // Unknown and unlisted reasons both fall through to state-based handling.
                HandleDefaultLostConnection();
                return;
        }
        MultiplayerManager.Exceptions.HandleException(1002, exceptionMessage);
    }
    
    #endregion
    
    #region public methods
    
    public bool IsConnected
    {
        get { return MultiplayerManager.Smartfox.IsConnected; }
    }

    public void TryReconnectingGame()
    {
        // If the reconnect does not succeed within 150, OnTimerFinished raises exception 1004.
        // Reset stops this timer when the game starts or resumes, or when Smartfox connects.
        _timer.StartTimer(150, OnTimerFinished);
        _lastTimeLeft = 150;
        
        if (OnShowLoader != null)
		{
			OnShowLoader("LOADER_RECONNECT", false, _timer);
		}
		
        CheckInternet();
    }
   
    public int TimeoutMax
    {
        set { _timeoutMax = value; }
    }
    
    #endregion
    
    #region Ping Pong
    
    #region internet check
    
    private IEnumerator CheckDelayedInternet()
    {
        yield return new WaitForSeconds(5);
        // Each CheckInternet schedules another check, so this repeats every 5 seconds while
        // disconnected until OnInternetAvailable stops the coroutines.
        if (!IsConnected)
        {
            CheckInternet();
        }
    }
    
    private void CheckInternet()
    {
        Singleton<Services>.Instance.VerifyUserToken(Singleton<Profiles>.Instance.UserProfileData.userToken);
        StartCoroutine(CheckDelayedInternet());
    }



	
	public bool CheckInternetConnection()
	{
		// A fixed fallback token is used when no profile is loaded yet.
		string _token = Singleton<Profiles>.Instance != null && Singleton<Profiles>.Instance.UserProfileData != null ? Singleton<Profiles>.Instance.UserProfileData.userToken : "someToken";
		
		try {
			using (var client = new WebClient())
			{
				// Success means only that the URL opened without an exception; the response is
				// never read.
				using (var stream = client.OpenRead(Request.ApiUrl + "VerifyUsertoken?userToken=" + _token))
				{
					// OpenRead runs synchronously, so the caller waits for the request. Any
					// exception, including a timeout, makes the method return false.
					return true;
				}
			}
		} catch {
			return false;
		}
	}

    
    private void OnServiceException(int errorCode, string errorMessage)
    {
        // The service reports which call failed through errorMessage, and only a failed token
        // check is treated as a missing internet connection.
        if (errorMessage == "VerifyUsertoken")
            OnNoInternetAvailable();
    }
    
    public void OnInternetAvailable()
    {
        // This also stops the keep-alive loop started in SingletonAwake, so it starts again.
        StopAllCoroutines();
        // StopAllCoroutines also ends a pending CheckDelayedInternet, which stops the 5-second
        // retry loop.
        StartCoroutine(KeepAliveInterval());
        _checkingInternet = false;
        _pingpongTimeout1Active = false;
        _pingpongTime = 0f;
		
        if (!IsConnected)
        {
            // A battle is rejoined only while Smartfox is still disconnected.
            Singleton<MultiplayerManager>.Instance.RejoinBattle();
        }
    }
    
    private void OnNoInternetAvailable()
    {
        _checkingInternet = false;
    }
    
    #endregion
    
    public void GameResumed()
    {
        Debug.Log("ConnectionHandler; GameResumed " + GameState.State);

        // The loader is hidden and the resume is announced only during a battle.
        if (GameState.State == "battleBusy")
        {
            if (OnHideLoader != null)
                OnHideLoader();

            if (OnGameResumed != null)
                OnGameResumed();
        }
    }
    
    public void HandlePingpongTimeOut()
    {
        // -30 delays the next token check by 40 seconds and the next timeout by 44.
        _pingpongTime = PING_PONG_TIMEOUT1 * -5;   //give some time for the connection to handle it
        
        Singleton<SmartfoxComponent>.Instance.Disconnect();
        
        HandleDefaultLostConnection();
    }
    
    #endregion
    
    #region Update
    private void Update()
    {
        if (IsConnected)
        {
            #region pingpong
            if (_pingpongActive)
            {
                _pingpongTime += Time.deltaTime;

                // The flag keeps the token check to one request per silence period; it is cleared
                // when the check succeeds or on Reset.
                if (!(_pingpongTimeout1Active) && _pingpongTime > 10f)
                {
                    _pingpongTimeout1Active = true;
                    Singleton<Services>.Instance.VerifyUserToken(Singleton<Profiles>.Instance.UserProfileData.userToken);
                }

                if (_pingpongTime > 14f)
                {
                    HandlePingpongTimeOut();
                }
            }
            #endregion
        }
        else
        {
            #region lag
            // Pending calls are timed only while Smartfox is disconnected.
            if (_callPending > 0)
            {
                _timeoutTime += Time.deltaTime;

                if (_timeoutTime > _timeoutMax)
                {
                    // Counters are cleared before raising, so the next frame does not raise again.
                    _callPending = 0;
                    _timeoutTime = 0;

                    KillAllRequests();

                    MultiplayerManager.Exceptions.HandleException(2006, "Connection lost");
                }
            }
            #endregion
        }
    }
    #endregion
}


public class ConnectionState {
	public const string BAD_CONNECTION = "badConnection";
	public const string GOOD_CONNECTION = "goodConnection";
	public const string NO_CONNECTION = "noConnection";	
}
