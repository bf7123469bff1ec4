/*
 * Holds the 10x10 board as board[y][x], plus a lake map shared by every board, the move history, a
 * graveyard and a chase list per color. Setup goes through setSetup, setupPiece, removeSetupPiece
 * and clearSetup, which move pieces between board and graveyard so the graveyard's counts follow
 * the board. During play, getPossibleMoves serves move lists cached against the board hash. doMove
 * applies a move, settles any battle, sends losers to the graveyard, then records the new hash,
 * the history entry and listener calls. The repetition checks read the board and history as they
 * stand before the move is applied.
 */
using System.Collections.Generic;

public class StrategoBoard
{
    public const int BOARDSIZE = 10;
    public const int FLAG = StrategoPiece.FLAG;
    public const int BOMB = StrategoPiece.BOMB;

    /// <summary>
    /// Static, so SetLake and ResetLakes on any instance change the lakes of every board; indexed
    /// [y][x].
    /// </summary>
    private static bool[][] lakes; // deze zijn dit seizoen onmoveable
    /// <summary>
    /// Indexed [y][x], with x the column; Red sets up in rows 0-3 and Blue in rows 6-9.
    /// </summary>
    protected internal StrategoPiece[][] board;
    protected internal List<Move> history;
    /// <summary>
    /// chase[0] is Red's and chase[1] Blue's: board hashes taken after that color's moves, emptied
    /// by deleteOpponentsChaseVector.
    /// </summary>
    private List<string>[] chase;
    protected internal Graveyard graveyard;
    private List<BoardUpdatesListener> updateListeners;
    protected internal StrategoGameType gameType;
    /// <summary>
    /// Per-color move lists computed for the board whose hash is lastPossibleMovesHash; a null
    /// entry means not yet computed.
    /// </summary>
    private List<Move>[] lastPossibleMoves;
    private string lastPossibleMovesHash;
    /// <summary>
    /// Next piece id handed out by setSetup; it only grows.
    /// </summary>
    private int pieceId = 0;

    private List<UnitInfoObject> initialPieceSetup;
    /// <summary>
    /// Indexed by color - 1, so only RED (1) and BLUE (2) are valid.
    /// </summary>
    private int[] startPieceAmount = new int[2];

    public StrategoBoard(StrategoGameType gameType)
    {
        this.gameType = gameType;
        board = RectangularArrays.ReturnRectangularStrategoPieceArray(10, 10);
        history = new List<Move>();
        chase = new List<string>[2];
        chase[0] = new List<string>();
        chase[1] = new List<string>();
        graveyard = new Graveyard(this.gameType);
        updateListeners = new List<BoardUpdatesListener>();
        lastPossibleMoves = new List<Move>[2];
    }

    static StrategoBoard()
    {
        lakes = RectangularArrays.ReturnRectangularBoolArray(10, 10);
    }

    public void ResetLakes()
    {
        lakes = RectangularArrays.ReturnRectangularBoolArray(10, 10);
    }

    public void SetLake(int x, int y)
    {
        lakes[y][x] = true;
    }

    public void SetStartPieceAmount(int color, int startAmount)
    {
        this.startPieceAmount[color-1] = startAmount;
    }

    public int GetStartPieceAmount(int color)
    {
        return this.startPieceAmount[color - 1];
    }

    virtual public Graveyard Graveyard
    {
        get
        {
            return graveyard;
        }
    }

    virtual public StrategoGameType GameType
    {
        get
        {
            return gameType;
        }
    }

