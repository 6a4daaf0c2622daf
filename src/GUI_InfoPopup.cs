using UnityEngine;
using System.Collections;

/// <summary>
/// Popup with one message and an OK button; Show returns once it is closed.
/// </summary>
public class GUI_InfoPopup : GUI_Base
{
	public Transform btnOk;

	public TextMesh textText;
	public TextMesh textOk;

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject == null) return;

		// A tap on btnInputEater closes the popup the same way btnOk does.
		if (GUI2D.Instance.tappedObject == btnOk || GUI2D.Instance.tappedObject == btnInputEater)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			if (OnCloseAction != null)
			{
				GUI2D.Instance.StartCoroutine(OnCloseAction());
			}
		}
	}

	public IEnumerator Show(string text)
	{
		gameObject.SetActive(true);

		transform.position = Vector3.down * 10000;

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		OnCloseAction = OnClose;

		textText.SetText(text, 10f, 500, 200);
		textOk.SetText(Localization.Localize("BUTTON_ok"));

		OnGUILayoutChanged();

		// This calls the base Show() with no arguments, not this method again.
		yield return Gamelogic.Instance.StartCoroutine(Show());

		// Returns only once the popup has been deactivated by closing.
		while (gameObject.activeSelf)
		{
			yield return 0;
		}
	}

	public IEnumerator OnClose()
	{
		Gamelogic.Instance.StartCoroutine(Hide());

		yield break;
	}
}
