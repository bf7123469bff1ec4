using System.Collections.Generic;

/// <summary>
/// Abstracts a <c>StrategoBoard</c> in such a way that the AI can make some
/// assumptions that are otherwise not available.
/// </summary>
/// <seealso cref= StrategoAI </seealso>


public class AIStrategoBoard : BoardUpdatesListener {

    /// <summary>
    /// A battle outcome is only predicted when one side's loss chance passes 70 percent.
    /// </summary>
    const double MOVE_RESULT_PROBABILITY_THRESHOLD = 0.7;

    AIPiece fromField;
    AIPiece toField;
    StrategoBoard mainBoard;
    int color;

    /// <summary>
    /// The <c>AIPiece</c> layout
    /// </summary>
    protected internal AIPiece[][] aiBoard;
    int[][] unknown;
    PieceValues myPieceValues;
    PieceValues opponentPieceValues;
    /// <summary>
    /// Maps each piece to its square as {y, x} so its position can be found without scanning the
    /// board.
    /// </summary>
    Dictionary<AIPiece, int[]> positionCache;

    public AIStrategoBoard(StrategoBoard mainBoard, int color) {
        this.mainBoard = mainBoard;
        this.color = color;
        positionCache = new Dictionary<AIPiece, int[]>();
    }

	public virtual PieceValues getPieceValuesForColor(int color) {
		// The board's own colour gets MyPieceValues.
		if(color == this.color) {
			return MyPieceValues;
		}
		return OpponentPieceValues;
	}

	public virtual PieceValues MyPieceValues {
		get {
			return myPieceValues;
		}
	}

	public virtual PieceValues OpponentPieceValues {
		get {
			return opponentPieceValues;
		}
	}

	public virtual void updateDefaultPieceValues() {
        myPieceValues = new PieceValues(color, this);
        opponentPieceValues = new PieceValues(color == StrategoPiece.RED ? StrategoPiece.BLUE : StrategoPiece.RED, this);
    }

    public static readonly double[] P_UNKNOWN = new double[] { 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333, 0.08333333333333333 };

    /// <summary>
    /// Reset the amount of known pieces, i.e. all are unknown.
    /// </summary>
    public virtual void resetUnknown() {
		StrategoGameType type = mainBoard.GameType;
        // Both entries point at whatever AllRankCounts returns; if it gives the same array twice,
        // a decrement for one color shows for both.
        unknown = new int[][] { type.AllRankCounts, type.AllRankCounts};
	}

    /// <summary>
    /// evaluate the move history in order to determine whether
    /// the current situation represents a deterministic win where
    /// <c>my</c> can catch <c>his</c> in a 2 square repetition loop,
    /// forcing <c>his</c> to falsely accuse <c>my</c> of repeating
    /// afterwards within four turns.
    /// </summary>
    /// <param name="my"> The possible loop move (as seen from the current position of my)
    /// </param>
    /// <param name="his"> One iteration of the loop (as seen from the current position of his) </param>
    /// <returns> whether or not <c>his</c> can be forced to falsely accuse </returns>
    virtual public bool canWin2SquareRule(Move my, Move his) {
        return canWin2SquareRule(my, his, null);
    }

    /// <summary>
    /// evaluate the move history in order to determine whether
    /// the current situation represents a deterministic win where
    /// <c>my</c> can catch <c>his</c> in a 2 square repetition loop,
    /// forcing <c>his</c> to falsely accuse <c>my</c> of repeating
    /// afterwards within four turns.
    /// </summary>
    /// <param name="my"> The possible loop move (as seen from the current position of my) </param>
    /// <param name="his"> One iteration of the loop (as seen from the current position of his) </param>
    /// <param name="last"> The last move made, if <c>null</c>
    /// </param>
    /// <returns> whether or not <c>his</c> can be forced to falsely accuse </returns>
    virtual public bool canWin2SquareRule(Move my, Move his, Move last) {
        int hisRepeats = 0;
		int myRepeats = 0;
		List<Move> moves = MainBoard.History;
		if(last != null) {
			// The move about to be made counts as one of my repeats, forward or reversed.
			if(last.Equals(my) || last.isReverse(my)) {
				myRepeats++;
			}
		}
		// Walks history backwards; odd steps are his moves and even steps mine, and the first move
		// that breaks the loop ends the count.
		for(int i = 1; i < moves.Count; i++) {
			Move prev = moves[moves.Count - i];
			if(i % 2 == 1) {
				if(prev.Equals(his) || prev.isReverse(his)) {
					hisRepeats++;
				}
				else {
					break;
				}
			}
			else {
				if(prev.Equals(my) || prev.isReverse(my)) {
					myRepeats++;
				}
				else {
					break;
				}
			}
		}
		// With no repeat of his there is no loop to catch him in.
		if(hisRepeats > 0 && hisRepeats >= myRepeats) {
			return true;
		}
		return false;
	}

