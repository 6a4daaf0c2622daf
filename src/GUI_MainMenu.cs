/*
 * Drives the scrolling level map of the main menu: it builds one level button per map slot, joins
 * neighbouring slots with stretched connector pieces, and marks the player's and friends' current
 * levels with avatar widgets. Start lays everything out once; Show runs each time the menu appears
 * and may jump the map to a level that is waiting for an unlock animation. Update handles button
 * taps, touch-drag scrolling with momentum and the lives countdown. Starting a level goes through
 * StartLevel, which opens an unlock popup, a no-more-lives popup or the game itself. Each popup
 * gets close and video-finished callbacks that bring the menu back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUI_MainMenu : GUI_Base {

	public GameObject goSideBottomLoop;
	public GameObject goBottomLoop;
	
	public GUI_Level levelPrefab;
	public TextMesh textComingSoon;

	public List<TextMesh> textQuote;
	public List<TextMesh> textQuotePerson;	
	
	public Transform goTitle;
	
	public Transform btnLeaderboard;
	public Transform btnRate;
	public Transform btnOptions;
	public Transform btnTelmemex;
	public Transform btnChallengeLevel;
	public TextMesh textChallengeTime;
	public Transform btnNoAds;
	
	public Transform btnLife;
	public GameObject goLivesParent;
	public GameObject goUnlimitedLives;
	public TextMesh textLives;
	public TextMesh textLivesTime;
	public Transform progressBarLivesScaler;
	public MeshRenderer progressBarLives;
	
	public Transform mapParent;
	public List<GameObject> mapPieces;
	
	public Transform levelsParent;
	public List<GameObject> levelsParents;
	
	public GUI_Level_Connection p_go_level_connection_vertical;
	public GUI_Friend p_GUI_Friend;
	
	/// <summary>
	/// The player's own avatar, created once by InitMe and moved to the last unlocked level's
	/// holder or animated between holders.
	/// </summary>
	private GUI_Friend guiMe;
	
	public GameObject goGameName;

	public GameObject goButtonsBG;
	public Animation animBottom;
	
	/// <summary>
	/// One widget per friend score row from RefreshFriends, matched to scores by list index.
	/// </summary>
	private List<GUI_Friend> guiFriends = new List<GUI_Friend>();
	
	/// <summary>
	/// Buttons in level order; index i sits under levelsParents[i].
	/// </summary>
	private List<GUI_Level> levelButtons = new List<GUI_Level>();

	/// <summary>
	/// Connection k joins levelsParents[k] to levelsParents[k+1], so it is one shorter than
	/// levelButtons.
	/// </summary>
	private List<GUI_Level_Connection> levelConnections = new List<GUI_Level_Connection>();

	/// <summary>
	/// Pointer Y from the previous frame, in screen pixels.
	/// </summary>
	private float lastMouseY;
	/// <summary>
	/// Eased scroll offset actually applied to levelsParent; it trails scrollToNeed.
	/// </summary>
	private float scrollTo;
	/// <summary>
	/// Target scroll offset after drag and momentum, clamped to the map range.
	/// </summary>
	private float scrollToNeed;	
	/// <summary>
	/// Pointer Y at press time, used to tell a drag from a tap.
	/// </summary>
	private float scrollYStart;
	private bool isScrolling;
	/// <summary>
	/// Per-frame scroll velocity in GUI units; it keeps decaying after release to give momentum.
	/// </summary>
	private float mouseDelta;
	/// <summary>
	/// Lives recharge progress from 0 to 1, recomputed each frame.
	/// </summary>
	private float t1;
	
	private bool isChallengeUnlocked;
	/// <summary>
	/// While true, taps and the options button are ignored so the avatar move and level start
	/// cannot be interrupted.
	/// </summary>
	private bool isPlayingLevelChangeAnim;
	
	
	protected override void Start () {	
		base.Start();
		
		Camera.main.backgroundColor = ColorSwitcher.instance.MainMenuBGColor;
		
		// The avatar must exist before the loop below moves it onto the last unlocked level.
		InitMe();
		
		// Only min(level data count, slot count) buttons are built; the last of them is flagged as
		// the last level.
		for (int i=0; i<LevelDatas.levelDatas.Count && i<levelsParents.Count; i++) {
			GUI_Level guiLevel = (GUI_Level)Instantiate(levelPrefab);
			guiLevel.transform.parent = levelsParents[i].transform;
			guiLevel.transform.localPosition = new Vector3(0, 0, 0);
			guiLevel.Set(LevelDatas.levelDatas[i], i == LevelDatas.levelDatas.Count-1 || i == levelsParents.Count-1);
			levelButtons.Add(guiLevel);
			
			if (i>0) {
				// A connection from slot i-1 to slot i sits at their midpoint and is rotated so
				// its local up points along the gap. Its Y scale is the gap length / 256, so a gap
				// of 512 units gives a Y scale of 2.
				GUI_Level_Connection guiLevelConnection = (GUI_Level_Connection)Instantiate(p_go_level_connection_vertical);
				guiLevelConnection.transform.parent = levelsParent;
				Vector3 dif = levelsParents[i].transform.localPosition - levelsParents[i-1].transform.localPosition;
				Vector3 pos = dif / 2 + levelsParents[i-1].transform.localPosition;
				pos.z = 0.5f;
				guiLevelConnection.transform.localPosition = pos;
				guiLevelConnection.transform.localRotation = Quaternion.FromToRotation( Vector3.up, dif);
				guiLevelConnection.transform.localScale = new Vector3(0.05f, dif.magnitude / 256, 1);
				guiLevelConnection.SetEpisodeid(LevelDatas.levelDatas[i].episodeId);
				// The connector's look follows whether level i-1, the lower end, is completed.
				guiLevelConnection.Set(User.IsLevelCompleted(i-1));
				levelConnections.Add(guiLevelConnection);
			}
			
			if (i == User.LastUnlockedLevel) {
				guiMe.transform.position = guiLevel.trFbProfilePicHolder.position;
			}
		}

		// Overrides the loop's placement and puts the avatar on the final button when the last
		// unlocked level is at or past the final data entry, or equals the slot count minus 2.
		if (User.LastUnlockedLevel >= LevelDatas.levelDatas.Count-1 || User.LastUnlockedLevel == levelsParents.Count-2) {
			guiMe.transform.position = levelButtons[levelButtons.Count-1].trFbProfilePicHolder.position;
		}
		
		RefreshFriends();
		
		SetLives();
		
		SetChallengeUnlocked();

		SetQuoteSystem();
		
		
		// Restores the scroll offset saved by StartLevel, so returning from a level shows the same
		// part of the map without easing.
		scrollToNeed = User.LastPositionOnMap;
		scrollTo = User.LastPositionOnMap;

		SetNoAds();
		
		InitMap();

	}
	
	/// <summary>
	/// Coroutine run each time the menu is shown. It refreshes layout, avatars and buttons, can
	/// show a one-time login prompt, plays the base show animation, and then plays a pending level
	/// change.
	/// </summary>
	public IEnumerator Show() {
	
		
		Camera.main.backgroundColor = ColorSwitcher.instance.MainMenuBGColor;
		



		textComingSoon.SetText(Localization.Localize("MAINMENU_coming_soon"),12,500);
		
		OnCloseAction = OnClose;
		
		OnGUILayoutChanged();
		
		RefreshFriendsPhoto();
	
		SetNoAds();
		SetChallengeUnlocked();
		
		if (Gamelogic.isFacebookEnabled) {
			// Friends are reloaded only when at least FB_SYNC_TIME_GAP seconds have passed since
			// the last sync and the player is logged in.
			if (User.LastFacebookSync.AddSeconds(GameDatas.FB_SYNC_TIME_GAP) <= DateTime.Now) {
				if (PluginManager.social.IsLoggedIn(eSocialAdapter.Facebook)) {
					PluginManager.social.LoadFriends(eSocialAdapter.Facebook);
				}
			}
		}
		
		// Places the menu at (-10000, -10000, 0) before base.Show runs.
		transform.position = new Vector3(-1,-1,0) * 10000;
		
		
		
		// With no pending level change the buttons are refreshed normally. Otherwise the map jumps
		// to the target button: negating its slot's Y brings it to the origin, so a slot at y 1200
		// gives a scroll of -1200.
		if (User.NeedToChangeLevelOnMainMeinMenu < 0) {
			Refresh();
		} else {		
			GUI_Level glNew = GetLevelButton(User.NeedToChangeLevelOnMainMeinMenu);
			if (glNew != null) {
				scrollToNeed = -glNew.transform.parent.localPosition.y;
				scrollTo = -glNew.transform.parent.localPosition.y;
			}
		}
		
		Debug.Log("sess = "+User.SessionPlayCount+" - "+User.NeedToChangeLevelOnMainMeinMenu);
		// The login prompt needs Facebook enabled, at least one play this session, no pending
		// level change, no login and a network connection.
		if (Gamelogic.isFacebookEnabled && User.SessionPlayCount > 0 && User.NeedToChangeLevelOnMainMeinMenu < 0 && !PluginManager.social.IsLoggedIn(eSocialAdapter.Facebook) && Application.internetReachability != NetworkReachability.NotReachable) {
			bool needToShow = false;
			// Each level threshold sets its flag once. If both are reached at the same time, both
			// flags are set but only one prompt appears.
			if (User.LastUnlockedLevel >= GameDatas.FB_LOGIN_NOTIFICATION_LEVEL_1 && !User.FacebookNotification1Showed) {
				User.FacebookNotification1Showed = true;
				needToShow = true;
			}
			
			if (User.LastUnlockedLevel >= GameDatas.FB_LOGIN_NOTIFICATION_LEVEL_2 && !User.FacebookNotification2Showed) {
				User.FacebookNotification2Showed = true;
				needToShow = true;
			}
		
			if (needToShow) {
				yield return Gamelogic.Instance.StartCoroutine(AnimOut());
				yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiFacebookLogin.Show());
			}
		}
		
		
		// The button background and bottom animation are off during the show animation and come
		// back once it ends.
		goButtonsBG.gameObject.SetActive(false);
		animBottom.Stop();
		
		yield return Gamelogic.Instance.StartCoroutine(base.Show());
		
		goButtonsBG.gameObject.SetActive(true);
		animBottom.Play();
		
		if (User.NeedToChangeLevelOnMainMeinMenu >= 0) {
			yield return Gamelogic.Instance.StartCoroutine(PlayChangeLevelAnimation(User.NeedToChangeLevelOnMainMeinMenu));
		}
		
		if (Gamelogic.isMakingShots) {
			Gamelogic.Instance.MakeNextShot();
		}
	}

	/// <summary>
	/// Re-applies the midpoint, rotation and scale of each connector for the current slot
	/// positions. It also re-places the avatar unless a level change is pending, so the start point
	/// of that animation is kept. The bottom strips are stretched to the screen width minus 740 and
	/// minus 250: a width of 1000 gives 260 and 750.
	/// </summary>
	public override void OnGUILayoutChanged() {
		for (int i=0; i<LevelDatas.levelDatas.Count && i<levelsParents.Count; i++) {
			if (i>0 && levelConnections.Count > i-2 && levelConnections.Count > 0) {
				GUI_Level_Connection guiLevelConnection = levelConnections[i-1];
				Vector3 dif = levelsParents[i].transform.localPosition - levelsParents[i-1].transform.localPosition;
				Vector3 pos = dif / 2 + levelsParents[i-1].transform.localPosition;
				pos.z = 0.5f;
				guiLevelConnection.transform.localPosition = pos;
				guiLevelConnection.transform.localRotation = Quaternion.FromToRotation( Vector3.up, dif);
				guiLevelConnection.transform.localScale = new Vector3(0.05f, dif.magnitude / 256, 1);
			}
			
			if (i == User.LastUnlockedLevel) {
				if (User.NeedToChangeLevelOnMainMeinMenu < 0 && guiMe != null) {
					guiMe.transform.position = levelButtons[i].trFbProfilePicHolder.position;
				}
			}
		}
		
		if (User.LastUnlockedLevel >= LevelDatas.levelDatas.Count-1 || User.LastUnlockedLevel == levelsParents.Count-2) {
			if (User.NeedToChangeLevelOnMainMeinMenu < 0 && guiMe != null) {
				guiMe.transform.position = levelButtons[levelButtons.Count-1].trFbProfilePicHolder.position;
			}
		}
		
		Vector3 scale = goBottomLoop.transform.localScale;
		scale.x = Gamelogic.GetScreenWidth() - 740;
		goBottomLoop.transform.localScale = scale;
		
		scale = goSideBottomLoop.transform.localScale;
		scale.x = Gamelogic.GetScreenWidth() - 250;
		goSideBottomLoop.transform.localScale = scale;
	}
	
	/// <summary>
	/// Stacks the map pieces as squares the size of the screen width. With w = 750, piece i is
	/// centred at y = -375 + 750·i.
	/// </summary>
	private void InitMap() {
		float w = Gamelogic.GetScreenWidth();
		
		for (int i=0; i< mapPieces.Count; i++) {
			mapPieces[i].transform.localScale = new Vector3(w, w, 1);
			mapPieces[i].transform.localPosition = new Vector3(0, -w/2 + i*w ,2); 
		}
		
	}
	
    /// <summary>
    /// Re-applies each button's own data, which updates its completed or unlocked state. It then
    /// re-places the avatar, recolours connectors and updates the lives display. It returns at once
    /// while a level change above 0 is pending.
    /// </summary>
    public void Refresh()
    {
		if (User.NeedToChangeLevelOnMainMeinMenu > 0) return;
		for (int i = 0; i < levelButtons.Count; i++)
        {
			levelButtons[i].Set(levelButtons[i].levelData, levelButtons[i].isLastLevel);
			
			if (User.NeedToChangeLevelOnMainMeinMenu < 0 && i == User.LastUnlockedLevel) {
				if (guiMe != null) {
					guiMe.transform.position = levelButtons[i].trFbProfilePicHolder.position;
				}
			}	
			 
        }




		for (int i = 0; i < LevelDatas.levelDatas.Count && i < levelsParents.Count; i++)
		{
			if (i>0 && levelConnections.Count > i-1 && levelConnections.Count > 0) {
				GUI_Level_Connection guiLevelConnection = levelConnections[i-1];
				// Connection i-1 is coloured by whether level i-1, its lower end, is completed.
				guiLevelConnection.Set(User.IsLevelCompleted(i-1));
			}
		}
		
		SetLives();
    }
	
	public void SetNoAds() {
		btnNoAds.gameObject.SetActive(!User.HasIAP_NoAds);
	}
	
	
	/// <summary>
	/// One running tween: the transform, the start and end values, and progress t, which grows past
	/// 1 before the entry is dropped.
	/// </summary>
	private class BerpObj 
	{
		public Transform tr;
		public float from;
		public float to;
		public float t; 
	}
	
	private List<BerpObj> animsY = new List<BerpObj>();
	
	private List<BerpObj> animsSc = new List<BerpObj>();
	
	/// <summary>
	/// Runs the position and scale tweens, then handles at most one tapped object per frame, then
	/// scrolling, lives and challenge timer.
	/// </summary>
	protected override void Update() {
		base.Update();
		
		for (int i=0; i<animsY.Count; i++) {
			BerpObj b = animsY[i];
			// A speed of 1.5 per second finishes a tween in about 0.67 s. Removing at i and
			// stepping i back keeps the next entry from being skipped.
			b.t += Gamelogic.DeltaTime * 1.5f;
			b.tr.localPosition = Vector3.up * Mathfx.Berp2(b.from, b.to, b.t);
			if (b.t > 1) {
				animsY.RemoveAt(i); i--;
				continue;
			}
		}
		
		for (int i=0; i<animsSc.Count; i++) {
			BerpObj b = animsSc[i];
			b.t += Gamelogic.DeltaTime * 1.5f;
			float sc = Mathfx.Berp(b.from, b.to, b.t);
			b.tr.localScale = new Vector3(sc, sc, sc);
			if (b.t > 1) {
				animsSc.RemoveAt(i); i--;
				continue;
			}
		}

		// Taps are handled only when input is enabled and no level-change animation is playing.
		if (GUI2D.Instance.tappedObject != null && !isPlayingLevelChangeAnim && inputEnabled) {
			if (GUI2D.Instance.tappedObject == btnLeaderboard) {
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				PluginManager.social.ShowAchievements();
			} else if (GUI2D.Instance.tappedObject == btnRate) {
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				if (GUI2D.Instance.CheckInternet()) {
					PluginManager.core.ReviewNow();
					
					Dictionary<string, string> dict = new Dictionary<string, string>();							
					PluginManager.analytics.TrackEvent(eEvent.RateButtonTapped, dict);
					
				}
			} else if (GUI2D.Instance.tappedObject == btnOptions) {
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				Gamelogic.Instance.StartCoroutine(OnOptions());
			} else if (GUI2D.Instance.tappedObject == btnNoAds) {
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (GUI2D.Instance.CheckInternet()) {
					PluginManager.iap.PurchaseProduct(eIAP.noAds);
				}
			} else if (GUI2D.Instance.tappedObject == btnLife) {
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				
				if (GUI2D.Instance.CheckInternet()) {
					PluginManager.iap.PurchaseProduct(eIAP.infiniteLives);
				}
			} else if (GUI2D.Instance.tappedObject == btnTelmemex) {
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				if (GUI2D.Instance.CheckInternet()) {
					PluginManager.ads.ShowMoreGames(eAdNetwork.Chartboost);
					
					Dictionary<string, string> dict = new Dictionary<string, string>();
					
					PluginManager.analytics.TrackEvent(eEvent.MoreGamesButtonTapped, dict);
				}
			} else if (GUI2D.Instance.tappedObject == btnChallengeLevel) {
				SoundManager.Instance.Play(SoundManager.eSfx.Tap);
				// The challenge can start only once NextChallengeTime has passed.
				if (User.NextChallengeTime < DateTime.Now) {
					LevelData ld = GameMode.GenerateDailyAppleLevelData(User.ChallengePlayCount);
					if (ld != null) ld.levelIdx = 10001;
					ld.mode = LevelData.eModeType.challenge;
					Gamelogic.Instance.StartCoroutine(StartLevel(ld));
				}
			} else {
				for (int i=0; i<levelButtons.Count; i++) {
					if (GUI2D.Instance.tappedObject == levelButtons[i].transform && inputEnabled) {
						// A level is playable when it is already completed or is exactly the last
						// unlocked level. Input is switched off before the start coroutine so a
						// second tap cannot start it twice.
						if (User.IsLevelCompleted(levelButtons[i].levelData.levelIdx) || User.LastUnlockedLevel == levelButtons[i].levelData.levelIdx) {
							inputEnabled = false;
							SoundManager.Instance.Play(SoundManager.eSfx.Tap);
							Gamelogic.Instance.StartCoroutine(StartLevel(levelButtons[i].levelData));
						} else {
							Debug.Log("LOCKED LEVEL!");
						}
					}
				}
			}
		}
		
		UpdateLevelScroll();
		
		UpdateLives();
		
		UpdateChallengeTime();
	}
	
	/// <summary>
	/// Remembers which level was asked for, so the video reward can start it afterwards. Callbacks
	/// are set before the popup is shown.
	/// </summary>
	private IEnumerator OnNoMoreLives(LevelData ld) {
		Gamelogic.Instance.PurchaseLastStartedLevelIdx = ld.levelIdx;
		yield return Gamelogic.Instance.StartCoroutine(AnimOut());
		GUI2D.Instance.guiNoMoreLives.OnCloseAction = OnNoMoreLivesClose;
		GUI2D.Instance.guiNoMoreLives.onVideoFinished = OnNoMoreLivesVideoFinished;
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Show());
	}
	
	/// <summary>
	/// Watching the video grants one life. If the remembered level still resolves, the menu
	/// refreshes and that level starts straight away; otherwise the menu animates back in. The
	/// remembered index is reset to -1 either way.
	/// </summary>
	private IEnumerator OnNoMoreLivesVideoFinished() {
		User.AddLives(1);
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());
		LevelData ld = LevelDatas.GetLevelData(Gamelogic.Instance.PurchaseLastStartedLevelIdx);
		if (ld != null) {
			Refresh();
			Gamelogic.Instance.StartCoroutine(StartLevel(ld));
		} else {
			yield return Gamelogic.Instance.StartCoroutine(AnimIn());
			Refresh();
		}
		Gamelogic.Instance.PurchaseLastStartedLevelIdx = -1;
	}

	/// <summary>
	/// Closing the popup forgets the requested level and brings the menu back.
	/// </summary>
	private IEnumerator OnNoMoreLivesClose() {
		Gamelogic.Instance.PurchaseLastStartedLevelIdx = -1;
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());
		yield return Gamelogic.Instance.StartCoroutine(AnimIn());
	}

	/// <summary>
	/// Touch-drag scrolling, skipped while any popup is open. A press starts a drag only after
	/// moving more than 10 pixels while above 200 pixels from the screen bottom, so small taps
	/// still reach buttons.
	/// </summary>
	private void UpdateLevelScroll() {
		if (GUI_Base.HasPopup()) return;
		
		float mouseY = Input.mousePosition.y;
		
		if (Input.GetMouseButtonDown(0)) {
			lastMouseY = mouseY;
			scrollYStart = mouseY;
			isScrolling = false;
		}	else if (Input.GetMouseButton(0)) {
			
			if (!isScrolling && Mathf.Abs(mouseY - scrollYStart) > 10 &&  mouseY > 200) {
				isScrolling = true;
			}
			
			
			if (isScrolling) {
				// Converts the pixel movement to GUI units: on a 1000-pixel screen with a GUI
				// height of 2000, a 10-pixel move gives 20.
				mouseDelta = (mouseY - lastMouseY) / Screen.height * Gamelogic.GetScreenHeight();
			}
			
		}
		
		
		// Velocity decays by a fraction 2·dt each frame; at 60 fps that is about 3.3 % per frame,
		// giving momentum after release.
		mouseDelta -= mouseDelta * Gamelogic.DeltaTime * 2;
		scrollToNeed += mouseDelta;
		
		// Allowed range runs from the last button's slot Y negated plus 200 up to 0. A last slot
		// at y 5000 gives a range of -4800 to 0. This needs at least one level button.
		scrollToNeed = Mathf.Clamp(scrollToNeed, -levelsParents[levelButtons.Count-1].transform.localPosition.y + 200, 0);
		
		lastMouseY = mouseY;
		
		// Eases the applied offset towards the target by 10·dt of the remaining distance each
		// frame.
		scrollTo += (scrollToNeed - scrollTo) * Gamelogic.DeltaTime * 10;
		
		levelsParent.localPosition = Vector3.up * scrollTo;
		
		// The map moves at 0.3 of the level speed, scaled by screen width / 750: at width 750,
		// scrolling by 100 moves the map by 30.
		mapParent.localPosition = Vector3.up * scrollTo * 0.3f * (Gamelogic.GetScreenWidth() / 750f);
	}
	
	private void UpdateLives() {
	
		if (User.HasIAP_RemoveLives) return;
	
		if (User.Lives != GameDatas.USER_MAX_LIVES) {
			textLivesTime.SetText(Util.GetFormattedTime((int)User.GetRechargeCountdown()));
			
			// Fill is the elapsed share of one recharge. With a recharge time of 1800 s and 450 s
			// left, t1 = 0.75.
			t1 = 1f - (float)User.GetRechargeCountdown() / GameDatas.LIVES_RECHARGE_TIME;
			progressBarLives.material.mainTextureScale = new Vector2(1, t1);
			progressBarLivesScaler.localScale = new Vector3(t1,1,1);
		} else {
			progressBarLives.material.mainTextureScale = new Vector2(1, 1);
			progressBarLivesScaler.localScale = new Vector3(1,1,1);
			textLivesTime.SetText("Full");
		}
	}
	
	/// <summary>
	/// Sets the flag to false, which hides the challenge button and makes UpdateChallengeTime
	/// return early.
	/// </summary>
	private void SetChallengeUnlocked() {
		isChallengeUnlocked = false;
		btnChallengeLevel.gameObject.SetActive(isChallengeUnlocked);
	}
	
	private void UpdateChallengeTime() {
		if (!isChallengeUnlocked) return;
		
		// Once the next challenge time has passed the countdown text is cleared.
		if (User.NextChallengeTime < DateTime.Now) {
			textChallengeTime.SetText(string.Empty);
		} else {
			textChallengeTime.SetText(Util.GetFormattedRemainingTime(User.NextChallengeTime));
		}
	}
	
	/// <summary>
	/// Routes a level start. Locked data that is not completed opens the unlock popup. Having lives
	/// or unlimited lives saves the scroll and starts the game. Otherwise the no-more-lives popup
	/// opens. Input comes back one second later in every case.
	/// </summary>
	public IEnumerator StartLevel(LevelData levelData) {
		
		inputEnabled = false;
		if (levelData.isLockedLevelData) {
			if (!User.IsLevelCompleted(levelData.levelIdx)) {
				
				yield return Gamelogic.Instance.StartCoroutine(AnimOut());
				GUI2D.Instance.guiUnlockLevels.Init(levelData.levelIdx);
				GUI2D.Instance.guiUnlockLevels.OnCloseAction = OnUnlockLevelsClose;
				GUI2D.Instance.guiUnlockLevels.onVideoFinished = OnUnlockLevelsVideoFinished;
				yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiUnlockLevels.Show());
			}
		} else if (User.Lives > 0 || User.HasIAP_RemoveLives) {	
			User.LastPositionOnMap = scrollTo;
			Gamelogic.Instance.StartLevel(levelData);
		} else {						
			yield return Gamelogic.Instance.StartCoroutine(OnNoMoreLives(levelData));
		}
		yield return new WaitForSeconds(1);
		inputEnabled = true;
	}


	private IEnumerator OnUnlockLevelsClose() {
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiUnlockLevels.Hide());
		yield return Gamelogic.Instance.StartCoroutine(AnimIn());
	}

	/// <summary>
	/// The target is set to the current last unlocked level + 1 before that level is completed with
	/// 3, 1000 and true. After the reward popup and the menu's return, the avatar animates to the
	/// target.
	/// </summary>
	private IEnumerator OnUnlockLevelsVideoFinished() {
		User.NeedToChangeLevelOnMainMeinMenu = User.LastUnlockedLevel + 1;
		yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiUnlockLevels.Hide());
		yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.UNKLOCK_LEVELS_VIDEO_REWARD_POWERUP));
		User.CompleteLevel(User.LastUnlockedLevel, 3, 1000, true);
		yield return Gamelogic.Instance.StartCoroutine(AnimIn());
		yield return Gamelogic.Instance.StartCoroutine(PlayChangeLevelAnimation(User.NeedToChangeLevelOnMainMeinMenu));
	}
	
	/// <summary>
	/// Creates the avatar once and parents it under levelsParent, so it scrolls with the buttons.
	/// </summary>
	private void InitMe() {
		if (guiMe == null) {
			guiMe = (GUI_Friend)Instantiate(p_GUI_Friend);
			guiMe.transform.parent = levelsParent.transform;
			
			guiMe.Init(User.LastUnlockedLevel, PluginManager.social.GetMe(eSocialAdapter.Facebook));
		}
	}
	
	public void RefreshFriends() {
		Debug.Log("REFRESH FRIEND");
		
		
		// Score rows are read as (reached level, friend). Every widget's level is first reset to 0
		// so that GetGUIFriendOnLevel does not match positions from the previous pass.
		List<Score> scores = PluginManager.social.GetScores(eSocialAdapter.Facebook, eLeaderboard.ReachedLevel);
		for (int i=0; i<guiFriends.Count; i++) {
			guiFriends[i].LevelIdx = 0;
		}
		
		if (scores != null) {
			int i=0;
			for(;i<guiFriends.Count && i<scores.Count; i++) {
				RefreshFriend(i, (int)scores[i].score, scores[i].friend);
			}
			
			// Scores beyond the existing widgets create new widgets. Widgets beyond the score
			// count are destroyed and dropped from the list.
			for (;i<scores.Count;i++) {
				RefreshFriend(i, (int)scores[i].score, scores[i].friend);
			}
			
			
			for (int k=i; k<guiFriends.Count; k++) {
				Destroy(guiFriends[k].gameObject);
			}
			guiFriends.RemoveRange(i, guiFriends.Count - i);
		} else {
			for (int i=0; i<guiFriends.Count; i++) {
				Destroy(guiFriends[i].gameObject);
			}
			guiFriends.Clear();
		}
	}

	/// <summary>
	/// Re-reads the player's own profile, then reloads every avatar picture, skipping destroyed
	/// entries.
	/// </summary>
	public void RefreshFriendsPhoto() {
		if (guiMe != null) {
			guiMe.friend = PluginManager.social.GetMe(eSocialAdapter.Facebook);
			guiMe.RefreshFriendPic();
		}
		
		foreach(GUI_Friend gf in guiFriends) {
			if (gf != null) {
				gf.RefreshFriendPic();
			}
		}
	}
	
	/// <summary>
	/// Places the widget at index on a level's friend holder. Levels at or below 0, levels with no
	/// button and levels already holding a friend widget are skipped, so each level shows at most
	/// one friend.
	/// </summary>
	public void RefreshFriend(int index, int levelIdx, SocialFriend friend) {
		if (levelIdx <= 0) return;
		
		GUI_Friend friends = GetGUIFriendOnLevel(levelIdx);
		
		if (friends != null) return;
		
		GUI_Level glButton = GetLevelButton(levelIdx);
		if (glButton != null) {
			GUI_Friend guiFriend = GetGUIFriend(index);
			// A missing widget at this index is created and appended, which keeps the index and
			// list position the same only when no earlier row was skipped.
			if (guiFriend == null) {
				guiFriend = (GUI_Friend)Instantiate(p_GUI_Friend);
				guiFriend.transform.parent = levelsParent;
				guiFriends.Add(guiFriend);
			}
			
			guiFriend.transform.position = glButton.trFbFriendProfilePicHolder.position;
			guiFriend.Init(levelIdx, friend);
			
		}
	}
	
	
	private GUI_Friend GetGUIFriend(int index) {
		if (guiFriends.Count > index)
			return guiFriends[index];
			
		return null;
	}
	
	private GUI_Friend GetGUIFriendOnLevel(int levelIdx) {
		foreach(GUI_Friend gf in guiFriends) {
			if (gf != null && gf.LevelIdx == levelIdx) {
				return gf;
			}
		}
		
		return null;
	}
	
	public void RefreshLocalization() {
		SetQuoteSystem();
		textComingSoon.SetText(Localization.Localize("MAINMENU_coming_soon"),12,500);
	}
	
	/// <summary>
	/// Fills quote fields in QuoteSystem order up to the number of text fields; extra quotes are
	/// ignored. textQuotePerson must be at least as long as textQuote.
	/// </summary>
	private void SetQuoteSystem() {
		
		int i=0;
		foreach(QuoteSystem.Quote q in QuoteSystem.quotes) {
			if (i < textQuote.Count) {
				textQuote[i].SetText("\""+q.Text+"\"",5,300);
				textQuotePerson[i].SetText(q.person);
				i++;
			}
		}
	}
	
	private void SetLives() {
		if (User.HasIAP_RemoveLives) {
			goLivesParent.SetActive(false);
			goUnlimitedLives.SetActive(true);
		} else {
			goLivesParent.SetActive(true);
			goUnlimitedLives.SetActive(false);
			textLives.SetText(User.Lives+string.Empty);
		}
	}
	
	/// <summary>
	/// The menu's out animation runs alongside the options popup; the menu animates back only after
	/// the popup's Show coroutine ends.
	/// </summary>
	private IEnumerator OnOptions() {
		
		if (!isPlayingLevelChangeAnim) {
			Gamelogic.Instance.StartCoroutine(AnimOut());
			yield return Gamelogic.Instance.StartCoroutine(GUI2D.Instance.guiOptions.Show());
			Gamelogic.Instance.StartCoroutine(AnimIn());
		}
		
	}
	
	/// <summary>
	/// Back or close action set in Show: it opens the quit popup in the same overlapping way as the
	/// options.
	/// </summary>
	private IEnumerator OnClose() {
		GUI2D.Instance.StartCoroutine(AnimOut());
		yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.guiQuitPopup.Show());
		GUI2D.Instance.StartCoroutine(AnimIn());
	}

	/// <summary>
	/// Clears the pending change first, so Refresh and layout changes may move the avatar again.
	/// Both the new button and the one before it must exist.
	/// </summary>
	private IEnumerator PlayChangeLevelAnimation(int newLevelId) {
		isPlayingLevelChangeAnim = true;
		User.NeedToChangeLevelOnMainMeinMenu = -1;
		yield return new WaitForSeconds(0.5f);
		GUI_Level glNew = GetLevelButton(newLevelId);
		GUI_Level glLast = GetLevelButton(newLevelId-1);
		
		if (glNew != null && glLast != null) {
			yield return Gamelogic.Instance.StartCoroutine(glLast.PlayJustCompletedAnim());

			float t = 0;
			while (t < 1) {
				// The avatar moves between holders in about one second. It is then snapped to the
				// end, because the last step of t can pass 1.
				t += Gamelogic.DeltaTime * 1;
				guiMe.transform.position = Vector3.Lerp(
									glLast.trFbProfilePicHolder.position,
									glNew.trFbProfilePicHolder.position, t);
				yield return 0;
			}
			
			guiMe.transform.position = glNew.trFbProfilePicHolder.position;
			
			yield return Gamelogic.Instance.StartCoroutine(glNew.PlayJustUnlockedAnim());
			
			Refresh();
			yield return new WaitForSeconds(0.5f);
			// The newly unlocked level starts at once. isPlayingLevelChangeAnim is cleared only
			// after StartLevel and a further 0.2 s.
			yield return Gamelogic.Instance.StartCoroutine(StartLevel(glNew.levelData));
			
			yield return new WaitForSeconds(0.2f);
			isPlayingLevelChangeAnim = false;
		} else {
			Refresh();
			isPlayingLevelChangeAnim = false;
		}
		
	}
	
	/// <summary>
	/// Linear search by level index; an index with no built button, such as one past the last slot,
	/// returns null.
	/// </summary>
	private GUI_Level GetLevelButton(int levelIdx) {
		foreach(GUI_Level gl in levelButtons) {
			if (gl.levelData.levelIdx == levelIdx) {
				return gl;
			}
		}
		
		return null;
	}
	
}
