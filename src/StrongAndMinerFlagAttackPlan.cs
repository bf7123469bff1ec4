/*
 * Picks target moves for an attack on the enemy piece most likely to be the flag. Prepare finds
 * that square, then runs a breadth-first search outward from it once for each strong rank from 10
 * down to 4, keeping the piece whose path is shortest. It then runs one more search for rank 3,
 * which may call a rank 9 piece to a square next to a threat on that route. Results land in
 * goodMoves, keyed by piece id: either a target square index x + 10 * y, or -1 for a friend that
 * should step off the route. Prepare must run before getMoveValue, which scores moves from that
 * map alone.
 */
using UnityEngine;
using System.Collections.Generic;

public class StrongAndMinerFlagAttackPlan : Plan
{
    private const float MIN_PROB_WIN = .35f;
    private bool active = true;
    /// <summary>
    /// Highest enemy rank the rank 3 search may pass beside; IsSafeSquare rejects a square next to
    /// a likelier higher rank. It is reset before each rank 3 search through SetMaximumRankToBeat.
    /// </summary>
    private int maxRankThatCanBeBeaten = 3;
    /// <summary>
    /// Raised by IsSafeSquare above the highest threat accepted on the rank 3 route; Prepare leaves
    /// the helper square alone only when an own piece of at least this rank already stands there.
    /// </summary>
    private int minRankNeeded = 3;
    private double minTargetProbability;
    private int minMovingToEnable;
    private double bombFactor;
    private int minRankAsStrongPiece;
    /// <summary>
    /// Squares already reached in the current search, keyed x + 10 * y; a square is entered at most
    /// once per search, even when it was then rejected.
    /// </summary>
    private Dictionary<int, bool> squareVisited;
    private Dictionary<int, bool> squareAlreadyUsedInMInerPath;
    private AIStrategoBoard board;
    private Graveyard graveyard;
    private int color;
    private int opponentColor;
    private int setupStart;
    private Dictionary<AIPiece, int[] > possibleBombsAndFlag;
    private Dictionary<AIPiece, int[] > piecesToMove;
    private double beforeScore;
    private StrategoGameType sgt;
    private List<int> possibleFlagCoordinates;
    private Dictionary<int, int> goodMoves;
    /// <summary>
    /// Path strings hold 4 characters per square (x, y, a threat digit and a friend digit), newest
    /// square first; single digit coordinates keep each field one character. minerPath runs from
    /// the rank 3 piece's own square to the flag square.
    /// </summary>
    private string minerPath;
    /// <summary>
    /// Path up to, but not including, the found piece; its first two characters are the square that
    /// piece should step to.
    /// </summary>
    private string nonMinerPath;
    private bool pathFound;
    private int pathFoundForPieceId;
    /// <summary>
    /// Set to 1 by IsSafeSquare when a neighbour holds a beatable threat, and written into the
    /// threat digit of the square being added.
    /// </summary>
    private int threatFoundForMiner;
    private int targetSquareForHelpingFriend;
    private int friendCountFindOnPath;

    private float MIN_PROB_FLAG = .2f;

    public StrongAndMinerFlagAttackPlan(AIStrategoBoard b)
    {
        board = b;
        color = b.Color;
        graveyard = board.MainBoard.Graveyard;
        sgt = board.MainBoard.GameType;
        if (color == 2)
        {
            opponentColor = 1;
            setupStart = 0;
        }
        else
        {
            opponentColor = 2;
            setupStart = 6;
        }
        int nrPiecesLeft = graveyard.GetPiecesLeftOnBoard(1) + graveyard.GetPiecesLeftOnBoard(2);
        // With 24 pieces left in total the bar is .2; with 18 it rises to .35, so a late game flag
        // guess needs more certainty.
        MIN_PROB_FLAG = nrPiecesLeft > 20 ? .2f : MIN_PROB_WIN;
        minTargetProbability = .3;
        minMovingToEnable = sgt.Name == "10" ? 7 : 11;
        bombFactor = .5;
    }

