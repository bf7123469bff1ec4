/*
 * Acts as a hub that survives scene loads and exposes the multiplayer subsystems through static
 * properties. Some properties return components held in this object's public fields. Others go
 * directly to each class's own singleton instance. The class also relays Smartfox login completion
 * through OnLoginCompleted. When that login was started by RejoinBattle, it then rejoins the room.
 */
using UnityEngine;

public class MultiplayerManager : Singleton<MultiplayerManager> {

	public delegate void LoginCompleteDelegate();
	public LoginCompleteDelegate OnLoginCompleted;

	private bool _reconnecting;

	public Profiles _profiles;
	public Leagues _leagues;
	public ConnectionHandler _connection;
	public ExceptionHandler _exceptions;
	public BattleHandler _battle;
	public ChatHandler _chat;
	public ChallengeHandler _challenge;
	public PauseHandler _pauseHandler;
	public SmartfoxComponent _smartfoxService;
	public Services _services;

	public MultiplayerManager()
	{

	}

	#region Init

	public override void SingletonAwake() {
		// Keeps this GameObject across scene loads, so the singleton and the login subscription
		// made in Init are not lost on a scene change.
		DontDestroyOnLoad (this.gameObject);
		this.Init ();
	}

	#endregion

	#region private methods

	void Update ()
	{
		
	}

	private void Init()
	{
		// _smartfoxService must already be assigned before awake; if it is not, this line throws.
		this._smartfoxService.OnLoginCompleted += SmartfoxLoginCompleted;
	}

	#endregion

	#region Getters

	public static Profiles Profiles {
		get {
			// Each static getter resolves the singleton instance on every call, so the getters
			// only work once a MultiplayerManager exists.
			return Singleton<MultiplayerManager>.Instance._profiles;
		}
	}

	public static LoginHandler LoginHandler {
		get {
			return Singleton<LoginHandler>.Instance;
		}
	}

	public static Leagues Leagues {
		get {
			return Singleton<MultiplayerManager>.Instance._leagues;
		}
	}

	public static ConnectionHandler Connection {
		get {
			return Singleton<MultiplayerManager>.Instance._connection;
		}
	}

	public static ExceptionHandler Exceptions {
		get {
			return Singleton<MultiplayerManager>.Instance._exceptions;
		}
	}

	public static BattleHandler Battle {
		get {
			return Singleton<MultiplayerManager>.Instance._battle;
		}
	}

	public static ChatHandler Chat {
		get {
			return Singleton<MultiplayerManager>.Instance._chat;
		}
	}

	public static ChallengeHandler Challenge {
		get {
			return Singleton<MultiplayerManager>.Instance._challenge;
		}
	}

	public static PauseHandler PauseHandler {
		get {
			return Singleton<MultiplayerManager>.Instance._pauseHandler;
		}
	}

	public static SmartfoxComponent Smartfox {
		get {
			return Singleton<MultiplayerManager>.Instance._smartfoxService;
		}
	}

	public static Services Service {
		get {
			return	Singleton<MultiplayerManager>.Instance._services;
		}
	}

	public static MessageHandler Messages {
		get {
			return Singleton<MessageHandler>.Instance;
		}
	}

	public static ItemHandler Items {
		get {
			return Singleton<ItemHandler>.Instance;
		}
	}

	public static BoardSetupHandler BoardSetupHanlder {
		get {
			return Singleton<BoardSetupHandler>.Instance;
		}
	}

	#endregion

	#region OnLoginCompleted

	private void SmartfoxLoginCompleted ()
	{
		if (OnLoginCompleted != null) {
			OnLoginCompleted ();
		}
		// Listeners run first, and the room join happens only when the login came from
		// RejoinBattle. Because the flag is cleared after every login, a plain login never joins.
		if (_reconnecting) {
			_smartfoxService.JoinRoom ();
		}
		_reconnecting = false;
	}

	#endregion

	#region RejoinBattle

	public void RejoinBattle()
	{
		Debug.Log ("MultiplayerManager; RejoinBattle!");

		// The flag is set before Reconnect, so the login-complete callback that follows can see
		// it.
		_reconnecting = true;
		_smartfoxService.Reconnect (Profiles.UserProfileData.userToken);
	}

	#endregion

	#region LeaveRoom

	public void LeaveRoom()
	{
		_smartfoxService.LeaveRoom ();
	}

	#endregion
}
