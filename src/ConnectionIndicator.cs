using UnityEngine;
using UnityEngine.UI;

public class ConnectionIndicator : MonoBehaviour {

	public Text textQuality;
	
	// Use this for initialization
	void Start () {
		
		MultiplayerManager.Connection.OnConnectionQuality += ShowConneconnectionQuality;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	/// <summary>
	/// The percentage is cut to a whole number, not rounded: 99.9 is shown as 99%.
	/// </summary>
	private void ShowConneconnectionQuality(float perc)
	{
		int p = (int) perc;
		textQuality.text = p + "%";
	}
	
	/// <summary>
	/// Unsubscribes so the handler, which survives scene loads, does not call into a destroyed
	/// Text.
	/// </summary>
	void OnDestroy()
	{
		MultiplayerManager.Connection.OnConnectionQuality -= ShowConneconnectionQuality;
	}
}
