using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs a battle level: the regular battle (GameModel.BATTLE_LEVEL) and, as the base class, the
/// quick battle and the single-player levels. It joins the board, the interface, the players and
/// the battle's server events: the setup phase, the board both players get, every move through
/// StrategoAPI to the board, the turns and the end of the battle.
/// </summary>
public class LevelManager : MonoBehaviour
{
    #region properties
    protected BoardManager boardManager;
    protected InterfaceManager interfaceManager;

    /// <summary>
    /// The sides by their id (player1 has id 1); in an online battle they are humanPlayer and
    /// onlinePlayer, in the order the board gives their seats.
    /// </summary>
    protected Player player1;
    protected Player player2;
    protected HumanMPPlayer humanPlayer;
    protected OnlineMPPlayer onlinePlayer;

    protected bool initialized = false;

    /// <summary>
    /// Empty while the battle runs, then "player1Won", "player2Won" or "tie".
    /// </summary>
    protected string levelState = string.Empty;

    private int _startingPlayerId = 1;
    private int _loadedSetupId = -1;

    // The human's battle, for the victory or defeat screen.
    private float _startTime;
    private int _totalMoves;
    private int _unitsCaptured;
    private int _bombsDefused;
    private int _highestRankKilled = -1;
    #endregion

    #region lifeCycle
    void Awake()
    {
        interfaceManager = FindObjectOfType<InterfaceManager>();
        boardManager = FindObjectOfType<BoardManager>();

        InitPlayers();
        HandleListeners(true);

        StartCoroutine(InitLevel());
    }

    /// <summary>
    /// The level starts once every object of the scene has woken and started.
    /// </summary>
    private IEnumerator InitLevel()
    {
        yield return null;
        StartLevel();
    }

    void OnDestroy()
    {
        HandleListeners(false);

        if (humanPlayer != null)
        {
            humanPlayer.Destroy();
            onlinePlayer.Destroy();
        }
    }
    #endregion

    #region setup
    /// <summary>
    /// The human and the online opponent; the human plays player 1 until the board gives the seats,
    /// so the setup phase places the human's army as player 1.
    /// </summary>
    protected virtual void InitPlayers()
    {
        GameModel.Instance.HumanPlayerId = 1;
        humanPlayer = new HumanMPPlayer(1);
        onlinePlayer = new OnlineMPPlayer(2);
        player1 = humanPlayer;
        player2 = onlinePlayer;
    }

    protected virtual void HandleListeners(bool add)
    {
        if (add)
        {
            player1.OnMoveRequest += OnPlayerMoveRequest;
            player2.OnMoveRequest += OnPlayerMoveRequest;
            player1.OnAllowInput += OnPlayerAllowInput;
            player2.OnAllowInput += OnPlayerAllowInput;

            UnitSetupGenerator.Instance.OnSetupGeneratedPlayer1 += OnSetupGeneratedHumanPlayer;
            StrategoAPI.Instance.OnMove += OnMovesRequest;

            boardManager.OnUnitMoved += OnUnitMoved;
            boardManager.OnMoveSelected += OnMoveSelected;
            boardManager.OnUnitSelected += OnUnitSelected;
            boardManager.OnUnitSwapped += OnUnitSwapped;

            interfaceManager.OnLoadLevel += LoadLevel;
            interfaceManager.OnStartBattle += StartBattle;
            interfaceManager.OnSaveBoardSetupPressed += OnSaveBoardSetupPressed;
            interfaceManager.OnSettingsApplied += OnSettingsApplied;

            AdManager.Instance.OnContinueAfterAd += ContinueAfterAd;

            MultiplayerManager.Battle.OnInitGame += OnInitGame;
            MultiplayerManager.Battle.OnSetupBoard += OnSetupBoard;
            MultiplayerManager.Battle.OnGameStarted += OnGameStarted;
            MultiplayerManager.Battle.OnGameFinished += OnGameFinished;
            MultiplayerManager.BoardSetupHanlder.OnSetupLoaded += OnSetupLoaded;
        }
        else
        {
            player1.OnMoveRequest -= OnPlayerMoveRequest;
            player2.OnMoveRequest -= OnPlayerMoveRequest;
            player1.OnAllowInput -= OnPlayerAllowInput;
            player2.OnAllowInput -= OnPlayerAllowInput;

            UnitSetupGenerator.Instance.OnSetupGeneratedPlayer1 -= OnSetupGeneratedHumanPlayer;
            StrategoAPI.Instance.OnMove -= OnMovesRequest;

            boardManager.OnUnitMoved -= OnUnitMoved;
            boardManager.OnMoveSelected -= OnMoveSelected;
            boardManager.OnUnitSelected -= OnUnitSelected;
            boardManager.OnUnitSwapped -= OnUnitSwapped;

            interfaceManager.OnLoadLevel -= LoadLevel;
            interfaceManager.OnStartBattle -= StartBattle;
            interfaceManager.OnSaveBoardSetupPressed -= OnSaveBoardSetupPressed;
            interfaceManager.OnSettingsApplied -= OnSettingsApplied;

            AdManager.Instance.OnContinueAfterAd -= ContinueAfterAd;

            MultiplayerManager.Battle.OnInitGame -= OnInitGame;
            MultiplayerManager.Battle.OnSetupBoard -= OnSetupBoard;
            MultiplayerManager.Battle.OnGameStarted -= OnGameStarted;
            MultiplayerManager.Battle.OnGameFinished -= OnGameFinished;
            MultiplayerManager.BoardSetupHanlder.OnSetupLoaded -= OnSetupLoaded;
        }
    }

