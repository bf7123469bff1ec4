using System;
using System.Collections.Generic;

/// <summary>
/// This class represents all magical constants for the AI.
/// The idea behind this class is to have global access to all
/// constants that are used in the AI, for optimization purposes.
/// </summary>

public sealed class Factors {

    public static readonly Factors CLASSIC_10;
    public static readonly Factors CLASSIC_20;
    public static readonly Factors CLASSIC_40;
	// ADD Factors that belong to new game types here together with
	// a const that keeps the number of pieces at the start of the game.
	// The Factors are automatically added to the list of values.

	private static readonly IList<Factors> valueList = new List<Factors>();

	/// <summary>
	/// Order of creation sets the ordinals: CLASSIC_10 is 0, CLASSIC_20 is 1, CLASSIC_40 is 2.
	/// </summary>
	static Factors() {
        CLASSIC_10 = new Factors("CLASSIC_10", InnerEnum.CLASSIC_10, 10);
        CLASSIC_20 = new Factors("CLASSIC_20", InnerEnum.CLASSIC_20, 20);
        CLASSIC_40 = new Factors("CLASSIC_40", InnerEnum.CLASSIC_40, 40);
		// ADD Here the values should be the same as above
		valueList.Add(CLASSIC_10);
		valueList.Add(CLASSIC_20);
		valueList.Add(CLASSIC_40);
	}

	public readonly double BLUFF;
	public readonly double INITIAL_REVEAL_PENALTY;
	public readonly double SCOUT_REVEAL_PENALTY_MULTIPLIER;
	public readonly int REVEAL_PENALTY_LOWERING;
	public readonly double GUESSER_HIGHEST_UNKNOWN_NORMAL;
	public readonly double GUESSER_HIGHEST_UNKNOWN_UNMOVED;
	public readonly double GUESSER_NOT_MOVING_BOMB_FREEDOM;
	public readonly double GUESSER_NOT_MOVING_BOMB_MULTIPLIER;
	public readonly double GUESSER_NOT_MOVING_FLAG_FREEDOM;
	public readonly double GUESSER_NOT_MOVING_FLAG_MULTIPLIER;
	public readonly double GUESSER_CAPTURE_NOT_DONE_MAX;
	public readonly double GUESSER_CAPTURE_NOT_DONE_MIN;
	public readonly double GUESSER_CAPTURE_NOT_DONE_MIN_MULTIPLIER;
	public readonly double GUESSER_PROFIT_PROB_MAX;
	public readonly double GUESSER_PROFIT_PROB_DIVIDER;
	public readonly double GUESSER_PROFIT_PROB_MIN;
	public readonly double GUESSER_PROFIT_PROB_MULTIPLIER;
	public readonly double PV_MARSHAL_SPY_PENALTY;
	public readonly double PV_RANK_MULTIPLIER;
	public readonly double PV_DISADVANTAGE_SCALE_FACTOR;
	public readonly double PV_INITIAL_VALUE;
	public readonly double PV_SPY_MARSHAL_MULTIPLIER;
	public readonly double PV_BOMB_VALUE;
	public readonly int PV_MIN_SCOUTS_BOOSTER;
	public readonly int PV_MIN_MINERS_BOOSTER;
	public readonly double[] PV_FLAG_VALUES_LOSING;
	public readonly double[] PV_FLAG_VALUES_WINNING;
	public readonly double[] PV_FLAG_VALUES_TIE;

