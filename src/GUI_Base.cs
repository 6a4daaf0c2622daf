/*
 * Base behaviour for every screen and popup: showing, hiding, the tinted backdrop and Escape
 * handling. Start wraps the screen in a container whose z position marks its place in the stack.
 * Show activates the screen, waits a frame, then either stacks it as a popup 20 units further
 * along negative z, or slides its top and bottom parts in, while a parallel coroutine fades the
 * backdrop in. Hide reverses this and, for popups, restores the depth. The static actualZ counter
 * is shared by all screens, so each ShowPopup must be matched by a HidePopup for HasPopup and
 * Escape routing to stay right.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUI_Base : MonoBehaviour 
{
	#region properties
	public Transform btnInputEater;
	public Transform animComponentTop;
	public Transform animComponentMiddle;
	public Transform animComponentBottom;
	
	/// <summary>
	/// A full-screen quad that serves as the backdrop, tinted through its material colour. While
	/// the screen is shown it sits beside the screen in the container; Hide moves it under the
	/// screen so that deactivating the screen hides it too.
	/// </summary>
	public MeshRenderer goBtnBlack;
	
	/////////////////////////////////////////
	private static float actualZ = 0f;
	
	/// <summary>
	/// Set one frame after Show activates the object and cleared at the end of Hide. Show returns
	/// at once while this is true, and FadeInBG waits for it.
	/// </summary>
	[HideInInspector]
	public bool isShown = false;

	/// <summary>
	/// Container created in Start. Its world z is the stacking depth that Escape handling compares
	/// with actualZ.
	/// </summary>
	private Transform holder;
	[HideInInspector]
	public bool inputEnabled = true;

	/// <summary>
	/// True selects ShowPopup and HidePopup, which use depth and Animation clips; false selects
	/// AnimIn and AnimOut, which slide the parts.
	/// </summary>
	public bool isPopup = true;
	public bool needBlackBG = true;
	public bool needPopupCloseSound = true;

	private Vector3 topPos = Vector3.zero;
	private Vector3 bottomPos = Vector3.zero;

	/// <summary>
	/// Slide endpoints: the top part starts 500 units above its placed position, the bottom part
	/// 500 units below, and both end at their placed positions.
	/// </summary>
	private float topFrom;
	private float topTo;
	private float bottomFrom;
	private float bottomTo;

	/// <summary>
	/// Target backdrop alpha reached by FadeInBG; subclasses may change it.
	/// </summary>
	protected float fadePercect = 0.3f;
	/// <summary>
	/// Set by AnimIn and AnimOut when they start and cleared when they end. It is one flag shared
	/// by all screens.
	/// </summary>
	public static bool isAnimating = false;

	private static Color fadeColor = new Color(0, 0.4f, 0.465f);

	/// <summary>
	/// Run on Escape when this screen is topmost and shown; subclasses assign it in their Show.
	/// </summary>
	public Gamelogic.dOnIEnumerator OnCloseAction;
	#endregion

	#region methods
	protected virtual void Start()
	{
		// Set up parent transform to handle position

		holder = new GameObject(gameObject.name + "_container").transform;
		// The container is created at the world origin and keeps that position when parented, so
		// its z starts at 0. That is actualZ's value with no popup open, so non-popup screens
		// react to Escape only while no popup is up.
		holder.parent = transform.parent;

		transform.parent = holder;

		if(goBtnBlack != null)
		{
			goBtnBlack.transform.parent = transform.parent;
			goBtnBlack.transform.localPosition = new Vector3(0f, 0f, 1f);
			// Scaled 3 units past the screen size on each axis so the edges stay covered.
			goBtnBlack.transform.localScale = new Vector3(Gamelogic.GetScreenWidth()+3, Gamelogic.GetScreenHeight()+3, 1);
			goBtnBlack.gameObject.SetActive(false);
		}

		if(animComponentTop != null)
		{
			topPos = animComponentTop.localPosition;
			// Off-screen start for AnimIn: for example, a top part placed at y=120 slides from 620
			// down to 120.
			topFrom = topPos.y + 500f;
			topTo = topPos.y;
		}
		
		if(animComponentBottom != null)
		{
			bottomPos = animComponentBottom.localPosition;
			bottomFrom = bottomPos.y - 500f;
			bottomTo = bottomPos.y;
		}
	}
	
	protected virtual void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// If this is the topmost menu and has a custum OnCloseAction we execute the
			// custom OnCloseAction.
			if(holder.position.z == actualZ && OnCloseAction != null && isShown)
			{
				// Run on GUI2D so the close coroutine does not stop when this screen deactivates
				// itself during Hide.
				GUI2D.Instance.StartCoroutine(OnCloseAction());
			}
		}
	}
	
	public IEnumerator Show()
	{
		// Check if the current gui is already open and display a warning and do nothing if so.
		if(isShown)
		{
			Debug.Log("isShown!!!!!!");
			yield break;
		}

		// Fade in BlackBG
		GUI2D.Instance.StartCoroutine(FadeInBG());
		
		Debug.Log("SHOW - " + this.gameObject.name);

		this.gameObject.SetActive(true);

		// Waiting one frame lets Start run on a first activation, so holder exists before
		// ShowPopup moves it. Setting isShown afterwards also releases FadeInBG.
		yield return 0;
		isShown = true;

		if(isPopup)
		{
			yield return StartCoroutine(ShowPopup());
		}
		else
		{
			yield return StartCoroutine(AnimIn());
		}
	}
	
	private IEnumerator ShowPopup()
	{
		Debug.Log("SHOW POPUP - " + this.gameObject.name);
		
		// Each open popup moves the stack 20 units along negative z: the first sits at -20 and a
		// second at -40. HidePopup adds the 20 back.
		actualZ  -= 20f;
		Vector3 p = holder.position;
		p.z = actualZ;
		holder.position = p;
		
		transform.localPosition = Vector3.zero;
		gameObject.SetActive(true);

		// Get Animation and play show animation if any
		Animation anim = this.GetComponent<Animation>();
		if(anim != null)
		{
			anim.Play("GUI_Popup_Show");
			yield return new WaitForSeconds(anim.clip.length);
		}
	}
	
	public IEnumerator Hide()
	{
		Debug.Log("HIDE - " + this.gameObject.name);
		
		// Started before the isShown check, so the backdrop also fades when the screen was never
		// shown.
		GUI2D.Instance.StartCoroutine(FadeOutBG());

		if(!isShown)
		{
			this.gameObject.SetActive(false);
			yield break;
		}

		// Reactivated because coroutines cannot start on an inactive object.
		this.gameObject.SetActive(true);

		if(isPopup)
		{
			yield return StartCoroutine(HidePopup());
		}
		else
		{
			yield return StartCoroutine(AnimOut());
		}

		if(goBtnBlack != null)
		{
			// Moved under the screen so the deactivation below also hides the backdrop; FadeInBG
			// moves it back out on the next Show.
			goBtnBlack.transform.parent = this.transform;
		}

		this.gameObject.SetActive(false);
		isShown = false;
	}
	
	private IEnumerator HidePopup()
	{
		Debug.Log("HIDE POPUP - " + this.gameObject.name);

		if(needPopupCloseSound)
			SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup_hide);
		
		// Get Animation and play hide animation if any
		Animation anim = this.GetComponent<Animation>();
		if(anim != null)
		{
			anim.Play("GUI_Popup_Hide");
			yield return new WaitForSeconds(anim.GetClip("GUI_Popup_Hide").length);
		}
		
		// Undoes the 20-unit step made by ShowPopup. Once all popups are closed, actualZ returns
		// to 0 and HasPopup reports false.
		actualZ += 20f;
		Debug.Log("actualZ = " + actualZ + " - " + this.gameObject.name);
	}
	
	public IEnumerator AnimIn()
	{
		isAnimating = true;

		Debug.Log("ANIM IN - " + this.gameObject.name);

		transform.localPosition = Vector3.zero;
		if(animComponentTop != null)
		{
			animComponentTop.gameObject.SetActive(true);
		}

		if(animComponentMiddle != null)
		{
			animComponentMiddle.gameObject.SetActive(true);
		}

		if(animComponentBottom != null)
		{
			animComponentBottom.gameObject.SetActive(true);
		}

		float t = 0f;
		while(t < 1.0f)
		{
			// Each step adds twice the frame time, so the slide lasts about half a second. t can
			// pass 1 on the last step, and the snap after the loop still leaves the parts exactly
			// at their targets.
			t += Gamelogic.DeltaTime * 2f;
			
			if(animComponentTop != null)
			{
				topPos.y = Mathfx.Sinerp(topFrom, topTo, t);
				animComponentTop.localPosition = topPos;
			}
			
			if(animComponentBottom != null)
			{
				bottomPos.y = Mathfx.Sinerp(bottomFrom, bottomTo, t);
				animComponentBottom.localPosition = bottomPos;
			}

			yield return 0;
		}

		if(animComponentTop != null)
		{
			topPos.y = topTo;
			animComponentTop.localPosition = topPos;
		}
		
		if(animComponentBottom != null)
		{
			bottomPos.y = bottomTo;
			animComponentBottom.localPosition = bottomPos;
		}

		isAnimating = false;
	}
	
	public IEnumerator AnimOut()
	{
		isAnimating = true;

		Debug.Log("ANIM OUT - " + this.gameObject.name);

		// The middle part disappears at once while the top and bottom parts slide away.
		if(animComponentMiddle != null)
		{
			animComponentMiddle.gameObject.SetActive(false);
		}

		float t = 0f;
		while(t < 1.0f)
		{
			t += Gamelogic.DeltaTime * 2f;

			if(animComponentTop != null)
			{
				topPos.y = Mathfx.Sinerp(topTo, topFrom, t);
				animComponentTop.localPosition = topPos;
			}
			
			if(animComponentBottom != null)
			{
				bottomPos.y = Mathfx.Sinerp(bottomTo, bottomFrom, t);
				animComponentBottom.localPosition = bottomPos;
			}

			yield return 0;
		}

		if(animComponentTop != null)
		{
			animComponentTop.gameObject.SetActive(false);
		}

		if(animComponentMiddle != null)
		{
			animComponentMiddle.gameObject.SetActive(false);
		}

		if(animComponentBottom != null)
		{
			animComponentBottom.gameObject.SetActive(false);
		}

		isAnimating = false;
	}
	
	public virtual void OnGUILayoutChanged()
	{
	}
	
	protected virtual IEnumerator FadeInBG()
	{
		if(goBtnBlack != null && needBlackBG)
		{
			// Waits until Show has set isShown, one frame after activation.
			while(!isShown)
				yield return 0;

			goBtnBlack.gameObject.SetActive(true);
			goBtnBlack.transform.parent = transform.parent;
			goBtnBlack.transform.localPosition = new Vector3(0f, 0f, 1f);

			float t = 0.0f;
			Color cStart = new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0);
			Color cEnd = new Color(fadeColor.r, fadeColor.g, fadeColor.b, fadePercect);

			while(t < 1.0f)
			{
				// Takes about 0.67 seconds to reach an alpha of fadePercect.
				t += Gamelogic.DeltaTime * 1.5f;
				goBtnBlack.material.color = Color.Lerp(cStart, cEnd, t);
				yield return 0;
			}
		}
	}
	
	protected virtual IEnumerator FadeOutBG()
	{
		if(goBtnBlack != null && goBtnBlack.gameObject.activeSelf)
		{
			// Starts from the current alpha, so a fade-in cut short fades out from where it
			// stopped.
			float zColor = goBtnBlack.material.color.a;
			float t = 0.0f;
			Color cStart = new Color(fadeColor.r, fadeColor.g, fadeColor.b, zColor);
			Color cEnd = new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0);
			while(t < 1.0f)
			{
				t += Gamelogic.DeltaTime * 2f;
				goBtnBlack.material.color = Color.Lerp(cStart, cEnd, t);	
				yield return 0;
			}
		}
	}
	
	protected virtual void OnDestroy()
	{
	}

	public static bool HasPopup()
	{
		// True while any popup is open, because ShowPopup and HidePopup are the only code that
		// moves actualZ away from 0 and back.
		return actualZ != 0;
	}
	#endregion
}
