/*
 * Counts failures per level in PlayerPrefs under "LevelFailedCount_" plus the index, so level 3
 * uses "LevelFailedCount_3"; each count starts from 0.
 */
using UnityEngine;

public class AnalyticsData {
	
	
	public AnalyticsData () {
		
	}
	
	
	
	public  static int GetLevelFailedCount(int levelIdx){
		return PlayerPrefs.GetInt("LevelFailedCount_" + levelIdx,0);
	}
	
	public static void IncreaseLevelFailedCount(int levelIdx){
		PlayerPrefs.SetInt("LevelFailedCount_" + levelIdx,GetLevelFailedCount(levelIdx) + 1);
	}
	
	
}
