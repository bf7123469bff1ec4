using UnityEngine;

/// <summary>
/// Logs when a single touch lands on this tile's 2D collider.
/// </summary>
public class Tile : MonoBehaviour
{
	public bool blocked;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if ( Input.touchCount == 1 )
		{
			Vector3 touchPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
			Vector2 touchPos	  = new Vector2(touchPosition.x, touchPosition.y);
			// Compares against the topmost collider at the point, so a tile covered by another
			// collider is not reported.
			if ( GetComponent<Collider2D>() == Physics2D.OverlapPoint(touchPos) )
			{
				Debug.Log("tileClicked");
			}
		}
	}
}
