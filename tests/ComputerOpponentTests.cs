/*
 * Runs the computer Stratego player and its helpers against a real rules board: whole games
 * between two computer players, random setups, the rank guesser, piece values, the repetition
 * rules, board traversal and single plans. Most tests build a board with Boards.New and hand it to
 * NewGame, which places the setups and tells each player of them. The tests then make moves with
 * Boards.Step on the shared StrategoBoard and read each player's own view (its Board), which
 * follows those moves. Plan tests read a plan's value for one move through Value, which applies
 * the move to the view and takes it back, so several moves can be scored on one position. Tests
 * that rely on random choices seed UnityEngine.Random with 5 first, so every run plays the same
 * way.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one after another, never in parallel with each other.
/// </summary>
[Collection("Rules engine")]
public class ComputerOpponentTests
{
    /// <summary>
    /// The colours double as indexes into the array NewGame returns, minus one: players[color - 1]
    /// must give red at 0 and blue at 1, so RED is 1 and BLUE is 2.
    /// </summary>
    const int RED = StrategoPiece.RED;
    const int BLUE = StrategoPiece.BLUE;

    /// <summary>
    /// Two computer players with their setups, told of the new setup as the game does.
    /// </summary>
    static MyStrategoAI[] NewGame(StrategoBoard board, string redSetup = null, string blueSetup = null)
    {
        MyStrategoAI red = new MyStrategoAI(RED, board);
        MyStrategoAI blue = new MyStrategoAI(BLUE, board);
        // Only redSetup decides the branch, so callers pass both setups or neither.
        if (redSetup == null)
        {
            red.RandomSetup(RED);
            blue.RandomSetup(BLUE);
        }
        else
        {
            board.setSetup(redSetup, RED);
            board.setSetup(blueSetup, BLUE);
        }
        // newSetup is called only after both setups are on the board, so each player is told of
        // the whole opening position; the guesser test finds blue's pieces in red's view because
        // of this order.
        red.newSetup(board);
        blue.newSetup(board);
        return new[] { red, blue };
    }

    // 10-piece armies: red's scouts on (0,3) and (9,3), general and marshal on (4,3) and (5,3); blue's
    // bomb on (0,6), general and marshal on (4,6) and (5,6).
    const string RED_10 = "MBEEAAAAAABCAAAAAAAAAAAAAAAAAADAAAKLAAAD";
    const string BLUE_10 = "NAAAWXAAAAQQPPAAAAAAOAAAAAAAAAAAAAAAAANY";

    // 10-piece games play to their end; the larger armies play to a cap.
    [Theory]
    [InlineData("10", 600)]
    [InlineData("20", 10)]
    [InlineData("40", 10)]
    public void TwoComputerPlayersPlayLegalMovesToTheGamesEnd(string army, int moveCap)
    {
        // The seed fixes everything drawn from UnityEngine.Random, so the random setups and the
        // players' choices repeat from run to run.
        UnityEngine.Random.InitState(5);
        StrategoBoard board = Boards.New(army);
        MyStrategoAI[] players = NewGame(board);
        int color = RED, moves = 0;
        bool flagTaken = false;
        List<Move> legal;
        // The loop stops at whichever comes first: the side to move has no legal move, the last
        // move took a flag, or moveCap moves were made. The legal moves are the board's possible
        // moves minus those checkRepetitionRules flags, the exact set a player's choice must come
        // from.
        while ((legal = board.getPossibleMoves(color).FindAll(m => !board.checkRepetitionRules(m))).Count > 0 && !flagTaken && moves < moveCap)
        {
            // The player's Move is read before the board changes, so it is decided on the current
            // position.
            Move move = players[color - 1].Move;
            Assert.Contains(move, legal);
            // The defender is read before doMove, because doMove changes what stands on the target
            // square.
            StrategoPiece defender = board.getPiece(move.toX(), move.toY());
            board.doMove(move);
            flagTaken = defender != null && defender.Rank == StrategoPiece.FLAG;
            color = color == RED ? BLUE : RED;
            moves++;
        }
        // Every doMove must add exactly one history entry, so the history length equals the number
        // of moves made.
        Assert.Equal(moves, board.History.Count);
        // Only the 10-piece army must reach a real end within its cap of 600. With 20 or 40
        // pieces, the ten moves only check that each move is legal.
        if (army == "10")
        {
            Assert.True(flagTaken || legal.Count == 0, "the game stopped at the cap of " + moveCap + " moves");
        }
    }

    [Theory]
    [InlineData("10")]
    [InlineData("20")]
    [InlineData("40")]
    public void ARandomSetupHoldsTheWholeArmyInTheColoursRows(string army)
    {
        StrategoBoard board = Boards.New(army);
        NewGame(board);
        foreach (int color in new[] { RED, BLUE })
        {
            List<UnitInfoObject> pieces = board.GetPlayerSetup(color);
            // isSetupArea gives the rows a colour may set up in, and every placed piece must lie
            // there.
            Assert.All(pieces, p => Assert.True(StrategoBoard.isSetupArea(p.x, p.y, color)));
            // For each rank from 0 to 11, the setup must hold exactly the game type's count of
            // that rank, so no piece is lost or doubled.
            for (int rank = 0; rank < 12; rank++)
            {
                Assert.Equal(board.GameType.getRankCount(rank), pieces.Count(p => p.rank == rank));
            }
        }
    }

    [Fact]
    public void NewSetupSeedsTheGuesserWithTheArmysCounts()
    {
        StrategoBoard board = Boards.New("10");
        MyStrategoAI red = NewGame(board, RED_10, BLUE_10)[0];
        // Summing red's probabilities for one rank over every blue square gives the expected
        // number of blue pieces of that rank. After newSetup that sum must equal the army's count.
        // For example, with one flag in the army, the flag odds over all blue squares add to 1,
        // however they are spread.
        double[] total = new double[12];
        foreach (UnitInfoObject p in board.GetPlayerSetup(BLUE))
        {
            double[] seen = red.Guesser.getProbabilities(p.x, p.y);
            for (int rank = 0; rank < 12; rank++)
            {
                total[rank] += seen[rank];
            }
        }
        for (int rank = 0; rank < 12; rank++)
        {
            // The precision argument 1 compares to one decimal place, which leaves room for
            // rounding in the spread odds.
            Assert.Equal(board.GameType.getRankCount(rank), total[rank], 1);
        }
    }

    [Fact]
    public void EachPlayerValuesPiecesFromItsOwnSide()
    {
        StrategoBoard board = Boards.New("10");
        MyStrategoAI blue = NewGame(board, RED_10, BLUE_10)[1];
        // Each colour has its own value table, tagged with that colour.
        Assert.Equal(BLUE, blue.Board.getPieceValuesForColor(BLUE).color);
        Assert.Equal(RED, blue.Board.getPieceValuesForColor(RED).color);

        // Red's scout runs onto blue's bomb: red's last scout is worth more, to blue too.
        Boards.Step(board, 0, 3, 0, 5);
        Boards.Step(board, 5, 6, 5, 5);
        Boards.Step(board, 0, 5, 0, 6);
        // MyPieceValues is blue's own table. After red loses a scout, the opponent's scout (false)
        // must be worth more than blue's own (true). For blue, false and RED must also give the
        // same value, so both name the opponent's side.
        PieceValues values = blue.Board.MyPieceValues;
        Assert.True(values.getValue(StrategoPiece.SCOUT, false) > values.getValue(StrategoPiece.SCOUT, true));
        Assert.Equal(values.getValue(StrategoPiece.SCOUT, false), values.getValue(StrategoPiece.SCOUT, RED));
    }

    [Theory]
    [InlineData("10")]
    [InlineData("20")]
    public void AGameStartsWithTheTuningOfItsArmySize(string army)
    {
        StrategoBoard board = Boards.New(army);
        NewGame(board);
        // Assert.Same demands the very same object: with every piece still alive, the factors
        // chosen by what is left on the board must be the game type's own instance.
        Assert.Same(Factors.getFactorsForType(board.GameType), Factors.getFactorsForPiecesLeftOnBoard(board.Graveyard));
    }

    [Fact]
    public void AnUnknownRankLeavesAPiecesOddsAsTheyAre()
    {
        StrategoBoard board = Boards.New("10");
        AIPiece piece = NewGame(board, RED_10, BLUE_10)[0].Board.getPiece(4, 6);
        // The odds are cloned first, because Probs may be the live array that multProb works on,
        // and then the comparison would prove nothing.
        double[] odds = (double[])piece.Probs.Clone();
        // A factor of 2 would show up in any entry it touched, and the odds are compared entry by
        // entry.
        piece.multProb(StrategoPiece.UNKNOWN, 2);
        Assert.Equal(odds, piece.Probs);
    }

    [Fact]
    public void ATwoSquareWinNeedsTheOpponentsLoopInTheHistory()
    {
        StrategoBoard board = Boards.New("10");
        AIStrategoBoard seen = NewGame(board, RED_10, BLUE_10)[0].Board;
        // Red's marshal steps from (5,3) to (5,4) and blue's general from (4,6) to (4,5). Red
        // stepping back would begin red's own back-and-forth.
        Boards.Step(board, 5, 3, 5, 4);
        Boards.Step(board, 4, 6, 4, 5);
        Move back = Boards.MoveOf(board, 5, 4, 5, 3);
        // The win holds only when blue's answer is the return to (4,6), the square it came from,
        // which repeats its own step in reverse. The sideways answer to (4,4) gives no such win.
        Assert.True(seen.canWin2SquareRule(back, Boards.MoveOf(board, 4, 5, 4, 6)));
        Assert.False(seen.canWin2SquareRule(back, Boards.MoveOf(board, 4, 5, 4, 4)));
    }

    [Fact]
    public void TheGuesserLearnsFromALongMoveAndFromABattle()
    {
        StrategoBoard board = Boards.New("10");
        MyStrategoAI[] players = NewGame(board, RED_10, BLUE_10);

        // Only a scout runs two squares.
        Boards.Step(board, 0, 3, 0, 5);
        // players[1] is blue's view: red's piece on (0,5) is known there as a scout from the
        // two-square run alone.
        AIPiece runner = players[1].Board.getPiece(0, 5);
        Assert.True(runner.isKnown());
        Assert.Equal(StrategoPiece.SCOUT, runner.Rank);

        // Blue's marshal steps aside to (5,5), then red's scout attacks (0,6).
        Boards.Step(board, 5, 6, 5, 5);
        Boards.Step(board, 0, 5, 0, 6);
        // Both views must agree: the beaten scout is gone from (0,5), and the bomb it struck is
        // known in both views, its owner's included.
        foreach (MyStrategoAI player in players)
        {
            Assert.Null(player.Board.getPiece(0, 5));
            Assert.True(player.Board.getPiece(0, 6).isKnown());
            Assert.Equal(StrategoPiece.BOMB, player.Board.getPiece(0, 6).Rank);
        }
    }

    [Fact]
    public void APlayerAcceptsADrawAfterTwentyFiveOwnMovesWithoutABattle()
    {
        StrategoBoard board = Boards.New("10");
        MyStrategoAI red = NewGame(board, RED_10, BLUE_10)[0];
        // Each round, red's marshal and blue's general swap between two squares. For even i, red
        // goes (5,3) to (5,4) and blue (4,6) to (4,7); for odd i, both step back. For example, i =
        // 1 gives (5,4) to (5,3) and (4,7) to (4,6). The draw is refused before each round and
        // accepted after 25 red moves with no battle.
        for (int i = 0; i < 25; i++)
        {
            Assert.False(red.acceptDraw());
            Boards.Step(board, 5, 3 + i % 2, 5, 4 - i % 2);
            Boards.Step(board, 4, 6 + i % 2, 4, 7 - i % 2);
        }
        Assert.True(red.acceptDraw());

        // After four quiet steps, the fifth takes red's marshal from (5,4) onto blue's marshal,
        // now on (5,5). After that battle the draw is refused again.
        Boards.Step(board, 5, 4, 5, 3);
        Boards.Step(board, 5, 6, 5, 5);
        Boards.Step(board, 5, 3, 5, 4);
        Boards.Step(board, 4, 7, 4, 6);
        Boards.Step(board, 5, 4, 5, 5);
        Assert.False(red.acceptDraw());
    }

    [Fact]
    public void APlayerKeepsToTheTwoSquareRuleEvenForACapture()
    {
        UnityEngine.Random.InitState(5);
        StrategoBoard board = Boards.New("10");
        MyStrategoAI red = NewGame(board, RED_10, BLUE_10)[0];
        // Red's marshal shuttles between (5,4) and (5,5); blue's general steps onto (5,4) behind it.
        int[][] moves =
        {
            new[] { 9, 3, 9, 4 }, new[] { 0, 8, 1, 8 }, new[] { 5, 3, 5, 4 }, new[] { 4, 6, 4, 5 }, new[] { 5, 4, 5, 5 },
            new[] { 4, 5, 4, 4 }, new[] { 5, 5, 5, 4 }, new[] { 1, 8, 0, 8 }, new[] { 5, 4, 5, 5 }, new[] { 4, 4, 5, 4 }
        };
        foreach (int[] m in moves)
        {
            Boards.Step(board, m[0], m[1], m[2], m[3]);
        }
        // Red's view is told the piece on (5,4) is the general, so red knows its marshal would win
        // the capture. The test shows the repetition rule still holds against that gain.
        red.Board.getPiece(5, 4).setKnown(StrategoPiece.GENERAL);
        Move capture = Boards.MoveOf(board, 5, 5, 5, 4);
        // The board rules the capture out, because it would carry on the marshal's shuttle between
        // (5,4) and (5,5).
        Assert.True(board.checkRepetitionRules(capture));

        // Red's own choice must differ from the capture and must itself pass the repetition rules.
        Move move = red.Move;
        Assert.NotEqual(capture, move);
        Assert.False(board.checkRepetitionRules(move));
    }

    [Fact]
    public void ARandomPlayerGivesItsSetupAndMovesThroughTheBaseClass()
    {
        StrategoBoard board = Boards.New("40");
        StrategoAI red = new RandomAI(RED, board);
        StrategoAI blue = new RandomAI(BLUE, board);
        // Each RandomAI's Setup is read through the StrategoAI base type, and checkSetup must
        // accept it before it is placed.
        Assert.True(board.checkSetup(red.Setup));
        Assert.True(board.checkSetup(blue.Setup));
        board.setSetup(red.Setup, RED);
        board.setSetup(blue.Setup, BLUE);
        // Blue's move is also read through the base type and must be one of blue's possible moves.
        Assert.Contains(blue.Move, board.getPossibleMoves(BLUE));
    }

    static HashSet<(int, int)> Squares(List<int[]> squares)
    {
        // Turns the [x, y] arrays into tuples so that sets compare squares by value. Any elements
        // after the second are dropped.
        return new HashSet<(int, int)>(squares.Select(s => (s[0], s[1])));
    }

    [Fact]
    public void BoardTraversalRaysStopAtLakesAndMarksUntilReset()
    {
        Boards.New("40"); // the lakes
        BoardTraversal traversal = new BoardTraversal();
        // Queuing (5,3) marks it. Wherever the second argument is true, the marked square is left
        // out of the neighbours.
        traversal.addToPositionQueue(5, 3);
        // With the fourth argument set, the results run out as rays along the row and column.
        // Left, the ray reaches (0,3). Right, it stops at (4,3), before the marked (5,3). Down, it
        // reaches (2,0). Up it yields nothing, the lake stopping it.
        Assert.Equal(new HashSet<(int, int)> { (1, 3), (0, 3), (3, 3), (4, 3), (2, 2), (2, 1), (2, 0) }, Squares(traversal.getNeighbours(2, 3, true, true)));
        // Without the fourth argument only adjacent squares come back, and the marked (5,3) is
        // left out, leaving three.
        Assert.Equal(new HashSet<(int, int)> { (4, 2), (6, 2), (5, 1) }, Squares(traversal.getNeighbours(5, 2, true)));
        Assert.Contains((5, 3), Squares(traversal.getNeighbours(5, 2, false)));

        // reset empties the queue, so NextPosition is null, and it clears the marks, so (5,3)
        // counts as a neighbour again.
        traversal.reset();
        Assert.Null(traversal.NextPosition);
        Assert.Contains((5, 3), Squares(traversal.getNeighbours(5, 2, true)));
    }

    /// <summary>
    /// A plan's value for a move, taken as the Planner takes it.
    /// </summary>
    static double Value(Plan plan, AIStrategoBoard board, Move move)
    {
        // The order is recalc, then beforeMove while the move is not yet made, then moveValue
        // after it. undoMove restores the view, so one plan and one board serve several calls in a
        // row.
        plan.recalc();
        plan.beforeMove(move);
        board.doMove(move);
        double value = plan.moveValue(move);
        board.undoMove(move);
        return value;
    }

    [Fact]
    public void AScoutGoesForTheLikelyFlagByTheFreeLine()
    {
        StrategoBoard board = Boards.New("10");
        AIStrategoBoard seen = NewGame(board, RED_10, BLUE_10)[0].Board;
        // Red's view is told blue's piece on (0,6) is the flag. Red's scout on (0,3) has the
        // column free up to it.
        seen.getPiece(0, 6).setKnown(StrategoPiece.FLAG);
        FlagAttackByScoutPlan plan = new FlagAttackByScoutPlan(seen);

        // Taking the flag must score above a step along the line, and that step above zero. A
        // sideways scout step and a marshal move are no part of the plan and score 0.
        double attack = Value(plan, seen, Boards.MoveOf(board, 0, 3, 0, 6));
        double line = Value(plan, seen, Boards.MoveOf(board, 0, 3, 0, 4));
        Assert.True(attack > line && line > 0);
        Assert.Equal(0, Value(plan, seen, Boards.MoveOf(board, 0, 3, 1, 3)));
        Assert.Equal(0, Value(plan, seen, Boards.MoveOf(board, 5, 3, 5, 4)));
    }

    [Fact]
    public void AThreatenedPieceFallsBackOutOfReach()
    {
        StrategoBoard board = Boards.New("10");
        AIStrategoBoard seen = NewGame(board, RED_10, BLUE_10)[0].Board;
        // Red's scout steps out and back while blue's marshal advances to (5,4), beside red's
        // marshal on (5,3).
        Boards.Step(board, 9, 3, 9, 4);
        Boards.Step(board, 5, 6, 5, 5);
        Boards.Step(board, 9, 4, 9, 3);
        Boards.Step(board, 5, 5, 5, 4);
        FallBackPlan plan = new FallBackPlan(seen);

        // Stepping aside to (6,3) leaves blue's reach and scores. Attacking (5,4) is no fall-back,
        // and a move by the unthreatened scout scores 0.
        Assert.True(Value(plan, seen, Boards.MoveOf(board, 5, 3, 6, 3)) > 0);
        Assert.Equal(0, Value(plan, seen, Boards.MoveOf(board, 5, 3, 5, 4)));
        Assert.Equal(0, Value(plan, seen, Boards.MoveOf(board, 9, 3, 8, 3)));
    }

    [Fact]
    public void AnAttackerFearsTheEnemiesBesideItsTargetAsFarAsItMayWin()
    {
        StrategoBoard board = Boards.New("10");
        AIStrategoBoard seen = NewGame(board, RED_10, BLUE_10)[0].Board;
        // Red's general walks from (4,3) up to (4,5) while blue moves a piece on row 8 out and
        // back. The general ends beside blue's (4,6), with blue's (5,6) diagonal to it.
        Boards.Step(board, 4, 3, 4, 4);
        Boards.Step(board, 0, 8, 1, 8);
        Boards.Step(board, 4, 4, 4, 5);
        Boards.Step(board, 1, 8, 0, 8);
        // Red takes blue's general on (4,6) for a bomb.
        seen.getPiece(4, 6).setKnown(StrategoPiece.BOMB);
        seen.getPiece(5, 6).setKnown(StrategoPiece.MARSHAL);
        // The plan defends red's general on (4,5).
        TacticalDefensePlan plan = new TacticalDefensePlan(seen, seen.getPiece(4, 5));

        // Beside the marshal the general is in danger, but not when it falls on the bomb anyway.
        Assert.True(Value(plan, seen, Boards.MoveOf(board, 4, 5, 5, 5)) < 0);
        Assert.Equal(0, Value(plan, seen, Boards.MoveOf(board, 4, 5, 4, 6)));
    }

    /// <summary>
    /// Red's view of a board, as a computer player playing red first sees it.
    /// </summary>
    static AIStrategoBoard RedView(StrategoBoard board)
    {
        AIStrategoBoard seen = new AIStrategoBoard(board, RED);
        // As NewGame does for a player, newSetup is called once the pieces are placed on the
        // board.
        seen.newSetup(board);
        return seen;
    }

    [Fact]
    public void TheNearestStrongPieceHeadsForTheFlagFromAcrossTheBoard()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.FLAG, BLUE, 0, 9);
        Boards.Put(board, StrategoPiece.GENERAL, RED, 9, 8);
        Boards.Put(board, StrategoPiece.GENERAL, RED, 9, 0);
        AIStrategoBoard seen = RedView(board);
        seen.getPiece(0, 9).setKnown(StrategoPiece.FLAG);
        StrongAndMinerFlagAttackPlan plan = new StrongAndMinerFlagAttackPlan(seen);
        // Prepare runs once, after the view's knowledge is set and before any value is read.
        plan.Prepare();

        // The general on (9,8), across the board from the flag but nearer, takes a step of its path;
        // the one on (9,0) none.
        Assert.Equal(12, Value(plan, seen, Boards.MoveOf(board, 9, 8, 8, 8)) + Value(plan, seen, Boards.MoveOf(board, 9, 8, 9, 9)));
        Assert.Equal(0, Value(plan, seen, Boards.MoveOf(board, 9, 0, 8, 0)) + Value(plan, seen, Boards.MoveOf(board, 9, 0, 9, 1)));
    }

    [Fact]
    public void AStrongPieceHeadsForTheLikeliestFlag()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.BOMB, BLUE, 0, 9);
        Boards.Put(board, StrategoPiece.FLAG, BLUE, 9, 9);
        Boards.Put(board, StrategoPiece.GENERAL, RED, 8, 9);
        AIStrategoBoard seen = RedView(board);
        // The bomb at the row's start may be the flag too, but less likely than the known one.
        seen.getPiece(0, 9).multProb(StrategoPiece.FLAG, 3);
        seen.getPiece(9, 9).setKnown(StrategoPiece.FLAG);
        StrongAndMinerFlagAttackPlan plan = new StrongAndMinerFlagAttackPlan(seen);
        plan.Prepare();

        // Moving onto the known flag scores 12, so the known flag is chosen over the bomb whose
        // flag odds were only raised.
        Assert.Equal(12, Value(plan, seen, Boards.MoveOf(board, 8, 9, 9, 9)));
    }

    [Fact]
    public void AGeneralComesToHelpAMinerPastAThreat()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.FLAG, BLUE, 0, 9);
        Boards.Put(board, StrategoPiece.SERGEANT, BLUE, 1, 8);
        Boards.Put(board, StrategoPiece.MINER, RED, 0, 7);
        Boards.Put(board, StrategoPiece.GENERAL, RED, 2, 8);
        AIStrategoBoard seen = RedView(board);
        // Both enemy pieces are made known to red, so the sergeant counts as the miner's threat
        // and the flag as the goal.
        seen.getPiece(0, 9).setKnown(StrategoPiece.FLAG);
        seen.getPiece(1, 8).setKnown(StrategoPiece.SERGEANT);
        StrongAndMinerFlagAttackPlan plan = new StrongAndMinerFlagAttackPlan(seen);
        plan.Prepare();

        // The sergeant beside the miner's way to the flag is the general's to take.
        Assert.Equal(12, Value(plan, seen, Boards.MoveOf(board, 2, 8, 1, 8)));
    }

    [Fact]
    public void ClosingInOnAnEnemyPieceShrinksTheAreaItReachesFirst()
    {
        StrategoBoard board = Boards.New("40");
        Boards.Put(board, StrategoPiece.CAPTAIN, BLUE, 0, 0);
        Boards.Put(board, StrategoPiece.MAJOR, RED, 0, 3);
        Boards.Put(board, StrategoPiece.MAJOR, RED, 3, 0);
        Boards.Put(board, StrategoPiece.MAJOR, RED, 9, 2);
        AIStrategoBoard seen = RedView(board);
        seen.getPiece(0, 0).setKnown(StrategoPiece.CAPTAIN);
        // The plan targets the captain in the corner at (0,0). The three majors stand near it on
        // two sides and far off on (9,2).
        TrapPiecePlan plan = new TrapPiecePlan(seen, seen.getPiece(0, 0));

        // A major steps beside the captain's corner, or a far one comes nearer, rather than back off.
        Assert.True(Value(plan, seen, Boards.MoveOf(board, 0, 3, 0, 2)) > Value(plan, seen, Boards.MoveOf(board, 0, 3, 0, 4)));
        Assert.True(Value(plan, seen, Boards.MoveOf(board, 9, 2, 8, 2)) > Value(plan, seen, Boards.MoveOf(board, 9, 2, 9, 3)));
    }
}
