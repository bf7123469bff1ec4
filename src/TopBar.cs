/*
 * Runs the in-game top bar. Show passes the turn and buffer colours to both player panels as hex
 * strings, reorders the button groups and slides the bar down from 200 units above its rest
 * position over one second. Enable and Disable change which group is drawn on top through sibling
 * order. ShowGraveyardButton moves the chat and secondary buttons to fill the gap when the
 * graveyard button is hidden. LeftPlayerPressed and RightPlayerPressed forward to optional
 * delegates.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TopBar : MonoBehaviour {
	[SerializeField]
	private PlayerTopbar playerLeft;
	[SerializeField]
	private PlayerTopbar playerRight;
	[SerializeField]
	private Color _colorTurnTime;
	private Color _colorBufferTime = new Color(255/255f, 0/255f, 0/255f, 255/255f);

	private bool _showing;

	public Transform primaryButtons;
	public Transform secondaryButtons;
	public Transform background;
	public Transform graveyardButton;
	public Transform chatButton;

	private Vector3 _startPosTopbar = new Vector3(0, 1024, 0);
	private Vector3 _startPosChatButton = new Vector3(0.5f,-8.4f, 0);
	private Vector3 _startPosPrimaryButtons =new Vector3(0.5f,-8.4f, 0);
	private Vector3 _startPosSecondaryButtons =new Vector3(0.5f,-48.2f, 0);

	public delegate void PlayerPressedDelegate();

	public PlayerPressedDelegate OnLeftPlayerPressed;
	public PlayerPressedDelegate OnRightPlayerPressed;

	/// <summary>
	/// The bar starts hidden unless Show has run. Show sets _showing before activating the object,
	/// so an Awake triggered by that activation keeps the bar visible.
	/// </summary>
	void Awake(){
		if (!_showing) {
			gameObject.SetActive (false);		
		}
	}

	public void Show(MPPlayer HumanPlayer, MPPlayer OnlinePlayer) {
		Debug.Log("TOPBAR; Show " + chatButton.transform.localPosition); 

		_showing = true;
		_colorBufferTime.ToString ();

		gameObject.SetActive (true);

		playerLeft.init(HumanPlayer, util.HexColorConverter.ColorToHex (_colorTurnTime), util.HexColorConverter.ColorToHex (_colorBufferTime));
		playerRight.init(OnlinePlayer, util.HexColorConverter.ColorToHex (_colorTurnTime), util.HexColorConverter.ColorToHex (_colorBufferTime));
		Enable();
		TweenDown ();
	}
	void Update () {
	}
	
	public void Hide() {
		gameObject.SetActive (false);
	}

	public void Enable(bool chatOnly = false) {
		// In UI, later siblings draw over earlier ones. When the opponent is found, or chatOnly is
		// set, primaryButtons is drawn last and secondaryButtons sits behind the background;
		// otherwise secondaryButtons is drawn on top.
		if(GameState.State == "opponentFound" && GameModel.Instance.IsQuickBattle){
			secondaryButtons.SetSiblingIndex(0);
			background.SetSiblingIndex(1);
			primaryButtons.SetSiblingIndex(2);
		}
		else if(chatOnly || GameState.State == "opponentFound") {
			secondaryButtons.SetSiblingIndex(0);
			background.SetSiblingIndex(1);
			primaryButtons.SetSiblingIndex(2);
		}else{
			background.SetSiblingIndex(0);
			primaryButtons.SetSiblingIndex(1);
			secondaryButtons.SetSiblingIndex(2);
		}
	}
	
	/// <summary>
	/// Puts the background last, so it covers both button groups.
	/// </summary>
	public void Disable() {
		secondaryButtons.SetSiblingIndex(0);
		primaryButtons.SetSiblingIndex(1);
		background.SetSiblingIndex(2);
	}

	public void ShowGraveyardButton(bool show)
	{
		if (show) {
			chatButton.localPosition = _startPosChatButton ;
			secondaryButtons.localPosition = _startPosSecondaryButtons;
			graveyardButton.gameObject.SetActive(true);
		} else {
			// Without the graveyard button, the chat and secondary buttons shift 84 units right;
			// for example, the chat button moves from x 0.5 to 84.5.
			chatButton.localPosition = _startPosChatButton + new Vector3(84,0,0);
			secondaryButtons.localPosition = _startPosSecondaryButtons + new Vector3(84,0,0);
			graveyardButton.gameObject.SetActive(false);
		}
	}
	
	//Tweens
	private void TweenDown() {
		transform.localPosition = _startPosTopbar;
		transform.localPosition += new Vector3 (0, 200, 0);
		gameObject.SetActive (true);
		var hash = new Hashtable();
		hash.Add("position",_startPosTopbar);
		hash.Add("islocal",true);
		hash.Add("time", 1);
		iTween.MoveTo(gameObject, hash);
	}
	public void LeftPlayerPressed(){
		if (OnLeftPlayerPressed != null)
			OnLeftPlayerPressed ();
	}

	public void RightPlayerPressed(){
		if (OnRightPlayerPressed != null)
			OnRightPlayerPressed ();
	}
}