    /// <summary>
    /// Update the amounts of unknown pieces.
    /// </summary>
    /// <param name="rank"> the rank of the already known piece </param>
    /// <param name="color"> the color of the already known piece </param>
    public virtual void setKnown(int rank, int color) {
		// Row 0 counts blue pieces, row 1 counts every other color.
		int index = 1;
		if(color == StrategoPiece.BLUE) {
			index = 0;
		}
		// No check against zero, so the count can go negative if a rank is reported known twice.
		unknown[index][rank]--;
	}

    /// <summary>
    /// get the amount of unknown pieces of the given rank and color.
    /// </summary>
    /// <param name="rank"> the rank of the pieces asked for </param>
    /// <param name="color"> the color of the piece asked for </param>
    /// <returns> the amount of unknown pieces of the given rank and color </returns>
    public virtual int getUnknown(int rank, int color) {
		int index = 1;
		if(color == StrategoPiece.BLUE) {
			index = 0;
		}
		return unknown[index][rank];
	}

    /// <summary>
    /// get the highest rank of a piece of the given color for which at least
    /// one piece is unknown.
    /// </summary>
    /// <param name="color"> the paritcular color we are interested in </param>
    /// <returns> the highest rank of which at least one piece is unknown </returns>
    public virtual int highestUnknown(int color) {
		// Only ranks 4 to 10 are checked; lower ranks are never reported.
		for(int i = 10; i >= 4; i--) {
			if(getUnknown(i,color) > 0) {
				return i;
			}
		}
		return -1;
	}

    /// <summary>
    /// compute whether a piece is trapped vertically, i.e. if it is certain
    /// that this piece will be killed if it is attacked by a lower-ranked
    /// piece in a vertical dimension.
    /// </summary>
    /// <param name="xPos"> the x coordinate </param>
    /// <param name="yPos"> the y coordinate </param>
    /// <param name="piece"> the piece in question </param>
    /// <param name="move"> the move under consideration. This position is assumed unnoccupied at
    ///             the returned answer </param>
    /// <returns> whether the piece is trapped vertically or not </returns>
    public virtual bool verticallyTrapped(int xPos, int yPos, AIPiece piece, Move move) {
		bool check = false;
		int score = 0;
		int i = yPos + 1;
		// Counts squares up the column the piece can reach that also have a side exit; the walk
		// stops at the first blocked square or dead end.
		while(!check) {
			if(accessibleFieldForColor(xPos, i, piece.getColor(),move)) {
				if(accessibleFieldForColor(xPos + 1, i, piece.getColor(), move) || accessibleFieldForColor(xPos - 1, i, piece.getColor(), move)) {
					score++;
				}
				else {
					check = true;
				}
			}
			else {
				check = true;
			}
			i++;
		}
		check = false;
		int j = yPos - 1;
		while(!check) {
			if(accessibleFieldForColor(xPos, j, piece.getColor(),move)) {
				if(accessibleFieldForColor(xPos + 1, j, piece.getColor(), move) || accessibleFieldForColor(xPos - 1, j, piece.getColor(), move)) {
					score++;
				}
				else {
					check = true;
				}
			}
			else {
				check = true;
			}
			j--;
		}

		// Two escape squares over both directions mean the piece is not trapped.
		if(score >= 2) {
			return false;
		}
		return true;
	}

