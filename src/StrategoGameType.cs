/// <summary>
/// Describes an army from ArmySettings: a count for each rank index 0-11, the total, a name, and a
/// slot layout that Graveyard uses to reserve each slot for one rank. AllRankCounts hands out
/// copies, while getRankPositions(false) shares the internal layout array.
/// </summary>
public class StrategoGameType
{
    /// <summary>
    /// Indexed by rank constant: FLAG 0 through MARSHAL 10, then BOMB 11.
    /// </summary>
    private int[] rankCounts;
    private int piecesCount;
    private int[] rankPositions;
    private string name;

    internal StrategoGameType(ArmySettings armySetting)
    {
        rankCounts = new int[12] { armySetting.flags, armySetting.spys, armySetting.scouts, armySetting.miners,
                                    armySetting.sergeants, armySetting.lieutenants, armySetting.captains,
                                    armySetting.majors, armySetting.colonels, armySetting.generals, armySetting.marshals,
                                    armySetting.bombs };

        for (int i = 0; i < rankCounts.Length; i++)
        {
            piecesCount += rankCounts[i];
        }
        
        int positionIndex = 0;
        // Each rank in rankPositionsOrder is repeated by its count, so 1 flag, 2 bombs and 1
        // marshal make a layout that begins 0, 11, 11, 10. rankPositionsOrder is a field
        // initializer, so it is already set when this body runs.
        this.rankPositions = new int[piecesCount];
        for (int i = 0; i < this.rankPositionsOrder.Length; i++)
        {
            int val = rankCounts[rankPositionsOrder[i]];
            while (val-- > 0)
            {
                rankPositions[positionIndex++] = rankPositionsOrder[i];
            }
        }
        this.name = armySetting.name;

    }

    int[] rankPositionsOrder = new int[12]
    {
        0, 11, 10, 9, 8, 1, 2, 7, 6, 5, 4, 3 // order is flag, bomb, marshal, general
    };

    virtual public int PiecesCount
    {
        get
        {
            return piecesCount;
        }
    }

    virtual public int getRankCount(int rank)
    {
        return this.rankCounts[rank];
    }

    virtual public int[] AllRankCounts
    {
        get
        {
            int[] result = new int[rankCounts.Length];
            // Copies 4 bytes per int, so callers such as checkSetup may change the result freely.
            System.Buffer.BlockCopy(rankCounts, 0, result, 0, 4 * rankCounts.Length);
            return result;
        }
    }

    virtual public int[] getRankPositions(bool clone)
    {
        if (clone)
        {
            int[] result = new int[rankPositions.Length];
            System.Buffer.BlockCopy(rankPositions, 0, result, 0, 4 * rankPositions.Length);

            return result;
        }
        return rankPositions;
    }

    virtual public string Name
    {
        get
        {
            return name;
        }
    }
}
