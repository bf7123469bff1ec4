using UnityEngine.UI;

/// <summary>
/// An input field that tells its menu of the player's own edits only: onValueChanged as the player
/// types, onClearField when the player empties it (typing it empty, or the clear button's ClearField),
/// onEditEnd when the player leaves it. Text the code sets raises none of them.
/// </summary>
public class InputFieldActiveFix : InputField
{
	public delegate void VoidDelegate();
	public event VoidDelegate onClearField;
	public new event VoidDelegate onValueChanged;
	public event VoidDelegate onEditEnd;

	void Awake()
	{
		base.onValueChanged.AddListener(ValueChanged);
		onEndEdit.AddListener(EditEnded);
	}

	public void ClearField()
	{
		text = string.Empty;
		if (onClearField != null)
		{
			onClearField();
		}
	}

	private void ValueChanged(string value)
	{
		if (!isFocused)
		{
			return;
		}
		if (value == string.Empty)
		{
			if (onClearField != null)
			{
				onClearField();
			}
		}
		else if (onValueChanged != null)
		{
			onValueChanged();
		}
	}

	private void EditEnded(string value)
	{
		if (onEditEnd != null)
		{
			onEditEnd();
		}
	}
}