    /// <summary>
    /// The regular battle: the search for an opponent (or the challenge's battle), whose OnInitGame
    /// opens the setup phase.
    /// </summary>
    protected virtual void StartLevel()
    {
        ResetLevelEvents();

        if (MultiplayerManager.Battle.ChallangeType == ChallangeTypes.NONE)
        {
            interfaceManager.ShowStartBattleLoader(StartBattleLoader.Fase.searching);
            MultiplayerManager.Battle.FindBattleOpponent();
        }
        else
        {
            MultiplayerManager.Battle.RequestInitBattle();
        }
    }

    /// <summary>
    /// Clears the level's state and the battle's counts for a new battle.
    /// </summary>
    protected void ResetLevelEvents()
    {
        levelState = string.Empty;
        _totalMoves = 0;
        _unitsCaptured = 0;
        _bombsDefused = 0;
        _highestRankKilled = -1;
    }

    /// <summary>
    /// The opponent is found: the players get their names and times, and the setup phase opens with
    /// its timer; a battle the server still holds (a rejoin) is rebuilt at once.
    /// </summary>
    public virtual void OnInitGame(BattleInitObj battleInitObj)
    {
        Debug.Log("LevelManager; OnInitGame; initialized = " + initialized);
        if (!initialized)
        {
            GameState.SetState(GameState.OPPONENT_FOUND);
            interfaceManager.HideStartBattleLoader();
            interfaceManager.InitTopbar(humanPlayer, onlinePlayer);
        }

        humanPlayer.SetInfo(LanguageManager.Instance.GetText("YOU"), battleInitObj.humanTimePerMove, battleInitObj.humanPlayerTime);
        onlinePlayer.SetInfo(battleInitObj.opponentName, battleInitObj.onlineTimePerMove, battleInitObj.onlinePlayerTime);

        if (!initialized)
        {
            if (MultiplayerManager.Battle.BoardSetup != null)
            {
                BoardSetupObj boardSetup = MultiplayerManager.Battle.BoardSetup;
                OnSetupBoard(boardSetup.startingPlayerId, boardSetup.yourPlayerId, boardSetup.setup, boardSetup.owners);
                OnGameStarted();
            }
            else
            {
                // The setup menu loads a setup onto the board through OnSetupLoaded; the setup timer
                // presses ready when it runs out.
                MultiplayerManager.Battle.BattleInitialized(GameVariationId.BATTLE);
                interfaceManager.ShowSetupPieceMenu();
            }
        }

        initialized = true;
    }

    /// <summary>
    /// A setup for the human alone: the board shows it in setup mode.
    /// </summary>
    protected virtual void OnSetupGeneratedHumanPlayer(string unitSetupId, bool originalSetup, List<UnitInfoObject> unitInfoListPlayer)
    {
        boardManager.InitBoard(unitInfoListPlayer, null, originalSetup);
    }

    /// <summary>
    /// A setup loaded in the setup menu (a saved one, or a random one for an empty slot) goes onto
    /// the board; a saved one counts as arranged.
    /// </summary>
    private void OnSetupLoaded(BoardSetupItem boardSetupItem, List<UnitInfoObject> unitList)
    {
        _loadedSetupId = boardSetupItem.itemId;
        boardManager.InitBoard(unitList, null, boardSetupItem.isNew);
    }

    private void OnSaveBoardSetupPressed()
    {
        interfaceManager.ShowSaveBoardSetupMenu(_loadedSetupId, boardManager.GetPlayerUnits(GameModel.Instance.HumanPlayerId));
    }

    private void OnSettingsApplied()
    {
        boardManager.UpdateBoardStyle();
    }

    /// <summary>
    /// Ready: the human's setup goes to the server.
    /// </summary>
    protected virtual void StartBattle()
    {
        MultiplayerManager.Battle.SetupBoard(boardManager.GetPlayerUnits(GameModel.Instance.HumanPlayerId));
        MultiplayerManager.Battle.SetReady();
    }

