/*
 * Options popup that toggles sound, notifications and the actual-number display, cycles the
 * language, and links to credits, rules, the Facebook page, Facebook login and purchase restore.
 * Each toggle is a pair of On and Off buttons: tapping the visible one flips the User flag and the
 * matching Set...Buttons method swaps which button shows. Show records the current language,
 * rebuilds every button and label, runs the base show and waits until the popup is deactivated
 * before saving User data. OnClose, installed as OnCloseAction, hides the popup and reports a
 * language change only when the language differs from the one seen at Show.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GUI_Options : GUI_Base {
	
	public Transform btnClose;
	
	public Transform btnSoundOn;
	public Transform btnSoundOff;
	public Transform btnNotificationsOn;
	public Transform btnNotificationsOff;
	public Transform btnActualNumberShowOn;
	public Transform btnActualNumberShowOff;
	public Transform btnCredits;
	public Transform btnRules;
	public GameObject goLike;
	public Transform btnLike;
	public GameObject goFacebookLogin;
	public Transform btnFacebookLogin;
	public Transform btnLanguage;
	public Transform btnRestorePurchases;
	
	public TextMesh textTitle;
	public TextMesh textSoundsTitle;
	public TextMesh textActualNumberTitle;
	public TextMesh textNotificationsTitle;
	public TextMesh textRestoreTitle;
	public TextMesh textCreditsTitle;
	public TextMesh textLikeTitle;
	public TextMesh textFBLoginTitle;
	public TextMesh textLanguage;
	public MeshRenderer goLanguage;
	
	/// <summary>
	/// Language active when Show ran; OnClose compares against it.
	/// </summary>
	private Language.eLanguage originalLanguage;
	
	protected override void Update ()
	{
		base.Update ();
		
		if (GUI2D.Instance.tappedObject != null)
		{
			if (GUI2D.Instance.tappedObject == btnClose || GUI2D.Instance.tappedObject == btnInputEater)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (OnCloseAction != null)
					GUI2D.Instance.StartCoroutine(OnCloseAction.Invoke());
			}
			else if (GUI2D.Instance.tappedObject == btnSoundOn)
			{
				// The On button is visible while sound is enabled, so tapping it disables sound;
				// Gamelogic.SetSoundOn is called only after the flag has changed.
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				User.IsSoundEnabled = false;
				SetSoundButtons();
				Gamelogic.Instance.SetSoundOn();
			}
			else if (GUI2D.Instance.tappedObject == btnSoundOff)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				User.IsSoundEnabled = true;
				SetSoundButtons();
				Gamelogic.Instance.SetSoundOn();
			}
			else if (GUI2D.Instance.tappedObject == btnActualNumberShowOn)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				// Same On/Off scheme as sound: tapping the visible On button turns the display
				// off.
				User.IsActualNumberShow = false;
				SetActualNumberButtons();
			}
			else if (GUI2D.Instance.tappedObject == btnActualNumberShowOff)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				User.IsActualNumberShow = true;
				SetActualNumberButtons();
			}
			else if (GUI2D.Instance.tappedObject == btnNotificationsOn)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

                #region Analytics
                var analParams = new Dictionary<string, string>();
                analParams.Add("State", "ON");
                PluginManager.analytics.TrackEvent(eEvent.NotificationsSwitched, analParams);
                #endregion

				User.IsNotificationEnabled = false;
				SetNotificationButtons();
			}
			else if (GUI2D.Instance.tappedObject == btnNotificationsOff)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

                #region Analytics
                var analParams = new Dictionary<string, string>();
                analParams.Add("State", "OFF");
                PluginManager.analytics.TrackEvent(eEvent.NotificationsSwitched, analParams);
                #endregion

                PluginManager.core.ClearLocalNotifications();
				User.IsNotificationEnabled = true;
				SetNotificationButtons();
			}
			else if (GUI2D.Instance.tappedObject == btnCredits)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiCredits.Show());

                #region Analytics
                var analParams = new Dictionary<string, string>();
                PluginManager.analytics.TrackEvent(eEvent.CreditsTapped, analParams);
                #endregion
			}
			else if (GUI2D.Instance.tappedObject == btnRules)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiRules.Show());
			}
			else if (GUI2D.Instance.tappedObject == btnLike)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				// Without a connection the tap still plays its sound but does nothing else;
				// returning ends this Update for the frame.
				if (!GUI2D.Instance.CheckInternet())
					return;
				
				Gamelogic.Instance.OpenFacebookPage();

                #region Analytics
                var analParams = new Dictionary<string, string>();
                PluginManager.analytics.TrackEvent(eEvent.FacebookLikeTapped, analParams);
                #endregion
			}
			else if (GUI2D.Instance.tappedObject == btnRestorePurchases)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (!GUI2D.Instance.CheckInternet())
					return;
				
                #region Analytics
                var analParams = new Dictionary<string, string>();
                PluginManager.analytics.TrackEvent(eEvent.RestorePurchasesTapped, analParams);
                #endregion

				PluginManager.iap.RestorePurchase();
			}
			else if (GUI2D.Instance.tappedObject == btnFacebookLogin)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (!GUI2D.Instance.CheckInternet())
					return;
				
                #region Analytics
                var analParams = new Dictionary<string, string>();
                PluginManager.analytics.TrackEvent(eEvent.FacebookLoginTapped, analParams);
                #endregion

				// The loading indicator is shown before login starts; nothing in this popup hides
				// it.
				Gamelogic.Instance.ShowLoadingIndicator();
				PluginManager.social.Login(eSocialAdapter.Facebook);
			}
			else if (GUI2D.Instance.tappedObject == btnLanguage)
			{
				SoundManager.Instance.Play (SoundManager.eSfx.Tap);

				// Moves to the next language, then the flag, the labels and, if it exists, the
				// main menu are refreshed so the change shows without reopening anything.
				Localization.Instance.ChangeNextLanguage();
				SetLanguage ();
				SetLabels ();

				if (GUI2D.Instance.guiMainMenu != null)
					GUI2D.Instance.guiMainMenu.RefreshLocalization();
			}
		}
	}
	
	private void SetSoundButtons()
	{
		// The two buttons of a pair are always set to opposite states, so exactly one of them is
		// visible.
		btnSoundOn.gameObject.SetActive(User.IsSoundEnabled);
		btnSoundOff.gameObject.SetActive(!User.IsSoundEnabled);
	}
	
	private void SetNotificationButtons()
	{
		btnNotificationsOn.gameObject.SetActive(User.IsNotificationEnabled);
		btnNotificationsOff.gameObject.SetActive(!User.IsNotificationEnabled);
	}
	
	private void SetActualNumberButtons()
	{
		btnActualNumberShowOn.gameObject.SetActive(User.IsActualNumberShow);
		btnActualNumberShowOff.gameObject.SetActive(!User.IsActualNumberShow);
	}

	public void SetFacebookButtons()
	{
		// Without the login button the like button is centred at x 0; otherwise the two sit side
		// by side at local x -100 and 100.
		if (PluginManager.social.IsLoggedIn(eSocialAdapter.Facebook) || !Gamelogic.isFacebookEnabled)
		{
			goFacebookLogin.gameObject.SetActive(false);
			
			Vector3 p = goLike.transform.localPosition;
			p.x = 0f;
			goLike.transform.localPosition = p;
		}
		else
		{
			goFacebookLogin.gameObject.SetActive(true);
			
			Vector3 p = goLike.transform.localPosition;
			p.x = -100f;
			goLike.transform.localPosition = p;
			
			p = goFacebookLogin.transform.localPosition;
			p.x = 100f;
			goFacebookLogin.transform.localPosition = p;
		}
	}

	public void SetLanguage()
	{
		float x = 0f;
		float y = 0f;

		// Chooses the texture offset for the current language, in steps of 0.2 horizontally and
		// 0.25 vertically; a language not listed keeps the offset (0, 0).
		switch (Localization.Instance.CurrentLanguageId)
		{
			case Language.eLanguage.English: 
				x = 0.2f;
				y = 0.25f;
			break;
			case Language.eLanguage.French: 
				x = 0.8f;
				y = 0.5f;
			break;
			case Language.eLanguage.Italian: 
				x = 0.4f;
				y = 0.5f;
			break;
			case Language.eLanguage.German: 
				x = 0.2f;
				y = 0.5f;
			break;
			case Language.eLanguage.Spanish: 
				x = 0.2f;
				y = 0.75f;
			break;
			case Language.eLanguage.Portugal: 
				x = 0f;
				y = 0.75f;
			break;
			case Language.eLanguage.Russian: 
				x = 0f;
				y = 0.5f;
			break;
			case Language.eLanguage.Chinese: 
				x = 0.8f;
				y = 0.75f;
			break;
			case Language.eLanguage.Japanese: 
				x = 0.6f;
				y = 0.75f;
			break;
			case Language.eLanguage.Korean: 
				x = 0.4f;
				y = 0.75f;
			break;
			case Language.eLanguage.Hungarian: 
				x = 0.4f;
				y = 0.25f;
			break;
			case Language.eLanguage.Klingon: 
				x = 0.6f;
				y = 0.25f;
			break;
		}

		// Reading .material gives this renderer its own material instance in Unity, so other
		// renderers sharing that material keep their offset.
		goLanguage.material.mainTextureOffset = new Vector2(x, y);
	}

	private void SetLabels()
	{
		textTitle.SetText(Localization.Localize("OPTIONS_title").ToUpper(), 13f, 420, 90);
		textSoundsTitle.SetText(Localization.Localize("OPTIONS_sounds_title"), 6f, 170, 70);
		textActualNumberTitle.SetText(Localization.Localize("OPTIONS_actualnumber_title"), 6f, 170, 70);
		textNotificationsTitle.SetText(Localization.Localize("OPTIONS_notifications_title"), 6f, 170, 70);
		textRestoreTitle.SetText(Localization.Localize("OPTIONS_restore_title"), 6f, 170, 70);
		textCreditsTitle.SetText(Localization.Localize("OPTIONS_credits_title"), 6f, 170, 70);
		textLikeTitle.SetText(Localization.Localize("OPTIONS_like_title"), 6f, 170, 70);
		textFBLoginTitle.SetText(Localization.Localize("OPTIONS_fblogin_title"), 6f, 170, 70);
		textLanguage.SetText(Localization.Localize("OPTIONS_language_title"), 6f, 170, 70);
	}
	
	public IEnumerator Show()
	{
		// Captured before anything changes so OnClose can tell whether the visit ended on a
		// different language.
		originalLanguage = Localization.Instance.CurrentLanguageId;

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);
		OnCloseAction = new Gamelogic.dOnIEnumerator(OnClose);
		
		// Every Show rebuilds the button states from the User flags and the login state instead of
		// keeping what was left from the last visit.
		SetSoundButtons();
		SetFacebookButtons();
		SetNotificationButtons();
		SetActualNumberButtons();
		SetLanguage();
		
		gameObject.SetActive(true);
		
		transform.position = Vector3.down * 10000f;
		
		SetLabels();

		OnGUILayoutChanged();
		
		yield return Gamelogic.Instance.StartCoroutine(base.Show());
		
		while (gameObject.activeSelf)
			yield return 0;
		
		// Each tap only changes User flags; they are saved once here, after the popup has closed.
		User.SaveData();
	}
	
	public IEnumerator OnClose()
	{
		// Hide runs as its own coroutine, so OnClose finishes at once and does not wait for it.
		StartCoroutine(Hide());

		// Cycling through languages and back to the starting one sends no event; for example
		// English to French to English reports nothing.
		if (originalLanguage != Localization.Instance.CurrentLanguageId)
		{
			#region Analytics
			var analParams = new Dictionary<string, string>();
			analParams.Add("Language", Localization.Instance.CurrentLanguageId.ToString());
			PluginManager.analytics.TrackEvent(eEvent.LanguageSwitched, analParams);
			#endregion
		}

		yield break;
	}
}
