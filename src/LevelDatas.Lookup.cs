/*
 * Static lookups over the levelDatas list and its levelDatasTemp counterpart: by index, by name,
 * by first appearance of a special, and by locked-level boundaries. Entries flagged
 * isLockedLevelData split the list into episodes, and completion of those entries is read from
 * User. CheckLevelDatas checks the temp list against GameDatas.levelDataSortedNames and logs
 * errors rather than throwing.
 */
using UnityEngine; 
using System.Collections.Generic;

[System.Serializable]
public partial class LevelDatas : MonoBehaviour
{

    /// <summary>
    /// egy adott boost/elem eloszor hol tunt fel?
    /// </summary>
    public static string GetFirstLevelNameBySpecialId(Number.eSpecial specialId)
    {
        // Levels are scanned in list order, start table before special items, and the first level
        // with an entry whose flags contain every bit of specialId wins; with no match the result
        // is string.Empty.
        for (int i = 0; i < levelDatas.Count; i++)
        {
            //elso tablabol
            if(levelDatas[i].startTableSettings != null)
            {
                foreach (KeyValuePair<CellIndex, LevelData.StartTableData> startTableData in levelDatas[i].startTableSettings)
                {
                    if ((startTableData.Value.special & specialId) == specialId)
                    {
                        return levelDatas[i].name;
                    }
                }
            }

            //special item-blokkbol
            if (levelDatas[i].specialItems != null)
            {
                foreach (LevelData.LevelSpecialItem specialItemBlock in levelDatas[i].specialItems)
                {
                    if ((specialItemBlock.special & specialId) == specialId)
                    {
                        return levelDatas[i].name;
                    }
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// elerheto-e az adott levelIdx-u palya?
    /// </summary>
    public static bool IsEpisodeUnlocked(int lvl)
    {
        // bejarjuk a negativ iranyban a mostani palyaig
        for (int i = lvl - 1; i >= 0; i--)
        {
            //ha TALALUNK egy locked episode-ot, 
            //akkor nezuk, hogy ertuk-e el
            if (levelDatas[i].isLockedLevelData)
            {
                // Only the nearest locked entry before lvl decides. Example: lvl 7 with a locked
                // entry at 5 is unlocked exactly when level 5 is completed; lvl itself is not
                // examined.
                return User.IsLevelCompleted(i);
            }
        }
        //ha nem volt locked level akkor alapbol ELERHETOvel terunk vissza
        return true;
    }


    public static LevelData GetLevelData(int lvl)
	{
		// Indexes out of range, negatives included, return null.
		if(levelDatas.Count > lvl && lvl >= 0)
			return levelDatas[lvl];
		else
			return null;
	}

	public static LevelData GetLevelDataTempByName(string name)
	{
		foreach(LevelData ld in levelDatasTemp)
		{
			if(ld.name == name)
			{
				return ld;
			}
		}
		return null;
	}

	public static int GetLevelDataTempIndexByName(string name)
	{
		int index = 0;
		foreach(LevelData ld in levelDatasTemp)
		{
			if(ld.name == name)
			{
				return index;
			}
			index++;
		}
		// A missing name also gives 0, the same result as a match on the first entry.
		return 0;
	}

    public static LevelData GetLevelDataByName(string name)
    {
        foreach (LevelData ld in levelDatas)
        {
            if (ld.name == name)
            {
                return ld;
            }
        }
        return null;
    }

    public static int GetUnlockedLevelCount(int lvl)
	{
		int count = 0;
		// Counts the non-locked levels right after lvl, up to the next locked one. Example: lvl 2
		// with levels 3 and 4 open and level 5 locked returns 2.
		for(int i = lvl + 1; i < levelDatas.Count; i++)
		{
			if(!levelDatas[i].isLockedLevelData)
				count++;
			else
				return count;
		}
		return count;
	}

	/// <summary>
	/// Checks the level datas.
	/// </summary>
	public static void CheckLevelDatas()
	{
		foreach(string s in GameDatas.levelDataSortedNames)
		{
			LevelData ld = LevelDatas.GetLevelDataTempByName(s);
			// Missing names are only logged. For non-locked levels the three star limits must rise
			// strictly, so starScoreLimits needs at least three entries.
			if(ld == null)
			{
				Debug.LogError("A '" + s + "' nevu palyahoz nincs megfelelo a LevelDatasban!!!");
			}
			else if(!ld.isLockedLevelData)
				if(ld.starScoreLimits[0] >= ld.starScoreLimits[1] || ld.starScoreLimits[1] >= ld.starScoreLimits[2])
				{
					Debug.LogError("A " + ld.levelMapId + " palya csillagai nincsenek jol beallitva!!!");
				}

		}
	}
}
