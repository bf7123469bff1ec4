/*
 * Controls one unit piece: its grid position, rank label, visibility and click callback. Awake
 * finds the GridScript among its children and spawns a label from the resource pool if none is
 * assigned. SetGridPos keeps that GridScript and infoObject in step. ShowUnit and HideUnit swap
 * the unit sprite and a hidden icon chosen by infoObject.color. Reset clears both icons, the
 * listener and the info.
 */
using UnityEngine;

public class UnitScript : MonoBehaviour
{
	public delegate void UnitClickedDelegate(UnitScript clickedUnit, bool clicked);
	public UnitClickedDelegate OnUnitClicked;
	
	public bool blocked;
	public UnitInfoObject infoObject;	// info object that gets send to server along with other unitInfoObjects to display this unit on the field
	public int MovesVisible;

	private GridScript _gridScript;
	
	public FieldUnitLabelSprite fieldUnitLabel;

	private int _rank = 0;



#region Awake Start Ontouch Destroy
	void Awake ()
	{

		// get the grid script from unit
		_gridScript = this.GetComponentInChildren<GridScript>();

		if ( !_gridScript )
			Debug.LogError("UnitScript; Awake; couldn't find GridScript on unit " + name);
		if(fieldUnitLabel == null)
		{
			fieldUnitLabel = ResourcePool.Instance.Spawn("FieldUnitLabelSprite").GetComponent<FieldUnitLabelSprite>();
			fieldUnitLabel.transform.SetParent(transform, false);
		}
	}

	void OnDestroy ()
	{
		OnUnitClicked = null;
	}


	public void SetRank (int rank)
	{
		// The rank is cached so ShowUnit can show it again after HideUnit hid the label.
		_rank = rank;
		fieldUnitLabel.ShowRank(_rank);
	}
	
#endregion
	
	// Use this for initialization
	void Start ()
	{


	}



	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void OnTouch ()
	{
		Debug.Log("OnUnitClicked");
		if ( OnUnitClicked != null )
			OnUnitClicked( this, true );
	}
	
	public Vector2 GetGridPos ()
	{
		Vector2 gridpos = new Vector2(_gridScript.gridX, _gridScript.gridY);
		return gridpos;
	}
	
	public void SetGridPos ( int gridX, int gridY )
	{
		// Both copies change together: GetGridPos reads the GridScript, while infoObject carries x
		// and y with the unit's info.
		_gridScript.gridX 		= gridX;
		_gridScript.gridY 		= gridY;
		infoObject.x 	= gridX;
		infoObject.y 	= gridY;
	}

	public void ShowUnit ()
	{
		gameObject.transform.FindChild("unit_spine").GetComponent<Renderer>().enabled = true;
		// The icon child name comes from the color string: color "red" selects hidden_icon_red.
		gameObject.transform.FindChild("hidden_icon_" + infoObject.color).GetComponent<Renderer>().enabled = false;
		fieldUnitLabel.ShowRank(_rank);
		
	}

	public void HideUnit ()
	{
		gameObject.transform.FindChild("unit_spine").GetComponent<Renderer>().enabled = false;
		gameObject.transform.FindChild("hidden_icon_" + infoObject.color).GetComponent<Renderer>().enabled = true;
		fieldUnitLabel.HideRank();
	}
	
	public void Reset ()
	{
		gameObject.transform.FindChild("hidden_icon_red").GetComponent<Renderer>().enabled = false;
		gameObject.transform.FindChild("hidden_icon_blue").GetComponent<Renderer>().enabled = false;
		OnUnitClicked = null;
		// After Reset, infoObject is null, so SetGridPos, ShowUnit and HideUnit need a new one
		// assigned first.
		infoObject = null;
	}


}
