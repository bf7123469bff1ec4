/*
 * Scores moves by how much they shrink the area a piece can reach before pieces of the other
 * colour, and by how much closer those pieces get. recalc records the piece's value, its enemies,
 * the starting reachable area and the sorted enemy distances. getMoveValue applies the move to
 * every enemy, measures area and distances again with breadth-first walks, and compares them with
 * the starting figures. It then undoes the move on the enemies. doBeforeMove stores the move,
 * which the accessibility checks consult during those walks.
 */
using System;
using System.Collections.Generic;

public class TrapPiecePlan : Plan
{

    private AIStrategoBoard board;
    private Graveyard graveyard;
    private AIPiece piece;
    private PieceValues piecevalues;

    private int xPos;
    private int yPos;

    /// <summary>
    /// This is the expected piece value over its rank probabilities, times 100, computed in recalc.
    /// Move scores scale with it.
    /// </summary>
    private double value;

    private List<Enemy> enemies;

    private Move move;

    /// <summary>
    /// These are the baselines from recalc. startDistances is sorted ascending so it lines up with
    /// the sorted distances in getMoveValue.
    /// </summary>
    private int startArea;
    private int[] startDistances;

    public TrapPiecePlan(AIStrategoBoard b, AIPiece p)
    {
        board = b;
        graveyard = b.MainBoard.Graveyard;
        piece = p;
        recalc();
    }

