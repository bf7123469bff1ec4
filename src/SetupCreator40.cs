/*
 * Builds and scores setups for a 40-square board stored as a flat array, where index i is column i
 * % 10 and row i / 10 and -1 is empty. distancesToFreedom measures orthogonal steps from six fixed
 * squares in row 3. setupScore feeds those distances into per-rank penalties, neighbour checks
 * through checkBlockedPieces, scoring of the rank 0 and rank 11 squares, and a final tally in
 * checkStartingRanks. semiRandomSetup fills the board by weighted random draws from the two tables
 * the constructor loads for the given game type.
 */
using UnityEngine;
using System;

public class SetupCreator40 : SetupCreator
{
    /// <summary>
    /// Per-square weights [square][rank + 1]. semiRandomSetup copies only columns 1 to 12, so
    /// column 0 is not read there.
    /// </summary>
    protected internal double[][] setup_prob;
    protected internal double[][][] neighbour_prob;

    public SetupCreator40(StrategoGameType gameType)
    {
        this.gameType = gameType;
        this.piecesCount = gameType.PiecesCount;
        setup_prob = SetupStatsData.getSetupProbs(gameType);
        neighbour_prob = SetupStatsData.getNeighbourProbs(gameType);
    }

    /// <summary>
    /// Squares inspected by checkFlagDefenders. Group 0 covers columns 0 to 2 of rows 2 and 3,
    /// group 2 covers columns 7 to 9, and group 1 covers squares 23 to 26 plus 33 and 36. The array
    /// is static and shared by every instance.
    /// </summary>
    protected internal static int[][] flagDefendingFields = new int[][] {
        new int[] { 20, 21, 22, 30, 31, 32 },
        new int[] { 33, 23, 24, 25, 26, 36 },
        new int[] { 27, 28, 29, 37, 38, 39 }
    };

    /// <summary>
    /// Adds square-by-square points based on the fixed-origin distances, then adds
    /// checkStartingRanks.
    /// </summary>
    override internal int setupScore(int[] flat_setup)
    {
        int points = 0;
        int[] distances = distancesToFreedom(flat_setup);

        for (int i = 0; i < 40; i++)
        {
            // Every square except ranks 0, 4 and 5, empty squares included, loses 2 when
            // unreachable and 1 when more than five steps from the origin squares.
            if (flat_setup[i]!=0 && flat_setup[i]!=4 && flat_setup[i]!=5) {
                if (distances[i]==int.MaxValue) {
                    points -= 2;
                }
                else
                if (distances[i]>5) {
                    points--;
                }
            }

            if(flat_setup[i] == 0)
            {
                if(distances[i] == int.MaxValue)
                {
                    points += 10;
                }
                points += checkFlagDefenders(flat_setup, i);
                // These are the four corners of the board.
                if (i == 0 || i == 9 || i == 39 || i == 30)
                {
                    points -= 5;
                }
            }
            if(flat_setup[i] == 1)
            {
                if(distances[i] == 0)
                {
                    points -= 5;
                }
                // Each orthogonal neighbour of rank 7 to 10 or rank 0 that lies farther from the
                // origin squares costs the rank 1 piece 1 point.
                points -= this.checkBlockedPieces(flat_setup, distances, i, new int[] { 7, 8, 9, 10, 0 });
            }
            if (flat_setup[i] == 10 && distances[i] == 0)
            {
                points -= 3;
            }
            if (flat_setup[i] == 3 && distances[i] == 0)
            {
                points -= 1;
            }
            if(flat_setup[i] == 11)
            {
                points += this.bombProtection(flat_setup, distances, i);
            }
            // Ranks 5 to 8 more than one step in are penalised for each orthogonal neighbour one
            // or two ranks higher that lies farther away. Example: a rank 6 at distance 2 beside a
            // rank 7 at distance 3 loses 1.
            if(flat_setup[i] >= 5 && flat_setup[i] < 9 && distances[i] > 1)
            {
                points -= checkBlockedPieces(flat_setup, distances, i, new int[] { flat_setup[i]+1, flat_setup[i] + 2 });
            }
        }
        points += this.checkStartingRanks(flat_setup, distances);
        return points;
    }


