using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Plays Unity's part for the game: loads the scene, runs frames and turns typed commands into
/// taps, drags and application messages; show prints what is on the screen.
/// </summary>
public class GameHost
{
	/// <summary>
	/// Interface objects have no layout here, so a tap on one lands at the top edge of the screen,
	/// off the board.
	/// </summary>
	static readonly Vector3 InterfaceTapPoint = new Vector3(Screen.width / 2f, Screen.height - 20, 0);

	public bool Quit { get; private set; }

	public void Load()
	{
		GameScene.Load();
		Engine.Frame();
	}

	public void Execute(string line)
	{
		// Words are split on spaces and tabs with empty entries dropped, so extra whitespace
		// between words is ignored. A blank line, or one whose first word starts with #, does
		// nothing.
		string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
			return;

		switch (words[0])
		{
			// The invariant culture makes "0.5" parse the same whatever the machine's locale.
			case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
			// The optional count is 1-based. For example, "tap btnOk 2" picks the second active
			// object named btnOk, counted in ActiveObjects order.
			case "tap": Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 1); break;
			case "level": Level(words[1]); break;
			case "drag": Drag(words.Skip(1).ToArray()); break;
			// Anything after "key" is ignored; it always presses Escape.
			case "key": Input.PressKey(KeyCode.Escape); Engine.Frame(); break;
			case "pause":
				// Focus is lost before the pause is sent, and resume sends them in the opposite
				// order.
				Engine.SendToAll("OnApplicationFocus", false);
				Engine.SendToAll("OnApplicationPause", true);
				break;
			case "resume":
				Engine.SendToAll("OnApplicationPause", false);
				Engine.SendToAll("OnApplicationFocus", true);
				break;
			case "show": Console.Write(Show()); break;
			case "quit": Quit = true; break;
			default: Console.WriteLine("unknown command: " + words[0]); break;
		}

