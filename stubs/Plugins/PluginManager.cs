// Stand-in for the plugin layer (store, ad networks, Facebook sign-in, cloud save, local
// notifications, analytics). None of these services can be reached here: each manager keeps its
// state on this machine and prints what it does, prefixed [store], [ads], [social], [cloud],
// [notify] or [analytics].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public enum eIAP { rechargeLives, infiniteLives, shufflePowerUpPack, hammerPowerUpPack, jokerPowerUpPack, powerUpPack, outOfMoves, noAds }

public enum eAdNetwork { Supersonic, Chartboost }

public enum eSocialAdapter { Facebook }

public enum eLeaderboard { ReachedLevel }

public enum eAchievement
{
	Novice, Beginner, Intermediate, Experienced, Expert, LittleHelp, Cheater, Maximalist, LongChain, VeryLongChain,
	WhatAChain, ImpossibleChain, CopperNecklace, SilverNecklace, GoldenNecklace, Fall, NewtonsApple, GravityLaw,
	ConnectorLvl1, ConnectorLvl2, ConnectorLvl3, Defuser, Reckless, Fearless, TheEasyWayLvl1, TheEasyWayLvl2,
	TheEasyWayLvl3, StoneMasonApprentice, StoneMasonIntermediate, StoneMasonExpert
}

public class IAPProduct
{
	public string formattedPrice;
}

public class SocialFriend
{
	public string id;
	public string name;
}

public class Score
{
	public long score;
	public SocialFriend friend;
}

/// <summary>
/// The scene's plugin object; waking it sets up the managers the game reaches through the static
/// fields.
/// </summary>
public class PluginManager : MonoBehaviour
{
	public static IAPManager iap;
	public static AdsManager ads;
	public static SocialManager social;
	public static CoreManager core;
	public static AnalyticsManager analytics;

	static PluginManager instance;

	public static PluginManager Instance
	{
		get
		{
			if (instance == null)
				instance = new GameObject("PluginManager").AddComponent<PluginManager>();
			return instance;
		}
	}

	void Awake()
	{
		iap = new IAPManager();
		ads = new AdsManager();
		social = new SocialManager();
		core = new CoreManager();
		analytics = new AnalyticsManager();
	}
}

/// <summary>The app store: every purchase goes unpaid, and restoring finds nothing.</summary>
public class IAPManager
{
	public event Action<eIAP> OnPurchaseStarted, OnPurchaseSuccess, OnPurchaseCancelled;
	public event Action<eIAP, string> OnPurchaseFailed;
	public event Action OnRestorePurchasesStarted, OnRestorePurchasesSuccess, OnProductsSet;
	public event Action<string> OnRestorePurchasesFailed;

	eIAP? paidByTest;

	/// <summary>Only a test calls this: the next purchase of that product is paid.</summary>
	public void PayNextPurchaseForTest(eIAP id)
	{
		paidByTest = id;
	}

	public void PurchaseProduct(eIAP id)
	{
		Console.WriteLine("[store] purchase " + id);
		OnPurchaseStarted?.Invoke(id);
		if (paidByTest == id)
		{
			paidByTest = null;
			Console.WriteLine("[store] paid " + id);
			OnPurchaseSuccess?.Invoke(id);
		}
		else
		{
			Console.WriteLine("[store] declined " + id + ": unpaid");
			OnPurchaseFailed?.Invoke(id, "unpaid");
		}
	}

	public void ConsumeProduct(eIAP id)
	{
		Console.WriteLine("[store] consumed " + id);
	}

	public void RestorePurchase()
	{
		OnRestorePurchasesStarted?.Invoke();
		Console.WriteLine("[store] restore: nothing to restore");
		OnRestorePurchasesSuccess?.Invoke();
	}

	public IAPProduct GetIAPProduct(eIAP id)
	{
		return null;
	}
}

/// <summary>The ad networks: a cached ad is available; a video plays to its end at once.</summary>
public class AdsManager
{
	public event Action OnVideoFinished, OnVideoCancelled;

	readonly HashSet<string> fullscreenCached = new HashSet<string>();
	bool videoCached;

	public void CacheFullscreenAd(string placement) { fullscreenCached.Add(placement); }
	public bool HasCachedFullscreenAd(eAdNetwork network, string placement) { return fullscreenCached.Contains(placement); }

	public void ShowFullscreenAd(eAdNetwork network, string placement)
	{
		fullscreenCached.Remove(placement);
		Console.WriteLine("[ads] fullscreen ad " + placement + " shown by " + network);
	}

	public void CacheVideoAd() { videoCached = true; }
	public bool IsVideoAdAvailable() { return videoCached; }
	public bool IsVideoAdAvailable(eAdNetwork network) { return videoCached; }

