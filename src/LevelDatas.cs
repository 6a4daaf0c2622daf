using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public partial class LevelDatas : MonoBehaviour
{
    public static string testLevel;
    /// <summary>
    /// Static, so one list is shared by every LevelDatas instance and survives scene loads.
    /// </summary>
    public static List<LevelData> levelDatas    = new List<LevelData>();
    public static List<LevelData> levelDatasTemp= new List<LevelData>();
}
