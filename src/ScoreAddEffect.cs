using System.Collections;
using UnityEngine;

/// <summary>
/// A pooled dot that flies from a board cell to the HUD (or back), carrying a colour or a number.
/// </summary>
public class ScoreAddEffect : MonoBehaviour
{
	public MeshRenderer circle;
	public TextMesh text;

	/// <summary>
	/// The flight takes 0.6 s.
	/// </summary>
	private const float SPEED = 1f / 0.6f;

	public bool IsActive()
	{
		return gameObject.activeSelf;
	}

	public void DoAnim(Vector3 from, Vector3 to, Color color)
	{
		gameObject.SetActive(true);
		circle.material.color = color;
		text.text = string.Empty;
		StartCoroutine(Fly(from, to));
	}

	public void DoAnim(Vector3 from, Vector3 to, int number)
	{
		gameObject.SetActive(true);
		circle.material.color = Gamelogic.Instance.GetNumberColor(number);
		text.text = number + string.Empty;
		StartCoroutine(Fly(from, to));
	}

	IEnumerator Fly(Vector3 from, Vector3 to)
	{
		float t = 0;
		while (t < 1)
		{
			t += Gamelogic.DeltaTime * SPEED;
			transform.position = Vector3.Lerp(from, to, Mathfx.Sinerp(0, 1, t));
			yield return 0;
		}
		gameObject.SetActive(false);
	}
}
