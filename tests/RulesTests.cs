/*
 * Tests of the rules engine on boards built by the Boards helpers. New makes a board for the named
 * army with its lake squares set, Put places a piece with a fresh id, Step builds a Move from the
 * piece on the source square and applies it, and MoveOf builds the same Move without applying it,
 * so the rule checks can judge a move that has not happened. Each test builds its own board, plays
 * a scripted sequence through these helpers, and then checks the possible moves, battle results,
 * the graveyard counts or the repetition, two-square and more-square rules.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// The board's rules, its lakes and UnityEngine.Random are shared state, so these tests run alone.
/// </summary>
[CollectionDefinition("Rules engine", DisableParallelization = true)]
public class RulesEngineCollection { }

static class Boards
{
    /// <summary>
    /// Piece ids start at 1000 and are never reset, so ids differ across every board in the run.
    /// They also stay clear of the literal ids 1 and 2 used in the battle theory.
    /// </summary>
    static int _pieceId = 1000;

    /// <summary>
    /// An empty board for the army with the two lakes in rows 4 and 5, columns 2-3 and 6-7.
    /// </summary>
    public static StrategoBoard New(string army)
    {
        StrategoBoard board = new StrategoBoard(new StrategoGameType(new ArmySettings(army)));
        board.ResetLakes();
        // Eight lake squares: four columns times rows 4 and 5. They block the scout in the first
        // test at (2,4).
        foreach (int x in new[] { 2, 3, 6, 7 })
        {
            board.SetLake(x, 4);
            board.SetLake(x, 5);
        }
        return board;
    }

    /// <summary>
    /// The placed piece is returned so a test can later check with Assert.Same that this exact
    /// object survived on its square.
    /// </summary>
    public static StrategoPiece Put(StrategoBoard board, int rank, int color, int x, int y)
    {
        StrategoPiece piece = new StrategoPiece(rank, color, _pieceId++);
        board.putPiece(piece, x, y);
        return piece;
    }

    /// <summary>
    /// The source square must hold a piece. An empty square gives null (as the tests assert) and
    /// reading its Color then throws. doMove's return value is dropped here, but it fills the
    /// Move's Result, which callers read.
    /// </summary>
    public static Move Step(StrategoBoard board, int fromX, int fromY, int toX, int toY)
    {
        StrategoPiece piece = board.getPiece(fromX, fromY);
        Move move = new Move(fromX, fromY, toX, toY, piece.Color, piece.getPieceId());
        board.doMove(move);
        return move;
    }

    /// <summary>
    /// The move is only built, not played. The tests pass it to the check methods, or to doMove
    /// when they want its return value.
    /// </summary>
    public static Move MoveOf(StrategoBoard board, int fromX, int fromY, int toX, int toY)
    {
        StrategoPiece piece = board.getPiece(fromX, fromY);
        return new Move(fromX, fromY, toX, toY, piece.Color, piece.getPieceId());
    }
}

[Collection("Rules engine")]
public class RulesTests
{
    const int RED = StrategoPiece.RED;
    const int BLUE = StrategoPiece.BLUE;

    /// <summary>
    /// Only moves leaving (x, y) are kept, and their destinations go into a set, so move order and
    /// duplicates do not affect comparisons.
    /// </summary>
    static HashSet<(int, int)> Targets(List<Move> moves, int x, int y)
    {
        return new HashSet<(int, int)>(moves.Where(m => m.fromX() == x && m.fromY() == y).Select(m => (m.toX(), m.toY())));
    }

    [Fact]
    public void TheBoardAppliesMovesBattlesAndTheRepetitionRule()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.SCOUT, RED, 2, 2);
        Boards.Put(board, StrategoPiece.SPY, RED, 5, 1);
        Boards.Put(board, StrategoPiece.MARSHAL, BLUE, 5, 2);
        Boards.Put(board, StrategoPiece.SCOUT, BLUE, 9, 9);

        // The scout runs to the edge, stops before the lake at (2,4) and takes the first enemy in line.
        HashSet<(int, int)> scout = Targets(board.getPossibleMoves(RED), 2, 2);
        // Trace from (2,2): up stops at (2,3) because (2,4) is a lake. Right runs through (3,2)
        // and (4,2) and ends on the blue marshal at (5,2). Left reaches the edge at (0,2). Down
        // reaches (2,0).
        Assert.Equal(new HashSet<(int, int)> { (2, 3), (3, 2), (4, 2), (5, 2), (1, 2), (0, 2), (2, 1), (2, 0) }, scout);

        // The spy takes the marshal when it attacks.
        Move attack = Boards.Step(board, 5, 1, 5, 2);
        // The spy attacks from (5,1), wins, moves onto (5,2) and leaves (5,1) empty.
        Assert.Equal(Move.WIN, attack.Result);
        Assert.Equal(StrategoPiece.SPY, board.getPiece(5, 2).Rank);
        Assert.Null(board.getPiece(5, 1));

        // The scout shuttles between two squares while blue does the same far away.
        for (int i = 0; i < 5; i++)
        {
            // Blue moves first each round. On even i, blue goes (9,9)→(9,8) and red goes
            // (2,2)→(2,3); on odd i both go back. After i = 4, red stands on (2,3) having shuttled
            // five times.
            Boards.Step(board, 9, 9 - i % 2, 9, 8 + i % 2);
            Boards.Step(board, 2, 2 + i % 2, 2, 3 - i % 2);
        }
        Boards.Step(board, 9, 8, 9, 9);
        // Going back to (2,2) once more is flagged, while a sideways step to (1,3) is not.
        Assert.True(board.checkRepetitionRules(Boards.MoveOf(board, 2, 3, 2, 2)));
        Assert.False(board.checkRepetitionRules(Boards.MoveOf(board, 2, 3, 1, 3)));
    }

    [Theory]
    [InlineData(StrategoPiece.SPY, StrategoPiece.MARSHAL, Move.WIN)]
    [InlineData(StrategoPiece.MARSHAL, StrategoPiece.SPY, Move.WIN)]
    [InlineData(StrategoPiece.MINER, StrategoPiece.BOMB, Move.WIN)]
    [InlineData(StrategoPiece.GENERAL, StrategoPiece.BOMB, Move.LOSS)]
    [InlineData(StrategoPiece.SCOUT, StrategoPiece.FLAG, Move.WIN)]
    [InlineData(StrategoPiece.SERGEANT, StrategoPiece.MAJOR, Move.LOSS)]
    [InlineData(StrategoPiece.CAPTAIN, StrategoPiece.CAPTAIN, Move.TIE)]
    public void BattleOutcomesFollowTheRanksAndTheirExceptions(int attacker, int defender, int result)
    {
        // The static Move.winner and the board's own winner must agree for each rank pair.
        Assert.Equal(result, Move.winner(attacker, defender));
        StrategoBoard board = Boards.New("40");
        Assert.Equal(result, board.winner(new StrategoPiece(attacker, RED, 1), new StrategoPiece(defender, BLUE, 2)));
    }

    [Fact]
    public void DoMovePlacesTheSurvivorAndBuriesTheFallen()
    {
        StrategoBoard board = Boards.New("40");
        StrategoPiece captain = Boards.Put(board, StrategoPiece.CAPTAIN, RED, 0, 0);
        Boards.Put(board, StrategoPiece.LIEUTENANT, BLUE, 0, 1);
        Boards.Put(board, StrategoPiece.SERGEANT, RED, 5, 0);
        StrategoPiece major = Boards.Put(board, StrategoPiece.MAJOR, BLUE, 5, 1);
        Boards.Put(board, StrategoPiece.MINER, RED, 9, 0);
        Boards.Put(board, StrategoPiece.MINER, BLUE, 8, 1);

        // A step onto an empty square returns -1, not a battle result.
        Assert.Equal(-1, board.doMove(Boards.MoveOf(board, 9, 0, 8, 0)));
        Assert.Equal(Move.WIN, board.doMove(Boards.MoveOf(board, 0, 0, 0, 1)));
        Assert.Same(captain, board.getPiece(0, 1));
        Assert.Null(board.getPiece(0, 0));

        Assert.Equal(Move.LOSS, board.doMove(Boards.MoveOf(board, 5, 0, 5, 1)));
        Assert.Same(major, board.getPiece(5, 1));
        Assert.Null(board.getPiece(5, 0));

        // On a tie both miners are removed: the attacker's source square and the target square
        // both end up empty.
        Assert.Equal(Move.TIE, board.doMove(Boards.MoveOf(board, 8, 0, 8, 1)));
        Assert.Null(board.getPiece(8, 0));
        Assert.Null(board.getPiece(8, 1));

        Graveyard graveyard = board.Graveyard;
        // The counts run from the full army, not from the pieces placed. Each colour placed three
        // pieces but lost two, yet 38 remain of 40. Likewise 3 of 4 lieutenants and sergeants
        // remain, and 4 miners after losing one.
        Assert.Equal(3, graveyard.getLeftRankPieces(BLUE, StrategoPiece.LIEUTENANT));
        Assert.Equal(3, graveyard.getLeftRankPieces(RED, StrategoPiece.SERGEANT));
        Assert.Equal(4, graveyard.getLeftRankPieces(RED, StrategoPiece.MINER));
        Assert.Equal(4, graveyard.getLeftRankPieces(BLUE, StrategoPiece.MINER));
        Assert.Equal(38, graveyard.GetPiecesLeftOnBoard(RED));
        Assert.Equal(38, graveyard.GetPiecesLeftOnBoard(BLUE));
    }

    [Fact]
    public void BombsFlagsAndBlockedSquaresGiveNoMovesAndTheMoveListFollowsTheBoard()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.FLAG, RED, 0, 0);
        Boards.Put(board, StrategoPiece.BOMB, RED, 1, 0);
        Boards.Put(board, StrategoPiece.SERGEANT, RED, 0, 1);

        List<Move> moves = board.getPossibleMoves(RED);
        Assert.Empty(Targets(moves, 0, 0));
        Assert.Empty(Targets(moves, 1, 0));
        // The sergeant at (0,1) cannot enter its own flag's square (0,0), so only (0,2) and (1,1)
        // are left.
        Assert.Equal(new HashSet<(int, int)> { (0, 2), (1, 1) }, Targets(moves, 0, 1));

        Boards.Step(board, 0, 1, 0, 2);
        // After the step, the move list reflects the new square: one step in each open direction
        // from (0,2).
        Assert.Equal(new HashSet<(int, int)> { (0, 1), (0, 3), (1, 2) }, Targets(board.getPossibleMoves(RED), 0, 2));
    }

    [Fact]
    public void TwoSquareRuleWaitsForTenMovesAndCoversAScoutsOverlappingRuns()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.SCOUT, RED, 0, 1);
        Boards.Put(board, StrategoPiece.SCOUT, BLUE, 9, 9);
        // The red scout runs along row 1: 0→5, 5→1, 1→4, 4→2, 2→3. The spans shrink from [0,5] to
        // [2,3], and each blue shuttle is interleaved before a red run.
        int[][] runs = { new[] { 0, 5 }, new[] { 5, 1 }, new[] { 1, 4 }, new[] { 4, 2 }, new[] { 2, 3 } };
        for (int i = 0; i < runs.Length; i++)
        {
            Boards.Step(board, 9, 9 - i % 2, 9, 8 + i % 2);
            if (i == 3)
            {
                // Seven moves are on the board: too few for the rule.
                Assert.False(board.check3MoveRule(Boards.MoveOf(board, 4, 1, 2, 1)));
            }
            Boards.Step(board, runs[i][0], 1, runs[i][1], 1);
        }
        // This brings the total to eleven moves, past the ten the rule waits for. Red now stands
        // on (3,1).
        Boards.Step(board, 9, 8, 9, 9);

        // Back into the span all four runs share is forbidden; a run past it is not.
        Assert.True(board.check3MoveRule(Boards.MoveOf(board, 3, 1, 2, 1)));
        Assert.False(board.check3MoveRule(Boards.MoveOf(board, 3, 1, 9, 1)));
    }

    [Fact]
    public void AChaserMayNotRepeatAPositionOfItsChase()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.MAJOR, RED, 0, 0);
        Boards.Put(board, StrategoPiece.CAPTAIN, BLUE, 1, 0);
        Boards.Put(board, StrategoPiece.MINER, RED, 9, 0);
        Boards.Put(board, StrategoPiece.MINER, BLUE, 9, 9);
        Boards.Step(board, 9, 9, 9, 8);
        Boards.Step(board, 9, 0, 9, 1);
        // Blue flees round the square (1,0) (1,1) (0,1) (0,0) and red follows one step behind.
        int[][] ring = { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 1, 1 }, new[] { 0, 1 } };
        // Trace: at i = 1, blue goes (1,0)→(1,1) and red goes (0,0)→(1,0). By i = 4, blue has gone
        // (0,0)→(1,0) and red (0,1)→(0,0), so red trails blue by one square round the ring.
        for (int i = 1; i <= 4; i++)
        {
            Boards.Step(board, ring[i % 4][0], ring[i % 4][1], ring[(i + 1) % 4][0], ring[(i + 1) % 4][1]);
            Boards.Step(board, ring[i - 1][0], ring[i - 1][1], ring[i % 4][0], ring[i % 4][1]);
        }
        Boards.Step(board, 1, 0, 1, 1);
        // After blue's step to (1,1), red's move to (1,0) would repeat a position from its chase,
        // so it is flagged.
        Assert.True(board.checkMoreSquareRule(Boards.MoveOf(board, 0, 0, 1, 0)));
    }

    [Fact]
    public void ClearingASetupEmptiesThatColoursRowsAndPlacingItBackCountsEachPieceOnce()
    {
        StrategoBoard board = Boards.New("40");
        SetupCreator creator = SetupCreator.getSetupCreatorForGame(board.GameType);
        board.setSetup(creator.createSetup(RED), RED);
        board.setSetup(creator.createSetup(BLUE), BLUE);

        board.clearSetup(RED);
        // Clearing red leaves blue's forty pieces in place, and the graveyard then counts no red
        // piece on the board.
        Assert.Empty(board.GetPlayerSetup(RED));
        Assert.Equal(40, board.GetPlayerSetup(BLUE).Count);
        Assert.Equal(0, board.Graveyard.GetPiecesLeftOnBoard(RED));

        for (int slot = 0; slot < 40; slot++)
        {
            // Slots fill rows 0-3 left to right; for example, slot 23 goes to (3,2).
            board.setupPiece(RED, slot, slot % 10, slot / 10);
        }
        Assert.Equal(40, board.GetPlayerSetup(RED).Count);
        Assert.True(board.Graveyard.isEmpty(RED));
        // An empty graveyard and per-rank counts equal to the game type's full counts show that no
        // piece was counted twice.
        Assert.Equal(board.GameType.AllRankCounts, board.Graveyard.getNrPieces(RED));
    }

    [Fact]
    public void CheckSetupWantsFortySquaresHoldingExactlyTheArmy()
    {
        StrategoBoard board = Boards.New("10");
        string setup = SetupCreator.getSetupCreatorForGame(board.GameType).createSetup(RED);
        Assert.True(board.checkSetup(setup));
        // A setup one square short is rejected.
        Assert.False(board.checkSetup(setup.Substring(0, 39)));
        int miner = setup.IndexOf(StrategoPiece.getRankChar(StrategoPiece.MINER, RED));
        // Replacing the first red miner with a scout keeps the length at forty but changes the
        // army's composition, so the setup is rejected.
        Assert.False(board.checkSetup(setup.Remove(miner, 1).Insert(miner, "" + StrategoPiece.getRankChar(StrategoPiece.SCOUT, RED))));
    }
}