    /// <summary>
    /// compute whether a piece is trapped horizontally, i.e. if it is certain
    /// that this piece will be killed if it is attacked by a lower-ranked
    /// piece in a horizontal dimension.
    /// </summary>
    /// <param name="xPos"> the x coordinate </param>
    /// <param name="yPos"> the y coordinate </param>
    /// <param name="piece"> the piece in question </param>
    /// <param name="move"> the move under consideration. This position is assumed unnoccupied at
    ///             the returned answer </param>
    /// <returns> whether the piece is trapped horizontally or not </returns>
    public virtual bool horizontallyTrapped(int xPos, int yPos, AIPiece piece, Move move) {
		bool check = false;
		int score = 0;
		int i = xPos + 1;
		while(!check) {
			// Same scan along the row, with exits above or below.
			if(accessibleFieldForColor(i, yPos, piece.getColor(), move)) {
				if(accessibleFieldForColor(i, yPos + 1, piece.getColor(), move) || accessibleFieldForColor(i, yPos - 1, piece.getColor(), move)) {
					score++;
				}
				else {
					check = true;
				}
			}
			else {
				check = true;
			}
			i++;
		}
		check = false;
		int j = xPos - 1;
		while(!check) {
			if(accessibleFieldForColor(j, yPos, piece.getColor(), move)) {
				if(accessibleFieldForColor(j, yPos + 1, piece.getColor(), move) || accessibleFieldForColor(j, yPos - 1, piece.getColor(), move)) {
					score++;
				}
				else {
					check = true;
				}
			}
			else {
				check = true;
			}
			j--;
		}

		if(score >= 2) {
			return false;
		}
		return true;
	}

    /// <summary>
    /// check whether a field is surrounded by friendly pieces
    /// </summary>
    /// <param name="x"> </param>
    /// <param name="y"> </param>
    /// <returns> </returns>
    public virtual bool surroundedField(int x, int y) {
		int[][] dirs = StrategoBoard.MoveDirections;
		AIPiece p = getPiece(x,y);
		if(p == null) {
			return false;
		}
		for(int i = 0; i < 4; i++) {
			int newx = x + dirs[i][0];
			int newy = y + dirs[i][1];
			// Squares off the board or otherwise inaccessible do not break the surround.
			if(StrategoBoard.isAccessibleField(newx, newy)) {
				AIPiece newpiece = getPiece(newx,newy);
				if(newpiece == null) {
					return false;
				}
				if(newpiece.getColor() != p.getColor()) {
					return false;
				}
				if(newpiece.hasMoved()) {
					return false;
				}
				// Known neighbours only count when they are rank 11; an unknown neighbour may
				// still be one.
				if(newpiece.isKnown() && newpiece.getRank() != 11) {
					return false;
				}
			}
		}
		return true;
	}

    /// <summary>
    /// check whether a field is accessible for a particular color
    /// </summary>
    /// <param name="x"> the x coordinate </param>
    /// <param name="y"> the y coordinate </param>
    /// <param name="color"> the color in question </param>
    /// <param name="move"> the move that is about to be done. This move doesn't affect the
    ///             occupation of accessibility of the field. </param>
    /// <returns> whether the given color can move to the field, providing the move was not null. </returns>
    public virtual bool accessibleFieldForColor(int x, int y, int color, Move move) {
		if(!StrategoBoard.isAccessibleField(x, y)) {
			return false;
		}
		if(getPiece(x,y) == null) {
			return true;
		}
		if(getPiece(x,y).getColor() == color) {
			return false;
		}
		// An unmoved enemy piece blocks the square unless it is the target of the move.
		if(move != null && !getPiece(x,y).hasMoved()){
			if(y != move.toY() || x != move.toX()) {
				return false;
			}
		}
		return true;
	}

	public virtual StrategoBoard MainBoard {
		get {
			return mainBoard;
		}
	}

	public virtual int Color {
		get {
			return color;
		}
	}
	/// <summary>
	/// Update the position of the given <c>AIPiece</c> in the AI's internal
	/// board representation.
	/// </summary>
	/// <param name="p"> the new <c>AIPiece</c> </param>
	/// <param name="x"> the target x coordinate </param>
	/// <param name="y"> the target y coordinate </param>
	public virtual void putPiece(AIPiece p, int x, int y) {
		if(StrategoBoard.isAccessibleField(x,y)) {
			// The piece leaving the square loses its cached position before the new occupant is
			// cached.
			AIPiece oldPiece = aiBoard[y][x];
			if(oldPiece != null) {
				positionCache.Remove(oldPiece);
			}
			aiBoard[y][x] = p;
			if(p == null) {
				return;
			}
			int[] pos = new int[2];
			pos[0] = y;
			pos[1] = x;
			// Cache format is {y, x}, the same as the aiBoard indexing order.
			positionCache[p] = pos;
		}
	}

