/// <summary>
/// Keeps, per color, the pieces that are off the board (captured or not yet set up), plus a
/// per-rank count of those that are not. Each color owns one slot array as long as the army, and
/// slot i may only hold a piece of rank rankPositions[i]. addPiece fills a free slot of the right
/// rank and lowers the count; takePiece and removePiece empty a slot and raise it. fill and
/// removePieces reset a whole color, and the read methods derive totals and a material score from
/// leftRankCounts. Blue uses index 1; every other color uses index 0.
/// </summary>
public class Graveyard
{
    /// <summary>
    /// dead[c][i] is the piece in graveyard slot i for color index c, or null when that slot is
    /// free.
    /// </summary>
    private StrategoPiece[][] dead;
    /// <summary>
    /// Full-army count per rank, taken from the game type; removePieces and nrPerRank read it.
    /// </summary>
    private int[] rankCounts;
    /// <summary>
    /// Per color and rank, how many pieces are not in the graveyard. It starts equal to rankCounts,
    /// so both armies count as in play.
    /// </summary>
    private int[][] leftRankCounts;
    /// <summary>
    /// Rank each slot is reserved for; this is the game type's own array, not a copy.
    /// </summary>
    private int[] rankPositions;

    public Graveyard(StrategoGameType type)
    {
        this.rankCounts = type.AllRankCounts;

        int alloc = type.PiecesCount;
        this.rankPositions = type.getRankPositions(false);

        dead = RectangularArrays.ReturnRectangularStrategoPieceArray(2, alloc);

        leftRankCounts = new int[2][];
        leftRankCounts[0] = new int[rankCounts.Length];
        leftRankCounts[1] = new int[rankCounts.Length];
        System.Buffer.BlockCopy(rankCounts, 0, leftRankCounts[0], 0, rankCounts.Length * sizeof(int));
        System.Buffer.BlockCopy(rankCounts, 0, leftRankCounts[1], 0, rankCounts.Length * sizeof(int));
    }

    /// <summary>
    /// Material ratio of color against its opponent over ranks 1-10, with flags and bombs ignored.
    /// Each side scores rank times pieces left. It also gets rank times its surplus at that rank,
    /// but only while the surplus the other side built up on higher ranks is at most 1. Example: a
    /// lone extra marshal gives the player 10 + 10 = 20 at rank 10 against the opponent's 0. Above
    /// 1 favours color; no opponent pieces in ranks 1-10 yields Infinity, or NaN if neither side
    /// has any.
    /// </summary>
    virtual public double getGameState(int color)
    {
        int[] player;
        int[] opponent;

        if (color == StrategoPiece.RED)
        {
            player = getNrPieces(StrategoPiece.RED);
            opponent = getNrPieces(StrategoPiece.BLUE);

        }
        else
        {
            opponent = getNrPieces(StrategoPiece.RED);
            player = getNrPieces(StrategoPiece.BLUE);

        }

        int opponentCount = 0;
        int opponentSum = 0;
        int playerCount = 0;
        int playerSum = 0;

        int scale = 0;

        for (int i = 10; i >= 1; i--)
        {
            int pd = System.Math.Max(0, opponent[i] - player[i]);
            int od = System.Math.Max(0, player[i] - opponent[i]);

            if (playerCount <= 1)
            {
                playerSum = playerSum + (i * od);
            }
            if (opponentCount <= 1)
            {
                opponentSum = opponentSum + (i * pd);
            }

            opponentSum = opponentSum + (i * opponent[i]);
            playerSum = playerSum + (i * player[i]);

            playerCount = playerCount + pd;
            opponentCount = opponentCount + od;

        }

        return (double)playerSum / (double)opponentSum;
    }

