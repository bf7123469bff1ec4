using UnityEngine;
using UnityEngine.UI;

public class ResetProgressMenu : MenuBase
{
	// Use this for initialization
	void Start()
	{
	
	}

	// Update is called once per frame
	void Update()
	{
	
	}

	public void Show()
	{
		Open();
	}

	public void OnExitPressed()
	{
		Close();
	}

	public void OnResetPressed()
	{
		// The menu closes before ResetAll runs.
		Close();
		SaveAndLoad.Instance.ResetAll();
	}

}
