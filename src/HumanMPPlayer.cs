/*
 * Multiplayer player for the local human. Activation enables input for this player id, and a
 * chosen move is forwarded to the battle as from and target board points.
 */
using UnityEngine;

public class HumanMPPlayer : MPPlayer
{
    #region constructor
    public HumanMPPlayer(int player)
        : base(player)
    {
        _playerType = PlayerTypes.HUMAN;
    }
    #endregion

    #region partOfActivation
    public override void Activate(bool active)
    {
        base.Activate(active);

        if (active && OnAllowInput!=null)
        {
            OnAllowInput(true, PlayerId);
        }
    }
    #endregion

    #region move sending
    public override void SendSelectedMoveToMM(int unitId = -1, int fromX = -1, int fromY = -1, int targetX = -1, int targetY = -1)
    {
        // Omitted coordinates keep their -1 defaults, so a call without them sends (-1,-1) points
        // to MakeMove.
        Vector2 from = new Vector2(fromX, fromY);
        Vector2 to = new Vector2(targetX, targetY);
        MultiplayerManager.Battle.MakeMove(from, to);
    }
    #endregion
}