    internal Factors(string name, InnerEnum innerEnum, int pieces) {
        // Only 10 and 20 have their own values; any other count, 40 included, uses the default
        // set.
        switch (pieces) {
            case 10:
                BLUFF = 1.33;
                INITIAL_REVEAL_PENALTY = 0.22;
                REVEAL_PENALTY_LOWERING = 6;
                SCOUT_REVEAL_PENALTY_MULTIPLIER = 2.0;
                GUESSER_HIGHEST_UNKNOWN_NORMAL = 1.2;
                GUESSER_HIGHEST_UNKNOWN_UNMOVED = 2.2;
                GUESSER_NOT_MOVING_BOMB_FREEDOM = 3.0;
                GUESSER_NOT_MOVING_BOMB_MULTIPLIER = 0.03;
                GUESSER_NOT_MOVING_FLAG_FREEDOM = 2.0;
                GUESSER_NOT_MOVING_FLAG_MULTIPLIER = 0.02;
                GUESSER_CAPTURE_NOT_DONE_MAX = 0.2;
                GUESSER_CAPTURE_NOT_DONE_MIN = 0.06;
                GUESSER_CAPTURE_NOT_DONE_MIN_MULTIPLIER = 0.06;
                GUESSER_PROFIT_PROB_MAX = 0.5;
                GUESSER_PROFIT_PROB_DIVIDER = 2.0;
                GUESSER_PROFIT_PROB_MIN = 0.05;
                GUESSER_PROFIT_PROB_MULTIPLIER = 6.0;
                PV_MARSHAL_SPY_PENALTY = 0.8;
                PV_RANK_MULTIPLIER = 1.6;
                PV_DISADVANTAGE_SCALE_FACTOR = 1.35;
                PV_INITIAL_VALUE = 0.1;
                PV_SPY_MARSHAL_MULTIPLIER = 0.5;
                PV_BOMB_VALUE = 0.5;
                PV_MIN_SCOUTS_BOOSTER = 1;
                PV_MIN_MINERS_BOOSTER = 1;
                // The flag value arrays have three entries for losing and winning but two for a
                // tie.
                PV_FLAG_VALUES_LOSING = new double[] { 0.8, 1.8, 3.5 };
                PV_FLAG_VALUES_WINNING = new double[] { 1.35, 2.3, 3.5 };
                PV_FLAG_VALUES_TIE = new double[] { 2.0, 2.7 };
                break;
            case 20:
                BLUFF = 1.20;
                INITIAL_REVEAL_PENALTY = 0.25;
                REVEAL_PENALTY_LOWERING = 8;
                SCOUT_REVEAL_PENALTY_MULTIPLIER = 10.0;
                GUESSER_HIGHEST_UNKNOWN_NORMAL = 1.15;
                GUESSER_HIGHEST_UNKNOWN_UNMOVED = 3.0;
                GUESSER_NOT_MOVING_BOMB_FREEDOM = 3.0;
                GUESSER_NOT_MOVING_BOMB_MULTIPLIER = 0.02;
                GUESSER_NOT_MOVING_FLAG_FREEDOM = 2.0;
                GUESSER_NOT_MOVING_FLAG_MULTIPLIER = 0.01;
                GUESSER_CAPTURE_NOT_DONE_MAX = 0.25;
                GUESSER_CAPTURE_NOT_DONE_MIN = 0.08;
                GUESSER_CAPTURE_NOT_DONE_MIN_MULTIPLIER = 0.08;
                GUESSER_PROFIT_PROB_MAX = 0.6;
                GUESSER_PROFIT_PROB_DIVIDER = 3.0;
                GUESSER_PROFIT_PROB_MIN = 0.05;
                GUESSER_PROFIT_PROB_MULTIPLIER = 6.0;
                PV_MARSHAL_SPY_PENALTY = 0.8;
                PV_RANK_MULTIPLIER = 1.55;
                PV_DISADVANTAGE_SCALE_FACTOR = 1.15;
                PV_INITIAL_VALUE = 0.08;
                PV_SPY_MARSHAL_MULTIPLIER = 0.5;
                PV_BOMB_VALUE = 0.5;
                PV_MIN_SCOUTS_BOOSTER = 1;
                PV_MIN_MINERS_BOOSTER = 1;
                PV_FLAG_VALUES_LOSING = new double[] { 0.75, 1.5, 3.0 };
                PV_FLAG_VALUES_WINNING = new double[] { 1.35, 2.3, 3.0 };
                PV_FLAG_VALUES_TIE = new double[] { 2.0, 3.0 };
                break;
            // this is also the constant to use for new game types.
            default:
                BLUFF = 1.25;
                INITIAL_REVEAL_PENALTY = 0.33;
                REVEAL_PENALTY_LOWERING = 10;
                // Larger boards punish revealing a scout much harder: 100 here against 10 for 20
                // pieces and 2 for 10 pieces.
                SCOUT_REVEAL_PENALTY_MULTIPLIER = 100.0;
                GUESSER_HIGHEST_UNKNOWN_NORMAL = 1.05;
                GUESSER_HIGHEST_UNKNOWN_UNMOVED = 4.0;
                GUESSER_NOT_MOVING_BOMB_FREEDOM = 3.0;
                GUESSER_NOT_MOVING_BOMB_MULTIPLIER = 0.01;
                GUESSER_NOT_MOVING_FLAG_FREEDOM = 5.0;
                GUESSER_NOT_MOVING_FLAG_MULTIPLIER = 0.0;
                GUESSER_CAPTURE_NOT_DONE_MAX = 0.3;
                GUESSER_CAPTURE_NOT_DONE_MIN = 0.05;
                GUESSER_CAPTURE_NOT_DONE_MIN_MULTIPLIER = 0.1;
                GUESSER_PROFIT_PROB_MAX = 0.7;
                GUESSER_PROFIT_PROB_DIVIDER = 3.0;
                GUESSER_PROFIT_PROB_MIN = 0.02;
                GUESSER_PROFIT_PROB_MULTIPLIER = 8.0;
                PV_MARSHAL_SPY_PENALTY = 0.9;
                PV_RANK_MULTIPLIER = 1.45;
                PV_DISADVANTAGE_SCALE_FACTOR = 1.15;
                PV_INITIAL_VALUE = 0.05;
                PV_SPY_MARSHAL_MULTIPLIER = 0.4;
                PV_BOMB_VALUE = 0.5;
                PV_MIN_SCOUTS_BOOSTER = 2;
                PV_MIN_MINERS_BOOSTER = 2;
                PV_FLAG_VALUES_LOSING = new double[] { 0.6, 1.5, 3.0 };
                PV_FLAG_VALUES_WINNING = new double[] { 1.2, 3.0, 3.3 };
                PV_FLAG_VALUES_TIE = new double[] { 2.0, 2.7 };
                break;
        }
		nameValue = name;
		// The ordinal comes from a static counter, so it depends on the order in which instances
		// are made.
		ordinalValue = nextOrdinal++;
		innerEnumValue = innerEnum;
	}

