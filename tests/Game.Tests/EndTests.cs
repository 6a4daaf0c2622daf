/*
 * Drives whole levels to their end through GameSession and checks the screens that follow. Win
 * plays chains until the moves run out. PlayLastMove leaves one move and plays it, so a level can
 * be forced into the out-of-moves popup. Each test reads the printed screen text and the static
 * User state. Each step waits long enough for the GUI animations that come before the next tap.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EndTests
{
	[Fact]
	public void WinningShowsTheResultsRecordsTheLevelAndMovesTheMapOn()
	{
		using (GameSession game = new GameSession())
		{
			// Level 1 opens a tutorial popup whose btnOk only appears after several seconds, so
			// the long wait must come before the tap.
			game.Do("wait 1", "level 1", "wait 10", "tap btnOk", "wait 1");
			string results = game.Win();
			Assert.Contains("[GUI_Results]", results);
			Assert.Contains("textLevel=\"LEVEL 1\" | textCompleted=\"COMPLETED\"", results);
			Assert.Contains("buttons: btnRestart btnContinue btnClose", results);
			// Level index 0 is map level 1; LastUnlockedLevel is also an index, so 1 means map
			// level 2 is now open.
			int stars = User.GetStarCountInLevel(0);
			Assert.InRange(stars, 1, 3);
			Assert.Equal(1, User.LastUnlockedLevel);

			string next = game.Do("tap btnContinue", "wait 8", "show");
			// On the map a completed level shows its star count and "@" marks the current open
			// level.
			Assert.Contains("map: 1:" + stars + "* 2:@", next);
			Assert.Contains("textLevel=\"LEVEL 2\"", next);
			game.Do("tap btnClose", "wait 2", "level 1", "wait 5");

			Assert.Contains("[GUI_Results]", game.Win());
			// Restart from the results screen reopens the same level with its moves and score back
			// at their starting values.
			Assert.Contains("level 1 (tutorial_final_01_teszt): moves 10, score 0", game.Do("tap btnRestart", "wait 5", "show"));

			game.Win();
			string map = game.Do("tap btnClose", "wait 3", "show");
			Assert.Contains("[GUI_MainMenu]", map);
			Assert.DoesNotContain("[GUI_Ingame_Start]", map);
			// A null Mode means no level is running after closing back to the map.
			Assert.Null(game.Mode);
		}
	}

	[Fact]
	public void OutOfMovesCountsDownAndAVideoGivesTwoMovesWhileBuyingIsDeclinedAndGivingUpFails()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_16");
			// Moves reach zero here, which opens the out-of-moves popup.
			game.PlayLastMove();
			string popup = game.Do("wait 1", "show");
			Assert.Contains("[GUI_NoMoreMoves]", popup);
			Assert.Contains("Watch a video for 2 more moves.", popup);
			// The first out-of-moves popup offers only the video; no purchase reward text is shown
			// yet.
			Assert.DoesNotContain("textIAPReward", popup);
			Assert.Contains("[ads] video ad played", game.Do("tap btnVideo", "wait 2"));
			Assert.Equal(2, game.Mode.GetMoves());

			// Two 2-chains spend both video moves, so the popup opens again and now offers btnIAP.
			game.Play(game.FindChain(2));
			game.Play(game.FindChain(2));
			Assert.Contains("btnIAP", game.Do("wait 1", "show"));
			string declined = game.Do("tap btnIAP", "wait 12", "show");
			Assert.Contains("[store] declined outOfMoves: unpaid", declined);
			Assert.Contains("[GUI_NoMoreMoves]", declined);
			Assert.Equal(0, game.Mode.GetMoves());
			Assert.Contains("[GUI_Results_Failed]", game.Do("tap btnFinish", "wait 5", "show"));
		}
		// Nothing is tapped in this session, so after the popup's wait it gives way to the failed
		// results on its own.
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_16");
			game.PlayLastMove();
			Assert.Contains("[GUI_NoMoreMoves]", game.Do("wait 5", "show"));
			Assert.Contains("[GUI_Results_Failed]", game.Do("wait 8", "show"));
		}
	}

	[Fact]
	public void FailingCostsALifeShowsAHintAndOffersRestartAndClose()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_16");
			game.PlayLastMove();
			string failed = game.Do("wait 1", "tap btnFinish", "wait 5", "show");
			Assert.Contains("textFailed=\"LEVEL FAILED\"", failed);
			Assert.Contains("textHint=", failed);
			// Lives start at five, so one failed level leaves four.
			Assert.Equal(4, User.Lives);

			// Restart after a failure goes back to the start popup, not straight into play.
			Assert.Contains("[GUI_Ingame_Start]", game.Do("tap btnRestart", "wait 2", "show"));
			Assert.Contains("(anu_16): moves", game.Do("tap btnStart", "wait 4", "show"));
			game.PlayLastMove();
			game.Do("wait 1", "tap btnFinish", "wait 5");
			Assert.Equal(3, User.Lives);
			string map = game.Do("tap btnClose", "wait 3", "show");
			Assert.Contains("textLives=\"3\"", map);
			Assert.Null(game.Mode);
		}
	}

	[Fact]
	public void LivesRechargeAndWithNoneLeftTheNoLivesPopupOffersAVideoAndABuyThatIsDeclined()
	{
		using (GameSession game = new GameSession())
		{
			// Index 4 is map level 5; all five lives are then spent, so opening it shows the
			// no-lives popup.
			game.Unlock(4);
			User.ConsumeLives(5);
			string popup = game.Do("wait 1", "level 5", "wait 2", "show");
			Assert.Contains("[GUI_NoMoreLives]", popup);
			Assert.Contains("[store] declined rechargeLives: unpaid", game.Do("tap btnRechargeLives", "wait 1"));
			Assert.Equal(0, User.Lives);
			Assert.Contains("[GUI_MainMenu]", game.Do("tap btnClose", "wait 2", "show"));

			// The video grants one life and continues to the level's start popup.
			string video = game.Do("level 5", "wait 2", "tap btnWatchVideo", "wait 3", "show");
			Assert.Contains("[ads] video ad played", video);
			Assert.Contains("[GUI_Ingame_Start]", video);
			Assert.Equal(1, User.Lives);

			// One life takes about 1800 seconds; the lower bound allows for the seconds the test
			// itself has run.
			Assert.InRange(User.GetRechargeCountdown(), 1790, 1800);
			// Moving the private recharge end to now makes the next engine step finish the
			// recharge, giving the second life.
			typeof(User).GetField("rechargeEndTime", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, System.DateTime.Now);
			game.Do("wait 0.1");
			Assert.Equal(2, User.Lives);
		}
	}
}
