/*
 * Drives the level-completed results screen. Init must run first: it stores the Result, fills the
 * localized texts and unlights every star. Show is a coroutine that reveals the screen in timed
 * steps: panel animation, score count-up, stars, the Restart and Continue buttons, optional Rate
 * or Like prompts and the powerup row. It then may trigger a between-levels ad and waits until the
 * screen is deactivated. Update polls GUI2D's tapped object each frame to handle the buttons, and
 * shares the powerup-video cooldown in User.NextPowerupVideoTime with the ad callback it registers
 * on Gamelogic.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// --------------------------------------------------------------------------------------------------
// GUI_Results class
// --------------------------------------------------------------------------------------------------
public class GUI_Results : GUI_Base
{
	/// <summary>
	/// Panel that Show hides at first and turns back on after base.Show, together with the
	/// animShowRect animation.
	/// </summary>
	public GameObject goRect;
	public GameObject goRestart, goContinue, goRate, goLike, goPowerups;
	public Transform btnRestart, btnContinue, btnClose;
	public TextMesh textTitle, textLevel, textCompleted, textCompletedHighlight, textScore;
	public List <GUI_Star> goStars;
	public Transform btnRate;
	public TextMesh textRate;
	public Transform btnLike;
	public TextMesh textLike;
	public Transform btnVideoPowerup;
	public GameObject goVideoPowerup, goVideoPowerupLock;
	public TextMesh textVideoPowerupTitle, textVideoPowerupRemainingTitle, textVideoPowerupRemainingTime;
	public GameObject goFreeBadge;
	/// <summary>
	/// Set by Init and read by Update, StartLevel, Show, ShowStars and PlayScoreAnim, so Init has
	/// to run before Show or any tap.
	/// </summary>
	private Result result = null;
	/// <summary>
	/// Localization keys for the title; Init picks one of them at random each time.
	/// </summary>
	private List <string> congratulationTexts = new List <string>() {
		"RESULTS_text1",
		"RESULTS_text2",
		"RESULTS_text3",
		"RESULTS_text4",
		"RESULTS_text5",
		"RESULTS_text6"
	};
	public Animation animShowRect;
	/// <summary>
	/// False while Show is still revealing elements; the close button is ignored until it turns
	/// true.
	/// </summary>
	public bool isShowed;

	public void Init(Result _result)
	{
		result = _result;
        // Random.Range with int arguments excludes the upper bound, so the index is 0 to 5 for
        // these six keys.
        textTitle.SetText(Localization.Localize(congratulationTexts[Random.Range(0, congratulationTexts.Count)]));
        textLevel.SetText(string.Format(Localization.Localize("TEXT_level"), result.LevelData.levelMapId).ToUpper(), 13, 420, 90);
        textCompleted.SetText(Localization.Localize("RESULTS_completed").ToUpper());
        textCompletedHighlight.SetText(Localization.Localize("RESULTS_completed").ToUpper());
        textRate.SetText(Localization.Localize("RESULTS_rate").ToUpper(), 6, 280, 50);
        textLike.SetText(Localization.Localize("RESULTS_like").ToUpper(), 6, 260, 110);
        textVideoPowerupRemainingTitle.SetText(Localization.Localize("RESULTS_powerup_notavailable_title"), 7, 300, 70);
        // Picks one of two claim texts, depending on whether the video reward amount is exactly 1.
        if (GameDatas.RESULT_VIDEO_REWARD_POWERUP == 1)
            textVideoPowerupTitle.SetText(Localization.Localize("RESULTS_powerup_claim_1"), 8, 300, 130);
        else
            textVideoPowerupTitle.SetText(Localization.Localize("RESULTS_powerup_claim_2"), 8, 300, 130);
        // Left blank here; PlayScoreAnim fills it in during Show.
        textScore.SetText(string.Empty);
		for (int i = 0; i < goStars.Count; i++)
		{
			// Resets every star to unlit so ShowStars can light them one by one.
			goStars[i].Set(i, false, false, false);
		}
		OnGUILayoutChanged();
	}

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject != null)
		{
			if (GUI2D.Instance.tappedObject == btnClose)
			{
				// Blocks closing mid-reveal; a tap before Show finishes does nothing.
				if (isShowed)
				{
					SoundManager.Instance.Play(SoundManager.eSfx.Tap);
					if (OnCloseAction != null)
						GUI2D.Instance.StartCoroutine(OnCloseAction());
				}
			}
			else if (GUI2D.Instance.tappedObject == btnRestart)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				// A visible Rate or Like prompt that the player skipped by pressing Restart is
				// logged with Tapped false.
				if (goLike.activeInHierarchy)
					Analytics("Like", false);
				if (goRate.activeInHierarchy)
					Analytics("Rate", false);
				// Running on Gamelogic instead of this component keeps the coroutine alive after
				// Hide, because Unity stops coroutines on a deactivated object.
				Gamelogic.Instance.StartCoroutine(StartLevel(result.LevelData));
			}
			else if (GUI2D.Instance.tappedObject == btnContinue)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				if (goLike.activeInHierarchy)
					Analytics("Like", false);
				if (goRate.activeInHierarchy)
					Analytics("Rate", false);
				Gamelogic.Instance.StartCoroutine(StartLevel(result.NextLevelData));
			}
			else if (GUI2D.Instance.tappedObject == btnRate)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				// Without a connection the tap only plays the sound. On success the prompt is
				// hidden, so it is logged as tapped once.
				if (GUI2D.Instance.CheckInternet())
				{
					Analytics("Rate", true);
					goRate.SetActive(false);
					PluginManager.core.ReviewNow();
				}
			}
			else if (GUI2D.Instance.tappedObject == btnLike)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				if (GUI2D.Instance.CheckInternet())
				{
					Analytics("Like", true);
					goLike.SetActive(false);
					Gamelogic.Instance.OpenFacebookPage();
				}
			}
			else if (GUI2D.Instance.tappedObject == btnVideoPowerup)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				// Same cooldown test that UpdateVideoRemainingTime uses to swap between the button
				// and its lock.
				if (User.NextPowerupVideoTime < System.DateTime.Now)
				{
					if(Gamelogic.Instance.HasGetFreePowerupAd())
                    {
                        // Registered before the ad is shown so it is in place when the video
                        // finishes. It is cleared again if ShowGetFreePowerupAd returns false.
                        Gamelogic.LastVideoAction = OnGetPowerUpVideoFinished;

                        if (!Gamelogic.Instance.ShowGetFreePowerupAd())
                        {
                            Gamelogic.LastVideoAction = null;
                            GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiInfoPopup.Show(Localization.Localize("NOVIDEO_title")));

                            Dictionary< string, string> param = new Dictionary<string, string>();
                            param.Add("VideoAvailable", "FALSE");
                            PluginManager.analytics.TrackEvent(eEvent.ResultsVideoForPowerup, param);
                        }
                        else
                        {
                            Dictionary<string, string> param = new Dictionary<string, string>();
                            param.Add("VideoAvailable", "TRUE");
                            PluginManager.analytics.TrackEvent(eEvent.ResultsVideoForPowerup, param);
                        }
                    }
                    else
                    {
                        GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiInfoPopup.Show(Localization.Localize("NOVIDEO_title")));

                        Dictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("VideoAvailable", "FALSE");
                        PluginManager.analytics.TrackEvent(eEvent.ResultsVideoForPowerup, param);
                    }
                }
                else
                {
                    // Cooldown not yet over: the tap only writes a debug log.
                    Debug.Log("Meg nem telt el a szukseges ido...");
                }
            }
        }

        // Runs every frame, tapped or not, so the remaining-time text keeps counting down.
        UpdateVideoRemainingTime();
    }

    /// <summary>
    /// Sends a ResultsLikeRate event. For example, Restart with Rate visible on level index 9 sends
    /// Type=Rate, Level=9, Tapped=False.
    /// </summary>
    private void Analytics(string button, bool tapped)
	{
		Dictionary< string, string> param = new Dictionary<string, string>();
		param.Add("Type", button);
		param.Add("Level", result.LevelData.levelIdx.ToString());
		param.Add("Tapped", tapped.ToString());

		PluginManager.analytics.TrackEvent(eEvent.ResultsLikeRate, param);
	}

	/// <summary>
	/// Invoked through Gamelogic.LastVideoAction. The next allowed time is set before the reward UI
	/// opens, so the button locks straight away.
	/// </summary>
	private IEnumerator OnGetPowerUpVideoFinished()
	{
		User.NextPowerupVideoTime = System.DateTime.Now.AddSeconds(GameDatas.VIDEO_POWERUP_RECHARGE_TIME);
        yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.RESULT_VIDEO_REWARD_POWERUP));
    }

	/// <summary>
	/// Chooses where Restart or Continue leads, always awaiting Hide first. For a locked level that
	/// is not completed, it stores the level index in User.NeedToChangeLevelOnMainMeinMenu and
	/// returns to the menu. For a completed locked level it starts levelIdx + 1. For the next
	/// level, a stored index of 0 or more sends the player to the menu instead. Restart of the
	/// current level always starts it directly.
	/// </summary>
	private IEnumerator StartLevel(LevelData levelData)
	{
		if (levelData.isLockedLevelData)
		{
			if (!User.IsLevelCompleted(levelData.levelIdx))
			{
				User.NeedToChangeLevelOnMainMeinMenu = levelData.levelIdx;
				yield return Gamelogic.Instance.StartCoroutine(Hide());
				Gamelogic.Instance.ResumeGame();
				Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
			}
			else
			{
				yield return Gamelogic.Instance.StartCoroutine(Hide());
				// If no level exists at levelIdx + 1, the screen is only hidden and nothing
				// starts.
				LevelData ld = LevelDatas.GetLevelData(levelData.levelIdx + 1);
				if (ld != null)
					Gamelogic.Instance.StartLevel(ld);
			}
		}
		else
		{
			if (result.NextLevelData == levelData)
			{
				if (User.NeedToChangeLevelOnMainMeinMenu >= 0)
				{
					yield return Gamelogic.Instance.StartCoroutine(Hide());
					Gamelogic.Instance.ResumeGame();
					Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
				}
				else
				{
					yield return Gamelogic.Instance.StartCoroutine(Hide());
					Gamelogic.Instance.StartLevel(levelData);
				}
			}
			else
			{
				yield return Gamelogic.Instance.StartCoroutine(Hide());
				Gamelogic.Instance.StartLevel(levelData);
			}
		}
	}
	
	/// <summary>
	/// Runs in order: base.Show, then a 1.2 s wait, the score count, 0.9 s, stars at 0.3 s each,
	/// then buttons at 0.2 s steps. The coroutine finishes only after the screen is deactivated.
	/// </summary>
	public IEnumerator Show()
	{
		isShowed = false;
		gameObject.SetActive(true);
		transform.position = Vector3.down * 10000;
		SoundManager.Instance.Play(SoundManager.eSfx.GUI_level_completed);
		// Reset on every Show so that Close returns to the menu through OnClose.
		OnCloseAction = OnClose;
		goRestart.gameObject.SetActive(false);
		goContinue.gameObject.SetActive(false);
		goRate.gameObject.SetActive(false);
		goLike.gameObject.SetActive(false);
		goPowerups.gameObject.SetActive(false);
		goRect.SetActive(false);
		textTitle.gameObject.SetActive(false);

		// With a powerup enabled, the buttons move up to y -7 and the powerup row sits at y -180.
		// Otherwise the buttons sit at y -124.
		bool hasEnabledPowerup = NewContent.HasEnabledPowerUp(User.LastUnlockedLevel - 1);
		if (hasEnabledPowerup)
		{
			goRestart.transform.localPosition = new Vector3(0, -7f, -0.6f);
			goContinue.transform.localPosition = new Vector3(0, -7, -0.6f);
			goPowerups.transform.localPosition = new Vector3(21, -180, -0.6f);
		}
		else
		{
			goRestart.transform.localPosition = new Vector3(0, -124, -0.6f);
			goContinue.transform.localPosition = new Vector3(0, -124, -0.6f);
		}

		yield return Gamelogic.Instance.StartCoroutine(base.Show());
		goRect.SetActive(true);
		animShowRect.Stop();
		animShowRect.Play("GUI_Results_01");
		textTitle.gameObject.SetActive(true);

		yield return new WaitForSeconds(1.2f);

		SoundManager.Instance.Play (SoundManager.eSfx.GUI_score);
		// Started without yielding, so the roughly one-second count runs during the 0.9 s wait
		// that follows.
		Gamelogic.Instance.StartCoroutine(PlayScoreAnim());

		yield return new WaitForSeconds(0.9f);

		yield return Gamelogic.Instance.StartCoroutine(ShowStars());

		textTitle.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.2f);
		goRestart.gameObject.SetActive(true);
		goRestart.GetComponent<Animation>().Play("GUI_Results_ButtonRestart");
		
		Vector3 p = Vector3.zero;

		// Continue appears only if a level exists after this index, with Restart at x -50 and
		// Continue at x 110. With 50 level datas, index 49 gives 50 < 50 false, so Restart is
		// shown alone at x 30.
		if (result.LevelData.levelIdx + 1 < LevelDatas.levelDatas.Count)
		{
			p = goRestart.transform.localPosition;
			p.x = -50;
			goRestart.transform.localPosition = p;
			p = goContinue.transform.localPosition;
			p.x = 110;
			goContinue.transform.localPosition = p;

			yield return new WaitForSeconds(0.2f);
			goContinue.gameObject.SetActive(true);
			goContinue.GetComponent<Animation>().Play("GUI_Results_ButtonContinue");
		}
		else
		{
			p = goRestart.transform.localPosition;
			p.x = 30;
			goRestart.transform.localPosition = p;
		}

		// Map ids that are multiples of 10 show Rate, and ids ending in 5 show Like when that is
		// enabled. For example, 20 shows Rate, 15 shows Like, and 0 shows neither.
		if (result.LevelData.levelMapId > 0)
		{
			if ((result.LevelData.levelMapId % 10) == 0)
			{
				yield return new WaitForSeconds(0.2f);
				goRate.SetActive(true);
			}
			else if ((result.LevelData.levelMapId % 10) == 5 && Gamelogic.isFacebookEnabled)
			{
				yield return new WaitForSeconds(0.2f);
				goLike.SetActive(true);
			}
		}

		if (hasEnabledPowerup)
        {
            yield return new WaitForSeconds(0.2f);
            goPowerups.gameObject.SetActive(true);

			if (goPowerups.GetComponent<Animation>() != null)
			{
				goPowerups.GetComponent<Animation>().Play("GUI_Results_ButtonPowerups");

				// Waits for the button clip's own length plus 0.2 s before the badge animation
				// plays.
				yield return new WaitForSeconds(goPowerups.GetComponent<Animation>().GetClip("GUI_Results_ButtonPowerups").length + 0.2f);
				goPowerups.GetComponent<Animation>().Play("FreeBadge");
			}
        }

		// Ad only for players without the no-ads purchase who have reached FIRST_AD_LEVEL.
		if (!User.HasIAP_NoAds && User.LastUnlockedLevel >= GameDatas.FIRST_AD_LEVEL)
		{
			Gamelogic.Instance.ShowBetweenLevelsAd();
		}

		isShowed = true;

		// Keeps any caller that yields on Show waiting until the screen is turned off.
		while (gameObject.activeSelf)
			yield return 0;
	}

	/// <summary>
	/// Lights the first StarCount stars at 0.3 s intervals. With three stars and StarCount 2, stars
	/// 0 and 1 light, star 2 stays dark, and the whole step takes 0.9 s.
	/// </summary>
	public IEnumerator ShowStars()
	{
		for (int i = 0; i < goStars.Count; i++)
		{
			yield return new WaitForSeconds(0.3f);
			goStars[i].Set(i, i < result.StarCount, true, false);
		}
	}

	/// <summary>
	/// t rises by the frame time, so the count runs about one second; with Score 1000 it shows 500
	/// at t = 0.5. The call after the loop writes the exact score.
	/// </summary>
	private IEnumerator PlayScoreAnim()
	{
		float t = 0;
		while (t < 1)
		{
			t += Time.deltaTime * 1;
            textScore.SetText(Util.FormatCash((int)Mathf.Lerp(0, result.Score, t)));
			yield return 0;
		}
        textScore.SetText(Util.FormatCash(result.Score));
	}

	/// <summary>
	/// After the cooldown it shows the claim button and free badge; before that, the lock and the
	/// remaining time.
	/// </summary>
	private void UpdateVideoRemainingTime()
	{
		if (User.NextPowerupVideoTime < System.DateTime.Now)
		{
			goVideoPowerupLock.SetActive(false);
			goVideoPowerup.SetActive(true);
			goFreeBadge.SetActive(true);
		}
		else
		{
			goVideoPowerupLock.SetActive(true);
			goVideoPowerup.SetActive(false);
			goFreeBadge.SetActive(false);
			textVideoPowerupRemainingTime.SetText(Util.GetFormattedRemainingTime(User.NextPowerupVideoTime));
		}
	}

	/// <summary>
	/// Default close action: hide, resume the game and switch to the menu state.
	/// </summary>
	public IEnumerator OnClose()
	{
		yield return GUI2D.Instance.StartCoroutine(Hide());
		Gamelogic.Instance.ResumeGame();
		Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
	}
}
