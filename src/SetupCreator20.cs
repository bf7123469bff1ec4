/*
 * Builds and scores setups for a 40-square board held as a flat array, where index i is column i %
 * 10 and row i / 10 and -1 marks an empty square. The constructor loads a per-square weight table
 * and a neighbour table for the "20" army. semiRandomSetup draws pieces one at a time from the
 * per-square weights and rescales the weights of neighbouring squares after each placement.
 * setupScore runs distancesToFreedom once and combines its result with rank-keyed bonuses and
 * penalties; the rank 0 square is scored through checkFlagDefenders and each rank 11 square
 * through bombProtection.
 */
using UnityEngine;
using System;

public class SetupCreator20 : SetupCreator
{
    /// <summary>
    /// Per-square weights indexed [square][rank + 1], 40 by 13. semiRandomSetup copies the values
    /// into its own array before scaling them, so this table keeps its loaded values.
    /// </summary>
    private double[][] setup_prob;
    /// <summary>
    /// Indexed [candidate column][direction][placed column]. Direction 1 scales the left and right
    /// neighbours, 0 the square at i - 10 and 2 the square at i + 10.
    /// </summary>
    private double[][][] neighbour_prob;
    private StrategoGameType strategoGameType;

    public SetupCreator20()
    {
        // The army settings are fixed to "20" here, and piecesCount and both tables come from this
        // game type.
        strategoGameType = new StrategoGameType(new ArmySettings("20"));
        this.piecesCount = strategoGameType.PiecesCount;
        setup_prob = SetupStatsData.getSetupProbs(strategoGameType);
        neighbour_prob = SetupStatsData.getNeighbourProbs(strategoGameType);
    }

    /// <summary>
    /// Counts the squares around i that hold checked_, each level adding a ring. Level 1 covers the
    /// four orthogonal neighbours. Level 2 adds the squares two steps straight away and the four
    /// diagonals. Level 3 adds the eight squares one row and two columns, or two rows and one
    /// column, away. The i % 10 tests stop an offset from wrapping into the next row, and the row
    /// tests keep the index in 0..39. Level 0 or below returns 0. Example: i = 11 at level 1 checks
    /// 10, 12, 1 and 21.
    /// </summary>
    private int hasRankNearby(int[] setup, int i, int checked_, int level) {
        int c = 0;
        if (level >= 1)
        {
            if (i % 10 > 0 && setup[i - 1] == checked_) c++;
            if (i % 10 < 9 && setup[i + 1] == checked_) c++;
            if (i >= 10 && setup[i - 10] == checked_) c++;
            if (i < 30 && setup[i + 10] == checked_) c++;
        }
        if (level >= 2)
        {
            if (i % 10 > 1 && setup[i - 2] == checked_) c++;
            if (i % 10 < 8 && setup[i + 2] == checked_) c++;
            if (i >= 20 && setup[i - 20] == checked_) c++;
            if (i < 20 && setup[i + 20] == checked_) c++;
            if (i >= 10 && i % 10 > 0 && setup[i - (10 + 1)] == checked_) c++;
            if (i >= 10 && i % 10 < 9 && setup[i - (10 - 1)] == checked_) c++;
            if (i < 30 && i % 10 > 0 && setup[i + (10 - 1)] == checked_) c++;
            if (i < 30 && i % 10 < 9 && setup[i + (10 + 1)] == checked_) c++;
        }
        if (level >= 3)
        {
            if (i >= 10 && i % 10 > 1 && setup[i - (10 + 2)] == checked_) c++;
            if (i >= 10 && i % 10 < 8 && setup[i - (10 - 2)] == checked_) c++;
            if (i < 30 && i % 10 > 1 && setup[i + (10 - 2)] == checked_) c++;
            if (i < 30 && i % 10 < 8 && setup[i + (10 + 2)] == checked_) c++;
            if (i >= 20 && i % 10 > 0 && setup[i - (20 + 1)] == checked_) c++;
            if (i >= 20 && i % 10 < 9 && setup[i - (20 - 1)] == checked_) c++;
            if (i < 20 && i % 10 > 0 && setup[i + (20 - 1)] == checked_) c++;
            if (i < 20 && i % 10 < 9 && setup[i + (20 + 1)] == checked_) c++;
        }
        return c;
    }

