using System;
using System.Text;
using UnityEngine;

///
/// <summary>
/// * This class is used to create a good setup for the AI, it creates many
/// * setups and evaluates them to pick the best one. 
/// </summary>
/// 

public abstract class SetupCreator
{
    /// <summary> The stratego game type the setups are created for </summary>
    protected internal StrategoGameType gameType;

    /// <summary> Total number of pieces </summary>
    protected internal int piecesCount;

    /// <summary> How many times should the creator try to create a good setup? </summary>
    protected internal int nrTries = 50;

    protected SetupCreator()
    {
    }

    /// <summary> 
    /// * Returns a SetupCreator for the given stratego game type
    /// * </summary>
    /// * <param name="gameType">
    ///            the stratego game type which the setups are created for
    /// * </param>
    /// * <returns> a SetupCreator for the given stratego game type </returns>
    public static SetupCreator getSetupCreatorForGame(StrategoGameType gameType)
    {
        // Game types are told apart only by Name. Any name other than "20" or "10" goes to
        // SetupCreator40, which gets the game type passed in.
        if (gameType.Name == "20")
        {
            return new SetupCreator20();
        }
        if (gameType.Name == "10")
        {
            return new SetupCreator10();
        }
        return new SetupCreator40(gameType);
    }

    /// <summary> 
    /// * Test-function to check if everything works correctly
    /// * </summary>
    /// * <param name="args">
    ///            not used
    /// * </param>
    public static void Main(string[] args)
    {
        // Prints the 40-character result as four rows of ten. It assumes the string is at least 40
        // characters long.
        StrategoGameType game = new StrategoGameType(new ArmySettings("10"));
        string setup_string = getSetupCreatorForGame(game).createSetup(1);
        Console.WriteLine(setup_string.Substring(0, 10));
        Console.WriteLine(setup_string.Substring(10, 10));
        Console.WriteLine(setup_string.Substring(20, 10));
        Console.WriteLine(setup_string.Substring(30, 10));
    }

    /// <summary> 
    /// * Returns a new, maybe good, setup 
    /// * </summary>
    /// * <param name="myColor">
    ///            the color of the pieces in the setup
    /// * </param>
    /// * <returns> a new, maybe good, setup </returns>
    public virtual string createSetup(int myColor)
    {
        // The layout made before the loop is only a fallback and is never scored. Any scored try
        // replaces it, because every int score is greater than int.MinValue.
        int[] bestSetup = semiRandomSetup();
        int bestScore = int.MinValue;
        // Draws nrTries layouts and keeps the first one with the highest score. Later ties do not
        // replace it.
        for (int i = 0; i < nrTries; i++)
        {
            int[] setup = semiRandomSetup();
            int score = setupScore(setup);
            if (score > bestScore)
            {
                bestScore = score;
                bestSetup = setup;
            }
        }
        string setupString = setupToString(bestSetup, myColor);
        return setupString;
    }

    /// <summary> 
    /// * Returns the given setup in a string with characters representation set
    /// * pieces
    /// * </summary>
    /// * <param name="setup">
    ///            the setup to transform to a string
    /// * </param>
    /// * <param name="myColor">
    ///            the color of this player
    /// * </param>
    /// * <returns> the given setup in a string </returns>
    public string setupToString(int[] setup, int myColor)
    {
        StringBuilder sb = new StringBuilder();
        int totalSize = setup.Length;
        // Color 1 keeps index order. Any other color writes the layout back to front, so the same
        // array comes out rotated half a turn for the other side.
        if (myColor == 1)
        {
            for (int i = 0; i < totalSize; i++)
            {
                sb.Append(StrategoPiece.getRankChar(setup[i], myColor));
            }
        }
        else
        {
            for (int i = totalSize - 1; i >= 0; i--)
            {
                sb.Append(StrategoPiece.getRankChar(setup[i], myColor));
            }
        }
        return sb.ToString();
    }

    /// <summary> 
    /// * Returns the score of a setup, which is a measure for the 'quality'
    /// * </summary>
    /// * <param name="setup">
    ///            the setup to evaluate
    /// * </param>
    /// * <returns> the score of a setup </returns>
    internal virtual int setupScore(int[] setup)
    {
        // Base scoring rates every layout equally, so createSetup keeps the first layout it draws.
        return 0;
    }

