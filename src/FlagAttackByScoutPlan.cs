/// <summary>
/// Sends scouts at the enemy piece likeliest to be the flag: a scout taking it scores most, and a
/// scout's plain move onto a square with a free line to it scores by the flag chance.
/// </summary>
public class FlagAttackByScoutPlan : Plan
{
	private const double MIN_FLAG_PROB = 0.3;

	private const double ATTACK_VALUE = 20.0;

	private const double LINE_VALUE = 4.0;

	private AIStrategoBoard board;

	private Graveyard graveyard;

	private int color;

	private int flagX;

	private int flagY;

	private double flagProb;

	public FlagAttackByScoutPlan(AIStrategoBoard b)
	{
		board = b;
		graveyard = b.MainBoard.Graveyard;
		color = b.Color;
		recalc();
	}

	public override bool Active
	{
		get
		{
			return flagX != -1 && graveyard.getLeftRankPieces(color, StrategoPiece.SCOUT) > 0;
		}
	}

	/// <summary>
	/// Picks the enemy piece with the highest flag chance above MIN_FLAG_PROB.
	/// </summary>
	public override void recalc()
	{
		flagX = flagY = -1;
		flagProb = MIN_FLAG_PROB;
		for (int x = 0; x < 10; x++)
		{
			for (int y = 0; y < 10; y++)
			{
				AIPiece p = board.getPiece(x, y);
				if (p != null && p.Color != color && p.getProb(StrategoPiece.FLAG) > flagProb)
				{
					flagX = x;
					flagY = y;
					flagProb = p.getProb(StrategoPiece.FLAG);
				}
			}
		}
	}

	/// <summary>
	/// True when (x, y) shares a row or column with the likely flag and every square between them
	/// is free.
	/// </summary>
	private bool clearLine(int x, int y)
	{
		if (x != flagX && y != flagY)
		{
			return false;
		}
		int dx = System.Math.Sign(flagX - x);
		int dy = System.Math.Sign(flagY - y);
		for (int i = x + dx, j = y + dy; i != flagX || j != flagY; i += dx, j += dy)
		{
			if (!StrategoBoard.isAccessibleField(i, j) || board.getPiece(i, j) != null)
			{
				return false;
			}
		}
		return true;
	}

	protected internal override void doBeforeMove(Move m)
	{
		AIPiece p = board.getPiece(m.fromX(), m.fromY());
		if (p == null || p.Rank != StrategoPiece.SCOUT)
		{
			EarlyValue = 0;
		}
		else if (m.toX() == flagX && m.toY() == flagY)
		{
			EarlyValue = ATTACK_VALUE * flagProb;
		}
		else if (board.getPiece(m.toX(), m.toY()) != null)
		{
			// Other attacks are left to the capture plans.
			EarlyValue = 0;
		}
	}

	/// <summary>
	/// Runs with the move done on the board, so the scout stands on the target square.
	/// </summary>
	protected internal override double getMoveValue(Move m)
	{
		return clearLine(m.toX(), m.toY()) ? LINE_VALUE * flagProb : 0;
	}
}
