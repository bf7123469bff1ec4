/*
 * Pushes own unbeatable pieces toward weakly held squares and otherwise rewards moves toward
 * higher y. As IHunterToTargetDistance, hunters are own unbeatable pieces, protectors opposing
 * unbeatable pieces other than rank 11, and squares are accessible unless held by own color, a
 * likely rank 11 or an unbeatable piece. recalc caches piece values for color 2, the baseline
 * distance and the history entry two back; doBeforeMove zeroes EarlyValue for moves onto occupied
 * squares or reversing that entry. getMoveValue returns 5 when the distance shrinks, else a score
 * by row direction.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrategicAttackPlan : Plan, IHunterToTargetDistance
{
	private AIStrategoBoard board;

	private PieceValues piecevalues;

	private int color;

	private int oppColor;

	private int startDistance;

	private List<Move> history;

	private Move lastmove;

	private AIPiece movepiece;

	public StrategicAttackPlan(AIStrategoBoard b)
	{
		board = b;
		color = b.Color;
		history = b.MainBoard.History;
		oppColor = ((color == 2) ? 1 : 2);
		recalc();
	}

	public virtual int closestHunterToTarget()
	{
		return MyStrategoAI.hunterToTargetDistance(this);
	}

	public virtual bool accessibleDefender(int x, int y)
	{
		return isAccessible(x, y, oppColor);
	}

	public virtual bool accessibleAttacker(int x, int y)
	{
		return isAccessible(x, y, color);
	}

	/// <summary>
	/// The color parameter shadows the field, so each caller chooses which side's pieces block.
	/// </summary>
	public virtual bool isAccessible(int x, int y, int color)
	{
		if (!StrategoBoard.isAccessibleField(x, y))
		{
			return false;
		}
		AIPiece piece = board.getPiece(x, y);
		if (piece == null)
		{
			return true;
		}
		if (piece.getProb(11) > 0.01)
		{
			return false;
		}
		if (piece.Color == color)
		{
			return false;
		}
		if (piecevalues.isUnbeatable(piece.Rank, piece.Color))
		{
			return false;
		}
		return true;
	}

	public virtual bool isHunter(int x, int y)
	{
		AIPiece piece = board.getPiece(x, y);
		if (piece == null)
		{
			return false;
		}
		if (piece.Color == color && piecevalues.isUnbeatable(piece.Rank, piece.Color))
		{
			return true;
		}
		return false;
	}

	public virtual bool isScout(int x, int y)
	{
		return false;
	}

	public virtual bool isProtector(int x, int y)
	{
		AIPiece piece = board.getPiece(x, y);
		if (piece == null)
		{
			return false;
		}
		if (piece.Rank == 11)
		{
			return false;
		}
		if (piece.Color != color && piecevalues.isUnbeatable(piece.Rank, piece.Color))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// num counts neighbours that are empty or opposing; num2 counts an occupant plus beatable
	/// opposing neighbours. Example: an empty square with three own neighbours and one empty one
	/// has num 1 and is a target.
	/// </summary>
	public virtual bool isTarget(int x, int y)
	{
		AIPiece piece = board.getPiece(x, y);
		if (piece != null && piece.Color == color)
		{
			return false;
		}
		if (piece != null && piece.Rank == 11)
		{
			return false;
		}
		if (piece != null && piecevalues.isUnbeatable(piece.Rank, piece.Color))
		{
			return false;
		}
		int num = 0;
		int num2 = 0;
		if (piece != null)
		{
			num2++;
		}
		int[][] moveDirections = StrategoBoard.MoveDirections;
		for (int i = 0; i < 4; i++)
		{
			AIPiece piece2 = board.getPiece(x + moveDirections[i][0], y + moveDirections[i][1]);
			if (piece2 != null && piece2.Color != color && !piecevalues.isUnbeatable(piece2.Rank, piece2.Color))
			{
				num2++;
			}
			if (piece2 == null || piece2.Color != color)
			{
				num++;
			}
		}
		if (num <= 1 || num2 > 1)
		{
			return true;
		}
		return false;
	}

	public override void recalc()
	{
		piecevalues = board.getPieceValuesForColor(2);
		startDistance = closestHunterToTarget();
		if (history.Count >= 2)
		{
			// With fewer than two history entries, lastmove keeps its previous value.
			lastmove = history[history.Count - 2];
		}
	}

	protected internal override void doBeforeMove(Move m)
	{
		if (board.getPiece(m.toX(), m.toY()) != null)
		{
			base.EarlyValue = 0.0;
		}
		else if (lastmove != null && lastmove.isReverse(m))
		{
			base.EarlyValue = 0.0;
		}
		movepiece = board.getPiece(m.fromX(), m.fromY());
	}

	protected internal override double getMoveValue(Move m)
	{
		Debug.Log("StrategicAttackPlan moveValue; startDistance= " + startDistance + " closestHunterToTarget= " + closestHunterToTarget());
		if (closestHunterToTarget() < startDistance)
		{
			return 5.0;
		}
		// Example: movepiece value 0.2 gives num 20, so a move toward higher y returns (100 + 40)
		// / 100 = 1.4.
		double num = 100.0 * piecevalues.getValue(movepiece.Rank, movepiece.Color);
		Debug.Log("StrategicAttackPlan getMoveValue B");
		int num2 = 7;
		// Sideways moves and moves starting beyond row 7 score 0; moves toward lower y score
		// -0.33.
		if (m.fromY() == m.toY() || m.fromY() > num2)
		{
			return 0.0;
		}
		if (m.fromY() < m.toY())
		{
			return (100.0 + 2.0 * num) / 100.0;
		}
		return -0.33;
	}
}