    public override bool Active
    {
        get
        {
            if(xPos < 0 || yPos < 0)
            {
                return false;
            }
            // At least two enemies are required, and getMoveValue relies on that when it reads
            // nowDist[1].
            if(enemies.Count < 2)
            {
                return false;
            }
            if(!piece.Known && !piece.hasMoved())
            {
                return false;
            }
            if(piece.Known)
            {
                if(piece.Rank == 2)
                {
                    return false;
                }
                if(piece.Rank == 11)
                {
                    return false;
                }
                if(piece.Rank == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Breadth-first step count from the piece to enemy e. The walk passes only through the start
    /// square and squares enemyAccessibleField accepts for e.
    /// </summary>
    private int enemyDistance(Enemy e)
    {
        int[][] positions = RectangularArrays.ReturnRectangularIntArray(10, 10);
        for(int i = 0; i < 10; i++)
        {
            for(int j = 0; j < 10; j++)
            {
                positions[i][j] = int.MaxValue;
            }
        }
        BoardTraversal t = new BoardTraversal();
        positions[xPos][yPos] = 0;
        t.addToPositionQueue(xPos, yPos);
        int[] next;
        while((next = t.NextPosition) != null)
        {
            int x = next[0], y = next[1];
            if(e.X == x && e.Y == y)
            {
                return positions[x][y];
            }
            // The walk always leaves its start square, where a piece stands.
            else if((x == xPos && y == yPos) || enemyAccessibleField(x, y, e))
            {
                List<int[]> neigh = t.getNeighbours(x, y, true);
                foreach(int[] n in neigh)
                {
                    positions[n[0]][n[1]] = positions[x][y] + 1;
                    t.addToPositionQueue(n[0], n[1]);
                }
            }
        }
        // 20 means no path was found.
        return 20;
    }

    private int reachableArea()
    {
        //	  minimal distance of enemies: init: max
        int[][] positions = RectangularArrays.ReturnRectangularIntArray(10, 10);
        // The third index picks the enemy, so each square holds one step count per enemy.
        int[][][] enemyDistance = RectangularArrays.ReturnRectangularIntArray3(10, 10, enemies.Count);
        for(int i = 0; i < 10; i++)
        {
            for(int j = 0; j < 10; j++)
            {
                positions[i][j] = int.MaxValue;
                for(int h = 0; h < enemies.Count; h++)
                {
                    enemyDistance[i][j][h] = int.MaxValue;
                }
            }
        }
        BoardTraversal t = new BoardTraversal();
        int[] next;
        // One walk per enemy fills its layer of step counts. The traversal is reset after each
        // walk so that queued or visited squares do not carry over.
        for(int h = 0; h < enemies.Count; h++)
        {
            Enemy e = enemies[h];
            enemyDistance[e.X][e.Y][h] = 0;
            t.addToPositionQueue(e.X, e.Y);
            while((next = t.NextPosition) != null)
            {
                int x = next[0], y = next[1];
                List<int[]> neigh = t.getNeighbours(x, y, true);
                foreach(int[] n in neigh)
                {
                    // The walk always leaves its start square, where a piece stands.
                    if((x == e.X && y == e.Y) || enemyAccessibleField(x, y, e))
                    {
                        enemyDistance[n[0]][n[1]][h] = enemyDistance[x][y][h] + 1;
                        t.addToPositionQueue(n[0], n[1]);
                    }
                }
            }
            t.reset();
        }

        int areaSize = 1; //init with 1 - startpos counted!
        positions[xPos][yPos] = 0;
        t.reset();
        t.addToPositionQueue(xPos, yPos);
        while((next = t.NextPosition) != null)
        {
            int x = next[0], y = next[1];
            int min = int.MaxValue;
            for(int h = 0; h < enemies.Count; h++)
            {
                min = Math.Min(enemyDistance[x][y][h], min); //save minimal distance
            }
            // A square counts only when the piece gets there in fewer steps than every enemy. Ties
            // go to the enemies, and only counted squares spread the walk further.
            if(min > positions[x][y]) //field can be legally reached
            {
                areaSize++;
                List<int[]> neigh = t.getNeighbours(x, y, true);
                foreach(int[] n in neigh)
                {
                    // The walk always leaves its start square, where a piece stands.
                    if((x == xPos && y == yPos) || board.accessibleFieldForColor(x, y, piece.Color, move))
                    {
                        positions[n[0]][n[1]] = positions[x][y] + 1;
                        t.addToPositionQueue(n[0], n[1]);
                    }
                }
            }
        }
        return areaSize;
    }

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
        // Here a null move skips the unmoved-piece rule, which matters when recalc runs before any
        // doBeforeMove.
        if(move != null && !board.getPiece(x, y).hasMoved())
        {
            if(!(y == move.toY() && x == move.toX()))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// This is the same search as the defensive plan's version, with a 10 percent probability
    /// threshold and no halving.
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
                if(aip.getProb(j) <= 0.1 || j == 11)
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
        return ret;
    }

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
    /// Area is clamped to 2..20 and mapped to 20..2, and distance is capped at 9 and mapped to 11 -
    /// distance. For example, area 5 with distance 3 gives (17 + 8) / 30 ≈ 0.83.
    /// </summary>
    private double successChance(double area, double distance)
    {
        area = 22.0 - Math.Min(Math.Max(2.0, area), 20.0);
        distance = 11.0 - Math.Min(distance, 9.0);
        return (area + distance) / 30.0;

    }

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
        if(p.Rank < 0)
        {
            return 0;
        }
        if(p.Rank == 11)
        {
            return 0;
        }
        return isEnemy(p.Rank, p.Known);
    }

    private double isEnemy(int rank, bool known)
    {
        double ret = 0;
        double n = 0;
        // Ranks 11 and 1 never count as enemies.
        if(rank == 11 || rank == 1)
        {
            return 0;
        }
        for(int i = 0; i < 12; i++)
        {
            // For example, own probabilities 0.5 and 0.3 with profits 0.4 and 0.2 give ret = 0.7 *
            // 0.26 = 0.182 and n = 0.8, so the result is -0.2275.
            if(piece.getProb(i) > 0.005 && Move.winner(rank, i) != 2)
            {
                double risk = piecevalues.profit(rank, i, known, piece.Known, false);
                ret += 0.7 * piece.getProb(i) * risk;
                n += piece.getProb(i);
            }
            else if(piece.getProb(i) > 0.005)
            {
                return 0; //enemy has unbeatable pieces -> no trap plan
            }
        }
        // If the ranks that were summed cover less than 60 percent of the piece's probability, the
        // result is 0.
        if(n < 0.6)
        {
            return 0;
        } //no clear attack
        return -ret / n; //average attack-risk of the enemy´s piece
    }

    public override void recalc()
    {
        xPos = yPos = -1;
        int[] xy = board.getPiecePosition(piece);
        if(xy != null)
        {
            xPos = xy[1];
            yPos = xy[0];
        }
        if(xPos < 0)
        {
            return;
        }
        enemies = new List<Enemy>();
        piecevalues = board.getPieceValuesForColor(piece.Color);
        value = 0;
        for(int i = 0; i < 12; ++i)
        {
            // For example, probabilities 0.5 and 0.5 on ranks valued 0.2 and 0.4 give value = 30.
            value += 100 * piece.getProb(i) * piecevalues.getValue(i, true);
        }

        for(int i = 0; i < 10; ++i)
        {
            for(int j = 0; j < 10; ++j)
            {
                if(isEnemy(board.getPiece(i, j)) < 0)
                {
                    AIPiece p = board.getPiece(i, j);
                    if(board.getPiece(i, j).hasMoved())
                    {
                        enemies.Add(new Enemy(100 * isEnemy(p), i, j, true, p.Probs, p.Color, piece.Rank, piecevalues));
                    }
                    else
                    {
                        enemies.Add(new Enemy(80 * isEnemy(p), i, j, false, p.Probs, p.Color, piece.Rank, piecevalues));
                    }
                }
            }
        }
        // This is the same UnknownEnemies rule as in the defensive plan. It only marks the enemies
        // and does not filter them.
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
        // These baselines are computed once per recalc. The area is at least 1, so the ratio in
        // getMoveValue never divides by zero.
        startArea = reachableArea();
        startDistances = new int[enemies.Count];
        for(int i = 0; i < enemies.Count; i++)
        {
            startDistances[i] = enemyDistance(enemies[i]);
        }
        Array.Sort(startDistances);
    }

    protected internal override void doBeforeMove(Move m)
    {
        move = m;
        // A move that lands on the piece's square scores 0 for this plan.
        if(m.toY() == yPos && m.toX() == xPos)
        {
            EarlyValue = 0;
        }
    }

    protected internal override double getMoveValue(Move m)
    {
        // The enemies are updated to the positions after the move before measuring, and they are
        // restored below in the same call.
        for(int i = 0; i < enemies.Count; i++)
        {
            enemies[i].doMove(m);
        }
        double val = 0;
        int nowArea = reachableArea();
        int[] nowDist = new int[enemies.Count];
        for(int i = 0; i < enemies.Count; i++)
        {
            nowDist[i] = enemyDistance(enemies[i]);
        }
        Array.Sort(nowDist);

        // For example, a start area of 20 and a new area of 10 give a ratio of 0.5 and val = 0.2 *
        // 1.0 * value.
        double areaChange = (double)nowArea / (double)startArea;
        if(areaChange < 0.7)
        {
            val = 0.2 * (1.5 - areaChange) * value;
        } //area is reducing !
        else if(areaChange > 1.3)
        {
            val = -0.1 * areaChange * value;
        } //area is growing :(
        else
        { //area is constant:
            val = 0.1 * (1 - areaChange) * value;
            // Index 0, the nearest enemy, is skipped. The first of indices 1 to 3 whose distance
            // changed decides: closer adds value / (5 * (i + 1)), and farther resets val to 0.
            for(int i = 1; i < 4 && i < nowDist.Length; i++)
            {
                if(nowDist[i] < startDistances[i])
                {
                    val += value / (5 * (i + 1));
                    break;
                }
                else if(nowDist[i] > startDistances[i])
                {
                    val = 0;
                    break;
                }
            }
        }
        // More than 20 moving pieces left halves the score, and 5 or fewer raises it by half.
        int moving = graveyard.movingPiecesLeft(piece.Color);
        if(moving > 20)
        {
            val *= 0.5;
        }
        else if(moving <= 5)
        {
            val *= 1.5; //trap is close -> try harder!
        }
        for(int i = 0; i < enemies.Count; i++)
        {
            enemies[i].undoMove(m);
        }
        // The result is 3 plus the area and distance score, scaled by successChance using the
        // second-nearest enemy's distance.
        val = 3 + val * successChance(nowArea, nowDist[1]);
        return val;
    }
}
