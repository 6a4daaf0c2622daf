/*
 * Holds the catalogue of new-content announcements: each entry pairs an eNewContent id with
 * localization keys for its title and description and, for some ids, the level where it is shown.
 * The catalogue is built once, on the first read of Contents, and every lookup scans it in
 * insertion order. IsNewContentOnLevel decides whether an entry is shown on a given level. The
 * powerup checks compare a level index with the index of the level named by the powerup's entry,
 * looked up through LevelDatas.
 */
using System.Collections.Generic;

public class NewContent
{
    public eNewContent ID;
    public string title;
    public string description;

    public string UnlockLevelName = string.Empty; //ha ures, akkor minden eleresnel mutassa
    // ha a levelname egyezik
    //meg kell ebben a palyaban lenni hogy amugy mukodjon is ha elerheto!


    private static List<NewContent> _contents = null;
    /// <summary>
    /// Only the ids named in the switch get an UnlockLevelName; every other id, such as tutorial1
    /// or bomb, keeps the empty default.
    /// </summary>
    public NewContent(eNewContent id, string title, string description)
    {
        ID = id;
        this.title = title;
        this.description = description;


        #region LevelToUnlock
        switch (id)
        {
            //itt beallitjuk, hogy melyik levelben mutatjuk az uj contentet
            //PowerUps
            #region powerups
            case eNewContent.powerup_shuffle:
                UnlockLevelName = "anu_tut_powerupShuffle";
                break;
            case eNewContent.powerup_hammer:
                UnlockLevelName = "anu_tut_powerupHammer";
                break;
            // Shares the hammer level name, so GetNewContent with that name returns the
            // powerup_hammer entry, which is added to Contents first.
            case eNewContent.powerup_hammer2:
                UnlockLevelName = "anu_tut_powerupHammer"; ;
                break;
            case eNewContent.powerup_joker:
                UnlockLevelName = "anu_tut_powerupJoker";
                break;
            // Same sharing as the hammer pair: a lookup by this name finds powerup_joker.
            case eNewContent.powerup_joker2:
                UnlockLevelName = "anu_tut_powerupJoker";
                break;
            #endregion
            //------------------------------------------------------
            //Destructable
            #region destructable
            case eNewContent.destructable_wall:
                UnlockLevelName = "anu_destr_01";
                break;
            #endregion
            //------------------------------------------------------
            //Loop-gates
            #region loop
            case eNewContent.loop:
                UnlockLevelName = "anu_tut_loop1";
                break;

            #endregion
            //------------------------------------------------------
        }
        #endregion

    }



    #region Properties
    public string Title
    {
        get
        {
            // Localized on each read, so the stored fields stay as keys.
            return Localization.Localize(title);
        }
    }
    public string Description
    {
        get
        {
            return Localization.Localize(description);
        }
    }
    public static List<NewContent> Contents
    {
        get
        {
            // Built lazily on first access and kept for the rest of the run; entries are only ever
            // added here.
            if (_contents == null)
            {
                _contents = new List<NewContent>();

                //TUTORIAL
                //---------------------------------------------------------
                //---------------------------------------------------------
                //tutorial
                _contents.Add(new NewContent(eNewContent.tutorial1, "NEWCONTENT_tutorial_1_title", "NEWCONTENT_tutorial_1_desc"));
                _contents.Add(new NewContent(eNewContent.tutorial_1_target, "NEWCONTENT_target_title", "NEWCONTENT_target_desc"));
                _contents.Add(new NewContent(eNewContent.tutorial_blaster, "NEWCONTENT_blaster_title", "NEWCONTENT_blaster_desc"));
                _contents.Add(new NewContent(eNewContent.tutorial_moves, "NEWCONTENT_moves_title", "NEWCONTENT_moves_desc"));
                _contents.Add(new NewContent(eNewContent.falling_item, "NEWCONTENT_falling_title", "NEWCONTENT_falling_desc"));


                #region Gates
                //---------------------------------------------------------
                //---------------------------------------------------------
                //Loop-gates
                _contents.Add(new NewContent(eNewContent.loop, "NEWCONTENT_loop_title", "NEWCONTENT_loop_desc"));
                _contents.Add(new NewContent(eNewContent.loop2, "NEWCONTENT_loop2_title", "NEWCONTENT_loop2_desc"));
                _contents.Add(new NewContent(eNewContent.loopFirstlook, "NEWCONTENT_loopfirstlook_title", "NEWCONTENT_loopfirstlook_desc"));
                //---------------------------------------------------------
                #endregion

                #region Destructables
                //---------------------------------------------------------
                _contents.Add(new NewContent(eNewContent.destructable_wall, "NEWCONTENT_destructible_title", "NEWCONTENT_destructible_desc"));
                //---------------------------------------------------------
                #endregion

                #region Bomb
                _contents.Add(new NewContent(eNewContent.bomb, "NEWCONTENT_bomb_title", "NEWCONTENT_bomb_desc"));
                _contents.Add(new NewContent(eNewContent.bomb2, "NEWCONTENT_bomb2_title", "NEWCONTENT_bomb2_desc"));
                _contents.Add(new NewContent(eNewContent.bomb3, "NEWCONTENT_bomb3_title", "NEWCONTENT_bomb3_desc"));
                #endregion

                #region Way
                _contents.Add(new NewContent(eNewContent.horizontal_vertical_way, "NEWCONTENT_way_title", "NEWCONTENT_way_desc"));
                #endregion

                #region PowerUps
                //---------------------------------------------------------
                _contents.Add(new NewContent(eNewContent.powerup_shuffle, "NEWCONTENT_shuffle_title", "NEWCONTENT_shuffle_desc"));
                _contents.Add(new NewContent(eNewContent.powerup_hammer, "NEWCONTENT_hammer_title", "NEWCONTENT_hammer_desc"));
                _contents.Add(new NewContent(eNewContent.powerup_hammer2, "NEWCONTENT_hammer2_title", "NEWCONTENT_hammer2_desc"));
                _contents.Add(new NewContent(eNewContent.powerup_joker, "NEWCONTENT_joker_title", "NEWCONTENT_joker_desc"));
                _contents.Add(new NewContent(eNewContent.powerup_joker2, "NEWCONTENT_joker2_title", "NEWCONTENT_joker2_desc"));
                //---------------------------------------------------------
                #endregion

                #region Goals
                //---------------------------------------------------------
                //uj goal-ok
                _contents.Add(new NewContent(eNewContent.double_goals, "NEWCONTENT_doublegoal_title", "NEWCONTENT_doublegoal_desc"));
                //uj goal-ok
                //wall
                _contents.Add(new NewContent(eNewContent.newgoal_wall, "NEWCONTENT_goal_wall_title", "NEWCONTENT_goal_wall_desc"));
                //collectnumbers
                _contents.Add(new NewContent(eNewContent.newgoal_collectnumbers, "NEWCONTENT_goal_collectnumbers_title", "NEWCONTENT_goal_collectnumbers_desc"));
                //---------------------------------------------------------
                //blasternumbers
                _contents.Add(new NewContent(eNewContent.newgoal_collectblasters, "NEWCONTENT_goal_collectblasters_title", "NEWCONTENT_goal_collectblasters_desc"));
                //---------------------------------------------------------
                #endregion
            }
            return _contents;
        }
    }
    #endregion

