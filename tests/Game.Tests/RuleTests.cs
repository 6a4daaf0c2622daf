/*
 * Checks game rules directly on the level catalogue and the User store, with few screen taps. It
 * covers level order and episode locks, how best results are kept and how a cloud save merges. It
 * also checks lives recharge, which rewards unlock, and a blaster sparing a falling item. Private
 * recharge state is set by reflection to skip real waiting.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RuleTests
{
	[Fact]
	public void LevelsAreLaidOutInCatalogueOrderWithEpisodeLocksAndValidStars()
	{
		using (GameSession game = new GameSession())
		{
			Assert.Equal(GameDatas.levelDataSortedNames, LevelDatas.levelDatas.Select(l => l.name));
			LevelData lock1 = LevelDatas.GetLevelDataByName("lock_01");
			LevelData afterLock = LevelDatas.GetLevelData(lock1.levelIdx + 1);
			Assert.True(lock1.isLockedLevelData);
			Assert.Equal(15, lock1.levelIdx);
			Assert.Equal(16, afterLock.levelMapId);
			Assert.Equal(1, afterLock.episodeId);
			// The 15 here matches the lock popup's promise to unlock the next 15 levels.
			Assert.Equal(15, LevelDatas.GetUnlockedLevelCount(lock1.levelIdx));
			Assert.False(LevelDatas.IsEpisodeUnlocked(afterLock.levelIdx));
			Assert.All(LevelDatas.levelDatas.Where(l => !l.isLockedLevelData), l =>
			{
				// Only real levels are checked, since lock entries carry no star limits or goals.
				Assert.True(l.starScoreLimits[0] < l.starScoreLimits[1] && l.starScoreLimits[1] < l.starScoreLimits[2], l.name);
				Assert.NotEmpty(l.goals);
			});
		}
	}

	[Fact]
	public void CompletingALevelKeepsItsBestStarsAndScoreAndUnlocksTheNext()
	{
		using (GameSession game = new GameSession())
		{
			User.CompleteLevel(0, 2, 500);
			// A worse result keeps the earlier best stars and score, while a later 3-star result
			// raises the stars.
			User.CompleteLevel(0, 1, 300);
			Assert.Equal(2, User.GetStarCountInLevel(0));
			Assert.Equal(500, User.LevelScores[0]);
			User.CompleteLevel(0, 3, 400);
			Assert.Equal(3, User.GetStarCountInLevel(0));
			Assert.Equal(1, User.LastUnlockedLevel);
		}
	}

	[Fact]
	public void ACloudSaveMergesKeepingTheBestOfBoth()
	{
		using (GameSession game = new GameSession())
		{
			game.Unlock(3);
			User.CompleteLevel(0, 1, 10);
			// The cloud copy is read before Reset; it holds levels up to index 2 at 3 stars, and
			// the local data then adds only 2 stars and no-ads.
			string cloud = PlayerPrefs.GetString("PlayerData", "");
			User.Reset();
			User.CompleteLevel(0, 2, 800);
			User.HasIAP_NoAds = true;
			User.SaveData();

			// Merging takes the higher value of each field, so the cloud's unlocks and stars win
			// while the local no-ads purchase stays.
			User.MergeData(cloud, false);
			Assert.Equal(3, User.LastUnlockedLevel);
			Assert.Equal(3, User.GetStarCountInLevel(0));
			Assert.Equal(3, User.GetStarCountInLevel(2));
			Assert.True(User.HasIAP_NoAds);
		}
	}

	[Fact]
	public void LivesComeBackOnePerHalfHourUpToFive()
	{
		using (GameSession game = new GameSession())
		{
			User.ConsumeLives(4);
			FieldInfo end = typeof(User).GetField("rechargeEndTime", BindingFlags.Static | BindingFlags.NonPublic);
			// One life is left; the end passed 65 minutes ago returns one life, and two more whole
			// half-hours return two more, making four, with 25 minutes to the next.
			end.SetValue(null, DateTime.Now.AddMinutes(-65));
			User.RecalculateLives();
			Assert.Equal(4, User.Lives);
			Assert.InRange(User.GetRechargeCountdown(), 24 * 60, 25 * 60);
		}
	}

	[Fact]
	public void RewardsGiveOnlyPowerUpsAlreadyUnlocked()
	{
		using (GameSession game = new GameSession())
		{
			int shuffleLevel = LevelDatas.GetLevelDataByName("anu_tut_powerupShuffle").levelIdx;
			// The level before the shuffle tutorial gives no reward; from that level on, 3 stars
			// give 3 shuffles.
			Assert.Null(User.GetRewardByLevel(shuffleLevel - 1, 3));
			Reward reward = User.GetRewardByLevel(shuffleLevel, 3);
			Assert.Equal(3, reward.PowerUp_Shuffle);
			Assert.Equal(3, reward.GetCount());
		}
	}

	[Fact]
	public void ABlasterBlastsItsLineButLeavesAnAppleInItUnplayed()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("zsoo_easy_falling_02_6x6");
			Number apple = game.Cell(0, 0);
			apple.Set(0, Number.eSpecial.falling_item);
			// Cell 2,0 becomes a horizontal blaster of value 2 in row j 0, the same row as the
			// apple, and 2,1 gets a 3 so the two cells link.
			game.Cell(2, 0).Set(2, Number.eSpecial.blaster_hor);
			game.Cell(2, 1).Set(3);
			int score = game.Mode.GetScore();
			game.Do("drag 2,1 2,0", "wait 4");
			Assert.False(game.Cell(2, 0).IsBlaster());
			// The score gains the blaster bonus, the values 3 + 2, and the 2-chain bonus, while
			// the apple in the blasted row stays unplayed.
			Assert.Equal(score + GameDatas.BlasterScore + 5 + GameDatas.connectionScores[2], game.Mode.GetScore());
			Assert.True(apple.HasSpecial(Number.eSpecial.falling_item));
			Assert.False(apple.isPlayedNow);
		}
	}
}