    public override void Prepare()
    {
        int nrPiecesLeft = 0;
        // Counts own pieces from rank 10 down and stops at the first rank where the running total
        // reaches two; one 10, no 9 and one 8 gives 8. With fewer than two such pieces it stays
        // 10.
        minRankAsStrongPiece = 10;
        for (int i = 10; i > 3; i--)
        {
            nrPiecesLeft += graveyard.getLeftRankPieces(color, i);
            if (nrPiecesLeft >= 2)
            {
                minRankAsStrongPiece = i;
                break;
            }
        }
        goodMoves = new Dictionary<int, int>();
        FindPossibleFlag();
        // FindPossibleFlag keeps x and y of the likeliest candidate as a pair at indexes 0 and 1.
        if (possibleFlagCoordinates.Count > 0)
        {
            pathFound = false;
            string foundPath = string.Empty;
            // Each rank gets a fresh search; only a strictly shorter path (4 characters per
            // square) replaces the earlier pick, so on a tie the higher rank is kept.
            for (int rank = 10; rank > 3; rank--)
            {
                if (GetPieceLeft(rank))
                {
                    string path = ConstructNewPath(string.Empty, possibleFlagCoordinates[0], possibleFlagCoordinates[1], 0, 0);
                    FindMostSuitablePath(rank, path);
                    if (pathFound)
                    {
                        if (foundPath == string.Empty || nonMinerPath.Length < foundPath.Length)
                        {
                            goodMoves.Clear();
                            foundPath = nonMinerPath;
                            // The head of nonMinerPath is the square next to the found piece, so x
                            // + 10 * y is its first step toward the flag.
                            int x = int.Parse(foundPath.Substring(0, 1));
                            int y = int.Parse(foundPath.Substring(1, 1));
                            goodMoves.Add(pathFoundForPieceId, x + 10 * y);
                            // Own pieces standing on this route get -1 marks so they are scored
                            // for stepping away.
                            FindFriendThatShouldMoveAside(rank, foundPath);
                        }
                    }
                }
            }
            if (GetPieceLeft(3))
            {
                // minRankNeeded only ever rises during a search, and minerPath must be empty for
                // the first rank 3 find to be recorded, so both are reset here.
                maxRankThatCanBeBeaten = 3;
                minRankNeeded = 3;
                minerPath = string.Empty;
                SetMaximumRankToBeat();
                string path = ConstructNewPath(string.Empty, possibleFlagCoordinates[0], possibleFlagCoordinates[1], 0, 0);
                // The first rank 3 piece reached clears goodMoves, dropping the pick made by the
                // loop above.
                FindMostSuitablePath(3, path);
                if (minerPath != string.Empty && MinerNeedsHelp(minerPath))
                {
                    // p holds two path squares; only the first, the square where a helper should
                    // stand, is read.
                    string p = GetTargetPosForFriend(minerPath);
                    int x = int.Parse(p.Substring(0, 1));
                    int y = int.Parse(p.Substring(1, 1));
                    AIPiece piece = board.getPiece(x, y);
                    if (piece != null && piece.Color == color && piece.Rank >= minRankNeeded)
                    {
                        // do nothing, piece will stay moveless
                    }
                    else
                    {
                        goodMoves.Clear();
                        // Searches from the helper square for a rank 9 piece, which steps onto the
                        // first square of its path; an empty p would throw in the parse above.
                        FindMostSuitablePath(9, p);
                        if (pathFound)
                        {
                            // The rank 9 search started from p, so the head of nonMinerPath is
                            // that piece's first step toward the helper square.
                            goodMoves.Add(pathFoundForPieceId, int.Parse(nonMinerPath.Substring(0, 1)) + 10 * int.Parse(nonMinerPath.Substring(1, 1)));
                        }
                    }
                }
            }
        }
    }

