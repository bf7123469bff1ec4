/// <summary>
/// Ranks by name, as the Guesser passes them.
/// </summary>
public class Rank
{
    public const int TWO = StrategoPiece.SCOUT;
    public const int FOUR = StrategoPiece.SERGEANT;
}
