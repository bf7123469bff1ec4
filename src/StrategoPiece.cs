// it is a representation of a game's piece


public class StrategoPiece
{
    // Some statics about the ranks
    public const int FLAG = 0; 
    /// <summary>
    /// Rank numbers are compared directly by Move.winner, with the higher rank winning apart from
    /// the listed exceptions; FLAG and BOMB have speed 0.
    /// </summary>
    public const int SPY = 1;
    public const int SCOUT = 2;
    public const int MINER = 3;
    public const int SERGEANT = 4;
    public const int LIEUTENANT = 5;
    public const int CAPTAIN = 6;
    public const int MAJOR = 7;
    public const int COLONEL = 8;
    public const int GENERAL = 9;
    public const int MARSHAL = 10;
    public const int BOMB = 11;
    public const int UNKNOWN = -1;

    /// <summary>
    /// Position i is the letter for Red rank i, and i + 12 is the letter for Blue rank i.
    /// </summary>
    private const string mapping = "MCDEFGHIJKLBYOPQRSTUVWXN";

    /// <summary>
    /// Board code uses color - 1 as an index, and Graveyard maps every color but BLUE to index 0.
    /// </summary>
    public const int RED = 1;
    public const int BLUE = 2;
    public const int NO_COLOR = 0;

    public int rank;
    public int color;

    /// <summary>
    /// Set by setMoved and setKnown; nothing in this class clears them.
    /// </summary>
    public bool hasMoved_Renamed;
    public bool isKnown_Renamed;
    public int pieceId; //id per piece, used mainly for networking gamemode

    public StrategoPiece(int rank, int color, int pieceId)
    {
        this.rank = rank;
        this.color = color;
        this.pieceId = pieceId;
        this.hasMoved_Renamed = false;
        this.isKnown_Renamed = false;
    }

    //character conversion functions
    public static StrategoPiece loadPiece(char c, int pieceId)
    {
        // '_' and characters outside mapping give null. The letter alone decides color: the second
        // half of mapping is Blue.
        if (c == '_')
        {
            return null;
        }
        int rank = mapping.IndexOf(c);
        if (rank == -1)
        {
            return null;
        }
        if (rank >= 12)
        {
            return new StrategoPiece(rank - 12, StrategoPiece.BLUE, pieceId);
        }
        else
        {
            return new StrategoPiece(rank, StrategoPiece.RED, pieceId);
        }
    }

    virtual public char toChar()
    {
        return getRankChar(rank, color);
    }


    /// <summary>
    /// Ranks outside 0-11 give 'A', which is not in mapping; any color other than RED gets the Blue
    /// letter.
    /// </summary>
    public static char getRankChar(int rank, int color)
    {
        if (rank < 0 || rank > BOMB)
        {
            return 'A';
        }
        int pos;
        if (color == StrategoPiece.RED)
        {
            pos = rank;
        }
        else
        {
            pos = rank + 12;
        }
        return mapping[pos];
    }

    /// <summary>
    /// Like loadPiece but returns only the rank, so Red and Blue letters of one rank give the same
    /// number; -1 when the character has no rank.
    /// </summary>
    public static int getPieceRankFromChar(char c)
    {
        if (c == '_')
        {
            return -1;
        }
        int piece = mapping.IndexOf(c);
        if (piece == -1)
        {
            return -1;
        }
        if (piece >= 12)
        {
            return piece - 12;
        }
        return piece;
    }

    virtual public int Speed
    {
        get
        {
            return getSpeed(rank);
        }
    }
    

    /// <summary>
    /// Squares a piece may step per direction in findPossibleMoves. Bombs and flags get 0, so they
    /// have no moves. Scouts get MARSHAL's value, 10, which covers a whole row or column. All
    /// others get 1, UNKNOWN included.
    /// </summary>
    public static int getSpeed(int rank)
    {
        if (rank == BOMB || rank == StrategoPiece.FLAG)
        {
            return 0;
        }
        if (rank == SCOUT)
        {
            return MARSHAL;
        }
        return 1;
    }

    public override string ToString()
    {
        return string.Empty + this.toChar();
    }

    public void setMoved()
    {
        this.hasMoved_Renamed = true;
    }

    public void setKnown()
    {
        this.isKnown_Renamed = true;
    }

    public int getColor()
    {
        return color;
    }

    public int Color
    {
        get
        {
            return color;
        }
    }

    public int getRank()
    {
        return rank;
    }

    public int Rank
    {
        get
        {
            return rank;
        }
    }

    public bool isRank(int r)
    {
        return rank == r;
    }

    /// <summary>
    /// Changes toChar, Speed and battle outcomes for this piece from then on.
    /// </summary>
    public void setRank(int r)
    {
        this.rank = r;
    }

    public int getPieceId()
    {
        return this.pieceId;
    }

    public bool hasMoved()
    {
        return hasMoved_Renamed;
    }

    public bool isKnown()
    {
        return isKnown_Renamed;
    }

    public bool Known
    {
        get
        {
            return isKnown_Renamed;
        }
    }
}
