using UnityEngine;

/// <summary>
/// Per-unit data sent to the server; x and y mirror the unit's grid position.
/// </summary>
public class UnitInfoObject
{
	public	int		unitId;		// used for the gameobject.name of the unit
	public	int		rank;		// rank of the unit
	public	int		x;			// x position on the field
	public	int		y;			// y position on the field
	public	string	color;		// color of the unit
	public	int		playerId;	// player 1 or 2
	public	double[] probs;		// a list of possible ranks

	public UnitInfoObject (int unitId, int rank, int x, int y, int player, double[] probs = null)
	{
		this.unitId = unitId;
		this.rank = rank;
		this.x = x;
		this.y = y;
		// Color is derived from the player number, so both stay consistent when this constructor
		// is used.
		this.color = StrategoUtil.GetColorString(player);
		this.playerId = player;
		this.probs = probs;
	}
	
	/// <summary>
	/// Leaves every field at its default, including a null color.
	/// </summary>
	public UnitInfoObject ()
	{
		
	}
}
