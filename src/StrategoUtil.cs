/// <summary>
/// Helpers shared by the board and the server code. Squares number the 10x10 board row by row:
/// square = 10 * y + x.
/// </summary>
public class StrategoUtil
{
    public static int GetSquare(int x, int y)
    {
        return y * 10 + x;
    }

    public static int GetXFromSquare(int square)
    {
        return square % 10;
    }

    public static int GetYFromSquare(int square)
    {
        return square / 10;
    }

    /// <summary>
    /// Player 1 plays red and player 2 blue, in the strings the server uses.
    /// </summary>
    public static string GetColorString(int player)
    {
        return player == StrategoPiece.BLUE ? UnitColor.BLUE : UnitColor.RED;
    }
}
