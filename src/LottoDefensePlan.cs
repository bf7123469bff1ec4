using System.Collections.Generic;

/// <summary>
/// Plan for one unmoved piece under threat by adjacent "LOTTO" enemies that beat it; penalises
/// moves that leave it unguarded.
/// </summary>
public class LottoDefensePlan:Plan
{
	private AIStrategoBoard board;
	private AIPiece piece;
	private double piecevalue;
	private List<Enemy> enemies;
	private int xPos, yPos;
	private PieceValues piecevalues;
	private AIPiece movepiece;

	public LottoDefensePlan (AIStrategoBoard b, AIPiece p)
	{
		board = b;
		piece = p;
		recalc();
	}

	public override bool Active
	{
		get {
			if (xPos < 0 || yPos < 0)
				return false;
			if (piece.hasMoved())
				return false;
			if (enemies.Count == 0)
				return false;
			
			return true;
		}
	}
	
	private double isFriend (int fRank, bool known, Enemy e) {
		// Unknown (negative) ranks and bombs give no protection.
		if (fRank < 0 || piece.Rank < 0)
		{
			return 0.0;
		}
		else if (fRank == 11)
		{
			return 0.0;
		}
		
		// known maps to a certainty of 1 or 0.
		double dp = piecevalues.profit(fRank, e.Rank, known ? 1d : 0d, 1.0, piecevalue, e.Value ); // score of move
		
		return 100.0 * dp;	
	}
	
	// determine how well a square is protected
	private double squareProtection (int x, int y, Enemy e)
	{
		double retval = 0.0;
		int[][] directions = StrategoBoard.MoveDirections;
		for (int i = 0; i < directions.Length; i++)
		{
			int xPos = x + directions[i][0];
			int yPos = y + directions[i][1];
			AIPiece p = board.getPiece(xPos, yPos);
			if (p != null && p.Color == piece.Color)
			{
				for (int r = 0; r < 12; r++)
				{
					// rank r checks ignore r itself; isFriend is always given p.Rank.
					if (p.getProb(r) > 0.3 || p.Rank == r)
					{
						if ( r != 11 ) {
							double friendvalue = isFriend(p.Rank, p.Known, e);
							if (friendvalue > retval)
							{
								retval = friendvalue;
							}
						}
					}
				}
			}
		}
		
		return retval;
	}

	public override void  recalc ()
	{
		// determine how pieces of own color can protect the piece of the brain
		xPos = yPos = -1;
		int[] loc = board.getPiecePosition(piece);
		if (loc != null)
		{
			xPos = loc[1];
			yPos = loc[0];
		}
		if (xPos < 0)
		{
			// Leaves enemies null, but Active returns false before reading it.
			return ; // plan is deactivated anyway
		}
		piecevalues = board.getPieceValuesForColor(piece.Color);
		
		piecevalue = piecevalues.getValue( piece.Rank, true );
		
		enemies = new List<Enemy>();
		
		int[][] directions = StrategoBoard.MoveDirections;
		for (int i = 0; i < 4; i++)
		{
			int xPos2 = xPos + directions[i][0];
			int yPos2 = yPos + directions[i][1];
			AIPiece p = board.getPiece(xPos2, yPos2);
			if (p != null && p.Color != piece.Color && p.Tag.Equals("LOTTO") && p.Rank != -1
			    && Move.winner( p.Rank, piece.Rank ) == 1 )
			{
				enemies.Add(new Enemy(piecevalues.getValue( p.Rank , false ), xPos2, yPos2, p.Rank));
			}
		}
	}
	
	protected internal override void  doBeforeMove(Move m)
	{
		if (m.fromY() == yPos && m.fromX() == xPos)
		{
			EarlyValue = 0;
		}
		
		// Stored for getMoveValue, which is called after this for the same move.
		this.movepiece = board.getPiece(m.fromX(),m.fromY());
	}

	protected internal override double getMoveValue(Move m)
	{
		// find min value as a result of a move of a piece from a square next to the lotto square.
		double min = 0;
		for (int i = 0; i < enemies.Count; i++)
		{
			Enemy e = enemies[i];
			// Every enemy not taken by this move with a win adds a penalty, in [-100*piecevalue,
			// 0].
			if ( e.X != m.toX() || e.Y != m.toY() || Move.winner(movepiece.Rank, e.Rank) == 2  )
			{
				// penalty could easily grow to 100's as the difference between k-pou and m-pou is 100 on profit scale
				double res = System.Math.Min(0, squareProtection(xPos, yPos, e) - 100 * piecevalue);
				if (res < min)
				{
					min = res;
				}
			}
		}
		// Keeps only the worst penalty, scaled by 0.3.
		return 0.30 * min;
	}
}
