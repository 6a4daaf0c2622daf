/*
 * Shows one life icon: Set swaps between the active and inactive materials, and PlayLooseLifeAnim
 * plays the Loose_Life clip, holds 0.5 seconds after it ends, then stops it; without an Animation
 * it returns at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUI_Life : MonoBehaviour
{
	public Material		matActive;
	public Material		matInactive;

	public Animation	anim;

	public void Set( int index, bool a )
	{
		GetComponent<MeshRenderer>().material = a ? matActive : matInactive;
	}

	public IEnumerator PlayLooseLifeAnim()
	{
		// Animate
		if (anim != null)
		{
			anim.Stop();

			anim.Play( "Loose_Life" );

			yield return new WaitForSeconds( anim.GetClip( "Loose_Life" ).length );

			yield return new WaitForSeconds( 0.5f );

			anim.Stop();
		}
	}
}