    /// <summary>
    /// Scans every square and returns the first piece with that id, or null.
    /// </summary>
    public StrategoPiece GetPiece(int pieceId)
    {
        for (int iy = 0; iy < 10; iy++)
        {
            for (int ix = 0; ix < 10; ix++)
            {
                StrategoPiece piece = board[iy][ix];
                if (piece != null)
                {
                    if (piece.getPieceId() == pieceId)
                    {
                        return piece;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns {x, y}. When no piece has the id, the array stays {0, 0}, the same as a piece in
    /// that corner.
    /// </summary>
    public int[] GetPiecePos(int pieceId)
    {
        int[] pos = new int[2];
        for (int iy = 0; iy < 10; iy++)
        {
            for (int ix = 0; ix < 10; ix++)
            {
                StrategoPiece piece = board[iy][ix];
                if (piece != null)
                {
                    if (piece.getPieceId() == pieceId)
                    {
                        pos[0] = ix; // x
                        pos[1] = iy; // y
                        return pos;
                    }
                }
            }
        }
        return pos;
    }

    /// <summary>
    /// Built row by row from y 0: an empty square adds "--" and a piece its single letter. Since
    /// '-' is never a piece letter, two different piece layouts give different strings.
    /// </summary>
    virtual public string hash()
    {
        string result = string.Empty;
        for (int y = 0; y < 10; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                if (board[y][x] == null)
                {
                    result += "--";
                }
                else
                {
                    result += board[y][x].toChar();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Red sets up in rows 0-3 and Blue in rows 6-9, as setSetup puts them; rows 4 and 5 belong to
    /// no one.
    /// </summary>
    public static bool isSetupArea(int x, int y, int color)
    {
        // Lakes and off-board squares are never part of a setup area.
        if (isAccessibleField(x, y) && color == StrategoPiece.BLUE && y > 5)
        {
            return true;
        }
        if (isAccessibleField(x, y) && color == StrategoPiece.RED && y < 4)
        {

            return true;
        }

        return false;
    }

    /// <summary>
    /// Lists color's pieces with id, rank and square, scanning row by row from y 0.
    /// </summary>
    public List<UnitInfoObject> GetPlayerSetup(int color)
    {
        List<UnitInfoObject> toReturn = new List<UnitInfoObject>();
        for (int iy = 0; iy < 10; iy++)
        {
            for (int ix = 0; ix < 10; ix++)
            {
                StrategoPiece piece = board[iy][ix];
                if (piece != null && piece.getColor() == color)
                {
                    toReturn.Add(new UnitInfoObject(piece.getPieceId(), piece.getRank(), ix, iy, color, null));                    
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// One character per square for rows from to to - 1: '_' for a lake, 'A' for an empty square,
    /// else the piece letter. 'A' is not a piece letter, so loadPiece reads it back as empty.
    /// </summary>
    protected internal virtual string convertToString(int from, int to)
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        for (int y = from; y < to; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                if (lakes[y][x])
                {
                    result.Append("_");
                }
                else if (board[y][x] == null)
                {
                    result.Append("A");
                }
                else
                {
                    result.Append(board[y][x].toChar());
                }
            }
        }
        return result.ToString();
    }

    public override string ToString()
    {
        return convertToString(0, 10);
    }

    /// <summary>
    /// Same layout with '@' for lakes, '_' for empty squares and a newline after each row, row 0
    /// first.
    /// </summary>
    virtual public string toReadableString()
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        for (int y = 0; y < 10; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                if (lakes[y][x])
                {
                    result.Append("@");
                }
                else if (board[y][x] == null)
                {
                    result.Append("_");
                }
                else
                {
                    result.Append(board[y][x].toChar());
                }
            }
            result.Append('\n');
        }
        return result.ToString();
    }

    /// <summary>
    /// Rows 6-9, Blue's setup area, as 40 characters.
    /// </summary>
    virtual public string playerSetup()
    {
        return convertToString(6, 10);
    }

    /// <summary>
    /// The string must be 40 characters and hold exactly the game type's count of every rank,
    /// counting each letter by rank whatever its color. Characters with no rank, such as '_', are
    /// skipped, so an army under 40 needs that many fillers. AllRankCounts is a copy, so the
    /// decrements leave the game type unchanged. Example: one bomb too many and one flag too few
    /// leave counts of -1 and 1, so the result is false.
    /// </summary>
    virtual public bool checkSetup(string setup)
    {
        int[] pieceCounts = gameType.AllRankCounts;
        if (setup.Length != 40)
        {
            return false;
        }
        for (int index = 0; index < setup.Length; index++)
        {
            int rank = StrategoPiece.getPieceRankFromChar(setup[index]);
            if (rank >= 0)
            {
                pieceCounts[rank]--;
            }
        }
        foreach (int pieceCount in pieceCounts)
        {
            if (pieceCount != 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Red's setup string goes into rows from 0 and Blue's into rows from 6. Characters that load as
    /// null leave empty squares. Afterwards the graveyard for this color is emptied.
    /// </summary>
    virtual public void setSetup(string setup, int color)
    {
        StrategoPiece p;
        for (int index = 0; index < setup.Length; index++)
        {
            // The id counter advances for every character, blanks included, so ids skip empty
            // squares. The piece's color comes from its letter; color only picks the starting row.
            // Pieces landing past row 9 are dropped by putPiece.
            p = StrategoPiece.loadPiece(setup[index], this.pieceId++);
            if (color == StrategoPiece.RED)
            {
                int x = index % 10;
                int y = index / 10;
                putPiece(p, x, y);
            }
            else
            {
                int x = index % 10;
                int y = index / 10;
                putPiece(p, x, y + 6);
            }
        }
        // Resets this color's graveyard to empty with a full army counted in play, whatever the
        // string held.
        graveyard.removePieces(color);
    }

    /// <summary>
    /// Empties color's setup rows and puts a fresh full army into its graveyard; the pieces removed
    /// from the board are not kept.
    /// </summary>
    virtual public void clearSetup(int color)
    {
        if (color == StrategoPiece.BLUE)
        {
            for (int x = 0; x < 10; x++)
            {
                for (int y = 6; y < 10; y++)
                {
                    putPiece(null, x, y);
                }
            }
        }
        else if (color == StrategoPiece.RED)
        {
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    putPiece(null, x, y);
                }
            }
        }
        graveyard.fill(color);
    }

    /// <summary>
    /// The removed piece takes the first free graveyard slot of its rank.
    /// </summary>
    virtual public void removeSetupPiece(int x, int y)
    {
        StrategoPiece removePiece = getPiece(x, y);
        putPiece(null, x, y);
        if (removePiece != null)
        {
            graveyard.addPiece(removePiece);
        }
    }

    /// <summary>
    /// Moves graveyard slot graveyardElement of color onto (x, y). The occupant is read before
    /// putPiece overwrites it, and is returned only after takePiece frees the slot, so swapping in
    /// a piece of the same rank leaves a slot to return to. Lakes and off-board squares leave board
    /// and graveyard untouched.
    /// </summary>
    virtual public void setupPiece(int color, int graveyardElement, int x, int y)
    {
        if (isAccessibleField(x, y))
        {
            StrategoPiece toReturnPiece = getPiece(x, y);
            putPiece(graveyard.takePiece(color, graveyardElement), x, y);
            if (toReturnPiece != null)
            {
                graveyard.addPiece(toReturnPiece);
            }
        }
    }

    /// <summary>
    /// Rows run from y 9 down to 0, each square written as |x_y_color_rank|. An empty square uses
    /// color and rank 0, and a lake X_X. Example: a Blue rank-4 piece at (2, 7) gives |2_7_2_4|.
    /// Color 0 is what marks a square empty, since rank 0 is also a flag.
    /// </summary>
    public string GetBoardString()
    {
        string JSONBoard = string.Empty;
        
        for (int y = 9; y >= 0; y--)
        {
            for (int x = 0; x < 10; x++)
            {
                if (isAccessibleField(x, y))
                {
                    StrategoPiece piece = getPiece(x, y);
                    if (piece != null)
                    {
                        int color = piece.getColor();
                        int rank = piece.getRank();
                        JSONBoard += "|" + x + "_" + y + "_" + color + "_" + rank + "|";
                    }
                    else
                    {
                        JSONBoard += "|" + x + "_" + y + "_0_0|";
                    }
                }
                else
                {
                    JSONBoard += "|" + x + "_" + y + "_X_X|";
                }
            }
            JSONBoard += "\n";
        }

        return JSONBoard;
    }

    virtual public void read(string boardstring, List<Move> history)
    {
    }

    /// <summary>
    /// False for lakes and off-board squares as well as empty ones.
    /// </summary>
    virtual public bool isOccupied(int x, int y)
    {
        if (!isAccessibleField(x, y) || board[y][x] == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// No bounds check here: coordinates outside the lake map throw, unlike isAccessibleField.
    /// </summary>
    public static bool isLake(int x, int y)
    {
        if (lakes[y][x])
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Lakes and off-board squares read as null.
    /// </summary>
    virtual public StrategoPiece getPiece(int x, int y)
    {
        if (isAccessibleField(x, y))
        {
            return board[y][x];
        }
        return null;
    }

    /// <summary>
    /// Writes to lakes or off-board squares are dropped.
    /// </summary>
    virtual public void putPiece(StrategoPiece p, int x, int y)
    {
        if (isAccessibleField(x, y))
        {
            board[y][x] = p;
        }
    }

    /// <summary>
    /// Bounds come from the lake map: rows from lakes.Length, columns from its first row.
    /// </summary>
    public static bool isAccessibleField(int x, int y)
    {
        if (y >= lakes.Length || y < 0)
        {
            return false;
        }
        else if (x >= lakes[0].Length || x < 0)
        {
            return false;
        }
        return !lakes[y][x];
    }

    /// <summary>
    /// Any change to the board hash drops the cached lists of both colors; otherwise each color's
    /// list is computed once. Later calls return the same List instance, so changing it changes the
    /// cache.
    /// </summary>
    virtual public List<Move> getPossibleMoves(int color)
    {
        string hash = this.hash();
        if (hash != lastPossibleMovesHash)
        {
            lastPossibleMovesHash = hash;
            lastPossibleMoves[0] = null;
            lastPossibleMoves[1] = null;
        }

        int colorIndex = 0;
        if (color == StrategoPiece.BLUE)
        {
            colorIndex++;
        }

        if (lastPossibleMoves[colorIndex] == null)
        {
            lastPossibleMoves[colorIndex] = findPossibleMoves(color);
        }

        return lastPossibleMoves[colorIndex];
    }

    /// <summary>
    /// Walks every square, x outer and y inner. For each of color's pieces (only the one with
    /// pieceId unless it is -1), it steps up to Speed squares in each direction. A lake, the edge
    /// or an own piece stops the ray; an enemy square is added as an attack and stops it too.
    /// Example: a scout at (0, 0) with column 0 empty yields (0, 1) to (0, 9), then hits the edge.
    /// Repetition rules are not applied here.
    /// </summary>
    virtual public List<Move> findPossibleMoves(int color, int pieceId = -1)
    {
        List<Move> result = new List<Move>();

        int[][] moveDirections = MoveDirections;

        for (int ix = 0; ix < 10; ix++)
        {
            for (int iy = 0; iy < 10; iy++)
            {
                int x = ix;
                int y = iy;
                StrategoPiece piece = getPiece(x, y);
                if (piece == null || piece.Color != color)
                {
                    continue;
                }

                if (pieceId != -1 && piece.getPieceId() != pieceId)
                {
                    continue;
                }

                for (int iDirection = 0; iDirection < moveDirections.Length; iDirection++)
                {
                    // now we are going to find the move options in one direction
                    bool blocked = false;
                    for (int distance = 1; distance <= piece.Speed && !blocked; distance++)
                    {
                        int nx = x + distance * moveDirections[iDirection][0];
                        int ny = y + distance * moveDirections[iDirection][1];
                        if (!isAccessibleField(nx, ny))
                        {
                            blocked = true;
                        }
                        else
                        {
                            StrategoPiece target = getPiece(nx, ny);
                            if (target == null)
                            {
                                Move move = new Move(x, y, nx, ny, color, piece.getPieceId());
                                result.Add(move);
                            }
                            else
                            {
                                if (target.Color == color)
                                {
                                    blocked = true;
                                }
                                else
                                {
                                    Move move = new Move(x, y, nx, ny, color, piece.getPieceId());
                                    result.Add(move);
                                    blocked = true;
                                }
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    public static int[][] MoveDirections
    {
        get
        {
            // A new array each call, so callers may change it; order is +y, -y, -x, +x.
            int[][] moveDirections = {
                new int[]{0,1},
                new int[]{0,-1},
                new int[]{-1,0},
                new int[]{1,0}
            };
            return moveDirections;
        }
    }

    /// <summary>
    /// Same rules as Move.winner, read from the pieces' ranks.
    /// </summary>
    virtual public int winner(StrategoPiece p1, StrategoPiece p2)
    {
        if ((p2.Rank == 11) && (p1.Rank == 3))
        {
            return Move.WIN;
        }
        if (p2.Rank == 0)
        {
            return Move.WIN;
        }
        if ((p2.Rank == 10) && (p1.Rank == 1))
        {
            return Move.WIN;
        }
        if (p2.Rank > p1.Rank)
        {
            return Move.LOSS;
        }
        if (p1.Rank > p2.Rank)
        {
            return Move.WIN;
        }
        return Move.TIE;
    }

    /// <summary>
    /// True when either repetition rule flags m.
    /// </summary>
    virtual protected internal bool checkRepetitionRules(Move m)
    {
        return check3MoveRule(m) || checkMoreSquareRule(m);
    }

    /// <summary>
    /// Needs at least 10 moves played. It compares m with the history entries two, four and six
    /// back, which are this color's own moves when turns alternate. Each must stay in m's column
    /// (or row for a sideways m) and end where the next later move starts. The rule fires when all
    /// four spans still overlap by more than a point. Example: 3→4, 4→3, 3→4, then m 4→3 share [3,
    /// 4], so true; 2→3, 3→4, 4→5, m 5→6 share nothing, so false.
    /// </summary>
    virtual protected internal bool check3MoveRule(Move m)
    {
        int siz = history.Count;
        if (siz < 10)
        {
            return false;
        }

        if (m.fromX() == m.toX())
        {
            int vertLine = m.fromX();
            int minPos = System.Math.Min(m.toY(), m.fromY());
            int maxPos = System.Math.Max(m.toY(), m.fromY());
            Move last = m;
            for (int extraLine = 1; extraLine <= 3; extraLine++)
            {
                Move historyMove = history[siz - 2 * extraLine];
                if (historyMove.toX() != vertLine || historyMove.fromX() != vertLine)
                {
                    return false;
                }
                if (last.fromX() != historyMove.toX() || last.fromY() != historyMove.toY())
                {
                    return false;
                }
                minPos = System.Math.Max(minPos, System.Math.Min(historyMove.toY(), historyMove.fromY()));
                maxPos = System.Math.Min(maxPos, System.Math.Max(historyMove.toY(), historyMove.fromY()));
                last = historyMove;
            }
            if (minPos < maxPos)
            {
                return true;
            }
            return false;
        }
        else
        {
            int vertLine = m.fromY();
            int minPos = System.Math.Min(m.toX(), m.fromX());
            int maxPos = System.Math.Max(m.toX(), m.fromX());
            Move last = m;
            for (int extraLine = 1; extraLine <= 3; extraLine++)
            {
                Move historyMove = history[siz - 2 * extraLine];
                if (historyMove.toY() != vertLine || historyMove.fromY() != vertLine)
                {
                    return false;
                }
                if (last.fromX() != historyMove.toX() || last.fromY() != historyMove.toY())
                {
                    return false;
                }
                minPos = System.Math.Max(minPos, System.Math.Min(historyMove.toX(), historyMove.fromX()));
                maxPos = System.Math.Min(maxPos, System.Math.Max(historyMove.toX(), historyMove.fromX()));
                last = historyMove;
            }
            if (minPos < maxPos)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Tries m on the board, hashes the result and undoes it; true when that hash is already in the
    /// mover's chase list. Attacks, moves from an empty square, direct reversals of the mover's
    /// previous move and games under 10 moves all return false. The undo is exact only because the
    /// target was checked empty, and it runs before returning so the board is left as found.
    /// </summary>
    virtual protected internal bool checkMoreSquareRule(Move m)
    {
        int count = history.Count;
        if (count < 10)
        {
            return false; // allow it
        }

        if (getPiece(m.toX(), m.toY()) != null)
        {
            return false;
        }

        if (getPiece(m.fromX(), m.fromY()) == null)
        {
            return false;
        }

        if (m.isReverse(history[count - 2]))
        {
            return false;
        }

        int color = getPiece(m.fromX(), m.fromY()).Color;
        putPiece(getPiece(m.fromX(), m.fromY()), m.toX(), m.toY());
        putPiece(null, m.fromX(), m.fromY());


        bool makeRepetition;
        string hash = this.hash();
        // This is the moving color's own list, the one doMove adds to after that color's moves.
        List<string> opponentChase = getChaseVector(color);

        if (opponentChase.Contains(hash))
        {
            makeRepetition = false;
        }
        else
        {
            makeRepetition = true;
        }
        putPiece(getPiece(m.toX(), m.toY()), m.fromX(), m.fromY());
        putPiece(null, m.toX(), m.toY());

        return !makeRepetition;
    }

    /// <summary>
    /// Clears the list of the color other than color.
    /// </summary>
    private void deleteOpponentsChaseVector(int color)
    {
        if (color == StrategoPiece.RED)
        {
            chase[1] = new List<string>();
        }
        else
        {
            chase[0] = new List<string>();
        }
    }

    virtual public List<string> getChaseVector(int color)
    {
        if (color == StrategoPiece.RED)
        {
            return chase[0];
        }
        return chase[1];
    }

    /// <summary>
    /// True only for orthogonal neighbours: squared distance 1, while a diagonal gives 2 and the
    /// same square 0.
    /// </summary>
    public static bool nextTo(int x1, int y1, int x2, int y2)
    {
        if ((((x1 - x2) * (x1 - x2)) + ((y1 - y2) * (y1 - y2))) == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The live list, not a copy.
    /// </summary>
    virtual public List<Move> History
    {
        get
        {
            return history;
        }
    }

    /// <summary>
    /// Applies m without checking legality. Returns -1 for a plain step, or the attacker's WIN,
    /// LOSS or TIE. The from square must hold a piece, since its color is read. On a win the
    /// attacker takes the square and the defender goes to the graveyard. On a tie both go and the
    /// square empties; on a loss only the attacker goes.
    /// </summary>
    virtual public int doMove(Move m)
    {
        StrategoPiece piece = getPiece(m.fromX(), m.fromY());
        if (history.Count > 0)
        {
            Move previous = history[history.Count - 1];
            // If this move does not start next to where the last move ended, the opponent's chase
            // list is emptied. So a list only grows while each reply starts beside the piece just
            // moved.
            if (!nextTo(previous.toX(), previous.toY(), m.fromX(), m.fromY()))
            {
                deleteOpponentsChaseVector(piece.Color);
            }
        }
        int result = -1;
        // Lifting the mover first means the occupancy test below sees only the target square.
        putPiece(null, m.fromX(), m.fromY());
        if (this.isOccupied(m.toX(), m.toY()))
        {
            StrategoPiece other = getPiece(m.toX(), m.toY());
            result = m.setBattle(piece, other);
            if (result == Move.WIN)
            {
                putPiece(piece, m.toX(), m.toY());
                graveyard.addPiece(other);
            }
            else if (result == Move.TIE)
            {
                putPiece(null, m.toX(), m.toY());
                graveyard.addPiece(other);
                graveyard.addPiece(piece);
            }
            else
            {
                graveyard.addPiece(piece);
            }
        }
        else
        {
            putPiece(piece, m.toX(), m.toY());
        }
        // The hash is taken after the move, so the mover's chase list holds resulting positions,
        // which checkMoreSquareRule compares against.
        List<string> v = getChaseVector(piece.Color);
        v.Add(hash());
        history.Add(m);
        // Listeners run in the order added, after history already holds m.
        foreach (BoardUpdatesListener listener in updateListeners)
        {
            listener.piecesMoved(m);
        }
        return result;
    }

    virtual public void addListener(BoardUpdatesListener listener)
    {
        updateListeners.Add(listener);
    }

    virtual public void removeListener(BoardUpdatesListener listener)
    {
        updateListeners.Remove(listener);
    }
}
