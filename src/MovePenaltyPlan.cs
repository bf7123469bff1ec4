/*
 * Gives each candidate move a negative early value that discourages moving pieces still unmoved
 * and unknown, certain ranks, pieces near the flag, and multi-square jumps onto empty squares. The
 * constructor sets own and opposing color, records rank 4 and 5 pieces in the 3x3 block around the
 * flag, then calls recalc, which counts own moved pieces and caches the reveal penalty.
 * doBeforeMove picks one of three penalty tables by how many moving pieces the opponent has left
 * and stores half the result in EarlyValue. getMoveValue contributes nothing.
 */
using System;
using System.Collections.Generic;

public class MovePenaltyPlan : Plan
{
	private const float MOVE_PENALTY_VALUE_FACTOR = 0.5f;

	private AIStrategoBoard board;

	private int color;

	private int oppColor;

	private Graveyard graveyard;

	/// <summary>
	/// Number of own pieces that have moved, refreshed only by recalc; the penalty tables compare
	/// it with a threshold that depends on the game state.
	/// </summary>
	private int nr_moved;

	private double scout_reveal_penalty;

	private PieceValues piecevalues;

	/// <summary>
	/// Each entry is an {x, y} pair; entries are removed lazily by flagDefender once the piece
	/// there has moved, become known or gone.
	/// </summary>
	private List<int[]> flagDefenders;

	public override bool Active => true;

	public MovePenaltyPlan(AIStrategoBoard b, int flagX, int flagY)
	{
		board = b;
		color = b.Color;
		if (color == 1)
		{
			oppColor = 2;
		}
		else
		{
			oppColor = 1;
		}
		graveyard = b.MainBoard.Graveyard;
		initiateFlagDefenders(flagX, flagY);
		recalc();
	}