    public static IList<Factors> values() {
		return valueList;
	}

	public enum InnerEnum {
		CLASSIC_10,
		CLASSIC_20,
		CLASSIC_40
	}

	private readonly InnerEnum innerEnumValue;
	private readonly string nameValue;
	private readonly int ordinalValue;
	private static int nextOrdinal = 0;
	/// <summary>
	/// Get the Factors values for the amount of pieces left on board.
	/// </summary>
	/// <param name="graveyard"> the <c>Graveyard</c> on the current
	/// <c>StrategoBoard</c> </param>
	/// <returns> the Factors class to USE THIS INSTANCE, NOT ASSIGN IT TO A VARIABLE. </returns>
	public static Factors getFactorsForPiecesLeftOnBoard(Graveyard graveyard) {
		// Averages both colors, as the thresholds are per player; 30 or more picks CLASSIC_40, 15 to
		// 29 picks CLASSIC_20, fewer picks CLASSIC_10.
		int pieces = (graveyard.GetPiecesLeftOnBoard(StrategoPiece.BLUE) + graveyard.GetPiecesLeftOnBoard(StrategoPiece.RED)) / 2;
		if(pieces >= 30) {
			return CLASSIC_40;
		}
		if(pieces >= 15) {
			return CLASSIC_20;
		}
		return CLASSIC_10;
	}

	/// <summary>
	/// Get the Factors for a particular type. This function uses
	/// the <c>type.Name</c> for an unambiguous mapping.
	/// </summary>
	/// <param name="type"> the game type </param>
	/// <returns> the Factors class to USE THIS INSTANCE, NOT ASSIGN IT TO A VARIABLE. </returns>
	public static Factors getFactorsForType(StrategoGameType type) {
		// Only the names "40", "20" and "10" are mapped; any other game type gives null.
		switch(type.Name) {
		case "40":
			return CLASSIC_40;
		case "20":
			return CLASSIC_20;
		case "10":
			return CLASSIC_10;
		default:
			return null;
		}
	}

	public InnerEnum InnerEnumValue() {
		return innerEnumValue;
	}

	public int ordinal() {
		return ordinalValue;
	}

	public override string ToString() {
		return nameValue;
	}

	public static Factors valueOf(string name) {
		foreach(Factors enumInstance in Factors.values()) {
			if(enumInstance.nameValue == name) {
				return enumInstance;
			}
		}
		// Unknown names throw rather than returning null.
		throw new System.ArgumentException(name);
	}
}
