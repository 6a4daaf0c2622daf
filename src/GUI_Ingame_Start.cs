/*
 * Drives the level-start popup. Show fills in stars, title, goal description, move count and goal
 * icons from a LevelData, lays out the powerup section, runs the base show animation and then
 * keeps running until the popup is no longer shown. Update reacts to taps on the close, start,
 * rules and powerup-pack buttons only while inputEnabled is true, handing close and start off to
 * the OnCloseAction and OnStart coroutines run on Gamelogic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUI_Ingame_Start : GUI_Base
{
	public Transform			btnClose;
	public Transform			btnRules;
	public Transform			btnStart;

	public TextMesh				textStart;

	public GameObject			goLevelStart;
	public GameObject			goStart;

	public GameObject			goPowerups;

	public TextMesh				textPowerupDiscount;

	public List<GUI_Star>		goStars;

	public TextMesh				textLevel;
	public TextMesh				textDescription;

	public GameObject			goNumbersParent;

	public List<GUI_GoalComponent>	goalComponents;

	public Transform			btnPowerupPack;
	public TextMesh				textPowerupTitle;

	/// <summary>
	/// Coroutine factory started on Gamelogic when the start button is tapped; left null, the tap
	/// only plays a sound and disables input.
	/// </summary>
	public Gamelogic.dOnIEnumerator	OnStart;

	public LevelData			levelData;

	protected override void Update()
	{
		base.Update();

		if( GUI2D.Instance.tappedObject != null && inputEnabled )
		{
			// Tapping btnInputEater counts the same as tapping the close button.
			if( GUI2D.Instance.tappedObject == btnClose || GUI2D.Instance.tappedObject == btnInputEater )
			{
				SoundManager.Instance.Play( SoundManager.eSfx.Tap );

				// Input is switched off before the close coroutine starts, so further taps are
				// ignored until something sets inputEnabled again.
				inputEnabled = false;

				if( OnCloseAction != null )
				{
					Gamelogic.Instance.StartCoroutine( OnCloseAction() );
				}
			}
			else
				if( GUI2D.Instance.tappedObject == btnStart )
				{
					SoundManager.Instance.Play( SoundManager.eSfx.Tap );

					inputEnabled = false;

					if( OnStart != null )
					{
						Gamelogic.Instance.StartCoroutine( OnStart() );
					}
				}
				else
					if( GUI2D.Instance.tappedObject == btnPowerupPack )
					{
						SoundManager.Instance.Play( SoundManager.eSfx.Tap );

						// Unlike close and start, the pack and rules buttons leave input enabled,
						// and the purchase is requested only when CheckInternet returns true.
						if( GUI2D.Instance.CheckInternet() )
						{
							PluginManager.iap.PurchaseProduct( eIAP.powerUpPack );
						}
					}
					else
						if( GUI2D.Instance.tappedObject == btnRules )
						{
							SoundManager.Instance.Play( SoundManager.eSfx.Tap );

							GUI2D.Instance.StartCoroutine( GUI2D.Instance.guiRules.Show() );
						}
		}
	}

	public IEnumerator Show( LevelData levelData )
	{
		this.levelData = levelData;

		needPopupCloseSound = true;

		gameObject.SetActive( true );

		// The popup is parked 10000 units below the origin while its contents are rebuilt.
		transform.position = Vector3.down * 10000f;

		SoundManager.Instance.Play( SoundManager.eSfx.GUI_general_popup );

		// Whether the powerup block appears depends on the player's last unlocked level, not on
		// the level being shown.
		bool hasEnabledPowerup = NewContent.HasEnabledPowerUp( User.LastUnlockedLevel - 1 );

		// Powerups?
		if( hasEnabledPowerup )
		{
			goPowerups.SetActive( true );

			// With powerups the start block sits at -106 and the powerups below it at -162;
			// without them the start block moves down to -218.
			goLevelStart.transform.localPosition = new Vector3( 0f, -106f, 0f );

			goPowerups.transform.localPosition = new Vector3( 35f, -162f, 0f );
		}
		else
		{
			goPowerups.SetActive( false );

			goLevelStart.transform.localPosition = new Vector3( 0f, -218f, 0f );
		}

		// Set stars
		int starCount = User.GetStarCountInLevel( levelData.levelIdx );

		for( int i = 0; i < goStars.Count; i++ )
		{
			// Star i is filled when i is below the level's star count, so with two stars earned
			// the first two are filled.
			goStars[i].Set( i, i < starCount, false, false );
		}

		textStart.SetText( Localization.Localize( "INGAMESTART_btn_start" ), 11f, 260, 140 );

		// Level text
		if( levelData.mode == LevelData.eModeType.challenge )
		{
			textLevel.SetText( Localization.Localize( "INGAMESTART_challenge_title" ).ToUpper(), 13f, 420, 90 );
		}
		else
		{
			textLevel.SetText( string.Format( Localization.Localize( "TEXT_level" ), levelData.levelMapId ).ToUpper(), 13f, 420, 90 );
		}

		// Powerup text
		textPowerupDiscount.SetText( "-50%" );

		// Description text
		string textDesc = string.Empty;

		// A single goal gets a type-specific sentence with its target inserted, or
		// INGAMESTART_desc_goal for types not listed; any other goal count, including zero, gets
		// the generic plural text.
		if( levelData.goals.Count == 1 )
		{
			switch( levelData.goals[0].type )
			{
			case LevelData.LevelGoal.eType.CountTo:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_countto" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectApple:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_apple" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectBlaster:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_blaster" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.DestroyWalls:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_destroywalls" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.Loop:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collectloop" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber0:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_0" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber1:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_1" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber2:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_2" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber3:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_3" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber4:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_4" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber5:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_5" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber6:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_6" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber7:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_7" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber8:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_8" ), levelData.goals[0].target );
				break;

			case LevelData.LevelGoal.eType.CollectNumber9:
				textDesc = string.Format( Localization.Localize( "INGAMESTART_desc_collect_9" ), levelData.goals[0].target );
				break;

			default:
				textDesc = Localization.Localize( "INGAMESTART_desc_goal" );
				break;
			}
		}
		else
		{
			textDesc = Localization.Localize( "INGAMESTART_desc_goals" );
		}

		// The move count is appended after a space whichever description was chosen.
		textDesc += " " + string.Format( Localization.Localize( "INGAMESTART_moves" ), levelData.moves );

		textDescription.SetText( textDesc, 9f, 530, 150 );

		// Powerup text 2
		textPowerupTitle.SetText( string.Format( Localization.Localize( "INGAMESTART_getpowerup_title" ), GameDatas.IAP_POWERUP_RANDOMPACK_COUNT ), 8f, 350, 100 );

		// Goals
		for( int i = 0; i < goalComponents.Count; i++ )
		{
			// Components beyond the number of goals are hidden, so one GUI_GoalComponent is shown
			// per goal, in order.
			if( i < levelData.goals.Count )
			{
				goalComponents[i].gameObject.SetActive( true );

				goalComponents[i].InitForStart( levelData.goals[i] );
			}
			else
			{
				goalComponents[i].gameObject.SetActive( false );
			}
		}

		// Visible goals are centred on x = 0: two to four goals are spaced 140 apart (for three:
		// -140, 0, 140) and five are spaced 120 apart; other counts leave positions as they were.
		switch( levelData.goals.Count )
		{
		case 1:
			goalComponents[0].transform.localPosition = new Vector3( 0f, 0f, -0.5f );
			break;

		case 2:
			goalComponents[0].transform.localPosition = new Vector3( -70f, 0f, -0.5f );
			goalComponents[1].transform.localPosition = new Vector3( 70f, 0f, -0.5f );
			break;

		case 3:
			goalComponents[0].transform.localPosition = new Vector3( -140f, 0f, -0.5f );
			goalComponents[1].transform.localPosition = new Vector3( 0f, 0f, -0.5f );
			goalComponents[2].transform.localPosition = new Vector3( 140f, 0f, -0.5f );
			break;

		case 4:
			goalComponents[0].transform.localPosition = new Vector3( -210f, 0f, -0.5f );
			goalComponents[1].transform.localPosition = new Vector3( -70f, 0f, -0.5f );
			goalComponents[2].transform.localPosition = new Vector3( 70f, 0f, -0.5f );
			goalComponents[3].transform.localPosition = new Vector3( 210f, 0f, -0.5f );
			break;

		case 5:
			goalComponents[0].transform.localPosition = new Vector3( -240f, 0f, -0.5f );
			goalComponents[1].transform.localPosition = new Vector3( -120f, 0f, -0.5f );
			goalComponents[2].transform.localPosition = new Vector3( 0f, 0f, -0.5f );
			goalComponents[3].transform.localPosition = new Vector3( 120f, 0f, -0.5f );
			goalComponents[4].transform.localPosition = new Vector3( 240f, 0f, -0.5f );
			break;
		}

		OnGUILayoutChanged();

		goLevelStart.SetActive( true );
		goStart.SetActive( true );

		// Input stays off until the base show animation and isAnimating have finished, so taps
		// during the intro are ignored.
		yield return Gamelogic.Instance.StartCoroutine( Show() );

		while( isAnimating )
		{
			yield return 0;
		}

		inputEnabled = true;

		// Keeping the coroutine alive while the popup is shown means a caller that yields on Show
		// resumes only after it closes.
		while( isShown )
		{
			yield return 0;
		}
	}
}
