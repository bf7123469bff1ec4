/*
 * Runs the two-player pause handshake for a battle over Smartfox. A local request starts a wait
 * timer. A server result with a positive pauseTime starts the pause on the same timer, and a zero
 * result declines a request that is still waiting. Opponent requests use a second timer and are
 * read as resume requests while the game is paused. Resuming needs both sides, and whichever side
 * asks second triggers ResumeGame. All of these methods share the request and resume flags, which
 * GamePaused reads.
 */
using UnityEngine;

public class PauseHandler : Singleton<PauseHandler> {
	
	public delegate void RequestSendDelegate (TimerComponent timer, string text1, string text2);
	public RequestSendDelegate OnRequestSend;

	public delegate void ShowBattlePausedMenuDelegate(TimerComponent timer);
	public ShowBattlePausedMenuDelegate OnShowBattlePausedMenu;

	public delegate void UpdateBuffertimeDelegate(int humanTimePerMove, int humanPlayerTime, int onlineTimePerMove, int onlinePlayerTime);
	public UpdateBuffertimeDelegate OnUpdateBuffertime;

	public delegate void HideLoaderDelegate();
	public HideLoaderDelegate OnHideLoader;

	public delegate void PauseDeclinedDelegate();
	public PauseDeclinedDelegate OnPauseDeclined;

	public delegate void ResumeGameDelegate();
	public ResumeGameDelegate OnResumeGame;

	public delegate void OpponentResumeDelegate();
	public OpponentResumeDelegate OnOpponentResume;

	public delegate void OpponentRequestPauseDelegate();
	public OpponentRequestPauseDelegate OnOpponentRequestPause;

	public delegate void OpponentRequestExpiredDelegate();
	public OpponentRequestExpiredDelegate OnOpponentRequestExpired;

	/// <summary>
	/// Pause length sent to the server on a send or an accept. A RequestPause value of 0 is used to
	/// decline or resume.
	/// </summary>
	private const int PAUSE_TIME = 300;
	private const float PAUSE_WAIT_TIME = 30f;

	private TimerComponent _pauseTimer;
	private TimerComponent _requestTimer;

	private bool _gamePaused = false;

	private bool _userRequestedResume = false;
	private bool _opponentRequestedResume = false;
	private bool _userRequestedPause = false;
	private bool _opponentRequestedPause = false;
	private bool _requestExpired = false;

	/// <summary>
	/// Counts local pause requests since the last game start, because OnGameStarted resets it.
	/// </summary>
	public int PauseCount = 0;

	#region Init

	/// <summary>
	/// _pauseTimer comes from a TimerComponent already on this GameObject, and
	/// MultiplayerManager.Smartfox must exist before this runs.
	/// </summary>
	public override void SingletonAwake() {
		// The opponent's request has a TimerComponent of its own, so it leaves this player's
		// request or pause timer running.
		this._pauseTimer = base.GetComponent<TimerComponent> ();
		this._requestTimer = base.gameObject.AddComponent<TimerComponent> ();

		MultiplayerManager.Smartfox.OnPauseResult += SmartfoxPauseResult;
		MultiplayerManager.Smartfox.OnPauseRequest += SmartfoxPauseRequest;
		MultiplayerManager.Smartfox.OnGameStarted += ResetPauseCounter;
	}

	#endregion

	void Start ()
	{
		
	}

	void Update ()
	{
		
	}

	#region Getters & Setters

	/// <summary>
	/// Reports paused both during an actual pause and while either side's request is pending.
	/// </summary>
	public bool GamePaused
	{
		get {
			if (_gamePaused) {
				return true;
			} else if (_userRequestedPause || _opponentRequestedPause) {
				return true;
			}

			return false;
		}
	}

	#endregion

	public void ResetPauseCounter()
	{
		PauseCount = 0;
	}

	#region Send pause request

