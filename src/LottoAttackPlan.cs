/*
 * Tracks one piece that has neither moved nor become known, and values moves that draw qualifying
 * enemies toward it. recalc finds its square, decides whether it is trapped and stores
 * startDistance from closestEnemy. getMoveValue gives +5, 0 or −5 as the current closest-enemy
 * distance is below, equal to or above startDistance. doBeforeMove pays half an enemy's value when
 * it steps onto the piece's square. Active turns false once the piece has moved, is known or was
 * not found.
 */
using System.Collections.Generic;

public class LottoAttackPlan:Plan
{
	private AIStrategoBoard board;
	private Graveyard graveyard;
	private PieceValues piecevalues;
	private AIPiece piece;
	private int xPos, yPos;
	private bool trapped;
	/// <summary>
	/// Int32.MaxValue stands for "no enemy reached", both initially and when the piece is off the
	/// board.
	/// </summary>
	int startDistance = System.Int32.MaxValue;

	public LottoAttackPlan (AIStrategoBoard b, AIPiece p)
	{
		board = b;
		graveyard = b.MainBoard.Graveyard;
		piece = p;
	}

	public override bool Active
	{
		get {
			if (xPos == - 1 || yPos == - 1)
				return false;
			if (piece.hasMoved() || piece.Known)
				return false;
			
			return true;
		}
	}

	public virtual int closestEnemy ()
	{
		// dist is indexed [x][y], unlike the [y][x] board arrays elsewhere.
		int[][] dist = RectangularArrays.ReturnRectangularIntArray(10,10);
		for (int x = 0; x < 10; x++)
		{
			for (int y = 0; y < 10; y++)
			{
				dist[x][y] = (System.Int32.MaxValue);
			}
		}
		
		BoardTraversal bt = new BoardTraversal();
		
		dist[xPos][yPos] = 0;
		bt.addToPositionQueue(xPos, yPos);
		
		int[] currentPos;
		// Steps count outward from the piece over empty squares from BoardTraversal. The count
		// returned is that of the square whose neighbour is the first enemy met, so an enemy
		// directly beside the piece gives 0.
		while (null != (currentPos = bt.NextPosition))
		{
			List<int[]> neighbour = bt.getNeighbours(currentPos[0], currentPos[1], true);
			foreach (int[] next in neighbour)
			{
				int nextX = next[0];
				int nextY = next[1];
				AIPiece p = board.getPiece(nextX, nextY);
				if (p == null)
				{
					dist[nextX][nextY] = dist[currentPos[0]][currentPos[1]] + 1;
				}
				else if (isEnemy(p))
				{
					return dist[currentPos[0]][currentPos[1]];
				}
			}
		}
		//Didn't reach an enemy
		return (System.Int32.MaxValue);
	}
	
	// determines if no enemy piece left can beat p
	private bool isUnbeatable(AIPiece p) {
		
		// Finds the strongest rank from 10 down to 1 still counted for p's opponent. If p's rank
		// is at least that, the result is true, which also holds when none remain and max stays 0.
		// Several pieces of that rank give false. A single one gives true only if it stands known
		// on the board. Example: p rank 9, one rank 10 left and known gives true.
		int[] enemies;
		if ( p.Color == 1 ) {
			enemies = graveyard.getNrPieces(2);
		}
		else {
			enemies = graveyard.getNrPieces(1);
		}
		int max = 0;
		// determine strongest elemy piece left
		for (int i = 10; i >= 1; i--)
		{
			if ( enemies[i] > 0 ) {
				max = i;
				break;
			}
		}
		if ( p.Rank >= max ) {
			return true;
		}
		if ( enemies[max] > 1 ) {
			return false;
		}
		
		for (int x = 0; x < 10; x++)
		{
			for (int y = 0; y < 10; y++)
			{
				AIPiece p2 = board.getPiece(x,y);
				if ( p2 != null && p2.Known && p2.Color != p.Color && p2.Rank == max )
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public virtual bool isEnemy (AIPiece p)
	{
		// Being trapped lets any piece worth under 0.3 count as an enemy. Otherwise a moved piece
		// counts when gamestate is above 1.2 and its value is under 0.3, or when gamestate is
		// below 0.7 at any value.
		double gamestate = graveyard.getGameState(p.Color);
		if (p.Color == piece.Color)
		{
			return false;
		}
		if ( trapped ) {
			if ( piecevalues.getValue( p.Rank, p.Color) < 0.3 ) {
				return true; // trapping piece approaching
			}
		}
		
		if (gamestate > 1.2 && p.hasMoved() && (piecevalues.getValue(p.Rank, p.Color) < 0.3 ))
		{
			return true;
		}
		else if (gamestate < 0.7 && p.hasMoved())
		{
			return true;
		}
		return false;
	}
	
	public override void  recalc ()
	{
		piecevalues = board.getPieceValuesForColor(piece.Color);
		xPos = yPos = -1;
		int[] loc = board.getPiecePosition(piece);
		if (loc != null)
		{
			// getPiecePosition returns [row, column], hence the swap.
			xPos = loc[1];
			yPos = loc[0];
		}
		
		// determine if trapped
		int[][] directions = StrategoBoard.MoveDirections;
		int open = 0;
		int xpo = 0;
		int ypo = 0;
		
		trapped = false;
		for (int i = 0; i < 4; i++)
		{
			if ( board.getPiece(xPos + directions[i][0], yPos + directions[i][1] ) == null ) {
				xpo = xPos + directions[i][0];
				ypo = yPos + directions[i][1];
				open += 1;
			}
		}
		// Example: three neighbours occupied and one empty. If a piece opposing ours beside that
		// empty square passes isUnbeatable, the piece is trapped.
		if ( open == 1 ) {
			for (int i = 0; i < 4; i++)
			{
				AIPiece p = board.getPiece(xpo + directions[i][0], ypo + directions[i][1] );
				if ( p != null && p.Color != piece.Color ) {
					if ( isUnbeatable(p) ) {
						trapped = true;
					}
				}
			}
		}
		
		
		if (xPos >= 0)
		{
			startDistance = closestEnemy();
		}
		else
		{
			startDistance = System.Int32.MaxValue;
		}
	}
	
	protected internal override void  doBeforeMove(Move m)
	{
		if (m.toY() == yPos && m.toX() == xPos)
		{
			// piece moving onto our square
			AIPiece enemy = board.getPiece(m.fromX(), m.fromY());
			if (isEnemy(enemy))
			{
				// An approaching enemy is worth half its value, so one valued 0.4 gives 0.2.
				EarlyValue = 0.5 * piecevalues.getValue(enemy.Rank, enemy.Color);
			}
		}
		else if (board.getPiece(m.toX(), m.toY() ) != null)
		{
			// making a move which is already evaluated in another battle move
			EarlyValue = 0;
		}
	}

	// moves that bring an enemy closer are valued
	protected internal override double getMoveValue(Move m)
	{
		// closestEnemy reads the board as it stands when this is called, and that result is
		// compared with the distance stored in recalc.
		int closest = closestEnemy();
		if ( closest < startDistance ) {
			return 5.0;
		}
		if ( closest == startDistance) {
			return 0;
		}
		return -5;
	}
}
