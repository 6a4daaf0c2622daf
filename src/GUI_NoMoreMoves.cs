/*
 * Out-of-moves popup with a countdown: it offers either a video ad or an in-app purchase for extra
 * moves, and ends the level as a failure if the timer runs out or the player closes it. Show picks
 * the offer, fills the texts, installs OnFinish as OnCloseAction and waits until the popup is
 * deactivated. Update routes taps and, while finishCalled is false, advances the timer, draws the
 * bar through SetProgress and plays tick sounds. finishCalled freezes the timer once any choice is
 * made and keeps OnFinish from starting twice.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GUI_NoMoreMoves : GUI_Base {
	
	public TextMesh textTitle;
	
	public GameObject goIAP;
	public GameObject goVideo;
	
	public Transform btnIAP;
	public Transform btnVideo;
	public Transform btnFinish;
	
	public TextMesh textVideoReward;
	public TextMesh textIAPReward;
	public TextMesh textVideoValue;
	public TextMesh textIAPValue;
	
	public Transform progressBarScaler;
	public MeshRenderer progressBar;
	
	/// <summary>
	/// Seconds since Show reset it, measured against GameDatas.NO_MORE_MOVES_TIME.
	/// </summary>
	private float actualTime = 0f;
	private float actualCountDownTime = 0f;
	
	private bool finishCalled = false;
	
	protected override void Update ()
	{
		base.Update ();
		
		if (GUI2D.Instance.tappedObject != null)
		{
			if (GUI2D.Instance.tappedObject == btnVideo)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (GUI2D.Instance.CheckInternet())
				{
					if (PluginManager.ads.IsVideoAdAvailable())
					{
						// Set before the ad so the countdown cannot run out and end the level
						// while the video plays.
						this.finishCalled = true;
						
						Gamelogic.LastVideoAction = new Gamelogic.dOnIEnumerator(OnVideoFinished);
						Gamelogic.Instance.ShowOneMoreMoveAd();
					}
					else
						Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiInfoPopup.Show(Localization.Localize("NOVIDEO_title")));
				}
			}
			else if (GUI2D.Instance.tappedObject == btnIAP)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (GUI2D.Instance.CheckInternet())
				{
					this.finishCalled = true;
					PluginManager.iap.PurchaseProduct(eIAP.outOfMoves);
				}
			}
			else if (GUI2D.Instance.tappedObject == btnFinish || GUI2D.Instance.tappedObject == btnInputEater)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (OnCloseAction != null)
					GUI2D.Instance.StartCoroutine(OnCloseAction.Invoke());
			}
		}
		
		if (this.isShown && !this.finishCalled)
		{
			this.actualTime += Gamelogic.DeltaTime;
			// Remaining over total drives the bar: with a total of 10 and 2.5 seconds elapsed,
			// SetProgress gets 7.5 / 10 and draws 75%.
			this.SetProgress(GameDatas.NO_MORE_MOVES_TIME - this.actualTime, GameDatas.NO_MORE_MOVES_TIME);
			
			if (this.actualTime >= GameDatas.NO_MORE_MOVES_TIME)
			{
				this.finishCalled = true;
				Gamelogic.Instance.StartCoroutine(this.OnFinish());
			}
			
			// Ticks about once every 0.9 seconds; the counter is reset to 0 on each tick and grows
			// by the frame time afterwards.
			if (this.actualCountDownTime > 0.9f)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.GUI_nomoremoves_countdown);
				this.actualCountDownTime = 0f;
			}
			
			this.actualCountDownTime += Gamelogic.DeltaTime;
		}
	}
	
	private IEnumerator OnVideoFinished()
	{
		yield return Gamelogic.Instance.StartCoroutine(this.Hide());

        #region Analytics
        var analParams = new Dictionary<string, string>();
        analParams.Add("Level", Gamelogic.Instance.gameMode.GetLevelData().levelMapId.ToString());
        PluginManager.analytics.TrackEvent(eEvent.ExtraMoveVideo, analParams);
        #endregion
		
		yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.NO_MORE_MOVE_VIDEO_REWARD_POWERUP));
		
		GUI2D.Instance.guiIngame.SetPowerUpCounts();
		
		Gamelogic.Instance.gameMode.EnableInput(true);
		Gamelogic.Instance.gameMode.AddMoves(GameDatas.NO_MORE_MOVE_VIDEO_REWARD_MOVE);
		// After this revive ReviveCount is no longer 0, so a later Show offers the purchase
		// instead of the video unless something resets the count.
		Gamelogic.Instance.gameMode.ReviveCount++;
		Gamelogic.Instance.gameMode.CheckForAutoShuffle();
	}
	
	public IEnumerator OnFinish()
	{
		// Set here too because closing reaches OnFinish through OnCloseAction; Unity runs a
		// coroutine synchronously up to its first yield, so the flag is already true before the
		// timer block in the same Update could start a second OnFinish.
		this.finishCalled = true;
		yield return Gamelogic.Instance.StartCoroutine(this.Hide());
		
		Gamelogic.Instance.gameMode.EnableInput(true);
		yield return Gamelogic.Instance.StartCoroutine(Gamelogic.Instance.gameMode.GameOver(eGameOverState.fail_no_more_moves, true));
	}
	
	public IEnumerator Show()
	{
        // The video is offered only for the first revive of a game and only when Gamelogic reports
        // an ad; otherwise the IAP group is shown.
        bool NeedVideo = Gamelogic.Instance.gameMode.ReviveCount == 0 && Gamelogic.Instance.HasOneMoreMoveAd();
		
		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);
		OnCloseAction = new Gamelogic.dOnIEnumerator(OnFinish);
		
		this.actualTime = 0f;
		this.finishCalled = false;
        transform.position = Vector3.down * 10000f;
		
		textTitle.SetText(Localization.Localize("NOMOREMOVES_title").ToUpper(), 13f, 420, 90);
		
		goBtnBlack.transform.parent = transform.parent;
		goBtnBlack.transform.localPosition = new Vector3(0f, 0f, 1f);
		
		goVideo.gameObject.SetActive(NeedVideo);
		goIAP.gameObject.SetActive(!NeedVideo);

        string iapText = string.Format(Localization.Localize("NOMOREMOVES_buy_moves"), GameDatas.NO_MORE_MOVE_IAP_REWARD_MOVE);
        if (GameDatas.NO_MORE_MOVE_IAP_REWARD_POWERUP > 0 && NewContent.HasEnabledPowerUp(User.LastUnlockedLevel))
            iapText += "\n" +  string.Format(Localization.Localize("NOMOREMOVES_powerup"), GameDatas.NO_MORE_MOVE_IAP_REWARD_POWERUP);

        string videoText = string.Format(Localization.Localize("NOMOREMOVES_get_moves"), GameDatas.NO_MORE_MOVE_VIDEO_REWARD_MOVE);
        if (GameDatas.NO_MORE_MOVE_VIDEO_REWARD_POWERUP > 0 && NewContent.HasEnabledPowerUp(User.LastUnlockedLevel))
            videoText += "\n" +  string.Format(Localization.Localize("NOMOREMOVES_powerup"), GameDatas.NO_MORE_MOVE_VIDEO_REWARD_POWERUP);
		
		textIAPReward.SetText(iapText, 10, 580, 105);
		textVideoReward.SetText(videoText, 10, 580, 105);
		textVideoValue.SetText(Localization.Localize("NOMOREMOVES_video_value"), 10, 160, 70);
		textIAPValue.SetText("--:--");
		var product = PluginManager.iap.GetIAPProduct(eIAP.outOfMoves);
		if (product != null) textIAPValue.text = product.formattedPrice;
		
		OnGUILayoutChanged();
		
		this.fadePercect = .5f;
		GUI2D.Instance.StartCoroutine(FadeInBG());
		
		yield return Gamelogic.Instance.StartCoroutine(base.Show());
		
		while (gameObject.activeSelf)
			yield return 0;
		
		// Dismisses a leftover info popup, such as the no-video message, once this popup has
		// closed.
		if (GUI2D.Instance.guiInfoPopup.isShown)
			Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiInfoPopup.Hide());
    }
	
	/// <summary>
	/// Starts at -1, outside the clamped 0 to 1 range, so the first SetProgress call always writes.
	/// </summary>
	private float lastProgressValue = -1f;
	
	public void SetProgress(float actual, float max)
	{
		// Clamped, so time past the total draws an empty bar rather than a negative width.
		float t = Mathf.Clamp01(actual / max);
		
		if (lastProgressValue != t)
		{
			lastProgressValue = t;
			// Texture scale and object scale shrink together, so the bar gets shorter without
			// squashing its texture; both writes are skipped when the value has not changed.
			this.progressBar.material.mainTextureScale = new Vector2(t, 1);
			this.progressBarScaler.localScale = new Vector3(t, 1, 1);
		}
	}
}
