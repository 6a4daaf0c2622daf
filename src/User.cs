/*
 * Keeps the player's progress and settings as static state and persists it. Save flattens the
 * progress fields into a Hashtable of short keys, which is JSON-encoded with MiniJSON,
 * RC4-encrypted and stored under the "PlayerData" PlayerPrefs key; Load reverses these steps. The
 * static constructor runs LoadData on first use. SaveData also reconciles with cloud data from
 * PluginManager.core through Merge, which keeps the better of the local and remote progress. Lives
 * recharge against rechargeEndTime, which is stored separately as ticks and advanced by
 * RecalculateLives. Smaller flags and timestamps are read and written directly to PlayerPrefs by
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class User
{
	public static int LastUnlockedLevel;
	public static int Lives;
	public static int PowerUp_ShuffleCount;   
	public static int PowerUp_HammerCount;
	public static int PowerUp_JokerCount;
	
	/// <summary>
	/// Maps a level index to its best star count. IsLevelCompleted treats the mere presence of a
	/// key as completion.
	/// </summary>
	public static Dictionary<int, int> LevelStars = new Dictionary<int, int>();
	/// <summary>
	/// Maps a level index to its best score. CompleteLevel and Merge replace an entry only with a
	/// higher value.
	/// </summary>
	public static Dictionary<int, int> LevelScores = new Dictionary<int, int>();
	
	public static bool HasIAP_RemoveLives = false;
	public static bool HasIAP_NoAds = false;
	
	public static bool IsSoundEnabled = true;
	private static bool isIPodMusicPlaying = false;
	public static bool IsNotificationEnabled = true;
	public static bool IsActualNumberShow = true;
	
	public static int PlayWithoutWin = 0;
	public static int ChallengePlayCount = 0;
	
	public static int SessionPlayCount = 0;
	
	/// <summary>
	/// The moment the next life is due. It is stored outside the encrypted blob, as ticks under
	/// "RET", and GetRechargeCountdown measures against it.
	/// </summary>
	private static DateTime rechargeEndTime = new DateTime();
	
	public static bool IsIPodMusicPlaying
	{
		get{
			return isIPodMusicPlaying;
		}
		set {
			isIPodMusicPlaying = value;
		}
	}
	
	/// <summary>
	/// Runs before any User member is first used, so state is loaded, or reset when nothing is
	/// stored, before callers read it.
	/// </summary>
	static User()
    {
        LoadData();
    }

	/// <summary>
	/// Restores the starter values from GameDatas, clears level progress and sets the recharge
	/// deadline to now. It then writes everything through SaveData, which may also upload to the
	/// cloud.
	/// </summary>
	public static void Reset()
	{
		User.Lives = GameDatas.USER_STARTER_LIVES;	
		User.LastUnlockedLevel = 0;
		User.PowerUp_ShuffleCount = GameDatas.USER_STARTER_POWERUP_SHUFFLE;
		User.PowerUp_HammerCount = GameDatas.USER_STARTER_POWERUP_HAMMER;
		User.PowerUp_JokerCount = GameDatas.USER_STARTER_POWERUP_JOKER;
		User.LevelStars.Clear();
		User.LevelScores.Clear();
		User.HasIAP_RemoveLives = false;
		User.HasIAP_NoAds = false;
		User.IsSoundEnabled = true;
		User.IsNotificationEnabled = true;
		User.IsActualNumberShow = GetDefaultActualNumberShow();
		User.PlayWithoutWin = 0;
		User.ChallengePlayCount = 0;
		User.rechargeEndTime = System.DateTime.Now;
		SaveData();
	}
	
	#region single content read and save
	
	/// <summary>
	/// Reverses Save. Each scalar falls back to its starter default when its key is absent. Level
	/// lists are parallel comma-terminated strings: "0,1," with "3,2," gives stars {0:3, 1:2}.
	/// Split leaves a trailing empty element, which the Length - 1 bound skips.
	/// </summary>
	static void Load(Hashtable data)
	{
		User.Lives = data["Liv"] != null ? int.Parse(data["Liv"].ToString()) : GameDatas.USER_STARTER_LIVES;
		User.LastUnlockedLevel = data["LUL"] != null ? int.Parse(data["LUL"].ToString()) : 0;
		User.PowerUp_ShuffleCount = data["ISC"] != null ? int.Parse(data["ISC"].ToString()) : GameDatas.USER_STARTER_POWERUP_SHUFFLE;
		User.PowerUp_HammerCount = data["IHC"] != null ? int.Parse(data["IHC"].ToString()) : GameDatas.USER_STARTER_POWERUP_HAMMER;
		User.PowerUp_JokerCount = data["IJC"] != null ? int.Parse(data["IJC"].ToString()) : GameDatas.USER_STARTER_POWERUP_JOKER;
		
		string levelNames = data["LVLS_L"].ToString();
		string levelValues = data["LVLS_V"].ToString();
		
		if (levelNames != null)
		{
			char[] separators = {','};
			string[] levelNamesArray  = levelNames.Split(separators);
			string[] levelValuesArray = levelValues.Split(separators);
			for (int i = 0; i < levelNamesArray.Length - 1; i++) 
			{
				User.LevelStars[int.Parse(levelNamesArray[i])] = int.Parse(levelValuesArray[i]);
			}
		}
		
		string levelNamesScore = data["LVLSC_L"].ToString();
		string levelValuesScore = data["LVLSC_V"].ToString();
		
        if (levelNamesScore != null) 
		{
			char[] separators = {','};
			string[] levelNamesArrayScore  = levelNamesScore.Split(separators);
			string[] levelValuesArrayScore = levelValuesScore.Split(separators);
			for (int i = 0; i < levelNamesArrayScore.Length - 1; i++) 
			{
				User.LevelScores[int.Parse(levelNamesArrayScore[i])] = int.Parse(levelValuesArrayScore[i]);
			}
		}
		
		// Flags are stored as "1" or "0", and any other string reads as false.
		User.HasIAP_RemoveLives = data["HIRL"] != null ? data["HIRL"].ToString() == "1" : false;
		User.HasIAP_NoAds = data["HINA"] != null ? data["HINA"].ToString() == "1" : false;
		User.IsSoundEnabled = data["ISE"] != null ? data["ISE"].ToString() == "1" : true;
		User.IsNotificationEnabled = data["INE"] != null ? data["INE"].ToString() == "1" : true;
		User.IsActualNumberShow = data["IANS"] != null ? data["IANS"].ToString() == "1" : GetDefaultActualNumberShow();
		User.PlayWithoutWin = data["PWW"] != null ? int.Parse(data["PWW"].ToString()) : 0;
		User.ChallengePlayCount = data["CPC"] != null ? int.Parse(data["CPC"].ToString()) : 0;
	}
	
	/// <summary>
	/// Flattens the state into string values under short keys; Load is its inverse. Keys and values
	/// are written in the same enumeration order, each followed by a comma, so index i in both
	/// strings refers to the same level. An empty dictionary produces an empty string.
	/// </summary>
	static Hashtable Save()
	{
		var data = new Hashtable();
		data["Liv"] = User.Lives.ToString();
		data["LUL"] = User.LastUnlockedLevel.ToString();
		data["ISC"] = User.PowerUp_ShuffleCount.ToString();
		data["IHC"] = User.PowerUp_HammerCount.ToString();
		data["IJC"] = User.PowerUp_JokerCount.ToString();
		
		string[] levelNamesArray  = new string[User.LevelStars.Count];
		string[] levelValuesArray = new string[User.LevelStars.Count];
		int levelCounter = 0;
		foreach (KeyValuePair<int, int> kvp in User.LevelStars) 
		{
			levelNamesArray[levelCounter]  = kvp.Key.ToString() + ",";
			levelValuesArray[levelCounter] = kvp.Value.ToString() + ",";
			levelCounter++;
		}
		
		data["LVLS_L"] = string.Concat(levelNamesArray);
		data["LVLS_V"] = string.Concat(levelValuesArray);
		
		string[] levelNamesArrayScore  = new string[User.LevelScores.Count];
		string[] levelValuesArrayScore = new string[User.LevelScores.Count];
		levelCounter = 0;
		foreach (KeyValuePair<int, int> kvp in User.LevelScores) 
		{
			levelNamesArrayScore[levelCounter]  = kvp.Key.ToString() + ",";
			levelValuesArrayScore[levelCounter] = kvp.Value.ToString() + ",";
			levelCounter++;
		}
		
		data["LVLSC_L"] = string.Concat(levelNamesArrayScore);
		data["LVLSC_V"] = string.Concat(levelValuesArrayScore);
		
		data["HIRL"] = User.HasIAP_RemoveLives ? "1" : "0";
		data["HINA"] = User.HasIAP_NoAds ? "1" : "0";
		data["ISE"] = User.IsSoundEnabled ? "1" : "0";
		data["INE"] = User.IsNotificationEnabled ? "1" : "0";
		data["IANS"] = User.IsActualNumberShow ? "1" : "0";
		data["PWW"] = User.PlayWithoutWin.ToString();
		data["CPC"] = User.ChallengePlayCount.ToString();
		
		return data;
	}
	
	/// <summary>
	/// Combines remote progress into freshly reloaded local state. Level data is taken only when
	/// the remote unlocked level is at least the local one. In that case the higher star count and
	/// score win for each level, and levels missing locally are added. Purchase flags are OR-ed.
	/// Lives, power-ups and settings stay as loaded locally.
	/// </summary>
	static void Merge(Hashtable data)
	{
		// Reloads the stored local state first, so the merge always compares against what is
		// saved.
		LoadData();
		
		if (data == null)
		{
			return;
		}
		
		int unlocked = 0;
		if (data["LUL"] != null)
		{
			unlocked = int.Parse(data["LUL"].ToString());
			if (unlocked >= User.LastUnlockedLevel)
			{
				User.LastUnlockedLevel = unlocked;
				if (data["LVLS_L"] != null) 
				{
					string levelNames = data["LVLS_L"].ToString();
					string levelValues = data["LVLS_V"].ToString();
					
					if (levelNames != null)
					{
						Dictionary<int, int> levelStarsMerge = new Dictionary<int, int>();
						
						char[] separators = {','};
						string[] levelNamesArray  = levelNames.Split(separators);
						string[] levelValuesArray = levelValues.Split(separators);
						for (int i = 0; i < levelNamesArray.Length - 1; i++) 
						{
							levelStarsMerge[int.Parse(levelNamesArray[i])] = int.Parse(levelValuesArray[i]);
						}
						
						// Iterating over a copy of the keys lets the loop assign into
						// User.LevelStars safely. Each handled level is removed from the merge
						// set, so the next loop sees only remote-only levels.
						foreach (int lvl in new List<int>(User.LevelStars.Keys))
						{
							if (levelStarsMerge.ContainsKey(lvl) && levelStarsMerge[lvl] > User.LevelStars[lvl])
							{
								User.LevelStars[lvl] = levelStarsMerge[lvl];
							}
							levelStarsMerge.Remove(lvl);
						}
							
							foreach (int lvl in levelStarsMerge.Keys) 
						{
							User.LevelStars[lvl] = levelStarsMerge[lvl];
						}
					}
				}
				else 
				{
					User.LastUnlockedLevel = 1;
				}
				
				if (data["LVLSC_L"] != null) 
				{
					string levelNamesScore = data["LVLSC_L"].ToString();
					string levelValuesScore = data["LVLSC_V"].ToString();
					
					if (levelNamesScore != null) 
					{
						Dictionary<int, int> levelScoresMerge = new Dictionary<int, int>();
						
						char[] separators = {','};
						string[] levelNamesArray  = levelNamesScore.Split(separators);
						string[] levelValuesArray = levelValuesScore.Split(separators);
						for (int i = 0; i < levelNamesArray.Length - 1; i++) 
						{
							levelScoresMerge[int.Parse(levelNamesArray[i])] = int.Parse(levelValuesArray[i]);
						}
						
						// Same highest-per-level merge as for stars, applied to scores.
						foreach (int lvl in new List<int>(User.LevelScores.Keys))
						{
							if (levelScoresMerge.ContainsKey(lvl) && levelScoresMerge[lvl] > User.LevelScores[lvl])
							{
								User.LevelScores[lvl] = levelScoresMerge[lvl];
							}
							levelScoresMerge.Remove(lvl);
						}
						
						foreach (int lvl in levelScoresMerge.Keys) 
						{
							User.LevelScores[lvl] = levelScoresMerge[lvl];
						}
					}
				}
				else 
				{
					User.LastUnlockedLevel = 1;
				}
			}
		}	
		
		// OR keeps a purchase made on either side. A missing remote key leaves the local flag
		// unchanged.
		User.HasIAP_RemoveLives = (data["HIRL"] != null ? data["HIRL"].ToString() == "1" : false) || User.HasIAP_RemoveLives;
		User.HasIAP_NoAds = (data["HINA"] != null ? data["HINA"].ToString() == "1" : false) || User.HasIAP_NoAds;
	}
	
	
	/// <summary>
	/// With no stored blob, Reset creates and saves starter data. Otherwise it decrypts the blob
	/// with RC4, parses the JSON into a Hashtable and applies it. It then restores the recharge
	/// deadline and grants lives that came due in the meantime.
	/// </summary>
	static void LoadData()
	{	
		string cipherTextUnity = PlayerPrefs.GetString("PlayerData", string.Empty);
		
		if (cipherTextUnity == null || cipherTextUnity == string.Empty)
		{
			Reset();
			return;
		}
		
		Hashtable data = null;

		string cipherUnity = RC4.Decrypt("ENCRYPTION_KEY_PLACEHOLDER",  cipherTextUnity);
		System.Object obj  = MiniJSON.JsonDecode(cipherUnity); 
        data = obj as Hashtable;				
			
		Load(data);
		
		// load recharge timer
		User.rechargeEndTime = new DateTime(Int64.Parse(PlayerPrefs.GetString("RET", "0")));
		// A missing "RET" gives tick 0, a deadline long past, so this call refills lives up to
		// USER_MAX_LIVES.
		RecalculateLives();
	}
	
	/// <summary>
	/// Writes the encrypted blob and the recharge deadline, then flushes PlayerPrefs. Once cloud
	/// data has arrived, an empty cloud copy is overwritten with the local blob. Otherwise the
	/// cloud copy is merged into local state and the merged result is uploaded.
	/// </summary>
	public static void SaveData()
	{
		string data = MiniJSON.JsonEncode(Save());

		string cipherTextUnity = RC4.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", data);
		
		PlayerPrefs.SetString("PlayerData", cipherTextUnity);
		
		//save recharge timer
		PlayerPrefs.SetString ("RET", User.rechargeEndTime.Ticks.ToString ());
		PlayerPrefs.Save();
		
		if (PluginManager.core != null && PluginManager.core.isCloudDataArrived)
		{
			if (PluginManager.core.GetCloudData() == null || PluginManager.core.GetCloudData() == string.Empty)
			{
				PluginManager.core.SaveCloudData(cipherTextUnity);
			}
			else {
				// save is false, so MergeData does not call back into SaveData; the merged state
				// is encoded here instead. It is uploaded but not written to PlayerPrefs in this
				// call.
				MergeData(PluginManager.core.GetCloudData(), false);
				
				string data2 = MiniJSON.JsonEncode(Save());
				string cipherTextUnity2 = RC4.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", data2);
				
				PluginManager.core.SaveCloudData(cipherTextUnity2);
				
			}
		}
	}
	
	/// <summary>
	/// Decrypts and parses a cloud blob, merges it, optionally saves, and refreshes the main menu
	/// when one exists. Null or empty input does nothing.
	/// </summary>
	public static void MergeData(string s_data, bool save = true)
	{
		if (s_data == null || s_data == string.Empty)
		{
			return;
		}
		
		Hashtable data = null;
		string cipherUnity = RC4.Decrypt("ENCRYPTION_KEY_PLACEHOLDER",  s_data);
		System.Object obj  = MiniJSON.JsonDecode( cipherUnity ); 
        data = obj as Hashtable;				
			
		Merge(data);	
		if (save)				
		{
			SaveData();
		}
		
		if (GUI2D.Instance.guiMainMenu != null)
		{
			GUI2D.Instance.guiMainMenu.Refresh();
		}
	}
	#endregion
	
	#region local utility
	
	/// <summary>
	/// Timestamps are stored as tick strings. With no stored value the getter returns tick 0, which
	/// is DateTime.MinValue. Every setter in this region flushes PlayerPrefs immediately.
	/// </summary>
	public static DateTime LastFacebookSync 
	{
		get{return new System.DateTime(long.Parse(PlayerPrefs.GetString("lfs", "0")));}
		set
		{
			PlayerPrefs.SetString("lfs", string.Empty+value.Ticks);
			PlayerPrefs.Save();
		}
	}
	
	public static DateTime NextPowerupVideoTime
	{
		get{return new System.DateTime(long.Parse(PlayerPrefs.GetString("npvt", "0")));}
		set
		{
			PlayerPrefs.SetString("npvt", string.Empty+value.Ticks);
			PlayerPrefs.Save();
		}
	}
	public static DateTime NextChallengeTime
	{
		get{return new System.DateTime(long.Parse(PlayerPrefs.GetString("ncht", "0")));}
		set
		{
			PlayerPrefs.SetString("ncht", string.Empty+value.Ticks);
			PlayerPrefs.Save();
		}
	}
	
	public static float LastPositionOnMap 
	{
		get{return PlayerPrefs.GetFloat("zzMPy", 0f);}
		set
		{
			PlayerPrefs.SetFloat("zzMPy", value);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Returns -1 when the value has never been set.
	/// </summary>
	public static int NeedToChangeLevelOnMainMeinMenu
	{
		get{return PlayerPrefs.GetInt("nclmm", -1);}
		set
		{
			PlayerPrefs.SetInt("nclmm", value);
			PlayerPrefs.Save();
		}
	}
		
	/// <summary>
	/// Boolean flags are stored as the ints 1 or 0, and only 1 reads as true.
	/// </summary>
	public static bool FacebookNotification1Showed
	{
		get{return PlayerPrefs.GetInt("fbn1", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("fbn1", value?1:0);
			PlayerPrefs.Save();
		}
	}
		
	public static bool FacebookNotification2Showed
	{
		get{return PlayerPrefs.GetInt("fbn2", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("fbn2", value?1:0);
			PlayerPrefs.Save();
		}
	}
	
	public static bool TutorialFewMovesShown
	{
		get{return PlayerPrefs.GetInt("tut_fms", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("tut_fms", value?1:0);
			PlayerPrefs.Save();
		}
	}
	
	public static bool TutorialBlasterShown
	{
		get{return PlayerPrefs.GetInt("tut_bs", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("tut_bs", value?1:0);
			PlayerPrefs.Save();
		}
	}
	
	public static bool TutorialShuffleShown
	{
		get{return PlayerPrefs.GetInt("tut_shs", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("tut_shs", value?1:0);
			PlayerPrefs.Save();
		}
	}
	
	public static bool TutorialHammerShown
	{
		get{return PlayerPrefs.GetInt("tut_has", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("tut_has", value?1:0);
			PlayerPrefs.Save();
		}
	}
	
	public static bool TutorialJokerShown
	{
		get{return PlayerPrefs.GetInt("tut_hjs", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("tut_hjs", value?1:0);
			PlayerPrefs.Save();
		}
	}
	
	public static bool TutorialLoopShown
	{
		get{return PlayerPrefs.GetInt("tut_los", 0) == 1;}
		set
		{
			PlayerPrefs.SetInt("tut_los", value?1:0);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Per-level counters are keyed by "lvl_d_" plus the given name and default to 0.
	/// </summary>
	public static int Get_DEBUG_LevelPlayCounts(string level_name)
	{
		return PlayerPrefs.GetInt("lvl_d_" + level_name, 0);
	}
	
	public static void Set_DEBUG_LevelPlayCounts(string level_name, int value)
	{
		PlayerPrefs.SetInt("lvl_d_" + level_name, value);
		PlayerPrefs.Save();
	}
#endregion
	
	/// <summary>
	/// Returns 0 for a level that was never completed.
	/// </summary>
	public static int GetStarCountInLevel(int levelIdx)
	{
		if (User.LevelStars.ContainsKey(levelIdx))
		{
			return User.LevelStars[levelIdx];
		}
		return 0;
	}
	
	public static bool IsLevelCompleted(int levelIdx)
	{
		return User.LevelStars.ContainsKey(levelIdx);
	}
	
	/// <summary>
	/// Keeps the best stars and score for each level and saves only when one of them rose. A first
	/// completion also unlocks levelIdx + 1, optionally submits the reached level to Facebook and
	/// reports achievement progress.
	/// </summary>
	public static void CompleteLevel(int levelIdx, int stars, int score, bool needToSendScore = true)
	{
		bool isDirty = false;
		
		if (User.LevelStars.ContainsKey(levelIdx))
		{
			if (User.LevelStars[levelIdx] < stars)
			{
				User.LevelStars[levelIdx] = stars;
				isDirty = true;
			}
		}
		else
		{
			User.LevelStars.Add(levelIdx, stars);
			isDirty = true;
			
			User.LastUnlockedLevel = levelIdx + 1;
			
			if (needToSendScore && PluginManager.social.IsLoggedIn(eSocialAdapter.Facebook) && Gamelogic.isFacebookEnabled)
			{
				PluginManager.social.SubmitScore(eSocialAdapter.Facebook, eLeaderboard.ReachedLevel, User.LastUnlockedLevel);
			}
			
			// Progress is completed levels divided by the threshold, times 100. For example,
			// levelIdx 1 gives 40 for Beginner and 10 for Intermediate.
			PluginManager.social.ReportAchievement(eAchievement.Novice, (levelIdx + 1) / 1f * 100f);
			PluginManager.social.ReportAchievement(eAchievement.Beginner, (levelIdx + 1) / 5f * 100f);
			PluginManager.social.ReportAchievement(eAchievement.Intermediate, (levelIdx + 1) / 20f * 100f);
			PluginManager.social.ReportAchievement(eAchievement.Experienced, (levelIdx + 1) / 50f * 100f);
			PluginManager.social.ReportAchievement(eAchievement.Expert, (levelIdx + 1) / 100f * 100f);
		}
		
		if (User.LevelScores.ContainsKey(levelIdx))
		{
			if (User.LevelScores[levelIdx] < score)
			{
				User.LevelScores[levelIdx] = score;
				isDirty = true;
			}
		}
		else
		{
			User.LevelScores.Add(levelIdx, score);
			isDirty = true;
		}
		
		if (isDirty)
		{
			SaveData();
		}
	}
	
	/// <summary>
	/// Removes only the star entry; the score stays and nothing is saved here.
	/// </summary>
	public static void DeComplete(int levelIdx)
	{
		if (User.LevelStars.ContainsKey(levelIdx))
		{
			User.LevelStars.Remove(levelIdx);
		}
	}
	
	/// <summary>
	/// Moving down removes stars from the previous level down to the new one, inclusive. Moving up
	/// marks each level in between completed with 3 stars and score 1000, without a Facebook
	/// submission. For example, going from 2 to 5 completes levels 2, 3 and 4.
	/// </summary>
	public static void UpdateLastUnlockedLevel(int newUnlockedLevel)
	{
		int prevUnlockedLevel = User.LastUnlockedLevel;
		if (prevUnlockedLevel > newUnlockedLevel)
		{
			for (int i = prevUnlockedLevel; i >= newUnlockedLevel; i--)
			{
				User.DeComplete(i);
			}
		}
		else
		{	
			for (int i = prevUnlockedLevel; i < newUnlockedLevel; i++)
			{
				User.CompleteLevel(i, 3, 1000, false);
			}
		}

		User.LastUnlockedLevel = newUnlockedLevel;
	}
	
	//REWARD SYSTEM
	public static void AddReward(Reward reward)
	{
		// Adds each reward count to the matching power-up stock, then saves.
		User.PowerUp_ShuffleCount += reward.PowerUp_Shuffle;
		User.PowerUp_HammerCount += reward.PowerUp_Hammer;
		User.PowerUp_JokerCount += reward.PowerUp_Joker;
		
		SaveData();
	}
	
	/// <summary>
	/// Returns null when no power-up is enabled for the level. Otherwise each pass draws one of
	/// three slots at random, and a draw for a disabled power-up adds nothing. The loop runs until
	/// ret.GetCount() reaches count.
	/// </summary>
	public static Reward GetRewardByLevel(int levelIdx, int count)
	{
		bool isShuffleEnabled = NewContent.IsShufflePowerupEnabled(levelIdx);
		bool isHammerEnabled = NewContent.IsHammerPowerupEnabled(levelIdx);
		bool isJokerEnabled = NewContent.IsJokerPowerupEnabled(levelIdx);
		
		Reward ret = null;
		
		if (isShuffleEnabled || isHammerEnabled || isJokerEnabled)
		{
			ret = new Reward();
			while (true)
			{
				int f = UnityEngine.Random.Range(0, 3);
				if (f == 0 && isShuffleEnabled)
				{
					ret.PowerUp_Shuffle += 1;
				}
				else if (f == 1 && isHammerEnabled)
				{
					ret.PowerUp_Hammer += 1;
				}
				else if (f == 2 && isJokerEnabled) 
				{
					ret.PowerUp_Joker += 1;
				}
				if (ret.GetCount() >= count)
				{
					break;
				}
			}
		}
		
		return ret;
	}
	
	public static int GetRewardPlayCount(int levelIdx)
	{
		// Rises linearly from 10 at level 0 to 20 at level 100. Mathf.Lerp clamps t, so level 50
		// gives 15 and levels past 100 stay at 20; the cast truncates.
		return (int)Mathf.Lerp(10, 20, levelIdx / 100.0f);
	}
	
	// recharge timer
	public static double GetRechargeCountdown()
	{
		// Seconds until rechargeEndTime, negative once the deadline has passed.
		var endTime = System.TimeSpan.FromTicks(rechargeEndTime.Ticks);
		return endTime.Subtract(System.TimeSpan.FromTicks(System.DateTime.Now.Ticks)).TotalSeconds;
	}
	
	#region lives management
	public static void ConsumeLives(int amount)
	{
		// Skipped with the unlimited-lives purchase or when no lives remain. Only spending from a
		// full count starts a new deadline, because below the maximum one is already running.
		if (HasIAP_RemoveLives || Lives <= 0)
			return;
		
		if (Lives == GameDatas.USER_MAX_LIVES)
		{
			//start from 0, enable recharge process
			rechargeEndTime = DateTime.Now.AddSeconds(GameDatas.LIVES_RECHARGE_TIME);
		}
		
		Lives -= amount;
		SaveData();
	}
	
	/// <summary>
	/// Caps lives at the maximum, then grants any lives whose deadlines have passed.
	/// </summary>
	public static void UpdateLives()
	{
		if (HasIAP_RemoveLives)
			return;
		
		Lives = System.Math.Min(Lives, GameDatas.USER_MAX_LIVES);
		
		if(Lives < GameDatas.USER_MAX_LIVES && GetRechargeCountdown() <= 0)
		{
			RecalculateLives();
		}
	}
	
	// fast-recharge lives
	public static void FullRechargeLives()
	{
		Lives = GameDatas.USER_MAX_LIVES;
		rechargeEndTime = DateTime.Now;
		SaveData ();
	}
	
	public static void AddLives(int count)
	{
		// No upper cap is applied here; UpdateLives is what clamps to USER_MAX_LIVES.
		Lives += count;
		SaveData ();
	}
	
	/// <summary>
	/// Each pass adds one life and moves the deadline one LIVES_RECHARGE_TIME later, so each
	/// elapsed full interval becomes a life. For example, with a deadline 2.5 intervals past and 2
	/// lives missing, two passes add 2 lives and the loop stops at the maximum. Each pass saves and
	/// refreshes a visible main menu.
	/// </summary>
	public static void RecalculateLives()
	{
		while(GetRechargeCountdown() <= 0 && Lives < GameDatas.USER_MAX_LIVES)
		{
			Lives++;
			if (GUI2D.Instance != null && GUI2D.Instance.guiMainMenu.isShown)
			{
				GUI2D.Instance.guiMainMenu.Refresh();
			}
			rechargeEndTime = rechargeEndTime.AddSeconds(GameDatas.LIVES_RECHARGE_TIME);
			SaveData();
		}
	}
	#endregion
	
	#region Default actual number show
	/// <summary>
	/// Default for IsActualNumberShow, used by Reset and by Load when its key is missing.
	/// </summary>
	static bool GetDefaultActualNumberShow()
	{
		return true;
	}
	#endregion
}
