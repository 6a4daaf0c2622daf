using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound effects, each through its own AudioSource; silent while sound is off in the
/// options.
/// </summary>
public class SoundManager : SA_Singleton<SoundManager>
{
	public enum eSfx
	{
		Tap,
		Connect,
		Loop,
		Success,
		GameOver,
		LongChain1,
		LongChain2,
		LongChain3,
		ScoreAdd_Low,
		ScoreAdd_Med,
		ScoreAdd_High,
		BlasterBirth,
		BlasterBlast,
		BombTick,
		BombLastTick,
		BombExplosion,
		DestructibleWallOff,
		PowerupShuffle,
		PowerupHammer,
		PowerupJoker,
		GUI_general_popup,
		GUI_general_popup_hide,
		GUI_reward,
		GUI_score,
		GUI_star_1,
		GUI_star_2,
		GUI_star_3,
		GUI_level_completed,
		GUI_level_just_unlocked,
		GUI_nomoremoves_countdown
	}

	/// <summary>
	/// The connect sound rises one note for each number in the chain, up to the last note.
	/// </summary>
	private const int CONNECT_NOTES = 12;

	private Dictionary<eSfx, AudioSource> sources = new Dictionary<eSfx, AudioSource>();
	private List<AudioSource> connectNotes = new List<AudioSource>();
	private int connectIndex;

	void Awake()
	{
		foreach (eSfx sfx in System.Enum.GetValues(typeof(eSfx)))
		{
			sources[sfx] = CreateSource(sfx.ToString());
		}
		for (int i = 0; i < CONNECT_NOTES; i++)
		{
			connectNotes.Add(CreateSource("Connect_" + i));
		}
	}

	AudioSource CreateSource(string sourceName)
	{
		GameObject go = new GameObject(sourceName);
		go.transform.parent = transform;
		return go.AddComponent<AudioSource>();
	}

	public void SetConnect(int chainIndex)
	{
		connectIndex = Mathf.Clamp(chainIndex, 0, CONNECT_NOTES - 1);
	}

	public void Play(eSfx sfx)
	{
		if (!User.IsSoundEnabled)
			return;

		if (sfx == eSfx.Connect)
			connectNotes[connectIndex].Play();
		else
			sources[sfx].Play();
	}

	public void Play(eSfx sfx, float delay)
	{
		StartCoroutine(PlayDelayed(sfx, delay));
	}

	IEnumerator PlayDelayed(eSfx sfx, float delay)
	{
		yield return new WaitForSeconds(delay);
		Play(sfx);
	}
}
