/*
 * Drives the level-failed screen. Init stores the Result, sets the title, a hint and the video
 * texts, and lays out the lives row based on powerup availability and the remove-lives purchase.
 * Show then reveals the screen in timed steps, beginning with the lost-life animation. Update
 * handles Close, Restart and the powerup-video button. Restart either replays the level, or hands
 * off to the no-more-lives screen with two callbacks that both clear
 * Gamelogic.PurchaseLastStartedLevelIdx.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// --------------------------------------------------------------------------------------------------
// GUI_Results_Failed class
// --------------------------------------------------------------------------------------------------
public class GUI_Results_Failed : GUI_Base
{
	public GameObject goRestart;
	public GameObject goPowerups;
	public GameObject goHint;
	public Transform btnRestart, btnClose;
	public TextMesh textLevel, textFailed, textHint;
	public GameObject goLivesParent;
	public List <GUI_Life> goLives;
	public Transform btnVideoPowerup;
	public GameObject goVideoPowerup, goVideoPowerupLock;
	public TextMesh textVideoPowerupTitle, textVideoPowerupRemainingTitle, textVideoPowerupRemainingTime;
	public GameObject goFreeBadge;
	/// <summary>
	/// Set by Init; OnRestart and the no-more-lives callbacks replay its LevelData.
	/// </summary>
	private Result result = null;
	/// <summary>
	/// Gates the close button until Show has revealed everything.
	/// </summary>
	public bool isShowed;

	public void Init(Result _result)
	{
		result = _result;

		goRestart.gameObject.SetActive(false);
		goPowerups.gameObject.SetActive(false);

		textFailed.SetText(Localization.Localize("RESULTSFAILED_failed").ToUpper(), 10, 400, 70);
		// Challenge levels get the challenge title instead of a level number.
		if (result.LevelData.mode == LevelData.eModeType.challenge)
			textLevel.SetText(Localization.Localize("INGAMESTART_challenge_title").ToUpper(), 13, 420, 90);
		else
			textLevel.SetText(string.Format(Localization.Localize("TEXT_level"), result.LevelData.levelMapId).ToUpper(), 13, 420, 90);
		textHint.SetText(HintSystem.GetRandomHint(User.LastUnlockedLevel).Text, 7, 400, 100);
		textVideoPowerupRemainingTitle.SetText(Localization.Localize("RESULTS_powerup_notavailable_title"), 7, 300, 70);
        if (GameDatas.RESULTFAILED_VIDEO_REWARD_POWERUP == 1)
            textVideoPowerupTitle.SetText(Localization.Localize("RESULTS_powerup_claim_1"), 8, 300, 130);
        else
            textVideoPowerupTitle.SetText(Localization.Localize("RESULTS_powerup_claim_2"), 8, 300, 130);

        OnGUILayoutChanged();

		// When powerups are shown, the lives row moves up to y 137; otherwise it stays at y 0.
		bool hasEnabledPowerup = NewContent.HasEnabledPowerUp(User.LastUnlockedLevel - 1);
		goPowerups.SetActive(hasEnabledPowerup);
		// Players with the remove-lives purchase see no lives row at all.
		if (User.HasIAP_RemoveLives)
		{
			goLivesParent.SetActive(false);
		}
		else
		{
			goLivesParent.SetActive(true);
			if (hasEnabledPowerup)
				goLivesParent.transform.localPosition = new Vector3(0, 137f, -0.2f);
			else
				goLivesParent.transform.localPosition = new Vector3(0, 0, -0.2f);
			for (int i = 0; i < goLives.Count; i++)
			{
				// Each icon gets i <= User.Lives as its flag; with Lives = 2, icons 0 to 2 get
				// true and the rest false.
				goLives[i].Set(i, i <= User.Lives);
			}
		}
	}

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject != null)
		{
			if (GUI2D.Instance.tappedObject == btnClose)
			{
				// Close is ignored until Show has set isShowed.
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
				// Run on Gamelogic so it survives Hide deactivating this screen.
				Gamelogic.Instance.StartCoroutine(OnRestart());
			}
			else if (GUI2D.Instance.tappedObject == btnVideoPowerup)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				// Same cooldown and ad flow as the completed screen, but it logs
				// ResultsFailedVideoForPowerup. The callback is cleared when the ad cannot be
				// shown.
				if (User.NextPowerupVideoTime < System.DateTime.Now)
				{
					if (Gamelogic.Instance.HasGetFreePowerupAd())
					{
						Gamelogic.LastVideoAction = OnGetPowerUpVideoFinished;
						
						if (!Gamelogic.Instance.ShowGetFreePowerupAd())
						{
							Gamelogic.LastVideoAction = null;
							GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiInfoPopup.Show(Localization.Localize("NOVIDEO_title")));
							
							Dictionary< string, string> param = new Dictionary<string, string>();
							param.Add("VideoAvailable", "FALSE");
							PluginManager.analytics.TrackEvent(eEvent.ResultsFailedVideoForPowerup, param);
						}
						else
						{
							Dictionary<string, string> param = new Dictionary<string, string>();
							param.Add("VideoAvailable", "TRUE");
							PluginManager.analytics.TrackEvent(eEvent.ResultsFailedVideoForPowerup, param);
						}
					}
					else
					{
						GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiInfoPopup.Show(Localization.Localize("NOVIDEO_title")));
						
						Dictionary<string, string> param = new Dictionary<string, string>();
						param.Add("VideoAvailable", "FALSE");
						PluginManager.analytics.TrackEvent(eEvent.ResultsFailedVideoForPowerup, param);
					}
				}
				else
				{
					Debug.Log("Meg nem telt el a szukseges ido...");
				}
			}
		}

		// Called every frame so the lock countdown stays current.
		UpdateVideoRemainingTime();
	}

	/// <summary>
	/// With lives left, or the remove-lives purchase, it hides and replays the level. Otherwise it
	/// records the level index on Gamelogic, hides, wires both callbacks into guiNoMoreLives and
	/// waits on that screen's Show.
	/// </summary>
	private IEnumerator OnRestart()
	{
		if (User.Lives > 0 || User.HasIAP_RemoveLives)
		{
			yield return Gamelogic.Instance.StartCoroutine(Hide());
			Gamelogic.Instance.StartLevel(result.LevelData);
		}
		else
		{
			Gamelogic.Instance.PurchaseLastStartedLevelIdx = result.LevelData.levelIdx;
			yield return Gamelogic.Instance.StartCoroutine(Hide());
			GUI2D.Instance.guiNoMoreLives.OnCloseAction = OnNoMoreLivesClose;
            GUI2D.Instance.guiNoMoreLives.onVideoFinished = OnNoMoreLivesVideoFinished;
			yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Show());
		}
	}

	/// <summary>
	/// After the video, one life is added, the popup is hidden and the same level starts. The
	/// stored purchase index is then reset to -1.
	/// </summary>
	private IEnumerator OnNoMoreLivesVideoFinished()
	{
		User.AddLives(1);
		
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());
		Gamelogic.Instance.StartLevel(result.LevelData);
		Gamelogic.Instance.PurchaseLastStartedLevelIdx = -1;
	}

	/// <summary>
	/// Declining on the no-more-lives screen clears the stored index and returns to the menu.
	/// </summary>
	private IEnumerator OnNoMoreLivesClose()
	{
		Gamelogic.Instance.PurchaseLastStartedLevelIdx = -1;
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());
		Gamelogic.Instance.ResumeGame();
		Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
	}

	/// <summary>
	/// Starts the cooldown before the reward UI appears, using the failed-screen reward amount.
	/// </summary>
	private IEnumerator OnGetPowerUpVideoFinished()
	{
		User.NextPowerupVideoTime = System.DateTime.Now.AddSeconds(GameDatas.VIDEO_POWERUP_RECHARGE_TIME);
        yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.RESULTFAILED_VIDEO_REWARD_POWERUP));
    }

	/// <summary>
	/// Reveal order after base.Show: the lost-life animation, then the powerups, Restart and hint
	/// at 0.2 s steps. isShowed is set before the optional ad, and the coroutine ends only once the
	/// screen is deactivated.
	/// </summary>
	public IEnumerator Show()
	{
		isShowed = false;

		gameObject.SetActive(true);
		transform.position = Vector3.down * 10000;
		OnCloseAction = OnClose;
		goRestart.SetActive(false);
		goPowerups.SetActive(false);
		goHint.SetActive(false);
		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		if (!User.HasIAP_RemoveLives)
		{
			// The icon at index User.Lives animates; with Lives 2 that is the third icon. The
			// bound check keeps the index inside goLives.
			if (User.Lives < goLives.Count)
			{
				goLives[User.Lives].gameObject.SetActive(true);
				goLives[User.Lives].Set(User.Lives, false);
				yield return Gamelogic.Instance.StartCoroutine(goLives[User.Lives].PlayLooseLifeAnim());
			}
		}

		bool hasEnabledPowerup = NewContent.HasEnabledPowerUp(User.LastUnlockedLevel - 1);
        if(hasEnabledPowerup)
        {
            yield return new WaitForSeconds(0.2f);
            goPowerups.gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(0.2f);
		goRestart.gameObject.SetActive(true);

		yield return new WaitForSeconds(0.2f);
		goHint.gameObject.SetActive(true);

		isShowed = true;

		if (!User.HasIAP_NoAds && User.LastUnlockedLevel >= GameDatas.FIRST_AD_LEVEL)
		{
			Gamelogic.Instance.ShowBetweenLevelsAd();
		}

        while (gameObject.activeSelf)
			yield return 0;
	}

	/// <summary>
	/// After the cooldown it shows the claim button and badge; until then, the lock with the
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
	/// Default close action: hide, resume and switch to the menu.
	/// </summary>
	public IEnumerator OnClose()
	{
		yield return GUI2D.Instance.StartCoroutine(Hide());
		Gamelogic.Instance.ResumeGame();
		Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
	}
}
