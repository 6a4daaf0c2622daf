/*
 * Spins the object about its local Z axis by speed degrees, scaled by Gamelogic.DeltaTime each
 * frame.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
	Transform tr;
	public float speed = 5;
	
	void Awake() 
	{		
		tr = transform;
	}


	void Update() 
	{
		tr.Rotate(0, 0, Gamelogic.DeltaTime * speed);
	}
}
