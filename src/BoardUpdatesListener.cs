public class BoardUpdatesListener
{

    public BoardUpdatesListener()
    {
    }

    /// <summary>
    /// This method is called, whenever a change to the board is induced,
    /// no matter if a sole atomic move was accomplished or an alle-atomic moves 
    /// were accomplished.
    /// </summary>
    /// <param name="m"> the moves </param>
    public virtual void piecesMoved(Move m)
    {

    }

    /// <summary>
    /// This method is called, whenever a new game is set-up. </summary>
    /// <param name="newSetup"> the new Board. </param>
    public virtual void newSetup(StrategoBoard newSetup)
    {
    }
}
