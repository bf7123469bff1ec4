/*
 * Drives a popup menu with a title, a message and up to two buttons, red on leftButton and blue on
 * rightButton, all set from a DefaultMenuSettings object. Show and SetContent wrap
 * ShowWithSettings, which sets texts, button visibility, positions and stored actions, then opens
 * the menu. A click closes the menu unless keepOpen was set, then runs that button's stored
 * action. A ConnectionHandler event closes the menu after a connection loss during a pause.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NotificationMenu : MenuBase
{

	#region Public Members
	public Text popupTitle;
	public Text popupText;
	public Text buttonRedText;
	public Text buttonBlueText;
	#endregion Public Members

	#region Private Members
	private Action _buttonRedAction;
	private Action _buttonBlueAction;
	private bool _settingKeepOpen;
	#endregion Private Members

	#region Public Methods
	/// <summary>
	/// For Unity Inspector use only!
	/// </summary>
	public void SetContent(string title, string message)
	{
		// Both arguments are looked up as text keys; the red button is shown with empty text and
		// no action.
		Show(LanguageManager.Instance.GetText(title), LanguageManager.Instance.GetText(message), string.Empty);
	}

	public void Show(string title, string message, string buttonText, Action buttonAction = null)
	{
		// useButtonRed defaults to true, so this path always shows the red button, with a null
		// action when none is given.
		ShowWithSettings(new DefaultMenuSettings { titleText = title, messageText = message, buttonRedText = buttonText, buttonRedAction = buttonAction });
	}

	public void ShowWithSettings(DefaultMenuSettings settings)
	{
		_settingKeepOpen = settings.keepOpen;

		rightButton.SetActive(settings.useButtonBlue);
		// Actions are stored only for shown buttons, so a hidden button keeps whatever action an
		// earlier call stored.
		if (settings.useButtonBlue)
		{
			buttonBlueText.text = settings.buttonBlueText;
			_buttonBlueAction = settings.buttonBlueAction;
		}

		leftButton.SetActive(settings.useButtonRed);
		if (settings.useButtonRed)
		{
			buttonRedText.text = settings.buttonRedText;
			_buttonRedAction = settings.buttonRedAction;
		}

		// Two buttons sit at x = -224 and 224; a lone button is centred at x = 0, keeping its y
		// and z.
		if (settings.useButtonBlue && settings.useButtonRed)
		{
			leftButton.transform.localPosition = new Vector3(-224f, leftButton.transform.localPosition.y, leftButton.transform.localPosition.z);
			rightButton.transform.localPosition = new Vector3(224f, rightButton.transform.localPosition.y, rightButton.transform.localPosition.z);
		}
		else if (settings.useButtonBlue)
		{
			rightButton.transform.localPosition = new Vector3(0, rightButton.transform.localPosition.y, rightButton.transform.localPosition.z);
		}
		else if (settings.useButtonRed)
		{
			leftButton.transform.localPosition = new Vector3(0, leftButton.transform.localPosition.y, leftButton.transform.localPosition.z);
		}

		popupTitle.text = settings.titleText;
		popupText.text = settings.messageText;
		Debug.Log("ShowWithSettings" + settings.titleText);
		Open();
	}

	public void RedButtonClicked()
	{
		// With keepOpen false the menu closes first and the action runs after; with keepOpen true
		// only the action runs.
		if (!_settingKeepOpen)
		{
			Close();
		}
		if (_buttonRedAction != null)
		{
			_buttonRedAction();
		}
	}

	public void BlueButtonClicked()
	{
		if (!_settingKeepOpen)
		{
			Close();
		}
		if (_buttonBlueAction != null)
		{
			_buttonBlueAction();
		}
	}
	#endregion Public Methods

	#region Private Methods

	#region MonoBehaviour Inherited
	private void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy, so the handler lives as long as the
		// component.
		Singleton<ConnectionHandler>.Instance.OnConnectionLostAfterPause += ConnectionLostAfterPause;
	}

	private void OnDestroy()
	{
		Singleton<ConnectionHandler>.Instance.OnConnectionLostAfterPause -= ConnectionLostAfterPause;
	}

	private void Update()
	{
	}
	#endregion MonoBehaviour Inherited

	private void ConnectionLostAfterPause()
	{
		Close();
	}

	public override void ClosePressed()
	{
		base.ClosePressed();
	}
	#endregion Private Methods

}

/// <summary>
/// The defaults describe a single red button that closes the menu on click, with no blue button and
/// empty texts.
/// </summary>
public class DefaultMenuSettings
{
	public bool keepOpen = false;
	public bool useButtonBlue = false;
	public Action buttonBlueAction;
	public Action buttonRedAction;
	public string buttonBlueText = string.Empty;
	public bool useButtonRed = true;
	public string buttonRedText = string.Empty;
	public string titleText = string.Empty;
	public string messageText = string.Empty;
}
