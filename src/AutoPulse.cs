using System;
using UnityEngine;

public class AutoPulse : MonoBehaviour 
{
	Transform tr;
	float speed;
	float sc = 1;
	float offset;

	// Use this for initialization
	void Awake () 
	{
		tr = transform;
		offset = UnityEngine.Random.Range(0f, 100f);
		speed = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)) * UnityEngine.Random.Range(0.03f, 0.1f);
	}
	
	// Update is called once per frame
	void Update () 
	{	
		sc = 1 + Mathf.Sin(Time.time + offset) * speed;
		tr.localScale = new Vector3(sc, sc, sc);
	}
}
