/// <summary>
/// Holds the board received from the server: the starting player, this client's player id, and the
/// setup and owner arrays, stored without copying.
/// </summary>
public class BoardSetupObj {
    public int startingPlayerId;
    public int yourPlayerId;
    public int[] setup;
    public int[] owners;

    public BoardSetupObj(int startingPlayerId, int yourPlayerId, int[] setup, int[] owners) {
        this.startingPlayerId = startingPlayerId;
        this.yourPlayerId = yourPlayerId;
        this.setup = setup;
        this.owners = owners;
    }
}