	private void initiateFlagDefenders(int flagX, int flagY)
	{
		flagDefenders = new List<int[]>();
		// Includes diagonals and the flag square itself, so up to nine squares are checked.
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				AIPiece piece = board.getPiece(flagX + i, flagY + j);
				if (piece != null && (piece.Rank == 5 || piece.Rank == 4))
				{
					flagDefenders.Add(new int[2]
					{
						flagX + i,
						flagY + j
					});
				}
			}
		}
	}

	public override void recalc()
	{
		piecevalues = board.getPieceValuesForColor(color);
		nr_moved = 0;
		for (int i = 0; i < 10; i++)
		{
			for (int j = 0; j < 10; j++)
			{
				AIPiece piece = board.getPiece(j, i);
				if (piece != null && piece.Color == color && piece.hasMoved())
				{
					nr_moved++;
				}
			}
		}
		// Product of the game-type multiplier, RevealPenalty and the own value of rank 2; each
		// penalty table adds it for an unknown piece moving to a non-adjacent empty square.
		scout_reveal_penalty = Factors.getFactorsForType(board.MainBoard.GameType).SCOUT_REVEAL_PENALTY_MULTIPLIER * piecevalues.RevealPenalty * piecevalues.getValue(2, friend: true);
	}

	/// <summary>
	/// True only while (x, y) is listed and the piece there is present, unmoved and unknown;
	/// otherwise the entry is dropped, so later calls for that square return false.
	/// </summary>
	public virtual bool flagDefender(int x, int y)
	{
		for (int i = 0; i < flagDefenders.Count; i++)
		{
			int[] array = flagDefenders[i];
			if (x == array[0] && y == array[1])
			{
				AIPiece piece = board.getPiece(x, y);
				if (piece == null || piece.hasMoved() || piece.Known)
				{
					flagDefenders.RemoveAt(i);
					return false;
				}
				return true;
			}
		}
		return false;
	}

	public virtual bool isLowPiece(AIPiece p)
	{
		if (p == null)
		{
			return false;
		}
		if (piecevalues.getValue(p.Rank, p.Color) < 0.6)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Combines a base penalty num2 with a rank term num and a defender term num3; when num2 stays
	/// zero the other two are discarded. Example: unmoved unknown piece not low, gamestate 1.0,
	/// nr_moved 3: threshold 3, num2 = 4; as a flag defender num3 = -5, giving -9.
	/// </summary>
	private double calculatePenalty10(Move m, AIPiece p, double gamestate)
	{
		double num = 0.0;
		double num2 = 0.0;
		if (p.Rank == 3)
		{
			int movingPiecesLeft = graveyard.movingPiecesLeft(oppColor);
			int leftRankPieces = graveyard.getLeftRankPieces(color, 3);
			if (leftRankPieces == 1 && movingPiecesLeft > 2)
			{
				num = -1.0;
			}
		}
		else if (p.Rank == 10 && !p.Known)
		{
			num = -1.0;
		}
		else if (p.Rank == 1 && graveyard.getNrPieces(oppColor)[10] > 0)
		{
			num = -1.0;
		}
		double num3 = 0.0;
		if (flagDefender(m.fromX(), m.fromY()))
		{
			num3 = -5.0;
		}
		// Own pieces that must already have moved before an unmoved piece gets the full penalty: 4
		// above gamestate 1.2, 2 below 0.5, otherwise 3.
		int num4 = 3;
		if (gamestate > 1.2)
		{
			num4 = 4;
		}
		if (gamestate < 0.5)
		{
			num4 = 2;
		}
		if (!p.hasMoved() && !p.Known)
		{
			if (nr_moved >= num4)
			{
				if (isLowPiece(p))
				{
					num2 = 2.0;
				}
				else
				{
					num2 = 4.0;
				}
			}
			else
			{
				num2 = 0.3;
			}
		}
		if (!StrategoBoard.nextTo(m.fromY(), m.fromX(), m.toY(), m.toX()) && board.getPiece(m.toX(), m.toY()) == null && !p.Known)
		{
			num2 += scout_reveal_penalty;
		}
		// A piece that has moved or is known, making a single-step move, gets no penalty even if
		// it is rank 10 or a flag defender.
		if (num2 == 0.0)
		{
			return 0.0;
		}
		return (0.0 - num2) + num + num3;
	}

	/// <summary>
	/// Same structure as calculatePenalty10 with heavier weights: rank term -2, defender -8,
	/// thresholds 4/5/6 and base penalties 0.5, 3 or 5.
	/// </summary>
	private double calculatePenalty20(Move m, AIPiece p, double gamestate)
	{
		double num = 0.0;
		double num2 = 0.0;
		if (p.Rank == 3)
		{
			int movingPiecesLeft = graveyard.movingPiecesLeft(oppColor);
			int leftRankPieces = graveyard.getLeftRankPieces(color, 3);
			if (leftRankPieces == 1 && movingPiecesLeft > 3)
			{
				num = -2.0;
			}
		}
		else if (p.Rank == 10 && !p.Known)
		{
			num = -2.0;
		}
		else if (p.Rank == 1 && graveyard.getNrPieces(oppColor)[10] > 0)
		{
			num = -2.0;
		}
		double num3 = 0.0;
		if (flagDefender(m.fromX(), m.fromY()))
		{
			num3 = -8.0;
		}
		int num4 = 5;
		if (gamestate > 1.2)
		{
			num4 = 6;
		}
		if (gamestate < 0.5)
		{
			num4 = 4;
		}
		if (!p.hasMoved() && !p.Known)
		{
			if (nr_moved >= num4)
			{
				if (isLowPiece(p))
				{
					num2 = 3.0;
				}
				else
				{
					num2 = 5.0;
				}
			}
			else
			{
				num2 = 0.5;
			}
		}
		if (!StrategoBoard.nextTo(m.fromY(), m.fromX(), m.toY(), m.toX()) && board.getPiece(m.toX(), m.toY()) == null && !p.Known)
		{
			num2 += scout_reveal_penalty;
		}
		if (num2 == 0.0)
		{
			return 0.0;
		}
		return (0.0 - num2) + num + num3;
	}

	/// <summary>
	/// Here the rank 3 term grows with opposing moving pieces per own rank 3 piece, using integer
	/// division capped at 8. Example: 17 opposing movers and 2 such pieces gives 17/2 = 8, so -8;
	/// with 3 pieces, -5.
	/// </summary>
	private double calculatePenalty40(Move m, AIPiece p, double gamestate)
	{
		double num = 0.0;
		double num2 = 0.0;
		if (p.Rank == 3)
		{
			int movingPiecesLeft = graveyard.movingPiecesLeft(oppColor);
			int num3 = graveyard.getNrPieces(color)[3];
			num = 0.0 - Math.Min(movingPiecesLeft / num3, 8);
		}
		else if (p.Rank == 10 && !p.Known)
		{
			num = -3.0;
		}
		else if (p.Rank == 1 && graveyard.getNrPieces(oppColor)[10] > 0)
		{
			num = -7.0;
		}
		double num4 = 0.0;
		if (flagDefender(m.fromX(), m.fromY()))
		{
			num4 = -12.0;
		}
		// Thresholds: 7 above gamestate 2.0, 5 above 1.2, 2 below 0.5, otherwise 4.
		int num5 = 4;
		if (gamestate > 2.0)
		{
			num5 = 7;
		}
		else if (gamestate > 1.2)
		{
			num5 = 5;
		}
		if (gamestate < 0.5)
		{
			num5 = 2;
		}
		if (!p.hasMoved() && !p.Known)
		{
			if (nr_moved >= num5)
			{
				if (isLowPiece(p))
				{
					num2 = 3.0;
				}
				else
				{
					num2 = 5.0;
				}
			}
			else
			{
				num2 = 1.0;
			}
		}
		if (!StrategoBoard.nextTo(m.fromY(), m.fromX(), m.toY(), m.toX()) && board.getPiece(m.toX(), m.toY()) == null && !p.Known)
		{
			num2 += scout_reveal_penalty;
		}
		if (num2 == 0.0)
		{
			return 0.0;
		}
		return (0.0 - num2) + num + num4;
	}

	private bool isUnbeatable(AIPiece p)
	{
		return piecevalues.isUnbeatable(p.Rank, p.Color);
	}

	protected internal override void doBeforeMove(Move m)
	{
		// num2 is the opposing color.
		int num2 = ((board.Color != 1) ? 1 : 2);
		double gamestate = graveyard.getGameState(color);
		AIPiece p = board.getPiece(m.fromX(), m.fromY());
		// Opponent with fewer than 6 moving pieces uses table 10, 17 or more uses table 40, and 6
		// to 16 uses table 20.
		double num = ((graveyard.movingPiecesLeft(num2) < 6) ? calculatePenalty10(m, p, gamestate) : ((graveyard.movingPiecesLeft(num2) >= 17) ? calculatePenalty40(m, p, gamestate) : calculatePenalty20(m, p, gamestate)));
		base.EarlyValue = num * 0.5;
	}

	protected internal override double getMoveValue(Move m)
	{
		return 0.0;
	}
}
