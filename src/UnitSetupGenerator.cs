using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the armies' starting setups: random ones from the rules engine's SetupCreator and the
/// defined ones a level names by id. It keeps the human's battle formation, the setup a regular
/// battle starts from, which SaveAndLoad saves and restores.
/// </summary>
public class UnitSetupGenerator : Singleton<UnitSetupGenerator>
{
    public delegate void SetupGeneratedPlayer1Delegate(string unitSetupId, bool originalSetup, List<UnitInfoObject> unitInfoListPlayer);
    public SetupGeneratedPlayer1Delegate OnSetupGeneratedPlayer1;

    public delegate void SetupGeneratedBothPlayersDelegate(int unitAmount, List<UnitInfoObject> unitInfoListPlayer1, List<UnitInfoObject> unitInfoListPlayer2, bool savedData = false);
    public SetupGeneratedBothPlayersDelegate OnSetupGeneratedBothPlayers;

    #region properties
    /// <summary>
    /// Defined setups hold one row per unit as {rank, column, row}, seen from the own side (row 0
    /// is the back edge); the row order gives the unit ids. The quick battle's "10_n" setups are
    /// the ones QuickBattleSetupTester holds and checks. The tutorial's armies stand in rows 4-5
    /// (red, ids 0-11) and, from blue's side, rows 1-2 (ids 12-23), so that TutorialManager's
    /// scripted moves, unit ids and battle results fit them.
    /// </summary>
    private Dictionary<string, int[,]> _definedSetups = new QuickBattleSetupTester().savedSetups;

    private static readonly Dictionary<string, int[,]> tutorialSetups = new Dictionary<string, int[,]>
    {
        {"tutorial_red_0", new int[,]{{2,2,4},{4,3,4},{3,4,4},{9,5,4},{0,6,4},{1,7,4},{5,2,5},{6,3,5},{7,4,5},{3,5,5},{10,6,5},{8,7,5}}},
        {"tutorial_blue_0", new int[,]{{3,2,2},{6,3,2},{7,4,2},{10,5,2},{3,6,2},{5,7,2},{2,2,1},{1,3,1},{8,4,1},{4,5,1},{0,6,1},{9,7,1}}}
    };

    /// <summary>
    /// The human's battle formation. The board moves these same unit objects when pieces are
    /// swapped in setup mode, so the formation saved is the one arranged.
    /// </summary>
    private List<UnitInfoObject> _formation;

    /// <summary>
    /// The army size of the last request, for GetRandomSetup; a regular battle fills the whole
    /// setup area.
    /// </summary>
    private int _unitAmount = 40;
    #endregion

    #region external interface
    /// <summary>
    /// Raises OnSetupGeneratedPlayer1 with a setup for the human as player 1. An original setup is
    /// always a new random one. Otherwise the human's formation is used when it has that many units
    /// (originalSetup false: it was arranged, not generated); else a random one becomes the
    /// formation.
    /// </summary>
    public void GenerateRandomSetupForHuman(int unitAmount, bool original)
    {
        _unitAmount = unitAmount;
        bool formation = !original && _formation != null && _formation.Count == unitAmount;
        List<UnitInfoObject> unitInfoList = formation ? _formation : CreateRandomSetup(unitAmount);
        if (!original)
        {
            _formation = unitInfoList;
        }

        Debug.Log("UnitSetupGenerator; GenerateRandomSetupForHuman; unitAmount = " + unitAmount + " formation = " + formation);
        if (OnSetupGeneratedPlayer1 != null)
        {
            OnSetupGeneratedPlayer1(formation ? "formation" : "random", !formation, unitInfoList);
        }
    }