	public void SendPauseRequest()
	{
		// Clears the flags left over from an earlier round before the new request begins.
		PauseCount++;
		this._requestExpired = false;
		this._userRequestedResume = false;
		this._opponentRequestedResume = false;
		this._opponentRequestedPause = false;

		this._gamePaused = false;
		this._userRequestedPause = true;

		// The pause timer first serves as the request wait timer. PauseAccepted stops it and
		// restarts it with the pause length.
		this._pauseTimer.StartTimer(PAUSE_WAIT_TIME, OnRequestExpired);

		MultiplayerManager.Smartfox.RequestPause (PAUSE_TIME);

		if (this.OnRequestSend != null) {
			this.OnRequestSend(this._pauseTimer, "PAUSE_SEND", "PAUSE_SEND_TEXT");
		}
	}

	/// <summary>
	/// Once a request has expired, a later zero result no longer calls PauseDeclined, but a
	/// positive result still starts the pause.
	/// </summary>
	private void OnRequestExpired()
	{
		this._requestExpired = true;
		this._userRequestedPause = false;
		Debug.Log ("iiiiiiiiiii PauseHandler; OnRequestExpired");

		if (this.OnHideLoader != null) {
			this.OnHideLoader();
		}
	}

	#endregion

	#region Accept Pause Request

	/// <summary>
	/// Stops both timers before reusing _pauseTimer for the pause itself. When that timer runs out,
	/// ResumeGame fires without either player asking.
	/// </summary>
	private void PauseAccepted(int currentPlayer, int pauseTime)
	{
		Debug.Log ("PauseHandler; PauseAccepted; OnGideLoader = " + OnHideLoader + ", OnShowBattlePausedMenu = " + OnShowBattlePausedMenu);
		this._gamePaused = true;
		this._userRequestedPause = false;
		this._requestExpired = false;
		this._opponentRequestedPause = false;
		
		this._pauseTimer.StopTimer();
		this._requestTimer.StopTimer();

		if (this.OnHideLoader != null) {
			this.OnHideLoader();
		}

		this._pauseTimer.StartTimer(pauseTime, ResumeGame);

		if (this.OnShowBattlePausedMenu != null) {
			this.OnShowBattlePausedMenu(this._pauseTimer);
		}
	}

	#endregion

	#region Resume Game

	/// <summary>
	/// Sends 0 to signal resume. If the opponent has already asked, play resumes now; otherwise it
	/// waits for OpponendRequestedResume.
	/// </summary>
	public void SendResumeRequest()
	{
		this._userRequestedResume = true;

		// Send pause = 0 to indicate resume
		MultiplayerManager.Smartfox.RequestPause (0);

		if (_opponentRequestedResume) {
			ResumeGame ();
		}
	}

	/// <summary>
	/// Resets every flag so that GamePaused becomes false, then notifies listeners.
	/// </summary>
	private void ResumeGame()
	{
		this._pauseTimer.StopTimer();
		this._gamePaused = false;
		this._userRequestedResume = false;
		this._opponentRequestedResume = false;

		this._userRequestedPause = false;
		this._requestExpired = false;
		this._opponentRequestedPause = false;

		if (this.OnResumeGame != null) {
			this.OnResumeGame();
		}
	}

	#endregion

	#region Pause declinde

	/// <summary>
	/// Called only for a zero result while the local request is still pending and not yet expired.
	/// </summary>
	private void PauseDeclined()
	{
		this._pauseTimer.StopTimer();
		this._requestExpired = false;
		this._userRequestedPause = false;
		this._opponentRequestedPause = false;

		if (this.OnPauseDeclined != null) {
			this.OnPauseDeclined();
		}
		if (this.OnHideLoader != null) {
			this.OnHideLoader();
		}
	}

	#endregion

	#region opponend requested pause/resume

	private void OpponendRequestedResume ()
	{
		Debug.Log ("PauseHandler; OpponendRequestedResume; _userRequestedResume = " + _userRequestedResume);
		// The second side to ask performs the resume, and the first side's request is only
		// recorded.
		if (_userRequestedResume) {
			ResumeGame ();
		} else {
			this._opponentRequestedResume = true;
			if (this.OnOpponentResume != null) {
				this.OnOpponentResume();
			}
		}
	}