    /// <summary>
    /// Columns 2, 3, 6 and 7 always return false; other squares return true in row 3, or when the
    /// squares ahead (i + 10, i + 20, i + 30) are -1.
    /// </summary>
    private bool hasDirectVisibility(int[] setup, int i)
    {
        int x = i % 10;
        int y = i / 10;
        if (x == 2 || x == 3 || x == 6 || x == 7) return false;
        if (y == 3) return true;
        // Row 3 has already returned, so each square ahead stays inside the array.
        if (y <= 2 && setup[i + 10] != -1) return false;
        if (y <= 1 && setup[i + 20] != -1) return false;
        // Example: i = 4 reaches this point only when 14, 24 and 34 are all empty.
        if (y <= 0 && setup[i + 30] != -1) return false;
        return true;
    }

    /// <summary>
    /// Adds bonuses and penalties square by square into one integer and skips empty squares.
    /// distances[i] is int.MaxValue for a piece that has no path to an empty square except through
    /// a rank 0 or rank 11.
    /// </summary>
    override internal int setupScore(int[] setup)
    {
        int points = 0;
        int[] distances = distancesToFreedom(setup);
        for (int i = 0; i < 40; i++)
        {
            if (setup[i] == -1) continue;
            // A walled-in piece other than rank 0 or 11 loses 8.
            if(setup[i] != 0 && setup[i] != 11 && distances[i] == int.MaxValue)
            {
                points -= 8;
            }
            if(setup[i] == 0)
            {
                // A walled-in rank 0 gains 13. Otherwise it earns 3 per orthogonal rank 11
                // neighbour and loses 15 when hasDirectVisibility holds. Example: two rank 11
                // neighbours on a visible square give 6 - 15 = -9.
                if (distances[i] == int.MaxValue)
                {
                    points += 13;
                }
                else {
                    int sergeants = hasRankNearby(setup, i, 11, 1);
                    points += sergeants * 3;

                    if (hasDirectVisibility(setup, i)) points -= 15;
                }
                
                points += checkFlagDefenders(setup, i);
                // Squares 0 and 9 are the two ends of row 0.
                if(i == 0 || i == 9)
                {
                    points -= 3;
                }
            }
            if(setup[i] == 1)
            {
                if (hasDirectVisibility(setup, i)) points -= 5;
                // distances[i] is 0 exactly when an orthogonal neighbour is empty, so this bonus
                // goes to rank 1 pieces with no empty square beside them.
                if (distances[i] > 0) points++;
            }
            if(setup[i] == 10)
            {
                if (hasDirectVisibility(setup, i)) points -= 3;
                // Level 2 covers twelve surrounding squares, so a rank 9 or rank 8 two steps away
                // or diagonal still costs the rank 10 piece.
                if (this.hasRankNearby(setup, i, 9, 2)>0) points -= 2;
                if (this.hasRankNearby(setup, i, 8, 2) > 0) points -= 1;
            }
            // A rank 3 in rows 2 or 3 also loses 2 in the i >= 20 block below, so it costs 3
            // there, plus 1 more when visible.
            if(setup[i] == 3 && i >= 20)
            {
                points--;
            }
            if(setup[i] == 3 && (hasDirectVisibility(setup, i)))
            {
                points--;
            }
            if (setup[i] == 11)
            {
                points += bombProtection(setup, distances, i);
            }
            // Two rank 2 pieces stacked in one column cost 2. The i < 30 test keeps i + 10 on the
            // board.
            if(setup[i] == 2 && i < 30 && setup[i + 10] == 2)
            {
                points -= 2;
            }
            if(setup[i] == 9 && this.hasRankNearby(setup, i, 8, 2) > 0)
            {
                points -= 2;
            }
            // Rows 2 and 3 (indexes 20 to 39) get extra adjustments on top of the ones above. For
            // example, a rank 0 there loses 10 in addition to its other scores.
            if (i >= 20)
            {
                if (setup[i] == 11) points--;
                if (setup[i] == 3) points -= 2;
                if (i < 10 && setup[i] == 8) points -= 1;
                if (setup[i] == 0) points -= 10;
                if (setup[i] == 2) points += 2;
                if (setup[i] >= 4 && setup[i] <= 8) points += 2;
            }

            // Ranks 0, 1, 3 and 10 lose points when hasDirectVisibility holds, but rank 2 gains 2.
            if (setup[i] == 2) {
                if (hasDirectVisibility(setup, i)) points += 2;
            }

        }
        return points;
    }

