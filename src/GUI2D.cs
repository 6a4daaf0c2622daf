/*
 * Owns one instance of every game screen and popup and feeds them shared per-frame tap and
 * screen-size information. Awake clones each prefab under this object and publishes the component
 * through the static Instance. Each frame, Update first turns a short press and release into
 * tappedObject, which the screens read in their own Update, and then checks for a resolution
 * change and tells the screens to redo their layout. HideAll, CheckInternet and
 * ShowPowerupRewardGUI are helpers that other code calls to switch every screen off, gate network
 * actions and pick which reward popup to show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUI2D : MonoBehaviour
{
	#region fields
	/// <summary>
	/// Set in Awake and read by every screen. If more than one GUI2D wakes, the last one to run
	/// Awake is the one kept.
	/// </summary>
	public static GUI2D Instance;
	
	#region gui prefabs
	/// <summary>
	/// Prefabs assigned in the inspector. Awake clones each one into the matching hidden field
	/// below, so a missing prefab makes Instantiate fail during Awake.
	/// </summary>
	public GUI_MainMenu p_guiMainMenu;
	public GUI_Ingame p_guiIngame;
	public GUI_Results p_guiResults;
	public GUI_Results_Failed p_guiResultsFailed;
	public GUI_NoMoreMoves p_guiNoMoreMoves;
	public GUI_InfoPopup p_guiInfoPopup;
	public GUI_Options p_guiOptions;
	public GUI_BuyPowerUp p_guiBuyPowerUp;
	public GUI_NoMoreLives p_guiNoMoreLives;
	public GUI_Ingame_Start p_guiIngameStart;
	public GUI_Credits p_guiCredits;
	public GUI_Reward p_guiReward;
	public GUI_RewardMore p_guiRewardMore;
	public GUI_UnlockLevels p_guiUnlockLevels;
	public GUI_FacebookLogin p_guiFacebookLogin;
	public GUI_ConfirmRestart p_guiConfirmRestart;
	public GUI_TutorialPopup p_guiTutorialPopup;
	public GUI_TutorialSimplePopup p_guiTutorialSimplePopup;
	public GUI_QuitPopup p_guiQuitPopup;
	public GUI_Rules p_guiRules;
	public GUI_Loading p_guiLoading;
	[HideInInspector]
	public GUI_MainMenu guiMainMenu;
	[HideInInspector]
	public GUI_Ingame guiIngame;
	[HideInInspector]
	public GUI_Results guiResults;
	[HideInInspector]
	public GUI_Results_Failed guiResultsFailed;
	[HideInInspector]
	public GUI_NoMoreMoves guiNoMoreMoves;
	[HideInInspector]
	public GUI_InfoPopup guiInfoPopup;
	[HideInInspector]
	public GUI_Options guiOptions;
	[HideInInspector]
	public GUI_BuyPowerUp guiBuyPowerUp;
	[HideInInspector]
	public GUI_NoMoreLives guiNoMoreLives;
	[HideInInspector]
	public GUI_Ingame_Start guiIngameStart;
	[HideInInspector]
	public GUI_Credits guiCredits;
	[HideInInspector]
	public GUI_Reward guiReward;
	[HideInInspector]
	public GUI_RewardMore guiRewardMore;
	[HideInInspector]
	public GUI_UnlockLevels guiUnlockLevels;
	[HideInInspector]
	public GUI_FacebookLogin guiFacebookLogin;
	[HideInInspector]
	public GUI_ConfirmRestart guiConfirmRestart;
	[HideInInspector]
	public GUI_TutorialPopup guiTutorialPopup;
	[HideInInspector]
	public GUI_TutorialSimplePopup guiTutorialSimplePopup;
	[HideInInspector]
	public GUI_QuitPopup guiQuitPopup;
	[HideInInspector]
	public GUI_Rules guiRules;
	[HideInInspector]
	public GUI_Loading guiLoading;
	#endregion
	
	/// <summary>
	/// The transform hit by this frame's tap, or null. It is reset at the start of each GUI2D
	/// Update and kept until the next one, so every screen's Update sees a given tap exactly once,
	/// whatever order Unity runs the scripts in.
	/// </summary>
	[HideInInspector]
	public Transform tappedObject;
	/// <summary>
	/// Screen position of the last press, compared with the release point to tell a tap from a
	/// drag.
	/// </summary>
	private Vector3 mouseDownPos;
	
	/// <summary>
	/// Both values stay zero until the first UpdateLayout stores the real size, and that zero pair
	/// is how the first frame is recognised.
	/// </summary>
	private int lastScreenWidth;
	private int lastScreenHeight;
	#endregion
	
	#region methods
	private void Awake()
	{
		// Published before the clones are made, so the Awake code of each clone can already reach
		// GUI2D.Instance.
		Instance = this;

		guiMainMenu = Instantiate(p_guiMainMenu) as GUI_MainMenu;
		// Each screen stays inside this object's hierarchy, which the layout broadcast relies on.
		// GUI_Base.Start later inserts a container between each screen and this transform, and the
		// screen is still a descendant.
		guiMainMenu.transform.parent = transform;

		guiIngame = Instantiate(p_guiIngame) as GUI_Ingame;
		guiIngame.transform.parent = transform;

		guiResults = Instantiate(p_guiResults) as GUI_Results;
		guiResults.transform.parent = transform;
		
		guiResultsFailed = Instantiate(p_guiResultsFailed) as GUI_Results_Failed;
		guiResultsFailed.transform.parent = transform;
		
		guiNoMoreMoves = Instantiate(p_guiNoMoreMoves) as GUI_NoMoreMoves;
		guiNoMoreMoves.transform.parent = transform;
		
		guiInfoPopup = Instantiate(p_guiInfoPopup) as GUI_InfoPopup;
		guiInfoPopup.transform.parent = transform;
		
		guiOptions = Instantiate(p_guiOptions) as GUI_Options;
		guiOptions.transform.parent = transform;

		guiBuyPowerUp = Instantiate(p_guiBuyPowerUp) as GUI_BuyPowerUp;
		guiBuyPowerUp.transform.parent = transform;

		guiNoMoreLives = Instantiate(p_guiNoMoreLives) as GUI_NoMoreLives;
		guiNoMoreLives.transform.parent = transform;

		guiIngameStart = Instantiate(p_guiIngameStart) as GUI_Ingame_Start;
		guiIngameStart.transform.parent = transform;
		
		guiCredits = Instantiate(p_guiCredits) as GUI_Credits;
		guiCredits.transform.parent = transform;
		
		guiReward = Instantiate(p_guiReward) as GUI_Reward;
		guiReward.transform.parent = transform;
		
		guiRewardMore = Instantiate(p_guiRewardMore) as GUI_RewardMore;
		guiRewardMore.transform.parent = transform;
		
		guiUnlockLevels = Instantiate(p_guiUnlockLevels) as GUI_UnlockLevels;
		guiUnlockLevels.transform.parent = transform;

		guiFacebookLogin = Instantiate(p_guiFacebookLogin) as GUI_FacebookLogin;
		guiFacebookLogin.transform.parent = transform;

		guiConfirmRestart = Instantiate(p_guiConfirmRestart) as GUI_ConfirmRestart;
		guiConfirmRestart.transform.parent = transform;

		guiTutorialPopup = Instantiate(p_guiTutorialPopup) as GUI_TutorialPopup;
		guiTutorialPopup.transform.parent = transform;

		guiTutorialSimplePopup = Instantiate(p_guiTutorialSimplePopup) as GUI_TutorialSimplePopup;
		guiTutorialSimplePopup.transform.parent = transform;

		guiQuitPopup = Instantiate(p_guiQuitPopup) as GUI_QuitPopup;
		guiQuitPopup.transform.parent = transform;

		guiRules = Instantiate(p_guiRules) as GUI_Rules;
		guiRules.transform.parent = transform;
		
		guiLoading = Instantiate(p_guiLoading) as GUI_Loading;
		guiLoading.transform.parent = transform;
	}

	private void Update()
	{
		UpdateInput();
		UpdateLayout();
	}
	
	private void UpdateLayout()
	{
		// The first call only stores the current size, so the initial frame does not count as a
		// resize.
		if(lastScreenWidth == 0 && lastScreenHeight == 0)
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			return;
		}
		
		if(Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			
			// Calls OnGUILayoutChanged on the components of this object and its descendants, which
			// include each screen under its GUI_Base container. A shown main menu is then also
			// called directly.
			this.BroadcastMessage("OnGUILayoutChanged");
			
			if(guiMainMenu != null && guiMainMenu.isShown)
			{
				guiMainMenu.OnGUILayoutChanged();
			}
		}
	}
	
	private void UpdateInput()
	{
		// Cleared every frame so that a tap is reported for one frame only.
		tappedObject = null;
		if(Input.GetMouseButtonDown(0))
		{
			mouseDownPos = Input.mousePosition;
		}
		
		// A release within 20 pixels of the press counts as a tap. For example, a press at
		// (100,200) and a release at (110,212) are about 15.6 pixels apart and count; a 30-pixel
		// swipe does not.
		if(Input.GetMouseButtonUp(0) && Vector3.Distance(mouseDownPos, Input.mousePosition) < 20f)
		{
			// A 2D raycast with zero direction returns the collider under the point. With nothing
			// there, hit.transform is null, so tappedObject stays null.
			RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			tappedObject = hit.transform;
		}
	}
	
	/// <summary>
	/// Only deactivates the objects and does not run Hide, so each screen's isShown flag and the
	/// shared popup depth counter in GUI_Base keep their values.
	/// </summary>
	public void HideAll()
	{
		guiMainMenu.gameObject.SetActive(false);
		guiIngame.gameObject.SetActive(false);
		guiResults.gameObject.SetActive(false);
		guiResultsFailed.gameObject.SetActive(false);
		guiNoMoreMoves.gameObject.SetActive(false);
		guiInfoPopup.gameObject.SetActive(false);
		guiOptions.gameObject.SetActive(false);
		guiBuyPowerUp.gameObject.SetActive(false);
		guiNoMoreLives.gameObject.SetActive(false);
		guiIngameStart.gameObject.SetActive(false);
		guiCredits.gameObject.SetActive(false);
		guiReward.gameObject.SetActive(false);
		guiRewardMore.gameObject.SetActive(false);
		guiUnlockLevels.gameObject.SetActive(false);
		guiFacebookLogin.gameObject.SetActive(false);
		guiConfirmRestart.gameObject.SetActive(false);
		guiTutorialPopup.gameObject.SetActive(false);
		guiTutorialSimplePopup.gameObject.SetActive(false);
		guiQuitPopup.gameObject.SetActive(false);
		guiRules.gameObject.SetActive(false);
		guiLoading.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns false and shows the localized no-internet popup when the device reports no network;
	/// callers go ahead only on true. The popup coroutine runs on Gamelogic rather than on the
	/// caller.
	/// </summary>
	public bool CheckInternet()
	{
		if(!IsInternetReachable())
		{
			Gamelogic.Instance.StartCoroutine(Instance.guiInfoPopup.Show(Localization.Localize("CHECKINTERNET_title")));
			return false;
		}

		return true;
	}
	
	public bool IsInternetReachable()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	/// <summary>
	/// Picks a reward popup from the number of power-ups earned and waits until it finishes. With
	/// more than one, the reward for the last unlocked level is fetched and guiRewardMore shows
	/// only if it holds something, so a count of 3 with an empty reward shows nothing. With exactly
	/// one, guiReward shows only if that level enables a power-up. Zero or less shows nothing.
	/// </summary>
	public IEnumerator ShowPowerupRewardGUI(int rewardPowerupCount)
	{
		if(rewardPowerupCount > 1)
		{
			Reward r = User.GetRewardByLevel(User.LastUnlockedLevel, rewardPowerupCount);
			if(r != null && r.GetCount() > 0)
			{
				Instance.guiRewardMore.Init(r);
				yield return Instance.StartCoroutine(Instance.guiRewardMore.Show());
			}
		}
		else if(rewardPowerupCount == 1 && NewContent.HasEnabledPowerUp(User.LastUnlockedLevel))
		{
			yield return Instance.StartCoroutine(Instance.guiReward.Show());
		}
	}
	#endregion
}
