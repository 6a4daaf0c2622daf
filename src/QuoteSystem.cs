using System.Collections.Generic;

/// <summary>
/// The quotes shown on the map.
/// </summary>
public static class QuoteSystem
{
	public class Quote
	{
		public string Text;
		public string person;

		public Quote(string text, string person)
		{
			Text = text;
			this.person = person;
		}
	}

	/// <summary>
	/// Three quotes, as many as the three text slots GameScene gives the main menu.
	/// </summary>
	public static IEnumerable<Quote> quotes = new List<Quote>()
	{
		new Quote("Number rules the universe.", "Pythagoras"),
		new Quote("Mathematics is the queen of the sciences.", "Carl Friedrich Gauss"),
		new Quote("God made the integers, all else is the work of man.", "Leopold Kronecker")
	};
}
