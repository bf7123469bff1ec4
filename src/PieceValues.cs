/*
 * Scores pieces for one AI colour. The constructor reads the graveyard's per-rank counts and hands
 * them to recalc, which fills a 2x12 value table and a matching table of ranks that nothing left
 * on the other side can beat; row 0 is this instance's colour and row 1 the opponent. The profit
 * overloads turn those values, plus whether each side is already known, into an expected gain for
 * a capture; the AIPiece overloads average that gain over each piece's rank probabilities.
 * GetPercCertain, SuccessfulMove and SuccessfulAttack instead compare probabilities against a
 * certainty threshold. revealPenalty is shared state: determinePieceValues may lower it, and every
 * profit call reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PieceValues {

	/// <summary>
	/// Fraction of a piece's value charged for being or becoming known; it starts at the factor
	/// set's initial value and determinePieceValues can lower it once few pieces remain.
	/// </summary>
	protected internal double revealPenalty;

	/// <summary>
	/// Rank-indexed values, row 0 for this colour and row 1 for the opponent, replaced as a whole
	/// by recalc; after building, entries are divided by the largest rank 2–10 base value, then the
	/// flag entry is overwritten.
	/// </summary>
	protected internal double[][] values;

	

	/// <summary>
	/// Tuning constants picked once here from the graveyard; later recalc calls keep using this
	/// same set.
	/// </summary>
	private Factors factors;

	protected internal Graveyard graveyard;

	protected internal AIStrategoBoard board;

	/// <summary>
	/// Same row layout as values; filled by recalc from calcIsUnbeatable and read through
	/// isUnbeatable.
	/// </summary>
	protected internal bool[][] unbeatable;

	protected internal int color, oppColor;

	protected internal StrategoGameType sgt;

	/// <summary>
	/// Order matters: graveyard and factors must be set before recalc, because determinePieceValues
	/// reads both and may overwrite the revealPenalty assigned just below.
	/// </summary>
	public PieceValues(int color, AIStrategoBoard board) {
		this.board = board;
		this.graveyard = board.MainBoard.Graveyard;
		this.sgt = board.MainBoard.GameType;

		this.factors = Factors.getFactorsForPiecesLeftOnBoard(graveyard);

		this.revealPenalty = factors.INITIAL_REVEAL_PENALTY;
		this.color = color;
		this.oppColor = (this.color == StrategoColor.RED) ? StrategoColor.BLUE : StrategoColor.RED;
		// This colour's counts are passed first, so row 0 of both tables describes this colour.
		recalc(graveyard.getNrPieces(color), graveyard.getNrPieces(oppColor));
	}

	/// <summary>
	/// Looks up by absolute colour: this instance's colour reads row 0, the other colour row 1.
	/// </summary>
	public virtual double getValue(int rank, int color) {
		if (color == this.color)
			return values[0][rank];
		else
			return values[1][rank];
	}

	/// <summary>
	/// A friend reads row 0 through this instance's colour; anything else reads row 1.
	/// </summary>
	public virtual double getValue(int rank, bool friend) {
		if (friend)
			return getValue(rank, color);
		else
			return getValue(rank, oppColor);
	}
	//Percentage that tells us how confident we are with info we have about a piece (based on gameprogress and rank)
	public float GetPercCertain(AIPiece p1) {
		// Colour codes 1 and 2 are swapped directly here rather than through StrategoColor.
		int oppColor = (p1.Color == 1) ? 2 : 1;
		// Float division, so a zero opponent count gives infinity (or NaN when both counts are
		// zero) instead of throwing.
		float pieceLeftOnBoardFactor = (float)graveyard.movingPiecesLeft(p1.Color)/(float)graveyard.movingPiecesLeft(oppColor);
		float gameProgress = GetGameProgress(oppColor);
		// Certainty falls quadratically as the game advances: progress 0 gives 0.8, progress 0.5
		// gives 0.8*0.25 = 0.2.
		float percCertain = 0.8f*(1-gameProgress)*(1-gameProgress);
		// When this side has more moving pieces the value is divided by that ratio; 20 against 10
		// halves it.
		if(pieceLeftOnBoardFactor > 1) {
			percCertain/=(pieceLeftOnBoardFactor);
		}
		// Lower ranks scale it down further by (rank/10)^2, so rank 5 keeps a quarter and rank 0
		// drops to 0.
		if(p1.rank != 3) {
			percCertain = percCertain*(p1.rank/10f)*(p1.rank/10f);
		}
		// The overrides from here on replace the computed value outright, so for ranks 2, 3, 8, 9
		// and 10 the progress and ratio terms have no effect.
		if(p1.rank == 2) {
			percCertain = 0.2f*UnityEngine.Random.Range(0f, 1f); //Random because enemy does not know
		}
		if(p1.rank == 3) {
			percCertain = 1;
		}
		if(p1.rank == 10) {
			percCertain = 1;
		}
		if(p1.rank == 9) {
			percCertain = 1;
		}
		if(p1.rank == 8) {
			percCertain = 1;
		}
		return percCertain;
	}

	/// <summary>
	/// Share of 33 moving enemy pieces already gone: 33 left gives 0, none left gives 1, and more
	/// than 33 left gives a negative value.
	/// </summary>
	public float GetGameProgress(int enemyColor) {
		return 1-graveyard.movingPiecesLeft(enemyColor)/33f;
	}

	//Check the neighbour pieces of [x,y] and check if it is a safe place to go for [rank] with [percCertain] knowledge
	public bool SuccessfulMove(AIPiece p1, int enemyColor, int toX, int toY, float percCertain) {
		// The square is accepted only if every adjacent enemy fails to look like a rank that beats
		// this piece; one threatening neighbour rejects it, and a square with no enemy neighbours
		// is always accepted.
		bool isSuccessfulMove = true;
		List<AIPiece> neighbours = GetNeighbourEnemies(toX, toY, enemyColor);
		for(int i = 0; i < neighbours.Count; i++) {
			if(!SuccessfulDefense(p1.rank, neighbours[i], percCertain)) {
				isSuccessfulMove = false;
				break;
			}
		}
		if(isSuccessfulMove) {
			return true;
		}
		return false;
	}

	//Get the enemy pieces next to x and y
	public List<AIPiece> GetNeighbourEnemies(int x, int y, int enemyColor) {
		// Probes x+1, y+1, x-1 and y-1; edge squares depend on what board.getPiece returns there,
		// since only null and colour are filtered here.
		List<AIPiece> neighbours = new List<AIPiece>();
		AIPiece neighbour = null;
		neighbour = board.getPiece(x+1, y);
		if(neighbour!=null && neighbour.Color == enemyColor) {
			neighbours.Add(neighbour);
		} 
		neighbour = board.getPiece(x, y+1);
		if(neighbour!=null && neighbour.Color == enemyColor) {
			neighbours.Add(neighbour);
		}
		neighbour = board.getPiece(x-1, y);
		if(neighbour!=null && neighbour.Color == enemyColor) {
			neighbours.Add(neighbour);
		}
		neighbour = board.getPiece(x, y-1);
		if(neighbour!=null && neighbour.Color == enemyColor) {
			neighbours.Add(neighbour);
		}
		return neighbours;
	}

	//Check if the attack is successful
	public bool SuccessfulAttack(int attackerRank, AIPiece aiPieceDefender, float percCertain) {
		// Ranks with no case (0, 11, negatives) leave the list empty, so the method returns false
		// for them.
		List<int> successfulRanks = new List<int>();
		switch(attackerRank) {
			case 1:
				successfulRanks = new List<int>(){0, 10};
				break;
			case 2:
				successfulRanks = new List<int>(){0, 1};
				break;
			case 3:
				successfulRanks = new List<int>(){0, 1, 2, 11};
				break;
			case 4:
				successfulRanks = new List<int>(){0, 1, 2, 3};
				break;
			case 5:
				successfulRanks = new List<int>(){0, 1, 2, 3, 4};
				break;
			case 6:
				successfulRanks = new List<int>(){0, 1, 2, 3, 4, 5};
				break;
			case 7:
				successfulRanks = new List<int>(){0, 1, 2, 3, 4, 5, 6};
				break;
			case 8:
				successfulRanks = new List<int>(){0, 1, 2, 3, 4, 5, 6, 7};
				break;
			case 9:
				successfulRanks = new List<int>(){0, 1, 2, 3, 4, 5, 6, 7, 8};
				break;
			case 10:
				successfulRanks = new List<int>(){0, 1, 2, 3, 4, 5, 6, 7, 8, 9};
				break;
		}
		for(int i = 0; i < successfulRanks.Count; i++) {
			// Rank 0 needs only a quarter of the threshold: with percCertain 0.8, a 0.2 chance of
			// rank 0 already counts as success.
			if(successfulRanks[i] == 0) {
				if(aiPieceDefender.getProb(successfulRanks[i]) >= percCertain/4f) {
					return true;
				}
			} else if(aiPieceDefender.getProb(successfulRanks[i]) >= percCertain) {
				return true;
			}
		}
		return false;
	}

	//Check if the defense is successful
	private bool SuccessfulDefense(int defenderRank, AIPiece aiPieceAttacker, float percCertain) {
		// Lists attacker ranks that would beat a defender of this rank; any of them reaching the
		// threshold fails the defence, while ranks without a case give an empty list and always
		// succeed.
		List<int> unsuccessfulRanks = new List<int>();
		switch(defenderRank) {
			case 1:
				unsuccessfulRanks = new List<int>(){2, 3, 4, 5, 6, 7, 8, 9, 10};
				break;
			case 2:
				unsuccessfulRanks = new List<int>(){3, 4, 5, 6, 7, 8, 9, 10};
				break;
			case 3:
				unsuccessfulRanks = new List<int>(){4, 5, 6, 7, 8, 9, 10};
				break;
			case 4:
				unsuccessfulRanks = new List<int>(){5, 6, 7, 8, 9, 10};
				break;
			case 5:
				unsuccessfulRanks = new List<int>(){6, 7, 8, 9, 10};
				break;
			case 6:
				unsuccessfulRanks = new List<int>(){7, 8, 9, 10};
				break;
			case 7:
				unsuccessfulRanks = new List<int>(){8, 9, 10};
				break;
			case 8:
				unsuccessfulRanks = new List<int>(){9, 10};
				break;
			case 9:
				unsuccessfulRanks = new List<int>(){10};
				break;
			case 10:
				unsuccessfulRanks = new List<int>(){1};
				break;
		}
		for(int i = 0; i < unsuccessfulRanks.Count; i++) {
			if(aiPieceAttacker.getProb(unsuccessfulRanks[i]) >= percCertain) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Expected outcome when p is cornered by p2. For p2 ranks where Move.winner does not return 2,
	/// and for rank 11, it uses the normal profit with p attacking, and losses in that branch are
	/// weighted by caution in both sum and weight. Ranks that do return 2 book p2's rank value
	/// minus p's value, reduced by revealPenalty when p is known.
	/// </summary>
	public virtual double trappedProfit(AIPiece p, AIPiece p2, double caution) {
		int rank1 = p.getRank();
		// An unresolved rank (-1) returns 0 without looking at p2.
		if (rank1 == - 1) {
			return 0;
		}
		double totalProfit = 0, totalProb = 0;
		for (int rank2 = 0; rank2 <= 11; rank2 ++) {
			if (rank2 == 11 || Move.winner(rank1, rank2) != 2) {
				double profit = this.profit(rank1, rank2, p.isKnown(), p2.isKnown(), true);
				if (profit < 0) {
					totalProfit += caution*p2.getProb(rank2)*(profit);
					totalProb += caution*p2.getProb(rank2);
				} else {
					totalProfit += p2.getProb(rank2)*(profit);
					totalProb += p2.getProb(rank2);
				}
			} else {
				double val = getValue(rank1, true);
				if (p.isKnown()) {
					val -= revealPenalty*val;
				}
				totalProfit += p2.getProb(rank2)*(getValue(rank2, false) - val);
				totalProb += p2.getProb(rank2);
			}
		}
		// If p2 gives zero probability to every rank, totalProb is 0 and this double division
		// yields NaN rather than throwing.
		return totalProfit/totalProb;
	}

	/// <summary>
	/// Known means a knowledge value above 0.9; a known attacker loses the full revealPenalty share
	/// of its value and a known defender half of it. Example with penalty 0.2, unknown attacker 0.5
	/// and unknown defender 0.4: an attacker win gives 0.4 - 0.5*0.2 = 0.3, and a tie gives 0.4 -
	/// 0.5 = -0.1.
	/// </summary>
	public virtual double profit(int attackerRank, int defenderRank, double attackerKnown, double defenderKnown, double attackerValue, double defenderValue) {
		double attackerV = attackerValue*(attackerKnown > 0.9?(1 - revealPenalty):1);
		double defenderV = defenderValue*(defenderKnown > 0.9?(1 - revealPenalty/2):1);
		if (Move.winner(attackerRank, defenderRank) == StrategoColor.NEITHER) {
			return defenderV - attackerV;
		}
		// RED from Move.winner is read here as the attacker, the first argument, winning.
		if (Move.winner(attackerRank, defenderRank) == StrategoColor.RED) {
			if (attackerKnown > 0.9) {
				return defenderV;
			} else {
				return defenderV - attackerV*revealPenalty;
			}
		}
		// Defender wins. With the example numbers and an unknown defender, the result is 0.4*0.2 -
		// 0.5 = -0.42.
		if (defenderKnown > 0.9) {
			return -attackerV; //defender known, is lost
		} else {
			return defenderV*revealPenalty - attackerV; //defender unknown, is safe
		}
	}

	/// <summary>
	/// A friendly attacker takes its value from row 0 and the defender's from row 1, and an enemy
	/// attacker the reverse; the booleans become 1 or 0 so the 0.9 knowledge test is exact.
	/// </summary>
	public virtual double profit(int r1, int r2, bool known1, bool known2, bool attackerIsFriend) {
		return profit(
				r1, r2, known1? 1:0, known2? 1:0,
				attackerIsFriend? values[0][r1]:values[1][r1],
						attackerIsFriend? values[1][r2]:values[0][r2]);
	}

	/// <summary>
	/// Turns an absolute colour into the friend flag: this instance's colour means a friendly
	/// attacker.
	/// </summary>
	public virtual double profit(int r1, int r2, bool known1, bool known2, int attackerColor) {
		if (attackerColor == color) {
			return profit(r1, r2, known1, known2, true);
		} else {
			return profit(r1, r2, known1, known2, false);
		}
	}

	/// <summary>
	/// Expected profit over both pieces' rank distributions, with losses weighted by caution as in
	/// trappedProfit.
	/// </summary>
	public virtual double profit(AIPiece p, AIPiece p2, double caution) {
		//check whether the attacker is friend or foe
		bool attackerIsFriend = false;
		if (p.getColor() == color) {
			attackerIsFriend = true;
		}
		double totalProfit = 0, totalProb = 0;
		for (int rank1 = 0; rank1 <= 11; rank1 ++) {
			// A piece with a fixed rank contributes only that rank at probability 1; an unresolved
			// piece (-1) contributes every rank above 0.001.
			if (((p.getRank() == -1) && (p.getProb(rank1) > 0.001)) || (p.getRank() == rank1)) {
				double prob1 = p.getProb(rank1);
				if (p.getRank() == rank1) {
					prob1 = 1;
				}
				for (int rank2 = 0; rank2 <= 11; rank2 ++) {
					// p2 includes every rank above 0.005 plus its fixed rank, which is forced to
					// probability 1 even if other ranks also pass.
					if (p2.getProb(rank2) > 0.005 || p2.getRank() == rank2) {
						double prob2 = p2.getProb(rank2);
						if (p2.getRank() == rank2) {
							prob2 = 1;
						}
						double profit = 0;
						// Attacker ranks 0 and 11 keep profit 0 but still add their weight,
						// pulling the average toward 0.
						if ((rank1 != 11) && (rank1 != 0)) {
							profit = this.profit(rank1, rank2, p.isKnown(), p2.isKnown(), attackerIsFriend);
						}
						if (profit < 0) {
							totalProfit += caution*prob1*prob2*profit;
							totalProb += caution*prob1*prob2;
						} else {
							totalProfit += prob1*prob2*profit;
							totalProb += prob1*prob2;
						}
					}
				}
			}
		}
		// A near-empty weight returns 0 instead of dividing by a tiny total.
		if (totalProb < 0.01) {
			return 0;
		}
		return totalProfit/totalProb;
	}

	/// <summary>
	/// mypieces here holds the other colour's counts. Scanning from MARSHAL down to SPY, the rank
	/// is not invincible if any live opposing rank beats it (winner BLUE, the second argument) or
	/// ties with it while this rank's value exceeds that rank's value minus 0.02.
	/// </summary>
	public virtual bool isInvincible(int rank, int color) {
		int oppColor = (color == StrategoColor.RED)? StrategoColor.BLUE:StrategoColor.RED;
		int[] mypieces = graveyard.getNrPieces(oppColor);
		if (rank == 11)
			return false;
		// foreach piece left that is higher, do:
		for (int i = StrategoPiece.MARSHAL; i >= StrategoPiece.SPY; i --) {
			if (mypieces[i] > 0) {
				if (Move.winner(rank, i) == StrategoColor.BLUE) {
					return false;
				}
				if ((Move.winner(rank, i) == StrategoColor.NEITHER) && (getValue(rank, color) > getValue(i, oppColor) - 0.02)) {
					return false;
				}
			}
		}
		// if we can't return false then true is returned.
		return true;
	}
	/// <summary>
	/// Reads the cached unbeatable table, so its answer reflects counts from the last recalc.
	/// </summary>
	public virtual bool hasUnknownUnbeatable(int color) {
		for (int i = StrategoPiece.SERGEANT; i <= StrategoPiece.MARSHAL; i ++) {
			if ((board.getUnknown(i, color) > 0) && isUnbeatable(i, color)) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Counts live opposing pieces that beat this rank: none means unbeatable, two or more means
	/// not, and exactly one means unbeatable only when board.getUnknown reports that piece's rank
	/// as no longer unknown. highestHigher is taken from the first beater found scanning downward,
	/// which is the only one when the count is 1.
	/// </summary>
	public virtual bool calcIsUnbeatable(int rank, int color) {
		int oppColor = (color == StrategoColor.RED)? StrategoColor.BLUE:StrategoColor.RED;
		int[] mypieces = graveyard.getNrPieces(oppColor);
		int higherCount = 0, highestHigher = 0;
		for (int i = StrategoPiece.MARSHAL; i >= StrategoPiece.SPY; i --) {
			if ((mypieces[i] > 0) && (Move.winner(i, rank) == StrategoColor.RED)) {
				if (higherCount == 0)
					highestHigher = i;
				higherCount += mypieces[i];
			}
		}
		if (higherCount == 0) {
			return true;
		}
		if (higherCount > 1)
			return false;
		if (board.getUnknown(highestHigher, oppColor) == 0)
			return true;
		// higherCount == 1
		return false;
	}

	/// <summary>
	/// Negative ranks are never unbeatable; other ranks read the table, with rows chosen as in
	/// getValue.
	/// </summary>
	public virtual bool isUnbeatable(int rank, int c) {
		if (rank < 0) {
			return false;
		}
		if (c == color) {
			return unbeatable[0][rank];
		} else {
			return unbeatable[1][rank];
		}
	}

	/// <summary>
	/// Replaces both tables as a whole and may also lower revealPenalty through
	/// determinePieceValues; unbeatable entries cover all 12 ranks, 0 and 11 included.
	/// </summary>
	protected internal virtual void recalc(int[] mypieces, int[] opppieces) {
		values = determinePieceValues(mypieces, opppieces);
		unbeatable = RectangularArrays.ReturnRectangularBoolArray(2, 12);

		for (int i = 0; i < 12; i ++) {
			unbeatable[0][i] = calcIsUnbeatable(i, color);
			unbeatable[1][i] = calcIsUnbeatable(i, oppColor);
		}
	}

	public virtual double RevealPenalty {
		get {
			return revealPenalty;
		}
	}

	/// <summary>
	/// Row 0 comes from mypieces and row 1 from opppieces; ranks absent from a side stay 0 except
	/// the flag entry, which is always set. nr counts only ranks 2–10 and later feeds both the 1/n
	/// offset and the reveal-penalty lowering.
	/// </summary>
	public virtual double[][] determinePieceValues(int[] mypieces, int[] opppieces) {
		double[] sum = new double[]{0, 0};
		int[] nr = new int[] {0, 0};
		double[][] v = RectangularArrays.ReturnRectangularDoubleArray(2, 12);
		double val = factors.PV_INITIAL_VALUE;
		double max = 0;
		bool[] two = new bool[2];
		// val steps up only once both sides have had a present rank; a side's flag stays set only
		// while it holds the current rank. Example: if only this side has ranks 2 and 3 and the
		// opponent first appears at 4, ranks 2 and 3 share PV_INITIAL_VALUE and rank 4 is one
		// multiplier higher.
		for (int i = 2; i <= 10; i ++) {
			nr[0] += mypieces[i];
			nr[1] += opppieces[i];
			if ((mypieces[i] > 0) || (opppieces[i] > 0)) {
				if (mypieces[i] > 0) {
					two[0] = true;
				}
				if (opppieces[i] > 0) {
					two[1] = true;
				}
				if (two[0] && two[1]) {
					val *= factors.PV_RANK_MULTIPLIER;
					if (mypieces[i] == 0) {
						two[0] = false;
					}
					if (opppieces[i] == 0) {
						two[1] = false;
					}
				}
				double[] scale = new double[]{1, 1};
				// Totals cover lower ranks only, so rank i's scale reflects who led after rank
				// i-1; the 0.1 margin ignores near-equal totals.
				if (sum[0] < sum[1] - 0.1) {
					scale[0] = factors.PV_DISADVANTAGE_SCALE_FACTOR; //when we're losing overall, we want to keep our high pieces
				}
				if (sum[1] < sum[0] - 0.1) {
					scale[1] = factors.PV_DISADVANTAGE_SCALE_FACTOR;
				}
				if (i == 10) {
					if (opppieces[StrategoPiece.SPY] > 0) {
						scale[0] *= factors.PV_MARSHAL_SPY_PENALTY; //endangering our marshal is bad if opp has a spy
					}
					if (mypieces[StrategoPiece.SPY] > 0) {
						scale[1] *= factors.PV_MARSHAL_SPY_PENALTY;
					}
				}
				// A side without rank i gets 0, but val has still advanced, so its next present
				// rank continues from the raised level.
				v[0][i] = (mypieces[i] > 0)?(val*scale[0]):0;
				v[1][i] = (opppieces[i] > 0)?(val*scale[1]):0;
				max = Math.Max(max, Math.Max(v[0][i], v[1][i]));
				sum[0] += v[0][i]*mypieces[i];
				sum[1] += v[1][i]*opppieces[i];
			}
		}
		// Spy values are set after the loop, so they never affect max and are normalised against
		// it afterwards.
		if (mypieces[StrategoPiece.SPY] > 0) {
			v[0][StrategoPiece.SPY] = v[1][10]*factors.PV_SPY_MARSHAL_MULTIPLIER; //spy value is based on marshal value
		}
		if (opppieces[StrategoPiece.SPY] > 0) {
			v[1][StrategoPiece.SPY] = v[0][10]*factors.PV_SPY_MARSHAL_MULTIPLIER;
		}
		if (mypieces[StrategoPiece.BOMB] > 0) {
			v[0][StrategoPiece.BOMB] = factors.PV_BOMB_VALUE;
		}
		if (opppieces[StrategoPiece.BOMB] > 0) {
			v[1][StrategoPiece.BOMB] = factors.PV_BOMB_VALUE;
		}
		// Example with PV_MIN_SCOUTS_BOOSTER = 2: one scout left multiplies the value by 2+2-1 =
		// 3, two left by 2; zero or more than the booster leave it unchanged.
		if ((mypieces[StrategoPiece.SCOUT] <= factors.PV_MIN_SCOUTS_BOOSTER) && (mypieces[StrategoPiece.SCOUT] > 0)) {
			v[0][StrategoPiece.SCOUT] *= 2 + factors.PV_MIN_SCOUTS_BOOSTER - mypieces[StrategoPiece.SCOUT]; //if I'm low on scouts, they've become more important
		}
		if ((opppieces[StrategoPiece.SCOUT] <= factors.PV_MIN_SCOUTS_BOOSTER) && (opppieces[StrategoPiece.SCOUT] > 0)) {
			v[1][StrategoPiece.SCOUT] *= 2 + factors.PV_MIN_SCOUTS_BOOSTER - opppieces[StrategoPiece.SCOUT];
		}
		if ((mypieces[StrategoPiece.MINER] <= factors.PV_MIN_MINERS_BOOSTER) && (mypieces[StrategoPiece.MINER] > 0)) {
			v[0][StrategoPiece.MINER] *= 2 + factors.PV_MIN_MINERS_BOOSTER - mypieces[StrategoPiece.MINER]; //if I'm low on miners, they've become more important
		}
		if ((opppieces[StrategoPiece.MINER] <= factors.PV_MIN_MINERS_BOOSTER) && (opppieces[StrategoPiece.MINER] > 0)) {
			v[1][StrategoPiece.MINER] *= 2 + factors.PV_MIN_MINERS_BOOSTER - opppieces[StrategoPiece.MINER];
		}

		double[] const_sum = new double[2];
		for (int i = 0; i < 2; i ++) {
			const_sum[i] = (nr[i] > 0)?(1/(double) nr[i]):0;    // constants for even distribution of pieces, e.g. if there are two 8's they should have different values.
		}

		for (int i = 0; i < 2; i ++) {
			for (int j = 0; j < 12; j ++) {
				// If neither side has a rank 2–10 piece, max stays 0 and this division turns
				// entries into NaN or infinity.
				v[i][j] /= max;
				if (v[i][j] > 0) {
					v[i][j] += const_sum[i];
				}

			}
		}
		// The flag entry overrides whatever normalisation produced; in the losing branch the
		// opponent value is divided by gamestate, so a gamestate of 0 gives infinity.
		double gamestate = graveyard.getGameState(color);
		if (gamestate < factors.PV_FLAG_VALUES_LOSING[0]) {
			v[0][0] = factors.PV_FLAG_VALUES_LOSING[1];
			v[1][0] = factors.PV_FLAG_VALUES_LOSING[2]*(1/gamestate);     //at least blue doesn't know i'm behind, so these settings should be different
		} else if (gamestate > factors.PV_FLAG_VALUES_WINNING[0]) {
			v[0][0] = factors.PV_FLAG_VALUES_WINNING[1]*gamestate;
			v[1][0] = factors.PV_FLAG_VALUES_WINNING[2];
		} else {
			v[0][0] = factors.PV_FLAG_VALUES_TIE[0];
			v[1][0] = factors.PV_FLAG_VALUES_TIE[0];
		}

		// Below REVEAL_PENALTY_LOWERING the penalty scales linearly with the smaller side's rank
		// 2–10 count: a threshold of 10 and 4 pieces gives 0.4 of the initial penalty.
		int optPieces = Math.Min(nr[0], nr[1]);
		if (optPieces < factors.REVEAL_PENALTY_LOWERING) {
			revealPenalty = factors.INITIAL_REVEAL_PENALTY*optPieces/factors.REVEAL_PENALTY_LOWERING;
		}

		return v;
	}
}
