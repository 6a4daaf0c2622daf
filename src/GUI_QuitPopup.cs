/*
 * Quit confirmation popup: Show sets the texts and OnCloseAction, runs the base show and waits
 * until the popup is deactivated; the close button hides it and the quit button calls
 * Application.Quit.
 */
using UnityEngine;
using System.Collections;

public class GUI_QuitPopup : GUI_Base {
	
	public Transform btnClose;
	public Transform btnQuit;
	
	public TextMesh textText;
	public TextMesh textBtnQuit;
	
	protected override void Update ()
	{
		base.Update ();
		
		if (GUI2D.Instance.tappedObject != null)
		{
			// Only btnClose closes this popup; btnInputEater is not checked here, unlike the other
			// popups.
			if (GUI2D.Instance.tappedObject == btnClose)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (OnCloseAction != null)
					GUI2D.Instance.StartCoroutine(OnCloseAction.Invoke());
			}
			
			if (GUI2D.Instance.tappedObject == btnQuit)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				// Application.Quit has no effect in the Unity editor.
				Application.Quit();
			}
		}
	}

	public IEnumerator Show()
	{
        gameObject.SetActive(true);

        transform.position = Vector3.down * 10000f;

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);
		
		OnCloseAction = new Gamelogic.dOnIEnumerator(OnClose);
		
		textText.SetText(Localization.Localize("QUIT_title"), 10f, 500, 200);
		textBtnQuit.SetText(Localization.Localize("BUTTON_quit"));
		
		OnGUILayoutChanged();
		
		yield return Gamelogic.Instance.StartCoroutine(base.Show());
		
		while (gameObject.activeSelf)
			yield return 0;
	}
	
	public IEnumerator OnClose()
	{
		Gamelogic.Instance.StartCoroutine(Hide());
		
		yield break;
	}
}