	/// <summary>
	/// get the position for a given piece. This is a <c>O(1)</c> operation
	/// unlike <seealso cref="StrategoAI.board"/>
	/// </summary>
	/// <param name="piece"> the piece for which we want the position </param>
	/// <returns> position in <c>pos[0]=y</c>, <c>pos[1]=x</c> format. </returns>
	public virtual int[] getPiecePosition(AIPiece piece) {
		if(positionCache.ContainsKey(piece)) {
			return positionCache[piece];
		}
		return null;
	}

	/// <summary>
	/// perform the move on this <c>AIStrategoBoard</c>
	/// </summary>
	/// <param name="m"> the move </param>
	public virtual void doMove(Move m) {
		// Both pieces are kept in fields so undoMove can restore them; only one move can be undone
		// at a time.
		fromField = getPiece(m.fromX(),m.fromY());
		toField = getPiece(m.toX(),m.toY());

		// An unknown result (2) leaves the target square as it was, with the attacker removed.
		int result = expectedResult(fromField,toField);
		putPiece(null, m.fromX(), m.fromY());
		if(result == Move.WINNER_FROM) {
			putPiece(fromField,m.toX(),m.toY());

		} else if(result == 0) {
			putPiece(null, m.toX(), m.toY());

		}
	}

	/// <summary>
	/// restore the board to its original state
	/// </summary>
	/// <param name="m"> the move to undo </param>
	public virtual void undoMove(Move m) {

		// this is not nice, but optimal
		putPiece(toField, m.toX(), m.toY());
		// The target square is restored first, then the source square, so undoing a move into an
		// empty square works.
		putPiece(fromField, m.fromX(), m.fromY());
	}

	/// <summary>
	/// UNOPTIMIZED method to find out whicy player will win in a battle
	/// </summary>
	/// <param name="mine"> the attacking piece </param>
	/// <param name="his"> the defending piece </param>
	/// <returns> STrategoBoard.WINNER_TO/FROM, or I don't know </returns>
	public virtual int expectedResult(AIPiece mine, AIPiece his) {

		if(his == null) {
			// An empty target means the mover simply moves in.
			return Move.WINNER_FROM; // indifferent
		}

		int myRank = mine.getRank();
		// A mover of unknown rank gives no prediction.
		if(myRank < 0 || myRank >= 12) {
			return 2; // I don't know
		}

		double mine_dies = 0;
		double his_dies = 0;

		// Sums the defender's probability over the ranks that would kill or be killed by this
		// rank.
		for(int j = 0; j < 12; j++) {

			// my prob dies if his wins
			if(Move.winner(myRank, j) == 0) {
				mine_dies += his.getProb(j);
			}

			//his prob dies if I win
			if(Move.winner(myRank, j) == Move.WINNER_FROM) {
				his_dies += his.getProb(j);
			}
		}

		if(his_dies > MOVE_RESULT_PROBABILITY_THRESHOLD) {
			return Move.WINNER_FROM;
		}
		if(mine_dies > MOVE_RESULT_PROBABILITY_THRESHOLD) {
			return 0;
		}
		return 2;

	}

