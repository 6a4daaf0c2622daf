/*
 * Floats a score popup up from a given point and fades it out. Show places it at pos on its own
 * depth, rises slowly while opaque, then rises three times faster while text and background alpha
 * drop from 1 to 0; each phase ends after 0.5 of accumulated Gamelogic.DeltaTime, and the object
 * is then deactivated rather than destroyed.
 */
using System.Collections;
using UnityEngine;

public class GUI_Ingame_ScoreAdd : MonoBehaviour
{
	public TextMesh		txtScore;

	public MeshRenderer	background;

	public IEnumerator Show( int score, Vector3 pos )
	{
		pos.z = transform.position.z;

		transform.position = pos;

		txtScore.text = score + string.Empty;

		Color c = txtScore.color;

		Color bgc = background.material.color;

		c.a = 1f;
		txtScore.color = c;

		bgc.a = 1f;
		background.material.color = bgc;

		float t = 0f;

		while( t < 1f )
		{
			t += 2f * Gamelogic.DeltaTime;

			t = Mathf.Clamp01( t );

			pos.y += 50f * Gamelogic.DeltaTime;

			transform.position = pos;

			yield return 0;
		}

		t = 0f;

		while( t < 1f )
		{
			t += 2f * Gamelogic.DeltaTime;

			t = Mathf.Clamp01( t );

			pos.y += 150f * Gamelogic.DeltaTime;

			transform.position = pos;

			c.a = 1f - t;
			txtScore.color = c;

			bgc.a = 1f - t;
			background.material.color = bgc;

			yield return 0;
		}

		gameObject.SetActive( false );
	}
}
