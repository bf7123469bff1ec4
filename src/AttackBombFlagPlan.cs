/*
 * Scores moves that bring a piece toward a target piece of the other color when the target is
 * likely enough to be a bomb or flag. recalc must run first, because it sets every field the other
 * members read. It finds the target's position, reads counts from the graveyard, sets the bomb
 * threshold and stores a breadth-first distance from the target to the nearest acceptable
 * attacker. getMoveValue recomputes that distance after a move and rewards only a decrease.
 * doBeforeMove sets EarlyValue for captures of the target, moves onto occupied squares and
 * reversals.
 */
using System;
using System.Collections.Generic;

public class AttackBombFlagPlan : Plan {

	private AIStrategoBoard board;

	private Graveyard graveyard;

	private PieceValues piecevalues;

	private AIPiece enemyPiece;

	private int xPos;

	private int yPos;

	private int miners_left;

	private int enemies_left;

	private double bomb_prob;

	private List<Move> history;

	private Move lastmove;

	/// <summary>
	/// int.MaxValue here means no acceptable attacker was reachable from the target.
	/// </summary>
	private int startDistance = int.MaxValue;

	/// <summary>
	/// Overwritten in recalc as 0.9 - 0.13*miners_left, so 3 gives 0.51.
	/// </summary>
	private double min_bomb_prob = 0.4;

	private double min_flag_prob = 0.3;

	public AttackBombFlagPlan(AIStrategoBoard b, AIPiece p) {
		board = b;
		graveyard = b.MainBoard.Graveyard;
		enemyPiece = p;
		history = b.MainBoard.History;
	}

	public override bool Active {
        get {
            if (xPos == -1 || yPos == -1) {
                return false;
            }
            // The plan stays active if either the flag chance or bomb_prob reaches its threshold.
            if (enemyPiece.getProb(0) < min_flag_prob && bomb_prob < min_bomb_prob) {
                return false;
            }//if
            return true;
        }
	}

	private double successChance(double distance) {
		if(xPos==-1) {
			return 0;
		}
		int[][] possibleMoves = StrategoBoard.MoveDirections;
		int nrBorders = 0;
		for(int i=0;i<4;i++) {
			int tempx = xPos+possibleMoves[i][0];
			int tempy = yPos+possibleMoves[i][1];
			if(board.getPiece(tempx,tempy)!=null && !board.surroundedField(tempx,tempy) && board.getPiece(tempx,tempy).Color==enemyPiece.Color) {
				nrBorders++;
			}
		}
		// Distance is capped at 10, so the numerator is at least 11; distance 3 with 2 bordering
		// same-color pieces gives (21-3)/(20+2) = 0.818.
		return (21 - Math.Min(distance,10))/(20 + nrBorders);
	}

	private double importance() {
		if(xPos == -1) {
			return 0;
		}
		int[][] possibleMoves = StrategoBoard.MoveDirections;
		bool corner = false;
		for (int i = 0; i < 4; i++) {
			if(board.surroundedField(xPos+possibleMoves[i][0],yPos+possibleMoves[i][1])) {
				corner = true;
			}
		}
		// The middle rows are checked first, so a square there gets base 3 even if it is next to a
		// surrounded field.
		if(yPos>=2 && yPos<8) {//in the middle of the board
			return 3 + (5*bomb_prob);
		}
		else if(corner) {
			return 10 + (5*bomb_prob);
		}
		else {
			return 5 + (5*bomb_prob);
		}
	} //importance

