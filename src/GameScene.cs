using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start: builds, inactive, the objects the game's scene held, sets the values and list sizes
/// the code indexes, then activates them in order. Everything else (the art) is left to the
/// engine's blank placeholders.
/// </summary>
public static class GameScene
{
	/// <summary>
	/// Map slots climb the map 200 units apart, swinging left and right.
	/// </summary>
	const float MAP_SLOT_HEIGHT = 200f;
	const float MAP_SLOT_SWING = 180f;

	public static void Load()
	{
		// At z -100, a lower z means nearer the camera; GameHost.ActiveObjects relies on this to
		// put the topmost popup first.
		Camera camera = Add<Camera>("Main Camera");
		camera.transform.position = new Vector3(0, 0, -100);

		Localization localization = Add<Localization>("Localization");
		foreach (Language.eLanguage id in System.Enum.GetValues(typeof(Language.eLanguage)))
		{
			// MAX is skipped, so it gets no Language entry.
			if (id == Language.eLanguage.MAX)
				continue;
			Language language = new Language();
			language.language = id;
			// Only English is enabled and filled with words. The other languages are listed with
			// empty dictionaries.
			language.Enabled = id == Language.eLanguage.English;
			localization.languages.Add(language);
			if (language.Enabled)
				FillWords(language, Resources.Load<TextAsset>("English").text);
		}

		ColorSwitcher colorSwitcher = Add<ColorSwitcher>("ColorSwitcher");
		SoundManager soundManager = Add<SoundManager>("SoundManager");
		NumberPool numberPool = Add<NumberPool>("NumberPool");
		LevelDatas levelDatas = Add<LevelDatas>("LevelDatas");

		GUI2D gui = Add<GUI2D>("GUI2D");
		// These screens must already exist once GUI2D is added, because they are used straight
		// away.
		SetUpMainMenu(gui.p_guiMainMenu);
		SetUpIngame(gui.p_guiIngame);

		GUI_Ingame_Start start = gui.p_guiIngameStart;
		// A button under its holder is hidden together with the holder.
		Nest(start.btnStart, start.goStart);
		Nest(start.btnPowerupPack, start.goPowerups);
		Nest(start.textPowerupTitle.transform, start.goPowerups);
		Nest(start.textPowerupDiscount.transform, start.goPowerups);
		gui.p_guiIngameStart.goStars = Stars(gui.p_guiIngameStart, 3);
		gui.p_guiIngameStart.goalComponents = Children<GUI_GoalComponent>(gui.p_guiIngameStart, "goalComponent", 5);

		GUI_Results results = gui.p_guiResults;
		Nest(results.btnRestart, results.goRestart);
		Nest(results.btnContinue, results.goContinue);
		Nest(results.btnRate, results.goRate);
		Nest(results.textRate.transform, results.goRate);
		Nest(results.btnLike, results.goLike);
		Nest(results.textLike.transform, results.goLike);
		Nest(results.btnVideoPowerup, results.goVideoPowerup);
		Nest(results.textVideoPowerupTitle.transform, results.goVideoPowerup);
		Nest(results.textVideoPowerupRemainingTitle.transform, results.goVideoPowerupLock);
		Nest(results.textVideoPowerupRemainingTime.transform, results.goVideoPowerupLock);
		// The video power-up and its lock go under goPowerups after their own parts, so hiding
		// goPowerups hides both.
		Nest(results.goVideoPowerup.transform, results.goPowerups);
		Nest(results.goVideoPowerupLock.transform, results.goPowerups);
		gui.p_guiResults.goStars = Stars(gui.p_guiResults, 3);
		gui.p_guiResults.goRestart.AddComponent<Animation>();
		gui.p_guiResults.goContinue.AddComponent<Animation>();

		GUI_Results_Failed failed = gui.p_guiResultsFailed;
		Nest(failed.btnRestart, failed.goRestart);
		Nest(failed.btnVideoPowerup, failed.goVideoPowerup);
		Nest(failed.textVideoPowerupTitle.transform, failed.goVideoPowerup);
		Nest(failed.textVideoPowerupRemainingTitle.transform, failed.goVideoPowerupLock);
		Nest(failed.textVideoPowerupRemainingTime.transform, failed.goVideoPowerupLock);
		Nest(failed.goVideoPowerup.transform, failed.goPowerups);
		Nest(failed.goVideoPowerupLock.transform, failed.goPowerups);
		// One life icon is made per possible life.
		gui.p_guiResultsFailed.goLives = Lives(gui.p_guiResultsFailed, GameDatas.USER_MAX_LIVES);
		gui.p_guiConfirmRestart.goLives = Lives(gui.p_guiConfirmRestart, GameDatas.USER_MAX_LIVES);
		Nest(gui.p_guiConfirmRestart.btnRestart, gui.p_guiConfirmRestart.goRestart);
		Nest(gui.p_guiNoMoreMoves.btnIAP, gui.p_guiNoMoreMoves.goIAP);
		Nest(gui.p_guiNoMoreMoves.textIAPReward.transform, gui.p_guiNoMoreMoves.goIAP);
		Nest(gui.p_guiNoMoreMoves.textIAPValue.transform, gui.p_guiNoMoreMoves.goIAP);
		Nest(gui.p_guiNoMoreMoves.btnVideo, gui.p_guiNoMoreMoves.goVideo);
		Nest(gui.p_guiNoMoreMoves.textVideoReward.transform, gui.p_guiNoMoreMoves.goVideo);
		Nest(gui.p_guiNoMoreMoves.textVideoValue.transform, gui.p_guiNoMoreMoves.goVideo);
		Nest(gui.p_guiOptions.btnLike, gui.p_guiOptions.goLike);
		Nest(gui.p_guiOptions.textLikeTitle.transform, gui.p_guiOptions.goLike);
		Nest(gui.p_guiOptions.btnFacebookLogin, gui.p_guiOptions.goFacebookLogin);
		Nest(gui.p_guiOptions.textFBLoginTitle.transform, gui.p_guiOptions.goFacebookLogin);
		Nest(gui.p_guiUnlockLevels.btnVideo, gui.p_guiUnlockLevels.goVideo);
		Nest(gui.p_guiUnlockLevels.textVideoReward.transform, gui.p_guiUnlockLevels.goVideo);
		Nest(gui.p_guiUnlockLevels.textVideoValue.transform, gui.p_guiUnlockLevels.goVideo);
		Nest(gui.p_guiUnlockLevels.iconVideo.transform, gui.p_guiUnlockLevels.goVideo);
		Nest(gui.p_guiRewardMore.btnGet, gui.p_guiRewardMore.goBtnGet);
		Nest(gui.p_guiReward.btnGet, gui.p_guiReward.goGet);
		Nest(gui.p_guiTutorialPopup.btnOk, gui.p_guiTutorialPopup.goBtnOk);
		Nest(gui.p_guiTutorialSimplePopup.btnOk, gui.p_guiTutorialSimplePopup.goBtnOk);

		GUI_Reward reward = gui.p_guiReward;
		reward.reward1Icons = Objects(reward, "reward1Icon", 3);
		reward.reward2Icons = Objects(reward, "reward2Icon", 3);
		reward.reward3Icons = Objects(reward, "reward3Icon", 3);
		reward.rewardRays = Objects(reward, "rewardRay", 3);
		reward.rewardCards = Objects(reward, "rewardCard", 3);

		Gamelogic gamelogic = Add<Gamelogic>("Gamelogic");
		gamelogic.numberColors = new Color[10];
		for (int i = 0; i < gamelogic.numberColors.Length; i++)
		{
			// Ten colours run from yellow-orange at index 0 to blue at index 9, since t = i / 9
			// goes 0 to 1. For example, index 4 sits at t ≈ 0.44.
			gamelogic.numberColors[i] = Color.Lerp(new Color(1f, 0.8f, 0.2f), new Color(0.3f, 0.4f, 1f), i / 9f);
		}
		// Exactly 40 connection pieces and 30 score effects are made, and all start hidden;
		// nothing here makes more later.
		gamelogic.connections = Objects(gamelogic, "connection", 40).ConvertAll(WithRenderer).ToArray();
		foreach (GameObject connection in gamelogic.connections)
			connection.SetActive(false);
		gamelogic.scoreAddEffects = Children<ScoreAddEffect>(gamelogic, "scoreAddEffect", 30).ToArray();
		foreach (ScoreAddEffect effect in gamelogic.scoreAddEffects)
			effect.gameObject.SetActive(false);
		gamelogic.fader.AddComponent<MeshRenderer>();
		gamelogic.fader.AddComponent<Collider2D>();
		gamelogic.fader.SetActive(false);

		// Every object was made inactive, so no Awake runs until all fields and lists are filled.
		// Activation then happens in this order, with gui and gamelogic last.
		foreach (Component c in new Component[] { camera, localization, colorSwitcher, soundManager, numberPool, levelDatas, gui, gamelogic })
			c.gameObject.SetActive(true);
	}

