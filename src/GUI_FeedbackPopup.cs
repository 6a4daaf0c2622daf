using UnityEngine;

/// <summary>
/// In-game popup text: 0 the board is shuffled, 1 a tutorial hint, 2 the level is done.
/// </summary>
public class GUI_FeedbackPopup : MonoBehaviour
{
	public static readonly string[] texts = new string[] { "FEEDBACK_shuffle", "FEEDBACK_hint", "FEEDBACK_success" };

	public TextMesh textFeedback;

	public void Init(int index)
	{
		textFeedback.SetText(Localization.Localize(texts[index]), 12f, 600, 150);
	}
}
