/*
 * Chooses the AI's move by summing weighted scores from a list of Plan objects. The constructor
 * always adds ImmediateCapturePlan and MasterPlan, then the plan set for the game type name, with
 * per-piece plans built from this board colour's pieces on a 10x10 grid. getBestMove weights each
 * plan by a factor interpolated from PLAN_PROGRESS_FACTORS and the opponent's pieces left. For
 * every candidate it calls beforeMove on all plans, applies the move to the shared board, sums
 * moveValue times the factor and undoes the move; the highest total wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public class Planner {

		private const bool DEBUG_PRINT = false;

		
		private AIStrategoBoard board;

		private Graveyard graveyard;

		private List<Plan> plans;

		/// <summary>
		/// One factor per plan type, rebuilt at the start of each getBestMove call.
		/// </summary>
		private Dictionary<Type, float> planProgressFactors;

		/// <summary>
		/// Plan types not listed, such as FlagAttackByScoutPlan, get factor 1;
		/// ScoutTrappedPiecePlan has 0 at every count, so its scores never reach the total.
		/// </summary>
		private Dictionary<Type, float[]> PLAN_PROGRESS_FACTORS = new Dictionary<Type, float[]>{
		//Plan type								{ max nr pieces left, multiplier when we have this # pieces left,     min nr of pieces left, multiplier when we have this # pieces left }
			{typeof(FallBackPlan),            	new float[]{40,2,0,2} },
			{typeof(SecrecyPlan),            	new float[]{40,1,0,1} },
			{typeof(MovePenaltyPlan),         	new float[]{40,1,0,0} },
			{typeof(ScoutTrappedPiecePlan),     new float[]{40,0,0,0} },
			{typeof(NoRepeatingMovesPlan),    	new float[]{40,1,0,3} },
			{typeof(DrawPlan),                	new float[]{40,1,0,1} },
			{typeof(RandomPlan),              	new float[]{40,1,0,1} },
			{typeof(ImmediateCapturePlan),      new float[]{40,1,0,0.6f} },
			{typeof(MasterPlan),      			new float[]{40,0.5f,0,0.5f} },
			{typeof(TacticalDefensePlan),       new float[]{40,1,0,1} },
			{typeof(DefMarshalFromSpyPlan),     new float[]{40,1,0,1} },
			{typeof(DefendFlagFromAssaultPlan), new float[]{40,1,0,1} },
			{typeof(HighPieceDefensePlan),      new float[]{40,0,0,1} },
			{typeof(StrategicDefensePlan),    	new float[]{40,1,0,1} },
			{typeof(LaneProtectionPlan),      	new float[]{40,0.5f,0,0.5f} },
			{typeof(StrongAndMinerFlagAttackPlan), 	new float[]{30,0.5f,10,0.5f} },
			{typeof(AttackFlagPlan),          	new float[]{16,0,0,0.3f} },
			{typeof(AttackBombFlagPlan),      	new float[]{16,0,0,0.3f} },
			{typeof(StrategicAttackPlan),     	new float[]{40,1,0,1} },
			{typeof(LottoAttackPlan),         	new float[]{25,0,0,2} },
			{typeof(BluffPlan),               	new float[]{40,0.5f,0,0.5f} },
			{typeof(TacticalAttackPlan),      	new float[]{40,1,0,1} }
		};
		
		private static Dictionary<String, int> vn;

		public Planner(AIStrategoBoard b) {
			plans = new List<Plan>();

			planProgressFactors = new Dictionary<Type, float>();

			board = b;
			int color = board.Color;
			graveyard = b.MainBoard.Graveyard;
			plans.Add(new ImmediateCapturePlan(board));
			plans.Add(new MasterPlan(board));
			// Names other than "40", "20" and "10" leave only the two base plans.
			switch(board.MainBoard.GameType.Name) {
			case "40":
				init40PiecesPlans(color);
				break;
			case "20":
				init20PiecesPlans(color);
				break;
			case "10":
				init10PiecesPlans(color);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Interpolates between the table's two points using the opponent's count. Example for
		/// AttackFlagPlan {16,0,0,0.3} with 8 pieces left: 0 - ((16-8)/16)*(0-0.3) = 0.15; at 16 or
		/// more it is 0. The first call per type wins, later calls for that type return at once,
		/// and listed types keep 1 only if no branch applies.
		/// </summary>
		private void SetPlanProgressFactor(int color, Type planType) {
			int oppColor = color == StrategoColor.RED?StrategoColor.BLUE:StrategoColor.RED;
			//           nr of pieces
			//        |        |        |
			//--|-----|--------|--------|------- (our pieces
			//  40    30      20        10   0     left on board)
			//        |        |        |
			//        | factor |        |
			int nrpiecesLeftOnBoard = graveyard.GetPiecesLeftOnBoard(oppColor);
			float[] timeProgress = new float[4];

			//if it's already in the dict, then just return
			if(! planProgressFactors.ContainsKey(planType))
				planProgressFactors.Add(planType, 1);
			else
				return;

			if(PLAN_PROGRESS_FACTORS.TryGetValue(planType, out timeProgress)) {

				if(timeProgress[0] <= nrpiecesLeftOnBoard)
					planProgressFactors[planType] = timeProgress[1];
				else if(timeProgress[2] <= nrpiecesLeftOnBoard)
					planProgressFactors[planType] = (timeProgress[1] - (((timeProgress[0] - nrpiecesLeftOnBoard)/(timeProgress[0] - timeProgress[2])) * (timeProgress[1] - timeProgress[3])));
				else
					planProgressFactors[planType] = timeProgress[3];
			}	
		}

		/// <summary>
		/// Types never registered fall back to 1.
		/// </summary>
		private float GetPlanProgressFactor(Type planType) {
			if(planProgressFactors.ContainsKey(planType))
				return planProgressFactors[planType];
			else
				return 1;
		}

		//PLAN INITS
		private void init10PiecesPlans(int color) {
			plans.Add(new StrongAndMinerFlagAttackPlan(board));
			plans.Add(new FlagAttackByScoutPlan(board));
			plans.Add(new StrategicDefensePlan(board));
			plans.Add(new StrategicAttackPlan(board));
			plans.Add(new FallBackPlan(board));
			// Each own piece can spawn several plans: movable non-marshals get tactical defence,
			// the marshal gets spy defence, marshal and spy get secrecy, the flag gets plans keyed
			// by its coordinates, and ranks above SCOUT up to MARSHAL get a flag-attack plan.
			for (int i = 0; i < 10; i ++) {
				for (int j = 0; j < 10; j ++) {
					AIPiece p = board.getPiece(i, j);
					if (p != null && p.getColor() == color) {
						if (p.Speed > 0 && p.getRank() != StrategoPiece.MARSHAL) {
							plans.Add(new TacticalDefensePlan(board, p));
						}
						if (p.getRank() == StrategoPiece.MARSHAL) {
							plans.Add(new DefMarshalFromSpyPlan(board, p));
						}
						if (p.getRank() == StrategoPiece.MARSHAL || p.getRank() == StrategoPiece.SPY) {
							plans.Add(new SecrecyPlan(board, p));
						}
						if (p.getRank() == StrategoPiece.FLAG) {
							plans.Add(new DefendFlagFromAssaultPlan(board, i, j));
							plans.Add(new MovePenaltyPlan(board, i, j));
						}
						if (p.getRank() > StrategoPiece.SCOUT && p.getRank() <= StrategoPiece.MARSHAL) {
							plans.Add(new AttackFlagPlan(board, p));
						}
					}
				}
			}
		}

		/// <summary>
		/// Same as the 10-piece set plus NoRepeatingMovesPlan, DrawPlan and, for the flag,
		/// HighPieceDefensePlan.
		/// </summary>
		private void init20PiecesPlans(int color) {
			plans.Add(new StrongAndMinerFlagAttackPlan(board));
			plans.Add(new FlagAttackByScoutPlan(board));
			plans.Add(new NoRepeatingMovesPlan(board));
			plans.Add(new StrategicDefensePlan(board));
			plans.Add(new DrawPlan(board));
			plans.Add(new StrategicAttackPlan(board));
			plans.Add(new FallBackPlan(board));
			for (int i = 0; i < 10; i ++) {
				for (int j = 0; j < 10; j ++) {
					AIPiece p = board.getPiece(i, j);
					if (p != null && p.getColor() == color) {
						if (p.Speed > 0 && p.getRank() != StrategoPiece.MARSHAL) {
							plans.Add(new TacticalDefensePlan(board, p));
						}
						if (p.getRank() == StrategoPiece.MARSHAL) {
							plans.Add(new DefMarshalFromSpyPlan(board, p));
						}
						if (p.getRank() == StrategoPiece.MARSHAL || p.getRank() == StrategoPiece.SPY) {
							plans.Add(new SecrecyPlan(board, p));
						}
						if (p.getRank() == StrategoPiece.FLAG) {
							plans.Add(new DefendFlagFromAssaultPlan(board, i, j));
							plans.Add(new HighPieceDefensePlan(board, p, i));
							plans.Add(new MovePenaltyPlan(board, i, j));
						}
						if (p.getRank() > StrategoPiece.SCOUT && p.getRank() <= StrategoPiece.MARSHAL) {
							plans.Add(new AttackFlagPlan(board, p));
						}
					}
				}
			}
		}

		//Start the plans from begin to the end
		private void init40PiecesPlans(int color) {
			// Unlike the smaller sets there are no strategic, draw or scout flag-attack plans;
			// ScoutTrappedPiecePlan is added, and each AttackFlagPlan is paired with an
			// AttackBombFlagPlan.
			plans.Add(new StrongAndMinerFlagAttackPlan(board));
			plans.Add(new NoRepeatingMovesPlan(board));
			plans.Add(new FallBackPlan(board));
			plans.Add(new ScoutTrappedPiecePlan(board));
			for (int i = 0; i < 10; i ++) {
				for (int j = 0; j < 10; j ++) {
					AIPiece p = board.getPiece(i, j);
					if (p != null && p.getColor() == color) {
						if (p.Speed > 0 && p.getRank() != StrategoPiece.MARSHAL) {
							plans.Add(new TacticalDefensePlan(board, p));
						}
						if (p.getRank() == StrategoPiece.MARSHAL) {
							plans.Add(new DefMarshalFromSpyPlan(board, p));
						}
						if (p.getRank() == StrategoPiece.MARSHAL || p.getRank() == StrategoPiece.SPY) {
							plans.Add(new SecrecyPlan(board, p));
						}
						if (p.getRank() == StrategoPiece.FLAG) {
							plans.Add(new DefendFlagFromAssaultPlan(board, i, j));
							plans.Add(new MovePenaltyPlan(board, i, j));
						}
						if (p.getRank() > StrategoPiece.SCOUT && p.getRank() <= StrategoPiece.MARSHAL) {
							plans.Add(new AttackFlagPlan(board, p));
							plans.Add(new AttackBombFlagPlan(board, p));
						}
					}
				}
			}
		}

		//Recalc plans for new board
		public virtual void checkPlans() {
			// getBestMove does not call this; plans only refresh here.
			for (int i = 0; i < plans.Count; i ++) {
				plans[i].recalc();
			}
		}

		//Debug method
		private void renderDebugBoardHeader() {
			// Columns are fixed width: "Move" padded to 26 characters, "Sum" and each active plan
			// name to 7.
			Console.WriteLine(board.MainBoard.toReadableString());
			string planName = "Move";
			Console.Write(planName + ("                          ").Substring(planName.Length));
			planName = "Sum";
			Console.Write(planName + ("       ").Substring(planName.Length));
			for (int i = 0; i < plans.Count; i ++) {
				Plan p = plans[i];
				if (p.Active) {
					planName = p.GetType().Name.Replace("[a-z]", String.Empty);
					while (planName.Length < 7) {
						planName += " ";
					}
					Console.Write(planName);
				}
			}
			Console.WriteLine();
		}

		//Decide what move is the best move
		public virtual Move getBestMove(int color, List<Move> possibleMoves) {

		// Rebuilt every call so factors follow the opponent's current piece count.
		planProgressFactors = new Dictionary<Type, float>();

			double[] values = new double[possibleMoves.Count];
			Dictionary<String, double>[] values2 = new Dictionary<String, double>[possibleMoves.Count];
			for (int i = 0; i < plans.Count; i ++) {
				// Prepare runs once per plan per call, before any candidate move is applied.
				plans[i].Prepare();

				SetPlanProgressFactor(color, plans[i].GetType());
			}
			for (int i = 0; i < possibleMoves.Count; i ++) {
				Move m = possibleMoves[i];

				
				for (int j = 0; j < plans.Count; j ++) {
					// beforeMove sees the board before doMove, while moveValue below sees it with
					// the move applied.
					plans[j].beforeMove(m);
				}
				board.doMove(m);
				for (int j = 0; j < plans.Count; j ++) {
					double planValue = plans[j].moveValue(m) * GetPlanProgressFactor(plans[j].GetType());
					values[i] += planValue;
				}
				// The next candidate is scored on this same board object, so undoMove must restore
				// it fully.
				board.undoMove(m);
			}
			// Strict comparison keeps the earliest move on ties. If no total exceeds -1E6 (or all
			// are NaN), maxloc stays -1 and a random move is picked; an empty list reaches that
			// branch with no move to index.
			double max = -(1E6);
			int maxloc = - 1;
			for (int i = 0; i < values.Length; i ++) {
				if (max < values[i]) {
					max = values[i];
					maxloc = i;
				}
			}
			if (maxloc != -1) {
				Move m = possibleMoves[maxloc];
				return m;
			} else {
				int nr = UnityEngine.Random.Range(0, possibleMoves.Count);  // choose a random move
				Move m = possibleMoves[nr];
				return m;
			}
		}
	}