    /// <summary>
    /// Scores the squares around the rank 0 at flagIndex, treating any value of 2 or less as weak,
    /// including -1 for empty. Outside columns 2, 3, 6 and 7, the squares 10, 20 and 30 below it in
    /// the same column are tried in that order, and only the first weak one costs 2. Because the
    /// chain is else-if, flagIndex - 20 is checked only when flagIndex - 10 is off the board or
    /// above 2.
    /// </summary>
    private int checkFlagDefenders(int[] setup, int flagIndex)
    {
        int points = 0;
        
        int sp = flagIndex % 10;

        bool middle = sp == 2 || sp == 3 || sp == 6 || sp == 7;
        if (!middle) {
            if (flagIndex >= 10 && setup[flagIndex-10] <= 2) {
                points -= 2;
            }
            else
            if (flagIndex >= 20 && setup[flagIndex-20] <= 2) {
                points -= 2;
            }
            else if (flagIndex >= 30 && setup[flagIndex - 30] <= 2)
            {
                points -= 2;
            }
        }
        // Each side of the row whose two nearest squares are both weak costs 3. In columns 1 and
        // 8, a weak square on the edge side costs 4.
        if (sp == 0)
        {
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2) points -= 3;
        }
        else if(sp == 9)
        {
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2) points -= 3;
        }
        else if (sp == 1)
        {
            if (setup[flagIndex - 1] <= 2) points -= 4;
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2) points -= 3;
        }
        else if (sp == 8)
        {
            if (setup[flagIndex + 1] <= 2) points -= 4;
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2) points -= 3;
        }else
        {
            // Columns 2 to 7 have at least two squares on each side, so both directions stay in
            // the same row.
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2) points -= 3;
            if (setup[flagIndex-1] <= 2 && setup[flagIndex - 2] <= 2) points -= 3;
        }
        
        // Ranks 9 or 10 within level 2 add 3, and ranks 7 or 8 add 2. Each pair adds its bonus
        // once, however many pieces match. Example: a flag at 0 with a rank 10 at 11 and weak
        // squares at 1 and 2 scores -3 + 3 = 0 from these lines.
        if (this.hasRankNearby(setup, flagIndex, 10, 2) + this.hasRankNearby(setup, flagIndex, 9, 2) > 0) points += 3;
        if (this.hasRankNearby(setup, flagIndex, 7, 2) + this.hasRankNearby(setup, flagIndex, 8, 2) > 0) points += 2;
        return points;
    }

    /// <summary>
    /// Returns the number of rank 4 and 5 pieces within level 2 of the rank 11 at index, minus its
    /// orthogonal rank 1 and rank 2 neighbours. A further 3 is subtracted when a rank 0 is
    /// orthogonally adjacent and no rank 4 or 5 is near. Example: a rank 0 and one rank 2 beside it
    /// with no rank 4 or 5 gives 0 - (1 + 3) = -4.
    /// </summary>
    private int bombProtection(int[] setup, int[] distances, int index) {
        int c = 0;
        int b = 0;
        bool nearFlag = false;
        c = this.hasRankNearby(setup, index, 4, 2);
        c += this.hasRankNearby(setup, index, 5, 2);
        b += this.hasRankNearby(setup, index, 2, 1);
        b += this.hasRankNearby(setup, index, 1, 1);

        if (this.hasRankNearby(setup, index, 0, 1) > 0)
        {
            nearFlag = true;
        }
        if (nearFlag && c == 0)
        {
            b += 3;
        }

        return c - b;
    }

    /// <summary>
    /// Returns, for each square, the orthogonal steps from a piece that touches an empty square.
    /// Such pieces and empty squares start at 0, and every other piece starts at int.MaxValue.
    /// Example: with only 35 empty, 34 starts at 0, 33 gets 1 in the first pass and 32 gets 2 in
    /// the next.
    /// </summary>
    private int[] distancesToFreedom(int[] setup)
    {
        int[] distances = new int[40];

        for (int i = 0; i < 40; i++)
        {
            bool nearFree = false;
            if (setup[i] == -1) continue;
            if (i % 10 > 0 && setup[i - 1] == -1)
            {
                nearFree = true;
            }
            else if (i % 10 < 9 && setup[i + 1] == -1)
            {
                nearFree = true;
            }
            else if (i >= 10 && setup[i - 10] == -1)
            {
                nearFree = true;
            }
            else if (i < 30 && setup[i + 10] == -1)
            {
                nearFree = true;
            }
            if (!nearFree)
            {
                distances[i] = int.MaxValue;
            }
        }
        bool check = true;
        int step = 0;
        while (check)
        {
            check = false;
            for (int i = 0; i < 40; i++)
            {
                // Empty squares and ranks 0 and 11 can receive a distance but never pass it on, so
                // they block paths beyond them. A square is expanded only in the pass whose step
                // equals its distance, so each square spreads once. The loop ends after the first
                // pass that finds no such square, and unreached pieces keep int.MaxValue.
                if (setup[i] == -1 || distances[i] != step || setup[i] == 11 || setup[i] == 0) continue;
                check = true;
                if (i % 10 > 0)
                {
                    distances[i - 1] = Math.Min(distances[i - 1], step + 1);
                }
                if (i % 10 < 9)
                {
                    distances[i + 1] = Math.Min(distances[i + 1], step + 1);
                }
                if (i >= 10)
                {
                    distances[i - 10] = Math.Min(distances[i - 10], step + 1);
                }
                if (i < 30)
                {
                    distances[i + 10] = Math.Min(distances[i + 10], step + 1);
                }
            }
            step++;
        }
        return distances;
    }

    /// <summary>
    /// Places each rank listed by getRankPositions(false) by weighted random choice among the
    /// squares still at -1, and returns the rank on each square. Any square that is not filled
    /// stays -1.
    /// </summary>
    override internal int[] semiRandomSetup()
    {
        double[][] setup = RectangularArrays.ReturnRectangularDoubleArray(40, 13);
        double[] sum_placed = new double[13];

        for (int i = 0; i < 40; i++)
        {
            for (int j = 0; j < 13; j++)
            {
                sum_placed[j] += setup_prob[i][j];
                setup[i][j] = setup_prob[i][j];
            }
        }

        int[] ranks_to_place = strategoGameType.getRankPositions(false);

        int[] ret = new int[40];
        for (int i = 0; i < 40; i++) ret[i] = -1;

        // dodajanje figur
        for (int r = 0; r < this.piecesCount; r++)
        {
            bool placed = false;

            // The rank is shifted by one to index the 13 table columns and shifted back when
            // stored in ret.
            int rank = ranks_to_place[r] + 1;

            // reseting the sums
            for (int i = 0; i < 13; i++)
            {
                sum_placed[i] = 0;
            }

            // computing the sums
            for (int i = 0; i < 40; i++)
            {
                // Only squares still empty add to the totals, so filled squares take no share of
                // the draw.
                for (int j = 0; j < 13; j++)
                {
                    if (ret[i] == -1)
                    {
                        sum_placed[j] += setup[i][j];
                    }
                }
            }

            // Roulette draw: the walk below subtracts each empty square's weight and takes the
            // first square where pick falls to 1e-9 or below. Example: weights 0.2, 0.5 and 0.3
            // with a draw of 0.6 give pick 0.6, then 0.4, then -0.1, so the second square is
            // chosen. If every weight is 0, the first empty square is taken.
            double pick = sum_placed[rank] * UnityEngine.Random.Range(0f, 1f);

            for (int i = 0; i < 40 && !placed; i++) {
                if (ret[i] != -1)
                {
                    continue;
                }
                pick -= setup[i][rank];
                
                if (pick <= 1e-9)
                {
                    ret[i] = rank - 1;
                    placed = true;
                    // The up to four orthogonal neighbours of the placed piece have every column
                    // multiplied by the neighbour factor for the placed rank, so later draws
                    // depend on what already sits next to each square. Filled neighbours are
                    // scaled too, but later walks skip them.
                    if (i % 10 < 9)
                    {
                        for (int j = 0; j < 13; j++)
                        {
                            setup[i + 1][j] *= neighbour_prob[j][1][rank];
                        }
                    }
                    if (i % 10 > 0)
                    {
                        for (int j = 0; j < 13; j++)
                        {
                            setup[i - 1][j] *= neighbour_prob[j][1][rank];
                        }
                    }
                    if (i >= 10)
                    {
                        for (int j = 0; j < 13; j++)
                        {
                            setup[i - 10][j] *= neighbour_prob[j][0][rank];
                        }
                    }
                    if (i < 30)
                    {
                        for (int j = 0; j < 13; j++)
                        {
                            setup[i + 10][j] *= neighbour_prob[j][2][rank];
                        }
                    }
                }
            }
        }
        
        return ret;
    }
}
