/// <summary>
/// Values moves that bring unbeatable own pieces to guard the three lanes in priority order, lane 1
/// first.
/// </summary>
public class LaneProtectionPlan:Plan, IHunterToTargetDistance
{
	
	private AIStrategoBoard board;
	private int color;
	private int oppColor;
	private PieceValues piecevalues;
	private int[][] lanes;
	private int lowestUnprotected;
	private int distance;
	private int flagX, flagY;	
	private int currentLane;
	
	public LaneProtectionPlan (AIStrategoBoard b, int flagX, int flagY) {
		this.flagX = flagX;
		this.flagY = flagY;
		board = b;
		color = b.Color;
		if ( color == 2 ) {
			oppColor = 1;
		}
		else {
			oppColor = 2;
		}
		determineLaneOrder();
		recalc();
	}
	
	public override void recalc () {
		piecevalues= board.getPieceValuesForColor(color);
		
		lowestUnprotected = lowestUnprotectedLane();
		distance = distanceToProtection(lowestUnprotected);
	}
	
	public override bool Active
	{
		get {
			return true;
		}
	}
	
	// determine lowest lane that is not protected by hunters
	private int lowestUnprotectedLane () {
		// Index 0 is unused; lanes are numbered 1..3.
		bool[] protect = new bool[4];
		for (int yPos = 0; yPos < 10; yPos++)
		{
			for (int xPos = 0; xPos < 10; xPos++)
			{
				for (int l = 1; l < 4; l++)
				{
					if ( lanes[yPos][xPos] == l && isHunter(xPos, yPos, l)) {
						protect[ l ] = true;
					}
				}
			}
		}
		
		for (int l = 1; l < 4; l++)
		{
			if ( ! protect[l]) {
				return l;
			}
		}
		
		// 4 means every lane has a hunter.
		return 4;
	}
	
	// determine distance between hunters and lane target
	private int distanceToProtection (int lane) {
		// Sets currentLane, which isHunter and isTarget read during the distance search.
		currentLane = lane;
		return (MyStrategoAI.hunterToTargetDistance(this));
	}
	
	public virtual bool isHunter (int x, int y) {
		return isHunter(x,y,currentLane);
	}
	public virtual bool isScout (int x, int y) {       
		return false;
	}
	
	// returns true if a piece, by priority of lanes, would still be the hunter
	// with current piece in the way. only on the side different then where we can move first
	private bool isHunter (int x, int y, int lane) {
		
		// A piece already standing in a lane of higher priority than the one asked about stays
		// there and does not count.
		if ( lanes[y][x] < lane && lanes[y][x] > 0 ) {
			return false;
		}
		
		AIPiece p = board.getPiece(x,y);
		if ( p == null ) {
			return false;
		}
		if ( p.Color == color && piecevalues.isUnbeatable(p.Rank, p.Color) ) {
			return true;
		}
		
		return false;
	}

	public virtual bool isProtector (int x, int y) {
		return false;
	}

	public virtual bool isTarget (int x, int y) {
		if ( lanes[y][x] == currentLane ) {
			return true;
		}
		
		return false;
	}
	
	public virtual bool isAccessible (int x, int y, int color) {
		if ( ! StrategoBoard.isAccessibleField(x,y)) {
			return false;
		}
		
		AIPiece p = board.getPiece(x,y);
		if ( p == null ) {
			return true;
		}
		// A likely bomb (rank-11 chance above 0.01) blocks the path.
		if (p.getProb(11)>0.01 || p.Rank == 11 )
		{
			return false;
		}
		if ( p.Color == color ) {
			return false;
		}
		if ( piecevalues.isUnbeatable(p.Rank, p.Color))
		{
			return false;
		}
		
		return true;
	}
	
	// obtains probability of flag at its estimated location
	private double flagProb ()
	{
		AIPiece fp = board.getPiece(flagX, flagY);
		if (fp != null) {
			return fp.getProb(0);
		}
		return 0;
		
	}
	
	// Lanes should protect flag in order of importance of the lanes
	private void  determineLaneOrder ()
	{
		lanes = RectangularArrays.ReturnRectangularIntArray(10, 10);
		int flagPos = flagX;
		//boards are symmetrical
		if ( flagPos <= 2 ) {
			setLane(0, 1);
			setLane(1, 2);
			setLane(2, 3);
		} 
		else if ( flagPos <= 4 ) {
			setLane(0, 2);
			setLane(1, 1);
			setLane(2, 3);
		}
		else if ( flagPos <= 6 ) {
			setLane(0, 3);
			setLane(1, 1);
			setLane(2, 2);
		}
		else {
			setLane(0, 3);
			setLane(1, 2);
			setLane(2, 1);
		}
		
	}

	/// <summary>
	/// Marks a 2x4 block, columns 4*lane and 4*lane+1, rows 3..6; lane 2 covers columns 8-9.
	/// </summary>
	private void  setLane (int lane, int value)
	{
		lanes[4][0 + 4 * lane] = value;
		lanes[5][0 + 4 * lane] = value;
		lanes[4][1 + 4 * lane] = value;
		lanes[5][1 + 4 * lane] = value;
		lanes[3][0 + 4 * lane] = value;
		lanes[6][0 + 4 * lane] = value;
		lanes[3][1 + 4 * lane] = value;
		lanes[6][1 + 4 * lane] = value;
	}

	public virtual bool accessibleDefender (int x, int y) {
		return (isAccessible(x,y,oppColor));
	}
	public virtual bool accessibleAttacker (int x, int y) {
		return (isAccessible(x,y,color));
	}
	
	protected internal override void  doBeforeMove(Move m)
	{
	}
	
	protected internal override double getMoveValue(Move m)
	{
		double retval = 0;
		// each time a lane is taken over no longer protected, the value is added
		int lowest = lowestUnprotectedLane();
		int dist = distanceToProtection(lowest);
		// Rewards a move that leaves fewer lanes unguarded than at recalc, or brings hunters
		// closer to the same lane.
		if ( lowestUnprotected < lowest) {
			retval = 2;
		}
		else if ( lowestUnprotected == lowest && distance > dist ) {
			retval = 2;
		}
		double flagprobability = flagProb();
		// Doubling twice means the reward can grow from 2 to 8 when the flag chance is above 0.4.
		if ( lowestUnprotected == 1 ) { // if lowest lane lost, flag might be in danger, value accordingly
			if (flagprobability > 0.2 ) {
				retval *= 2;
			}
			
			if (flagprobability > 0.4 ) {
				retval *= 2;
			}
		}
		return retval;

	}
}
