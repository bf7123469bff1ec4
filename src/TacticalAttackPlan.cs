/*
 * Scores how strongly a candidate move guards one of our pieces against attack. recalc locates the
 * piece and builds an Enemy for every piece that isEnemy scores as a danger. doBeforeMove stores
 * the move and calls doMove on each Enemy; getMoveValue then takes the worst danger from
 * dangerFromEnemy and calls undoMove on each Enemy, so the two must be called in that order. A
 * danger adds half the enemy's value to the protection our neighbouring pieces give, then divides
 * the sum by the steps the enemy needs to reach us, and is zero or negative.
 */
using System;
using System.Collections.Generic;

public class TacticalAttackPlan : Plan
{
    private AIStrategoBoard board;
    private AIPiece piece;
    private PieceValues piecevalues;
    /// <summary>
    /// Both stay -1 when the piece is not on the board; Active tests this before reading enemies,
    /// which recalc does not build in that case.
    /// </summary>
    private int xPos;
    private int yPos;
    private List<Enemy> enemies;
    /// <summary>
    /// Set by doBeforeMove and read throughout dangerFromEnemy, so a move must be passed in before
    /// scoring.
    /// </summary>
    private Move move;
    private List<Move> history;


    public TacticalAttackPlan(AIStrategoBoard b, AIPiece p)
    {
        board = b;
        piece = p;
        history = b.MainBoard.History;
        // Position and enemy list are built at once, so Active can be read straight after
        // construction.
        recalc();
    }

