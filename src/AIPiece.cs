using System;

/// <summary>
/// Represents a stratego piece the AI has knowledge about.
/// </summary>
/// <seealso cref= AIStrategoBoard </seealso>

public class AIPiece : StrategoPiece {

    /// <summary>
    /// Probability per rank, indexed 0 to 11; constructors and setKnown assume exactly 12 entries.
    /// </summary>
    double[] probs;

    int[] neighbour_directions;
    AIPiece[] neighbours;
    string tag;
    int nr_neighbours;
    double[] neighbour_prob;
    StrategoGameType gameType;
    public double REVEAL_PENALTY = 0.33; // default

    /// <summary>
    /// The incoming array is copied element by element, so later changes to the caller's array do
    /// not reach this piece.
    /// </summary>
    public AIPiece(double[] probs, int color, int rank, int pieceId, StrategoGameType gameType) : base(rank, color, pieceId) {
        this.probs = new double[12];
        for (int i = 0; i < 12; i++) {
            this.probs[i] = probs[i];
        }
        neighbours = new AIPiece[4];
        neighbour_directions = new int[4];
        nr_neighbours = 0;

        // Starts at 1.0 for every rank so that the first updateNeighbourProbs divides by one and
        // only multiplies in the neighbour evidence.
        neighbour_prob = new double[12];
        for (int j = 0; j < 12; j++) {
            neighbour_prob[j] = 1.0;
        }
        tag = string.Empty;
        this.gameType = gameType;
    }

    /// <summary>
    /// Get the most probable rank
    /// </summary>
    /// <param name="threshhold"> the minimum probability the result should have </param>
    /// <returns> the result according to the highest probability or -1 if the rank is known or no result meets the threshold </returns>
    virtual public int getRank(double threshhold) {
        // Starting at the threshold means a rank needs at least that probability; with ties the
        // later, higher rank index wins because of the >= test.
        double current_best = threshhold;
        int index = -1;
        for (int i = 0; i < probs.Length; i++) {
            if (probs[i] >= current_best) {
                current_best = probs[i];
                index = i;
            }
        }
        return index;
    }

    virtual public string Tag {
        set {
            tag = value;
        }
        get {
            return tag;
        }
    }

    /// <summary>
    /// Holds at most four neighbours; a fifth non-null call would index past the end of the arrays.
    /// </summary>
    virtual public void setNeighbour(AIPiece n, int dir) {
        if (n != null) {
            neighbours[nr_neighbours] = n;
            neighbour_directions[nr_neighbours] = dir;
            nr_neighbours++;
        }
    }

    /// <summary>
    /// normalize all probabilities so they sum to <c>1</c>
    /// </summary>
    /// <returns> whether this piece reveals something about the positions of other pieces </returns>
    public bool normalize() {
        // A known piece already has a single probability of 1, so it is left untouched and reports
        // nothing new.
        if (isKnown()) {
            return false;
        }

        double sum = 0.0;
        for (int i = 0; i < probs.Length; i++) {
            sum += probs[i];
        }
        for (int i = 0; i < probs.Length; i++) {
            // If every entry is zero, sum is zero and each entry becomes NaN, which none of the
            // later comparisons will pick up.
            probs[i] /= sum;
            // Any rank above 0.99 after scaling fixes the piece; for example 0.5 out of a sum of
            // 0.504 gives about 0.992 and makes it known.
            if (!isKnown() && probs[i] > 0.99) setKnown(i);
        }
        // A sum already near 1 means nothing changed, so only a real rescale tells the caller that
        // other pieces may need updating.
        if (sum > 0.99 && sum < 1.01) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// walk through the neighbours and calculate the total probability for this piece
    /// after inferring new information about the neighbour pieces. While we apply the
    /// information to calculate new probabilities for our piece, the neighbour probabilities
    /// are reset again to their initial probabilities to avoid accidental loops.
    /// </summary>
    public void updateNeighbourProbs() {
        // Product of the neighbour likelihoods for each rank, built fresh on every call.
        double[] tmp = new double[12];
        double[][][] neighbourProbs = SetupStatsData.getNeighbourProbs(gameType);

        for (int j = 0; j < 12; j++) {
            tmp[j] = 1.0;
        }
        for (int i = 0; i < nr_neighbours; i++) {
            if (neighbours[i].isKnown()) {
                int i_rank = neighbours[i].getRank();
                for (int j = 0; j < 12; j++) {
                    // The stats table is offset by one on both rank axes, so rank -1 maps to index
                    // 0.
                    tmp[j] *= neighbourProbs[j + 1][neighbour_directions[i]][i_rank + 1];
                }
            }
        }
        if (!isKnown()) {
            for (int j = 0; j < 12; j++) {
                // we use neighbour_prob instead of 2/3 to reset the neighbour's influence
                if (neighbour_prob[j] < 0.00001) {
                    probs[j] = 0.0;
                }
                else {
                    // Dividing by the previous product removes the old neighbour evidence before
                    // the new one is applied, so repeated calls do not compound it.
                    probs[j] = probs[j] * tmp[j] / neighbour_prob[j];
                }
            }
        }
        // Remembered even for known pieces so the next call divides out exactly this product.
        neighbour_prob = tmp;
    }

    public void setKnown(int rank) {
        if (rank < 0 || rank > 11) return;
        // A rank already set to something else is never overwritten.
        if (this.rank >= 0 && this.rank != rank) return;
        for (int i = 0; i < 12; i++) {
            if (i == rank) probs[i] = 1.0;
            else probs[i] = 0.0;
        }
        isKnown_Renamed = true;
        this.rank = rank;
    }

    public void SetUnknown() {
        for (int i = 0; i < 12; i++) {
            // Roughly one twelfth for every rank, matching the uniform prior in P_UNKNOWN.
            probs[i] = 0.08333;
        }
        isKnown_Renamed = false;
        rank = -1;
    }

    public void setMoved() {
        if (hasMoved()) return;
        // A moved piece cannot be a bomb or flag, so ranks 11 and 0 are ruled out.
        probs[11] = 0;
        probs[0] = 0;
        hasMoved_Renamed = true;
    }

    public void multProb(int rank, double factor) {
        if (isKnown()) {
            return;
        }
        // A rank already at zero stays excluded, since the 0.1 floor below would otherwise bring
        // it back.
        if (rank >= 0 && rank < probs.Length && probs[rank] != 0.0) {
            // Low probabilities are raised to 0.1 before scaling and the result is capped at 1;
            // for example 0.05 times 3 gives 0.3.
            probs[rank] = System.Math.Min(System.Math.Max(0.1, probs[rank]) * factor, 1.0);
        }
    }

    public void multiplyProbs(double[] totals, int[] nr_pieces) {
        if (!isKnown()) {
            for (int i = 0; i < probs.Length; i++) {
                if (totals[i] == 0.0) {
                    probs[i] = 0.0;
                } else {
                    // Scales each rank by how many pieces of it exist compared with the summed
                    // probability for it across pieces.
                    probs[i] = probs[i] * nr_pieces[i] / totals[i];
                }
            }
        }
    }
    public double[] getProbs() {
        return probs;
    }

    public double[] Probs {
        get {
            return probs;
        }
    }
    public double getProb(int rank) {
        return probs[rank];
    }

    public void setProbs(double[] p) {
        // Stores the caller's array itself, so later changes to it reach this piece.
        probs = p;
    }
}
