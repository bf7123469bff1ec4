/*
 * Steers low-value pieces toward the squares where certain unknown opponent pieces most likely
 * stand. recalc picks target ranks and marks each rank's most likely square in targets. Rank 10 is
 * chosen if any is unknown. Ranks with remaining pieces that are unknown and that isUnbeatable
 * accepts for the opponent are chosen too. Rank 1 is chosen when both graveyard counts allow it.
 * recalc then stores startDist from MyStrategoAI.hunterToTargetDistance, which reads this object's
 * isHunter, isTarget and accessibility callbacks. getMoveValue pays when that distance has dropped
 * below startDist. The payment is larger the higher idle_count climbs between battles.
 */
using System.Collections.Generic;

public class IntelPlan:Plan, IHunterToTargetDistance
{
	private AIStrategoBoard board;
	private Graveyard graveyard;
	private int color;
	private int oppColor;
	private PieceValues piecevalues;
	private bool[][] targets;
	private List<Move> history;
	private Move lastmove;
	private int startDist;
	
	private int idle_count;
	
	public IntelPlan (AIStrategoBoard b) {
		board = b;
		graveyard = b.MainBoard.Graveyard;
		color = b.Color;
		history = b.MainBoard.History;
		if (color == 1)
		{
			oppColor = 2;
		}
		else
		{
			oppColor = 1;
		}
		idle_count = 0;		
	}
	
	/// <summary>
	/// Picks the unknown opponent piece with the highest probability of rank r, keeping the first
	/// found in x-then-y order on ties. If no such piece has a positive probability, the result
	/// stays (0,0).
	/// </summary>
	public virtual int[] mostLikelyLocation (int r) {
		int[] retval = new int[2];
		double mp = 0.0;
		for (int xPos = 0; xPos < 10; xPos++)
		{
			for (int yPos = 0; yPos < 10; yPos++)
			{
				AIPiece e = board.getPiece(xPos, yPos);
				if (e != null && e.Color == oppColor && !e.Known && e.getProb(r) > mp )
				{
					retval[0] = xPos;
					retval[1] = yPos;
					mp = e.getProb(r);
				}
			}
		}
		
		return retval;
	}
	
	public virtual bool isHunter (int x, int y) {
		AIPiece p = board.getPiece(x,y);
		if ( p == null ) {
			return false;
		}
		// idle_count/100 is integer division, so the limit stays 0.3 until idle_count reaches 100.
		// At that point it jumps to the 0.9 cap.
		double maxvalue = System.Math.Min(0.9, 0.3 + idle_count/100);
		// used only to determine distance is increased, don't hunt with high pieces
		if ( p.Color == color && piecevalues.getValue(p.Rank, p.Color) < maxvalue ) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Opposing pieces that isUnbeatable accepts block hunters as protectors; rank 11 is excluded
	/// first.
	/// </summary>
	public virtual bool isProtector (int x, int y) {
		
		AIPiece p = board.getPiece(x,y);
		if ( p == null ) {
			return false;
		}
		if ( p.Rank == 11 ) {
			return false;
		}
		if ( p.Color != color && piecevalues.isUnbeatable(p.Rank, p.Color) ) {
			return true;
		}
		
		return false;
	}
	
	public virtual bool accessibleAttacker (int x, int y) {
		
		if ( ! StrategoBoard.isAccessibleField(x,y)) {
			return false;
		}
		
		AIPiece p = board.getPiece(x,y);
		if ( p == null ) {
			return true;
		}
		return false;
		
	}

	/// <summary>
	/// Empty accessible squares count. Own pieces count unless they are unbeatable or have a
	/// rank-11 probability above 0.1. Opposing pieces do not count.
	/// </summary>
	public virtual bool accessibleDefender (int x, int y) {
		
		if ( ! StrategoBoard.isAccessibleField(x,y)) {
			return false;
		}
		
		AIPiece p = board.getPiece(x,y);
		if ( p == null ) {
			return true;
		}
		if ( p.Color == color ) {
			if ( piecevalues.isUnbeatable(p.Rank, p.Color) ) {
				return false;
			}
			if ( p.getProb(11) > 0.1 ) {
				return false;
			}
		}
		else {
			return false;
		}
		
		return true;
		
	}
	
	private int scoutingDistance () {
		return (MyStrategoAI.hunterToTargetDistance(this));
	}

	public virtual bool isTarget (int x, int y) {
		// targets is indexed [y][x], matching how findTargets writes t[ml[1]][ml[0]].
		return targets[y][x];
	}

	public virtual bool isScout (int x, int y) {       
		return false;
	}
	
	public virtual bool[][] findTargets (bool[] ranks) {
		bool[][] t = RectangularArrays.ReturnRectangularBoolArray(10,10);
		
		// Each flagged rank marks one cell. Two ranks whose most likely square coincide share a
		// cell, and a rank with no candidate marks (0,0).
		for (int r = 0; r < 12; r++)
		{
			if ( ranks[r] == true ) {
				int[] ml = this.mostLikelyLocation(r);
				t[ml[1]][ml[0]] = true;
			}
		}

		return t;
	}
	
	public override void  recalc ()
	{
		piecevalues = board.getPieceValuesForColor(color);
		int[] enemyNrPieces = graveyard.getNrPieces(color);
		int[] nrPieces = graveyard.getNrPieces(oppColor);
		// set scouting targets
		bool[] ranks = new bool[12];
		if ( board.getUnknown(10, oppColor) > 0) {
			ranks[10] = true;
		}
		for (int r = 0; r < 12; r++)
		{
			if (nrPieces[r] > 0 && board.getUnknown(r, oppColor) > 0 && piecevalues.isUnbeatable(r, oppColor) ) {
				ranks[r] = true;
			}
		}
		if (enemyNrPieces[10] > 0 && nrPieces[1] > 0 ) {
			ranks[1] = true;
		}
		
		targets = findTargets(ranks);
		
		startDist = scoutingDistance();
		
		// lastmove is the entry two from the end, which doBeforeMove checks for reversal.
		if ( history.Count >= 2 ) {
			lastmove = (Move) history[history.Count - 2];
		}
		
		// update idle parameters
		if ( history.Count > 1 ) {
			// A battle in that entry resets idle_count. Otherwise idle_count rises by one when the
			// last two moves end on squares that StrategoBoard.nextTo does not report as adjacent.
			if ( Active ) { // only set back possibility to update checked pieces when this plan is active
				Move last = (Move) history[history.Count - 2];
				if ( last.Battle ) {
					idle_count = 0;
				}
				else {
					Move sec = (Move) history[history.Count - 1];
					if ( ! StrategoBoard.nextTo(last.toX(), last.toY(), sec.toX(), sec.toY() ) ) {
						idle_count += 1;
					}
				}
			}
		}		
	}
	
	protected internal override void  doBeforeMove(Move m)
	{
		if ( lastmove != null && lastmove.isReverse(m) ) {
			EarlyValue = 0;
		}
		else if (board.getPiece(m.toX(), m.toY() ) != null ) {
			EarlyValue = 0;
		}		
	}
	
	// moves that bring my scouts closer to their targets are valued
	protected internal override double getMoveValue(Move m)
	{
		if (startDist > scoutingDistance() ) {
			// Integer division again: an idle_count of 45 gives 2 + 4 = 6, capped at 30.
			return System.Math.Min(30, 2 + idle_count/10);
		}
		
		return (0.0);
	}
}
