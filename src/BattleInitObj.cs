/// <summary>
/// Holds the values passed to OnInitGame: the opponent name and, for the human and online sides, a
/// time per move and a time value. A reconnect may set one time per move to -1.
/// </summary>
public class BattleInitObj {
    public string opponentName;
    public int humanTimePerMove;
    public int humanPlayerTime;
    public int onlineTimePerMove;
    public int onlinePlayerTime;

    public BattleInitObj(string opponentName, int humanTimePerMove, int humanPlayerTime, int onlineTimePerMove, int onlinePlayerTime) {
        this.opponentName = opponentName;
        this.humanTimePerMove = humanTimePerMove;
        this.humanPlayerTime = humanPlayerTime;
        this.onlineTimePerMove = onlineTimePerMove;
        this.onlinePlayerTime = onlinePlayerTime;
    }
}