    /// <summary> 
    /// * Returns a setup really fast, which is satisfying enough
    /// * </summary>
    /// * <returns> a setup </returns>
    internal virtual int[] semiRandomSetup()
    {
        // Base layout is a single-cell array; subclasses replace it with a real 40-cell layout.
        Debug.Log("semiRandomSetup");
        return new int[1];
    }
}
/// <summary> 
/// * This class is used to create a good setup for a 10x4 board
/// * </summary>
/// 
public class SetupCreator10 : SetupCreator
{
    /// <summary> Contains the probabilities per rank per position </summary>
    private double[][] setup_prob;
    /// <summary> Contains the probabilities per rank per neighbour </summary>
    private double[][][] neighbour_prob;

    /// <summary>
    /// Built by the constructor for the "10" army and used for the rank list in semiRandomSetup.
    /// </summary>
    private StrategoGameType strategoGameType;

    /// <summary> 
    /// * Constructor to create a SetupCreator10 
    /// </summary>
    public SetupCreator10()
    {
        strategoGameType = new StrategoGameType(new ArmySettings("10"));

        this.piecesCount = strategoGameType.PiecesCount;
        // The tables are indexed [cell 0..39][rank+1 0..12] and [rank+1][direction 0..2][rank+1].
        // Index 0 in the rank dimension stands for the -1 empty value.
        setup_prob = SetupStatsData.getSetupProbs(strategoGameType);
        neighbour_prob = SetupStatsData.getNeighbourProbs(strategoGameType);
    }

