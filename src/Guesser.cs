/*
 * Keeps, for each piece on the AI board, a weighted distribution over 12 ranks and revises it from
 * the moves it sees. initProbsAndNeighbours seeds each piece from setup statistics scaled by
 * per-rank counts, links adjacent pieces, then normalizes. Each doMove first rebuilds PieceValues
 * for the moving color and an influence map of the threat from that color's known opposing pieces.
 * It then scales the mover's probabilities, and those of every unknown piece when the move ignored
 * the last one, before letting the board apply the move. normalize then alternates per-piece
 * normalization with a board-wide correction of expected counts per rank until both settle.
 */
using System;
using System.Collections.Generic;

public class Guesser
{

    private AIStrategoBoard board;
    private Graveyard graveyard;
    private Move lastmove;
    /// <summary>
    /// Indexed [x][y][rank]: the summed threat that known opposing pieces put on each square for a
    /// piece of each rank, rebuilt on every doMove.
    /// </summary>
    private double[][][] influencematrix;
    /// <summary>
    /// The four orthogonal unit steps, added to a square to visit its neighbours.
    /// </summary>
    private static readonly int[][] directions = new int[][]{
        new int[]{1, 0}, new int[]{-1, 0}, new int[]{0, 1}, new int[]{0, -1}
    };
    /// <summary>
    /// Created in doMove for the moving color; buildInfluenceMatrix, expectedProfit and
    /// expectedLoss read it, so they can only run after doMove has set it.
    /// </summary>
    private PieceValues piecevalues;

    private Factors factors;
    public Guesser(AIStrategoBoard aiBoard, Graveyard gy)
    {
        board = aiBoard;
        graveyard = gy;
        // The tuning constants for every reweighting step below are picked by the main board's
        // game type.
        factors = Factors.getFactorsForType(aiBoard.MainBoard.GameType);
    }

