/*
 * Lets the user type a display name and register it. Show and OnValueChangedUsername ask the
 * service whether a name is free, and the answer arrives in OnDisplayNameAvailable, which marks
 * the input field. SetUsername and OnTextChanged call the ValidateUsername delegate instead, and
 * OnUsernameChecked toggles the use button. isEditing is set while the user types and handed to
 * the field's RegisterInputField. On use, RegisterUsername receives the name and loginData and the
 * menu closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UsernameMenu : MenuBase {
	public delegate void ValidateUsernameDelegate(string username);
	public ValidateUsernameDelegate ValidateUsername;

	public delegate void RegisterUsernameDelegate(string username, LoginData data);
	public RegisterUsernameDelegate RegisterUsername;

	public delegate void CloseDelegate();
	public CloseDelegate OnUsernameMenuClose;

	public Image useBtnImg;
	public Image crossImg;
	public Text TapToChange;
	public Text useBtnTxt;
	private bool isEditing = false;

	public InputField inputField;

	public LoginData loginData = null;

	public void Show() {
		// Removed first, so a menu shown again keeps one handler; OnDestroy removes it.
		MultiplayerManager.Service.OnDisplayNameAvailable -= OnDisplayNameAvailable;
		MultiplayerManager.Service.OnDisplayNameAvailable += OnDisplayNameAvailable;
		// An empty field is marked unavailable locally, without a service call.
		if (inputField.text == string.Empty) {
			OnDisplayNameAvailable(false);
		} else {
			Singleton<Services>.Instance.IsDisplayNameAvailable(inputField.text);
		}

		Open();
	}

	private void Update() {
		CheckIfKeyboardMoved();
	}

	private void OnDestroy() {
		MultiplayerManager.Service.OnDisplayNameAvailable -= OnDisplayNameAvailable;
	}

	private void OnDisplayNameAvailable(bool isAvailable) {
		if (isAvailable) {
			ConfigureInputField(inputField, true);
		} else {
			ConfigureInputField(inputField, false, LanguageManager.Instance.GetText("USERNAME_EXISTS"));
		}
	}

	private bool IsInputFieldOk(InputField inputField) {
		RegisterInputField registerInputField = inputField.GetComponent<RegisterInputField>();
		return registerInputField.IsOk;
	}

	/// <summary>
	/// Does nothing when the field has no RegisterInputField. invalidText stays empty for the ok
	/// case.
	/// </summary>
	private void ConfigureInputField(InputField inputField, bool isOk, string invalidText = "") {
		RegisterInputField registerInputField = inputField.GetComponent<RegisterInputField>();
		if (registerInputField != null) {
			registerInputField.Configure(isOk, invalidText, isEditing);
		}
	}

	public void SetUsername(string username) {
		inputField.text = username;
		if (ValidateUsername != null) {
			ValidateUsername(inputField.text);
		}

		// Cleared after validation, so a name set from code is configured as not being edited.
		isEditing = false;
	}

	public void OnTextChanged() {
		if (inputField.text == string.Empty) {
			OnDisplayNameAvailable(false);
		} else {
			if (ValidateUsername != null) {
				ValidateUsername(inputField.text);
			}
		}
	}

	public void CheckDisplayNameAvailable(string name) {
	}

	public void OnUsernameChecked(bool valid) {
		// true shows the change hint, full-alpha button text and an interactable right button.
		// false halves the text alpha, disables the button and shows the cross.
		if (valid) {
			TapToChange.gameObject.SetActive(true);
			Color c = useBtnTxt.color;
			c.a = 1;
			useBtnTxt.color = c;
			rightButton.GetComponent<Button>().interactable = true;
			crossImg.gameObject.SetActive(false);
		} else {
			TapToChange.gameObject.SetActive(false);
			Color c = useBtnTxt.color;
			c.a = 0.5f;
			useBtnTxt.color = c;
			rightButton.GetComponent<Button>().interactable = false;
			crossImg.gameObject.SetActive(true);
		}
	}

	public override void ClosePressed() {
		if (OnUsernameMenuClose != null) {
			OnUsernameMenuClose();
		}

		Close();
	}

	public void OnUsePressed() {

		// An empty name neither registers nor closes the menu.
		if (inputField.text == string.Empty) {
			return;
		}

		if (RegisterUsername != null) {
			RegisterUsername(inputField.text, loginData);
		}
		Close();
	}

	public void OnValueChangedUsername() {
		isEditing = true;
		if (inputField.text == string.Empty) {
			OnDisplayNameAvailable(false);
		} else {
			// Unlike OnTextChanged, this queries the service directly, but only when
			// ValidateUsername is set.
			if (ValidateUsername != null) {
				Singleton<Services>.Instance.IsDisplayNameAvailable(inputField.text);
			}
		}
	}

	public void OnEndEditUsername() {
		isEditing = false;
	}
}
