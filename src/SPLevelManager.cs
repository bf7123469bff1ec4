using System.Collections.Generic;

/// <summary>
/// A level played on this device against the computer, the base of TutorialManager: both armies
/// are placed locally, and the human's choice on the board is the human player's move request.
/// </summary>
public class SPLevelManager : LevelManager
{
    /// <summary>
    /// The human is player 1, the computer player 2.
    /// </summary>
    protected override void InitPlayers()
    {
        GameModel.Instance.HumanPlayerId = 1;
        player1 = new HumanPlayer(1);
        player2 = new AiPlayer(2);
    }

    /// <summary>
    /// Both armies go into the board's model and onto the board.
    /// </summary>
    protected override void OnInitBoardRequest(bool success, List<UnitInfoObject> unitInfoListPlayer1, List<UnitInfoObject> unitInfoListPlayer2)
    {
        if (success)
        {
            StrategoAPI.Instance.Init(unitInfoListPlayer1, unitInfoListPlayer2, boardManager.GetBlockedTiles());
        }
        base.OnInitBoardRequest(success, unitInfoListPlayer1, unitInfoListPlayer2);
    }

    /// <summary>
    /// The human's choice on the board is the human player's move request.
    /// </summary>
    protected override void OnMoveSelected(int unitId, int fromX, int fromY, int targetX, int targetY)
    {
        if (player1.OnMoveRequest != null)
        {
            player1.OnMoveRequest(player1.PlayerType, player1.PlayerId, unitId, targetX, targetY);
        }
    }

}
