/*
 * Holds the game's tuning values: starting and maximum lives, powerup grants, recharge timers,
 * connection-length thresholds, scores, an ordered list of level data names, and a function that
 * maps a level number to a delay. Everything is static, so other code reads these values through
 * the class name and needs no instance. The const members are fixed, while the plain static fields
 * can be reassigned at runtime and every reader sees the new value.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameDatas : MonoBehaviour
{
    /// <summary>
    /// Equal to the maximum below, so a new user starts with full lives.
    /// </summary>
    public const int USER_STARTER_LIVES = 5;
    public const int USER_MAX_LIVES = 5;
    public const int USER_STARTER_POWERUP_SHUFFLE = 5;
    public const int USER_STARTER_POWERUP_HAMMER = 4;
    public const int USER_STARTER_POWERUP_JOKER = 3;
    /// <summary>
    /// Written as minutes times sixty, giving 1800; the day value below, 24*60*60, gives 86400 by
    /// the same scheme.
    /// </summary>
    public const int LIVES_RECHARGE_TIME = 30*60;
    public const int VIDEO_POWERUP_RECHARGE_TIME = 24*60*60;
    public const int NO_MORE_MOVES_TIME = 10;
    /// <summary>
    /// Evaluates to 600, ten minutes counted in seconds.
    /// </summary>
    public const int FB_SYNC_TIME_GAP = 10*60;
    public const int FB_LOGIN_NOTIFICATION_LEVEL_1 = 5;
    public const int FB_LOGIN_NOTIFICATION_LEVEL_2 = 25;

    public const int IAP_POWERUP_SHUFFLE = 5;
    public const int IAP_POWERUP_HAMMER = 5;
    public const int IAP_POWERUP_JOKER = 5;

    /// <summary>
    /// Four ascending thresholds: 6, 9, 12 and 20.
    /// </summary>
    public const int CONNECTION_BONUS_LENGTH_1 = 6;
    public const int CONNECTION_BONUS_LENGTH_2 = 9;
    public const int CONNECTION_BONUS_LENGTH_3 = 12;
    public const int CONNECTION_BONUS_LENGTH_4 = 20;

    public const int FIRST_AD_LEVEL = 8;

    /// <summary>
    /// These rewards are static fields rather than const, so they can be changed while the game
    /// runs.
    /// </summary>
    public static int NO_MORE_MOVE_VIDEO_REWARD_MOVE = 2;
    public static int NO_MORE_MOVE_IAP_REWARD_MOVE = 5;
    public static int NO_MORE_MOVE_VIDEO_REWARD_POWERUP = 0;
    public static int NO_MORE_MOVE_IAP_REWARD_POWERUP = 2;

    public static int UNKLOCK_LEVELS_VIDEO_REWARD_POWERUP = 0;

    public static int NOOB_PLAYER_REWARD_POWERUP = 0;

    public static int RESULT_VIDEO_REWARD_POWERUP = 1;
    public static int RESULTFAILED_VIDEO_REWARD_POWERUP =  1;

    /// <summary>
    /// Takes the current value of NO_MORE_MOVES_TIME when the class is initialized, so it starts at
    /// 10 and is a separate field from then on.
    /// </summary>
    public static int IAP_POWERUP_RANDOMPACK_COUNT = NO_MORE_MOVES_TIME;

    /// <summary>
    /// 6 * 3600 gives 21600, six hours in seconds.
    /// </summary>
    public const int CHALLENGE_RECHARGE_TIME = 6 * 3600;
    public static int CHALLENGE_REWARD_POWERUP_COUNT = 1;

    public const int FallingItemScore = 500;
    public const int BlasterScore = 250;
    /// <summary>
    /// A float, so it can scale a score without integer truncation.
    /// </summary>
    public const float GAMEOVER_BLASTER_SCORE_MULTIPLIER = 5;

    /// <summary>
    /// Has 21 entries, so the valid indices run from 0 to 20; indices 0 and 1 both give 0, index 2
    /// gives 50 and index 20 gives 3000. Reading index 21 or higher throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static List<int> connectionScores = new List<int>(){0,0,50,75,100,150,200,300,450,600,750,850,1000,1300,1600,1800,2000,2200,2500,2700,3000};
    /// <summary>
    /// Level data names in a fixed sequence; a lookup by position returns the name at that place,
    /// for example index 0 gives the first tutorial entry.
    /// </summary>
    public static List<string> levelDataSortedNames = new List<string>() {
    "tutorial_final_01_teszt",
    "KZ_Tut_Lvl_2",
    "KZ_Tut_Lvl_4",
    "KZ_Tut_Lvl_5",
    "KZ_Tut_Lvl_7" ,
    "anu_tut_powerupShuffle",
    "anu_09_4x6_wall_2",
    "zsoo_28_5x5_wall",
    "anu_04",
    "zsoo_easy_falling_01_4x4",
    "anu_03_apple",
    "zsoo_easy_falling_02_6x6",
    "kz_07_5x5",
    "anu_01_apple",
    "anu_tut_powerupHammer",
    "lock_01",
    "anu_07_5x5_wall",
    "zsoo_20_5x5_wall",
    "anu_tut_loop1",
    "KZ_Tut_loop",
    "zsoo_03_5x5_wall",
    "anu_06",
    "anu_02_apple",
    "anu_05",
    "anu_11_6x2",
    "anu_07",
    "anu_destr_01",
    "anu_09",
    "anu_06_wall",
    "anu_10",
    "zsoo_easy_falling_06_6x6",
    "lock_02",
    "anu_11",
    "anu_tut_powerupJoker",
    "zsoo_easy_falling_03_6x6_destructible1",
    "zsoo_falling_04_6x6_destructible1",
    "zsoo_35_6x6_destructible1",
    "zsoo_18_6x6_wall",
    "anu_3x3",
    "zsoo_28_5x5_wall_2",
    "zsoo_32_6x6_destructible1",
    "zsoo_easy_falling_07_5x5",
    "zsoo_25_6x6_destructible2_destructible3",
    "anu_16",
    "anu_14",
    "anu_13",
    "kz_12_6x6_zeros_and_ones",
    "lock_03",
    "anu_15",
    "anu_tut_bomb",
    "zsoo_easy_04_6x6_bomb",
    "zsoo_15_5x5_wall_bomb",
    "zsoo_05_4x6_wall_bomb",
    "zsoo_26_6x6_destructible2_destructible3",
    "anu_17",
    "zsoo_37_6x6_bomb",
    "anu_18",
    "anu_20",
    "anu_19",
    "zsoo_falling_01_5x5_destructible2",
    "zsoo_39_6x6_bomb_destructible1",
    "anu_21",
    "zsoo_falling_08_6x5_destructible1_destructible3",
    "lock_04",
    "zsoo_new_01_bomb",
    "zsoo_falling_10_5x6_destructible1_destructible2_destructible3",
    "zsoo_21_5x5_bomb_destructible2",
    "zsoo_easy_08_6x6_destructible1",
    "kz_13_6x6_bomb_destructibles",
    "zsoo_10_5x5_bomb_destructible1",
    "zsoo_11_4x4_wall_destructible2",
    "zsoo_new_05_bomb",
    "zsoo_new_03_bomb",
    "zsoo_new_04_bomb",
    "lock_05",
    "zsoo_tut_collectnumber",
    "zsoo_new_02_bomb_collectnumber",
    "zsoo_new_06_collectnumber",
    "zsoo_new_07_bomb_destructible",
    "zsoo_new_12",
    "zsoo_new_09_bomb_collectnumber",
    "zsoo_new_10_falling",
    "zsoo_new_11_falling_bomb",
    "zsoo_new_08_collectnumber",
    "zsoo_new_13_collectnumber_bomb",
    "lock_06",
    "zsoo_new_14_bomb_destructible",
    "zsoo_new_15_smile",
    "zsoo_new_16_falling_destructible",
    "zsoo_new_17_destructible",
    "zsoo_new_18_falling_collectnumber",
    "zsoo_new_19_falling",
    "zsoo_new_20_collectnumber",
    "zsoo_new_21_bomb_destructible",
    "zsoo_new_22_collectnumber",
    "zsoo_new_23_bomb_destructible",
    "lock_07",
    "zsoo_tut_collectblaster",
    "zsoo_new_24_collectblaster",
    "zsoo_new_25_collectblaster",
    "zsoo_new_26_falling_collectblaster",
    "zsoo_new_27_collectblaster",
    "zsoo_new_28_falling_collectnumber",
    "zsoo_08_5x5_bomb_destructible3",
    "zsoo_falling_09_6x6_destructible1_destructible2",
    "zsoo_04_6x6_wall_destructible1",
    "zsoo_falling_02_6x6",
    "lock_08",
    "kz_02_6x3_bomb",
    "zsoo_01_5x5_wall_bomb",
    "zsoo_27_6x6_destructible1_destructible3",
    "zsoo_38_5x5_bomb",
    "zsoo_new_29_collectnumber",
    "zsoo_new_30_collectnumber",
    "zsoo_new_31_bomb",
    "zsoo_new_32_collectblaster",
    "zsoo_new_33_collectnumber",
    "zsoo_new_34_collectblaster",
    "lock_09",
    "zsoo_new_35",
    "zsoo_new_36_collectblaster",
    "zsoo_new_37_falling_collectblaster",
    "zsoo_new_38_falling",
    "zsoo_new_39"};

    /// <summary>
    /// Checks the thresholds in ascending order, so the first bound the level is below decides the
    /// result: level 2 gives 5, levels 3 to 9 give 10, levels 10 to 29 give 15, and 30 or more
    /// gives 25. Negative levels fall into the first branch and also give 5. The middle bound is
    /// NO_MORE_MOVES_TIME, which is 10.
    /// </summary>
    public static float TimeToHighlightingNumber( int level) {
        if ( level < 3)
            return 5.0f;
        else if(level < NO_MORE_MOVES_TIME)
            return 10.0f;
        else if(level < 30)
            return 15.0f;
        else
            return 25.0f;
    }

}
