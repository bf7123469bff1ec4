/// <summary>
/// The colours and ranks the AI's plans name through this class.
/// </summary>
public class Constants
{
    public const int COLOR_1 = StrategoPiece.RED;
    public const int COLOR_2 = StrategoPiece.BLUE;
    public const int SPY = StrategoPiece.SPY;
    public const int MARSHALL = StrategoPiece.MARSHAL;
}
