/*
 * Shows a pick-a-card reward popup. Show counts the enabled powerups, draws one reward id and
 * displays the same icon on all three cards, so whichever card is tapped reveals that reward. The
 * first card tap plays its reveal and shows the Get button. Get adds one of the matching powerup,
 * saves the user data and hides the popup. While no card is chosen, Update plays an alert
 * animation on a random card every three seconds, never the same card twice in a row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// --------------------------------------------------------------------------------------------------
// GUI_Reward class
// --------------------------------------------------------------------------------------------------
public class GUI_Reward : GUI_Base
{
	public TextMesh textTitle;
	public Transform btnReward1, btnReward2, btnReward3;
	public Animation animReward1, animReward2, animReward3;
	public List <GameObject> reward1Icons, reward2Icons, reward3Icons;
	public List <GameObject> rewardRays, rewardCards;
	public GameObject goGet;
	public Transform btnGet;
	public TextMesh textGet;
	/// <summary>
	/// In the Get switch, 0 adds a shuffle, 1 a hammer and 2 a joker.
	/// </summary>
	private int rewardId;
	/// <summary>
	/// Set by the first card tap; later card taps are ignored and Get only works once it is true.
	/// </summary>
	private bool selected;
	private float alertTime = 0;
	/// <summary>
	/// Starts at -1 so the first alert may pick any card.
	/// </summary>
	private int lastAlertedIndex = -1;

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject != null)
		{
			if (GUI2D.Instance.tappedObject == btnReward1)
			{
				if (!selected)
				{
					SoundManager.Instance.Play(SoundManager.eSfx.GUI_reward);
					selected = true;
					goGet.gameObject.SetActive(true);
					animReward1.Play("ShowReward_01");
				}
			}
			else if (GUI2D.Instance.tappedObject == btnReward2)
			{
				if (!selected)
				{
					SoundManager.Instance.Play(SoundManager.eSfx.GUI_reward);
					selected = true;
					goGet.gameObject.SetActive(true);
					animReward2.Play("ShowReward_01");
				}
			}
			else if (GUI2D.Instance.tappedObject == btnReward3)
			{
				if (!selected)
				{
					SoundManager.Instance.Play(SoundManager.eSfx.GUI_reward);
					selected = true;
					goGet.gameObject.SetActive(true);
					animReward3.Play("ShowReward_01");
				}
			}
			else if (GUI2D.Instance.tappedObject == btnGet)
			{
				if (selected)
				{
					SoundManager.Instance.Play(SoundManager.eSfx.Tap);

					// Also stops the animation of the card at the position matching rewardId.
					switch (rewardId)
					{
						case 0:
							User.PowerUp_ShuffleCount += 1;
							animReward1.Stop();
							break;
						case 1:
							User.PowerUp_HammerCount += 1;
							animReward2.Stop();
							break;
						case 2:
							User.PowerUp_JokerCount += 1;
							animReward3.Stop();
							break;
					}
					// Saves the new count before the popup hides.
					User.SaveData();
					Gamelogic.Instance.StartCoroutine(Hide());
				}
			}
		}

		// After more than 3 s unselected, the timer resets and Random.Range(0, 3) is redrawn until
		// it differs from the last card. If the last was 1, only 0 or 2 are accepted.
		if (alertTime > 3 && !selected)
		{
			alertTime = 0;
			int alertIndex = 0;
			while (true)
			{
				alertIndex = Random.Range(0, 3);
				if (alertIndex != lastAlertedIndex)
				{
					lastAlertedIndex = alertIndex;
					break;
				}
			}

			switch (alertIndex)
			{
				case 0:
					animReward1.Play("Reward_Alert");
					break;
				case 1:
					animReward2.Play("Reward_Alert");
					break;
				case 2:
					animReward3.Play("Reward_Alert");
					break;
			}
		}

		// Added after the check, so the first alert fires once the total passes 3 s.
		alertTime += Gamelogic.DeltaTime;
	}

	public IEnumerator Show()
	{
		alertTime = 0;
		selected = false;
		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);
		textTitle.SetText(Localization.Localize("REWARD_title"), 13, 420, 90);
		textGet.SetText(Localization.Localize("REWARD_get").ToUpper(), 11, 260, 140);
		goGet.gameObject.SetActive(false);

		int count = 0; 
		if (NewContent.IsShufflePowerupEnabled(User.LastUnlockedLevel))
			count++;
		if (NewContent.IsHammerPowerupEnabled(User.LastUnlockedLevel))
			count++;
		if (NewContent.IsJokerPowerupEnabled(User.LastUnlockedLevel))
			count++;
		// Draws from 0 to count - 1. With two powerups enabled, count is 2 and rewardId is 0 or 1.
		rewardId = Random.Range(0, count);

		// Each card shows only the icon at rewardId. Rays are scaled to zero and cards moved back
		// to their start, undoing any previous reveal.
		for (int i = 0; i < 3; i++)
		{
			reward1Icons[i].gameObject.SetActive(i == rewardId);
			reward2Icons[i].gameObject.SetActive(i == rewardId);
			reward3Icons[i].gameObject.SetActive(i == rewardId);
			rewardRays[i].transform.localScale = new Vector3(0, 0, 1);
			rewardCards[i].transform.localPosition = new Vector3(0, -15, -0.4f);
		}

		transform.position = Vector3.down * 10000;
		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		// Keeps the caller waiting until Hide deactivates the popup.
		while (gameObject.activeSelf)
			yield return 0;
	}
}
