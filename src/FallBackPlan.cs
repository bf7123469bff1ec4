/// <summary>
/// Pulls threatened pieces back to safety: a plain move of an own piece that an adjacent enemy may
/// take scores by how much of the piece's value it takes out of that enemy's reach.
/// </summary>
public class FallBackPlan : Plan
{
	private const double FALL_BACK_VALUE = 20.0;

	private const double MIN_DANGER = 0.05;

	private AIStrategoBoard board;

	private int color;

	private PieceValues piecevalues;

	private double startDanger;

	public FallBackPlan(AIStrategoBoard b)
	{
		board = b;
		color = b.Color;
		recalc();
	}

	public override void recalc()
	{
		piecevalues = board.getPieceValuesForColor(color);
	}

	/// <summary>
	/// The value of the piece on (x, y) times the chance that the likeliest adjacent enemy takes it
	/// when it attacks (a tie loses the piece too).
	/// </summary>
	private double danger(AIPiece piece, int x, int y)
	{
		if (piece == null || piece.Rank < 0)
		{
			return 0.0;
		}
		double chance = 0.0;
		int[][] directions = StrategoBoard.MoveDirections;
		for (int i = 0; i < 4; i++)
		{
			AIPiece enemy = board.getPiece(x + directions[i][0], y + directions[i][1]);
			if (enemy == null || enemy.Color == color)
			{
				continue;
			}
			double enemyChance = 0.0;
			// Only ranks that can move can attack.
			for (int r = StrategoPiece.SPY; r <= StrategoPiece.MARSHAL; r++)
			{
				if (Move.winner(r, piece.Rank) != Move.LOSS)
				{
					enemyChance += enemy.getProb(r);
				}
			}
			chance = System.Math.Max(chance, enemyChance);
		}
		return chance * piecevalues.getValue(piece.Rank, true);
	}

	protected internal override void doBeforeMove(Move m)
	{
		// Attacks are left to the capture plans.
		if (board.getPiece(m.toX(), m.toY()) != null)
		{
			EarlyValue = 0;
			return;
		}
		startDanger = danger(board.getPiece(m.fromX(), m.fromY()), m.fromX(), m.fromY());
		if (startDanger < MIN_DANGER)
		{
			EarlyValue = 0;
		}
	}

	/// <summary>
	/// Runs with the move done on the board, so the piece stands on the target square.
	/// </summary>
	protected internal override double getMoveValue(Move m)
	{
		return FALL_BACK_VALUE * (startDanger - danger(board.getPiece(m.toX(), m.toY()), m.toX(), m.toY()));
	}
}
