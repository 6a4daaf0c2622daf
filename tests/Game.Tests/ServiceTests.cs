/*
 * Checks the game's links to outside services: saving and loading across separate runs, options
 * and their saved flags, and store purchases paid or declined. It also covers ad and social calls,
 * cloud-save merging at start, notifications on pause and the back key's quit popup. RunHost
 * starts the host as its own process on a data folder, which tests that progress outlives the
 * session. PayNextPurchaseForTest marks a single purchase as paid; all others are declined as
 * unpaid.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServiceTests
{
	static Hashtable SavedData()
	{
		// Saved PlayerData is RC4-encrypted JSON; decrypting and decoding it gives the stored
		// key-value table.
		return (Hashtable)MiniJSON.JsonDecode(RC4.Decrypt("ENCRYPTION_KEY_PLACEHOLDER", PlayerPrefs.GetString("PlayerData", "")));
	}

	/// <summary>Runs the host as its own program on the data folder and returns what it printed.</summary>
	static string RunHost(string dataDir, string commands)
	{
		// The host runs under dotnet as a separate process, with commands fed line by line on
		// standard input.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(GameHost).Assembly.Location + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false
		};
		start.Environment["GAME_DATA_DIR"] = dataDir;
		using (Process host = Process.Start(start))
		{
			host.StandardInput.Write(commands);
			// Closing standard input ends the command stream; the output is read fully before
			// WaitForExit so a full pipe cannot block the child.
			host.StandardInput.Close();
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			return output;
		}
	}

	[Fact]
	public void ProgressIsSavedAndTheNextStartsLoadIt()
	{
		string dataDir;
		int stars;
		using (GameSession game = new GameSession())
		{
			dataDir = game.DataDir;
			game.Do("wait 1", "level 1", "wait 10", "tap btnOk", "wait 1");
			game.Win();
			stars = User.GetStarCountInLevel(0);
			// Closes the results screen and then the next level's start popup, returning to the
			// map.
			game.Do("tap btnClose", "wait 4", "tap btnClose", "wait 2");
			User.PowerUp_JokerCount = 7;
			// The joker count set just before is only seen by later runs if pause or quit saves
			// it.
			game.Do("pause", "quit");
		}
		// Two runs check that loading the saved data and quitting again leaves the progress
		// unchanged and prints no engine errors.
		for (int run = 0; run < 2; run++)
		{
			string second = RunHost(dataDir, "wait 2\nshow\nlevel 2\nwait 2\ntap btnStart\nwait 4\nshow\nquit\n");
			Assert.Contains("map: 1:" + stars + "* 2:@ 3:-", second);
			Assert.Contains("level 2 (KZ_Tut_Lvl_2): moves 12, score 0, goals CountTo 0/30, power-ups shuffle 5 hammer 4 joker 7", second);
			Assert.DoesNotContain("[engine]", second);
		}
	}

	[Fact]
	public void OptionsSwitchSettingsOpenTheirPagesLogInAndAreSaved()
	{
		using (GameSession game = new GameSession())
		{
			string options = game.Do("wait 1", "tap btnOptions", "wait 2", "show");
			Assert.Contains("buttons: btnClose btnSoundOn btnNotificationsOn btnActualNumberShowOn btnCredits btnRules btnLike btnFacebookLogin btnLanguage", options);
			// Sound, notifications and number display are switched off, and the language is
			// switched so that English is active.
			game.Do("tap btnSoundOn", "tap btnNotificationsOn", "tap btnActualNumberShowOn", "tap btnLanguage", "wait 1");
			Assert.False(Gamelogic.Instance.music.isPlaying);
			Assert.Equal(Language.eLanguage.English, Localization.Instance.CurrentLanguageId);
			Assert.Contains("Game design", game.Do("tap btnCredits", "wait 2", "show"));
			Assert.Contains("1) Connect numbers", game.Do("tap btnClose", "wait 2", "tap btnRules", "wait 2", "show"));
			Assert.Contains("[app] open url http://www.facebook.com/", game.Do("tap btnOk", "wait 1", "tap btnLike", "wait 1"));
			Assert.Contains("[store] restore: nothing to restore", game.Do("tap btnRestorePurchases", "wait 1"));
			string loggedIn = game.Do("tap btnFacebookLogin", "wait 1", "show");
			Assert.Contains("[social] Facebook login: Local player", loggedIn);
			Assert.DoesNotContain("btnFacebookLogin", loggedIn);
			// The fader shown during login is hidden again once it completes.
			Assert.False(Gamelogic.Instance.fader.activeSelf);

			Language english = Localization.Instance.languages.Single(l => l.language == Language.eLanguage.English);
			english.PreloadTextures = true;
			// A picture word added to English with preloading on is only loaded when the language
			// is applied, which the two switches back to English do.
			english.dictionary.Add(new Language.Word("OPTIONS_flag", "flag", true));
			game.Do("tap btnLanguage", "tap btnLanguage");
			Assert.NotNull(english.GetPic("OPTIONS_flag"));

			game.Do("tap btnClose", "wait 2");
			Hashtable saved = SavedData();
			// The three flags are saved as "0" because the first taps switched all three settings
			// off.
			Assert.Equal("0", saved["ISE"]);
			Assert.Equal("0", saved["INE"]);
			Assert.Equal("0", saved["IANS"]);
		}
	}

	[Fact]
	public void PurchasesAreDeclinedByTheStoreAndGrantedWhenPaid()
	{
		using (GameSession game = new GameSession())
		{
			// Without a paid purchase the store declines both, no purchase flag is set and the
			// fader is not left on.
			string declined = game.Do("wait 1", "tap btnNoAds", "tap btnLife", "wait 1");
			Assert.Contains("[store] declined noAds: unpaid", declined);
			Assert.Contains("[store] declined infiniteLives: unpaid", declined);
			Assert.False(User.HasIAP_NoAds || User.HasIAP_RemoveLives);
			Assert.False(Gamelogic.Instance.fader.activeSelf);

			PluginManager.iap.PayNextPurchaseForTest(eIAP.noAds);
			string paid = game.Do("tap btnNoAds", "wait 2", "show");
			Assert.True(User.HasIAP_NoAds);
			Assert.Contains("Thank you for your purchase!", paid);
			Assert.DoesNotContain("btnNoAds", game.Do("tap btnOk", "wait 2", "show"));

			PluginManager.iap.PayNextPurchaseForTest(eIAP.infiniteLives);
			game.Do("tap btnLife", "wait 2", "tap btnOk", "wait 2");
			Assert.Contains("lives: unlimited", game.Show());

			game.StartLevel("anu_16");
			// With no shuffles left, tapping the power-up opens the buy popup instead of using it.
			User.PowerUp_ShuffleCount = 0;
			Assert.Contains("[GUI_BuyPowerUp]", game.Do("tap btnPowerupShuffle", "wait 2", "show"));
			Assert.Contains("[store] declined shufflePowerUpPack: unpaid", game.Do("tap btnShuffle", "wait 1"));
			PluginManager.iap.PayNextPurchaseForTest(eIAP.hammerPowerUpPack);
			game.Do("tap btnHammer", "wait 2");
			Assert.Equal(GameDatas.USER_STARTER_POWERUP_HAMMER + 5, User.PowerUp_HammerCount);

			// With one revive already used, the out-of-moves popup offers the purchase, as after
			// the video in the end tests.
			game.Mode.ReviveCount = 1;
			game.PlayLastMove();
			PluginManager.iap.PayNextPurchaseForTest(eIAP.outOfMoves);
			Assert.Contains("[GUI_RewardMore]", game.Do("wait 1", "tap btnIAP", "wait 4", "show"));
			game.Do("tap btnGet", "wait 2");
			Assert.Equal(GameDatas.NO_MORE_MOVE_IAP_REWARD_MOVE, game.Mode.GetMoves());
		}
	}

	[Fact]
	public void RateMoreGamesAndAchievementsReachTheirServicesAndTheLoginPromptComesAfterLevelFive()
	{
		using (GameSession game = new GameSession())
		{
			string services = game.Do("wait 1", "tap btnRate", "tap btnTelmemex", "tap btnLeaderboard");
			Assert.Contains("[store] review page opened", services);
			Assert.Contains("[ads] more games shown by Chartboost", services);
			Assert.Contains("[social] achievements: none", services);

			game.Unlock(6);
			// Completing the first six levels fills the first two achievements.
			Assert.Contains("[social] achievements: Novice 100%, Beginner 100%", game.Do("tap btnLeaderboard"));
			game.StartLevel(7);
			// Leaving level 7 before any move returns to the map, where the login prompt now
			// appears.
			string prompt = game.Do("tap btnPause", "wait 1", "tap btnMenu", "wait 3", "show");
			Assert.Contains("[GUI_FacebookLogin]", prompt);
			string friends = game.Do("tap btnLogin", "wait 3", "show");
			Assert.Contains("[social] Facebook login: Local player", friends);
			Assert.DoesNotContain("[GUI_FacebookLogin]", friends);
			Assert.Contains("textName=\"Local player\"", friends);
		}
	}

	[Fact]
	public void TheCloudSaveMergesAtStartPausingSchedulesNotificationsAndTheBackKeyOffersToQuit()
	{
		string cloud;
		using (GameSession game = new GameSession())
		{
			game.Unlock(10);
			// The session writes a cloud copy of the progress into its data folder.
			cloud = File.ReadAllText(Path.Combine(game.DataDir, "cloud.txt"));
		}
		string fresh = Directory.CreateTempSubdirectory("game-test").FullName;
		File.WriteAllText(Path.Combine(fresh, "cloud.txt"), cloud);
		// The given folder holds only the cloud file and User.Reset is skipped, so the map at
		// start can only come from merging that file.
		using (GameSession game = new GameSession(fresh))
		{
			Assert.Contains("10:3* 11:@", game.Do("wait 1", "show"));

			User.ConsumeLives(1);
			string paused = game.Do("pause");
			// With one life missing, pausing schedules the full-lives notice 1800 seconds ahead
			// plus a daily one, and resuming clears them.
			Assert.Contains("[notify] in 1800 s: You have full lives again! Let's play!", paused);
			Assert.Contains(", daily: ", paused);
			Assert.Contains("[notify] cleared", game.Do("resume"));

			Assert.Contains("Do you really want to quit?", game.Do("key escape", "wait 2", "show"));
			Assert.DoesNotContain("[GUI_QuitPopup]", game.Do("tap btnClose", "wait 2", "show"));
			// The back key opens the quit popup each time; btnQuit sets Host.Quit.
			Assert.Contains("[app] quit", game.Do("key escape", "wait 2", "tap btnQuit"));
			Assert.True(game.Host.Quit);
		}
	}
}
