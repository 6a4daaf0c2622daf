using UnityEngine;
using System.Collections;

/// <summary>
/// Popup with the credits, opened from the options.
/// </summary>
public class GUI_Credits : GUI_Base
{
	public Transform btnClose;

	public TextMesh textTitle;
	public TextMesh textText;

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject == null) return;

		// A tap on btnInputEater closes the popup the same way btnClose does.
		if (GUI2D.Instance.tappedObject == btnClose || GUI2D.Instance.tappedObject == btnInputEater)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			if (OnCloseAction != null)
			{
				GUI2D.Instance.StartCoroutine(OnCloseAction());
			}
		}
	}

	public IEnumerator Show()
	{
		gameObject.SetActive(true);

		transform.position = Vector3.down * 10000;

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		OnCloseAction = OnClose;

		textTitle.SetText(Localization.Localize("CREDITS_title").ToUpper(), 13f, 420, 90);
		textText.SetText(Localization.Localize("CREDITS_text"), 8f, 550, 400);

		OnGUILayoutChanged();

		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		// Show keeps running until the popup is deactivated, so a caller yielding on it waits for
		// the close.
		while (gameObject.activeSelf)
		{
			yield return 0;
		}
	}

	public IEnumerator OnClose()
	{
		// Hide is started without waiting for it to finish.
		Gamelogic.Instance.StartCoroutine(Hide());

		yield break;
	}
}
