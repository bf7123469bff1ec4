/*
 * Turns an error code and message, whether from the two networking services or from any caller,
 * into popup settings and hands them to a listener; it never draws anything itself. SingletonAwake
 * subscribes both services' OnException events, so their errors arrive through ExceptionOccurred
 * in HandleException. HandleException starts from a default "Ooops" popup with one blue OK button
 * and no action, then a switch on the code overrides title, text, buttons and button callbacks.
 * The callbacks lead back into the game: LoadMainMenu disconnects and asks for the main menu
 * scene, and the red Abort button re-enters HandleException, so one popup can lead to a second.
 * ExceptionsCodes holds the integer codes the switch matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///   Description: 
///   We want to handle all exceptions that are thrown by any subsystem in a central place.
///   By using an exception handler we can react to these intended errors in a clean manner.
///   E.g. validate the player session in case of errors, display error messages on the screen or
///   perform some sort of failure recovery in case of faulty server responses.
///   For reconnecting mechanics look at the smartfox component class.
/// </summary>
public class ExceptionHandler : Singleton<ExceptionHandler> {

    /// <summary>
    /// Callback signatures through which the handler reaches scene loading, popup display and other
    /// UI that it does not own.
    /// </summary>
    public delegate void LoadLevelDelegate(string levelName);
    public delegate void ErrorNotification(DefaultMenuSettings defaultSettings);
    public delegate void LoaderDelegate(string textIds, bool showIcon, int timeLeft);
    public delegate void AdminMessageClosedDelegate();

    /// <summary>
    /// OnLoadLevel, OnErrorNotification and OnAdminMessageClosed are each null-checked before being
    /// raised, so with no subscriber the event is simply dropped.
    /// </summary>
    public LoadLevelDelegate OnLoadLevel;
    /// <summary>
    /// Receives the finished popup settings; without a subscriber HandleException still runs its
    /// side effects, such as analytics and clearing saved login data, but nothing is shown.
    /// </summary>
    public ErrorNotification OnErrorNotification;
    public LoaderDelegate OnShowLoader;
    public AdminMessageClosedDelegate OnAdminMessageClosed;

    /// <summary>
    /// Subscribes on singleton awake, so exceptions either service raises before this point never
    /// reach the handler.
    /// </summary>
    public override void SingletonAwake() {
        MultiplayerManager.Smartfox.OnException += ExceptionOccurred;
        MultiplayerManager.Service.OnException += ExceptionOccurred;
    }

    /// <summary>
    /// Matches the services' (code, message) event signature and forwards both unchanged.
    /// </summary>
    void ExceptionOccurred(int exceptionCode, string exceptionMessage) {
        HandleException(exceptionCode, exceptionMessage);
    }

    // this method is called from above and can be called anywhere in the game, hence centralizing exception handling
    public void HandleException(int exceptionCode, string exceptionMessage = "") {
        Debug.Log("<color=red>ErrorHandler ERROR OCCURED!!!: exceptionCode= " + exceptionCode + ",exceptionMessage= " + exceptionMessage + "</color>");

        // "No player found in database. Client should do RegisterPlayer" is ignored here, no popup is shown for it
        if (exceptionMessage.Contains("No player found in database. Client should do RegisterPlayer")) {
            return;
        }

        // These values stand for every code the switch does not list: title "Ooops", the raw
        // message, and one blue OK button with no action, so OK only closes the popup.
        var menuHandler = new DefaultMenuSettings();
        menuHandler.titleText = "Ooops";
        menuHandler.messageText = exceptionMessage;
        menuHandler.useButtonBlue = true;
        menuHandler.useButtonRed = false;
        menuHandler.buttonBlueText = LanguageManager.Instance.GetText("OK");

        // take the appropriate actions depending on the exception type
        switch (exceptionCode) {
            // Most connection cases below replace the text with localized strings and send OK back
            // to the main menu through LoadMainMenu.
            case ExceptionsCodes.OPPONENT_LEFT_BEFORE_GAME_STARTED:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_OPPONENT_LEFT");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_OPPONENT_LEFT");
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

            case ExceptionsCodes.CONNECTION_ABORTED:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_CONNECTION_ABORTED");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CONNECTION_ABORTED");
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

            case ExceptionsCodes.RECONNECT_TIME_OUT:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_RECONNECTION_TIME_OUT");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_RECONNECTION_TIME_OUT");
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

            // Reuses the reconnection time-out title but shows a fixed English message.
            case ExceptionsCodes.REQUEST_TIMED_OUT:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_RECONNECTION_TIME_OUT");
                menuHandler.messageText = "Connection lost";
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

            case ExceptionsCodes.FINDING_OPPONENT_TIME_OUT:
                menuHandler.titleText = "Could not find opponent";
                menuHandler.messageText = "...";
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

            // Keeps the raw message as text. Retry asks the connection to reconnect; Abort goes
            // through ConnectionAborted, which raises CONNECTION_ABORTED and so produces a second
            // popup whose OK returns to the main menu.
            case ExceptionsCodes.CONNECTION_LOST_RETRY:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_NO_CONNECTION");
                menuHandler.useButtonRed = true;
                menuHandler.buttonRedText = LanguageManager.Instance.GetText("ABORT");
                menuHandler.buttonRedAction = ConnectionAborted;
                menuHandler.useButtonBlue = true;
                menuHandler.buttonBlueText = LanguageManager.Instance.GetText("RETRY");
                menuHandler.buttonBlueAction = ReconnectGame;
                break;

            // Unlike the retry variant, this shows the raw message with a single OK that leaves
            // for the main menu.
            case ExceptionsCodes.CONNECTION_LOST_DEFAULT:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_NO_CONNECTION");
                menuHandler.messageText = exceptionMessage;
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

            case ExceptionsCodes.CONNECTION_FAILED:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_CONNECTION_FAILED");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CONNECTION_FAILED");
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

           
            // Shows the server's text verbatim; closing raises OnAdminMessageClosed instead of
            // leaving the current scene.
            case ExceptionsCodes.ADMIN_MESSAGE:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_ADMIN_MESSAGE");
                menuHandler.messageText = exceptionMessage;
                menuHandler.useButtonBlue = true;
                menuHandler.buttonBlueAction = AdminMessageClosed;
                menuHandler.buttonBlueText = LanguageManager.Instance.GetText("OK");
                break;
                
            // The button is labelled Retry, but its action is LoadMainMenu, which disconnects and
            // reloads the main menu.
            case ExceptionsCodes.MAINTENANCE:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_MAINTENANCE");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_MAINTENANCE");
                menuHandler.useButtonBlue = true;
                menuHandler.buttonBlueAction = LoadMainMenu;
                menuHandler.buttonBlueText = LanguageManager.Instance.GetText("RETRY");
                break;

            // The only case that sets keepOpen; its button opens the update URL from GameModel
            // through Application.OpenURL.
            case ExceptionsCodes.GAME_UPDATE_NEEDED:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_UPDATE_NEEDED");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_UPDATE_NEEDED");
                menuHandler.buttonBlueAction = UpdateGame;
                menuHandler.buttonBlueText = LanguageManager.Instance.GetText("UPDATE");
                menuHandler.keepOpen = true;
                break;

            // facebook login exception
            case ExceptionsCodes.FACEBOOK_LOGIN_FAILED:
                // Identical to the defaults except that OK leaves for the main menu.
                menuHandler.titleText = "Ooops";
                menuHandler.messageText = exceptionMessage;
                menuHandler.useButtonBlue = true;
                menuHandler.buttonBlueAction = LoadMainMenu;
                menuHandler.buttonBlueText = LanguageManager.Instance.GetText("OK");
                break;

            case ExceptionsCodes.REQUEST_NO_RESULT_AVAILABLE:
                menuHandler.titleText = "Ooops";
                menuHandler.messageText = exceptionMessage;
                menuHandler.buttonBlueAction = LoadMainMenu;
                break;

            // For this code the message names the request whose result was bad, and substring
            // matches pick the branch. Login results are tracked for analytics before the popup is
            // built.
            case ExceptionsCodes.REQUEST_BAD_RESULT:
                if (exceptionMessage.Contains("LoginResult")) {
                    // The FIRST5MIN event is sent only when the value from
                    // GetTimeElapsedAfterInstall is under 300; the general LoginFailed event below
                    // is sent either way.
                    if (ApplicationManager.Instance.GetTimeElapsedAfterInstall() < 300) {
                        ApiManager.AnalyticsAPI.Track("FIRST5MIN_LoginFailed",
                            new Dictionary<string, object> {{"Type", "Stratego"}, {"Reason", "BadResult"}});
                    }

                    ApiManager.AnalyticsAPI.Track("LoginFailed",
                        new Dictionary<string, object> {{"Type", "Stratego"}, {"Reason", "BadResult"}});
                    
                    // if there was some login data stored from a previous failed login, delete it, so we won't try auto logging in anymore
                    if (Singleton<LoginHandler>.Instance.SavedLoginData != null) {
                        // Clearing the saved data is paired with sending OK back to the main menu.
                        MultiplayerManager.LoginHandler.SavedLoginData = null;
                        menuHandler.titleText = "Ooops";
                        menuHandler.messageText = exceptionMessage;
                        menuHandler.buttonBlueAction = LoadMainMenu;
                    } else {
                        // Without saved login data, OK keeps the default of no action and only
                        // closes the popup.
                        menuHandler.titleText = "Ooops";
                        menuHandler.messageText = exceptionMessage;
                    }

                } else if (exceptionMessage.Contains("SendResetPasswordEmailResult")) {
                    // A bad reset-password result is shown as an unknown e-mail, with OK and no
                    // action.
                    menuHandler.titleText = LanguageManager.Instance.GetText("UNKNOWN_EMAIL");
                    menuHandler.messageText = LanguageManager.Instance.GetText("UNKNOWN_EMAIL_TEXT");
                    menuHandler.useButtonBlue = true;
                    menuHandler.buttonBlueText = LanguageManager.Instance.GetText("OK");
                    menuHandler.useButtonRed = false;
                } else {
                    // Any other bad result shows the raw message and returns to the main menu.
                    menuHandler.titleText = "Ooops";
                    menuHandler.messageText = exceptionMessage;
                    menuHandler.buttonBlueAction = LoadMainMenu;
                }
                break;

            case ExceptionsCodes.REQUEST_FAILED:
                // Exact match, so only the bare request name "VerifyUsertoken" returns without a
                // popup; SendResetPasswordEmail below matches as a substring.
                if (exceptionMessage == "VerifyUsertoken") {
                    // we pass that request
                    return;
                } else if (exceptionMessage.Contains("SendResetPasswordEmail")) {
                    menuHandler.titleText = LanguageManager.Instance.GetText("UNKNOWN_EMAIL");
                    menuHandler.messageText = LanguageManager.Instance.GetText("UNKNOWN_EMAIL_TEXT");
                    menuHandler.useButtonBlue = true;
                    menuHandler.buttonBlueText = LanguageManager.Instance.GetText("OK");
                    menuHandler.useButtonRed = false;
                } else {
                    menuHandler.titleText = "Ooops";
                    menuHandler.messageText = exceptionMessage;

                    // Exact match again: a failed GetSmartFoxConfig request shows the localized
                    // connection-failed text instead of the request name.
                    if (exceptionMessage == "GetSmartFoxConfig") {
                        menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CONNECTION_FAILED");
                    }

                    menuHandler.buttonBlueAction = LoadMainMenu;
                }
                break;

            // In all four challenge cases OK leaves for the main menu only when the game is not
            // already there; in the main menu OK just closes the popup.
            case ExceptionsCodes.CHALLENGE_TARGET_IS_PLAYING:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_CHALLENGE");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CHALLENGE_TARGET_IS_PLAYING");
                if (!GameModel.Instance.IsMainMenu) {
                    menuHandler.buttonBlueAction = LoadMainMenu;
                }
                break;

            case ExceptionsCodes.CHALLENGE_INVITATION_REFUSED:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_CHALLENGE");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CHALLENGE_INVITATION_REFUSED");
                if (!GameModel.Instance.IsMainMenu) {
                    menuHandler.buttonBlueAction = LoadMainMenu;
                }
                break;

            case ExceptionsCodes.CHALLENGE_INVITATION_EXPIRED:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_CHALLENGE");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CHALLENGE_INVITATION_EXPIRED");
                if (!GameModel.Instance.IsMainMenu) {
                    menuHandler.buttonBlueAction = LoadMainMenu;
                }
                break;

            case ExceptionsCodes.CHALLENGE_INVALID_USERNAME:
                menuHandler.titleText = LanguageManager.Instance.GetText("EXCEPTION_TITLE_CHALLENGE");
                menuHandler.messageText = LanguageManager.Instance.GetText("EXCEPTION_MESSAGE_CHALLENGE_INVALID_USERNAME");
                if (!GameModel.Instance.IsMainMenu) {
                    menuHandler.buttonBlueAction = LoadMainMenu;
                }
                break;

            // The register validation cases change only the text, so OK closes the popup and the
            // player stays on the current screen.
            case ExceptionsCodes.REGISTER_NO_VALID_EMAIL:
                menuHandler.titleText = LanguageManager.Instance.GetText("EMAIL_INVALID_TITLE");
                menuHandler.messageText = LanguageManager.Instance.GetText("EMAIL_INVALID_MESSAGE");
                break;

            case ExceptionsCodes.REGISTER_PASSWORDS_DONT_MATCH:
                menuHandler.titleText = LanguageManager.Instance.GetText("REGISTER_ERROR_TITLE");
                menuHandler.messageText = LanguageManager.Instance.GetText("REGISTER_PASSWORD_ERROR");
                break;
        }

        // we do not want to show a button, if we are currently executing the RegisterPlayer request
        if (exceptionMessage.IndexOf(("RegisterPlayerResult")) != -1) {
            menuHandler.buttonBlueAction = null;
        }

        if (OnErrorNotification != null) {
            // The only output of the method: the listener receives the settings and is responsible
            // for showing them.
            OnErrorNotification(menuHandler);
        }
    }

    void AdminMessageClosed() {
        if (OnAdminMessageClosed != null) {
            OnAdminMessageClosed();
        }
    }

    /// <summary>
    /// Retry button action; it leaves reconnection and any later error reporting to the connection
    /// object.
    /// </summary>
    void ReconnectGame() {
        MultiplayerManager.Connection.TryReconnectingGame();
    }

    void ConnectionAborted() {
        // Re-enters HandleException with the aborted code and an empty message, replacing the
        // retry popup with the localized aborted popup.
        HandleException(ExceptionsCodes.CONNECTION_ABORTED);
    }

    void LoadMainMenu() {
        // The disconnect happens first and runs even when no OnLoadLevel subscriber exists to
        // change the scene.
        Singleton<SmartfoxComponent>.Instance.Disconnect();

        if (OnLoadLevel != null) {
            OnLoadLevel("MPMainMenu");
        }
    }

    void UpdateGame() {
        // The URL comes from GameModel at click time, not when the popup is built.
        Application.OpenURL(GameModel.Instance.UpdateGameUrl);
    }

    void Logout() {
        MultiplayerManager.LoginHandler.Logout();
    }
}

/// <summary>
/// Codes are grouped by thousands: the 1000s cover connection and game flow, the 2000s login-system
/// requests, the 3000s registration and Facebook login, and the 4000s challenges.
/// </summary>
public class ExceptionsCodes {

    // exception thrown when any player left before the game had started
    public const int OPPONENT_LEFT_BEFORE_GAME_STARTED = 1000;

    // connection has been lost exception
    public const int CONNECTION_LOST_RETRY = 1001;
    /// <summary>
    /// Shows a single OK back to the main menu, where the retry code offers Retry and Abort.
    /// </summary>
    public const int CONNECTION_LOST_DEFAULT = 1002;

    // connection aborted by user
    public const int CONNECTION_ABORTED = 1003;

    // reconnection time out
    public const int RECONNECT_TIME_OUT = 1004;

    // finding opponent time out
    public const int FINDING_OPPONENT_TIME_OUT = 1005;

    // connection to server failed
    public const int CONNECTION_FAILED = 1006;

    // game update needed exception
    public const int GAME_UPDATE_NEEDED = 1007;

    // maintenance mode
    public const int MAINTENANCE = 1008;

    // admin message
    public const int ADMIN_MESSAGE = 1009;

    // a request to the login system failed
    public const int REQUEST_FAILED = 2000;

    // no result is available from the login system
    public const int REQUEST_NO_RESULT_AVAILABLE = 2001;

    // error data with the login system: wrong login / data to check / already logged in / etc.
    public const int REQUEST_BAD_RESULT = 2002;

    /// <summary>
    /// Has no case in HandleException, so it gets the default popup.
    /// </summary>
    public const int REQUEST_NO_RESULT_FLAG = 2004;

    /// <summary>
    /// Handled with the reconnection time-out title and a fixed "Connection lost" message.
    /// </summary>
    public const int REQUEST_TIMED_OUT = 2006;

    public const int REGISTER_PASSWORDS_DONT_MATCH = 3000;
    public const int REGISTER_NO_VALID_EMAIL = 3001;

    public const int FACEBOOK_LOGIN_FAILED = 3002;

    // challenge errors
    public const int CHALLENGE_TARGET_IS_PLAYING = 4001;
    public const int CHALLENGE_INVITATION_REFUSED = 4002;
    public const int CHALLENGE_INVITATION_EXPIRED = 4003;
    public const int CHALLENGE_INVALID_USERNAME = 4004;
}
