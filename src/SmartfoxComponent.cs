/*
 * Wraps one SmartFox client, created in SingletonAwake, for the component's life. Outgoing calls
 * are mostly extension commands, each a string name plus an SFSObject of fields. Incoming traffic
 * arrives as library events, which the handlers turn into this class's delegates. SetConfigInfo
 * has to come before Connect. Connect only opens the socket; the login is sent from OnConnection
 * once the socket is up, using the token Connect stored. Every handler except the connection and
 * connection-lost ones first raises OnSmartfoxResponse. OnExtensionResponse dispatches game
 * commands by name and records the seat on initGame and reconnected.
 */
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Requests;
using Sfs2X.Util;

/// <summary>
/// The game's connection to the game server's realtime side through the SmartFox client: login by the
/// web API's user token, matchmaking, the game room's commands and the friends and challenges. The
/// client queues what the server sends; Update hands it on, so every event is raised on the game's
/// thread. Squares are the server's (10 * y + x, seat 1 in rows 0-3); seats, the room player ids, are
/// 1 and 2; ranks are one-based (0 for an opponent's piece the server hides).
/// </summary>
public class SmartfoxComponent : Singleton<SmartfoxComponent>
{
	#region events

	public delegate void VoidDelegate();
	public delegate void ConnectionLostDelegate(string reason);
	public delegate void IntDelegate(int value);
	public delegate void BoolDelegate(bool value);
	public delegate void InitGameDelegate(string opponentName, int timePerMove, int bufferTime);
	public delegate void ReconnectedDelegate(string opponentName, int timePerMove, int bufferTimeLeftPlayer1, int bufferTimeLeftPlayer2);
	public delegate void GameBoardDelegate(int startingPlayerId, int yourPlayerId, int[] setup, int[] owners);
	public delegate void MoveResultDelegate(int fromSquare, int toSquare, int timePerMove, int bufferTimeLeftPlayer1, int bufferTimeLeftPlayer2);
	public delegate void BattleResultDelegate(int fromSquare, int toSquare, int attacker, int defender, string result, int timePerMove, int bufferTimeLeftPlayer1, int bufferTimeLeftPlayer2);
	public delegate void GameOverDelegate(string reason, int winnerSeat);
	public delegate void DrawRequestDelegate(int currentPlayer, int timePerMove, int timeOut, int requesterId);
	public delegate void DrawResponseDelegate(int timeLeftPlayer1, int timeLeftPlayer2, int timePerMove, bool drawAccepted);
	public delegate void PauseRequestDelegate(int currentPlayer, int pauseTime, int timePerMove, int requesterId, int timeOut);
	public delegate void PauseResultDelegate(int currentPlayer, int pauseTime, int timePerMove, int bufferTimeLeftPlayer1, int bufferTimeLeftPlayer2);
	public delegate void InvitationDelegate(Invitation invitation);
	public delegate void ChallengeResultDelegate(string result, string username);
	public delegate void ChatMessageDelegate(ChatMessage message);
	public delegate void BuddyListDelegate(List<ProfileData> buddies);
	public delegate void BuddyDelegate(ProfileData buddy);
	public delegate void SFSObjectDelegate(ISFSObject sfsObject);
	public delegate void ExceptionDelegate(int errorCode, string errorMessage);

	public VoidDelegate OnConnected;
	public VoidDelegate OnConnectionFailed;
	public VoidDelegate OnLoginCompleted;
	/// <summary>"manual" after Disconnect, "unknown" when the connection dropped.</summary>
	public ConnectionLostDelegate OnConnectionLost;
	/// <summary>Anything the server sent, its keep-alive too.</summary>
	public VoidDelegate OnSmartfoxResponse;
	public IntDelegate OnOnlineUsersUpdated;

