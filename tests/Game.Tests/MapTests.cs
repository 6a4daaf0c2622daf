/*
 * Checks the first screen: the map lists levels in order with only level 1 open, a locked episode
 * gate after 15, five lives and a quote.
 */
using Xunit;

public class MapTests
{
	[Fact]
	public void StartShowsTheMapInOrderWithTheFirstLevelOpenLivesAndQuotes()
	{
		using (GameSession game = new GameSession())
		{
			string screen = game.Do("wait 2", "show");
			// Assert.True with the screen as its message prints the whole screen when it fails.
			Assert.True(screen.Contains("[GUI_MainMenu]"), screen);
			Assert.True(screen.Contains("map: 1:@ 2:- 3:-"), screen);
			Assert.Contains("15:- lock_01:locked 16:-", screen);
			Assert.Contains("textLives=\"5\"", screen);
			Assert.Contains("Pythagoras", screen);
		}
	}
}
