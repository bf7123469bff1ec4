/// <summary>
/// Measures how exposed one unknown piece is to opposing attacks and scores each move by the change
/// in exposure. recalc locates the piece, reading getPiecePosition as {y, x}; it disables the plan
/// if the piece is absent or known, otherwise caches piece values and the baseline. doBeforeMove
/// shifts tracked coordinates if the move starts on the piece and stores the from and to pieces;
/// getMoveValue uses them, then restores coordinates and any removed target. Exposure is the larger
/// of 80 times direct danger and 30 times indirect danger at each adjacent square, negated.
/// </summary>
public class SecrecyPlan : Plan
{
	private AIStrategoBoard board;

	private PieceValues piecevalues;

	private AIPiece piece;

	private int xPos;

	private int yPos;

	private double startExposure;

	private AIPiece fromField;

	private AIPiece toField;

	private bool thispiecemoved;

	public override bool Active
	{
		get
		{
			if (piece.Known)
			{
				return false;
			}
			if (xPos == -1 || yPos == -1)
			{
				return false;
			}
			return true;
		}
	}

	public SecrecyPlan(AIStrategoBoard b, AIPiece p)
	{
		board = b;
		piece = p;
	}

	private double lowpieceProb(AIPiece p)
	{
		double num = 0.0;
		for (int i = 2; i <= 6; i++)
		{
			num += p.getProb(i);
		}
		return num;
	}

	/// <summary>
	/// Example: direct danger 0.1 gives 8; an adjacent square with indirect danger 0.5 gives 15, so
	/// exposure is -15.
	/// </summary>
	private double exposure()
	{
		double num = 80.0 * directExposure();
		int[][] moveDirections = StrategoBoard.MoveDirections;
		for (int i = 0; i < 4; i++)
		{
			double num2 = 30.0 * indirectExposure(xPos + moveDirections[i][0], yPos + moveDirections[i][1]);
			if (num2 > num)
			{
				num = num2;
			}
		}
		return 0.0 - num;
	}

	/// <summary>
	/// For an empty square, scans each of the four lines up to nine steps; the first piece met ends
	/// the line and counts only if it is opposing and passes safe.
	/// </summary>
	private double indirectExposure(int x, int y)
	{
		if (board.getPiece(x, y) != null)
		{
			return 0.0;
		}
		int[][] moveDirections = StrategoBoard.MoveDirections;
		double num = 0.0;
		for (int i = 0; i < 4; i++)
		{
			bool blocked = false;
			for (int j = 1; j < 10 && !blocked; j++)
			{
				AIPiece enemy = board.getPiece(x + j * moveDirections[i][0], y + j * moveDirections[i][1]);
				if (enemy != null && enemy.Color != piece.Color && safe(enemy, x, y))
				{
					double num2 = scoutDanger(enemy, j > 1);
					if (num2 > num)
					{
						num = num2;
					}
					blocked = true;
				}
				else if (enemy != null)
				{
					blocked = true;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// False when any adjacent piece not of the enemy's color, for which Move.winner against the
	/// enemy rank is not 2, has positive expected profit summed over enemy ranks 1 to 10.
	/// </summary>
	private bool safe(AIPiece enemy, int x, int y)
	{
		int[][] moveDirections = StrategoBoard.MoveDirections;
		for (int i = 0; i < 4; i++)
		{
			AIPiece guard = board.getPiece(x + moveDirections[i][0], y + moveDirections[i][1]);
			if (guard != null && guard.Color != enemy.Color && Move.winner(guard.Rank, enemy.Rank) != 2)
			{
				double num = 0.0;
				for (int j = 1; j < 11; j++)
				{
					num += enemy.getProb(j) * piecevalues.profit(guard.Rank, j, guard.Known, enemy.Known, true);
				}
				if (num > 0.0)
				{
					return false;
				}
			}
		}
		return true;
	}

	private double directExposure()
	{
		int[][] moveDirections = StrategoBoard.MoveDirections;
		double num = 0.0;
		for (int i = 0; i < 4; i++)
		{
			bool blocked = false;
			for (int j = 1; j < 10 && !blocked; j++)
			{
				AIPiece enemy = board.getPiece(xPos + j * moveDirections[i][0], yPos + j * moveDirections[i][1]);
				if (enemy != null && enemy.Color != piece.Color)
				{
					double num2 = scoutDanger(enemy, j > 1);
					if (num2 > num)
					{
						num = num2;
					}
					blocked = true;
				}
				else if (enemy != null)
				{
					blocked = true;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Sums probability-weighted positive profit over ranks i where Move.winner(i, piece.Rank) is 2
	/// or the piece is rank 0 or 1; for an attacker more than one square away only rank 2 counts.
	/// </summary>
	private double scoutDanger(AIPiece p, bool ranged)
	{
		double num = 0.0;
		for (int i = 1; i < 11; i++)
		{
			if ((Move.winner(i, piece.Rank) == 2 || piece.Rank == 0 || piece.Rank == 1) && (i == 2 || !ranged))
			{
				double num2 = piecevalues.profit(i, piece.Rank, p.Known, piece.Known, false);
				if (num2 > 0.0)
				{
					num += p.getProb(i) * num2;
				}
			}
		}
		return num;
	}

	public override void recalc()
	{
		xPos = yPos = -1;
		int[] piecePosition = board.getPiecePosition(piece);
		if (piecePosition != null)
		{
			xPos = piecePosition[1];
			yPos = piecePosition[0];
		}
		if (Active)
		{
			piecevalues = board.getPieceValuesForColor(piece.Color);
			startExposure = exposure();
		}
	}

	protected internal override void doBeforeMove(Move m)
	{
		thispiecemoved = false;
		if (m.fromX() == xPos && m.fromY() == yPos)
		{
			xPos = m.toX();
			yPos = m.toY();
			thispiecemoved = true;
		}
		fromField = board.getPiece(m.fromX(), m.fromY());
		toField = board.getPiece(m.toX(), m.toY());
	}

	protected internal override double getMoveValue(Move m)
	{
		bool removedTarget = false;
		// A rank 5 or higher attacker on an unknown piece has the target lifted off so exposure is
		// measured as if captured; it is put back before returning.
		if (toField != null && fromField.Rank >= 5 && !toField.Known)
		{
			board.putPiece(null, m.toX(), m.toY());
			removedTarget = true;
		}
		double num = 0.0;
		// When the tracked piece attacks, the penalty applies only if the target's rank 2 to 6
		// probability exceeds 0.4: -10 times its value times RevealPenalty.
		if (ReferenceEquals(fromField, piece) && toField != null)
		{
			if (lowpieceProb(toField) > 0.4)
			{
				num = -10.0 * piecevalues.getValue(piece.Rank, piece.Color) * piecevalues.RevealPenalty;
			}
			else
			{
				num = 0.0;
			}
		}
		else
		{
			num = exposure() - startExposure;
		}
		// Restores coordinates shifted in doBeforeMove so the next candidate starts from the
		// original square.
		if (thispiecemoved)
		{
			xPos = m.fromX();
			yPos = m.fromY();
		}
		if (removedTarget)
		{
			board.putPiece(toField, m.toX(), m.toY());
		}
		return num;
	}
}
