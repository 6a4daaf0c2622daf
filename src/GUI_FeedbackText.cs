using UnityEngine;

/// <summary>
/// In-game feedback line, with the same texts as the feedback popups.
/// </summary>
public class GUI_FeedbackText : MonoBehaviour
{
	public TextMesh textFeedback;

	public void Init(int index)
	{
		textFeedback.SetText(Localization.Localize(GUI_FeedbackPopup.texts[index]), 8f, 500, 100);
	}
}
