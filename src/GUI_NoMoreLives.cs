/*
 * Out-of-lives popup that offers three ways back into play: watching a video ad, buying a lives
 * recharge, or buying unlimited lives. Update polls GUI2D's tapped object each frame and routes
 * it, and the two purchases and the video are only started after an internet check. Show fills the
 * localized labels and store prices, runs the base show, then keeps yielding until the popup's
 * object is deactivated, so a caller that yields on Show resumes only after the popup has closed.
 */
using UnityEngine;
using System.Collections;
using System;

public class GUI_NoMoreLives : GUI_Base {
	
	public Transform btnWatchVideo;
	public Transform btnRechargeLives;
	public Transform btnUnlimitedLives;
	public Transform btnClose;
	
	public TextMesh textTitle;
	public TextMesh textVideo;
	public TextMesh textVideo_value;
	public TextMesh textRechargeLives;
	public TextMesh textRechargeLives_value;
	public TextMesh textUnlimitedLives;
	public TextMesh textUnlimitedLives_value;
	
	/// <summary>
	/// Callback passed to Gamelogic.LastVideoAction when the video button is used; Show does not
	/// assign OnCloseAction, unlike the other popups here, so closing uses whatever value it
	/// already holds.
	/// </summary>
	public Gamelogic.dOnIEnumerator onVideoFinished;
	
	protected override void Update ()
	{
		base.Update ();
		
		if (GUI2D.Instance.tappedObject != null)
		{
			if (GUI2D.Instance.tappedObject == btnClose || GUI2D.Instance.tappedObject == btnInputEater)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (OnCloseAction != null)
					Gamelogic.Instance.StartCoroutine(OnCloseAction.Invoke());
			}
			else if (GUI2D.Instance.tappedObject == btnUnlimitedLives)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (GUI2D.Instance.CheckInternet())
					PluginManager.iap.PurchaseProduct(eIAP.infiniteLives);
			}
			else if (GUI2D.Instance.tappedObject == btnRechargeLives)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (GUI2D.Instance.CheckInternet())
					PluginManager.iap.PurchaseProduct(eIAP.rechargeLives);
			}
			else if (GUI2D.Instance.tappedObject == btnWatchVideo)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (GUI2D.Instance.CheckInternet())
				{
					if (PluginManager.ads.IsVideoAdAvailable())
					{
						// Assigned before the ad is requested, so the callback is already in place
						// when ShowOneMoreLifeAd runs.
						Gamelogic.LastVideoAction = onVideoFinished;
						Gamelogic.Instance.ShowOneMoreLifeAd();
					}
					else
						Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiInfoPopup.Show(Localization.Localize("NOVIDEO_title")));
				}
			}
		}
	}

	public IEnumerator Show()
	{
        gameObject.SetActive(true);

        transform.position = Vector3.down * 10000f;
		
		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);
		
		textTitle.SetText(Localization.Localize("NOMORELIVES_title").ToUpper(), 13f, 420, 90);
		textVideo.SetText(Localization.Localize("NOMORELIVES_video_title"), 9f, 390, 70);
		textVideo_value.SetText(Localization.Localize("NOMORELIVES_video_value"), 7f, 170, 60);
		textRechargeLives.SetText(Localization.Localize("NOMORELIVES_rechargelives_title"), 9f, 390, 70);
		// Placeholder price shown when the store has no product data; it is replaced below only if
		// GetIAPProduct returns a product.
		textRechargeLives_value.SetText("--:--", 7f, 180, 60);
		IAPProduct prod1 = PluginManager.iap.GetIAPProduct(eIAP.rechargeLives);
		if (prod1 != null)
			textRechargeLives_value.SetText(prod1.formattedPrice, 7f, 180, 60);
		textUnlimitedLives.SetText(Localization.Localize("NOMORELIVES_unlimitedlives_title"), 9f, 390, 70);
		textUnlimitedLives_value.SetText("--:--", 7f, 180, 60);
		IAPProduct prod2 = PluginManager.iap.GetIAPProduct(eIAP.infiniteLives);
		if (prod2 != null)
			textUnlimitedLives_value.SetText(prod2.formattedPrice, 7f, 180, 60);
		
		OnGUILayoutChanged();
		
		
		yield return Gamelogic.Instance.StartCoroutine(base.Show());
		
		while (gameObject.activeSelf)
			yield return 0;
	}
}