    /// <summary>
    /// The board both players get: squares 10 * y + x in this player's view, the own pieces as rank
    /// + 1, the opponent's as 0 (hidden), and each square's owner. The seats decide the players' ids
    /// and the side the board shows at the bottom.
    /// </summary>
    public void OnSetupBoard(int startingPlayerId, int yourPlayerId, int[] setup, int[] owners)
    {
        Debug.Log("LevelManager; OnSetupBoard; startingPlayerId = " + startingPlayerId + " yourPlayerId = " + yourPlayerId);
        _startingPlayerId = startingPlayerId;

        GameModel.Instance.HumanPlayerId = yourPlayerId;
        humanPlayer.SetPlayerId(yourPlayerId);
        onlinePlayer.SetPlayerId(yourPlayerId == 1 ? 2 : 1);
        player1 = yourPlayerId == 1 ? (Player)humanPlayer : onlinePlayer;
        player2 = yourPlayerId == 1 ? (Player)onlinePlayer : humanPlayer;

        List<UnitInfoObject> unitInfoListPlayer1 = new List<UnitInfoObject>();
        List<UnitInfoObject> unitInfoListPlayer2 = new List<UnitInfoObject>();
        for (int square = 0; square < owners.Length; square++)
        {
            if (owners[square] == 0)
            {
                continue;
            }
            UnitInfoObject unit = new UnitInfoObject(square, setup[square] - 1, StrategoUtil.GetXFromSquare(square), StrategoUtil.GetYFromSquare(square), owners[square]);
            (owners[square] == 1 ? unitInfoListPlayer1 : unitInfoListPlayer2).Add(unit);
        }

        // The tiles take their rows again for the human's seat.
        boardManager.OrganizeLevel();
        StrategoAPI.Instance.Init(unitInfoListPlayer1, unitInfoListPlayer2, boardManager.GetBlockedTiles());
        OnInitBoardRequest(true, unitInfoListPlayer1, unitInfoListPlayer2);

        // The opponent's army holds the same ranks as the human's, hidden, so the graveyard counts
        // both from the human's.
        List<UnitInfoObject> humanUnits = yourPlayerId == 1 ? unitInfoListPlayer1 : unitInfoListPlayer2;
        List<UnitInfoObject> opponentUnits = new List<UnitInfoObject>();
        foreach (UnitInfoObject unit in humanUnits)
        {
            opponentUnits.Add(new UnitInfoObject(unit.unitId, unit.rank, unit.x, unit.y, onlinePlayer.PlayerId));
        }
        List<UnitInfoObject> graveyardPlayer1 = yourPlayerId == 1 ? humanUnits : opponentUnits;
        List<UnitInfoObject> graveyardPlayer2 = yourPlayerId == 1 ? opponentUnits : humanUnits;
        interfaceManager.InitBoard(graveyardPlayer1, graveyardPlayer2, graveyardPlayer1, graveyardPlayer2);
    }

    /// <summary>
    /// Both armies go onto the board.
    /// </summary>
    protected virtual void OnInitBoardRequest(bool success, List<UnitInfoObject> unitInfoListPlayer1, List<UnitInfoObject> unitInfoListPlayer2)
    {
        if (!success)
        {
            Debug.LogError("LevelManager; OnInitBoardRequest; the board could not be set up");
            return;
        }
        boardManager.InitBoard(unitInfoListPlayer1, unitInfoListPlayer2);
    }

    /// <summary>
    /// The battle starts (or goes on after a rejoin) with the turn of the player the board named.
    /// </summary>
    public void OnGameStarted()
    {
        GameState.SetState(GameState.BATTLE_BUSY);
        interfaceManager.HideStartBattleLoader();
        _startTime = Time.time;
        SetPlayerTurn(_startingPlayerId);
    }

    /// <summary>
    /// The server ended the battle: the board takes no more input and the victory or defeat screen
    /// shows the human's battle.
    /// </summary>
    private void OnGameFinished(string result, string textIds)
    {
        levelState = result;
        GameState.SetState(GameState.BATTLE_ENDED);
        boardManager.LockBoard = true;
        interfaceManager.ShowVictoryDefeatMenu(result, (int)(Time.time - _startTime), _totalMoves, _unitsCaptured, _bombsDefused, _highestRankKilled, textIds);
    }
    #endregion

    #region turns
    protected virtual void SetPlayerTurn(int playerId)
    {
        SwitchPlayer(playerId == player1.PlayerId);
    }

    /// <summary>
    /// The side that loses the turn first, so that only one side ever has it.
    /// </summary>
    protected virtual void SwitchPlayer(bool player1IsActive)
    {
        if (player1IsActive)
        {
            player2.Activate(false);
            player1.Activate(true);
        }
        else
        {
            player1.Activate(false);
            player2.Activate(true);
        }
    }

