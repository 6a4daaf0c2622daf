/*
 * Drives a bomb cell's look: the countdown number in a TextMesh, its born, reset, tick and blast
 * animations, and a one-off connect effect. SetTimer and ExplodeEffect use coroutines, and
 * IsExploding lets callers wait until the blast sequence has finished.
 */
using UnityEngine;
using System.Collections;

public class BombVisual : MonoBehaviour
{
	public TextMesh text;
	public Animation anim;

	public GameObject connect_prefab;


	bool isExploding;

	public void Init(int timer)
	{
        text.text = timer.ToString();
        anim.Play("Bomb_Reset");
	}
    

	public void DeInit()
	{

	}

	public void SetTimer(int timer, bool playAnim = true)
	{
		if (playAnim)
        {
            // The tick animation plays first and the new number appears 0.6 s later; with playAnim
            // false the text changes at once.
            StartCoroutine(SetTimerAnim(timer));
        }
		else
        {
            text.text = timer.ToString();
        }
	}

	IEnumerator SetTimerAnim(int timer)
	{
        anim.Play("Bomb_Tik_Tak");

        yield return new WaitForSeconds(0.6f);

		text.text = timer.ToString();
	}


	public bool IsExploding()
	{
		return isExploding;
	}

	public IEnumerator ExplodeEffect()
	{
		isExploding = true;

        yield return new WaitForSeconds(0.15f);

		// Animation.Play returns a bool, so this yield only waits one frame; isExploding therefore
		// stays true for about 0.75 s plus a frame.
		yield return anim.Play("Bomb_Blast");

        yield return new WaitForSeconds(0.6f);

		isExploding = false;
	}

    public void PlayBornAnim()
    {
        anim.Play("Bomb_Born");
    }

    public void PlayOnConnectedAnimation()
    {
        GameObject f = GameObject.Instantiate(connect_prefab) as GameObject;
        f.transform.position = this.transform.position;
        GameObject.Destroy(f.gameObject, 1.5f);
    }
}
