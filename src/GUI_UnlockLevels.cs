/*
 * Shows a popup offering to unlock levels through a video. Init stores the level index used to
 * count the levels in the message, Show builds the texts and the button label, and Update handles
 * taps. Finish or btnInputEater runs OnCloseAction; the video button either hands onVideoFinished
 * to Gamelogic for after the ad or runs it at once.
 */
using UnityEngine;
using System.Collections;

public class GUI_UnlockLevels : GUI_Base
{
	public TextMesh textTitle;
	public GameObject goVideo;
	public Transform btnVideo;
	public Transform btnFinish;
	public TextMesh textVideoReward;
	public TextMesh textVideoValue;
	public GameObject iconVideo;

	public Gamelogic.dOnIEnumerator onVideoFinished;

	int levelIdx;

	public void Init(int levelIdx)
	{
		this.levelIdx = levelIdx;
	}

	protected override void Update()
	{
		base.Update();

		if(GUI2D.Instance.tappedObject == null) return;

		if(GUI2D.Instance.tappedObject == btnFinish || GUI2D.Instance.tappedObject == btnInputEater)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);
            
			if(OnCloseAction != null)
			{
				Gamelogic.Instance.StartCoroutine(OnCloseAction());
			}
		}
		else if(GUI2D.Instance.tappedObject == btnVideo)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			// An ad is tried only when online and without the no-ads purchase; otherwise the
			// callback runs directly, and LastVideoAction is cleared in each path where the
			// callback has already run.
			if(GUI2D.Instance.IsInternetReachable() && !User.HasIAP_NoAds)
			{
				Gamelogic.LastVideoAction = onVideoFinished;

				// A false result means no ad was shown, so the callback runs here instead.
				if(Gamelogic.Instance.ShowUnlockLevelsAd() == false)
				{
					if(onVideoFinished != null)
					{
						Gamelogic.Instance.StartCoroutine(onVideoFinished());
					}

					Gamelogic.LastVideoAction = null;
				}
			}
			else
			{
				if(onVideoFinished != null)
				{
					Gamelogic.Instance.StartCoroutine(onVideoFinished());
				}

				Gamelogic.LastVideoAction = null;
			}
		}
	}

	public IEnumerator Show ()
	{
		transform.position = Vector3.down * 10000;

		textTitle.SetText(Localization.Localize("UNLOCKLEVELS_title").ToUpper(), 13, 420, 90);
		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		goVideo.gameObject.SetActive(true);

		string videoText = string.Format(Localization.Localize("UNLOCKLEVELS_text"), LevelDatas.GetUnlockedLevelCount(levelIdx));
		// The power-up line is added only when the reward constant is above zero and
		// HasEnabledPowerUp is true for the user's last unlocked level.
		if(GameDatas.UNKLOCK_LEVELS_VIDEO_REWARD_POWERUP > 0 && NewContent.HasEnabledPowerUp(User.LastUnlockedLevel))
		{
			videoText += "\n" + string.Format(Localization.Localize("UNLOCKLEVELS_powerup"), GameDatas.UNKLOCK_LEVELS_VIDEO_REWARD_POWERUP);
		}

		textVideoReward.SetText(videoText, 10, 550, 200);

		textVideoValue.SetText(Localization.Localize("UNLOCKLEVELS_btn_text").ToUpper(), 10, 230, 130);
		// With no-ads the video icon is hidden and the label sits at x 9; otherwise the icon is
		// shown and the label sits at x 52.
		if(User.HasIAP_NoAds)
		{
			textVideoValue.transform.localPosition = new Vector3(9, 41, -0.3f);

			iconVideo.SetActive(false);
		}
		else
		{
			textVideoValue.transform.localPosition = new Vector3(52, 41, -0.3f);

			iconVideo.SetActive(true);
		}

		OnGUILayoutChanged();

		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		while(gameObject.activeSelf)
		{
			yield return 0;
		}
	}
}