    /// <summary> 
    /// * Returns the number of pieces with the given rank nearby the given
    /// * piece.
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <param name="i">
    ///            the index of the piece
    /// * </param>
    /// * <param name="checked">
    ///            the rank
    /// * </param>
    /// * <param name="level">
    ///            how far should be looked around this piece
    /// * </param>
    /// * <returns> the number of pieces with the given rank nearby </returns>
    private int hasRankNearby(int[] setup, int i, int @checked, int level)
    {
        int count = 0;
        if (level >= 1)
        {
            // Checking i % 10 stops a step from wrapping onto the neighbouring row of ten. For
            // example, i = 10 has no left neighbour, even though index 9 exists.
            if (i % 10 > 0 && setup[i - 1] == @checked)
            {
                count++;
            }
            if (i % 10 < 9 && setup[i + 1] == @checked)
            {
                count++;
            }
            if (i >= 10 && setup[i - 10] == @checked)
            {
                count++;
            }
            if (i < 30 && setup[i + 10] == @checked)
            {
                count++;
            }
        }
        if (level >= 2)
        {
            if (i % 10 > 1 && setup[i - 2] == @checked)
            {
                count++;
            }
            if (i % 10 < 8 && setup[i + 2] == @checked)
            {
                count++;
            }
            if (i >= 20 && setup[i - 20] == @checked)
            {
                count++;
            }
            // Only cells in the first two rows can look 20 ahead, because i + 20 must stay below
            // 40.
            if (i < 20 && setup[i + 20] == @checked)
            {
                count++;
            }
            if (i >= 10 && i % 10 > 0 && setup[i - 11] == @checked)
            {
                count++;
            }
            if (i >= 10 && i % 10 < 9 && setup[i - 9] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 > 0 && setup[i + 9] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 < 9 && setup[i + 11] == @checked)
            {
                count++;
            }
        }
        if (level >= 3)
        {
            if (i >= 10 && i % 10 > 1 && setup[i - 12] == @checked)
            {
                count++;
            }
            if (i >= 10 && i % 10 < 8 && setup[i - 8] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 > 1 && setup[i + 8] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 < 8 && setup[i + 12] == @checked)
            {
                count++;
            }
            if (i >= 20 && i % 10 > 0 && setup[i - 21] == @checked)
            {
                count++;
            }
            if (i >= 20 && i % 10 < 9 && setup[i - 19] == @checked)
            {
                count++;
            }
            if (i < 20 && i % 10 > 0 && setup[i + 19] == @checked)
            {
                count++;
            }
            if (i < 20 && i % 10 < 9 && setup[i + 21] == @checked)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary> 
    /// * Returns whether the given piece has a direct visibility from the enemy
    /// * base
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <param name="i">
    ///            the index of the piece
    /// * </param>
    /// * <returns> whether the given piece has a direct visibility from the
    ///         enemy base
    /// </returns>
    /// * 
    private bool hasDirectVisibility(int[] setup, int i)
    {
        int row = i % 10;
        int col = i / 10;
        if (row == 2 || row == 3 || row == 6 || row == 7)
        {
            return false;
        }
        // The line at indices 30..39 has nothing in front of it, so pieces there are always seen.
        if (col == 3)
        {
            return true;
        }
        // A piece counts as covered when a cell ahead of it, at i + 10, i + 20 or i + 30, is
        // occupied.
        if (col <= 2 && setup[i + 10] != -1)
        {
            return false;
        }
        if (col <= 1 && setup[i + 20] != -1)
        {
            return false;
        }
        if (col <= 0 && setup[i + 30] != -1)
        {
            return false;
        }
        return true;
    }

    /// <summary> 
    /// * Returns the score of a setup, which is a measure for the 'quality'
    /// * </summary>
    /// * <param name="setup">
    ///            the setup to evaluate
    /// * </param>
    /// * <returns> the score of a setup </returns>
    internal override int setupScore(int[] setup)
    {
        int score = 0;

        // dist[i] is the number of steps through movable pieces to an empty cell. Flags and bombs,
        // and cells that reach no empty cell, stay at int.MaxValue.
        int[] dist = distancesToFreedom(setup);

        for (int i = 0; i < 40; i++)
        {
            if (setup[i] == -1)
            {
                continue;
            }
            // A movable piece that no path of movable pieces connects to an empty cell is
            // penalised.
            if (setup[i] != 0 && setup[i] != 11 && dist[i] == int.MaxValue)
            {
                score -= 15; // no direct visibility to middle of the board
            }
            if (setup[i] == 0)
            { // flag
                // A flag with no empty orthogonal neighbour keeps int.MaxValue, so it takes this
                // bonus instead of the bomb and visibility terms.
                if (dist[i] == int.MaxValue)
                { // surrounded by -1
                    score += 8;
                }
                else
                {
                    // Counts bombs (11) within level 2 of the flag, and each bomb adds 3.
                    int barrier = hasRankNearby(setup, i, 11, 2); // number of
                    // bobms nearby
                    score += barrier * 3;
                    if (hasDirectVisibility(setup, i))
                    {
                        score -= 15;
                    }
                }
                score += checkFlagDefenders(setup, i);
                if (i == 0 || i == 9)
                { // flag in the corner
                    score -= 5;
                }
            }
            // Only non-flag pieces in the two corner cells, 0 and 9, get this bonus. It needs
            // exactly one orthogonal bomb.
            if (setup[i] != 0)
            {
                if (i == 0 || i == 9)
                {
                    if (hasRankNearby(setup, i, 11, 1) == 1)
                    { // bomb nearby
                        // flag
                        score += 2;
                    }
                }
            }
            if (setup[i] == 1)
            { // spy
                if (hasDirectVisibility(setup, i))
                {
                    score -= 8;
                }
                // Cells next to an empty cell have dist 0 and get nothing here. Only spies at dist
                // 1 or more, including unreachable ones at int.MaxValue, get the bonus.
                if (dist[i] > 0)
                { // line of freedom
                    score += 2;
                }
            }
            if (setup[i] == 10)
            { // marshal
                if (hasDirectVisibility(setup, i))
                {
                    score -= 2;
                }
                if (hasRankNearby(setup, i, 9, 2) > 0)
                { // general
                    // next to it
                    score -= 4;
                }
            }
            if (setup[i] == 9 && hasDirectVisibility(setup, i))
            { // general
                score -= 2;
            }
            if (setup[i] == 3 && hasDirectVisibility(setup, i))
            { // sergeant
                score += 1;
            }
            if (setup[i] == 11)
            { // bomb
                score -= hasRankNearby(setup, i, 2, 1);
                score -= hasRankNearby(setup, i, 1, 1);
            }
            // Penalises a scout with another scout directly at i + 10. Each such pair is counted
            // once, from the lower cell.
            if (setup[i] == 2 && i < 30 && setup[i + 10] == 2)
            { // scout
                score -= 8; // next to each other
            }
            // Indices 20..39 are the two lines nearest the far side: flags there cost 10, and
            // scouts there earn 3.
            if (i >= 20)
            {
                if (setup[i] == 11)
                {
                    score -= 1;
                }
                if (setup[i] == 3)
                {
                    score -= 1;
                }
                if (setup[i] == 0)
                {
                    score -= 10;
                }
                if (setup[i] == 2)
                {
                    score += 3;
                }
            }
            if (setup[i] == 2 && hasDirectVisibility(setup, i))
            { // scout
                score += 4; // direct visibility
            }
        }

        return score;
    }

    /// <summary> 
    /// * Returns the score of the number of defenders near the flag in the given
    /// * position
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <param name="flagIndex">
    ///            the index of the flag in the setup
    /// * </param>
    /// * <returns> the score of the number of defenders near the flag </returns>
    private int checkFlagDefenders(int[] setup, int flagIndex)
    {
        // Scores weak pieces (rank <= 2, or empty -1) around the flag. Lower is worse. The -10
        // steps look along the same position in earlier lines.
        int score = 0;
        int row = flagIndex % 10;
        bool flagAtBorder = row == 2 || row == 3 || row == 6 || row == 7;
        if (!flagAtBorder)
        {
            // Only the nearest weak cell found is penalised; at most -3 in total.
            if (flagIndex >= 10 && setup[flagIndex - 10] <= 2)
            { // at least one weak
                // piece behind
                score -= 3;
            }
            else if (flagIndex >= 20 && setup[flagIndex - 20] <= 2)
            {
                score -= 3;
            }
            else if (flagIndex >= 30 && setup[flagIndex - 30] <= 2)
            {
                score -= 3;
            }
        }
        // The +1/+2 and -1/-2 reads rely on the row checks: rows 0 and 1 never read left past the
        // line, and rows 8 and 9 never read right past it.
        if (row == 0)
        { // on the far left
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2)
            {
                score -= 4; // strong piece next to it
                            // not scout
            }
        }
        else if (row == 9)
        { // on the far right
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2)
            {
                score -= 4;
            }
        }
        else if (row == 1)
        {
            // For row 1 the only cell to the left is the corner; a weak piece there costs 8.
            if (setup[flagIndex - 1] <= 2)
            {
                score -= 8; // piece next to flag
                            // strong piece next
                            // to it
            }
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2)
            {
                score -= 4;
            }
        }
        else if (row == 8)
        {
            if (setup[flagIndex + 1] <= 2)
            {
                score -= 8;
            }
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2)
            {
                score -= 4;
            }
        }
        else
        {
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2)
            {
                score -= 4;
            }
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2)
            {
                score -= 4;
            }
        }
        return score;
    }

    /// <summary> 
    /// * Returns the distances of the free-pieces (so: all pieces except flag &
    /// * bombs) to the edge, all other getting int.MaxValue
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <returns> the distances of the free-pieces to the edge </returns>
    private int[] distancesToFreedom(int[] setup)
    {
        // Starts at 0 for cells touching an empty cell and at int.MaxValue otherwise. Empty cells
        // also stay at 0.
        int[] dist = new int[40];
        for (int i = 0; i < 40; i++)
        {
            bool close_by = false;
            if (setup[i] == -1)
            {
                continue;
            }
            if (i % 10 > 0 && setup[i - 1] == -1)
            {
                close_by = true;
            }
            else if (i % 10 < 9 && setup[i + 1] == -1)
            {
                close_by = true;
            }
            else if (i >= 10 && setup[i - 10] == -1)
            {
                close_by = true;
            }
            else if (i < 30 && setup[i + 10] == -1)
            {
                close_by = true;
            }
            if (!close_by)
            {
                dist[i] = int.MaxValue;
            }
        }
        bool running = true;
        int n = 0;
        // Breadth-first relaxation: round n spreads n + 1 from every movable cell at distance n.
        // Bombs and flags get a distance but never pass it on. The loop stops after a round in
        // which no cell had distance n.
        while (running)
        {
            running = false;
            for (int i = 0; i < 40; i++)
            {
                // setup[i] != -1 keeps empty cells, which also hold 0, from spreading distance 1
                // to their neighbours.
                if (setup[i] != -1 && dist[i] == n && setup[i] != 11
                        && setup[i] != 0)
                {
                    running = true;
                    if (i % 10 > 0)
                    {
                        dist[i - 1] = Math.Min(dist[i - 1], n + 1);
                    }
                    if (i % 10 < 9)
                    {
                        dist[i + 1] = Math.Min(dist[i + 1], n + 1);
                    }
                    if (i >= 10)
                    {
                        dist[i - 10] = Math.Min(dist[i - 10], n + 1);
                    }
                    if (i < 30)
                    {
                        dist[i + 10] = Math.Min(dist[i + 10], n + 1);
                    }
                }
            }
            n++;
        }
        return dist;
    }

    /// <summary> 
    /// * Returns a setup really fast, which is satisfying enough
    /// * </summary>
    /// * <returns> a setup </returns>
    internal override int[] semiRandomSetup()
    {
        // Working copy of the per-cell weights. Placing a piece scales its neighbours' weights, so
        // setup_prob itself is never changed.
        double[][] probability = RectangularArrays.ReturnRectangularDoubleArray(40, 13);
        double[] totalProbability = new double[13];
        for (int i = 0; i < 40; i++)
        {
            for (int j = 0; j < 13; j++)
            {
                totalProbability[j] += setup_prob[i][j];
                probability[i][j] = setup_prob[i][j];
            }
        }
        // Lists the rank of each piece to place, in order. Each rank is shifted by +1 to index the
        // probability tables.
        int[] rankPositions = strategoGameType.getRankPositions(false);
        int[] setup = new int[40];
        for (int i = 0; i < 40; i++)
        {
            setup[i] = -1;
        }
        bool filledIn;
        for (int i = 0; i < piecesCount; i++)
        {
            filledIn = false;
            int rankIndex = rankPositions[i] + 1;
            for (int j = 0; j < 13; j++)
            {
                totalProbability[j] = 0;
            }
            // Adds the weights of the cells still free for every rank. Only the entry for the
            // current rank is used below.
            for (int j = 0; j < 40; j++)
            {
                for (int k = 0; k < 13; k++)
                {
                    if (setup[j] == -1)
                    {
                        totalProbability[k] += probability[j][k];
                    }
                }
            }

            // Roulette-wheel draw. A free cell is picked with chance equal to its weight divided
            // by the sum over free cells. For example, with weights 1 and 3 and a draw of 0.5, the
            // target is 2; the first cell leaves 1 and the second reaches -1, so the second cell
            // is taken.
            double random = totalProbability[rankIndex] * UnityEngine.Random.Range(0f, 1f);
            for (int j = 0; j < 40 && !filledIn; j++)
            {
                if (setup[j] == -1)
                {
                    random -= probability[j][rankIndex];
                    // The 1e-9 margin absorbs rounding in the running subtraction. If every free
                    // weight is zero, no cell matches and this piece is left unplaced, staying -1.
                    if (random <= 1e-9)
                    {
                        setup[j] = rankIndex - 1;
                        filledIn = true;
                        if (j % 10 < 9)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                // Direction 1 is used for both horizontal neighbours, 0 for the
                                // cell at j - 10, and 2 for j + 10. Every rank's weight there is
                                // multiplied by the chance of standing beside the rank just
                                // placed.
                                probability[j + 1][k] *= neighbour_prob[k][1][rankIndex];
                            }
                        }
                        if (j % 10 > 0)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                probability[j - 1][k] *= neighbour_prob[k][1][rankIndex];
                            }
                        }
                        if (j >= 10)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                probability[j - 10][k] *= neighbour_prob[k][0][rankIndex];
                            }
                        }
                        if (j < 30)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                probability[j + 10][k] *= neighbour_prob[k][2][rankIndex];
                            }
                        }
                    }
                }
            }
        }
        return setup;
    }
}
/// <summary> 
/// * This class is used to create a good setup for a 10x4 board
/// </summary>
/// 
public class SetupCreator16 : SetupCreator
{
    /// <summary> Contains the probabilities per rank per position </summary>
    private double[][] setup_prob;
    /// <summary> Contains the probabilities per rank per neighbour </summary>
    private double[][][] neighbour_prob;

