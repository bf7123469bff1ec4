/*
 * Email-and-password login panel that forwards its buttons as events, which MainMenu subscribes
 * to. Start prefills the email from GameModel.lastTypedEmail and hooks the InputFieldActiveFix
 * events that show or hide the clear button. onSubmitInput stores the typed email back for the
 * next Start, and Update enables the sign-in button only while both fields hold text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class LoginMenu : MenuBase
{
    public event LoginDelegate onLogin;
    public delegate void LoginDelegate(string email, string password);

    public event EmptyDelegate onOpenRegister;
    public delegate void EmptyDelegate();

    public event EmptyDelegate onForgotPasswordPressed;

    [SerializeField]
    private InputField LoginEmail;

    [SerializeField]
    private InputField LoginPass;

    [SerializeField]
    private CanvasGroup SignInButton;

    [SerializeField]
    private GameObject ClearButton;

    #region Unity Functions

    void Start()
    {
        TweenDist = new Vector3(0, 165, 0);
        // The clear button starts hidden and appears only when a remembered email is prefilled or
        // the email field changes.
        ClearButton.SetActive(false);

        LoginEmail.GetComponent<InputFieldActiveFix>().onClearField += LoginEmailOnClearField;
        LoginEmail.GetComponent<InputFieldActiveFix>().onValueChanged += LoginEmailOnValueChanged;

        LoginEmail.text = GameModel.Instance.lastTypedEmail;

        if (GameModel.Instance.lastTypedEmail != string.Empty)
        {
            ClearButton.SetActive(true);
        }
    }

    void Update()
    {
        CheckIfKeyboardMoved();
        // Checked every frame: an empty field leaves sign-in non-interactable and dimmed to alpha
        // 0.6, and two filled fields restore full alpha.
        if (LoginEmail.text == String.Empty || LoginPass.text == String.Empty)
        {
            SignInButton.interactable = false;
            SignInButton.alpha = 0.6f;
        }
        else
        {
            SignInButton.interactable = true;
            SignInButton.alpha = 1f;
        }
    }

    #endregion

    #region Public

    public void Login()
    {
        if (onLogin != null)
        {
            // Passes the raw field texts; MainMenu wraps them in LoginData.
            onLogin.Invoke(LoginEmail.text, LoginPass.text);            
        }
    }

    private void LoginEmailOnClearField()
    {
        ClearButton.SetActive(false);
    }

    private void LoginEmailOnValueChanged()
    {
        ClearButton.SetActive(true);
    }

    public void Register()
    {
        if (onOpenRegister != null)
        {
            onOpenRegister.Invoke();
        }
    }

    public void onSubmitInput()
    {
        GameModel.Instance.lastTypedEmail = LoginEmail.text;

        // Deselecting is skipped while the EventSystem is already in the middle of a selection
        // change, where a new selection is not allowed.
        if (!EventSystem.current.alreadySelecting)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public void OnForgotPasswordPressed()
    {
        if (onForgotPasswordPressed != null)
        {
            onForgotPasswordPressed.Invoke();
        }
    }

    public void closeWindow()
    {
        Close();
    }

    public void Show()
    {
        Open();
    }

    #endregion
}
