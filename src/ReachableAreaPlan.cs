/*
 * Scores a move by how much it reduces the weighted area opposing pieces can reach before own
 * unbeatable pieces can. reachableArea first spreads distances outward from own unbeatable pieces,
 * then spreads from opposing pieces that are not invincible, entering a square only when it
 * reaches it strictly sooner. recalc stores the baseline area, and getMoveValue returns baseline
 * minus current area, so shrinking the area scores positive.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReachableAreaPlan : Plan
{
	private AIStrategoBoard board;

	private Graveyard graveyard;

	private int color;

	private PieceValues piecevalues;

	private double startArea;

	private double gamestate;

	public ReachableAreaPlan(AIStrategoBoard b)
	{
		board = b;
		graveyard = b.MainBoard.Graveyard;
		color = b.Color;
	}

	public override void recalc()
	{
		piecevalues = board.getPieceValuesForColor(color);
		gamestate = graveyard.getGameState(color);
		startArea = reachableArea();
	}

	private double reachableArea()
	{
		double num = 0.0;
		// array holds opposing distances, array2 own distances, array3 own rank 11 squares, array4
		// squares own spread may not leave, array5 square weights.
		int[][] array = RectangularArrays.ReturnRectangularIntArray(10, 10);
		int[][] array2 = RectangularArrays.ReturnRectangularIntArray(10, 10);
		bool[][] array3 = RectangularArrays.ReturnRectangularBoolArray(10, 10);
		bool[][] array4 = RectangularArrays.ReturnRectangularBoolArray(10, 10);
		double[][] array5 = RectangularArrays.ReturnRectangularDoubleArray(10, 10);
		for (int i = 0; i < 10; i++)
		{
			for (int j = 0; j < 10; j++)
			{
				array[i][j] = int.MaxValue;
				array2[i][j] = int.MaxValue;
			}
		}
		BoardTraversal boardTraversal = new BoardTraversal();
		BoardTraversal boardTraversal2 = new BoardTraversal();
		for (int k = 0; k < 10; k++)
		{
			for (int l = 0; l < 10; l++)
			{
				AIPiece piece = board.getPiece(k, l);
				if (piece == null)
				{
					// For color 2, empty squares with l < 4 weigh 1.0; every other empty square
					// weighs 0.2.
					if (color == 2 && l < 4)
					{
						array5[k][l] = 1.0;
					}
					else
					{
						array5[k][l] = 0.2;
					}
					continue;
				}
				if (piece.Color != color)
				{
					// Opposing pieces with rank 11 probability above 0.04 block further own
					// spread; those with combined rank 11 and rank 0 probability below 0.9, and
					// not invincible, seed the opposing traversal.
					if (piece.getProb(11) > 0.04)
					{
						array4[k][l] = true;
					}
					if (piece.getProb(11) + piece.getProb(0) < 0.9 && !piecevalues.isInvincible(piece.Rank, piece.Color))
					{
						array[k][l] = 0;
						boardTraversal2.addToPositionQueue(k, l);
					}
					continue;
				}
				if (piece.Rank != 11 && piecevalues.isUnbeatable(piece.Rank, piece.Color))
				{
					array2[k][l] = 0;
					boardTraversal.addToPositionQueue(k, l);
					continue;
				}
				// Remaining own pieces block own spread; rank 0 weighs 100, rank 11 stops opposing
				// spread, others weigh 2.
				array4[k][l] = true;
				if (piece.Rank == 0)
				{
					array5[k][l] = 100.0;
				}
				else if (piece.Rank != 11)
				{
					array5[k][l] = 2.0;
				}
				else
				{
					array3[k][l] = true;
				}
			}
		}
		int[] nextPosition;
		while ((nextPosition = boardTraversal.NextPosition) != null)
		{
			// The blocking check is on the dequeued square, so the own wave can enter a blocked
			// square but not continue past it.
			if (!array4[nextPosition[0]][nextPosition[1]])
			{
				List<int[]> neighbours = boardTraversal.getNeighbours(nextPosition[0], nextPosition[1], onlyNonMarked: true);
				foreach (int[] item in neighbours)
				{
					array2[item[0]][item[1]] = array2[nextPosition[0]][nextPosition[1]] + 1;
					boardTraversal.addToPositionQueue(item[0], item[1]);
				}
			}
		}
		int[] nextPosition2;
		while ((nextPosition2 = boardTraversal2.NextPosition) != null)
		{
			int num2 = nextPosition2[0];
			int num3 = nextPosition2[1];
			// Opposing spread continues only from squares it reached before own pieces did and
			// that hold no own rank 11 piece.
			if (!array3[num2][num3] && array[num2][num3] < array2[num2][num3])
			{
				List<int[]> neighbours2 = boardTraversal2.getNeighbours(num2, num3, onlyNonMarked: true);
				foreach (int[] item2 in neighbours2)
				{
					int num4 = item2[0];
					int num5 = item2[1];
					array[num4][num5] = array[num2][num3] + 1;
					boardTraversal2.addToPositionQueue(num4, num5);
					// Area accumulates each square's weight as the opposing traversal queues it.
					num += array5[num4][num5];
				}
			}
		}
		return num;
	}

	protected internal override void doBeforeMove(Move m)
	{
		AIPiece piece = board.getPiece(m.fromX(), m.fromY());
		// Below game state 1.0, early value is zeroed unless the moving piece is a known rank 10.
		if (gamestate < 1.0 && (piece.Rank != 10 || !piece.Known))
		{
			base.EarlyValue = 0.0;
		}
	}

	protected internal override double getMoveValue(Move m)
	{
		return startArea - reachableArea();
	}
}