    /** Preveri koliko dobrih figur je zaščitenih
    */
    private int checkFlagDefenders(int[] flat_setup, int flagIndex)
    {
        // Counts the ranks on the six squares of the group chosen by flag column (0 to 2, 3 to 6
        // or 7 to 9). A rank 10 gives 6, or else a rank 9 gives 2. Any rank 7 or 8 gives 1. Three
        // or more rank 2 pieces cost 2, and two or more of ranks 3 to 5 cost 1. Example: a flag at
        // 25 uses group 1, and a rank 9 at 24 with a rank 8 at 36 scores 3.
        int defensePoints = 0, group, pNo;

        // rcounts covers ranks 0 to 11, so a larger rank value would overrun it.
        int[] rcounts = new int[12];

        int sp = flagIndex % 10;
        if (sp < 3)
        {
            group = 0;
        }
        else if (sp < 7)
        {
            group = 1;
        }
        else
        {
            group = 2;
        }

        for(int i = 0; i < flagDefendingFields[group].Length; i++)
        {
            pNo = flat_setup[flagDefendingFields[group][i]];
            if(pNo != -1)
            {
                rcounts[pNo]++;
            }
        }

        if(rcounts[10]>0) {
            defensePoints += 6;
        }
        else
        if(rcounts[9]>0)
        {
            defensePoints += 2;
        }

        if(rcounts[7] + rcounts[8] > 0)
        {
            defensePoints += 1;
        }
        if(rcounts[2] > 2)
        {
            defensePoints -= 2;
        }

        if(rcounts[3] + rcounts[4] + rcounts[5] > 1)
        {
            defensePoints -= 1;
        }

        return defensePoints;
    }

    /** Preveri če je del figur na robu v bližini orožja začetnega igralca
     */
    private int checkStartingRanks(int[] flat_setup, int[] distances)
    {
        // Tallies the pieces at distance 0 or 1 from the origin squares, leaving out empty and
        // unreachable squares. Example: three rank 11 pieces and two rank 3 pieces there give -(3
        // - 2) - 2 = -3 before the other rules apply.
        int points = 0;
        int[] rcounts = new int[12];


        for (int i = 0; i < 40; i++)
        {
            if ((distances[i] == 0 || distances[i] == 1) && flat_setup[i] >= 0)
            {
                rcounts[flat_setup[i]]++;
            }
        }

        if(rcounts[11] > 2)
        {
            points -= (rcounts[11] - 2);
        }
        if (rcounts[3] > 1)
        {
            points -= 2*(rcounts[3] - 1);
        }

        if (rcounts[8] > 1)
        {
            points -= 1;
        }

        if(rcounts[0] > 0)
        {
            points -= 10;
        }


        // Each of ranks 4 to 7 with more than two pieces near the origin costs 1 separately.
        for (int i = 4; i < 8; i++)
            if (rcounts[i] > 2)
            {
                points -= 1;
            }


        if (rcounts[4] + rcounts[5] + rcounts[6] >= 4)
        {
            points += 2;
        }
        if(rcounts[7] + rcounts[8] >= 1)
        {
            points += 2;
        }
        if(rcounts[2] <= 5)
        {
            points += 1;
        }

        return points;
    }

    /** Preveri če je bomba zaščitena od vseh strani in če ima kakšno bombo ali minerja zraven sebe ter če je napadena.
     */
    private int bombProtection(int[] setup, int[] distances, int index)
    {
        // setup[index] is a bomb
        int[] defr = new int[] { 4, 5 };
        int[] chfr = new int[] { 2, 1 };

        // Only the four orthogonal neighbours count. A rank 4 or 5 neighbour sets c to 2, whatever
        // their number. Each rank 1 or rank 2 neighbour adds 1 to d, and a rank 0 neighbour with
        // no rank 4 or 5 adds 3 more. Example: a rank 0 and one rank 2 beside the bomb give 0 - 4
        // = -4, and adding a rank 5 gives 2 - 1 = 1.
        int c = 0, d = 0;

        int[] NEIGHBOURS = new int[] { -10, -1, 1, 10 };
        bool nearFlag = false;

        for (int i = 0; i < 4; i++) {
            int n = index - NEIGHBOURS[i];
            if (n >= 0 && n < 40) {
                // The same-row-or-column test drops left and right offsets that wrap to another
                // row. Example: index 10 with offset 1 gives 9, which shares neither the row nor
                // the column of 10.
                if (n % 10 == index % 10 || n / 10 == index / 10)
                {
                    for(int j = 0; j<defr.Length; j++)
                    {
                        if (setup[n] == defr[j]) c = 2; 
                        if (setup[n] == chfr[j]) d += 1;
                    }

                    if (setup[n] == 0)
                    {
                        nearFlag = true;
                    }
                }
            }

        }
        if (nearFlag && c == 0)
        {
            d += 3;
        }


        return c-d;
    }

