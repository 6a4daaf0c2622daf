/*
 * Declares two enums with no behaviour: eEvent names level outcomes, button taps and other
 * actions, and eNewContent names kinds of content grouped as tutorial, tiles, powerups and goals.
 */
using UnityEngine;
using UnityEngine.UI;

public enum eEvent {
	LevelCompelted,
	LevelFailed,
	PowerupUsed,
	RateButtonTapped,
	MoreGamesButtonTapped,
	FacebookLikeTapped,
	FacebookLoginTapped,
	RestorePurchasesTapped,
	NotificationsSwitched,
	LanguageSwitched,
	CreditsTapped,
	BlasterUsed,
	ExtraMoveVideo,
	ExtraMoveIAP,
	FacebookLoginPopupShown,
	ResultsLikeRate,
	ResultsVideoForPowerup,
	ResultsFailedVideoForPowerup,
}

public enum eNewContent
{
	/// <summary>
	/// none is first, so it has value 0, which is the default of any unassigned eNewContent field.
	/// </summary>
	none,
	// tutorial
	tutorial1,
	tutorial_1_target,
	tutorial_blaster,
	tutorial_moves,

	// tiles
	destructable_wall,
	bomb,
	bomb2,
	bomb3,
	horizontal_vertical_way,
	joker,
	falling_item, 
	loop, 
	loop2, 
    loopFirstlook,

	// powerups
	powerup_shuffle,
	powerup_hammer,
	powerup_hammer2, 
	powerup_joker,
	powerup_joker2,

	// goals
	double_goals,
	newgoal_wall, 
	newgoal_collectnumbers,
	newgoal_collectblasters,
}
