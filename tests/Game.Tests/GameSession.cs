using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh run of the game in its own data folder, driven through the host's commands. The game
/// keeps static state, so tests run one at a time and each starts the engine anew.
/// </summary>
public sealed class GameSession : IDisposable
{
	public readonly GameHost Host = new GameHost();
	public readonly string DataDir;
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	public GameSession(string dataDir = null, int seed = 1)
	{
		DataDir = dataDir ?? Directory.CreateTempSubdirectory("game-test").FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Engine.Reset();
		ResetStatic(typeof(GUI_Base), "actualZ", 0f);
		ResetStatic(typeof(GUI_Base), "isAnimating", false);
		ResetStatic(typeof(SA_Singleton<SoundManager>), "applicationIsQuitting", false);
		ResetStatic(typeof(SA_Singleton<NumberPool>), "applicationIsQuitting", false);
		Gamelogic.LastVideoAction = null;
		UnityEngine.Random.seed = seed;
		Console.SetOut(output);
		if (dataDir == null)
			User.Reset();
		Host.Load();
	}

	static void ResetStatic(Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}

	/// <summary>Runs host commands; returns what they printed.</summary>
	public string Do(params string[] commands)
	{
		int mark = output.GetStringBuilder().Length;
		foreach (string c in commands)
			Host.Execute(c);
		return output.ToString().Substring(mark);
	}

	public string Show() { return Do("show"); }

	public GameMode Mode { get { return Gamelogic.Instance.gameMode; } }

	public void Dispose()
	{
		Console.SetOut(console);
		Assert.Empty(Engine.Errors);
	}
}
