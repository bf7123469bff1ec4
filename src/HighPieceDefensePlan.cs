/// <summary>
/// Keeps a strong piece (a major or higher) within DEFENSE_DISTANCE steps of the own flag: plain
/// moves of a strong piece score by how far they bring the nearest one toward that ring, and lose
/// as far as they take it out. Planner weighs this plan from 0 with the enemy's full army up to 1
/// when it is gone, so it grows toward the endgame.
/// </summary>
public class HighPieceDefensePlan : Plan
{
	private const int MIN_HIGH_RANK = StrategoPiece.MAJOR;

	private const int DEFENSE_DISTANCE = 2;

	private const double STEP_VALUE = 1.0;

	private AIStrategoBoard board;

	private int color;

	private AIPiece flagPiece;

	private int flagX;

	private int flagY;

	private int startDistance;

	public HighPieceDefensePlan(AIStrategoBoard b, AIPiece flagPiece, int flagX)
	{
		board = b;
		color = b.Color;
		this.flagPiece = flagPiece;
		this.flagX = flagX;
		recalc();
	}

	public override bool Active
	{
		get
		{
			return flagY >= 0 && startDistance != int.MaxValue;
		}
	}

	public override void recalc()
	{
		flagY = -1;
		int[] pos = board.getPiecePosition(flagPiece);
		if (pos != null)
		{
			// getPiecePosition returns row first.
			flagY = pos[0];
		}
		startDistance = nearestHighPieceDistance();
	}

	private bool isHighPiece(AIPiece p)
	{
		return p != null && p.Color == color && p.Rank >= MIN_HIGH_RANK && p.Rank <= StrategoPiece.MARSHAL;
	}

	private int nearestHighPieceDistance()
	{
		int nearest = int.MaxValue;
		for (int x = 0; x < 10; x++)
		{
			for (int y = 0; y < 10; y++)
			{
				if (isHighPiece(board.getPiece(x, y)))
				{
					nearest = System.Math.Min(nearest, System.Math.Abs(x - flagX) + System.Math.Abs(y - flagY));
				}
			}
		}
		return nearest;
	}

	protected internal override void doBeforeMove(Move m)
	{
		// Attacks and moves of other pieces are left to the other plans.
		if (board.getPiece(m.toX(), m.toY()) != null || !isHighPiece(board.getPiece(m.fromX(), m.fromY())))
		{
			EarlyValue = 0;
		}
	}

	/// <summary>
	/// Runs with the move done on the board.
	/// </summary>
	protected internal override double getMoveValue(Move m)
	{
		int distance = nearestHighPieceDistance();
		return STEP_VALUE * (System.Math.Max(startDistance, DEFENSE_DISTANCE) - System.Math.Max(distance, DEFENSE_DISTANCE));
	}
}
