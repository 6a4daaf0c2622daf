/*
 * Jitters the object's local position each frame while shaking is on. StartShaking records the
 * resting position, Update offsets from that position, and StopShaking puts it back. Each offset
 * is random between 0 and 1 on x and y, times the intensity and localScale.x. Intensity stays 0
 * until SetShakeIntensity is called.
 */
using System;
using UnityEngine;

public class Shake : MonoBehaviour
{
	private bool isShaking = false;
	private float shakeIntensity;
	private Vector3 originalPos;
	
	/*
		StartShaking
	*/
	public void StartShaking(){
		if(isShaking){
			return;
		}
		isShaking = true;
		// The guard above keeps a repeated start from saving a position that is already jittered.
		originalPos= transform.localPosition;
	}
	
	/*
		Update
	*/
	private void Update(){
		if(isShaking){
			// Both random parts are non-negative, so the object only moves up and right of where
			// it started.
			transform.localPosition = originalPos + new Vector3(UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f), 0) * shakeIntensity * transform.localScale.x ;
		}
	}
	
	/*
		SetShakeIntensity
	*/
	public void SetShakeIntensity(float value){
		shakeIntensity = value;
	}
	
	/*
		IsShaking
	*/
	public bool IsShaking(){
		return isShaking;
	}
	
	/*
		StopShaking
	*/
	public void StopShaking(){
		if(!isShaking){
			return;
		}
		isShaking = false;
		transform.localPosition = originalPos;
	}
}
