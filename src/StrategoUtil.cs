using UnityEngine;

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

    /// <summary>
    /// A unit of the player's unit style (the tutorial's, 229, without a profile) from ResourcePool:
    /// "Units/&lt;style&gt;/Unit_&lt;color&gt;", or for the board (field) the field unit
    /// "Units/&lt;style&gt;/FieldUnit_&lt;color&gt;", whose label shows the rank. It goes back to the
    /// pool through Despawn.
    /// </summary>
    public static GameObject GetUnit(int rank, string color, bool field = false)
    {
        ProfileData profile = MultiplayerManager.Profiles.UserProfileData;
        int style = profile == null ? 229 : profile.unitStyleId;
        GameObject unit = ResourcePool.Instance.Spawn("Units/" + style + "/" + (field ? "FieldUnit_" : "Unit_") + color);
        if (unit.GetComponent<UnitScript>() != null)
        {
            unit.GetComponent<UnitScript>().SetRank(rank);
        }
        return unit;
    }

    /// <summary>
    /// The label of a rank (0 flag, 1 spy, 2 scout .. 10 marshal, 11 bomb) in the numbering the
    /// player chose: with ten the highest the rank itself, else one is the highest (the marshal 1,
    /// the scout 9) and the spy is "S". The flag and the bomb have no number.
    /// </summary>
    public static string GetRankLabel(int rank)
    {
        if (rank == 0 || rank == 11)
        {
            return string.Empty;
        }
        if (GameModel.Instance.TenIsHighestRank)
        {
            return rank.ToString();
        }
        return rank == 1 ? "S" : (11 - rank).ToString();
    }

    /// <summary>
    /// Whole seconds as "mm:ss", e.g. 125 gives "02:05".
    /// </summary>
    public static string GetTimeString(int seconds)
    {
        return GetTimeString(seconds, true);
    }

    /// <summary>
    /// Whole seconds as "mm:ss" (minutes not capped), or with minutesOnly false as "h:mm:ss" for
    /// totals that run into hours, e.g. 3725 gives "1:02:05".
    /// </summary>
    public static string GetTimeString(int seconds, bool minutesOnly)
    {
        if (minutesOnly)
        {
            return util.StringUtils.timeString(seconds);
        }
        return (seconds / 3600) + ":" + util.StringUtils.timeString(seconds % 3600);
    }
}
