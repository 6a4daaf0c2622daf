/*
 * Keeps the latest awakened component in instance and across scene loads.
 */
using UnityEngine;

public class IOSSharePlugin : MonoBehaviour {
	
	public static IOSSharePlugin instance;
	
	void Awake () {
		DontDestroyOnLoad(this);
		instance = this;
	}
	
}
