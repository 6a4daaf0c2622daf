/*
 * Walks through map journeys that mix popups with lives and rewards. The pause tray leaves or
 * restarts freely before any move. After a move it asks first, and confirming costs a life. An
 * episode lock opens its popup, whose video unlocks the next episode. The daily video reward lets
 * the player pick a card and then locks for a day, while a paid pack gives several power-ups.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MapJourneyTests
{
	[Fact]
	public void ThePauseTrayLeavesOrRestartsAtOnceBeforeAMoveAndAsksOnceALifeIsAtStake()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_16");
			// Before any move the pause tray's buttons act at once, so leaving costs no life.
			Assert.Contains("btnRestart btnMenu", game.Do("tap btnPause", "wait 1", "show"));
			Assert.Contains("[GUI_MainMenu]", game.Do("tap btnMenu", "wait 2", "show"));
			Assert.Equal(5, User.Lives);

			game.StartLevel("anu_16");
			game.Play(game.FindChain(2));
			// After a move, restart asks for confirmation; closing that popup keeps the level
			// running and the lives unchanged.
			string confirm = game.Do("tap btnPause", "wait 1", "tap btnRestart", "wait 1", "show");
			Assert.Contains("[GUI_ConfirmRestart]", confirm);
			Assert.Contains("You will lose a life.", confirm);
			game.Do("tap btnClose", "wait 1");
			Assert.True(game.Mode.IsStarted());
			Assert.Equal(5, User.Lives);

			// The first btnRestart is the tray's and the second confirms the popup, which costs a
			// life and returns to the start popup.
			string restarted = game.Do("tap btnPause", "wait 1", "tap btnRestart", "wait 1", "tap btnRestart", "wait 3", "show");
			Assert.Contains("[GUI_Ingame_Start]", restarted);
			Assert.Equal(4, User.Lives);

			game.Do("tap btnStart", "wait 4");
			game.Play(game.FindChain(2));
			// Leaving by menu after a move also asks; the confirm popup's btnRestart confirms it,
			// going to the map for a third life lost.
			string map = game.Do("tap btnPause", "wait 1", "tap btnMenu", "wait 1", "tap btnRestart", "wait 3", "show");
			Assert.Contains("[GUI_MainMenu]", map);
			Assert.Equal(3, User.Lives);
		}
	}

	[Fact]
	public void AnEpisodeLockOpensItsPopupWhoseVideoUnlocksTheNextLevels()
	{
		using (GameSession game = new GameSession())
		{
			// Index 15 is lock_01, so completing every earlier level makes the lock the next stop.
			game.Unlock(15);
			string popup = game.Do("wait 1", "level lock_01", "wait 2", "show");
			Assert.Contains("[GUI_UnlockLevels]", popup);
			Assert.Contains("Watch a video to unlock the next 15 levels.", popup);
			Assert.Contains("[GUI_MainMenu]", game.Do("tap btnFinish", "wait 2", "show"));

			string next = game.Do("level lock_01", "wait 2", "tap btnVideo", "wait 8", "show");
			Assert.Contains("[ads] video ad played", next);
			Assert.Contains("lock_01:open 16:@", next);
			Assert.Contains("textLevel=\"LEVEL 16\"", next);
		}
	}

	[Fact]
	public void TheDailyVideoGivesACardPickedPowerUpThenWaitsADayAndPacksGiveSeveral()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_16");
			game.PlayLastMove();
			game.Do("wait 1", "tap btnFinish", "wait 5");
			int before = User.PowerUp_ShuffleCount + User.PowerUp_HammerCount + User.PowerUp_JokerCount;
			string reward = game.Do("tap btnVideoPowerup", "wait 2", "show");
			Assert.Contains("[GUI_Reward]", reward);
			Assert.DoesNotContain("btnGet", reward);
			game.Do("tap btnReward2", "wait 1", "tap btnGet", "wait 2");
			Assert.Equal(before + 1, User.PowerUp_ShuffleCount + User.PowerUp_HammerCount + User.PowerUp_JokerCount);
			string locked = game.Show();
			Assert.DoesNotContain("btnVideoPowerup", locked);
			// The remaining time starts just under a day; the "23:59:5" prefix holds during the
			// first ten seconds.
			Assert.Contains("textVideoPowerupRemainingTime=\"23:59:5", locked);

			game.Do("tap btnRestart", "wait 2");
			// The store pays only the next purchase of this item; the pack adds
			// IAP_POWERUP_RANDOMPACK_COUNT power-ups in all.
			PluginManager.iap.PayNextPurchaseForTest(eIAP.powerUpPack);
			string pack = game.Do("tap btnPowerupPack", "wait 4", "show");
			Assert.Contains("[GUI_RewardMore]", pack);
			game.Do("tap btnGet", "wait 2");
			Assert.Equal(before + 1 + GameDatas.IAP_POWERUP_RANDOMPACK_COUNT, User.PowerUp_ShuffleCount + User.PowerUp_HammerCount + User.PowerUp_JokerCount);
		}
	}
}
