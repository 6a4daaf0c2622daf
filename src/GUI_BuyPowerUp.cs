/*
 * Popup for buying shuffle, hammer and joker power-up packs. Show fills in the localized titles,
 * pack sizes and store prices, runs the base show and then keeps waiting until the popup is
 * deactivated. Each frame, Update reads GUI2D's tap and either closes the popup or starts a
 * purchase once an internet check passes. Closing goes through OnClose, which hides the popup,
 * reshows the current menu and resumes the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUI_BuyPowerUp : GUI_Base 
{
	public TextMesh textTitle;
	public Transform btnClose;

	public Transform btnShuffle;
	public TextMesh textShuffleTitle;
	public TextMesh textShuffleCount;
	public TextMesh textShufflePrice;

	public Transform btnHammer;
	public TextMesh textHammerTitle;
	public TextMesh textHammerCount;
	public TextMesh textHammerPrice;

	public Transform btnJoker;
	public TextMesh textJokerTitle;
	public TextMesh textJokerCount;
	public TextMesh textJokerPrice;

	public GameObject goShuffle;
	public GameObject goHammer;
	public GameObject goJoker;

	protected override void Update() 
	{
		base.Update();

		if(GUI2D.Instance.tappedObject != null && inputEnabled)
		{
			// Tapping the area behind the popup closes it just like the close button, and the
			// ingame screen slides back in alongside the close.
			if(GUI2D.Instance.tappedObject == btnClose || GUI2D.Instance.tappedObject == btnInputEater)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				// Disabled at once so a second tap during the hide cannot start the close again.
				inputEnabled = false;

				if(OnCloseAction != null)
				{
					Gamelogic.Instance.StartCoroutine(OnCloseAction());
				}

				Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiIngame.AnimIn());
			}
			else if(GUI2D.Instance.tappedObject == btnShuffle)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				// With no connection, CheckInternet shows its own popup and no purchase is
				// started.
				if(GUI2D.Instance.CheckInternet())
					PluginManager.iap.PurchaseProduct(eIAP.shufflePowerUpPack);
			}
			else if(GUI2D.Instance.tappedObject == btnHammer)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				if(GUI2D.Instance.CheckInternet())
					PluginManager.iap.PurchaseProduct(eIAP.hammerPowerUpPack);
			}
			else if(GUI2D.Instance.tappedObject == btnJoker)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				if(GUI2D.Instance.CheckInternet())
					PluginManager.iap.PurchaseProduct(eIAP.jokerPowerUpPack);
			}
		}
	}

	private IEnumerator OnClose()
	{
		yield return Gamelogic.Instance.StartCoroutine(Hide());
		yield return Gamelogic.Instance.StartCoroutine(Gamelogic.Instance.ShowActualMenu());
		Gamelogic.Instance.ResumeGame();
	}

	/// <summary>
	/// Hides GUI_Base.Show rather than overriding it, so only calls made through a GUI_BuyPowerUp
	/// reference run this setup.
	/// </summary>
	public IEnumerator Show()
	{
		inputEnabled = true;

		gameObject.SetActive(true);
		// Parked far below the view until base.Show runs; for a popup, ShowPopup then resets the
		// local position to the container origin.
		transform.position = Vector3.down * 10000;

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		OnCloseAction = OnClose;


		textTitle.SetText(Localization.Localize("BUYPOWERUP_title"), 13f, 420, 90);

		textShuffleTitle.SetText(Localization.Localize("BUYPOWERUP_shuffle_title"), 9f, 400, 70);
		textShuffleCount.SetText("x" + GameDatas.IAP_POWERUP_SHUFFLE);

		textHammerTitle.SetText(Localization.Localize("BUYPOWERUP_hammer_title"), 9f, 400, 70);
		textHammerCount.SetText("x" + GameDatas.IAP_POWERUP_HAMMER);

		textJokerTitle.SetText(Localization.Localize("BUYPOWERUP_joker_title"), 9f, 400, 70);
		textJokerCount.SetText("x" + GameDatas.IAP_POWERUP_JOKER);

		// This placeholder stays for any pack whose GetIAPProduct lookup returns null.
		textShufflePrice.SetText("-:--", 7f, 180, 60);
		textHammerPrice.SetText("-:--", 7f, 180, 60);
		textJokerPrice.SetText("-:--", 7f, 180, 60);

		IAPProduct product = PluginManager.iap.GetIAPProduct(eIAP.shufflePowerUpPack);
		if(product != null)
			textShufflePrice.SetText(product.formattedPrice, 7f, 180, 60);

		product = PluginManager.iap.GetIAPProduct(eIAP.hammerPowerUpPack);
		if(product != null)
			textHammerPrice.SetText(product.formattedPrice, 7f, 180, 60);

		product = PluginManager.iap.GetIAPProduct(eIAP.jokerPowerUpPack);
		if(product != null)
			textJokerPrice.SetText(product.formattedPrice, 7f, 180, 60);

		OnGUILayoutChanged();

		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		// Keeps the caller's yield waiting until Hide deactivates the popup.
		while(gameObject.activeSelf)
			yield return 0;
	}
}
