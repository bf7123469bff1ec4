/// <summary>
/// Guards the own flag against enemy pieces that come close to it: each movable enemy within
/// ASSAULT_DISTANCE steps of the flag is a threat by its closeness, unless an own piece next to it
/// probably beats it. Moves score by how much they lower that threat.
/// </summary>
public class DefendFlagFromAssaultPlan : Plan
{
	private const int ASSAULT_DISTANCE = 3;

	private const double DEFENSE_VALUE = 10.0;

	private const double DEFENDED_WIN_CHANCE = 0.5;

	private AIStrategoBoard board;

	private int color;

	private int flagX;

	private int flagY;

	private double startThreat;

	public DefendFlagFromAssaultPlan(AIStrategoBoard b, int flagX, int flagY)
	{
		board = b;
		color = b.Color;
		this.flagX = flagX;
		this.flagY = flagY;
		recalc();
	}

	public override bool Active
	{
		get
		{
			return startThreat > 0;
		}
	}

	public override void recalc()
	{
		startThreat = threat();
	}

	private double threat()
	{
		double sum = 0.0;
		for (int x = flagX - ASSAULT_DISTANCE; x <= flagX + ASSAULT_DISTANCE; x++)
		{
			for (int y = flagY - ASSAULT_DISTANCE; y <= flagY + ASSAULT_DISTANCE; y++)
			{
				int distance = System.Math.Abs(x - flagX) + System.Math.Abs(y - flagY);
				AIPiece enemy = board.getPiece(x, y);
				if (distance > ASSAULT_DISTANCE || enemy == null || enemy.Color == color || defended(x, y, enemy))
				{
					continue;
				}
				double movable = 1.0 - enemy.getProb(StrategoPiece.FLAG) - enemy.getProb(StrategoPiece.BOMB);
				sum += movable * (ASSAULT_DISTANCE + 1 - distance);
			}
		}
		return sum;
	}

	/// <summary>
	/// True when an own piece next to the enemy on (x, y) probably beats it.
	/// </summary>
	private bool defended(int x, int y, AIPiece enemy)
	{
		int[][] directions = StrategoBoard.MoveDirections;
		for (int i = 0; i < 4; i++)
		{
			AIPiece guard = board.getPiece(x + directions[i][0], y + directions[i][1]);
			if (guard == null || guard.Color != color || guard.Rank < 0)
			{
				continue;
			}
			double winChance = 0.0;
			for (int r = 0; r < 12; r++)
			{
				if (Move.winner(guard.Rank, r) == Move.WIN)
				{
					winChance += enemy.getProb(r);
				}
			}
			if (winChance > DEFENDED_WIN_CHANCE)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs with the move done on the board.
	/// </summary>
	protected internal override double getMoveValue(Move m)
	{
		return DEFENSE_VALUE * (startThreat - threat());
	}
}
