using System;
using System.Collections.Generic;

/// <summary>
/// Scores moves that keep an unknown enemy from bluffing a known valuable piece by approaching it.
/// Danger values are negative and the total is negated at the end.
/// </summary>
public class BluffPlan:Plan {

	private AIStrategoBoard board;

	private AIPiece piece;

	private PieceValues piecevalues;

	private int xPos;

	private int yPos;

	private List<Enemy> enemies;

	private Move move;

	private List<Move> history;

	public BluffPlan(AIStrategoBoard b,AIPiece p) {
		board = b;
		piece = p;
		history = b.MainBoard.History;
		// Calls recalc from the constructor, so the enemies list is set before Active is read.
		recalc();
	}

	public override bool Active {
        get {
            if (xPos < 0 || yPos < 0) {
                return false;
            }
            if (enemies.Count == 0) {
                return false;
            }//if
            if (!piece.Known) {
                return false;
            }
            // Pieces worth less than 0.4 are not worth protecting from bluffs.
            if (piecevalues.getValue(piece.Rank, piece.Color) < 0.4) {
                return false;
            }
            if (piece.Known) {
                if (piece.Rank == 11 || piece.Rank == 0) {
                    return false;
                }
            }
            return true;
        }
	}

	private double dangerFromEnemy(Enemy e) {
		//for one enemy of the enemies list check if a move may bring the
		//this.piece next to the enemy's piece (to move or not to move/wait)
		//when that happens, that will be regarded as a bluff-preventing move
		//and given some value
		if(board.getPiece(e.X,e.Y)==null || board.getPiece(e.X,e.Y).Color == piece.Color) {
			return 0;
		}
		int[] moveDiffs = new int[2];
		// Assumes a board move; a move with a from-coordinate of -1 would produce wrong
		// differences.
		moveDiffs[0] = move.toX() - move.fromX();//no fromx=-1!
		moveDiffs[1] = move.toY() - move.fromY();//no fromy=-1!
		int endx,endy;
		//determine the factor according to the number of ways to attack the this.piece
		//if there are more than 1 ways to move out of the this.pieces fields
		//apart from the field where the "bluffer" will be
		double factor = 1;
		if(moveDiffs[1] == 0 && e.X==xPos) {//pieces move on the same row
			endx = move.fromX();
			endy = yPos;
			if(board.accessibleFieldForColor(endx,endy,piece.Color,move)) {//if move and start are accessible
				//can we get the this.piece near enough to the bluffing pieces
				Move attack = new Move(xPos,yPos,endx,endy,(move.Color==Constants.COLOR_1 ? Constants.COLOR_2: Constants.COLOR_1),move.PieceId,true);
				if(!board.canWin2SquareRule(move, attack)) {
					// If the move undoes our previous move, the two-square rule situation cannot
					// be used, so this enemy is ignored.
					if(history.Count>1 && move.isReverse(history[history.Count-2])) {//pattern rec5rec6rec5
						//dont waste in time checking, no possibility for the AI
						return 0;
					}
					factor = 0.5;
				}
			}
		}
		if(moveDiffs[0] == 0 && e.Y == yPos) {//pieces move on the same column
			endy = move.fromY();
			endx = xPos;
			if(board.accessibleFieldForColor(endx,endy,piece.Color,move)) {//if move and start are accessible
				//can we get the this.piece near enough to the bluffing pieces
				Move attack = new Move(xPos,yPos,endx,endy,(move.Color==Constants.COLOR_1 ? Constants.COLOR_2: Constants.COLOR_1),move.PieceId,true);
				if(!board.canWin2SquareRule(move, attack)) {
					if(history.Count>1 && move.isReverse(history[history.Count-2])) {
						return 0;
					}
					factor = 0.5;
				}
			}
		}
		//check if the piece has had enough time to walk to the this.piece
		double enemyvalue = e.Value/2 + squareProtection(xPos,yPos,e);
		int wayx,wayy;
		if(StrategoBoard.nextTo(e.X,e.Y,xPos,yPos)) {
			// Min with 0 keeps only harmful (negative) enemy values, so a protected piece
			// contributes nothing.
			return factor*Math.Min(0.9*enemyvalue,0);
		}
		if(e.hasMoved()) {
			int way = 1;
			if(e.X == xPos || e.Y == yPos) {//same x or same y
				if(checkFields(xPos,e.X,yPos,e.Y,e)) {
					// Straight-line distance sets the divisor; for way 3 the danger is a third of
					// enemyvalue.
					way = Math.Max(Math.Abs(e.X-xPos),Math.Abs(e.Y-yPos));
					if(way==0) {
						return 0;
					}
					// On the same column the danger counts only if the piece cannot slip out
					// sideways, and the same holds for rows with the vertical check.
					if(e.X == xPos && !board.horizontallyTrapped(xPos,yPos,piece,move)) {
						return 0;
					}
					if(e.Y == yPos && !board.verticallyTrapped(xPos,yPos,piece,move)) {
						return 0;
					}
					return factor*Math.Min(enemyvalue/way,0);
				}
				return 0;
			}//if same x or same y
			//one enemy and this.piece not on the same row or on the same column
			//but close enough that the enemy could bluff 
			int distanceX = Math.Abs(e.X - xPos);
			int distanceY = Math.Abs(e.Y - yPos);
			if(distanceX==1 && !board.accessibleFieldForColor(e.X,yPos,piece.Color,move) &&
					enemyAccessibleField(xPos,e.Y,e)) {
				way = 1 + Math.Abs(yPos - e.Y);//way yourself to 1 step away from the enemy
				//+ the way the enemy step in the right place to make a bluff!
				double curvalue = Math.Min(enemyvalue/way,0);
				//check whether there is no enemy or other problems
				if(checkFields(xPos,xPos,e.Y,yPos,e)){
					return curvalue;
				}
			}
			if(distanceY==1 && !board.accessibleFieldForColor(xPos,e.Y,piece.Color,move) &&
					enemyAccessibleField(e.X,yPos,e)) {
				way = 1 + Math.Abs(xPos - e.X);//way yourself to 1 step away from the enemy
				//+ the way the enemy step in the right place to make a bluff
				double curvalue = Math.Min(enemyvalue/way,0);
				//check whether there is no enemy or other problems
				if(checkFields(e.X,xPos,yPos,yPos,e)){
					return curvalue;
				}
			}
			//determine the valid number of fields around the this.pieces pos
			int[][] possibleMoves = StrategoBoard.MoveDirections;
			int counter = 0;
			for(int i=0;i<4;i++) {
				if(board.accessibleFieldForColor(xPos + possibleMoves[i][0],yPos + possibleMoves[i][1],piece.Color,move)) {
					counter++;
				}
			}
			// With more than one escape field, a bluff two steps away is not a threat.
			if(counter > 1) {
				return 0;
			}
			//enemy 1 step away from making him able to bluff
			if(distanceX==2) {//way of 2 steps for the enemy
				//determine position of bluffing piece
				wayx = (e.X+xPos)/2;
				endx = wayx;
				endy = yPos;
				wayy = e.Y;
				way = 2 + Math.Abs(wayy - yPos);
				//check preconditions
				if(board.accessibleFieldForColor(endx,endy,piece.Color,move) && 
					enemyAccessibleField(wayx,wayy,e) && squareProtection(endx,endy,e)<=0.001 &&
					checkFields(wayx,endx,wayy,endy,e)) {
					return Math.Min(enemyvalue/way,0);
				}
			}
			if(distanceY==2) {
				wayy = (e.Y+yPos)/2;
				endy = wayy;
				wayx = e.X;
				endx = xPos;
				way = 2 + Math.Abs(wayx - endx);
				if(board.accessibleFieldForColor(endx,endy,piece.Color,move) &&
						enemyAccessibleField(wayx,wayy,e) && squareProtection(endx,endy,e)<=0.001 &&
						checkFields(wayx,endx,wayy,endy,e)) {
					return Math.Min(enemyvalue/way,0);
				}
			}
			return 0;
		}//if hasMoved
		return 0;
	}//dnagerFromEnemy

