/*
 * Moves the object around its starting world position with two sine waves. The waves use slightly
 * different speeds and phases, so the path loops irregularly.
 */
using System;
using UnityEngine;

public class Wiggle : MonoBehaviour
{
	public float radius;
	public float speed;
	
	private Vector3 pos;
	private Vector3 defaultPos;
	private float seed;
		
	/*
		Start
	*/
	private void Start(){
		pos = defaultPos = transform.position;
		// A random phase per instance keeps copies of this component from moving in step.
		seed = 1000.0f * UnityEngine.Random.value;
	}
	
	/*
		Update
	*/
	private void Update(){
		// Resetting to the start position each frame stops offsets from building up, so each axis
		// stays within ±radius.
		pos = defaultPos;
		pos.x += Mathf.Sin(seed + Time.time * speed) * radius;
		pos.y -= Mathf.Sin(seed + Time.time * speed * 1.1f + 0.9f) * radius;
		transform.position = pos;
	}
}
