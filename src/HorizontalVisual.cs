/*
 * Sets up a way piece, turning obj 90 degrees about z when it is vertical.
 */
using UnityEngine;
using System.Collections.Generic;

public class HorizontalVisual : MonoBehaviour
{
	public GameObject obj;
	
	private List<GameObject> visuals = new List<GameObject>();

	public void Init(bool isHorizontal, int level)
	{
		DeInit();

		// Only the vertical case sets a rotation; a horizontal Init leaves obj's current rotation
		// as it is.
		if(!isHorizontal)
			obj.transform.localRotation = Quaternion.Euler(0, 0, 90);
	}

	public void DeInit()
	{
		StopAllCoroutines();
	}
}
