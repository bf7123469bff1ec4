// Example for the computer opponent: two MyStrategoAI players play, through StrategoAPI, with 10-,
// 20- and 40-piece armies. Each move is checked against the board's rules and printed; the larger
// armies stop at a move cap. The game's own log goes to standard error.
using System;
using System.Collections.Generic;

public static class Examples
{
    public static void Main(string[] args)
    {
        UnityEngine.Random.InitState(args.Length > 0 ? int.Parse(args[0]) : 1);
        Play(ArmyTypes.CLASSIC_10, 1000);
        Play(ArmyTypes.CLASSIC_20, 150);
        Play(ArmyTypes.CLASSIC_40, 60);
    }

    static string Name(int color)
    {
        return color == StrategoColor.RED ? "Red" : "Blue";
    }

    /// <summary>
    /// Plays one game and returns the winner's colour, or StrategoColor.NEITHER at the move cap.
    /// </summary>
    static int Play(string army, int moveCap)
    {
        StrategoBoard board = new StrategoBoard(new StrategoGameType(new ArmySettings(army)));
        board.ResetLakes();
        foreach (int x in new[] { 2, 3, 6, 7 })
        {
            board.SetLake(x, 4);
            board.SetLake(x, 5);
        }
        SetupCreator setupCreator = SetupCreator.getSetupCreatorForGame(board.GameType);
        board.setSetup(setupCreator.createSetup(StrategoColor.RED), StrategoColor.RED);
        board.setSetup(setupCreator.createSetup(StrategoColor.BLUE), StrategoColor.BLUE);
        // As in the game, StrategoAPI holds both armies (the lakes set above hold for every board) and
        // plays each computer move through AiMoveRequest, reporting it through OnMove; this board
        // follows the moves to check them.
        new UnityEngine.GameObject("StrategoAPI").AddComponent<StrategoAPI>();
        StrategoAPI.Instance.Init(board.GetPlayerSetup(StrategoColor.RED), board.GetPlayerSetup(StrategoColor.BLUE), null,
            StrategoColor.RED, StrategoColor.BLUE);
        Move move = null;
        StrategoAPI.Instance.OnMove = (success, player, unitId, unitRank, fromX, fromY, toX, toY, result, targetUnitId, targetUnitRank) =>
            move = new Move(fromX, fromY, toX, toY, player, unitId);
        Console.WriteLine("== " + army + "-piece armies (@ lake, _ empty; red M flag, C spy, D scout, E miner,"
            + " F-K sergeant to general, L marshal, B bomb; blue Y, O, P, Q, R-W, X, N)");
        Console.Write(board.toReadableString());

        int color = StrategoColor.RED;
        for (int n = 1; n <= moveCap; n++)
        {
            int other = color == StrategoColor.RED ? StrategoColor.BLUE : StrategoColor.RED;
            List<Move> legal = board.getPossibleMoves(color).FindAll(m => !board.checkRepetitionRules(m));
            if (legal.Count == 0)
            {
                Console.WriteLine(Name(color) + " cannot move: " + Name(other) + " wins");
                return other;
            }
            StrategoAPI.Instance.RequestAiMove(color);
            if (!legal.Contains(move))
            {
                throw new InvalidOperationException("Illegal move: " + move);
            }
            StrategoPiece defender = board.getPiece(move.toX(), move.toY());
            board.doMove(move);
            Console.WriteLine(n + ". " + Name(color) + ": " + move);
            if (defender != null && defender.Rank == StrategoPiece.FLAG)
            {
                Console.WriteLine(Name(color) + " takes the flag and wins");
                return color;
            }
            color = other;
        }
        Console.WriteLine("Stopped at the cap of " + moveCap + " moves");
        return StrategoColor.NEITHER;
    }
}
