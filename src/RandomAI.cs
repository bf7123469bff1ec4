/*
 * Baseline AI that plays random legal moves, accepts draws about half the time, and builds its
 * setup by randomly permuting a fixed piece string for its colour.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

	public class RandomAI:StrategoAI {

		private int color;

		public RandomAI(int color, StrategoBoard board):base(color, board) {
			this.color = color;
		}

		/// <summary>
		/// The one-argument form uses colour code 2.
		/// </summary>
		public RandomAI(StrategoBoard board):this(2, board) {
		}


		public virtual string PublicName {
			get {
				return "RandomBot";
			}
		}

		public override bool acceptDraw() {
			if (UnityEngine.Random.Range(0f, 1f) > 0.5) {
				return true;
			} else {
				return false;
			}
		}

		public virtual string shuffle(string s) {
			char[] newString = new char[s.Length];
			for (int i = 0; i < s.Length; i ++) {
				// Range's int end is exclusive, so randomNr names one of the free slots left.
				int randomNr = UnityEngine.Random.Range(0, s.Length - i);
				// Walks all slots and decrements randomNr at each empty one; the slot where it
				// reaches 0 gets s[i], and later empty slots see negative values, so nothing else
				// is written.
				for (int j = 0; j < s.Length; j ++) {
					if (newString[j] == 0) {
						if ((randomNr --) == 0) {
							newString[j] = s[i];
						}
					}
				}
			}
			String plaatjes = "";
				for(int i = 0; i < newString.Length; i ++){
					plaatjes += newString[i];
				}
			return plaatjes;
		}

		public override string Setup {
			get {

				if (color == StrategoColor.BLUE) {
					return this.shuffle("QQNYNQPNQPRTSNSVURNRPVUUPWONRSPTXQPTSPTP");
				} else
					return this.shuffle("BBBBBBCDDDDDDDDEEEEEFFFFGGGGHHHHIIIJJKLM");
			}
		}

		public override Move Move {
			get {
				List<Move> moves = base.mainBoard.getPossibleMoves(color);
				// Throws when there are no possible moves.
				int nr = UnityEngine.Random.Range(0, moves.Count);
				Move move = moves[nr];
				return move;
			}
		}


		public override void piecesMoved(Move m) {
		}


		public override void newSetup(StrategoBoard newSetup) {
		}
	}
