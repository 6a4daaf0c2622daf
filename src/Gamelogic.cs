/*
 * Runs the top-level game flow for the scene. It holds the current state (menu, in game or
 * results), creates and destroys the per-level GameMode component, and handles purchase,
 * rewarded-video, social and cloud-data events raised through PluginManager. Awake publishes the
 * static Instance, Start subscribes the plugin handlers and OnDestroy removes them again.
 * ChangeState drives level flow: StartLevel feeds levelToLoad into it, and the results state
 * routes to the success or failure screens. Purchases go through OnIAPPurchasedGeneralIE, which
 * grants the item, closes dialogs, may show a success popup and may start the level stored in
 * PurchaseLastStartedLevelIdx, while rewarded-video rewards run from LastVideoAction when a video
 * finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;

/// <summary>
/// Other code reaches this object through the static Instance set in Awake, so a second copy in a
/// scene would replace the first as Instance.
/// </summary>
public class Gamelogic : MonoBehaviour {

    public static bool restartFromResults;

    /// <summary>
    /// Full-screen blocker used by the loading indicator. ShowLoadingIndicator tints it to 80%
    /// opaque black and enables its Collider2D; HideLoadingIndicator deactivates the whole object.
    /// </summary>
    public GameObject fader;  
    public AudioSource music;

    public Color numberSelect, numberSelectOutline;
    public Color numberColor0, numberColorEven0, numberColorEven1, numberColorOdd0, numberColorOdd1;
    /// <summary>
    /// GetNumberColor indexes this by a number's offset from the level's minNumber, clamped to the
    /// array bounds, so it must hold at least one entry.
    /// </summary>
    public Color[] numberColors;
    public Color normalTextColor, bombTextColor;
    public Color LongChainIndicatorColorLvl1, LongChainIndicatorColorLvl2, LongChainIndicatorColorLvl3;

    public Number numberPrefab;
    public GameObject[] connections;
    /// <summary>
    /// Fixed pool handed out by GetScoreAddEffect; no new effects are created when every entry is
    /// active.
    /// </summary>
    public ScoreAddEffect[] scoreAddEffects;
    
    /// <summary>
    /// Set by ChangeState and read by IsGameActive; the Update switch does nothing per state.
    /// </summary>
    [HideInInspector]public eState state;
    [HideInInspector]public bool isPaused;

    /// <summary>
    /// Added to this GameObject when the in-game state starts and destroyed when returning to the
    /// menu or when results are processed. Many methods test it for null to tell whether a level is
    /// running.
    /// </summary>
    [HideInInspector]public GameMode gameMode;

    /// <summary>
    /// Frame delta clamped in Update and exposed as DeltaTime, so a 0.1 s hitch frame still
    /// advances game logic by only 0.025 s.
    /// </summary>
    [HideInInspector]public float dt;

    ///GAMEMODE
    public LevelData levelToLoad;
    public int test1,test2;
    /// <summary>
    /// Level to start after a lives purchase succeeds, where -1 means none. OnIAPPurchasedGeneralIE
    /// reads it and resets it to -1 when it ends; the value 10001 selects
    /// GameMode.GenerateDailyAppleLevelData instead of a LevelDatas lookup.
    /// </summary>
    public int PurchaseLastStartedLevelIdx = -1;

    /// <summary>
    /// Each ad placement keeps its own ordered network list, and its Show helper displays the ad
    /// from the first network in the list that has one ready.
    /// </summary>
    eAdNetwork[] betweenLevelsAdNetworkPrecedence = new eAdNetwork[]
    {
        eAdNetwork.Supersonic, eAdNetwork.Chartboost
    };
    eAdNetwork[] oneMoreMoveAdNetworkPrecedence = new eAdNetwork[]
    {
        eAdNetwork.Supersonic, eAdNetwork.Chartboost
    };
    eAdNetwork[] oneMoreLifeAdNetworkPrecedence = new eAdNetwork[]
    {
        eAdNetwork.Supersonic, eAdNetwork.Chartboost
    };
    eAdNetwork[] unlockLevelsAdNetworkPrecedence = new eAdNetwork[]
    {
        eAdNetwork.Supersonic, eAdNetwork.Chartboost
    };
    eAdNetwork[] getFreePowerupAdNetworkPrecedence = new eAdNetwork[]
    {
        eAdNetwork.Supersonic, eAdNetwork.Chartboost
    };

    public static bool DEBUG_SHOWLEVELNAMES;

    public static bool isFacebookEnabled;

    public enum eState { menu, ingame, results }

    public delegate IEnumerator dOnIEnumerator();
    /// <summary>
    /// Reward coroutine for the next rewarded video. OnVideoFinished starts it and then clears it,
    /// and OnVideoCancelled clears it without running it, so callers must set it before showing a
    /// video.
    /// </summary>
    public static dOnIEnumerator LastVideoAction;

    public static Gamelogic Instance = null;

    void Awake()
    {
        // Set first, so the remaining Awake steps and anything that later reads Instance see this
        // object.
        Instance = this;

        isFacebookEnabled = true;

        Input.multiTouchEnabled = false;

        User.NeedToChangeLevelOnMainMeinMenu = -1;

        PluginManager pm = PluginManager.Instance;

        Localization loc = GameObject.Find("Localization").GetComponent<Localization>();
        // Localization is initialised by this explicit call, so later Localize lookups, such as
        // the purchase popup title, depend on this Awake having run.
        loc.Awaken();

        Application.targetFrameRate = 55;
        QualitySettings.vSyncCount = 1;

        // Each connection mesh has the selection outline colour written into its vertex colours
        // once, at startup.
        for (int i = 0; i < connections.Length; ++i)
        {
            Util.SetVertexColor(connections[i].GetComponent<MeshRenderer>(), numberSelectOutline);
        }
    }

    public static float DeltaTime 
    {
        get{ return Instance.dt; }
    }

    /// <summary>
    /// Width in a virtual space whose height is fixed at 1334 units, preserving the real aspect
    /// ratio. Example: a 1080x1920 portrait screen gives 1334 / 1920 * 1080 = 750.375, which is
    /// truncated to 750.
    /// </summary>
    public static int GetScreenWidth()
    {
        return (int)(1334.0f / Screen.height * Screen.width);
    }
    public static int GetScreenHeight()
    {
        return 1334;
    }
    /// <summary>
    /// Ratio of the current aspect to 750:1334. A 1080x1920 screen gives 750/1334 divided by
    /// 750/1334 = 1.0; a 1125x2436 screen gives width 616, and 0.4618 / 0.5622 ≈ 0.82.
    /// </summary>
    public static float GetScreenAspectScale()
    {
        return (GetScreenWidth() / (float)GetScreenHeight()) / (750f/1334f);
    }

	// Use this for initialization
	void Start () 
    {              
        // Every GUI is hidden first, so ChangeState(menu) starts from a blank screen and brings
        // the main menu in itself.
        GUI2D.Instance.HideAll();
        ChangeState(eState.menu);

        // Each handler is removed before it is added, so running Start again does not register it
        // twice. OnDestroy removes the same set.
        PluginManager.iap.OnPurchaseStarted -= OnIAPPurchaseStarted;
        PluginManager.iap.OnPurchaseStarted += OnIAPPurchaseStarted;

        PluginManager.iap.OnPurchaseSuccess -= OnIAPPurchasedGeneral;
        PluginManager.iap.OnPurchaseSuccess += OnIAPPurchasedGeneral;

        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelledGeneral;
        PluginManager.iap.OnPurchaseCancelled += OnPurchaseCancelledGeneral;

        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailedGeneral;
        PluginManager.iap.OnPurchaseFailed += OnPurchaseFailedGeneral;

        PluginManager.iap.OnRestorePurchasesStarted -= OnRestorePurchasesStarted;
        PluginManager.iap.OnRestorePurchasesStarted += OnRestorePurchasesStarted;

        PluginManager.iap.OnRestorePurchasesFailed -= OnRestorePurchasesFailed;
        PluginManager.iap.OnRestorePurchasesFailed += OnRestorePurchasesFailed;

        PluginManager.iap.OnRestorePurchasesSuccess -= OnRestorePurchasesSuccess;
        PluginManager.iap.OnRestorePurchasesSuccess += OnRestorePurchasesSuccess;

        PluginManager.iap.OnProductsSet -= OnIAPProductsSet;
        PluginManager.iap.OnProductsSet += OnIAPProductsSet;

        PluginManager.ads.OnVideoFinished -= OnVideoFinished;
        PluginManager.ads.OnVideoFinished += OnVideoFinished;

        PluginManager.ads.OnVideoCancelled -= OnVideoCancelled;
        PluginManager.ads.OnVideoCancelled += OnVideoCancelled;

        PluginManager.social.OnShared -= OnShared;
        PluginManager.social.OnShared += OnShared;

        PluginManager.social.OnShareFailed -= OnShareFailed;
        PluginManager.social.OnShareFailed += OnShareFailed;

        PluginManager.social.OnLoadedFriends -= OnLoadedFriends;
        PluginManager.social.OnLoadedFriends += OnLoadedFriends;

        PluginManager.social.OnLoadFriendsFailed -= OnLoadFriendsFailed;
        PluginManager.social.OnLoadFriendsFailed += OnLoadFriendsFailed;

        PluginManager.social.OnLoggedIn -= OnLoggedIn;
        PluginManager.social.OnLoggedIn += OnLoggedIn;

        PluginManager.social.OnLogInFailed -= OnLogInFailed;
        PluginManager.social.OnLogInFailed += OnLogInFailed;

        PluginManager.social.OnMyScoreArrived -= OnMyScoreArrived;
        PluginManager.social.OnMyScoreArrived += OnMyScoreArrived;

        PluginManager.core.OnCloudDataArrived -= OnCloudDataArrived;
        PluginManager.core.OnCloudDataArrived += OnCloudDataArrived;

        // The request is issued only after OnCloudDataArrived is attached, so a reply is merged
        // into User by that handler.
        PluginManager.core.LoadCloudData();

        if (User.IsSoundEnabled)
        {
            music.Play();        
        }

        // Two video ads are requested at start. Entering the in-game state requests the
        // between-levels, extra-move and extra-life ads each time a level starts.
        CacheUnlockLevelsAd();
        CacheGetFreePowerupAd();
    }

    void OnDestroy()
    {
        PluginManager.iap.OnPurchaseStarted -= OnIAPPurchaseStarted;
        PluginManager.iap.OnPurchaseSuccess -= OnIAPPurchasedGeneral;
        PluginManager.iap.OnPurchaseCancelled -= OnPurchaseCancelledGeneral;
        PluginManager.iap.OnPurchaseFailed -= OnPurchaseFailedGeneral;
        PluginManager.iap.OnRestorePurchasesStarted -= OnRestorePurchasesStarted;
        PluginManager.iap.OnRestorePurchasesFailed -= OnRestorePurchasesFailed;
        PluginManager.iap.OnRestorePurchasesSuccess -= OnRestorePurchasesSuccess;
        PluginManager.iap.OnProductsSet -= OnIAPProductsSet;

        PluginManager.ads.OnVideoFinished -= OnVideoFinished;
        PluginManager.ads.OnVideoCancelled -= OnVideoCancelled;

        PluginManager.social.OnShared -= OnShared;
        PluginManager.social.OnShareFailed -= OnShareFailed;
        PluginManager.social.OnLoadedFriends -= OnLoadedFriends;
        PluginManager.social.OnLoadFriendsFailed -= OnLoadFriendsFailed;
        PluginManager.social.OnLoggedIn -= OnLoggedIn;
        PluginManager.social.OnLogInFailed -= OnLogInFailed;
        PluginManager.social.OnMyScoreArrived -= OnMyScoreArrived;

        PluginManager.core.OnCloudDataArrived -= OnCloudDataArrived;
    }

    void OnApplicationFocus(bool focus)
    {
        // Runs on both focus gain and focus loss, because the flag is not checked.
        User.RecalculateLives();
    }
   
    void OnApplicationQuit()
    {
        // Quitting while a level has started adds one to that level's debug play count and takes
        // one life.
        if(Instance != null && gameMode != null && gameMode.IsStarted())
        {
            int currPlayCount = User.Get_DEBUG_LevelPlayCounts(gameMode.GetLevelData().name);
            User.Set_DEBUG_LevelPlayCounts(gameMode.GetLevelData().name, currPlayCount + 1);
            User.ConsumeLives(1);
        }

        // This preference is deleted on every quit, whatever the state.
        PlayerPrefs.DeleteKey("TEST_Level_idx");
    }

    void OnApplicationPause(bool pause)
    {
        // Going to the background saves the user and schedules notifications; returning to the
        // foreground clears any pending notifications.
        if(pause)
        {
            User.SaveData();
            ScheduleLocalNotification();
        }
        else
        {
            PluginManager.core.ClearLocalNotifications();
        }
    }
	
    public void ChangeState(eState st)
    {
        state = st;
        Debug.Log("CHANGE STATE - " + st);

        // The current GameMode is deinitialised on every transition, including the one into
        // results, before the new state is handled. OnResults still reads the result from it
        // afterwards.
        if(gameMode != null)
            gameMode.Deinit();

        switch (state)
        {
            // Menu shows the main menu if it is not already shown, then destroys GameMode and
            // leaves gameMode null.
            case eState.menu:
                ColorSwitcher.instance.SetUIScheme(0);
                if(!GUI2D.Instance.guiMainMenu.isShown)
                {
                    GUI2D.Instance.guiMainMenu.gameObject.SetActive(true);
                    StartCoroutine(GUI2D.Instance.guiMainMenu.Show());
                }

                if (gameMode != null)
                {
                    Destroy(gameMode);   
                    gameMode = null;
                }
                break;
            // In game caches the per-level ads and replaces any existing GameMode with a new
            // component. It then increments the stored play count and runs
            // GameMode.Init(levelToLoad) as a coroutine, so the level is not ready yet when
            // ChangeState returns.
            case eState.ingame:

                CacheBetweenLevelsAd();
                CacheOneMoreMoveAd();
                CacheOneMoreLifeAd();
                ColorSwitcher.instance.SetUIScheme(0);
                if (gameMode != null)
                    Destroy(gameMode);
      
                gameMode = gameObject.AddComponent<GameMode>();

                SetPlayCount(GetPlayCount() + 1);
                StartCoroutine(gameMode.Init(levelToLoad));

                break;
            // Results marks first play as done and hands over to OnResults, which is where
            // GameMode is destroyed.
            case eState.results:
                DelFirstPlay();
                StartCoroutine(OnResults());
                break;
        }
    }

    public IEnumerator OnResults()
    {
        // The result is read before GameMode is destroyed. Completed challenge levels show the
        // powerup reward and return to the menu, other completed levels show the results screen,
        // and failed levels show the failed-results screen. The in-game GUI is hidden first in
        // every branch.
        Result r = gameMode.GetResult();

        if (gameMode != null)
        {
            Destroy(gameMode);    
            gameMode = null;
        }

        if (r.IsCompleted)
        {
            yield return StartCoroutine(GUI2D.Instance.guiIngame.Hide() );

            if (r.LevelData.mode == LevelData.eModeType.challenge)
            {
                yield return StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.CHALLENGE_REWARD_POWERUP_COUNT));
                ChangeState(eState.menu);
            }
            else
            {
                GUI2D.Instance.guiResults.Init(r);
                yield return StartCoroutine(GUI2D.Instance.guiResults.Show());
            }
        }
        else
        {
            yield return StartCoroutine(GUI2D.Instance.guiIngame.Hide());
            GUI2D.Instance.guiResultsFailed.Init(r);
            yield return StartCoroutine(GUI2D.Instance.guiResultsFailed.Show());
        }
    }

    public void StartLevel(LevelData lvl)
    {
        // levelToLoad must be set before ChangeState, because the in-game branch passes it to
        // GameMode.Init.
        levelToLoad = lvl;
        ChangeState(eState.ingame);
    }

    public void PauseGame()
    {
        // Does nothing when there is no level, so isPaused is not changed while in the menu.
        if (gameMode != null)
        {
            isPaused = true;
            gameMode.OnPaused();
        }
    }
    public void ResumeGame()
    {
        if (gameMode != null)
        {
            isPaused = false;
            gameMode.OnResumed();
        }
    }

    void Update()
    {
        // Clamps the frame delta at 0.025 s, which is one frame at 40 fps. Game code reads the
        // clamped value through DeltaTime.
        dt = Mathf.Min(Time.deltaTime, 0.025f);
		switch(state)
		{
            case eState.menu: break;
            case eState.ingame: break;  
            case eState.results: break;
		}

        // Lives are updated every frame, in every state.
        User.UpdateLives();
    }

    public Color GetNumberColor(int number)
    {
        if(gameMode == null || gameMode.GetLevelData() == null)
            return numberColors[0];

        // Example: with minNumber 1 and six colours, number 1 maps to index 0 and number 4 to
        // index 3. Number 9 clamps to index 5, and numbers below minNumber clamp to 0.
        int min = gameMode.GetLevelData().minNumber;
        int max = gameMode.GetLevelData().maxNumber;

        return numberColors[Mathf.Clamp(number-min, 0, numberColors.Length-1)];
    }

    public ScoreAddEffect GetScoreAddEffect()
    {
        // Returns the first inactive pool entry, or null when every entry is active, so callers
        // must handle null.
        foreach(ScoreAddEffect o in scoreAddEffects)
        {
            if (!o.IsActive())
                return o;
        }

        return null;
    }

    public int GetHighscore()
    {
        return PlayerPrefs.GetInt("Sc", 0);
    }
    public void SetHighscore(int val)
    {
        PlayerPrefs.SetInt("Sc", val);
    }

    public int GetPlayCount()
    {
        return PlayerPrefs.GetInt("Plays", 0);
    }
    public void SetPlayCount(int val)
    {
        PlayerPrefs.SetInt("Plays", val);
    }

    public bool IsFirstPlay()
    {
        // Defaults to true when the key has never been written. DelFirstPlay, called on entering
        // results, stores 0.
        return PlayerPrefs.GetInt("IsFirst", 1) == 1;
    }
    public void DelFirstPlay()
    {
        PlayerPrefs.SetInt("IsFirst", 0);
    }
    public void SetSoundOn()
    {
        if(music != null)
        {
            // Music plays only when sound is enabled and User.IsIPodMusicPlaying is false;
            // otherwise it is stopped.
            if (User.IsSoundEnabled && !User.IsIPodMusicPlaying)
            {
                music.Play();                
            }
            else
            {
                music.Stop();
            }
        }
    }


    public bool IsGameActive()
    {
        // True only while the game is unpaused and in game, GameMode is initialised, input is
        // enabled and connectionsInProgress is zero. gameMode is read before state is checked, so
        // it must be non-null when this is called.
        return (!isPaused && gameMode.connectionsInProgress == 0 && state == eState.ingame && gameMode.IsInited() && gameMode.isUserInputEnabled);
    }

    #region COMMON HANDHELD SCREENS
    /// <summary>
    /// The current screen is the in-game GUI when a GameMode exists and the main menu otherwise.
    /// Popups are wrapped by HideActualMenu and ShowActualMenu so they replace whichever screen is
    /// active.
    /// </summary>
    public IEnumerator ShowActualMenu()
    {
        if(gameMode != null)
        {
            if(!GUI2D.Instance.guiIngame.isShown)
            {
                yield return StartCoroutine(GUI2D.Instance.guiIngame.Show());
            }
        }
        else
        {
            yield return StartCoroutine(GUI2D.Instance.guiMainMenu.AnimIn());
        }
    }
    public IEnumerator HideActualMenu()
    {
        if (gameMode != null)
        {
            yield return StartCoroutine(GUI2D.Instance.guiIngame.Hide());
        }
        else
        {
            yield return StartCoroutine(GUI2D.Instance.guiMainMenu.AnimOut());
        }
    }
    #endregion

    #region IAP DELEGATES
    public void OnIAPPurchaseStarted(eIAP iapId)
    {
        ShowLoadingIndicator();
    }

    public void OnIAPPurchasedGeneral(eIAP iapId)
    {
        // Runs the grant as a coroutine so that dialog hide animations and reward screens can
        // finish in sequence.
        StartCoroutine(OnIAPPurchasedGeneralIE(iapId));
    }

    public IEnumerator OnIAPPurchasedGeneralIE(eIAP iapId)
    {
        // Every item except infiniteLives and noAds is consumed so it can be bought again; those
        // two remain owned.
        if (iapId != eIAP.infiniteLives && iapId != eIAP.noAds)
            PluginManager.iap.ConsumeProduct(iapId);

        // Controls the generic success popup. Cases that show their own reward screen clear it.
        bool needPopup = true;

        switch (iapId)
        {
            // Refills lives, saves, closes the no-more-lives dialog if present and refreshes the
            // main menu.
            case eIAP.rechargeLives:
                User.FullRechargeLives();
                User.SaveData();

                if(GUI2D.Instance.guiNoMoreLives != null)
                    yield return StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());

                if(GUI2D.Instance.guiMainMenu != null)
                    GUI2D.Instance.guiMainMenu.Refresh();
                break;
            case eIAP.infiniteLives:
            
                if(User.HasIAP_RemoveLives)                                 //  Only show popup for first time (since they seem like they can purchase this a lot of times)     
                {
                    needPopup = false;
                }
                
                User.HasIAP_RemoveLives = true;
                User.SaveData();
                
                if (GUI2D.Instance.guiNoMoreLives != null && GUI2D.Instance.guiNoMoreLives.isShown)                
                    yield return StartCoroutine(GUI2D.Instance.guiNoMoreLives.Hide());                
                
                if(GUI2D.Instance.guiMainMenu != null)
                    GUI2D.Instance.guiMainMenu.Refresh();
                break;
            
            // Each single-powerup pack adds a fixed count from GameDatas, saves, closes the buy
            // dialog, refreshes the in-game counters and resumes the game.
            case eIAP.shufflePowerUpPack:
                needPopup = false;
                
                User.PowerUp_ShuffleCount += GameDatas.IAP_POWERUP_SHUFFLE;
                User.SaveData();

                if(GUI2D.Instance.guiBuyPowerUp != null)
                    yield return StartCoroutine(GUI2D.Instance.guiBuyPowerUp.Hide());

                if(GUI2D.Instance.guiIngame != null)
                    GUI2D.Instance.guiIngame.SetPowerUpCounts();

                ResumeGame();
                break;
            case eIAP.hammerPowerUpPack:
                needPopup = false;
                
                User.PowerUp_HammerCount += GameDatas.IAP_POWERUP_HAMMER;
                User.SaveData();

                if(GUI2D.Instance.guiBuyPowerUp != null)
                    yield return StartCoroutine(GUI2D.Instance.guiBuyPowerUp.Hide());

                if(GUI2D.Instance.guiIngame != null)
                    GUI2D.Instance.guiIngame.SetPowerUpCounts();

                ResumeGame();
                break;
            case eIAP.jokerPowerUpPack:
                needPopup = false;
                
                User.PowerUp_JokerCount += GameDatas.IAP_POWERUP_JOKER;
                User.SaveData();

                if(GUI2D.Instance.guiBuyPowerUp != null)
                    yield return StartCoroutine(GUI2D.Instance.guiBuyPowerUp.Hide());

                if(GUI2D.Instance.guiIngame != null)
                    GUI2D.Instance.guiIngame.SetPowerUpCounts();

                ResumeGame();
                break;
            // No User powerup field is changed in this case; the reward count is passed to
            // ShowPowerupRewardGUI.
            case eIAP.powerUpPack:
                needPopup = false;

                User.SaveData();

                HideLoadingIndicator();
                
                // While the reward screen is up, the start screen is moved 10000 units to the left
                // rather than hidden. Its saved position is restored afterwards.
                bool isShown = GUI2D.Instance.guiIngameStart.isShown;   
                Vector3 startPos = GUI2D.Instance.guiIngameStart.transform.localPosition;

                if(isShown)        //  BEZ SAKRIVANJA ZOVE START NA LEVELU(zbog temp svetla)
                    GUI2D.Instance.guiIngameStart.transform.localPosition += new Vector3(-10000, 0, 0);

                // Started on GUI2D's own MonoBehaviour, so the coroutine runs on that object.
                yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.IAP_POWERUP_RANDOMPACK_COUNT));

                if(isShown)
                    GUI2D.Instance.guiIngameStart.transform.localPosition = startPos;
                
                if(GUI2D.Instance.guiIngame != null)
                    GUI2D.Instance.guiIngame.SetPowerUpCounts();
                break;
            // Extra moves: closes the out-of-moves dialog, logs the level to analytics and shows
            // the powerup reward. It then re-enables input, adds
            // GameDatas.NO_MORE_MOVE_IAP_REWARD_MOVE moves and counts one revive. This case
            // requires an active GameMode.
            case eIAP.outOfMoves:
                needPopup = false;

                User.SaveData();

                HideLoadingIndicator();

                if(GUI2D.Instance.guiNoMoreMoves != null)
                    yield return StartCoroutine(GUI2D.Instance.guiNoMoreMoves.Hide());
                
                {
                    Dictionary<string, string> analParams = new Dictionary<string, string>();
                    analParams.Add("Level", gameMode.GetLevelData().levelMapId.ToString());
                    PluginManager.analytics.TrackEvent(eEvent.ExtraMoveIAP, analParams, false);
                }

                yield return GUI2D.Instance.StartCoroutine(GUI2D.Instance.ShowPowerupRewardGUI(GameDatas.NO_MORE_MOVE_IAP_REWARD_POWERUP));
                GUI2D.Instance.guiIngame.SetPowerUpCounts ();
                ResumeGame();

                gameMode.CheckForAutoShuffle();
                gameMode.EnableInput(true);
                gameMode.AddMoves(GameDatas.NO_MORE_MOVE_IAP_REWARD_MOVE);
                ++gameMode.ReviveCount;
                break;
            case eIAP.noAds:                                        //  no ads IAP 
            
                User.HasIAP_NoAds = true;
                User.SaveData();
                
                // Only the GUI2D instance is checked here; guiMainMenu is used directly.
                if (GUI2D.Instance != null)
                    GUI2D.Instance.guiMainMenu.SetNoAds();
                break;    
        }
        
        // Hidden again after the switch, because not every case hides the indicator that
        // OnIAPPurchaseStarted showed.
        HideLoadingIndicator();
        
        if(needPopup)
        {
            // The game is paused and the current screen hidden while the localized success message
            // is shown; both are restored afterwards.
            PauseGame();
            yield return StartCoroutine(HideActualMenu());

            yield return StartCoroutine(GUI2D.Instance.guiInfoPopup.Show(Localization.Localize("PURCHASESUCCESS_title")));
            yield return StartCoroutine(ShowActualMenu());
            
            ResumeGame();
        }

        // After a lives purchase a level is started. From the main menu, the stored index is used;
        // inside a level, the current level restarts; otherwise the stored index is started
        // directly. Example: 10001 generates the daily level from User.ChallengePlayCount, while
        // 12 looks up level 12 in LevelDatas.
        if (iapId == eIAP.rechargeLives || iapId == eIAP.infiniteLives)
        {
            if (GUI2D.Instance != null && GUI2D.Instance.guiMainMenu != null && GUI2D.Instance.guiMainMenu.isShown)
            {
                LevelData ld = LevelDatas.GetLevelData(PurchaseLastStartedLevelIdx);
                if (ld != null)
                {
                    yield return StartCoroutine(GUI2D.Instance.guiMainMenu.StartLevel(ld));
                }
            }
            else if (Instance != null && Instance.gameMode != null)
            {
                if (GUI2D.Instance != null && GUI2D.Instance.guiIngame.isShown)
                {
                    yield return Instance.StartCoroutine(GUI2D.Instance.guiIngame.Hide());
                }

                Instance.ResumeGame();

                Instance.StartLevel(Instance.gameMode.GetLevelData());
            }
            else if(PurchaseLastStartedLevelIdx != -1)
            {
                if (PurchaseLastStartedLevelIdx == 10001) //DAILY APPLE CHALLENGE
                {
                    LevelData ld = GameMode.GenerateDailyAppleLevelData(User.ChallengePlayCount);
                    if (ld != null)
                    {
                        Instance.StartLevel(ld);
                    }
                }
                else
                {
                    LevelData ld = LevelDatas.GetLevelData(PurchaseLastStartedLevelIdx);
                    if (ld != null)
                    {
                        Instance.StartLevel(ld);
                    }
                }

            }
        }
        else if(iapId == eIAP.shufflePowerUpPack || iapId == eIAP.hammerPowerUpPack || iapId == eIAP.jokerPowerUpPack)
        {
            // Powerup packs bring the in-game GUI back in after their buy dialog closes.
            yield return Instance.StartCoroutine(GUI2D.Instance.guiIngame.AnimIn());
        }
        else if(iapId != eIAP.powerUpPack && iapId != eIAP.noAds)
        {
            // Other purchases reshow the current screen; powerUpPack and noAds skip this step.
            yield return StartCoroutine(ShowActualMenu());
        }

        // Cleared at the end, whatever the item was, so a stored level is used for one purchase
        // only.
        PurchaseLastStartedLevelIdx = -1;
    }

    public void OnPurchaseFailedGeneral(eIAP iapId, string message)
    {
        HideLoadingIndicator();
    }

    public void OnPurchaseCancelledGeneral(eIAP iapId)
    {
        HideLoadingIndicator();
    }

    public void OnRestorePurchasesStarted()
    {
        ShowLoadingIndicator();
    }
    public void OnRestorePurchasesFailed(string error)
    {
        HideLoadingIndicator();
    }
    public void OnRestorePurchasesSuccess()
    {
        HideLoadingIndicator();
    }
    #endregion

    public void ShowLoadingIndicator()
    {
        fader.GetComponent<MeshRenderer>().material.color = new Color(0, 0, 0, 0.8f);
        fader.gameObject.SetActive(true);
        fader.GetComponent<Collider2D>().enabled = true;
        // Also starts the platform activity spinner in its large style, which HideLoadingIndicator
        // stops.
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
        Handheld.StartActivityIndicator();
    }

    public void HideLoadingIndicator()
    {
        // Deactivating the fader is enough to remove it, because the colour and collider are set
        // again on the next show.
        fader.SetActive(false);        
        Handheld.StopActivityIndicator();
    }

    void OnIAPProductsSet()
    {
    }

    //GLOBAL - BETWEEN LEVELS, ONE MORE MOVE
    void OnVideoFinished()
    {
        Debug.Log("ON VIDEO FINISHED 1");
        // The reward runs as a coroutine on this object. LastVideoAction is then cleared in every
        // case, so a later video does not run it again.
        if (LastVideoAction != null)
        {
            Debug.Log("ON VIDEO FINISHED 2");
            StartCoroutine(LastVideoAction());
            Debug.Log("ON VIDEO FINISHED 3");
        }
        Debug.Log("ON VIDEO FINISHED 4");
        LastVideoAction = null;
    }

    void OnVideoCancelled()
    {
        // A cancelled video drops the pending reward without running it.
        LastVideoAction = null;
    }

    #region Social
    void OnShared(eSocialAdapter adapter)
    {
    }

    void OnShareFailed(eSocialAdapter adapter, string message)
    {
    }

    void OnLoadedFriends(eSocialAdapter adapter)
    {
        // Only Facebook results refresh the friend list and photos in the main menu and record the
        // current time as LastFacebookSync.
        if (adapter == eSocialAdapter.Facebook)
        {
			if(GUI2D.Instance != null && GUI2D.Instance.guiMainMenu != null)
			{
                List<SocialFriend> friends = PluginManager.social.GetFriends(eSocialAdapter.Facebook);

				GUI2D.Instance.guiMainMenu.RefreshFriends();
				GUI2D.Instance.guiMainMenu.RefreshFriendsPhoto();
			}
             
            User.LastFacebookSync = System.DateTime.Now;
        }
    }
    void OnLoadFriendsFailed(eSocialAdapter adapter, string message)
    {
    }
    void OnLoggedIn(eSocialAdapter adapter)
    {
        // Started on Instance rather than on this object; the two are the same when only one
        // Gamelogic exists.
        Instance.StartCoroutine(OnLoggedInIE(adapter));
    }
    IEnumerator OnLoggedInIE(eSocialAdapter adapter)
    {
		// Logins from any other adapter are ignored.
		if(adapter == eSocialAdapter.Facebook) 
		{
            HideLoadingIndicator(); 
			if(GUI2D.Instance != null)
			{		
				if(GUI2D.Instance.guiOptions != null && GUI2D.Instance.guiOptions.isShown)
				{
					GUI2D.Instance.guiOptions.SetFacebookButtons();
				}

				if(GUI2D.Instance.guiMainMenu != null)
				{
					GUI2D.Instance.guiMainMenu.RefreshFriendsPhoto();
				}

                if (GUI2D.Instance.guiFacebookLogin != null && GUI2D.Instance.guiFacebookLogin.isShown)
				{
                    yield return Instance.StartCoroutine(GUI2D.Instance.guiFacebookLogin.Hide());

                    {
                        Dictionary<string, string> analParams = new Dictionary<string, string>();
                        analParams.Add("LoggedIn", "TRUE");
                        // The event is tracked only when the login popup was open and has just
                        // been hidden.
                        PluginManager.analytics.TrackEvent(eEvent.FacebookLoginPopupShown, analParams, false);
                    }
				}
			}

            // After a login the sync time is reset to DateTime.MinValue, whereas OnLoadedFriends
            // stores the current time.
            User.LastFacebookSync = System.DateTime.MinValue;
		}
    }
    void OnLogInFailed(eSocialAdapter adapter, string message)
    {
		if(adapter == eSocialAdapter.Facebook) 
		{
			// Only a Facebook failure hides the indicator; other adapters leave it as it is.
			HideLoadingIndicator();
		}
    }

    #endregion


    #region ADVERTISMENT
    public void CacheBetweenLevelsAd()
    {
        // Fullscreen ads use the placement name betweenLevels for caching, checking and showing.
        PluginManager.ads.CacheFullscreenAd("betweenLevels");
    }

    public bool ShowBetweenLevelsAd()
    {
        // The early-level check applies only here; HasBetweenLevelsAd does not test
        // LastUnlockedLevel, so it can return true while this method returns false.
        if (User.LastUnlockedLevel < 6)  // do not show ads for first levels!
            return false;

        bool found = false;

        // Counts the networks skipped before a hit; it is used only in the log line.
        int precedence = 0;
        
        foreach(eAdNetwork net in betweenLevelsAdNetworkPrecedence)
        {
            if (PluginManager.ads.HasCachedFullscreenAd(net, "betweenLevels"))
            {
                Debug.Log("CACHED AD FOUND: " + net + "   PRECEDENCE: " + precedence + ".   SHOWING...");
                PluginManager.ads.ShowFullscreenAd(net, "betweenLevels");
                found = true;
                break;
            }
            Debug.Log("CACHED AD NOT FOUND FOR ADAPTER: " + net + ".   SKIPPING TO NEXT IN PRECEDENCE...");
            precedence++;
        }

        // Another ad is requested whether or not one was shown, so the next call has a chance of
        // finding one ready.
        PluginManager.ads.CacheFullscreenAd("betweenLevels");

        return found;
    }

    public bool HasBetweenLevelsAd()
    {
        foreach (eAdNetwork net in betweenLevelsAdNetworkPrecedence)
        {
            if (PluginManager.ads.HasCachedFullscreenAd(net, "betweenLevels"))
            {
                return true;
            }
        }
        return false;
    }

    //GLOBAL - BETWEEN LEVELS, ONE MORE MOVE
    public void CacheOneMoreMoveAd()
    {
        // All four video placements call the same CacheVideoAd with no placement name.
        // IsVideoAdAvailable takes only a network, and every list holds the same networks, so
        // availability is identical across placements.
        PluginManager.ads.CacheVideoAd();
    }

    public bool ShowOneMoreMoveAd()
    {
        // Returns whether a video started. The reward is granted later through LastVideoAction,
        // not by this method.
        bool found = false;
        int precedence = 0;

        foreach (eAdNetwork net in oneMoreMoveAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                Debug.Log("CACHED REWARDED VIDEO FOUND: " + net + "   PRECEDENCE: " + precedence + ".   SHOWING...");
                PluginManager.ads.ShowVideoAd(net);
                found = true;
                break;
            }
            Debug.Log("CACHED REWARDED VIDEO NOT FOUND FOR ADAPTER: " + net + ".   SKIPPING TO NEXT IN PRECEDENCE...");
            precedence++;
        }
        // A new video is requested after every attempt, successful or not.
        PluginManager.ads.CacheVideoAd();

        return found;
    }

    public bool HasOneMoreMoveAd()
    {
        foreach (eAdNetwork net in oneMoreMoveAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                return true;
            }
        }
        return false;
    }

    //ONE MORE LIFE
    public void CacheOneMoreLifeAd()
    {
        PluginManager.ads.CacheVideoAd();
    }

    /// <summary>
    /// Same flow as ShowOneMoreMoveAd, but it walks oneMoreLifeAdNetworkPrecedence.
    /// </summary>
    public bool ShowOneMoreLifeAd()
    {
        bool found = false;
        int precedence = 0;

        foreach (eAdNetwork net in oneMoreLifeAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                Debug.Log("CACHED REWARDED VIDEO FOUND: " + net + "   PRECEDENCE: " + precedence + ".   SHOWING...");
                PluginManager.ads.ShowVideoAd(net);
                found = true;
                break;
            }
            Debug.Log("CACHED REWARDED VIDEO NOT FOUND FOR ADAPTER: " + net + ".   SKIPPING TO NEXT IN PRECEDENCE...");
            precedence++;
        }
        PluginManager.ads.CacheVideoAd();

        return found;
    }

    public bool HasOneMoreLifeAd()
    {
        foreach (eAdNetwork net in oneMoreLifeAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                return true;
            }
        }
        return false;
    }

    //UNLOCK LEVELS
    public void CacheUnlockLevelsAd()
    {
        PluginManager.ads.CacheVideoAd();
    }

    /// <summary>
    /// Same flow as ShowOneMoreMoveAd, but it walks unlockLevelsAdNetworkPrecedence.
    /// </summary>
    public bool ShowUnlockLevelsAd()
    {
        bool found = false;
        int precedence = 0;

        foreach (eAdNetwork net in unlockLevelsAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                Debug.Log("CACHED REWARDED VIDEO FOUND: " + net + "   PRECEDENCE: " + precedence + ".   SHOWING...");
                PluginManager.ads.ShowVideoAd(net);
                found = true;
                break;
            }
            Debug.Log("CACHED REWARDED VIDEO NOT FOUND FOR ADAPTER: " + net + ".   SKIPPING TO NEXT IN PRECEDENCE...");
            precedence++;
        }
        PluginManager.ads.CacheVideoAd();

        return found;
    }

    public bool HasUnlockLevelsAd()
    {
        foreach (eAdNetwork net in unlockLevelsAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                return true;
            }
        }
        return false;
    }

    //GET FREE POWERUP
    public void CacheGetFreePowerupAd()
    {
        PluginManager.ads.CacheVideoAd();
    }

    /// <summary>
    /// Same flow as ShowOneMoreMoveAd, but it walks getFreePowerupAdNetworkPrecedence.
    /// </summary>
    public bool ShowGetFreePowerupAd()
    {
        bool found = false;
        int precedence = 0;

        foreach (eAdNetwork net in getFreePowerupAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                Debug.Log("CACHED REWARDED VIDEO FOUND: " + net + "   PRECEDENCE: " + precedence + ".   SHOWING...");
                PluginManager.ads.ShowVideoAd(net);
                found = true;
                break;
            }
            Debug.Log("CACHED REWARDED VIDEO NOT FOUND FOR ADAPTER: " + net + ".   SKIPPING TO NEXT IN PRECEDENCE...");
            precedence++;
        }
        PluginManager.ads.CacheVideoAd();

        return found;
    }

    public bool HasGetFreePowerupAd()
    {
        foreach (eAdNetwork net in getFreePowerupAdNetworkPrecedence)
        {
            if (PluginManager.ads.IsVideoAdAvailable(net))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region LOCAL NOTIFICATIONS
    private void ScheduleLocalNotification()
    {
        // Existing notifications are cleared first so that repeated pauses do not stack
        // duplicates. The disabled check that follows therefore leaves none scheduled.
        PluginManager.core.ClearLocalNotifications();

        if (!User.IsNotificationEnabled)
            return;

        // Time until full lives: the countdown to the next life plus one full recharge period for
        // each further missing life. Example: max 5, 2 lives, a 300 s countdown and a 1800 s
        // recharge time give 300 + (5 - 2 - 1) * 1800 = 3900 s.
        float firstNotificationTime = (float)User.GetRechargeCountdown();

        float diff = GameDatas.USER_MAX_LIVES - User.Lives - 1;

        firstNotificationTime += diff * GameDatas.LIVES_RECHARGE_TIME;

        if (User.Lives == GameDatas.USER_MAX_LIVES || User.HasIAP_RemoveLives)                                             //  Do not do this if lives are maxed 
            firstNotificationTime = 0;

        // After a max-lives or lives-purchase reset, the value is 0 and this notification is
        // skipped.
        if (firstNotificationTime > 0)           
            PluginManager.core.SendLocalNotification(firstNotificationTime, "You have full lives again! Let's play!", CoreManager.eNotificationRepeatInterval.None);     //  original text


        string[] messages = new string[] 
        { 
            "Let's have some fun!",  
            "Perform epic blasts now!",  
            "Numers are fun, aren't they?",  
            "Numbers don't lie. See it yourself!",  
            "Let's finish another level!",
            "3, 2, 1, play!"
        };

        int daysAdd = 1;

        // Seconds from now until 07:15 tomorrow, local time: 86400 minus the seconds since
        // midnight, plus 26100. Example at 20:00 (72000 s): 86400 - 72000 + 26100 = 40500 s.
        // Seconds since midnight are below 86400, so the result is positive.
        float notificationTime = 86400f * daysAdd - (float)(System.DateTime.Now - System.DateTime.Now.Date).TotalSeconds + 3600 * 7.25f;
        if(notificationTime > 0)
        {
            // Repeats daily with one message picked at random; Random.Range with int bounds
            // excludes messages.Length.
            PluginManager.core.SendLocalNotification(notificationTime, messages[UnityEngine.Random.Range(0, messages.Length)], CoreManager.eNotificationRepeatInterval.Day);
        }

        // Negative when the free powerup is already available; the clamp to 0 then skips the
        // reminder.
        float nextPowerupTime = (float)User.NextPowerupVideoTime.Subtract(System.DateTime.Now).TotalSeconds;
        nextPowerupTime = Mathf.Max(nextPowerupTime, 0);

        if(nextPowerupTime > 0)
            PluginManager.core.SendLocalNotification(nextPowerupTime, "Claim your free daily powerup!", CoreManager.eNotificationRepeatInterval.None);     //  original text
    }

    #endregion

    private void OnMyScoreArrived(eSocialAdapter adapter, int score)
    {
    }

	public void OpenFacebookPage()
	{
		// Tries the app URL scheme first; WaitForRequest opens the web page instead if the request
		// reports an error.
		WWW www = new WWW("fb://page/000000000000000");
		StartCoroutine(WaitForRequest(www));
	}
	
	private IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		
		// check for errors
		if(www.error == null)
		{
			Debug.Log("Sucess!: "+ www.text);
		}
		else
		{
			Application.OpenURL ("http://www.facebook.com/000000000000000");
		}
	}
	
	private void OnCloudDataArrived( string data )
	{
        // The cloud payload is handed to User.MergeData with true as its second argument.
        User.MergeData(data, true);
	}

    ///////////// FULLSCREEN MAKER
    public static bool isMakingShots;
    int actualShotLevel = 1;
    /// <summary>
    /// Starts a capture pass from level 1. Each MakeNextShot call starts the next unlocked level,
    /// and MakeShot saves the screen for a given level.
    /// </summary>
    public void MakeShots()
    {
        isMakingShots = true;
        actualShotLevel = 1;
        MakeNextShot();
    }
    public void MakeNextShot()
    {
        // Does nothing before MakeShots is called or after the pass has passed the last level.
        if (!isMakingShots) return;

        // Locked levels are skipped. The loop stops on the first unlocked level; past the last
        // level the capture ends.
        while(true)
        {
            LevelData ld = LevelDatas.GetLevelData(actualShotLevel);
            if (ld == null)
            {
                isMakingShots = false;
                return;
            }
            else if (ld.isLockedLevelData)
                ++actualShotLevel;
            else
                break;
        }

        // The level is fetched again by index. actualShotLevel then advances, so the next call
        // resumes after this level.
        StartLevel(LevelDatas.GetLevelData(actualShotLevel));
        ++actualShotLevel;
    }
    public void MakeShot(LevelData ld)
    {
        // Written to a Shots folder under Application.dataPath. Example: levelIdx 7 with the name
        // Forest is saved as 7__Forest.png.
        Application.CaptureScreenshot(Application.dataPath + "/Shots/" + ld.levelIdx + "__" + ld.name + ".png");
    }
}
