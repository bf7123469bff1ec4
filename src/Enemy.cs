/// <summary>
/// Represents an enemy AIPiece to the StrategoAI. These two differ because
/// most of the AI's assumptions will require us to store data about
/// our own pieces somehow, while it isn't possible to do so for enemy
/// pieces.
/// </summary>
/// <seealso cref= AIStrategoBoard </seealso>
/// <seealso cref= AIPiece </seealso>
public class Enemy {

    double value;
    bool moved;
    int xPos;
    int yPos;
    int color;
    bool hue;
    internal double[] probs;
    bool bluff;
    internal int rank;

    PieceValues piecevalues;

    public Enemy(double v, int x, int y, bool m, double[] probs, int c, int rank, PieceValues piecevalues, bool bluff) {
        xPos = x;
        yPos = y;
        moved = m;
        value = v;
        color = c;
        this.bluff = bluff;
        this.piecevalues = piecevalues;
        this.probs = new double[12];
        this.rank = rank;
        // Only ranks 1 to 10 that win or tie against the given rank keep their probability; bomb
        // and flag stay zero.
        setProbs(rank, probs);
    }

    public Enemy(double v, int x, int y, bool m, double[] probs, int c, int rank, PieceValues piecevalues) : this(v, x, y, m, probs, c, rank, piecevalues, false) {
    }
    /// <summary>
    /// An auxiliary constructor for testing purposes only
    /// </summary>
    /// <param name="v"> the value of the piece </param>
    /// <param name="x"> the x coordinate </param>
    /// <param name="y"> the y coordinate </param>
    /// <param name="r"> the rank </param>
    public Enemy(double v, int x, int y, int r) {
        value = v;
        xPos = x;
        yPos = y;
        rank = r;
    }

    virtual public int Rank {
        get {
            return rank;
        }
    }

    virtual public bool Bluff {
        get {
            return bluff;
        }
    }

    virtual public int Color {
        get {
            return color;
        }
    }

    virtual public bool hasUnknownEnemies() {
        return hue;
    }

    virtual public bool UnknownEnemies {
        set {
            hue = value;
        }
    }

    /// <summary>
    /// move this piece to the position the other piece is presumably attacking
    /// by an indecisive battle.
    /// </summary>
    /// <param name="m"> the move in question </param>
    virtual public void doMove(Move m) {
        // Moves only when the move starts on this piece's square.
        if (m.fromY() == yPos) {
            if (m.fromX() == xPos) {
                yPos = m.toY();
                xPos = m.toX();
            }
        }
    }

    virtual public void undoMove(Move m) {
        if (m.toY() == yPos) {
            if (m.toX() == xPos) {
                yPos = m.fromY();
                xPos = m.fromX();
            }
        }
    }

    /// <summary>
    /// set the probabilities for the attacking piece after the
    /// AI has determined this piece to exist and win (or some other
    /// computer logic determines that it is likely that this piece will
    /// win?)
    /// </summary>
    /// <param name="rank"> the winning rank </param>
    /// <param name="p"> the current probability of this piece being
    /// of each rank (this <c>AIPiece</c> should be unknown) </param>
    virtual public void setProbs(int rank, double[] p) {
        for (int i = 0; i < 12; i++) {
            int win = Move.winner(i, rank);
            // regular piece ranks:
            if (i != 0 && i != 11) {
                if (win == Move.WINNER_FROM || win == 0) {
                    if (win == 0) {
                        // A tie is left out when the value of the rank with true is at least the
                        // value with false.
                        if (piecevalues.getValue(rank, true) >= piecevalues.getValue(rank, false)) continue;
                    }
                    probs[i] = p[i];
                }
            }
        }
        normalize();
    }

    /// <summary>
    /// get the probability for a given rank
    /// </summary>
    /// <param name="r"> the rank in question </param>
    /// <returns> the probability </returns>
    virtual public double getProb(int r) {
        return probs[r];
    }

    virtual public void normalize() {
        double total = 0;
        for (int i = 0; i < 12; i++) {
            total += probs[i];
        }
        // An all-zero array is left as is instead of dividing by zero.
        if (total > 0) {
            for (int i = 0; i < 12; i++) {
                probs[i] /= total;
            }
        }
    }

    virtual public int X {
        get {
            return xPos;
        }
    }

    virtual public int Y {
        get {
            return yPos;
        }
    }

    virtual public double Value {
        get {
            return value;
        }
    }

    virtual public bool hasMoved() {
        return moved;
    }

    /// <summary>
    /// Equality is by position only, so two enemies on the same square are equal. GetHashCode is
    /// not overridden to match, so hash-based collections will not use this equality.
    /// </summary>
    public override bool Equals(object o) {
        if (!(o is Enemy)) {
            return false;
        }
        Enemy test = (Enemy)o;
        if (test.X == xPos && test.Y == yPos) {
            return true;
        }
        return false;
    }
}
