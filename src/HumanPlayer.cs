/// <summary>
/// The person on this device in a single-player level: activation unlocks input on the board.
/// </summary>
public class HumanPlayer : Player
{
    #region constructor
    public HumanPlayer(int player)
        : base(player)
    {
        _playerType = PlayerTypes.HUMAN;
    }
    #endregion

    #region partOfActivation
    public override void Activate(bool active)
    {
        base.Activate(active);

        if (active && OnAllowInput != null)
        {
            OnAllowInput(true, PlayerId);
        }
    }
    #endregion
}