	private bool bordersMovingEnemy(int x,int y) {
		AIPiece defender = board.getPiece(x,y);
		if(defender==null) {
			return false;
		}
		// A defender with rank -1 is never counted as threatened.
		if(defender.Rank==-1) {
			return false;
		}
		int[][] directions = StrategoBoard.MoveDirections;
		for(int i=0;i<4;i++) {
			AIPiece tempAttacker = board.getPiece(x + directions[i][0],y + directions[i][1]);
			if(tempAttacker!=null && tempAttacker.hasMoved()) {
				for(int r=1;r<=10;r++) {
					// One rank from 1 to 10 with probability above 0.02 for which Move.winner does
					// not return 2 is enough to count as a threat.
					if(tempAttacker.getProb(r) > 0.02 && Move.winner(r,defender.Rank)!=2) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Breadth-first search from the target through empty squares. It returns the step count d of
	/// the first square that has a qualifying attacker next to it, or int.MaxValue if none is
	/// found.
	/// </summary>
	private int distanceToClosestAcceptableOpponent() {
		int[][] distance = RectangularArrays.ReturnRectangularIntArray(10, 10);
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				distance[i][j] = int.MaxValue;
			}
		}
		// Arrays are indexed [x][y], the reverse of the pos array returned in recalc.
		distance[xPos][yPos] = 0;
		BoardTraversal bt = new BoardTraversal();
		bt.addToPositionQueue(xPos,yPos);
		int[] currentPosition;
		while((currentPosition=bt.NextPosition) != null) {
			int d = distance[currentPosition[0]][currentPosition[1]];
			List<int[]> possible = bt.getNeighbours(currentPosition[0],currentPosition[1],true);
			for(int i=0;i<possible.Count;i++) {
				int tempx = possible[i][0];
				int tempy = possible[i][1];
				if(isAccessible(tempx,tempy)) {
					distance[tempx][tempy] = d + 1;
					bt.addToPositionQueue(tempx,tempy);
				} else if(isAcceptableOpponent(board.getPiece(tempx,tempy)) && !bordersMovingEnemy(tempx,tempy)) {
					return d;
				}
			}//for possible
		}//while
		return int.MaxValue;
	}

	public virtual bool isAccessible(int x,int y) {
		AIPiece p = board.getPiece(x,y);
		if(p==null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// p must be non-null; both callers pass only occupied squares, since the search's else branch
	/// and the capture check in doBeforeMove read occupied fields.
	/// </summary>
	private bool isAcceptableOpponent(AIPiece p) {
		if(p.Color == enemyPiece.Color) {
			return false;
		}
		if(bomb_prob > min_bomb_prob && p.Rank==3) {//try to protect against bombs
			// Example: with 4 miners_left and 12 moving pieces left, the rank 3 piece qualifies,
			// but with 13 moving pieces left it does not.
			if(miners_left>=5 && enemies_left<=15) {
				return true;
			}
			else if(miners_left==4 && enemies_left<=12) {
				return true;
			}
			else if(miners_left==3 && enemies_left<=8) {
				return true;
			}
			else if(miners_left==2 && enemies_left<=5) {
				return true;
			}
			else if(miners_left==1 && enemies_left<=3) {
				return true;
			}
			return false;
		}
		if(enemyPiece.getProb(0) > min_flag_prob) {
			if(miners_left<=2 && p.Rank==3) {//don't attack known bombs
				return false;
			}
			if(piecevalues.profit(p,enemyPiece,40) > 0) {
				return true;
			}
			return false;
		}
		return false;
	}//isAcceptableOpponent

	public override void recalc() {
		piecevalues = board.getPieceValuesForColor(enemyPiece.Color);
		xPos = yPos = -1;
		int[] pos = board.getPiecePosition(enemyPiece);
		if(pos != null) {
			// getPiecePosition returns [y, x].
			xPos = pos[1];
			yPos = pos[0];
		}
		int[] dead = graveyard.getNrPieces(Constants.COLOR_1);
		if(enemyPiece.Color==Constants.COLOR_1) {
			dead = graveyard.getNrPieces(Constants.COLOR_2);
		}
		miners_left = dead[3];
		double gamestate = graveyard.getGameState(enemyPiece.Color);
		if(gamestate>1.5) {//the game is close to the end
			// Adding 2 lowers min_bomb_prob by 0.26 near the end of the game.
			miners_left+=2;//also think of known pieces with less than 0.5 probability
		}
		min_bomb_prob = 0.9 - 0.13*miners_left;
		enemies_left = graveyard.movingPiecesLeft(enemyPiece.Color);
		if(xPos>=0) {
			startDistance = distanceToClosestAcceptableOpponent();
		}
		else {
			startDistance = int.MaxValue;
		}//else
		// A moved target gets bomb_prob 0; otherwise bomb_prob is the summed probability of ranks
		// 11, 0, 2 and 1.
		if(enemyPiece.hasMoved()) {
			bomb_prob = 0;
		}
		else {
			bomb_prob = enemyPiece.getProb(11) + enemyPiece.getProb(0) + enemyPiece.getProb(2) + enemyPiece.getProb(1);
		}

		if(history.Count>=2) {
			// The second-to-last history entry is what doBeforeMove compares against to zero
			// back-and-forth moves.
			lastmove = history[history.Count-2];
		}
	}//recalc

	protected internal override void doBeforeMove(Move m) {
		// A direct capture is scored like an approach at distance 0.
		if(m.toY()==yPos && m.toX()==xPos && isAcceptableOpponent(board.getPiece(m.fromX(),m.fromY()))) {
			EarlyValue = 1.5*successChance(0)*importance();
		}
		else if(board.getPiece(m.toX(),m.toY())!=null) {
			EarlyValue = 0;
		}
		else if(lastmove != null && lastmove.isReverse(m)) {//don't do back-forth-but-no-result-moves
			EarlyValue = 0;
		}
	}

	protected internal override double getMoveValue(Move m) {
		int currentDistance = distanceToClosestAcceptableOpponent();
		// Only a strict decrease scores, so an equal distance and the unreachable int.MaxValue
		// case both return 0.
		if(currentDistance<startDistance) {//closer to the opp. flag
			return 1.5*successChance(currentDistance)*importance();
		}
		else if(currentDistance==startDistance) {
			return 0;
		}
		else {//==Integer.MAX_VALUE - no enemy bomb reachable
			return 0;
		}
	}//getMoveValue
}//AttackBombPlan