	private bool enemyAccessibleField(int x,int y,Enemy e) {
		if(!StrategoBoard.isAccessibleField(x,y)) {
			return false;
		}
		if(squareProtection(x,y,e)>0) {
			return false;
		}
		if(board.getPiece(x,y)==null) {
			return true;
		}
		if(board.getPiece(x,y).Color != piece.Color) {
			return false;
		}
		if(!board.getPiece(x,y).hasMoved()) {
			if(y != move.toY() || x != move.toX()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks the fields strictly between the two coordinates on each axis; equal coordinates keep
	/// that single line. Fails on blocked fields, likely rank 11 pieces, guarded empty fields, or
	/// more than one enemy or unmoved piece in between.
	/// </summary>
	private bool checkFields(int xStart,int xEnd,int yStart,int yEnd,Enemy e) {
		int enemies = 0;
		if(xStart > xEnd) {
			int temp = xStart;
			xStart = xEnd + 1;
			xEnd = temp - 1;
		}
		else if(xStart < xEnd) {
			xStart++;
			xEnd--;
		}
		if(yStart > yEnd) {
			int temp = yStart;
			yStart = yEnd+1;
			yEnd = temp-1;
		}
		else if(yStart < yEnd) {
			yStart++;
			yEnd--;
		}
		for(int i=xStart;i<=xEnd;i++) {
			for (int j=yStart;j<=yEnd;j++) {
				if(!StrategoBoard.isAccessibleField(i,j)) {
					return false;
				}
				AIPiece p = board.getPiece(i,j);
				if(p!=null) {
					if(p.getProb(11)>0.7) {
						return false;
					}
					if(p.Color != piece.Color || !p.hasMoved()) {
						enemies++;
					}
				}
				else if(squareProtection(i,j,e)>0) {//square protection
					return false;
				}//else
			}//for j
		}//for i
		if(enemies>1) {//the enemy may attack the other piece else it doesn't need to bluff
			return false;
		}
		return true;
	}//checkFields

	private double squareProtection(int x,int y,Enemy e) {
		double ret = 0;
		int[][] directions = StrategoBoard.MoveDirections;
		for(int i=0;i<directions.Length;i++) {
			int tempx = x + directions[i][0];
			int tempy = y + directions[i][1];
			AIPiece p = board.getPiece(tempx,tempy);
			if(p!=null && p.Color == piece.Color) {
				for(int r=0;r<12;r++) {
					// Rank 11 is skipped because it never attacks; other ranks above 20% count as
					// possible guards.
					if(p.getProb(r)>0.2 && r!=11) {
						double value = isFriend(r,p.Known,e);
						if(value > ret) {
							ret = value;
						}
					}
				}
			}
		}
		return ret;
	}

	private double isFriend(int fRank, bool known,Enemy enemy) {
		if(fRank<0 || piece.Rank<0) {
			return 0;
		}
		if(fRank==11) {
			return 0;
		}
		double ret = 0;
		for(int i=1;i<12;i++) {
			if(enemy.getProb(i) > 0.01) {
				ret += enemy.getProb(i)*piecevalues.profit(fRank,i,known,true,true);
			}
		}
		// Scaled by 100 to match enemy values, which are also multiplied by 100 in recalc.
		return 100*ret; 
	}

	private double isEnemy(AIPiece p,double prob) {
		if(p == null) {
			return 0;
		}
		if(p.Color==piece.Color) {
			return 0;
		}//no enemy if same color
		if(p.Rank<0 || p.Rank==11) {
			return 0;
		}
		if(!piece.Known || p.Known) {
			return isEnemy(p.Rank,p.Known);
		}
		// If this piece, being known, would clearly profit against the enemy's real rank, the
		// enemy is no threat.
		if(piecevalues.profit(piece.Rank,p.Rank,true,false,true)>0.3) {
			return 0;
		}
		double ret = 0;
		for(int i=2;i<=Constants.MARSHALL;i++) {
			if(p.getProb(i) > 0.1) {
				ret = Math.Min(ret,isEnemy(i,false));
			}
		}
		return ret;
	}

	private double isEnemy(int rank,bool known) {
		//compute value and weight according to profit
		double ret = 0;
		double weight = 0;
		if(rank == 11 || rank == Constants.SPY) {
			return 0;
		}
		for(int i=0;i<12;i++) {
			if(piece.getProb(i) > 0.005 && Move.winner(rank,i)!=2) {
				double profit = piecevalues.profit(rank,i,known,piece.Known,false);
				ret += 0.7*piece.getProb(i)*profit;
				weight += piece.getProb(i);
			}
			else if(piece.getProb(i) > 0.005) {
				return 0;
			}
		}
		// If less than 60% of this piece's probability mass was evaluated, no reliable value is
		// returned.
		if(weight <0.6) {
			return 0;
		}
		return -ret/weight;
	}

	public override void recalc() {
		enemies = new List<Enemy>();
		piecevalues = board.getPieceValuesForColor(piece.Color);
		xPos = yPos = -1;
		int[] valueCount = new int[12];
		for(int i=0;i<10;i++) {
			for(int j=0;j<10;j++) {
				// The position is found by reference, not by rank or colour.
				if(ReferenceEquals(board.getPiece(i,j),piece)) {//determine own pos
					xPos = i;
					yPos = j;
				}
				else if(isEnemy(board.getPiece(i,j),0.15)<0) {//enemy next to piece of same colour
					AIPiece p = board.getPiece(i,j);
					if(board.getPiece(i,j).hasMoved()) {
						enemies.Add(new Enemy(100*isEnemy(p,0.02),i,j,true,p.Probs,p.Color,piece.Rank,piecevalues));
					}
					else {
						// Unmoved enemies are weighted 80 instead of 100.
						enemies.Add(new Enemy(80*isEnemy(p,0.02),i,j,false,p.Probs,p.Color,piece.Rank,piecevalues));
					}
				}
				else if(board.getPiece(i,j)!=null) {
					AIPiece p = board.getPiece(i,j);
					if(p.Color==piece.Color) {
						if(p.Rank >=0 && p.getProb(p.Rank)<0.5) {
							valueCount[p.Rank]++;
						}
					}
				}//else if
			}//for j
		}//for i
		//check number of unknown enemies left
		for(int i=0;i<enemies.Count;i++) {
			enemies[i].UnknownEnemies = true;
			for(int j=0;j<12;j++) {
				if(enemies[i].getProb(j)>0.02) {
					bool wins = false;
					for(int k=0;k<12;k++) {
						// UnknownEnemies stays true only if every likely enemy rank can beat some
						// possible rank of this piece.
						if(piece.getProb(k)>0.05 && k!=11 && Move.winner(j,k)==2) {
							wins = true;
						}
					}
					if(!wins) {
						enemies[i].UnknownEnemies = false;
					}
				}
			}
		}
	}

	protected internal override void doBeforeMove(Move m) {
		move = m;
		for(int i=0;i<enemies.Count;i++) {
			// Enemies are moved along with each candidate move; getMoveValue undoes it, so these
			// two calls must stay paired.
			enemies[i].doMove(m);
		}
	}

	protected internal override double getMoveValue(Move m) {
		double ret = 0;
		for(int i=0;i<enemies.Count;i++) {
			//for all enemies check the value of the move
			double danger = dangerFromEnemy(enemies[i]);
			if(danger<ret) {
				ret = danger;
			}
		}
		for(int i=0;i<enemies.Count;i++) {
			//for all enemies undo the move
			enemies[i].undoMove(m);
		}
		return -ret;//make it positive
	}
}//PlanBluff
