/// <summary>
/// The base class for representing an AI.
/// </summary>
public class StrategoAI:BoardUpdatesListener {

    public const int DIFFICULTY_1 = 1;
    public const int DIFFICULTY_2 = 2;
    public const int DIFFICULTY_3 = 3;
	/** 1 or 2 denoting the colour of the AI's W */
	protected internal int myColor;

	/** The mainboard associated with the AI */
	protected internal StrategoBoard mainBoard;

	/**
	 * Constructor assigning a colour to the AI as well as the mainboard
	 * @param color 1 or 2
	 * @param mainBoard
	 */
	public StrategoAI(int color, StrategoBoard mainBoard) {
		myColor = color;
		this.mainBoard = mainBoard;
	}

    /// <summary>
    /// Shared by every AI instance because it is static; changing it affects all AIs, including
    /// ones already created.
    /// </summary>
    private static int _difficulty = DIFFICULTY_2;
    /**
     * Getter for the difficulty.
     * @return the difficulty
     */
    public static int Difficulty
    {
        get { return _difficulty; }
        // The setter does no range check, so values other than the DIFFICULTY constants are stored
        // unchanged.
        set { _difficulty = value; }
    }

    public static void SetDifficulty(int difficulty) {
        _difficulty = difficulty;
    }

    /**
     * Determine whether to accept a draw offer or not.
     * Stub to be overridden to enable draws.
     * @return whether to accept draw or not
     */
    public virtual bool acceptDraw() {
		// The base AI always declines draws; subclasses override this to accept them.
		return false;
	}

	/**
	 * Getter method for the move.
	 * Stub to be overridden.
	 * @return
	 */
	public virtual Move Move {
		get {
			// Returns null in the base class, so callers must handle a missing move unless a
			// subclass overrides this.
			return null;
		}
	} //get move

	/**
	 * Getter method for the setup.
	 * Stub to be overridden.
	 * @return
	 */
	public virtual string Setup {
		get {
			return null;
		}
	}

    /// <summary>
    /// Getter for the Board.
    /// </summary>
    public StrategoBoard MainBoard { get { return mainBoard; } }
}