    /// <summary>
    /// Counts orthogonal neighbours whose rank appears in forbidden_ranks and whose distance is
    /// larger than that of the piece at index. An unreachable neighbour (int.MaxValue) counts
    /// whenever the piece itself is reachable, and a rank listed twice counts twice.
    /// </summary>
    private int checkBlockedPieces(int[] setup, int[] distances, int index, int[] forbidden_ranks)
    {
        int c = 0;

        int[] NEIGHBOURS = new int[] { -10, -1, 1, 10 };

        for(int i = 0; i < 4; i++)
        {
            int n = index - NEIGHBOURS[i];
            if (n >= 0 && n < 40) {
                if (n%10 == index % 10 || n/10==index/10)
                {
                    for(int j = 0; j < forbidden_ranks.Length; j++)
                    {
                        if(setup[n] == forbidden_ranks[j] && distances[n] > distances[index])
                        {
                            c += 1;
                        }
                    }
                }
            }
        }
        return c;
    }

    /// <summary>
    /// Seeds distance 0 on squares 30, 31, 34, 35, 38 and 39 and int.MaxValue everywhere else, then
    /// spreads step + 1 to orthogonal neighbours pass by pass. Empty squares and ranks 0 and 11
    /// receive a distance but never pass it on, so a seed holding one of them starts nothing.
    /// Example: non-blocking pieces on 30 and 20 give 20 distance 1 and 10 distance 2.
    /// </summary>
    private int[] distancesToFreedom(int[] setup)
    {
        int[] distances = new int[40];

        for (int i = 0; i < 40; i++)
        {
            if (i != 30 && i != 31 && i != 34 && i != 35 && i != 38 && i != 39)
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
    /// Places each rank from getRankPositions(false) by roulette choice over empty squares. The
    /// local copy drops table column 0, so rank indexes the copy directly and is stored unchanged
    /// in ret, while setup_prob and neighbour_prob are read at rank + 1.
    /// </summary>
    internal override int[] semiRandomSetup()
    {
        double[][] setup = RectangularArrays.ReturnRectangularDoubleArray(40, 12);
        double[] sum_placed = new double[12];

        for (int i = 0; i < 40; i++)
            for (int j = 0; j < 12; j++)
            {
                sum_placed[j] += setup_prob[i][j+1];
                setup[i][j] = setup_prob[i][j+1];
            }

        int[] ranks_to_place = gameType.getRankPositions(false);

        int[] ret = new int[40];
        for (int i = 0; i < 40; i++) ret[i] = -1;

        // dodajanje figur
        for (int r = 0; r < this.piecesCount; r++)
        {
            bool placed = false;

            int rank = ranks_to_place[r];

            // reseting the sums
            for (int i = 0; i < 12; i++)
            {
                sum_placed[i] = 0;
            }

            // computing the sums
            for (int i = 0; i < 40; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    if (ret[i] == -1)
                    {
                        sum_placed[j] += setup[i][j];
                    }
                }
            }

            // The walk subtracts each empty square's weight and takes the first square where pick
            // falls to 1e-9 or below. With all weights at 0, the first empty square is taken.
            double pick = sum_placed[rank] * UnityEngine.Random.Range(0f, 1f);

            for (int i = 0; i < 40 && !placed; i++)
            {
                if (ret[i] != -1)
                {
                    continue;
                }
                pick -= setup[i][rank];

                if (pick <= 1e-9)
                {
                    ret[i] = rank;
                    placed = true;
                    // Direction 1 of neighbour_prob scales the left and right neighbours, 0 the
                    // square at i - 10 and 2 the square at i + 10.
                    if (i % 10 < 9)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i + 1][j] *= neighbour_prob[j + 1][1][rank+1];
                        }
                    }
                    if (i % 10 > 0)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i - 1][j] *= neighbour_prob[j + 1][1][rank+1];
                        }
                    }
                    if (i >= 10)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i - 10][j] *= neighbour_prob[j + 1][0][rank+1];
                        }
                    }
                    if (i < 30)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i + 10][j] *= neighbour_prob[j + 1][2][rank+1];
                        }
                    }
                }
            }

        }
        return ret;
    }
}
