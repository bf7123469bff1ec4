/*
 * Copies a unit's local y into its local z when asked, so depth follows vertical position; currZ
 * keeps the last value set.
 */
using UnityEngine;

public class DepthSorter : MonoBehaviour
{
	private	Vector3		posVector;
	private	GridScript	gridScript;
	private	float		originalZ;
	public	float		currZ;
	
	
	void Awake ()
	{
		posVector  = new Vector3(0,0,0);
		gridScript = this.GetComponent<GridScript>();
	}


	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}



	public void SortDepth ()
	{
		posVector.x = this.transform.localPosition.x;
		posVector.y = this.transform.localPosition.y;
		// z takes y, not the old z: local (2, 3.5, 0) becomes (2, 3.5, 3.5).
		posVector.z = this.transform.localPosition.y;
		
		currZ = posVector.z;
		
		this.transform.localPosition = posVector;
	}

}
