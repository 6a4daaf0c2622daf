/*
 * Coroutine helpers that move and scale GUI objects over several frames. PlayAnim does the
 * tweening itself. PlayTargetShowAnim and PlayTargetHideAnim start several PlayAnim runs on
 * GUI2D.Instance: the first brings one chosen object forward and lines up the rest in a row, and
 * the second returns every object to its stored position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIAnimation
{
	public static void PrepareAnimation(GameObject go)
	{
		go.SetActive(false);
	}
	
	/// <summary>
	/// localTime grows by Gamelogic.DeltaTime * speed each frame, so a speed of 3 finishes in about
	/// a third of a second. Clamp01 makes the last frame land exactly on the end position and
	/// scale.
	/// </summary>
	public static IEnumerator PlayAnim(GameObject go, Vector3 startPos, Vector3 endPos, float speed, Vector3 startLocalScale, Vector3 endLocalScale)
	{
		float localTime = 0;
		while(localTime < 1){
			localTime += Gamelogic.DeltaTime * speed;
			go.transform.localPosition = Util.Berp2(startPos, endPos, Mathf.Clamp01(localTime));
			go.transform.localScale = Util.Berp2(startLocalScale, endLocalScale, Mathf.Clamp01(localTime));
			yield return 0;
		}
	}
	
	public static IEnumerator PlayTargetShowAnim(int index, List<GameObject> objects, float offset)
	{
		if(index >= objects.Count)
			yield break;
		
		Vector3 endPos = objects[index].transform.localPosition;
		endPos.x = 0;
		endPos.y -= 120;
		
		// The chosen object moves to x 0 and 120 units lower while growing from 0.8 to full scale.
		// The other objects start moving 0.3 seconds later.
		GUI2D.Instance.StartCoroutine(PlayAnim(objects[index], objects[index].transform.localPosition, endPos, 3, Vector3.one * 0.8f, Vector3.one));
		yield return new WaitForSeconds(0.3f);
		
		int count = objects.Count;
		int targetCounter = 0;
		for (int i = 0; i < count; i++)
		{
			if(i != index){
				Vector3 pos = objects[i].transform.localPosition;
				// Centers the count-1 other objects on x 0, spaced offset apart. For example,
				// count 3 and offset 100 place them at -50 and 50.
				pos.x = (-(count-1)+1) * (offset/2) + offset * targetCounter;
				GUI2D.Instance.StartCoroutine(PlayAnim(objects[i], objects[i].transform.localPosition, pos, 3, Vector3.one * 0.8f, Vector3.one * 0.8f));
				targetCounter ++;
			}
		}
		
		yield return 0;
	}
	
	public static IEnumerator PlayTargetHideAnim(int index, List<GameObject> objects, List<Vector3> originalPositions)
	{		
		int count = objects.Count;
		for (int i = 0; i < count; i++)
		{
			if(i == count - 1){
				// Only the last object's run is awaited, so the routine ends when that run
				// finishes, plus 0.2 seconds. originalPositions needs one entry per object.
				yield return GUI2D.Instance.StartCoroutine(PlayAnim(objects[i], objects[i].transform.localPosition, originalPositions[i], 3, Vector3.one * (i == index ? 1 : 0.8f), Vector3.one * 0.8f));
			}
			else {
				GUI2D.Instance.StartCoroutine(PlayAnim(objects[i], objects[i].transform.localPosition, originalPositions[i], 3, Vector3.one * (i == index ? 1 : 0.8f), Vector3.one * 0.8f));
			}
		}	
		
		yield return new WaitForSeconds(0.2f);
	}
}
