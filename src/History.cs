/*
 * Records moves in order; each move keeps a target, that target's value, a score, and saved cells
 * with their value and special kind.
 */
using UnityEngine;
using System.Collections.Generic;

public class History {
	
	public class Move {
		
		public class SavedNumber {
			public CellIndex cell;
			public int value;
			public Number.eSpecial special;
		}
		
		
		public int actTarget;
		public int actTargetValue;
		public int score;
		public List<Move.SavedNumber> savedTable = new List<Move.SavedNumber>();

	}
	
	public List<History.Move> moves = new List<History.Move>();
	
}