    /// <summary>
    /// Counts pieces of ranks SPY through MARSHAL still in play, leaving out flags and bombs, which
    /// cannot move.
    /// </summary>
    virtual public int movingPiecesLeft(int color)
    {
        int res = 0;
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }
        for (int rank = StrategoPiece.SPY; rank <= StrategoPiece.MARSHAL; rank = rank + 1)
        {
            res = res + leftRankCounts[colorIndex][rank];
        }
        return res;
    }

    /// <summary>
    /// Clears the first slot of p's color holding any piece of the same rank, not necessarily p
    /// itself, and counts one more of that rank in play. A null piece changes nothing.
    /// </summary>
    virtual public void removePiece(StrategoPiece p)
    {
        if (p == null)
        {
            return;
        }
        UnityEngine.Debug.Log("removePiece");
        int color = p.Color == StrategoPiece.BLUE ? 1 : 0;
        for (int index = 0; index < dead[color].Length; index++)
        {
            if (dead[color][index] != null && dead[color][index].Rank == p.Rank)
            {
                dead[color][index] = null;
                leftRankCounts[color][p.Rank]++;
                break;
            }
        }

    }

    /// <summary>
    /// Returns the live count array, so changes made by the caller alter the graveyard's state.
    /// </summary>
    virtual public int[] getNrPieces(int color)
    {
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }
        return this.leftRankCounts[colorIndex];
    }

    /// <summary>
    /// Sums every rank, flags and bombs included.
    /// </summary>
    virtual public int GetPiecesLeftOnBoard(int color)
    {
        int val = 0;
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }
        int[] pieces = this.leftRankCounts[colorIndex];
        for (int i = 0; i < pieces.Length; i++)
        {
            val += pieces[i];
        }
        return val;
    }

    virtual public int getLeftRankPieces(int color, int rank)
    {
        int[] leftPieces = getNrPieces(color);
        return leftPieces[rank];
    }

    /// <summary>
    /// Puts p into the first free slot reserved for its rank and counts one fewer of that rank in
    /// play. If every such slot is taken, p is dropped with no change.
    /// </summary>
    virtual public void addPiece(StrategoPiece p)
    {
        int color = p.Color == StrategoPiece.BLUE ? 1 : 0;
        for (int index = 0; index < this.rankPositions.Length; index++)
        {
            if (this.rankPositions[index] == p.Rank)
            {
                if (dead[color][index] == null)
                {
                    dead[color][index] = p;
                    leftRankCounts[color][this.rankPositions[index]]--;
                    return;
                }
            }
        }

    }

    virtual public void fill()
    {
        fill(StrategoPiece.RED);
        fill(StrategoPiece.BLUE);
    }

    /// <summary>
    /// Puts a full army of this color into the graveyard with pieceId -1, so none of it counts as in
    /// play until takePiece places it.
    /// </summary>
    virtual public void fill(int color)
    {
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }
        for (int index = 0; index < rankPositions.Length; index++)
        {
            dead[colorIndex][index] = new StrategoPiece(rankPositions[index], color, -1);
        }
        System.Array.Clear(leftRankCounts[colorIndex], 0, rankCounts.Length);
    }

    /// <summary>
    /// Overwrites the in-play counts for Red (index 0) and Blue (index 1) and leaves the slots as
    /// they are. Each array should be no longer than the rank list; a shorter one leaves the higher
    /// ranks' counts unchanged.
    /// </summary>
    public void FillCustom(int[] rankCounts1, int[] rankCounts2)
    {
        System.Buffer.BlockCopy(rankCounts1, 0, leftRankCounts[0], 0, rankCounts1.Length * sizeof(int));

        System.Buffer.BlockCopy(rankCounts2, 0, leftRankCounts[1], 0, rankCounts2.Length * sizeof(int));
    }

    //check if graveyard is empty
    virtual public bool Empty
    {
        get { return this.isEmpty(StrategoPiece.RED) && this.isEmpty(StrategoPiece.BLUE); }
    }

    //check if the (colored) pieces in the graveyard are empty
    virtual public bool isEmpty(int color)
    {
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex = 1;
        }
        for (int index = 0; index < dead[colorIndex].Length; index++)
        {
            if (dead[colorIndex][index] != null)
            {
                return false;
            }
        }
        return true;
    }

    //adds a piece on the position and with the given color, the piece will be selected by the front end
    virtual public StrategoPiece takePiece(int color, int position)
    {
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }
        UnityEngine.Debug.Log("takePiece");

        StrategoPiece p = dead[colorIndex][position];
        dead[colorIndex][position] = null;
        leftRankCounts[colorIndex][p.Rank]++;
        return p;
    }

    //removes all the pieces of a specific color
    virtual public void removePieces(int color)
    {
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }
        for (int index = 0; index < dead[colorIndex].Length; index++)
        {
            dead[colorIndex][index] = null;
        }
        // With no pieces left in the graveyard, the whole army counts as in play again.
        System.Buffer.BlockCopy(rankCounts, 0, leftRankCounts[colorIndex], 0, rankCounts.Length * sizeof(int));
    }

    virtual public StrategoPiece getPiece(int color, int position)
    {
        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }
        return dead[colorIndex][position];
    }

    //return the amount of pieces with the specific rank
    virtual public int nrPerRank(int rank)
    {
        // Ranks outside FLAG..BOMB return 0; inside, the answer is the full army count, not what
        // remains.
        if (rank < 0 || rank > 11)
        {
            return 0;
        }
        return this.rankCounts[rank];
    }
}
