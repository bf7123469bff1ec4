/// <summary>
/// Preset army keys, matched by the ArmySettings constructor's switch.
/// </summary>
public class ArmyTypes
{
    public const string CLASSIC_40 = "40";
    public const string CLASSIC_20 = "20";
    public const string CLASSIC_10 = "10";

    public ArmyTypes()
    {
    }
}
