/*
 * Keeps a static list of hints, each a localization key paired with a minimum level, and picks a
 * random hint the given level allows. Hint text is localized only when read.
 */
using System.Collections.Generic;

public class HintSystem
{
    private static List<Hint> _hints = null;

    public static List<Hint> Hints
    {
        get
        {
            // Built once on first read. Later reads return the same list instance.
            if (_hints == null)
            {
                _hints = new List<Hint>();
                _hints.Add(new Hint("HINT_BLASTER_1", 10));
                _hints.Add(new Hint("HINT_BLASTER_2", 10));
                _hints.Add(new Hint("HINT_BOMB_1", 10));
                _hints.Add(new Hint("HINT_WATCH_VIDEO_1", 10));
                _hints.Add(new Hint("HINT_GENERAL_1", 1));
                _hints.Add(new Hint("HINT_LIFE_RECHARGE", 1));
                _hints.Add(new Hint("HINT_WATCH_VIDEO_2", 1));
                _hints.Add(new Hint("HINT_LONG_CONNECTION_1", 1));
                _hints.Add(new Hint("HINT_GENERAL_3", 1));
                _hints.Add(new Hint("HINT_LOOP_1", 15));
                _hints.Add(new Hint("HINT_LOOP_2", 18));
            }

            return _hints;
        }
    }

    public static Hint GetRandomHint(int level)
    {
        Hint hint = null;
        while (true)
        {
            // The integer overload of Range excludes its upper bound, so the index runs from 0 to
            // Count - 1.
            hint = Hints[UnityEngine.Random.Range(0, Hints.Count)];
            // A hint is allowed one level early. For example, level 9 accepts hints requiring 10,
            // while level 0 still accepts those requiring 1. Picks that fail are simply redrawn.
            if (hint.RequiredLevel <= level + 1)
            {
                break;
            }
        }

        return hint;
    }
}

public class Hint
{
    public string text;
    public int RequiredLevel;

    public Hint(string text, int requiredLevel)
    {
        this.text = text;
        RequiredLevel = requiredLevel;
    }

    public string Text
    {
        get
        {
            // The field holds the key, so the localized string is looked up on every read.
            return Localization.Localize(text);
        }
    }
}
