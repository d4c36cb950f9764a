/*
 * Runs the expo title menu: intro, player-count, one-player and two-player level select, and
 * credits screens sit as children of one "Scenes" object, and the menu tweens that parent so the
 * chosen screen is centred. Start finds the screens by name and lays them out from the native
 * resolution. It also collects the numbered level objects, hides locked entries based on saved
 * ranks, and wires the intro text-switch callback. Update reads input each frame and dispatches on
 * currentScene. TransitionInto changes currentScene and sets isTransitioning, which blocks input
 * until a timer clears it. LateUpdate refreshes highlights, descriptions and walking characters
 * when a selection index changes, and GoToLevelRoutine flashes, fades and loads the chosen level.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using SA.GoogleDoc;
using System.Collections;
using DG.Tweening;
using UnityFileDialog;
using DG.Tweening.Plugins.Options;

public class scnExpoMenu : scnBase
{
	/// <summary>
	/// PlayerPrefs key; UpdatePlayerScheme reads it with default 0, and the ctrl-k debug combo
	/// flips it between 0 and 1.
	/// </summary>
	public const string PlayerSwapKey = "PlayerSwap";
	/// <summary>
	/// PlayerPrefs key read with default 1 and negated by the ctrl-j debug combo, so it alternates
	/// between 1 and -1; in this class it is only written and shown in the debug overlay.
	/// </summary>
	public const string JoyconXFlipKey = "JoyconXFlip";
	
	/// <summary>
	/// In divekick mode a level starts only when the two players' press timestamps differ by less
	/// than this many seconds; the same value delays cursor moves there.
	/// </summary>
	const float MaxTimeBetweenButtonsToSelectLevel = 0.04f;
	/// <summary>
	/// Seconds a divekick player must hold a button on a level screen before the menu goes back to
	/// the players screen.
	/// </summary>
	const float MinHoldTime = 1.3f;
	/// <summary>
	/// Seconds of holding after which a partial slide toward the players screen begins; releasing
	/// before MinHoldTime slides back.
	/// </summary>
	const float MinHoldFakeTransition = 0.4f;

	/// <summary>
	/// Level ids for two-player mode, indexed in parallel with the Level2P_n objects and
	/// description2p.
	/// </summary>
	string[] levels2p = new string[] { 
		"OrientalInsomniac",
		"Boss2",
		"HaileyDuet",
		"Lesmis",
		"rhythmWeightlifter",
		"fGirlfriend",
		"sleevePaint"
	};
	
	/// <summary>
	/// Level ids for one-player mode, indexed in parallel with the Level1P_n objects and
	/// description1p; static so the static PassedLevelsFromList can be called with it.
	/// </summary>
	public static readonly string[] levels1p = new string[] { 
		"OrientalInsomniac",
		"Boss2",
		"HaileyDuet",
		"Lesmis",
		"InsomniacHard",
		"sleevePaint",
		"Op10No4",
		"ArtExercise"
	};
	
	/// <summary>
	/// Index of Op10No4 in levels1p; its entry is hidden unless six levels are perfected, its
	/// description goes to a separate label set once in Start, and selecting it slides the scenes
	/// to a fixed x in LateUpdate.
	/// </summary>
	const int secretLevelIndex1p = 6;
	/// <summary>
	/// Index of ArtExercise in levels1p; hidden in booth mode and until at least four levels1p
	/// entries are passed.
	/// </summary>
	const int artExerciseLevel1P = 7;
	/// <summary>
	/// Index of fGirlfriend in levels2p; hidden in booth mode and while fewer than two levels1p
	/// entries are perfected.
	/// </summary>
	const int secretLevelIndex2p = 5;

	const string sleevePaintId = "sleevePaint";
	const string rhythmWeightlifterId = "rhythmWeightlifter";
	public const string ArtExerciseLevel = "ArtExercise";
	public const string Op10No4Level = "Op10No4";
	
	/// <summary>
	/// Suffixes for "expo." localization keys, one per levels1p entry in the same order.
	/// </summary>
	string[] description1p = { "medium", "medium", "hard", "hard", "harder", "sleevePaint", "easiest", "easy" };
	/// <summary>
	/// Suffixes for "expo." localization keys, one per levels2p entry in the same order.
	/// </summary>
	string[] description2p = { "medium", "medium", "hard", "hard", "bonus", "bonus", "sleevePaint" };

	public Logo logo;
	public tk2dSprite background;
	public GameObject currentScene;
	public GameObject expoSetttings;
	/// <summary>
	/// Set during a screen slide, the scripted dialogue and a level load; Update returns early
	/// while it is true, and TransitionInto ignores calls made during it.
	/// </summary>
	public bool isTransitioning;
	public TextMesh demoComplete;
	public GameObject noteParticles;
	public GameObject newInstructions;
	public GameObject oldInstructions;
	public AnimationData sceneTransition;
	/// <summary>
	/// Fraction of sceneTransition.duration during which input stays blocked; for example, a
	/// duration of 0.8 and a ratio of 0.5 unblock controls after 0.4 s.
	/// </summary>
	public float ratioControlsBlocked;
	public RDIntroMenu introMenu;
	public AnimationData secretLevelTransition;
	public tk2dSpriteAnimator animCredits;
	
	[Header("Debug")]
	public Text debugText;
	public Text setDialogueFolderLabel;
	public Text switchFlag;
	public Text customButtonFlag;
	
	[Header("Divekick-specific")]
	public GameObject playerSelect_divekick;
	public GameObject onePlayer_divekick;
	public GameObject twoPlayer_divekick;
	
	/// <summary>
	/// Each object's active state is flipped on every beat in divekick mode.
	/// </summary>
	public GameObject[] alternateActiveEachBeat;
	
	public List<WalkingSelectableCharacter> walkingCharacters = new List<WalkingSelectableCharacter>();

	/// <summary>
	/// Filled in Start with Level1P_0, Level1P_1, and so on, until a name is not found.
	/// </summary>
	List<GameObject> levelObjects1p = new List<GameObject>();
	List<GameObject> levelObjects2p = new List<GameObject>();
	
	[NonSerialized]
	public string defaultInstructions = "";

	/// <summary>
	/// Divekick press times start 50 s apart, so the "pressed together" test fails until both
	/// players really press; ResetDivekickTimestamps restores these values.
	/// </summary>
	float p1DownTimestamp = -50, p2DownTimestamp = -100;

	[NonSerialized]
	public bool startAfreshSelected = false;

	string[] textSwitchOptions_original;
	string[] textSwitchOptions_language;
	string[] textSwitchOptions_voiceLanguage;
 
	GameObject scenes, introScene, creditsScene, playersScene, onePlayerScene, twoPlayerScene;

	TextSwitch textSwitch;
	
	/// <summary>
	/// Start at -1 so that the first LateUpdate on a level screen differs from the selection index
	/// 0 and refreshes the display.
	/// </summary>
	int prevOnePlayerLevel = -1;
	int prevTwoPlayerLevel = -1;
	int levelSelected1p;
	int levelSelected2p;
	
	Color NotSelectedColor;
	Color SelectedColor;
	
	GameObject mOnePlayerButton;
	GameObject mTwoPlayersButton;
	
	TextMesh mOnePlayerLevelDescription;
	TextMesh mOnePlayerLevelDescription_secret;
	TextMesh mTwoPlayerLevelDescription;
	/// <summary>
	/// Player-count cursor: 0 selects the one-player screen, 1 the two-player screen.
	/// </summary>
	int mPlayersModeSelected;
	Vector2 initialLogoPosition;
	
	/// <summary>
	/// Tracks which option list the intro text switch shows, so the selection callback and the
	/// cancel key know how to read the chosen index.
	/// </summary>
	enum TextSwitchSelection { MainSelection, Language, VoiceLanguage };
	TextSwitchSelection textSwitchSelection;
	
	/// <summary>
	/// Tweened by TransitionInto (0.5 on the one-player screen, 1 on the two-player screen, 0
	/// elsewhere) and passed to the spotlight every frame.
	/// </summary>
	[NonSerialized] public float spotlightAlpha = 0f;
	[NonSerialized] public bool brightMode;
	
	/// <summary>
	/// Handle to the running volume tween, so a new fade can kill the old one first.
	/// </summary>
	Tween volumeFade;
	/// <summary>
	/// Time of the last key press; LateUpdate drops the volume after 5 s without one.
	/// </summary>
	float anyKeyTimestamp;
	const float LowVolume = 0.3f;
	const float FullVolume = 1f;

	/// <summary>
	/// Null until a level screen is entered; UpdateSpotlight does nothing while it is null.
	/// </summary>
	Transform spotlightShouldFocus;

	/// <summary>
	/// Sets the save slot to 0 before base.Awake, then registers this menu as the active scnBase
	/// instance.
	/// </summary>
	void Awake()
	{
		Persistence.currentSlotIndex = 0;
		base.Awake();
		_instance = this as scnBase;
		currentLevelSelect = "scnExpoMenu";
		muteWhenGameUnfocused = true;
	}
	
	/// <summary>
	/// True only when scnBase.instance is a scnGame that is not paused; false when the instance is
	/// null or is any other scene type.
	/// </summary>
	public bool isPlaying
	{
		get
		{
			if (scnBase.instance != null)
			{
				scnGame instance = scnBase.instance as scnGame;

				if(instance != null)  {
					return !instance.paused;
				}
			}

			return false;
		}
	}

	void Start()
	{
		base.Start();
		gc.booth = true;
		// The booth timer runs only in built players, not in the editor.
		if (!Application.isEditor)
			BoothTimer.Run();

		RDRichPresence.Instance?.UpdatePresence();

		scenes = GameObject.Find("Scenes");
		introScene = GameObject.Find("Intro");
		playersScene = GameObject.Find("Players");
		onePlayerScene = GameObject.Find("OnePlayer");
		twoPlayerScene = GameObject.Find("TwoPlayer");
		creditsScene = GameObject.Find("Credits");
		
		// A character that has a preferred day destination is moved there instantly; gamePosition
		// records the destination entity's current world position before the move.
		walkingCharacters.AddRange(GameObject.FindObjectsOfType<WalkingSelectableCharacter>());
		foreach (WalkingSelectableCharacter wc in walkingCharacters) {
			foreach (WalkingSelectableCharacter.Destination dest in wc.dayDestinations) {
				if (dest.preferred)
				{
					SelectableCharacter preferredChar = dest.destEnt as SelectableCharacter;
					preferredChar.gamePosition = preferredChar.gameObject.transform.position;
					wc.MoveCharacter(dest, true);
				}
			}
		}
		
		Vector2 resolution = RDUtils.RDFullNativeResolution(wrldCamera);
		float w = resolution.x;
		float h = resolution.y;

		// Layout: players screen below intro, one-player screen below-left, two-player screen
		// below-right, credits to the left; at 1920x1080 the one-player screen sits at
		// (-1920,-1080).
		playersScene.transform.localPosition = new Vector3(0, -h, 0);
		onePlayerScene.transform.localPosition = new Vector3(-w, -h, 0);
		twoPlayerScene.transform.localPosition = new Vector3(w, -h, 0);
		creditsScene.transform.localPosition = new Vector3(-w, 0, 0);
		
		currentScene = introScene;
		
		textSwitch = introMenu.textSwitch;
		textSwitchOptions_original = introMenu.textSwitch.options;
		textSwitch.gameObject.SetActive(true);
		
		// Builds one label per UI language, each asking for the language-name string in that
		// language itself; the list order matches RDString.AvailableLanguages, so a chosen index
		// maps straight back to a language.
		var langOptions = new List<string>();
		var availableLang = RDString.AvailableLanguages;
		foreach (var lang in availableLang) {
			// If the name does not parse as a LangCode, the default LangCode is used.
			var str = RDUtils.ParseEnum<SA.GoogleDoc.LangCode>(lang.ToString(), default(SA.GoogleDoc.LangCode));
			var label = Localization.GetLocalizedString("expo.options.currentLanguageName", Localization.DefaultSection, str);
			langOptions.Add(label);
		}
		textSwitchOptions_language = langOptions.ToArray();
		
		// Voice language labels come from "enum.SystemLanguage.<name>" keys in the current UI
		// language, in RDString.AvailableVoiceLanguages order.
		var langVoiceOptions = new List<string>();
		var availableLangVoice = RDString.AvailableVoiceLanguages;
		foreach (var lang in availableLangVoice) {
			var langKey = lang.ToString();
			var key = "enum.SystemLanguage."+ langKey;
			var label = RDString.Get(key);
			langVoiceOptions.Add(label);
		}
		textSwitchOptions_voiceLanguage = langVoiceOptions.ToArray();
		
		mOnePlayerButton = GameObject.Find("OnePlayerButton");
		mTwoPlayersButton = GameObject.Find("TwoPlayersButton");
		
		defaultInstructions = introMenu.tip.text;
		
		// The unselected tint is a 30% grey, reusing the LowVolume value as a colour component.
		NotSelectedColor = new Color(LowVolume, LowVolume, LowVolume, 1f);
		SelectedColor = Color.white;
		
		// The scan stops at the first missing name, so level objects must be numbered from 0 with
		// no gaps; later indices are skipped after a gap.
		for (int i = 0; ; ++i)
		{
			GameObject go = GameObject.Find("Level1P_" + i);
			if (go == null)
			{
				break;
			}

			levelObjects1p.Add(go);
		}
		
		for (int i = 0; ; ++i)
		{
			GameObject go = GameObject.Find("Level2P_" + i);
			if (go == null)
			{
				break;
			}

			levelObjects2p.Add(go);
		}
		
		// Progress counts drive which entries are revealed; in booth mode every listed level
		// counts.
		var passedLevels1p = PassedLevelsFromList(levels1p);
		var perfectedLevels1p = PerfectedLevelsFromList(levels1p);
		var perfectedLevels2p = PerfectedLevelsFromList(levels2p);

		// Booth mode hides both secret entries, ArtExercise and the demo-complete text.
		if (gc.booth) {
			levelObjects2p[secretLevelIndex2p].SetActive(false);
			levelObjects1p[secretLevelIndex1p].SetActive(false);
			levelObjects1p[artExerciseLevel1P].SetActive(false);
			demoComplete.gameObject.SetActive(false);
		}
		else {
			// Outside booth mode, ArtExercise (index 7), the demo-complete text and the note
			// particles all appear once at least 4 levels1p entries are passed.
			var allLevelsPassed = passedLevels1p >= 4;
			if(!allLevelsPassed)
				levelObjects1p[7].SetActive(false);
			RDUtils.SetRDString(demoComplete, "expo.demoComplete");
			demoComplete.gameObject.SetActive(allLevelsPassed);
			noteParticles.gameObject.SetActive(allLevelsPassed);
			printe(string.Format("perfectedLevels1p {0} levels1p.Length {1} perfectedLevels2p {2} levels2p.Length {3}", perfectedLevels1p, levels1p.Length, perfectedLevels2p, levels2p.Length));
			// With 8 entries, the 100% message and pink colour replace the text when 7 are
			// perfected.
			if (perfectedLevels1p == (levels1p.Length - 1)) {
				demoComplete.text = RDString.Get("expo.demo100percent");
				demoComplete.color = RXUtils.HexToColor("FB629DFF");
			}
			// The two-player secret needs 2 perfected one-player levels, and the one-player secret
			// (Op10No4) needs 6.
			if (perfectedLevels1p < 2)   { levelObjects2p[secretLevelIndex2p].SetActive(false);		}
			if (perfectedLevels1p < 6)   { levelObjects1p[secretLevelIndex1p].SetActive(false);		}
		}

		{
			// Gives the InsomniacHard entry (Level1P_4) its own shader data, with fixed additive
			// and border colours.
			var level_4_obj = GameObject.Find("Level1P_4");						// insomniac
			var level_4_entries = level_4_obj.GetComponent<Entity>();			// insomniac
			level_4_entries.shaderDataSource = level_4_entries;
			var dp = level_4_entries.shaderData;
			dp.additiveColor = (new Color32(27, 19, 255, 116));
			dp.borderColor = (new Color32(146, 206, 255, 202));
		}

		mOnePlayerLevelDescription = GameObject.Find("LevelDescription1P").GetComponent<TextMesh>();
		mOnePlayerLevelDescription_secret = GameObject.Find("LevelDescription1P_secret").GetComponent<TextMesh>();
		mTwoPlayerLevelDescription = GameObject.Find("LevelDescription2P").GetComponent<TextMesh>();
		
		// Level description labels sit at local y 60 in divekick mode and at -80 otherwise.
		var newLocalY = scnBase.isDivekick ? 60 : -80;
		RDUtils.LocalMoveY(mOnePlayerLevelDescription.transform, newLocalY);
		RDUtils.LocalMoveY(mOnePlayerLevelDescription_secret.transform, newLocalY);
		RDUtils.LocalMoveY(mTwoPlayerLevelDescription.transform, newLocalY);
		
		RDBase.Vfx.FadeIn();

		// After returning from these scenes the menu jumps instantly to the level screen of the
		// last player mode, and the logo stays silent.
		if (scnBase.lastSceneName == "scnSleevePaint" || scnBase.lastSceneName == "scnIanDesktop")
		{
			var scene = GC.twoPlayerMode ? twoPlayerScene : onePlayerScene;
			TransitionInto(scene, true);
			logo.playSounds = false;
		}

		// The background fills the full RD area, centred, pushed back to z 300 and mirrored
		// horizontally by the negative x scale.
		background.transform.localPosition = new Vector3(RDBase.Vfx.RDWidth / 2f, RDBase.Vfx.RDHeight / 2f, 300f);
		background.transform.localScale = new Vector3(-RDBase.Vfx.RDWidth, RDBase.Vfx.RDHeight, 1f);
		wrldCamera.backgroundColor = Color.black;

		// The intro song plays at 82 BPM with 4 beats per bar; OnPreBar restarts it periodically.
		conductor.SetBPM(82f);
		conductor.crotchetsPerBar = 4;
		string song = "sndIntro2";
		conductor.PlaySong(song, RDUtils.GetMixerGroup("StoryLevelSelect"));

		if (scnBase.isDivekick) {
			oldInstructions.gameObject.SetActive(false);
			
			playerSelect_divekick.SetActive(true);
			onePlayer_divekick.SetActive(true);
			twoPlayer_divekick.SetActive(true);
		}
		
		UpdatePlayerScheme();
		
		GetRankDescriptionForLevel(6, false);
		
		// The Op10No4 description is written once here, because LateUpdate skips index 6 when
		// updating descriptions.
		var key_secret = "expo." + description1p[6];
		mOnePlayerLevelDescription_secret.text = RDString.Get(key_secret);

		// Handles a confirmed text-switch choice; it is ignored unless the intro screen is showing
		// and no transition is running. Main-menu indices follow the original options order. The
		// language lists replace the options until a choice restarts the menu or the cancel key
		// restores the originals.
		textSwitch.optionSelected = delegate(int option)
		{
			if (currentScene != introScene || isTransitioning)
			{
				return;
			}

			GC.twoPlayerMode = false;

			if (textSwitchSelection == TextSwitchSelection.MainSelection)
			{
				if (option == 0) // start
				{
					TransitionInto(playersScene);
				}
				else if (option == 1) // editor
				{
					scnBase.GoToLevelEditor();
				}
				else if (option == 2) // levels
				{
					scnBase.GoToCustomLevelSelect();
				}
				else if (option == 3) // fullscreen
				{
					SelectedFullscreenOption();
				}
				else if (option == 4) // language
				{
					var t = introMenu.textSwitch;
					// Pre-selects the current language so the cursor opens on it.
					t.currentOption = RDString.AvailableLanguages.IndexOf(RDString.language);
					t.options = textSwitchOptions_language;
					t.UpdateText();
					textSwitchSelection = TextSwitchSelection.Language;
				}
				else if (option == 5) // voice language
				{
					var t = introMenu.textSwitch;
					t.currentOption = RDString.AvailableVoiceLanguages.IndexOf(RDString.voiceLanguage);
					t.options = textSwitchOptions_voiceLanguage;
					t.UpdateText();
					textSwitchSelection = TextSwitchSelection.VoiceLanguage;
				}
				else if (option == 6) // credits
				{
					printe("selected credits");
					animCredits.currentStaticFrame = 0;
					animCredits.SetFrame(0);
					TransitionInto(creditsScene);
				}
				else if (option == 7) // start again
				{
					SelectedStartAfreshOption();
				}
				else if (option == 8)	// full game
				{
					GoToFullGame();
				}
				else // quit
				{
					printe("quit");
					Application.Quit();
				}
			}
			else if (textSwitchSelection == TextSwitchSelection.Language)
			{
				printe("SwitchLanguageAndRestart: " + option.ToString());
				SwitchLanguageAndRestart(RDString.AvailableLanguages[option]);
			}
			else if (textSwitchSelection == TextSwitchSelection.VoiceLanguage)
			{
				printe("SwitchVOICELanguageAndRestart: " + option.ToString() + " language: " + RDString.AvailableVoiceLanguages[option].ToString());
				SwitchVoiceLanguageAndRestart(RDString.AvailableVoiceLanguages[option]);
			}
		};

		initialLogoPosition = logo.GetComponent<RectTransform>().anchoredPosition;
	}

	/// <summary>
	/// Blocks input, waits 1 s, then runs the "Secret" knot of the ink dialogue with the user name
	/// as a variable; input is unblocked only by the dialogue's completion callback.
	/// </summary>
	void PlayEdegaDialogue()
	{
		isTransitioning = true;
		Timer.Add(() => {
			Dictionary<string, object> kvps = new Dictionary<string, object>();
			kvps["username"] = auz();
			ink.Run("diaExpoLevelSelect", "Secret", () => {
				isTransitioning = false;
			}, kvps);
		}, 1f);
	}
	
	/// <summary>
	/// Toggles fullscreen and reports the new state in the tip; the window-size hint is appended
	/// only when switching to windowed mode and the string exists.
	/// </summary>
	void SelectedFullscreenOption()
	{
		var willBeInFullscreen = !Screen.fullScreen;
		
		scrVfxControl.SetFullscreen(willBeInFullscreen);

		introMenu.tip.text = RDString.Get("pauseMenu.Fullscreen") + RDString.colon + RDString.Get(willBeInFullscreen == true ? "editor.on" : "editor.off");
		var windowSizeGuide = RDString.GetWithCheck("expo.switchWindowSize", out var exists);
		printe(string.Format("windows {0} exists {1}", windowSizeGuide, exists));
		if(exists)
			if(!willBeInFullscreen)	introMenu.tip.text += "\n" + windowSizeGuide;
	}

	/// <summary>
	/// Two-step confirmation: the first choice shows a warning and arms the flag, and the next
	/// choice deletes saved data and goes to the level select.
	/// </summary>
	void SelectedStartAfreshOption()
	{
		if (startAfreshSelected)
		{
			Persistence.DeleteSavedData();
			scnBase.GoToLevelSelect();
		}
		else
		{
			introMenu.tip.text = RDString.Get("expo.options.startAfreshWarning");
			startAfreshSelected = true;
		}
	}

	/// <summary>
	/// Leaves booth mode, then writes level state and the startup-warning flag into save slot 2
	/// before restoring the previous slot index (for example 0 → 2 → 0) and loading the main menu.
	/// </summary>
	void GoToFullGame()
	{
		RDC.booth = false;

		var currentSlotIndex = Persistence.currentSlotIndex;
		Persistence.currentSlotIndex = 2;
		Persistence.ToggleLevelsState(true);
		Persistence.SetShowStartupWarnings(false);
		Persistence.SaveAll();
		Persistence.currentSlotIndex = currentSlotIndex;

		scnBase.GoToScene("scnMenu");
	}

	/// <summary>
	/// Counts entries whose stored rank is passed; in booth mode every entry counts, so the result
	/// equals list.Length. The local false is passed as GetLevelRank's second argument.
	/// </summary>
	public static int PassedLevelsFromList(string[] list) {
		bool passed = false;
		int num = 0;
		for (int i = 0; i < list.Length; i++)
		{
			var level = list[i];
			var rank = Persistence.GetLevelRank(level, passed);
			if (scnBase.isBooth || rank.passed)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Same count as PassedLevelsFromList but for perfected ranks; in booth mode it also returns
	/// list.Length.
	/// </summary>
	int PerfectedLevelsFromList(string[] list) {
		bool passed = false;
		int num = 0;
		for (int i = 0; i < list.Length; i++)
		{
			var level = list[i];
			var rank = Persistence.GetLevelRank(level, passed);
			if (scnBase.isBooth || rank.perfected)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// brightMode is false on the one-player screen, true on the two-player screen, and unchanged
	/// on other screens.
	/// </summary>
	void UpdateSpotlight()
	{
		if (currentScene == onePlayerScene)   brightMode = false;
		if (currentScene == twoPlayerScene)   brightMode = true;
		
		if (spotlightShouldFocus != null) {
			float adjust = 0;
			// The entry at index 1 on either level screen gets the spotlight shifted 15 units
			// right.
			if(currentScene == onePlayerScene && levelSelected1p == 1 || currentScene == twoPlayerScene && levelSelected2p == 1)   adjust = 15f;
			RDBase.Vfx.SpotlightFocusIn(spotlightShouldFocus.position.x + adjust, false, brightMode, false, 1f, spotlightAlpha, RDUtils.GetMixerGroup("StoryLevelSelect"));
			// The spotlight height follows the one-player screen's world y, 63 units below it, so
			// it tracks the sliding scenes.
			RDBase.Vfx.SetSpotlightY(-63f + onePlayerScene.transform.position.y);
		}
	}

	/// <summary>
	/// Returns the rich-presence user name, falling back to the OS user name when it is null.
	/// </summary>
	internal static string auz() { return RDRichPresence.UserName ?? Environment.UserName; }

	/// <summary>
	/// A swap value of 0 gives p1 scheme 0 and p2 scheme 1; any other value gives p1 scheme 1 and
	/// p2 scheme 0.
	/// </summary>
	void UpdatePlayerScheme()
	{
		// Update play schemes
		var playerSwap = PlayerPrefs.GetInt(PlayerSwapKey, 0);
		RDInput.p1.schemeIndex = playerSwap == 0 ? 0 : 1;
		RDInput.p2.schemeIndex = 1-RDInput.p1.schemeIndex;
	}

	void Update()
	{
		base.Update();

		// Editor or debug keys: 1 clears ranks, 2 completes, 3 perfects, 4 plays the dialogue, 5
		// starts Lesmis in dog mode; the first three reload the menu so Start re-applies
		// visibility.
		if (Application.isEditor || RDBase.debugSettings.Debug)
		{
			if (Input.GetKeyDown(KeyCode.Alpha1))
			{
				printe("incomplete levels!");
				Persistence.DeleteRankLevelData();
				scnBase.GoToScene("scnExpoMenu");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				printe("completed levels!");
				// Marks only the first four levels1p entries as completed.
				for (int i = 0; i < 4; i++)
				{
                    if (levels1p[i] != "sleevePaint")
                    {
                        Persistence.SetLevelRank(levels1p[i], Rank.completed);
                    }
				}
				scnBase.GoToScene("scnExpoMenu");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				printe("perfected levels!");
				for (int i = 0; i < levels1p.Length; i++)
				{
                    if (levels1p[i] != "sleevePaint" && levels1p[i] != "rhythmWeightlifter")
                    {
                        Persistence.SetLevelRank(levels1p[i], Rank.Perfect);
                    }
				}
				scnBase.GoToScene("scnExpoMenu");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				printe("play edega dialogue!");
				PlayEdegaDialogue();
			}
			else if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				scnGame.loadDogMode = true;
				GoToLevelTrigger("Lesmis");
			}
		}

		// The text switch takes input only while the intro screen is showing.
		introMenu.textSwitch.enabled = (currentScene == introScene);
		
		// Custom dialogue folder
		var customDialogueFolder = Persistence.GetCustomDialogueFolder();
		var folderDisplay = string.IsNullOrEmpty(customDialogueFolder) ? "using internal dialogues" : customDialogueFolder;
		setDialogueFolderLabel.text = "Set Dialogues Folder: \n" + folderDisplay;

		if (RDBase.debugSettings.Debug)
		{
			// Holding Tab shows the debug overlay and returns early, so no navigation or spotlight
			// update happens while it is held.
			if (Input.GetKey(KeyCode.Tab))
			{
				expoSetttings.gameObject.SetActive(true);
				var text = "Keys:\n\n" +
						 "- FlipXJoyCon (ctrl-j): {0}\n" +
						 "- PlayerSwap (ctrl-k) = {1}" +
						 "\n- p1.index = {2}" +
						 "\n- p2.index = {3}";
				debugText.text = string.Format(text,
					PlayerPrefs.GetInt(JoyconXFlipKey, 1).ToString(),
					PlayerPrefs.GetInt(PlayerSwapKey, 0) == 1,
					RDInput.p1.schemeIndex,
					RDInput.p2.schemeIndex
				);
				
				switchFlag.text = "Switch: " + (Persistence.GetSwitchFlag() ? "ON" : "OFF");
				customButtonFlag.text = "CustomButton: " + (Persistence.GetCustomButtonFlag() ? "ON" : "OFF");
				return;
			}
			else
			{
				expoSetttings.gameObject.SetActive(false);

				if (RDLevelEditor.RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.M))
				{
					gm.soft = true;
					// The M combo sets the soft flag and drops the listener volume to 0.05.
					AudioListener.volume = 0.05f;
				}
				else if (RDLevelEditor.RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.E))
				{
					printe("going to editor");
					scnBase.GoToLevelEditor();
				}
				else if (RDLevelEditor.RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.J))
				{
					PlayerPrefs.SetInt(JoyconXFlipKey, PlayerPrefs.GetInt(JoyconXFlipKey, 1) * -1);
					printe("flipped to: " +  PlayerPrefs.GetInt(JoyconXFlipKey, 1));
				}
				else if (RDLevelEditor.RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.K))
				{
					PlayerPrefs.SetInt(PlayerSwapKey, 1 - PlayerPrefs.GetInt(PlayerSwapKey, 0));
					UpdatePlayerScheme();
				}
			}
		}
		UpdateSpotlight();

		if (!scnBase.isDivekick) {
            tk2dSprite playerSelector1 = mOnePlayerButton.GetComponent<tk2dSprite>();
			tk2dSprite playerSelector2 = mTwoPlayersButton.GetComponent<tk2dSprite>();
			
			// Highlights the player-count option that mPlayersModeSelected points at.
			if(mPlayersModeSelected == 0)	{	playerSelector1.color = SelectedColor; 		playerSelector2.color = NotSelectedColor;			}
			else							{	playerSelector1.color = NotSelectedColor;		playerSelector2.color = SelectedColor;			}
		}

		// Nothing below runs during a transition.
		if (isTransitioning)
		{
			return;
		}
		
		if (!scnBase.isDivekick) {
			// start / transition
			if (RDInput.anyPlayerPress) {
				PlayHammerSound("InterfaceSoundsParent");
				if(currentScene == playersScene)
				{
					var nextScene = mPlayersModeSelected == 0 ? onePlayerScene : twoPlayerScene;
					TransitionInto(nextScene);
				}
			}
		}
		else {
			// Divekick mode: any press leaves the intro, and on the players screen p1 picks one
			// player while p2 picks two players.
			if(currentScene == introScene)
			{
				if(RDInput.anyPlayerPress)
				{
					PlayHammerSound("InterfaceSoundsParent");
					TransitionInto(playersScene);
				}
			}
			else if(currentScene == playersScene)
			{
				if(RDInput.p1Press)
				{
					PlayHammerSound("InterfaceSoundsParent");
					TransitionInto(onePlayerScene);
				}
				else if(RDInput.p2Press)
				{
					PlayHammerSound("InterfaceSoundsParent");
					TransitionInto(twoPlayerScene);
				}
			}
		}

		// Cancel closes a language submenu and returns the cursor to the entry that opened it (4
		// or 5); it goes from the players or credits screen back to intro, and from a level screen
		// back to players.
		if (RDInput.cancelPress)
		{
			if (currentScene == introScene)
			{
				if (textSwitchSelection != TextSwitchSelection.MainSelection)
				{
					var t = introMenu.textSwitch;
					t.options = textSwitchOptions_original;
					t.currentOption = textSwitchSelection == TextSwitchSelection.Language ? 4 : 5;
					t.UpdateText();
					textSwitchSelection = TextSwitchSelection.MainSelection;
					PlayHammerSound("InterfaceSoundsParent");
				}
			}
			else if (currentScene == playersScene || currentScene == creditsScene)
			{
				TransitionInto(introScene);
			}
			else 
			{
				TransitionInto(playersScene);
			}

		}

        // Checked again because the cancel branch above can start a transition in this same frame.
        scrVfxControl.CheckKeyComboForResolutionChange();

        if (isTransitioning)
		{
			return;
		}

		if (currentScene == creditsScene)
		{
			if (RDInput.anyPlayerPress)
			{
				// Credits have frames 0 to 6; each press advances one frame, and a press on frame
				// 6 returns to intro.
				if (animCredits.currentStaticFrame < 6)
				{
					animCredits.SetFrame(animCredits.currentStaticFrame + 1);
					animCredits.currentStaticFrame++;
				}
				else
				{
					TransitionInto(introScene);
				}
			}
		}
		else if (currentScene == playersScene)
		{
			if (!scnBase.isDivekick) {
				if (RDInput.leftPress || RDInput.rightPress)
				{
					// With only two options, left and right both toggle between them.
					mPlayersModeSelected = (mPlayersModeSelected + 1) % 2;
					scrConductor.PlayImmediately("sndPagerCursorMove", 1f, RDUtils.GetMixerGroup("StoryLevelSelect"));
				}
			}
		}
		else if (currentScene == onePlayerScene || currentScene == twoPlayerScene)
		{
			// Holding past 0.4 s starts the partial slide, and holding past 1.3 s goes back to the
			// players screen. Releasing while the partial slide exists re-enters the current
			// screen, which slides back and also resets that screen's selection to 0.
			if (scnBase.isDivekick) {
				// Start level if the two players press at the exact same frame
				if(RDInput.p1Press)
					p1DownTimestamp = Time.timeSinceLevelLoad;
				if(RDInput.p2Press)
					p2DownTimestamp = Time.timeSinceLevelLoad;
				if((RDInput.p1IsPressed && Time.timeSinceLevelLoad - p1DownTimestamp > MinHoldFakeTransition) || (RDInput.p2IsPressed && Time.timeSinceLevelLoad - p2DownTimestamp > MinHoldFakeTransition))
					FakeTransitionInto(playersScene);
				if((RDInput.p1IsPressed && Time.timeSinceLevelLoad - p1DownTimestamp > MinHoldTime) || (RDInput.p2IsPressed && Time.timeSinceLevelLoad - p2DownTimestamp > MinHoldTime))
				{
					TransitionInto(playersScene);
					ResetDivekickTimestamps();
				}
				if(!isTransitioning)
				{
					if(RDInput.p1Release || RDInput.p2Release)
					{
						if(semiBackTween != null)
						{
							TransitionInto(currentScene);
							ResetDivekickTimestamps();
						}
					}
				}
			}
			// For example, presses at 10.00 s and 10.03 s differ by 0.03, which is under 0.04, so
			// the level starts; after a reset the difference is 50 and nothing starts.
			float playersDifferenceTimestamp = Mathf.Abs(p1DownTimestamp - p2DownTimestamp);
			
			// Groups as (any press and not divekick) or (divekick and presses nearly
			// simultaneous).
			if (RDInput.anyPlayerPress && !scnBase.isDivekick || (scnBase.isDivekick && playersDifferenceTimestamp < MaxTimeBetweenButtonsToSelectLevel))
			{
				string level = "";

				if (currentScene == onePlayerScene)
				{
					level = levels1p[levelSelected1p];
				}
				else if (currentScene == twoPlayerScene)
				{
					level = levels2p[levelSelected2p];
				}
				
				if (!isTransitioning && !string.IsNullOrEmpty(level))
				{
					GC.twoPlayerMode = (currentScene == twoPlayerScene);
					GoToLevelTrigger(level);
				}
				
				ResetDivekickTimestamps();
            }

			// In divekick mode p1 moves left and p2 moves right after a 0.04 s delay; in the same
			// frame, p1 takes precedence over p2.
			float cd = scnBase.isDivekick ? MaxTimeBetweenButtonsToSelectLevel : 0f;
			if(RDInput.leftPress || (scnBase.isDivekick && RDInput.p1Press))
			{
				DOVirtual.DelayedCall(cd, () => {
					scrConductor.PlayImmediately("sndMenuSquelch", 1f, RDUtils.GetMixerGroup("StoryLevelSelect"));
					LeftOrRightWasPressed(-1);
				});
			}
			else if(RDInput.rightPress || (scnBase.isDivekick && RDInput.p2Press))
			{
				DOVirtual.DelayedCall(cd, () => {
					scrConductor.PlayImmediately("sndMenuSquelch", 1f, RDUtils.GetMixerGroup("StoryLevelSelect"));
					LeftOrRightWasPressed(1);
				});
			}
		}
	}
	
	void LateUpdate()
	{
		// The refresh runs only on a frame where either selection index changed, and both screens'
		// labels and tints are updated together.
		if (currentScene == onePlayerScene || currentScene == twoPlayerScene) {
			if (prevOnePlayerLevel != levelSelected1p || prevTwoPlayerLevel != levelSelected2p)
			{
				prevOnePlayerLevel = levelSelected1p;
				prevTwoPlayerLevel = levelSelected2p;

				GetRankDescriptionForLevel(levelSelected1p, false);
				GetRankDescriptionForLevel(levelSelected2p, true);

				// Index 6 has its own description label, set in Start.
				if(levelSelected1p != 6)
				{
					var key_1p = "expo." + description1p[levelSelected1p];
					mOnePlayerLevelDescription.text = RDString.Get(key_1p);
				}
				var key_2p = "expo." + description2p[levelSelected2p];
				mTwoPlayerLevelDescription.text = RDString.Get(key_2p);
				
				for (int i = 0; i < levelObjects1p.Count; ++i)   {
					levelObjects1p[i].GetComponent<tk2dSprite>().color = i == levelSelected1p ? SelectedColor : NotSelectedColor;
				}
				
				for (int i = 0; i < levelObjects2p.Count; ++i)
				{
					levelObjects2p[i].GetComponent<tk2dSprite>().color = i == levelSelected2p ? SelectedColor : NotSelectedColor;
				}
				
				string destName1P = levelObjects1p[levelSelected1p].name;
				string destName2P = levelObjects2p[levelSelected2p].name;
				
				// A walking character is highlighted when its current destination id matches the
				// selected object's name on either screen.
				foreach (WalkingSelectableCharacter wc in walkingCharacters) {
					bool isCurrent = ((wc.currentDestination.id == destName1P)||(wc.currentDestination.id == destName2P));
					wc.GetComponent<scrChar>().sprite.color = isCurrent ? SelectedColor : NotSelectedColor;
				}

				if (currentScene == onePlayerScene && !isTransitioning) {
					// Selecting the one-player secret entry slides the scenes to x 820, using the
					// secret-level timing; any other entry re-centres the one-player screen.
					float newX = (levelSelected1p == secretLevelIndex1p) ? 820 : -onePlayerScene.transform.localPosition.x;

					Vector3 newScenePositionTarget = new Vector3(newX, -onePlayerScene.transform.localPosition.y, 300f);

					scenes.transform.DOKill();
					scenes.transform.DOLocalMove(newScenePositionTarget, secretLevelTransition.duration).SetEase(secretLevelTransition.ease);
				}
			}
		}

		// Keeps the logo at its initial offset from the sliding scenes.
		logo.GetComponent<RectTransform>().anchoredPosition = new Vector2(scenes.transform.localPosition.x + initialLogoPosition.x, scenes.transform.localPosition.y + initialLogoPosition.y);

		var time = Time.timeSinceLevelLoad;
		// On a key press outside intro the volume rises to full over 0.3 s; after 5 s with no key
		// it fades to 0.3 over 1 s.
		if(RDInput.anyKeyDown) {
			if (currentScene != introScene) {
				FadeAudioListenerVolume(FullVolume, LowVolume);
			}
			anyKeyTimestamp = time;
		}
		if(time - anyKeyTimestamp > 5f) {
			FadeAudioListenerVolume(LowVolume, FullVolume);
		}
	}

	/// <summary>
	/// The second parameter is the fade duration in seconds, not a start volume.
	/// </summary>
	void FadeAudioListenerVolume(float value, float duration = 1f) {
		if(volumeFade != null)
		{
			volumeFade.Kill();
			volumeFade = null;
		}

		volumeFade = DOTween.To(() => AudioListener.volume, v => AudioListener.volume = v, value, duration);
	}
	
	void ResetDivekickTimestamps()
	{
		p1DownTimestamp = -50;
		p2DownTimestamp = -100;
	}

	/// <summary>
	/// Steps the selection with wraparound and skips inactive entries; adding Count keeps the sum
	/// non-negative, so with 8 entries index 0 with -1 gives (0+8-1)%8 = 7.
	/// </summary>
	void LeftOrRightWasPressed(int increment)
	{
		if (currentScene == onePlayerScene)
		{
			do {
				levelSelected1p = (levelSelected1p + levelObjects1p.Count + increment) % levelObjects1p.Count;
			} while(!levelObjects1p[levelSelected1p].activeSelf);
			spotlightShouldFocus = levelObjects1p[levelSelected1p].transform;
		}
		else if (currentScene == twoPlayerScene)
		{
			do {
				levelSelected2p = (levelSelected2p + levelObjects2p.Count + increment) % levelObjects2p.Count;
			} while(!levelObjects2p[levelSelected2p].activeSelf);
			spotlightShouldFocus = levelObjects2p[levelSelected2p].transform;
		}

		string destName = currentScene == onePlayerScene ? levelObjects1p[levelSelected1p].name : levelObjects2p[levelSelected2p].name;
		
		// Each character walks to the destination whose id equals the selected object's name, or
		// to its preferred destination when none matches; every destination entity is made
		// visible.
		foreach (WalkingSelectableCharacter wc in walkingCharacters) {
			
			WalkingSelectableCharacter.Destination preferred = null;
			bool setState = false;
			
			foreach (WalkingSelectableCharacter.Destination dest in wc.dayDestinations) {
				
				SelectableCharacter tempChar = dest.destEnt as SelectableCharacter;
				tempChar.animation.visible = true;
				
				if(dest.preferred)
					preferred = dest;
				
				if (dest.id == destName)
				{
					tempChar.gamePosition = tempChar.gameObject.transform.position;
					wc.MoveCharacter(dest, false);
					setState = true;
				}
			}
			
			if ((!setState) && (preferred != null))
			{
				SelectableCharacter preferredChar = preferred.destEnt as SelectableCharacter;
				preferredChar.gamePosition = preferredChar.gameObject.transform.position;
				wc.MoveCharacter(preferred, false);
			}
		}
	}

	/// <summary>
	/// Returns the localized rank label: empty for sleevePaint and rhythmWeightlifter, always
	/// "perfect" in booth mode, otherwise perfect, completed or incomplete. Perfect is checked
	/// before passed.
	/// </summary>
	string GetRankDescriptionForLevel(int level, bool twoPlayer)
	{
		var levelArray = twoPlayer ? levels2p : levels1p;
		if (levelArray[level] == "sleevePaint" || levelArray[level] == "rhythmWeightlifter")
		{
			return "";
		}
		var levelRank = Persistence.GetLevelRank(levelArray[level]);
		if (scnBase.isBooth)
		{
			levelRank = Rank.Perfect;
		}
		string str;
		if (levelRank == Rank.Perfect)
		{
			str = "perfect";
		}
		else if (levelRank.passed)
		{
			str = "completed";
		}
		else
		{
			str = "incomplete";
		}
		return RDString.Get("levelSelect." + str);
	}

	public void GoToLevelTrigger(string level)
	{
		StartCoroutine(GoToLevelRoutine(level));
	}

	/// <summary>
	/// Remaps ids to scene names: OrientalInsomniac becomes "Intro" in one-player mode, and Boss2
	/// always becomes "Tutorial_Boss2". The glitch flag is cleared for every level except
	/// InsomniacHard. After a flash, 0.5 s, a 1 s fade and 2 s more, the level loads 2.5 s after
	/// selection, and isTransitioning stays set.
	/// </summary>
	IEnumerator GoToLevelRoutine(string level)
	{
		// modes
		if (level == "OrientalInsomniac")
		{
			if (!GC.twoPlayerMode)
			{
				level = "Intro";
			}
		}
		else if (level == "Boss2")
		{
			level = "Tutorial_Boss2";
		}

		if (level != "InsomniacHard") {
			Level_InsomniacHard.hasGlitched = false;
		}

		isTransitioning = true;

		scrConductor.PlayImmediately("sndMenuSelect", 1f, RDUtils.GetMixerGroup("StoryLevelSelect"));

		RDBase.Vfx.Flash();
		yield return new WaitForSeconds(0.5f);
		RDBase.Vfx.FadeOut(1f);

		yield return new WaitForSeconds(2f);

		if (level == "sleevePaint")
		{
			scnBase.GoToSleevePaint();
		}
		else if (level == "rhythmWeightlifter")
		{
			scnBase.GoToRhythmWeightlifter();
		}
		else
		{
			scnBase.GoToLevel(level);
		}
	}

	/// <summary>
	/// Non-null while a partial divekick slide exists; FakeTransitionInto starts no second one, and
	/// TransitionInto kills and clears it.
	/// </summary>
	Tween semiBackTween;
	
	/// <summary>
	/// Slides the scenes 20% of the way toward the target, snapping to whole units; going from the
	/// one-player screen to players at width 1920 moves the parent x from 1920 to 1536.
	/// </summary>
	void FakeTransitionInto(GameObject scene)
	{
		if(semiBackTween == null)
		{
			var newScenePositionTarget = new Vector3(-scene.transform.localPosition.x, -scene.transform.localPosition.y, 300f);
			
			var fakeNewPos = Vector3.Lerp(new Vector3(-currentScene.transform.localPosition.x, -currentScene.transform.localPosition.y, 300f), newScenePositionTarget, 0.2f);
			semiBackTween = scenes.transform.DOLocalMove(fakeNewPos, 1f, true).SetEase(Ease.OutQuad);
		}
	}

	/// <summary>
	/// Ignored during a transition. The parent moves to the negated local position of the screen so
	/// that screen lands at the origin. With instant set, every duration is multiplied by 0,
	/// including the input block.
	/// </summary>
	void TransitionInto(GameObject scene, bool instant = false)
	{
		if (isTransitioning)
		{
			return;
		}

		var instantMultiplier = instant ? 0 : 1f;
		semiBackTween.Kill();
		semiBackTween = null;

		var newScenePositionTarget = new Vector3(-scene.transform.localPosition.x, -scene.transform.localPosition.y, 300f);

		currentScene = scene;
		
		scenes.transform.DOKill();
		scenes.transform.DOLocalMove(newScenePositionTarget, sceneTransition.duration * instantMultiplier).SetEase(sceneTransition.ease);
		
		float controlsBlockDuration = sceneTransition.duration * instantMultiplier * ratioControlsBlocked;
		Timer.Add(delegate {
			isTransitioning = false;
		}, controlsBlockDuration);
		
		isTransitioning = true;
		
		// Non-intro screens fade the background to black; intro fades it to clear. The volume
		// calls use LowVolume (0.3) as the fade duration.
		if(scene != introScene) {
			background.DOKill();
			background.DOColor(Color.black, 0.5f * instantMultiplier);
			
			FadeAudioListenerVolume(FullVolume, LowVolume);
		}

		if (scene == introScene)
		{
			background.DOKill();
			background.DOColor(Color.clear, 0.5f * instantMultiplier);
			FadeAudioListenerVolume(LowVolume, LowVolume);
		}
		else if (scene == onePlayerScene)
		{
			// Entering a level screen resets its selection to the first entry and focuses the
			// spotlight there.
			levelSelected1p = 0;
			spotlightShouldFocus = levelObjects1p[levelSelected1p].transform;

			DOTween.To(() => spotlightAlpha, x => spotlightAlpha = x, 0.5f, 0.5f * instantMultiplier);
		}
		else if (scene == twoPlayerScene)
		{
			levelSelected2p = 0;
			spotlightShouldFocus = levelObjects2p[levelSelected2p].transform;

			DOTween.To(() => spotlightAlpha, x => spotlightAlpha = x , 1f, 0.5f * instantMultiplier);
		}
		
		if(scene != onePlayerScene && scene != twoPlayerScene) {
			DOTween.To(() => spotlightAlpha, x => spotlightAlpha = x , 0f, 0.5f * instantMultiplier);
		}
	}

	void OnGUI()
	{
		base.OnGUI();

		if (RDBase.debugSettings.Debug)
		{
			GUI.Label(new Rect(0, 0, 200, 200),
				"screen.fullscreen: " + Screen.fullScreen +
				"\nscreen.fullscreenMode: " + Screen.fullScreenMode + "\n"
			);
		}
	}

	public override void OnPreBar()
	{
		base.OnPreBar();

		// Restarts the song when bar - 1 is a multiple of 17 and the bar is past 3, so on bars 18,
		// 35, 52 and so on.
		if ((conductor.barNumber - 1) % 17 == 0 && conductor.barNumber > 3)
		{
			conductor.PlaySong("sndIntro2", RDUtils.GetMixerGroup("StoryLevelSelect"));
		}
	}
	
	public override void OnBeat()
	{
		base.OnBeat();
		
		if (scnBase.isDivekick) {
			foreach (var go in alternateActiveEachBeat) {
				go.SetActive(!go.activeSelf);
			}
		}
	}
	
	/// <summary>
	/// Handlers for the language buttons; each changes the UI language and reloads the menu.
	/// </summary>
	public void TraditionalChineseButton() {
		SwitchLanguageAndRestart(SystemLanguage.ChineseTraditional);
	}
	public void SimplifiedChineseButton() {
		SwitchLanguageAndRestart(SystemLanguage.ChineseSimplified);
	}
	public void EnglishButton() {
		SwitchLanguageAndRestart(SystemLanguage.English);
	}
	public void SpanishButton() {
		SwitchLanguageAndRestart(SystemLanguage.Spanish);
	}
	public void KoreanButton() {
		SwitchLanguageAndRestart(SystemLanguage.Korean);
	}
	public void JapaneseButton() {
		SwitchLanguageAndRestart(SystemLanguage.Japanese);
	}
	/// <summary>
	/// The voice variant below reloads the menu the same way but calls ChangeVoiceLanguage instead.
	/// </summary>
	void SwitchLanguageAndRestart(SystemLanguage language) {
		scnBase.GoToExpoLevelSelect();
		RDString.ChangeLanguage(language, true);
	}
	void SwitchVoiceLanguageAndRestart(SystemLanguage language) {
		scnBase.GoToExpoLevelSelect();
		RDString.ChangeVoiceLanguage(language);
	}
	
	/// <summary>
	/// Fetches the Strings localization sheet, then reloads the menu.
	/// </summary>
	public void UpdateStrings() {
		RDString.FetchLocalization(RDString.LocalizationSheet.Strings);
		scnBase.GoToExpoLevelSelect();
	}
	/// <summary>
	/// Does nothing on a cancelled or empty pick; otherwise strips "file:" and percent-decodes, so
	/// "file:/dialogues%20en" is stored as "/dialogues en".
	/// </summary>
	public void SetCustomDialogueFolder()
	{
		var folderPath = FileBrowser.PickFolder(null, null, null, "Open Dialogues Folder");
		if (string.IsNullOrEmpty(folderPath))
		{
			return;
		}

		var normalClipPath = Uri.UnescapeDataString(folderPath.Replace("file:", ""));
		printe("folderPath: " + normalClipPath);
		Persistence.SetCustomDialogueFolder(normalClipPath);
	}
	
	public void CancelCustomDialogueFolder()
	{
		// An empty folder setting means the internal dialogues are used, as the label in Update
		// shows.
		Persistence.SetCustomDialogueFolder("");
	}

	public void SwitchModeSwitch()
	{
		Persistence.SetSwitchFlag(!Persistence.GetSwitchFlag());
		scnBase.GoToExpoLevelSelect();
	}
	
	public void SwitchModeCustomFlag()
	{
		// Input is reinitialized after the flag changes so the new button mapping takes effect
		// before the menu reloads.
		Persistence.SetCustomButtonFlag(!Persistence.GetCustomButtonFlag());
		RDInput.Reinitialize();
		scnBase.GoToExpoLevelSelect();
	}
	
	public void DeleteSavedData()
	{
		Persistence.DeleteSavedData();
		scnBase.GoToExpoLevelSelect();
	}
}