	/// <summary>
	/// Determine whether the piece on the given position is trapped or not.
	/// A piece is stuck and guaranteed to be killed if and only if all adjacent
	/// 
	/// fields are occupied by opponent pieces that are unbeatable and stronger
	/// than this piece.
	/// 
	/// If exactly one adjacent field is open, the piece is guaranteed to be
	/// killed if and only if a two-by-two square exists around its position that
	/// contains no accessible fields but where two opponent pieces are beatable
	/// unbeatable pieces are located in opposite corners. If such a square exists
	/// but no unbeatable pieces are position at opposite corners, then it depends
	/// on the rank of the piece in question.
	/// </summary>
	/// <param name="x"> the x coordinate of the piece </param>
	/// <param name="y"> the y coordinate of the piece </param>
	/// <returns> whether or not the piece is trapped </returns>
	public virtual bool isTrapped(int x, int y) {

		if(getPiece(x,y) == null) {
			return false;
		}
		AIPiece piece = getPiece(x,y);
		// Moved or known pieces are left out because the rule only holds for unknown, unmoved
		// pieces.
		if(piece.hasMoved() || piece.isKnown()) {
			return false;
		}
		PieceValues values = getPieceValuesForColor(piece.getColor());

		int[][] dirs = StrategoBoard.MoveDirections;
		int adjacent = 0;
		int[] open = null;
		bool unbeatable = false;

		for(int i = 0; i < 4; i++) {
			// Off-board squares return null and are not accessible, so they count as neither open
			// nor blocked.
			AIPiece p = getPiece(x + dirs[i][0], y + dirs[i][1]);
			if(p == null) {
				if(StrategoBoard.isAccessibleField(x + dirs[i][0], y + dirs[i][1])) {
					adjacent++;
					open = dirs[i];
				}
				continue;
			// this intended as a sufficient condition only and it is only valid for unknown pieces:
			// there might still be an opponent piece that is trapped that is piece is stronger than
			// us and that is weaker than the one retreating and traps us if it were taken
			} else if(p.getColor() != piece.getColor()) {
				if(values.isUnbeatable(p.getRank(), p.getColor())) {
					unbeatable = true;
					continue;
				} else {
					adjacent++;
					open = dirs[i];
					continue;
				}
			}
		}
		// no accessible fields left:
		if(unbeatable && adjacent == 0) {
			return true;
		}
		// a single direction to move without last move or flag penalty
		if(adjacent == 1) {
			if(unbeatable) {
				// With one open side and an unbeatable neighbour, the piece is trapped when the
				// square past the opening cannot be reached.
				if(!StrategoBoard.isAccessibleField(x + 2 * open[0], y + 2 * open[1])) {
					return true;
				}
				AIPiece p = getPiece(x + 2 * open[0], y + 2 * open[1]);
				if(p == null) {
					return false;
				}
				// An enemy piece there that can be beaten offers a way out; an own piece or an
				// unbeatable one does not.
				if(p.getColor() != piece.getColor() && !(values.isUnbeatable(p.getRank(), p.getColor()))) {
					return false;
				}
				return true;
			} else {
				// With no unbeatable neighbour, the piece is trapped only if an unbeatable enemy
				// touches the single open square.
				for(int i = 0; i < 4; i++) {
					AIPiece p = getPiece(x + open[0] + dirs[i][0], y + open[1] + dirs[i][1]);
					if(p != null && p.getColor() != piece.getColor() && values.isUnbeatable(p.getRank(), p.getColor())) {
						return true;
					}
				}
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// get the piece on a given position. This is a <c>O(1)</c> operation that
	/// is different from <seealso cref="StrategoBoard.getPiece(int,int)"/>, as the piece
	/// returned here is of type <seealso cref="AIPiece"/>.
	/// </summary>
	/// <param name="x"> the x coordinate </param>
	/// <param name="y"> the y coordinate </param>
	/// <returns> the piece on the given position or <c>null</c> if the position
	/// is not occupied by its abstraction. </returns>
	public virtual AIPiece getPiece(int x, int y) {
		// Inaccessible and off-board squares give null rather than an index error.
		if(StrategoBoard.isAccessibleField(x,y)) {
			return aiBoard[y][x];
		}
		return null;
	}

	/// <summary>
	/// Update the internal knowledge base with the result of a move.
	/// This method checks whether the move result indicates that one or
	/// both pieces were killed and updates the location of the piece
	/// accordingly. 
	/// 
	/// It does not update the internal knowledge base about the ranks
	/// themselves.
	/// </summary>
	/// <param name="m"> the move that was made, including its result </param>
	public override void piecesMoved(Move m) {

		AIPiece piece = getPiece(m.fromX(), m.fromY());
		// The source square is cleared before the result is applied; a lost or tied battle leaves
		// the attacker off the board.
		putPiece(null,m.fromX(),m.fromY());
		if(m.Battle) {
            if (m.Result == Move.WINNER_FROM) {
                putPiece(piece, m.toX(), m.toY());
            } else if (m.Result == 0) {
                putPiece(null, m.toX(), m.toY());
            }
            HandleDifficulty();
        }
        else {
			putPiece(piece, m.toX(), m.toY());
        }
		// Piece values are rebuilt after every move, as piece counts may have changed.
		updateDefaultPieceValues();
	}
	public virtual void HandleDifficulty() {

		if(StrategoAI.Difficulty == 3) {
            // On hard difficulty AI gets an extra bit of information from pieces they kill
            // They will gain information about that specific piece
            // We don't do this on first moves since that would give them lots of information very early
            // Never needed on first turns since they will have the info that their own pieces gave
            if (mainBoard.graveyard.GetPiecesLeftOnBoard(StrategoPiece.RED) +
                mainBoard.graveyard.GetPiecesLeftOnBoard(StrategoPiece.BLUE) > 60)
            {
                return;
            }
            
            List<int> enemyUnknown = new List<int>();
			// Fill up enemyUnknown with unknown positions
			for (int y = 0; y < 10; y++)
			{
				for (int x = 0; x < 10; x++)
				{
					AIPiece enemyPiece = getPiece(x, y);
					if (enemyPiece != null && enemyPiece.Color != color && !enemyPiece.Known)
					{
						// Positions are stored as flat x, y pairs, so the list length is always
						// even.
						enemyUnknown.Add(x);
						enemyUnknown.Add(y);
					}
				}
			}
			if (enemyUnknown.Count == 0)
			{
				return;
			}
			
            // Pick random enemy unknown piece
            int randPiece = 2*UnityEngine.Random.Range(0, enemyUnknown.Count/2);
			int randX = enemyUnknown[randPiece];
			int randY = enemyUnknown[randPiece + 1];
			
            // Set new known rank to it

			AIPiece p = getPiece(randX, randY);
			StrategoPiece realPiece = mainBoard.getPiece(randX, randY);
			if (realPiece != null && p != null)
			{
				// Uses the true rank from the main board; setKnown will not override a different
				// rank already set.
				p.setKnown(realPiece.rank);
			}
		} else if (StrategoAI.Difficulty == 1) {
            // On easy difficulty AI has 10% chance to "forget" an enemy's piece rank
            if (UnityEngine.Random.Range(0, 100) < 90)
            {
                return;
            }
            
            List<int> enemyKnown = new List<int>();
			for (int y = 0; y < 10; y++)
			{
				for (int x = 0; x < 10; x++)
				{
					AIPiece enemyPiece = getPiece(x, y);
					if (enemyPiece != null && enemyPiece.Color != color && enemyPiece.Known)
					{
						enemyKnown.Add(x);
						enemyKnown.Add(y);
					}
				}
			}
			if (enemyKnown.Count == 0)
			{
				return;
			}
            
            int randPiece = 2 * UnityEngine.Random.Range(0, enemyKnown.Count / 2);
            int randX = enemyKnown[randPiece];
            int randY = enemyKnown[randPiece + 1];
            
            AIPiece p = getPiece(randX, randY);
            StrategoPiece realPiece = mainBoard.getPiece(randX, randY);
            if (realPiece != null && p != null)
            {
                // Forgetting sets a uniform spread and clears the rank, even for a piece that had
                // moved.
                p.SetUnknown();
            }
        }
    }
    public override void newSetup(StrategoBoard newSetup) {
        resetUnknown();
        aiBoard = RectangularArrays.ReturnRectangularAIPieceArray(StrategoBoard.BOARDSIZE, StrategoBoard.BOARDSIZE);
        for (int i = 0; i < StrategoBoard.BOARDSIZE; i++) {
            for (int j = 0;j < StrategoBoard.BOARDSIZE; j++) {
                StrategoPiece o = newSetup.getPiece(i,j);
                if (o != null) {
                    int c = o.getColor();
                    int pieceId = o.getPieceId();
                    // Every piece starts with the uniform prior; own pieces get their real rank
                    // while enemy ones stay at -1.
                    StrategoPiece piece = new AIPiece(P_UNKNOWN, c, -1, pieceId, newSetup.GameType);
                    if (color == c) {
                        piece.setRank(o.getRank());
                    }
                    putPiece((AIPiece)piece,i,j);
                }
            }
        }
        updateDefaultPieceValues();
    }
}
