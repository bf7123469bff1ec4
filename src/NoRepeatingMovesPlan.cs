/*
 * Penalizes moves that repeat or reverse earlier entries in the shared game history, active only
 * while at least two own moving pieces remain. recalc caches that count, doBeforeMove sets a
 * capped negative EarlyValue, and getMoveValue contributes nothing.
 */
using System;
using System.Collections.Generic;

public class NoRepeatingMovesPlan : Plan
{
	private const int LOOK_BACK_X_MOVES = 8;

	private const int REPEATS = 1;

	private const double MAX_LIMIT = -10.0;

	private StrategoBoard mainBoard;

	private Graveyard graveyard;

	private int color;

	private List<Move> history;

	internal int myMovingPieces;

	public override bool Active
	{
		get
		{
			if (myMovingPieces >= 2)
			{
				return true;
			}
			return false;
		}
	}

	public NoRepeatingMovesPlan(AIStrategoBoard b)
	{
		mainBoard = b.MainBoard;
		graveyard = mainBoard.Graveyard;
		color = b.Color;
		history = mainBoard.History;
	}

	private int nrOccurrences(Move m)
	{
		int num = 0;
		// Looks at history entries Count-2, Count-4, down to Count-18 at most, nine entries in
		// all.
		int num2 = history.Count - 2;
		while (num2 >= history.Count - 2 - 16 && num2 >= 0)
		{
			if (history[num2].Equals(m) || history[num2].isReverse(m))
			{
				num++;
			}
			num2 -= 2;
		}
		return num;
	}

	public override void recalc()
	{
		myMovingPieces = graveyard.movingPiecesLeft(color);
	}

	protected internal override void doBeforeMove(Move m)
	{
		// No repetition penalty is applied while the chase vector for this color is non-empty.
		if (mainBoard.getChaseVector(color).Count < 1)
		{
			// One match gives 0 and no penalty. Example: three matches give -2; with 7 moving
			// pieces, -2 * 7 / 7 = -2, never below -10.
			double val = 1 - nrOccurrences(m);
			if (val < 0.0)
			{
				val *= myMovingPieces;
				val = Math.Max(val / 7.0, MAX_LIMIT);
				base.EarlyValue = val;
			}
			else
			{
				base.EarlyValue = 0.0;
			}
		}
		else
		{
			base.EarlyValue = 0.0;
		}
	}

	protected internal override double getMoveValue(Move m)
	{
		return 0.0;
	}
}
