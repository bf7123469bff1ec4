using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's own board model: both armies on the rules engine's StrategoBoard, in the board's
/// coordinates (player 1 plays red and player 2 blue, so a player's id is its color, and a unit's
/// id is its piece id). Every move, the human's, the opponent's from the server and the
/// computer's, is applied here and reported through OnMove, so it reaches the level manager the
/// same way.
/// </summary>
public class StrategoAPI : Singleton<StrategoAPI>
{
    /// <summary>
    /// result is -1 for a plain move, else Move.WIN, LOSS or TIE seen from the mover. The ranks and
    /// the target's id are -1 when the move was no battle.
    /// </summary>
    public delegate void MoveDelegate(bool success, int player, int unitId, int unitRank, int fromX, int fromY, int targetX, int targetY, int result, int targetUnitId, int targetUnitRank);
    public MoveDelegate OnMove;

    #region properties
    private StrategoBoard _board;

    /// <summary>
    /// The computer player of each color it plays (index color - 1).
    /// </summary>
    private MyStrategoAI[] _ais = new MyStrategoAI[2];
    #endregion

    #region setup
    /// <summary>
    /// Builds a new board from both armies; a rank of -1 (an opponent piece the server hides)
    /// stays unknown until UpdatePiceInfo. The game type counts each rank as often as the larger
    /// army holds it. The blocked tiles become the lakes; null keeps the lakes as they are. The
    /// computer's players are made here, as they must see the armies before any move.
    /// </summary>
    public void Init(List<UnitInfoObject> unitInfoListPlayer1, List<UnitInfoObject> unitInfoListPlayer2, List<GridObject> blockedTiles, params int[] aiPlayers)
    {
        List<UnitInfoObject>[] armies = { unitInfoListPlayer1, unitInfoListPlayer2 };

        // Counts in ArmySettings' order: flag, marshal down to spy, bomb.
        int[] units = new int[12];
        foreach (List<UnitInfoObject> army in armies)
        {
            int[] counts = new int[12];
            foreach (UnitInfoObject unit in army)
            {
                if (unit.rank == StrategoPiece.FLAG || unit.rank == StrategoPiece.BOMB)
                {
                    counts[unit.rank]++;
                }
                else if (unit.rank > 0)
                {
                    counts[11 - unit.rank]++;
                }
            }
            for (int i = 0; i < units.Length; i++)
            {
                units[i] = Mathf.Max(units[i], counts[i]);
            }
        }
        int pieceCount = 0;
        foreach (int count in units)
        {
            pieceCount += count;
        }

        _board = new StrategoBoard(new StrategoGameType(new ArmySettings(pieceCount.ToString(), units)));
        _ais = new MyStrategoAI[2];

        if (blockedTiles != null)
        {
            _board.ResetLakes();
            foreach (GridObject tile in blockedTiles)
            {
                _board.SetLake(tile.gridX, tile.gridY);
            }
        }

        foreach (List<UnitInfoObject> army in armies)
        {
            foreach (UnitInfoObject unit in army)
            {
                _board.putPiece(new StrategoPiece(unit.rank, unit.playerId, unit.unitId), unit.x, unit.y);
            }
        }
        foreach (int player in aiPlayers)
        {
            _ais[player - 1] = new MyStrategoAI(player, _board);
            _ais[player - 1].newSetup(_board);
        }
        Debug.Log("StrategoAPI; Init; pieces per army = " + pieceCount);
    }
    #endregion

    #region board
    /// <summary>
    /// The player whose piece stands on the square, 0 for an empty square.
    /// </summary>
    public int GetPlayer(int x, int y)
    {
        StrategoPiece piece = _board.getPiece(x, y);
        return piece != null ? piece.Color : 0;
    }

    /// <summary>
    /// The unit on the square, -1 for an empty square.
    /// </summary>
    public int GetUnitId(int x, int y)
    {
        StrategoPiece piece = _board.getPiece(x, y);
        return piece != null ? piece.getPieceId() : -1;
    }

    /// <summary>
    /// Sets the rank of a piece the server revealed; -1 (still unknown) leaves it as it is.
    /// </summary>
    public void UpdatePiceInfo(int rank, int x, int y)
    {
        StrategoPiece piece = _board.getPiece(x, y);
        if (piece != null && rank != StrategoPiece.UNKNOWN)
        {
            piece.setRank(rank);
            piece.setKnown();
        }
    }

    /// <summary>
    /// The squares the unit may move to by the board's rules; a move the repetition rules forbid
    /// comes with moveAllowed false, so the board can show it as not allowed.
    /// </summary>
    public List<GridObject> GetPossibleMoves(int unitId)
    {
        List<GridObject> possibleMoves = new List<GridObject>();
        StrategoPiece piece = _board.GetPiece(unitId);
        if (piece != null)
        {
            foreach (Move move in _board.findPossibleMoves(piece.Color, unitId))
            {
                possibleMoves.Add(new GridObject(move.toX(), move.toY(), !_board.checkRepetitionRules(move)));
            }
        }
        return possibleMoves;
    }
    #endregion

    #region moves
    /// <summary>
    /// Applies a move of the player's unit and reports it through OnMove, as AiMoveRequest reports
    /// the computer's. A unit that is not on the board, or not the player's, reports failure and
    /// changes nothing.
    /// </summary>
    public void MoveUnit(int player, int unitId, int targetX, int targetY)
    {
        StrategoPiece piece = _board.GetPiece(unitId);
        if (piece == null || piece.Color != player)
        {
            Debug.LogWarning("StrategoAPI; MoveUnit; player " + player + " has no unit " + unitId);
            if (OnMove != null)
            {
                OnMove(false, player, unitId, -1, -1, -1, targetX, targetY, -1, -1, -1);
            }
            return;
        }

        int[] from = _board.GetPiecePos(unitId);
        Move move = new Move(from[0], from[1], targetX, targetY, player, unitId);
        int moveResult = _board.doMove(move);
        if (OnMove != null)
        {
            int attackerRank = move.Attacker != null ? move.Attacker.getRank() : -1;
            int defenderPieceId = move.Defender != null ? move.Defender.getPieceId() : -1;
            int defenderRank = move.Defender != null ? move.Defender.getRank() : -1;
            OnMove(true, player, unitId, attackerRank, from[0], from[1], targetX, targetY, moveResult, defenderPieceId, defenderRank);
        }
    }

    /// <summary>
    /// The computer chooses and plays the move of a player Init gave it, through AiMoveRequest,
    /// which reports it through OnMove.
    /// </summary>
    public void RequestAiMove(int player)
    {
        new AiMoveRequest(_ais[player - 1]).Execute(player);
    }
    #endregion
}
