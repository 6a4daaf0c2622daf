/*
 * Plays a destructible cell's reset and destruction clips, then hides the object, and reports
 * through IsBeingDestructed whether that sequence is still running.
 */
using UnityEngine;
using System.Collections;

public class DestructibleVisual : MonoBehaviour
{
	public Animation anim;

	public AnimationClip destructionClip;
	public AnimationClip resetClip;

	bool isBeingDestructed;

    public float waitAfterAnim = 0.8f;

	public void Init()
	{
		isBeingDestructed = false;
		anim.Play (resetClip.name);
	}

	public void DeInit()
	{

	}

    public void Destruct()
    {
        // Hosted on Gamelogic rather than on this object, so the coroutine keeps running after
        // SetActive(false) below and still clears the flag.
        Gamelogic.Instance.StartCoroutine(Destruct_Co());
    }

	IEnumerator Destruct_Co()
	{
		isBeingDestructed = true;
		anim.Play (destructionClip.name);
        yield return new WaitForSeconds(destructionClip.length);

        yield return new WaitForSeconds(waitAfterAnim);
        this.gameObject.SetActive(false);
		isBeingDestructed = false;
	}

	public bool IsBeingDestructed()
	{
		return isBeingDestructed;
	}
}
