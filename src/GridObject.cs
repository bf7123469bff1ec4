/*
 * Holds one board cell's grid coordinates and whether units may move onto it.
 */
using UnityEngine;


public class GridObject
{
	public int gridX;
	public int gridY;
	public bool moveAllowed;	// lakes are false


	public GridObject (int gridX, int gridY, bool moveAllowed = true)
	{
		this.gridX = gridX;
		this.gridY = gridY;
		this.moveAllowed = moveAllowed;
	}
}
