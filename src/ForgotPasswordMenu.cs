/*
 * Password-reset form that checks the typed address before sending anything. A valid address goes
 * to the reset-email service and the form closes; an invalid one goes to the exception handler
 * with code 3001 and the form stays open. OnUnableToSend builds a one-button notice from localized
 * texts and hands it to the ShowNotificationPopup listener.
 */
using UnityEngine;
using System.Text.RegularExpressions;  

public class ForgotPasswordMenu : MenuBase
{
	//PUBLIC MEMBERS
	public delegate void NotificationDelegate(DefaultMenuSettings menuSettings);
	public NotificationDelegate ShowNotificationPopup;

	//PRIVATE MEMBERS
	[SerializeField]
	private UnityEngine.UI.InputField emailInputField;


	//PUBLIC FUNCTIONS------------------------
	public void SubmitEmailPressed()
	{
		string email = emailInputField.text;

		//Check validity of email
		if(IsValidEmailAdress(email)){
			Singleton<Services>.Instance.SendResetPasswordEmail(emailInputField.text);
			Close();
		}else{
			Singleton<ExceptionHandler>.Instance.HandleException(3001, string.Empty);
		}
	}

	public void Show()
	{
		Open();
	}

	public void OnUnableToSend(){

		DefaultMenuSettings menuSettings = new DefaultMenuSettings();
		menuSettings.titleText = LanguageManager.Instance.GetText("UNKNOWN_EMAIL");
		menuSettings.messageText = LanguageManager.Instance.GetText("UNKNOWN_EMAIL_TEXT");
		menuSettings.useButtonBlue = true;
		menuSettings.buttonBlueText = LanguageManager.Instance.GetText("OK");
		menuSettings.useButtonRed = false;

		if (ShowNotificationPopup != null)
			ShowNotificationPopup(menuSettings);

	}


	//PRIVATE FUNCTIONS-------------------------
	private bool IsValidEmailAdress(string emailString){
		// Case-insensitive match against the whole string: dot-separated local-part atoms, an @,
		// then at least two domain labels that do not start or end with a hyphen.
		return Regex.IsMatch(emailString,@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
	}
}