    /// <summary>
    /// Raises OnSetupGeneratedBothPlayers with the two defined setups; player 2's rows are turned
    /// to the other end of the board (9 - row), where BoardManager draws that player's side. Unit
    /// ids run on from player 1's to player 2's.
    /// </summary>
    public void GenerateDefinedSetupForBothPlayers(string setupIdPlayer1, string setupIdPlayer2)
    {
        List<UnitInfoObject> unitInfoListPlayer1 = GetDefinedSetup(setupIdPlayer1, 1, 0);
        if (unitInfoListPlayer1 == null)
        {
            return;
        }
        List<UnitInfoObject> unitInfoListPlayer2 = GetDefinedSetup(setupIdPlayer2, 2, unitInfoListPlayer1.Count);
        if (unitInfoListPlayer2 == null)
        {
            return;
        }

        if (OnSetupGeneratedBothPlayers != null)
        {
            OnSetupGeneratedBothPlayers(unitInfoListPlayer1.Count, unitInfoListPlayer1, unitInfoListPlayer2);
        }
    }

    /// <summary>
    /// A new random setup for the human, of the army size last asked for; it becomes the formation.
    /// </summary>
    public List<UnitInfoObject> GetRandomSetup()
    {
        _formation = CreateRandomSetup(_unitAmount);
        return _formation;
    }

    /// <summary>
    /// The formation as the rules engine writes a setup: one character per square of the four
    /// setup rows, row by row; null when there is none, so nothing is saved.
    /// </summary>
    public JSONObject GetDataToSave()
    {
        if (_formation == null)
        {
            return null;
        }

        char[] setup = new string('_', 40).ToCharArray();
        foreach (UnitInfoObject unit in _formation)
        {
            setup[StrategoUtil.GetSquare(unit.x, unit.y)] = StrategoPiece.getRankChar(unit.rank, StrategoPiece.RED);
        }

        JSONObject data = new JSONObject();
        data.AddField("formation", new string(setup));
        return data;
    }

    /// <summary>
    /// Restores the formation; data without one (a reset) clears it.
    /// </summary>
    public void SetSavedData(JSONObject data)
    {
        _formation = data.HasField("formation") ? ReadSetup(data["formation"].str) : null;
    }
    #endregion

    #region setups
    private List<UnitInfoObject> CreateRandomSetup(int unitAmount)
    {
        StrategoGameType gameType = new StrategoGameType(new ArmySettings(unitAmount.ToString()));
        return ReadSetup(SetupCreator.getSetupCreatorForGame(gameType).createSetup(StrategoPiece.RED));
    }

    /// <summary>
    /// Reads a setup string into player 1's units as StrategoBoard.setSetup places a red one:
    /// square i is column i % 10 of row i / 10; an empty square ('_') holds no piece.
    /// </summary>
    private List<UnitInfoObject> ReadSetup(string setup)
    {
        List<UnitInfoObject> unitInfoList = new List<UnitInfoObject>();
        for (int i = 0; i < setup.Length; i++)
        {
            int rank = StrategoPiece.getPieceRankFromChar(setup[i]);
            if (rank != StrategoPiece.UNKNOWN)
            {
                unitInfoList.Add(new UnitInfoObject(unitInfoList.Count, rank, StrategoUtil.GetXFromSquare(i), StrategoUtil.GetYFromSquare(i), 1));
            }
        }
        return unitInfoList;
    }

    private List<UnitInfoObject> GetDefinedSetup(string setupId, int player, int firstUnitId)
    {
        int[,] units;
        if (!tutorialSetups.TryGetValue(setupId, out units) && !_definedSetups.TryGetValue(setupId, out units))
        {
            Debug.LogError("UnitSetupGenerator; GetDefinedSetup; no setup with id " + setupId);
            return null;
        }

        List<UnitInfoObject> unitInfoList = new List<UnitInfoObject>();
        for (int i = 0; i < units.GetLength(0); i++)
        {
            int y = player == 1 ? units[i, 2] : 9 - units[i, 2];
            unitInfoList.Add(new UnitInfoObject(firstUnitId + i, units[i, 0], units[i, 1], y, player));
        }
        return unitInfoList;
    }
    #endregion
}
