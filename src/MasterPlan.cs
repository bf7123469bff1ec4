/// <summary>
/// Pushes pieces toward an estimated enemy flag square. Prepare must run before doBeforeMove. Its
/// SetFlagPos takes the first opposing piece in x-then-y order with flag probability above 0.3,
/// otherwise (5,0) or (5,9). Its SetUnitsNeeded counts own pieces in rows startY to endY−1 and uses
/// the opponent's remaining moving pieces to decide which ranks are wanted. doBeforeMove scores
/// only moves onto empty squares with no opposing neighbour. The score is 0.005 times
/// GetDistanceValue, quadrupled for rank 3 when a miner is needed, plus GetMovingValue, then times
/// 0.3 once the opponent has fewer than 10 moving pieces.
/// </summary>
public class MasterPlan:Plan
{
	
	private const float DISTANCE_VALUE_FACTOR = 0.005f;
	private const float MOVE_VALUE_FACTOR = 1.0f;
	private const float MOVE_UNKNOWNRANK_HASMOVED_VALUE = 1.0f;
	private const float MOVE_UNKNOWNRANK_HASNOTMOVED_VALUE = 1.0f;
	private const float MOVE_KNOWNRANK_VALUE = 1.0f;
	private const float MIN_FLAG_PROBABILITY = 0.3f;
	
	private AIStrategoBoard board;
	private Graveyard graveyard;
	private int color;
	
	private PieceValues piecevalues;
	
	private int enemyFlagPosX, enemyFlagPosY;
	/// <summary>
	/// With startY defaulting to 0 the scanned rows are 0–4. The constructor switches colour 1 to
	/// rows 5–9.
	/// </summary>
	private int endY = 5;
	private int startY;

	private bool lowRankUnitNeeded;
	private bool highRankUnitNeeded;
	private bool minerNeeded;

	private bool unitsNeeded = true;

	public MasterPlan (AIStrategoBoard b) {
		
		board = b;
		graveyard = b.MainBoard.Graveyard;
		color = b.Color;
		
		if (color == 1)
		{
			startY = 5;
			endY = 10;
		}
		
		recalc();
	}
	
	
	private double bestReachableTarget ()
	{
		double dv = 0;
		return dv;
	}
	
	public override void  Prepare ()
	{
		SetFlagPos();
		
		SetUnitsNeeded();
	}
	
	// Value of a move if the move has been executed
	protected internal override void  doBeforeMove(Move m)
	{
		// Reset first so the early returns below leave 0.
		EarlyValue = 0;
		
		AIPiece m1 = board.getPiece(m.fromX(), m.fromY());
		
		if (m1 == null)
		{
			return ;
		}
		
		if ( ! IsSafeMove(m))
		{
			return ;
		}
		
		float dv = DISTANCE_VALUE_FACTOR * GetDistanceValue(m, m1);
		
		if(this.minerNeeded && m1.rank==3)
		{
			dv = 4*dv;
		}
		
		float mv = MOVE_VALUE_FACTOR * GetMovingValue(m1);
		
		int enemyColor = board.Color == 1?2:1;
		
		float flagprob = 1.0f;
		if (graveyard.movingPiecesLeft(enemyColor) < 10)
		{
			flagprob = MIN_FLAG_PROBABILITY;
		}
		
		EarlyValue = (dv + mv) * flagprob;
	}
	
