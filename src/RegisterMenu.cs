/*
 * Validates a registration form with email, user name and password fields. Each field's state is
 * held by its RegisterInputField component. The Check methods test locally for a non-empty value,
 * the email pattern and a password of at least six characters. Email and name availability are
 * requested from the Services singleton and answered through MultiplayerManager.Service events,
 * which are applied only if the field still holds the text that was sent. ProcessRegisterButon
 * enables the button when all three fields report OK. RegisterPressed runs the checks again before
 * raising onRegister, and a completed registration closes the menu.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RegisterMenu : MenuBase 
{
	/// <summary>
	/// Note the argument order: user, then password, then email.
	/// </summary>
	public delegate void RegisterDelegate(string user, string password, string email);
	public event RegisterDelegate onRegister;
	
	[SerializeField] private InputField RegisterEmail;
	[SerializeField] private InputField RegisterUser;
	[SerializeField] private InputField RegisterPass;
	[SerializeField] private Button RegisterButton;
	[SerializeField] private PopupWindow MessageWindow;
	[SerializeField] private PopupWindow ConfirmWindow;
	/// <summary>
	/// The last texts sent for availability checks; replies for older texts are ignored.
	/// </summary>
	private string _checkedEmail, _checkedUser;

	private void Awake()
	{
	}

	void OnDestroy()
	{
		// Unsubscribes so the service no longer calls handlers on this destroyed menu.
		MultiplayerManager.Service.OnRegisterCompleted -= closeWindow;
		MultiplayerManager.Service.OnEmailAvailable -= OnEmailAvailable;
		MultiplayerManager.Service.OnDisplayNameAvailable -= OnDisplayNameAvailable;
	}
	
	void Start()
	{
		TweenDist = new Vector3(0, 500, 0);
		MultiplayerManager.Service.OnRegisterCompleted += closeWindow;
		MultiplayerManager.Service.OnEmailAvailable += OnEmailAvailable;
		MultiplayerManager.Service.OnDisplayNameAvailable += OnDisplayNameAvailable;
	}

	void Update ()
	{
		CheckIfKeyboardMoved();
	}

	void OnEmailAvailable(bool isAvailable)
	{
		if(RegisterEmail.text != _checkedEmail)
			return;
		if(isAvailable)
		{
			ConfigureInputField(RegisterEmail, true);
		} else {
			ConfigureInputField(RegisterEmail, false, LanguageManager.Instance.GetText("EMAIL_EXISTS"));
		}
		ProcessRegisterButon();
	}
	
	void OnDisplayNameAvailable(bool isAvailable)
	{
		if(RegisterUser.text != _checkedUser)
			return;
		if(isAvailable)
		{
			ConfigureInputField(RegisterUser, true);
		} else {
			ConfigureInputField(RegisterUser, false,  LanguageManager.Instance.GetText("USERNAME_EXISTS"));
		}
		ProcessRegisterButon();
	}

	private void ActivateRegisterButton(bool interactable)
	{
		if (interactable)
		{
			RegisterButton.interactable = true;
		}
		else
		{
			RegisterButton.interactable = false;
		}
	}
	
	public void RegisterPressed()
	{
		CheckEmail();
		CheckUsername();
		CheckPassword1();
		
		// Email and name become OK only when their availability replies arrive, so this succeeds
		// only if earlier replies marked them OK; otherwise the button stays disabled until a
		// reply enables it.
		if(IsInputFieldOk(RegisterUser) && IsInputFieldOk(RegisterEmail) && IsInputFieldOk(RegisterPass) && onRegister != null)
		{
			onRegister(RegisterUser.text, RegisterPass.text, RegisterEmail.text);
		}
		else
		{
			ActivateRegisterButton(false);
		}
	}
	

	
	private bool IsValidEmailAdress(string emailString)
	{
		// Matches the whole string, ignoring case: a local part of allowed characters with single
		// dots between runs, an @, then one or more dot-separated domain labels that do not start
		// or end with a hyphen.
		return Regex.IsMatch(emailString,
		                     @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
		                     RegexOptions.IgnoreCase);
	}
	
	private void ProcessRegisterButon()
	{
		if(IsInputFieldOk(RegisterUser) && IsInputFieldOk(RegisterEmail) && IsInputFieldOk(RegisterPass))
		{
			ActivateRegisterButton(true);
		}
		else
		{
			ActivateRegisterButton(false);
		}
	}
	
	public void OnValueChangedEmail()
	{
		// Typing marks the field not OK until it is checked again, although the button can still
		// be enabled when the format is valid and the other two fields are OK.
		ConfigureInputField(RegisterEmail, false);
		if(RegisterEmail.text.Length > 0 && IsValidEmailAdress(RegisterEmail.text)&&IsInputFieldOk(RegisterUser) && IsInputFieldOk(RegisterPass))
		{
			ActivateRegisterButton(true);
		}
		else
		{
			ActivateRegisterButton(false);
		}
	}
	
	public void OnValueChangedUsername()
	{
		ConfigureInputField(RegisterUser, false);
		if(RegisterUser.text.Length > 0 && IsInputFieldOk(RegisterEmail) && IsInputFieldOk(RegisterPass))
		{
			ActivateRegisterButton(true);
		}
		else
		{
			ActivateRegisterButton(false);
		}
	}
	
	public void OnValueChangedPassword1()
	{
		ConfigureInputField(RegisterPass, false);
		// Only non-emptiness is tested here; the six-character minimum is applied in
		// CheckPassword1.
		if(RegisterPass.text.Length > 0  && IsInputFieldOk(RegisterEmail) && IsInputFieldOk(RegisterUser))
		{
			ActivateRegisterButton(true);
		}
		else
		{
			ActivateRegisterButton(false);
		}
	}
	
	public void CheckEmail()
	{
		// An empty field is marked not OK with no message, because invalidText defaults to an
		// empty string.
		if(RegisterEmail.text.Length == 0)
		{
			ConfigureInputField(RegisterEmail, false);
		}
		else if(!IsValidEmailAdress(RegisterEmail.text))
		{
			ConfigureInputField(RegisterEmail, false,  LanguageManager.Instance.GetText("EMAIL_INVALID"));
		}
		else
		{
			_checkedEmail = RegisterEmail.text;
			// The field is not marked OK here; OnEmailAvailable does that when the reply arrives.
			Singleton<Services>.Instance.IsEmailAvailable(RegisterEmail.text);
		}
		ProcessRegisterButon();
	}
	
	public void CheckUsername()
	{
		if(RegisterUser.text.Length == 0)
		{
			ConfigureInputField(RegisterUser, false);
		}
		else
		{
			_checkedUser = RegisterUser.text;
			Singleton<Services>.Instance.IsDisplayNameAvailable(RegisterUser.text);
		}
		ProcessRegisterButon();
	}
	
	public void CheckPassword1()
	{
		if(RegisterPass.text.Length == 0)
		{
			ConfigureInputField(RegisterPass, false);
		}
		else if(RegisterPass.text.Length < 6)
		{
			ConfigureInputField(RegisterPass, false, LanguageManager.Instance.GetText("PASSWORDS_INVALID"));
		}
		else
		{
			ConfigureInputField(RegisterPass, true);
		}
		ProcessRegisterButon();
	}
	
	public void closeWindow(JSONObject result)
	{
		Close();
	}

	private bool IsInputFieldOk(InputField inputField)
	{
		// Every field passed here must carry a RegisterInputField component.
		RegisterInputField registerInputField = inputField.GetComponent<RegisterInputField>();
		return registerInputField.IsOk;
	}
	
	private void ConfigureInputField(InputField inputField, bool isOk, string invalidText = "")
	{
		RegisterInputField registerInputField = inputField.GetComponent<RegisterInputField>();
		registerInputField.Configure(isOk, invalidText, false);
	}

	public void Show()
	{
		ApiManager.AnalyticsAPI.Track("RegisterMenu:Show");
		// A value under 300 s means the first five minutes after install, which logs an extra
		// event.
		if(Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300.0f)
		{
			ApiManager.AnalyticsAPI.Track("FIRST5MIN_StrategoRegisterMenuShow");
		}
		ApiManager.AnalyticsAPI.Track("StrategoRegisterMenuShow");
		Open();
	}
}
