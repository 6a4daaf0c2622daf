/*
 * Runs the in-game HUD: goal counters, score with three star bars, move count, the three powerup
 * buttons, the long-chain lines and arcs, the pause menu and the per-level tutorial popups.
 * Gameplay code pushes targets in through SetScore, RefreshGoals, SetConnectionLength and
 * SetMoves, and Update eases each displayed value toward its target every frame. Init must run
 * before Show and before any goal or score call, because it sizes the goal arrays, fills a pool of
 * score popups and creates the floating number display. Button taps start coroutines on the
 * Gamelogic or GUI2D singletons that pause the game, open confirm or buy dialogs, or spend lives.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUI_Ingame : GUI_Base
{

	/// <summary>
	/// Displayed goal counters, one per goalComponents slot; Update moves each toward
	/// targetValueNeed and prints it rounded.
	/// </summary>
	private float[] targetValues;
	/// <summary>
	/// Amount each goal still needs. InitGoalComponents sets it to the full target and
	/// PlayTargetCounter sets it to target minus value.
	/// </summary>
	private int[] targetValueNeed;
	/// <summary>
	/// Goal type per slot. CountTo goals print the bare number and every other type gets an "x"
	/// prefix.
	/// </summary>
	private LevelData.LevelGoal.eType[] targetValueTypes;

	public GameObject goSideBottomLoop;
	public GameObject goSideBottomLoopAnim;
	public GameObject goBottomLoop;

	public GUI_GoalComponent[] goalComponents;

	public TextMesh textMovesTitle;
	public TextMesh textMoves;
	public ParticleSystem ptMoves;

	public MeshRenderer pbActualTarget;
	/// <summary>
	/// Current and target fill for the "_Progress" shader value on pbActualTarget, eased at rate 10
	/// in Update.
	/// </summary>
	private float pbActualTargetVal;
	private float pbActualTargetValNeed;

	public Transform btnPause;

	public Transform btnRestart;
	public Transform btnMenu;

	// powerups
	public Transform btnPowerupShuffle;
	public Transform btnPowerupShuffleUnlocked;
	public Transform btnPowerupShuffleLock;
	public TextMesh textItemShuffleName;
	public TextMesh textItemShuffleCount;

	public Transform btnPowerupHammer;
	public Transform btnPowerupHammerUnlocked;
	public Transform btnPowerupHammerLock;
	public TextMesh textItemHammerName;
	public TextMesh textItemHammerCount;

	public Transform btnPowerupJoker;
	public Transform btnPowerupJokerUnlocked;
	public Transform btnPowerupJokerLock;
	public TextMesh textItemJokerName;
	public TextMesh textItemJokerCount;

	public Transform goalHolder;

	// goal progressbar
	public TextMesh textScore;
	/// <summary>
	/// Displayed score, eased toward scoreNeed at rate 15 per second in Update.
	/// </summary>
	private float score;
	private float scoreNeed;
	private float goalHolderPosX;
	private float goalHolderPosXNeed;
	/// <summary>
	/// Denominator for the overall fill fraction in SetScoreProgress, set through SetMaxScore.
	/// </summary>
	private float maxScore;
	/// <summary>
	/// Score threshold per star, read in ascending order. SetScoreProgress maps the first three to
	/// the three bars, and entry i decides whether scoreStars[i] is lit.
	/// </summary>
	private List<int> starScoreLimits;
	public List<GUI_Star> scoreStars;

	public Transform progressBarScaler1;
	public MeshRenderer progressBar1;
	public Transform progressBarScaler2;
	public MeshRenderer progressBar2;
	public Transform progressBarScaler3;
	public MeshRenderer progressBar3;

	// feedback text
	public List<GUI_FeedbackText> feedbackTexts;
	
	// feedback popup
	public List<GUI_FeedbackPopup> feedbackPopups;
	public Animation feedbackPopupAnim;

	// tutorial texts
	public TextMesh textTutorialWhatToConnect;
	public TextMesh textTutorialMoveChanged;
	/// <summary>
	/// Score popups created in Init. ShowScore reuses whichever one is inactive.
	/// </summary>
	private List<GUI_Ingame_ScoreAdd> scoreAddList = new List<GUI_Ingame_ScoreAdd>();
	/// <summary>
	/// Last fill fraction drawn. It starts at -1, which no clamped fraction can equal, so the first
	/// SetScoreProgress call always draws.
	/// </summary>
	private float lastProgressValue = -1;

	public TextMesh textPowerupTap;


	// POWERUP ANIMATION
	// POWERUP HIGHLIGHT
	public Animation animShuffleTutorial;
	public Animation animHammerTutorial;
	public Animation animJokerTutorial;
	// FIGYU
	public Animation animShuffleFigyu;
	public Animation animHammerFigyu;
	public Animation animJokerFigyu;
	// ACTIVATE
	public Animation animShuffleActivate;
	public Animation animHammerActivate;
	public Animation animJokerActivate;
	// FULLSCREEN
	public Animation animShuffleFullscreen;

	// connection arc and lines
	public Transform[] connectionLines;
	/// <summary>
	/// Target scale of each connection line. Only y changes, and Update lerps the real localScale
	/// toward it.
	/// </summary>
	private Vector3[] connectionLineScale;
	public Transform[] connectionArcs;
	/// <summary>
	/// Width each arc reaches at full progress, one per tier.
	/// </summary>
	private float[] connectionArcScales = new float[] { 635f, 740f, 855f };
	/// <summary>
	/// Distortion each arc reaches at full progress, fed to the "_Distort" shader vector.
	/// </summary>
	private float[] connectionArcDistorsions = new float[] { 0.83f, 0.879f, 0.92f };

	// pause menu
	public GameObject goPauseMenu;
	public GameObject goBtnMenu;
	public GameObject goBtnRestart;
	public GameObject goPauseMenuMenuLifeHighLight;
	public GameObject goPauseMenuRestartLifeHighLight;
	public GameObject goMoves;

	/// <summary>
	/// Queue of pending messages. Entry 0 is the one on screen, and AddIngameMessage rejects a type
	/// already queued.
	/// </summary>
	[HideInInspector]
	public List<GUI_IngameMessage.eType> ingameMessages = new List<GUI_IngameMessage.eType>();
	private float actualIngameMessageTime;

	// actual number
	public Number actualNumber_prefab;
	public Number actualNumberDisplay;

	public GUI_Ingame_ScoreAdd prefabScoreAddList;


	public GUI_IngameMessage p_IngameMessagePrefab;

	public Animation animLoop;

	public Transform tutorialHand;
	/// <summary>
	/// Tutorial hand path in world positions, the index of the current segment's start point, and
	/// the interpolation parameter for that segment.
	/// </summary>
	private List<Vector3> tutorialHandPosList;
	private int tutorialHandPosAct;
	private float tutorialHandT;

	/// <summary>
	/// Seconds since the last reset. At 25 the alert animation plays once, and then the value is
	/// pinned at float.MaxValue until a reset re-arms it.
	/// </summary>
	private float lastPowerupAlertAnimTime;

	/// <summary>
	/// Becomes true only after base.Show completes. ShowTutorial does nothing while it is false.
	/// </summary>
	private bool isShownedIngameGUI;

	/// <summary>
	/// Latch that lets FadePowerUpNames start its fade only once per instance.
	/// </summary>
	private bool isPowerUpNamesFaded;
	/// <summary>
	/// True while the staggered alert animation runs. The three powerup tap handlers ignore taps
	/// during that time.
	/// </summary>
	private bool isAlertPlaying;

	public void Init()
	{
		// Arrays are sized to the number of goal slots, not to a level's goal count. Slots past
		// the level's goals keep zero and are hidden by InitGoalComponents.
		targetValueNeed = new int[goalComponents.Length];
		targetValues = new float[goalComponents.Length];
		targetValueTypes = new LevelData.LevelGoal.eType[goalComponents.Length];

		SetPowerUpCounts();

		foreach (var ft in this.feedbackTexts)
		{
			ft.gameObject.SetActive(false);
		}
		foreach (var fp in this.feedbackPopups)
		{
			fp.gameObject.SetActive(false);
		}

		// Twenty popups are created up front and left inactive. When all twenty are showing,
		// ShowScore skips the new one rather than creating more.
		for (int j = 0; j < 20; j++)
		{
			GUI_Ingame_ScoreAdd sc_addage = GameObject.Instantiate<GUI_Ingame_ScoreAdd>(prefabScoreAddList);
			sc_addage.gameObject.SetActive(false);
			scoreAddList.Add(sc_addage);
		}

		connectionLineScale = new Vector3[3];
		// Vector3 is a struct, so each tier gets its own copy. All three targets start collapsed
		// at y 0.
		connectionLineScale[0] = connectionLineScale[1] = connectionLineScale[2] = new Vector3(1, 0, 1);

		// Arcs start at zero width and zero distortion, matching the collapsed lines.
		SetConnectionArcProgress(this.connectionArcs[0], 0, connectionArcScales[0], connectionArcDistorsions[0]);
		SetConnectionArcProgress(this.connectionArcs[1], 0, connectionArcScales[1], connectionArcDistorsions[1]);
		SetConnectionArcProgress(this.connectionArcs[2], 0, connectionArcScales[2], connectionArcDistorsions[2]);

		// The real line scales are collapsed too, so Update has no gap to ease out on the first
		// frames.
		Vector3 scale = connectionLines[0].localScale;
		scale.y = 0;
		connectionLines[0].localScale = connectionLines[1].localScale = connectionLines[2].localScale = scale;

		this.connectionLines[0].gameObject.SetActive(false);
		this.connectionLines[1].gameObject.SetActive(false);
		this.connectionLines[2].gameObject.SetActive(false);

		// Sets every tier's target from a length of 0, which collapses all three again and resets
		// the arcs.
		this.SetConnectionLength(0);

		this.textTutorialWhatToConnect.text = string.Empty;

		// pause menu
		goPauseMenu.SetActive(false);

		Vector3 pos = goPauseMenu.transform.localPosition;
		pos.y = 0;
		goPauseMenu.transform.localPosition = pos;

		tutorialHand.gameObject.SetActive(false);

		textTutorialMoveChanged.gameObject.SetActive(false);

		pbActualTarget.gameObject.SetActive(false);

		// A display left over from an earlier Init is destroyed first, so repeated Init calls keep
		// a single copy.
		if (actualNumberDisplay != null)
		{
			Destroy(actualNumberDisplay.gameObject);
		}
		actualNumberDisplay = GameObject.Instantiate<Number>(actualNumber_prefab);
		// Parented under animComponentTop at a fixed position with half scale. Update later moves
		// it in world space to follow the pointer.
		actualNumberDisplay.transform.parent = animComponentTop;
		actualNumberDisplay.transform.localPosition = new Vector3(281, 1042, -6);
		actualNumberDisplay.transform.localScale = new Vector3(.5f, .5f, .5f);
	}


	protected override void Update()
	{
		base.Update();

		// tappedObject can match at most one button per frame. Pause and powerup handlers run as
		// Gamelogic coroutines, while restart and menu handlers run on GUI2D.
		if (GUI2D.Instance.tappedObject != null)
		{
			if (GUI2D.Instance.tappedObject == btnPause)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				Gamelogic.Instance.StartCoroutine(OnPauseGame());
			}
			else if (GUI2D.Instance.tappedObject == btnPowerupShuffle)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				Gamelogic.Instance.StartCoroutine(OnPowerUpShuffle());

			}
			else if (GUI2D.Instance.tappedObject == btnPowerupHammer)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				Gamelogic.Instance.StartCoroutine(OnPowerUpHammer());
			}
			else if (GUI2D.Instance.tappedObject == btnPowerupJoker)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				Gamelogic.Instance.StartCoroutine(OnPowerUpJoker());

			}
			else if (GUI2D.Instance.tappedObject == this.btnRestart)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				GUI2D.Instance.StartCoroutine(OnBtnRestart());
			}
			else if (GUI2D.Instance.tappedObject == this.btnMenu)
			{
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);

				GUI2D.Instance.StartCoroutine(OnBtnBackToMenu());
			}
		}

		// Exponential ease: each frame closes 15 × deltaTime of the remaining gap. At 1/60 s that
		// is 25%, so going from 0 to 1000 shows 250, 438, 578 and so on.
		score += (scoreNeed - score) * Gamelogic.DeltaTime * 15;
		textScore.text = ""+Mathf.RoundToInt(score);
		// Called every frame, but the bars are redrawn only when the clamped fraction changes.
		this.SetScoreProgress(score, maxScore);

		pbActualTargetVal += (pbActualTargetValNeed - pbActualTargetVal) * Gamelogic.DeltaTime * 10;
		pbActualTarget.material.SetFloat("_Progress", pbActualTargetVal);

		for (int i = 0; i < this.targetValueNeed.Length; i++)
		{
			targetValues[i] += (this.targetValueNeed[i] - targetValues[i]) * Gamelogic.DeltaTime * 10;
			// Example: a goal with 12 left shows "x12", or "12" if its type is CountTo.
			goalComponents[i].textNumber.SetText((targetValueTypes[i] == LevelData.LevelGoal.eType.CountTo ? "" : "x") + Mathf.RoundToInt(targetValues[i]) + "");
		}

		// The floating number sits 75 units left of and 75 units above the pointer. Two sine
		// offsets of amplitude 2, at slightly different frequencies, make it bob instead of
		// sitting still.
		if (actualNumberDisplay.isVisible)
		{
			Vector3 goPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			goPos.z = actualNumberDisplay.transform.position.z;
			goPos.x -= 75;
			goPos.y += 75;
			goPos.x += Mathf.Sin(Time.time) * 2;
			goPos.y -= Mathf.Sin(Time.time * 1.1f + 0.9f) * 2;

			actualNumberDisplay.transform.position = goPos;
		}

		// updating connection lines
		Vector3 localScale;
		// Each tier eases at its own speed (10, 11.5 and 13 × deltaTime). Its arc is rebuilt from
		// the line's current y scale, so the arc follows the line as it grows or shrinks.
		for (int j = 0; j < connectionLines.Length; j++)
		{
			localScale = connectionLines[j].localScale;
			localScale = Vector3.Lerp(localScale, connectionLineScale[j], Gamelogic.DeltaTime * (10 + j * 1.5f));
			connectionLines[j].localScale = localScale;

			this.SetConnectionArcProgress(connectionArcs[j], localScale.y, connectionArcScales[j], connectionArcDistorsions[j]);
		}

		// tutorial hand movement
		if (tutorialHandPosList != null)
		{
			// Walks one segment per unit of tutorialHandT at 2.2 per second, which is about 0.45 s
			// a segment. A negative t keeps the hand on the first point, because Lerp gets a
			// clamped 0.
			if (tutorialHandPosAct < tutorialHandPosList.Count - 1)
			{
				Vector3 fromPos = tutorialHandPosList[tutorialHandPosAct];
				Vector3 toPos = tutorialHandPosList[tutorialHandPosAct + 1];
				Vector3 handPos = tutorialHand.transform.position;
				fromPos.z = toPos.z = handPos.z;

				tutorialHandT += Time.deltaTime * 2.2f;
				tutorialHand.position = Vector3.Lerp(fromPos, toPos, Mathf.Clamp01(tutorialHandT));

				if (tutorialHandT >= 1)
				{
					tutorialHandPosAct++;
					tutorialHandT = 0;
				}
			}
			else
			{
				// At the last point the hand rests while t rises from 0 to 1, then jumps back to
				// the start. There, t of -0.5 gives about 0.23 s of waiting before it moves again.
				tutorialHandT += Time.deltaTime * 2.2f;
				if (tutorialHandT >= 1f)
				{
					tutorialHandPosAct = 0;
					tutorialHandT = -0.50f;
				}
			}
		}



		// Advances or fires the idle alert timer once per frame.
		CheckPowerupAlertAnim();
	}


	/// <summary>
	/// Toggles the pause menu, but only while the game is active. Show also installs it as
	/// OnCloseAction, so the inherited close path toggles the menu too.
	/// </summary>
	IEnumerator OnPauseGame()
	{
		if (Gamelogic.Instance.IsGameActive())
		{
			if (goPauseMenu.activeSelf == false)
			{
				yield return Gamelogic.Instance.StartCoroutine(ShowPauseMenu(true));
			}
			else
			{
				yield return Gamelogic.Instance.StartCoroutine(ShowPauseMenu(false));
			}
		}
	}

	/// <summary>
	/// First tap with stock selects shuffle. With no stock it pauses, hides the HUD and opens the
	/// buy dialog. A tap while shuffling is active cancels it. Taps are ignored while the alert
	/// plays, while the tutorial hand is visible, or before shuffle unlocks for the last unlocked
	/// level.
	/// </summary>
	IEnumerator OnPowerUpShuffle()
	{
		if (this.isAlertPlaying) yield break;

		// The isShuffling and tutorial clauses let a tap through even when IsGameActive is false,
		// as long as shuffle mode or its tutorial is on.
		if (Gamelogic.Instance.IsGameActive() || Gamelogic.Instance.gameMode.isShuffling || Gamelogic.Instance.gameMode.HasTutorialShuffle)
		{
			if (NewContent.IsShufflePowerupEnabled(User.LastUnlockedLevel) && !tutorialHand.gameObject.activeSelf)
			{
				if (Gamelogic.Instance.gameMode.isShuffling == false)
				{
					// shuffle sheet
					if (User.PowerUp_ShuffleCount > 0)
					{
						textPowerupTap.SetText(Localization.Localize("INGAME_tap_number_shuffle"), 12f, 600, 100);
						textPowerupTap.gameObject.SetActive(true);

						// If the tutorial popup is open, tapping the button also closes it and
						// hides the highlight animation, so using the powerup ends that tutorial
						// step.
						if (GUI2D.Instance.guiTutorialSimplePopup.isShown)
						{
							animShuffleTutorial.gameObject.SetActive(false);

							GUI2D.Instance.guiTutorialSimplePopup.RestoreObjects(true);
							GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Hide());
						}

						animShuffleActivate.Play("PowerUpActivate");

						Gamelogic.Instance.gameMode.OnPowerupSelected_Shuffle();
					}
					else
					{
						// The game is paused before the HUD animates out. This coroutine never
						// resumes it, so resuming depends on the buy dialog.
						Gamelogic.Instance.PauseGame();

						yield return Gamelogic.Instance.StartCoroutine(AnimOut());

						yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiBuyPowerUp.Show());


					}
				}
				else
				{
					// Cancelling is refused while the shuffle tutorial is active, which keeps the
					// player in the powerup until it is used.
					if (Gamelogic.Instance.gameMode.HasTutorialShuffle == false)
					{
						textPowerupTap.gameObject.SetActive(false);
						Gamelogic.Instance.gameMode.OnPowerupCancelled();
					}


				}
			}
		}
	}

	/// <summary>
	/// Same flow as OnPowerUpShuffle, using the hammer count, the hammer tap text, the
	/// "PowerUpActivate_2" clip and the hammer mode flags.
	/// </summary>
	IEnumerator OnPowerUpHammer()
	{
		if (this.isAlertPlaying) yield break;

		if (Gamelogic.Instance.IsGameActive() || Gamelogic.Instance.gameMode.isHammering || Gamelogic.Instance.gameMode.HasTutorialHammer)
		{
			if (NewContent.IsHammerPowerupEnabled(User.LastUnlockedLevel) && !tutorialHand.gameObject.activeSelf)
			{
				if (Gamelogic.Instance.gameMode.isHammering == false)
				{
					// hammer
					if (User.PowerUp_HammerCount > 0)
					{
						textPowerupTap.SetText(Localization.Localize("INGAME_tap_number_hammer"), 12f, 600, 100);
						textPowerupTap.gameObject.SetActive(true);

						if (GUI2D.Instance.guiTutorialSimplePopup.isShown)
						{
							animHammerTutorial.gameObject.SetActive(false);

							GUI2D.Instance.guiTutorialSimplePopup.RestoreObjects(true);
							GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Hide());
						}

						animHammerActivate.Play("PowerUpActivate_2");

						Gamelogic.Instance.gameMode.OnPowerupSelected_Hammer();
					}
					else
					{
						Gamelogic.Instance.PauseGame();

						yield return Gamelogic.Instance.StartCoroutine(AnimOut());

						yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiBuyPowerUp.Show());


					}
				}
				else
				{
					if (Gamelogic.Instance.gameMode.HasTutorialHammer == false)
					{
						textPowerupTap.gameObject.SetActive(false);
						Gamelogic.Instance.gameMode.OnPowerupCancelled();
					}
				}
			}
		}
	}

	/// <summary>
	/// Same flow as OnPowerUpShuffle, using the joker count, the joker tap text, the
	/// "PowerUpActivate_3" clip and the joker mode flags.
	/// </summary>
	IEnumerator OnPowerUpJoker()
	{
		if (this.isAlertPlaying) yield break;

		if (Gamelogic.Instance.IsGameActive() || Gamelogic.Instance.gameMode.isJokering || Gamelogic.Instance.gameMode.HasTutorialJoker)
		{
			if (NewContent.IsJokerPowerupEnabled(User.LastUnlockedLevel) && !tutorialHand.gameObject.activeSelf)
			{
				if (Gamelogic.Instance.gameMode.isJokering == false)
				{
					// joker
					if (User.PowerUp_JokerCount > 0)
					{
						textPowerupTap.SetText(Localization.Localize("INGAME_tap_number_joker"), 12f, 600, 100);
						textPowerupTap.gameObject.SetActive(true);

						if (GUI2D.Instance.guiTutorialSimplePopup.isShown)
						{
							animJokerTutorial.gameObject.SetActive(false);

							GUI2D.Instance.guiTutorialSimplePopup.RestoreObjects(true);
							GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Hide());
						}

						animJokerActivate.Play("PowerUpActivate_3");
						Gamelogic.Instance.gameMode.OnPowerupSelected_Joker();
					}
					else
					{
						Gamelogic.Instance.PauseGame();

						yield return Gamelogic.Instance.StartCoroutine(AnimOut());

						yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiBuyPowerUp.Show());
					}
				}
				else
				{
					if (Gamelogic.Instance.gameMode.HasTutorialJoker == false)
					{
						textPowerupTap.gameObject.SetActive(false);
						Gamelogic.Instance.gameMode.OnPowerupCancelled();
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets the alert timer and the shown flag, then localizes and sets the static texts and
	/// hides the three tutorial highlights. It sets isShownedIngameGUI only once base.Show has
	/// finished, so tutorials cannot start during the show animation.
	/// </summary>
	public IEnumerator Show()
	{
		isAlertPlaying = false;
		lastPowerupAlertAnimTime = 0;
		isShownedIngameGUI = false;

		Camera.main.backgroundColor = ColorSwitcher.instance.IngameBGColor;

		OnCloseAction = OnPauseGame;

		textItemShuffleName.SetText(Localization.Localize("POWERUP_SHUFFLE_name"));
		textItemHammerName.SetText(Localization.Localize("POWERUP_HAMMER_name"));
		textItemJokerName.SetText(Localization.Localize("POWERUP_JOKER_name"));

		textMovesTitle.SetText(Localization.Localize("INGAME_moves_title").ToUpper(), 5f, 130, 30);
		textPowerupTap.SetText(Localization.Localize("INGAME_tap_number"));
		textPowerupTap.gameObject.SetActive(false);

		animShuffleTutorial.gameObject.SetActive(false);
		animHammerTutorial.gameObject.SetActive(false);
		animJokerTutorial.gameObject.SetActive(false);

		OnGUILayoutChanged();

		// The HUD is placed 10000 units down before base.Show takes over its presentation.
		transform.position = Vector3.down * 10000;

		yield return Gamelogic.Instance.StartCoroutine(base.Show());

		isShownedIngameGUI = true;
	}

	public void SetMaxScore(int n)
	{
		maxScore = n;
	}
	/// <summary>
	/// The list is kept by reference, not copied. SetScoreProgress uses the same index into
	/// scoreStars, so there must be at least as many stars as limits.
	/// </summary>
	public void SetStarScoreLimits(List<int> _starscoreLimits)
	{
		starScoreLimits = _starscoreLimits;
	}

	/// <summary>
	/// Fills slots in order and hides any slot past the goal count. Goals beyond the number of
	/// slots are ignored. Each counter starts at the full target, so it shows the whole amount
	/// before any progress.
	/// </summary>
	public void InitGoalComponents(List<LevelData.LevelGoal> goals)
	{
		pbActualTarget.gameObject.SetActive(false);

		for (int i = 0; i < goalComponents.Length; i++)
		{
			if (i < goals.Count)
			{
				targetValues[i] = goals[i].target;
				targetValueNeed[i] = goals[i].target;
				targetValueTypes[i] = goals[i].type;
				goalComponents[i].gameObject.SetActive(true);

				goalComponents[i].Init(goals[i]);
			}
			else
			{
				goalComponents[i].gameObject.SetActive(false);
			}
		}

		// The target progress mesh is attached to the first goal slot and stays hidden here.
		pbActualTarget.transform.parent = goalComponents[0].transform;
		pbActualTarget.transform.localPosition = new Vector3(0, 0, 1);

		Vector3 pos = goalComponents[0].transform.localPosition;
		pos.y = 0;
		// Slots are spread evenly around x 0, for example 3 goals sit at -130, 0 and 130. For a
		// count outside 1 to 5, positions are left unchanged.
		switch (goals.Count)
		{
			case 1:
				pos.x = 0;
				goalComponents[0].transform.localPosition = pos;
				break;
			case 2:
				pos.x = -65;
				goalComponents[0].transform.localPosition = pos;
				pos.x = 65;
				goalComponents[1].transform.localPosition = pos;
				break;
			case 3:
				pos.x = -130;
				goalComponents[0].transform.localPosition = pos;
				pos.x = 0;
				goalComponents[1].transform.localPosition = pos;
				pos.x = 130;
				goalComponents[2].transform.localPosition = pos;
				break;
			case 4:
				pos.x = -165;
				goalComponents[0].transform.localPosition = pos;
				pos.x = -55;
				goalComponents[1].transform.localPosition = pos;
				pos.x = 55;
				goalComponents[2].transform.localPosition = pos;
				pos.x = 165;
				goalComponents[3].transform.localPosition = pos;
				break;
			case 5:
				pos.x = -230;
				goalComponents[0].transform.localPosition = pos;
				pos.x = -115;
				goalComponents[1].transform.localPosition = pos;
				pos.x = 0;
				goalComponents[2].transform.localPosition = pos;
				pos.x = 115;
				goalComponents[3].transform.localPosition = pos;
				pos.x = 230;
				goalComponents[4].transform.localPosition = pos;
				break;
		}

		// On the level with index 0 that carries the first tutorial content, goal 0 starts hidden.
		// ShowTutorial shows it again at move 3.
		NewContent nc = NewContent.GetNewContent(eNewContent.tutorial1);
		if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, Gamelogic.Instance.gameMode.GetLevelData()) && Gamelogic.Instance.gameMode.GetLevelData().levelIdx == 0)
		{
			goalComponents[0].gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Each slot's visuals refresh at once, but the number counters start easing only after a 0.5 s
	/// delay. There must be no more goals than slots.
	/// </summary>
	public void RefreshGoals(List<LevelData.LevelGoal> goals)
	{
		for (int i = 0; i < goals.Count; i++)
		{
			goalComponents[i].Refresh(goals[i]);
		}


		GUI2D.Instance.StartCoroutine(PlayTargetCounter(goals));
	}

	IEnumerator PlayTargetCounter(List<LevelData.LevelGoal> goals)
	{
		yield return new WaitForSeconds(0.5f);

		for (int i = 0; i < goals.Count; i++)
		{
			// Remaining amount is target minus value, for example target 20 and value 8 gives 12.
			targetValueNeed[i] = goals[i].target - goals[i].value;
		}
	}

	/// <summary>
	/// Forwards the sum only to visible slots whose goal type matches. Hidden slots are skipped
	/// even when their type matches.
	/// </summary>
	public void SetTargetConnectionSum(LevelData.LevelGoal.eType type, int val)
	{
		for (int i = 0; i < goalComponents.Length; i++)
		{
			if (goalComponents[i].gameObject.activeSelf && goalComponents[i].goal.type == type)
				goalComponents[i].SetConnectionSum(val);
		}
	}

	/// <summary>
	/// Restarts the idle timer, so the powerup alert plays only after 25 s without finishing a
	/// connection.
	/// </summary>
	public void OnConnectionEnd()
	{
		ResetPowerupAlertTime();
	}

	public void SetMoves(int val)
	{
		// The warning particles run at 3 moves or fewer, and only while no game-over state is set.
		if (val <= 3 && Gamelogic.Instance.gameMode.GetGameOverState() == eGameOverState.none)
		{
			ptMoves.gameObject.SetActive(true);
		}
		else
		{
			ptMoves.gameObject.SetActive(false);
		}

		textMoves.SetText(val + "");
	}

	public void OnEndGame(eGameOverState gameOverState)
	{
		HideFeedbacks();
		ptMoves.gameObject.SetActive(false);
	}

	/// <summary>
	/// Always succeeds. It returns the score text position moved one unit along negative z, the
	/// same for every goal type.
	/// </summary>
	public bool GetScorePos(LevelData.LevelGoal.eType goalType, out Vector3 pos)
	{
		pos = textScore.transform.position - Vector3.forward;
		return true;
	}

	public void SetPowerUpCounts()
	{
		bool shuffleEnabled = NewContent.IsShufflePowerupEnabled(User.LastUnlockedLevel);
		bool hammerEnabled = NewContent.IsHammerPowerupEnabled(User.LastUnlockedLevel);
		bool jokerEnabled = NewContent.IsJokerPowerupEnabled(User.LastUnlockedLevel);

		btnPowerupShuffleUnlocked.gameObject.SetActive(shuffleEnabled);
		btnPowerupHammerUnlocked.gameObject.SetActive(hammerEnabled);
		btnPowerupJokerUnlocked.gameObject.SetActive(jokerEnabled);

		btnPowerupShuffleLock.gameObject.SetActive(!shuffleEnabled);
		btnPowerupHammerLock.gameObject.SetActive(!hammerEnabled);
		btnPowerupJokerLock.gameObject.SetActive(!jokerEnabled);

		// Each count label shows the stock, or "+" when the stock is zero or less, to point to
		// buying.
		textItemShuffleCount.SetText("" + (User.PowerUp_ShuffleCount > 0 ? "" + User.PowerUp_ShuffleCount : "+"));
		textItemHammerCount.SetText("" + (User.PowerUp_HammerCount > 0 ? "" + User.PowerUp_HammerCount : "+"));
		textItemJokerCount.SetText("" + (User.PowerUp_JokerCount > 0 ? "" + User.PowerUp_JokerCount : "+"));
	}


	public void FadePowerUpNames()
	{
		if (!isPowerUpNamesFaded)
		{
			isPowerUpNamesFaded = true;
			Gamelogic.Instance.StartCoroutine(FadePowerUpNamesIE());
		}
	}

	/// <summary>
	/// Fades all three names to zero alpha over about one second of game time. The start colour
	/// comes from the shuffle name alone. Color.Lerp clamps t, so the last step past 1 still lands
	/// on full transparency.
	/// </summary>
	IEnumerator FadePowerUpNamesIE()
	{
		Color starterColor = this.textItemShuffleName.color;
		Color endColor = starterColor;
		endColor.a = 0;

		Color actualColor = Color.red;

		float t = 0;
		while (t < 1)
		{
			t += Gamelogic.DeltaTime;
			actualColor = Color.Lerp(starterColor, endColor, t);

			textItemShuffleName.color = actualColor;
			textItemHammerName.color = actualColor;
			textItemJokerName.color = actualColor;
			yield return 0;
		}
	}

	public void ResetPowerupAlertTime()
	{
		lastPowerupAlertAnimTime = 0;
	}

	void CheckPowerupAlertAnim()
	{
		// The float.MaxValue check keeps the alert to a single play. Once pinned, the timer stays
		// at or above 25 and no longer accumulates until reset to 0.
		if (lastPowerupAlertAnimTime >= 25)
		{
			if (lastPowerupAlertAnimTime < float.MaxValue)
			{
				lastPowerupAlertAnimTime = float.MaxValue;
				StartCoroutine(PlayPowerupAlertAnim());
			}
		}
		else
		{
			lastPowerupAlertAnimTime += Gamelogic.DeltaTime;
		}
	}

	/// <summary>
	/// Stopping each clip before Play restarts it from its first frame. The three buttons start 0.2
	/// s apart, and taps are blocked for about 1.2 s in total.
	/// </summary>
	IEnumerator PlayPowerupAlertAnim()
	{
		isAlertPlaying = true;
		animShuffleFigyu.Stop("PowerUp_Alert");
		animHammerFigyu.Stop("PowerUp_Alert");
		animJokerFigyu.Stop("PowerUp_Alert");

		animShuffleFigyu.Play("PowerUp_Alert");

		yield return new WaitForSeconds(0.2f);
		animHammerFigyu.Play("PowerUp_Alert");

		yield return new WaitForSeconds(0.2f);
		animJokerFigyu.Play("PowerUp_Alert");


		yield return new WaitForSeconds(0.8f);
		isAlertPlaying = false;
	}


	/// <summary>
	/// Only sets the target. The shown number and bars catch up through Update.
	/// </summary>
	public void SetScore(int scr)
	{
		scoreNeed = scr;
	}

	/// <summary>
	/// Takes the first inactive popup and places it 50 units above the given object, keeping the
	/// popup's own z. If none is free the score popup is skipped. A popup becomes reusable once its
	/// GameObject is inactive again.
	/// </summary>
	public void ShowScore(int scr, GameObject go)
	{
		GUI_Ingame_ScoreAdd sc_addage = null;
		for (int i = 0; i < scoreAddList.Count; i++)
		{
			if (scoreAddList[i].gameObject.activeSelf == false)
			{
				sc_addage = scoreAddList[i];
				break;
			}
		}
		if (sc_addage == null) return;

		sc_addage.gameObject.SetActive(true);
		Vector3 p = go.transform.position;
		p.z = sc_addage.transform.position.z;
		p.y += 50;
		StartCoroutine(sc_addage.Show(scr, p));
	}

	/// <summary>
	/// Each bar covers one span between star limits. Example with limits 100, 250, 500 and score
	/// 175: bar 1 is full, bar 2 is (175-100)/150 = 0.5, bar 3 is 0, and only star 1 lights. Past
	/// maxScore the fraction stays 1, so the bars stop redrawing.
	/// </summary>
	public void SetScoreProgress(float score, float maxscore)
	{
		float f = Mathf.Clamp01(score / maxscore);

		if (lastProgressValue != f)
		{
			lastProgressValue = f;
			float s = 0;

			for (int i = 0; i < starScoreLimits.Count; i++)
			{
				s = 0;
				// first bar
				if (i == 0)
				{
					// Score is a float, so this divides in floating point even though the limits
					// are ints.
					if (score <= starScoreLimits[0])
					{
						s = score / starScoreLimits[0];
					}
					else
					{
						s = 1;
					}

					// Set the scale for texture
					this.progressBar1.material.mainTextureScale = new Vector2(s, 1.0f);
					// Shrink the mesh and create an illusion
					this.progressBarScaler1.localScale = new Vector3(s, 1.0f, 1.0f);

				}
				// second bar
				else if (i == 1)
				{
					if (score <= starScoreLimits[1] && score > starScoreLimits[0])
					{
						s = (score - starScoreLimits[0]) / (starScoreLimits[1] - starScoreLimits[0]);
					}
					else if (score > starScoreLimits[1])
					{
						s = 1;
					}

					// Set the scale for texture
					this.progressBar2.material.mainTextureScale = new Vector2(s, 1.0f);
					// Shrink the mesh and create an illusion
					this.progressBarScaler2.localScale = new Vector3(s, 1.0f, 1.0f);
				}
				// third bar
				else if (i == 2)
				{
					if (score <= starScoreLimits[2] && score > starScoreLimits[1])
					{
						s = (score - starScoreLimits[1]) / (starScoreLimits[2] - starScoreLimits[1]);
					}
					else if (score > starScoreLimits[2])
					{
						s = 1;
					}

					// Set the scale for texture
					this.progressBar3.material.mainTextureScale = new Vector2(s, 1.0f);
					// Shrink the mesh and create an illusion
					this.progressBarScaler3.localScale = new Vector3(s, 1.0f, 1.0f);
				}
				// A star lights once score reaches its limit exactly. Indices past 2 update only
				// stars, not bars.
				scoreStars[i].Set(i, starScoreLimits[i] <= score, false, false);
			}

		}
	}

	/// <summary>
	/// Shows and initializes the feedback text with index x, then waits one frame. It stays visible
	/// until HideFeedback or HideFeedbacks.
	/// </summary>
	public IEnumerator ShowFeedback(int x)
	{
		this.feedbackTexts[x].gameObject.SetActive(true);
		this.feedbackTexts[x].Init(x);

		yield return 0;
	}

	public IEnumerator ShowFeedbackPopup(int x)
	{
		this.feedbackPopups[x].gameObject.SetActive(true);
		this.feedbackPopups[x].Init(x);

		// The wait is the clip length plus 0.2 s, after which only this index is hidden. Every
		// index shares the one animation component.
		float l = feedbackPopupAnim.GetClip("Ingame_PopUps").length;
		feedbackPopupAnim.Play("Ingame_PopUps");

		yield return new WaitForSeconds(l + 0.2f);

		this.feedbackPopups[x].gameObject.SetActive(false);
	}

	public void HideFeedback(int x)
	{
		this.feedbackTexts[x].gameObject.SetActive(false);
	}

	/// <summary>
	/// Places the text at p with its own z and shows "+" or "-" with the localized move string
	/// formatted with 1. It holds for 0.5 s, then rises at 100 units per second while fading over
	/// about 0.67 s.
	/// </summary>
	public IEnumerator ShowTutorialMoveChanged(Vector3 p, bool minus)
	{
		p.z = this.textTutorialMoveChanged.transform.position.z;
		this.textTutorialMoveChanged.transform.position = p;
		this.textTutorialMoveChanged.gameObject.SetActive(true);

		float t = 0;
		textTutorialMoveChanged.transform.position = p;
		Color col = textTutorialMoveChanged.color;
		col.a = 1;
		textTutorialMoveChanged.color = col;
		textTutorialMoveChanged.SetText((minus ? "-" : "+") + string.Format(Localization.Localize("MOVE_title"), 1));

		yield return new WaitForSeconds(0.5f);
		while (t < 1)
		{
			t += Gamelogic.DeltaTime * 1.5f;
			textTutorialMoveChanged.transform.Translate(Vector3.up * Gamelogic.DeltaTime * 100);
			col.a = 1 - t;
			textTutorialMoveChanged.color = col;
			yield return 0;
		}

		this.textTutorialMoveChanged.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides every feedback text and popup and clears the connect hint. Tutorial steps call it
	/// before showing a popup.
	/// </summary>
	public void HideFeedbacks()
	{
		foreach (var ft in this.feedbackTexts)
		{
			ft.gameObject.SetActive(false);
		}
		foreach (var fp in this.feedbackPopups)
		{
			fp.gameObject.SetActive(false);
		}

		this.textTutorialWhatToConnect.text = string.Empty;
	}

	public void SetConnectionLength(int n)
	{
		this.SetConnectionLength(n, 0);
		this.SetConnectionLength(n, 1);
		this.SetConnectionLength(n, 2);
	}

	/// <summary>
	/// Tier 0 fills over lengths 0 to 6, tier 1 over 6 to 9 and tier 2 over 9 to 12, clamped.
	/// Example n = 8: tier 1 is 2/3 and tier 2 is 0. Where a tier has no branch for n, its target
	/// takes the line's current eased y.
	/// </summary>
	public void SetConnectionLength(int n, int idx)
	{
		Vector3 scale;
		float lineScale = 1f;

		if (idx == 0)
		{
			scale = connectionLines[0].localScale;
			// normal line
			if (n <= 6)
			{
				scale.y = (n / 6.0f * lineScale);
			}

			connectionLineScale[0] = scale;
			// The arc is set at once from the target. Update then rebuilds it each frame from the
			// eased line scale.
			SetConnectionArcProgress(this.connectionArcs[0], scale.y, connectionArcScales[0], connectionArcDistorsions[0]);



		}
		if (idx == 1)
		{
			scale = connectionLines[1].localScale;
			if (n <= 6)
			{
				scale.y = 0;
			}
			else if (n <= 9)
			{
				scale.y = ((n - 6) / (3.0f)) * lineScale;
			}

			connectionLineScale[1] = scale;
			SetConnectionArcProgress(this.connectionArcs[1], scale.y, connectionArcScales[1], connectionArcDistorsions[1]);
		}
		if (idx == 2)
		{
			scale = connectionLines[2].localScale;

			if (n <= 9)
			{
				scale.y = 0;
			}
			else
			{
				scale.y = (Mathf.Clamp01((n - 9) / (3.0f))) * lineScale;
			}

			connectionLineScale[2] = scale;
			SetConnectionArcProgress(this.connectionArcs[2], scale.y, connectionArcScales[2], connectionArcDistorsions[2]);
		}
	}

	/// <summary>
	/// Progress is capped at 1. Width runs linearly from 0 to maxScale and distortion from 0 to
	/// maxDistorsion. Example: tier 1 at 0.5 gives width 370 and distortion about 0.44.
	/// </summary>
	void SetConnectionArcProgress(Transform arc, float progress, float maxScale, float maxDistorsion)
	{
		var mat = arc.GetComponent<Renderer>().material;
		mat.SetVector("_Distort", new Vector4(0.5f, 0.5f, Mathf.Min(progress, 1) * maxDistorsion, 1));

		Vector3 scale = arc.transform.localScale;
		scale.x = Mathf.Lerp(0, maxScale, Mathf.Min(progress, 1));
		arc.transform.localScale = scale;
	}

	/// <summary>
	/// With where 0, two effects fly from the bottom edge of arc idx (x is negated for the second)
	/// to p in the arc's colour, and that tier's target collapses. With where 1, both effects start
	/// at the move counter.
	/// </summary>
	public void ShowBlasterBirth(Vector3 p, int idx = 0, int where = 0)
	{
		if (where == 0)
		{
			Transform arc = connectionArcs[idx];

			Vector3 startPos = arc.position - new Vector3(0, arc.localScale.y / 2, 0);
			ScoreAddEffect sae1 = Gamelogic.Instance.GetScoreAddEffect();
			sae1.DoAnim(startPos, p, arc.GetComponent<MeshRenderer>().material.color);

			startPos.x *= -1;
			ScoreAddEffect sae2 = Gamelogic.Instance.GetScoreAddEffect();
			sae2.DoAnim(startPos, p, arc.GetComponent<MeshRenderer>().material.color);



			connectionLineScale[idx].y = 0;
		}

		if (where == 1)
		{
			// The integer Range excludes its maximum, so the colour comes from arc 0 or arc 1.
			Transform arc = connectionArcs[UnityEngine.Random.Range(0, 2)];

			ScoreAddEffect sae1 = Gamelogic.Instance.GetScoreAddEffect();
			sae1.DoAnim(textMoves.transform.position, p, arc.GetComponent<MeshRenderer>().material.color);

			ScoreAddEffect sae2 = Gamelogic.Instance.GetScoreAddEffect();
			sae2.DoAnim(textMoves.transform.position, p, arc.GetComponent<MeshRenderer>().material.color);
		}
	}

	public IEnumerator AddExtraPowerup(int n, Vector3 fromPos)
	{

		yield break;
	}

	/// <summary>
	/// A null list hides the hand, and Update stops moving it. Any list restarts from the first
	/// point with t at -0.5.
	/// </summary>
	public void ShowTutorialHand(List<Vector3> posList)
	{
		Debug.Log("SHOW tutorial hand - " + (posList != null));
		this.tutorialHandPosList = posList;
		tutorialHand.gameObject.SetActive(posList != null);
		this.tutorialHandPosAct = 0;
		this.tutorialHandT = -0.50f;
	}

	/// <summary>
	/// Does nothing when the user setting is off. A number copies its bomb timer, value and special
	/// into the display. Null hides it. isVisible and the active state are changed together.
	/// </summary>
	public void SetActualNumber(Number n)
	{
		if (!User.IsActualNumberShow)
		{
			return;
		}

		if (n != null)
		{
			if (!actualNumberDisplay.isVisible)
			{
				actualNumberDisplay.isVisible = true;
				actualNumberDisplay.gameObject.SetActive(true);
			}

			actualNumberDisplay.bombTimer = n.bombTimer;
			actualNumberDisplay.SetGUI(n.numValue, n.special);
		}
		else
		{
			if (actualNumberDisplay.isVisible)
			{
				actualNumberDisplay.isVisible = false;
				actualNumberDisplay.gameObject.SetActive(false);
			}
		}
	}

	public bool HasPauseMenu()
	{
		return this.goPauseMenu.activeSelf;
	}

	/// <summary>
	/// On show the menu is activated first so the slide is visible. On hide it is deactivated only
	/// after the buttons slide back. The slide takes 0.5 s through Util.Berp2, and the end
	/// positions are set exactly afterward.
	/// </summary>
	public IEnumerator ShowPauseMenu(bool show)
	{
		if (show)
		{
			goPauseMenu.SetActive(true);
		}

		// The life highlights mark that leaving costs a life. They show only when lives apply and
		// the level has started.
		goPauseMenuMenuLifeHighLight.SetActive(!User.HasIAP_RemoveLives && Gamelogic.Instance.gameMode.IsStarted());
		goPauseMenuRestartLifeHighLight.SetActive(!User.HasIAP_RemoveLives && Gamelogic.Instance.gameMode.IsStarted());

		Vector3 pos1 = goBtnMenu.transform.localPosition;
		Vector3 pos2 = goBtnRestart.transform.localPosition;

		Vector3 endPosBtn1 = Vector3.zero;
		Vector3 endPosBtn2 = Vector3.zero;

		if (show)
		{
			pos1 = new Vector3(0, 0, pos1.z);
			pos2 = new Vector3(0, 0, pos2.z);
			endPosBtn1 = new Vector3(0, -215, pos1.z);
			endPosBtn2 = new Vector3(120, -215, pos2.z);

		}
		else
		{
			pos1 = new Vector3(0, -215, pos1.z);
			pos2 = new Vector3(120, -215, pos2.z);
			endPosBtn1 = new Vector3(0, 0, pos1.z);
			endPosBtn2 = new Vector3(0, 0, pos2.z);
		}

		float t = 0;
		while (t < 1)
		{
			t += Gamelogic.DeltaTime * 2;

			goBtnMenu.transform.localPosition = Util.Berp2(pos1, endPosBtn1, Mathf.Clamp01(t));
			goBtnRestart.transform.localPosition = Util.Berp2(pos2, endPosBtn2, Mathf.Clamp01(t));


			yield return 0;
		}
		goBtnMenu.transform.localPosition = endPosBtn1;
		goBtnRestart.transform.localPosition = endPosBtn2;

		if (!show) goPauseMenu.SetActive(false);
	}


	/// <summary>
	/// When leaving would cost a life, it closes the pause menu, pauses and asks through the shared
	/// confirm dialog. Otherwise it goes straight to OnBtnMenuOk. The callbacks are reassigned each
	/// time because restart uses the same dialog.
	/// </summary>
	IEnumerator OnBtnBackToMenu()
	{
		if (!User.HasIAP_RemoveLives && Gamelogic.Instance.gameMode.IsStarted())
		{
			Gamelogic.Instance.StartCoroutine(ShowPauseMenu(false));

			Gamelogic.Instance.PauseGame();

			GUI2D.Instance.guiConfirmRestart.OnCloseAction = OnBtnMenuCancel;
			GUI2D.Instance.guiConfirmRestart.OnRestart = OnBtnMenuOk;
			yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiConfirmRestart.Show());
		}
		else
		{
			yield return Gamelogic.Instance.StartCoroutine(OnBtnMenuOk());
		}
	}

	/// <summary>
	/// Hides the confirm dialog even when it was never opened. A started level adds a play count
	/// and consumes one life, then the HUD hides, the game resumes and state switches to menu.
	/// </summary>
	IEnumerator OnBtnMenuOk()
	{
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiConfirmRestart.Hide());

		// consume life for the fair play
		if (Gamelogic.Instance.gameMode.IsStarted())
		{
			int pc = User.Get_DEBUG_LevelPlayCounts(Gamelogic.Instance.gameMode.GetLevelData().name);
			User.Set_DEBUG_LevelPlayCounts(Gamelogic.Instance.gameMode.GetLevelData().name, pc + 1);

			User.ConsumeLives(1);
		}

		yield return Gamelogic.Instance.StartCoroutine(Hide());
		Gamelogic.Instance.ResumeGame();
		Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
	}

	/// <summary>
	/// Clearing inputEnabled first makes a repeated close request skip this body.
	/// </summary>
	IEnumerator OnBtnMenuCancel()
	{
		if (GUI2D.Instance.guiConfirmRestart.inputEnabled)
		{
			GUI2D.Instance.guiConfirmRestart.inputEnabled = false;

			Gamelogic.Instance.ResumeGame();
			yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiConfirmRestart.Hide());
		}
	}

	/// <summary>
	/// Same decision as OnBtnBackToMenu, but it wires the dialog to the restart callbacks.
	/// </summary>
	IEnumerator OnBtnRestart()
	{
		if (!User.HasIAP_RemoveLives && Gamelogic.Instance.gameMode.IsStarted())
		{
			Gamelogic.Instance.StartCoroutine(ShowPauseMenu(false));

			Gamelogic.Instance.PauseGame();

			GUI2D.Instance.guiConfirmRestart.OnCloseAction = OnRestartCancel;
			GUI2D.Instance.guiConfirmRestart.OnRestart = OnRestartOk;
			yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiConfirmRestart.Show());
		}
		else
		{
			yield return Gamelogic.Instance.StartCoroutine(OnRestartOk());
		}
	}

	/// <summary>
	/// Consumes a life only for a started level, then restarts the same level if lives remain or
	/// lives do not apply. Otherwise it shows the no-more-lives dialog, whose two callbacks resume
	/// the game.
	/// </summary>
	IEnumerator OnRestartOk()
	{
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiConfirmRestart.Hide());
		if (Gamelogic.Instance.gameMode.IsStarted())
		{
			// consume life for the fair play
			int pc = User.Get_DEBUG_LevelPlayCounts(Gamelogic.Instance.gameMode.GetLevelData().name);
			User.Set_DEBUG_LevelPlayCounts(Gamelogic.Instance.gameMode.GetLevelData().name, pc + 1);

			User.ConsumeLives(1);
		}

		if (User.Lives > 0 || User.HasIAP_RemoveLives)
		{
			yield return Gamelogic.Instance.StartCoroutine(Hide());

			Gamelogic.Instance.ResumeGame();

			Gamelogic.Instance.StartLevel(Gamelogic.Instance.gameMode.GetLevelData());
		}
		else
		{
			yield return Gamelogic.Instance.StartCoroutine(Hide());

			GUI2D.Instance.guiNoMoreLives.OnCloseAction = OnNoMoreLivesClose;
			GUI2D.Instance.guiNoMoreLives.onVideoFinished = OnNoMoreLivesVideoFinished;
			yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Show());
		}
	}

	IEnumerator OnRestartCancel()
	{
		if (GUI2D.Instance.guiConfirmRestart.inputEnabled)
		{
			Gamelogic.Instance.ResumeGame();
			yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiConfirmRestart.Hide());
		}
	}

	/// <summary>
	/// Grants one life, closes the dialog and restarts the same level.
	/// </summary>
	IEnumerator OnNoMoreLivesVideoFinished()
	{
		// one extra life
		User.AddLives(1);

		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());

		Gamelogic.Instance.ResumeGame();
		Gamelogic.Instance.StartLevel(Gamelogic.Instance.gameMode.GetLevelData());
	}

	/// <summary>
	/// Closes the dialog, resumes and returns to the menu without restarting.
	/// </summary>
	IEnumerator OnNoMoreLivesClose()
	{
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());

		Gamelogic.Instance.ResumeGame();
		Gamelogic.Instance.ChangeState(Gamelogic.eState.menu);
	}

	/// <summary>
	/// The loop strips stretch with screen width. Example: a width of 1080 gives 340 for the bottom
	/// loop and 830 for both side loops.
	/// </summary>
	public override void OnGUILayoutChanged()
	{
		base.OnGUILayoutChanged();

		Vector3 scale;
		scale = goBottomLoop.transform.localScale;
		scale.x = Gamelogic.GetScreenWidth() - 740;
		goBottomLoop.transform.localScale = scale;

		scale = goSideBottomLoop.transform.localScale;
		scale.x = Gamelogic.GetScreenWidth() - 250;
		goSideBottomLoop.transform.localScale = scale;

		scale = goSideBottomLoopAnim.transform.localScale;
		scale.x = Gamelogic.GetScreenWidth() - 250;
		goSideBottomLoopAnim.transform.localScale = scale;
	}

	/// <summary>
	/// Only the call that makes the queue non-empty starts playback. Later types wait until
	/// ShowIngameMessage works through the queue.
	/// </summary>
	public void AddIngameMessage(GUI_IngameMessage.eType type)
	{
		if (ingameMessages.Contains(type)) return;

		ingameMessages.Add(type);
		if (ingameMessages.Count == 1)
		{
			StartCoroutine(ShowIngameMessage(type));
		}
	}
	IEnumerator ShowIngameMessage(GUI_IngameMessage.eType type)
	{
		// The loop message has first-time handling, and only in general mode. The tutorial popup
		// appears once, before the loop feature's unlock level.
		if (type == GUI_IngameMessage.eType.loop && Gamelogic.Instance.gameMode.GetLevelData().mode == LevelData.eModeType.general)
		{
			if (!User.TutorialLoopShown)
			{
				User.TutorialLoopShown = true;
				// The popup shows only while the last unlocked level is below the loop unlock
				// level and the first-look content belongs to this level. The flag is set before
				// the checks, so it is attempted once.
				if (User.LastUnlockedLevel < LevelDatas.GetLevelDataByName(NewContent.GetNewContent(eNewContent.loop).UnlockLevelName).levelIdx)
				{
					HideFeedbacks();
					NewContent nc = NewContent.GetNewContent(eNewContent.loopFirstlook);
					if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, Gamelogic.Instance.gameMode.GetLevelData()))
					{
						List<GameObject> objList = new List<GameObject>();

						yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, objList, true));
					}
				}
			}
			// Runs for every loop message in general mode, not only the first.
			PlayLoopAnim();
		}

		// The message has no parent, so this local position is its world position.
		GUI_IngameMessage msg = GameObject.Instantiate<GUI_IngameMessage>(p_IngameMessagePrefab);
		msg.transform.localPosition = new Vector3(0, 0, -20);
		yield return GUI2D.Instance.StartCoroutine(msg.Show(type));

		// After the message finishes it leaves the queue, and the next one starts from index 0.
		// The this != null test uses Unity's destroyed-object check to stop the chain.
		if (ingameMessages.Contains(type)) ingameMessages.Remove(type);

		if (ingameMessages.Count > 0 && this != null)
		{
			StartCoroutine(ShowIngameMessage(ingameMessages[0]));
		}
	}



	/// <summary>
	/// Stop before Play restarts the default clip from its start.
	/// </summary>
	public void PlayLoopAnim()
	{
		if (animLoop != null)
		{
			animLoop.Stop();
			animLoop.Play();
		}
	}

	/// <summary>
	/// Per-level tutorial steps chosen by level name and move index. Each popup also requires its
	/// NewContent entry to belong to this level, and nothing runs until the HUD has finished
	/// showing.
	/// </summary>
	public IEnumerator ShowTutorial(LevelData ld, int move)
	{
		if (isShownedIngameGUI)
		{
			switch (ld.name)
			{
				case "tutorial_final_01_teszt":
					{
						if (move == 0)
						{
							NewContent nc = NewContent.GetNewContent(eNewContent.tutorial1);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, Gamelogic.Instance.gameMode.GetLevelData()))
							{
								// Goal 0 stays hidden at move 0 and is shown with a highlight at
								// move 3.
								goalComponents[0].gameObject.SetActive(false);

								yield return StartCoroutine(GUI2D.Instance.guiTutorialPopup.Show(nc));
							}
						}
						else if (move == 3)
						{
							NewContent nc = NewContent.GetNewContent(eNewContent.tutorial_1_target);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, Gamelogic.Instance.gameMode.GetLevelData()))
							{
								goalComponents[0].gameObject.SetActive(true);
								yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject> { goalComponents[0].gameObject }, true));
							}
						}
					}
					break;

				case "KZ_Tut_Lvl_2":
					{
						if (move == 0) HideFeedbacks();
						else if (move == 2) HideFeedbacks();
					}
					break;

				case "KZ_Tut_Lvl_4":
					{
						if (move == 0) HideFeedbacks();
						else if (move == 2) HideFeedbacks();
					}
					break;


				case "KZ_Tut_loop":
				case "anu_tut_loop1":
					{
						if (move == 0)
						{
							HideFeedbacks();
							NewContent nc = NewContent.GetNewContent(eNewContent.loop2);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, Gamelogic.Instance.gameMode.GetLevelData()))
							{
								Gamelogic.Instance.gameMode.EnableInput(true);

								List<GameObject> fixedGOs = new List<GameObject>();
								// The fixed connection cells for move 0 are sorted by world y,
								// lowest first, then the hand is appended. The popup receives them
								// as the objects to keep visible.
								foreach (var ci in ld.fixConnectionsPerMove[0])
								{
									fixedGOs.Add(Gamelogic.Instance.gameMode.table.GetNumber(ci).gameObject);
								}

								fixedGOs.Sort(
									delegate (GameObject go1, GameObject go2)
									{
										return go1.transform.position.y.CompareTo(go2.transform.position.y);
									}
								);


								fixedGOs.Add(tutorialHand.gameObject);
								yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, fixedGOs));



							}
						}
						else if (move == 2)
						{
							// The feedback popup is shown only until the level has been completed
							// once.
							if (!User.IsLevelCompleted(ld.levelIdx))
							{
								HideFeedbacks();
								yield return GUI2D.Instance.StartCoroutine(ShowFeedbackPopup(1));
							}
						}
					}
					break;

				case "zsoo_03_5x5_wall":
					{
						if (move == 1)
						{
							if (!User.IsLevelCompleted(ld.levelIdx))
							{
								HideFeedbacks();
								yield return GUI2D.Instance.StartCoroutine(ShowFeedbackPopup(1));
							}
						}
					}
					break;


				case "zsoo_easy_falling_01_4x4":
					{
						if (move == 0)
						{
							HideFeedbacks();
							NewContent nc = NewContent.GetNewContent(eNewContent.falling_item);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, Gamelogic.Instance.gameMode.GetLevelData()))
							{
								Gamelogic.Instance.gameMode.EnableInput(true);

								List<GameObject> fixedGOs = new List<GameObject>();
								foreach (var ci in ld.fixConnectionsPerMove[0])
								{
									fixedGOs.Add(Gamelogic.Instance.gameMode.table.GetNumber(ci).gameObject);
								}

								fixedGOs.Sort(
									delegate (GameObject go1, GameObject go2)
									{
										return go1.transform.position.y.CompareTo(go2.transform.position.y);
									}
								);


								fixedGOs.Add(tutorialHand.gameObject);
								yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, fixedGOs));



							}
						}
						else if (move == 1)
						{
							if (!User.IsLevelCompleted(ld.levelIdx))
							{
								HideFeedbacks();
								yield return GUI2D.Instance.StartCoroutine(ShowFeedbackPopup(1));
							}
						}
					}
					break;

				case "anu_tut_powerupShuffle":
					{
						if (move == 0)
						{
							HideFeedbacks();

							if (User.TutorialShuffleShown == false)
							{
								// The seen flag is set before the 1 s wait, so this popup shows
								// once. HasTutorialShuffle blocks cancelling, and the callback
								// starts the button highlight.
								User.TutorialShuffleShown = true;
								NewContent nc = NewContent.GetNewContent(eNewContent.powerup_shuffle);
								if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
								{
									List<GameObject> gos = new List<GameObject>();
									gos.Add(btnPowerupShuffle.gameObject);

									yield return new WaitForSeconds(1);


									Gamelogic.Instance.gameMode.HasTutorialShuffle = true;
									yield return StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, gos, false, delegate
									{
										animShuffleTutorial.gameObject.SetActive(true);

										animShuffleTutorial.Play();

									}));

								}
							}
						}
					}
					break;

				case "anu_tut_powerupHammer":

					if (move == 0)
					{
						HideFeedbacks();

						if (User.TutorialHammerShown == false)
						{
							User.TutorialHammerShown = true;
							NewContent nc = NewContent.GetNewContent(eNewContent.powerup_hammer);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								List<GameObject> gos = new List<GameObject>();
								gos.Add(btnPowerupHammer.gameObject);

								yield return new WaitForSeconds(1);

								Gamelogic.Instance.gameMode.HasTutorialHammer = true;
								yield return StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, gos, false, delegate
								{
									animHammerTutorial.gameObject.SetActive(true);

									animHammerTutorial.Play();
								}));
							}
						}
					}
					else
					{
						// Any other move also marks the hammer tutorial as seen.
						User.TutorialHammerShown = true;
					}
					break;

				case "anu_tut_powerupJoker":

					if (move == 0)
					{
						HideFeedbacks();
						NewContent nc = NewContent.GetNewContent(eNewContent.powerup_joker);
						if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
						{
							List<GameObject> gos = new List<GameObject>();
							gos.Add(btnPowerupJoker.gameObject);

							yield return new WaitForSeconds(1);

							Gamelogic.Instance.gameMode.HasTutorialJoker = true;

							yield return StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, gos, false, delegate
							{
								animJokerTutorial.gameObject.SetActive(true);

								animJokerTutorial.Play();

							}));

						}

						Gamelogic.Instance.gameMode.EnableInput(true);

						// The hand walks numbers[0,2] through numbers[4,2], and the same cells
						// become the required connection. OnPlayerConnectionChanged then runs
						// after the new fixed connection is set.
						List<Vector3> posList = new List<Vector3>();
						List<CellIndex> posCIList = new List<CellIndex>();
						for (int i = 0; i < 5; i++)
						{
							posList.Add(Gamelogic.Instance.gameMode.table.numbers[i, 2].transform.position);
							posCIList.Add(Gamelogic.Instance.gameMode.table.numbers[i, 2].cell);
						}
						Gamelogic.Instance.gameMode.lastShowedMove = 999;
						ShowTutorialHand(posList);
						Gamelogic.Instance.gameMode.actualTutorialFixConnection = posCIList;

						Gamelogic.Instance.gameMode.OnPlayerConnectionChanged();

						User.TutorialJokerShown = true;
					}
					break;

				case "anu_destr_01":
					{
						if (move == 0)
						{
							HideFeedbacks();
							NewContent nc = NewContent.GetNewContent(eNewContent.destructable_wall);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								List<GameObject> gos = new List<GameObject>();

								// Every starting cell whose special is destructible_1 is
								// highlighted, and the hand is hidden.
								foreach (var sd in ld.startTableSettings)
								{
									if (sd.Value.special == Number.eSpecial.destructible_1)
									{
										gos.Add(Gamelogic.Instance.gameMode.table.GetNumber(sd.Key).transform.gameObject);
									}
								}

								ShowTutorialHand(null);
								yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, gos, true));
							}
						}
						else if (move == 1)
						{
							HideFeedbacks();

							NewContent nc = NewContent.GetNewContent(eNewContent.newgoal_wall);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject> { goalComponents[0].gameObject }, true));
							}
						}
					}
					break;

				case "anu_01_apple":
					{
						if (move == 0)
						{
							HideFeedbacks();

							NewContent nc = NewContent.GetNewContent(eNewContent.double_goals);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								goalComponents[0].gameObject.SetActive(true);
								goalComponents[1].gameObject.SetActive(true);
								yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject> { goalComponents[0].gameObject, goalComponents[1].gameObject }, true));
							}
						}
					}
					break;

				case "zsoo_tut_collectnumber":
					{
						if (move == 0)
						{
							HideFeedbacks();

							NewContent nc = NewContent.GetNewContent(eNewContent.newgoal_collectnumbers);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								yield return new WaitForSeconds(0.5f);
								yield return StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject> { goalComponents[0].gameObject }, true));
							}
						}
					}
					break;

				case "zsoo_tut_collectblaster":
					{
						if (move == 0)
						{
							HideFeedbacks();

							NewContent nc = NewContent.GetNewContent(eNewContent.newgoal_collectblasters);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								yield return new WaitForSeconds(0.5f);
								yield return StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject> { goalComponents[0].gameObject }, true));
							}
						}
					}
					break;

				case "anu_tut_bomb":
					{
						if (move == 0)
						{
							HideFeedbacks();

							NewContent nc = NewContent.GetNewContent(eNewContent.bomb);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								// Input is off during the first bomb popup and turned back on for
								// the next moves.
								Gamelogic.Instance.gameMode.EnableInput(false);

								yield return StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject> { Gamelogic.Instance.gameMode.table.numbers[1, 1].gameObject, Gamelogic.Instance.gameMode.table.numbers[4, 1].gameObject }, true));
							}
						}
						else if (move == 1)
						{
							HideFeedbacks();

							NewContent nc = NewContent.GetNewContent(eNewContent.bomb2);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								Gamelogic.Instance.gameMode.EnableInput(true);

								List<GameObject> fixedGOs = new List<GameObject>();
								foreach (var ci in ld.fixConnectionsPerMove[move])
								{
									fixedGOs.Add(Gamelogic.Instance.gameMode.table.GetNumber(ci).gameObject);
								}

								fixedGOs.Sort(
									delegate (GameObject go1, GameObject go2)
									{
										return go1.transform.position.y.CompareTo(go2.transform.position.y);
									}
								);

								fixedGOs.Add(tutorialHand.gameObject);
								// Unlike the other steps, this popup is started without waiting,
								// so the coroutine ends while it is still showing.
								GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, fixedGOs));
							}
						}
						else if (move == 2)
						{
							HideFeedbacks();

							NewContent nc = NewContent.GetNewContent(eNewContent.bomb3);
							if (nc != null && NewContent.IsNewContentOnLevel(nc.ID, ld))
							{
								Gamelogic.Instance.gameMode.EnableInput(true);
								yield return StartCoroutine(GUI2D.Instance.guiTutorialSimplePopup.Show(nc, new List<GameObject>(), true));
							}
						}
					}
					break;

			}
		}
	}

	/// <summary>
	/// Flashes tier 0's arc starting from the level-1 long chain colour. The other two methods do
	/// the same for tiers 1 and 2.
	/// </summary>
	public void FlashConnectionArc1()
	{
		StartCoroutine(FlashArc(connectionArcs[0].gameObject.GetComponent<MeshRenderer>().material, Gamelogic.Instance.LongChainIndicatorColorLvl1));
	}

	public void FlashConnectionArc2()
	{
		StartCoroutine(FlashArc(connectionArcs[1].gameObject.GetComponent<MeshRenderer>().material, Gamelogic.Instance.LongChainIndicatorColorLvl2));
	}

	public void FlashConnectionArc3()
	{
		StartCoroutine(FlashArc(connectionArcs[2].gameObject.GetComponent<MeshRenderer>().material, Gamelogic.Instance.LongChainIndicatorColorLvl3));
	}

	/// <summary>
	/// Pulses the colour toward white and back twice, each half taking about 0.1 s at speed 10. t
	/// carries over between halves, and Lerp clamps overshoot. The base colour is set again at the
	/// end.
	/// </summary>
	IEnumerator FlashArc(Material mat, Color oCol)
	{
		float speed = 10;
		int iterations = 2;
		float t = 0;

		for (int i = 0; i < iterations; i++)
		{
			while (t <= 1)
			{
				mat.SetColor("_Color", Color.Lerp(oCol, Color.white, t));
				t += Time.deltaTime * speed;
				yield return 0;
			}
			while (t > 0)
			{
				mat.SetColor("_Color", Color.Lerp(oCol, Color.white, t));
				t -= Time.deltaTime * speed;
				yield return 0;
			}
		}

		mat.SetColor("_Color", oCol);
	}
}
