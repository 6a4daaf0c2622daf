/*
 * Stores achievement counters as PlayerPrefs integers, one static property per counter, each using
 * its own property name as the key and returning 0 when nothing is saved yet. Every getter reads
 * straight from PlayerPrefs and every setter overwrites the stored value, so a caller writing
 * Counter++ does a read followed by a write. Unity writes these values to disk on PlayerPrefs.Save
 * or on a normal quit.
 */
using UnityEngine;

public class AchievementData {
	
	/// <summary>
	/// All members are static, so an instance carries no state.
	/// </summary>
	public AchievementData () {
		
	}
	
	/// <summary>
	/// Changing a key string orphans any value already saved under the old key, and the property
	/// then reads 0.
	/// </summary>
	public static int LongChain {
		get {
			return PlayerPrefs.GetInt("LongChain",0);
		}
		
		set {
			PlayerPrefs.SetInt("LongChain",value);
		}
	}
	
	
	public static int VeryLongChain {
		get {
			return PlayerPrefs.GetInt("VeryLongChain",0);
		}
		
		set {
			PlayerPrefs.SetInt("VeryLongChain",value);
		}
	}
	
	
	public static int WhatAChain {
		get {
			return PlayerPrefs.GetInt("WhatAChain",0);
		}
		
		set {
			PlayerPrefs.SetInt("WhatAChain",value);
		}
	}
	
	
	public static int ImpossibleChain {
		get {
			return PlayerPrefs.GetInt("ImpossibleChain",0);
		}
		
		set {
			PlayerPrefs.SetInt("ImpossibleChain",value);
		}
	}
	
	
	public static int UsedHelpers {
		get {
			return PlayerPrefs.GetInt("UsedHelpers",0);
		}
		
		set {
			PlayerPrefs.SetInt("UsedHelpers",value);
		}
	}
	
	
	public static int BombsDefused {
		get {
			return PlayerPrefs.GetInt("BombsDefused",0);
		}
		
		set {
			PlayerPrefs.SetInt("BombsDefused",value);
		}
	}
	
	
	public static int JokersChained {
		get {
			return PlayerPrefs.GetInt("JokersChained",0);
		}
		
		set {
			PlayerPrefs.SetInt("JokersChained",value);
		}
	}
	
	
	public static int BlastersTriggered {
		get {
			return PlayerPrefs.GetInt("BlastersTriggered",0);
		}
		
		set {
			PlayerPrefs.SetInt("BlastersTriggered",value);
		}
	}
	
	
	public static int DestructibleWallsDestroyed {
		get {
			return PlayerPrefs.GetInt("DestructibleWallsDestroyed",0);
		}
		
		set {
			PlayerPrefs.SetInt("DestructibleWallsDestroyed",value);
		}
	}
	
	
	public static int ApplesFallen {
		get {
			return PlayerPrefs.GetInt("ApplesFallen",0);
		}
		
		set {
			PlayerPrefs.SetInt("ApplesFallen",value);
		}
	}
	
	
	public static int ClosedChainsMade {
		get {
			return PlayerPrefs.GetInt("ClosedChainsMade",0);
		}
		
		set {
			PlayerPrefs.SetInt("ClosedChainsMade",value);
		}
	}
	
	
}