    /// <summary>
    /// A move has ended on the board: the battle is won when a flag fell (OnMovesRequest) or the
    /// next player has no move left; else the turn goes over.
    /// </summary>
    protected virtual void OnUnitMoved()
    {
        if (levelState != string.Empty)
        {
            return;
        }

        Player next = player1.IsActive ? player2 : player1;
        if (!HasMoves(next.PlayerId))
        {
            levelState = next.PlayerId == 1 ? "player2Won" : "player1Won";
            return;
        }

        SwitchPlayer(!player1.IsActive);
    }

    private bool HasMoves(int playerId)
    {
        foreach (UnitInfoObject unit in boardManager.GetPlayerUnits(playerId))
        {
            if (StrategoAPI.Instance.GetPossibleMoves(unit.unitId).Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    protected virtual void OnPlayerAllowInput(bool allowInput, int player)
    {
        boardManager.AllowInput(allowInput, player);
    }
    #endregion

    #region moves
    protected virtual void OnUnitSelected(int player, int unitId, int targetX, int targetY)
    {
        boardManager.ShowPossibleMoves(player, unitId, StrategoAPI.Instance.GetPossibleMoves(unitId));
    }

    /// <summary>
    /// The human's move goes to the server; it comes back to both players as the move's result.
    /// </summary>
    protected virtual void OnMoveSelected(int unitId, int fromX, int fromY, int targetX, int targetY)
    {
        humanPlayer.SendSelectedMoveToMM(unitId, fromX, fromY, targetX, targetY);
    }

    /// <summary>
    /// A player's move the server confirmed is applied to the board's model.
    /// </summary>
    protected virtual void OnPlayerMoveRequest(PlayerTypes playerType, int player, int unitId, int targetX, int targetY)
    {
        StrategoAPI.Instance.MoveUnit(player, unitId, targetX, targetY);
    }

    /// <summary>
    /// A move applied to the model (StrategoAPI.OnMove): revealed ranks, the move on the board, the
    /// defeated units in the graveyard, and a fallen flag.
    /// </summary>
    protected virtual void OnMovesRequest(bool success, int player, int unitId, int unitRank, int fromX, int fromY, int targetX, int targetY, int result, int targetUnitId, int targetUnitRank)
    {
        if (!success)
        {
            Debug.LogError("LevelManager; OnMovesRequest; move of unit " + unitId + " failed");
            return;
        }

        int opponent = player == 1 ? 2 : 1;
        if (result != -1)
        {
            boardManager.UpdateUnitRank(unitId, unitRank);
            boardManager.UpdateUnitRank(targetUnitId, targetUnitRank);
        }
        boardManager.MoveUnit(player, unitId, targetX, targetY, result, targetUnitId);

        if (player == GameModel.Instance.HumanPlayerId)
        {
            _totalMoves++;
        }
        if (result == Move.WIN || result == Move.TIE)
        {
            UnitDefeated(opponent, targetUnitRank, unitRank);
        }
        if (result == Move.LOSS || result == Move.TIE)
        {
            UnitDefeated(player, unitRank, targetUnitRank);
        }

        if (result == Move.WIN && targetUnitRank == StrategoPiece.FLAG)
        {
            levelState = player == 1 ? "player1Won" : "player2Won";
        }
    }

    private void UnitDefeated(int player, int rank, int enemyRank)
    {
        interfaceManager.UnitDefeated(player, rank);

        if (player == GameModel.Instance.HumanPlayerId)
        {
            return;
        }
        _unitsCaptured++;
        if (rank == StrategoPiece.BOMB && enemyRank == StrategoPiece.MINER)
        {
            _bombsDefused++;
        }
        else if (rank != StrategoPiece.FLAG && rank > _highestRankKilled)
        {
            _highestRankKilled = rank;
        }
    }

    protected virtual void OnUnitSwapped()
    {
        interfaceManager.OnUnitSwapped();
    }
    #endregion

    #region level loading
    /// <summary>
    /// The battle after the ad (battle again): as from the main menu, no challenge is pending.
    /// </summary>
    private void ContinueAfterAd(string levelName)
    {
        MultiplayerManager.Battle.ChallangeType = ChallangeTypes.NONE;
        LoadLevel(levelName);
    }

    /// <summary>
    /// As the main menu does: the current level is kept as the last played one, and the loader
    /// shows while the next one loads.
    /// </summary>
    protected void LoadLevel(string levelName)
    {
        GameModel.Instance.LastPlayedLevelName = Application.loadedLevelName;
        GameModel.Instance.LevelToLoad = levelName;
        interfaceManager.ShowLoader(string.Empty, true);
        Application.LoadLevelAsync(levelName);
    }
    #endregion
}
