/// <summary>
///   Description: 
///   This class is keeping track of the current state of the game which could also be 'MainMenu' or 'FindingOpponent' etc. 
///   We always want to know in which state we are in and which corresponding menu/animations should be loaded.
///   Any other class e.g. PopupMenuHandler can listen to this delegate.
/// </summary>
public class GameState {

    /// <summary>
    /// States are plain strings, so listeners compare against these constants; no check keeps other
    /// values out.
    /// </summary>
    public const string MAIN_MENU = "mainMenu";
    public const string FINDING_OPPONENT = "findingOpponent";
    public const string OPPONENT_FOUND = "opponentFound";
    public const string BATTLE_BUSY = "battleBusy";
    public const string BATTLE_ENDED = "battleEnded";

    public static StateChangedDelegate OnStateChanged;

    public delegate void StateChangedDelegate(string state);

    static string _state = MAIN_MENU;

    /// <summary>
    /// Listeners are notified even when the new state equals the current one.
    /// </summary>
    public static void SetState(string state) {
        _state = state;

        if (OnStateChanged != null) {
            OnStateChanged(_state);
        }
    }

    public static string State {
        get { return _state; }
    }
}
