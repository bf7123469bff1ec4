/// <summary>
/// Takes the move the AI object currently holds and applies it through that same AI. When an OnMove
/// callback is registered, it reports the move with player, piece id, squares and result. Attacker
/// and defender details fall back to -1 when the move carries no such piece.
/// </summary>
public class AiMoveRequest
{
    private MyStrategoAI _ai;

    public AiMoveRequest(MyStrategoAI ai)
    {

        _ai = ai;
    }

    public void Execute(int player) // player = color (basically) 
    {

        Move move = _ai.Move;
        int moveResult = _ai.DoMove(move);
        if (StrategoAPI.Instance.OnMove != null)
        {
            int defenderPieceId = -1;
            int defenderRank = -1;
            StrategoPiece defender = move.Defender;
            StrategoPiece attacker = move.Attacker;
            int attackerRank = attacker != null ? attacker.rank : -1;

            if (defender != null)
            {
                defenderPieceId = defender.getPieceId();
                defenderRank = defender.getRank();
            }

            StrategoAPI.Instance.OnMove(true, player, move.PieceId, attackerRank, move.fromX(), move.fromY(), move.toX(), move.toY(), moveResult, defenderPieceId, defenderRank);
        }

    }
}