    public void initProbsAndNeighbours()
    {
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                AIPiece p = board.getPiece(x, y);
                if (p != null)
                {
                    // setup distribution
                    p.setProbs(getSetupDistributionForSquare(x, y));

                    // neighbours
                    if (x > 0)
                    {
                        // Left neighbour at x-1: both pieces store each other in slot 1, and p
                        // stores the neighbour even when it is null.
                        AIPiece neighbour = board.getPiece(x - 1, y);
                        p.setNeighbour(neighbour, 1);
                        if (neighbour != null)
                        {
                            neighbour.setNeighbour(p, 1);
                        }
                    }
                    // Vertical links are made only for rows 1 to 3 and 7 to 9, so rows 4 to 6 get
                    // none; for rows 1 to 3 the piece at y-1 goes into p's slot 2 and p into its
                    // slot 0, and for rows 7 to 9 the two slots are swapped.
                    if (y > 0 && y < 4)
                    {
                        AIPiece neighbour = board.getPiece(x, y - 1);
                        p.setNeighbour(neighbour, 2);
                        if (neighbour != null)
                        {
                            neighbour.setNeighbour(p, 0);
                        }
                    }
                    if (y > 6 && y < 10)
                    {
                        AIPiece neighbour = board.getPiece(x, y - 1);
                        p.setNeighbour(neighbour, 0);
                        if (neighbour != null)
                        {
                            neighbour.setNeighbour(p, 2);
                        }
                    }
                }
            }
        }
        // The seeded values are raw frequency-times-count products, so normalize turns them into
        // consistent probabilities.
        normalize();
    }
    public virtual AIStrategoBoard Board
    {
        get { return board; }
    }
    /// <summary>
    /// For each known piece not of color, runs a breadth-first search over empty squares from its
    /// square and adds weight * dist[l] to every square reached, where dist[l] is what that piece's
    /// rank gives against rank l.
    /// </summary>
    private void buildInfluenceMatrix(int color)
    {
        influencematrix = RectangularArrays.ReturnRectangularDoubleArray(10, 10, 12);
        BoardTraversal t1 = new BoardTraversal();
        for (int posx = 0; posx < 10; posx++)
        {
            for (int posy = 0; posy < 10; posy++)
            {
                AIPiece p = board.getPiece(posx, posy);
                if (p != null && p.getColor() != color && p.isKnown())
                {
                    int r = p.getRank();
                    double[] dist = new double[12];
                    for (int l = 0; l < 12; l++)
                    {
                        dist[l] = piecevalues.profit(l, r, false, true, true);
                    }
                    // Step counts from the current piece's square; a fresh array for each piece.
                    int[][] attacks = RectangularArrays.ReturnRectangularIntArray(10, 10);
                    t1.addToPositionQueue(posx, posy);

                    int[] pos;
                    while ((pos = t1.NextPosition) != null)
                    {
                        int x = pos[0];
                        int y = pos[1];
                        double weight = 0;
                        // The piece's own square gets 0.5, a square in the same column or row gets
                        // 1/distance (three squares along the row gives 1/3), any other gets
                        // 1/(2*steps) (reached in 2 steps gives 0.25).
                        if (x == posx && y == posy)
                        {
                            weight = 0.5;
                        }
                        else if (x == posx)
                        {
                            weight = (1.0 / (Math.Abs(y - posy)));
                        }
                        else if (y == posy)
                        {
                            weight = ((1.0 / (Math.Abs(x - posx))));
                        }
                        else
                        {
                            weight = (1.0 / (2 * attacks[x][y]));
                        }
                        for (int l = 0; l < 12; l++)
                        {
                            influencematrix[x][y][l] += weight * dist[l];
                        }
                        List<int[]> list = t1.getNeighbours(x, y, true);
                        foreach (int[] nextpos in list)
                        {
                            // Only empty squares are expanded, so other pieces block the spread;
                            // getNeighbours is called without the scout flag, so each step is one
                            // square.
                            if (board.getPiece(nextpos[0], nextpos[1]) == null)
                            {
                                attacks[nextpos[0]][nextpos[1]] = attacks[x][y] + 1;
                                t1.addToPositionQueue(nextpos[0], nextpos[1]);
                            }
                        }
                    }
                    // t1 is shared by all pieces, so its marks and queue are cleared before the
                    // next piece's search.
                    t1.reset();
                }
            }
        }
    }

    /// <summary>
    /// Value of the piece at from, taken as the given rank, capturing the piece at to: a weighted
    /// mean of profit over the defender's rank distribution, minus the chance of losing times the
    /// worst expected loss from enemy pieces around to. Both squares must hold pieces.
    /// </summary>
    private double expectedProfit(int rank, int fromX, int fromY, int toX, int toY)
    {
        double profit = 0;
        double weight = 0;
        double loss = 0;
        AIPiece attacker = board.getPiece(fromX, fromY);
        AIPiece defender = board.getPiece(toX, toY);
        if (attacker != null)
        {
            double[] a_dist = attacker.getProbs();
            double[] d_dist = defender.getProbs();
            for (int r = 0; r < 12; r++)
            {
                double p = piecevalues.profit(rank, r, a_dist[rank], d_dist[r], piecevalues.getValue(rank, true), piecevalues.getValue(r, false));
                double d = d_dist[r];
                // Gains against ranks the defender probably is not (below PROB_MAX) are damped by
                // the divider, and losses against ranks it probably is (above PROB_MIN) are
                // boosted by the multiplier.
                if (p > 0 && d_dist[r] < factors.GUESSER_PROFIT_PROB_MAX)
                {
                    d = d / factors.GUESSER_PROFIT_PROB_DIVIDER;
                }
                if (p < 0 && d_dist[r] > factors.GUESSER_PROFIT_PROB_MIN)
                {
                    d = d * factors.GUESSER_PROFIT_PROB_MULTIPLIER;
                }
                profit += d * p;
                weight += d;
                // loss collects the weight of the defender ranks for which Move.winner returns 1
                // for this pairing.
                if (Move.winner(rank, r) == 1)
                {
                    loss += d;
                }
            }
            // Both share one total weight, so profit is a weighted mean and loss a fraction of
            // that weight.
            profit = profit / weight;
            loss = loss / weight;
        }
        double maxexpectedloss = 0;
        // Checks the four squares around the target; the from square is one of them, but its piece
        // has the attacker's color and adds 0.
        for (int i = 0; i < 4; i++)
        {
            double el = expectedLoss(rank, board.getPiece(toX + directions[i][0], toY + directions[i][1]), attacker.getColor());
            if (el > maxexpectedloss)
            {
                maxexpectedloss = el;
            }
        }
        // For example profit 2, loss 0.5 and worst expected loss 3 give 2 - 1.5 = 0.5.
        return profit - loss * maxexpectedloss;
    }
    /// <summary>
    /// The same weighted mean seen from the enemy piece p of each rank r attacking the given rank,
    /// with the sign tests mirrored; an empty square or a piece of the given color gives 0.
    /// </summary>
    private double expectedLoss(int rank, AIPiece p, int color)
    {
        double profit = 0;
        double weight = 0;
        if (p == null || p.getColor() == color)
        {
            return 0;
        }
        double[] dist = p.getProbs();
        for (int r = 0; r < 12; r++)
        {
            double expp = piecevalues.profit(r, rank, dist[r], 1, piecevalues.getValue(r, false), piecevalues.getValue(rank, true));
            double d = dist[r];
            if (expp < 0 && dist[r] < factors.GUESSER_PROFIT_PROB_MAX)
            {
                d = d / factors.GUESSER_PROFIT_PROB_DIVIDER;
            }
            if (expp > 0 && dist[r] > factors.GUESSER_PROFIT_PROB_MIN)
            {
                d = d * factors.GUESSER_PROFIT_PROB_MULTIPLIER;
            }
            profit += d * expp;
            weight += d;
        }

        profit = profit / weight;
        return profit;
    }
    /// <summary>
    /// Must run while the AI board still shows the position before m: it reads the mover at from
    /// and the defender at to, and only board.piecesMoved(m) near the end applies the move.
    /// </summary>
    public virtual void doMove(Move m)
    {
        AIPiece p = board.getPiece(m.fromX(), m.fromY());
        int demcol = p.getColor();
        bool firstmove = !p.hasMoved();
        p.setMoved();
        // A move to a non-adjacent square is taken as revealing a TWO, for the piece and for its
        // color's count of known pieces; nextTo takes y before x.
        if (!StrategoBoard.nextTo(m.fromY(), m.fromX(), m.toY(), m.toX()))
        {
            p.setKnown(Rank.TWO);
            board.setKnown(Rank.TWO, demcol);
        }
        // PieceValues must exist before the influence matrix, which reads it.
        piecevalues = new PieceValues(demcol, board);
        buildInfluenceMatrix(demcol);
        if (m.Battle)
        {
            AIPiece attacker = p;
            AIPiece defender = board.getPiece(m.toX(), m.toY());
            // Attacking a piece that has never moved tags the attacker LOTTO; both ranks are then
            // taken from m as revealed.
            if (!defender.hasMoved())
            {
                attacker.Tag = Tags.LOTTO;
            }
            attacker.setKnown(m.Attacker.getRank());
            board.setKnown(m.Attacker.getRank(), m.Attacker.getColor());
            defender.setKnown(m.Defender.getRank());
            board.setKnown(m.Defender.getRank(), m.Defender.getColor());
        }
        else
        {
            for (int l = 0; l < 12; l++)
            {
                // effect is positive when the destination is more threatened for rank l than the
                // origin; an effect of 0.5 multiplies that probability by BLUFF to the power 1.
                double effect = (influencematrix[m.toX()][m.toY()][l] - influencematrix[m.fromX()][m.fromY()][l]);
                board.getPiece(m.fromX(), m.fromY()).multProb(l, Math.Pow(factors.BLUFF, 2 * effect));
            }

            // Runs only when the mover's origin is not adjacent to where the previous move ended.
            if (lastmove != null && !StrategoBoard.nextTo(m.fromY(), m.fromX(), lastmove.toY(), lastmove.toX()))
            {
                for (int i = 0; i < 10; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        AIPiece p2 = board.getPiece(i, j);
                        // Each adjacent enemy of an unknown piece, of either color, is treated as
                        // a capture it could have made this turn.
                        if (p2 != null && !p2.isKnown())
                        {
                            int freedom = 0;
                            for (int k = 0; k < 4; k++)
                            {
                                int x = i + directions[k][0];
                                int y = j + directions[k][1];
                                AIPiece attacker = board.getPiece(x, y);
                                if (attacker != null)
                                {
                                    if (p2.getColor() != attacker.getColor())
                                    {
                                        for (int r = 1; r < 11; r++)
                                        {
                                            double exp = expectedProfit(r, i, j, x, y);
                                            // For ranks 1 to 10, above MAX the rank is scaled by
                                            // MIN_MULTIPLIER; between MIN and MAX by MAX +
                                            // MIN_MULTIPLIER - exp, which equals MIN_MULTIPLIER at
                                            // exp = MAX (MAX 2, MIN_MULTIPLIER 0.5 and exp 1.5
                                            // give 1.0).
                                            if (exp > factors.GUESSER_CAPTURE_NOT_DONE_MAX)
                                            {

                                                p2.multProb(r, factors.GUESSER_CAPTURE_NOT_DONE_MIN_MULTIPLIER);
                                            }
                                            else if (exp > factors.GUESSER_CAPTURE_NOT_DONE_MIN)
                                            {
                                                p2.multProb(r, factors.GUESSER_CAPTURE_NOT_DONE_MAX + factors.GUESSER_CAPTURE_NOT_DONE_MIN_MULTIPLIER - exp);
                                            }
                                        }
                                    }
                                }
                                else if (StrategoBoard.isAccessibleField(x, y))
                                {
                                    // freedom counts empty, playable orthogonal squares.
                                    freedom++;
                                }
                            }
                            // Bomb (index 11) and flag (index 0) weight grows by 1 + freedom *
                            // multiplier; freedom 3 with multiplier 0.1 gives 1.3.
                            if (freedom >= factors.GUESSER_NOT_MOVING_BOMB_FREEDOM)
                            {
                                p2.multProb(11, 1 + freedom * factors.GUESSER_NOT_MOVING_BOMB_MULTIPLIER);
                            }
                            if (freedom >= factors.GUESSER_NOT_MOVING_FLAG_FREEDOM)
                            {
                                p2.multProb(0, 1 + freedom * factors.GUESSER_NOT_MOVING_FLAG_MULTIPLIER);
                            }
                        }
                    }
                }
            }

            // The factor depends on whether this was the piece's first move.
            double multiplier = firstmove ? factors.GUESSER_HIGHEST_UNKNOWN_UNMOVED : factors.GUESSER_HIGHEST_UNKNOWN_NORMAL;


            // From the mover color's highest unknown rank down to FOUR, each rank below 10 that
            // PieceValues reports as unbeatable for that color is scaled on the moving piece.
            for (int r = board.highestUnknown(demcol); r >= (int)Rank.FOUR; r--)
            {

                if (piecevalues.isUnbeatable(r, demcol))
                {
                    if (r < 10)
                    {
                        p.multProb(r, multiplier);
                    }
                }
            }
        }

        // Only now is the move applied to the AI board; neighbour-linked probabilities are then
        // updated and everything renormalized.
        board.piecesMoved(m);
        updateNeighbourProbs();
        normalize();

        // Kept for the response test against the next move.
        lastmove = m;
    }
    /// <summary>
    /// A normalized copy of the piece's probabilities; an empty square gives twelve zeros.
    /// </summary>
    public virtual double[] getProbabilities(int x, int y)
    {
        if (board.getPiece(x, y) != null)
        {
            return normalize(board.getPiece(x, y).getProbs());
        }
        return new double[12];
    }
    /// <summary>
    /// Because || short-circuits, normalizeBoard runs only in a round where no piece changed; the
    /// loop stops when neither reports a change, or after 1000 rounds.
    /// </summary>
    public virtual void normalize()
    {
        int nr = 0;
        while (nr < 1000 && (normalizePieces() || normalizeBoard()))
        {
            nr++;
        }
    }

    /// <summary>
    /// Sums each color's probabilities per rank into expected counts and compares them with
    /// graveyard.getNrPieces; if any rank is off by more than 1%, every piece of that color is
    /// rescaled via multiplyProbs. Expected 2.5 against 2 falls outside 1.98 to 2.02. Returns true
    /// when a rescale happened.
    /// </summary>
    public virtual bool normalizeBoard()
    {
        double[][] nr = RectangularArrays.ReturnRectangularDoubleArray(2, 12);
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                AIPiece p = board.getPiece(i, j);
                if (p != null)
                {
                    double[] d = p.getProbs();
                    // Any color other than USER is summed into row 1, but only OPPONENT pieces are
                    // rescaled below.
                    int index = p.getColor() == Owner.USER ? 0 : 1;
                    for (int k = 0; k < 12; k++)
                    {
                        nr[index][k] += d[k];
                    }
                }
            }
        }
        int[][] actualnr = new int[][] { graveyard.getNrPieces(Owner.USER), graveyard.getNrPieces(Owner.OPPONENT) };
        bool nodiff1 = true, nodiff2 = true;
        for (int i = 0; i < 12; i++)
        {
            if (nr[0][i] < 0.99 * (actualnr[0][i]) || nr[0][i] > 1.01 * (actualnr[0][i]))
            {
                nodiff1 = false;
            }
            if (nr[1][i] < 0.99 * (actualnr[1][i]) || nr[1][i] > 1.01 * (actualnr[1][i]))
            {
                nodiff2 = false;
            }
        }
        if (nodiff1 && nodiff2)
        {
            return false;
        }
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                AIPiece p = board.getPiece(i, j);
                if (p != null)
                {
                    if (!nodiff1 && p.getColor() == Owner.USER)
                    {
                        p.multiplyProbs(nr[0], actualnr[0]);
                    }
                    else if (!nodiff2 && p.getColor() == Owner.OPPONENT)
                    {
                        p.multiplyProbs(nr[1], actualnr[1]);
                    }
                }
            }
        }
        return true;
    }
    public virtual void updateNeighbourProbs()
    {
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                if (board.getPiece(i, j) != null)
                {
                    board.getPiece(i, j).updateNeighbourProbs();
                }
            }
        }
    }

    /// <summary>
    /// Normalizes every piece and returns true if any of them reported a change.
    /// </summary>
    public virtual bool normalizePieces()
    {
        bool b = false;
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                AIPiece p = board.getPiece(i, j);
                if (p != null)
                {
                    bool nb = p.normalize();
                    b |= nb;
                }
            }
        }
        return b;
    }

    /// <summary>
    /// ind = 10y + x; squares at 50 or above map to 99 - ind, so both halves share the same 50
    /// rows: (3,8) gives 83, then 16, which is (6,1). Rank i is read from column i + 1 and scaled
    /// by graveyard.nrPerRank(i).
    /// </summary>
    private double[] getSetupDistributionForSquare(int x, int y)
    {
        double[] p = new double[12];
        int ind = 10 * y + x;
        if (ind >= 50)
        {
            ind = 99 - ind;
        }
        double[][] probs = SetupStatsData.getSetupProbs(board.MainBoard.GameType);
        for (int i = 0; i < 12; i++)
        {
            p[i] = probs[ind][i + 1] * graveyard.nrPerRank(i);
        }
        return p;
    }
    /// <summary>
    /// Returns a new array of d divided by its sum; d itself is unchanged.
    /// </summary>
    private double[] normalize(double[] d)
    {
        double sum = 0;
        double[] newd = new double[d.Length];
        for (int i = 0; i < d.Length; i++)
        {
            sum += d[i];
        }
        for (int i = 0; i < d.Length; i++)
        {
            newd[i] = d[i] / sum;
        }
        return newd;
    }
}