	public void ShowVideoAd(eAdNetwork network)
	{
		videoCached = false;
		Console.WriteLine("[ads] video ad played by " + network);
		OnVideoFinished?.Invoke();
	}

	public void ShowMoreGames(eAdNetwork network)
	{
		Console.WriteLine("[ads] more games shown by " + network);
	}
}

/// <summary>Facebook: signing in makes a local player; there are no friends.</summary>
public class SocialManager
{
	public event Action<eSocialAdapter> OnShared, OnLoadedFriends, OnLoggedIn;
	public event Action<eSocialAdapter, string> OnShareFailed, OnLoadFriendsFailed, OnLogInFailed;
	public event Action<eSocialAdapter, int> OnMyScoreArrived;

	SocialFriend me;
	int? submittedScore;
	readonly SortedDictionary<eAchievement, float> achievements = new SortedDictionary<eAchievement, float>();

	public bool IsLoggedIn(eSocialAdapter adapter) { return me != null; }

	public void Login(eSocialAdapter adapter)
	{
		me = new SocialFriend { id = "local", name = "Local player" };
		Console.WriteLine("[social] " + adapter + " login: " + me.name);
		OnLoggedIn?.Invoke(adapter);
	}

	public void LoadFriends(eSocialAdapter adapter)
	{
		Console.WriteLine("[social] " + adapter + " friends: none");
		OnLoadedFriends?.Invoke(adapter);
	}

	public List<SocialFriend> GetFriends(eSocialAdapter adapter) { return new List<SocialFriend>(); }
	public SocialFriend GetMe(eSocialAdapter adapter) { return me; }

	public List<Score> GetScores(eSocialAdapter adapter, eLeaderboard leaderboard)
	{
		List<Score> scores = new List<Score>();
		if (me != null && submittedScore.HasValue) scores.Add(new Score { score = submittedScore.Value, friend = me });
		return scores;
	}

	public void SubmitScore(eSocialAdapter adapter, eLeaderboard leaderboard, int score)
	{
		submittedScore = score;
		Console.WriteLine("[social] " + leaderboard + " score " + score);
	}

	public void ReportAchievement(eAchievement achievement, float percent)
	{
		float p = Mathf.Clamp(percent, 0, 100);
		if (!achievements.TryGetValue(achievement, out float old) || old < p) achievements[achievement] = p;
	}

	public void ShowAchievements()
	{
		Console.WriteLine("[social] achievements: " + (achievements.Count == 0 ? "none" :
			string.Join(", ", achievements.Select(a => a.Key + " " + Mathf.RoundToInt(a.Value) + "%"))));
	}
}

/// <summary>Cloud save in cloud.txt in the data folder, local notifications, the store review page.</summary>
public class CoreManager
{
	public enum eNotificationRepeatInterval { None, Day }

	public event Action<string> OnCloudDataArrived;
	public bool isCloudDataArrived;
	public readonly List<string> scheduledNotifications = new List<string>();

	string cloudData;

	static string CloudFile { get { return Path.Combine(Application.persistentDataPath, "cloud.txt"); } }

	public void LoadCloudData()
	{
		cloudData = File.Exists(CloudFile) ? File.ReadAllText(CloudFile) : string.Empty;
		isCloudDataArrived = true;
		Console.WriteLine("[cloud] loaded " + (cloudData.Length == 0 ? "nothing" : "a save"));
		OnCloudDataArrived?.Invoke(cloudData);
	}

	public string GetCloudData() { return cloudData; }

	public void SaveCloudData(string data)
	{
		cloudData = data;
		File.WriteAllText(CloudFile, data);
	}

	public void ReviewNow()
	{
		Console.WriteLine("[store] review page opened");
	}

	public void ClearLocalNotifications()
	{
		scheduledNotifications.Clear();
		Console.WriteLine("[notify] cleared");
	}

	public void SendLocalNotification(float seconds, string text, eNotificationRepeatInterval repeat)
	{
		string line = "in " + Mathf.RoundToInt(seconds) + " s" + (repeat == eNotificationRepeatInterval.Day ? ", daily" : "") + ": " + text;
		scheduledNotifications.Add(line);
		Console.WriteLine("[notify] " + line);
	}
}

public class AnalyticsManager
{
	public void TrackEvent(eEvent e, Dictionary<string, string> parameters) { TrackEvent(e, parameters, false); }

	public void TrackEvent(eEvent e, Dictionary<string, string> parameters, bool timed)
	{
		Console.WriteLine("[analytics] " + e + (parameters.Count == 0 ? "" : " " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value))));
	}
}
