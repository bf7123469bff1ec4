using System.Collections.Generic;

/// <summary>
/// Adds a random bonus to every move once the game has been idle for more than 50 counted rounds.
/// </summary>
public class ImpatiencePlan:Plan
{
	private AIStrategoBoard board;
	private Graveyard graveyard;
	private int color;
	private double gamestate = 1f;
	private List<Move> history;
	/// <summary>
	/// history indices at or below this are ignored when counting repeated moves.
	/// </summary>
	private int last_action; // keeps track of index of last fight or directly attacked square, idle times are calculated from this
	// Parameters for this plan are set to be very high if idle count is high
	internal int idle_count;
	private PieceValues piecevalues;
	public ImpatiencePlan (AIStrategoBoard b)
	{
		board = b;
		graveyard = b.MainBoard.Graveyard;
		color = b.Color;
		history = b.MainBoard.History;
	}

	// Determine if piece is in danger by scanning the 4 straight lines for enemies
	private bool pieceInDanger (int x, int y)
	{
		AIPiece p = board.getPiece(x,y);
		int[][] directions = StrategoBoard.MoveDirections;
		for (int d = 0; d < 4; d++)
		{
			// Looks up to 6 squares along each line; the first piece met ends that line.
			for (int i = 1; i < 7; i++)
			{
				AIPiece p2 = board.getPiece(x + i * directions[d][0],y + i * directions[d][1]);
				if ( p2 != null )
				{
					if ( p2.Color == p.Color ) {
						break;
					}
					
					if ( isEnemy(p2, p) ) {
						return true;
					}
					break;
				}
			}
		}
		
		return false;			
	}
	
	// decides if piece an enemy based on caution factor of 0.025, with which attacks by own pieces are attempted
	private bool isEnemy (AIPiece e, AIPiece piece)
	{
		if ( e == null ) {
			return false;
		}
		if ( e.Color == color ) {
			return false;
		}
		
		// Fixed low caution, so only clear profit for the enemy counts as a threat.
		double cf = 0.025; // if they fight, how reliable informed are we about their ranks?
		
		double v = piecevalues.profit(e, piece, cf);
		
		if ( v < 0.03 ) { // relatively safe
			return false;
		}
		
		return true;
	}
	
	public virtual int nrOccurrences (Move m)
	{
		int nr = 0;
		// Walks back in steps of two from the second-last entry, visiting every other move.
		for (int i = history.Count - 2; i > last_action; i -= 2)
		{
			if (history[i].Equals(m))
				nr++;
		}
		
		return nr;
	}
	
	public override void  recalc ()
	{
		gamestate = graveyard.getGameState(color);
		piecevalues = board.getPieceValuesForColor(color);
		
		// update idle parameters
		if ( history.Count > 1 ) {
			// Idle time is counted only while the game state is above 0.8.
			if ( Active ) { // only set back possibility to update checked pieces when this plan is active
				Move lastmove = (Move) history[history.Count - 2];
				if ( lastmove.Battle ) {
					idle_count = 0;
				}
				else {
					Move secmove = (Move) history[history.Count - 1];
					if ( ! StrategoBoard.nextTo(lastmove.toX(), lastmove.toY(), secmove.toX(), secmove.toY() ) ) {
						idle_count += 1;
					}
				}
			}
		}
		
		// Past 50 idle rounds, unknown own rank-10 or unbeatable pieces with no threat in line are
		// marked known, which resets the counter.
		if ( idle_count > 50 ) {
			for (int j = 0; j < 10; j++)
			{
				for (int k = 0; k < 10; k++)
				{
					AIPiece p = board.getPiece(j, k);
					if ( p != null && p.Color == color && ! p.Known)
					{
						if ( p.Rank == 10 || piecevalues.isUnbeatable(p.Rank, p.Color) ) 
						{
							if ( ! pieceInDanger(j,k)) { // nothing is close, safe that piece!
								p.setKnown(p.Rank);
								idle_count = 0;
							}
						}
					}
				}
			}
		}
		
	}
	
	public override bool Active
	{
		get {
			return gamestate > 0.8;
		}
	}
	
	protected internal override void  doBeforeMove(Move m)
	{
	}
	
	protected internal override double getMoveValue(Move m)
	{
		if ( idle_count > 50 ) {
			// Integer division: idle_count 75 gives 15, capped at 10, then scaled by a random
			// factor in [0,1).
			double bonus = System.Math.Min(10, idle_count/5);
			return bonus * UnityEngine.Random.Range(0.0f, 1.0f);
		}
		
		return 0.0;
	}
}