    private bool GetPieceLeft(int rank)
    {
        if (graveyard.getLeftRankPieces(color, rank) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Index p walks the threat digits at 6, 10, 14 and so on, that is square k for p = 4k + 2,
    /// counting the miner's own square as 0. For the first threat, integer division gives the start
    /// 4 * (1 + k / 2); CeilToInt of a whole number changes nothing. The 8 characters there are two
    /// squares. For example, a threat at p = 10 gives k = 2 and start 8, the third square from the
    /// miner.
    /// </summary>
    private string GetTargetPosForFriend(string path)
    {
        int p = 6;
        while (p < path.Length)
        {
            if (path.Substring(p,1) == "1")
            {
                int x = 4 * (1 + Mathf.CeilToInt((p - 2) / 4 / 2));
                return path.Substring(x, 8);
            }
            p += 4;
        }
        return path.Substring(path.Length - 3, 2);
    }

    private bool MinerNeedsHelp(string path)
    {
        // Starting at 6 skips the threat digit of the head square, which in minerPath is the miner
        // itself.
        for (int p = 6; p < path.Length; p += 4)
        {
            if (path.Substring(p, 1) == "1")
            {
                return true;
            }
        }
        return false;
    }

    private void SetMaximumRankToBeat()
    {
        // If our highest rank left is 8, enemies up to 7 may be passed; with nothing from 10 to 4
        // left, it stays 3.
        maxRankThatCanBeBeaten = 3;
        for (int rank = 10; rank > 3; rank--)
        {
            if (graveyard.getLeftRankPieces(color, rank) > 0)
            {
                maxRankThatCanBeBeaten = rank - 1;
                break;
            }
        }
    }

    /// <summary>
    /// Each HandlePaths call moves the frontier one square further, so the 30 calls bound the
    /// search at 30 steps. The first own piece of rankToFind reached is therefore one with the
    /// fewest steps. startPos is a path string whose head is where the search grows from.
    /// </summary>
    public void FindMostSuitablePath(int rankToFind, string startPos)
    {
        squareVisited = new Dictionary<int, bool>();
        friendCountFindOnPath = 0;
        pathFound = false;
        List<string> possiblePaths = new List<string>();
        possiblePaths.Add(startPos);
        for (int i = 0; i < 30; i++)
        {
            HandlePaths(rankToFind, possiblePaths);
        }
    }

    private void HandlePaths(int rankToFind, List<string> possiblePaths)
    {
        // Walking backwards means RemoveAt and the paths appended at the end leave indexes below i
        // untouched, so only paths present on entry are expanded in this call.
        for (int i = possiblePaths.Count - 1; i >= 0; i--)
        {
            string path = possiblePaths[i];
            possiblePaths.RemoveAt(i);
            FindNextSquare(rankToFind, possiblePaths, path);
        }
    }

    private void FindNextSquare(int rankToFind, List<string> possiblePaths, string path)
    {
        // The head square of the path is the one reached last; its four neighbours are tried next.
        int currentX = int.Parse(path.Substring(0, 1));
        int currentY = int.Parse(path.Substring(1, 1));
        HandleNextSquare(rankToFind, possiblePaths, path, currentX + 1, currentY);
        HandleNextSquare(rankToFind, possiblePaths, path, currentX, currentY + 1);
        HandleNextSquare(rankToFind, possiblePaths, path, currentX - 1, currentY);
        HandleNextSquare(rankToFind, possiblePaths, path, currentX, currentY - 1);
    }

    private void HandleNextSquare(int rankToFind, List<string> possiblePaths, string path, int x, int y)
    {
        // Off board squares stay unmarked: their key would name a square of the next or previous
        // row.
        if (x >= 10 || x < 0 || y >= 10 || y < 0)
        {
            return;
        }
        int square = x + 10 * y;
        if (squareVisited.ContainsKey(square))
        {
            return;
        }
        // The square is marked before the checks, so a square rejected as unsafe is not retried by
        // a longer path within the same search.
        squareVisited.Add(square, true);
         if (!StrategoBoard.isAccessibleField(x, y))
         {
             return;
         }
        // Reset for each square so the digit reflects only this square's neighbours, all four of
        // which must pass IsSafeSquare.
        threatFoundForMiner = 0;
        if (!IsSafeSquare(rankToFind, x + 1, y))
        {
            return;
        }
        if (!IsSafeSquare(rankToFind, x, y + 1))
        {
            return;
        }
        if (!IsSafeSquare(rankToFind, x - 1, y))
        {
            return;
        }
        if (!IsSafeSquare(rankToFind, x, y - 1))
        {
            return;
        }
        AIPiece piece = board.getPiece(x, y);
        if (piece == null)
        {
            string newPath = ConstructNewPath(path, x, y, threatFoundForMiner, 0);
            possiblePaths.Add(newPath);
        }
        else if (piece.Color == color)
        {
            if (piece.Rank == rankToFind)
            {
                // path does not yet include the found piece, so its head square is where the piece
                // should move.
                int startx2 = int.Parse(path.Substring(0, 1));
                int starty2 = int.Parse(path.Substring(1, 1));

                if (rankToFind == 3)
                {
                    // Only the first rank 3 find sets minerPath (with the miner's own square at
                    // its head, friend digit 1) and clears goodMoves; each later miner reached
                    // still gets its own first step.
                    if (minerPath == string.Empty)
                    {
                        minerPath = ConstructNewPath(path, x, y, threatFoundForMiner, 1);
                        goodMoves.Clear();
                    }
                    if (!goodMoves.ContainsKey(piece.getPieceId()))
                    {
                                goodMoves.Add(piece.getPieceId(), startx2 + 10 * starty2);
                    }
                    FindFriendThatShouldMoveAside(rankToFind, path);
                }
                else if (pathFound)
                {
                    // A later find is farther; the first, shortest path stays.
                    return;
                }
                else
                {
                    nonMinerPath = path;
                }
                // Set for rank 3 finds too, after every find.
                pathFoundForPieceId = piece.getPieceId();
                pathFound = true;
            }
            else if (piece.Rank != 11)
            {
                // Own pieces other than rank 11 do not block the search; they are passed with
                // friend digit 1 and later marked to step aside.
                friendCountFindOnPath++;
                if (rankToFind == 3)
                {
                    string newPath = ConstructNewPath(path, x, y, threatFoundForMiner, 1);
                    possiblePaths.Add(newPath);
                }
                else
                {
                    string newPath = ConstructNewPath(path, x, y, threatFoundForMiner, 1);
                    possiblePaths.Add(newPath);
                }
            }
        }
        else
        {
            if (rankToFind == 3)
            {
                // A rank 3 search may enter an enemy square that is likely, above .35, to be rank
                // 11, 2 or 1.
                if (piece.getProb(11) > MIN_PROB_WIN || piece.getProb(2) > MIN_PROB_WIN || piece.getProb(1) > MIN_PROB_WIN)
                {
                    string newPath = ConstructNewPath(path, x, y, threatFoundForMiner, 0);
                    possiblePaths.Add(newPath);
                }
            }
            else if (piece.getProb(11) < .1f && IsSafeSquare(rankToFind, x, y))
            {
                // Other ranks enter an enemy square only when its rank 11 chance is below .1 and
                // the square itself passes IsSafeSquare.
                string newPath = ConstructNewPath(path, x, y, threatFoundForMiner, 0);
                possiblePaths.Add(newPath);
            }
        }
    }

    private void FindFriendThatShouldMoveAside(int rankToFind, string path)
    {
        // Friend digits sit at 3, 7, 11 and so on; the square's x and y are 3 and 2 characters
        // before each one.
        for (int p = 3; p < path.Length; p += 4)
        {
            if (path.Substring(p, 1) == "1")
            {
                int startx = int.Parse(path.Substring(p - 3, 1));
                int starty = int.Parse(path.Substring(p - 2, 1));
                AIPiece piece = board.getPiece(startx, starty);
                if (piece != null && piece.Color == color)
                {
                    if (rankToFind == 3 && piece.Rank == 3)
                    {
                        continue;
                    }
                    if (!goodMoves.ContainsKey(piece.getPieceId()))
                    {
                        Debug.Log("FindFriendThatShouldMoveAside x= " + startx + " y= " + starty);
                        // The -1 mark asks getMoveValue to reward any move by this piece; the
                        // ContainsKey guard keeps an existing target square from being
                        // overwritten.
                        goodMoves.Add(piece.getPieceId(), -1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans every square and keeps the likeliest candidate as the pair at index 0 and 1.
    /// </summary>
    public void FindPossibleFlag()
    {
        possibleFlagCoordinates = new List<int>();
        double maxProb = 0;
        for (int y = 0; y < 10; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                // Rows are scanned in order and the comparison is strict, so on equal chances the
                // first square found is kept. The list stays empty when no opponent piece passes
                // MIN_PROB_FLAG.
                AIPiece piece = board.getPiece(x, y);
                if (piece != null 
                    && piece.getProb(StrategoBoard.FLAG) > maxProb
                    && piece.getProb(StrategoBoard.FLAG) > MIN_PROB_FLAG 
                    && piece.Color == opponentColor)
                {
                    maxProb = piece.getProb(StrategoBoard.FLAG);
                    possibleFlagCoordinates.Clear();
                    possibleFlagCoordinates.Add(x);
                    possibleFlagCoordinates.Add(y);
                }
            }
        }
    }

    private bool IsSafeSquare(int rankToFind, int x, int y)
    {
        AIPiece piece = board.getPiece(x, y);
        if (piece == null)
        {
            return true;
        }
        if (piece.Color == color)
        {
            return true;
        }
        // Empty squares and own pieces never threaten. Enemy ranks count only when their chance
        // exceeds MIN_PROB_WIN.
        if (rankToFind == 3)
        {
            // For rank 3, a likely rank above maxRankThatCanBeBeaten makes the square unsafe; a
            // lower one marks a threat and may raise minRankNeeded. Starting from 3, a likely 5
            // raises it to 6.
            for (int r = 3; r <= 10; r++)
            {
                if (piece.getProb(r) > MIN_PROB_WIN)
                {
                    if (r > maxRankThatCanBeBeaten)
                    {
                        return false;
                    }
                    threatFoundForMiner = 1;
                    if (r > minRankNeeded)
                    {
                        minRankNeeded = r+1;
                    }
                }
            }
        }
        else
        {
            // For other ranks, any likely rank equal to or above the searching rank makes the
            // square unsafe.
            for (int r = rankToFind; r <= 10; r++)
            {
                if (piece.getProb(r) > MIN_PROB_WIN)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private string ConstructNewPath(string path, int x, int y, int threat, int friend)
    {
        // The new square is prepended, so a path string grows from its far end toward the
        // searching piece.
        return x + string.Empty + y + string.Empty + threat + string.Empty + friend + string.Empty + path;
    }

    public override bool Active
    {
        get
        {
            return true;
        }
    }

    public override void recalc()
    {
    }

    protected internal override void doBeforeMove(Move m)
    {
    }

    protected internal override double getMoveValue(Move m)
    {
        // The piece is looked up on the move's destination square, and anything not in goodMoves
        // scores 0.
        AIPiece piece = board.getPiece(m.toX(), m.toY());
        if (piece == null)
        {
            return 0;
        }
        if (goodMoves.ContainsKey(piece.getPieceId()))
        {
            // A -1 mark scores 11 - rank, so weaker pieces score higher (rank 4 gives 7, rank 10
            // gives 1); rank 3 gets 2.
            if (goodMoves[piece.getPieceId()] == -1)
            {
                if (piece.Rank != 3)
                {
                    return 11 - piece.Rank;
                }
                return 2;
            }
            // A move onto the planned step square scores 12, above any move-aside score.
            if (goodMoves[piece.getPieceId()] == m.toX() + 10 * m.toY())
            {
                return 12;
            }
        }
        return 0;
    }
}
