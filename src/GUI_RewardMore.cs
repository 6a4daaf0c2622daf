/*
 * Shows a popup that grants power-ups from a Reward. Init must run first: it stores the reward,
 * fills the count labels and lays out only the items whose count is above zero. Show then reveals
 * those items one by one and only afterwards enables the Get button and sets OnCloseAction to
 * OnClose. A tap on Get, handled in Update, runs that action, which adds the reward to the user
 * and hides the popup.
 */
using UnityEngine;
using System;
using System.Collections;

public class GUI_RewardMore : GUI_Base
{
	public TextMesh textTitle;

	public GameObject goShuffle;
	public GameObject goHammer;
	public GameObject goJoker;

	public Animation animShuffle;
	public Animation animHammer;
	public Animation animJoker;

	public TextMesh textShuffleValue;
	public TextMesh textHammerValue;
	public TextMesh textJokerValue;

	public GameObject goBtnGet;
	public Transform btnGet;
	public TextMesh textGet;

	Reward reward;

	public void Init(Reward _reward)
	{
		reward = _reward;

		textTitle.SetText(Localization.Localize("REWARD_title").ToUpper(), 13, 420, 90);
		textGet.SetText(Localization.Localize("REWARD_get").ToUpper(), 11, 260, 140);

		gameObject.SetActive(true);

		goShuffle.SetActive(false);
		goHammer.SetActive(false);
		goJoker.SetActive(false);

		animShuffle.Stop();
		animHammer.Stop();
		animJoker.Stop();

		// Items with a count above zero are gathered in the fixed order shuffle, hammer, joker, so
		// each slot follows that order. For example, Shuffle 2 and Joker 1 give two entries,
		// labelled x2 and x1.
		var rewards = new System.Collections.Generic.List<GameObject>();
		if(reward.PowerUp_Shuffle > 0)
		{
			rewards.Add(goShuffle);
			textShuffleValue.SetText("x" + reward.PowerUp_Shuffle);

		}

		if(reward.PowerUp_Hammer > 0)
		{
			rewards.Add(goHammer);
			textHammerValue.SetText("x" + reward.PowerUp_Hammer);
		}

		if(reward.PowerUp_Joker > 0)
		{
			rewards.Add(goJoker);
			textJokerValue.SetText("x" + reward.PowerUp_Joker);
		}

		// Slots are centred on x 0 and spaced 150 apart: one item sits at 0, two at -75 and 75,
		// three at -150, 0 and 150. When no count is above zero, no case matches and nothing is
		// placed.
		switch (rewards.Count)
		{
			case 1:
			{
				rewards[0].transform.localPosition = new Vector3(0, 83, -0.4f);
			}
			break;

			case 2:
			{
				rewards[0].transform.localPosition = new Vector3(-75, 83, -0.4f);
				rewards[1].transform.localPosition = new Vector3(75, 83, -0.4f);
			}
			break;

			case 3:
			{
				rewards[0].transform.localPosition = new Vector3(-150, 83, -0.4f);
				rewards[1].transform.localPosition = new Vector3(0, 83, -0.4f);
				rewards[2].transform.localPosition = new Vector3(150, 83, -0.4f);
			}
			break;
		}

		goBtnGet.SetActive(false);
	}

	protected override void Update()
	{
		base.Update();

		if (GUI2D.Instance.tappedObject == null) return;

		if(GUI2D.Instance.tappedObject == btnGet)
		{
			SoundManager.Instance.Play(SoundManager.eSfx.Tap);

			if (OnCloseAction != null)
			{
				GUI2D.Instance.StartCoroutine(OnCloseAction());
			}
		}
	}

	public IEnumerator Show()
	{
		transform.position = Vector3.down * 10000;
        
		SoundManager.Instance.Play(SoundManager.eSfx.GUI_general_popup);

		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		// Reveals follow the same order as the layout in Init, 0.5 seconds apart, so three items
		// take 1.5 seconds before the Get button appears.
		if(reward.PowerUp_Shuffle > 0)
		{
			goShuffle.SetActive(true);
			animShuffle.Play();
			SoundManager.Instance.Play(SoundManager.eSfx.GUI_reward);

			yield return new WaitForSeconds(0.5f);
		}

		if(reward.PowerUp_Hammer > 0)
		{
			goHammer.SetActive(true);
			animHammer.Play();
			SoundManager.Instance.Play(SoundManager.eSfx.GUI_reward);

			yield return new WaitForSeconds(0.5f);
		}

		if(reward.PowerUp_Joker > 0)
		{
			goJoker.SetActive(true);
			animJoker.Play();
			SoundManager.Instance.Play(SoundManager.eSfx.GUI_reward);

			yield return new WaitForSeconds(0.5f);
		}

		goBtnGet.SetActive(true);

		OnCloseAction = OnClose;

		while(gameObject.activeSelf)
		{
			yield return 0;
		}
	}

	public IEnumerator OnClose()
	{
		User.AddReward(reward);

		yield return GUI2D.Instance.StartCoroutine(Hide());
	}
}
