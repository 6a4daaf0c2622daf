/*
 * Places a GUI element horizontally, starting from the x it had at Awake. Relative mode scales
 * that x by the aspect scale, capped at 2. The side modes anchor it to the left or right edge.
 * Relative mode takes precedence over both side flags.
 */
using UnityEngine;

public class GUI_Aligner : MonoBehaviour 
{
	public bool isSideAlign_left;
	public bool isSideAlign_right;
	public bool isRelativeAlign = true;
	public Vector3 startPosition;
	
	// Use this for initialization
	void Awake () 
	{
		// Captured before the first alignment overwrites localPosition, so repeated alignments
		// never compound.
		startPosition = transform.localPosition;
		
		OnGUILayoutChanged();
	}
		
	void OnEnable()	    // re-align whenever the view is shown again
	{
		OnGUILayoutChanged();
	}
	
	public void OnGUILayoutChanged()
	{
		if (isRelativeAlign)
		{
			Vector3 pos = startPosition;
			float scale = Gamelogic.GetScreenAspectScale();
			
			// prevent large scale due to large device
			scale = Mathf.Min(scale, 2.0f);
			
			pos.x *= scale;
			
			transform.localPosition = pos;
		} 
		else if (isSideAlign_left)
		{
			Vector3 pos = startPosition;
			float g = Gamelogic.GetScreenWidth() / 2f;
			// x is treated as an offset from a 375-unit half width. For example, GetScreenWidth()
			// of 800 and x of -300 give -400 + 75 = -325.
			pos.x = -g + (pos.x + 375f);
			transform.localPosition = pos;
		}
		else if (isSideAlign_right)
		{
			Vector3 pos = startPosition;
			float g = Gamelogic.GetScreenWidth() / 2f;
			pos.x = g - (375f - pos.x);
			transform.localPosition = pos;
		}
	}
}
