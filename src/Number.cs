/*
 * Drives one board piece: a numbered circle that can carry special flags (wall, bomb, ways, joker,
 * blasters, falling item, destructible layers), together with its visuals, animations and
 * after-move rules. Init places it, and Set or SetGUI give it a value and special. Update then
 * eases its scale, outline size and highlight pulse every frame, while RefreshVisuals rebuilds
 * colors and turns each special visual on or off from the current flags. When a connection
 * completes, OnConnected consumes the piece's special and may hide it; afterwards
 * UpdateBombAfterMove and UpdateDestructibleAfterMove count down bomb timers and peel destructible
 * layers. Game state, colors, achievement counters and analytics are reached through
 * Gamelogic.Instance, AchievementData and PluginManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Number : MonoBehaviour {
	/// <summary>
	/// Bit flags, so one piece can hold several specials at once; bits 0 to 9 are piece kinds and
	/// bits 27 to 30 are destructible layers, which UpdateDestructibleAfterMove steps down one at a
	/// time from 4 to 3 to 2 to 1 to none.
	/// </summary>
	[Flags]
	public enum eSpecial {
		none						= 0,
		// walls
		wall						= 1 << 0,
		// bomb
		bomb						= 1 << 1,
		// way
		horizontal_way	= 1 << 2,
		vertical_way		= 1 << 3,
		// joker
		helper_joker		= 1 << 4,
		// blaster
		blaster_hor			= 1 << 5,
		blaster_vert		= 1 << 6,
		blaster_round		= 1 << 7,
		blaster_cross		= 1 << 8,
		// falling
		falling_item		= 1 << 9,
		// destructible
		destructible_1	= 1 << 27,
		destructible_2	= 1 << 28,
		destructible_3	= 1 << 29,
		destructible_4	= 1 << 30,
	}

	public MeshRenderer circle;
	public MeshRenderer outerCircle;
	public TextMesh text;

	/// <summary>
	/// Current set of special flags; most checks below either test single bits with HasSpecial or
	/// require an exact match with HasOnlySpecial.
	/// </summary>
	[SerializeField, EnumFlags] public eSpecial special;
	/// <summary>
	/// Flags held just before the last change made by Set or OnConnected; OnConnected reads it to
	/// tell a piece that just lost its last destructible layer from an ordinary plain piece.
	/// </summary>
	[SerializeField, EnumFlags] public eSpecial specialWas;

	[HideInInspector] public int numValue;
	/// <summary>
	/// Captured in Awake from the circle's local x scale.
	/// </summary>
	[HideInInspector] public float size;
	/// <summary>
	/// Holds 0 or 1; Select and DeSelect return early when it already holds the wanted value.
	/// </summary>
	[HideInInspector] public int selected;
	[HideInInspector] public bool isPlayedNow;
	[HideInInspector] public bool isCountedNow;
	[HideInInspector] public bool isVisible;

	Transform	tr;
	Vector3		pos;
	Vector3		posNeed;
	float			scale;
	float			scaleNeed;
	float			scaleNeedBounce;
	Color			color;
	Color			colorSelected;
	/// <summary>
	/// Negative means the highlight pulse is off; zero or more means on, and Update then eases it
	/// toward a sine wave between 0 and 1 and repaints every frame.
	/// </summary>
	float			highlightingEffect = 0;
	/// <summary>
	/// Current outline ring scale and its target; Update closes part of the gap each frame, while
	/// Select, DeSelect, Highlight, Set and RefreshVisuals change the target.
	/// </summary>
	float			outerCircleScale;
	float			outerCircleScaleNeed;
	/// <summary>
	/// When set, RefreshVisuals hides the outline ring and grays the circle and text.
	/// </summary>
	bool			helperFading = false;

	/// <summary>
	/// When true, Update scales the whole transform, as Anim_Hide(true) requests; otherwise only
	/// defaultVisual and the falling item visual are scaled.
	/// </summary>
	bool			needScalingEverything = false;

	[HideInInspector] public CellIndex cell;

	/// <summary>
	/// Size the piece grows back to in Set; stored by Init.
	/// </summary>
	float defaultScale;

	[HideInInspector] public int dualNumValue1, dualNumValue2;
	[HideInInspector] public int bombTimer;
	[HideInInspector] public int destructible_strength;
	
	public ParticleSystem blasterExplosion_prefab;
	public ParticleSystem selectHighlight_prefab;
	public ParticleSystem bombExplosion_prefab;
	public ParticleSystem hammerBlast_prefab;
	public ParticleSystem blasterCharge_prefab;
	public ParticleSystem blasterCharge2_prefab;
	public ParticleSystem jokerBirth_prefab;
	public ParticleSystem jokerConnect_prefab;
	public ParticleSystem fallingItemComplete_prefab;
	public ParticleSystem loopHelper_prefab;

	public Transform				defaultVisual;
	public Transform				specialVisual;
	public BombVisual				specialVisual_Bomb;
	public HorizontalVisual	specialVisual_HorizontalWay;
	public DestructibleVisual specialVisual_Destructible1;
	public DestructibleVisual specialVisual_Destructible2;
	public DestructibleVisual specialVisual_Destructible3;
	public GameObject				specialVisual_Wall;
	public GameObject				specialVisual_Joker;
	public BlasterVisual		specialVisual_BlasterHorizontal;
	public BlasterVisual		specialVisual_BlasterVertical;
	public BlasterVisual		specialVisual_BlasterRound;
	public BlasterVisual		specialVisual_BlasterCross;
	public GameObject				specialVisual_fallingItem;

	public float blasterCharacterSize;
	/// <summary>
	/// Replaced in Awake by the text's own character size, so RefreshVisuals can restore it after a
	/// blaster enlarged the text.
	/// </summary>
	float defaultCharacterSize = 14;

	/// <summary>
	/// Two pieces count as equal when they sit in the same cell, and the hash code below matches,
	/// so hash-based collections treat pieces by grid position.
	/// </summary>
	public override bool Equals(object o)
	{
		Number n = (Number)o;

		return cell.Equals(n.cell);
	}

	public override int GetHashCode()
	{
		return cell.GetHashCode();
	}

	/// <summary>
	/// True for a plain piece or one whose flags are exactly bomb, exactly horizontal_way or
	/// exactly vertical_way; any combination of flags is not shuffled.
	/// </summary>
	public bool CanShuffle()
	{
		return (special == eSpecial.none || HasOnlySpecial(eSpecial.bomb) || HasOnlySpecial(eSpecial.horizontal_way) || HasOnlySpecial(eSpecial.vertical_way));
	}

	/// <summary>
	/// Walls are never blasted, and neither is a piece whose only flag is falling_item; a falling
	/// item combined with another flag can still be blasted.
	/// </summary>
	public bool CanBeBlasted()
	{
		return !HasOnlySpecial(eSpecial.falling_item) && !HasSpecial(eSpecial.wall);
	}

	/// <summary>
	/// Jokers, every destructible level, falling items and walls are all excluded, whatever else
	/// they carry.
	/// </summary>
	public bool CanBeHammered()
	{
		return !HasSpecial(eSpecial.helper_joker) && !HasSpecial(eSpecial.destructible_1) && !HasSpecial(eSpecial.destructible_2)
		&& !HasSpecial(eSpecial.destructible_3) && !HasSpecial(eSpecial.destructible_4) && !HasSpecial(eSpecial.falling_item) && !HasSpecial(eSpecial.wall);
	}

	/// <summary>
	/// Only a piece with no flags at all can become a joker.
	/// </summary>
	public bool CanBeJokered()
	{
		return (special == eSpecial.none);
	}

	/// <summary>
	/// Walls and any destructible layer keep a piece in place.
	/// </summary>
	public bool CanBeMoved()
	{
		return !HasSpecial(eSpecial.destructible_1) && !HasSpecial(eSpecial.destructible_2)
		&& !HasSpecial(eSpecial.destructible_3) && !HasSpecial(eSpecial.destructible_4) && !HasSpecial(eSpecial.wall);
	}

	public bool CanAddScore()
	{
		return !HasSpecial(eSpecial.destructible_1) && !HasSpecial(eSpecial.destructible_2)
		&& !HasSpecial(eSpecial.destructible_3) && !HasSpecial(eSpecial.destructible_4) && !HasSpecial(eSpecial.wall) && !HasSpecial(eSpecial.falling_item) && !HasSpecial(eSpecial.helper_joker);
	}

	public bool IsBlaster()
	{
		return (HasSpecial(eSpecial.blaster_cross) || HasSpecial(eSpecial.blaster_hor) || HasSpecial(eSpecial.blaster_round) || HasSpecial(eSpecial.blaster_vert));
	}

	/// <summary>
	/// Caches the transform and the base sizes before Init or Set use them.
	/// </summary>
	void Awake () {
		tr = transform;
		size = circle.transform.localScale.x;
		defaultCharacterSize = text.characterSize;
	}
	
	/// <summary>
	/// Paints every vertex of the outline ring with the outline color at full alpha; reading
	/// MeshFilter.mesh gives this object its own mesh instance in Unity, so other pieces are not
	/// recolored.
	/// </summary>
	void Start ()
	{
		MeshFilter mf = outerCircle.GetComponent<MeshFilter>();

		List<Color> cols = new List<Color>();
		for (int i = 0; i < mf.mesh.vertices.Length; i++)
		{
			Color c = new Color();
			c.r = Gamelogic.Instance.numberSelectOutline.r;
			c.g = Gamelogic.Instance.numberSelectOutline.g;
			c.b = Gamelogic.Instance.numberSelectOutline.b;
			c.a = 1;
			cols.Add(c);
		}
		mf.mesh.SetColors(cols);
	}
	
	void Update ()
	{
		// Scale work is skipped once scale has settled on its target.
		if (!Mathf.Approximately(scale, scaleNeed))
		{
			// The bounce shrinks by the fraction DeltaTime*30 each frame and stretches the target
			// by (1 + bounce), giving an overshoot that fades out; with DeltaTime 0.016 a bounce
			// of 3 becomes 1.56, then about 0.81, so the target starts near four times scaleNeed
			// and settles on it.
			scaleNeedBounce -= scaleNeedBounce * Gamelogic.DeltaTime * 30;
			scale += (scaleNeed * (1 + scaleNeedBounce) - scale) * Gamelogic.DeltaTime * 10;
			if (needScalingEverything)
				transform.localScale = new Vector3(1, 1, 1) * scale;
			else
			{
				// Only the default look and the falling item are scaled here; the other special
				// visuals keep the scale Init gave specialVisual.
				defaultVisual.localScale = specialVisual_fallingItem.transform.localScale = new Vector3(1, 1, 1) * scale;
			}
		}

		// Exponential ease: each frame closes DeltaTime*10 of the remaining gap, for example 10
		// percent at DeltaTime 0.01.
		outerCircleScale += (outerCircleScaleNeed - outerCircleScale) * Gamelogic.DeltaTime * 10;
		outerCircle.transform.localScale = new Vector3(outerCircleScale, outerCircleScale, outerCircleScale);

		// While the highlight is on, the pulse value eases toward (sin(5t)+1)/2 and RefreshVisuals
		// runs every frame to apply it to color and outline size.
		if (highlightingEffect >= 0)
		{
			highlightingEffect += (((Mathf.Sin(Time.time * 5) + 1)/2) - highlightingEffect) * Gamelogic.DeltaTime * 20;
			RefreshVisuals();
		}
	}

	/// <summary>
	/// Sets both the stored target and the actual position at once, with no animation; MoveTo is
	/// the animated path.
	/// </summary>
	public void SetPosition (Vector3 p)
	{
		posNeed = p;
		tr.localPosition = p;
	}

	/// <summary>
	/// Only the target changes; Update eases the scale toward it.
	/// </summary>
	public void SetScale (float sc)
	{
		scaleNeed = sc;
	}

	/// <summary>
	/// Adding and removing both repaint at once, so the visuals follow the flags.
	/// </summary>
	public void AddSpecial (eSpecial spec)
	{
		special |= spec;
		RefreshVisuals();
	}

	public void RemoveSpecial (eSpecial spec)
	{
		special &= ~spec;
		RefreshVisuals();
	}

	/// <summary>
	/// True when every bit of spec is set, so HasSpecial(eSpecial.none) is always true and a
	/// combined mask needs all of its bits.
	/// </summary>
	public bool HasSpecial (eSpecial spec)
	{
		return ((special & spec) == spec);
	}

	/// <summary>
	/// Exact match: a bomb that is also a horizontal way fails HasOnlySpecial(bomb).
	/// </summary>
	public bool HasOnlySpecial (eSpecial spec)
	{
		return special == spec;
	}

	/// <summary>
	/// Resets the piece for a new cell: clears flags and dual values, shows it at p, and leaves the
	/// default visual and the scale at zero, so a later Set, which targets defaultScale, grows it
	/// in. The bounce is set to 3 only here, so that first growth overshoots; specialVisual is
	/// sized to sc immediately.
	/// </summary>
	public void Init (CellIndex ci, Vector3 p, float sc)
	{
		cell = ci;
		pos = posNeed = p;
		defaultScale = sc;
		scale = 0;
		scaleNeed = sc;
		scaleNeedBounce = 3;
		special = eSpecial.none;
		specialWas = eSpecial.none;
		dualNumValue1 = dualNumValue2 = 0;
		
		gameObject.SetActive(true);
		tr.localPosition = p;
		defaultVisual.localScale = Vector3.zero;
		specialVisual.localScale = Vector3.one * scaleNeed;
		// The target is zeroed after specialVisual has used it, so nothing grows until Set
		// supplies defaultScale.
		scale = scaleNeed = 0;

		isPlayedNow = false;
		
		RefreshVisuals();
	}

	/// <summary>
	/// Gives the piece its value and special; specVal0 is read only for bombs, as the timer.
	/// </summary>
	public void Set(int num, eSpecial spec = eSpecial.none, int specVal0 = 0)
	{
		if (spec == eSpecial.falling_item)
		  Debug.Log("NUMBER SET APPLE");

		numValue = num;
		text.text = numValue + string.Empty;

		bool scaleIn = true;

		// These flags are read before special is replaced, so a piece that currently has
		// destructible 1 to 3, or one being set plain, keeps its current size instead of popping
		// in from zero.
		if (HasSpecial(eSpecial.destructible_1) || HasSpecial(eSpecial.destructible_2) || HasSpecial(eSpecial.destructible_3) || spec == eSpecial.none)
			scaleIn = false;
		if (scaleIn)
			scale = 0;
		scaleNeed = defaultScale;
		

		// Outline target and current value jump to the circle's scale; Highlight(false) below may
		// then set the target to 70 if a highlight was running.
		outerCircleScaleNeed = outerCircleScale = circle.transform.localScale.x;

		helperFading = false;
		Highlight(false);

		// Timer and bomb visual are touched only when the flags actually change, so calling Set
		// again with the same bomb keeps its running timer.
		if (special != spec)
		{
			specialWas = special;
			special = spec;

			if (HasSpecial(eSpecial.bomb))
			{
				// A positive specVal0 is the timer; otherwise Random.Range with ints excludes the
				// upper bound, so the timer is 3, 4 or 5.
				if (specVal0 > 0)
					bombTimer = specVal0;
				else
					bombTimer = UnityEngine.Random.Range(3, 6);
				specialVisual_Bomb.Init(bombTimer);
			}
			else
				specialVisual_Bomb.DeInit();
		}
		// A plain piece always drops the bomb and way visuals, even when its flags did not change.
		if (special == eSpecial.none)
		{	
			specialVisual_Bomb.DeInit();
			specialVisual_HorizontalWay.DeInit();
		}

		Activate();

		RefreshVisuals();
		
	}

	/// <summary>
	/// Works like Set without the scale reset or timer choice: a bomb reuses whatever bombTimer
	/// already holds.
	/// </summary>
	public void SetGUI(int num, eSpecial spec = eSpecial.none)
	{
		numValue = num;
		text.text = numValue + string.Empty;

		helperFading = false;
		Highlight(false);

		if (special != spec)
		{
			special = spec;

			if (HasSpecial(eSpecial.bomb))
			{
				specialVisual_Bomb.Init(bombTimer);
			}
			else
				specialVisual_Bomb.DeInit();
		}
		if (special == eSpecial.none)
		{	
			specialVisual_Bomb.DeInit();
			specialVisual_HorizontalWay.DeInit();
		}

		Activate();

		RefreshVisuals();
	}

	public void Activate()
	{
		gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Resets the whole transform to unit scale, which Anim_Hide(true) may have shrunk, and waits
	/// until Update has grown scale to within 0.01 of its target.
	/// </summary>
	public IEnumerator Anim_Show()
	{
		isVisible = true;
		needScalingEverything = false;

		transform.localScale = Vector3.one;
		while (scale < scaleNeed - 0.01f)
			yield return 0;
	}

	/// <summary>
	/// Sets the target to zero and waits until Update brings scale within 0.01 of it; with
	/// everything true the whole transform shrinks, not just the default visual.
	/// </summary>
	public IEnumerator Anim_Hide(bool everything = false)
	{
		isVisible = false;

		scaleNeed = 0;
		needScalingEverything = everything;
		while (scale > scaleNeed + 0.01f)
			yield return 0;
	}


	/// <summary>
	/// Enlarges the outline target to 89, where DeSelect returns it to 70; RefreshVisuals then
	/// paints the selection color.
	/// </summary>
	public void Select()
	{
		if (selected == 1)
			return;

		selected = 1;
		outerCircleScaleNeed = 89;
		RefreshVisuals();
	}

	public void DeSelect()
	{
		if (selected == 0)
			return;

		selected = 0;
		outerCircleScaleNeed = 70;
		RefreshVisuals();
	}

	/// <summary>
	/// Guard shared by SelectEffect and DeselectEffect, so each effect is started or stopped once.
	/// </summary>
	int selectedEffect = 0;
	public void SelectEffect (CellIndex c)
	{
		if (selectedEffect == 1)
			return;
		selectedEffect = 1;

		// Blaster checks run in this order and only the first match plays; a plain or other
		// special piece gets a one-second particle burst under defaultVisual instead.
		if (HasSpecial(eSpecial.blaster_hor))
		{
			specialVisual_BlasterHorizontal.PlaySelectEffect(c);
		}
		else if (HasSpecial(eSpecial.blaster_vert))
		{
			specialVisual_BlasterVertical.PlaySelectEffect(c);
		}
		else if (HasSpecial(eSpecial.blaster_round))
		{
			specialVisual_BlasterRound.PlaySelectEffect(c);
		}
		else if (HasSpecial(eSpecial.blaster_cross))
		{
			specialVisual_BlasterCross.PlaySelectEffect(c);
		}
		else
		{
			ParticleSystem p = Instantiate(selectHighlight_prefab) as ParticleSystem;
			p.transform.parent = defaultVisual;
			p.transform.localPosition = selectHighlight_prefab.transform.localPosition;
			Destroy(p.gameObject, 1);
		}
	}

	/// <summary>
	/// Only blasters have an effect to stop; the plain particle burst removes itself.
	/// </summary>
	public void DeselectEffect (CellIndex c)
	{
		if (selectedEffect == 0)
			return;
		selectedEffect = 0;

		if (HasSpecial(eSpecial.blaster_hor))
		{
			specialVisual_BlasterHorizontal.StopSelectEffect(c);
		}
		else if (HasSpecial(eSpecial.blaster_vert))
		{
			specialVisual_BlasterVertical.StopSelectEffect(c);
		}
		else if (HasSpecial(eSpecial.blaster_round))
		{
			specialVisual_BlasterRound.StopSelectEffect(c);
		}
		else if (HasSpecial(eSpecial.blaster_cross))
		{
			specialVisual_BlasterCross.StopSelectEffect(c);
		}
	}

	bool isShaking = false;
	Vector3 shakeOPos;
	/// <summary>
	/// Disabling restores the position saved when shaking began; enabling starts a shake coroutine
	/// only once and only on an active object, since Unity cannot start coroutines on an inactive
	/// one.
	/// </summary>
	public void Shake (bool enabled, float intensity = 1.75f)
	{
		if (!enabled)
		{
			if (isShaking)
			{
				transform.localPosition = shakeOPos;
			}

			isShaking = false;
			return;
		}

		if (enabled && !isShaking && gameObject.activeInHierarchy)
		{
			isShaking = true;
			StartCoroutine(Shake_Co(intensity));
		}
	}

	IEnumerator Shake_Co (float intensity)
	{
		// Base position is captured once per shake, so each jitter is measured from it and offsets
		// do not accumulate.
		shakeOPos = transform.localPosition;
		float speed = 0.015f;

		while (isShaking)
		{
			Vector3 p = shakeOPos;
			// z follows the current position, so only x and y jitter, each by a random amount
			// within plus or minus intensity every 0.015 seconds.
			p.z = transform.localPosition.z;
			transform.localPosition = p + new Vector3(UnityEngine.Random.Range(-intensity, intensity), UnityEngine.Random.Range(-intensity, intensity), 0);
			yield return new WaitForSeconds(speed);
		}

		yield break;
	}

	/// <summary>
	/// Switching on starts the pulse at 0 and switching off sets -1; repeated calls with the same
	/// state return early. The outline target returns to 70 either way.
	/// </summary>
	public void Highlight (bool h)
	{
		if (highlightingEffect >= 0 && h)
			return;

		if (highlightingEffect < 0 && !h)
			return;

		highlightingEffect = h ? 0 : -1;
		outerCircleScaleNeed = 70;
		RefreshVisuals();
	}

	/// <summary>
	/// Repaints only when the fade state actually changes.
	/// </summary>
	public void SetHelperFade (bool fade)
	{
		if (helperFading == fade)
			return;

		helperFading = fade;
		RefreshVisuals();
	}
	
	/// <summary>
	/// Set by OnConnected for a destructible piece, then read and always cleared by
	/// UpdateDestructibleAfterMove.
	/// </summary>
	bool toRemoveDestructibleAfterMove = false;
	/// <summary>
	/// Read once per tick by CycleRandomNumbers.
	/// </summary>
	bool stopCycleRandomNumbers = false;
	/// <summary>
	/// Consumes this piece's special when it is part of a completed connection. A lone bomb or
	/// blaster loses its flag here; destructible pieces only mark themselves and leave the layer
	/// removal to UpdateDestructibleAfterMove; plain, way and bomb pieces are hidden.
	/// </summary>
	public IEnumerator OnConnected ()
	{
		specialWas = special;

		// BOMB
		if (HasOnlySpecial(eSpecial.bomb))
		{
			// Defusing a lone bomb clears its flag, so the collect step below sees a plain piece
			// and hides it.
			RemoveSpecial(eSpecial.bomb);
			specialVisual_Bomb.PlayOnConnectedAnimation();

            AchievementData.BombsDefused++;
            // Achievement progress is a percentage of the target count: 5 defused bombs report 50
            // for Defuser, 20 for Reckless and 10 for Fearless.
            PluginManager.social.ReportAchievement(eAchievement.Defuser, AchievementData.BombsDefused / 10f * 100);
            PluginManager.social.ReportAchievement(eAchievement.Reckless, AchievementData.BombsDefused / 25f * 100);
            PluginManager.social.ReportAchievement(eAchievement.Fearless, AchievementData.BombsDefused / 50f * 100);
		}

		// BLASTER
		else if (HasOnlySpecial(eSpecial.blaster_cross))
		{
			// Blaster goals are refreshed with a one-piece list holding only this piece.
			List<Number> conn = new List<Number>();
			conn.Add(this);

			Gamelogic.Instance.gameMode.Conn_RefreshBlasterGoals(conn);
			RemoveSpecial(eSpecial.blaster_cross);
			// The hide runs on Gamelogic so it keeps going even if this object becomes inactive,
			// while the special-item handling is awaited here.
			Gamelogic.Instance.StartCoroutine(Anim_Hide());
			yield return StartCoroutine(Gamelogic.Instance.gameMode.Conn_OnSpecialItemUsed(this, eSpecial.blaster_cross));

            AchievementData.BlastersTriggered++;
            PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl1, AchievementData.BlastersTriggered / 20f * 100);
            PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl2, AchievementData.BlastersTriggered / 50f * 100);
            PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl3, AchievementData.BlastersTriggered / 100f * 100);
            Dictionary<string, string> analParams = new Dictionary<string, string>();
            analParams.Add("Level", Gamelogic.Instance.gameMode.GetLevelData().levelMapId.ToString());
            analParams.Add("Type", "Cross blaster");
            PluginManager.analytics.TrackEvent(eEvent.BlasterUsed, analParams, false);
		}
		else if (HasOnlySpecial(eSpecial.blaster_hor))
		{
			List<Number> conn = new List<Number>();
			conn.Add(this);
			
			Gamelogic.Instance.gameMode.Conn_RefreshBlasterGoals(conn);
			RemoveSpecial(eSpecial.blaster_hor);
			Gamelogic.Instance.StartCoroutine(Anim_Hide());
			yield return StartCoroutine(Gamelogic.Instance.gameMode.Conn_OnSpecialItemUsed(this, eSpecial.blaster_hor));

			// For the horizontal, vertical and round blasters the counters and analytics are
			// updated only when the game is not over after the blast; the cross blaster branch
			// updates them without this check.
			if (Gamelogic.Instance.gameMode.GetGameOverState() == eGameOverState.none)
			{
				AchievementData.BlastersTriggered++;
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl1, AchievementData.BlastersTriggered / 20f * 100);
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl2, AchievementData.BlastersTriggered / 50f * 100);
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl3, AchievementData.BlastersTriggered / 100f * 100);
	            Dictionary<string, string> analParams = new Dictionary<string, string>();
	            analParams.Add("Level", Gamelogic.Instance.gameMode.GetLevelData().levelMapId.ToString());
	            analParams.Add("Type", "Horizontal blaster");
	            PluginManager.analytics.TrackEvent(eEvent.BlasterUsed, analParams, false);
			}
		}
		else if (HasOnlySpecial(eSpecial.blaster_vert))
		{
			List<Number> conn = new List<Number>();
			conn.Add(this);

			Gamelogic.Instance.gameMode.Conn_RefreshBlasterGoals(conn);
			RemoveSpecial(eSpecial.blaster_vert);
			Gamelogic.Instance.StartCoroutine(Anim_Hide());
			yield return StartCoroutine(Gamelogic.Instance.gameMode.Conn_OnSpecialItemUsed(this, eSpecial.blaster_vert));

			if (Gamelogic.Instance.gameMode.GetGameOverState() == eGameOverState.none)
			{
				AchievementData.BlastersTriggered++;
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl1, AchievementData.BlastersTriggered / 20f * 100);
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl2, AchievementData.BlastersTriggered / 50f * 100);
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl3, AchievementData.BlastersTriggered / 100f * 100);
	            Dictionary<string, string> analParams = new Dictionary<string, string>();
	            analParams.Add("Level", Gamelogic.Instance.gameMode.GetLevelData().levelMapId.ToString());
	            analParams.Add("Type", "Vertical blaster");
	            PluginManager.analytics.TrackEvent(eEvent.BlasterUsed, analParams, false);
			}
		}
		else if (HasOnlySpecial(eSpecial.blaster_round))
		{
			List<Number> conn = new List<Number>();
			conn.Add(this);

			Gamelogic.Instance.gameMode.Conn_RefreshBlasterGoals(conn);
			RemoveSpecial(eSpecial.blaster_round);
			Gamelogic.Instance.StartCoroutine(Anim_Hide());
			yield return StartCoroutine(Gamelogic.Instance.gameMode.Conn_OnSpecialItemUsed(this, eSpecial.blaster_round));

			if (Gamelogic.Instance.gameMode.GetGameOverState() == eGameOverState.none)
			{
				AchievementData.BlastersTriggered++;
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl1, AchievementData.BlastersTriggered / 20f * 100);
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl2, AchievementData.BlastersTriggered / 50f * 100);
				PluginManager.social.ReportAchievement(eAchievement.TheEasyWayLvl3, AchievementData.BlastersTriggered / 100f * 100);
	            Dictionary<string, string> analParams = new Dictionary<string, string>();
	            analParams.Add("Level", Gamelogic.Instance.gameMode.GetLevelData().levelMapId.ToString());
	            analParams.Add("Type", "Round blaster");
	            PluginManager.analytics.TrackEvent(eEvent.BlasterUsed, analParams, false);
			}
		}

		// JOKER
		if (HasSpecial(eSpecial.helper_joker))
		{
			// HasSpecial rather than HasOnlySpecial, so the joker bit is removed even when
			// combined with other flags.
			CreateJokerConnectEffect();
			RemoveSpecial(eSpecial.helper_joker);
		}

		// CLEAR DESTRUCTIBLES
		if (HasSpecial(eSpecial.destructible_4))
		{
			// Any destructible layer stops here before the collect step, so the piece stays on the
			// board; the flag makes the next UpdateDestructibleAfterMove peel a layer.
			toRemoveDestructibleAfterMove = true;
			yield break;
		}
		if (HasSpecial(eSpecial.destructible_3))
		{
			toRemoveDestructibleAfterMove = true;
			yield break;
		}
		if (HasSpecial(eSpecial.destructible_2))
		{
			toRemoveDestructibleAfterMove = true;
			yield break;
		}
		if (HasSpecial(eSpecial.destructible_1))
		{
			toRemoveDestructibleAfterMove = true;
			yield break;
		}

		// COLLECT
		if ((special == eSpecial.none && specialWas != eSpecial.destructible_1) ||
		    (HasSpecial(eSpecial.horizontal_way) || HasSpecial(eSpecial.vertical_way) || HasSpecial(eSpecial.bomb)))
		{
        // A piece that just lost its last destructible layer (specialWas is destructible_1) is not
        // hidden; a plain piece, or one still holding a way or bomb bit, is hidden if visible,
        // followed by a 0.05 second pause.
        if (isVisible)
        {
          Gamelogic.Instance.StartCoroutine(Anim_Hide());
          yield return new WaitForSeconds(0.05f);
        }
		}
	}

	/// <summary>
	/// bombExplosionsInProgress stays raised for the whole explosion and drops only after the
	/// special-item handling finishes, so the game mode can see bombs still going off.
	/// </summary>
	IEnumerator BombExplosion ()
	{
		Gamelogic.Instance.gameMode.bombExplosionsInProgress++;

		SoundManager.Instance.Play(SoundManager.eSfx.BombExplosion, 0.8f);
		yield return StartCoroutine(specialVisual_Bomb.ExplodeEffect());
		yield return StartCoroutine(Gamelogic.Instance.gameMode.Conn_OnSpecialItemUsed(this, eSpecial.bomb));

		Gamelogic.Instance.gameMode.bombExplosionsInProgress--;
	}

	/// <summary>
	/// Only default-type connections tick the timer; a timer of 3 explodes on the third such move,
	/// and otherwise the visual shows the new count.
	/// </summary>
	public IEnumerator UpdateBombAfterMove (List<Number> connection, GameMode.eConnectionType type)
	{
		if (type == default(GameMode.eConnectionType) && HasSpecial(eSpecial.bomb))
		{
			bombTimer--;
			if (bombTimer == 0)
			{
				yield return StartCoroutine(BombExplosion());
			}
			else
			{
				specialVisual_Bomb.SetTimer(bombTimer, true);
			}
		}
	}
	/// <summary>
	/// Peels one destructible layer when a connected piece touches this one or OnConnected flagged
	/// it, and only for default-type connections. Returns whether a layer changed.
	/// </summary>
	public bool UpdateDestructibleAfterMove (List<Number> connection, GameMode.eConnectionType type)
	{
		bool hasChanged = false;
		bool isSideA = false;

		foreach (Number n in connection)
		{
			// Distance in grid steps along each axis.
			int i = Mathf.Abs(cell.i - n.cell.i);
			int j = Mathf.Abs(cell.j - n.cell.j);

			// Because && binds before ||, a neighbour one step away in j always counts, while one
			// step away in i counts only if it is not purely a falling item.
			if (i == 0 && j == 1 || j == 0 && i == 1 && !n.HasOnlySpecial(eSpecial.falling_item))
			{
				isSideA = true;
				break;
			}
		}

		// Either reason is enough, but both require the default connection type.
		if (isSideA && type == default(GameMode.eConnectionType) || toRemoveDestructibleAfterMove && type == default(GameMode.eConnectionType))
		{
			// Each branch steps down exactly one level: 4 to 3, 3 to 2, 2 to 1, and 1 to none.
			if (HasSpecial(eSpecial.destructible_4))
			{
				RemoveSpecial(eSpecial.destructible_4);
				hasChanged = true;
				AddSpecial(eSpecial.destructible_3);
			}
			else if (HasSpecial(eSpecial.destructible_3))
			{
				// The flag is checked again after Destruct and stepped down only if still set.
				specialVisual_Destructible3.Destruct();

				if (HasSpecial(eSpecial.destructible_3))
				{
					RemoveSpecial(eSpecial.destructible_3);
					hasChanged = true;
					AddSpecial(eSpecial.destructible_2);
				}
			}
			else if (HasSpecial(eSpecial.destructible_2))
			{
				specialVisual_Destructible2.Destruct();

				if (HasSpecial(eSpecial.destructible_2))
				{
					RemoveSpecial(eSpecial.destructible_2);
					hasChanged = true;
					AddSpecial(eSpecial.destructible_1);
				}
			}
			else if (HasSpecial(eSpecial.destructible_1))
			{
				specialVisual_Destructible1.Destruct();

				if (HasSpecial(eSpecial.destructible_1))
				{
					RemoveSpecial(eSpecial.destructible_1);
					hasChanged = true;
					// Clearing the last layer passes the piece to the game mode as a used special,
					// started without waiting, and counts toward the stone wall achievements; 25
					// walls report 100 for the first.
					StartCoroutine(Gamelogic.Instance.gameMode.Conn_OnSpecialItemUsed(this, eSpecial.destructible_1));
				
					AchievementData.DestructibleWallsDestroyed++;
					PluginManager.social.ReportAchievement(eAchievement.StoneMasonApprentice, AchievementData.DestructibleWallsDestroyed / 25f * 100);
			        PluginManager.social.ReportAchievement(eAchievement.StoneMasonIntermediate, AchievementData.DestructibleWallsDestroyed / 100f * 100);
			        PluginManager.social.ReportAchievement(eAchievement.StoneMasonExpert, AchievementData.DestructibleWallsDestroyed / 200f * 100);
				}
			}
		}

		// Cleared on every call, changed or not, so the flag never carries over to a later move.
		toRemoveDestructibleAfterMove = false;

		return hasChanged;
	}

	/// <summary>
	/// The effect spawners below parent a particle instance to this piece, place it one unit along
	/// -z and destroy it after a fixed time; this one instead copies the prefab's local offset and
	/// uses unit scale.
	/// </summary>
	public void PlayBlasterExplosion ()
	{
		ParticleSystem p = Instantiate(blasterExplosion_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.localPosition = blasterExplosion_prefab.transform.localPosition;
		p.transform.localScale = Vector3.one;
		Destroy(p.gameObject, 1);
	}

	public void CreateExplosion ()
	{
		ParticleSystem p = Instantiate(bombExplosion_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 1);
	}

	public void CreateHammerBlast ()
	{
		ParticleSystem p = Instantiate(hammerBlast_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 1);
	}

	public void CreateBlasterChargeEffect ()
	{
		ParticleSystem p = Instantiate(blasterCharge_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 1);
	}

	public void CreateBlasterCharge2Effect ()
	{
		ParticleSystem p = Instantiate(blasterCharge2_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 1);
	}

	public void CreateJokerBirthEffect ()
	{
		ParticleSystem p = Instantiate(jokerBirth_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 1);
	}

	public void CreateJokerConnectEffect ()
	{
		ParticleSystem p = Instantiate(jokerConnect_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 1);
	}

	public void CreateFallingItemCompleteEffect ()
	{
		ParticleSystem p = Instantiate(fallingItemComplete_prefab) as ParticleSystem;
		// Unparented so the effect stays in world space where the piece was, and kept for 2
		// seconds instead of 1.
		p.transform.parent = null;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 2f);
	}

	public void CreateLoopHelperEffect ()
	{
		ParticleSystem p = Instantiate(loopHelper_prefab) as ParticleSystem;
		p.transform.parent = transform;
		p.transform.position = transform.position + Vector3.back;
		Destroy(p.gameObject, 1.5f);
	}

	/// <summary>
	/// Rebuilds the look from numValue, selection, highlight, fade and flags. All base parts start
	/// visible, then the special sections turn parts off; visuals still exploding or being
	/// destructed stay active so their animation can finish.
	/// </summary>
	void RefreshVisuals ()
	{
		// DEFAULT VALUE
		circle.gameObject.SetActive(true);
		outerCircle.gameObject.SetActive(!helperFading);
		text.gameObject.SetActive(true);

		color = Gamelogic.Instance.GetNumberColor(numValue);
		// Selection wins over the highlight pulse. While pulsing, the outline target runs from 70
		// to 90 and the color moves up to 65 percent toward the select color; at pulse 1, Lerp(70,
		// 110, 0.5) gives 90.
		if (selected > 0)
			color = Gamelogic.Instance.numberSelect;
		else if (highlightingEffect >= 0)
		{
			outerCircleScaleNeed = Mathf.Lerp(70, 110, highlightingEffect * 0.5f);
			color = Color.Lerp(Gamelogic.Instance.GetNumberColor(numValue), Gamelogic.Instance.numberSelect, highlightingEffect * 0.65f);
		}

		MeshFilter mf = circle.GetComponent<MeshFilter>();

		List<Color> cols = new List<Color>();
		for (int i = 0; i < mf.mesh.vertices.Length; i++)
		{
			Color c = new Color();
			c.r = color.r;
			c.g = color.g;
			c.b = color.b;
			c.a = color.a;
			// Fading mixes 80 percent of a light gray into each vertex color.
			if (helperFading)
				c = Color.Lerp(c, new Color(0.7f, 0.7f, 0.7f, 1), 0.8f);
			cols.Add(c);
		}
		mf.mesh.SetColors(cols);


		// default text color
		Color c2 = Gamelogic.Instance.normalTextColor;
		if (helperFading)
			c2 = Color.Lerp(c2, new Color(0.8f, 0.8f, 0.8f, 1), 0.8f);
		text.color = c2;

		// Restored first so the text returns to normal size when no blaster flag enlarges it
		// below.
		if (text.characterSize != defaultCharacterSize)
		  text.characterSize = defaultCharacterSize;

		// Special values
		if (special != eSpecial.none)
		{
			// BOMB
			if (HasSpecial(eSpecial.bomb))
			{
				specialVisual_Bomb.gameObject.SetActive(true);
				specialVisual_Bomb.SetTimer(bombTimer, false);
			}
			else if (!specialVisual_Bomb.IsExploding())
				specialVisual_Bomb.gameObject.SetActive(false);



			// HORIZONTAL WAY
			if (HasSpecial(eSpecial.horizontal_way) || HasSpecial(eSpecial.vertical_way))
			{
				specialVisual_HorizontalWay.gameObject.SetActive(true);

				// The style number is the flag value divided by the way bit, capped at 3:
				// horizontal_way alone gives 4/4 = 1, horizontal plus vertical gives 12/4 = 3, and
				// any destructible bit pushes it past the cap to 3.
				if (HasSpecial(eSpecial.horizontal_way))
					specialVisual_HorizontalWay.Init(true, Mathf.Min(3, (int)special / 4));
				else if (HasSpecial(eSpecial.vertical_way))
					specialVisual_HorizontalWay.Init(false, Mathf.Min(3, (int)special / 8));
			}
			else
			{
				specialVisual_HorizontalWay.gameObject.SetActive(false);
				specialVisual_HorizontalWay.DeInit();
			}

			// DESTRUCTIBLE WALLS
			if (HasSpecial(eSpecial.destructible_1))
			{
				specialVisual_Destructible1.gameObject.SetActive(true);
				specialVisual_Destructible1.Init();
			}
			else if (!specialVisual_Destructible1.IsBeingDestructed())
				specialVisual_Destructible1.gameObject.SetActive(false);

			if (HasSpecial(eSpecial.destructible_2))
			{
				specialVisual_Destructible2.gameObject.SetActive(true);
				specialVisual_Destructible2.Init();
			}
			else if (!specialVisual_Destructible2.IsBeingDestructed())
				specialVisual_Destructible2.gameObject.SetActive(false);

			if (HasSpecial(eSpecial.destructible_3))
			{
				specialVisual_Destructible3.gameObject.SetActive(true);
				specialVisual_Destructible3.Init();
			}
			else if (!specialVisual_Destructible3.IsBeingDestructed())
				specialVisual_Destructible3.gameObject.SetActive(false);

			// Walls and falling items hide circle, outline and text; a joker hides circle and text
			// but keeps the outline.
			if (HasSpecial(eSpecial.wall))
			{
				specialVisual_Wall.SetActive(true);
				circle.gameObject.SetActive(false);
				outerCircle.gameObject.SetActive(false);
				text.gameObject.SetActive(false);
			}
			else
				specialVisual_Wall.SetActive(false);

			// HELPER JOKER
			if (HasSpecial(eSpecial.helper_joker))
			{
				specialVisual_Joker.SetActive(true);
				circle.gameObject.SetActive(false);
				text.gameObject.SetActive(false);
			}
			else
				specialVisual_Joker.SetActive(false);


			// BLASTER HORIZONTAL
			if (HasSpecial(eSpecial.blaster_hor))
			{
				specialVisual_BlasterHorizontal.gameObject.SetActive(true);
				specialVisual_BlasterHorizontal.Init();
				text.characterSize = blasterCharacterSize;
			}
			else
				specialVisual_BlasterHorizontal.gameObject.SetActive(false);

			// BLASTER VERTICAL
			if (HasSpecial(eSpecial.blaster_vert))
			{
				specialVisual_BlasterVertical.gameObject.SetActive(true);
				specialVisual_BlasterVertical.Init();
				text.characterSize = blasterCharacterSize;
			}
			else
				specialVisual_BlasterVertical.gameObject.SetActive(false);

			// BLASTER ROUND
			if (HasSpecial(eSpecial.blaster_round))
			{
				specialVisual_BlasterRound.gameObject.SetActive(true);
				specialVisual_BlasterRound.Init();
				text.characterSize = blasterCharacterSize;
			}
			else
				specialVisual_BlasterRound.gameObject.SetActive(false);

			// BLASTER CROSS
			if (HasSpecial(eSpecial.blaster_cross))
			{
				specialVisual_BlasterCross.gameObject.SetActive(true);
				specialVisual_BlasterCross.Init();
				text.characterSize = blasterCharacterSize;
			}
			else
				specialVisual_BlasterCross.gameObject.SetActive(false);


			// FALLING ITEM
			if (HasSpecial(eSpecial.falling_item))
			{
				specialVisual_fallingItem.SetActive(true);
				circle.gameObject.SetActive(false);
				outerCircle.gameObject.SetActive(false);
				text.gameObject.SetActive(false);
			}
			else
				specialVisual_fallingItem.SetActive(false);
		}

		// OTHERWISE
		else
		{
			// With no flags every special visual is turned off, again leaving an exploding bomb or
			// a destructible layer still being destructed active.
			if (!specialVisual_Bomb.IsExploding())
				specialVisual_Bomb.gameObject.SetActive(false);
			specialVisual_HorizontalWay.gameObject.SetActive(false);

			if (!specialVisual_Destructible1.IsBeingDestructed())
				specialVisual_Destructible1.gameObject.SetActive(false);
			if (!specialVisual_Destructible2.IsBeingDestructed())
				specialVisual_Destructible2.gameObject.SetActive(false);
			if (!specialVisual_Destructible3.IsBeingDestructed())
				specialVisual_Destructible3.gameObject.SetActive(false);

			specialVisual_Wall.SetActive(false);

			specialVisual_Joker.SetActive(false);

			specialVisual_BlasterHorizontal.gameObject.SetActive(false);
			specialVisual_BlasterVertical.gameObject.SetActive(false);
			specialVisual_BlasterRound.gameObject.SetActive(false);
			specialVisual_BlasterCross.gameObject.SetActive(false);

			specialVisual_fallingItem.gameObject.SetActive(false);
		}
    }


	/// <summary>
	/// Animates from the current position to p along a Hermite curve, keeping the current z. Moves
	/// shorter than 1 unit are skipped, and the speed makes the duration dist/1000 seconds, so 200
	/// units take 0.2 seconds.
	/// </summary>
	public IEnumerator MoveTo (Vector3 p)
	{
		Vector3 from = tr.localPosition, to = p;
		to.z = from.z;
		float dist = Vector3.Distance(from, to);

		if (dist < 1)
		  yield break;

		float speed = 1000 / dist;

		float t = 0;
		while (t < 1)
		{
			t += Gamelogic.DeltaTime * speed;
			// A zero start tangent and an end tangent pointing down by 30 percent of the distance
			// shape the path; t is clamped so the last frame lands on the target.
			tr.localPosition = Util.Hermite(from, Vector3.zero, to, Vector3.down * dist * 0.3f, Mathf.Clamp01(t));
			yield return 0;
		}
	}

	public void FlashSelectionVisual (Color flashColor, int iterations, float speed)
	{
		StartCoroutine(FlashSelectionVisual_Co(flashColor, iterations, speed));
	}

	/// <summary>
	/// Each iteration fades the outline from the outline color to nCol and back, each half lasting
	/// about 1/speed seconds of Time.deltaTime, and the outline color is restored at the end.
	/// </summary>
	IEnumerator FlashSelectionVisual_Co (Color nCol, int iterations, float speed)
	{
		Color oCol = Gamelogic.Instance.numberSelectOutline;

		for (int i = 0; i < iterations; i++)
		{
			float t = 0;
			while (t < 1)
			{
				Util.SetVertexColor(outerCircle, Color.Lerp(oCol, nCol, t));
				t += Time.deltaTime * speed;
				yield return 0;
			}

			t = 1;
			while (t > 0)
			{
				Util.SetVertexColor(outerCircle, Color.Lerp(oCol, nCol, t));
				t -= Time.deltaTime * speed;
				yield return 0;
			}
		}
		Util.SetVertexColor(outerCircle, oCol);
	}

	public void StartCycleRandomNumbers (int minNum, int maxNum)
	{
		stopCycleRandomNumbers = false;
		StartCoroutine(CycleRandomNumbers(minNum, maxNum));
	}

	public void StopCycleRandomNumbers ()
	{
		stopCycleRandomNumbers = true;
	}

	/// <summary>
	/// Every 0.1 seconds shows a random value from min to max other than the current one: with 1 to
	/// 3 and current 2 it picks 1 or 3, then puts 2 back in the pool.
	/// </summary>
	IEnumerator CycleRandomNumbers (int min, int max)
	{
		List<int> available = new List<int>();
		for (int i = min; i <= max; i++)
			available.Add(i);

		while (true)
		{
			if (stopCycleRandomNumbers)
				yield break;

			available.Remove(numValue);
			int tmp = numValue;
			numValue = available[UnityEngine.Random.Range(0, available.Count)];
			text.text = numValue.ToString();
			RefreshVisuals();
			available.Add(tmp);
			yield return new WaitForSeconds(0.10f);
		}
	}
}
