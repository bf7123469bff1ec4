/// <summary>
/// Rewards moves that raise the number of opposing pieces board.isTrapped reports, or that bring a
/// hunter closer to a trapped square. The IHunterToTargetDistance callbacks feed
/// MyStrategoAI.hunterToTargetDistance: hunters are own pieces valued below 0.3, protectors
/// opposing unbeatable pieces other than rank 11, targets trapped squares. recalc caches piece
/// values, trapped count and baseline distance; doBeforeMove records the moving piece and zeroes
/// EarlyValue for moves onto occupied squares. getMoveValue gives +5 for more trapped pieces, -2
/// for fewer, otherwise +4 if closer, halved for an unmoved unknown piece.
/// </summary>
public class ScoutTrappedPiecePlan : Plan, IHunterToTargetDistance
{
	private AIStrategoBoard board;

	private int color;

	private PieceValues piecevalues;

	private int startDistance;

	private int nr_trapped;

	private AIPiece movepiece;

	public ScoutTrappedPiecePlan(AIStrategoBoard b)
	{
		board = b;
		color = b.Color;
	}

	public virtual int nrTrappedPieces()
	{
		int num = 0;
		for (int i = 0; i < 10; i++)
		{
			for (int j = 0; j < 10; j++)
			{
				if (board.getPiece(j, i) != null && board.getPiece(j, i).Color != color && board.isTrapped(j, i))
				{
					num++;
				}
			}
		}
		return num;
	}

	public override void recalc()
	{
		piecevalues = board.getPieceValuesForColor(color);
		nr_trapped = nrTrappedPieces();
		startDistance = scoutingDistance();
	}

	private int scoutingDistance()
	{
		return MyStrategoAI.hunterToTargetDistance(this);
	}

	public virtual bool isScout(int x, int y)
	{
		return false;
	}

	public virtual bool isHunter(int x, int y)
	{
		AIPiece piece = board.getPiece(x, y);
		if (piece == null)
		{
			return false;
		}
		if (piece.Color == color && piecevalues.getValue(piece.Rank, piece.Color) < 0.3)
		{
			return true;
		}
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

	public virtual bool accessibleAttacker(int x, int y)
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
		return false;
	}

	/// <summary>
	/// Allows empty accessible squares and own pieces that are neither unbeatable nor above 0.1
	/// rank 11 probability; opposing pieces always block.
	/// </summary>
	public virtual bool accessibleDefender(int x, int y)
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
		if (piece.Color == color)
		{
			if (piecevalues.isUnbeatable(piece.Rank, piece.Color))
			{
				return false;
			}
			if (piece.getProb(11) > 0.1)
			{
				return false;
			}
		}
		else
		{
			return false;
		}
		return true;
	}

	public virtual bool isTarget(int x, int y)
	{
		return board.isTrapped(x, y);
	}

	protected internal override void doBeforeMove(Move m)
	{
		if (board.getPiece(m.toX(), m.toY()) != null)
		{
			base.EarlyValue = 0.0;
		}
		movepiece = board.getPiece(m.fromX(), m.fromY());
	}

	protected internal override double getMoveValue(Move m)
	{
		double num = 0.0;
		int num2 = nrTrappedPieces();
		int num3 = scoutingDistance();
		// Trapped-count changes take precedence over distance; distance only counts when the count
		// is unchanged.
		if (num2 > nr_trapped)
		{
			num = 5.0;
		}
		else if (num2 < nr_trapped)
		{
			num = -2.0;
		}
		else if (num3 < startDistance)
		{
			num = 4.0;
		}
		if (!movepiece.hasMoved() && !movepiece.Known)
		{
			return 0.5 * num;
		}
		return num;
	}
}
