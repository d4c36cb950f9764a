/*
 * Runs the gameplay scene. Start works out which level to load: an internal resource (tutorial,
 * two-player, default and night variants are tried in turn), an external file, a cutscene
 * resource, or the editor's text. LoadingRoutine then builds the rooms, loads assets and either
 * waits for the players to press or calls StartTheGame directly. After that, Update handles start
 * input, pause, cutscene skipping, gameplay input and timed actions each frame, and the conductor
 * drives level scripts through OnPreBar and OnNewBar. Level scripts use the public API to add
 * beats, loops, oneshot warnings and row player changes, and FailLevel, WinLevel, Quit and Restart
 * end the run. The static fields outlive the scene reload that Restart performs, so they carry the
 * level choice, speed and death bar across attempts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using RDLevelEditor;
using TMPro;

/// <summary>
/// Scene controller that scnGame.instance returns. Awake registers it as the shared scnBase
/// instance, so level scripts and other components reach the current game through that property.
/// </summary>
public class scnGame : scnBase, IRequiredControllerPrompt
{

	/// <summary>
	/// Set by SetupDistractions to "iOS" or "Android". The distraction methods append it to
	/// GameObject names to find the popup objects for that platform.
	/// </summary>
	private string currentPlatformString = "";

	/// <summary>
	/// Filled with 0 to 15 in Start, one entry per row, in row index order.
	/// </summary>
	[NonSerialized]
	public List<int> rowSortOrder = new List<int>();

	/// <summary>
	/// Per-loop enable flags, indexed by loop id. Start fills 200 entries, so every id passed to
	/// OnBeat, OffBeat or the OnBeat* setup methods must be below 200. OffAllBeatLoops clears
	/// exactly these 200.
	/// </summary>
	[NonSerialized]
	public List<bool> beatAlarm = new List<bool>();

	/// <summary>
	/// One oneshot loop per id, 200 null slots created in Start. OnBeatOneshotConstInterval fills a
	/// slot, and the Change/Kill/Spillover methods index it directly, so they expect that slot to
	/// have been set up first.
	/// </summary>
	[NonSerialized]
	public List<scrBeatLoopOneshot> beatLoopsOneshot = new List<scrBeatLoopOneshot>();

	/// <summary>
	/// When false, RepositionRowsAndStrips does nothing at all. This is separate from the per-call
	/// repositionRows parameter of DeleteRow.
	/// </summary>
	[NonSerialized]
	public bool repositionRows = true;

	/// <summary>
	/// Every beat created through the Add* methods. Non-empty means a game is being played, which
	/// makes receptive true even outside hand mode.
	/// </summary>
	[NonSerialized]
	public List<Beat> beats = new List<Beat>();

	[NonSerialized]
	public List<GameObject> renderTextureQuads = new List<GameObject>();

	public RenderTexture[] windowRenderTextures;

	/// <summary>
	/// Set true at each press in UpdateGameplayInput before the player boxes handle it, and read
	/// after them. Whatever value it holds then decides whether the press counted as hitting
	/// nothing.
	/// </summary>
	[NonSerialized]
	public bool spacebarOnNothing = true;

	/// <summary>
	/// Indexed by (int)RDPlayer. In taps-only mode a non-null entry turns the player's next press
	/// into a release.
	/// </summary>
	[NonSerialized]
	public Beat[] playerCaughtHoldBeat = new Beat[4];

	/// <summary>
	/// Seconds a player must keep holding during a skippable cutscene before Update skips it (0.6
	/// s).
	/// </summary>
	[NonSerialized]
	public float HoldDurationToSkipCutscene = 600f / 1000f;

	/// <summary>
	/// Cycled once per bar in OnPreBar. OnBeatClassic searches it for an identical loop before
	/// creating a new one.
	/// </summary>
	[NonSerialized]
	public List<scrBeatLoop> beatLoops = new List<scrBeatLoop>();

	/// <summary>
	/// Touch finger ids that own the left and right halves of the screen; -1 (NullFinger) means the
	/// half is free.
	/// </summary>
	[NonSerialized]
	public int leftFinger = -1;

	[NonSerialized]
	public int rightFinger = -1;

	[NonSerialized]
	public List<RDLevelEditor.Conditional> conditionals = new List<RDLevelEditor.Conditional>();

	/// <summary>
	/// Active conditional actions. Update runs each one every frame while its conditions hold and
	/// drops it once Time.time passes its end.
	/// </summary>
	[NonSerialized]
	public List<TimedAction> timedActions = new List<TimedAction>();

	/// <summary>
	/// The static fields below outlive the scene reload that Restart performs, so they carry the
	/// level source, identifiers and options into the next Start.
	/// </summary>
	public static LevelSource levelToLoadSource = LevelSource.InternalPath;

	/// <summary>
	/// Consumed once by Start. The flag is cleared as soon as it is read, so only the next load
	/// tries the tutorial resources.
	/// </summary>
	public static bool attemptToLoadTutorial = false;

	public static string currentLevelPath = null;

	public static string internalIdentifier = null;

	public static bool loadDogMode = false;

	/// <summary>
	/// Makes the next load skip the loading screen. StartTheGame clears it at the end of its run.
	/// </summary>
	public static bool forceNextTimeStartImmediately = false;

	/// <summary>
	/// Playback speed carried between attempts. Start copies it to RDTime.speed, and StartTheGame
	/// stores the chosen speed back except in tutorials and the editor.
	/// </summary>
	public static float levelSpeed = 1f;

	public static bool goToScnMenuAfterHelpingHands = false;

	public static int TEST_barToScrubToStatic = 0;

	/// <summary>
	/// Frame counter for the debug overlay. Update moves its value to fps once per real-time
	/// second.
	/// </summary>
	public static int framesElapsed = 0;
	public static int fps = 0;

	public static float lastTimeReference = 0f;
	public static float timeReference = 0f;

	public static DefibMode p1DefibMode = DefibMode.Normal;
	public static DefibMode p2DefibMode = DefibMode.Normal;

	/// <summary>
	/// Reset to new lists by StartTheGame on each run.
	/// </summary>
	public static List<float> p1HitTimes = new List<float>();
	public static List<float> p2HitTimes = new List<float>();

	public static string customDebugText = "";

	public static bool tapsOnly = false;

	public static bool drumMode = false;

	[NonSerialized]
	[Header("Options")]
	public int barToSkipToOnSlash = 0;

	[Header("Prefabs")]

	public GameObject RowEntity;

	public GameObject Room;

	public GameObject customBackground;

	[Header("scnGame Objects")]

	public Rankscreen rankscreen;

	public GameObject listenerObject;

	public TextMesh syncText;
	public scrHandController handController0, handController1, handController2, handController3, handControllerOnTop;
	public HPBarController hpController;
	public MistakesManager mistakesManager;
	public GameObject srt_noteParticles;
	public RDImageEffectPixelate imageEffectPixelate;
	public HitStripManager hitStripManager;
	public Text debugText;
	private StringBuilder debugString;
	public Transform roomsContainer;
	public Image frontOfAllOverlay;
	public RectTransform activityIndicatorPivot;
	public Image activityIndicator;
	public Text flashTextUI;
	public GameObject windowDanceMovement;
	public LEDSign statusText;
	public GameObject eventSystem;

	public Transform bladesContainer;
	public Transform[] bladeSprites;

	[Header("Cameras")]

	public TopCamera topCamera;
	public UICamera uiCamera;
	public UICamera pauseMenuCamera;
	public BlitterCamera blitterCamera;
	public WindowCamera windowCamera;

	[NonSerialized]
	public RDCamera[] uiCameras;

	[Header("Simulate Window Dance")]

	public SimulateWDController simulateWD;

	[Header("Text Mask")]

	public GameObject maskFlash;

	public Text textMask;

	public RawImage textMaskTexture;

	public Image textMaskBackground;

	[Header("Switch Players")]

	public GameObject switchPlayersContainer;
	public RectTransform p1Mark, p2Mark;
	public Image p1MarkImage, p2MarkImage;
	public Vector3 leftMarkPos;
	public Vector3 rightMarkPos;

	[Header("Mobile UI")]

	public GameObject MobileButtons;
	public GameObject MobilePauseButton;
	public GameObject MobileStatusText;
	public Canvas canvas;

	public GameObject fakeNotifications_iOS;

	public GameObject fakeNotifications_android;

	GameObject distractionObject;

	Coroutine mOnePopupCoroutine;

	List<RectTransform> mPopupsList;
	[Header("Desktop UI")]

	public GameObject transitionBarsContainer;
	public Text p1Text, p2Text;

	[Header("Pause Menu")]

	public PauseMenu pauseMenu;

	public Image pauseMenuOverlay;

	[Header("Oneshot Row Animations")]

	public RDWaveAnimation animationBoom;
	public RDWaveAnimation animationRush;
	public RDWaveAnimation animationBallBoom;
	public RDWaveAnimation animationBallRush;
	public RDWaveAnimation animationSpringBoom;
	public RDWaveAnimation animationSpringRush;
	public RDWaveAnimation animationSpikeBoom;
	public RDWaveAnimation animationSpikeHugeBoom;
	public RDWaveAnimation animationRushSpecial;
	public RDWaveAnimation animationSingle;

	[NonSerialized]
	public bool levelFinishedLoading;

	[Header("Sight Reading Tournament")]

	public GameObject timerGO;

	public Text timerText;

	public Text localTime;

	public int shadowIdBeatOffset = 100;

	public const string BeatName = "Beat";

	public const int DontWantShadowRows = -1;

	[NonSerialized]
	public ShadowRowStyle shadowRowStyle;

	/// <summary>
	/// True only for non-intro, non-tutorial, non-cutscene levels that don't start immediately,
	/// when no forced immediate start is pending and the editor isn't scrubbing. It decides between
	/// the blades-and-prompt start and starting directly.
	/// </summary>
	private bool showLoadingScreen
	{
		get
		{
			LevelType levelType = currentLevel.levelType;
			return levelType != LevelType.Intro && levelType != LevelType.Tutorial && levelType != LevelType.Cutscene
				&& !currentLevel.startImmediately 
				&& !forceNextTimeStartImmediately 
				&& editor?.scrubbing != true;
		}
	}

	#region GameState

	[NonSerialized]
	public Row[] rows;

	[NonSerialized]
	public bool failedLevel = false;

	[NonSerialized]
	public RDRoom[] rooms;

	[NonSerialized]
	public MultiplayerAppearance multiplayerAppearance;

	[NonSerialized]
	public bool nurseCount;

	[NonSerialized]
	public LevelBase currentLevel;

	[NonSerialized]
	public string levelIdentifier;

	[NonSerialized]
	public AudioListener listener;

	[NonSerialized]
	public int autoHeldBeatCounter;

	[NonSerialized]
	public bool ignoreInput;

	[NonSerialized]
	public bool skippedLastSkippableCutscene;

	public WindowChoreographer windowChoreographer;

	[NonSerialized]
	public float oneshotSlowdownMultiplier;

	[NonSerialized]
	public static bool pauseBlocked;

	[NonSerialized]
	public bool paused;

	[NonSerialized]
	public int barToScrubTo;

	[NonSerialized]
	public float syncHitRemainingTime;

	[NonSerialized]
	public float lastBeepTime;

	[NonSerialized]
	public static int lastBarDiedAt;

	[NonSerialized]
	public float visualSpeed;

	[NonSerialized]
	public bool reducedFlash;

	[NonSerialized]
	public int getScreenshot;

	public const int NullFinger = -1;

	[NonSerialized]
	public AudioMixerGroup cuesoundsGroup;

	[NonSerialized]
	public AudioMixerGroup oneshotGroup;

	[NonSerialized]
	public AudioMixerGroup oneshotVoiceGroup;

	[NonSerialized]
	public AudioMixerGroup oneshotClicksGroup;

	[NonSerialized]
	public bool windowDanceEventCalled;


	private GameState _gameState;

	/// <summary>
	/// The setter can change what it is given. Outside the editor, CutsceneSkippable is turned into
	/// Cutscene for an internal level that belongs to a game (not a tutorial, intermission or
	/// cutscene) and has neither been passed nor tried, unless the level marks its cutscenes as
	/// always skippable. Unless dontLetGameStateToggleHands is set, it also shows the on-top hand
	/// on entering Handmode when the last hand action was none or a raise, and hides it on entering
	/// Cutscene.
	/// </summary>
	public GameState gameState
	{
		get
		{
			return _gameState;
		}
		set
		{
			_gameState = value;

			if (!editorMode && _gameState == GameState.CutsceneSkippable)
			{
				bool pathIsInternal = levelToLoadSource == LevelSource.InternalPath;
				bool belongsToAGame = pathIsInternal
					&& currentLevel.levelType != LevelType.Tutorial
					&& currentLevel.levelType != LevelType.Intermission
					&& currentLevel.levelType != LevelType.Cutscene;

				bool notCompleted = Persistence.GetStateFromLevel(levelIdentifier) != LevelState.Passed
					&& !(Persistence.GetTriesToClearLevel(levelIdentifier) > 0);

				if (belongsToAGame && notCompleted && !currentLevel.alwaysSkippableCutscene)
				{
					_gameState = GameState.Cutscene;
				}
			}

			if (!dontLetGameStateToggleHands)
			{
				if (_gameState == GameState.Handmode)
				{
					HandAction lastHandAction = handControllerOnTop.lastHandAction;

					if (lastHandAction == HandAction.None || lastHandAction == HandAction.Raise)
						handControllerOnTop.Show(true, false, false, false, false);
				}
				if (_gameState == GameState.Cutscene)
				{
					handControllerOnTop.Show(false, false, false, false, true);
				}
			}
		}
	}

	/// <summary>
	/// Input is accepted when no input is ignored and either the state is hand mode (or hand mode
	/// before a cutscene) with no active ink dialogue, or any beats exist.
	/// </summary>
	public bool receptive
	{
		get
		{
			bool inkStandby = !ink.activeDialoguePresent;
			bool handmodeGameState = gameState == GameState.Handmode || gameState == GameState.HandmodePreCutscene;
			bool gameBeingPlayed = beats.Count > 0;
			bool inputIsNotIgnored = !ignoreInput;

			return (handmodeGameState && inkStandby || gameBeingPlayed) && inputIsNotIgnored;
		}
	}

	#endregion

	#region Rows

	/// <summary>
	/// Counts players still alive as two minus the number of players (P1 and P2) who own at least
	/// one row whose heart has cracked. Rows without an entity are skipped. Each player is counted
	/// once, however many cracked rows they own. The result can be 2 even in one-player mode.
	/// </summary>
	public int playersAlive
	{
		get
		{
			int players = 0;

			bool highestPlayerHeartCracked = true;
			bool lowestPlayerHeartCracked = true;

			foreach (Row row in rows)
			{
				var rowEnt = row.ent;
				if (rowEnt != null)
				{
					var entRow = rowEnt.row;
					var player = entRow.GetCurrentPlayer();

					if (rowEnt.heartHasCracked)
					{
						if (player == RDPlayer.P1 && highestPlayerHeartCracked)
						{
							highestPlayerHeartCracked = false;
						}
						else if (player == RDPlayer.P2 && lowestPlayerHeartCracked)
						{
							lowestPlayerHeartCracked = false;
						}
					}
				}
			}

			if (highestPlayerHeartCracked)
				players += 1;
			if (lowestPlayerHeartCracked)
				players += 1;

			return players;
		}
	}

	#endregion

	#region scnBase

	new public static scnGame instance => _instance as scnGame;

	#endregion

	#region Frames

	public List<HitInfo> allHitOffsets = new List<HitInfo>();

	#endregion

	private bool unpauseAudioOnResume;

	private GameState gameStateWatcher;

	private bool hasEnteredLowHealth;

	#region Holding

	private float skippingCutsceneElapsedTime;

	#endregion

	private float p1WentDownTimeStamp;
	private float p2WentDownTimeStamp;

	/// <summary>
	/// Both properties read the same state. They become true once StartTheGame moves the state away
	/// from SpacePressedPreStart.
	/// </summary>
	public bool startTheGameCalled => gameState != GameState.SpacePressedPreStart;
	public bool started => gameState != GameState.SpacePressedPreStart;
	/// <summary>
	/// Cutscenes, tutorials and intros are skippable, as is any level that sets skippable, and any
	/// level while debug settings are on.
	/// </summary>
	public bool levelIsSkippable
	{
		get
		{
			LevelType levelType = currentLevel.levelType;
			return levelType == LevelType.Cutscene
				|| levelType == LevelType.Tutorial
				|| levelType == LevelType.Intro
				|| currentLevel.skippable
				|| RDBase.debugSettings.Debug;
		}
	}
	public bool levelIsRestartable
	{
		get
		{
			LevelType levelType = currentLevel.levelType;
			return levelType == LevelType.Regular || levelType == LevelType.Boss || levelType == LevelType.Challenge;
		}
	}

	public bool levelIsQuittable => currentLevel.levelType != LevelType.Cutscene;
	/// <summary>
	/// Null-safe: false when there is no level or no checkpoint array.
	/// </summary>
	public bool levelHasCheckpoint => currentLevel?.checkpointBarsDesc?.Length > 0;
	public bool showMarginsNumerically => GC.d_showMarginsNumerically && currentLevel?.forceNoFrameOffsets != true;
	public bool showAbsoluteOffsets => GC.showAbsoluteOffsets && currentLevel?.forceNoFrameOffsets != true;
	public bool windowDancing => windowChoreographer?.setup == true;
	/// <summary>
	/// A scale of 0 is used for levels with full-resolution render textures; otherwise the global
	/// room render texture scale applies.
	/// </summary>
	public int roomScale => game.currentLevel.fullResolutionRenderTextures ? 0 : GC.RoomRenderTextureScale;

	private int debugKey;

	#region Narration

	private float beginNarrationTime;
	private float lastBeginNarrationTime;

	private string beginLevel;

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Registers this component as the shared scnBase instance and groups the UI, pause and window
	/// cameras so that window dancing and SetEnabledCameras can switch them together.
	/// </summary>
	private void Awake()
	{
		base.Awake();

		scnBase._instance = this;

		uiCameras = new RDCamera[]
		{
			uiCamera,
			pauseMenuCamera,
			windowCamera
		};

		Persistence.SetMistakeOffset(999f);
		mistakesManager = new MistakesManager();

		scrChar.FlushCharacters();

		if (!editorMode && isMobile)
		{
			MobileButtons.SetActive(true);
		}

		eventSystem.SetActive(!editorMode);
		RDGameSounds.LoadDefaults();
		LoadPlayerHandPopSounds();

		// Divekick builds replace both players' strip colours here, before any row or hand reads
		// them.
		if (isDivekick)
		{
			gc.player1StripColor = RXUtils.HexToColor("FFF80089");
			gc.player2StripColor = RXUtils.HexToColor("004CFFB2");
		}

		rankscreen.Setup();
		statusText.message.text = "";

		// Handle first start from another scene
		if (RDStartup.firstScene == gameObject.scene.name)
		{
			// The game scene was opened directly rather than through the menus, so the flag is
			// cleared and the launch settings are read from PlayerPrefs. GoToLevel then loads the
			// stored level, or the default named one.
			RDStartup.firstScene = null;

			GC.twoPlayerMode = PlayerPrefs.GetInt("switcherTwoPlayer", 0) == 1;
			levelSpeed = PlayerPrefs.GetFloat("switcherGameSpeed", 1f);

			string level = PlayerPrefs.GetString("switcherCustomLevel", "OrientalTechno");
			bool tutorial = PlayerPrefs.GetInt("switcherLoadTutorial", 0) == 1;

			scnBase.GoToLevel(level, false, tutorial);
		}

		cuesoundsGroup = RDUtils.GetMixerGroup("CuesoundsParent");
		oneshotVoiceGroup = RDUtils.GetMixerGroup("RDGSVoice");
		oneshotClicksGroup = RDUtils.GetMixerGroup("RDGSClicks");

		p1DefibMode = Persistence.GetDefibrillatorP1();
		p2DefibMode = Persistence.GetDefibrillatorP2();
		reducedFlash = Persistence.GetReducedFlash();

		pauseMenu.Initialize();

		// One hit-offset list per row, matching the 16 rows that Start creates. AddHitOffset
		// indexes these by row id.
		for (int i = 0; i < 16; i++)
			rowsHitOffsets[i] = new List<HitInfo>();

		scnLevelSelect.playerQuitLevel = false;
		debugString = new StringBuilder();
	}

	/// <summary>
	/// Resets narration, effects and state to SpacePressedPreStart, then resolves the level and its
	/// type. It creates the 16 rows and 200 loop slots, moves the audio listener, and hands off to
	/// LoadingRoutine. The watcher is seeded with the current state so Update doesn't treat the
	/// first frame as a state change.
	/// </summary>
	private void Start()
	{
		base.Start();

		Narration.Clear();
		Narration.InitializeNarrateRowInfo();
		Narration.Say(RDString.Get("status.loading"), NarrationCategory.Notification);

		RDBase.Vfx.ResetEffects();

		gameState = GameState.SpacePressedPreStart;
		SpeedrunValues.currentGameState = GameState.SpacePressedPreStart;
		gameStateWatcher = gameState;

		audioPaused = false;
		visualSpeed = 1f;
		oneshotSlowdownMultiplier = 1f;
		LEDSign.showMarginError = false;

		hpController.Setup();

		SpeedrunValues.isLoading = true;

		drumMode = Persistence.GetDrumMode();
		// Drum mode implies taps only.
		tapsOnly = drumMode || Persistence.GetTapsOnly();
		RDTime.speed = levelSpeed;

		bool fromLevelSelect = false;
		string rdlString = "";

		if (RDLevelEditor.RDLevelData.current != null)
			RDLevelEditor.RDLevelData.current.usesWindowDance = false;

		if (editorMode)
		{
			levelToLoadSource = LevelSource.ExternalPath;
			rdlString = editor.rdlevelText;
		}
		else if (levelToLoadSource == LevelSource.InternalPath)
		{
			string levelName = internalIdentifier;
			printe("internalIdentifier: " + internalIdentifier);

			TextAsset textAsset = null;

			// Candidate resource paths. For a name such as "FooH", the night paths drop the
			// trailing H characters: "InternalLevels/Foo/Foo.night". TrimEnd removes every
			// trailing H, not only one.
			var basePath = "InternalLevels/" + levelName;
			var tutorialPath = basePath + "/" + levelName + ".tutorial";
			var path2p = basePath + "/" + levelName + ".2p";
			var pathDefault = basePath + "/" + levelName;
			var pathDefaultNight = basePath.TrimEnd('H') + "/" + levelName.TrimEnd('H') + ".night";
			var tutorialNightPath = basePath.TrimEnd('H') + "/" + levelName.TrimEnd('H') + ".tutorial.night";

			// Tutorials are tried first: the tutorial resource, then its night variant. Finding
			// either marks the load as coming from level select, which later turns it into a
			// Tutorial and appends "Tutorial" to the identifier.
			if (attemptToLoadTutorial)
			{
				attemptToLoadTutorial = false;

				textAsset = Resources.Load<TextAsset>(tutorialPath);
				if (textAsset != null)
				{
					currentLevelPath = tutorialPath;
					fromLevelSelect = true;
				}
				else
				{
					textAsset = Resources.Load<TextAsset>(tutorialNightPath);
					if (textAsset != null)
					{
						currentLevelPath = tutorialNightPath;
						fromLevelSelect = true;
					}
				}
			}

			// In two-player mode with no tutorial, the .2p variant is tried next. If a tutorial
			// was found in two-player mode, any active control swap is undone instead.
			if (textAsset == null && GC.twoPlayerMode)
			{
				textAsset = Resources.Load<TextAsset>(path2p);

				if (textAsset != null)
				{
					currentLevelPath = path2p;
				}
			}
			else if (textAsset != null && GC.twoPlayerMode)
			{
				if (RDInput.actuallySwapped)
					RDInput.SwapP1AndP2Controls(false);
			}

			// Plain resource next, then the night variant, which is tried only when the name ends
			// in H.
			if (textAsset == null)
			{
				textAsset = Resources.Load<TextAsset>(pathDefault);

				if (textAsset != null)
				{
					currentLevelPath = pathDefault;
				}
			}


			if (textAsset == null)
			{
				char lastCharInLevelName = levelName[levelName.Length - 1];
				if (lastCharInLevelName == 'H')
				{
					textAsset = Resources.Load<TextAsset>(pathDefaultNight);
					if (textAsset != null)
					{
						currentLevelPath = pathDefaultNight;
					}
				}
			}

			if (textAsset == null)
			{
				// Hmm, we couldn't load. So let's parse the path as a Level instead.
				Level levelEnum;
				// With no text resource, the name is read as a Level enum, and a scripted level
				// class is built from it directly. No rdl text is involved in that case.
				var canParseAsLevel = Enum.TryParse(levelName, out levelEnum);

				if (canParseAsLevel)
				{
					currentLevel = LevelBase.InstantiateLevelClass(levelEnum);
				}
			}
			else
			{
				rdlString = textAsset.text;
			}

			// Example: a tutorial loaded for "Foo" gets the identifier "FooTutorial", which keeps
			// its persistence separate from the main level.
			levelIdentifier = fromLevelSelect ? levelName + "Tutorial" : levelName;

		}
		else if (levelToLoadSource == LevelSource.ExternalPath)
		{
			levelIdentifier = currentLevelPath;
			rdlString = RDFile.ReadAllText(currentLevelPath);
		}
		else if (levelToLoadSource == LevelSource.CutscenesPath)
		{
			string path = scnBase.PathForCutscene(internalIdentifier);
			rdlString = Resources.Load<TextAsset>(path).text;
			currentLevelPath = path;

			levelIdentifier = internalIdentifier;
		}

		if (currentLevel == null)
		{
			// Any level not yet built comes from the rdl text. A successful parse is typed
			// Regular. In the editor a failure is reported, and later code still reads
			// currentLevel.
			currentLevel = LevelBase.InstantiateLevelClass(rdlString);
			if (currentLevel.loadingSuccessful)
				currentLevel.levelType = LevelType.Regular;
			else if (editor != null)
				editor.ShowLevelLoadingError(LevelErrorName.LevelDataNull);
		}

		if (currentLevel != null)
		{
			// Type overrides come after parsing: a tutorial load becomes Tutorial, and Level.None
			// is the fallback for its skip target; cutscene sources or cutscene-flagged levels
			// become Cutscene.
			if (fromLevelSelect)
			{
				currentLevel.levelType = LevelType.Tutorial;
				currentLevel.levelToSkipTo = RDUtils.ParseEnum(internalIdentifier, Level.None);
			}
			else if (levelToLoadSource == LevelSource.CutscenesPath || currentLevel.cutsceneLevel)
			{
				currentLevel.levelType = LevelType.Cutscene;
			}

			RDLevelData levelData = RDLevelEditor.RDLevelData.current;
			if (levelData != null)
			{
				// Global conditionals come first, then the level's own; Update checks timed
				// actions against this combined list.
				conditionals = Conditionals.GetGlobalConditionals().Concat(levelData.conditionals).ToList();
			}

			RDRichPresence presence = RDRichPresence.Instance;

			if (presence != null)
			{
				// Internal non-tutorial levels show their localised level-select name; all others
				// use the level data's own name.
				string levelDisplayName = levelToLoadSource == LevelSource.InternalPath && !fromLevelSelect
					? RDString.Get("levelSelect." + levelIdentifier)
					: levelData.settings.levelName;

				presence.cachedLevelType = currentLevel.levelType;
				presence.cachedLevelName = levelDisplayName;
				presence.isCustomLevel = levelToLoadSource == LevelSource.ExternalPath;
				presence.UpdatePresence();
			}

		}

		LevelType levelType = currentLevel.levelType;

		// The player-switch prompt shows only for a two-player run of a normal level outside the
		// editor, and only when the start isn't forced immediate.
		bool showSwitchPlayers = GC.twoPlayerMode && !forceNextTimeStartImmediately && !editorMode
			&& levelType != LevelType.Tutorial
			&& levelType != LevelType.Cutscene
			&& levelType != LevelType.Intermission;

		switchPlayersContainer.SetActive(showSwitchPlayers);
		EnsureSwitchPlayersState();

		if (RDC.windowDance)
		{
			var levelData = RDLevelEditor.RDLevelData.current;
			if (levelData != null && levelData.usesWindowDance)
			{
				// The simulated movement setting picks the virtual choreographer; otherwise real
				// windows are used. The UI cameras are switched off because the window setup takes
				// over what is drawn. Setup runs as a coroutine that LoadingRoutine later waits
				// on.
				windowChoreographer = RDC.windowMovement == WindowMovement.Simulate
					? (WindowChoreographer)new VirtualWindowChoreographer()
					: new RealWindowChoreographer(false);

				foreach (var camera in uiCameras)
				{
					camera.camera.enabled = false;
					camera.enabled = false;
				}

				StartCoroutine(windowChoreographer.Setup(currentLevel.data.windowCount));
			}
		}

		if (editor || windowChoreographer != null)
		{
			// The editor uses its saved render texture scale; window dancing uses twice the room
			// scale. Point filtering keeps pixels sharp when the texture is scaled.
			var editorScale = editor ? Persistence.GetRenderTextureScale() : roomScale * 2;
			RenderTexture texture = RDBase.Vfx.CreateRenderTexture(editorScale, "TopCamera");
			texture.filterMode = FilterMode.Point;

			topCamera.camera.targetTexture = texture;

			// In the editor without window dancing, the UI and window cameras draw into the same
			// texture as the top camera. The UI camera clears only depth, so it draws over the
			// room image, and the combined texture is what the editor's game view displays.
			if (editorMode && (windowChoreographer == null))
			{
				game.uiCamera.camera.targetTexture = texture;
				game.uiCamera.camera.clearFlags = CameraClearFlags.Depth;

				game.windowCamera.camera.targetTexture = texture;

				editor.gameView.texture = texture;
			}
		}

		nurseCount = false;
		conductor.crotchetsPerBar = 8;

		GC.d_auto7th = true;
		RDBase.debugSettings.BeatSounds = true;
		loadDogMode = false;

		// The row ids 0 to 15 are fixed here. MakeRow, DeleteRow and the row player methods index
		// this array directly.
		rows = new Row[16];
		for (int i = 0; i < 16; i++)
		{
			rows[i] = new Row(i);
			rowSortOrder.Add(i);
		}

		for (int k = 0; k < 200; k++)
		{
			beatAlarm.Add(true);
			beatLoopsOneshot.Add(null);
		}

		// Levels without rdl data (scripted classes) pair rows for shadows; data levels map
		// shadows onto a host row. OnMistakeOrHeal and MakeRow branch on this.
		shadowRowStyle = currentLevel.data == null ? ShadowRowStyle.PairsOfRows : ShadowRowStyle.ShadowToHost;

		timerText.transform.parent.gameObject.SetActive(false);

		// Create listener
		Destroy(conductor.gameObject.GetComponent<AudioListener>());

		// The listener moves from the conductor to listenerObject, which LoadingRoutine later
		// parents to the first room's camera. It stays disabled in the editor.
		listener = listenerObject.AddComponent<AudioListener>();

		if (editorMode)
		{
			listener.enabled = false;
		}

		StartCoroutine(LoadingRoutine());
	}

	private void OnDestroy()
	{
		windowChoreographer?.OnDestroy();
	}

	#endregion


	/// <summary>
	/// Builds the rooms, loads music and assets, then either shows the start prompt or starts the
	/// game. levelFinishedLoading is set only after all loading yields have finished, and Update
	/// waits on it before accepting a start press.
	/// </summary>
	private IEnumerator LoadingRoutine()
	{
		// Loading-screen path: blades closed, hand buttons in front, and the hand pushed forward
		// in z so it draws above the blades.
		if (showLoadingScreen)
		{
			bladesContainer.gameObject.SetActive(true);

			handControllerOnTop.ShowHandButtons();
			handControllerOnTop.SetHandsInFront(true, true);

			handControllerOnTop.transform.localPosition = handControllerOnTop.transform.localPosition.WithZ(70f);
			handControllerOnTop.moveButtonsWithArms = false;
		}

		// Multiroom levels get four rooms, others one. Each room is parented to roomsContainer and
		// told its index.
		int roomsQuantity = currentLevel.multiroom ? 4 : 1;
		bool multiroom = currentLevel.multiroom;

		rooms = new RDRoom[roomsQuantity];
		for (int i = 0; i < roomsQuantity; i++)
		{
			GameObject roomObject = RDUtils.Instantiate(Room, "Room");
			roomObject.transform.parent = roomsContainer;

			rooms[i] = roomObject.GetComponent<RDRoom>();
			rooms[i].Setup(i, multiroom);
		}

		Camera hudCamera = RDBase.Vfx.hudCamera;
		// With several rooms, the HUD camera clears to black; a single room only clears depth.
		if (multiroom)
		{
			hudCamera.clearFlags = CameraClearFlags.SolidColor;
			hudCamera.backgroundColor = Color.black;
		}
		else
		{
			hudCamera.clearFlags = CameraClearFlags.Depth;
		}

		RDBase.Vfx.LoadGameEffects();

		// The first room's camera becomes the world camera, and the listener follows it so
		// positional audio is heard from there.
		wrldCamera = rooms[0].camera;
		listenerObject.transform.SetParent(wrldCamera.gameObject.transform, true);

		// Waiting one frame lets the new rooms finish initialising before music is prepared.
		yield return null;

		currentLevel.PrepareMusic();

		if (levelToLoadSource == LevelSource.InternalPath && currentLevel.levelType == LevelType.Regular)
		{
			currentLevel.SetRankDescriptionsFromLocalizationData(levelIdentifier);
		}

		// Assets load only after the window choreographer has finished setup, when one exists.
		if (windowChoreographer != null)
			yield return new WaitUntil(() => windowChoreographer.setup);

		if (forceNextTimeStartImmediately)
			windowChoreographer?.StartUsingCustomWindows();

		// Load stuff
		yield return currentLevel.LoadBigAssets();

		if (currentLevel.data != null)
		{
			yield return currentLevel.LoadCustomAssets();
		}

		var audioManager = Singleton<AudioManager>.Instance;

		yield return null;

		// Update begins checking for the start press from here.
		levelFinishedLoading = true;

		if (showLoadingScreen)
		{
			if (isMobile)
			{
				LEDSign.status = "";
				MobileStatusText.SetActive(true);
			}
			else
			{
				// Example: in dog mode with two players the key is
				// "rhythmDogtor.status.beginLevelInstructions2P".
				string beginLevelStringKey = (currentLevel.dogMode ? ("rhythmDogtor.") : "") +
					(GC.twoPlayerMode ? "status.beginLevelInstructions2P" : "status.beginLevelInstructions");

				this.beginLevel = RDString.Get(beginLevelStringKey);
				statusText.SetStatusText(this.beginLevel, null, 4f);
				statusText.hideTextAfterSomeTime = false;
			}

			if (Narration.IsEnabled && editorMode == false)
			{ 
				RDBase.PlaySound("sndPressToContinue", 1f, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1f, 0f);
			}

			// Show extra credits
			string credits = RDString.GetWithCheck(levelIdentifier + ".extraCredits", out bool gotCredits);
			if (gotCredits)
				rankscreen.ShowExtraCredits(credits.Trim(), 2f);
			
			if (currentLevel is Level_AthleteFinale && SteamWorkshop.OverlayEnabled() && isMac && game.windowChoreographer is RealWindowChoreographer)
				rankscreen.ShowExtraCredits(RDString.Get("level.AthleteFinale.warning"), 1f);

			RDBase.Vfx.BlackScreenOn(-1);
		}

		if (multiplayerAppearance == MultiplayerAppearance.Nothing)
		{
			RDBase.Vfx.SetHorizontalStripsVisible(false);
		}

		// Speedrun timing stops counting loading here, before the start prompt appears.
		SpeedrunValues.isLoading = false;

		// With a loading screen the hand slides in and Update starts the game on a press.
		// Otherwise the game starts directly, unless the editor wants to play as soon as it
		// reloads.
		if (showLoadingScreen)
		{
			handControllerOnTop.Show(true, true, false, false, false);
			handControllerOnTop.SlideIn(1f);
		}
		else if (editor == null || !editor.playAsSoonItReloads)
		{
			printe("BBB editor.playAsSoonItReloads { editor.playAsSoonItReloads}");
			yield return StartTheGame(levelSpeed);
		}
	}

	#region MonoBehaviour

	/// <summary>
	/// Mobile only. A new touch claims the left or right half if that half is free. The first break
	/// means at most one half is claimed per frame, while touches on a taken half are passed over.
	/// Example: on a 1000-pixel-wide screen a touch at x=300 claims the left half. A half is
	/// released when its finger's touch ends.
	/// </summary>
	private void TouchUpdate()
	{
		if (!isMobile)
			return;

		foreach (var touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				if (touch.position.x < Screen.width * 0.5f)
				{
					if (leftFinger != -1)
						continue;
					leftFinger = touch.fingerId;
				}
				else
				{
					if (rightFinger != -1)
						continue;
					rightFinger = touch.fingerId;
				}
				break;
			}
		}
		foreach (var touch in Input.touches)
		{
			if (leftFinger == touch.fingerId && touch.phase == TouchPhase.Ended)
			{
				leftFinger = -1;
			}
			if (rightFinger == touch.fingerId && touch.phase == TouchPhase.Ended)
			{
				rightFinger = -1;
			}
		}
	}
	#endregion

	#region Pause

	/// <summary>
	/// Pausing freezes Time.timeScale and pauses audio, remembering whether this call paused it.
	/// Unpausing restores timeScale to visualSpeed and resumes audio only when the pause itself
	/// paused it. pauseBlocked makes the call a no-op.
	/// </summary>
	public void TogglePauseGame()
	{
		if (pauseBlocked)
			return;

		paused = !paused;

		if (paused)
		{
			if (!audioPaused)
			{
				unpauseAudioOnResume = true;
				audioPaused = true;
			}

			Time.timeScale = 0f;
		}

		else
		{
			if (unpauseAudioOnResume)
				audioPaused = false;
			Time.timeScale = visualSpeed;
		}

		if (!editorMode)
		{
			Cursor.visible = paused;

			// The window dance movement panel appears only while paused in Boss2, after its window
			// dance event, with real windows on more than one monitor.
			windowDanceMovement.SetActive(paused
				&& levelIdentifier == "Boss2"
				&& windowDanceEventCalled
				// true if real windows, false if simulated
				&& windowChoreographer is RealWindowChoreographer
				&& platformHelper.Monitors.Count > 1
			);

			pauseMenu.backgroundCanvasGroup.DOKill();
			if (paused)
			{
				pauseMenu.Show();
				// SetUpdate(true) lets these fades run while timeScale is 0.
				pauseMenu.backgroundCanvasGroup.DOFade(1f, 0.15f).SetUpdate(true);
			}
			else
			{
				statusText.gameObject.SetActive(true);

				pauseMenu.Hide();

				pauseMenu.backgroundCanvasGroup.DOFade(0f, 0.15f).SetUpdate(true);
				if (pauseMenu.canvasGroup.alpha < 1f)
				{
					pauseMenu.canvasGroup.DOKill();
					pauseMenu.canvasGroup.DOFade(1f, 0.075f).SetUpdate(true);
				}
			}
		}

		// The choreographer hears about pause changes only once the game has started.
		if (startTheGameCalled)
			windowChoreographer?.OnPauseChanged(paused);

		if (!paused)
		{
			SetEnabledCameras(true);
		}
	}
	/// <summary>
	/// Turns every room camera and the HUD camera on or off. The UI cameras are included only in
	/// the editor without window dancing, matching the case where Start made them share the top
	/// camera's texture.
	/// </summary>
	public void SetEnabledCameras(bool enabled)
	{
		foreach (var room in rooms)
			room.camera.enabled = enabled;

		RDBase.Vfx.hudCamera.enabled = enabled;

		if (editorMode && windowChoreographer == null)
		{
			foreach (var camera in uiCameras)
			{
				camera.enabled = enabled;
				camera.camera.enabled = enabled;
			}
		}
	}

	#endregion


	/// <summary>
	/// The quit animation lasts two crotchets, capped at one second. Example: a 0.5 s crotchet
	/// gives 1 s, and a 1 s crotchet gives 2 s, capped to 1 s. QuitTimer runs after the same delay.
	/// </summary>
	public void Quit()
	{
		float secondsForQuitAnimation = conductor.crotchet * 2f;
		secondsForQuitAnimation = Mathf.Min(secondsForQuitAnimation, 1f);

		StartCoroutine(PixelateAnimation(secondsForQuitAnimation));
		Timer.Add(new TweenCallback(QuitTimer), secondsForQuitAnimation);
		scrConductor.PlayImmediatelyIgnoringTimeScale("sndTransitionOut", 1f, RDUtils.GetMixerGroup("LevelInterface"), 1f, 0f);
	}

	/// <summary>
	/// Fades the pause overlay to black while raising the pixelate effect's time from 0 to 8 over
	/// the given duration. The step is the unscaled frame time read once at the start, so the loop
	/// works while timeScale is 0.
	/// </summary>
	private IEnumerator PixelateAnimation(float time)
	{
		Image blackWhiteOverlay = pauseMenu.overlay;
		
		blackWhiteOverlay.gameObject.SetActive(true);
		blackWhiteOverlay.color = Color.clear;

		blackWhiteOverlay.DOColor(Color.black, time).SetUpdate(true).SetEase(Ease.OutQuad);
		float delta = Time.unscaledDeltaTime;

		imageEffectPixelate.enabled = true;

		float timer = 0f;
		while (timer < time)
		{
			imageEffectPixelate.time = Mathf.Lerp(0f, 8f, timer / time);

			yield return null;
			timer += delta;
		}
	}

	/// <summary>
	/// Restores normal time and speed and stops all sounds. It then leaves for the main menu after
	/// an intro (outside debug); otherwise it goes to level select unless a special route takes
	/// over.
	/// </summary>
	private void QuitTimer()
	{
		Time.timeScale = 1f;
		RDTime.speed = 1f;

		Singleton<AudioManager>.Instance.StopAllSounds();

		RDUtils.SetMixerVolume("LevelMasterVolume", 1f);

		// Only this branch skips setting playerQuitLevel.
		if (!RDBase.debugSettings.Debug && currentLevel.levelType == LevelType.Intro)
		{
			scnBase.GoToMainMenu();
		}
		else
		{
			scnLevelSelect.playerQuitLevel = true;
			if (!CheckForSpecialRoute())
				scnBase.GoToLevelSelect();
		}
	}

	/// <summary>
	/// Intros and tutorials can't be restarted outside debug. Rows are hidden, controls blocked,
	/// the blades close, and RestartTimer reloads the scene once they have closed.
	/// </summary>
	public void Restart(bool fromCheckpoint = true)
	{
		if (currentLevel.levelType == LevelType.Intro || currentLevel.levelType == LevelType.Tutorial)
			if (!RDBase.debugSettings.Debug)
				return;

		// DeleteRow defers through scrExecuteOnCertainBeat at beat 0, and repositioning is off so
		// rows don't slide while the blades close.
		foreach (var row in rows)
		{
			if (row.ent)
			{
				DeleteRow(row.ent.rowID, repositionRows: false);
			}
		}

		// A Lesmis run in dog mode asks the next load to start in dog mode again.
		if (currentLevel is Level_Lesmis lesMis)
			if (lesMis.dogMode)
				loadDogMode = true;

		BlockControls();

		// Before the game starts the blades are already closed, so they are snapped open first to
		// give the close animation something to close.
		if (!startTheGameCalled)
			OpenBlades(true);

		CloseBlades(gc.bladeRotationCloseDuration);

		Timer.Add(new TweenCallback(RestartTimer), gc.bladeRotationCloseDuration);

		if (windowChoreographer is VirtualWindowChoreographer)
		{
			pauseMenu.backgroundCanvasGroup.DOKill();
			pauseMenu.backgroundCanvasGroup.DOFade(0f, 0.3f).SetUpdate(true);
			pauseMenu.Hide();
		}

		// A full restart clears the death bar. A checkpoint restart with no recorded death uses
		// the current bar, so StartTheGame can find the latest checkpoint at or before it.
		if (!fromCheckpoint)
		{
			lastBarDiedAt = 0;
		}
		else if (lastBarDiedAt == 0)
		{
			lastBarDiedAt = conductor.barNumber;
		}

		printe("barToScrubTo = " + TEST_barToScrubToStatic);
	}

	/// <summary>
	/// Counts the attempt, then reloads the scene; the static fields carry the level and checkpoint
	/// into the new instance.
	/// </summary>
	private void RestartTimer()
	{
		IncrementLevelTries();
		scnBase.GoToScene("scnGame");
	}

	/// <summary>
	/// External levels, cutscenes, tutorials and intros don't count tries, and neither does a
	/// missing level. A non-zero try count also stops the gameState setter from forcing skippable
	/// cutscenes to unskippable.
	/// </summary>
	public void IncrementLevelTries()
	{
		if (levelToLoadSource == LevelSource.ExternalPath)
		{
			return;
		}

		if (currentLevel != null)
		{
			LevelType lt = currentLevel.levelType;
			if (lt == LevelType.Cutscene || lt == LevelType.Tutorial || lt == LevelType.Intro)
			{
				return;
			}
		}
		else
		{
			return;
		}

		var tries = Persistence.GetTriesToClearLevel(levelIdentifier);
		tries += 1;
		Persistence.SetTriesToClearLevel(levelIdentifier, tries);
	}

	/// <summary>
	/// Returns true when it has already navigated, so callers skip their default destination. The
	/// one-shot flag is cleared after it is used.
	/// </summary>
	private bool CheckForSpecialRoute()
	{
		if (goToScnMenuAfterHelpingHands && levelIdentifier == "HelpingHands")
		{
			scnBase.GoToMainMenu();
			goToScnMenuAfterHelpingHands = false;
			return true;
		}
		return false;
	}

	public void EndLevel()
	{
		RDUtils.SetMixerVolume("LevelMasterVolume", 1f);

		if (!CheckForSpecialRoute())
			scnBase.GoToLevelSelect();
	}

	/// <summary>
	/// The visual speed is the level speed times the requested factor, and timeScale also applies
	/// the oneshot slowdown. Example: RDTime.speed 1.5, speed 1 and slowdown 0.5 give visualSpeed
	/// 1.5 and timeScale 0.75.
	/// </summary>
	public void SetVisualSpeed(float speed)
	{
		visualSpeed = RDTime.speed * speed;

		Time.timeScale = visualSpeed * oneshotSlowdownMultiplier;
	}

	/// <summary>
	/// Schedules the change on a beat through scrExecuteOnCertainBeat instead of applying it now.
	/// </summary>
	public void SetVisualSpeed(float speed, float beat)
	{
		scrExecuteOnCertainBeat.Add(() => SetVisualSpeed(speed), beat);
	}

	/// <summary>
	/// Keeps visualSpeed and changes only the slowdown factor in timeScale.
	/// </summary>
	public void SetSlowdown(float speed)
	{
		oneshotSlowdownMultiplier = speed;

		Time.timeScale = visualSpeed * oneshotSlowdownMultiplier;
	}

	/// <summary>
	/// The per-frame loop, in this order: volumes, editor and debug keys, the start check, cutscene
	/// skipping, gameplay input and timed actions, state-change side effects, then the debug
	/// overlay and the level's own Update. The early returns after a skip or a start press skip
	/// everything after them for that frame.
	/// </summary>
	private void Update()
	{
		if (currentLevel != null)
			currentLevel.deltaTime = Time.deltaTime;

		base.Update();

		TouchUpdate();

		// Inputs
		bool anyPlayerPress = RDInput.anyPlayerPress;
		// Input is read once into locals so every check this frame sees the same values.
		bool p1Press = RDInput.p1Press;
		bool p2Press = RDInput.p2Press;
		bool p1IsPressed = RDInput.p1IsPressed;
		bool p2IsPressed = RDInput.p2IsPressed;
		bool p1Release = RDInput.p1Release;
		bool p2Release = RDInput.p2Release;
		bool shiftIsPressed = RDUtils.IsPressed(KeyCode.LeftShift) || RDUtils.IsPressed(KeyCode.RightShift);

		// Conditionals
		bool isInputFocused = editorMode && (editor.userIsEditingAnInputField || editor.inspectorPanelManager.IsSelectEventPanelVisible());

		// Handle volume
		float volume = 1f;

		// Editor volume comes from the editor's settings, and data levels use their own setting;
		// scripted levels stay at 1.
		if (editorMode)
		{
			volume = editor.levelSettings.levelVolume;
		}
		else if (currentLevel.data != null)
		{
			volume = currentLevel.data.settings.levelVolume;
		}

		RDUtils.SetMixerVolume("LevelMasterVolume", volume);

		// Mistake sounds get quieter with consecutive mistakes. Mathf.Lerp clamps its factor, so
		// up to 2 mistakes keeps volume 1, 3 gives 0.89, and 7 or more gives 0.45.
		RDUtils.SetMixerVolume("PlayerOneMistakesVolume", Mathf.Lerp(1f, 0.45f, 0.2f * (mistakesManager.consecutiveMistakesP1 - 2)));
		RDUtils.SetMixerVolume("PlayerTwoMistakesVolume", Mathf.Lerp(1f, 0.45f, 0.2f * (mistakesManager.consecutiveMistakesP2 - 2)));

		bool goToNextFrame = false;

		// Handle offset visual adjustment
		if (!isInputFocused)
		{
			if (editorMode)
			{
				// Editor-only toggles. Each is saved to persistence and announced on the LED sign.
				if (shiftIsPressed && RDUtils.WentDown(KeyCode.O) && !RDInput.controlIsPressed)
				{
					GC.showAbsoluteOffsets = !GC.showAbsoluteOffsets;

					Persistence.SetFrameOffsets(GC.showAbsoluteOffsets);
					LEDSign.status = GC.showAbsoluteOffsets ?
						RDString.Get("status.frameOffsets.On") :
						RDString.Get("status.frameOffsets.Off");
				}

				if (shiftIsPressed && RDUtils.WentDown(KeyCode.C) && !RDInput.controlIsPressed)
				{
					GC.d_showMarginsNumerically = !GC.d_showMarginsNumerically;

					Persistence.SetErrorMargins(GC.d_showMarginsNumerically);
					LEDSign.status = GC.d_showMarginsNumerically ?
						RDString.Get("status.errorMargins.On") :
						RDString.Get("status.errorMargins.Off");
				}
			}

			if (!editorMode)
			{
				SingleLevelUpdate();
				scrVfxControl.CheckKeyComboForResolutionChange();

				// Divekick builds: holding both buttons for over two seconds skips the level if it
				// is skippable, otherwise quits. Setting both timestamps to float.MaxValue makes
				// the elapsed time negative, so the combo can't fire again until a button is
				// released and pressed anew.
				if (isDivekick)
				{
					if (p1Press)
					{
						p1WentDownTimeStamp = Time.timeSinceLevelLoad;
					}
					if (p1Release)
					{
						p1WentDownTimeStamp = -100f;
					}

					if (p2Press)
					{
						p2WentDownTimeStamp = Time.timeSinceLevelLoad;
					}
					if (p2Release)
					{
						p2WentDownTimeStamp = -100f;
					}

					if (p1IsPressed && Time.timeSinceLevelLoad - p1WentDownTimeStamp > 2f
						&& p2IsPressed && Time.timeSinceLevelLoad - p2WentDownTimeStamp > 2f)
					{
						printe("Divekick special Quit/Skip");
						p1WentDownTimeStamp = float.MaxValue;
						p2WentDownTimeStamp = float.MaxValue;
						if (levelIsSkippable)
						{
							SkipLevel();
							return;
						}

						Quit();
					}
				}

				// Cancel opens the pause menu with Continue preselected; it never closes it from
				// here.
				if (RDInput.cancelPress && !paused)
				{
					PauseMenu.contentsToSelect = new List<PauseContentName>() { PauseContentName.Continue, PauseContentName.Dog_Continue };
					TogglePauseGame();
				}
			}
		}

		// Shift-key debug shortcuts, available in debug settings, debug builds or the Unity
		// editor, after the game has started and when no input field has focus.
		if ((RDBase.debugSettings.Debug || Debug.isDebugBuild || Application.isEditor) && started && shiftIsPressed && !isInputFocused)
		{
			if (RDUtils.WentDown(KeyCode.A))
			{
				ToggleAutoplay();
			}

			if (RDUtils.WentDown(KeyCode.B))
			{
				RDBase.debugSettings.BeatSounds = !RDBase.debugSettings.BeatSounds;
				LEDSign.status = RDBase.debugSettings.BeatSounds ? "BEATSOUNDS ON!" : "BEATSOUNDS OFF!";
			}

			if (RDUtils.WentDown(KeyCode.F))
			{
				conductor.stayOnBar = !conductor.stayOnBar;
				LEDSign.status = conductor.stayOnBar ? "STAYING ON BAR ON!" : "STAYING ON BAR OFF!";
			}

			if (RDUtils.WentDown(KeyCode.H))
			{
				HealRowsToMinimum(3f);
			}

			if (RDUtils.WentDown(KeyCode.K) && rows != null && rows[1] != null && rows[1].ent != null)
			{
				// Adds one mistake to row 1 and cracks its heart by weight 5.
				OnMistakeOrHeal(weight: 1f, prop: rows[1]);
				rows[1].ent.CrackAdvance(weight: 5);
			}

			if (RDUtils.WentDown(KeyCode.L))
			{
				foreach (var relativeCondBeat in RDExecuteOn.FindAll<scrExecuteOnHit>())
				{
					if (relativeCondBeat.hitType == HitType.Normal)
					{
						relativeCondBeat.action();
						if (!relativeCondBeat.persistent || relativeCondBeat.autodelete)
						{
							relativeCondBeat.Remove();
						}
					}
				}
			}

			if (RDUtils.WentDown(KeyCode.M))
			{
				nurseCount = !nurseCount;
				LEDSign.status = nurseCount ? "MIAW MIAW ON!" : "MIAW OFF!";
			}

			if (RDUtils.WentDown(KeyCode.I))
			{
				RDBase.debugSettings.InstantDialogue = !RDBase.debugSettings.InstantDialogue;
				Persistence.SetInstantDialogue(RDBase.debugSettings.InstantDialogue);
			}

			if (RDUtils.WentDown(KeyCode.P))
			{
				ReviveDeadRows();
			}

			if (RDUtils.WentDown(KeyCode.S))
			{
				gm.soft = !gm.soft;
			}

			if (RDUtils.WentDown(KeyCode.U))
			{
				handController0.Show(false, false, false, false, false);
			}
			if (RDUtils.WentDown(KeyCode.V))
			{
				handController0.Show(true, false, false, false, false);
			}

			if (RDUtils.WentDown(KeyCode.W))
			{
				WinLevel();
			}
			if (RDUtils.WentDown(KeyCode.Y))
			{
				// Forces a game over: fifty mistakes and cracks on row 1, then the rank screen
				// advances.
				for (int i = 0; i < 50; i++)
				{
					OnMistakeOrHeal(weight: 1f, prop: rows[1]);
					rows[1].ent.CrackAdvance(weight: 1, ignoreBoss2Hack: true);
				}
				rankscreen.AdvanceGameover(false);
			}
			if (Input.GetKeyDown(KeyCode.RightBracket) || Input.GetKeyDown(KeyCode.Alpha9))
			{
				RDBase.Vfx.PlayBassDropEffect();
				conductor.ScrubToNextBar(true, false, true);
			}
			if (RDUtils.WentDown(KeyCode.Quote))
			{
				StopBeats();
			}
			if (RDUtils.WentDown(KeyCode.Slash)) // Skip to bar
			{
				StartCoroutine(conductor.ScrubToBarNum(barToSkipToOnSlash));
			}
			if (RDUtils.WentDown(KeyCode.Period))
			{
				conductor.ToggleMuteCurrentSong();
			}
			if (RDUtils.WentDown(KeyCode.LeftBracket) && RDInput.controlIsPressed)
			{
				SetVisualSpeed(Time.timeScale / 2);
				LEDSign.status = "SPEED IS NOW " + Time.timeScale;
			}
			if (RDUtils.WentDown(KeyCode.RightBracket) && RDInput.controlIsPressed)
			{
				SetVisualSpeed(Time.timeScale * 2);
				LEDSign.status = "SPEED IS NOW " + Time.timeScale;
			}
		}

		if (!isInputFocused)
		{
			// The start check runs only before the start, when not paused, after loading has
			// finished, and once the hand has finished sliding in. The ready instruction is
			// narrated once.
			bool checkForStart = gameState == GameState.SpacePressedPreStart && !paused && levelFinishedLoading;
			if (checkForStart && !handControllerOnTop.slidingIn)
			{
				if (!narratedLevelReady)
				{
					if (GC.twoPlayerMode)
						Narration.Say(beginLevel, NarrationCategory.Instruction, actionNames: new NarrationActionName[] { NarrationActionName.ToSwitchPlayers });
					else
						Narration.Say(beginLevel, NarrationCategory.Instruction);

					narratedLevelReady = true;
				}

				// One player starts with any press; two players must both hold at the same time.
				bool spacePressedSp = anyPlayerPress && !GC.twoPlayerMode;
				bool spacePressedTp = p1IsPressed && p2IsPressed && GC.twoPlayerMode;

				// In two-player mode this condition plays a hand pop sound instead of starting,
				// chosen by whether P2 is held.
				bool handPopAux = (p1Press && !p2IsPressed || p2Press && p2IsPressed) && GC.twoPlayerMode;

				bool spacePressed = spacePressedSp || spacePressedTp;

				if (handPopAux)
				{
					if (!p2IsPressed)
					{
						scrConductor.PlayFeedback(GameSoundType.Hand1PopSound, 1f, RDUtils.GetMixerGroup("PlayerOneHandPops"), 1f, RDPlayer.NoChange, false, true);
					}
					else
					{
						scrConductor.PlayFeedback(GameSoundType.Hand2PopSound, 1f, RDUtils.GetMixerGroup("PlayerTwoHandPops"), 1f, RDPlayer.NoChange, false, true);
					}
				}
				else if (spacePressed)
				{
					// Returning at once keeps this frame's press from also reaching the gameplay
					// input below.
					StartCoroutine(StartTheGame(levelSpeed));
					goToNextFrame = true;

					return;
				}
			}

			if (!goToNextFrame)
			{
				// Outside the editor, or with left shift held in it, pre-start options are read.
				// In two-player mode a left or right press swaps the players' controls before the
				// game starts.
				if (Input.GetKey(KeyCode.LeftShift) || !editorMode)
				{
					if (checkForStart)
					{
						bool customSpeed = false;
						bool doubleSpeed = RDUtils.WentDown(KeyCode.D) && false;
						bool halfSpeed = RDUtils.WentDown(KeyCode.S) && false;

						if (doubleSpeed || halfSpeed || customSpeed)
						{
							if (GC.allowDoubleSpeed)
							{
								if (customSpeed)
								{
									StartCoroutine(StartTheGame(gc.customSpeed, "starting customspeed..."));
								}
								else if (doubleSpeed)
								{
									StartCoroutine(StartTheGame(1.5f, RDString.Get("status.startingDoublespeed")));
								}
								else if (halfSpeed)
								{
									StartCoroutine(StartTheGame(0.75f, RDString.Get("status.startingHalfspeed")));
								}

								if (editorMode)
								{
									editor.scrubbing = false;
								}

								goToNextFrame = true;
							}
							else
							{
								LEDSign.status = "no customspeed sorry, too glitchy!";
							}
						}
						else if (GC.twoPlayerMode)
						{
							if (RDInput.leftPress || RDInput.rightPress)
							{
								RDInput.SwapP1AndP2Controls(true);
							}
						}
					}
				}
			}
		}

		// Skippable cutscenes: holding either button adds unscaled time, and passing
		// HoldDurationToSkipCutscene performs the skip. Letting go resets the timer at the end of
		// Update.
		if (gameState == GameState.CutsceneSkippable && !paused)
		{
			if (skippedLastSkippableCutscene)
			{
				skippedLastSkippableCutscene = false;
			}

			// Let's skip the cutscene!
			if (skippingCutsceneElapsedTime > HoldDurationToSkipCutscene)
			{
				// Start over
				skippingCutsceneElapsedTime = 0f;

				// Leaving CutsceneSkippable stops this block from skipping again next frame.
				gameState = GameState.Cutscene;

				(int barNum, int endBarNum) targetBar = Array.Find(currentLevel.cutsceneBarsDesc, x => x.Item1 < conductor.barNumber);

				// Array.Find returns the first entry in array order whose start bar is below the
				// current bar. Example: entries (40,48) and (10,16) at bar 42 give (40,48), and
				// the conductor scrubs to bar 48. No match yields (0,0), whose end bar can't
				// exceed the current bar, so only the warning is logged.
				if (targetBar.endBarNum > conductor.barNumber)
				{
					StartCoroutine(conductor.ScrubToBarNum(targetBar.endBarNum));
				}
				else
				{
					Debug.LogWarning("Cutscene endpoint has already passed, but we're still in the cutscene??");
				}

				rankscreen.SkippableLabel.text = RDString.Get("status.skipping");

				// The three narration flags make each label be spoken once until the label
				// changes.
				if (!narratedSkippingLabel)
				{
					Narration.Say(rankscreen.SkippableLabel.text, NarrationCategory.Notification, true);

					narratedSkippingLabel = true;
					narratedSkipLabel = false;
					narratedKeepHoldingLabel = false;
				}

				skippedLastSkippableCutscene = true;

				goToNextFrame = true;
			}
			else if(p1IsPressed || p2IsPressed) // Currently holding
			{
				string getStr = "";

				if (currentLevel.dogMode)
				{
					getStr = "rhythmDogtor.status.keepHoldingInstructions";
				}
                else if (drumMode)
                {
					getStr = "status.keepHoldingInstructions.drumMode";
				}
                else if (tapsOnly)
                {
					getStr = "status.keepHoldingInstructions.tapsOnly";
				}
                else
                {
					getStr = "status.keepHoldingInstructions";
				}

				rankscreen.SkippableLabel.text = RDString.Get(getStr);

				if (!narratedKeepHoldingLabel)
				{
					Narration.Say(rankscreen.SkippableLabel.text, NarrationCategory.Notification, true);

					narratedKeepHoldingLabel = true;
				}

				// Unscaled time keeps the hold duration the same in real seconds at any game
				// speed.
				skippingCutsceneElapsedTime += Time.unscaledDeltaTime;

				goToNextFrame = true;
			}
			else
			{
				string getStr =
					currentLevel.dogMode ? ("rhythmDogtor.status.skipCutsceneInstructions") :
					drumMode ? ("status.skipCutsceneInstructions.drumMode") :
					tapsOnly ? ("status.skipCutsceneInstructions.tapsOnly") :
					("status.skipCutsceneInstructions");

				 rankscreen.SkippableLabel.text = RDString.Get(getStr);

				// Showing the plain skip label re-arms narration for the other two labels.
				if (!narratedSkipLabel)
				{
					Narration.Say(rankscreen.SkippableLabel.text, NarrationCategory.Notification);

					narratedSkipLabel = true;

					narratedKeepHoldingLabel = false;
					narratedSkippingLabel = false;
				}
			}
		}

		// Row floats
		if (receptive && !goToNextFrame && !paused && currentLevel.levelType != LevelType.Cutscene)
		{
			// In one-player mode either player's keys play the main field; in two-player mode P2
			// goes through its own call.
			bool p1PressForMainField = p1Press || p2Press && !GC.twoPlayerMode;
			bool p1ReleaseForMainField = p1Release || p2Release && !GC.twoPlayerMode;

			// While an editor input field has focus, real presses are ignored and the emulated
			// Down key stands in for the press.
			bool p1Down = RDInput.emuStates[0].GetKey(RDInput.PlayerEmuKey.Down);

			bool p1PressedMainWithEmu = (isInputFocused && p1Down || !isInputFocused && p1PressForMainField);

			UpdateGameplayInput(RDPlayer.P1, p1PressedMainWithEmu, p1ReleaseForMainField);

			if (GC.twoPlayerMode)
			{
				bool p2PressForMainField = p2Press;

				bool p2Down = RDInput.emuStates[1].GetKey(RDInput.PlayerEmuKey.Down);

				bool p2PressedMainWithEmu = (isInputFocused && p2Down || !isInputFocused && p2PressForMainField);

				UpdateGameplayInput(RDPlayer.P2, p2PressedMainWithEmu, p2Release);
			}

			// Check conditions for timed action
			if (currentLevel.data != null)
			{
				// Expired actions are collected and removed after the loop, because the list can't
				// change during foreach. A live action runs every frame its conditions hold,
				// raising timesRun each time. A condition fails the action only when a level
				// conditional matches it and its check fails; unmatched conditions don't block it.
				List<TimedAction> finishedActions = new List<TimedAction>();
				foreach (var action in timedActions)
				{
					if (Time.time > action.timeOfEnd)
					{
						// Action has finished. Queue it to remove.
						finishedActions.Add(action);
					}
					else
					{
						bool conditionalMeet = true;
						foreach (var conditional in conditionals)
						{
							foreach (var condition in action.conditionals)
							{
								if (conditional.Matches(condition))
								{
									if (!conditional.Check(action.levelEvent, condition.negated))
									{
										conditionalMeet = false;
										break;
									}
								}
							}

							if (!conditionalMeet)
								break;
						}

						if (conditionalMeet)
						{
							action.levelEvent.timesRun++;
							action.action();
						}
					}
				}
				foreach (var action in finishedActions)
				{
					timedActions.Remove(action);
				}
			}
		}

		// State-change side effects run once per change, comparing against the state seen last
		// frame. The letterbox shows for all three cutscene-related states.
		if (gameStateWatcher != gameState)
		{
			bool levelHasHealthBar = currentLevel != null && currentLevel.shouldMakeHealthBar;
			bool showCutsceneBars = gameState == GameState.Cutscene
				|| gameState == GameState.CutsceneSkippable
				|| gameState == GameState.HandmodePreCutscene;

			ShowCutsceneBars(showCutsceneBars);

			// Entering hand mode from SpacePressedPreStart doesn't show the health bar, so the
			// first start leaves its visibility alone. Manual visibility control always wins.
			if (gameState == GameState.Handmode && gameStateWatcher != GameState.Handmode
				&& gameStateWatcher != GameState.SpacePressedPreStart)
			{
				// Starting handmode
				if (levelHasHealthBar && !hpController.settingVisibilityManually)
				{
					hpController.Show(true);
				}
			}

			if (gameState != GameState.Handmode && gameStateWatcher == GameState.Handmode)
			{
				// Stopping handmode
				if (levelHasHealthBar && !hpController.settingVisibilityManually)
				{
					hpController.Show(false);
				}
			}
			gameStateWatcher = gameState;
		}

		// The sync hit timer counts down with pause-affected time, independent of timeScale.
		if (syncHitRemainingTime > 0f)
			syncHitRemainingTime -= RDTime.deltaTimeIndependentPauseAffected;



		if (!p1IsPressed && !p2IsPressed)
		{
			skippingCutsceneElapsedTime = 0f;
		}

		if (RDBase.debugSettings.Debug)
		{
			debugText.gameObject.SetActive(true);
			debugText.color = Color.white;

			framesElapsed++;

			timeReference = Time.realtimeSinceStartup;

			// Advancing the reference by exactly one second keeps the one-second windows aligned
			// to when counting started, instead of drifting with frame timing. fps holds the frame
			// count of the last full window.
			if (timeReference - lastTimeReference >= 1f)
			{
				lastTimeReference += 1f;
				fps = framesElapsed;
				framesElapsed = 0;
			}

			// Below 30 fps and below 50 fps each pick a warning colour; otherwise a third colour
			// is used.
			string fpsColor = fps < 30 ? "#ff0000" : fps < 50 ? "#ffff00" : "#00ff00";

			debugString.Clear();
			debugString.AppendFormat("\nFPS: <color={0}>{1}</color> (frame #{2})", fpsColor, fps, Time.frameCount);
			debugString.AppendFormat("\nLevel: {0}", levelIdentifier);
			debugString.AppendFormat("\nBar: {0}, {1:F2}", conductor.barNumber, conductor.currentBeat);
			debugString.AppendFormat("\nMistakes: {0}", mistakesManager.mistakes);
			debugString.AppendFormat("\nAuto: {0}", RDBase.debugSettings.Auto ? "<color=00ff00>on</color>" : "off");
			debugString.AppendLine(customDebugText);

			debugText.text = debugString.ToString();
		}
        else
        {
			debugText.gameObject.SetActive(false);
		}

		if(currentLevel != null)
			currentLevel.Update();
	}

	private void LateUpdate()
	{
		windowChoreographer?.LateUpdate();
	}

	/// <summary>
	/// Makes the real control swap match what is wanted: the saved swap in two-player mode, or no
	/// swap in one-player mode. When they already match, only SwitchPlayers runs to refresh arms
	/// and markers.
	/// </summary>
	public void EnsureSwitchPlayersState()
	{
		if (GC.twoPlayerMode && RDInput.persistenceSwapped != RDInput.actuallySwapped
		   || !GC.twoPlayerMode && RDInput.actuallySwapped)
		{
			RDInput.SwapP1AndP2Controls(false);
		}
		else
		{
			SwitchPlayers();
		}
	}

	/// <summary>
	/// Assigns arms for all five hand controllers (indices 0 to 3, plus 4 for the on-top one). With
	/// P1 on scheme 0, P1 gets the right arm and P2 the left; otherwise they are reversed. Defib
	/// mode, skin and screen markers follow the same mapping.
	/// </summary>
	public void SwitchPlayers()
	{
		p1MarkImage.color = Color.white;
		p1MarkImage.DOColor(gc.player1StripColor, 0.3f);

		p2MarkImage.color = Color.white;
		p2MarkImage.DOColor(gc.player2StripColor, 0.3f);

		for (int i = 0; i < 5; i++)
		{
			scrHandController hc = GetHandControllerFromInt(i);

			if (RDInput.p1.schemeIndex == 0)
			{
				hc.leftArm.player = RDPlayer.P2;
				hc.leftArm.SetDefibMode(p2DefibMode);

				hc.rightArm.player = RDPlayer.P1;
				hc.rightArm.SetDefibMode(p1DefibMode);

				hc.leftArm.SetSkin(Persistence.p2Skin);
				hc.rightArm.SetSkin(Persistence.p1Skin);
			}
			else
			{
				hc.leftArm.player = RDPlayer.P1;
				hc.leftArm.SetDefibMode(p1DefibMode);

				hc.rightArm.player = RDPlayer.P2;
				hc.rightArm.SetDefibMode(p2DefibMode);

				hc.leftArm.SetSkin(Persistence.p1Skin);
				hc.rightArm.SetSkin(Persistence.p2Skin);
			}
		}

		if (RDInput.p1.schemeIndex == 0)
		{
			p1Mark.anchoredPosition = rightMarkPos;
			p2Mark.anchoredPosition = leftMarkPos;
		}
		else
		{
			p1Mark.anchoredPosition = leftMarkPos;
			p2Mark.anchoredPosition = rightMarkPos;
		}
	}

	#region Level

	/// <summary>
	/// Handles one player's press and release for the main field.
	/// </summary>
	public void UpdateGameplayInput(RDPlayer player, bool keyPressed, bool keyReleased)
	{
		// In taps-only mode, a press while a hold beat is caught becomes a release, so tapping
		// again ends the hold.
		if (tapsOnly && keyPressed && playerCaughtHoldBeat[(int)player] != null)
		{
			keyPressed = false;
			keyReleased = true;
		}

		if (keyPressed)
		{
			// The caught hold is cleared before the boxes react, so only a hold caught during this
			// press remains afterwards.
			spacebarOnNothing = true;
			playerCaughtHoldBeat[(int)player] = null;

			foreach (scrPlayerbox playerBox in scrPlayerbox.ListAll())
			{
				if (rows[playerBox.rowID].GetCurrentPlayer() == player)
				{
					playerBox.SpaceBarEvent(false);
				}
			}

			// In drum mode an empty hit flashes the border instead of showing the hit strip,
			// except in SongOfTheSea.
			if (drumMode && spacebarOnNothing && levelIdentifier != "SongOfTheSea")
			{
				FlashBorderFeedback(BorderFeedbackType.DrumHit);
			}
			else
			{
				Beat beat = playerCaughtHoldBeat[(int)player];
				hitStripManager.ShowHitstrip(player, beat);
			}

			// Every press on nothing counts towards the level's button press total. The pop sound
			// is skipped in drum mode, again except in SongOfTheSea.
			if (spacebarOnNothing)
			{
				if (!drumMode || levelIdentifier == "SongOfTheSea")
				{
					switch (player)
					{
						case RDPlayer.P1:
							scrConductor.PlayFeedback(GameSoundType.Hand1PopSound, 1f, RDUtils.GetMixerGroup("PlayerOneHandPops"), 1f, RDPlayer.NoChange, false, false);
							break;
						case RDPlayer.P2:
							scrConductor.PlayFeedback(GameSoundType.Hand2PopSound, 1f, RDUtils.GetMixerGroup("PlayerTwoHandPops"), 1f, RDPlayer.NoChange, false, false);
							break;
					}
				}

				currentLevel.buttonPressCount++;
			}
		}

		// Every player box gets the release; the hit strip is released only if no box is still
		// hold-assisting.
		if (keyReleased)
		{
			bool stillAutoHolding = false;

			foreach (scrPlayerbox playerBox in scrPlayerbox.ListAll())
			{
				playerBox.SpaceBarReleased(player);
				stillAutoHolding |= playerBox.holdAssist;
			}

			if (!stillAutoHolding)
			{
				hitStripManager.Release(player);
			}
		}
	}

	/// <summary>
	/// Blocks controls, flashes white (alpha 0.8, brightness set by the flash intensity percentage
	/// times 0.01) for 0.4 s, fades to black for 1 s, then navigates. The nested timers make the
	/// destination load only after both fades.
	/// </summary>
	public void SkipLevel()
	{
		if (!levelIsSkippable)
			return;

		BlockControls();

		pauseMenuOverlay.gameObject.SetActive(true);
		pauseMenuOverlay.color = Color.white.WithAlpha(0.8f).WithBrightness(Persistence.GetFlashIntensity() * 0.01f);

		pauseMenuOverlay.DOColor(Color.white.WithAlpha(0f), 0.4f).SetEase(Ease.Linear).SetUpdate(true);

		Timer.Add(new TweenCallback(() =>
		{
			float t = 1f;

			pauseMenuOverlay.gameObject.SetActive(true);
			pauseMenuOverlay.color = Color.clear;

			pauseMenuOverlay.DOColor(Color.black, t).SetEase(Ease.OutExpo).SetUpdate(true);
			Timer.Add(new TweenCallback(() =>
			{
				// Cutscenes go to level select, except cutscene_edega, which leads into
				// HelpingHands. Other skippable levels go to their skip target.
				if (currentLevel.levelType == LevelType.Cutscene)
				{
					if (internalIdentifier == "cutscene_edega")
					{
						scnBase.GoToLevelWithEnum(Level.HelpingHands);
					}
					else
					{
						scnBase.GoToLevelSelect();
					}
				}
				else
				{
					scnBase.GoToLevelWithEnum(currentLevel.levelToSkipTo);
				}
			}), t);
		}), 0.4f);
	}

	/// <summary>
	/// Disabling this component stops Update, and so all input, until the scene changes.
	/// </summary>
	private void BlockControls()
	{
		pauseMenu.enabled = false;
		enabled = false;
	}

	/// <summary>
	/// Does nothing when the level has no next level set.
	/// </summary>
	public void GoToNextLevel()
	{
		if (currentLevel.levelToSkipTo != Level.None)
			scnBase.GoToLevelWithEnum(currentLevel.levelToSkipTo);
	}

	/// <summary>
	/// Moves the game out of the pre-start state: finds a checkpoint, sets speeds, runs the level
	/// start hooks, opens the blades or fades in, settles the hands over two frames, and scrubs to
	/// the checkpoint. Calls after the first are rejected by the startTheGameCalled guard, but the
	/// checkpoint lookup above it still runs on every call.
	/// </summary>
	public IEnumerator StartTheGame(float speed = 1f, string customMessage = "")
	{
		handControllerOnTop.moveButtonsWithArms = true;

		if (currentLevel.levelType != LevelType.Tutorial)
		{
			// A checkpoint is used only when this level was the last one played. Array.Find
			// returns the first checkpoint in array order at or before the death bar. Example:
			// checkpoints {40, 20} and death at bar 35 give 20. With no recorded death (0) no
			// checkpoint above 0 qualifies.
			if (currentLevel?.checkpointBarsDesc?.Length > 0)
			{
				if (levelIdentifier == Persistence.GetLastPlayedLevel())
				{
					// Get checkpoint bar
					var checkpointNum = Array.Find(currentLevel.checkpointBarsDesc, x => x <= lastBarDiedAt);

					if (checkpointNum > 0 && !editorMode)
					{
						barToScrubTo = checkpointNum;
						conductor.isScrubbing = true;
                        windowChoreographer?.HideWindows();
                    }
				}
			}

			// The death bar is used once, so a later start without a new death begins from the
			// top.
			lastBarDiedAt = 0;
		}

		if (startTheGameCalled)
		{
			RDBaseDllDummy.printesw("scnGame.StartTheGame() has been called already!");
			yield break;
		}

		// Only a game's first start gets past the guard above.
		windowChoreographer?.StartUsingCustomWindows();

		p1HitTimes = new List<float>();
		p2HitTimes = new List<float>();

		// Tutorials and the editor don't overwrite the speed saved for the next attempt.
		if (currentLevel.levelType != LevelType.Tutorial && !editorMode)
			levelSpeed = speed;

		RDTime.speed = speed;
		SetVisualSpeed(1f);
		gameState = GameState.Handmode;
		SpeedrunValues.currentGameState = GameState.Handmode;

		if (showLoadingScreen)
		{
			statusText.SetStatusText(customMessage, duration: 4f);
		}

		if (GC.twoPlayerMode)
		{
			switchPlayersContainer.SetActive(false);
		}

		RDUtils.StopShake(gm.hudCamera);
		MobileStatusText.SetActive(false);

		currentLevel.OnLevelStartedBase();
		conductor.OnPreBar();

		if (showLoadingScreen)
		{
			RDBase.Vfx.FadeIn(0f);
			scrConductor.PlayImmediatelyIgnoringTimeScale("sndSwitch", 1f, RDUtils.GetMixerGroup("LevelInterface"), 1f, 0f);

			OpenBlades();

			// The blades container is hidden once the open rotation has finished. CloseBlades
			// kills this tween if it closes them first.
			disappearBlades = DOVirtual.DelayedCall(gc.bladeRotationDuration, () =>
			{
				bladesContainer.gameObject.SetActive(false);
			});
		}
		else
		{
			RDBase.Vfx.FadeIn(.5f);

			bladesContainer.gameObject.SetActive(false);

			// Without the loading screen, the on-top hand is updated now unless the level hides it
			// or has no hands.
			if (currentLevel.noHands == false && currentLevel.hideHandsAfterStart == false && currentLevel.hideHandsOnStart == false)
			{
				handControllerOnTop.OnTopHandForceUpdate();
			}
		}

		rankscreen.HideExtraCredits();

		if (isMobile)
		{
			MobilePauseButton.SetActive(true);
		}

		Narration.SetInstructions("", new NarrationActionName[] { NarrationActionName.ToPause });

		// The frame waits let the hand show calls made above and below take effect before hand
		// mode is set again.
		yield return null;

		if (currentLevel.noHands == true)
		{
			handControllerOnTop.Show(false, false, true, false, false);
		}
		else if (currentLevel.hideHandsAfterStart == true || currentLevel.hideHandsOnStart == true)
		{
			handControllerOnTop.Show(false, false, false, true, false);
			handControllerOnTop.UnsetLastArmActions();
		}

		yield return null;

		// The setter runs with hand toggling suppressed, so the hand visibility chosen above isn't
		// overridden.
		dontLetGameStateToggleHands = true;
		gameState = GameState.Handmode;
		dontLetGameStateToggleHands = false;

		if (currentLevel.data != null)
		{
			handControllerOnTop.shouldShow = true;
		}

		// Scrubbing happens only when a checkpoint later than the current bar was chosen.
		if (conductor != null && conductor.barNumber < barToScrubTo)
			yield return conductor.ScrubToBarNum(barToScrubTo);

		// Outside the editor the coroutine waits one second before clearing the status text and
		// the immediate-start flag.
		if (!editorMode)
			yield return new WaitForSeconds(1f);

		if (showLoadingScreen)
		{
			LEDSign.status = "";
		}

		forceNextTimeStartImmediately = false;
	}

	/// <summary>
	/// Once-only narration guards: the ready prompt, and the three cutscene skip labels, which
	/// reset one another.
	/// </summary>
	private bool doOnce;
	private bool narratedLevelReady;
	private bool narratedSkipLabel;
	private bool narratedKeepHoldingLabel;
	private bool narratedSkippingLabel;

	/// <summary>
	/// A non-zero delay schedules the change on that beat through scrExecuteOnCertainBeat; zero
	/// applies it now through the setter.
	/// </summary>
	public void SetGameState(GameState gameState, float delayInCrotchets = 0f)
	{
		if (delayInCrotchets != 0f)
		{
			scrExecuteOnCertainBeat.Add(() =>
			{
				this.gameState = gameState;
			},
			delayInCrotchets);
		}
		else
		{
			this.gameState = gameState;
		}
	}

	private Tween disappearBlades;
	private bool dontLetGameStateToggleHands;

	public void ShowCutsceneBars(bool show)
	{
		if (!currentLevel.noCutsceneLetterbox)
		{
			RDBase.Vfx.ShowLetterbox(show);
		}
	}

	/// <summary>
	/// Runs before each bar: level preactions (skipped for beat-loop-only play or after failing),
	/// then every beat loop's cycle.
	/// </summary>
	public override void OnPreBar()
	{
		if (conductor.playStyle != PlayStyle.BeatLoopOnly && !failedLevel)
		{
			currentLevel.basePreactions();
			currentLevel.preactions();
		}

		foreach (scrBeatLoop loop in beatLoops)
		{
			loop.Cycle();
		}

		// Challenge mode's fake pause is marked with echo clicks on crotchets 6 and 7 of every
		// bar.
		if (currentLevel.pauseOn7thBeat)
		{
			conductor.PlayBeatInCrotchets("sndClickEcho", 6f, 1f, cuesoundsGroup);
			conductor.PlayBeatInCrotchets("sndClickEcho", 7f, 1f, cuesoundsGroup);
		}
	}

	/// <summary>
	/// Runs at each new bar. A pending pre-cutscene hand mode becomes Cutscene, the level's bar
	/// actions run, entities get their bar callback, and the row shine resets.
	/// </summary>
	public override void OnNewBar()
	{
		if (gameState == GameState.HandmodePreCutscene)
		{
			gameState = GameState.Cutscene;
			SpeedrunValues.currentGameState = GameState.Cutscene;
		}

		if (conductor.playStyle != PlayStyle.BeatLoopOnly && !failedLevel)
		{
			currentLevel.baseActions();
			currentLevel.actions();

			// On bar 1 of a tutorial for a real level (not Montage) already passed with a normal
			// rank, a skip-tutorial hint shows for four seconds. The tutorial's identifier has to
			// parse as a Level.
			if (currentLevel.levelType == LevelType.Tutorial && conductor.barNumber == 1)
			{
				Level levelFromInternalIdentifier = (Level)Enum.Parse(typeof(Level), internalIdentifier);

				if (levelFromInternalIdentifier != Level.Montage)
				{
					// It's a real level, and the player has passed it.
					if (Persistence.GetLevelRank(levelFromInternalIdentifier).isNormalRank)
					{
						statusText.Show("status.skipTutorial", true);
						DOVirtual.DelayedCall(4f, () =>
						{
							statusText.Hide();
						});
					}
				}
			}
		}

		foreach (Entity entity in gm.entityPool)
		{
			if (entity != null)
			{
				entity.OnNewBar();
			}
		}

		foreach (Row row in rows)
		{
			if (row.ent != null)
			{
				row.ent.classicRowController.shine = 0f;
			}
		}

		// Fake pause and resume are scheduled at beats 6 and 7, the same crotchets OnPreBar marks
		// with clicks.
		if (currentLevel.pauseOn7thBeat)
		{
			scrExecuteOnCertainBeat.Add(currentLevel.ChallengeModeFakePause, 6f);
			scrExecuteOnCertainBeat.Add(currentLevel.ChallengeModeFakeResume, 7f);
		}
	}

	/// <summary>
	/// Adds a classic seven-beat row cue and records it in beats. A tick of 999 means the row's own
	/// tick.
	/// </summary>
	public BeatClassic AddBeat(
		int rowID,
		float startBeat = 0f,
		float tick = 999f,
		SwingBeatType beattype = SwingBeatType.Normal,
		float customswing = 0f,
		float holdTime = 0f,
		int length = 7,
		SoundData customBeatsound = null
	)
	{
		// While scrubbing, a cue is skipped if its last beat falls within the first bar or the
		// scrub target is more than three bars ahead. Example: tick 1, length 7 and start 0 put
		// the last beat at 6, compared with barLength as a time.
		if (conductor.isScrubbing)
		{
			if (conductor.BeatToTime(tick * (length - 1) + startBeat) < conductor.barLength
				|| (conductor.scrubDestination > conductor.barNumber + 3))
			{
				return null;
			}
		}

		if (tick == 999f)
		{
			tick = rows[rowID].tick;
		}

		BeatClassic b = new BeatClassic(rowID).Add7BeatsClassic(
			startBeat,
			tick,
			beattype,
			customswing,
			0f,
			syncoBeat: rows[rowID].syncoBeat,
			syncoSwing: rows[rowID].syncoSwing,
			length: length,
			customBeatsound: customBeatsound
		);

		beats.Add(b);

		return b;
	}

	/// <summary>
	/// Free-timed cue built from explicit times. It isn't created while scrubbing.
	/// </summary>
	public BeatClassic AddBeatFree(int rowID,
		float[] arrTimes,
		bool playerDrives7thBeat = false,
		bool _isLenientMargins = false,
		float offset = 0f
	)
	{
		if (conductor.isScrubbing)
		{
			return null;
		}

		// The offset is added to the caller's array itself, so the same array must not be passed
		// again expecting the original times.
		if (offset != 0f)
			for (int i = 0; i < arrTimes.Length; i++)
				arrTimes[i] += offset;

		BeatClassic b = new BeatClassic(rowID).Add7BeatsFreetime(arrTimes, playerDrives7thBeat, _isLenientMargins);

		beats.Add(b);

		return b;
	}

	public BeatClassic AddBeatFreeFlex(int rowID,
		int[] arrBeatboxes,
		float[] arrTimesFSAB,
		float[] arrReleaseTimesFSAB = null
	)
	{
		// While scrubbing, the last given time decides whether the cue is skipped, using the same
		// three-bar rule as AddBeat.
		if (conductor.isScrubbing)
		{
			if (arrTimesFSAB.Last() < conductor.barLength || (conductor.scrubDestination > conductor.barNumber + 3))
			{
				return null;
			}
		}

		BeatClassic b = new BeatClassic(rowID)
							.Add7BeatsFreetimeFlexible(arrBeatboxes, arrTimesFSAB, arrReleaseTimesFSAB);

		beats.Add(b);

		return b;
	}

	/// <summary>
	/// Oneshot cue. Never created while scrubbing, and 999 again means the row's tick.
	/// </summary>
	public BeatOneshot AddBeatOneshot(int rowID, float startBeat, float tick = 999f, OneshotPulseType pulseType = OneshotPulseType.Wave,
		string customHitSound = "", float delay = 0f, float delayBeatOffset = 0f, float visualFreezeBeatOverride = 0f,
		int subdivCount = 1, int subdivIndex = 0, bool isBurnshot = false, float holdDuration = 0, float holdCueOffset = 0f)
	{
		if (conductor.isScrubbing)
		{
			return null;
		}

		if (tick == 999f)
		{
			tick = rows[rowID].tick;
		}

		var beat = new BeatOneshot(rowID).AddBeatOneShot(startBeat, tick, pulseType, customHitSound, 
			delay, delayBeatOffset, visualFreezeBeatOverride, subdivCount, subdivIndex, isBurnshot, holdDuration, holdCueOffset);
		beats.Add(beat);

		return beat;
	}

	/// <summary>
	/// Classic cue with a hold. The same scrubbing rule and tick default as AddBeat apply.
	/// </summary>
	public BeatClassic AddBeatHold(
		int rowID,
		float startBeat,
		float tick = 999f,
		float holdTimeInCrotchets = 1f,
		int length = 7,
		SoundData customBeatsound = null
	)
	{
		if (conductor.isScrubbing)
		{
			if (conductor.BeatToTime(tick * (length - 1) + startBeat) < conductor.barLength || (conductor.scrubDestination > conductor.barNumber + 3))
			{
				return null;
			}
		}

		if (tick == 999f)
		{
			tick = rows[rowID].tick;
		}

		BeatClassic b = new BeatClassic(rowID).Add7BeatsClassic(startBeat, tick, SwingBeatType.Normal, 0f, holdTimeInCrotchets,
			-1, 0f, length, customBeatsound);

		beats.Add(b);

		return b;
	}

	/// <summary>
	/// If a loop with the same id, row, start beat and tick already exists, its alarm is re-enabled
	/// and nothing new is made. Otherwise other loops can be switched off first, and a new loop is
	/// set up with this id.
	/// </summary>
	public void OnBeatClassic(int i, int _rowID, float _startbeat = 0f, float _tick = 999f, int _cyclefreq = 1,
		SwingBeatType beattype = SwingBeatType.Normal, bool offOtherBeats = false, float customswing = 0f)
	{
		foreach (scrBeatLoop loop in beatLoops)
		{
			if (loop.i == i && loop.rowID == _rowID && loop.startbeat == _startbeat && loop.tick == _tick)
			{
				OnBeat(i);
				return;
			}
		}

		if (offOtherBeats)
		{
			OffAllBeatLoops();
		}
		beatAlarm[i] = true;

		new scrBeatLoop().SetupClassic(i, _rowID, _startbeat, _tick, _cyclefreq, beattype, customswing);
	}

	/// <summary>
	/// Hold version of OnBeatClassic, without the duplicate-loop check.
	/// </summary>
	public void OnBeatHold(int _i, int _rowID, float _startbeat, float _tick = 999f, float holdTimeInCrotchets = 1f,
		int _cyclefreq = 1, bool offOtherBeats = false)
	{
		if (offOtherBeats)
		{
			OffAllBeatLoops();
		}
		beatAlarm[_i] = true;

		new scrBeatLoop().SetupHold(_i, _rowID, _startbeat, _tick, _cyclefreq, holdTimeInCrotchets);
	}

	public void OnBeatOneshotBar(int _i, int _rowID, float _startbeat, float _tick = 999f, int _cyclefreq = 1, bool offotherbeats = false)
	{
		if (offotherbeats)
		{
			OffAllBeatLoops();
		}
		this.beatAlarm[_i] = true;

		new scrBeatLoop().SetupOneshot(_i, _rowID, _startbeat, _tick, _cyclefreq);
	}

	/// <summary>
	/// Re-enables an existing loop id; the id must be below 200.
	/// </summary>
	public void OnBeat(int id)
	{
		beatAlarm[id] = true;
	}

	/// <summary>
	/// Replaces whatever loop was in slot i with a fresh constant-interval oneshot loop.
	/// </summary>
	public scrBeatLoopOneshot OnBeatOneshotConstInterval(int i, int rowID, float startBeat, float tick, float customBoomInterval = 0)
	{
		beatLoopsOneshot[i] = new scrBeatLoopOneshot();
		beatLoopsOneshot[i].Setup(i, rowID, startBeat, tick, customBoomInterval);

		return beatLoopsOneshot[i];
	}

	public void SetOneshotSpillover(int i, bool spillover = true)
	{
		beatLoopsOneshot[i].spilloverDelay = spillover;
	}

	public void ChangeLoopOneshot(int i, float startBeat, float tick, float customBeatInterval = 0, bool kill = false)
	{
		beatLoopsOneshot[i].AddLoopChange(startBeat, tick, customBeatInterval, kill);
	}

	/// <summary>
	/// The warning's get beat is two ticks (or the custom interval) before startBeat, so go lands
	/// on startBeat. Example: start 8, tick 1 gives get 6, set 7, go 8.
	/// </summary>
	public void ChangeLoopOneshotAndBeep(int i, float startBeat, float tick, float customBoomInterval = 0, bool kill = false, bool sayReady = false, bool sayGo = true)
	{
		float val2 = (customBoomInterval == 0) ? startBeat - tick * 2.0f : startBeat - customBoomInterval;

		OneshotWarn(val2, tick, customBoomInterval, sayReady, sayGo);

		beatLoopsOneshot[i].AddLoopChange(startBeat, tick, customBoomInterval, kill);
	}

	/// <summary>
	/// A kill is a loop change with zero tick at that beat.
	/// </summary>
	public void KillOneshot(int i, float startBeat)
	{
		ChangeLoopOneshot(i, startBeat, 0, 0, true);
	}

	/// <summary>
	/// With a ready call, the warning starts two ticks after startBeat and the loop starts four
	/// ticks after it. Example: start 2, tick 0.5 gives get 3 and loop start 4, the go beat.
	/// Without a ready call, the get beat is startBeat and the loop starts two ticks later.
	/// </summary>
	public void ChangeLoopOneshotSimple(int i, float startBeat, float tick, bool sayReady, bool sayGo, float _customBoomInterval = 0)
	{
		OneshotWarnSimple(startBeat, sayReady, sayGo, tick, _customBoomInterval);

		float _newStartBeat;
		if (sayReady)
		{
			if (_customBoomInterval == 0)
			{
				_newStartBeat = startBeat + tick * 4f;
			}
			else
			{
				_newStartBeat = startBeat + _customBoomInterval * 2f;
			}
		}
		else
		{
			if (_customBoomInterval == 0)
			{
				_newStartBeat = startBeat + tick * 2f;
			}
			else
			{
				_newStartBeat = startBeat + _customBoomInterval;
			}
		}

		beatLoopsOneshot[i].AddLoopChange(_newStartBeat, tick, _customBoomInterval);
	}

	/// <summary>
	/// Moves the given ready beat forward by one interval to form the get beat, so the ready call
	/// lands exactly on sayReadyBeat.
	/// </summary>
	public void OneshotSayReady(float sayReadyBeat, float tick, float customBoomInterval = 0, bool sayGo = true)
	{
		float val1 = (customBoomInterval == 0) ? tick * 2.0f : customBoomInterval;

		OneshotWarn(sayReadyBeat + val1, tick, customBoomInterval, true, sayGo);
	}

	public void OneshotSayGetSet(float _sayGetBeat, float _tick, float customBoomInterval = 0, bool sayGo = true)
	{
		OneshotWarn(_sayGetBeat, _tick, customBoomInterval, false, sayGo);
	}

	/// <summary>
	/// With a ready call, the get beat is two ticks after startBeat, leaving room for the ready
	/// call before it.
	/// </summary>
	public void OneshotWarnSimple(float startBeat, bool startOnReady, bool sayGo, float _tick, float customBoomInterval = 0)
	{
		float _sayGetBeat = startOnReady ? startBeat + _tick * 2f : startBeat;

		OneshotWarn(_sayGetBeat, _tick, customBoomInterval, startOnReady, sayGo);
	}

	/// <summary>
	/// Schedules the spoken and clicked ready, get, set, go cues. Ready is one interval before get,
	/// set one tick after get, and go one interval after get, where the interval is two ticks
	/// unless a custom one is given. Example: get 3, tick 1 gives ready 1, set 4, go 5.
	/// </summary>
	public void OneshotWarn(float _sayGetBeat, float _tick, float customBoomInterval = 0, bool sayReady = false, bool sayGo = true)
	{
		float val1 = (customBoomInterval == 0) ? _tick * 2.0f : customBoomInterval;
		float readyBeat = _sayGetBeat - val1;
		float getBeat = _sayGetBeat;
		float setBeat = _sayGetBeat + _tick;
		float goBeat = _sayGetBeat + val1;

		// In challenge mode every cue at or after beat 6 moves one beat later, past the fake pause
		// between beats 6 and 7. Example: go at 6 becomes 7.
		if (currentLevel.pauseOn7thBeat)
		{
			readyBeat = (readyBeat >= 6f) ? readyBeat + 1f : readyBeat;
			getBeat = (getBeat >= 6f) ? getBeat + 1f : getBeat;
			setBeat = (setBeat >= 6f) ? setBeat + 1f : setBeat;
			goBeat = (goBeat >= 6f) ? goBeat + 1f : goBeat;
		}

		// Beats become seconds through the crotchet length. Example: beat 4 at 0.5 s per crotchet
		// plays at 2 s.
		float readyTime = readyBeat * conductor.crotchet;
		float getTime = getBeat * conductor.crotchet;
		float setTime = setBeat * conductor.crotchet;
		float goTime = goBeat * conductor.crotchet;

		if (currentLevel.shouldJyiSayOneshot)
		{
			conductor.PlayBeat("sndJyi - RDGS_Get", getTime, minPitch: 1f, mixerGroup: oneshotVoiceGroup);
			conductor.PlayBeat("sndJyi - RDGS_Set", setTime, minPitch: 1f, mixerGroup: oneshotVoiceGroup);
		}

		conductor.PlayBeat("sndClickMid", getTime, minPitch: 1f, mixerGroup: oneshotClicksGroup);
		conductor.PlayBeat("sndClickMid", setTime, minPitch: 1f, mixerGroup: oneshotClicksGroup);

		if (sayGo)
		{
			if (currentLevel.shouldJyiSayOneshot)
			{
				conductor.PlayBeat("sndJyi - RDGS_Go", goTime, minPitch: 1f, mixerGroup: oneshotVoiceGroup);
			}

			conductor.PlayBeat("sndClickHi", goTime, minPitch: 1f, mixerGroup: oneshotClicksGroup);
		}

		if (sayReady)
		{
			if (currentLevel.shouldJyiSayOneshot)
			{
				conductor.PlayBeat("sndJyi - RDGS_Ready", readyTime, minPitch: 1f, mixerGroup: oneshotVoiceGroup);
			}

			conductor.PlayBeat("sndClickLow", readyTime, minPitch: 1f, mixerGroup: oneshotClicksGroup);
		}

		// The beep period is measured after the challenge shift. Example: get 5 and set 6 shifted
		// to 7 give a period of 2.
		var beepPeriod = setBeat - getBeat;

		scrExecuteOnCertainBeat.Add(() => currentLevel.BeepGet(beepPeriod), getBeat);
		scrExecuteOnCertainBeat.Add(() => currentLevel.BeepSet(beepPeriod), setBeat);
		scrExecuteOnCertainBeat.Add(() => currentLevel.BeepGo(beepPeriod), goBeat);
	}

	/// <summary>
	/// Schedules the warning so that go falls on the start beat, then creates the loop in slot _i.
	/// </summary>
	public scrBeatLoopOneshot OnBeatOneshotAndBeep(int _i, int _rowID, float _startbeat, float _tick, float _customBoomInterval = 0, bool sayReady = false, bool sayGo = true)
	{
		if (_customBoomInterval == 0)
		{
			OneshotWarn(_startbeat - _tick * 2f, _tick, _customBoomInterval, sayReady, sayGo);
		}
		else
		{
			OneshotWarn(_startbeat - _customBoomInterval, _tick, _customBoomInterval, sayReady, sayGo);
		}

		return OnBeatOneshotConstInterval(_i, _rowID, _startbeat, _tick, _customBoomInterval);
	}

	public void OffBeat(int i)
	{
		beatAlarm[i] = false;
	}

	/// <summary>
	/// Clears all 200 loop alarms; the loops themselves stay in beatLoops.
	/// </summary>
	public void OffAllBeatLoops()
	{
		for (int i = 0; i < 200; i++)
		{
			beatAlarm[i] = false;
		}
	}


	/// <summary>
	/// Flattens every row's beatboxes and waves, destroys every beat, and stops scheduled audio.
	/// With _bar at -1 every beat sound is affected; otherwise sounds from the previous bar are
	/// spared. With killHalfwayPlayingSounds false, sounds that are already audible keep playing
	/// and only those still waiting are stopped.
	/// </summary>
	public void StopBeats(bool killHalfwayPlayingSounds = true, int _bar = -1)
	{
		foreach (Row row in rows)
		{
			if (row.ent != null)
			{
				foreach (scrBeatbox beatbox in row.ent.classicRowController.beatboxes)
				{
					beatbox.Flatten();
				}

				row.ent.oneshotRowController.FlattenWaves();
				row.ent.subdivisionSpotlightController.Kill();
			}
		}

		// Iterating from the end keeps the loop valid if DestroyBeat removes the beat from the
		// list.
		for (int i = beats.Count - 1; i >= 0; i--)
		{
			beats[i].DestroyBeat(true, killHalfwayPlayingSounds, true, _bar);
		}

		if (_bar == -1)
		{
			foreach (AudioSource source in conductor.audiosourcesFromPlayBeat)
			{
				if (source != null)
				{
					if (killHalfwayPlayingSounds || !RDUtils.IsActuallyPlayingNotJustScheduled(source))
					{
						source.Stop();
					}
				}
			}
		}
		else
		{
			var playbeatExceptPrevbar = conductor.audiosourcesFromPlayBeat.Except(conductor.audiosourcesFromPlayBeatPrevBar).ToList();
			foreach (AudioSource source in playbeatExceptPrevbar)
			{
				if (source != null)
				{
					if (killHalfwayPlayingSounds || !RDUtils.IsActuallyPlayingNotJustScheduled(source))
					{
						source.Stop();
					}
				}
			}
		}
	}

	/// <summary>
	/// Row-scoped StopBeats. Only classic and hold rows have beatboxes to flatten, and audio
	/// sources aren't touched.
	/// </summary>
	public void StopBeatsFromRow(int rowID, bool killHalfwayPlayingSounds = true)
	{
		Row _row = rows[rowID];

		if (_row.rowType == RowType.Classic || _row.rowType == RowType.Hold)
		{
			foreach (scrBeatbox beatbox in _row.ent.classicRowController.beatboxes)
			{
				beatbox.Flatten();
			}
		}

		for (int i = beats.Count - 1; i >= 0; i--)
		{
			var beat = beats[i];
			if (beat.rowID == rowID)
			{
				beat.DestroyBeat(true, killHalfwayPlayingSounds, true);
			}
		}
	}


	public void RefreshBeatSkipAesthetics()
	{
		foreach (var row in rows)
		{
			row.RefreshBeatSkipAesthetic();
		}
	}

	public void RefreshSyncopationAesthetics()
	{
		foreach (var row in rows)
		{
			row.RefreshSyncopationAesthetic();
		}
	}

	/// <summary>
	/// Sets up row rowID's player slots, room, type and tick. Its entity is created in the room's
	/// row container at x 35 unless one is passed in.
	/// </summary>
	public Row MakeRow(RowType rowType, int rowID, float tick, Character character = Character.Samurai,
		RDPlayer singleplayer = RDPlayer.P1, RDPlayer multiplayer = RDPlayer.P1,
		int shadowOrHostRow = -1, bool isShadow = false,
		int room = 0, bool animate = true, RowEntity rowEntity = null,
		string customCharacter = null, bool present = true)
	{
		Row r = rows[rowID];

		r.isShadow = isShadow;

		r.shadowOrHostID = shadowOrHostRow;
		r.singleplayer = singleplayer;
		r.singleplayerToChangeInto = singleplayer;
		r.multiplayer = multiplayer;
		r.multiplayerToChangeInto = multiplayer;
		r.room = room;

		if (rowEntity == null)
		{
			// Set entity only if not passed in
			GameObject rowEntityObject = Instantiate(RowEntity) as GameObject;
			r.ent = rowEntityObject.GetComponent<RowEntity>();

			rowEntityObject.transform.SetParent(rooms[room].rowContainer, false);
			rowEntityObject.transform.localPosition = Vector3.right * 35;

			r.ent.Setup(rowID, character, animate, false, customCharacter, present);
		}
		else
		{
			r.ent = rowEntity;
		}

		r.rowType = rowType;

		r.tick = tick;

		r.ent.character.charName = character.ToString();

		r.mistakeWeight = 1f;

		// In two-player mode with paired shadow rows, the shadow row is built at once with P2 and
		// no host. That stops the recursion after one level.
		if (GC.twoPlayerMode && shadowOrHostRow != -1 && shadowRowStyle == ShadowRowStyle.PairsOfRows)
		{
			MakeRow(rowType, shadowOrHostRow, tick, character, singleplayer, RDPlayer.P2, -1, true, room, animate, null, customCharacter, present);
		}

		return r;
	}

	/// <summary>
	/// Removal happens at the given beat through scrExecuteOnCertainBeat. The entity is hidden, not
	/// destroyed.
	/// </summary>
	public void DeleteRow(int rowID, float beat = 0f, bool deleteShadowRow = true, bool repositionRows = false)
	{
		scrExecuteOnCertainBeat.Add(() =>
		{
			DeleteRowInternal(rowID, deleteShadowRow, repositionRows);
		}, beat);
	}

	private void DeleteRowInternal(int rowID, bool deleteShadowRow, bool repositionRows)
	{
		Row row = rows[rowID];

		row.ent.Hide(false, true);

		if (deleteShadowRow)
		{
			int shadowID = row.shadowOrHostID;

			// Only a shadow id above 0 counts, so row 0 can't be hidden as a shadow.
			if (shadowID > 0 && GC.twoPlayerMode)
			{
				printe("shadowID: " + shadowID);
				if (rows[shadowID].ent != null)
					rows[shadowID].ent.Hide(false, true);
			}
		}

		if (repositionRows)
			RepositionRowsAndStrips();
	}

	/// <summary>
	/// Every room lays out its own rows.
	/// </summary>
	public void RepositionRowsAndStrips(bool instant = false)
	{
		if (repositionRows == false)
			return;

		foreach (var room in rooms)
		{
			room.RepositionRowsAndStrips(instant);
		}
	}

	/// <summary>
	/// Indices 0 to 3 map to the four numbered controllers; any other value gives the on-top one.
	/// </summary>
	public scrHandController GetHandControllerFromInt(int handNum)
	{
		switch (handNum)
		{
			case 0: return handController0;
			case 1: return handController1;
			case 2: return handController2;
			case 3: return handController3;
			default: return handControllerOnTop;
		}
	}

	/// <summary>
	/// P1 uses the right hand in one-player mode or on scheme 0, and P2 uses it when P1 isn't on
	/// scheme 0. The short variants are picked by isShort.
	/// </summary>
	private HandUpdateType GetHandUpdateTypeForPlayer(bool player1, bool isShort = false)
	{
		bool rightHandP1;
		if (player1)
			rightHandP1 = (!GC.twoPlayerMode || RDInput.p1.schemeIndex == 0);
		else
			rightHandP1 = (RDInput.p1.schemeIndex != 0);

		if (rightHandP1)
			return isShort ? HandUpdateType.RightHandShort : HandUpdateType.RightHand;
		else
			return isShort ? HandUpdateType.LeftHandShort : HandUpdateType.LeftHand;
	}
	public HandUpdateType GetP1HandUpdateType(bool isShort = false)
	{
		return GetHandUpdateTypeForPlayer(true, isShort);
	}

	public HandUpdateType GetP2HandUpdateType(bool isShort = false)
	{
		return GetHandUpdateTypeForPlayer(false, isShort);
	}

	/// <summary>
	/// Only the slot for the current mode changes: singleplayer true acts only in one-player mode,
	/// false only in two-player mode. Targets are recorded now, and the full change runs after
	/// delayInCrotchets through scrExecuteOnCertainBeat.
	/// </summary>
	public void ChangeRowPlayers(bool singleplayer, RDPlayer[] arrRowPlayers, float delayInCrotchets, int indexOffset = 1,
		bool adjustFlashingToBeat = false, bool warningFlash = true, Character[] arrCpuMarkers = null)
	{
		if (singleplayer == GC.twoPlayerMode)
			return;

		ImplementRowPropPlayerOnBarStartChange(singleplayer, arrRowPlayers, indexOffset, arrCpuMarkers);

		scrExecuteOnCertainBeat.Add(() => ChangeRowPlayers(singleplayer, arrRowPlayers, warningFlash, indexOffset,
										adjustFlashingToBeat, delayInCrotchets, false, arrCpuMarkers), delayInCrotchets);
	}

	/// <summary>
	/// Records the targets and runs the change now, with the one-crotchet flash delay used for
	/// tag-triggered changes.
	/// </summary>
	public void ChangeRowPlayersImmediately(bool singleplayer, RDPlayer[] arrRowPlayers, float delayInCrotchets,
		int indexOffset = 1, bool adjustFlashingToBeat = false, bool warningFlash = true, Character[] arrCpuMarkers = null)
	{
		if (singleplayer == GC.twoPlayerMode)
			return;

		ImplementRowPropPlayerOnBarStartChange(singleplayer, arrRowPlayers, indexOffset, arrCpuMarkers);

		ChangeRowPlayers(singleplayer, arrRowPlayers, warningFlash, indexOffset, adjustFlashingToBeat, delayInCrotchets, true, arrCpuMarkers);
	}

	/// <summary>
	/// Flashes every row whose player or CPU marker will change, records the targets, and applies
	/// the change after a delay. The delay is the beat duration when adjusting to the beat, the
	/// calibration latency otherwise, or one crotchet for tag calls, then divided by game speed.
	/// Example: a 0.5 s crotchet at speed 2 waits 0.25 s. While scrubbing the change applies at
	/// once.
	/// </summary>
	public void ChangeRowPlayers(bool singleplayer, RDPlayer[] arrRowPlayers, bool warningFlash = true, int indexOffset = 1,
		bool adjustFlashingToBeat = false, float startingBeat = 0f, bool calledFromTag = false, Character[] arrCpuMarkers = null)
	{
		if (singleplayer == GC.twoPlayerMode)
			return;

		// A missing marker array means no CPU character changes.
		if (arrCpuMarkers == null)
		{
			arrCpuMarkers = new Character[arrRowPlayers.Length];

			for (int j = 0; j < arrCpuMarkers.Length; j++)
				arrCpuMarkers[j] = Character.None;
		}

		for (int i = 0; i < arrRowPlayers.Length; i++)
		{
			RDPlayer rowPlayer = arrRowPlayers[i];
			Character cpuMarker = arrCpuMarkers[i];

			Row row = rows[i + indexOffset];

			// Array index i maps to row i plus indexOffset, so with the default offset of 1 the
			// first entry targets row 1. NoChange entries never flash.
			bool playerIsDifferent = rowPlayer != RDPlayer.NoChange && row.GetCurrentPlayer() != rowPlayer;
			bool cpuMarkerIsDifferent = rowPlayer == RDPlayer.CPU && cpuMarker != Character.None && row.cpuCharacter != cpuMarker;

			bool[] propertyChanges = { playerIsDifferent, cpuMarkerIsDifferent };
			bool somePropertyChanges = propertyChanges.Any(x => x == true);

			if (somePropertyChanges)
			{
				if (warningFlash)
				{
					rows[i + indexOffset].isFlashing = true;
				}
			}
		}

		ImplementRowPropPlayerOnBarStartChange(singleplayer, arrRowPlayers, indexOffset, arrCpuMarkers);

		float delayTime = 0f;

		if (adjustFlashingToBeat)
		{
			delayTime = conductor.DurationBeatsToTime(startingBeat);
		}
		else
		{
			delayTime = RDCalibration.latency;
		}

		if (calledFromTag)
		{
			delayTime = conductor.crotchet;
		}

		delayTime /= RDTime.speed;

		if (conductor.isScrubbing)
		{
			PostChangeRowPlayers(singleplayer, arrRowPlayers, arrCpuMarkers, indexOffset);
		}
		else
		{
			Timer.Add(new TweenCallback(() => PostChangeRowPlayers(singleplayer, arrRowPlayers, arrCpuMarkers, indexOffset)), delayTime);
		}
	}

	/// <summary>
	/// Applies the players and clears flashing and CPU tint on every row, not only the ones
	/// changed, then repositions rows and refreshes their sprites.
	/// </summary>
	public void PostChangeRowPlayers(bool singleplayer, RDPlayer[] arrRowPlayers, Character[] arrCpuMarkers, int indexOffset = 1)
	{
		ImplementRowPropPlayerChange(singleplayer, arrRowPlayers, arrCpuMarkers, indexOffset);

		foreach (var row in rows)
		{
			row.isFlashing = false;

			if (row.ent != null)
			{
				row.ent.TintIfCPU(false);
			}
		}

		OnChangedPlayerMode();
	}

	public void OnChangedPlayerMode()
	{
		RepositionRowsAndStrips();

		foreach (Row row in rows)
		{
			if (row.ent != null)
			{
				row.ent.UpdatePlayerSprites();
			}
		}
	}

	/// <summary>
	/// Stores the pending players and CPU characters. NoChange leaves a slot as it is.
	/// </summary>
	private void ImplementRowPropPlayerOnBarStartChange(bool singleplayer, RDPlayer[] arrRows, int indexOffset, Character[] arrCpuMarkers = null)
	{
		if (arrCpuMarkers == null)
		{
			arrCpuMarkers = new Character[arrRows.Length];

			for (int j = 0; j < arrCpuMarkers.Length; j++)
				arrCpuMarkers[j] = Character.None;
		}

		for (int i = 0; i < arrRows.Length; i++)
		{
			if (arrRows[i] != RDPlayer.NoChange)
			{
				if (singleplayer)
				{
					rows[i + indexOffset].singleplayerToChangeInto = arrRows[i];
				}
				else
				{
					rows[i + indexOffset].multiplayerToChangeInto = arrRows[i];
				}
			}

			if (arrRows[i] == RDPlayer.CPU)
			{
				rows[i + indexOffset].cpuCharacterToChangeInto = arrCpuMarkers[i];
			}
		}
	}

	/// <summary>
	/// Commits the players to the slot for the current mode. A CPU character changes only when a
	/// marker other than None was given.
	/// </summary>
	private void ImplementRowPropPlayerChange(bool singleplayer, RDPlayer[] arrRowPlayers, Character[] arrCpuMarkers, int indexOffset = 1)
	{
		for (int i = 0; i < arrRowPlayers.Length; i++)
		{
			if (arrRowPlayers[i] != RDPlayer.NoChange)
			{
				Row row = rows[i + indexOffset];

				if (singleplayer)
				{
					row.singleplayer = arrRowPlayers[i];
				}
				else
				{
					row.multiplayer = arrRowPlayers[i];
				}
			}

			if (arrRowPlayers[i] == RDPlayer.CPU && arrCpuMarkers[i] != Character.None)
			{
				rows[i + indexOffset].cpuCharacter = arrCpuMarkers[i];
			}
		}
	}

	public void RefreshRowPlayersScrub()
	{
		foreach (var row in rows)
		{
			row.RefreshRowPlayersScrub();
		}
	}

	/// <summary>
	/// Classic rows set the single-click sounds; any other row type sets the hold-start sounds. The
	/// CPU sound is set only when one is given.
	/// </summary>
	public void SetPlayerHitSounds(RowType rowType, string p1Sound, string p2Sound, string cpuSound = null,
				float p1Volume = 1f, float p2Volume = 1f, float cpuVolume = 1f,
				float p1Pitch = 1f, float p2Pitch = 1f, float cpuPitch = 1f,
				float p1Pan = 0f, float p2Pan = 0f, float cpuPan = 0f)
	{
		var p1SoundId = rowType == RowType.Classic ? GameSoundType.P1SingleClick : GameSoundType.P1HoldStart;
		var p2SoundId = rowType == RowType.Classic ? GameSoundType.P2SingleClick : GameSoundType.P2HoldStart;
		var cpuSoundId = rowType == RowType.Classic ? GameSoundType.CPUSingleClick : GameSoundType.CPUHoldStart;

		RDGameSounds.Set(p1SoundId, p1Sound, p1Volume, p1Pitch, p1Pan);
		RDGameSounds.Set(p2SoundId, p2Sound, p2Volume, p2Pitch, p2Pan);

		if (cpuSound != null)
			RDGameSounds.Set(cpuSoundId, cpuSound, cpuVolume, cpuPitch, cpuPan);
	}

	/// <summary>
	/// Easier modes get the large pop sounds and Hard the spring pop sounds. Normal gets the gold
	/// pop sounds at 100% game completion. Any other mode keeps the base sound names.
	/// </summary>
	public string GetPlayerHandPopSound(bool isPlayer1)
	{
		var defibMode = isPlayer1 ? p1DefibMode : p2DefibMode;

		var soundName = isPlayer1 ? "sndMenuPop" : "sndMenuPop2";

		switch (defibMode)
		{
			case DefibMode.Unmissable:
			case DefibMode.VeryEasy:
			case DefibMode.Easy:
				soundName = isPlayer1 ? "sndMenuPopLarge" : "sndMenuPopLarge2";
				break;
			case DefibMode.Normal:
				if (Persistence.GetGameCompletion().percentCompletion >= 100f)
					soundName = isPlayer1 ? "sndMenuPopGold" : "sndMenuPopGold2";
				else
					soundName = isPlayer1 ? "sndMenuPop" : "sndMenuPop2";
				break;
			case DefibMode.Hard:
				soundName = isPlayer1 ? "sndMenuPopSpring" : "sndMenuPopSpring2";
				break;
		}
		return soundName;
	}

	public void LoadPlayerHandPopSounds()
	{
		var p1Sound = GetPlayerHandPopSound(true);
		var p2Sound = GetPlayerHandPopSound(false);

		RDGameSounds.Set(GameSoundType.Hand1PopSound, p1Sound, -1000f, -1000f, -1000f);
		RDGameSounds.Set(GameSoundType.Hand2PopSound, p2Sound, -1000f, -1000f, -1000f);

		// In two-player mode each player's pop is panned to their side.
		if (GC.twoPlayerMode)
		{
			RDGameSounds.SetPan(GameSoundType.Hand1PopSound, GC.PanP1);
			RDGameSounds.SetPan(GameSoundType.Hand2PopSound, GC.PanP2);
		}
	}

	/// <summary>
	/// Runs only once per level. It clears scheduled executes and volume trackers, stops window
	/// effects and music, resets speeds, saves mistakes and records the death. It then runs the
	/// level's own failure handling or the default sequence. failedLevel, set last, stops OnPreBar
	/// and OnNewBar from running level actions.
	/// </summary>
	public void FailLevel(RowEntity ent)
	{
		if (failedLevel)
			return;

		statusText.SetStatusText(RDString.Get("status.gameOver"), duration: 4f);
		conductor.executes.Clear();
		scrVolumeTracker.ClearAll();

		// Levels can keep the window dance running through a game over.
		if (!currentLevel.dontKillWindowDanceOnGameOverUntilExit)
		{
			windowChoreographer?.Cancel();
		}

		RDBase.Vfx.oneshotSpotlights.gameObject.SetActive(false);

		foreach (var room in rooms)
		{
			if (room.stutter != null)
			{
				room.stutter.EndCurrentStutter();
				room.stutter.enabled = false;
			}
			if (room.renderTexPaster != null)
			{
				room.renderTexPaster.Reset();
				room.renderTexPaster.enabled = false;
			}

			room.wavyRows = false;
		}

		visualSpeed = 0f;
		StopBeats();
		conductor.StopSong(0f);
		OffAllBeatLoops();

		SetVisualSpeed(1f);
		SetSlowdown(1f);

		mistakesManager.SaveMistakesData();

		// Store death position
		AddLevelDeath();

		// A true result means the level handled failure itself, and only a flash follows.
		bool customDefault = currentLevel.FailLevel(ent);

		if (!customDefault)
		{
			LevelFailSequence(ent);
		}
		else
		{
			RDBase.Vfx.Flash(-1, 0.5f, 1f);
		}

		failedLevel = true;
	}

	/// <summary>
	/// Stops music, beats and loops without a death, a rank or the fail sequence.
	/// </summary>
	public void FailLevelLite()
	{
		conductor.executes.Clear();
		scrVolumeTracker.ClearAll();

		game.StopBeats();
		conductor.StopSong(0f);
		game.OffAllBeatLoops();
		game.SetVisualSpeed(1f);
	}

	/// <summary>
	/// Counts deaths per level class and bar in a static table kept across scenes. Example: two
	/// deaths at bar 12 of the same level store 2 under key 12. The bar is also kept in
	/// lastBarDiedAt for checkpoint restarts, and the attempt counts as a try.
	/// </summary>
	public void AddLevelDeath()
	{
		lastBarDiedAt = conductor.barNumber;

		Type levelType = currentLevel.GetType();

		// If we don't have this type, create it
		if (!RDStartup.levelDeathsAtBars.ContainsKey(levelType))
		{
			RDStartup.levelDeathsAtBars.Add(levelType, new Dictionary<int, int>());
		}

		if (!RDStartup.levelDeathsAtBars[levelType].ContainsKey(lastBarDiedAt))
		{
			RDStartup.levelDeathsAtBars[levelType].Add(lastBarDiedAt, 1);
		}
		else
		{
			RDStartup.levelDeathsAtBars[levelType][lastBarDiedAt] += 1;
		}

		IncrementLevelTries();
	}

	/// <summary>
	/// A row is a host when any other row names it as its shadow or host. This is meant only for
	/// the shadow-to-host style.
	/// </summary>
	private bool CheckIfIsAHost(int rowID)
	{
		if (shadowRowStyle == ShadowRowStyle.PairsOfRows)
			Debug.LogError("shouldnt be calling this!");

		bool result = false;
		for (int i = 0; i < rows.Length; i++)
		{
			var row = rows[i];
			if (i != rowID && row.shadowOrHostID == rowID)
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Routes a mistake or a heal to the mistakes manager, with the player taken from the row when
	/// one is given. A weight above zero adds a mistake; a negative weight removes one only when
	/// removeMistakes is set; zero only refreshes the editor panel.
	/// </summary>
	public void OnMistakeOrHeal(
		float offset = 0f,
		float weight = 1f,
		Row prop = null,
		bool removeMistakes = false,
		RDPlayer currentPlayer = RDPlayer.NoChange
	)
	{
		// If prop was passed in
		if (prop != null)
		{
			// Shadow and host rows count half, so a miss on a pair costs weight 0.5 per row. In
			// the paired style this applies only in two-player mode.
			if (!currentLevel.noShadowRowWeighting)
			{
				if (shadowRowStyle == ShadowRowStyle.ShadowToHost)
				{
					if (prop.isShadow || CheckIfIsAHost(prop.id))
					{
						weight *= 0.5f;
					}
				}
				else if (shadowRowStyle == ShadowRowStyle.PairsOfRows && GC.twoPlayerMode)
				{
					if (prop.shadowOrHostID != -1 || prop.isShadow)
					{
						weight *= 0.5f;
					}
				}
			}

			// With no row and no player given, the mistake is charged to both players.
			if (currentPlayer == RDPlayer.NoChange)
			{
				currentPlayer = prop.GetCurrentPlayer();
			}
			else
			{
				Debug.LogWarning("Satellite messed something up! Were you using custom methods?");
			}
		}
		// No prop was passed and the current player was not valid
		else if (currentPlayer == RDPlayer.NoChange)
		{
			currentPlayer = RDPlayer.BOTH;

			RDBaseDllDummy.printem("Satellite messed something up! Check which function resulted in this message!");
			Debug.LogWarning("Satellite messed something up! Were you using custom methods?");
		}

		if (weight > 0f)
		{
			currentLevel.OnMistake(null);
			mistakesManager.AddMistake(currentPlayer, offset, weight);
		}

		if (weight < 0f && removeMistakes)
		{
			mistakesManager.RemoveMistake(currentPlayer, weight);
		}

		if (editor != null)
		{
			editor.ipm.UpdateBlankPanel();
		}
	}

	/// <summary>
	/// Refreshes the health bars and reports crossing into and out of the one-hit-point state once
	/// per crossing. Entering is reported only in one-player mode; leaving is reported in either
	/// mode.
	/// </summary>
	public void UpdatePlayerHealthBars()
	{
		if (currentLevel.shouldMakeHealthBar)
		{
			hpController.RefreshBars();

			if (currentLevel.Is1HP() && !hasEnteredLowHealth && !GC.twoPlayerMode)
			{
				currentLevel.OnEnterLowHealth();

				hasEnteredLowHealth = true;
			}

			if (!currentLevel.Is1HP())
			{
				if (hasEnteredLowHealth)
				{
					currentLevel.OnExitLowHealth();
				}

				hasEnteredLowHealth = false;
			}
		}
	}

	/// <summary>
	/// Debug overlay, outside the editor only. Number keys pick a page: 1 shows mistakes, average,
	/// bar and rank, 2 lists beat input times, and 3 shows resolutions and fullscreen state.
	/// </summary>
	private void OnGUI()
	{
		base.OnGUI();

		if (!RDBase.debugSettings.Debug)
			return;
		if (editorMode)
			return;

		if (Input.GetKeyDown(KeyCode.Alpha1))
			debugKey = 1;
		else if (Input.GetKeyDown(KeyCode.Alpha2))
			debugKey = 2;
		else if (Input.GetKeyDown(KeyCode.Alpha3))
			debugKey = 3;
		else if (Input.GetKeyDown(KeyCode.Alpha4))
			debugKey = 4;
		else if (Input.GetKeyDown(KeyCode.Alpha5))
			debugKey = 5;
		else if (Input.GetKeyDown(KeyCode.Alpha6))
			debugKey = 6;
		else if (Input.GetKeyDown(KeyCode.Alpha7))
			debugKey = 7;
		else if (Input.GetKeyDown(KeyCode.Alpha8))
			debugKey = 8;
		else if (Input.GetKeyDown(KeyCode.Alpha9))
			debugKey = 9;
		else if (Input.GetKeyDown(KeyCode.Alpha0))
			debugKey = 0;

		bool privPress = false;
		string privString = "\n";
		string display = "";

		if (debugKey == 1)
		{
			display = "Mistakes: " + mistakesManager.mistakes + privString +
				"Mistake average: " + mistakesManager.GetAverage(RDPlayer.BOTH) + privString +
				"Bar: " + conductor.barNumberUpdateOnBar + privString +
				"Rank: " + currentLevel.GetRankFromMistakes().ToString();
		}
		if (debugKey == 2)
		{
			display = "Beats:";
			foreach (Beat g in beats)
			{
				display += string.Format("\n{0}", g.inputTime);
			}
		}
		if (debugKey == 3)
		{
			display = "";
			display += "currentResolution Width: " + Screen.width.ToString() + " height: " + Screen.height.ToString() + " @ " + Screen.currentResolution.refreshRateRatio.value.ToString() + "hz\n";
			foreach (var g in Screen.resolutions)
			{
				display += (g.width + " x " + g.height + " @ " + g.refreshRateRatio.value + "hz" + "\n");
			}

			display += "fullscreen: " + Screen.fullScreen.ToString() + "\n";
			display += "fullscreenMode: " + Screen.fullScreenMode.ToString() + "\n";
		}
		GUI.Label(new Rect(20, 40, 200, 600), display);

		if (privPress)
			printe(Time.frameCount + " " + display);
	}

	/// <summary>
	/// True when any row owned by the player has a hold beat in its player box.
	/// </summary>
	public bool BeatIsBeingHeldByPlayer(RDPlayer player)
	{
		foreach (var row in rows)
		{
			if (row.ent != null && row.ent.playerBox.currentHoldBeat && row.GetCurrentPlayer() == player)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Default fail sequence: rank F is saved, the camera shakes, and unscaled timed steps follow:
	/// spotlight at 1 s, final crack at 2 s, fail screen at 3 s, encouragement at 5 s.
	/// </summary>
	public void LevelFailSequence(RowEntity ent)
	{
		Persistence.SetLevelRank(levelIdentifier, Rank.F, false, true);
		failedLevel = true;

		RDBase.Vfx.ShakeCam(30, 20);
		// The character animates with scaled time, while the delayed calls below ignore timeScale.
		ent.character.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.Scaled;

		DOVirtual.DelayedCall(1, () =>
		{
			RDBase.Vfx.SpotlightFocusFromCenter(ent.character.transform.position.x, 0.5f, true, RDUtils.GetMixerGroup("GameplaySoundsParent"));
		}, true);

		DOVirtual.DelayedCall(2, () =>
		{
			ent.heart.DoFinalCrack();
			RDUtils.Rotate2D(ent.heart.transform, 0f, false);
		}, true);

		DOVirtual.DelayedCall(3, () =>
		{
			rankscreen.ShowLevelFailed();
		}, true);

		DOVirtual.DelayedCall(5, () =>
		{
			rankscreen.ShowDontGiveUp();
		}, true);

		scrExecuteOnPeriodicBeat.Clear();
	}

	/// <summary>
	/// Cutscenes, tutorials and intros skip ahead instead of showing a rank. Other levels advance
	/// the rank screen and unpause if paused.
	/// </summary>
	public void WinLevel()
	{
		switch (currentLevel.levelType)
		{
			case LevelType.Tutorial:
			case LevelType.Cutscene:
			case LevelType.Intro:
				SkipLevel();
				break;
			default:
				if (currentLevel is Level_Lesmis lesMis)
					lesMis.SetEnding(true);
				rankscreen.AdvanceGameover(false);
				if (paused)
					TogglePauseGame();
				break;
		}
	}

	public void ResetAllData()
	{
		Persistence.DeleteSavedData();
	}

	public void ToggleDebugMode()
	{
		RDBase.debugSettings.Debug = !RDBase.debugSettings.Debug;
		RDBase.Vfx.Flash();

		print("Debug mode " + RDBase.debugSettings.Debug);

		if (!RDBase.debugSettings.Debug)
		{
			debugText.text = "";
		}
	}

	public void GoToLevelButtonClick()
	{
		scnBase.GoToAlphaLevelSelect();
	}

	/// <summary>
	/// Rows whose hearts haven't cracked are healed down to at most missesToCrackHeart minus lives
	/// misses. Example: a threshold of 10 and lives 3 bring any row above 7 misses down to 7. The
	/// zero-weight call refreshes editor state without adding a mistake.
	/// </summary>
	public void HealRowsToMinimum(float lives)
	{
		foreach (var row in rows)
		{
			if (row.ent == null)
				continue;

			RowEntity ent = row.ent;

			if (ent.heartHasCracked == false)
			{
				if (ent.rowMisses > currentLevel.missesToCrackHeart - lives)
				{
					printe("heal");
					ent.rowMisses = currentLevel.missesToCrackHeart - lives;
					ent.Heal();
					OnMistakeOrHeal(weight: 0f, prop: row);
					Vector3 pos = new Vector3(RDBase.Vfx.RDWidth * 0.5f, row.ent.transform.position.y - 10f);

					RDBase.Vfx.BeatboxPulsed(pos, -100, RDString.Get("status.healed"), 1f, 0);
				}
			}
		}
	}

	/// <summary>
	/// Two-player only. Every dead row is shown again with misses at half the threshold, and rows
	/// are repositioned once afterwards.
	/// </summary>
	public void ReviveDeadRows()
	{
		if (!GC.twoPlayerMode)
		{
			return;
		}

		bool shouldRefreshPositions = false;

		foreach (Row _row in rows)
		{
			if (_row.dead)
			{
				printe("revived row: " + _row.id);

				shouldRefreshPositions = true;

				_row.ent.Show(ShowAnimationType.FullAnimation);
				_row.dead = false;
				_row.ent.rowMisses = currentLevel.missesToCrackHeart / 2f;

				hpController.RefreshBars();

				Vector3 pos = new Vector3(RDBase.Vfx.RDWidth * 0.5f, _row.ent.transform.position.y - 10f);
				RDBase.Vfx.BeatboxPulsed(pos, -100, RDString.Get("status.revived"), 1f, 0);
			}
		}

		if (shouldRefreshPositions)
			RepositionRowsAndStrips();
	}

	/// <summary>
	/// Flashes the row to white over 0.4 s, holds 0.05 s, then blends to the global colours over
	/// 0.3 s, all in unscaled time. Clearing the source at the end returns the row to shared shader
	/// data.
	/// </summary>
	private IEnumerator ReviveColorAnimation(RowEntity ent, float duration)
	{
		Color overlay0 = ent.shaderData.overlayColor;
		Color overlay1 = Color.white;
		Color overlay2 = RDBase.Vfx.globalShaderData.overlayColor;

		Color glow0 = ent.shaderData.borderColor;
		Color glow1 = Color.white;
		Color glow2 = RDBase.Vfx.globalShaderData.borderColor;

		float time = 0f;
		while (time < 0.4f)
		{
			float progress = time / 0.4f;
			ent.SetOverlayColor(Color.Lerp(overlay0, overlay1, progress));
			ent.SetBorderColor(Color.Lerp(glow0, glow1, progress));
			yield return null;
			time += Time.unscaledDeltaTime;
		}

		time = 0f;
		while (time < 0.05f)
		{
			yield return null;
			time += Time.unscaledDeltaTime;
		}

		time = 0f;
		while (time < 0.3f)
		{
			float progress = time / 0.3f;

			ent.SetOverlayColor(Color.Lerp(overlay1, overlay2, progress));
			ent.SetBorderColor(Color.Lerp(glow1, glow2, progress));
			yield return null;
			time += Time.unscaledDeltaTime;
		}

		ent.shaderDataSource = null;
	}

	/// <summary>
	/// Rotates every blade closed over the duration on unscaled time and fades the music out over
	/// the same span.
	/// </summary>
	public void CloseBlades(float duration)
	{
		// Levels that start immediately never opened their blades, so they are snapped open first.
		if (currentLevel.startImmediately)
			OpenBlades(true);

		// Stops the pending hide of the blades container from StartTheGame.
		disappearBlades?.Kill();
		scrConductor.PlayImmediatelyIgnoringTimeScale("sndTransitionShort", 1f, RDUtils.GetMixerGroup("LevelInterface"), 1f, 0f);
		bladesContainer.gameObject.SetActive(true);

		game.pauseMenu.pauseMenuCamera.enabled = true;

		foreach (var blade in bladeSprites)
		{
			blade.gameObject.layer = windowChoreographer is VirtualWindowChoreographer ? 5 : 16;
			blade.DOKill();
			blade.DOLocalRotate(new Vector3(0f, 0f, 0.53f), duration, RotateMode.Fast)
				 .SetEase(gc.bladeRotationCloseEase)
				 .SetUpdate(true);
		}

		DOVirtual.DelayedCall(duration, () =>
		{
			if (handControllerOnTop.startingAnimation)
				handControllerOnTop.OnTopHandForceUpdate();
		});

		currentLevel.FadeOutMusic(duration);
	}

	/// <summary>
	/// Adds the final blade angle: at once when instant, otherwise as a local tween over the
	/// rotation duration. During the tween the hands are drawn in front of the blades, then moved
	/// back.
	/// </summary>
	public void OpenBlades(bool instant = false)
	{
		bladesContainer.gameObject.SetActive(true);

		if (!instant)
		{
			handControllerOnTop.SetHandsInFront(true, true);
			DOVirtual.DelayedCall(gc.bladeRotationDuration, () =>
			{
				handControllerOnTop.SetHandsInFront(true, false);
				if (handControllerOnTop.startingAnimation)
					handControllerOnTop.OnTopHandForceUpdate();
			});
		}

		foreach (var blade in bladeSprites)
		{
			// Rotate adds to the current angle, so an instant open expects the blades to be in
			// their closed pose.
			if (instant)
			{
				blade.Rotate(Vector3.forward, gc.bladeSpritesFinalAngle);
			}
			else
			{
				Vector3 rotateTo = new Vector3(0f, 0f, gc.bladeSpritesFinalAngle);
				blade.DOKill();
				blade.DORotate(rotateTo, gc.bladeRotationDuration, RotateMode.LocalAxisAdd)
					 .SetEase(gc.bladeRotationEase)
					 .SetUpdate(true);
			}
		}
	}

	public override void OnBeat()
	{
		base.OnBeat();

		if (editorMode)
		{
			editor.OnBeat();
		}
	}

	private void SingleLevelUpdate()
	{
	}

	/// <summary>
	/// Any platform other than Android is treated as iOS. The matching fake notifications are
	/// shown, and the single-popup object for that platform is looked up.
	/// </summary>
	public void SetupDistractions(RuntimePlatform platform)
	{
		switch (platform)
		{
			default:
			case RuntimePlatform.IPhonePlayer:
				currentPlatformString = "iOS";
				break;
			case RuntimePlatform.Android:
				currentPlatformString = "Android";
				break;
		}

		if (currentPlatformString == "iOS")
			fakeNotifications_iOS.SetActive(true);
		else
			fakeNotifications_android.SetActive(true);

		distractionObject = GameObject.Find("Distraction " + currentPlatformString);
	}

	/// <summary>
	/// Does nothing while scrubbing. Otherwise it plays a sound, narrates, and starts the popup
	/// animation, keeping its coroutine so it can be killed.
	/// </summary>
	public void ShowDistraction_OnePopup()
	{
		if (conductor.isScrubbing)
			return;

		scrConductor.PlayImmediately("note", 1f, RDUtils.GetMixerGroup("Distractions"), RDTime.speed, 0f, false, false, false);
		Narration.Say(RDString.Get("level.InsomniacHard.distraction"), NarrationCategory.Notification);

		mOnePopupCoroutine = StartCoroutine(AnimateDistraction());
	}

	/// <summary>
	/// Slides the popup to the centre over a half-dimmed room overlay, holds it for six seconds,
	/// then slides it back to where it started.
	/// </summary>
	private IEnumerator AnimateDistraction()
	{
		RectTransform rectTransform = distractionObject.GetComponent<RectTransform>();
		Material material = distractionObject.GetComponent<Image>().material;
		material.SetColor("_ColorOverlay", Color.white.WithAlpha(0f));
		material.SetFloat("_Opacity", 1f);

		scrQuad roomOverlay = RDBase.Vfx.GetRoomOverlay();
		roomOverlay.sprite.color = Color.clear;
		roomOverlay.sprite.DOFade(0.5f, 0.5f);

		float initialPosY = rectTransform.anchoredPosition3D.y;

		rectTransform.DOAnchorPos3D(Vector3.zero, 0.5f, true)
					 .SetEase(Ease.InOutQuad);

		yield return new WaitForSeconds(6f);

		rectTransform.DOAnchorPos3D(Vector3.up * initialPosY, 0.5f, true)
					 .SetEase(Ease.InOutQuad);

		roomOverlay.sprite.DOFade(0f, 0.5f);
	}

	/// <summary>
	/// Collects the popup container's child rects, minus the container itself, then animates them
	/// in.
	/// </summary>
	public void ShowDistraction_ManyPopups()
	{
		var popupDistractions = GameObject.Find("Popup Distractions " + currentPlatformString);
		popupDistractions.GetComponent<RectTransform>().localScale = Vector3.one;

		var rectTransforms = popupDistractions.GetComponentsInChildren<RectTransform>();

		mPopupsList = new List<RectTransform>();
		mPopupsList.AddRange(rectTransforms);

		mPopupsList.Remove(popupDistractions.GetComponent<RectTransform>());

		AnimatePopupDistractions();
	}

	/// <summary>
	/// Stops a running single popup and fades it out through its material, with the room overlay
	/// fading too.
	/// </summary>
	public void KillDistraction_OnePopup()
	{
		if (mOnePopupCoroutine != null)
		{
			StopCoroutine(mOnePopupCoroutine);

			Material distractionMaterial = GameObject.Find("Distraction " + currentPlatformString).GetComponent<Image>().material;
			distractionMaterial.SetColor("_ColorOverlay", Color.white);
			distractionMaterial.DOFloat(0f, "_Opacity", 0.5f);

			RDBase.Vfx.GetRoomOverlay().sprite.DOFade(0f, 0.5f);
		}
	}

	/// <summary>
	/// Shrinks popups one after another, 0.015 s apart, then hides the container once the last one
	/// is done. Example: 10 popups hide after 0.015 × 10 + 0.2 = 0.35 s.
	/// </summary>
	public void KillDistraction_ManyPopups()
	{
		if (mPopupsList == null)
			return;

		var popupDistractions = GameObject.Find("Popup Distractions " + currentPlatformString);
		float time = 0.2f;

		int index = 0;
		foreach (var item in mPopupsList)
		{
			item.DOScale(Vector3.one * 0, time)
				.SetDelay(index * 0.015f)
				.SetEase(Ease.InOutBack);
			index++;
		}

		DOVirtual.DelayedCall(0.015f * mPopupsList.Count + time, () =>
		{
			// In case the scene unloads before this executes
			if (popupDistractions != null)
			{
				popupDistractions.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Each popup grows in 0.04 s after the previous one and plays a sound and short narration when
	/// it lands.
	/// </summary>
	private void AnimatePopupDistractions()
	{
		int index = 0;
		foreach (var item in mPopupsList)
		{
			item.localScale = Vector3.zero;

			item.DOScale(Vector3.one, 0.4f)
			.SetDelay(index * 0.04f)
			.SetEase(Ease.InOutBack)
			.OnComplete(() =>
			{
				scrConductor.PlayImmediately("note", 1f, RDUtils.GetMixerGroup("Distractions"), RDTime.speed, 0f, false, false, false);
				Narration.Say(RDString.Get("level.InsomniacHard.distractionShort"), NarrationCategory.Notification, true);
			});

			index++;
		}
	}

	#endregion

	/// <summary>
	/// Hit window in seconds from the player's defib mode; CPU and other players use the Normal
	/// window. A level multiplier applies only when above zero. Example: Easy gives 0.12, and with
	/// a multiplier of 1.5 that becomes 0.18.
	/// </summary>
	public static float GetHitMargin(RDPlayer player)
	{
		DefibMode mode = player == RDPlayer.P1 ? p1DefibMode : player == RDPlayer.P2 ? p2DefibMode : DefibMode.Normal;

		float marginBase = 0f;
		switch (mode)
		{
			case DefibMode.Unmissable: marginBase = 0.400f; break;
			case DefibMode.VeryEasy: marginBase = 0.200f; break;
			case DefibMode.Easy: marginBase = 0.120f; break;
			case DefibMode.Hard: marginBase = 0.040f; break;
			default: marginBase = 0.080f; break;
		}

		if (instance?.currentLevel?.hitMarginMultiplier > 0f)
		{
			marginBase *= instance.currentLevel.hitMarginMultiplier;
		}

		return marginBase;
	}

	/// <summary>
	/// Any player other than P2 uses P1's mode. The two easiest modes share 0.4 s, Easy gets 0.12,
	/// and every other mode, Hard included, gets 0.08, before the same level multiplier.
	/// </summary>
	public static float GetReleaseMargin(RDPlayer player)
	{
		DefibMode mode = player == RDPlayer.P2 ? p2DefibMode : p1DefibMode;

		float marginBase = 0f;
		switch (mode)
		{
			case DefibMode.Unmissable:
			case DefibMode.VeryEasy: marginBase = 0.400f; break;
			case DefibMode.Easy: marginBase = 0.120f; break;
			default: marginBase = 0.080f; break;
		}

		if (instance?.currentLevel?.hitMarginMultiplier > 0f)
		{
			marginBase *= instance.currentLevel.hitMarginMultiplier;
		}

		return marginBase;
	}

	#region Frames

	/// <summary>
	/// A hit offset type recorded with the bar it happened in.
	/// </summary>
	public struct HitInfo
	{
		public int bar;
		public OffsetType offsetType;
	}

	public List<HitInfo>[] rowsHitOffsets = new List<HitInfo>[16];

	/// <summary>
	/// Records the offset both per row and in the combined list. rowID must be within the 16 lists
	/// created in Awake.
	/// </summary>
	public void AddHitOffset(int rowID, OffsetType offsetType)
	{
		var hitInfo = new HitInfo()
		{
			bar = conductor.barNumber,
			offsetType = offsetType,
		};

		rowsHitOffsets[rowID].Add(hitInfo);
		allHitOffsets.Add(hitInfo);
	}
	#endregion

	/// <summary>
	/// Moves every timed action's end time earlier by the given seconds, runs the same expiry and
	/// condition pass as Update, then fast-forwards the main dialogue by the same amount.
	/// </summary>
	public void MoveBackTimedActions(double moveBackBy)
	{
		if (currentLevel.data != null)
		{
			List<TimedAction> finishedActions = new List<TimedAction>();

			// Move all actions back by the amount
			for (int i = 0; i < timedActions.Count; i++)
				timedActions[i].timeOfEnd -= (float)moveBackBy;

			foreach (var action in timedActions)
			{
				if (Time.time > action.timeOfEnd)
				{
					// Action has finished. Queue it to remove.
					finishedActions.Add(action);
				}
				else
				{
					bool conditionalMeet = true;
					foreach (var conditional in conditionals)
					{
						foreach (var condition in action.conditionals)
						{
							if (conditional.Matches(condition))
							{
								if (!conditional.Check(action.levelEvent, condition.negated))
								{
									conditionalMeet = false;
									break;
								}
							}
						}

						if (!conditionalMeet)
							break;
					}

					if (conditionalMeet)
					{
						action.levelEvent.timesRun++;
						action.action();
					}
				}
			}
			foreach (var action in finishedActions)
			{
				timedActions.Remove(action);
			}
		}

		RDInk.mainDialogue.FastForward(moveBackBy);
	}

	/// <summary>
	/// A room of -1 puts the canvas back under the VFX top objects with the health bar in view; any
	/// other value detaches the canvas and moves the health bar 3000 units off to the side.
	/// </summary>
	public void MoveWorldSpaceToRoom(int room = -1)
	{
		bool isItInCanvas = room == -1;

		canvas.gameObject.layer = isItInCanvas ? 11 : 0;

		RDUtils.AnchorPosX(hpController.rectTransform, isItInCanvas ? 0f : 3000f);

		canvas.transform.SetParent(isItInCanvas ? RDBase.Vfx.topObjects : null);

		RDUtils.LocalMoveZ(canvas.transform, 8f);
	}

	/// <summary>
	/// Moves every beat back by the given seconds and reschedules sounds from PlayBeat to match. A
	/// source already playing is stopped, and one whose new start is within 0.1 s of the current
	/// audio position is stopped rather than rescheduled. Rescheduling waits 0.1 s through Timer.
	/// </summary>
	public void MoveBackBeats(double time)
	{
		foreach (var beat in beats)
		{
			beat.MoveBackBy(time);
		}

		foreach (var src in conductor.audiosourcesFromPlayBeat)
		{
			if (src == null)
				continue;

			if (src.isPlaying && src.time > 0f)
				src.Stop();

			double newStartTime = conductor.audioStartTimesFromPlayBeat[src] - time;

			conductor.audioStartTimesFromPlayBeat[src] = newStartTime;
			if (conductor.audioPos > newStartTime - 0.1f)
			{
				src.Stop();
			}
			else
			{
				Timer.Add(new TweenCallback(()
					=> src.SetScheduledStartTime(newStartTime)), 0.1f);
			}

			if (conductor.audioEndTimesFromPlayBeat.ContainsKey(src))
			{
				double newEndTime = conductor.audioEndTimesFromPlayBeat[src] - time + conductor.audioPos;
				if (conductor.audioPos > newEndTime - 0.1f)
				{
					src.Stop();
				}
				else
				{
					Timer.Add(new TweenCallback(()
						=> src.SetScheduledEndTime(newEndTime)), 0.1f);
				}
			}
		}
	}

	/// <summary>
	/// True when the level has checkpoints but no checkpoint bar was scrubbed to on this run.
	/// </summary>
	public bool GetPassedLevelWithoutCheckpoints()
	{
		return
			currentLevel.checkpointBarsDesc != null && currentLevel.checkpointBarsDesc.Length != 0 &&
			barToScrubTo == 0;
	}

	public void ToggleAutoplay()
	{
		RDBase.debugSettings.Auto = !RDBase.debugSettings.Auto;
		LEDSign.status = RDBase.debugSettings.Auto ? "autoplay on!" : "autoplay off!";
	}

	public void ShowRequiredController( )
	{
	}

	public void HideRequiredController()
	{
	}

	public enum BorderFeedbackType
	{
		Correct,
		Incorrect,
		DrumHit
	}

	public void FlashBorderFeedback(bool correct, Row source = null) =>
		FlashBorderFeedback(correct ? BorderFeedbackType.Correct : BorderFeedbackType.Incorrect, source);

	Tween flashBorderTween;

	[NonSerialized]
	public Color flashBorderColor;

	/// <summary>
	/// Flashes the play area border in a colour set by the feedback type: drum hits last 0.125 s
	/// and the rest 0.5 s. Reduced flash halves the alpha. While window dancing with a source row,
	/// the flash goes to every window in that row's room, plus windows with no room.
	/// </summary>
	public void FlashBorderFeedback(BorderFeedbackType type, Row rowSource = null)
	{
		// Below timeScale 1 the duration is divided by timeScale. Example: 0.5 s at timeScale 0.5
		// becomes 1.0.
		float PreventDurationFasterThan(float time)
		{
			if (!(Time.timeScale < 1f))
				return time;

			return time / Time.timeScale;
		}

		if (currentLevel.noHitFlashBorder)
			return;

		Color flashColor = type switch
		{
			BorderFeedbackType.DrumHit => RXUtils.HexToColor("402A00FF"),
			BorderFeedbackType.Incorrect => RXUtils.HexToColor("7F2020FF"),
			BorderFeedbackType.Correct => RXUtils.HexToColor("1C6D6DFF"),
			_ => (Color)(Color.magenta)
		};

		// Above normal speed the flash runs on unscaled time.
		bool fastFlash = Time.timeScale > 1f;
		float duration = PreventDurationFasterThan(type == BorderFeedbackType.DrumHit ? 0.125f : 0.5f);

		if (game.reducedFlash)
			flashColor = flashColor.WithAlpha(flashColor.a / 2f);

		List<int> targetWindows = new List<int>();
		if (rowSource != null && windowChoreographer != null)
		{
			foreach (var dancer in windowChoreographer.dancers)
			{
				if (dancer.roomIndex != -1 && dancer.roomIndex != rowSource.room)
					continue;

				dancer.window.FlashBorder(flashColor, duration, durationIsTimeScaleIndependent: fastFlash);
				targetWindows.Add(dancer.window.index);
			}
		}
		else
		{
			// Without window targets, flashBorderColor is set to the colour and tweened to
			// transparent. Any earlier border tween is killed first so two never overlap.
			flashBorderColor = flashColor;

			flashBorderTween?.Kill();
			flashBorderTween = DOTween.To(() => flashBorderColor, c => flashBorderColor = c, flashColor.WithAlpha(0f), duration)
									  .SetUpdate(UpdateType.Normal, fastFlash)
									  .Done();
		}
	}
}
