using UnityEngine;
using System.Collections;

/// <summary>
/// Asks the player to log in with Facebook; Show returns once the popup is closed, either by the
/// close button or by Gamelogic after a login.
/// </summary>
public class GUI_FacebookLogin : GUI_Base
{
	public Transform btnLogin;
	public Transform btnClose;

	public TextMesh textTitle;
	public TextMesh textText;
	public TextMesh textLogin;

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject == null) return;

		if (GUI2D.Instance.tappedObject == btnClose || GUI2D.Instance.tappedObject == btnInputEater)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			if (OnCloseAction != null)
			{
				GUI2D.Instance.StartCoroutine(OnCloseAction());
			}
		}
		else if (GUI2D.Instance.tappedObject == btnLogin)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			if (!GUI2D.Instance.CheckInternet())
				return;

			// The login handler hides this popup once the player is logged in.
			Gamelogic.Instance.ShowLoadingIndicator();
			PluginManager.social.Login(eSocialAdapter.Facebook);
		}
	}

	public IEnumerator Show()
	{
		gameObject.SetActive(true);

		transform.position = Vector3.down * 10000;

		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		OnCloseAction = OnClose;

		textTitle.SetText(Localization.Localize("FBLOGIN_title").ToUpper(), 13f, 420, 90);
		textText.SetText(Localization.Localize("FBLOGIN_text"), 9f, 500, 200);
		textLogin.SetText(Localization.Localize("OPTIONS_fblogin_title"), 9f, 230, 90);

		OnGUILayoutChanged();

		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		while (gameObject.activeSelf)
		{
			yield return 0;
		}
	}

	public IEnumerator OnClose()
	{
		yield return Gamelogic.Instance.StartCoroutine(Hide());
	}
}
