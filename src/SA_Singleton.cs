/*
 * Gives each MonoBehaviour type T one instance that is found or created on first use. Instance
 * returns an existing T from the scene, or else makes a new GameObject named after the type. Once
 * any such component is destroyed or the app quits, Instance returns null for the rest of the run.
 */
using UnityEngine;

public abstract class SA_Singleton<T>: MonoBehaviour where T : MonoBehaviour {

	private static T _instance;
	protected SA_Singleton() {}
	static bool applicationIsQuitting = false;  
	
	[System.Obsolete("instance is deprectaed, plase use Instance instaed")]
	public static T instance {
		get {	
			return  Instance;
		}
	}
	
	
	public static T Instance {
		get {	

			if(applicationIsQuitting) {
				return null;
			}


			if (_instance == null)  {
				_instance = FindObjectOfType( typeof(T) ) as T;
				if (_instance == null) {
					_instance = new GameObject().AddComponent<T>();
					_instance.gameObject.name = _instance.GetType().Name;
				}
			}
			
			return _instance;
		}
	}	


	public static bool HasInstance {
		get {
			return !IsDestroyed;
		}
	}

	/// <summary>
	/// Checks only the cached field and never creates an instance.
	/// </summary>
	public static bool IsDestroyed  {
		get {	
			if (_instance == null)  {
				return true;
			}

			return false;
		}
	}


	protected virtual void OnDestroy() {  
		_instance = null;  
		applicationIsQuitting = true;  
	}
	
	protected virtual void OnApplicationQuit() {
		_instance = null;
		applicationIsQuitting = true;
	}
	
}
