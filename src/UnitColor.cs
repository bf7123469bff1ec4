using UnityEngine;

/*
	This class is used by the server
	to note which player / color
*/
public class UnitColor
{
	/// <summary>
	/// Strings the server uses to mark which player a unit belongs to.
	/// </summary>
	public const string RED = "red";
	public const string BLUE = "blue";
}