	/// <summary>
	/// Returns false for an occupied destination or for any orthogonal neighbour holding a piece of
	/// another colour.
	/// </summary>
	private bool IsSafeMove(Move m)
	{
		if (board.getPiece(m.toX(), m.toY()) == null)
		{
			AIPiece p1 = board.getPiece(m.toX() + 1, m.toY());
			if (p1 != null && p1.Color != color)
			{
				return false;
			}
			
			p1 = board.getPiece(m.toX(), m.toY() + 1);
			if (p1 != null && p1.Color != color)
			{
				return false;
			}
			
			p1 = board.getPiece(m.toX() - 1, m.toY());
			if (p1 != null && p1.Color != color)
			{
				return false;
			}
			
			p1 = board.getPiece(m.toX(), m.toY() - 1);
			if (p1 != null && p1.Color != color)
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
	
	private void  SetUnitsNeeded()
	{
		int count1 = 0;
		int count2 = 0;
		int count3 = 0;
		for (int xPos = 0; xPos < 10; xPos++)
		{
			for (int yPos = this.startY; yPos < this.endY; yPos++)
			{
				AIPiece p1 = board.getPiece(xPos, yPos);
				if (p1 != null && p1.Color == board.Color)
				{
					// Three counters: ranks below 6 other than 3, ranks 6 and up, and rank 3.
					if (p1.rank < 6 && p1.rank != 3)
					{
						count1++;
					}
					if (p1.rank >= 6)
					{
						count2++;
					}
					if (p1.rank == 3)
					{
						count3++;
					}
				}
			}
		}
		
		int enemyColor = board.Color == 1?2:1;
		
		// Example: with 20 opposing moving pieces, low ranks are wanted if at most one is counted
		// and high ranks if none are. At 10 or fewer, every kind is wanted.
		if (graveyard.movingPiecesLeft(enemyColor) > 25)
		{
			this.minerNeeded = false;
			this.lowRankUnitNeeded = count1 > 1?false:true;
			this.highRankUnitNeeded = false;
		}
		else if (graveyard.movingPiecesLeft(enemyColor) > 15)
		{
			this.minerNeeded = false;
			this.lowRankUnitNeeded = count1 > 1?false:true;
			this.highRankUnitNeeded = count2 > 0?false:true;
		}
		else if (graveyard.movingPiecesLeft(enemyColor) > 10)
		{
			this.minerNeeded = false;
			this.lowRankUnitNeeded = count1 > 1?false:true;
			this.highRankUnitNeeded = count2 > 1?false:true;
		}
		else
		{
			this.minerNeeded = true;
			this.lowRankUnitNeeded = true;
			this.highRankUnitNeeded = true;
		}
		
		if (graveyard.movingPiecesLeft(enemyColor) > 15)
		{
			this.minerNeeded = false;
		}
	}

	protected internal override double getMoveValue(Move m)
	{
		return 0;
	}

	public override void recalc ()
	{
		piecevalues = board.getPieceValuesForColor(color);
	}
	
	private float GetMovingValue(AIPiece p1)
	{
		// All three constants are 1.0, so each branch returns 1.
		if (p1.Known)
		{
			return MOVE_KNOWNRANK_VALUE;
		}
		if (p1.hasMoved())
		{
			return MOVE_UNKNOWNRANK_HASMOVED_VALUE;
		}
		return MOVE_UNKNOWNRANK_HASNOTMOVED_VALUE;
	}
	
	private float GetDistanceValue(Move m, AIPiece ownPiece)
	{
		// Euclidean distances from the flag square before (bp) and after (ep) the move.
		float bp = UnityEngine.Mathf.Sqrt((m.fromX() - this.enemyFlagPosX) * (m.fromX() - this.enemyFlagPosX) + (m.fromY() - this.enemyFlagPosY) * (m.fromY() - this.enemyFlagPosY));
		float ep = UnityEngine.Mathf.Sqrt((m.toX() - this.enemyFlagPosX) * (m.toX() - this.enemyFlagPosX) + (m.toY() - this.enemyFlagPosY) * (m.toY() - this.enemyFlagPosY));
		int dv = -1;
		// The square root of a square is the absolute difference, so a change under 0.25 scores 0,
		// getting closer scores 1 and moving away scores −1.
		if (UnityEngine.Mathf.Sqrt((bp - ep) * (bp - ep)) < 0.25f)
		{
			dv = 0;
		}
		else if (bp > ep)
		{
			dv = 1;
		}
		// Moves that shift a coordinate by exactly one get a rank-based adjustment. Rank 3 gets +3
		// if a miner is needed, else −5. Other ranks below 6 except 1 get 6 − rank if low ranks
		// are needed, so rank 4 gets +2, else −5. Ranks from 6 up get rank − 5 if high ranks are
		// needed, so rank 9 gets +4, else −5. Rank 1 is left unchanged.
		if (UnityEngine.Mathf.Abs(m.toX() - m.fromX()) == 1 || UnityEngine.Mathf.Abs(m.toY() - m.fromY()) == 1)
		{
			if (ownPiece.rank < 6)
			{
				if (ownPiece.rank == 3)
				{
					if (this.minerNeeded)
					{
						dv += 3;
					}
					else
					{
						dv = -5;
					}
				}
				else if (ownPiece.rank != 1)
				{
					if (this.lowRankUnitNeeded)
					{
						dv += 6 - ownPiece.rank;
					}
					else
					{
						dv = -5;
					}
				}
			}
			else if (this.highRankUnitNeeded)
			{
				dv += ownPiece.rank - 5;
			}
			else
			{
				dv = -5;
			}
		}
		// The weight grows as the destination nears the flag. At ep = 5 it is 225 per unit of dv,
		// which doBeforeMove scales to 1.125.
		return (20.0f - ep) * (20.0f - ep) * dv;
	}
	
	private void  SetFlagPos()
	{
		int enemyColor = board.Color == 1?2:1;
		for (int xPos = 0; xPos < 10; xPos++)
		{
			for (int yPos = 0; yPos < 10; yPos++)
			{
				AIPiece getPiece = board.getPiece(xPos, yPos);
				if (getPiece != null && getPiece.Color != this.color && getPiece.getProb(0) > 0.3f)
				{
					this.enemyFlagPosX = xPos;
					this.enemyFlagPosY = yPos;
					return ;
				}
			}
		}

		// The fallback squares sit at column 5 on the far row for each colour.
		if (this.color == 2)
		{
			this.enemyFlagPosX = 5;
			this.enemyFlagPosY = 0;
		}
		else
		{
			this.enemyFlagPosX = 5;
			this.enemyFlagPosY = 9;
		}
	}
}
