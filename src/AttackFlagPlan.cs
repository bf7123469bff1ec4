using System;
using System.Collections.Generic;

/// <summary>
/// Values moves that bring this piece within reach of unmoved enemy pieces likely to be a flag or
/// bomb, before moving enemies can intercept.
/// </summary>
public class AttackFlagPlan : Plan {

	/** The board the AI is running on */
	private AIStrategoBoard board;

	/** The AIPiece this plan is assigned to */
	private AIPiece piece;

	/**
	 * X position of the AIPiece whose local plan it is. -1 if not applicable
	 * (e.g. the piece belongs to the opponent of this plan)
	 */
	private int xPos;

	/**
	 * Y position of the AIPiece whose local plan it is. -1 if not applicable
	 * (e.g. the piece belongs to the opponent of this plan)
	 */
	private int yPos;

	/** A reference to the piecevalues of the board this plan is assigned to */
	private PieceValues piecevalues;

	/** Value of this plan at the start of current recalc */
	private double startValue;

	/** Contains the dead pieces on the board this plan is assigned to */
	private Graveyard graveyard;

	/** The color of this player (1 or 2) */
	private int color;

	/** The color of the opponent of this player (2 or 1) */
	private int opponentColor;

	/** a new AttackFlagPlan */
	public AttackFlagPlan(AIStrategoBoard b, AIPiece p) {
		board = b;
		piece = p;
		graveyard = board.MainBoard.Graveyard;
		color = b.Color;
		opponentColor = (color==Constants.COLOR_1) ? Constants.COLOR_2 : Constants.COLOR_1;
	}

	/**
	 * The plan is active as long as the piece is on the board
	 * @return the active
	 */
	public override bool Active {
        get {
            if (xPos == -1 || yPos == -1) {
                return false;
            }
            return true;
        }
	}

	/**
	 * Calculates the move value
	 * @param m the move to evaluate
	 * @return the value of the move
	 */
	protected internal override double getMoveValue(Move m) {
		double ret = 0;
		// With no rank 11 pieces left for the opponent, this plan contributes nothing.
		if(graveyard.getLeftRankPieces(opponentColor, 11)==0) {
			return ret;
		}
		double curValue = bestReachableTarget();
		if(curValue>startValue) {
			// A log scale damps large targets. For example, a value of 9 gives log10(10)*5 = 5,
			// which becomes 2.5 after the final halving.
			ret = Math.Log10(curValue+1)*5;
		}
		// Reverts the position that doBeforeMove advanced, so the next candidate move starts from
		// the real square.
		if(m.toX() == xPos && m.toY()==yPos) {//move back if piece has moved
			yPos = m.fromY();
			xPos = m.fromX();
		}
		return 0.5*ret;
	}

