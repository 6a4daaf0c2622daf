/*
 * Shows one of three result stars. Set picks the active material for index 0, 1 or 2, or the
 * inactive one. It can also start a short particle burst and, for an active star, an animated
 * reveal in place of the direct material swap. An index outside 0 to 2 changes no material.
 */
using UnityEngine;
using System.Collections;

public class GUI_Star : MonoBehaviour
{
	public Material matActive1;
	public Material matActive2;
	public Material matActive3;
	public Material matInactive;

	public GameObject goInactiveTemp;

	public Animation anim;

	public ParticleSystem ps;

	bool _active;

	public void Set(int index, bool a, bool needAnim = false, bool needParticle = false)
	{
		// The particle object is hidden first, which cuts off an earlier burst; when needParticle
		// is set, PlayParticle shows it again for 1 second.
		if(ps != null) ps.gameObject.SetActive(false);

		if(needParticle) StartCoroutine(PlayParticle());

		_active = a;

		// Only an active star is animated. For example, Set(1, true, true) runs PlayStarAnim(1),
		// which applies matActive2, plays Results_Star_02_part2 with the GUI_star_2 sound and
		// stops the animation after the clip's length.
		if(needAnim && a)
		{
			StartCoroutine(PlayStarAnim(index));
		}
		else
		{
			switch (index) 
			{
				case 0:
				{
					GetComponent<MeshRenderer>().material = a ? matActive1 : matInactive;
				}
				break;
				
				case 1:
				{
					GetComponent<MeshRenderer>().material = a ? matActive2 : matInactive;
				}
				break;
				
				case 2:
				{
					GetComponent<MeshRenderer>().material = a ? matActive3 : matInactive;
				}
				break;
			}
		}
	}

	public IEnumerator PlayStarAnim(int index)
	{
		// With no Animation assigned, the coroutine does nothing, so the animated path leaves the
		// material as it was.
		if(anim != null)
		{
			switch (index) 
			{
				case 0:
				{
					GetComponent<MeshRenderer>().material = matActive1;
					anim.Play("Results_Star_01_part2");

					SoundManager.Instance.Play(SoundManager.eSfx.GUI_star_1);
					yield return new WaitForSeconds(anim.GetClip("Results_Star_01_part2").length);
				}
				break;
				
				case 1:
				{
					GetComponent<MeshRenderer>().material = matActive2;
					anim.Play("Results_Star_02_part2");

					SoundManager.Instance.Play(SoundManager.eSfx.GUI_star_2);
					yield return new WaitForSeconds(anim.GetClip("Results_Star_02_part2").length);
				}
				break;
				
				case 2:
				{
					GetComponent<MeshRenderer>().material = matActive3;
					anim.Play("Results_Star_03_part2");

					SoundManager.Instance.Play(SoundManager.eSfx.GUI_star_3);
					yield return new WaitForSeconds(anim.GetClip("Results_Star_03_part2").length);
				}
				break;
			}

			anim.Stop();
		}
	}

	public IEnumerator PlayParticle()
	{
		if(ps != null)
		{
			Debug.Log("PlayParticle....");
			ps.gameObject.SetActive(true);
			ps.Play();

			yield return new WaitForSeconds(1);

			ps.gameObject.SetActive(false);
		}
	}
}
