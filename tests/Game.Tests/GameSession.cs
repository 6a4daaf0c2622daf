using System;
using System.Collections.Generic;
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
		User.SessionPlayCount = 0;
		UnityEngine.Random.seed = seed;
		Console.SetOut(output);
		PluginManager.core = null;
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

	/// <summary>Completes every level before the level index, as the map's unlock would.</summary>
	public void Unlock(int levelIdx)
	{
		User.UpdateLastUnlockedLevel(levelIdx);
		GUI2D.Instance.guiMainMenu.Refresh();
	}

	/// <summary>Unlocks the level of that name and opens it from the map.</summary>
	public string StartLevel(string name)
	{
		LevelData ld = LevelDatas.GetLevelDataByName(name);
		if (User.LastUnlockedLevel < ld.levelIdx)
			Unlock(ld.levelIdx);
		return StartLevel(ld.levelMapId);
	}

	/// <summary>Opens map level N and presses Play on its start popup.</summary>
	public string StartLevel(int mapId)
	{
		return Do("level " + mapId, "wait 2", "tap btnStart", "wait 4");
	}

	public Number Cell(int i, int j) { return Mode.table.GetNumber(i, j); }

	static bool Linkable(Number n)
	{
		return !n.HasSpecial(Number.eSpecial.wall) && !n.HasSpecial(Number.eSpecial.falling_item) && n.CanAddScore() || n.HasSpecial(Number.eSpecial.helper_joker);
	}

	static bool Links(Number a, Number b)
	{
		return a.HasSpecial(Number.eSpecial.helper_joker) || b.HasSpecial(Number.eSpecial.helper_joker) || Mathf.Abs(a.numValue - b.numValue) == 1;
	}

	/// <summary>A chain of exactly this length on the board, found by search, or null.</summary>
	public List<Number> FindChain(int length, Func<Number, bool> first = null)
	{
		Table t = Mode.table;
		foreach (Number start in t.numbers)
		{
			if (!Linkable(start) || (first != null && !first(start)))
				continue;
			List<Number> chain = new List<Number> { start };
			if (Extend(t, chain, length))
				return chain;
		}
		return null;
	}

	static bool Extend(Table t, List<Number> chain, int length)
	{
		if (chain.Count == length)
			return true;
		Number last = chain[chain.Count - 1];
		for (int di = -1; di <= 1; di++)
			for (int dj = -1; dj <= 1; dj++)
			{
				Number n = t.GetNumber(last.cell.i + di, last.cell.j + dj);
				if (n == null || chain.Contains(n) || !Linkable(n) || !Links(last, n))
					continue;
				chain.Add(n);
				if (Extend(t, chain, length))
					return true;
				chain.RemoveAt(chain.Count - 1);
			}
		return false;
	}

	public static string Path(IEnumerable<Number> chain)
	{
		return "drag " + string.Join(" ", chain.Select(n => n.cell.i + "," + n.cell.j));
	}

	/// <summary>Plays the longest chains it finds until the level is over, then waits for its end.</summary>
	public string Win()
	{
		while (Mode != null && Mode.IsInited() && Mode.GetMoves() > 0)
			Play(FindChain(4) ?? FindChain(3) ?? FindChain(2));
		return Do("wait 12", "show");
	}

	/// <summary>Leaves one move and plays it, so the level runs out of moves.</summary>
	public void PlayLastMove()
	{
		Mode.AddMoves(1 - Mode.GetMoves());
		Play(FindChain(2));
	}

	/// <summary>Drags the chain and lets the move play out.</summary>
	public string Play(IEnumerable<Number> chain, float seconds = 3)
	{
		return Do(Path(chain), "wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	public void Dispose()
	{
		Console.SetOut(console);
		Assert.Empty(Engine.Errors);
	}
}
