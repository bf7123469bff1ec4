/*
 * Penalizes positions where opposing pieces that have moved or are known sit next to a square
 * beside own moved or known pieces that could be lost. getMoveValue sums 50 times checkField over
 * all 100 squares; checkField never returns a positive value. Piece values for color 2 are cached
 * by recalc, which the constructor calls.
 */
using System;
using System.Collections.Generic;

public class StrategicDefensePlan : Plan
{
	private AIStrategoBoard board;

	private int color;

	private PieceValues piecevalues;

	public StrategicDefensePlan(AIStrategoBoard b)
	{
		board = b;
		color = b.Color;
		recalc();
	}

	/// <summary>
	/// list collects own moved or known neighbours of (i, j) plus any own pieces beside them; list2
	/// collects other moved or known neighbours. Fewer than two own pieces or no other piece scores
	/// 0.
	/// </summary>
	private double checkField(int i, int j, int color)
	{
		List<AIPiece> list = new List<AIPiece>();
		List<AIPiece> list2 = new List<AIPiece>();
		int[][] moveDirections = StrategoBoard.MoveDirections;
		for (int k = 0; k < 4; k++)
		{
			AIPiece piece = board.getPiece(i + moveDirections[k][0], j + moveDirections[k][1]);
			if (piece != null && piece.Color == color && (piece.hasMoved() || piece.Known))
			{
				list.Add(piece);
				for (int l = 0; l < 4; l++)
				{
					int num = i + moveDirections[k][0] + moveDirections[l][0];
					int num2 = j + moveDirections[k][1] + moveDirections[l][1];
					piece = board.getPiece(num, num2);
					if (piece != null && piece.Color == color)
					{
						list.Add(piece);
					}
				}
			}
			else if (piece != null && (piece.hasMoved() || piece.Known))
			{
				list2.Add(piece);
			}
		}
		if (list.Count < 2)
		{
			return 0.0;
		}
		if (list2.Count == 0)
		{
			return 0.0;
		}
		double num3 = 0.0;
		for (int m = 0; m < list2.Count; m++)
		{
			AIPiece aIPiece = list2[m];
			for (int n = 1; n < 11; n++)
			{
				// Ranks with probability 0.02 or less are skipped.
				if (!(aIPiece.getProb(n) > 0.02))
				{
					continue;
				}
				double val = 0.0;
				double val2 = 0.0;
				for (int num4 = 0; num4 < list.Count; num4++)
				{
					AIPiece aIPiece2 = list[num4];
					// If any own piece beats rank n, that rank contributes nothing.
					if (Move.winner(aIPiece2.Rank, n) == 1)
					{
						val2 = 0.0;
						val = 0.0;
						break;
					}
					double num5 = 0.0;
					if (aIPiece2.hasMoved() || aIPiece2.Known)
					{
						num5 = 0.0 - piecevalues.profit(n, aIPiece2.Rank, aIPiece.getProb(n), 1.0, piecevalues.getValue(n, friend: false), piecevalues.getValue(aIPiece2.Rank, friend: true));
					}
					// val tracks the worst loss and val2 the second worst. Example: losses -3 then
					// -5 give val -5 and val2 -3, so the rank scores -3.
					val2 = Math.Min(val2, Math.Max(val, num5));
					val = Math.Min(val, num5);
				}
				if (val2 < num3)
				{
					num3 = val2;
				}
			}
		}
		return num3;
	}

	public override void recalc()
	{
		piecevalues = board.getPieceValuesForColor(2);
	}

	protected internal override void doBeforeMove(Move m)
	{
	}

	protected internal override double getMoveValue(Move m)
	{
		double num = 0.0;
		for (int i = 0; i < 10; i++)
		{
			for (int j = 0; j < 10; j++)
			{
				num += 50.0 * checkField(i, j, color);
			}
		}
		return num;
	}
}