    #region Methods
    public static NewContent GetNewContent(string levelName)
    {
        // The first match in Contents order wins.
        foreach (NewContent content in Contents)
        {
            if (content.UnlockLevelName == levelName)
            {
                return content;
            }
        }

        return null;
    }

    public static NewContent GetNewContent(eNewContent id)
    {
        foreach (NewContent content in Contents)
        {
            // Each id is added once, so this finds the single entry for that id or returns null.
            if (content.ID == id)
            {
                return content;
            }
        }

        return null;
    }

    public static bool IsNewContentOnLevel(eNewContent id, LevelData ld)
    {
        // id must be present in Contents, because the result is dereferenced directly. An entry
        // with an empty UnlockLevelName counts on every level; either way the level must not be
        // completed yet.
        NewContent c = GetNewContent(id);
        return (c.UnlockLevelName == string.Empty || c.UnlockLevelName == ld.name) && !User.IsLevelCompleted(ld.levelIdx);
    }

    /// <summary>
    /// ha van legalabb egy powerup engedelyezve
    /// </summary>
    public static bool HasEnabledPowerUp(int levelIdx)
    {
        
        // Checked in the order shuffle, hammer, joker, stopping at the first one that is enabled.
        if (IsShufflePowerupEnabled(levelIdx))
        {
            return true;
        }

        if (IsHammerPowerupEnabled(levelIdx))
        {
            return true;
        }

        if (IsJokerPowerupEnabled(levelIdx))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// elerheto-e ebben a palyaban a shuffle
    /// </summary>
    public static bool IsShufflePowerupEnabled(int levelIdx)
    {
        // Enabled from the unlock level onward. Example: if the shuffle level has levelIdx 12,
        // indexes 12 and higher return true and 11 returns false. The unlock level name must exist
        // in levelDatas.
        return levelIdx >= LevelDatas.GetLevelDataByName(NewContent.GetNewContent(eNewContent.powerup_shuffle).UnlockLevelName).levelIdx;
    }

    /// <summary>
    /// elerheto-e ebben a palyaban a hammer
    /// </summary>
    public static bool IsHammerPowerupEnabled(int levelIdx)
    {
        // Uses powerup_hammer's level only; powerup_hammer2 plays no part here.
        return levelIdx >= LevelDatas.GetLevelDataByName(NewContent.GetNewContent(eNewContent.powerup_hammer).UnlockLevelName).levelIdx;
    }

    /// <summary>
    /// elerheto-e ebben a palyaban a joker
    /// </summary>
    public static bool IsJokerPowerupEnabled(int levelIdx)
    {
        // Same rule, using the joker tutorial level.
        return levelIdx >= LevelDatas.GetLevelDataByName(NewContent.GetNewContent(eNewContent.powerup_joker).UnlockLevelName).levelIdx;
    }
    #endregion
}
