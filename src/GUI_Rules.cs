/*
 * Shows a rules popup whose three numbered sections, main rule, blaster and loop, are filled from
 * localized strings each time Show runs. A tap on the OK button or on btnInputEater runs
 * OnCloseAction, which Show sets to OnClose.
 */
using UnityEngine;
using System.Collections;

public class GUI_Rules : GUI_Base
{
	public Transform btnOk;

	public TextMesh textTitle;
	public TextMesh textMainRuleTitle;
	public TextMesh textMainRuleText;

	public TextMesh textLoopTitle;
	public TextMesh textLoopText;

	public TextMesh textBlasterTitle;
	public TextMesh textBlasterText;

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject == null) return;

		if (GUI2D.Instance.tappedObject  == btnOk || GUI2D.Instance.tappedObject == btnInputEater)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			if(OnCloseAction != null)
			{
				GUI2D.Instance.StartCoroutine(OnCloseAction());
			}
		}
	}

	public IEnumerator Show()
	{
		transform.position = Vector3.down * 10000;

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		OnCloseAction = OnClose;

		textTitle.SetText(Localization.Localize("RULES_title").ToUpper(), 13, 420, 90);

		// The numbering is written in code, so the order 1) main, 2) blaster, 3) loop does not
		// depend on the localized text.
		textMainRuleTitle.SetText("1) "+Localization.Localize("RULES_main_title"));
		textMainRuleText.SetText(Localization.Localize("RULES_main_text"), 5, 550, 100);

		textBlasterTitle.SetText("2) "+Localization.Localize("RULES_blaster_title"));
		textBlasterText.SetText(Localization.Localize("RULES_blaster_text"), 5, 550, 100);

		textLoopTitle.SetText("3) "+Localization.Localize("RULES_loop_title"));
		textLoopText.SetText(Localization.Localize("RULES_loop_text"), 5, 550, 100);

		OnGUILayoutChanged();

		yield return Gamelogic.Instance.StartCoroutine(base.Show());
	}

	public IEnumerator OnClose()
	{
		// Hide runs as a coroutine on this component rather than on GUI2D.Instance, and OnClose
		// returns at once without waiting for it.
		StartCoroutine(Hide());

		yield break;
	}
}
