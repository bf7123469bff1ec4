/*
 * Base multiplayer player that keeps name and timing info, listens for move and battle results
 * from the multiplayer battle, and turns them into turn-ended and move-request callbacks. Those
 * callbacks fire only when the moved piece belongs to this player. The constructor subscribes to
 * the battle events, and Destroy removes those subscriptions. A result that arrives while the
 * player is inactive is stored as one pending move and replayed on the next activation, so only
 * the latest such result survives. timePerMove is static and so is shared by every player
 * instance.
 */
using UnityEngine;

[System.Serializable]
public class MPPlayer : Player
{
    #region properties
    public string name;
    public delegate void InfoSetDelegate(PlayerTypes playerType, string name, int timePerMove, int bufferTime);
    public InfoSetDelegate OnInfoSet;

    public delegate void TurnDelegate(PlayerTypes playerType, int timePerMove, int bufferTimeLeft);
    public TurnDelegate OnTurn;
 
    /// <summary>
    /// Remaining buffer time, refreshed from each result with the human or the online value
    /// depending on player type.
    /// </summary>
    public int bufferTime;

    /// <summary>
    /// Static: SetInfo or a result handled by any player overwrites it for all players.
    /// </summary>
    public static int timePerMove;

    public delegate void TurnEndedDelegate(PlayerTypes playerType);
    public TurnEndedDelegate OnTurnEnded;

    public delegate void ReadyDelegate(PlayerTypes playerType);
    public ReadyDelegate OnReady;

    /// <summary>
    /// Holds at most one result received while inactive; a second one replaces the first before it
    /// is replayed.
    /// </summary>
    private PlayerMoveObject unprocessedMove;

    #endregion

    #region constructor and destructor
    public MPPlayer(int player)
        : base(player)
    {
        // Every player instance subscribes, so each player receives every result and then filters
        // by the owner of the from square.
        MultiplayerManager.Battle.OnMoveResult += OnMoveResult;
        MultiplayerManager.Battle.OnBattleResult += OnBattleResult;
    }

    /// <summary>
    /// Needed when the player is discarded; without it the battle events keep referring to this
    /// instance and keep calling its handlers.
    /// </summary>
    public void Destroy()
    {
        MultiplayerManager.Battle.OnMoveResult -= OnMoveResult;
        MultiplayerManager.Battle.OnBattleResult -= OnBattleResult;
    }
    #endregion

    #region partOfActivation
    public override void Activate(bool active)
    {
        base.Activate(active);

        // OnTurn is raised before any pending result is replayed, so listeners get the timing
        // values held before the replay updates them.
        if (active && OnTurn != null)
        {
			OnTurn(PlayerType, timePerMove, bufferTime); 
        }

		// The stored result goes through the same handler that would have processed it live,
		// chosen by battleMove, and is then cleared.
		if(active && unprocessedMove!=null)
		{
            if (unprocessedMove.battleMove)
            {
                OnBattleResult( unprocessedMove.fromPos,
                                unprocessedMove.toPos,
                                unprocessedMove.attacker,
                                unprocessedMove.defender,
                                unprocessedMove.result,                                 
                                unprocessedMove.timePerMove,
                                unprocessedMove.bufferTimeLeftHuman,
                                unprocessedMove.bufferTimeLeftOnline
                );
            }
            else
            {
                OnMoveResult(unprocessedMove.fromPos,
                                unprocessedMove.toPos,
                                unprocessedMove.timePerMove,
                                unprocessedMove.bufferTimeLeftHuman,
                                unprocessedMove.bufferTimeLeftOnline);
            }
            
			unprocessedMove = null;
		}
    }
    #endregion

    #region setup
    public void SetPlayerId(int playerId)
    {
        PlayerId = playerId;
    }

    public virtual void SetInfo(string _name, int _timePerMove, int bufferTime)
    {        
        // An empty name and a time of -1 mean keep the current value, while bufferTime is always
        // overwritten; for example SetInfo("", -1, 30) keeps name and the shared timePerMove and
        // sets bufferTime to 30.
        if (_name != string.Empty)
        {
            name = _name;
        }
        if (_timePerMove!=-1)
        {
            timePerMove = _timePerMove;
        }
        this.bufferTime = bufferTime;

        // Listeners receive the merged values held in the fields, not the raw arguments.
        if (OnInfoSet != null)
        {
            OnInfoSet(_playerType, name, timePerMove, bufferTime);
        }
    }    
    #endregion

