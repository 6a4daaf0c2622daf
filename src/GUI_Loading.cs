/*
 * Fades a loading overlay in and out. Show activates it in front at z = -100, sets a random hint,
 * raises the mesh alpha from 0 to 1 and only then shows the logo; Hide removes text and logo
 * first, fades the alpha back to 0 and deactivates the object. Each fade ends once accumulated
 * Gamelogic.DeltaTime reaches 0.5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUI_Loading : MonoBehaviour
{
	public MeshRenderer	mesh;

	public TextMesh		textLoading;

	public GameObject	goLogo;

	public IEnumerator Show()
	{
		gameObject.SetActive( true );

		transform.position = new Vector3( 0f, 0f, -100f );

		// The hints are fixed English strings, so the hint text appears only when the current
		// language is English.
		textLoading.gameObject.SetActive( Localization.Instance.CurrentLanguageId == Language.eLanguage.English );

		List<string> hints = GetHints();

		textLoading.SetText( hints[Random.Range( 0, hints.Count )].ToUpper(), 8f, 600, 300 );

		Color cStart = new Color( 0.56f, 0.28f, 0.16f, 0f );
		Color cEnd = new Color( 0.56f, 0.28f, 0.16f, 1f );

		float t1 = 0f;

		while( t1 < 1f )
		{
			t1 += Gamelogic.DeltaTime * 2f;
			mesh.material.color = Color.Lerp( cStart, cEnd, Mathf.Clamp01( t1 ) );

			yield return 0;
		}

		goLogo.SetActive( true );
	}

	public IEnumerator Hide()
	{
		// These colours must match the ones in Show so the fade-out starts from the colour the
		// fade-in ended on.
		Color cStart = new Color( 0.56f, 0.28f, 0.16f, 0f );
		Color cEnd = new Color( 0.56f, 0.28f, 0.16f, 1f );

		textLoading.gameObject.SetActive( false );

		goLogo.SetActive( false );

		float t1 = 0f;

		while( t1 < 1f )
		{
			t1 += Gamelogic.DeltaTime * 2f;
			mesh.material.color = Color.Lerp( cEnd, cStart, Mathf.Clamp01( t1 ) );

			yield return 0;
		}

		gameObject.SetActive( false );
	}

	private List<string> GetHints()
	{
		List<string> result = new List<string>();

		result.Add( "creating board..." );
		result.Add( "shuffling numbers..." );
		result.Add( "generating numbers..." );
		result.Add( "counting to ten..." );
		result.Add( "loading random number generator..." );
		result.Add( "randomizing numbers..." );
		result.Add( "3 - 2 - 1 - 2 - 1 - START!" );
		result.Add( "colorizing numbers..." );
		result.Add( "initializing powerups..." );
		result.Add( "loading..." );
		result.Add( "loading level..." );

		return result;
	}
}
