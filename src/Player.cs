/// <summary>
/// A side in a battle: its id (1 or 2, also its color), who plays it and whether it has the turn.
/// Activation raises what the side does on its turn: a human is allowed input, a computer or an
/// online opponent asks for a move.
/// </summary>
[System.Serializable]
public class Player
{
    #region properties
    public delegate void MoveRequestDelegate(PlayerTypes playerType, int player, int unitId, int targetX, int targetY);
    public MoveRequestDelegate OnMoveRequest;

    public delegate void AllowInputDelegate(bool allowInput, int player);
    public AllowInputDelegate OnAllowInput;

    protected PlayerTypes _playerType;
    private int _playerId;
    private bool _isActive;

    public PlayerTypes PlayerType
    {
        get { return _playerType; }
    }

    public int PlayerId
    {
        get { return _playerId; }
        protected set { _playerId = value; }
    }

    public bool IsActive
    {
        get { return _isActive; }
    }
    #endregion

    #region constructor
    public Player(int player)
    {
        _playerId = player;
    }
    #endregion

    #region partOfActivation
    public virtual void Activate(bool active)
    {
        _isActive = active;
    }
    #endregion
}
