/*
 * Holds how many pieces of each of twelve kinds an army contains, plus a name. One constructor
 * takes the counts from a preset picked by an ArmyTypes string, the other from an array the caller
 * supplies. Both fill the fields through SetUnitAmount.
 */
using UnityEngine;

public class ArmySettings
{

    public string name = "custom";

    public int flags;
    public int marshals;
    public int generals;
    public int colonels;
    public int majors;
    public int captains;
    public int lieutenants;
    public int sergeants;
    public int miners;
    public int scouts;
    public int spys;
    public int bombs;

    public ArmySettings(string armyType)
    {
        switch(armyType)
        {
                //offical numbers
            case ArmyTypes.CLASSIC_40:
                // Each preset's counts add up to the number in its type string: 40, 20 and 10.
                SetUnitAmount(new[] { 1, 1, 1, 2, 3, 4, 4, 4, 5, 8, 1, 6 });
                break;
                //shorter game to practise or semi-casual
            case ArmyTypes.CLASSIC_20:
                SetUnitAmount(new[] { 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 1, 3 });
                break;
                //short game to practise
            case ArmyTypes.CLASSIC_10:
                SetUnitAmount(new[] { 1, 1, 1, 0, 0, 0, 0, 0, 2, 2, 1, 2 });
                break;
            // An unknown type leaves every count at zero, but the name is still set to the given
            // string.
            default:
                Debug.Log("ArmySettings has unknown army received => " + armyType);
                break;
        }
        name = armyType;
    }

    public ArmySettings(string armyType, int[] units)
    {
        SetUnitAmount(units);
        name = armyType;
    }

    /// <summary>
    /// Index 0 maps to flags and index 11 to bombs, in field order. An array shorter than twelve
    /// throws IndexOutOfRangeException, and extra entries are ignored.
    /// </summary>
    private void SetUnitAmount(int[] units)
    {
        flags = units[0];
        marshals = units[1];
        generals = units[2];
        colonels = units[3];
        majors = units[4];
        captains = units[5];
        lieutenants = units[6];
        sergeants = units[7];
        miners = units[8];
        scouts = units[9];
        spys = units[10];
        bombs = units[11];
    }
}