	public InitGameDelegate OnInitGame;
	public BoolDelegate OnOpponentReady;
	/// <summary>The board in this player's view: rank + 1 of its own pieces, 0 elsewhere, and each square's owner seat (0: empty).</summary>
	public GameBoardDelegate OnGameBoardReceived;
	public VoidDelegate OnGameStarted;
	public MoveResultDelegate OnMoveResult;
	/// <summary>result is "WIN", "LOSS" or "TIE", seen from the attacker.</summary>
	public BattleResultDelegate OnBattleResult;
	/// <summary>reason: FLAG_CAPTURED, NO_MOVES, SURRENDER, TIME_UP, OPPONENT_LEFT or DRAW_AGREED; winnerSeat 0 for a draw.</summary>
	public GameOverDelegate OnGameOver;
	public DrawRequestDelegate OnDrawRequest;
	public DrawResponseDelegate OnDrawResponse;
	public PauseRequestDelegate OnPauseRequest;
	public PauseResultDelegate OnPauseResult;
	public VoidDelegate OnGameResumed;
	public ReconnectedDelegate OnRecconected;
	public VoidDelegate OnPlayerDisappeared;
	public VoidDelegate OnOpponentLeftRoom;

	public InvitationDelegate OnChallengeReceived;
	public ChallengeResultDelegate OnChallengePlayerResult;
	public ChatMessageDelegate OnChatMessageReceived;
	public BuddyListDelegate OnBuddyListUpdate;
	public BuddyDelegate OnBuddyOnlineStatusUpdate;
	public SFSObjectDelegate OnAddFriendMessage;
	public ExceptionDelegate OnException;

	#endregion

	/// <summary>
	/// Created once and reused across Connect, Disconnect and Reconnect; the event listeners are
	/// attached only in SingletonAwake.
	/// </summary>
	private SmartFox _smartfox;
	/// <summary>
	/// An empty ConfigData until SetConfigInfo replaces it. Connect uses whatever is current, and
	/// OnConnection reads its Zone for the login.
	/// </summary>
	private ConfigData _config = new ConfigData();
	/// <summary>
	/// Stored by Connect and used by OnConnection as the login name, with an empty password, once
	/// the socket is up.
	/// </summary>
	private string _userToken;
	/// <summary>
	/// The seat from the last initGame or reconnected command; 0 until one arrives.
	/// </summary>
	private int _roomPlayerId;
	/// <summary>
	/// Overwritten on every room join with the first user in the room who is not this client.
	/// </summary>
	private User _opponent;

	#region Init

