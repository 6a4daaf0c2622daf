/*
 * Shows a tutorial popup for a NewContent entry. Show fills the title and description, shows
 * goLevel1 only for tutorial1, runs the base Show and enables OK five seconds later, then waits
 * until the popup is deactivated. An OK tap runs OnCloseAction, set to OnClose, which hides the
 * popup.
 */
using UnityEngine;
using System.Collections;

public class GUI_TutorialPopup : GUI_Base
{
	public GameObject goBtnOk;
	public Transform btnOk;
	public TextMesh textOk;

	public TextMesh textTitle;
	public TextMesh textText;

	public GameObject goLevel1;

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject == null) return;

		if(GUI2D.Instance.tappedObject == btnOk)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			if(OnCloseAction != null)
			{
				GUI2D.Instance.StartCoroutine(OnCloseAction());
			}
		}
	}

	public IEnumerator Show(NewContent newContent)
	{
		gameObject.SetActive(true);

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		OnCloseAction = OnClose;

		goBtnOk.SetActive(false);

		transform.position = Vector3.down * 10000;

		textTitle.SetText(newContent.Title, 13, 420, 90);
		textText.SetText(newContent.Description, 10, 550, 150);

		textOk.SetText(Localization.Localize("BUTTON_ok"));

		// goLevel1 is hidden first, so content other than tutorial1 never shows it left over from
		// a previous call.
		if(goLevel1 != null)goLevel1.SetActive(false);
		switch(newContent.ID)
		{
			case eNewContent.tutorial1:
			{
				if(goLevel1 != null) goLevel1.SetActive(true);
			}
			break;
		}

		OnGUILayoutChanged();

		// Show with no arguments resolves to the base Show, not to this overload.
		yield return Gamelogic.Instance.StartCoroutine(Show());

		yield return new WaitForSeconds(5);

		goBtnOk.SetActive(true);

		while(gameObject.activeSelf)
		{
			yield return 0;
		}
	}

	public IEnumerator OnClose()
	{
		GUI2D.Instance.StartCoroutine(Hide());

		yield break;
	}
}
