/*
 * Scores a candidate move before it is played by writing EarlyValue. getMoveValue adds nothing. A
 * move onto an empty square that shifts a coordinate by exactly one and lands beside enemies gains
 * when PieceValues.SuccessfulMove predicts survival and loses 5 otherwise. An attack is scored by
 * one of three profit formulas, each multiplied up. An unknown attacker whose move would expose it
 * then gets RevealPenalty added. Finally the expected loss is subtracted, weighted by the most
 * valuable beatable friendly piece next to the target square. piecevalues comes from recalc, which
 * the constructor runs once.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImmediateCapturePlan:Plan
{
	private AIStrategoBoard board;
	private Graveyard graveyard;
	private int color;
	private PieceValues piecevalues;
	private int enemies_left;
	private List<Move> history;
	public ImmediateCapturePlan (AIStrategoBoard b) {
		board = b;
		graveyard = b.MainBoard.Graveyard;
		color = b.Color;
		history = b.MainBoard.History;
		// recalc has to run before doBeforeMove, since getCautionFactor, losschance's callers and
		// every scoring branch read piecevalues.
		recalc();
	}

	public override void  recalc () {
		piecevalues = board.getPieceValuesForColor(color);
	}

	// Determines the caution factor if color wants to capture enemy's p2 with own piece
	private double getCautionFactor (AIPiece p, AIPiece p2, int toX, int toY) {
		float my_left = graveyard.movingPiecesLeft(p.Color);
		float e_left = graveyard.movingPiecesLeft(p2.Color);
		float percgp = piecevalues.GetGameProgress(p2.Color);
		
		double cautionfactor = 10.0;
		float float_certain = piecevalues.GetPercCertain(p);
        int perc_to_be_sure = UnityEngine.Random.Range(0, 100);

        // Sometimes the attacking piece if unknown has a ~50% chance of being garbage
        // lower percent to be certain to treat the attacking piece as less known as it is
		if (perc_to_be_sure < 100 && p.rank < 0.7f && p.rank != 3 && ! p2.isKnown())
		{
			// The certainty is scaled by a random factor between 0 and 1, so 0.8 with a draw of
			// 0.5 becomes 0.4. This makes SuccessfulAttack and SuccessfulMove treat the attacker
			// as less certain.
			float_certain = float_certain * UnityEngine.Random.Range(0.0f, 1f);
		}
		
		Move last_move = null;
		
		if (history.Count > 1)
		{
			last_move = (Move) history[history.Count-1];
			
			if (p.rank > 0 && p.Known)
			{
				if (last_move.toX() == toX && last_move.toY() == toY)
				{
				}
			}
		}
		
		if ( piecevalues.SuccessfulAttack( p.rank, p2, float_certain) ) // overall that attack is beneficial
		{
			if ( p2.getProb(0) >= 0.16f ) // probably flag
			{
				cautionfactor = 0;
			}
			else if ( p.rank == 3 && p2.getProb(11) >= float_certain ) // probably mine
			{
				// dont do anything
			}
			else if ( piecevalues.SuccessfulMove(p, p2.Color, toX, toY, float_certain) ) // risk losing piece for this move?
			{
				cautionfactor = 0;
			}
			
		}
		
		
		return cautionfactor;    
		
	}

	/// <summary>
	/// The colour compared is that of the piece already on (x,y). Called with a move's destination,
	/// that is the defender being attacked. An empty square returns false.
	/// </summary>
	private bool bordersMovedFriendlyPiece (int x, int y) {

		int[][] directions = StrategoBoard.MoveDirections;
		AIPiece rp = board.getPiece(x, y);
		if ( rp == null ) { 
			return false;
		}
		
		for (int m = 0; m < 4; m++)
		{
			int x2 = x + directions[m][0];
			int y2 = y + directions[m][1];
			AIPiece p = board.getPiece(x2,y2);
			if ( p != null ) {
				if ( p.Color == rp.Color && p.hasMoved())
				{
					return true;
				}
			}
		}
		
		return false;
			
	}
	
	/// <summary>
	/// Returns true if any orthogonal neighbour of (x,y) is a field board.surroundedField accepts.
	/// An empty (x,y) returns false before any neighbour is checked.
	/// </summary>
	private bool bordersSurroundedField (int x, int y) {

		int[][] directions = StrategoBoard.MoveDirections;
		AIPiece rp = board.getPiece(x,y);
		if ( rp == null ) { 
			return false;
		}
		
		for (int m = 0; m < 4; m++)
		{
			int x2 = x + directions[m][0];
			int y2 = y + directions[m][1];
			if ( board.surroundedField (x2,y2) ) {
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Sums p2's probabilities over ranks 1 to 10 for which Move.winner(p.Rank, i) reports 2; ranks
	/// 0 and 11 are outside the loop. Example: if only ranks 9 and 10 qualify with probabilities
	/// 0.1 and 0.05, the result is 0.15.
	/// </summary>
	private double losschance (AIPiece p, AIPiece p2) {
		
		int prank = p.Rank;
		double retval = 0.0;
		for (int i = 1; i <= 10; i++)
		{
			if ( Move.winner(prank, i) == 2 )
			{
				retval = retval + p2.getProb(i);
			}
		}
		return retval;
	}
	
	private double vulnerableNeighbour (int x, int y) {
		
		double retval = 0.0;
		int[][] directions = StrategoBoard.MoveDirections;
		for (int i = 0; i < directions.Length; i++)
		{
			AIPiece ap = board.getPiece(x + directions[i][0], y + directions[i][1]);
			if ( ap != null && ap.Color == color )
			{
				if ( ! piecevalues.isUnbeatable(ap.Rank, ap.Color ) )
				{
					retval = System.Math.Max(retval, piecevalues.getValue(ap.Rank, ap.Color) );
				}
			}
		}
		
		return retval;
		
	}
	
	// Value of a move if the move has been executed (makes use of random sampling)
	protected internal override void  doBeforeMove(Move m)
	{
		AIPiece p = board.getPiece(m.fromX(), m.fromY());
		AIPiece p2 = board.getPiece(m.toX(), m.toY());
		double v = 0;
		// Reset first so every path that assigns nothing, such as a step next to enemies that
		// moves more than one square on both axes, leaves 0.
		EarlyValue = 0;
		
		if ( p != null && p2 == null )
		{
			int enemycolor = 2;
			if ( p.Color == 2 ) {
				enemycolor = 1;
			}
			
			int enemies = piecevalues.GetNeighbourEnemies(m.toX(), m.toY(), enemycolor).Count;
			if ( enemies > 0 ) {
				if ( Mathf.Abs(m.toX() - m.fromX() ) == 1 ||  Mathf.Abs(m.toY( ) - m.fromY() ) == 1 )
				{
					float certain = piecevalues.GetPercCertain(p);
					if ( p.Known ) {
						v += 0.5;
						// A known piece gains 0.5 and has its certainty moved halfway toward 1, so
						// 0.6 becomes 0.8.
						certain = (1.0f - certain )/2 + certain;
					}
					if ( piecevalues.SuccessfulMove(p, enemycolor, m.toX(), m.toY(), certain) ) {
						// The reward grows with the enemy count, so three adjacent enemies add 3.
						v += 1 * (float)enemies;
					}
					else {
						v += -5.0;
					}
					
					EarlyValue = v;
				}
			}
			else
			{
				EarlyValue = 0;
			}
		}
		else if (p == null || p2 == null || p.Color == p2.Color)
		{
			EarlyValue = 0;
		}
		else if ( p.Rank == -1 )
		{
			EarlyValue = 0;
		} 
		else
		{
			// The order decides which formula applies. A trapped target takes precedence over the
			// lure case, and both take precedence over the caution-weighted profit.
			if ( ! piecevalues.isUnbeatable(p.Rank, p.Color) && board.isTrapped(m.toX(), m.toY() ) )  // capture a trapped piece?
			{
				v = 100 * piecevalues.trappedProfit(p, p2, 1.0);
			}
			else if ( p2.Known && ! p.Known && p2.Rank == p.Rank - 1 && Move.winner(p.Rank, p2.Rank) == 1) {
				v = 50 * piecevalues.getValue(p2.Rank, p2.Color); // lure enemy piece to attack
			}
			else {
				v = 100 * piecevalues.profit( p, p2, getCautionFactor(p, p2, m.toX(), m.toY()) );
			}
			
			
			if ( ! p.Known ) // unknown piece
			{
				bool reveals = false;
				
				if ( piecevalues.isUnbeatable(p.Rank, p.Color) && bordersMovedFriendlyPiece(m.toX(), m.toY() ) ) {
					reveals = true;
				}
				else if ( p.Rank == 3 && bordersSurroundedField(m.toX(), m.toY()) && ! bordersMovedFriendlyPiece(m.toX(),m.toY() ) ) {
					reveals = true;
				}
				
				// The penalty is added, not subtracted, so its sign comes from RevealPenalty. It
				// scales with the attacker's value as looked up for its own colour.
				double reveal_penalty = piecevalues.RevealPenalty * ( piecevalues.getValue(p.Rank, true) );
				if ( reveals )
				{
					v += reveal_penalty;
				}
			}
			// Example: a losschance of 0.2 and a neighbour value of 0.5 subtract 0.1.
			v -= losschance(p,p2) * vulnerableNeighbour(m.toX(), m.toY()  );
			EarlyValue = v;
		}
	}
	
	// Value of a move (common value by which all plans are evaluated)
	protected internal override double getMoveValue(Move m)
	{
		// This plan contributes only through EarlyValue set in doBeforeMove.
		return 0;
	}
}
