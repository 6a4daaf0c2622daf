/*
 * Plays real levels through a GameSession by text commands such as wait, tap, drag and show, then
 * checks board rules on the live mode and table. The rules covered are loops, blasters, bombs,
 * walls, falling items, auto-shuffle, idle hints and power-ups. Each scenario runs in its own
 * using block, so every level starts from a new, disposed-after session. Cells are addressed as
 * "i,j", and a drag lists the cells of a chain in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BoardTests
{
	[Fact]
	public void AClosedLoopIsAFreeMoveAndCountsForTheLoopGoal()
	{
		using (GameSession game = new GameSession())
		{
			// The start text and the later show output are joined, so the popup text is found
			// whichever call printed it.
			string popup = game.StartLevel("anu_tut_loop1") + game.Do("wait 3", "show");
			Assert.Contains("Close the loop", popup);
			game.Do("tap btnOk", "wait 1");
			int moves = game.Mode.GetMoves();
			// The drag ends on its starting cell, closing a four-cell loop. The test expects the
			// move count to stay unchanged and the loop goal to reach 1.
			game.Do("drag 1,1 2,1 2,2 1,2 1,1", "wait 3");
			Assert.Equal(moves, game.Mode.GetMoves());
			Assert.Equal(1, game.Mode.goals[0].value);
		}
	}

	[Fact]
	public void ALongChainMakesABlasterThatFiresWhenChained()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("zsoo_tut_collectblaster");
			game.Do("wait 2", "tap btnOk", "wait 1");
			List<Number> chain = game.FindChain(6);
			game.Play(chain, 5);
			Number blaster = game.Mode.table.numbers.Cast<Number>().Single(n => n.IsBlaster());
			// The tutorial's guided connection has two cells and must end on the blaster. Dragging
			// it chains the blaster, which fires and stops being a blaster.
			List<CellIndex> guided = game.Mode.actualTutorialFixConnection;
			Assert.Equal(2, guided.Count);
			Assert.Equal(blaster.cell, guided[1]);
			game.Do("drag " + string.Join(" ", guided.Select(c => c.i + "," + c.j)), "wait 2");
			Assert.Equal(1, game.Mode.goals[0].value);
			Assert.False(blaster.IsBlaster());
		}
	}

	[Fact]
	public void BombsTickEachMoveAreDefusedByAChainAndFailTheLevelAtZero()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_tut_bomb");
			game.Do("wait 2", "tap btnOk", "wait 1");
			Number defused = game.Cell(1, 1);
			Number ticking = game.Cell(4, 1);
			// The ticking bomb counts down once per played chain: 6 here, then 5 and 4 after the
			// next two moves. The four loop moves take it to 0, which fails the level.
			Assert.Equal(6, ticking.bombTimer);
			// The predicate keeps the chain to plain numbers with j above 2, away from both bombs.
			game.Play(game.FindChain(2, n => n.cell.j > 2 && n.special == Number.eSpecial.none));
			Assert.Equal(5, ticking.bombTimer);
			// This chain passes through 1,1 and so defuses the bomb there.
			game.Do("drag 0,1 1,1 2,1", "wait 3");
			Assert.False(defused.HasSpecial(Number.eSpecial.bomb));
			Assert.Equal(4, ticking.bombTimer);
			for (int i = 0; i < 4; i++)
			{
				game.Do("wait 2", "tap btnOk", "wait 1");
				game.Play(game.FindChain(2, n => n.cell.j > 2 && n.special == Number.eSpecial.none));
			}
			Assert.Equal(eGameOverState.fail_bomb_explosion, game.Mode.GetGameOverState());
			Assert.Contains("[GUI_Results_Failed]", game.Do("wait 8", "show"));
		}
	}

	[Fact]
	public void WallsBreakNextToAChainAndApplesFallThroughPlayedCellsToBeCollected()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_destr_01");
			game.Do("wait 2", "tap btnOk", "wait 1");
			List<Number> walls = game.Mode.table.numbers.Cast<Number>().Where(n => n.HasSpecial(Number.eSpecial.destructible_1)).ToList();
			// The five walls are captured before playing, and the wall goal must equal the number
			// that broke.
			Assert.Equal(5, walls.Count);
			game.Play(game.FindChain(2, n => n.cell.j == 3));
			int broken = walls.Count(n => !n.HasSpecial(Number.eSpecial.destructible_1));
			Assert.True(broken > 0);
			Assert.Equal(broken, game.Mode.goals[0].value);
		}
		using (GameSession game = new GameSession())
		{
			game.StartLevel("zsoo_easy_falling_01_4x4");
			game.Do("wait 2", "tap btnOk", "wait 1");
			Number apple = game.Cell(1, 0);
			Assert.True(apple.HasSpecial(Number.eSpecial.falling_item));
			// The chain clears the cells below the apple at 1,0. It falls through them and is
			// collected, so no falling item stays in column 1.
			game.Do("drag 1,1 1,2 1,3", "wait 4");
			Assert.Equal(1, game.Mode.goals[0].value);
			Assert.DoesNotContain(game.Mode.table.numbers.Cast<Number>(), n => n.cell.i == 1 && n.HasSpecial(Number.eSpecial.falling_item));
		}
	}

	[Fact]
	public void NoMoveLeftShufflesTheBoardAndAnIdlePlayerGetsAHint()
	{
		using (GameSession game = new GameSession(seed: 12))
		{
			game.StartLevel("anu_3x3");
			// Every cell gets the value 1, and the test expects the move check to find no move and
			// to show the shuffle message.
			foreach (Number n in game.Mode.table.numbers)
				n.Set(1);
			game.Mode.CheckForAutoShuffle();
			Assert.Contains("No more moves! Shuffling...", game.Do("wait 0.1", "show"));
			game.Do("wait 3");
			Assert.NotNull(game.FindChain(2));

			// A private field read by reflection; the test treats a value of 0 or more as a lit
			// hint.
			FieldInfo highlight = typeof(Number).GetField("highlightingEffect", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.DoesNotContain(game.Mode.table.numbers.Cast<Number>(), n => (float)highlight.GetValue(n) >= 0);
			// Idles one second past the level's hint delay.
			string idle = "wait " + (GameDatas.TimeToHighlightingNumber(game.Mode.GetLevelData().levelIdx) + 1);
			game.Do(idle);
			Assert.Single(game.Mode.table.numbers.Cast<Number>(), n => (float)highlight.GetValue(n) >= 0);

			// After a shuffle and another idle period, the single lit number must have a
			// neighbour, diagonals included, whose value differs by exactly 1.
			game.Do("tap btnPowerupShuffle", "drag 0,0", "wait 3", idle);
			Number lit = game.Mode.table.numbers.Cast<Number>().Single(n => (float)highlight.GetValue(n) >= 0);
			Assert.Contains(game.Mode.table.numbers.Cast<Number>(), n => Mathf.Abs(n.cell.i - lit.cell.i) <= 1 && Mathf.Abs(n.cell.j - lit.cell.j) <= 1 && Mathf.Abs(n.numValue - lit.numValue) == 1);
		}
	}

	[Fact]
	public void PowerUpsWorkFromTheirTutorialLevelsOnAndEmptyOnesOfferToBuy()
	{
		using (GameSession game = new GameSession())
		{
			game.StartLevel("KZ_Tut_Lvl_5");
			game.Do("tap btnPowerupShuffle", "wait 1");
			// On this tutorial level, tapping shuffle does not start a shuffle.
			Assert.False(game.Mode.isShuffling);
		}
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_tut_powerupHammer");
			game.Do("wait 2", "tap btnPowerupHammer", "wait 1", "drag 1,1", "wait 1");
			Assert.Equal(4, User.PowerUp_HammerCount);
			game.Do("drag 2,3", "wait 4");
			// The hammer count drops from 4 to 3 only on the drag at 2,3.
			Assert.Equal(3, User.PowerUp_HammerCount);
			Assert.DoesNotContain("[GUI_TutorialSimplePopup]", game.Show());
			int moves = game.Mode.GetMoves();
			game.Play(game.FindChain(2));
			Assert.Equal(moves - 1, game.Mode.GetMoves());
		}
		using (GameSession game = new GameSession())
		{
			game.StartLevel("anu_16");
			// The second tap cancels the first, so no hammer is active and none is spent.
			game.Do("tap btnPowerupHammer", "tap btnPowerupHammer", "wait 1");
			Assert.False(game.Mode.isHammering);
			Assert.Equal(4, User.PowerUp_HammerCount);

			Number hammered = game.Cell(2, 2);
			int value = hammered.numValue;
			int same = game.Mode.table.numbers.Cast<Number>().Count(n => n.numValue == value && n.CanBeHammered());
			game.Do("tap btnPowerupHammer", "drag 2,2", "wait 4");
			Assert.Equal(3, User.PowerUp_HammerCount);
			// Hammering clears every hammerable number of the tapped value, so the goal grows by
			// count times value; for example, 3 cells of value 4 add 12.
			Assert.Equal(same * value, game.Mode.goals[0].value);

			game.Do("tap btnPowerupJoker", "drag 3,3", "wait 1");
			Assert.True(game.Cell(3, 3).HasSpecial(Number.eSpecial.helper_joker));
			Assert.Equal(2, User.PowerUp_JokerCount);

			game.Do("tap btnPowerupShuffle", "drag 0,0", "wait 3");
			Assert.Equal(4, User.PowerUp_ShuffleCount);

			User.PowerUp_JokerCount = 0;
			// With no jokers left, tapping the joker button opens the buy popup.
			Assert.Contains("[GUI_BuyPowerUp]", game.Do("tap btnPowerupJoker", "wait 2", "show"));
		}
	}
}
