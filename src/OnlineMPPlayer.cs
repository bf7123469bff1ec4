/*
 * Multiplayer player for the remote opponent; it only sets its type and adds nothing to the base
 * activation.
 */
using UnityEngine;

public class OnlineMPPlayer : MPPlayer
{
    #region constructor
    public OnlineMPPlayer(int player)
        : base(player)
    {
        _playerType = PlayerTypes.ONLINE;
    }
    #endregion

    #region partOfActivation
    public override void Activate(bool active)
    {
        base.Activate(active);
    }
    #endregion
  
}
