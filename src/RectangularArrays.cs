///
/// <summary>
/// * This class is used to create the arrays of rectangular arrays
/// </summary>

internal static class RectangularArrays
{
    /// <summary>
    /// Builds a jagged int array of Size1 rows, each a separate int[Size2] filled with zeros, so
    /// rows can be indexed as [row][col] like a rectangular block.
    /// </summary>
    internal static int[][] ReturnRectangularIntArray(int Size1, int Size2)
    {
        int[][] newArray;
        // A negative Size1 returns null instead of throwing. Zero is allowed:
        // ReturnRectangularIntArray(0, 5) returns an empty outer array.
        if (Size1 > -1)
        {
            newArray = new int[Size1][];
            // When Size2 is negative, the outer array is still returned, but every row stays null,
            // so indexing into a row would fail.
            if (Size2 > -1)
            {
                for (int array1 = 0; array1 < Size1; array1++)
                {
                    newArray[array1] = new int[Size2];
                }
            }
        }
        else
            newArray = null;

        return newArray;
    }

    /// <summary>
    /// Three-level version: Size1 by Size2 by Size3, all zeros. For example, (2, 3, 4) gives 2 × 3
    /// = 6 separate int[4] arrays.
    /// </summary>
    internal static int[][][] ReturnRectangularIntArray3(int Size1, int Size2, int Size3)
    {
        int[][][] newArray;
        if (Size1 > -1)
        {
            newArray = new int[Size1][][];
            if (Size2 > -1)
            {
                for (int array1 = 0; array1 < Size1; array1++)
                {
                    newArray[array1] = new int[Size2][];
                    // A negative Size3 leaves each middle-level entry null while the outer two
                    // levels are allocated.
                    if (Size3 > -1)
                    {
                        for (int array2 = 0; array2 < Size2; array2++)
                        {
                            newArray[array1][array2] = new int[Size3];
                        }
                    }
                }
            }
        }
        else
            newArray = null;

        return newArray;
    }

    /// <summary>
    /// Same pattern with bool, so every cell starts false.
    /// </summary>
    internal static bool[][] ReturnRectangularBoolArray(int Size1, int Size2)
    {
        bool[][] newArray;
        if (Size1 > -1)
        {
            newArray = new bool[Size1][];
            if (Size2 > -1)
            {
                for (int array1 = 0; array1 < Size1; array1++)
                {
                    newArray[array1] = new bool[Size2];
                }
            }
        }
        else
            newArray = null;

        return newArray;
    }
    /// <summary>
    /// Only the slots are allocated; no AIPiece values are constructed, so cells hold the element
    /// type's default value.
    /// </summary>
    internal static AIPiece[][] ReturnRectangularAIPieceArray(int Size1, int Size2)
    {
        AIPiece[][] newArray;
        if (Size1 > -1)
        {
            newArray = new AIPiece[Size1][];
            if (Size2 > -1)
            {
                for (int array1 = 0; array1 < Size1; array1++)
                {
                    newArray[array1] = new AIPiece[Size2];
                }
            }
        }
        else
            newArray = null;

        return newArray;
    }

    /// <summary>
    /// Same nesting as ReturnRectangularIntArray3, but for double. It overloads the two-argument
    /// method below by argument count.
    /// </summary>
    internal static double[][][] ReturnRectangularDoubleArray(int Size1, int Size2, int Size3)
    {
        double[][][] newArray;
        if (Size1 > -1)
        {
            newArray = new double[Size1][][];
            if (Size2 > -1)
            {
                for (int array1 = 0; array1 < Size1; array1++)
                {
                    newArray[array1] = new double[Size2][];
                    if (Size3 > -1)
                    {
                        for (int array2 = 0; array2 < Size2; array2++)
                        {
                            newArray[array1][array2] = new double[Size3];
                        }
                    }
                }
            }
        }
        else
            newArray = null;

        return newArray;
    }

    /// <summary>
    /// SetupCreator10 and SetupCreator16 call this with (40, 13) to get a 40 × 13 grid of 0.0 that
    /// they then overwrite with copied probabilities.
    /// </summary>
    internal static double[][] ReturnRectangularDoubleArray(int Size1, int Size2)
    {
        double[][] newArray;
        if (Size1 > -1)
        {
            newArray = new double[Size1][];
            if (Size2 > -1)
            {
                for (int array1 = 0; array1 < Size1; array1++)
                {
                    newArray[array1] = new double[Size2];
                }
            }
        }
        else
            newArray = null;

        return newArray;
    }

    /// <summary>
    /// As with AIPiece, the cells start at the default value of StrategoPiece and must be filled by
    /// the caller.
    /// </summary>
    internal static StrategoPiece[][] ReturnRectangularStrategoPieceArray(int Size1, int Size2)
    {
        StrategoPiece[][] newArray;
        if (Size1 > -1)
        {
            newArray = new StrategoPiece[Size1][];
            if (Size2 > -1)
            {
                for (int array1 = 0; array1 < Size1; array1++)
                {
                    newArray[array1] = new StrategoPiece[Size2];
                }
            }
        }
        else
            newArray = null;

        return newArray;
    }
}
