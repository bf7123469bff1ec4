using UnityEngine;

/// <summary>
/// The graveyard's unit pictures of one unit style (the prefab Units/&lt;style&gt;/GraveyardUnitLibrary
/// that ResourcePool loads): per colour, one a rank.
/// </summary>
public class GraveyardUnitLibrary : MonoBehaviour
{
	public Sprite[] redUnits;
	public Sprite[] blueUnits;

	/// <summary>
	/// Null for a rank the library has no picture of.
	/// </summary>
	public Sprite GetSprite(int rank, string color)
	{
		Sprite[] units = color == UnitColor.BLUE ? blueUnits : redUnits;
		return rank >= 0 && rank < units.Length ? units[rank] : null;
	}
}
