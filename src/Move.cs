/// <summary>
/// Holds one move: its from and to squares, the mover's color, the moving piece's id and whether it
/// is allowed. setBattle stores attacker, defender and the result from winner, which WinnerRank,
/// Result and ToString then read. Before setBattle is called, a move counts as no battle, with
/// result TIE. Equality and reversal compare squares only, never piece id or battle data.
/// </summary>
public class Move
{
    private int fromX_Renamed;
    private int fromY_Renamed;
    private int toX_Renamed;
    private int toY_Renamed;
    private int result;
    private StrategoPiece attacker;
    private StrategoPiece defender;
    private bool isBattle;
    private int color;
    private int pieceId;
    private bool moveAllowed;

    /// <summary>
    /// Results are from the attacker's side: WIN means the moving piece won.
    /// </summary>
    public const int WIN = 1;
    public const int LOSS = 2;
    public const int TIE = 0;
    public const int WINNER_FROM = WIN;

    public Move(int fromX, int fromY, int toX, int toY, int color, int pieceId, bool moveAllowed = true)
	{
		fromX_Renamed = fromX;
        toX_Renamed = toX;
        fromY_Renamed = fromY;
        toY_Renamed = toY;
		isBattle = false;
		this.color = color;
        this.pieceId = pieceId;
        this.moveAllowed = moveAllowed;
	}

	/// <summary>
	/// Equal when squares and color match; piece id, allowed flag and battle data are not compared.
	/// </summary>
	public override bool Equals(object o)
	{
		if (o is Move)
		{
			Move m = (Move)o;
			if (m.toX() == toX_Renamed && m.toY_Renamed == toY_Renamed && m.fromX_Renamed == fromX_Renamed && m.fromY_Renamed == fromY_Renamed && m.color == color)
			{
				return true;
			}
		}
		return false;
	}

	virtual public string write()
	{
		// Writes from x, from y, to x, to y and color, separated by spaces; piece id and battle
		// data are left out.
		return "" + fromX_Renamed + " " + fromY_Renamed + " " + toX_Renamed + " " + toY_Renamed + " " + color;
	}

	public static Move read(string s)
	{
		return null;
	}

	/// <summary>
	/// True when m runs from this move's target back to its origin, whatever m's color.
	/// </summary>
	virtual public bool isReverse(Move m)
	{
		if (m.toX() == fromX_Renamed && m.toY_Renamed == fromY_Renamed && m.fromX_Renamed == toX_Renamed && m.fromY_Renamed == toY_Renamed)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both pieces are required, because their ranks are read at once.
	/// </summary>
	virtual public int setBattle(StrategoPiece a, StrategoPiece d)
	{
		result = winner(a.Rank, d.Rank);
		attacker = a;
		defender = d;
		isBattle = true;
        return result;

	}

	virtual public int WinnerRank
	{
        // Returns the rank of the winner of the battle, if one occured, else return -1
		get
		{
			if(!isBattle || result == TIE)
			{
				return -1;
			}
            else if(result == WIN)
            {
                return attacker.Rank;
            }
            else
            {
                return defender.Rank;
            }
		}
	}

	virtual public StrategoPiece Attacker
	{
		get
		{
			return attacker;
		}
	}

	virtual public StrategoPiece Defender
	{
		get
		{
			return defender;
		}
	}

	virtual public int Result
	{
		get
		{
			return result;
		}
	}

	virtual public bool Battle
	{
		get
		{
			return isBattle;
		}
	}

	virtual public int toX()
	{
		return toX_Renamed;
	}

	virtual public int fromX()
	{
		return fromX_Renamed;
	}

	virtual public int toY()
	{
		return toY_Renamed;
	}

	virtual public int fromY()
	{
		return fromY_Renamed;
	}

    public int PieceId
    {
        get
        {
            return pieceId;
        }
    }

    public bool MoveAllowed
    {
        get
        {
            return moveAllowed;
        }
    }

    public override string ToString()
	{
		// Columns become letters from 'A' and rows count from 1, so (0, 0) to (0, 1) reads "Move
		// from A1 to A2".
		string toReturn = "Move from " + (char)(65 + fromX_Renamed) + (1 + fromY_Renamed) + " to " + (char)(65 + toX_Renamed) + (1 + toY_Renamed);
		if (isBattle)
		{
			if (result == WIN)
			{
				toReturn += ":" + attacker + "W" + defender;
			}
			else if (result == LOSS)
			{
				toReturn += ":" + attacker + "L" + defender;
			}
			else if (result == TIE)
			{
				toReturn += ":" + attacker + "T" + defender;
			}
		}
		return toReturn;
	}

	virtual public int Color
	{
		get
		{
			return color;
		}
	}

	/// <summary>
	/// Result for attacker rank r1 against defender r2. A miner (3) beats a bomb (11), any attacker
	/// takes a flag (0), and a spy (1) beats a marshal (10) when attacking. Otherwise the higher
	/// rank wins and equal ranks tie. Example: winner(1, 10) is WIN, winner(10, 1) is WIN by plain
	/// rank, and winner(5, 11) is LOSS.
	/// </summary>
	public static int winner(int r1, int r2)
	{
		if ((r2 == 11) && (r1 == 3))
		{
			return WIN;
		}
		if (r2 == 0)
		{
			return WIN;
		}
		if ((r2 == 10) && (r1 == 1))
		{
			return WIN;
		}
		if (r2 > r1)
		{
			return LOSS;
		}
		if (r1 > r2)
		{
			return WIN;
		}
		return TIE;
	}
}
