using UnityEngine;

/// <summary>
/// Board-level manager component; it has no behaviour of its own yet.
/// </summary>
public class FieldManager : MonoBehaviour
{
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
}
