/// <summary>
/// Setup statistics for the AI, in the tables SetupCreator*, Guesser and AIPiece read. Index 0 of a
/// rank axis stands for an empty square (rank -1) and index r + 1 for rank r.
/// No statistics ship with the game, so this holds the plainest working data: every rank is equally
/// likely on every setup square, and a neighbour changes nothing (factor 1).
/// </summary>
public class SetupStatsData
{
    private const int SETUP_SQUARES = 40;
    private const int RANKS = 13;
    private const int DIRECTIONS = 3;

    private static double[][] setupProbs;
    private static double[][][] neighbourProbs;

    /// <summary>
    /// [setup square 0..39][rank + 1]: how likely each rank is on a square, counted from the back
    /// row of the setup.
    /// </summary>
    public static double[][] getSetupProbs(StrategoGameType gameType)
    {
        if (setupProbs == null)
        {
            setupProbs = RectangularArrays.ReturnRectangularDoubleArray(SETUP_SQUARES, RANKS);
            for (int square = 0; square < SETUP_SQUARES; square++)
            {
                for (int rank = 1; rank < RANKS; rank++)
                {
                    setupProbs[square][rank] = 1.0 / (RANKS - 1);
                }
            }
        }
        return setupProbs;
    }

    /// <summary>
    /// [rank + 1][direction: 0 front, 1 beside, 2 behind][neighbour's rank + 1]: the factor by which a
    /// neighbour of a given rank changes the chance of a rank.
    /// </summary>
    public static double[][][] getNeighbourProbs(StrategoGameType gameType)
    {
        if (neighbourProbs == null)
        {
            neighbourProbs = RectangularArrays.ReturnRectangularDoubleArray(RANKS, DIRECTIONS, RANKS);
            for (int rank = 0; rank < RANKS; rank++)
            {
                for (int direction = 0; direction < DIRECTIONS; direction++)
                {
                    for (int neighbour = 0; neighbour < RANKS; neighbour++)
                    {
                        neighbourProbs[rank][direction][neighbour] = 1.0;
                    }
                }
            }
        }
        return neighbourProbs;
    }
}
