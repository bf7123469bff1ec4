using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BattleTests
{
	static readonly List<GridObject> ClassicLakes = new[] { 2, 3, 6, 7 }.SelectMany(x => new[] { new GridObject(x, 4, false), new GridObject(x, 5, false) }).ToList();

	/// <summary>OnMove's calls, each as {success 1/0, player, unitId, unitRank, fromX, fromY, targetX, targetY, result, targetUnitId, targetUnitRank}.</summary>
	readonly List<int[]> moves = new List<int[]>();

	StrategoAPI NewBoard(List<UnitInfoObject> player1, List<UnitInfoObject> player2, List<GridObject> lakes, params int[] aiPlayers)
	{
		new GameObject("StrategoAPI").AddComponent<StrategoAPI>();
		StrategoAPI api = StrategoAPI.Instance;
		api.Init(player1, player2, lakes, aiPlayers);
		api.OnMove = (success, player, unitId, unitRank, fromX, fromY, toX, toY, result, targetId, targetRank) =>
			moves.Add(new[] { success ? 1 : 0, player, unitId, unitRank, fromX, fromY, toX, toY, result, targetId, targetRank });
		return api;
	}

	static UnitSetupGenerator NewGenerator()
	{
		new GameObject("UnitSetupGenerator").AddComponent<UnitSetupGenerator>();
		return UnitSetupGenerator.Instance;
	}

	static UnitInfoObject Unit(int id, int rank, int x, int y, int player) { return new UnitInfoObject(id, rank, x, y, player); }

	static string Squares(IEnumerable<GridObject> grid) { return string.Join(" ", grid.Select(g => g.gridX + "," + g.gridY + (g.moveAllowed ? "" : "!")).OrderBy(s => s)); }

	/// <summary>The army's pieces per rank, flag (0) to bomb (11).</summary>
	static int[] ArmyCounts(string armyType)
	{
		ArmySettings a = new ArmySettings(armyType);
		return new[] { a.flags, a.spys, a.scouts, a.miners, a.sergeants, a.lieutenants, a.captains, a.majors, a.colonels, a.generals, a.marshals, a.bombs };
	}

	static int[] RankCounts(IEnumerable<UnitInfoObject> units)
	{
		int[] counts = new int[12];
		foreach (UnitInfoObject unit in units) counts[unit.rank]++;
		return counts;
	}

	[Fact]
	public void MovesAndBattlesAreAppliedAndReportedThroughOnMove()
	{
		Engine.Reset();
		StrategoAPI api = NewBoard(
			new List<UnitInfoObject> { Unit(0, 1, 0, 3, 1), Unit(1, 2, 4, 0, 1), Unit(2, 7, 9, 3, 1), Unit(3, 4, 1, 0, 1), Unit(4, 0, 0, 0, 1) },
			new List<UnitInfoObject> { Unit(10, 10, 0, 4, 2), Unit(11, 7, 9, 4, 2), Unit(12, 11, 1, 1, 2), Unit(13, -1, 4, 9, 2), Unit(14, 0, 9, 9, 2) },
			ClassicLakes);

		// A scout's long move, no battle.
		api.MoveUnit(1, 1, 4, 8);
		Assert.Equal(new[] { 1, 1, 1, -1, 4, 0, 4, 8, -1, -1, -1 }, moves.Last());
		Assert.Equal(0, api.GetPlayer(4, 0));
		Assert.Equal(1, api.GetUnitId(4, 8));

		// The spy takes the marshal when it attacks.
		api.MoveUnit(1, 0, 0, 4);
		Assert.Equal(new[] { 1, 1, 0, 1, 0, 3, 0, 4, Move.WIN, 10, 10 }, moves.Last());
		Assert.Equal(0, api.GetUnitId(0, 4));
		Assert.Equal(0, api.GetPlayer(0, 3));

		// Equal ranks both fall.
		api.MoveUnit(1, 2, 9, 4);
		Assert.Equal(Move.TIE, moves.Last()[8]);
		Assert.Equal(0, api.GetPlayer(9, 3) + api.GetPlayer(9, 4));

		// A bomb stops the attacker and stays.
		api.MoveUnit(1, 3, 1, 1);
		Assert.Equal(new[] { 1, 1, 3, 4, 1, 0, 1, 1, Move.LOSS, 12, 11 }, moves.Last());
		Assert.Equal(12, api.GetUnitId(1, 1));
		Assert.Equal(-1, api.GetUnitId(1, 0));

		// The opponent's hidden piece fights with the rank the server revealed; -1 reveals nothing.
		api.UpdatePiceInfo(4, 4, 9);
		api.UpdatePiceInfo(-1, 4, 9);
		api.MoveUnit(2, 13, 4, 8);
		Assert.Equal(new[] { 1, 2, 13, 4, 4, 9, 4, 8, Move.WIN, 1, 2 }, moves.Last());
		Assert.Equal(2, api.GetPlayer(4, 8));

		// Another player's unit, or one already fallen, is not moved.
		api.MoveUnit(1, 14, 9, 8);
		api.MoveUnit(2, 10, 0, 5);
		Assert.All(moves.Skip(5), m => Assert.Equal(0, m[0]));
		Assert.Equal(14, api.GetUnitId(9, 9));
	}

	[Fact]
	public void PossibleMovesFollowTheBoardRules()
	{
		Engine.Reset();
		StrategoAPI api = NewBoard(
			new List<UnitInfoObject> { Unit(0, 2, 2, 3, 1), Unit(1, 0, 2, 0, 1), Unit(2, 11, 5, 3, 1), Unit(3, 4, 7, 0, 1) },
			new List<UnitInfoObject> { Unit(10, 4, 1, 3, 2), Unit(11, 4, 7, 9, 2), Unit(12, 0, 0, 9, 2) },
			ClassicLakes);

		// The scout runs to the first piece or lake: it may attack the enemy beside it, and the lake
		// ahead and its own bomb stop it.
		Assert.Equal("1,3 2,1 2,2 3,3 4,3", Squares(api.GetPossibleMoves(0)));
		Assert.Empty(api.GetPossibleMoves(1));
		Assert.Empty(api.GetPossibleMoves(2));
		Assert.Empty(api.GetPossibleMoves(99));

		// Both sides shuttle back and forth; the next shuttle breaks the repetition rule.
		for (int i = 0; i < 5; i++)
		{
			api.MoveUnit(1, 3, 7, i % 2 == 0 ? 1 : 0);
			api.MoveUnit(2, 11, 7, i % 2 == 0 ? 8 : 9);
		}
		Assert.Equal("6,1 7,0! 7,2 8,1", Squares(api.GetPossibleMoves(3)));
	}

	[Theory]
	[InlineData(10)]
	[InlineData(40)]
	public void RandomSetupHoldsTheWholeArmyInTheHumansSetupRows(int unitAmount)
	{
		Engine.Reset();
		UnitSetupGenerator generator = NewGenerator();
		List<UnitInfoObject> units = null;
		bool original = false;
		generator.OnSetupGeneratedPlayer1 = (id, originalSetup, list) => { units = list; original = originalSetup; };

		generator.GenerateRandomSetupForHuman(unitAmount, true);

		Assert.True(original);
		Assert.Equal(ArmyCounts(unitAmount.ToString()), RankCounts(units));
		Assert.All(units, u => Assert.True(u.playerId == 1 && u.x >= 0 && u.x < 10 && u.y >= 0 && u.y < 4, u.x + "," + u.y));
		Assert.Equal(unitAmount, units.Select(u => u.x + "," + u.y).Distinct().Count());
		Assert.Equal(Enumerable.Range(0, unitAmount), units.Select(u => u.unitId));
	}

	[Fact]
	public void TheArrangedFormationIsUsedSavedAndRestored()
	{
		Engine.Reset();
		UnitSetupGenerator generator = NewGenerator();
		List<UnitInfoObject> units = null;
		bool original = false;
		generator.OnSetupGeneratedPlayer1 = (id, originalSetup, list) => { units = list; original = originalSetup; };

		generator.GenerateRandomSetupForHuman(40, false);
		Assert.True(original);
		List<UnitInfoObject> formation = units;
		// The board swaps two pieces of different rank by moving their unit objects.
		UnitInfoObject a = formation[0], b = formation.First(u => u.rank != a.rank);
		int ax = a.x, ay = a.y;
		a.x = b.x; a.y = b.y; b.x = ax; b.y = ay;
		string arranged = string.Join(" ", formation.Select(u => u.rank + "@" + u.x + "," + u.y).OrderBy(s => s));

		// A quick battle's army leaves the formation alone, and the next battle starts from it.
		generator.GenerateRandomSetupForHuman(10, true);
		generator.GenerateRandomSetupForHuman(40, false);
		Assert.Same(formation, units);
		Assert.False(original);

		string saved = generator.GetDataToSave().ToString();
		Engine.Reset();
		generator = NewGenerator();
		generator.OnSetupGeneratedPlayer1 = (id, originalSetup, list) => { units = list; original = originalSetup; };
		generator.SetSavedData(new JSONObject(saved));
		generator.GenerateRandomSetupForHuman(40, false);
		Assert.False(original);
		Assert.Equal(arranged, string.Join(" ", units.Select(u => u.rank + "@" + u.x + "," + u.y).OrderBy(s => s)));

		// A reset of the saved data (an empty value) forgets the formation.
		generator.SetSavedData(new JSONObject(string.Empty));
		Assert.Null(generator.GetDataToSave());
		generator.GenerateRandomSetupForHuman(40, false);
		Assert.True(original);
	}

	[Fact]
	public void QuickBattleSetupIsPlacedForBothSides()
	{
		Engine.Reset();
		UnitSetupGenerator generator = NewGenerator();
		List<UnitInfoObject> red = null, blue = null;
		generator.OnSetupGeneratedBothPlayers = (amount, list1, list2, saved) => { red = list1; blue = list2; };

		generator.GenerateDefinedSetupForBothPlayers("10_1", "10_1");

		int[] army = ArmyCounts("10");
		Assert.Equal(army, RankCounts(red));
		Assert.Equal(army, RankCounts(blue));
		Assert.Equal(Enumerable.Range(0, 20), red.Concat(blue).Select(u => u.unitId));
		Assert.All(red, u => Assert.True(u.playerId == 1 && u.y >= 1 && u.y <= 3));
		// Blue's rows are turned to the far end: its flag stands on row 1 of its own side.
		Assert.All(blue, u => Assert.True(u.playerId == 2 && u.y >= 6 && u.y <= 8));
		Assert.Equal(red.Single(u => u.rank == 0).x, blue.Single(u => u.rank == 0).x);
		Assert.Equal(8, blue.Single(u => u.rank == 0).y);

		red = null;
		generator.GenerateDefinedSetupForBothPlayers("10_1", "no_such_setup");
		Assert.Null(red);
		Assert.Contains(Engine.Errors, e => e.Contains("no_such_setup"));
	}

	/// <summary>
	/// TutorialManager scripts every move (its TutorialConfigObject rows, read from its source):
	/// each must be a legal move of the defined armies, with the battle result the row shows.
	/// </summary>
	[Fact]
	public void TutorialSetupsFitTheTutorialsScriptedMoves()
	{
		Engine.Reset();
		UnitSetupGenerator generator = NewGenerator();
		List<UnitInfoObject> red = null, blue = null;
		generator.OnSetupGeneratedBothPlayers = (amount, list1, list2, saved) => { red = list1; blue = list2; };
		generator.GenerateDefinedSetupForBothPlayers("tutorial_red_0", "tutorial_blue_0");
		StrategoAPI api = NewBoard(red, blue, new List<GridObject>());

		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "src", "Game.csproj"))) dir = Path.GetDirectoryName(dir);
		string code = File.ReadAllText(Path.Combine(dir, "src", "TutorialManager.cs"));
		List<int[]> rows = Regex.Matches(code, @"\{\s*(-?\d+(?:\s*,\s*-?\d+){6})\s*\}")
			.Select(m => m.Groups[1].Value.Split(',').Select(int.Parse).ToArray()).ToList();
		Assert.Equal(53, rows.Count);

		foreach (int[] row in rows.Where(r => r[0] != -1))
		{
			int player = row[0] == 2 ? 1 : 2;
			Assert.Contains(row[2] + "," + row[3], Squares(api.GetPossibleMoves(row[1])).Split(' '));
			api.MoveUnit(player, row[1], row[2], row[3]);
			Assert.Equal(new[] { 1, player, row[1], row[4], row[5] }, new[] { moves.Last()[0], moves.Last()[1], moves.Last()[2], moves.Last()[8], moves.Last()[9] });
		}
	}

	/// <summary>
	/// The computer plays both sides of a quick battle's armies through StrategoAPI.RequestAiMove and
	/// AiMoveRequest, until a flag falls; each move it reports must be one the board offered that
	/// unit just before, repetition rules included, and the board must show its result.
	/// </summary>
	[Fact]
	public void ComputerMovesThroughAiMoveRequestAreLegal()
	{
		Engine.Reset();
		UnitSetupGenerator generator = NewGenerator();
		List<UnitInfoObject> red = null, blue = null;
		generator.OnSetupGeneratedBothPlayers = (amount, list1, list2, saved) => { red = list1; blue = list2; };
		generator.GenerateDefinedSetupForBothPlayers("10_1", "10_2");
		StrategoAPI api = NewBoard(red, blue, ClassicLakes, 1, 2);

		for (int turn = 0; turn < 60; turn++)
		{
			int player = 1 + turn % 2;
			Dictionary<int, string> offered = new Dictionary<int, string>();
			for (int x = 0; x < 10; x++)
				for (int y = 0; y < 10; y++)
					if (api.GetPlayer(x, y) == player) offered[api.GetUnitId(x, y)] = Squares(api.GetPossibleMoves(api.GetUnitId(x, y)));
			if (offered.Values.All(s => s == "")) break;

			int count = moves.Count;
			api.RequestAiMove(player);
			Assert.Equal(count + 1, moves.Count);
			int[] m = moves.Last();
			Assert.Equal(player, m[1]);
			Assert.Contains(m[6] + "," + m[7], offered[m[2]].Split(' '));
			Assert.Equal(m[8] == -1 || m[8] == Move.WIN ? m[2] : m[8] == Move.LOSS ? m[9] : -1, api.GetUnitId(m[6], m[7]));
			if (m[8] == Move.WIN && m[10] == StrategoPiece.FLAG) break;
		}
	}
}
