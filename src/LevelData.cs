/*
 * Holds one level's setup: board size, number range, move limit, goals, star score thresholds,
 * optional starting cells, special items and per-move fixed connections, plus its map, episode and
 * level placement. The full constructor stores the given collections without copying them and
 * takes maxScore from the last star threshold. GetStarCount and IsFallingMode read those stored
 * lists to rate a score and to spot apple-collecting levels.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelData
{
	public class LevelGoal : System.ICloneable
	{
		public enum eType
		{
			CountTo,
			CollectNumber0,
			CollectNumber1,
			CollectNumber2,
			CollectNumber3,
			CollectNumber4,
			CollectNumber5,
			CollectNumber6,
			CollectNumber7,
			CollectNumber8,
			CollectNumber9,
			CollectApple,
			CollectBlaster,
			DestroyWalls,
			Loop
		}
		
		public LevelGoal(eType type, int target)
		{
			this.type = type;
			this.target = target;
		}
		
		/// <summary>
		/// Copies only type and target, so the clone's value starts at zero.
		/// </summary>
		public object Clone()
		{
			return new LevelGoal(this.type, this.target);
		}
		
		public eType type;
		public int target;
		public int value;
	}
	
	public class LevelSpecialItem
	{
		public LevelSpecialItem(Number.eSpecial s, int startCnt, int laterCnt)
		{
			special = s;
			countAtStart = startCnt;
			countLater = laterCnt;
		}
		
		public Number.eSpecial special;
		public int countAtStart;
		public int countLater;
	}
	
	public class StartTableData : System.ICloneable
	{
		public StartTableData(int val, Number.eSpecial spec, int val0 = 0)
		{ 
			value = val;
			special = spec;
			specVal0 = val0;
		}
		
		public object Clone()
		{
			return new StartTableData(this.value, this.special, this.specVal0);
		}

		public int value;
		public Number.eSpecial special;
		public int specVal0;        //value param 0 for special
	}

	public enum eModeType
	{
		general,
		test,
		challenge
	}

	public	string						name;
	public	Vector2						tableSize;
	public	int							minNumber;
	public	int							maxNumber;
	public  List<LevelGoal>				goals;
	public	int							moves;
	public	List<int>					starScoreLimits;
	public Dictionary<CellIndex, StartTableData> startTableSettings;
	public List<LevelSpecialItem> specialItems;
	/// <summary>
	/// The parameterless constructor keeps this empty dictionary; the full constructor replaces it
	/// with fixConn, which defaults to null.
	/// </summary>
	public Dictionary<int, List<CellIndex>> fixConnectionsPerMove = new Dictionary<int, List<CellIndex>>();

    public bool isLockedLevelData = false;
    public int levelMapId = 0;
    public int episodeId = 0;
    public int levelIdx = 0;

	public eModeType mode;
	public int maxScore;
	
	public LevelData()
	{
	}
	
	public LevelData(string name, Vector2 ts, int minN, int maxN, int maxMoves, List<LevelGoal> goals, List<int> starScores,
	                 Dictionary<CellIndex, StartTableData> startTableSettings = null, List<LevelSpecialItem> specialItems = null, 
	                 Dictionary<int, List<CellIndex>> fixConn = null)
	{
		this.name = name;
		tableSize = ts;
		minNumber = minN;
		maxNumber = maxN;
		this.goals = goals;
		moves = maxMoves;
		starScoreLimits = starScores;
		this.specialItems = specialItems;
		this.startTableSettings = startTableSettings;
		this.fixConnectionsPerMove = fixConn;
		
		// Treats the final threshold as the top score; an empty list throws here.
		maxScore = starScoreLimits[starScoreLimits.Count - 1];

        isLockedLevelData = false;
	}

	/// <summary>
	/// Counts thresholds in list order and stops at the first one the score is below: with limits
	/// 100, 200, 300, a score of 250 gives 2 and 300 gives 3.
	/// </summary>
	public int GetStarCount(int score)
	{
		int starCont = 0;
		
		foreach (int lim in starScoreLimits)
		{
			if(score < lim)
				return starCont;
		
			starCont ++;
		}
		
		return starCont;
	}

	/// <summary>
	/// Returns true once any goal is CollectApple; an empty goal list gives false.
	/// </summary>
	public bool IsFallingMode()
	{
		foreach (LevelGoal goal in goals)
		{
			if (goal.type == LevelData.LevelGoal.eType.CollectApple)
				return true;
		}

		return false;
	}
}
