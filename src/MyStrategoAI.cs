/*
 * An AI player that listens to the main board and keeps its own AIStrategoBoard, building a
 * Guesser and a Planner over it on each new setup. A move is chosen by filtering a color's moves
 * against the repetition rules and asking the planner for the best one. Every move made on the
 * main board reaches the guesser through piecesMoved, which also counts moves since the last
 * battle for draw decisions. newSetup must run before Move, GetAiMove or piecesMoved, because
 * guesser and planner stay null until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MyStrategoAI : StrategoAI {

	protected internal AIStrategoBoard aiBoard;
	protected internal AIStrategoBoard aiBoard2;

	private SetupCreator setupcreator;
	private Guesser guesser;
	private Planner planner;

	private List<Move> possibleMoves;

	private int lastCaptureCounter;

    /// <summary>
    /// Registers as a listener and builds the AI board, but creates no guesser or planner; newSetup
    /// does that.
    /// </summary>
    public MyStrategoAI(int aiColor, StrategoBoard board)
        : base(aiColor, board) {

        //link board
        mainBoard.addListener(this);
        //make own version of the starting board, to keep track on probabilites.
        aiBoard = new AIStrategoBoard(mainBoard, aiColor);
        
        //get the right setup creator for the game
		setupcreator = SetupCreator.getSetupCreatorForGame(board.GameType);


    }


	/// <summary>
	/// Places a generated setup for the given color on the main board.
	/// </summary>
	public void RandomSetup(int color){
		//build a random setup
		string setup = setupcreator.createSetup (color);

		//show own starting position
		mainBoard.setSetup (setup, color);
	}

	public void DefinedSetup(int[] setup, int color){
		//placing setup from list
		string thisSetup = setupcreator.setupToString(setup, color);
		//show own starting position
		mainBoard.setSetup (thisSetup, color);
	}

	//put the piece id as an int and get all its possible moves.
	public List<Move> GetPossibleMovesForPiece(int color, int pieceId){
		// Asks the main board, reached through the AI board, for the piece's moves.
		return aiBoard.MainBoard.findPossibleMoves(color, pieceId);
	}


	//can be used to do the next best move
	public int DoMove(Move Move){
		return mainBoard.doMove(Move);
	}
		

	//Move loop from AI, holds all the possible moves, and checks the moves.
	public override Move Move
    {

        get {
			// Drops moves that break the repetition rules, then refreshes plans before the planner
			// picks one; if every move is dropped, the planner gets an empty list.
			possibleMoves = aiBoard.MainBoard.getPossibleMoves (myColor).FindAll(m => !mainBoard.checkRepetitionRules(m));
			planner.checkPlans();
			Move bm = planner.getBestMove (myColor, possibleMoves);
			return bm;
        }
    }

	/// <summary>
	/// The same steps as Move, but for any color.
	/// </summary>
	public Move GetAiMove(int color){

		possibleMoves = aiBoard.MainBoard.getPossibleMoves (color).FindAll(m => !mainBoard.checkRepetitionRules(m));
		planner.checkPlans();
		Move bm = planner.getBestMove (color, possibleMoves);
		return bm;
	}



	public AIStrategoBoard Board
    {
        get { 
			return aiBoard; 
		}
    }

	/// <summary>
	/// Generates a new random setup on every read and does not store it.
	/// </summary>
	public override string Setup{
		get {
			//build a random setup
			string Setup = setupcreator.createSetup (myColor);
			return Setup;
		}
	}



	/// <summary>
	/// Accepts once 25 or more counted moves have passed since the last battle.
	/// </summary>
	public override bool acceptDraw() {
		if (lastCaptureCounter < 25) {
			return false;
		}
		else {	
			return true;
		}
	}
    public virtual Guesser Guesser
    {
        get
        {
            return guesser;
        }
    }

    public virtual Planner Planner
    {
        get
        {
            return planner;
        }
    }


	/// <summary>
	/// Returns the steps the nearest hunter needs to reach a target square before protectors can
	/// get there, or Int32.MaxValue. A protector search first fills tillHome with one-square steps
	/// over squares defenders may use; the hunter search then expands only from squares where
	/// hunters arrive strictly first. A scout at (0,0) with (0,1) free and a target at (0,2) finds
	/// the target in its first neighbour list and returns 1.
	/// </summary>
	public static int hunterToTargetDistance(IHunterToTargetDistance plan){
		int[][] tillTarget = RectangularArrays.ReturnRectangularIntArray(10, 10);

		int[][] tillHome = RectangularArrays.ReturnRectangularIntArray(10, 10);

		bool[][] isTarget = RectangularArrays.ReturnRectangularBoolArray(10, 10);
		bool[][] isScout = RectangularArrays.ReturnRectangularBoolArray(10, 10);

		BoardTraversal hunterTraversal = new BoardTraversal();
		BoardTraversal protectorTraversal = new BoardTraversal();

		for (int i=0; i < 10; i++){
			for (int j=0; j < 10; j++){
				isTarget [i] [j] = plan.isTarget(i, j);
				isScout [i] [j] = plan.isScout (i, j);

				if (plan.isHunter (i, j)) {
					tillTarget [i] [j] = 0;
					hunterTraversal.addToPositionQueue (i, j);
				} else {
					// Squares no protector starts on hold Int32.MaxValue until reached, so a
					// hunter's own square always passes the comparison below.
					tillTarget [i] [j] = Int32.MaxValue;
				}
				if (plan.isProtector (i, j)) {
					tillHome [i] [j] = 0;
					protectorTraversal.addToPositionQueue (i, j);
				} else {
					tillHome [i] [j] = Int32.MaxValue;
				}

			}
		}
		int[] pos;
		while((pos = protectorTraversal.NextPosition) != null){
			List<int[]> neighbours = protectorTraversal.getNeighbours (pos [0], pos [1], true);
			foreach (int[] neighbour in neighbours) {
				int x = neighbour[0];
				int y = neighbour[1];
				// Squares that fail the check are neither queued nor marked, so they can be tested
				// again from another square.
				if(isAccessible(plan, x, y, false)){
					tillHome[x][y] = tillHome[pos[0]][pos[1]] + 1;
					protectorTraversal.addToPositionQueue(x, y);
				}
			}
				
		}
		while((pos = hunterTraversal.NextPosition) != null){
			List<int[]> neighbours = hunterTraversal.getNeighbours(pos[0], pos[1], true, isScout [pos [0]] [pos [1]]);
			int tillTargetP = tillTarget[pos[0]][pos[1]];
			int tillHomeP = tillHome[pos[0]][pos[1]];
			// With equal counts, say 3 and 3, the square is not expanded.
			if (tillHomeP > tillTargetP) {
				String lastDir = null;
				bool lastishome = false;
				foreach(int[] neighbour in neighbours){
					if(lastDir == null){
						// The key is the offset text from pos to the neighbour; while it stays the
						// same, a set lastishome skips the remaining neighbours, and a new key
						// clears it.
						lastDir = "" + (pos[0] - neighbour[0]) + (pos[1] - neighbour[1]);
					}
					else if(!lastDir.Equals("" + (pos[0] - neighbour[0]) + (pos[1] - neighbour[1]))){
						lastDir = "" + (pos[0] - neighbour[0]) + (pos[1] - neighbour[1]);   
                        lastishome = false;
					}
					int x = neighbour[0];
					int y = neighbour[1];
					if(!lastishome && isAccessible(plan, x, y, true)){
						// Targets are checked on discovery, so the result is the parent's distance
						// plus one.
						if(isTarget[x][y]){
							return tillTargetP + 1;
						}
						tillTarget[x][y] = tillTargetP + 1;
						// The scout flag is inherited, so squares reached by a scout also expand
						// as slides.
						isScout[x][y] = isScout[pos[0]][pos[1]];
						hunterTraversal.addToPositionQueue(x, y);
					}else{
						lastishome = true;
					}
				}
			}
		}

		return Int32.MaxValue;
	}

	/// <summary>
	/// The square must be a board field and usable by at least one side; hunters need attacker
	/// access and protectors defender access.
	/// </summary>
	private static bool isAccessible(IHunterToTargetDistance plan, int x, int y, Boolean hunter){
		if(!StrategoBoard.isAccessibleField(x, y)){
			return false;
		}
		else{
			bool defender = !plan.accessibleDefender(x, y);
			bool attacker = !plan.accessibleAttacker(x, y);
			if(defender && attacker){
				return false;
			}
			if(hunter && attacker){
				return false;
			}
			if (!hunter && defender) {
				return false;
			}
			return true;
		}
	}


	//This one is not from the interface, but is called after a move is made.
	public override void piecesMoved(Move m){

		//feed the guesser with the new information.
		guesser.doMove(m);

		// Counts only this player's moves; any battle, the opponent's too, resets the counter.
		if (m.Color == myColor || m.Battle) {
			if (!m.Battle) {
				lastCaptureCounter++;
			} else {
				lastCaptureCounter = 0;
			}
				
			
		}

		}


	public override void newSetup(StrategoBoard newSetup){
        aiBoard.newSetup(newSetup);
        // The AI board takes the new setup first, so the guesser seeds its probabilities from the
        // new pieces and graveyard; the planner is created over the same board afterwards.
        guesser = new Guesser(aiBoard, aiBoard.MainBoard.Graveyard);
        guesser.initProbsAndNeighbours();
        planner = new Planner(aiBoard);
    }
}