	static void SetUpMainMenu(GUI_MainMenu menu)
	{
		menu.isPopup = false;
		menu.textQuote = Children<TextMesh>(menu, "textQuote", 3);
		menu.textQuotePerson = Children<TextMesh>(menu, "textQuotePerson", 3);

		// One slot is made per sorted level name, so the slot count follows
		// GameDatas.levelDataSortedNames.
		menu.levelsParents = Objects(menu.levelsParent, "levelSlot", GameDatas.levelDataSortedNames.Count);
		for (int i = 0; i < menu.levelsParents.Count; i++)
		{
			// For example, slot 0 sits at (0, -450) and slot 1 at about (129, -250), since
			// sin(0.8) ≈ 0.717.
			menu.levelsParents[i].transform.localPosition = new Vector3(Mathf.Sin(i * 0.8f) * MAP_SLOT_SWING, -450 + i * MAP_SLOT_HEIGHT, 0);
		}

		menu.levelPrefab.background.AddComponent<MeshRenderer>();
		menu.levelPrefab.stars = Stars(menu.levelPrefab, 3);
	}

	static void SetUpIngame(GUI_Ingame ingame)
	{
		ingame.isPopup = false;
		Nest(ingame.btnRestart, ingame.goBtnRestart);
		Nest(ingame.btnMenu, ingame.goBtnMenu);
		Nest(ingame.goBtnRestart.transform, ingame.goPauseMenu);
		Nest(ingame.goBtnMenu.transform, ingame.goPauseMenu);
		ingame.goalComponents = Children<GUI_GoalComponent>(ingame, "goalComponent", 5).ToArray();
		ingame.scoreStars = Stars(ingame, 3);
		ingame.feedbackTexts = Children<GUI_FeedbackText>(ingame, "feedbackText", 3);
		ingame.feedbackPopups = Children<GUI_FeedbackPopup>(ingame, "feedbackPopup", 3);
		ingame.connectionLines = Objects(ingame, "connectionLine", 3).ConvertAll(go => go.transform).ToArray();
		ingame.connectionArcs = Objects(ingame, "connectionArc", 3).ConvertAll(go => WithRenderer(go).transform).ToArray();
	}

