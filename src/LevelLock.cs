/// <summary>
/// Level data marked as locked, carrying only the given name.
/// </summary>
public class LevelLock : LevelData
{
    public LevelLock(string name)
    {
        this.name = name;

        isLockedLevelData = true;
    }
}
