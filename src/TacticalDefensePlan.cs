/*
 * Scores candidate moves by the worst danger that pieces of the other colour pose to one tracked
 * piece. recalc finds the piece and builds the enemy list, giving each enemy a threat value from
 * isEnemy, getCautionFactor and profit. For each move, doBeforeMove must run before getMoveValue.
 * It records the move and may set EarlyValue. If the tracked piece is the one moving, it shifts
 * xPos and yPos to the destination and stores the chance of winning that square. getMoveValue then
 * takes the most negative dangerFromEnemy result over the enemies, moves the position back, and
 * scales the result by that win chance.
 */
using System;
using System.Collections.Generic;

public class TacticalDefensePlan : Plan
{
    private AIStrategoBoard board;
    private Graveyard graveyard;
    private AIPiece piece;
    private PieceValues piecevalues;

    /// <summary>
    /// Both are -1 when the piece is not on the board. Between doBeforeMove and getMoveValue they
    /// may hold the destination of the move being scored.
    /// </summary>
    private int xPos;
    private int yPos;

    /// <summary>
    /// Rebuilt by each recalc call, holding only pieces for which isEnemy returned a negative
    /// value.
    /// </summary>
    private List<Enemy> enemies;

    private AIPiece fromField;
    private AIPiece toField;
    /// <summary>
    /// Set by doBeforeMove when the tracked piece is the mover; getMoveValue uses it to skip the
    /// attacked enemy and to put xPos and yPos back.
    /// </summary>
    private bool thispiecemoved;
    private double piece_winchance;

    private Move move;
    /// <summary>
    /// Set from the enemy on the destination square, if any, and added to the move value unscaled.
    /// </summary>
    private double attack_penalty;

    /// <summary>
    /// Discounts dangers that need at least one step before the attack lands.
    /// </summary>
    private double distance_weight = 0.8;

    public TacticalDefensePlan(AIStrategoBoard b, AIPiece p)
    {
        board = b;
        graveyard = b.MainBoard.Graveyard;
        piece = p;
        recalc();
    }

