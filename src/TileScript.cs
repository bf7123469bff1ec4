/*
 * Drives one board tile's visuals and its click callback. Start spawns a red highlight from the
 * resource pool if none is assigned, hides both highlight renderers and picks a random background.
 * Other code then toggles the highlight, touch light, red highlight and dark overlay. OnTouch
 * plays a sound and passes the tile to OnTileClicked. Only ActivateTile sets Highlighted, which
 * ShowTouchLight requires.
 */
using UnityEngine;
using System;

public class TileScript : MonoBehaviour
{
	public delegate void TileClickedDelegate (TileScript tileScript);
	public TileClickedDelegate	OnTileClicked;
	public bool					Blocked;
	public bool					Highlighted; // is highlight visible
	public GameObject			Highlight;
	public GameObject			TouchHighlight;
	public GameObject			tileImage0;
	public GameObject			tileImage1;
	public GameObject			tileImage2;
	public GameObject			darkOverlay;
	public GameObject			RedHighlight;
	public int					gridX;
	public int					gridY;




	void Start ()
	{
		if ( RedHighlight == null )
		{
			// With worldPositionStays false, the spawned highlight keeps its local offset and so
			// sits relative to this tile.
			RedHighlight = ResourcePool.Instance.Spawn("RedHighlight").gameObject;
			RedHighlight.transform.SetParent(transform, false);
			RedHighlight.SetActive(false);
		}

		Highlight.GetComponent<Renderer>().enabled = false;
		TouchHighlight.GetComponent<Renderer>().enabled = false;
		PickRandomBackground();
	}


	void OnDestroy ()
	{
		RedHighlight = null;
		OnTileClicked = null;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}



	private void PickRandomBackground ()
	{
		// The integer Range excludes its max, so rnd is 0 to 10; values 0 to 5, 6 of 11 outcomes,
		// show image 0.
		int rnd = UnityEngine.Random.Range(0, 11);

		if ( rnd < 6 ) // 50/50 chance to display :p
		{
			tileImage0.GetComponent<Renderer>().enabled = true;
			tileImage1.GetComponent<Renderer>().enabled = false;
			if ( tileImage2 != null )
				tileImage2.GetComponent<Renderer>().enabled = false;
		}
		else
		{
			// With two images, every other draw shows image 1; with three, a second draw of 0 or 1
			// splits them between images 2 and 1.
			if ( tileImage2 == null )
			{
				tileImage0.GetComponent<Renderer>().enabled = false;
				tileImage1.GetComponent<Renderer>().enabled = true;
			}
			else
			{
				rnd = UnityEngine.Random.Range(0, 2);

				if ( rnd == 1 )
				{
					tileImage0.GetComponent<Renderer>().enabled = false;
					tileImage1.GetComponent<Renderer>().enabled = true;
					tileImage2.GetComponent<Renderer>().enabled = false;
				}
				else
				{
					tileImage0.GetComponent<Renderer>().enabled = false;
					tileImage1.GetComponent<Renderer>().enabled = false;
					tileImage2.GetComponent<Renderer>().enabled = true;
				}
			}
		}
	}

	public bool ShowTouchLight ()
	{
		if ( Highlighted )
		{
			TouchHighlight.GetComponent<Renderer>().enabled = true;
			return true;
		}

		return false;
	}

	public void HideTouchLight ()
	{
		// Unity's null check lets callers that still hold a destroyed tile call this without
		// error.
		if ( this == null )
			return;

		TouchHighlight.GetComponent<Renderer>().enabled = false;
	}
	
	public void ActivateTile ()
	{
		if ( this == null )
			return;

		Highlight.GetComponent<Renderer>().enabled = true;
		Highlighted = true;
	}
	
	/// <summary>
	/// Unlike ActivateTile, this leaves Highlighted unchanged, so ShowTouchLight still returns
	/// false.
	/// </summary>
	public void ShowHighlight ()
	{
		if ( this == null )
			return;

		Highlight.GetComponent<Renderer>().enabled = true;
	}
	
	public void HideHighlight ()
	{
		if ( this == null )
			return;

		Highlight.GetComponent<Renderer>().enabled = false;
	}

	public void ShowRedHighlight (bool _show)
	{
		if ( this == null )
			return;

		if ( RedHighlight == null )
			return;

		RedHighlight.SetActive(_show);
	}
	
	
	public void DeactivateTile ()
	{
		if ( this == null )
			return;
		
		Highlight.GetComponent<Renderer>().enabled = false;
		Highlighted = false;
		// Deactivating also clears the red highlight, returning the tile to its plain state.
		ShowRedHighlight(false);
	}
	
	public void OnTouch (bool noClickSound = false)
	{
		if ( !noClickSound)
			SoundEngine.Instance.PlayAudio("BattleSelectUnit");

		// The delegate is invoked without a check, so a listener must be assigned before touches
		// arrive.
		OnTileClicked( this );
	}

	public void ShowDarkOverlay (bool _show)
	{

		darkOverlay.SetActive(_show);
	}
}
