using System;

/// <summary>
/// dotnet run --project host: loads the game and reads commands from standard input, one a line.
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
		return 0;
	}
}