	/**
	 * determine the fields the the piece could go in two moves and compute the enemy color pieces on them
	 * @return
	 */
	private double bestReachableTarget() {
		if(xPos<0) {
			return 0;
		}
		double ret = 0;
		int[][] enemyReachable = enemyReachableArea();
		int[][] distance = RectangularArrays.ReturnRectangularIntArray(10, 10);
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				distance[i][j] = int.MaxValue;
			}
		}
		distance[xPos][yPos] = 0;
		BoardTraversal bt = new BoardTraversal();
		bt.addToPositionQueue(xPos,yPos);
		int[] currentPosition;
		while((currentPosition=bt.NextPosition) != null) {
			int x = currentPosition[0];
			int y = currentPosition[1];
			int d = distance[x][y];
			// A field is expanded only if this piece gets there strictly before any threatening
			// enemy (enemy distance greater than d+1), and only through empty or friendly fields.
			if(enemyReachable[x][y] > d+1 && isAccessible(x,y,true)) {//only go to accessible fields
				List<int[]> possible = bt.getNeighbours(x,y,true);
				for (int i = 0; i<possible.Count;i++) {
					int tempx = possible[i][0];
					int tempy = possible[i][1];
					// Neighbours are scored even when they are occupied; that is how enemy targets
					// are reached.
					ret = Math.Max(ret, calculateDistanceFactor(d) * targetValue(tempx,tempy));
					distance[tempx][tempy] = d+1;
					bt.addToPositionQueue(tempx,tempy);
				}//for i
			}//if		
		}//while
		return ret;
	}//bestReachableTarget

	private double calculateDistanceFactor(int distance) {
		if(distance>10) {
			return 0.5;
		}
		// Loses 5% per step down to 0.5 at distance 10, then stays flat at 0.5 beyond that.
		return 1 - 0.05*distance;
	}

	private double targetValue(int x,int y) {
		AIPiece p = board.getPiece(x,y);
		if(p==null) {
			return 0;
		}
		if(p.Color == piece.Color) {
			return 0;
		}
		if(p.hasMoved()) {
			return 0;
		}
		//weight factors
		double flagprob = p.getProb(0);
		double mineprob = p.getProb(11);
		double ret = 5*mineprob;
		ret += 20*flagprob;
		int[][] directions = StrategoBoard.MoveDirections;
		for(int i=0;i<directions.Length;i++) {
			int tempX = x + directions[i][0];
			int tempY = y + directions[i][1];
			AIPiece tempP = board.getPiece(tempX,tempY);
			// A neighbouring surrounded field adds that piece's flag probability. tempP is
			// dereferenced here without a null check.
			if(board.surroundedField(tempX,tempY)) {
				ret += 20 * tempP.getProb(0);
			}
			else if(tempP!=null) {
				for(int r=0;r<11;r++) {
					if(Move.winner(r,piece.Rank)==1) {
						// Each neighbour rank that would beat this piece subtracts 5 times its
						// probability.
						ret -= 5*tempP.getProb(r);
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Builds a grid of the fewest steps any threatening enemy needs to reach each field. Enemy
	/// spreading stops where the matching friendly zone (unbeatable or invincible) gets there
	/// first, and the two enemy grids are combined by taking the minimum.
	/// </summary>
	private int[][] enemyReachableArea() {
		int[][] ret = RectangularArrays.ReturnRectangularIntArray(10, 10);
		int[][] ret2 = RectangularArrays.ReturnRectangularIntArray(10, 10);
		int[][] ret3 = RectangularArrays.ReturnRectangularIntArray(10, 10);
		int[][] ret4 = RectangularArrays.ReturnRectangularIntArray(10, 10);
		BoardTraversal bt = new BoardTraversal();
		// 1. step. set distance in friendly area to 0
		int[] currentPosition;
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				if(isFriend(i,j)) {
					ret3[i][j] = 0;
					bt.addToPositionQueue(i,j);
				}else {
					ret3[i][j] = int.MaxValue;
				}
			}
		}
		while((currentPosition=bt.NextPosition)!=null){
			int x = currentPosition[0];
			int y = currentPosition[1];
			List<int[]> possible = bt.getNeighbours(x,y,true);
			if(isAccessible(x,y,true)) {
				for(int i=0;i<possible.Count;i++) {
					int tempx = possible[i][0];
					int tempy = possible[i][1];
					if(StrategoBoard.isAccessibleField(tempx,tempy)) {
						ret3[tempx][tempy] = ret3[x][y] + 1;
						bt.addToPositionQueue(tempx,tempy);
					}
				}//for possible
			}//if
		}//while
		//2. step set distance in superfriendly area to 0
		bt.reset();
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				if(isSuperFriend(i,j)) {
					ret4[i][j] = 0;
					bt.addToPositionQueue(i,j);
				} else {
					ret4[i][j] = int.MaxValue;
				}
			}
		}
		while((currentPosition=bt.NextPosition)!=null){
			int x = currentPosition[0];
			int y = currentPosition[1];
			List<int[]> possible = bt.getNeighbours(x,y,true);
			if(isAccessible(x,y,true)) {
				for(int i=0;i<possible.Count;i++) {
					int tempx = possible[i][0];
					int tempy = possible[i][1];
					if(StrategoBoard.isAccessibleField(tempx,tempy)) {
						ret4[tempx][tempy] = ret4[x][y] + 1;
						bt.addToPositionQueue(tempx,tempy);
					}
				}//for possible
			}//if
		}//while
		//4. compute distance enemy for the enemy pieces
		bt.reset();
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				if(isEnemy(i,j)) {
					ret[i][j] = 0;
					bt.addToPositionQueue(i,j);
				} else {
					ret[i][j] = int.MaxValue;
				}
			}
		}
		while((currentPosition=bt.NextPosition)!=null){
			int x = currentPosition[0];
			int y = currentPosition[1];
			List<int[]> possible = bt.getNeighbours(x,y,true);
			// An enemy front advances only where it is strictly ahead of the friendly unbeatable
			// front.
			if(ret3[x][y] > ret[x][y] && isAccessible(x,y,false)) {
				for(int i=0;i<possible.Count;i++) {
					int tempx = possible[i][0];
					int tempy = possible[i][1];
					if(StrategoBoard.isAccessibleField(tempx,tempy)) {
						ret[tempx][tempy] = ret[x][y] + 1;
						bt.addToPositionQueue(tempx,tempy);
					}
				}//for possible
			}//if
		}//while
		//5. compute distance enemy for the enemy pieces
		bt.reset();
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				if(isSuperEnemy(i,j)) {
					ret2[i][j] = 0;
					bt.addToPositionQueue(i,j);
				} else {
					ret2[i][j] = int.MaxValue;
				}
			}
		}
		while((currentPosition=bt.NextPosition)!=null){
			int x = currentPosition[0];
			int y = currentPosition[1];
			List<int[]> possible = bt.getNeighbours(x,y,true);
			// Same rule for unbeatable enemies against the invincible friendly front.
			if(ret4[x][y] > ret2[x][y] && isAccessible(x,y,false)) {
				for(int i=0;i<possible.Count;i++) {
					int tempx = possible[i][0];
					int tempy = possible[i][1];
					if(StrategoBoard.isAccessibleField(tempx,tempy)) {
						ret2[tempx][tempy] = ret2[x][y] + 1;
						bt.addToPositionQueue(tempx,tempy);
					}
				}//for possible
			}//if
		}//while
		//summing up
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				ret[i][j] = Math.Min(ret[i][j],ret2[i][j]);
			}
		}
		return ret;
	}//enemyReachableArea

	private bool isFriend(int x,int y) {
		AIPiece p = board.getPiece(x,y);
		if(p==null) {
			return false;
		}
		if(p.Color != piece.Color) {
			return false;
		}
		if(piecevalues.isUnbeatable(p.Rank,p.Color)) {
			return true;
		}
		return false;
	}//isfriend

	private bool isSuperFriend(int x,int y) {
		AIPiece p = board.getPiece(x,y);
		if(p==null) {
			return false;
		}
		if(p.Color != piece.Color) {
			return false;
		}
		if(piecevalues.isInvincible(p.Rank,p.Color)) {
			return true;
		}
		return false;
	}//isfriend

	private bool isEnemy(int x,int y) {
		AIPiece p = board.getPiece(x,y);
		if(p==null) {
			return false;
		}
		if(p.Color == piece.Color) {
			return false;
		}
		if(!p.hasMoved()) {//unmoved pieces are not taken into account
			return false;
		}
		for(int r=1;r<=10;r++) {
			// Only ranks 1 to 10 with more than 30% probability that do not lose to this piece
			// count as threats.
			if(p.getProb(r) > 0.3 && Move.winner(r,piece.Rank)!=2) {//only moving pieces are taken into account
				return true;
			}
		}
		return false;
	}//isEnemy

	private bool isSuperEnemy(int x,int y) {
		AIPiece p = board.getPiece(x,y);
		if(p==null) {
			return false;
		}
		if(p.Color == piece.Color) {
			return false;
		}
		if(!p.hasMoved()) {//unmoved pieces are not taken into account
			return false;
		}
		if(piecevalues.isUnbeatable(p.Rank,p.Color)) {
			return true;
		}
		return false;
	}//isEnemy

	private bool isAccessible(int x,int y,bool friend) {
		AIPiece p = board.getPiece(x,y);
		if(p==null) {
			return true;
		}
		if(p.Color == piece.Color && friend) {
			return true;
		}
		if(p.Color != piece.Color && !friend) {//moved or not
			return true;
		}
		return false;
	}//isAccessible

	protected internal override void doBeforeMove(Move m) {
		//update xPos and yPos in 1st move
		if(board.getPiece(m.toX(),m.toY())!=null) {//no attacks
			EarlyValue = 0;
		}
		else if(m.fromX() == xPos && m.fromY()==yPos) {
			yPos = m.toY();
			xPos = m.toX();
		}
	}//doBeforeMove

	public override void recalc() {
		piecevalues = board.getPieceValuesForColor(piece.Color);
		//determine x and y position
		xPos = yPos = -1;
		int[] pos = board.getPiecePosition(piece);
		if(pos!=null) {
			// The [row, column] order is swapped into x and y.
			xPos = pos[1];
			yPos = pos[0];
		}
		startValue = bestReachableTarget();
	}
}//PlanFlagAttack
