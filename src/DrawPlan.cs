using System.Collections.Generic;

/// <summary>
/// A long stretch without a battle ends in a draw: MyStrategoAI.acceptDraw takes one after 25 of its
/// own moves without a battle. As that stretch grows, the side that is ahead is pushed to fight
/// before the draw comes, and the side that is behind is steered away from battles, toward the draw.
/// </summary>
public class DrawPlan : Plan
{
	private const int DRAW_MOVES = 25;

	private const double BATTLE_VALUE = 3.0;

	private AIStrategoBoard board;

	private Graveyard graveyard;

	private int color;

	private List<Move> history;

	private int movesWithoutBattle;

	private double gamestate;

	public DrawPlan(AIStrategoBoard b)
	{
		board = b;
		graveyard = b.MainBoard.Graveyard;
		color = b.Color;
		history = b.MainBoard.History;
		recalc();
	}

	public override bool Active
	{
		get
		{
			return movesWithoutBattle > 0;
		}
	}

	/// <summary>
	/// Counts this side's moves since the last battle of either side.
	/// </summary>
	public override void recalc()
	{
		gamestate = graveyard.getGameState(color);
		movesWithoutBattle = 0;
		for (int i = history.Count - 1; i >= 0 && !history[i].Battle; i--)
		{
			if (history[i].Color == color)
			{
				movesWithoutBattle++;
			}
		}
	}

	protected internal override void doBeforeMove(Move m)
	{
		AIPiece target = board.getPiece(m.toX(), m.toY());
		if (target == null || target.Color == color)
		{
			EarlyValue = 0;
			return;
		}
		double drawNear = System.Math.Min(1.0, (double)movesWithoutBattle / DRAW_MOVES);
		if (gamestate > 1.0)
		{
			EarlyValue = BATTLE_VALUE * drawNear;
		}
		else if (gamestate < 1.0)
		{
			EarlyValue = -BATTLE_VALUE * drawNear;
		}
		else
		{
			EarlyValue = 0;
		}
	}

	protected internal override double getMoveValue(Move m)
	{
		return 0;
	}
}