    public override bool Active
    {
        get
        {
            if (xPos < 0 || yPos < 0)
            {
                return false;
            }
            if (enemies.Count == 0)
            {
                return false;
            }
            // A piece that is unknown and has never moved gets no tactical defence.
            if (!piece.Known && !piece.hasMoved())
            {
                return false;
            }
            if (piece.Known)
            {
                if (piece.Rank == StrategoBoard.FLAG || piece.Rank == StrategoBoard.BOMB)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /* "Threat value" by enemy e to this piece. */

    private double dangerFromEnemy(Enemy e)
    {
        // The result is 0 or negative, more negative for a bigger threat; an emptied or
        // own-coloured square, for example after a capture, poses none.
        if (board.getPiece(e.X, e.Y) == null
            || board.getPiece(e.X, e.Y).Color == piece.Color)
        {
            return 0;
        }
        if (piece.getRank(0.9) == -1 && e.hasUnknownEnemies())
        {
            return 0;
        }
        // dir is the step our piece takes; a zero y component means a sideways move.
        int[] dir = new int[2];
        dir[0] = move.toX() - move.fromX();
        dir[1] = move.toY() - move.fromY();

        int xMove, yMove;
        double okie = 1;
        // Bluff threat.
        if (dir[1] == 0 && e.X == xPos)
        {
            // The square just left is tested: if another of our pieces could fill it and the
            // reversed move fails canWin2SquareRule, the threat counts half. It counts not at all
            // when this move reverses the move before last.
            xMove = move.fromX();
            yMove = yPos;
            if (board.accessibleFieldForColor(xMove, yMove, piece.Color, move))
            { // can be replaced by other piece.
                if (!board.canWin2SquareRule(move, new Move(xPos, yPos, xMove, yMove, (move.Color == 2) ? 1 : 2, move.PieceId, true)))
                { // 2-square rule problems.
                    if (history.Count > 1 && move.isReverse(history[history.Count - 2]))
                    {
                        return 0;
                    }
                    okie = 0.5;
                }
            }
        }
        if (dir[0] == 0 && e.Y == yPos)
        {
            yMove = move.fromY();
            xMove = xPos;
            if (board.accessibleFieldForColor(xMove, yMove, piece.Color, move))
            { // can be replaced by other piece.
                if (!board.canWin2SquareRule(move, new Move(xPos, yPos, xMove, yMove, (move.Color == 2) ? 1 : 2, move.PieceId, true)))
                { // 2-square rule problems.
                    if (history.Count > 1 && move.isReverse(history[history.Count - 2]))
                    {
                        return 0;
                    }
                    okie = 0.5;
                }
            }
        }

        // With e.Value -40 and squareProtection 5, prot is -15.
        double prot = e.Value / 2 + squareProtection(xPos, yPos, e);

        // An adjacent enemy scales by 0.9: prot -15 gives -13.5, halved by okie to -6.75. Positive
        // prot, when protection outweighs the enemy, yields 0.
        if (StrategoBoard.nextTo(e.X, e.Y, xPos, yPos))
        {
            return okie * Math.Min(0.9 * prot, 0);
        }

        // Unmoved enemies count only when adjacent, handled above.
        if (e.hasMoved())
        {
            int steps = 1;
            // Aanval recht op ons.
            if (e.X == xPos || e.Y == yPos)
            {
                // The line between enemy and piece must be passable before a straight attack
                // counts.
                if (checkFields(xPos, e.X, yPos, e.Y, e))
                { // check op ruimte om aan te vallen
                    // One difference is 0 on a shared row or column, so steps is the distance
                    // along it; prot -15 at 3 steps gives -5.
                    steps = Math.Max(Math.Abs(e.X - xPos), Math.Abs(e.Y - yPos));
                    if (steps == 0)
                    {
                        return 0;
                    }
                    // An enemy in our column only threatens when we cannot sidestep horizontally,
                    // unless it is flagged Bluff; the row case below mirrors this with vertical
                    // trapping.
                    if (e.X == xPos && !board.horizontallyTrapped(xPos, yPos, piece, move) && !e.Bluff)
                    {
                        return 0;
                    }
                    if (e.Y == yPos && !board.verticallyTrapped(xPos, yPos, piece, move) && !e.Bluff)
                    {
                        return 0;
                    }

                    return okie * Math.Min(prot / steps, 0);
                }
                return 0;
            }
            else
            {
                // Off-line enemies: one column or row off, the enemy can step onto our line and
                // then run straight at us.
                int dx = Math.Abs(e.X - xPos);
                int dy = Math.Abs(e.Y - yPos);
                if (dx == 1)
                {
                    if (board.horizontallyTrapped(xPos, yPos, piece, move) || e.Bluff)
                    {
                        // The square toward the enemy's column must be closed to us, and the enemy
                        // must be able to reach the square in our column on its row.
                        if (!board.accessibleFieldForColor(e.X, yPos, piece.Color, move) && enemyAccessibleField(xPos, e.Y, e))
                        {
                            // Unlike the straight case, okie does not scale these results.
                            steps = 1 + Math.Abs(yPos - e.Y);
                            double ere = Math.Min(prot / steps, 0);
                            if (checkFields(xPos, xPos, e.Y, yPos, e))
                            {
                                return ere;
                            }
                        }
                    }
                }
                if (dy == 1)
                {
                    if (board.verticallyTrapped(xPos, yPos, piece, move) || e.Bluff)
                    {
                        if (!board.accessibleFieldForColor(xPos, e.Y, piece.Color, move) && enemyAccessibleField(e.X, yPos, e))
                        {
                            steps = 1 + Math.Abs(xPos - e.X);
                            double ere = Math.Min(prot / steps, 0);
                            if (checkFields(e.X, xPos, yPos, yPos, e))
                            {
                                return ere;
                            }
                        }
                    }
                }

                // Aanval vanuit een oneindig breed gebied...
                int[][] dir2 = StrategoBoard.MoveDirections;
                // A piece with two or more open neighbours can escape the wider approach, so only
                // a nearly boxed-in piece is scored further.
                int count = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (board.accessibleFieldForColor(xPos + dir2[i][0], yPos + dir2[i][1], piece.Color, move))
                    {
                        count++;
                    }
                }
                if (count > 1)
                {
                    return 0;
                }

                int xHelp, yHelp, xEnd, yEnd;
                if (dx == 2)
                {
                    // For piece (4,4) and enemy (6,1), the help square is (5,1), the end square
                    // (5,4), and steps are 2 + 3 = 5.
                    xHelp = (e.X + xPos) / 2;
                    xEnd = xHelp;
                    yHelp = e.Y;
                    yEnd = yPos;
                    steps = 2 + Math.Abs(yHelp - yEnd);

                    if (board.accessibleFieldForColor(xEnd, yEnd, piece.Color, move) && enemyAccessibleField(xHelp, yHelp, e) && squareProtection(xEnd, yEnd, e) <= 0.001 && checkFields(xHelp, xEnd, yHelp, yEnd, e))
                    {
                        return Math.Min(prot / steps, 0);
                    }
                }
                // The dy == 2 case swaps the axes; when dx == 2 already returned, it is not
                // reached.
                if (dy == 2)
                {
                    yHelp = (e.Y + yPos) / 2;
                    yEnd = yHelp;
                    xHelp = e.X;
                    xEnd = xPos;
                    steps = 2 + Math.Abs(xHelp - xEnd);
                    {
                        if (board.accessibleFieldForColor(xEnd, yEnd, piece.Color, move) && enemyAccessibleField(xHelp, yHelp, e) && squareProtection(xEnd, yEnd, e) <= 0.001 && checkFields(xHelp, xEnd, yHelp, yEnd, e))
                        {
                            return Math.Min(prot / steps, 0);
                        }
                    }
                }
                return 0;
            }
        }
        return 0;
    }

    // Might this stop a legitimate 'bodyblock-bodydefence'?
    private bool enemyAccessibleField(int x, int y, Enemy e)
    {
        // Lakes and squares covered by squareProtection are closed. An empty square is open, any
        // enemy piece blocks it, and our own moved piece counts as open.
        if (!StrategoBoard.isAccessibleField(x, y))
        {
            return false;
        }
        if (squareProtection(x, y, e) > 0)
        {
            return false;
        }
        if (board.getPiece(x, y) == null)
        {
            return true;
        }
        if (board.getPiece(x, y).Color != piece.Color)
        {
            return false;
        }
        // An own unmoved piece blocks unless its square is the destination of the move under test.
        if (!board.getPiece(x, y).hasMoved())
        { // perhaps will soon move to here.
            if (y != move.toY() || x != move.toX())
            {
                return false;
            }
        }
        return true;
    }

    private bool checkFields(int xStart, int xEnd, int yStart, int yEnd, Enemy e)
    {
        // Each axis is narrowed to the squares strictly between start and end, swapped if
        // reversed. For example, x 2 to 5 and y 7 to 7 checks x 3 to 4 on row 7. Adjacent ends
        // such as 2 and 3 leave nothing to check, giving true.
        int count = 0;
        if (xStart > xEnd)
        {
            int xx = xStart;
            xStart = xEnd + 1;
            xEnd = xx - 1;
        }
        else if (xStart < xEnd)
        {
            xStart++;
            xEnd--;
        }
        if (yStart > yEnd)
        {
            int yy = yStart;
            yStart = yEnd + 1;
            yEnd = yy - 1;
        }
        else if (yStart < yEnd)
        {
            yStart++;
            yEnd--;
        }

        // Any lake, likely bomb (above .7) or covered empty square in the range blocks the attack
        // line.
        for (int x = xStart; x <= xEnd; x++)
        {
            for (int y = yStart; y <= yEnd; y++)
            {
                if (!StrategoBoard.isAccessibleField(x, y))
                {
                    return false;
                }
                AIPiece piece = board.getPiece(x, y);
                if (piece != null)
                {
                    if (piece.getProb(StrategoBoard.BOMB) > 0.7)
                    {
                        return false;
                    }
                    // Enemy pieces and our unmoved pieces count as obstacles; at most one is
                    // tolerated.
                    if (piece.Color != this.piece.Color || !piece.hasMoved())
                    {
                        count++;
                    }
                }
                else
                {
                    if (squareProtection(x, y, e) > 0)
                    {
                        return false;
                    }
                }
            }
        }
        if (count > 1)
        {// more than one piece can be in the way of an attack from e.
            return false;
        }
        return true;
    }

    private double squareProtection(int x, int y, Enemy e)
    { // Actually threat by e!
        // Over the four neighbours holding our own pieces, takes the largest isFriend value for
        // any rank they may be, above .2 and not a bomb; with no such neighbour it stays 0.
        double max = 0;
        var dirs = StrategoBoard.MoveDirections;
        for (int i = 0; i < dirs.Length; i++)
        {
            int xx = x + dirs[i][0];
            int yy = y + dirs[i][1];
            AIPiece friendPiece = board.getPiece(xx, yy);
            if (friendPiece != null)
            {
                if (friendPiece.Color == piece.Color)
                {
                    for (int j = 0; j < 12; j++)
                    {
                        if (friendPiece.getProb(j) > 0.2 && j != StrategoBoard.BOMB)
                        {
                            double ii = isFriend(j, friendPiece.Known, e);
                            if (ii > max)
                            {
                                max = ii;
                            }
                        }
                    }
                }
            }
        }
        return max;
    }

    // What is the threat to an enemy with this rank? I mean the threat of 'fRank'.
    // Which enemies pieces threaten the friend piece?
    private double isFriend(int fRank, bool known, Enemy enemy)
    {
        // Returns 0 when either rank is unknown (negative) or the friend rank is a bomb.
        if (fRank < 0 || piece.Rank < 0)
        {
            return 0;
        }
        if (fRank == StrategoBoard.BOMB)
        {
            return 0;
        }
        double ret = 0;
        // Sums the enemy's chance of each rank 1 to 11, above .01, times our profit against it,
        // scaled by 100.
        for (int i = 1; i < 12; i++)
        { // No point if there is a chance that he is going to miss.
            if (enemy.getProb(i) > 0.01)
            {
                ret += enemy.getProb(i) * piecevalues.profit(fRank, i, known, true, true); // only move positions!!
            }
        }
        return 100 * ret;
    }

    // Hoe groot is het gevaar?
    private double isEnemy(AIPiece p, double prob)
    {
        // Empty squares, own pieces, unknown ranks and bombs never count as dangers.
        if (p == null)
        {
            return 0;
        }
        if (p.Color == piece.Color)
        {
            return 0;
        }
        if (p.Rank < 0 || p.Rank == StrategoBoard.BOMB)
        {
            return 0;
        }
        // When our piece is unknown or the enemy is known, the enemy's actual rank is scored
        // directly.
        if (!piece.Known || p.Known)
        {
            return isEnemy(p.Rank, p.Known);
        }
        // Nu zijn beide niet gekend door enemy.

        if (piecevalues.profit(piece.Rank, p.Rank, true, false, true) > 0.3)
        {
            return 0;
        }
        double ret = 0;
        for (int i = 2; i <= 10; i++)
        {
            if (p.getProb(i) > prob)
            {
                ret = Math.Min(ret, isEnemy(i, false));
            }
        }
        return ret;
    }

    // p = enemy [rank]. unkown by piece
    private double isEnemy(int rank, bool known)
    {
        // Rank 1 and bombs are never scored as dangers here.
        double nu = 0;
        double norm = 0;
        if (rank == StrategoBoard.BOMB || rank == 1)
        {
            return 0;
        }
        for (int i = 0; i < 12; i++)
        {
            // Any possible rank of ours, above .005, for which Move.winner returns 2 cancels the
            // danger at once. For example, chances .5 on rank 4 and .5 on rank 5 with profits 10
            // and 20 give nu = 0.7 * 15 = 10.5 and -10.5.
            if (piece.getProb(i) > 0.005 && Move.winner(rank, i) != 2)
            {
                double profitValue = piecevalues.profit(rank, i, known, piece.Known, false);

                nu += 0.7 * piece.getProb(i) * profitValue;
                norm += piece.getProb(i);
            }
            else
            {
                if (piece.getProb(i) > 0.005)
                {
                    return 0;
                }
            }
        }
        // When less than .6 of our piece's probability was counted, the estimate is dropped.
        if (norm < 0.6)
        {
            return 0;
        }
        return -nu / norm;
    }

    public override void recalc()
    {
        xPos = yPos = -1;
        int[] kk = board.getPiecePosition(piece);
        if (kk != null)
        {
            // getPiecePosition gives y at index 0 and x at index 1.
            xPos = kk[1];
            yPos = kk[0];
        }
        if (xPos < 0)
        {
            return;
        }
        // The list is rebuilt on each recalc, so Enemy objects are not carried between calls.
        enemies = new List<Enemy>();
        piecevalues = board.getPieceValuesForColor(piece.Color);
        int[] ranks = new int[12];
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                // Pieces scoring below 0 become Enemy entries, each given 100 times the score. The
                // last argument is whether scoring its actual rank comes out positive.
                if (isEnemy(board.getPiece(i, j), 0.05) < 0)
                {
                    AIPiece p = board.getPiece(i, j);
                    enemies.Add(new Enemy(100 * isEnemy(p, 0.05), i, j, true, p.Probs, p.Color, piece.Rank, piecevalues, isEnemy(p.Rank, p.Known) > 0));
                    // to record correctly the values when dangerous.
                }
                else
                {
                    if (board.getPiece(i, j) != null)
                    {
                        AIPiece p = board.getPiece(i, j);
                        if (p.Color == piece.Color)
                        {
                            if (p.Rank >= 0)
                            {
                                if (p.getProb(p.Rank) < 0.5)
                                {
                                    ranks[p.Rank]++;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Mark enemies as not having UnknownEnemies if none of our piece's possible ranks can win against one of their possible ranks.
        for (int k = 0; k < enemies.Count; k++)
        {
            // Each enemy starts as true and is cleared by any likely rank, above .02, for which
            // Move.winner never returns 2 against our possible non-bomb ranks, above .05.
            enemies[k].UnknownEnemies = true;
            for (int l = 0; l < 12; l++)
            {
                if (enemies[k].getProb(l) > 0.02)
                {
                    bool iOke = false;
                    for (int m = 0; m < 12; m++)
                    {
                        if (piece.getProb(m) > 0.05 && m != StrategoBoard.BOMB)
                        {
                            if (Move.winner(l, m) == 2)
                            {
                                iOke = true;
                            }
                        }
                    }
                    if (!iOke)
                    {
                        enemies[k].UnknownEnemies = false;
                    }
                }
            }
        }
    }

    protected internal override void doBeforeMove(Move m)
    {
        move = m;
        // A move between non-adjacent squares sets EarlyValue to 0 and leaves the enemies as they
        // are; otherwise each enemy applies the move.
        if (!StrategoBoard.nextTo(m.fromX(), m.fromY(), m.toX(), m.toY()))
        {
            EarlyValue = 0;
        }
        else
        {
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].doMove(m);
            }
        }
    }

    // To stop attacks!
    protected internal override double getMoveValue(Move m)
    {
        // max only moves down from 0, so it ends as the most negative danger over all enemies.
        double max = 0;
        for (int i = 0; i < enemies.Count; i++)
        {
            double d = dangerFromEnemy(enemies[i]);
            if (d < max)
            {
                max = d;
            }
        }

        // Undoing here restores each Enemy after doBeforeMove applied the move, ready for the next
        // candidate move.
        for (int j = 0; j < enemies.Count; j++)
        {
            enemies[j].undoMove(m);
        }

        if (max > 0)
        {
            max += 5;
        }

        // Negating turns the worst danger into a score of 0 or more; bigger threats give larger
        // values.
        return -max;
    }
}