    private StrategoGameType strategoGameType;

    /// <summary> 
    /// * Constructor to create a SetupCreator16 
    /// </summary>
    public SetupCreator16()
    {
        strategoGameType = new StrategoGameType(new ArmySettings("20"));

        this.piecesCount = strategoGameType.PiecesCount;
        setup_prob = SetupStatsData.getSetupProbs(strategoGameType);
        neighbour_prob = SetupStatsData.getNeighbourProbs(strategoGameType);
    }

    /// <summary> 
    /// * Returns the number of pieces with the given rank nearby the given
    /// * piece.
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <param name="i">
    ///            the index of the piece
    /// * </param>
    /// * <param name="checked">
    ///            the rank
    /// * </param>
    /// * <param name="level">
    ///            how far should be looked around this piece
    /// * </param>
    /// * <returns> the number of pieces with the given rank nearby </returns>
    private int hasRankNearby(int[] setup, int i, int @checked, int level)
    {
        int count = 0;
        if (level >= 1)
        {
            if (i % 10 > 0 && setup[i - 1] == @checked)
            {
                count++;
            }
            if (i % 10 < 9 && setup[i + 1] == @checked)
            {
                count++;
            }
            if (i >= 10 && setup[i - 10] == @checked)
            {
                count++;
            }
            if (i < 30 && setup[i + 10] == @checked)
            {
                count++;
            }
        }
        if (level >= 2)
        {
            if (i % 10 > 1 && setup[i - 2] == @checked)
            {
                count++;
            }
            if (i % 10 < 8 && setup[i + 2] == @checked)
            {
                count++;
            }
            if (i >= 20 && setup[i - 20] == @checked)
            {
                count++;
            }
            if (i < 20 && setup[i + 20] == @checked)
            {
                count++;
            }
            if (i >= 10 && i % 10 > 0 && setup[i - 11] == @checked)
            {
                count++;
            }
            if (i >= 10 && i % 10 < 9 && setup[i - 9] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 > 0 && setup[i + 9] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 < 9 && setup[i + 11] == @checked)
            {
                count++;
            }
        }
        if (level >= 3)
        {
            if (i >= 10 && i % 10 > 1 && setup[i - 12] == @checked)
            {
                count++;
            }
            if (i >= 10 && i % 10 < 8 && setup[i - 8] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 > 1 && setup[i + 8] == @checked)
            {
                count++;
            }
            if (i < 30 && i % 10 < 8 && setup[i + 12] == @checked)
            {
                count++;
            }
            if (i >= 20 && i % 10 > 0 && setup[i - 21] == @checked)
            {
                count++;
            }
            if (i >= 20 && i % 10 < 9 && setup[i - 19] == @checked)
            {
                count++;
            }
            if (i < 20 && i % 10 > 0 && setup[i + 19] == @checked)
            {
                count++;
            }
            if (i < 20 && i % 10 < 9 && setup[i + 21] == @checked)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary> 
    /// * Returns whether the given piece has a direct visibility from the enemy
    /// * base
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <param name="i">
    ///            the index of the piece
    /// * </param>
    /// * <returns> whether the given piece has a direct visibility from the
    ///         enemy base
    /// </returns>
    /// * 
    private bool hasDirectVisibility(int[] setup, int i)
    {
        int row = i % 10;
        int col = i / 10;
        if (row == 2 || row == 3 || row == 6 || row == 7)
        {
            return false;
        }
        if (col == 3)
        {
            return true;
        }
        if (col <= 2 && setup[i + 10] != -1)
        {
            return false;
        }
        if (col <= 1 && setup[i + 20] != -1)
        {
            return false;
        }
        if (col <= 0 && setup[i + 30] != -1)
        {
            return false;
        }
        return true;
    }

    /// <summary> 
    /// * Returns the score of a setup, which is a measure for the 'quality'
    /// * </summary>
    /// * <param name="setup">
    ///            the setup to evaluate
    /// * </param>
    /// * <returns> the score of a setup </returns>
    internal override int setupScore(int[] setup)
    {
        int score = 0;
        int[] dist = distancesToFreedom(setup);
        for (int i = 0; i < 40; i++)
        {
            if (setup[i] == -1)
            {
                continue;
            }
            if (setup[i] != 0 && setup[i] != 11 && dist[i] == int.MaxValue)
            {
                score -= 8; // no direct visibility to middle of the board
            }
            if (setup[i] == 0)
            { // flag
                if (dist[i] == int.MaxValue)
                { // surrounded by -1
                    score += 13;
                }
                else
                {
                    // Unlike the 10-piece version, this counts only the 4 orthogonal bombs.
                    int barrier = hasRankNearby(setup, i, 11, 1); // number of
                    // bobms nearby
                    score += barrier * 3;
                    if (hasDirectVisibility(setup, i))
                    {
                        score -= 15;
                    }
                }
                score += checkFlagDefenders(setup, i);
                if (i == 0 || i == 9)
                { // flag in the corner
                    score -= 3;
                }
            }
            if (setup[i] == 1)
            { // spy
                if (hasDirectVisibility(setup, i))
                {
                    score -= 5;
                }
                if (dist[i] > 0)
                { // line of freedom
                    score += 1;
                }
            }
            if (setup[i] == 10)
            { // marshal
                if (hasDirectVisibility(setup, i))
                {
                    score -= 3;
                }
                if (hasRankNearby(setup, i, 9, 2) > 0)
                { // general next to it
                    score -= 2;
                }
                if (hasRankNearby(setup, i, 8, 2) > 0)
                { // col next to it
                    score -= 1;
                }
            }
            if (setup[i] == 3 && i >= 20)
            { // sergeant in back row
                score -= 1;
            }
            if (setup[i] == 3 && hasDirectVisibility(setup, i))
            { // sergeant
                // direct
                // visibility
                score -= 1;
            }
            if (setup[i] == 11)
            { // bomb
                score += bombProtection(setup, dist, i);
            }
            if (setup[i] == 2 && i < 30 && setup[i + 10] == 2)
            { // scout
                // next to each
                // other
                score -= 2;
            }
            if (setup[i] == 9 && hasRankNearby(setup, i, 8, 2) > 0)
            { // col
                // nearby
                score -= 2;
            }
            if (i >= 20)
            {
                if (setup[i] == 11)
                {
                    score -= 1;
                }
                if (setup[i] == 3)
                {
                    score -= 2;
                }
                // This condition can never be true inside the i >= 20 block.
                if (i < 10 && setup[i] == 8)
                {
                    score -= 1;
                }
                if (setup[i] == 0)
                {
                    score -= 10;
                }
                if (setup[i] == 2)
                {
                    score += 2;
                }
                if (setup[i] >= 4 && setup[i] <= 8)
                {
                    score += 2;
                }
            }
            if (setup[i] == 2 && hasDirectVisibility(setup, i))
            { // scout
                score += 2; // direct visibility
            }
        }
        return score;
    }

    /// <summary> 
    /// * Returns the score of the number of defenders near the flag in the given
    /// * position
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <param name="flagIndex">
    ///            the index of the flag in the setup
    /// * </param>
    /// * <returns> the score of the number of defenders near the flag </returns>
    private int checkFlagDefenders(int[] setup, int flagIndex)
    {
        int score = 0;
        int row = flagIndex % 10;
        bool flagAtBorder = row == 2 || row == 3 || row == 6 || row == 7;
        if (!flagAtBorder)
        {
            if (flagIndex >= 10 && setup[flagIndex - 10] <= 2)
            { // at least one weak
                // piece behind
                score -= 2;
            }
            else if (flagIndex >= 20 && setup[flagIndex - 20] <= 2)
            {
                score -= 2;
            }
            else if (flagIndex >= 30 && setup[flagIndex - 30] <= 2)
            {
                score -= 2;
            }
        }
        if (row == 0)
        { // on the far left
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2)
            {
                score -= 3; // strong piece next to it not scout
            }
        }
        else if (row == 9)
        { // on the far right
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2)
            {
                score -= 3;
            }
        }
        else if (row == 1)
        {
            if (setup[flagIndex - 1] <= 2)
            {
                score -= 4; // piece next to flag strong piece next to it
            }
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2)
            {
                score -= 3;
            }
        }
        else if (row == 8)
        {
            if (setup[flagIndex + 1] <= 2)
            {
                score -= 4;
            }
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2)
            {
                score -= 3;
            }
        }
        else
        {
            if (setup[flagIndex + 1] <= 2 && setup[flagIndex + 2] <= 2)
            {
                score -= 3;
            }
            if (setup[flagIndex - 1] <= 2 && setup[flagIndex - 2] <= 2)
            {
                score -= 3;
            }
        }
        // A marshal (10) or general (9) within level 2 of the flag adds 3. A rank 7 or 8 piece
        // within level 2 adds 2.
        if (hasRankNearby(setup, flagIndex, 10, 2) + hasRankNearby(setup, flagIndex, 9, 2) > 0)
        {
            score += 3;
        }
        if (hasRankNearby(setup, flagIndex, 7, 2) + hasRankNearby(setup, flagIndex, 8, 2) > 0)
        {
            score += 2;
        }
        return score;
    }

    /// <summary> 
    /// * Returns a value for how many good bombs and how many bad bombs there are
    /// * around the given position
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <param name="distances">
    ///            the distances of the free-pieces to the edge (all other getting
    ///            int.MaxValue)
    /// * </param>
    /// * <param name="index">
    ///            the index of the bomb
    /// * </param>
    /// * <returns> a value for how many good bombs there are and how many bad
    ///         bombs there are
    /// </returns>
    private int bombProtection(int[] setup, int[] distances, int index)
    {
        int good_bombs = 0;
        int bad_bombs = 0;
        bool captain_walking_around = false;
        // Rank 4 and rank 5 pieces within level 2 count as good.
        good_bombs = hasRankNearby(setup, index, 4, 2);
        good_bombs += hasRankNearby(setup, index, 5, 2);
        // Each scout (2) or spy (1) orthogonally next to the bomb counts against it.
        bad_bombs += hasRankNearby(setup, index, 2, 1);
        bad_bombs += hasRankNearby(setup, index, 1, 1);
        // A flag orthogonally next to the bomb with no good piece nearby adds a penalty of 3.
        if (hasRankNearby(setup, index, 0, 1) > 0)
        {
            captain_walking_around = true;
        }
        if (captain_walking_around && good_bombs == 0)
        {
            bad_bombs += 3;
        }
        return good_bombs - bad_bombs;
    }

    /// <summary> 
    /// * Returns the distances of the free-pieces (so: all pieces except flag &
    /// * bombs) to the edge, all other getting int.MaxValue
    /// * </summary>
    /// * <param name="setup">
    ///            the setup
    /// * </param>
    /// * <returns> the distances of the free-pieces to the edge </returns>
    private int[] distancesToFreedom(int[] setup)
    {
        int[] dist = new int[40];
        for (int i = 0; i < 40; i++)
        {
            bool close_by = false;
            if (setup[i] == -1)
            {
                continue;
            }
            if (i % 10 > 0 && setup[i - 1] == -1)
            {
                close_by = true;
            }
            else if (i % 10 < 9 && setup[i + 1] == -1)
            {
                close_by = true;
            }
            else if (i >= 10 && setup[i - 10] == -1)
            {
                close_by = true;
            }
            else if (i < 30 && setup[i + 10] == -1)
            {
                close_by = true;
            }
            if (!close_by)
            {
                dist[i] = int.MaxValue;
            }
        }
        bool running = true;
        int n = 0;
        while (running)
        {
            running = false;
            for (int i = 0; i < 40; i++)
            {
                if (setup[i] != -1 && dist[i] == n && setup[i] != 11
                        && setup[i] != 0)
                {
                    running = true;
                    if (i % 10 > 0)
                    {
                        dist[i - 1] = Math.Min(dist[i - 1], n + 1);
                    }
                    if (i % 10 < 9)
                    {
                        dist[i + 1] = Math.Min(dist[i + 1], n + 1);
                    }
                    if (i >= 10)
                    {
                        dist[i - 10] = Math.Min(dist[i - 10], n + 1);
                    }
                    if (i < 30)
                    {
                        dist[i + 10] = Math.Min(dist[i + 10], n + 1);
                    }
                }
            }
            n++;
        }
        return dist;
    }

    /// <summary> 
    /// * Returns a setup really fast, which is satisfying enough
    /// * </summary>
    /// * <returns> a setup </returns>
    internal override int[] semiRandomSetup()
    {
        UnityEngine.Debug.Log("semiRandomSetup 16");
        double[][] probability = RectangularArrays.ReturnRectangularDoubleArray(40, 13);
        double[] totalProbability = new double[13];
        for (int i = 0; i < 40; i++)
        {
            for (int j = 0; j < 13; j++)
            {
                totalProbability[j] += setup_prob[i][j];
                probability[i][j] = setup_prob[i][j];
            }
        }
        // Same placement loop as SetupCreator10, weighted by this army's tables. Pieces whose rank
        // has no free weight stay -1.
        int[] rankPosities = strategoGameType.getRankPositions(false);
        int[] setup = new int[40];
        for (int i = 0; i < 40; i++)
        {
            setup[i] = -1;
        }
        bool filledIn;
        for (int i = 0; i < piecesCount; i++)
        {
            filledIn = false;
            int rankIndex = rankPosities[i] + 1;
            for (int j = 0; j < 13; j++)
            {
                totalProbability[j] = 0;
            }
            for (int j = 0; j < 40; j++)
            {
                for (int k = 0; k < 13; k++)
                {
                    if (setup[j] == -1)
                    {
                        totalProbability[k] += probability[j][k];
                    }
                }
            }

            double random = totalProbability[rankIndex] * UnityEngine.Random.Range(0f, 1f);
            for (int j = 0; j < 40 && !filledIn; j++)
            {
                if (setup[j] == -1)
                {
                    random -= probability[j][rankIndex];
                    if (random <= 1e-9)
                    {
                        setup[j] = rankIndex - 1;
                        filledIn = true;
                        if (j % 10 < 9)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                probability[j + 1][k] *= neighbour_prob[k][1][rankIndex];
                            }
                        }
                        if (j % 10 > 0)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                probability[j - 1][k] *= neighbour_prob[k][1][rankIndex];
                            }
                        }
                        if (j >= 10)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                probability[j - 10][k] *= neighbour_prob[k][0][rankIndex];
                            }
                        }
                        if (j < 30)
                        {
                            for (int k = 0; k < 13; k++)
                            {
                                probability[j + 10][k] *= neighbour_prob[k][2][rankIndex];
                            }
                        }
                    }
                }
            }
        }
        return setup;
    }
}