		// A quit the game asks for while running a command ends the session like the quit command
		// does.
		if (Application.quitRequested)
			Quit = true;
		// Once Quit is set it stays set, so Program stops reading input after this.
		if (Quit)
			Engine.Quit();
	}

	void Tap(string name, int k)
	{
		List<GameObject> found = ActiveObjects().Where(go => go.name == name).ToList();
		if (found.Count < k)
		{
			Console.WriteLine("no active object named " + name + (k > 1 ? " #" + k : ""));
			return;
		}
		TapAt(found[k - 1].transform, InterfaceTapPoint);
	}

	static void TapAt(Transform target, Vector3 point)
	{
		// The target is set only for this one tap and cleared afterwards, so later presses go back
		// to normal. The press and the release each get their own frame, so the game sees a down
		// and then an up.
		Physics2D.target = target;
		Input.Press(point);
		Engine.Frame();
		Input.Release(point);
		Engine.Frame();
		Physics2D.target = null;
	}

	void Level(string id)
	{
		// Ordinary slots match their name or their map number as text. Episode locks match by name
		// only.
		GUI_Level level = ActiveObjects().Select(go => go.GetComponent<GUI_Level>())
			.FirstOrDefault(l => l != null && l.levelData != null && (l.levelData.name == id || (!l.levelData.isLockedLevelData && l.levelData.levelMapId.ToString() == id)));
		if (level == null)
		{
			Console.WriteLine("no level " + id + " on the map");
			return;
		}
		TapAt(level.transform, InterfaceTapPoint);
	}

	void Drag(string[] cells)
	{
		// A board exists only while a game mode is running.
		Table table = Gamelogic.Instance.gameMode != null ? Gamelogic.Instance.gameMode.table : null;
		if (table == null)
		{
			Console.WriteLine("no board");
			return;
		}
		List<Vector3> points = new List<Vector3>();
		foreach (string cell in cells)
		{
			// Each cell is written "i,j" with no spaces. An unknown cell stops the command before
			// anything is pressed, so no partial drag happens.
			string[] ij = cell.Split(',');
			Number n = table.GetNumber(int.Parse(ij[0]), int.Parse(ij[1]));
			if (n == null)
			{
				Console.WriteLine("no cell " + cell);
				return;
			}
			// Board cells live in world space; Input takes screen points.
			points.Add(Camera.main.WorldToScreenPoint(n.transform.position));
		}
		Input.Press(points[0]);
		Engine.Frame();
		// One frame per step lets each cell of the chain register before the next move.
		for (int i = 1; i < points.Count; i++)
		{
			Input.Move(points[i]);
			Engine.Frame();
		}
		Input.Release(points[points.Count - 1]);
		Engine.Frame();
	}

	/// <summary>
	/// The interface's objects, the topmost screen first: popups stack toward the camera.
	/// </summary>
	static IEnumerable<GameObject> ActiveObjects()
	{
		GUI2D gui = GUI2D.Instance;
		if (gui == null)
			return Enumerable.Empty<GameObject>();
		// Lower z is nearer the camera at z -100, so the topmost popup comes first. A name in a
		// popup is therefore counted before the same name on a screen behind it.
		IEnumerable<Transform> screens = Enumerable.Range(0, gui.transform.childCount).Select(gui.transform.GetChild).OrderBy(t => t.position.z);
		return screens.SelectMany(Descendants).Select(t => t.gameObject).Where(go => go.activeInHierarchy);
	}

	static IEnumerable<Transform> Descendants(Transform t)
	{
		// Depth-first: each parent comes before its children.
		yield return t;
		for (int i = 0; i < t.childCount; i++)
			foreach (Transform d in Descendants(t.GetChild(i)))
				yield return d;
	}

	public string Show()
	{
		StringBuilder sb = new StringBuilder();
		foreach (Transform screen in Descendants(GUI2D.Instance.transform))
		{
			GUI_Base gui = screen.GetComponent<GUI_Base>();
			if (gui != null && screen.gameObject.activeInHierarchy)
				ShowScreen(sb, gui);
			GUI_Loading loading = screen.GetComponent<GUI_Loading>();
			if (loading != null && screen.gameObject.activeInHierarchy)
				sb.AppendLine("[loading]");
		}
		return sb.ToString();
	}

	static void ShowScreen(StringBuilder sb, GUI_Base gui)
	{
		sb.AppendLine("[" + gui.GetType().Name + "]");
		List<string> texts = new List<string>();
		foreach (Transform t in Descendants(gui.transform))
		{
			// Texts under a map slot are left out here; ShowMap lists the slots instead.
			if (!t.gameObject.activeInHierarchy || OnMapSlot(t))
				continue;
			TextMesh text = t.GetComponent<TextMesh>();
			if (text != null && !string.IsNullOrEmpty(text.text))
				texts.Add(t.name + "=\"" + text.text.Replace("\n", " ").Trim() + "\"");
		}
		if (texts.Count > 0)
			sb.AppendLine("  texts: " + string.Join(" | ", texts));

		List<string> buttons = new List<string>();
		foreach (FieldInfo f in gui.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.FieldType == typeof(Transform) && f.Name.StartsWith("btn") && f.GetValue(gui) is Transform b && b.gameObject.activeInHierarchy)
				buttons.Add(f.Name);
		}
		if (buttons.Count > 0)
			sb.AppendLine("  buttons: " + string.Join(" ", buttons));

		if (gui is GUI_MainMenu)
			ShowMap(sb);
		if (gui is GUI_Ingame && Gamelogic.Instance.gameMode != null)
			ShowLevel(sb, Gamelogic.Instance.gameMode);
	}

	static bool OnMapSlot(Transform t)
	{
		for (; t != null; t = t.parent)
			if (t.GetComponent<GUI_Level>() != null)
				return true;
		return false;
	}

	/// <summary>
	/// Each map slot: its number with the stars won (3*), @ where the player is, - locked; episode
	/// locks by name, open or locked.
	/// </summary>
	static void ShowMap(StringBuilder sb)
	{
		List<string> slots = new List<string>();
		foreach (LevelData ld in LevelDatas.levelDatas)
		{
			if (ld.isLockedLevelData)
				slots.Add(ld.name + (User.IsLevelCompleted(ld.levelIdx) ? ":open" : ":locked"));
			else if (User.IsLevelCompleted(ld.levelIdx))
				slots.Add(ld.levelMapId + ":" + User.GetStarCountInLevel(ld.levelIdx) + "*");
			else
				slots.Add(ld.levelMapId + (ld.levelIdx == User.LastUnlockedLevel ? ":@" : ":-"));
		}
		sb.AppendLine("  map: " + string.Join(" ", slots));
		sb.AppendLine("  lives: " + (User.HasIAP_RemoveLives ? "unlimited" : User.Lives.ToString()));
	}

	static void ShowLevel(StringBuilder sb, GameMode mode)
	{
		LevelData ld = mode.GetLevelData();
		sb.AppendLine("  level " + ld.levelMapId + " (" + ld.name + "): moves " + mode.GetMoves() + ", score " + mode.GetScore()
			+ ", goals " + string.Join(", ", mode.goals.Select(g => g.type + " " + g.value + "/" + g.target))
			+ ", power-ups shuffle " + User.PowerUp_ShuffleCount + " hammer " + User.PowerUp_HammerCount + " joker " + User.PowerUp_JokerCount);
		if (mode.table == null || !mode.IsInited())
			return;
		sb.AppendLine("  board (i across, j down):");
		for (int j = 0; j < mode.table.size.dimensions.x; j++)
		{
			StringBuilder row = new StringBuilder("   ");
			for (int i = 0; i < mode.table.size.dimensions.y; i++)
				row.Append(Cell(mode.table.numbers[i, j]).PadLeft(5));
			sb.AppendLine(row.ToString());
		}
	}

	/// <summary>
	/// The value, then the special: ## wall, @ apple, J joker, b bomb with its timer, h v o x
	/// blasters, D1-D4 destructible walls, &lt; ^ one-way cells.
	/// </summary>
	static string Cell(Number n)
	{
		// A wall, an apple or a joker is shown alone, without the value.
		if (n.HasSpecial(Number.eSpecial.wall)) return "##";
		if (n.HasSpecial(Number.eSpecial.falling_item)) return "@";
		if (n.HasSpecial(Number.eSpecial.helper_joker)) return "J";
		string s = n.numValue.ToString();
		if (n.HasSpecial(Number.eSpecial.bomb)) s += "b" + n.bombTimer;
		if (n.HasSpecial(Number.eSpecial.blaster_hor)) s += "h";
		if (n.HasSpecial(Number.eSpecial.blaster_vert)) s += "v";
		if (n.HasSpecial(Number.eSpecial.blaster_round)) s += "o";
		if (n.HasSpecial(Number.eSpecial.blaster_cross)) s += "x";
		if (n.HasSpecial(Number.eSpecial.horizontal_way)) s += "<";
		if (n.HasSpecial(Number.eSpecial.vertical_way)) s += "^";
		// The destructible flags are consecutive bits starting at destructible_1. Each match
		// replaces the whole text, so the highest level set wins. For example, k = 3 tests
		// destructible_1 << 2.
		for (int k = 1; k <= 4; k++)
			if (n.HasSpecial((Number.eSpecial)((int)Number.eSpecial.destructible_1 << (k - 1)))) s = "D" + k;
		return s;
	}
}