	#endregion

	#region SmartFox Pause Result

	private void SmartfoxPauseResult(int currentPlayer, int pauseTime, int timePerMove, int bufferTimer1, int bufferTimer2)
	{
		Debug.Log ("PauseHandler; SmartfoxPauseResult; pauseTime = " + pauseTime);

		int humanTimePerMove = -1;
		int onlineTimePerMove = -1;

		// timePerMove belongs to currentPlayer's slot, and the other slot gets -1. For example,
		// currentPlayer 1 with timePerMove 20 gives slot 1 the value 20 and slot 2 the value -1.
		if (currentPlayer == 1) {
			humanTimePerMove = timePerMove;
		} else {
			onlineTimePerMove = timePerMove;
		}

		int humanPlayerTime = bufferTimer1;
		int tempHumanTimePerMove = humanTimePerMove;
		int onlinePlayerTime = bufferTimer2;
		int tempOnlineTimePerMove = onlineTimePerMove;

		// When the local player is room player 2, the slots swap. In the example, the human side
		// gets -1 and the online side gets 20, and the buffer timers swap the same way.
		if (Singleton<SmartfoxComponent>.Instance.GetRoomPlayedId() == 2) {
			humanPlayerTime = bufferTimer2;
			tempHumanTimePerMove = onlineTimePerMove;
			onlinePlayerTime = bufferTimer1;
			tempOnlineTimePerMove = humanTimePerMove;
		}

		// Buffer times are published on every result, before the pause decision is made.
		if (OnUpdateBuffertime != null) OnUpdateBuffertime.Invoke(tempHumanTimePerMove, humanPlayerTime, tempOnlineTimePerMove, onlinePlayerTime);

		// A positive result starts the pause whichever side asked for it.
		if (pauseTime > 0) {
			PauseAccepted (currentPlayer, pauseTime);
		} else if (_userRequestedPause && !_requestExpired) {
			PauseDeclined();
		}
	}

	private void SmartfoxPauseRequest (int currentPlayer, int pauseTime, int timePerMove, int requesterId, int timeOut)
	{
		Debug.Log ("PauseHander; SmartfoxPauseRequest; _gamePaused = " + _gamePaused);

		// check if received request from me
		if (requesterId == Singleton<SmartfoxComponent> .Instance.GetPlayerId()){
			//ignore this service, the service send request as well as result
			return;
			}

		// While paused, any opponent request counts as a resume request.
		if (_gamePaused) {
			OpponendRequestedResume ();
		} else {
			OpponendRequestedPause ();
		}
	}

	private void OpponendRequestedPause ()
	{
		// The opponent wait timer starts only when a listener is attached, and its expiry clears
		// _opponentRequestedPause.
		if (OnOpponentRequestPause != null) {
			_requestTimer.StartTimer (PAUSE_WAIT_TIME, OnOppRequestExpired);
		}
		_opponentRequestedPause = true;

		if (OnOpponentRequestPause != null) {
			OnOpponentRequestPause ();
		}
	}

	private void OnOppRequestExpired ()
	{
		_opponentRequestedPause = false;
		OnOpponentRequestExpired ();
	}

	/// <summary>
	/// Flags are not changed here. They change when the server's positive result reaches
	/// PauseAccepted.
	/// </summary>
	public void AcceptPauseRequest ()
	{
		Debug.Log ("PauseHander; AcceptPauseRequest; _gamePaused = " + _gamePaused);
		MultiplayerManager.Smartfox.RequestPause (PAUSE_TIME);
	}

	/// <summary>
	/// Sends 0 and clears the opponent's pending request locally right away.
	/// </summary>
	public void DeclinePauseRequest ()
	{
		Debug.Log ("PauseHander; DeclinePauseRequest; _gamePaused = " + _gamePaused);
		MultiplayerManager.Smartfox.RequestPause (0);
		_opponentRequestedPause = false;
		_requestTimer.StopTimer ();
	}

	#endregion
}
