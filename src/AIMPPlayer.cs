/*
 * Multiplayer player of AI type. When it is activated, it asks for a move at once through
 * OnMoveRequest and passes -1 for unit and target.
 */
using UnityEngine;

public class AIMPPlayer : MPPlayer
{
    #region constructor
    public AIMPPlayer(int player)
        : base(player)
    {
        _playerType = PlayerTypes.AI;
    }
    #endregion

    #region partOfActivation
    public override void Activate(bool active)
    {
        base.Activate(active);

        if (active && OnMoveRequest!=null)
        {
			OnMoveRequest(PlayerType, PlayerId, -1, -1, -1);
        }

    }
    #endregion

}
