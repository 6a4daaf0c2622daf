/*
 * Holds a level outcome: level data, next level, stars, score and completion flags.
 */
using UnityEngine;

public class Result
{
	public LevelData LevelData;
	public LevelData NextLevelData;
	public int StarCount;
	
	public int Score;
	public bool IsCompleted;
	public bool IsJustCompleted;
}