	public override void SingletonAwake()
	{
		_smartfox = new SmartFox();
		_smartfox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		_smartfox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLostEvent);
		_smartfox.AddEventListener(SFSEvent.LOGIN, OnLogin);
		_smartfox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		_smartfox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		_smartfox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
		_smartfox.AddEventListener(SFSEvent.INVITATION, OnInvitation);
		_smartfox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		_smartfox.AddEventListener(SFSEvent.USER_COUNT_CHANGE, OnUserCountChange);
		_smartfox.AddEventListener(SFSEvent.BUDDY_LIST_UPDATE, OnBuddyList);
		_smartfox.AddEventListener(SFSEvent.BUDDY_ONLINE_STATE_UPDATE, OnBuddyOnlineState);
	}

	void Update()
	{
		if (_smartfox != null)
		{
			// ProcessEvents dispatches the queued events here, so every listener below and each
			// delegate it raises runs inside this Update, once per frame.
			_smartfox.ProcessEvents();
		}
	}

	void OnDestroy()
	{
		// Only the object that is the current Instance disconnects when destroyed; any other copy
		// leaves the connection alone.
		if (_smartfox != null && Instance == this)
		{
			_smartfox.Disconnect();
		}
	}

	#endregion

	#region Connection

	public void SetConfigInfo(string ip, int port, string zone)
	{
		// Replaces the whole config, so any ConfigData setting not given here returns to its
		// default. It takes effect at the next Connect.
		_config = new ConfigData { Host = ip, Port = port, Zone = zone };
	}

	/// <summary>
	/// Connects and logs in with the web API's user token; OnConnected, then OnLoginCompleted.
	/// </summary>
	public void Connect(string userToken)
	{
		Debug.Log("SmartfoxComponent; Connect; " + _config.Host + ":" + _config.Port);
		// The token is stored first because the login is only sent from OnConnection. If the
		// socket fails to open, OnConnectionFailed is raised and no login is tried.
		_userToken = userToken;
		_smartfox.Connect(_config);
	}

	/// <summary>
	/// A new connection and login; MultiplayerManager joins the room again after it.
	/// </summary>
	public void Reconnect(string userToken)
	{
		Debug.Log("SmartfoxComponent; Reconnect");
		// It does no more than Connect, so the same OnConnected then OnLoginCompleted sequence
		// follows, and the room has to be rejoined by a separate JoinRoom.
		Connect(userToken);
	}

	public void Disconnect()
	{
		_smartfox.Disconnect();
	}

	public void Logout()
	{
		// Sends a LogoutRequest over the open connection and leaves the socket open, whereas
		// Disconnect closes it.
		_smartfox.Send(new LogoutRequest());
	}

	public void KeepAlive()
	{
		// An empty extension command. An extension response to it still raises OnSmartfoxResponse,
		// but OnExtensionResponse has no case for it.
		Send("keepAlive", new SFSObject());
	}

	public bool IsConnected
	{
		get { return _smartfox != null && _smartfox.IsConnected; }
	}

	/// <summary>
	/// The seat in the game room, 1 or 2.
	/// </summary>
	public int GetRoomPlayedId()
	{
		return _roomPlayerId;
	}

	/// <summary>
	/// The logged-in player's id, as the server names the requester of a draw or pause.
	/// </summary>
	public int GetPlayerId()
	{
		// Reads the logged-in user's PlayerId variable. Before login MySelf is null and the result
		// is 0.
		return _smartfox.MySelf != null ? _smartfox.MySelf.GetVariable("PlayerId").GetIntValue() : 0;
	}

	/// <summary>
	/// The opponent of the last game room joined, kept after the game until the next one; null before.
	/// </summary>
	public ProfileData GetOponnentProfileData()
	{
		// Each call builds a new ProfileData from the stored User.
		return _opponent != null ? new ProfileData(_opponent) : null;
	}

	public void SetState(string state)
	{
		ISFSObject data = new SFSObject();
		data.PutUtfString("state", state);
		Send("setState", data);
	}

	#endregion

	#region Rooms and battle

	public void FindQuickBattleOpponent(int gameId, int gameVariationId)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("gameId", gameId);
		data.PutInt("gameVariationId", gameVariationId);
		Send("findOpponent", data);
	}

	public void FindBattleOpponent(int gameId)
	{
		// A battle search is the quick search with the variation fixed to GameVariationId.BATTLE.
		FindQuickBattleOpponent(gameId, GameVariationId.BATTLE);
	}

	/// <summary>
	/// Joins the game room again after a reconnect.
	/// </summary>
	public void JoinRoom()
	{
		Send("joinRoom", new SFSObject());
	}

	/// <summary>
	/// Leaves the search or the game room; leaving an unfinished game loses it.
	/// </summary>
	public void LeaveRoom()
	{
		Send("leaveRoom", new SFSObject());
	}

	/// <summary>
	/// 40 squares, the front row first, rank + 1 (0: empty).
	/// </summary>
	public void SetupGame(int[] setup)
	{
		ISFSObject data = new SFSObject();
		// The array is sent as given, in one int-array field named setup; its length and values
		// are not checked here.
		data.PutIntArray("setup", setup);
		Send("setupGame", data);
	}

	public void SetRoomVariable(int playerId, bool ready, int boardStyle, int unitStyle)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("playerId", playerId);
		data.PutBool("ready", ready);
		data.PutInt("boardStyle", boardStyle);
		data.PutInt("unitStyle", unitStyle);
		// The server command is "ready", not the method's name, and playerId is sent as passed
		// rather than read from _roomPlayerId.
		Send("ready", data);
	}

	public void ReadyToPlay()
	{
		Send("readyToPlay", new SFSObject());
	}

	public void MakeMove(int fromSquare, int toSquare)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("from", fromSquare);
		data.PutInt("to", toSquare);
		// Squares are the server's: seat 1's piece at x 2, y 3 is 32, and one step forward to y 4
		// makes 42.
		Send("makeMove", data);
	}

	public void Surrender()
	{
		Send("surrender", new SFSObject());
	}

	/// <summary>
	/// Offers a draw, or answers the opponent's offer.
	/// </summary>
	public void OfferDraw(bool accept)
	{
		ISFSObject data = new SFSObject();
		data.PutBool("accept", accept);
		Send("offerDraw", data);
	}

	/// <summary>
	/// Asks for a pause, or answers the opponent's request (0 declines); in a pause 0 asks to resume.
	/// </summary>
	public void RequestPause(int seconds)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("seconds", seconds);
		Send("requestPause", data);
	}

	public void SendChatMessage(string message)
	{
		// Chat is a library public message to the current room, not an extension command. Incoming
		// chat is read in OnPublicMessage, which marks the client's own messages with IsItMe.
		_smartfox.Send(new PublicMessageRequest(message));
	}

	#endregion

	#region Challenges and friends

	public void ChallengePlayer(int gameId, int gameVariationId, string username)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("gameId", gameId);
		data.PutInt("gameVariationId", gameVariationId);
		data.PutUtfString("username", username);
		Send("challenge", data);
	}

	public void ChallengeAccept(Invitation invitation)
	{
		_smartfox.Send(new InvitationReplyRequest(invitation, true));
	}

	public void ChallengeDecline(Invitation invitation)
	{
		_smartfox.Send(new InvitationReplyRequest(invitation, false));
	}

	/// <summary>
	/// Adding and removing a friend are addressed by username, while accepting or declining uses
	/// the numeric request id.
	/// </summary>
	public void AddFriend(string username)
	{
		ISFSObject data = new SFSObject();
		data.PutUtfString("username", username);
		Send("addFriend", data);
	}

	public void RemoveFriend(string username)
	{
		ISFSObject data = new SFSObject();
		data.PutUtfString("username", username);
		Send("removeFriend", data);
	}

	public void AcceptFriend(int friendRequestId)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("requestId", friendRequestId);
		// requestId is the friend request's id, the messageId that a MessageObj carries.
		Send("acceptFriend", data);
	}

	public void DeclineFriend(int friendRequestId)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("requestId", friendRequestId);
		Send("declineFriend", data);
	}

	#endregion

	#region Server events

	private void Send(string command, ISFSObject data)
	{
		// Every extension command goes through here with no room argument, so the server handles
		// it at zone level.
		_smartfox.Send(new ExtensionRequest(command, data));
	}

	private void Responded()
	{
		if (OnSmartfoxResponse != null) OnSmartfoxResponse();
	}

	private void OnConnection(SFSEvent evt)
	{
		// The library puts a bool under success. On success OnConnected is raised before the login
		// request goes out, so its handlers run before OnLoginCompleted can.
		if ((bool)evt.Params["success"])
		{
			Debug.Log("SmartfoxComponent; connected");
			if (OnConnected != null) OnConnected();
			_smartfox.Send(new LoginRequest(_userToken, string.Empty, _config.Zone));
		}
		else
		{
			Debug.Log("SmartfoxComponent; connection failed");
			if (OnConnectionFailed != null) OnConnectionFailed();
		}
	}

	private void OnConnectionLostEvent(SFSEvent evt)
	{
		string reason = (string)evt.Params["reason"];
		Debug.Log("SmartfoxComponent; connection lost; " + reason);
		// The library's reason text is passed on unchanged; Responded is not called for a lost
		// connection.
		if (OnConnectionLost != null) OnConnectionLost(reason);
	}

	private void OnLogin(SFSEvent evt)
	{
		Debug.Log("SmartfoxComponent; logged in as " + _smartfox.MySelf.Name);
		Responded();
		// Responded runs before OnLoginCompleted, so a listener that watches for server traffic
		// sees the login as traffic first.
		if (OnLoginCompleted != null) OnLoginCompleted();
	}

	private void OnLoginError(SFSEvent evt)
	{
		Responded();
		// A refused login reaches OnException with ExceptionsCodes.CONNECTION_FAILED and the
		// server's message; OnLoginCompleted is not raised.
		if (OnException != null) OnException(ExceptionsCodes.CONNECTION_FAILED, (string)evt.Params["errorMessage"]);
	}

	private void OnRoomJoin(SFSEvent evt)
	{
		Responded();
		// UserList is a List, so Find returns null when this client is alone in the room, e.g. a
		// room no opponent has joined yet.
		_opponent = ((Room)evt.Params["room"]).UserList.Find(u => !u.IsItMe);
	}

	private void OnUserCountChange(SFSEvent evt)
	{
		Responded();
		if (OnOnlineUsersUpdated != null) OnOnlineUsersUpdated((int)evt.Params["count"]);
	}

	private void OnPublicMessage(SFSEvent evt)
	{
		Responded();
		User sender = (User)evt.Params["sender"];
		if (OnChatMessageReceived != null) OnChatMessageReceived(new ChatMessage(sender.IsItMe, (string)evt.Params["message"], sender.Name));
	}

	private void OnInvitation(SFSEvent evt)
	{
		Responded();
		// The library's Invitation object is handed on as is; ChallengeAccept or ChallengeDecline
		// needs that same object to answer it.
		if (OnChallengeReceived != null) OnChallengeReceived((Invitation)evt.Params["invitation"]);
	}

	private List<ProfileData> Buddies()
	{
		// ConvertAll builds a new list on each call from the client's current buddy list, one
		// ProfileData per buddy.
		return _smartfox.BuddyList.ConvertAll(b => new ProfileData(b));
	}

	private void OnBuddyList(SFSEvent evt)
	{
		Responded();
		if (OnBuddyListUpdate != null) OnBuddyListUpdate(Buddies());
	}

	/// <summary>
	/// The buddy list follows, as the changed buddy is in it.
	/// </summary>
	private void OnBuddyOnlineState(SFSEvent evt)
	{
		Responded();
		// The changed buddy goes out alone first, then inside the whole list, so a listener to
		// both delegates sees one change twice.
		if (OnBuddyOnlineStatusUpdate != null) OnBuddyOnlineStatusUpdate(new ProfileData((Buddy)evt.Params["buddy"]));
		if (OnBuddyListUpdate != null) OnBuddyListUpdate(Buddies());
	}

	private void OnExtensionResponse(SFSEvent evt)
	{
		// Responded runs before the command is read, so a command that matches no case below still
		// counts as server traffic; nothing else happens for it.
		Responded();
		string cmd = (string)evt.Params["cmd"];
		ISFSObject p = (ISFSObject)evt.Params["params"];
		switch (cmd)
		{
			case "initGame":
				// The seat is stored before OnInitGame is raised, so a handler that calls
				// GetRoomPlayedId already gets the new seat. reconnected does the same.
				_roomPlayerId = p.GetInt("seat");
				if (OnInitGame != null) OnInitGame(p.GetUtfString("opponentName"), p.GetInt("timePerMove"), p.GetInt("bufferTime"));
				break;
			case "reconnected":
				_roomPlayerId = p.GetInt("seat");
				// bufferTime1 and bufferTime2 fill the delegate's player 1 and player 2 slots in
				// that order, as in moveResult, battleResult and pauseResult.
				if (OnRecconected != null) OnRecconected(p.GetUtfString("opponentName"), p.GetInt("timePerMove"), p.GetInt("bufferTime1"), p.GetInt("bufferTime2"));
				break;
			case "opponentReady":
				if (OnOpponentReady != null) OnOpponentReady(p.GetBool("ready"));
				break;
			case "gameBoard":
				if (OnGameBoardReceived != null) OnGameBoardReceived(p.GetInt("startingPlayerId"), p.GetInt("yourPlayerId"), p.GetIntArray("setup"), p.GetIntArray("owners"));
				break;
			case "gameStarted":
				if (OnGameStarted != null) OnGameStarted();
				break;
			case "gameResumed":
				if (OnGameResumed != null) OnGameResumed();
				break;
			case "moveResult":
				if (OnMoveResult != null) OnMoveResult(p.GetInt("from"), p.GetInt("to"), p.GetInt("timePerMove"), p.GetInt("bufferTime1"), p.GetInt("bufferTime2"));
				break;
			case "battleResult":
				if (OnBattleResult != null) OnBattleResult(p.GetInt("from"), p.GetInt("to"), p.GetInt("attacker"), p.GetInt("defender"), p.GetUtfString("result"), p.GetInt("timePerMove"), p.GetInt("bufferTime1"), p.GetInt("bufferTime2"));
				break;
			case "gameOver":
				if (OnGameOver != null) OnGameOver(p.GetUtfString("reason"), p.GetInt("winner"));
				break;
			case "drawRequest":
				if (OnDrawRequest != null) OnDrawRequest(p.GetInt("currentPlayer"), p.GetInt("timePerMove"), p.GetInt("timeOut"), p.GetInt("requesterId"));
				break;
			case "drawResponse":
				// drawResponse puts the two buffer times first, ahead of timePerMove, which is a
				// different order from the other timed commands.
				if (OnDrawResponse != null) OnDrawResponse(p.GetInt("bufferTime1"), p.GetInt("bufferTime2"), p.GetInt("timePerMove"), p.GetBool("accepted"));
				break;
			case "pauseRequest":
				// requesterId is a server player id, so compare it with GetPlayerId, not with the
				// seat, to tell whether this client asked. Here requesterId comes before timeOut,
				// while drawRequest passes them the other way round.
				if (OnPauseRequest != null) OnPauseRequest(p.GetInt("currentPlayer"), p.GetInt("pauseTime"), p.GetInt("timePerMove"), p.GetInt("requesterId"), p.GetInt("timeOut"));
				break;
			case "pauseResult":
				if (OnPauseResult != null) OnPauseResult(p.GetInt("currentPlayer"), p.GetInt("pauseTime"), p.GetInt("timePerMove"), p.GetInt("bufferTime1"), p.GetInt("bufferTime2"));
				break;
			case "playerDisappeared":
				if (OnPlayerDisappeared != null) OnPlayerDisappeared();
				break;
			case "opponentLeftRoom":
				if (OnOpponentLeftRoom != null) OnOpponentLeftRoom();
				break;
			case "challengeResult":
				if (OnChallengePlayerResult != null) OnChallengePlayerResult(p.GetUtfString("result"), p.GetUtfString("username"));
				break;
			case "addFriendMessage":
				// The whole parameter object is handed on unparsed; the listener reads its fields.
				if (OnAddFriendMessage != null) OnAddFriendMessage(p);
				break;
			case "error":
				Debug.Log("SmartfoxComponent; server error; " + p.GetUtfString("message"));
				// Errors the server reports share OnException with a refused login, but they carry
				// the fixed code 666 and the server's message.
				if (OnException != null) OnException(666, p.GetUtfString("message"));
				break;
		}
	}

	#endregion
}
