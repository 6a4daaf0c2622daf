using System;

/// <summary>
/// dotnet run --project host: loads the game and reads commands from standard input, one a line;
/// the end of the input quits the game as quit does.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		UnityEngine.Engine.Log = Console.WriteLine;
		GameHost host = new GameHost();
		host.Load();
		string line;
		while (!host.Quit && (line = Console.ReadLine()) != null)
		{
			host.Execute(line);
		}
		if (!host.Quit)
			host.Execute("quit");
		return 0;
	}
}
