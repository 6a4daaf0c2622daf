/*
 * Popup asking whether to restart the level at the cost of a life. Show fills in the texts and
 * marks one life icon per remaining life. The restart button disables input, hides the button
 * group, plays the lose-life animation on the last filled icon and then runs the OnRestart
 * callback set by the caller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUI_ConfirmRestart : GUI_Base 
{
	public Transform btnClose;
	public Transform btnRestart;

	public GameObject goRestart;

	public TextMesh textTitle;
	public TextMesh textText;
	public TextMesh textBtnRestart;

	public GameObject goLivesParent;
	public List<GUI_Life> goLives;

	public Gamelogic.dOnIEnumerator OnRestart;

	protected override void Update() 
	{
		base.Update();

		if(GUI2D.Instance.tappedObject != null && inputEnabled)
		{
			if(GUI2D.Instance.tappedObject == btnClose)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				if(OnCloseAction != null)
				{
					GUI2D.Instance.StartCoroutine(OnCloseAction());
				}
			}

			if(GUI2D.Instance.tappedObject == btnRestart)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				inputEnabled = false;
				Gamelogic.Instance.StartCoroutine(OnRestartIE());
			}
		}
	}

	private IEnumerator OnRestartIE()
	{
		inputEnabled = false;
		goRestart.SetActive(false);
		yield return Gamelogic.Instance.StartCoroutine(PlayLoseLifeAnim());
		if(OnRestart != null)
		{
			yield return Gamelogic.Instance.StartCoroutine(OnRestart());
		}
	}

	public IEnumerator Show()
	{
		inputEnabled = true;

		gameObject.SetActive(true);
		transform.position = Vector3.down * 10000;

		// Set sound
		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);
		goRestart.SetActive(true);

		textTitle.SetText(Localization.Localize("RESTART_title").ToUpper(), 13f, 420, 90);
		textText.SetText(Localization.Localize("RESTART_text"), 8f, 550, 200);
		textBtnRestart.SetText(Localization.Localize("BUTTON_finish").ToUpper(), 12f, 230, 90);

		OnGUILayoutChanged();

		for(int i = 0; i < goLives.Count; i++)
		{
			// Icon i is filled when i is less than User.Lives: with 3 lives and 5 icons, icons 0
			// to 2 are filled and icons 3 and 4 are empty.
			goLives[i].Set(i, i < User.Lives);
		}

		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		while(gameObject.activeSelf)
			yield return 0;
	}

	public IEnumerator PlayLoseLifeAnim()
	{
		// Clears and animates icon Lives-1, for example icon 2 with 3 lives; User.Lives itself is
		// not changed here. The step is skipped with no lives or with more lives than icons.
		if((User.Lives-1) < goLives.Count && User.Lives > 0)
		{
			goLives[User.Lives-1].Set(User.Lives-1, false);
			yield return Gamelogic.Instance.StartCoroutine(goLives[User.Lives-1].PlayLooseLifeAnim());
		}
	}
}
