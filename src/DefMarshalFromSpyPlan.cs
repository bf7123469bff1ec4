using System;

/// <summary>
/// Penalises positions where the tracked piece ends next to enemy pieces that may be the spy,
/// capped at 50.
/// </summary>
public class DefMarshalFromSpyPlan:Plan {

	private AIStrategoBoard board;

	private int color;

	private Graveyard graveyard;

	private int xPos;

	private int yPos;

	private bool active;

	private double marshalvalue;

	private AIPiece piece;

	public DefMarshalFromSpyPlan(AIStrategoBoard b,AIPiece p) {
		board = b;
		color = b.Color;
		graveyard = b.MainBoard.Graveyard;
		active = true;
		piece = p;
		recalc();
	}

	public override bool Active {
        get {
            int enemyColor = Constants.COLOR_1;
            if (color == enemyColor) {
                enemyColor = Constants.COLOR_2;
            }
            int[] deadenemies = graveyard.getNrPieces(enemyColor);
            int[] deadfriends = graveyard.getNrPieces(color);
            // Deactivation sticks, since active is never set back to true.
            if (deadenemies[Constants.SPY] == 0 || deadfriends[Constants.MARSHALL] == 0) {
                active = false;
            }
            return active;
        }
	}

	public override void recalc() {
		if(!Active) {
			return;
		}
		xPos = yPos = -1;
		int[] pos = board.getPiecePosition(piece);
		if(pos!=null) {
			xPos = pos[1];
			yPos = pos[0];
		}

		PieceValues piecevalues = board.getPieceValuesForColor(color);
		marshalvalue = 100*piecevalues.getValue(Constants.MARSHALL,true); 

		//deactivate if no pieces are there anymore
		if(xPos==-1) {// if piece is dead, deactivate plan
			active = false;
		}
	}

	protected internal override void doBeforeMove(Move m) {
		int tempx = xPos;
		int tempy = yPos;
		//recalculate position of piece when piece has been moved
		if(m.fromX()==xPos && m.fromY()==yPos) {
			AIPiece p = board.getPiece(m.toX(),m.toY());
			// The tracked position follows the move only when the destination square is empty or
			// unlikely to hold the marshall.
			if(p==null || p.getProb(Constants.MARSHALL) < 0.6) {//if its not the piece we would like to preserve
				tempx = m.toX();
				tempy = m.toY();
			}
		}
		//determine number of enemies around the marshall
		int[][] neighbours = StrategoBoard.MoveDirections;
		double enemycounter = 0;
		for(int i=0;i<4;i++) {
			AIPiece p = board.getPiece(tempx + neighbours[i][0],tempy + neighbours[i][1]);
			if(p!=null && p.Color != color) {
				// Combines probabilities as independent events. For example, 0.5 and 0.5 give
				// 0.75.
				enemycounter += (1-enemycounter)*p.getProb(Constants.SPY);
			}
		}
		if(enemycounter>0.1) {
			// Pushes values toward 1. For example, 0.4 becomes 0.7.
			enemycounter = 1 - 0.5*(1-enemycounter);//give extra weight to high probabilities
		}
		EarlyValue = -Math.Min(50,enemycounter*marshalvalue);
	}

	protected internal override double getMoveValue(Move m) {
		return 0;
	}
}//DefMarshalFromSpyPlan
