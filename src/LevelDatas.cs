/*
 * Loads every level from an XML text asset at startup, turns each entry into a LevelData, and
 * publishes them in a fixed play order as static lists. Awake deserializes into the nested entry
 * classes, calls ToLevelData on each, then numbers levels and episodes while walking
 * GameDatas.levelDataSortedNames. Lock names in that order produce LevelLock objects that close an
 * episode.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public partial class LevelDatas : MonoBehaviour
{
    public static string testLevel;
    /// <summary>
    /// Shared level list in play order, filled by Awake; it includes the lock entries.
    /// </summary>
    public static List<LevelData> levelDatas    = new List<LevelData>();
    public static List<LevelData> levelDatasTemp= new List<LevelData>();

    /// <summary>
    /// Reads every level from Resources/LevelDatas.xml and lays them out in the order of
    /// GameDatas.levelDataSortedNames; lock_NN names are episode locks.
    /// </summary>
    void Awake()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LevelFile));
        LevelFile file = (LevelFile)serializer.Deserialize(new System.IO.StringReader(Resources.Load<TextAsset>("LevelDatas").text));

        // If two entries share a name, the later one in the file wins.
        Dictionary<string, LevelData> byName = new Dictionary<string, LevelData>();
        foreach (LevelEntry entry in file.levels)
        {
            byName[entry.name] = entry.ToLevelData();
        }

        levelDatas = new List<LevelData>();
        // mapId is pre-incremented, so playable levels are numbered from 1 and locks get no map
        // id. For example, the order A, B, lock_01, C gives map ids 1, 2, -, 3 and episodes 0, 0,
        // 0, 1.
        int mapId = 0;
        int episode = 0;
        foreach (string name in GameDatas.levelDataSortedNames)
        {
            // A sorted name that is missing from the XML throws KeyNotFoundException here.
            LevelData ld = name.StartsWith("lock_") ? new LevelLock(name) : byName[name];
            ld.levelIdx = levelDatas.Count;
            ld.episodeId = episode;
            // The lock takes the current episode before the counter advances, so it ends its
            // episode.
            if (ld.isLockedLevelData)
                episode++;
            else
                ld.levelMapId = ++mapId;
            levelDatas.Add(ld);
        }
        // This is a separate list holding the same LevelData objects, so reordering it leaves
        // levelDatas intact but edits to an entry show in both.
        levelDatasTemp = new List<LevelData>(levelDatas);

        CheckLevelDatas();
    }

    [XmlRoot("Levels")]
    public class LevelFile
    {
        [XmlElement("Level")] public List<LevelEntry> levels = new List<LevelEntry>();
    }

    /// <summary>
    /// size is "rows columns" (tableSize x and y); stars are the three star scores; a cell's at is
    /// "i,j" and a path's cells are "i,j i,j ...".
    /// </summary>
    public class LevelEntry
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string size;
        [XmlAttribute] public int min;
        [XmlAttribute] public int max;
        [XmlAttribute] public int moves;
        [XmlAttribute] public string stars;
        [XmlElement("Goal")] public List<GoalEntry> goals = new List<GoalEntry>();
        [XmlElement("Cell")] public List<CellEntry> cells = new List<CellEntry>();
        [XmlElement("Special")] public List<SpecialEntry> specials = new List<SpecialEntry>();
        [XmlElement("Path")] public List<PathEntry> paths = new List<PathEntry>();

        public LevelData ToLevelData()
        {
            // For example, "9 7" gives a Vector2 of (9, 7); both parts must parse as ints or
            // int.Parse throws.
            string[] s = size.Split(' ');
            List<LevelData.LevelGoal> goalList = goals.ConvertAll(g => new LevelData.LevelGoal(g.type, g.target));
            List<int> starList = new List<string>(stars.Split(' ')).ConvertAll(int.Parse);

            // The table stays null when the level has no Cell elements. A repeated "at" keeps the
            // last cell.
            Dictionary<CellIndex, LevelData.StartTableData> table = null;
            if (cells.Count > 0)
            {
                table = new Dictionary<CellIndex, LevelData.StartTableData>();
                foreach (CellEntry c in cells)
                    table[ParseCell(c.at)] = new LevelData.StartTableData(c.value, c.special, c.timer);
            }

            List<LevelData.LevelSpecialItem> specialList = null;
            if (specials.Count > 0)
                specialList = specials.ConvertAll(sp => new LevelData.LevelSpecialItem(sp.special, sp.start, sp.later));

            // Unlike table and specialList, this map is never null. It is keyed by move, and a
            // repeated move keeps the last path.
            Dictionary<int, List<CellIndex>> fixConn = new Dictionary<int, List<CellIndex>>();
            foreach (PathEntry p in paths)
                fixConn[p.move] = new List<string>(p.cells.Split(' ')).ConvertAll(ParseCell);

            return new LevelData(name, new Vector2(int.Parse(s[0]), int.Parse(s[1])), min, max, moves, goalList, starList, table, specialList, fixConn);
        }

        static CellIndex ParseCell(string at)
        {
            // For example, "3,5" gives CellIndex(3, 5). Missing or non-numeric parts throw.
            string[] ij = at.Split(',');
            return new CellIndex(int.Parse(ij[0]), int.Parse(ij[1]));
        }
    }

    public class GoalEntry
    {
        /// <summary>
        /// XmlSerializer reads this attribute as the enum member's name.
        /// </summary>
        [XmlAttribute] public LevelData.LevelGoal.eType type;
        [XmlAttribute] public int target;
    }

    public class CellEntry
    {
        [XmlAttribute] public string at;
        [XmlAttribute] public int value;
        [XmlAttribute] public Number.eSpecial special;
        [XmlAttribute] public int timer;
    }

    public class SpecialEntry
    {
        [XmlAttribute] public Number.eSpecial special;
        [XmlAttribute] public int start;
        [XmlAttribute] public int later;
    }

    public class PathEntry
    {
        [XmlAttribute] public int move;
        [XmlAttribute] public string cells;
    }
}