    /// <summary>
    /// Off the board, no enemies, or a piece that is both unknown and unmoved all mean the plan
    /// does nothing.
    /// </summary>
    public override bool Active
    {
        get
        {
            if(xPos < 0 || yPos < 0)
            {
                return false;
            }
            if(enemies.Count == 0)
            {
                return false;
            }
            if(!piece.Known && !piece.hasMoved())
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// True for an unbeatable piece standing in rows 2 to 7 and outside columns 2, 3, 6 and 7.
    /// horizontallyTrapped then always reports a trap for it.
    /// </summary>
    public virtual bool LaneDefender
    {
        get
        {
            if(piecevalues.isUnbeatable(piece.Rank, piece.Color) && yPos >= 2 && yPos < 8 && xPos != 2 && xPos != 3 && xPos != 6 && xPos != 7)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns a value of zero or below for how strongly enemy e threatens the piece at (xPos,
    /// yPos). It checks, in this order: adjacency, a straight line with clear squares, a
    /// diagonal-like offset where one side is trapped, and an offset of two through a middle
    /// square. An enemy that has not moved can only score through adjacency.
    /// </summary>
    private double dangerFromEnemy(Enemy e)
    {
        // The square may have been emptied or taken by the tracked colour since recalc, so the
        // enemy is read from the board again.
        if(board.getPiece(e.X, e.Y) == null || board.getPiece(e.X, e.Y).Color == piece.Color)
        {
            return 0;
        }
        // squareProtection is never negative, so friendly guards around the piece pull a negative
        // threat towards zero.
        double d = e.Value + squareProtection(xPos, yPos, e);
        if(StrategoBoard.nextTo(e.X, e.Y, xPos, yPos))
        {
            // Adjacent enemies count at 90 percent of d; a d that guards have made positive is
            // clamped to 0.
            double some_val = Math.Min(0.9 * d, 0);
            return some_val;
        }
        if(e.hasMoved()) //check attack from e
        {
            // An enemy flagged by recalc as facing a likely winning defender is ignored while the
            // piece's own rank is less than 50 percent certain.
            if(piece.getProb(piece.Rank) < 0.5 && e.hasUnknownEnemies())
            {
                return 0;
            }
            int dist = 1;
            if(e.X == xPos || e.Y == yPos)
            {
                // checkFields checks only the squares strictly between the two pieces, so a gap of
                // one square always passes.
                if(checkFields(xPos, e.X, yPos, e.Y, e))
                {
                    // This is the straight-line step count. For example, an enemy at (4,1) and the
                    // piece at (4,5) give dist 4.
                    dist = Math.Max(Math.Abs(e.X - xPos), Math.Abs(e.Y - yPos));
                    if(dist > 0 && e.X == xPos && !horizontallyTrapped())
                    {
                        return 0;
                    }
                    else if(dist > 0 && e.Y == yPos && !board.verticallyTrapped(xPos, yPos, piece, move))
                    {
                        return 0;
                    }
                    // For example, with d = -30 and dist = 3 the danger is 0.8 * -10 = -8.
                    return distance_weight * Math.Min(d / dist, 0); //i can be attacked on next move by e
                }
                return 0;
            }
            int offsetXabs = Math.Abs(e.X - xPos), offsetYabs = Math.Abs(e.Y - yPos);
            // One column apart: the piece is trapped in its lane, and it either cannot step to
            // (e.X, yPos) or loses the two-square check. The enemy can then come down its column
            // and strike from (xPos, e.Y).
            if(offsetXabs == 1 && horizontallyTrapped())
            {
                // The two Move objects model the piece stepping beside the enemy and the enemy
                // stepping back in reply. The reply's colour is the one of 1 and 2 that is not
                // move.Color.
                if(!board.accessibleFieldForColor(e.X, yPos, piece.Color, move)
                || !board.canWin2SquareRule(new Move(xPos, yPos, e.X, yPos, move.Color, move.PieceId, true),
                new Move(e.X, e.Y, xPos, e.Y, move.Color == 2 ? 1 : 2, move.PieceId, true), move))
                {
                    if(enemyAccessibleField(xPos, e.Y, e))
                    {
                        dist = 1 + Math.Abs(yPos - e.Y);
                        double danger = distance_weight * Math.Min(d / dist, 0);
                        if(checkFields(xPos, xPos, e.Y, yPos, e))
                        {
                            return danger;
                        }
                    }
                }
            }
            // This mirrors the case above with the axes swapped: one row apart, vertically
            // trapped, and the attack arrives along the row from (e.X, yPos).
            if(offsetYabs == 1 && board.verticallyTrapped(xPos, yPos, piece, move))
            {
                if(!board.accessibleFieldForColor(xPos, e.Y, piece.Color, move)
                || !board.canWin2SquareRule(new Move(xPos, yPos, xPos, e.Y, move.Color, move.PieceId, true),
                 new Move(e.X, e.Y, e.X, yPos, move.Color == 2 ? 1 : 2, move.PieceId, true), move))
                {
                    if(enemyAccessibleField(e.X, yPos, e))
                    {
                        dist = 1 + Math.Abs(xPos - e.X);
                        double danger = distance_weight * Math.Min(d / dist, 0);
                        if(checkFields(e.X, xPos, yPos, yPos, e))
                        {
                            return danger;
                        }
                    }
                }
            }
            int[][] moveDirs = StrategoBoard.MoveDirections;
            int accFieldsAround = 0;
            int i;
            for(i = 0; i < 4; i++)
            {
                if(board.accessibleFieldForColor(xPos + moveDirs[i][0], yPos + moveDirs[i][1], piece.Color, move))
                {
                    accFieldsAround++;
                }
            }
            // With two or more open neighbouring squares the piece is taken to have an escape, so
            // neither of the two-square cases below applies.
            if(accFieldsAround > 1)
            {
                return 0;
            }
            if(offsetXabs == 2)
            {
                // The two x values differ by exactly 2, so the integer average is the square
                // between them. For example, e.X = 5 and xPos = 3 give 4. With e.Y = 3 and yPos =
                // 6, dist = 2 + 3 = 5.
                int midFieldX = (e.X + xPos) / 2;
                int boardX = midFieldX, boardY = e.Y;
                int underAtackPosX = boardX, underAtackPosY = yPos;
                dist = 2 + Math.Abs(boardY - underAtackPosY);
                // The middle square must be free for the enemy, the square next to the piece must
                // be open to the piece and unguarded, and the path between them must be clear.
                if(board.accessibleFieldForColor(underAtackPosX, underAtackPosY, piece.Color, move)
                && enemyAccessibleField(midFieldX, boardY, e) && squareProtection(underAtackPosX, underAtackPosY, e) <= 0.001
                && checkFields(midFieldX, underAtackPosX, boardY, underAtackPosY, e))
                {
                    return distance_weight * Math.Min(d / dist, 0);
                }
            }
            // This is the vertical counterpart of the two-column case, using the middle row
            // between the pieces.
            if(offsetYabs == 2)
            {
                int midFieldY = (e.Y + yPos) / 2;
                int boardY = midFieldY, boardX = e.X;
                int underAtackPosX = xPos, underAtackPosY = boardY;
                dist = 2 + Math.Abs(boardX - underAtackPosX);
                if(board.accessibleFieldForColor(underAtackPosX, underAtackPosY, piece.Color, move)
                && enemyAccessibleField(boardX, midFieldY, e) && squareProtection(underAtackPosX, underAtackPosY, e) <= 0.001
                && checkFields(boardX, underAtackPosX, midFieldY, underAtackPosY, e))
                {
                    return distance_weight * Math.Min(d / dist, 0);
                }
            }
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Is the current piece trapped in a horizontal lane, where the enemy can penetrate? </summary>
    /// <returns> true iff critical horizontal trap </returns>
    private bool horizontallyTrapped()
    {
        if(LaneDefender) //special treatment for flag protecting bombs
        {
            return true;
        }
        // Otherwise the board decides from the piece, its square and the move being scored.
        return board.horizontallyTrapped(xPos, yPos, piece, move);
    }

    /// <summary>
    /// Is the given field a field that an enemy can access on the attack trajectory. </summary>
    /// <param name="x"> x-coordinate of desired field </param>
    /// <param name="y"> y-coordinate of desired field </param>
    /// <param name="e"> the enemy </param>
    /// <returns> true iff the field can be accessed by the enemy </returns>
    private bool enemyAccessibleField(int x, int y, Enemy e)
    {
        if(!StrategoBoard.isAccessibleField(x, y))
        {
            return false;
        }
        if(squareProtection(x, y, e) > 0)
        {
            return false;
        }
        if(board.getPiece(x, y) == null)
        {
            return true;
        }
        if(board.getPiece(x, y).Color != piece.Color)
        {
            return false;
        }
        // An own piece that has not moved blocks the path, unless it is the piece arriving on that
        // square in the move being scored.
        if(!board.getPiece(x, y).hasMoved())
        {
            if(!(y == move.toY() && x == move.toX()))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Check if the target field can be accessed by a prior attack on (attackX, attackY) by the enemy </summary>
    /// <param name="xStart"> start x value </param>
    /// <param name="xEnd"> end x value </param>
    /// <param name="yStart"> start y value </param>
    /// <param name="yEnd"> end y value </param>
    /// <param name="e"> the enemy </param>
    /// <returns> true iff no fields are blocked or occupied by this.color </returns>
    private bool checkFields(int xStart, int xEnd, int yStart, int yEnd, Enemy e)
    {
        int nHasMoved = 0;
        // Each axis range becomes the squares strictly between its two ends, and an axis whose
        // ends are equal keeps that single value. For example, 2 to 5 and 5 to 2 both scan 3..4,
        // while 3 to 4 scans nothing and passes.
        if(xStart > xEnd)
        {
            int btemp = xStart;
            xStart = xEnd + 1;
            xEnd = btemp - 1;
        }
        else if(xStart < xEnd)
        {
            xStart = xStart + 1;
            xEnd = xEnd - 1;
        }
        if(yStart > yEnd)
        {
            int temp = yStart;
            yStart = yEnd + 1;
            yEnd = temp - 1;
        }
        else if(yStart < yEnd)
        {
            yStart = yStart + 1;
            yEnd = yEnd - 1;
        }
        for(int i = xStart; i <= xEnd; ++i)
        {
            for(int j = yStart; j <= yEnd; j++)
            {
                if(!StrategoBoard.isAccessibleField(i, j))
                {
                    return false;
                }
                AIPiece ap = board.getPiece(i, j);
                if(ap != null)
                {
                    // A piece with more than 70 percent probability of rank 11 blocks the path.
                    if(ap.getProb(11) > 0.7)
                    {
                        return false;
                    }
                    // Any piece other than an own piece that has moved counts toward the limit of
                    // one below.
                    if(!(ap.Color == piece.Color && ap.hasMoved()))
                    {
                        nHasMoved++;
                    }
                }
                else if(squareProtection(i, j, e) > 0)
                {
                    return false;
                }
            }
        }
        // Two or more such pieces between the squares make the path count as blocked.
        if(nHasMoved > 1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Takes the best isFriend value over each own-colour neighbour and each of its ranks above 15
    /// percent probability, then halves it. The result is zero or above.
    /// </summary>
    private double squareProtection(int x, int y, Enemy e)
    {
        double ret = 0;
        int[][] directions = StrategoBoard.MoveDirections;
        for(int i = 0; i < directions.Length; ++i)
        {
            int newX = x + directions[i][0];
            int newY = y + directions[i][1];
            AIPiece aip = board.getPiece(newX, newY);
            if(aip == null || aip.Color != piece.Color)
            {
                continue;
            }
            for(int j = 0; j < 12; ++j)
            {
                if(aip.getProb(j) <= 0.15 || j == 11)
                {
                    continue;
                }
                double x_val = isFriend(j, aip.Known, e); //enemy knows rank, i know rank.
                if(x_val > ret)
                {
                    ret = x_val;
                }
            }
        }
        return ret / 2.0;
    }

    /// <summary>
    /// Expected profit, times 100, of an own piece of rank fRank against the enemy's rank
    /// distribution. Enemy ranks at 1 percent or less are skipped.
    /// </summary>
    private double isFriend(int fRank, bool known, Enemy enemy)
    {
        if(fRank < 0 || piece.Rank < 0)
        {
            return 0;
        }
        if(fRank == 11)
        {
            return 0;
        }
        double ret = 0;
        for(int i = 1; i < 12; ++i)
        {
            if(enemy.getProb(i) <= 0.01)
            {
                continue;
            }
            ret += enemy.getProb(i) * piecevalues.profit(fRank, i, known, true, true);
        }
        return 100 * ret;
    }

    /// <summary>
    /// Sums the opponent's probability over every rank i for which Move.winner(mine.Rank, i)
    /// returns 1. An empty target counts as a certain win.
    /// </summary>
    private double winchance(AIPiece mine, AIPiece his)
    {
        if(his == null)
        {
            return 1;
        }
        double r_val = 0;
        for(int i = 0; i < 12; ++i)
        {
            int res = Move.winner(mine.Rank, i);
            if(res == 1)
            {
                r_val += his.getProb(i);
            }
        }
        return r_val;
    }

    /// <summary>
    /// Returns a negative threat value for an opposing piece p, or 0 when p should not count as an
    /// enemy of the tracked piece.
    /// </summary>
    private double isEnemy(AIPiece p)
    {
        if(p == null)
        {
            return 0;
        }
        if(p.Color == piece.Color)
        {
            return 0;
        }
        // piece is not known and has not much value or it is not known, that the enemy colour has very high pieces
        if(!piece.Known && piecevalues.getValue(piece.Rank, piece.Color) < 0.15)
        {
            // A weak, unknown tracked piece is only threatened by known pieces. Any rank it
            // plausibly holds above 5 percent that Move.winner ranks above p's rank cancels the
            // threat.
            if(!p.Known)
            { //pieces are not known, so no profit could be
                return 0;
            }
            for(int i = 1; i <= 10; ++i)
            {
                if(piece.getProb(i) > 0.05 && Move.winner(p.Rank, i) == 2)
                {
                    return 0; //my piece may be higher than the other -> wait (or play unknown defender)
                }
            }
        }
        if(p.Known && p.Rank == piece.Rank - 1 && Move.winner(piece.Rank, p.Rank) == 1)
        {
            return 0; //no traps on types where I have a clear profit!
        }
        if(p.Known && p.Rank >= 7 && Move.winner(p.Rank, piece.Rank) == 2)
        {
            return 0; //no need to fear - I am unbeatable with this force!
        }
        // A larger caution factor gives a smaller multiplier, which profit applies only to
        // outcomes with a negative value.
        double caution = 1.0 / getCautionFactor(piece, p);
        double pro = profit(p, piece, caution);
        if(pro < 0.03) //everything too small is not worth to be considered!
        {
            return 0;
        }
        // Values of 0.03 or more are shifted down by 0.02 and negated. For example, pro = 0.171
        // gives -0.151.
        return -(pro - 0.02); //ever: val > 0.02 (and multiplied by three) val > 0.06
    }

    /// <summary>
    /// Get the risk of an attack to my piece.
    /// </summary>
    /// <param name="p"> The attackers type. </param>
    /// <param name="p2"> my type </param>
    /// <param name="caution"> caution value - the smaller the greater the caution. </param>
    /// <returns> caution * risk </returns>
    private double profit(AIPiece p, AIPiece p2, double caution)
    {
        // Averages piecevalues.profit over the attacker's ranks 1 to 10 above 0.2 percent
        // probability, weighting each by its probability. Negative terms and their weights are
        // also multiplied by caution. For example, caution 0.05 with ranks at 0.5/-0.4 and 0.5/0.2
        // gives r_val = -0.01 + 0.1 = 0.09, sum = 0.525 and a result of about 0.171.
        double r_val = 0, sum = 0;
        for(int i = 1; i <= 10; ++i)
        {
            if(p.getProb(i) > 0.002)
            {
                double vali = piecevalues.profit(i, p2.Rank, p.Known, p2.Known, false);

                if(vali < 0.0) //negative: attacker has advantage!
                {
                    r_val += caution * p.getProb(i) * vali;
                    sum += caution * p.getProb(i);
                }
                else
                {
                    r_val += p.getProb(i) * vali;
                    sum += p.getProb(i);
                }
            }
        }
        // Probabilities for ranks 11 and 0 only widen the denominator and dilute the average.
        sum += p.getProb(11) + p.getProb(0);
        if(sum < 0.000001)
        {
            // With nothing to average the result is 0, which avoids dividing by zero.
            return 0;
        }
        return r_val / sum;
    }

    /// <summary>
    /// Caution values balance the risk of an attack.
    /// </summary>
    /// <param name="p"> the attacker </param>
    /// <param name="p2"> the attacked piece </param>
    /// <returns> the caution value </returns>
    private double getCautionFactor(AIPiece p, AIPiece p2)
    {
        double gamestate = graveyard.getGameState(piece.Color); //higher value = more attacks in opponent
        bool unbeatable = piecevalues.isUnbeatable(p.Rank, p.Color);
        // Later checks overwrite earlier ones. For example, an unbeatable p facing an unmoved p2
        // ends at 40 whatever its value.
        double cf = 20;
        if(piecevalues.getValue(p.Rank, true) <= 0.1)
        {
            cf = 0.2;
        }
        if(piecevalues.getValue(p.Rank, true) <= 0.4 && p.Rank < 7)
        {
            cf = 1;
        }
        if(p.Rank == 3 && !p2.hasMoved())
        {
            cf = 3;
        }
        if(unbeatable && !p2.hasMoved())
        {
            cf = 40;
        }
        // The divide-by-two branch is reached only when the first test fails. With gamestate below
        // 0.5, that happens only when p is unbeatable or p2 has moved.
        if((gamestate < 0.7 || gamestate > 1.2) && (!unbeatable && !p2.hasMoved()))
        {
            cf = cf / 3.0;
        } //or opponent attacks me often
        else if(gamestate < 0.5)
        {
            cf = cf / 2.0; //opponent attacks me often
        }
        // For example, a base of 20 with gamestate 1.0, a moved p2 and an unknown unbeatable piece
        // on p2's side gives 60.
        if(p2.hasMoved() && piecevalues.hasUnknownUnbeatable(p2.Color))
        {
            cf = cf * 3; //sonst wird der unbekannte unbeatable immer gesucht, anstatt auf den irrtum des gegners zu hoffen.
        }
        return cf;
    }

    public override void recalc()
    {
        xPos = yPos = -1;
        int[] xy = board.getPiecePosition(piece);
        if(xy != null)
        {
            // The position array is read as [y, x].
            xPos = xy[1];
            yPos = xy[0];
        }
        if(xPos < 0)
        {
            return;
        }
        // A piece of rank -1 stops here with an empty list, so Active reports false.
        enemies = new List<Enemy>();
        if(piece.Rank == -1)
        {
            return;
        }
        piecevalues = board.getPieceValuesForColor(piece.Color);
        int[] num_pieces = new int[12];

        for(int i = 0; i < 10; ++i)
        {
            for(int j = 0; j < 10; ++j)
            {
                // isEnemy is evaluated again to produce the stored value. Moved enemies are
                // weighted by 100 and unmoved ones by 80.
                if(isEnemy(board.getPiece(i, j)) < 0)
                {
                    AIPiece p = board.getPiece(i, j);
                    if(p.hasMoved())
                    {
                        enemies.Add(new Enemy(100 * isEnemy(p), i, j, true, p.Probs, p.Color, piece.Rank, piecevalues));
                    }
                    else
                    {
                        enemies.Add(new Enemy(80 * isEnemy(p), i, j, false, p.Probs, p.Color, piece.Rank, piecevalues));
                    }
                }
                else if(board.getPiece(i, j) != null)
                {
                    AIPiece p = board.getPiece(i, j);
                    if(p.Color == piece.Color && p.Rank >= 0 && p.getProb(p.Rank) < 0.5)
                    {
                        num_pieces[p.Rank]++;
                    }
                }
            }
        }
        // UnknownEnemies stays true only if every rank the enemy may hold above 2 percent is
        // beaten, by Move.winner returning 2, by some rank above 5 percent that the tracked piece
        // may hold other than 11.
        for(int i = 0; i < enemies.Count; i++)
        {
            enemies[i].UnknownEnemies = true;
            for(int j = 0; j < 12; j++)
            {
                if(enemies[i].getProb(j) > 0.02)
                {
                    bool safer_to_attack = false;
                    for(int k = 0; k < 12; k++)
                    {
                        if(piece.getProb(k) > 0.05 && k != 11 && Move.winner(j, k) == 2)
                        {
                            safer_to_attack = true;
                        }
                    }
                    if(!safer_to_attack)
                    {
                        enemies[i].UnknownEnemies = false;
                    }
                }
            }
        }
    }

    protected internal override void doBeforeMove(Move m)
    {
        move = m;
        // A move by any other piece scores 0 for this plan.
        if(m.fromX() != xPos || m.fromY() != yPos)
        {
            EarlyValue = 0;
            return;
        }
        else if(m.fromX() == xPos && m.fromY() == yPos && piece.Rank == 1)
        {
            AIPiece p = board.getPiece(m.toX(), m.toY());
            // A rank-1 piece moving onto a rank-10 piece also scores 0 here.
            if(p != null && p.Rank == 10)
            {
                EarlyValue = 0;
                return;
            }
        }

        attack_penalty = 0;
        if(m.fromX() == xPos && m.fromY() == yPos)
        {
            bool vTrapped = board.verticallyTrapped(xPos, yPos, piece, move), hTrapped = horizontallyTrapped();
            for(int i = 0; i < enemies.Count; i++)
            {
                Enemy e = enemies[i];
                // Attacking an enemy adds 0.3 of that enemy's value as a penalty.
                if(e.X == m.toX() && e.Y == m.toY())
                {
                    attack_penalty = 0.3 * e.Value;
                }
                else
                {
                    // An unmoved piece that is trapped in its lane, with an enemy on the same line
                    // within two squares, gets 0.8 of that enemy's value and stops here.
                    if(!piece.hasMoved() && e.X == xPos && Math.Abs(e.Y - yPos) <= 2 && hTrapped)
                    {
                        EarlyValue = 0.8 * e.Value;
                        return;
                    }
                    else if(!piece.hasMoved() && e.Y == yPos && Math.Abs(e.X - xPos) <= 2 && vTrapped)
                    {
                        EarlyValue = 0.8 * e.Value;
                        return;
                    }
                }
            }
        }
        thispiecemoved = false;
        piece_winchance = 1;
        // xPos and yPos move to the destination so that dangerFromEnemy judges the square after
        // the move. The win chance uses the pieces still standing on the board.
        if(m.fromX() == xPos && m.fromY() == yPos)
        {
            xPos = m.toX();
            yPos = m.toY();
            fromField = board.getPiece(m.fromX(), m.fromY());
            toField = board.getPiece(m.toX(), m.toY());
            piece_winchance = winchance(fromField, toField);
            thispiecemoved = true;
        }
    }

    protected internal override double getMoveValue(Move m)
    {
        double val = 0;
        for(int i = 0; i < enemies.Count; i++)
        {
            // The enemy being attacked by this move is left out of the danger.
            if(!(thispiecemoved && enemies[i].X == m.toX() && enemies[i].Y == m.toY()))
            {
                double e = dangerFromEnemy(enemies[i]);
                if(e < val)
                {
                    val = e;
                }
            }
        }
        // This undoes the shift made in doBeforeMove, so the next move starts from the real
        // square.
        if(thispiecemoved)
        {
            xPos = m.fromX();
            yPos = m.fromY();
        }
        // val is zero or below. For example, val = -10 with a 0.6 win chance and no penalty gives
        // -6.
        return piece_winchance * val + attack_penalty;
    }
}
