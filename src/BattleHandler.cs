/*
 * Bridges the Smartfox multiplayer connection and the battle screen. It subscribes to server
 * events, turns server square numbers into local board positions, reorders player-1/player-2 clock
 * values into human/online ones, and raises the results through its public delegates. Local
 * actions such as moves, setups, readiness, surrender and draws go the other way, and positions
 * are mirrored back with the same ConvertX/ConvertY functions. The cached BattleInitObj lets a
 * screen replay the last init through OnInitGame until BattleInitialized clears it. The row and
 * column flip state set on init and board setup shapes every later coordinate conversion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleHandler : Singleton<BattleHandler> {
    // Constants
    protected const int DRAW_REQUEST_TIME = 30;
    protected const int SETUP_TIME = 390;

    // Delegate types
    public delegate void BattleResultDelegate(Vector2 fromPos, Vector2 toPos, int attacker, int defender, string result, int timePerMove, int bufferTimeLeftHuman, int bufferTimeLeftOnline);
    public delegate void EmptyDelegate();
    public delegate void GameFinishedDelegate(string result, string textIds);
    public delegate void InitGameDelegate(BattleInitObj battleInitObj);
    public delegate void MoveResultDelegate(Vector2 fromPos, Vector2 toPos, int timePerMove, int bufferTimeLeftHuman, int bufferTimeLeftOnline);
    public delegate void OpponentReadyDelegate(bool ready);
    public delegate void RequestSendDelegate(TimerComponent timer, string text1, string text2);
    public delegate void SetupBoardDelegate(int startingPlayerId, int yourPlayerId, int[] setup, int[] owners);

    // Delegates
    public MoveResultDelegate OnMoveResult;
    public BattleResultDelegate OnBattleResult;
    public GameFinishedDelegate OnGameFinished;
    public InitGameDelegate OnInitGame;
    public SetupBoardDelegate OnSetupBoard;
    public EmptyDelegate OnGameStarted;
    public EmptyDelegate OnSetupTimerEnded;
    public OpponentReadyDelegate OnOpponentReady;
    public OpponentReadyDelegate OnUserReady;
    public RequestSendDelegate OnRequestSend;
    public EmptyDelegate OnOppDrawRequestTimeout;
    public EmptyDelegate OnDrawRequestTimeout;
    public EmptyDelegate OpponentRequestDraw;
    public EmptyDelegate OnOpponentAcceptedDraw;
    public EmptyDelegate OnOpponentDeclinedDraw;

    // Variables
    private Services _services;
    /// <summary>
    /// Counts draw offers made in the current game. OfferDraw raises it and only GameStarted resets
    /// it, so a resumed game keeps the count.
    /// </summary>
    public int DrawCount;
    /// <summary>
    /// _roomPlayerId is this client's id in the room, compared with 1 and 2 below. _roomOpponentId
    /// is the other of the two, computed on init and on reconnect.
    /// </summary>
    private int _roomPlayerId;
    private int _roomOpponentId;
    private string _opponentName;
    /// <summary>
    /// Last init received from the server. It is kept so a screen can get it again through
    /// RequestInitBattle or the Find methods, until BattleInitialized sets it to null.
    /// </summary>
    private BattleInitObj _battleInitObj;
    private BoardSetupObj _boardSetupObject;
    private ChallangeTypes _challangeType;
    /// <summary>
    /// Column mirror set from the received setup by SetFlipX. It is separate from the row mirror in
    /// ConvertY, which depends only on player ids.
    /// </summary>
    private bool _flipX = false;
    /// <summary>
    /// One timer shared by our own draw offer and the opponent's request; each start passes the
    /// timeout callback for that case.
    /// </summary>
    private TimerComponent _drawTimer;
    public TimerComponent setupTimer;
    /// <summary>
    /// True while an opponent's draw request is pending. OnDrawResponse uses it to tell a response
    /// to our offer from a response to theirs.
    /// </summary>
    private bool _opponentRequestedDraw = false;
    private InterfaceManager _interfaceManager;

    // Properties
    public ChallangeTypes ChallangeType {
        set { _challangeType = value; }
        get { return _challangeType; }
    }

    /// <summary>
    /// The setup timer is a TimerComponent of its own, so stopping it leaves a running draw timer
    /// going.
    /// </summary>
    public override void SingletonAwake() {
        // _drawTimer is the TimerComponent already on this GameObject, while the setup timer is
        // added here as a second one.
        _services = GetComponent<Services>();
        _drawTimer = GetComponent<TimerComponent>();
        setupTimer = gameObject.AddComponent<TimerComponent>();

        // Every server event this class reacts to arrives through these subscriptions.
        MultiplayerManager.Smartfox.OnMoveResult += MoveResult;
        MultiplayerManager.Smartfox.OnBattleResult += BattleResult;
        MultiplayerManager.Smartfox.OnInitGame += SmartfoxInitGame;
        MultiplayerManager.Smartfox.OnRecconected += ReconnectGame;
        MultiplayerManager.Smartfox.OnGameBoardReceived += SetupBoardComplete;
        MultiplayerManager.Smartfox.OnGameStarted += GameStarted;
        MultiplayerManager.Smartfox.OnGameResumed += GameResumed;
        MultiplayerManager.Smartfox.OnGameOver += FinishGame;
        MultiplayerManager.Smartfox.OnOpponentReady += OpponentReady;
        MultiplayerManager.Smartfox.OnDrawRequest += OnDrawRequest;
        MultiplayerManager.Smartfox.OnDrawResponse += OnDrawResponse;
    }

    void Update () {
	}

    /// <summary>
    /// Mirrors the row (0 and 9 swap, 2 becomes 7) when the room player id differs from
    /// GameModel.Instance.HumanPlayerId; otherwise the server row is used as is. Since 9 - (9 - y)
    /// = y, the same function converts in both directions, which MakeMove relies on.
    /// </summary>
    private int ConvertY(int y) {
        if (_roomPlayerId != GameModel.Instance.HumanPlayerId) {
            y = 9 - y;
        }

        return y;
    }

    /// <summary>
    /// Column mirror with the same 9 - x rule, applied only when SetFlipX has set _flipX; it is
    /// also its own inverse.
    /// </summary>
    private int ConvertX(int x) {
        if (_flipX) {
            x = 9 - x;
        }

        return x;
    }
    
    #region Move and Attack methods

    /// <summary>
    /// Scans the server setup for the first square holding the value 12 and sets _flipX from that
    /// square's row. A row above 5 means no column mirror, and row 5 or below means mirror. If no
    /// square holds 12, _flipX keeps whatever value it had before.
    /// </summary>
    private void SetFlipX(int[] setup) {
        for (int a = 0; a < setup.Length; a++) {
            if (setup[a] == 12) {
                if (StrategoUtil.GetYFromSquare(a) > 5) {
                    _flipX = false;
                }
                else {
                    _flipX = true;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Converts both squares to local board positions, then orders the two clock values so the
    /// local player's comes first. With _roomPlayerId 2 and server values (40, 55), listeners get
    /// human 55 and online 40.
    /// </summary>
    private void MoveResult(int fromSquare, int toSquare, int timePerMove, int bufferTimeLeftPlayer1, int bufferTimeLeftPlayer2) {
        Vector2 fromPos = new Vector2(ConvertX(StrategoUtil.GetXFromSquare(fromSquare)), ConvertY(StrategoUtil.GetYFromSquare(fromSquare)));
        Vector2 toPos = new Vector2(ConvertX(StrategoUtil.GetXFromSquare(toSquare)), ConvertY(StrategoUtil.GetYFromSquare(toSquare)));
        int bufferTimeLeftHuman = bufferTimeLeftPlayer1;
        int bufferTimeLeftOnline = bufferTimeLeftPlayer2;
        if (_roomPlayerId == 2) {
            bufferTimeLeftHuman = bufferTimeLeftPlayer2;
            bufferTimeLeftOnline = bufferTimeLeftPlayer1;
        }
        if (OnMoveResult != null) {
            OnMoveResult(fromPos, toPos, timePerMove, bufferTimeLeftHuman, bufferTimeLeftOnline);
        }
    }

    /// <summary>
    /// Same conversion as MoveResult, for a move that ends in a fight; attacker, defender and
    /// result are passed through unchanged.
    /// </summary>
    private void BattleResult(int fromSquare, int toSquare, int attacker, int defender, string result, int timePerMove, int bufferTimeLeftPlayer1, int bufferTimeLeftPlayer2) {
        Vector2 fromPos = new Vector2(ConvertX(StrategoUtil.GetXFromSquare(fromSquare)), ConvertY(StrategoUtil.GetYFromSquare(fromSquare)));
        Vector2 toPos = new Vector2(ConvertX(StrategoUtil.GetXFromSquare(toSquare)), ConvertY(StrategoUtil.GetYFromSquare(toSquare)));
        int bufferTimeLeftHuman = bufferTimeLeftPlayer1;
        int bufferTimeLeftOnline = bufferTimeLeftPlayer2;
        if (_roomPlayerId == 2) {
            bufferTimeLeftHuman = bufferTimeLeftPlayer2;
            bufferTimeLeftOnline = bufferTimeLeftPlayer1;
        }
        if (OnBattleResult != null) {
            OnBattleResult(fromPos, toPos, attacker, defender, result, timePerMove, bufferTimeLeftHuman, bufferTimeLeftOnline);
        }
    }
#endregion

#region Smartfox InitGame methods

    /// <summary>
    /// A fresh game drops any stored board setup. Both sides get the same time per move and buffer,
    /// as the event carries one pair for the match.
    /// </summary>
    private void SmartfoxInitGame(string opponentName, int timePerMove, int bufferTime) {
        ClearSetupBoard();

        _battleInitObj = new BattleInitObj(opponentName, timePerMove, bufferTime, timePerMove, bufferTime);
        _opponentName = opponentName;
        _roomPlayerId = MultiplayerManager.Smartfox.GetRoomPlayedId();
        // The opponent id is the other of 1 and 2; any room id other than 1 maps the opponent to
        // 1.
        _roomOpponentId = (_roomPlayerId == 1) ? 2 : 1;

        if (OnInitGame != null) {
            OnInitGame(_battleInitObj);
        }
    }

    /// <summary>
    /// Rebuilds the init object after a reconnect. One side gets timePerMove and the other -1, and
    /// the swap below for room player 2 moves them back, so the human side always ends up with
    /// timePerMove. For example, room player 2 starts with human -1 and online 30; after the swap
    /// it has human 30 and online -1, and buffers (b1, b2) become (b2, b1).
    /// </summary>
    private void ReconnectGame(string opponentName, int timePerMove, int bufferTimer1, int bufferTimer2) {
        ClearSetupBoard();

        _opponentName = opponentName;
        _roomPlayerId = MultiplayerManager.Smartfox.GetRoomPlayedId();

        int humanTimePerMove = -1;
        int onlineTimePerMove = -1;
        if (_roomPlayerId == 1) {
            humanTimePerMove = timePerMove;
        }
        else {
            onlineTimePerMove = timePerMove;
        }

        int bufferCountPlayer1 = bufferTimer1;
        int bufferCountPlayer2 = bufferTimer2;
        int humanPlayerBuffer = humanTimePerMove;
        int onlinePlayerBuffer = onlineTimePerMove;
        if (Singleton<SmartfoxComponent>.Instance.GetRoomPlayedId() == 2) {
            bufferCountPlayer1 = bufferTimer2;
            bufferCountPlayer2 = bufferTimer1;
            humanPlayerBuffer = onlineTimePerMove;
            onlinePlayerBuffer = humanTimePerMove;
        }

        _battleInitObj = new BattleInitObj(opponentName, humanPlayerBuffer, bufferCountPlayer1, onlinePlayerBuffer, bufferCountPlayer2);
        _roomOpponentId = (_roomPlayerId == 1) ? 2 : 1;

        if (OnInitGame != null) {
            OnInitGame(_battleInitObj);
        }
    }
#endregion

#region Smartfox Game setup methods

    /// <summary>
    /// Stores the server board, sets the column mirror from it, and only then raises OnSetupBoard.
    /// ReadyToPlay is sent to the server only when a listener is attached, right after that
    /// listener has handled the board.
    /// </summary>
    private void SetupBoardComplete(int startingPlayerId, int yourPlayerId, int[] setup, int[] owners) {
        _boardSetupObject = new BoardSetupObj(startingPlayerId, yourPlayerId, setup, owners);

        SetFlipX(setup);

        if (OnSetupBoard != null) {
            OnSetupBoard(startingPlayerId, yourPlayerId, setup, owners);
            MultiplayerManager.Smartfox.ReadyToPlay();
        }
    }

    public BoardSetupObj BoardSetup {
        get { return _boardSetupObject; }
    }

    /// <summary>
    /// A new game clears the draw counter and any pending opponent request. GameResumed below does
    /// not, so a reconnected game keeps them.
    /// </summary>
    private void GameStarted() {
        StopSetupTimer();

        DrawCount = 0;
        _opponentRequestedDraw = false;

        if (OnGameStarted != null) {
            OnGameStarted();
        }
    }

    private void GameResumed() {
        StopSetupTimer();

        if (OnGameStarted != null) {
            OnGameStarted();
        }
    }

    private void OpponentReady(bool ready) {
        if (OnOpponentReady != null) {
            OnOpponentReady(ready);
        }
    }
#endregion

#region Smartfox Game result methods

    /// <summary>
    /// Leaves the room before raising the result. The winner id is compared with the room ids, but
    /// the label follows GameModel's HumanPlayerId: if we win while HumanPlayerId is 2, the result
    /// is player2Won. Any id matching neither room id leaves tie. The server reason is passed on as
    /// the text id argument.
    /// </summary>
    public void FinishGame(string reason, int playerWinId) {
        Singleton<SmartfoxComponent>.Instance.LeaveRoom();

        string result = "tie";

        if (playerWinId == _roomPlayerId) {
            result = ((GameModel.Instance.HumanPlayerId == 1) ? "player1Won" : "player2Won");
        }
        else if (playerWinId == _roomOpponentId) {
            result = ((GameModel.Instance.HumanPlayerId == 1) ? "player2Won" : "player1Won");
        }

        if (OnGameFinished != null) {
            OnGameFinished(result, reason);
        }
    }
#endregion

#region Smartfox Move methods

    /// <summary>
    /// Reverses the MoveResult conversion. Local positions are truncated to ints, mirrored with the
    /// same ConvertX/ConvertY (each undoes itself) and turned back into server squares.
    /// </summary>
    public void MakeMove(Vector2 fromPos, Vector2 toPos) {
        int fromSquare = StrategoUtil.GetSquare(ConvertX((int)fromPos.x), ConvertY((int)fromPos.y));
        int toSquare = StrategoUtil.GetSquare(ConvertX((int)toPos.x), ConvertY((int)toPos.y));

        MultiplayerManager.Smartfox.MakeMove(fromSquare, toSquare);
    }
#endregion

#region Smartfox Setup methods

    /// <summary>
    /// Builds the 40-entry setup array sent to the server from the local units. Rows are flipped
    /// with 3 - y, so row 0 becomes 3. Each rank is stored plus one, so a rank-0 unit becomes 1 and
    /// differs from the 0 left in squares with no unit.
    /// </summary>
    public void SetupBoard(List<UnitInfoObject> unitList) {
        int[] setup = new int[40];
        int cnt = unitList.Count;
        int square;

        for (int a = 0; a < cnt; a++) {
            square = StrategoUtil.GetSquare(unitList[a].x, 3 - unitList[a].y);

            setup[square] = unitList[a].rank + 1;
        }

        // The setup timer stops as soon as the setup is sent, before any reply from the server.
        StopSetupTimer();

        MultiplayerManager.Smartfox.SetupGame(setup);
    }

    public void SetReady() {
        // Marks the user ready by setting a room variable keyed by their profile playerId, then
        // tells local listeners without waiting for the server.
        MultiplayerManager.Smartfox.SetRoomVariable(MultiplayerManager.Profiles.UserProfileData.playerId, true, 62, 229);

        if (OnUserReady != null) {
            OnUserReady(true);
        }
    }
#endregion


    public string OpponentName {
        get { return _opponentName; }
    }

    #region Battle actions

    public void Surrender() {
        MultiplayerManager.Smartfox.Surrender();
    }

    /// <summary>
    /// Each offer raises DrawCount, sends the request and starts the draw timer with
    /// OnDrawReqTimeout. The running timer and two text ids are handed to OnRequestSend listeners.
    /// </summary>
    public void OfferDraw() {
        DrawCount++;

        MultiplayerManager.Smartfox.OfferDraw(true);

        _drawTimer.StartTimer(DRAW_REQUEST_TIME, OnDrawReqTimeout);

        if (OnRequestSend != null) {
            OnRequestSend(_drawTimer, "PAUSE_SEND", "PAUSE_SEND_TEXT");
        }
    }
#endregion

#region Smartfox Battle actions

    /// <summary>
    /// A request whose requesterId is our own player id is ignored. Otherwise the pending flag is
    /// set before listeners run, and the shared draw timer restarts with the opponent-timeout
    /// callback.
    /// </summary>
    private void OnDrawRequest(int currPlayer, int timePerMove, int timeOut, int requesterId) {
        if (requesterId == Singleton<SmartfoxComponent>.Instance.GetPlayerId()) {
            return;
        }

        _opponentRequestedDraw = true;

        if (OpponentRequestDraw != null) {
            OpponentRequestDraw();
        }

        _drawTimer.StartTimer(DRAW_REQUEST_TIME, OnOpponentDrawRequestTimeout);
    }

    /// <summary>
    /// The accepted or declined callbacks fire only for our own offer. When the response is to the
    /// opponent's request, only the pending flag is cleared. Either way the draw timer stops.
    /// </summary>
    private void OnDrawResponse(int timeLeft1, int timeLeft2, int timePerMove, bool drawAccepted) {
        if (drawAccepted) {
            if (!_opponentRequestedDraw) {
                if (OnOpponentAcceptedDraw != null) {
                    OnOpponentAcceptedDraw();
                }
            }
        }
        else {
            if (!_opponentRequestedDraw) {
                if (OnOpponentDeclinedDraw != null) {
                    OnOpponentDeclinedDraw();
                }
            }
        }

        _opponentRequestedDraw = false;
        _drawTimer.StopTimer();
    }

    /// <summary>
    /// The opponent's request window ran out. Clearing the pending flag makes a later response
    /// count as one to our own offer.
    /// </summary>
    private void OnOpponentDrawRequestTimeout() {
        _opponentRequestedDraw = false;

        if (OnOppDrawRequestTimeout != null) {
            OnOppDrawRequestTimeout();
        }
    }

    /// <summary>
    /// Our own offer ran out; no state changes here, only listeners are told.
    /// </summary>
    private void OnDrawReqTimeout() {
        if (OnDrawRequestTimeout != null) {
            OnDrawRequestTimeout();
        }
    }

    /// <summary>
    /// Accepting sends the same OfferDraw(true) message as making an offer. The draw timer and
    /// pending flag are cleared only when OnDrawResponse arrives.
    /// </summary>
    public void AcceptDraw() {
        MultiplayerManager.Smartfox.OfferDraw(true);
    }

    /// <summary>
    /// Declining sends OfferDraw(false); like AcceptDraw, it leaves the timer and the flag to
    /// OnDrawResponse.
    /// </summary>
    public void DeclineDraw() {
        MultiplayerManager.Smartfox.OfferDraw(false);
    }

    public void PauseBattle() {
        Debug.Log("BattleHandler; PauseBattle!");
    }

#endregion


    /// <summary>
    /// Replays the cached init to OnInitGame; does nothing once BattleInitialized has cleared it.
    /// </summary>
    public void RequestInitBattle() {
        if (_battleInitObj != null) {
            if (OnInitGame != null) {
                OnInitGame(_battleInitObj);
            }
        }
    }

    /// <summary>
    /// If an init is still cached, it is replayed instead of starting a new search. Otherwise a
    /// quick battle search starts with the QUICK_BATTLE variation.
    /// </summary>
    public void FindQuickBattleOppenent() {
        if (_battleInitObj != null) {
            if (OnInitGame != null) {
                OnInitGame(_battleInitObj);
            }
        }
        else {
            MultiplayerManager.Smartfox.FindQuickBattleOpponent(1, GameVariationId.QUICK_BATTLE);
        }
    }

    /// <summary>
    /// Same as the quick search, but asks for a standard battle.
    /// </summary>
    public void FindBattleOpponent() {
        if (_battleInitObj != null) {
            if (OnInitGame != null) {
                OnInitGame(_battleInitObj);
            }
        }
        else {
            MultiplayerManager.Smartfox.FindBattleOpponent(1);
        }
    }

    /// <summary>
    /// Only a BATTLE game starts the setup timer. For any variation the cached init is dropped, so
    /// the next Find call searches again.
    /// </summary>
    public void BattleInitialized(int gameVariationId) {
        if (gameVariationId == GameVariationId.BATTLE) {
            setupTimer.StartTimer(SETUP_TIME, OnSetupTimerEnd);
        }
        _battleInitObj = null;
    }

    public void ClearSetupBoard() {
        _boardSetupObject = null;
    }

    private void OnSetupTimerEnd() {
        if (OnSetupTimerEnded != null) {
            OnSetupTimerEnded();
        }
    }

    private void StopSetupTimer() {
        setupTimer.StopTimer();
    }
}