    #region move sending
    public virtual void SendSelectedMoveToMM(int unitId = -1, int fromX = -1, int fromY = -1, int targetX = -1, int targetY = -1)
    {
    }
    #endregion

    #region move result
    /// <summary>
    /// Processes a plain move result. While inactive it only stores the result. Otherwise it
    /// updates timing and, if the piece on the from square belongs to this player, ends the turn
    /// and requests the move for that unit.
    /// </summary>
    private void OnMoveResult(Vector2 fromPos, Vector2 toPos, 
                                int _timePerMove, int bufferTimeLeftHuman, int bufferTimeLeftOnline)
    {
        if (!IsActive)
        {
            unprocessedMove = new PlayerMoveObject(fromPos, toPos, _timePerMove, bufferTimeLeftHuman, bufferTimeLeftOnline);
            return;
        }

        timePerMove = _timePerMove;
        // The result carries both players' buffers and each player picks its own by type, so any
        // player that is not HUMAN, AI included, takes the online value.
        bufferTime = PlayerType == PlayerTypes.HUMAN ? bufferTimeLeftHuman : bufferTimeLeftOnline;

        // The owner is read from the from square, so the mover is found only while its piece is
        // still there; an owner id of 0 is ignored.
        int playerId = StrategoAPI.Instance.GetPlayer((int)fromPos.x, (int)fromPos.y);
        if (playerId != 0)
        {
            if (playerId == PlayerId)
            {
                int unitId = StrategoAPI.Instance.GetUnitId((int)fromPos.x, (int)fromPos.y);

                if (OnTurnEnded != null)
                {
                    OnTurnEnded(PlayerType);
                }

                if (OnMoveRequest != null)
                {
                    // The request carries the unit id and the target so listeners can carry out
                    // the move.
                    OnMoveRequest(PlayerType, PlayerId, unitId, (int)toPos.x, (int)toPos.y);
                }
            }
        }        
    }

    /// <summary>
    /// Same flow as OnMoveResult, but piece info for attacker and defender is updated before the
    /// turn ends and the move is requested.
    /// </summary>
    private void OnBattleResult(Vector2 fromPos, Vector2 toPos, int attacker, int defender, string result, 
                                int _timePerMove, int bufferTimeLeftHuman, int bufferTimeLeftOnline)
    {
        if (!IsActive)
        {
            unprocessedMove = new PlayerMoveObject(fromPos, toPos, attacker, defender, result, _timePerMove, bufferTimeLeftHuman, bufferTimeLeftOnline);
            return;
        }

        timePerMove = _timePerMove;
        bufferTime = PlayerType == PlayerTypes.HUMAN ? bufferTimeLeftHuman : bufferTimeLeftOnline;

        int playerId = StrategoAPI.Instance.GetPlayer((int)fromPos.x, (int)fromPos.y);
        if (playerId != 0)
        {
            if (playerId == PlayerId)
            {
                // Attacker and defender values are passed one lower to UpdatePiceInfo, so 5
                // becomes 4, each placed at its own square.
                StrategoAPI.Instance.UpdatePiceInfo(attacker - 1, (int)fromPos.x, (int)fromPos.y);
                StrategoAPI.Instance.UpdatePiceInfo(defender - 1, (int)toPos.x, (int)toPos.y);

                // The unit id is read after the piece info update, from the from square.
                int unitId = StrategoAPI.Instance.GetUnitId((int)fromPos.x, (int)fromPos.y);
                if (OnTurnEnded != null)
                {
                    OnTurnEnded(PlayerType);
                }

                if (OnMoveRequest != null)
                {
                    OnMoveRequest(PlayerType, PlayerId, unitId, (int)toPos.x, (int)toPos.y);
                }
            }
        }        
    }
    #endregion

}
