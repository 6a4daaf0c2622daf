/*
 * Presents one level button on the map and animates it when the level is unlocked or completed.
 * Set derives unlocked, completed and star counts from User and picks the background texture
 * offset, star visibility, lock icons and the isActual flag; the two Play coroutines re-read the
 * same User state and change only the pieces that animate. Lock levels (isLockedLevelData) are
 * handled separately throughout: they show lock or unlock icons instead of a number and stars.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUI_Level : MonoBehaviour
{
	/// <summary>
	/// Applied to the level number text on every Set.
	/// </summary>
	public Color		colorWhite = new Color( 1f, 0.99f, 0.956f );

	public GameObject	background;
	public GameObject	lockicon;
	public GameObject	unlockicon;

	public TextMesh		txtLevel;
	public List<GUI_Star>	stars;

	public TextMesh		txtLevelName;

	public Transform	trFbProfilePicHolder;
	public Transform	trFbFriendProfilePicHolder;

	public Animation	anim;

	[HideInInspector]
	public bool			isLastLevel;
	[HideInInspector]
	public int			levelIdx;
	[HideInInspector]
	public LevelData	levelData;

	/// <summary>
	/// Set makes this true for an unlocked but not completed level, for an unlocked lock level not
	/// yet completed, and for a completed level marked as last; otherwise false.
	/// </summary>
	private bool		isActual;

	/// <summary>
	/// Vector2.one marks "not yet chosen"; a picked offset always has y = 0, so it can never be
	/// mistaken for the marker.
	/// </summary>
	private Vector2		randomMaterialUV = Vector2.one;

	public ParticleSystem particleCircleFx;

	public Vector2 GetRandomMaterialUV()
	{
		if( randomMaterialUV == Vector2.one )
		{
			// Random.Range( 0, 5 ) gives 0 to 4, so the x offset is one of 0, 0.166, 0.332, 0.498
			// or 0.664, chosen once and then reused, which keeps a button's background the same
			// across repeated Set calls.
			randomMaterialUV = new Vector2( 0.166f * Random.Range( 0, 5 ), 0f );
		}

		return randomMaterialUV;
	}

	public Vector2 GetLockedMaterialUV()
	{
		return new Vector2( 0.83f, 0f );
	}

	public Vector2 GetEpisodeLockedMaterialUV()
	{
		return new Vector2( 0.83f, 0f );
	}

	public Vector2 GetLockLevelMaterialUV()
	{
		return new Vector2( 0.83f, 0f );
	}

	public Vector2 GetLockLevelUnlockedMaterialUV()
	{
		return new Vector2( 0.49799997f, 0f );
	}

	public void Set( LevelData levelData, bool isLastLevel )
	{
		this.levelData = levelData;
		this.isLastLevel = isLastLevel;

		// A level counts as unlocked when its index is at or below User.LastUnlockedLevel;
		// completion is read separately, so a completed level above that index still shows its
		// stars.
		bool isUnlocked = levelData.levelIdx <= User.LastUnlockedLevel;
		bool isCompleted = User.IsLevelCompleted( levelData.levelIdx );
		int starCount = User.GetStarCountInLevel( levelData.levelIdx );

		txtLevel.SetText( levelData.levelMapId + string.Empty );

		// Map ids of 100 and more use a smaller font, e.g. 99 at 10 and 100 at 8.5.
		txtLevel.characterSize = levelData.levelMapId >= 100 ? 8.5f : 10f;

		// Debug
		if( Gamelogic.DEBUG_SHOWLEVELNAMES )
		{
			txtLevelName.text = levelData.name;
		}
		else
		{
			txtLevelName.text = string.Empty;
		}

		// Stars
		for( int i = 0; i < stars.Count; i++ )
		{
			stars[i].gameObject.SetActive( ( isUnlocked || isCompleted ) && !levelData.isLockedLevelData );

			// Stars are shown only for reachable normal levels, and star i is lit when i is below
			// the earned count.
			bool _active = ( isUnlocked || isCompleted ) && i < starCount && !levelData.isLockedLevelData;
			stars[i].Set( i, _active, false, false );
		}

		txtLevel.color = colorWhite;
		txtLevel.gameObject.SetActive( true );

		lockicon.SetActive( false );
		unlockicon.SetActive( false );

		isActual = false;

		if( levelData.isLockedLevelData )
		{
			// A lock level uses the unlocked lock texture once it is unlocked or completed, and
			// shows the open lock only after it is completed; its number is hidden in both cases.
			if( isCompleted || isUnlocked )
			{
				background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetLockLevelUnlockedMaterialUV();
			}
			else
			{
				background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetLockLevelMaterialUV();
			}

			lockicon.SetActive( !isCompleted );
			unlockicon.SetActive( isCompleted );

			txtLevel.gameObject.SetActive( false );

			if( !isCompleted && isUnlocked )
			{
				isActual = true;
			}
		}
		else
		if( isCompleted )
		{
			background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetRandomMaterialUV();

			if( isLastLevel )
			{
				isActual = true;
			}
		}
		else
		if( isUnlocked )
		{
			background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetRandomMaterialUV();

			isActual = true;
		}
		else
		{
			// Levels neither completed nor unlocked get a locked offset, picked by whether their
			// episode is unlocked.
			bool isEpisodeUnlocked = LevelDatas.IsEpisodeUnlocked( levelData.levelIdx );

			if( isEpisodeUnlocked )
			{
				background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetLockedMaterialUV();
			}
			else
			{
				background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetEpisodeLockedMaterialUV();
			}
		}

		if( particleCircleFx != null )
		{
			particleCircleFx.gameObject.SetActive( false );
		}
	}

	public void HideStars()
	{
		for( int i1 = 0; i1 < stars.Count; i1++ )
		{
			stars[i1].gameObject.SetActive( false );
		}
	}

	public IEnumerator PlayJustUnlockedAnim()
	{
		bool isUnlocked = levelData.levelIdx <= User.LastUnlockedLevel;
		bool isCompleted = User.IsLevelCompleted( levelData.levelIdx );
		int starCount = User.GetStarCountInLevel( levelData.levelIdx );

		if( !levelData.isLockedLevelData )
		{
			anim.Stop();

			// Hide the zero stars
			{
				// The goInactiveTemp placeholders are hidden while the unlock effect plays.
				for( int i = 0; i < stars.Count; i++ )
				{
					if( stars[i].goInactiveTemp != null )
					{
						stars[i].goInactiveTemp.SetActive( false );
					}
				}
			}

			if( particleCircleFx != null )
			{
				particleCircleFx.gameObject.SetActive( true );
				particleCircleFx.Play();
			}

			SoundManager.Instance.Play( SoundManager.eSfx.GUI_level_just_unlocked );

			// Display it in "locked" state
			background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetEpisodeLockedMaterialUV();

			// Reset it
			anim.Stop();

			// Unlocked
			background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetRandomMaterialUV();

			// Stars
			{
				for( int i = 0; i < stars.Count; i++ )
				{
					stars[i].gameObject.SetActive( ( isUnlocked || isCompleted ) && !levelData.isLockedLevelData );

					bool _active = ( isUnlocked || isCompleted ) && i < starCount && !levelData.isLockedLevelData;
					stars[i].Set( i, _active, false, false );
				}
			}

			// The particle effect runs for one second before it is switched off again.
			yield return new WaitForSeconds( 1f );

			if( particleCircleFx != null )
			{
				particleCircleFx.gameObject.SetActive( false );
			}
		}
		else
		{
			if( particleCircleFx != null )
			{
				particleCircleFx.gameObject.SetActive( true );
				particleCircleFx.Play();
			}

			SoundManager.Instance.Play( SoundManager.eSfx.GUI_level_just_unlocked );

			background.GetComponent<MeshRenderer>().material.mainTextureOffset = GetLockLevelUnlockedMaterialUV();

			yield return new WaitForSeconds( 1f );

			if( particleCircleFx != null )
			{
				particleCircleFx.gameObject.SetActive( false );
			}
		}

		// One more frame passes before the coroutine ends.
		yield return 0;
	}

	public IEnumerator PlayJustCompletedAnim()
	{
		bool isUnlocked = levelData.levelIdx <= User.LastUnlockedLevel;
		bool isCompleted = User.IsLevelCompleted( levelData.levelIdx );
		int starCount = User.GetStarCountInLevel( levelData.levelIdx );

		if( levelData.isLockedLevelData )
		{
			lockicon.SetActive( !isCompleted );
			unlockicon.SetActive( isCompleted );
		}
		else
		{
			// Show the zero stars
			{
				for( int i = 0; i < stars.Count; i++ )
				{
					if( stars[i].goInactiveTemp != null )
					{
						stars[i].goInactiveTemp.SetActive( true );
					}
				}
			}

			// Stars
			for( int i = 0; i < stars.Count; i++ )
			{
				bool _active = i < starCount;
				// Only the first three stars have clips, MapLevelStar_01 to _03, and they play
				// only when this button's anim field is set.
				stars[i].Set( i, _active, false, _active );

				if( anim != null && _active )
				{
					switch( i )
					{
					case 0:
						stars[i].anim.Play( "MapLevelStar_01" );
						break;

					case 1:
						stars[i].anim.Play( "MapLevelStar_02" );
						break;

					case 2:
						stars[i].anim.Play( "MapLevelStar_03" );
						break;
					}
				}
			}

			// Placeholders stay visible while the earned stars animate for half a second, then are
			// hidden again.
			yield return new WaitForSeconds( 0.5f );

			// Hide the zero stars
			{
				for (int i = 0; i < stars.Count; i++)
				{
					if (stars[i].goInactiveTemp != null)
					{
						stars[i].goInactiveTemp.SetActive( false );
					}
				}
			}
		}
	}
}
