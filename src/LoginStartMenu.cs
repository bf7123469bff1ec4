/*
 * First login screen offering the sign-in choices. Each choice tracks a TryLogin or TryRegister
 * analytics event tagged with its type, adds a FIRST5MIN event while GetTimeElapsedAfterInstall is
 * below 300, and then raises an event that MainMenu handles. The mobile-service choice instead
 * calls MultiplayerManager.LoginHandler directly, and the guest and tutorial handlers only log.
 * Show and Close raise OnToggleTutorialButton with true and false, which MainMenu turns into
 * showing or hiding its tutorial button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LoginStartMenu : MenuBase
{
    #region Fields

    [SerializeField]
    Image logo;

    [SerializeField]
    Image flags;

    [SerializeField]
    private Image loginStratego;
    
    [SerializeField]
    private Image Loginfacebook;
    
    [SerializeField]
    private Image darkoutLayer;
    
    [SerializeField]
    private Button LoginMobileService;
    
    [SerializeField]
    private GameObject BGanimations;
    
    [SerializeField]
    private GameObject BGoverlay;

    [SerializeField]
    Text loginWith;

    [SerializeField]
    Text subTitle;

    [SerializeField]
    Text facebookBonus;

    [SerializeField]
    Text strategoBonus;

    [SerializeField]
    Text socialBonus;

    public delegate void VoidDelegate();
    public delegate void BoolDelegate(bool value);
    /// <summary>
    /// MainMenu subscribes to all four events; each raise is skipped when nobody listens.
    /// </summary>
    public event VoidDelegate onOpenLogin;
    public event VoidDelegate OnLoginWithFacebook;
    public event VoidDelegate onOpenRegister;
    public event BoolDelegate OnToggleTutorialButton;

    #endregion

    /// <summary>
    /// Opaque white whose alpha alone is changed to fade the logo in.
    /// </summary>
    Color _logoColor = new Color(1f, 1f, 1f, 1f);

    #region Unity Functions
   
    #endregion

    #region Private Functions

    public void onLoginStratego()
    {
        ApiManager.AnalyticsAPI.Track("TryLogin", new Dictionary<string, object>() { { "Type", "Stratego" } });
        // The FIRST5MIN event is sent in addition to the general one, never in its place.
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_TryLogin", new Dictionary<string, object>() { { "Type", "Stratego" } });
        }

        if (onOpenLogin != null)
        {
            // MainMenu answers by showing LoginMenu.
            onOpenLogin.Invoke();
        }

    }

    public void onRegisterStratego()
    {
        ApiManager.AnalyticsAPI.Track("TryRegister", new Dictionary<string, object>() { { "Type", "Stratego" } });
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_TryRegister", new Dictionary<string, object>() { { "Type", "Stratego" } });
        }

        if (onOpenRegister != null)
        {
            // MainMenu answers by showing RegisterMenu and closing LoginMenu.
            onOpenRegister.Invoke();
        }
    }

    public void LoginWithFacebook()
    {
         ApiManager.AnalyticsAPI.Track("TryLogin", new Dictionary<string, object>() { { "Type", "Facebook" } });
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_TryLogin", new Dictionary<string, object>() { { "Type", "Facebook" } });
        }

        if (OnLoginWithFacebook != null)
        {
            OnLoginWithFacebook.Invoke();
        }
    }

    public void LoginWithGuest()
    {
        Debug.Log("LoginStartMenu; LoginWithGuest pressed");
    }

    public void TutorialPressed()
    {
        Debug.Log("LoginStartMenu; TutorialPressed");
    }

    public void OnLoginMobileService()
    {
        Debug.Log("LoginStartMenu; OnLoginMobileService; called");
        ApiManager.AnalyticsAPI.Track("TryLogin", new Dictionary<string, object>() { { "Type", "GooglePlay" } });
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_TryLogin", new Dictionary<string, object>() { { "Type", "GooglePlay" } });
        }

        // Unlike the other choices, no event is raised, so MainMenu's Login steps do not run
        // before this request.
        MultiplayerManager.LoginHandler.LoginWithGooglePlay();
    }

    #endregion

    #region Public Functions

    public void closeWindow()
    {
        Close();     
    }

    /// <summary>
    /// Hides the tutorial button before the base close; MainMenu calls this on its Login and
    /// Facebook paths and on LoginCompleted.
    /// </summary>
    public override void Close()
    {
        if (OnToggleTutorialButton != null)
        {
            OnToggleTutorialButton.Invoke(false);
        }

        base.Close();
    }

    public void Show()
    {

        if (OnToggleTutorialButton != null)
        {
            OnToggleTutorialButton.Invoke(true);
        }

        Debug.Log("LoginStartMenu; Show; called!");

        // The bonus labels are rewritten with the same fixed text on every Show.
        strategoBonus.text = "275";
        facebookBonus.text = "275";
        socialBonus.text = "275";

        gameObject.SetActive(true);
        LoginMobileService.gameObject.SetActive(false);


        ShowAppearAnimation();
        // Three show events are tracked, the middle one only while GetTimeElapsedAfterInstall is
        // below 300.
        ApiManager.AnalyticsAPI.Track("LoginMenu:Show", null);
         if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300f)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_LoginMenuShow", null);
        }
        ApiManager.AnalyticsAPI.Track("LoginMenuShow", null);
    }


    /// <summary>
    /// Resets the logo to transparent, then iTween.ValueTo runs from 0 to 1 over 0.3 with linear
    /// easing and calls tweenOnUpdateCallBack by its name string on this object, so renaming that
    /// method stops the fade without a compile error. The three buttons go through AnimateItem with
    /// first arguments 0.2, 0.4 and 0.6, in that order.
    /// </summary>
    private void ShowAppearAnimation()
    {
        _logoColor.a = 0f;
        logo.color = _logoColor;

        iTween.ValueTo(
            gameObject, 
            iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", 0.3f,
                "onupdatetarget", gameObject,
                "onupdate", "tweenOnUpdateCallBack",
                "easetype", iTween.EaseType.linear
                )
            );


        //Animate in every item of the login page
        
        AnimateItem(0.2f, Loginfacebook.gameObject, 0.2f);

        AnimateItem(0.4f, loginStratego.gameObject, 0.2f);
        AnimateItem(0.6f, LoginMobileService.gameObject, 0.2f);

    }

    /// <summary>
    /// Receives the tween's current value, so halfway through the 0.3 run the logo alpha is 0.5.
    /// </summary>
    private void tweenOnUpdateCallBack(float newValue)
    {
        _logoColor.a = newValue;
        logo.color = _logoColor;
    }

    #endregion
}
