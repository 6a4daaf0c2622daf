/*
 * Plays levels from the map through GameSession. It covers the start popup and its Play and Close
 * buttons. It checks how a chain scores, spends a move, counts toward the goal and refills the
 * board. It also covers how tutorials hold play to their paths. Cells are addressed as "i,j", with
 * i across and j down, in drag commands and Cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
	[Fact]
	public void OpeningALevelShowsItsStartPopupWhosePlayStartsItAndCloseReturnsToTheMap()
	{
		using (GameSession game = new GameSession())
		{
			// Unlocking index 1 completes level 1, which the map then shows with 3 stars, and
			// opens map level 2.
			game.Unlock(1);
			string popup = game.Do("wait 1", "level 2", "wait 2", "show");
			Assert.Contains("[GUI_Ingame_Start]", popup);
			Assert.Contains("textLevel=\"LEVEL 2\"", popup);
			Assert.Contains("Collect 30 points of numbers. You have 12 moves.", popup);
			Assert.Contains("btnStart", popup);
			Assert.DoesNotContain("textPowerupTitle", popup);

			string map = game.Do("tap btnClose", "wait 2", "show");
			Assert.DoesNotContain("[GUI_Ingame_Start]", map);
			Assert.Contains("map: 1:3* 2:@", map);
			Assert.Null(game.Mode);

			// The StartLevel output and a fresh show are joined so that both the level status line
			// and the board can be checked.
			string level = game.StartLevel(2) + game.Show();
			Assert.Contains("level 2 (KZ_Tut_Lvl_2): moves 12, score 0, goals CountTo 0/30", level);
			Assert.Contains("board (i across, j down):", level);
			Assert.DoesNotContain("[GUI_Ingame_Start]", level);
		}
	}

	[Fact]
	public void AChainOfNeighboursOneApartScoresSpendsAMoveCountsTheGoalAndRefills()
	{
		using (GameSession game = new GameSession())
		{
			game.Unlock(4);
			game.StartLevel(5);
			int moves = game.Mode.GetMoves();
			Number a = game.Cell(1, 1);
			// This neighbour of cell 1,1 differs from it by more or less than one, so the pair is
			// no link: the drag spends no move and scores nothing.
			Number apart = game.Mode.table.numbers.Cast<Number>().First(n => Mathf.Abs(n.cell.i - 1) <= 1 && Mathf.Abs(n.cell.j - 1) <= 1
				&& Mathf.Abs(n.numValue - a.numValue) != 1);
			game.Play(new[] { a, apart });
			Assert.Equal(moves, game.Mode.GetMoves());
			Assert.Equal(0, game.Mode.GetScore());

			List<Number> chain = game.FindChain(3);
			int sum = chain.Sum(n => n.numValue);
			game.Play(chain);
			Assert.Equal(moves - 1, game.Mode.GetMoves());
			// Score is the chain's values plus the length bonus, while the CountTo goal takes only
			// the values: for example, chain 3,4,5 adds 12 + connectionScores[3].
			Assert.Equal(sum + GameDatas.connectionScores[3], game.Mode.GetScore());
			Assert.Equal(sum, game.Mode.goals[0].value);
			// The played cells are refilled in place, so they are visible again and no longer
			// marked as played.
			Assert.All(chain, n => Assert.True(n.isVisible && !n.isPlayedNow));

			List<Number> back = game.FindChain(3);
			int kept = back[0].numValue + back[1].numValue;
			// The path returns to its second cell, which drops the third, so only the first two
			// count with the 2-chain bonus.
			game.Do(GameSession.Path(back.Concat(new[] { back[1] })), "wait 3");
			Assert.Equal(moves - 2, game.Mode.GetMoves());
			Assert.Equal(sum + GameDatas.connectionScores[3] + kept + GameDatas.connectionScores[2], game.Mode.GetScore());
		}
	}

	[Fact]
	public void TutorialsGuideAlongTheirPathsAndShowTheirNewContent()
	{
		using (GameSession game = new GameSession())
		{
			string first = game.Do("wait 1", "level 1", "wait 4", "show");
			Assert.Contains("[GUI_TutorialPopup]", first);
			Assert.DoesNotContain("btnOk", first);
			Assert.Contains("btnOk", game.Do("wait 5", "show"));
			game.Do("tap btnOk", "wait 1");
			// During the first tutorial the goal panel stays hidden until three moves are played
			// and its hint appears.
			Assert.False(GUI2D.Instance.guiIngame.goalComponents[0].gameObject.activeSelf);
			for (int move = 0; move < 3; move++)
				game.Play(game.FindChain(2));
			Assert.Contains("Reach the goal before you run out of moves.", game.Do("wait 1", "show"));
			Assert.True(GUI2D.Instance.guiIngame.goalComponents[0].gameObject.activeSelf);
		}
		using (GameSession game = new GameSession())
		{
			game.StartLevel("KZ_Tut_Lvl_2");
			// In this tutorial a chain starting in row j 4 lies off the fixed path, so it spends
			// no move; the scripted path spends one and ends the fixed connection.
			List<Number> offPath = game.FindChain(2, n => n.cell.j == 4);
			int moves = game.Mode.GetMoves();
			game.Play(offPath);
			Assert.Equal(moves, game.Mode.GetMoves());
			game.Do("drag 1,2 2,2 3,2", "wait 3");
			Assert.Equal(moves - 1, game.Mode.GetMoves());
			Assert.Null(game.Mode.actualTutorialFixConnection);
		}
		using (GameSession game = new GameSession())
		{
			string shuffle = game.StartLevel("anu_tut_powerupShuffle") + game.Do("wait 2", "show");
			Assert.Contains("Tap the shuffle power-up, then tap a number to mix the board.", shuffle);
			// Tapping the power-up and then any cell shuffles the board, spends one shuffle and
			// closes the tutorial popup.
			game.Do("tap btnPowerupShuffle", "wait 1", "drag 1,1", "wait 3");
			Assert.Equal(GameDatas.USER_STARTER_POWERUP_SHUFFLE - 1, User.PowerUp_ShuffleCount);
			Assert.DoesNotContain("[GUI_TutorialSimplePopup]", game.Show());
		}
	}
}
