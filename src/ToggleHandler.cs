using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A group of toggles (its child toggles, in order) of which one is on. SelectToggle turns one on
/// quietly; a press of the player's turns that one on and raises OnToggleClicked with its index.
/// </summary>
public class ToggleHandler : MonoBehaviour
{
	public delegate void ToggleClickedDelegate(int toggleId);
	public ToggleClickedDelegate OnToggleClicked;

	private Toggle[] _toggles;
	private bool _selecting;

	void Awake()
	{
		_toggles = GetComponentsInChildren<Toggle>(true);
		for (int i = 0; i < _toggles.Length; i++)
		{
			int toggleId = i;
			_toggles[i].onValueChanged.AddListener(on => ToggleChanged(toggleId, on));
		}
	}

	public void SelectToggle(int toggleId)
	{
		_selecting = true;
		for (int i = 0; i < _toggles.Length; i++)
		{
			_toggles[i].isOn = i == toggleId;
		}
		_selecting = false;
	}

	/// <summary>
	/// A press on the toggle that is on leaves it on, and raises nothing.
	/// </summary>
	private void ToggleChanged(int toggleId, bool on)
	{
		if (_selecting)
		{
			return;
		}
		SelectToggle(toggleId);
		if (on && OnToggleClicked != null)
		{
			OnToggleClicked(toggleId);
		}
	}
}
