using UnityEngine;

/// <summary>
/// Holds an object's grid coordinates; UnitScript reads and writes them.
/// </summary>
public class GridScript : MonoBehaviour
{
	public int gridX;
	public int gridY;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
