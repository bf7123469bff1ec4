/*
 * Connection-lost dialog. The blue button asks the listener to load the MPMainMenu level, and the
 * red button asks it to try reconnecting; with no listener set, a click does nothing.
 */
using UnityEngine;

public class ConnectionLostMenu : MenuBase
{
	//PUBLIC MEMBERS
	public delegate void LoadLevelDelegate(string levelName);
	public LoadLevelDelegate OnLoadLevel;

	public delegate void TryToConnect();
	public TryToConnect OnTryToConnect;


	
	//UNITY FUNCTIONS--------------------------
	void Start () 
	{

	}

	void Update () 
	{
	
	}

	//PUBLIC FUNCTIONS------------------------
	public void Show()
	{

	}

	public void BlueButtonClicked()
	{
		if (OnLoadLevel != null)
			OnLoadLevel("MPMainMenu");
	}

	public void RedButtonClicked()
	{
		if (OnTryToConnect != null)
			OnTryToConnect();
	}
}
