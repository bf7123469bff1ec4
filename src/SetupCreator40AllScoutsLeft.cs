/*
 * Produces setups in which every rank 2 piece goes to columns 0 and 1 and every rank 11 piece goes
 * to a fixed list of squares. The remaining ranks are then drawn by the same weighted roulette and
 * neighbour scaling as SetupCreator40, using its tables. Scoring is inherited unchanged.
 */
using UnityEngine;
using System;

public class SetupCreator40AllScoutsLeft : SetupCreator40
{
    public SetupCreator40AllScoutsLeft(StrategoGameType gameType) : base(gameType)
    {
    }

    /// <summary>
    /// Declared with new, so it hides SetupCreator40.semiRandomSetup instead of overriding it. A
    /// call made through a SetupCreator or SetupCreator40 reference runs the base draw.
    /// </summary>
    internal new virtual int[] semiRandomSetup()
    {
        double[][] setup = RectangularArrays.ReturnRectangularDoubleArray(40, 12);
        double[] sum_placed = new double[12];

        for (int i = 0; i < 40; i++)
            for (int j = 0; j < 12; j++)
            {
                sum_placed[j] += setup_prob[i][j + 1];
                setup[i][j] = setup_prob[i][j + 1];
            }

        int[] ranks_to_place = gameType.getRankPositions(false);

        // Rank 2 pieces fill mh in order, rank 11 pieces fill ih, and every other rank goes into
        // ranks. With 40 entries, the army must hold exactly 8 rank 2, 6 rank 11 and 26 other
        // pieces, since any other mix overruns one of the three arrays.
        int[] mh = new int[] { 0, 1, 10, 11, 20, 21, 30, 31 };
        int[] ih = new int[] { 34, 35, 38, 39, 2, 3 };

        int c = 0;
        int s = 0;
        int m = 0;

        int[] ret = new int[40];
        int[] ranks = new int[26];

        for (int i = 0; i < 40; i++) ret[i] = -1;

        // put scouts and bombs aside
        for (int i = 0; i < 40; i++)
        {
            if (ranks_to_place[i] == 2)
            {
                ret[mh[s++]] = 2;
            }
            else
            if (ranks_to_place[i] == 11)
            {
                ret[ih[c++]] = 11;
            }
            else
            {
                ranks[m++] = ranks_to_place[i];
            }
        }
        // dodajanje figur
        for (int r = 0; r < ranks.Length; r++)
        {
            bool placed = false;

            int rank = ranks[r];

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
                    if (i % 10 < 9)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i + 1][j] *= neighbour_prob[j + 1][1][rank + 1];
                        }
                    }
                    if (i % 10 > 0)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i - 1][j] *= neighbour_prob[j + 1][1][rank + 1];
                        }
                    }
                    if (i >= 10)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i - 10][j] *= neighbour_prob[j + 1][0][rank + 1];
                        }
                    }
                    if (i < 30)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            setup[i + 10][j] *= neighbour_prob[j + 1][2][rank + 1];
                        }
                    }
                }
            }

        }
        return ret;
    }
}
