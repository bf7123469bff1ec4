/// <summary>
/// The computer in a single-player level: on activation it asks for a move, with -1 for unit and
/// target, since the move is chosen by the level.
/// </summary>
public class AiPlayer : Player
{
    #region constructor
    public AiPlayer(int player)
        : base(player)
    {
        _playerType = PlayerTypes.AI;
    }
    #endregion

    #region partOfActivation
    public override void Activate(bool active)
    {
        base.Activate(active);

        if (active && OnMoveRequest != null)
        {
            OnMoveRequest(PlayerType, PlayerId, -1, -1, -1);
        }
    }
    #endregion
}