	/// <summary>
	/// Puts a button, or a text or icon of its part, inside the object that shows and hides it.
	/// </summary>
	static void Nest(Transform child, GameObject holder)
	{
		child.parent = holder.transform;
	}

	static T Add<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		// The object is inactive before AddComponent, so the component's Awake waits for
		// activation.
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static List<GameObject> Objects(Component parent, string name, int count)
	{
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < count; i++)
		{
			// An index is appended to each name, as in star0, star1, star2.
			GameObject go = new GameObject(name + i);
			go.transform.parent = parent.transform;
			list.Add(go);
		}
		return list;
	}

	static List<T> Children<T>(Component parent, string name, int count) where T : Component
	{
		return Objects(parent, name, count).ConvertAll(go => go.AddComponent<T>());
	}

	static GameObject WithRenderer(GameObject go)
	{
		go.AddComponent<MeshRenderer>();
		return go;
	}

	static List<GUI_Star> Stars(Component parent, int count)
	{
		return Objects(parent, "star", count).ConvertAll(go => WithRenderer(go).AddComponent<GUI_Star>());
	}

	static List<GUI_Life> Lives(Component parent, int count)
	{
		return Objects(parent, "life", count).ConvertAll(go => WithRenderer(go).AddComponent<GUI_Life>());
	}

	/// <summary>
	/// One word per line, KEY=value.
	/// </summary>
	static void FillWords(Language language, string text)
	{
		foreach (string line in text.Split('\n'))
		{
			int eq = line.IndexOf('=');
			// Lines without '=' or starting with it are skipped. The value keeps any further '='
			// signs, and only a trailing '\r' is removed, so CRLF files read the same.
			if (eq > 0)
				language.dictionary.Add(new Language.Word(line.Substring(0, eq), line.Substring(eq + 1).TrimEnd('\r'), false));
		}
	}
}
