using UnityEngine;
// Attach this script as a child of the Main Camera.
// It performs framerate measurements.
	
[ExecuteInEditMode]
public class FPSCounter : MonoBehaviour 
{
	private const bool DRAW_FPS = true;
	
	// Public properties
	//
	public static FPSCounter Instance;
	
	// Private properties
	//
	// How often should the number update?
	private float 	updateInterval 	= 1.0f;
	// Last interval end time
	private double 	lastInterval;
	// Frames over current interval
	private int 	frames 			= 0;
	// GUIText component for rendering output
	private GUIText gui;
	
	// Performance data
	// Average FPS over the interval
	[HideInInspector]
	public float	fps;
	
	
	/*	#####################
	 * 	Runtime methods
	 * 	####################
	 */
	
	void Awake()
	{
		Instance = this;
	}
	
	void Start() 
	{
		lastInterval = Time.realtimeSinceStartup;
		frames = 0;
	}
	
	void OnDisable()
	{
		if (gui)
			DestroyImmediate(gui.gameObject);
	}
	
	void Update() 
	{
		++frames;
		
		float timeNow = Time.realtimeSinceStartup;
		if (timeNow > lastInterval + updateInterval) 
		{
			// Create a GUIText gameObject to draw the output to
			if (gui == null) 
			{
				GameObject go = new GameObject("FPS Display", typeof(GUIText));
				go.hideFlags = HideFlags.HideAndDontSave;
				go.transform.position = Vector3.zero;
				gui = go.GetComponent<GUIText>();
				gui.pixelOffset = new Vector2(20, 50);
			}

			// Display two fractional digits (f2 format)
			fps = (float)(frames / (timeNow - lastInterval));
			float ms = 1000.0f / Mathf.Max(fps, 0.00001F); 	// frame time in millisec
			if (gui != null) 
			{
				gui.text = ms.ToString("f1") + "ms " + fps.ToString("f2") + "FPS   " + Screen.width + "x" + Screen.height;
			}
			frames = 0;
			lastInterval = timeNow;
		}
	}
}
