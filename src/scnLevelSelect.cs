/*
 * Runs the hospital level-select scene. Start builds every selectable character and object from
 * the "levelSequence" JSON resource. The first Update restores the selection to the last played
 * level and plays any pending story cutscene. After that, each frame reads keyboard, touch and
 * on-screen buttons to step between entities of the current ward, switch day and night shift, or
 * act on the selected entity. Acting can open the heart monitor for a level, move to another ward,
 * or run dialogue. Most state hangs off selectableEntities, selectedEntityIndex, currentWardIndex
 * and currentDifficulty. While coroutines, dialogue and transitions run, controlsAreLocked and
 * dialogueIsRunning are set to block input, and the callbacks of those runs clear them. Saved
 * ranks of -1 and -2 mark a level as unplayed and as locked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Debug=UnityEngine.Debug;


/// <summary>
/// Awake stores this object in _instance, so the static instance property casts it back to this
/// type. The two interface methods for the required-controller prompt are left empty.
/// </summary>
public class scnLevelSelect : scnBase, IRequiredControllerPrompt
{
    #region Variables
    /// <summary>
    /// Rebuilt by ShowRanksText each time the elevator or the basement computer is shown.
    /// selectedVerticalIndex indexes into it, and PerformEntityAction reads targetObjectId from the
    /// chosen row. It stays null until one of those two objects has been displayed.
    /// </summary>
    private List<LevelSelectDestination> selectedVerticalDestinations;
    
    private const float FlashTransition = 1f;
    /// <summary>
    /// Awake sets this level to unplayed (rank -1) whenever it is still locked, so a save never
    /// starts with it unavailable.
    /// </summary>
    private const Level FirstLevel = Level.OrientalTechno;
    private const Level DistantDuet = Level.DistantDuet;
    private const Level OneShiftMore = Level.Lesmis;
    /// <summary>
    /// Loaded into ink in Awake and passed as the story file to the RunAndWait calls and to most
    /// Run calls in this scene.
    /// </summary>
    public const string LevelSelectDialogueFile = "diaLevelSelect";

    /// <summary>
    /// Constants ending in "Id" are compared with SelectableObject.action, while those ending in
    /// "Name" are compared with the entity id, which is also the scene GameObject name.
    /// </summary>
    private const string talkToJanitorId = "talkToJanitor";
    private const string artCanvasId = "artCanvas";
    private const string talkToJanitorName = "TalkToJanitor";
    private const string paigeChairName = "PaigeChair";
    private const string paigeChairActionId = "paigeChair";
    /// <summary>
    /// Joined with a level name in GetCurrentJanitorDialogue to form an ink function name. For
    /// example, Level.Montage gives "Janitor_Montage". The default id below is used when the story
    /// has no such function.
    /// </summary>
    private const string janitorActionId = "Janitor_";
    private const string janitorDefaultActionId = "Janitor_Default";
    private const string vendingMachinePaigeActionId = "vendingMachinePaige";
    private const string vendingMachinePaigeName = "VendingMachinePaige";
    /// <summary>
    /// Used both as an entity id and as an action value; both checks appear in PerformEntityAction
    /// and ShowRanksText.
    /// </summary>
    private const string BasementComputer = "BasementComputer";
    private const string SleevePaint = "sleevePaint";
    private const string IanDesktop = "IanDesktop";
    private const string artCanvasName = "ArtCanvas";
    /// <summary>
    /// Ink node that CheckForCutscene runs after a repeated failure of an early-act level.
    /// </summary>
    private const string IntroductionNode = "Intro1";
    /// <summary>
    /// Combined as "Level_" + level + suffix. For example, Lesmis gives "Level_Lesmis_Passed" after
    /// a pass, and an unlocked level gives "Level_&lt;level&gt;_New".
    /// </summary>
    private const string PassedLevelNodeSuffix = "_Passed";
    private const string NewLevelNodeSuffix = "_New";
    /// <summary>
    /// Entity ids of ward entrances and exits. A transition action names the id of the entity the
    /// camera lands on in the destination ward.
    /// </summary>
    private const string GoToSVTWard = "GoToSVTWard";
    private const string ExitSVTWard = "ExitSVTWard";
    private const string GoToRooftop = "GoToRooftop";
    private const string GoToTrain = "GoToTrain";
    private const string GoToBasement = "GoToBasement";
    private const string GoToArtRoom = "GoToArtRoom";
    private const string GoToMuseDashRoom = "GoToMuseDashRoom";
    private const string ExitMuseDashRoom = "ExitMuseDashRoom";
    private const string GoToAthleteWard = "GoToAthleteWard";
    private const string ExitAthleteWard = "ExitAthleteWard";
    private const string ExitRecordsRoom = "ExitRecordsRoom";
    private const string MainElevator = "MainElevator";
    private const string ExitVoid = "ExitVoid";
    /// <summary>
    /// Entity ids of specific characters, as they appear both as keys in the level JSON and as
    /// GameObject names in the scene.
    /// </summary>
    private const string BeansHopper = "2-B1";
    private const string RhythmWeightlifter = "5-B1";
    private const string HelpingHands = "X-0";
    private const string Montage2 = "7-X2";
    /// <summary>
    /// Prefix on transition actions. PerformEntityAction removes it and searches for an entity
    /// whose id equals the rest, so an action such as "transition:ExitSVTWard" lands on the
    /// ExitSVTWard entity.
    /// </summary>
    private const string TransitionKey = "transition:";
    private const string Bonus1CharacterName = "GongXi";
    private const string Bonus3CharacterName = "GAndTonic";
    /// <summary>
    /// Values of the "type" key in each JSON entry. LoadLevelData skips entries of any other type.
    /// </summary>
    private const string CharacterType = "character";
    private const string ObjectType = "object";
    private const string TypeKey = "type";
    private const string Action_Transition = "transition";

    /// <summary>
    /// Rich-text colours used in the description built by ShowRanksText. SayCurrentEntity strips
    /// these tags again before it narrates a line.
    /// </summary>
    private const string highlightColor = "#F652A0";
    private const string idColor = "#CCFF22";
    private const string levelNameColor = "#6AF2F0";
    private const string perfectColor = "#FFD300";
    private const string failedColor = "#CCCCCC";

    /// <summary>
    /// Previous and Next move horizontally through the entities of a ward. Up and Down switch shift
    /// or change the vertical destination of the elevator and the basement computer.
    /// </summary>
    private enum Direction
    {
        Previous,
        Next,
        Up,
        Down
    }

    enum Gift
    {
        Star,
        Scroll
    }

    /// <summary>
    /// One row in the vertical menu of a multi-destination object. For the elevator, targetObjectId
    /// is the entity id to transition to. For the basement computer, it selects which scene to
    /// open. Title and subtitle feed both the description and the narration.
    /// </summary>
    private class LevelSelectDestination
    {
        public string targetObjectId;
        public string title;
        public string subtitle;

        public LevelSelectDestination(string targetObjectId, string title, string subtitle)
        {
            this.targetObjectId = targetObjectId;
            this.title = title;
            this.subtitle = subtitle;
        }
    }
    
    [Header("Variables")]
    public float cutoffAnimDuration = 2f;

    [Header("GameObjects")]
    public RDInk rdInk;

    public GameObject cameraObject;
    public GameObject listenerObject;
    /// <summary>
    /// Parent of the level characters outside the train. ChangeDifficulty resets it to zero and
    /// then bounces it. Characters in group 5 are parented to trainMovement instead, which Start
    /// also assigns as the train's row container.
    /// </summary>
    public GameObject verticalMovement;
    public GameObject trainMovement;

    public GameObject scene;

    /// <summary>
    /// Random animation that can appear when the player enters a ward. wardName is matched against
    /// previousWard, and showUpChance is compared with a roll from 0 to 1. minTimesBetweenShowUps
    /// is a cooldown counted in ward entries. The runtime counter is not serialized, so it starts
    /// at 0 and the first entry always rolls. With a minimum of 2, the next two entries only count
    /// down and the third rolls again. While the clip plays, the entity with entityId is made
    /// selectable.
    /// </summary>
    [System.Serializable]
    public class EasterEggAnimation
    {
        public string entityId;
        public tk2dSpriteAnimator animator;
        public string clipName;
        public string wardName;
        public float showUpChance;
        public int minTimesBetweenShowUps;
        [System.NonSerialized]
        public int currentBetweenShowUps;
        public float minTimeToPlayAnimation;
        public float maxTimeToPlayAnimation;
    }

    public EasterEggAnimation[] easterEggArray;
    /// <summary>
    /// Group number of the ward on screen. Navigation, touch dragging and narration skip entities
    /// of other groups. It is set from the restored entity on the first frame and again whenever
    /// MoveCamera commits a new index.
    /// </summary>
    [NonSerialized]
    public int currentWardIndex = 1;

    [Header("UI")] 
    public Canvas canvas;

    public Text description;
    public Text patientQuote;
    public Canvas topUIcanvas;
    public Transform levelsContainer;
    public Transform arrows;
    public MovingArrow upArrow;
    public MovingArrow downArrow;
    public HeartMonitor heartMonitor;
    public RectTransform escapeArrowContainer;
    public Image escapeArrowFill;

    [Header("Unbeatable")]
    public Button unbeatableButton;

    public Image unbeatableLogo;
    public Image unbeatableKickstarter;

    [Header("Muse Dash")]
    public Button museDashButton;

    [Header("Bits and Bops")] 
    public Button bitsAndBopsButton;

    public Image bitsAndBopsLogo;
    public Image bitsAndBopsKickstarter;

    [Header("VividStasis")] 
    public Button vividStasisButton;

    [Header("SparkLine")]
    public Button sparklineButton;

    [Header("Beatblock")]
    public Button beatblockButton;

    [Header("Pause Menu")] 
    public PauseMenu pauseMenu;
    public RawImage pauseMenuOverlay;
    RectTransform pauseMenuOverlayRect;

    [Header("Transition")]
    public SimpleBlit simpleBlit;
    public Texture transitionTexture;
    public RDGameTransition transitionAnimation;
    Material blitTransitionMaterial;
    private const string TransitionTexID = "_TransitionTex";
    private const string CutoffID = "_Cutoff";

    [Header("Mobile")]
    public GameObject MobileUI;
    public GameObject MobileNightShiftButton;
    public GameObject MobileLeftButton;
    public GameObject MobileRightButton;
    public GameObject MobileUnlockInstructions;

    public Text MobileClockTime;
    private bool isDayOnGame
    {
        get
        {
            var time = DateTime.Now;
            return time.Hour >= 6 && time.Hour < 18;
        }
    }

    [Header("Bottom bar")]
    public Transform bottomBar;

    public Transform StarsCounter;
    public Text StarsCounterText;
    public Transform FreeStar;
    public Transform CounterStarIcon;

    public Transform ScrollsCounter;
    public Text ScrollsCounterText;

    [Header("Wards/Areas")]
    public RDEnvironment[] environments;

    public RDMainWard mainWard;
    public SVTWard svtWard;
    public RDTrain train;
    public RDAthleteWard athleteWard;
    public scrChar sleepingPaige;
    public scrChar vendingMachinePaige;
    public scrChar museDashEntranceRin;
    public scrChar nicoleAct5Blockage;
    public GameObject montage2Cole;
    public SelectableCharacter museDashLevelRin;
    /// <summary>
    /// Start turns these off after KnowYou is passed and until InsomniacHard is passed.
    /// </summary>
    public GameObject[] hospitalLights;
    public Transform[] mainWardForegrounds;
    public Transform svtWardForeground;
    public LevelSelectDreamBubble athleteDreamBubbleBig;
    public LevelSelectDreamBubble athleteDreamBubbleSmall;
    public RDAthleteWard athleteDreamBubbleSmallBackground;
    public BubbleMask athleteDreamBubbleBigParticles;
    public GameObject sleveePaintSprite;
    public RDAbandonedWard abandonedWard;

    public GameObject robotsContainer;

    /// <summary>
    /// LateUpdate multiplies the camera x by this to place foreground layers. A factor of 0.5 with
    /// the camera at 200 puts a main-ward foreground at 100, so foregrounds scroll at a different
    /// rate from the camera.
    /// </summary>
    public float parallaxFactor;

    [Header("Art Canvas")] 
    public Image artCanvasFade;

    public GameObject artCanvasObject;
    public GameObject uiArtCanvasContainer;
    public RawImage uiArtCanvasImage;
    public RawImage sceneArtCanvasImage;
    /// <summary>
    /// Set when the art canvas overlay opens. Update closes the overlay on cancel while this is
    /// true, even though controls are locked at that time.
    /// </summary>
    private bool showingArtCanvas;

    private SelectableEntity artCanvasEntity;
    private int artCanvasEntityIndex;

    /// <summary>
    /// Recorded while LoadLevelData adds the elevator, as the index the entity receives. The act
    /// intro coroutines jump the camera straight to this index.
    /// </summary>
    private SelectableEntity mainElevatorEntranceEntity;
    private int mainElevatorEntranceEntityIndex;

    [Header("Act 5 Transition")]
    public CanvasGroup act5TransitionCanvasGroup;
    public Text act5TransitionText;

    [Header("Rhythm Weightlifter")]
    public tk2dSpriteAnimator rwCabinet;
    public GameObject rwCabinetTarp;
    public AudioLowPassFilter rwLowpassFilter;

    /// <summary>
    /// Filled only by LoadLevelData, in JSON order, so indices stay stable for the life of the
    /// scene. Stored indices such as osmIndex and mainElevatorEntranceEntityIndex rely on that.
    /// Character entries whose GameObject cannot be found are left out.
    /// </summary>
    public List<SelectableEntity> selectableEntities = new List<SelectableEntity>();

    /// <summary>
    /// Normal is the day shift and Hard the night shift. Narration picks its "day" and "night"
    /// strings from this value, and ward text keys use the same split.
    /// </summary>
    public Difficulty currentDifficulty = Difficulty.Normal;

    /// <summary>
    /// Set to the target id of the last ward transition. Easter eggs whose wardName matches it may
    /// play after arrival.
    /// </summary>
    private string previousWard;

    /// <summary>
    /// Indexes the list directly, so it is only usable once InstantiateCamera has set
    /// selectedEntityIndex on the first frame.
    /// </summary>
    public SelectableEntity selectedEntity => selectableEntities[selectedEntityIndex];

    /// <summary>
    /// Main input gate. The arrow actions return early while it is set, and PerformEntityAction
    /// also returns while dialogueIsRunning is set. enterIsLocked blocks only EnterAction.
    /// </summary>
    public bool controlsAreLocked;
    [NonSerialized]
    public bool enterIsLocked;
    [NonSerialized]
    public bool dialogueIsRunning;

    /// <summary>
    /// The vertical bounce played on a shift change. ChangeDifficulty completes the previous bounce
    /// before it resets the parents and starts a new one.
    /// </summary>
    private Sequence sequence;
    private Sequence quoteSeq;
    /// <summary>
    /// Taken from ink in Start and reused by Update to play the typing ticks of the patient quote.
    /// </summary>
    private AudioSource speechSource;
    [NonSerialized]
    public Tween camMoveXTween;
    #endregion

    public static scnLevelSelect instance => _instance as scnLevelSelect;

    /// <summary>
    /// True from the pass of PaigesReckoning until the rooftop cutscene has played, unless the
    /// Paige ending flag is set. While it holds, sleeping Paige is hidden, the fireplace is off and
    /// the Lesmis patient quote is skipped.
    /// </summary>
    public static bool paigeIsAwayFromHospital => RDUtils.Passed(Level.PaigesReckoning) && !Persistence.GetPaigeEnding() && !Persistence.GetPlayedRooftopCutscene();

    /// <summary>
    /// True from the pass of PaigesReckoning until Montage is passed, unless the Paige ending flag
    /// is set. It shows the robots, swaps the janitor sprite and enables the one-time robot janitor
    /// dialogue.
    /// </summary>
    public static bool doingRobots => !Persistence.GetPaigeEnding() && RDUtils.Passed(Level.PaigesReckoning) && !RDUtils.Passed(Level.Montage);

    [NonSerialized]
    public AudioListener listener;

    /// <summary>
    /// Static flags live across reloads of this scene within one run but are not saved. When
    /// playerQuitLevel is set, CheckForCutscene skips the failure dialogue. The three "Played"
    /// flags make their dialogues play at most once per run.
    /// </summary>
    public static bool playerQuitLevel;
    public static bool steamOverlayDialoguePlayed;
    public static bool bitternessWarningPlayed;
    public static bool robotJanitorDialoguePlayed;

    /// <summary>
    /// Spacing between typing ticks while the patient quote types. Update adds a jitter of up to
    /// 0.005 seconds either way, so ticks fall 0.045 to 0.055 seconds apart.
    /// </summary>
    private float soundTriggerCooldown = 0.05f;
    private float soundTriggerTimer;
    /// <summary>
    /// keyTime drives auto-repeat while left or right is held. The first extra step comes at 0.45
    /// seconds. Each step then subtracts 0.05, so later steps come about every 0.05 seconds.
    /// keyAnnoyedTime counts the same hold and runs the Headache dialogue at 5 seconds.
    /// </summary>
    private float keyTime;
    private float keyAnnoyedTime;

    /// <summary>
    /// Stays at -1 until InstantiateCamera on the first frame. selectedEntity cannot be read before
    /// then.
    /// </summary>
    private int selectedEntityIndex = -1;
    /// <summary>
    /// Position in selectedVerticalDestinations. Transitions reset it to 0, or to 1 when leaving
    /// from ExitRooftop. PlayFinaleIntro also sets it to 1, and ChangeVerticalDestination wraps it.
    /// </summary>
    private int selectedVerticalIndex;

    /// <summary>
    /// Index that the "3-X" character receives in LoadLevelData. When DistantDuet is just passed,
    /// the sequence enables that entity for day shift.
    /// </summary>
    private int osmIndex;

    private bool isPatientQuoteAnimating;
    private bool firstFrame = true;
    /// <summary>
    /// Whether the difficulty or destination arrows are showing. SayCurrentEntity uses it to offer
    /// shift or destination hints.
    /// </summary>
    private bool arrowsShouldBeVisible;

    // Show intro dialogue for locked levels after third mistake
    int lockedLevelPresses;
    const float escTimeForQuit = 2f;

    public List<WalkingSelectableCharacter> walkingCharacters = new List<WalkingSelectableCharacter>();

    /// <summary>
    /// Entity nearest the camera during a touch drag. It is shown as selected but only committed to
    /// selectedEntityIndex when the drag ends.
    /// </summary>
    private int newSelectedIndex = -1;
    /// <summary>
    /// Samples of x position and time for the swipe fling estimate. Both arrays hold MaxTouches
    /// entries.
    /// </summary>
    float[] touchPositions = new float[30];
    float[] touchTimes = new float[30];

    bool modeXX = true;

    /// <summary>
    /// True while the Headache dialogue from holding left or right is playing. It stops
    /// keyAnnoyedTime from counting and lets a key release stop that dialogue early.
    /// </summary>
    bool annoyedDialogueIsRunning;

    /// <summary>
    /// Hold flags of the on-screen left and right buttons. They feed the same auto-repeat as held
    /// keys and are cleared when the Headache dialogue starts.
    /// </summary>
    bool leftArrowButtonDown;
    bool rightArrowButtonDown;
    /// <summary>
    /// Set by CheckForCutscene when Lesmis was just passed, so the instant call to
    /// MovePaigeToVendingMachine on the first frame keeps the vending-machine Paige hidden. The
    /// non-instant path clears it again.
    /// </summary>
    bool dontMovePaigeYet;

    /// <summary>
    /// Highest void item number read in this scene. Reaching 3 unlocks Montage.
    /// </summary>
    int voidItemProgress;

    bool cameFromBasementComputer = false;
    bool halloweenMode;

    Sequence windowManSequence;
    public Tween playSongCall;

    /// <summary>
    /// The first narration line built after load is held in firstSpeech. Update speaks it once
    /// controls are unlocked and no ink panel is visible, and saidFirstSpeech stops it from
    /// repeating.
    /// </summary>
    bool saidFirstSpeech;
    /// <summary>
    /// Set when a transition moves the camera into a new ward. SayCurrentEntity then adds the
    /// "moving to" wording when it announces the location.
    /// </summary>
    bool changingWard;

    static string GetMistakeOffsetTypeString()
    {
        return MistakesManager.mistakeOffsetType.ToString();
    }

    Dictionary<string, object> CreateDictionary(params object[] array)
    {
        var dictionary = new Dictionary<string, object>();
        if (array.Length < 2)
        {
            return null;
        }

        for (int i = 0; i < array.Length; i += 2)
        {
            dictionary.Add((string) array[i], array[i + 1]);
            print(i);
        }

        return dictionary;
    }

    /// <summary>
    /// Runs before Start. It registers the instance, loads the level-select story, and corrects
    /// save data before any entity reads ranks.
    /// </summary>
    void Awake()
    {
        base.Awake();
        _instance = this;
        muteWhenGameUnfocused = true;
        Persistence.SaveAll();
        currentLevelSelect = "scnLevelSelect";

        // On the very first run, Intro is stored as the last played level. The first Update treats
        // Intro as invalid, so the selection falls back to the default level.
        bool firstTimePlaying = Persistence.GetFirstTimePlaying();
        if (firstTimePlaying)
        {
            Persistence.SetFirstTimePlaying(false);
            Persistence.SetLastPlayedLevel(Level.Intro);
        }

        // if opening credits havent been passed, lock them
        if (RDUtils.Locked(FirstLevel))
        {
            // Rank -1 is the unplayed state that ShowRanksText reports as "unplayed", as opposed
            // to -2, which it treats as locked.
            Persistence.SetLevelRank(FirstLevel, (Rank) (-1), false);
        }

        // Once Montage2 is passed, HelpingHands and ArtExercise are opened as unplayed if they are
        // still locked.
        if (RDUtils.Passed(Level.Montage2))
        {
            if (RDUtils.Locked(Level.HelpingHands))
            {
                Persistence.SetLevelRank(Level.HelpingHands, (Rank) (-1), false);
            }

            if (RDUtils.Locked(Level.ArtExercise))
            {
                Persistence.SetLevelRank(Level.ArtExercise, (Rank) (-1), false);
            }
        }

        // Falls back to the scene's effects controller when no global one has been assigned yet.
        // TouchUpdate, Start and most transitions read RDBase.Vfx.
        if (RDBase.Vfx == null)
        {
            RDBase.Vfx = scrVfxControl.instance;
        }

        mainWard.dogMode = false;

        scrVfxControl.CheckForWindowDanceChanges();
        ink.Load(LevelSelectDialogueFile);

        pauseMenu.Initialize();
        // Cached so ShowPauseMenu can resize the overlay to the camera view each time it opens.
        pauseMenuOverlayRect = pauseMenuOverlay.GetComponent<RectTransform>();

        // Past a fixed calendar cutoff, the first campaign image is hidden. The matching URL
        // method then opens its other link.
        if (!(System.DateTime.Now < new System.DateTime(2021, 5, 8)))
        {
            unbeatableKickstarter.gameObject.SetActive(false);
        }

        // Before its cutoff, the second collab shows its campaign image and hides its logo. After
        // the cutoff, only the logo stays.
        if (!(System.DateTime.Now < new System.DateTime(2023, 1, 4)))
        {
            bitsAndBopsKickstarter.gameObject.SetActive(false);
        }
        else
        {
            bitsAndBopsLogo.gameObject.SetActive(false);
        }
        
        // A rank that is not -2 means the level is not locked. The repair below applies only when
        // HelpingHands is unlocked, AthleteFinale is passed, HaileyDuet is still locked, and
        // either the last played level was not AthleteFinale or the passed-level cutscene flag is
        // already set.
        bool passedHelpingHandsRank = (int)Persistence.GetLevelRank(Level.HelpingHands) != -2;
        bool passedAthleteFinaleRank = Persistence.GetLevelRank(Level.AthleteFinale).passed;
        bool passedHaileyDuetRank = (int)Persistence.GetLevelRank(Level.HaileyDuet) != -2;
        bool passedAthleteFinaleBeforePracticeMode =
            passedHelpingHandsRank
            && passedAthleteFinaleRank
            && !passedHaileyDuetRank
            && (LevelSelector.LevelFromString(Persistence.GetLastPlayedLevel()) != Level.AthleteFinale
                || Persistence.GetPlayedPassedLevelCutscene());

        if (passedAthleteFinaleBeforePracticeMode)
        {
            // Modify save game so that the player thinks they've just completed Athlete Finale
            Persistence.SetLevelRank(Level.HaileyDuet, (Rank) (-1), false);
            Persistence.SetLastPlayedLevel(Level.AthleteFinale);
            Persistence.SetGameResult(GameResult.LevelAlreadyWasPassed);
        }
    }

    public void ShowPauseMenu()
    {
        // Returning early keeps a second cancel press from restarting the overlay fade while the
        // menu is open.
        if (pauseMenu.showing)
        {
            return;
        }

        controlsAreLocked = true;
        pauseMenu.Show();

        // Sizes the darkening overlay to the whole world camera view plus a one-unit margin. With
        // orthographicSize 100 and aspect 16:9, height is 201 and width is about 358.
        float height = 2 * wrldCamera.orthographicSize + 1;
        float width = height * wrldCamera.aspect + 1;
        pauseMenuOverlayRect.sizeDelta = new Vector2(width, height);

        pauseMenuOverlay.gameObject.SetActive(true);
        pauseMenuOverlay.color = Color.clear;
        pauseMenuOverlay.DOKill();
        // SetUpdate(true) runs the fade on unscaled time, so it still plays if the pause menu
        // changes the time scale.
        pauseMenuOverlay.DOFade(0.73f, 0.15f).SetUpdate(true);
    }

    public void HidePauseMenu()
    {
        // Repeats the narration of the selected entity so screen-reader users hear where they are
        // after the menu closes.
        SayCurrentEntity(lastEntityNarration);
        controlsAreLocked = false;
        pauseMenu.Hide();

        pauseMenuOverlay.DOKill();
        // DOKill first stops a running fade-in, and the overlay object is only deactivated when
        // the fade-out completes.
        pauseMenuOverlay.DOFade(0f, 0.15f).SetUpdate(true).OnComplete(() => { pauseMenuOverlay.gameObject.SetActive(false); });
    }

    public void ShowRequiredController()
    {
    }

    public void HideRequiredController()
    {
    }
    
    float camStartX;
    float touchStartX;

    private const float MinDistanceToConsiderAsDragging = 2f;
    bool validTouchDown;

    const int MaxTouches = 30;
    int touchesStored;

    /// <summary>
    /// Touch and mouse dragging, used only on mobile and on Switch. A press records the start.
    /// Moving drags the camera with elastic limits at the ends of the ward and previews the nearest
    /// entity. Releasing either flings one step, if the swipe was fast, or snaps to the previewed
    /// entity.
    /// </summary>
    void TouchUpdate()
    {
        if (!scnBase.isMobile && !isSwitch)
            return;

        if (controlsAreLocked)
            return;

        // Exactly one finger is accepted. A multi-finger touch only counts if the mouse branch
        // also sees a button.
        bool touched = Input.touchCount == 1;
        bool mouse = Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0);
        
        if (!touched && !mouse)
            return;

        // touch: value is gathered from Input.GetTouch
        // touchPhase: value is enumerated from various events, see its declaration below its assignment
        // x: value in actual screen space
        // relativeX: value mapped onto us game screen space (0-426)
        float x = 0;
        float y = 0;
        float relativeX;
        float relativeY;
        // Stays -1 for stationary or cancelled touches, and those fall through every branch below
        // without effect.
        int touchPhase = -1;
        if (touched)
        {
            Touch touch = Input.GetTouch(0);
            x = touch.position.x;
            y = touch.position.y;

            if (touch.phase == TouchPhase.Began)
            {
                touchPhase = (int)TouchPhase.Began;
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                touchPhase = (int)TouchPhase.Moved;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                touchPhase = (int)TouchPhase.Ended;
            }
        }
        else if (mouse)
        {
            x = Input.mousePosition.x;
            y = Input.mousePosition.y;

            if (Input.GetMouseButtonDown(0))
            {
                touchPhase = (int)TouchPhase.Began;
            }
            else if (Input.GetMouseButton(0))
            {
                touchPhase = (int)TouchPhase.Moved;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                touchPhase = (int)TouchPhase.Ended;
            }
        }

        // Converts screen pixels to game units, so a touch halfway across the screen maps to half
        // of RDWidth. Screen y grows upward, so a large relativeY is near the top.
        relativeX = ((x / Screen.width) * RDBase.Vfx.RDWidth);
        relativeY = ((y / Screen.height) * RDBase.Vfx.RDHeight);
        // Camera movement is opposite to the finger and scaled by 0.7, so a finger moving 10 units
        // right pulls the camera 7 units left.
        float relativeXDifference = -(relativeX - touchStartX) * 0.7f;

        // touchBegan
        if (touchPhase == (int)TouchPhase.Began)
        {
            // Presses that start within 40 units of the top edge mark the touch invalid, so later
            // move and end phases of that touch are ignored.
            if (relativeY > RDBase.Vfx.RDHeight - 40)
            {
                validTouchDown = false;
                return;
            }
            else
            {
                ResetTouchesForSwipeCalc();
            }

            AddTouchForSwipeCalc(relativeX);

            touchStartX = relativeX;
            camStartX = cameraObject.transform.localPosition.x;
            validTouchDown = true;
        }
        // touchMove
        else if (touchPhase == (int)TouchPhase.Moved)
        {
            if (!validTouchDown)
                return;

            // Movements under 2 game units are treated as a tap and do not scroll.
            if (Mathf.Abs(relativeXDifference) < MinDistanceToConsiderAsDragging)
                return;

            AddTouchForSwipeCalc(relativeX);

            // Camera targets of the selectable entities in this ward and shift bound the drag. The
            // sentinels of plus and minus 100000 stand for no entity found.
            float minX = 100000;
            foreach (SelectableEntity entity in selectableEntities)
            {
                if (IsEntitySelectable(entity))
                {
                    minX = Mathf.Min(minX, entity.gamePosition.x + entity.cameraOffset.x);
                }
            }

            float maxX = -100000;
            foreach (SelectableEntity entity in selectableEntities)
            {
                if (IsEntitySelectable(entity))
                {
                    maxX = Mathf.Max(maxX, entity.gamePosition.x + entity.cameraOffset.x);
                }
            }

            // some borders from https://www.desmos.com/calculator/9vntenj5ay
            float elasticCoefficient = 0.55f;
            float width = RDBase.Vfx.RDWidth;
            float newCamX = camStartX + relativeXDifference;
            //bounces to the left of leftmost selectable entity
            if (camStartX + relativeXDifference < minX)
            {
                relativeXDifference = -(1 - (1 / ((Mathf.Abs(relativeXDifference) - (camStartX - minX)) * elasticCoefficient / width + 1))) * width;
                newCamX = minX + relativeXDifference;
            }
            else if (camStartX + relativeXDifference > maxX)
            {
                relativeXDifference = (1 - (1 / ((Mathf.Abs(relativeXDifference) + (camStartX - maxX)) * elasticCoefficient / width + 1))) * width;
                newCamX = maxX + relativeXDifference;
            }

            // Stops any easing MoveCamera tween so it does not fight the finger.
            cameraObject.transform.DOKill();
            cameraObject.transform.LocalMoveX(newCamX);

            // entityIndex counts every entity, selectable or not, so newIndex is an index into
            // selectableEntities.
            int newIndex = -1;
            float closestDistance = 100000;
            int entityIndex = 0;
            foreach (SelectableEntity entity in selectableEntities)
            {
                if (IsEntitySelectable(entity))
                {
                    float entityX = entity.gamePosition.x;
                    float entityXOffset = entity.cameraOffset.x;
                    float cameraX = cameraObject.transform.localPosition.x;
                    float distanceFromCentered = Mathf.Abs(cameraX - (entityX + entityXOffset));
                    if (distanceFromCentered < closestDistance)
                    {
                        closestDistance = distanceFromCentered;
                        newIndex = entityIndex;
                    }
                }
                entityIndex++;
            }

            // On a new nearest entity, only the arrows, description and text follow.
            // moveCamera=false leaves the finger in control, and changeIndex=false leaves the
            // committed selection unchanged until release.
            if (newSelectedIndex != newIndex)
            {
                newSelectedIndex = newIndex;
                MoveCamera(newIndex, true, true, false, false);
                ShowRanksText(newIndex);
            }
        }
        // touchEnd:
        else if (touchPhase == (int)TouchPhase.Ended)
        {
            if (!validTouchDown)
                return;

            if (Mathf.Abs(relativeXDifference) < MinDistanceToConsiderAsDragging)
                return;

            if (newSelectedIndex == selectedEntityIndex || newSelectedIndex != -1)
            {
                // linear regression
                float linearRegression = LinearRegressionForSwipeCalc();
                if(Mathf.Abs(linearRegression) < 0.010f)
                {
                    Direction direction = (linearRegression > 0) ? Direction.Previous : Direction.Next;
                    ChangeSelectedEntity(direction);
                    return;
                }

                MoveCamera(newSelectedIndex, true, true, true);
                UpdateUI();
            }
        }
    }

    /// <summary>
    /// An entity is selectable only in the current ward and only when it is enabled for the current
    /// shift. Other difficulty values never match.
    /// </summary>
    private bool IsEntitySelectable(SelectableEntity entity)
    {
        if(currentWardIndex != entity.group)
        {
            return false;
        }

        if((currentDifficulty == Difficulty.Normal && entity.normalEnabled)
        || (currentDifficulty == Difficulty.Hard && entity.hardEnabled))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Samples past the thirtieth are dropped. LinearRegressionForSwipeCalc then declines a full
    /// buffer.
    /// </summary>
    private void AddTouchForSwipeCalc(float x)
    {
        if(touchesStored == MaxTouches)
        {
            return;
        }

        touchPositions[touchesStored] = x;
        touchTimes[touchesStored] = Time.timeSinceLevelLoad;
        touchesStored++;
    }

    private void ResetTouchesForSwipeCalc()
    {
        touchesStored = 0;
    }

    // https://www.omnicalculator.com/statistics/linear-regression
    private float LinearRegressionForSwipeCalc()
    {
        int point_amount = touchesStored;

        if(point_amount == MaxTouches || point_amount < 4)
        {
            return -1f;
        }

        float x_val = 0;
        float y_val = 0; 
        float square_x_val = 0;
        float xy_val = 0;
        float square_y_val = 0;

        for (int i = 0; i < point_amount; i++)
        {
            float x = touchPositions[i];
            float y = touchTimes[i];
            x_val += x;
            y_val += y;
            square_x_val += x * x;
            xy_val += x * y;
            square_y_val += y * y;            
        }

        return (point_amount * xy_val - x_val * y_val) / (point_amount * square_x_val - x_val * x_val);
    }

    private const float DoubleTapTime = 0.2f;
    public float timeSinceLastTap = 0f;

    /// <summary>
    /// On-screen button handler. Two taps within 0.2 seconds of unscaled time unlock every level
    /// and reload the scene. A single tap shows the instructions for one second. timeSinceLastTap
    /// holds the time of the previous tap.
    /// </summary>
    public void UnlockAllLevels()
    {
        if (Time.unscaledTime - timeSinceLastTap < DoubleTapTime)
        {
            Persistence.UnlockAllLevels();
            scnBase.GoToScene("scnLevelSelect");
        }
        else
        {
            MobileUnlockInstructions.gameObject.SetActive(true);
            DG.Tweening.DOVirtual.DelayedCall(1.0f, () => MobileUnlockInstructions.gameObject.SetActive(false));
        }

        timeSinceLastTap = Time.unscaledTime;
    }

    /// <summary>
    /// Runs after camera tweens have moved for the frame. Each foreground is offset by the camera x
    /// times parallaxFactor, and each ward foreground has its own anchor offset.
    /// </summary>
    private void LateUpdate()
    {
        float x = cameraObject.transform.localPosition.x;
        foreach (Transform transform in mainWardForegrounds)
        {
            transform.LocalMoveX(x * parallaxFactor);
        }

        svtWardForeground.LocalMoveX((x - 1380f) * parallaxFactor - 40f);
        abandonedWard.foreground.transform.LocalMoveX((x - 13409) * parallaxFactor - 40f);
    }

    void Start()
    {
        // LoadLevelData must run here, before the first Update, because everything that restores
        // the selection indexes selectableEntities.
        base.Start();

        nicoleAct5Blockage.gameObject.SetActive(false);

        LoadLevelData();

        halloweenMode = RDBase.IsHalloweenWeek();

        blitTransitionMaterial = simpleBlit.material;
        // height is the integer pixel scale, Screen.height / RDHeight rounded. The transition
        // texture's vertical tiling is set from the screen height divided by 198 times that scale.
        var height = Mathf.Round(Screen.height / RDBase.Vfx.RDHeight);
        blitTransitionMaterial.SetTextureScale(TransitionTexID, new Vector2(1f, Screen.height / (198 * height)));
        // The cutoff starts at 0, and GoToLevelSequence tweens it to 1 when a level is entered.
        blitTransitionMaterial.SetFloat(CutoffID, 0f);

        RDBase.Vfx.hudCameraOverlay.gameObject.SetActive(false);

        wrldCamera.backgroundColor = Color.black;

        // Gives each level character a scrChar with a custom animation, set up first as Samurai.
        // SetDifficulty on the first frame calls UpdateUI(true), whose refresh pass calls Setup
        // again with each level's own character.
        for (int i = 0; i < selectableEntities.Count; i++)
        {
            if(selectableEntities[i] is SelectableCharacter)
            {
                SelectableCharacter selChar = selectableEntities[i] as SelectableCharacter;

                scrChar character = selChar.gameObject.GetOrAddComponent<scrChar>();
                character.customAnimation = selChar.gameObject.AddComponent<CustomAnimation>();
                character.Setup(Character.Samurai, "neutral");
                selChar.animation = character;

                if (selChar.gameObject.name == "MD-1")
                {
                    museDashLevelRin = selChar;
                }
            }
        }

        athleteWard.ToggleEdega(false, 0f);

        train.rowContainer = trainMovement.transform;

        scene.transform.position = new Vector3(0f, RDUtils.RDFullNativeResolution(wrldCamera).y * 0.5f, 0f);

        RDBase.Vfx.MatchCanvasToCamera(canvas, wrldCamera);
        RDBase.Vfx.MatchCanvasToCamera(topUIcanvas, wrldCamera);
        // Moves the single AudioListener from the conductor to listenerObject, so there is never
        // more than one listener at a time.
        Destroy(conductor.gameObject.GetComponent<AudioListener>());
        listener = listenerObject.AddComponent<AudioListener>();

        RDRichPresence.Instance?.UpdatePresence();

        escapeArrowContainer.localScale = Vector3.zero;

        if (Persistence.GetLevelRank(Level.KnowYou).passed && !Persistence.GetLevelRank(Level.InsomniacHard).passed)
        {
            foreach (GameObject go in hospitalLights)
            {
                go.SetActive(false);
            }
        }

        Persistence.GiveLevelAchievements();

        SteamIntegration.StoreStats();

        // Parks the heart monitor one camera height below its anchor until it is shown.
        float monitorSize = heartMonitor.GetComponent<Canvas>().worldCamera.orthographicSize;
        heartMonitor.GetComponent<RectTransform>().AnchorPosY(-monitorSize);

        speechSource = ink.speechSource;

        saidFirstSpeech = false;
        firstSpeech = string.Empty;

        // Robots appear only while doingRobots holds. SetBackgroundAppearance tints them only when
        // this container is active.
        robotsContainer.SetActive(doingRobots);
    }

	void Update()
	{
        
		base.Update();

        // Mobile clock
        var time = DateTime.Now;
        // Uses the 12-hour clock. GetMeridiem picks the AM or PM label from the shift, not from
        // the real time alone.
        string hour = time.ToString("hh:mm");
        MobileClockTime.text = hour + " " + GetMeridiem(currentDifficulty);

        // The first frame does the restore work, because it needs every Start in the scene to have
        // finished and LoadLevelData to have filled the list.
        if (firstFrame)
        {

            firstFrame = false;

            // fade in room
            StartFadeIn();

            // Set level select to last played level

            //get character index
            int characterIndex = 0;

            justPlayedLevel = LevelSelector.LevelFromString(Persistence.GetLastPlayedLevel());
            var lastLevelName = scnBase.lastSceneName;
            cameFromBasementComputer = lastLevelName == "scnSleevePaint" || lastLevelName == "scnIanDesktop"; // We return to basement

            if (cameFromBasementComputer)
            {
                characterIndex = GetBasementComputerId();
            }
            else
            {
                bool isValidLevel;
                // Level.None and Intro are never valid. GongXi is valid only inside the Chinese
                // New Year window, Halloween only in Halloween week, and any level ranked -2
                // (locked) is invalid. An invalid level falls back to OrientalTechno, the first
                // level.
                switch(justPlayedLevel)
                {
                    case Level.None:
                    case Level.Intro:
                        isValidLevel = false;
                        break;
                    default:
                        isValidLevel = (justPlayedLevel != Level.GongXi || CheckCNY())
                                    && (justPlayedLevel != Level.Halloween || RDBase.IsHalloweenWeek())
                                    && (int)Persistence.GetLevelRank(justPlayedLevel) != -2;
                        break;
                }

                if (isValidLevel)
                {
                    RDBaseDllDummy.printem($"Last level was {justPlayedLevel}");
                }
                else
                {
                    RDBaseDllDummy.printem($"Last level was {justPlayedLevel} which is invalid, defaulting to Samurai Techno");
                    justPlayedLevel = Level.OrientalTechno;
                }

                characterIndex = GetCharacterIndexFromLevel(justPlayedLevel);
            }

            changingWard = false;

            // The ward is set from the restored entity before InstantiateCamera.
            // InstantiateCamera, unlike MoveCamera, does not set the ward itself.
            currentWardIndex = selectableEntities[characterIndex].group;

            if (currentWardIndex == 11) // In the void
            {
                playSongCall?.Kill(false);
                RDBaseDllDummy.printem("music is banned in the void");
            }

            // Returning from either basement computer scene always restores night shift. Otherwise
            // the shift is the one that owns the just-played level.
            Difficulty difficultySelected = (lastLevelName == "scnSleevePaint" || lastLevelName == "scnIanDesktop")
                ? Difficulty.Hard
                : GetDifficultyFromIndex(characterIndex);

            // Order matters. InstantiateCamera sets the index that selectedEntity reads.
            // SetDifficulty refreshes the characters, and its ShowRanksText call stores the first
            // narration. CheckForCutscene can set dontMovePaigeYet, which
            // MovePaigeToVendingMachine reads next.
            InstantiateCamera(characterIndex);
            SetDifficulty(difficultySelected);

            UpdateMusic(selectedEntity, true);
            MoveArrowsToEntity(selectedEntity);
            PrepareAthleteWardTransition();
            CheckForCutscene();
            PlaceJanitor();
            MovePaigeToVendingMachine(true);
            UnlockNightShiftLevel(selectedEntity as SelectableCharacter);

            if (halloweenMode)
            {
                mainWard.halloweenMode = true;
                svtWard.halloweenMode = true;

                if (currentWardIndex == 2)
                {
                    TriggerSVTWindowMan();
                }
            }
        }

        // Speaks the deferred first narration once no lock or ink panel would talk over it.
        if (!firstFrame
         && !string.IsNullOrEmpty(firstSpeech)
         && !controlsAreLocked
         && !rdInk.visible
         && !saidFirstSpeech)
        {
            SayCurrentEntity(firstSpeech);
            saidFirstSpeech = true;
        }

        // Enter is read even when controls are locked. PerformEntityAction repeats the lock checks
        // itself.
        if (RDInput.anyPlayerPress)
        {
            EnterAction();
        }

        if (!controlsAreLocked)
        {
            if (RDInput.leftPress)
                LeftArrowAction();

            if (RDInput.rightPress)
                RightArrowAction();

            if (RDInput.upPress)
                UpArrowAction();

            if (RDInput.downPress)
                DownArrowAction();

            if (RDInput.cancelPress)
            {
                if (!pauseMenu.showing)
                {
                    ShowPauseMenu();
                }
            }

            // While the pause menu is open, hold-repeat, touch input and quote ticks are all
            // skipped for the frame.
            if (pauseMenu.showing)
                return;

            // Tracks how long left or right is held, by key or on-screen button, for auto-repeat
            // and for the Headache dialogue.
            if (RDInput.rightIsPressed || RDInput.leftIsPressed || IsAnyTouchButtonDown()) // for advancing through levels
            {
                keyTime += Time.deltaTime;
                if (!annoyedDialogueIsRunning)
                {
                    keyAnnoyedTime += Time.deltaTime;
                }

                if (keyTime >= 0.45f)
                {
                    if (RDInput.rightIsPressed || rightArrowButtonDown)
                        ChangeSelectedEntity(Direction.Next);
                    else if (RDInput.leftIsPressed || leftArrowButtonDown)
                        ChangeSelectedEntity(Direction.Previous);

                    keyTime -= 0.05f;
                }

                // After 5 seconds of continuous holding, outside ward 11, the Headache dialogue
                // and its achievement trigger. keyAnnoyedTime is reset even if that dialogue is
                // already running.
                if (keyAnnoyedTime >= 5f && currentWardIndex != 11)
                {
                    if (!annoyedDialogueIsRunning)
                    {
                        Narration.StopSpeaking();
                        Narration.ToggleNavigationMessages(false);
                        annoyedDialogueIsRunning = true;
                        rightArrowButtonDown = false;
                        leftArrowButtonDown = false;

                        ink.Run("Headache", () =>
                        {
                            annoyedDialogueIsRunning = false;
                        });
                        Persistence.UnlockAchievement(Achievement.LevelSelectHeadache);
                    }

                    keyAnnoyedTime = 0f;
                    RDBaseDllDummy.printem("Annoyed Time!");
                }
            }
            else
            {
                // Releasing every direction stops a running Headache dialogue and restores the
                // navigation messages.
                if (annoyedDialogueIsRunning)
                {
                    Narration.ToggleNavigationMessages(true);
                    annoyedDialogueIsRunning = false;
                    ink.Stop(false);
                }

                keyAnnoyedTime = 0;
                keyTime = 0f;
            }

            if (RDInput.cancelRelease)
            {
                escapeArrowContainer.localScale = Vector3.zero;
                escapeArrowFill.DOKill();
            }
        }

        // Outside the lock check on purpose: controls stay locked while the art canvas shows, and
        // this path fades to black, hides it, fades back and unlocks.
        if (RDInput.cancelPress && showingArtCanvas)
        {
            showingArtCanvas = false;
            artCanvasFade.DOColor(Color.black, 0.5f).OnComplete(() =>
            {
                uiArtCanvasContainer.SetActive(false);
                artCanvasFade.DOColor(Color.clear, .5f).OnComplete(() => controlsAreLocked = false);
            });
        }

        // Cancel closes the heart monitor unless a level is already being entered. The monitor's
        // callback unlocks controls and restores the arrows and description.
        if (RDInput.cancelPress && heartMonitor.visible && !heartMonitor.goingToLevel)
        {
            RDBase.Vfx.SpotlightOpenAllTheWay(1f, false, RDUtils.GetMixerGroup("StoryLevelSelect"));
            LevelSelectPlaySound("sndPagerClose");
            KeyInfoPanel.instance.UpdateShortcutsRow(null);
            heartMonitor.Hide(delegate
            {
                controlsAreLocked = false;
                SetDifficultyArrowsVisible(true);
                ShowPatientQuote(false);
                description.enabled = true;
            });
            arrowsShouldBeVisible = true;
            SayCurrentEntity(lastEntityNarration);
        }

        TouchUpdate();

        // While the patient quote types, a tick plays each time the cooldown runs out. Random
        // pitch and volume give it variety.
        if (soundTriggerTimer > 0)
        {
            soundTriggerTimer -= Time.unscaledDeltaTime;
        }
        else if (isPatientQuoteAnimating)
        {
            speechSource.pitch = RXRandom.Range(0.97087383f, 1.03f);
            speechSource.volume = RXRandom.Range(0.91f, 1.10f) * scrConductor.GlobalOtherSoundVolume;
            speechSource.Play();
            soundTriggerTimer = soundTriggerCooldown + RXRandom.Range(-0.005f, 0.005f);
        }
	}

    Tween rinMoveTween;

    private bool rinStartingFromExit = false;

    #region Movement
    /// <summary>
    /// Steps to the next or previous entity that is enabled for the current shift and in the
    /// current ward. Disabled entries are skipped by recursing with a growing offset. Adding the
    /// count keeps the index non-negative: with 50 entities at index 0, Previous gives (0 - 1 + 50)
    /// % 50 = 49.
    /// </summary>
    void ChangeSelectedEntity(Direction direction, int recursiveValue = 0)
    {
        int selectableEntitiesCount = selectableEntities.Count;
        int newIndex = recursiveValue;
        // Despite its name, this value becomes a pitch shift: half a semitone down for Previous,
        // up for Next, and zero for objects that are not transitions.
        float pan = 0;
        switch (direction)
        {
            case Direction.Previous:
                newIndex = (selectedEntityIndex - 1 + selectableEntitiesCount + recursiveValue) % selectableEntitiesCount;
                pan = -0.5f;
                switch (currentDifficulty)
                {
                    case Difficulty.Normal:
                        if (!selectableEntities[newIndex].normalEnabled
                            || selectableEntities[newIndex].group != currentWardIndex)
                        {
                            // search for the selectableEntity with selectableEntity.normalEnabled = true and previous to the last selected
                            ChangeSelectedEntity(direction, recursiveValue - 1);
                            return;
                        }

                        break;
                    case Difficulty.Hard:
                        if (!selectableEntities[newIndex].hardEnabled
                            || selectableEntities[newIndex].group != currentWardIndex)
                        {
                            // search for the selectableEntity with selectableEntity.hardEnabled = true and previous to the last selected
                            ChangeSelectedEntity(direction, recursiveValue - 1);
                            return;
                        }

                        break;
                }
                break;
            case Direction.Next:
                newIndex = (selectedEntityIndex + 1 + selectableEntitiesCount + recursiveValue) % selectableEntitiesCount;
                pan = 0.5f;
                switch (currentDifficulty)
                {
                    case Difficulty.Normal:
                        if (!selectableEntities[newIndex].normalEnabled
                            || selectableEntities[newIndex].group != currentWardIndex)
                        {
                            // search for the selectableEntity with selectableEntity.normalEnabled = true and next to the last selected
                            ChangeSelectedEntity(direction, recursiveValue + 1);
                            return;
                        }

                        break;
                    case Difficulty.Hard:
                        if (!selectableEntities[newIndex].hardEnabled
                            || selectableEntities[newIndex].group != currentWardIndex)
                        {
                            // search for the selectableEntity with selectableEntity.hardEnabled = true and next to the last selected
                            ChangeSelectedEntity(direction, recursiveValue + 1);
                            return;
                        }

                        break;
                }
                break;
        }
        var currentSelectable = selectableEntities[newIndex];

        string sound = "sndSelectPatient";

        // Picks the sound from the object's action: a ward sound for any transition, specific
        // sounds for the basement computer, janitor and vending machine event, and a generic
        // object sound otherwise.
        if (currentSelectable is SelectableObject)
        {
            SelectableObject obj = (currentSelectable as SelectableObject);
            var action = obj.action;

            if(action.StartsWith(TransitionKey))
            {
                sound = "sndSelectWard";
            }
            else
            {
                pan = 0;
                switch(action)
                {
                    case BasementComputer:
                        sound = "sndSelectSleevePaint";
                        break;
                    case talkToJanitorId:
                        sound = "sndSelectJanitor";
                        break;
                    case vendingMachinePaigeActionId:
                        sound = "sndSelectEvent";
                        break;
                    default:
                        sound = "sndSelectObject";
                        break;
                }
            }
        }

        lockedLevelPresses = 0; // reset mashing counter so you don't get the dialogue anymore
        LevelSelectPlaySound(sound, 1f, RDUtils.PitchSemitonesToPercent(pan));
        MoveCamera(newIndex);
        UpdateUI();
    }

    /// <summary>
    /// Refreshes everything that depends on the selection: the text, character appearances, the
    /// weightlifter cabinet, the two doors and the music. With refreshCharacters set, the
    /// characters are rebuilt and the office door call gets 999 times 0.5 instead of 0.5.
    /// </summary>
    void UpdateUI(bool refreshCharacters = false)
    {
        ShowRanksText(selectedEntityIndex);
        UpdateCharacters(false, refreshCharacters);

        float time = !refreshCharacters ? 1f : 999f;
        rwCabinet.Play(selectedEntity.id == RhythmWeightlifter ? "AthleteWard_RW_on" : "AthleteWard_RW_off", true);

        // Doors
        mainWard.SetOfficeDoorOpened(selectedEntity.id is paigeChairName or "3-X", time * 0.5f);
        mainWard.SetBasementDoorOpened(selectedEntity.id == GoToBasement, 1f);

        UpdateMusic(selectedEntity);
    }

    /// <summary>
    /// Music by ward. Group 10 plays a theme for three entities, otherwise the tutorial song until
    /// HaileyDuet is passed, and fades to silence after that. Group 11 cuts the music at once. In
    /// other wards the song only changes on entering, and not for the SVT entrance and exit.
    /// </summary>
    public void UpdateMusic(SelectableEntity entity, bool changedArea = false)
    {
        if (entity == null)
            return;
        
        if (entity.group == 10)
        {
            if (entity.id is "6-2" or "6-X" or "7-1")
            {
                PlaySong("sndMarksTheme", 55, 3);
            }
            else if (!RDUtils.Passed(Level.HaileyDuet))
            {
                PlaySong("sndTutorial", 88);
            }
            else
            {
                conductor.FadeSong(0f, 2f);
            }
        }
        else if (entity.group == 11)
        {
            conductor.FadeSong(0f, 0f);
        }
        else if (changedArea)
        {
            if(entity.id != ExitSVTWard && entity.id != GoToSVTWard)
            {
                PlaySong("sndTutorial", 88, 0f);
            }
        }

        // After entering a ward where nothing is playing, the silent song "sndNone" is started at
        // 88 BPM.
        if (changedArea)
        {
            if (!conductor.IsSongPlaying())
                PlaySong("sndNone", 88);
        }
    }

    /// <summary>
    /// Applies each level character's look for the current shift and updates the walking
    /// characters. Only characters that have a level at this difficulty are restyled.
    /// </summary>
    void UpdateCharacters(bool isLevelUnlock, bool refreshCharacters = false)
    {
        foreach (WalkingSelectableCharacter character in walkingCharacters)
            character.UpdateCharacter(selectedEntity.id, refreshCharacters, currentDifficulty == Difficulty.Normal);
        
        LevelState levelState;

        for (int i = 0; i < selectableEntities.Count; i++)
        {
            SelectableEntity entity = selectableEntities[i];

            if(entity is SelectableCharacter)
            {
                SelectableCharacter character = entity as SelectableCharacter;
                if (character.levels.ContainsKey(currentDifficulty))
                {
                    levelState = Persistence.GetStateFromLevel(character.levels[currentDifficulty]);
                    ChangeCharacterAppearance(i, levelState, isLevelUnlock, refreshCharacters);

                    if (character.id == "X-WOT" && levelState != LevelState.NotAvailable)
                    {
                        character.animation.shaderData.borderColor = Color.clear;
                    }
                }

                // levels always has all three difficulty keys, because LoadLevelData fills missing
                // ones with None, so this lookup cannot miss.
                if (character.levels[Difficulty.Normal] == Level.RhythmWeightlifter)
                {
                    var passedAF = RDUtils.Passed(Level.AthleteFinale);
                    var isHard = currentDifficulty == Difficulty.Hard;
                    // The cabinet runs only on day shift after AthleteFinale is passed. Otherwise
                    // it is covered by the tarp, which shows a sign only on night shift, and the
                    // low-pass filter drops from 2800 Hz to 700 Hz.
                    var activateRW = passedAF && !isHard;
                    rwCabinetTarp.SetActive(!activateRW);
                    rwCabinet.gameObject.SetActive(activateRW);

                    rwCabinetTarp.GetComponent<tk2dSpriteAnimator>().Play(passedAF && isHard
                                                                    ? "AthleteWard_RW_covered"
                                                                    : "AthleteWard_RW_coveredNoSign", true);

                    rwLowpassFilter.cutoffFrequency = activateRW
                                                    ? 2800f 
                                                    : 700f;
                }
            }
        }
    }

    /// <summary>
    /// Builds and applies the outline, overlay and opacity shader for one level character and any
    /// companion characters. When refreshing, it also creates and positions the companions and sets
    /// each character's expression.
    /// </summary>
    void ChangeCharacterAppearance(int levelIndex, LevelState levelState, bool isLevelUnlock = false, bool refreshCharacters = false)
    {
        if (!(selectableEntities[levelIndex] is SelectableCharacter))
        {
            return;
        }

        SelectableCharacter character = selectableEntities[levelIndex] as SelectableCharacter;

        // A passed StevensonsTango and a passed HaileyDuet replace the metadata list with fixed
        // characters.
        Character[] charactersToSpawn = currentDifficulty == Difficulty.Hard ? character.charactersHard : character.charactersNormal;

        if(character.levels[currentDifficulty] == Level.StevensonsTango && levelState == LevelState.Passed)
        {
            charactersToSpawn = new Character[] { Character.MrStevensonTango };
        }

        if(character.levels[currentDifficulty] == Level.HaileyDuet && levelState == LevelState.Passed)
        {
            charactersToSpawn = new Character[] { Character.Boy, Character.Girl };
        }

        RDShaderProperties shader = new RDShaderProperties();

        // Local helper run at the end, once the shader values are final. On a level unlock it
        // tweens toward them over one second. Otherwise it assigns them directly.
        void ApplyShader(scrChar lvlChar)
        {
            // shader properties are struct and therefore are not pointers to the same class, re-apply 
            RDShaderProperties sd = lvlChar.shaderData;
            if (isLevelUnlock && lvlChar)
            {
                DOTween.To(() => sd.overlayColor, x => sd.overlayColor = x, shader.overlayColor, 1.0f);
                DOTween.To(() => sd.borderColor, x => sd.borderColor = x, shader.borderColor, 1.0f);
                DOTween.To(() => sd.opacity, x => sd.opacity = x, shader.opacity, 1.0f);
            }
            else
            {
                lvlChar.shaderData = shader;
            }
        }

        shader.outline = 1;

        var rank = Persistence.GetLevelRank(character.levels[currentDifficulty]);
        // NotAvailable and Passed share a black border with no overlay. Any other state gets the
        // locked outline colour and a solid black overlay.
        if (levelState == LevelState.NotAvailable)
        {
            shader.borderColor = Color.black;
            shader.overlayColor = Color.clear;
        }
        else if (levelState == LevelState.Passed)
        {
            shader.borderColor = Color.black;
            shader.overlayColor = Color.clear;
        }
        else
        {
            shader.borderColor = gc.levelSelect_lockedLevelTextOutline;
            shader.overlayColor = Color.black;
        }

        // A character disabled for the current shift is made fully transparent, border included,
        // but stays in the scene.
        if (currentDifficulty == Difficulty.Normal)
        {
            if(!character.normalEnabled)
            {
                shader.opacity = 0;
                shader.borderColor = shader.borderColor.WithAlpha(0);
            }
        }
        else
        {
            if(!character.hardEnabled)
            {
                shader.opacity = 0;
                shader.borderColor = shader.borderColor.WithAlpha(0);
            }
        }

        if (charactersToSpawn[0] == Character.Cranky && levelState != LevelState.NotAvailable)
        {
            shader.borderColor = Color.clear;
        }

        bool characterIsSelected = levelIndex == selectedEntityIndex;
        bool isGroupOfCharacters = charactersToSpawn.Length > 1;

        // Group 5 characters are parented to the train rows so they move with the train. All
        // others go under verticalMovement.
        var parent = character.group == 5 ? trainMovement.transform : verticalMovement.transform;

        // Slot 0 is always character.animation, so a group of 3 needs 2 child slots. Old children
        // are destroyed before new ones are created.
        if (refreshCharacters)
        {
            if(character.childAnimations.Length > 0)
            {
                foreach(var childAnimation in character.childAnimations)
                {
                    Destroy(childAnimation.gameObject);
                }
            }

            var childAnimationCount = isGroupOfCharacters ? charactersToSpawn.Length - 1 : 0;
            character.childAnimations = new scrChar[childAnimationCount];
        }

        for (int number = 0; number < charactersToSpawn.Length; number++)
        {
            Character charToSpawn = charactersToSpawn[number];

            // In Halloween mode, the Samurai of any character that owns OrientalTechno is swapped
            // for the pirate version.
            if (halloweenMode && charToSpawn == Character.Samurai
                && character.levels.Values.Contains(Level.OrientalTechno))
            {
                charToSpawn = Character.SamuraiPirate;
            }

            scrChar currentCharacter;
            if (number > 0)
            {
                if(refreshCharacters)
                {
                    currentCharacter = scrChar.Create(charToSpawn, "neutral");
                    currentCharacter.transform.SetParent(parent, true);
                    currentCharacter.transform.position = character.gameObject.transform.position;
                    character.childAnimations[number - 1] = currentCharacter;
                }
                else
                {
                    currentCharacter = character.childAnimations[number - 1];
                }
                
            }
            else
            {
                currentCharacter = character.animation;
            }

            currentCharacter.shaderDataSource = currentCharacter;

            Transform currentCharacterTransform = currentCharacter.transform;
            if(refreshCharacters)
            {
                // Groups of fewer than four, and the Helping Hands group, sit on an ellipse with
                // radius 16 (34 for Helping Hands) and y squashed to 0.6. Three characters land at
                // about (16, 0), (-8, 8.3) and (-8, -8.3). Sorting by -y draws the lower ones in
                // front.
                if (isGroupOfCharacters)
                {
                    bool isHelpingHandsCharacterGroup = levelIndex == GetCharacterIndexFromLevel(Level.HelpingHands);
                    if (charactersToSpawn.Length < 4 || isHelpingHandsCharacterGroup)
                    {
                        var radius = 16f;
                        if (isHelpingHandsCharacterGroup)
                        {
                            radius = 34;
                        }
                        
                        var rad = (2 * Mathf.PI) / charactersToSpawn.Length * number;
                        var x = Mathf.Cos(rad) * radius;
                        var y = Mathf.Sin(rad) * radius * 0.6f;
                        var offset = new Vector2(x, y);
                        currentCharacterTransform.position = character.gamePosition + offset;
                        currentCharacter.shaderRenderer.sortingOrder = -Mathf.RoundToInt(y);
                    }
                    else
                    {
                        // Four or more form a diagonal line centred on the entity in steps of (11,
                        // 4). Four give offsets from (-22, -8) to (11, 4). Each later character is
                        // darkened by number*0.5/count, so 0, 0.125, 0.25 and 0.375, and is drawn
                        // further back.
                        var offset = new Vector2(11f, 4f);
                        var extraOffset = offset * number - offset * charactersToSpawn.Length / 2;
                        currentCharacterTransform.position = character.gamePosition + extraOffset;
                        var value = number * (0.5f / charactersToSpawn.Length);
                        currentCharacter.sprite.color = Color.white - new Color(value, value, value, 0);
                        currentCharacter.sprite.SortingOrder = -number;
                    }
                }
                else
                {
                    currentCharacterTransform.position = character.gamePosition;
                }
            }

            var expressions = GC.characterExpressions[charToSpawn];

            currentCharacter.neutralAnimName = "neutral";
            
            var specialLevel = character.levels[currentDifficulty];
            // Some levels override the expression set. AthleteTherapy instead moves the Miner
            // walker onto this character's spot until Freezeshot is passed.
            switch (specialLevel)
            {
                case Level.Unreachable:
                    expressions = new CharacterExpressionGroup("barely", "barely", "jammin", "jammin");
                    break;
                
                case Level.Murmurs:
                    expressions = new CharacterExpressionGroup("guitar", "guitar", "guitar", "guitar");
                    break;
                
                case Level.FreezeshotH:
                    expressions = new CharacterExpressionGroup("cast_neutral", "cast_neutral", "cast_neutral", "cast_neutral");
                    break;
                
                case Level.AthleteTherapy:
                    foreach (WalkingSelectableCharacter walkingSelectableCharacter in walkingCharacters)
                    {
                        if (walkingSelectableCharacter.character == Character.Miner && !RDUtils.Passed(Level.Freezeshot))
                        {
                            walkingSelectableCharacter.transform.position = character.gamePosition;
                        }
                    }
                    break;
            }
            
            // A perfected StevensonsTango makes the passed expression the idle animation.
            if (specialLevel == Level.StevensonsTango)
            {
                var tangoRank = RDUtils.GetRank(Level.StevensonsTango);
                if (tangoRank.perfected)
                {
                    currentCharacter.neutralAnimName = expressions.expressionPassed;
                }
            }
            
            string expressionToPlay = expressions.GetExpression(levelState, rank);
            
            // A refresh sets every character up again. Otherwise only the selected character
            // changes expression, and only when it differs from the current one.
            if(refreshCharacters)
            {
                currentCharacter.Setup(charToSpawn, expressionToPlay);
            }
            else
            {
                if (characterIsSelected && !currentCharacter.IsCurrentExpression(expressionToPlay))
                {
                    currentCharacter.PlayExpression(expressionToPlay);
                }
            }
        }

        ApplyShader(character.animation);
        if (isGroupOfCharacters)
        {
            foreach (scrChar childAnimation in character.childAnimations)
            {
                ApplyShader(childAnimation);
            }
        }
    }
    #endregion

    #region Rin
    /// <summary>
    /// Runs the entrance Rin between the main ward and the collab room, with start, target and
    /// height taken from positions cached by RinInit. Modes 1 and 3 snap her to the start and
    /// switch to the neutral pose within rinDist of the target. Modes 0 and 2 play the run
    /// animation and hide the level Rin. Transitions use modes 0 and 2 during the fade-out, then
    /// mode 1 or 3 on arrival.
    /// </summary>
    void MoveRin(int mode, float duration)
    {
        if(!rinInit) { RinInit(); }

        float startX = 0;
        float destX = 0;
        float moveY = 0;

        switch(mode)
        {
            case 0:
            {
                // to main ward, from any level
                startX = rinStartX;
                destX = rinStartX + 59;
                moveY = rinStartY;
            } break;
            case 1:
            {
                // to MD room, from main ward
                startX = rinDoorX;
                destX = rinLevelX;
                moveY = rinLevelY;
            } break;
            case 2:
            {
                // to main ward, from MD level
                startX = rinLevelX;
                destX = rinDoorX;
                moveY = rinLevelY;
            } break;
            case 3:
            {
                // to MD level, from main ward
                startX = rinStartX + 59;
                destX = rinStartX;
                moveY = rinStartY;
            } break;
        }

        if(rinMoveTween != null) { rinMoveTween.Kill(false); }

        bool firstCase = (mode == 1 || mode == 3);

        if(firstCase || rinStartingFromExit)
        {
            museDashEntranceRin.transform.MoveX(startX);

            rinStartingFromExit = false;
        }

        museDashEntranceRin.visible = true;
        // Faces Rin in the direction of travel: positive x scale when moving right.
        museDashEntranceRin.transform.ScaleX((destX > startX) ? 1 : -1);
        museDashEntranceRin.transform.MoveY(moveY);
        rinMoveTween = museDashEntranceRin.transform.DOMoveX(destX, duration).SetEase(Ease.OutSine);

        if (!firstCase)
        {
            museDashEntranceRin.PlayExpression("runNoShadow", false);
            museDashLevelRin.gameObject.SetActive(false);
        }
        else
        {
            rinMoveTween.OnUpdate(() => 
            { 
                if (Mathf.Abs(museDashEntranceRin.transform.position.x - destX) <= rinDist)
                {
                    museDashEntranceRin.transform.ScaleX(1);
                    museDashEntranceRin.PlayExpression("neutral");
                }
            });
        }
    }

    float rinStartX;
    float rinStartY;
    float rinDoorX;
    float rinLevelX;
    float rinLevelY;
    bool rinInit;

    const float rinDist = 14f;

    /// <summary>
    /// Cached lazily on the first MoveRin. It expects both the ExitMuseDashRoom and "MD-1" entities
    /// to exist. After any of the three collab levels, the first move snaps Rin to its start
    /// position.
    /// </summary>
    void RinInit()
    {
        museDashEntranceRin.Setup(Character.Rin, "neutral");  
        
        rinStartX = museDashEntranceRin.transform.position.x;
        rinStartY = museDashEntranceRin.transform.position.y;

        rinDoorX = FindSelectableEntity(ExitMuseDashRoom).gamePosition.x;

        Vector2 rinLevelPos = FindSelectableEntity("MD-1").gamePosition;
        rinLevelX = rinLevelPos.x;
        rinLevelY = rinLevelPos.y;

        rinStartingFromExit = justPlayedLevel == Level.BlackestLuxuryCar
                                || justPlayedLevel == Level.TapeStopNight
                                || justPlayedLevel == Level.The90sDecision;

        rinInit = true;
    }
    #endregion

    #region Ranks and Text
    /// <summary>
    /// Builds two strings for the entity at index: the rich-text description shown on screen
    /// (textToEnglish) and the plain narration (text). The first call after load stores the
    /// narration for Update to speak later. Later calls speak it at once.
    /// </summary>
    void ShowRanksText(int index)
    {
        string text = string.Empty;
        string textToEnglish = "";
        string wardID = currentDifficulty == Difficulty.Normal ? "day" : "night";

        #region Character
        if (selectableEntities[index] is SelectableCharacter)
        {
            SelectableCharacter selectable = selectableEntities[index] as SelectableCharacter;
            Level level = selectable.levels[currentDifficulty];
            var tempDifficulty = currentDifficulty;
            Rank rank = Persistence.GetLevelRank(GetLevelWithIndexAndDifficulty(index, tempDifficulty));

            SetDifficultyArrowsVisible(true);

            // Rank -2 is treated as locked. The description shows an optional bonus or collab tag
            // and the locked label. It then shows the level's unlock condition when a
            // "levelSelect.condition.<level>" string exists, or a generic night-shift condition on
            // Hard.
            if ((int)rank == -2) // if locked
            {
                string lockedString = RDString.Get("levelSelect.locked");
                text = RDString.Get("narration.lockedLevel").Replace("[locked]", lockedString);
                if (selectable.isBonus)
                {
                    textToEnglish += $"<color={highlightColor}>{RDString.Get("levelSelect.bonus")}</color>";
                    text += RDString.Get("narration.bonus");
                }
                else if (selectable.isCollab)
                {
                    textToEnglish += $"<color={highlightColor}>{RDString.Get("levelSelect.collab.long")}</color>";
                    text += RDString.Get("narration.collab");
                }
                textToEnglish += "\n\n";
                textToEnglish += lockedString;
                string condition = RDString.GetWithCheck($"levelSelect.condition.{level}", out bool exists);
                if (exists)
                    textToEnglish += $"\n<color={levelNameColor}>{condition}</color>";
                else if (currentDifficulty == Difficulty.Hard)
                    textToEnglish += $"\n<color={levelNameColor}>{RDString.Get("levelSelect.nightShiftCondition")}</color>";

                text = text.Replace("[levelId]", string.Empty).Replace("[levelName]", string.Empty);
            }
            else
            {
                string levelID = $"<color={idColor}>{GC.levelMetadata[level].id}</color>";
                string levelName = RDString.Get("levelSelect." + level);

                string levelNameColoredText = $"{levelID} {levelName}";

                // Only one tag is shown, checked in this order: bonus, intermission (not for
                // StevensonsTango), collab, boss, and otherwise none.
                if (selectable.isBonus)
                {
                    textToEnglish += $"<color={highlightColor}>{RDString.Get("levelSelect.bonus")}</color>";
                    text += RDString.Get("narration.bonus");
                }
                else if (selectable.isIntermission && level != Level.StevensonsTango)
                {
                    textToEnglish += $"<color={highlightColor}>{RDString.Get("levelSelect.intermission")}</color>";
                    text += RDString.Get("narration.intermission");
                }
                else if (selectable.isCollab)
                {
                    textToEnglish += $"<color={highlightColor}>{RDString.Get("levelSelect.collab.long")}</color>";
                    text += RDString.Get("narration.collab");
                }
                else if (selectable.isBossLevel)
                {
                    textToEnglish += $"<color={highlightColor}>{RDString.Get("levelSelect.boss").Replace("[tier]", "").Trim()}</color>";
                    text += RDString.Get("narration.boss");
                }
                else
                {
                    text += RDString.Get("narration.level");
                }

                // Spells the level id one character at a time for narration. "2-B1" becomes "2 - B
                // 1", and the dash is then replaced by the localized word.
                string levelIdNarration = string.Join<char>(" ", GC.levelMetadata[level].id);
                levelIdNarration = levelIdNarration.Replace("-", RDString.Get("narration.level.dash"));
                text = text.Replace("[levelId]", levelIdNarration);
                text = text.Replace("[levelName]", levelName.Replace('\n', ' '));

                textToEnglish += "\n\n";

                textToEnglish += $"<color={levelNameColor}>{levelNameColoredText}</color>";
                // The arrow outline follows the level state. A passed boss level uses the perfect
                // colour even when it is not perfected.
                switch (Persistence.GetStateFromLevel(selectable.levels[tempDifficulty]))
                {
                    case LevelState.NotPassed:
                        ChangeTextOutline(gc.levelSelect_notPassedLevelTextOutline);
                        ChangeArrowsOutline(gc.levelSelect_notPassedLevelTextOutline);
                        break;
                    case LevelState.NotAvailable:
                        ChangeTextOutline(gc.levelSelect_lockedLevelTextOutline);
                        ChangeArrowsOutline(gc.levelSelect_lockedLevelTextOutline);
                        break;
                    case LevelState.Passed:
                        if (rank.perfected || selectable.isBossLevel)
                        {
                            ChangeTextOutline(gc.levelSelect_perfectLevelTextOutline);
                            ChangeArrowsOutline(gc.levelSelect_perfectLevelTextOutline);
                        }
                        else
                        {
                            ChangeTextOutline(gc.levelSelect_passedLevelTextOutline);
                            ChangeArrowsOutline(gc.levelSelect_passedLevelTextOutline);
                        }

                        break;
                }

                textToEnglish += "\n";

                // Rank -1 reads "incomplete" for boss and bonus levels and "unplayed" otherwise.
                // Boss levels then report perfect, completed without checkpoints, or completed.
                // Other levels show the rank in gold, white or grey, plus the pass condition when
                // an unpassed level is not a bonus.
                if ((int)rank == -1)
                {
                    string unplayed = (selectable.isBossLevel || selectable.isBonus)
                                        ? "levelSelect.incomplete"
                                        : "levelSelect.unplayed";
                    textToEnglish += RDString.Get(unplayed);
                }
                else if ((int)rank != -2)
                {
                    if (selectable.isBossLevel)
                    {
                        if (rank.perfected)
                        {
                            textToEnglish +=
                                $"<color={perfectColor}>{RDString.Get("levelSelect.perfect")}</color>";
                        }
                        else if (rank.noCheckpoints)
                        {
                            textToEnglish += RDString.Get("levelSelect.completedNoCheckpoints");
                        }
                        else
                        {
                            textToEnglish += RDString.Get("levelSelect.completed");
                        }
                    }
                    else
                    {
                        string color = rank.perfected
                                        ? perfectColor
                                        : rank.passed
                                        ? "white"
                                        : failedColor;
                        textToEnglish += RDString.Get("levelSelect.rank").Replace("[rank]", $"<color={color}>{rank}</color>");
                        if (!rank.passed && !selectable.isBonus)
                        {
                            textToEnglish +=
                                $"\n<color={highlightColor}>{RDString.Get("levelSelect.passCondition")}</color>";
                        }
                    }
                }
            }

            if (level == Level.Lesmis && halloweenMode)
            {
                // Range(0, 4) returns 0 to 3, so the second shadow plays one time in four.
                if (UnityEngine.Random.Range(0, 4) == 3)
                {
                    mainWard.halloweenShadow.Play("Shadow2", true);
                }
                else
                {
                    mainWard.halloweenShadow.Play("Shadow1", true);
                }
            }
        }
        #endregion

        #region Object
        else // Object
        {
            SelectableObject selectable = selectableEntities[index] as SelectableObject;
            bool character = false;
            if (selectable.id.StartsWith(talkToJanitorName))
            {
                var janitorName = RDString.Get($"levelSelect.{talkToJanitorName}");
                textToEnglish = janitorName;
                text += RDString.Get("narration.special").Replace("[name]", janitorName);
            }
            else if (selectable.id == paigeChairName || selectable.id == vendingMachinePaigeName ||
                selectable.id == artCanvasName || selectable.id.StartsWith("VoidItem"))
            {
                var anomalyName = RDString.Get($"levelSelect.{selectable.id}");
                textToEnglish = anomalyName;
                if (selectable.id == vendingMachinePaigeName)
                {
                    text += RDString.Get("narration.storyEvent").Replace("[name]", anomalyName);
                }
                else
                {
                    text = RDString.Get("narration.special").Replace("[name]", anomalyName);
                }
            }
            else if (selectable.id == BasementComputer)
            {
                // The second destination's details string depends on the saved login flag, giving
                // variant 1 or 2. When returning from either computer scene, the row matching that
                // scene is preselected once. The paint sprite shows only while row 0 is chosen.
                int sleevePaintLogin = 1;
                if (Persistence.GetIanDesktopLogin())
                    sleevePaintLogin = 2;

                selectedVerticalDestinations = new List<LevelSelectDestination> {
                    new LevelSelectDestination(SleevePaint, RDString.Get("levelSelect.SleevePaint"), RDString.Get("levelSelect.SleevePaint.details")),
                    new LevelSelectDestination(IanDesktop, RDString.Get("levelSelect.IanDesktop"), RDString.Get($"levelSelect.IanDesktop.details.{sleevePaintLogin}"))
                };

                if (cameFromBasementComputer)
                {
                    cameFromBasementComputer = false;
                    selectedVerticalIndex = (scnBase.lastSceneName == "scnIanDesktop") ? 1 : 0;
                }

                var destination = selectedVerticalDestinations[selectedVerticalIndex];
                textToEnglish = destination.title;
                textToEnglish += $"\n<color={levelNameColor}>{destination.subtitle}</color>";

                character = selectedVerticalDestinations.Count > 1;

                sleveePaintSprite.SetActive(selectedVerticalIndex == 0);
                text = RDString.Get("narration.special").Replace("[name]", destination.title)
                        + RDString.Get("narration.shortPause") + destination.subtitle
                        + RDString.Get("narration.shortPause") + RDString.Get("narration.unavailable");
            }
            else if (selectable.id == MainElevator)
            {
                // The records room is always listed. The void is added only after Bitterness is
                // passed, so a single-row list hides the arrows.
                const string recordsRoomDestination = ExitRecordsRoom;
                const string voidDestination = ExitVoid;
                selectedVerticalDestinations = new List<LevelSelectDestination> {
                    new LevelSelectDestination(recordsRoomDestination, RDString.Get("levelSelect.act6"), RDString.Get("levelSelect.GoToRecordsRoom.day")), // A6: Records Room
                };
                if (RDUtils.Passed(Level.Bitterness))
                {
                    selectedVerticalDestinations.Add(new LevelSelectDestination(voidDestination, RDString.Get("levelSelect.finale"), RDString.Get("levelSelect.GoToVoid.day"))); // The Void
                }


                var destination = selectedVerticalDestinations[selectedVerticalIndex];

                var separator = RDString.Get("levelSelect.floorSeparatorString");
                textToEnglish = string.Empty;

                // The chosen floor is drawn in the id colour and the others in a dim green,
                // separated by the localized separator. Two blank lines then lead into the
                // subtitle.
                for (int i = 0; i < selectedVerticalDestinations.Count; i++)
                {
                    var location = selectedVerticalDestinations[i].title;
                    textToEnglish += $"<color={((selectedVerticalIndex == i) ? idColor : "#6c802a")}>{location}</color>";
                    if (i != selectedVerticalDestinations.Count - 1)
                        textToEnglish += $"<color={idColor}>{separator}</color>";
                    else
                        textToEnglish += "\n\n";
                }

                textToEnglish += destination.subtitle;

                character = selectedVerticalDestinations.Count > 1;
                text = RDString.Get("narration.location").Replace("[name]", destination.subtitle).Replace("[actNumber]", destination.title);
            }
            else
            {
                // The four main ward entrances get an act label above the location name. Without a
                // label, the "[actNumber] " placeholder and its space are removed from the
                // narration.
                string actNo = selectable.id switch
                {
                    GoToSVTWard => RDString.Get($"levelSelect.act2"),
                    GoToTrain => RDString.Get($"levelSelect.act4"),
                    GoToAthleteWard => RDString.Get($"levelSelect.act5"),
                    GoToBasement => RDString.Get($"levelSelect.extras"),
                    _ => null
                };

                string locationName = RDString.Get($"levelSelect.{selectable.id}.{wardID}");
                textToEnglish += $"\n{locationName}";
                string locationText = RDString.Get("narration.location").Replace("[name]", locationName);
                if (actNo != null)
                {
                    textToEnglish = $"<color={idColor}>{actNo}</color>\n" + textToEnglish;
                    locationText = locationText.Replace("[actNumber]", actNo);
                }
                else
                {
                    locationText = locationText.Replace("[actNumber] ", string.Empty);
                }
                
                text += locationText;
            }
            
            ChangeTextOutline(gc.levelSelect_notPassedLevelTextOutline);
            
            // Objects show the arrows only when they offer more than one destination.
            SetDifficultyArrowsVisible(character);
        }
        #endregion

        description.text = textToEnglish;

        // Narration is deferred once, so the first line is not spoken over the fade-in or a
        // cutscene.
        if (string.IsNullOrEmpty(firstSpeech))
        {
            firstSpeech = text;
        }
        else
        {
            SayCurrentEntity(text);
            saidFirstSpeech = true;
        }
    }

    /// <summary>
    /// Arrows show only when requested and when the selection offers a choice: a character with
    /// both shifts enabled, or the elevator or computer with several destinations. Mobile hides the
    /// arrows and shows the night-shift button for characters only. Desktop shows the arrows and
    /// matching shortcut hints.
    /// </summary>
    void SetDifficultyArrowsVisible(bool visible)
    {
        var characterHasManyLevels = CharacterHasManyLevels();
        var objectHasManyDestinations = selectedEntity is SelectableObject obj 
                                      && obj.id is MainElevator or BasementComputer
                                      && selectedVerticalDestinations.Count > 1;
        var charOrDestinationOption = characterHasManyLevels || objectHasManyDestinations;

        arrowsShouldBeVisible = visible
                                && charOrDestinationOption;

        if (isMobile)
        {
            arrows.gameObject.SetActive(false);
            MobileNightShiftButton.SetActive(characterHasManyLevels);
        }
        else
        {
            arrows.gameObject.SetActive(arrowsShouldBeVisible);


            string[] instructionKeys = characterHasManyLevels
                ? buttonInstructionsNightShift
                : objectHasManyDestinations
                ? buttonInstructionsVerticalDestination
                : buttonInstructionsDefault;
            KeyInfoPanel.instance.UpdateShortcutsRowWithStrings(instructionKeys);
        }
    }
    public void SetUIVisible(bool visible)
    {
        SetDifficultyArrowsVisible(visible);
        description.enabled = visible;
    }

    void ChangeTextOutline(Color color)
    {
    }

    /// <summary>
    /// Builds a fresh shader value with the given border colour and gives it to every arrow sprite.
    /// </summary>
    void ChangeArrowsOutline(Color color)
    {
        RDShaderProperties shader = new RDShaderProperties();
        shader.outline = 1;
        shader.borderColor = color;
        foreach (Entity arrowEntity in arrows.GetComponentsInChildren<Entity>())
        {
            arrowEntity.shaderDataSource = arrowEntity;
            arrowEntity.shaderData = shader;
        }
    }
    #endregion

    public void StartConductor()
    {
        UpdateMusic(selectedEntity, true);
    }

    /// <summary>
    /// Localization keys shown in the shortcut row for the default, shift-change and
    /// destination-change cases.
    /// </summary>
    string[] buttonInstructionsDefault = new string[] { };
    string[] buttonInstructionsNightShift = new string[] { "levelSelect.changeShift" };
    string[] buttonInstructionsVerticalDestination = new string[] { "levelSelect.changeDestination" };

    /// <summary>
    /// Restarts only when nothing is playing or another song is playing. Every call fades to full
    /// volume over fadeInDuration, so calling it again for the current song only re-fades it.
    /// </summary>
    void PlaySong(string songName, float bpm, float fadeInDuration = 0f)
    {
        conductor.oneSongAtATime = true;
        if (!conductor.IsSongPlaying() || conductor.currentSongString != songName)
        {
            conductor.SetBPM(bpm, true);
            conductor.PlaySong(songName, RDUtils.GetMixerGroup("MenuMusic"), 1f, 0f, false, conductor.volume);
        }

        conductor.FadeSong(1f, fadeInDuration).Done();
    }

    /// <summary>
    /// The room overlay turns black at once and flashes clear after half a second. The delayed call
    /// is kept so StartFadeOut can cancel it.
    /// </summary>
    void StartFadeIn()
    {
        var room = RDBase.Vfx.GetRoomOverlay();
        room.SetColor(Color.black);
        startFadeIn = DG.Tweening.DOVirtual.DelayedCall(0.5f, () =>
        {
            room.sprite.DOKill();
            room.Flash(2.5f, 1f);
        });
    }

    Tween startFadeIn;

    /// <summary>
    /// Cancels a pending fade-in, then fades the overlay from clear to black on unscaled time while
    /// the music stops over the same duration. The returned tween lets callers continue on
    /// completion.
    /// </summary>
    Tween StartFadeOut(float duration = 2.5f)
    {
        if (startFadeIn != null)
        {
            startFadeIn.Kill(false);
        }

        var blackCoverSprite = RDBase.Vfx.GetRoomOverlay().sprite;
        blackCoverSprite.color = Color.clear;
        blackCoverSprite.DOKill();
        MusicFadeOut(duration);
        return blackCoverSprite.DOFade(1f, duration).SetEase(Ease.InQuad).SetUpdate(true);
    }

    public void MusicFadeOut(float duration = 2.5f)
    {
        conductor.StopSong(duration);
    }

    public void StopAllAmbiences(float duration = 1f)
    {
        foreach (RDEnvironment ambience in environments)
        {
            ambience.StopAmbiences(duration);
        }
    }

    public void StartAllAmbiences(float duration = 0.2f)
    {
        foreach (RDEnvironment ambience in environments)
        {
            ambience.StartAmbiences(duration);
        }
    }

    #region Camera
    /// <summary>
    /// Moves to the entity at newIndex unless it is already selected and force is off. The camera's
    /// left edge is placed at the entity x plus its camera offset minus half the native width,
    /// which centres that point. Ward 4 uses a fixed camera x. changeIndex commits both the index
    /// and the ward, and that is how a transition's target switches wards.
    /// </summary>
    void MoveCamera(int newIndex, bool animateCamera = true, bool force = false, bool moveCamera = true, bool changeIndex = true)
    {
        if(newIndex != selectedEntityIndex || force)
        {
            var entity = selectableEntities[newIndex];
            if (moveCamera)
            {
                
                var halfRDWidth = RDUtils.RDFullNativeResolution(wrldCamera).x / 2;
                var x = entity.gamePosition.x + entity.cameraOffset.x - halfRDWidth;
                if (currentWardIndex == 4) //SVT Act
                {
                    x = 4169f;
                }

                cameraObject.transform.DOKill();
                if (animateCamera)
                {
                    camMoveXTween = cameraObject.transform.DOLocalMoveX(x, 1f).SetEase(Ease.OutQuint);
                }
                else
                {
                    cameraObject.transform.LocalMoveX(x);
                }
            }

            MoveArrowsToEntity(entity);

            // The description is anchored relative to the screen centre, 40 units above the
            // entity's own description offset.
            description.GetComponent<RectTransform>().anchoredPosition = new Vector2(entity.gamePosition.x + entity.descriptionOffset.x - RDBase.Vfx.RDWidth * 0.5f,
            entity.descriptionOffset.y + 40);


            if (changeIndex)
            {
                selectedEntityIndex = newIndex;
                currentWardIndex = entity.group;
            }
        }
    }

    /// <summary>
    /// The arrow container is placed relative to levelsContainer, using the entity's game x and its
    /// transform's local y. The up and down arrow parents move to per-entity offsets read in
    /// LoadLevelData.
    /// </summary>
    void MoveArrowsToEntity(SelectableEntity entity)
    {
        // level arrows
        var levelsX = levelsContainer.localPosition.x;
        arrows.localPosition = arrows.localPosition.WithXY(
            entity.gamePosition.x - levelsX,
            entity.gameObject.transform.localPosition.y
        );

        // difficulty arrows
        upArrow.transform.parent.localPosition = entity.upArrowOffset;
        downArrow.transform.parent.localPosition = entity.downArrowOffset;
    }

    /// <summary>
    /// Instant camera placement for the first frame. It sets selectedEntityIndex but relies on the
    /// caller having set currentWardIndex already.
    /// </summary>
    void InstantiateCamera(int newIndex)
    {
        RDBase.Vfx.SetSpotlightParent(wrldCamera.transform);
        var descriptionLocalPosition = description.transform.localPosition;

        if(newIndex != selectedEntityIndex)
        {
            SelectableEntity entity = selectableEntities[newIndex];
            float halfRDWidth = RDUtils.RDFullNativeResolution(wrldCamera).x * 0.5f;
            float centeredX;
            if (currentWardIndex == 4) //SVT Act
            {
                centeredX = 4169;
            }
            else
            {
                centeredX = entity.gamePosition.x + entity.cameraOffset.x - halfRDWidth;
            }
            
            cameraObject.transform.position = cameraObject.transform.position.WithX(centeredX);
            descriptionLocalPosition.x = selectableEntities[newIndex].gamePosition.x - halfRDWidth;
            description.transform.localPosition = descriptionLocalPosition;
            selectedEntityIndex = newIndex;
        }
    }
    #endregion

    /// <summary>
    /// Switches every ward to day or night look and tints the robots on night shift. Named light
    /// sprites are looked up each call and sorted at 2 by day and 6 by night. The small dream
    /// bubble shows only on night shift once LuckyBreak is no longer locked.
    /// </summary>
    void SetBackgroundAppearance(Difficulty difficulty)
    {
        Color nightColor = new Color(0.392f, 0.392f, 0.51f, 1f);
        Color dayColor = Color.white;
        bool isNight = difficulty == Difficulty.Hard;
        Color tarpColor = isNight ? nightColor : dayColor;

        mainWard.SetNightMode(isNight);
        svtWard.SetNightMode(isNight);
        train.trainActive = false;
        train.SetNightMode(isNight);
        train.trainActive = true;
        athleteWard.SetNightMode(isNight);
        rwCabinetTarp.GetComponent<tk2dSprite>().color = tarpColor;

        if (robotsContainer.activeSelf)
        {
            foreach (Transform robot in robotsContainer.transform)
            {
                scrChar robotChar = robot.GetComponent<scrChar>();
                robotChar.usesOwnShaderData = true;
                robotChar.shaderData.overlayColor = isNight ? RXUtils.HexToColor("31317C65") : Color.clear;
            }
        }

        string[] lightObjectNames = new string[]
        {
            "Seamless_TVScreen",
            "RightEnd_TVScreen",
            "Seamless_ExitSign",
            "SVT_BlueLights",
            "VendingMachineLights",
            "SVT_VendingMachineLights"
        };

        foreach (string lightObjectName in lightObjectNames)
        {
            GameObject lightObject = GameObject.Find(lightObjectName);
            if (lightObject)
            {
                bool isDay = difficulty == Difficulty.Normal;
                lightObject.GetComponent<tk2dSprite>().SortingOrder = isDay ? 2 : 6;
            }
        }

        athleteDreamBubbleSmall.gameObject.SetActive(isNight && !RDUtils.Locked(Level.LuckyBreak));
    }

    /// <summary>
    /// One time in five, Range(0, 5) == 4, the window figure starts from its first frame and plays
    /// after a random 5 to 10 seconds. Otherwise it is left on a still frame. A previous pending
    /// sequence is killed first.
    /// </summary>
    void TriggerSVTWindowMan()
    {
        if (windowManSequence != null)
        {
            windowManSequence.Kill(false);
        }

        svtWard.windowMan.Stop();
        if (UnityEngine.Random.Range(0, 5) == 4)
        {
            svtWard.windowMan.Sprite.SetSprite("SVT2_DoctorWithBlinds/0");
            float delay = UnityEngine.Random.Range(5f, 10f);
            windowManSequence = DOTween.Sequence().AppendInterval(delay).AppendCallback(() =>
            {
                svtWard.windowMan.Play("SVT_Doctor", true);
            });
        }
        else
        {
            svtWard.windowMan.Sprite.SetSprite("SVT2_DoctorWithBlinds/21");
        }
    }

    public void ActivateEntranceRin()
    {
        museDashEntranceRin.gameObject.SetActive(true);
        museDashEntranceRin.shaderDataSource = museDashEntranceRin;
        museDashEntranceRin.shaderData.borderColor = Color.black;
        museDashEntranceRin.shaderData.outline = 1;
    }

    /// <summary>
    /// Keeps the vending-machine Paige hidden while Lesmis is not passed, while dontMovePaigeYet is
    /// set for an instant call, or once the post-Act-3 cutscene has played. The instant form swaps
    /// which entities are enabled and moves a selection away from "3-X" onto the Paige chair. The
    /// other form clears the flag, fades out for one second, repeats itself instantly, then fades
    /// in and unlocks.
    /// </summary>
    public void MovePaigeToVendingMachine(bool instant = false)
    {
        var can2blockade = Persistence.GetStateFromLevel(Level.Lesmis) != LevelState.Passed || (dontMovePaigeYet && instant) ||
            Persistence.GetPlayedPostAct3Cutscene();
        if (can2blockade)
        {
            vendingMachinePaige.gameObject.SetActive(false);
        }
        else
        {
            var paigeMover = (SelectableObject) FindSelectableEntity(paigeChairName);
            //ended night shift
            if (instant)
            {
                var vendingMachinePaigeButton = (SelectableObject) FindSelectableEntity(vendingMachinePaigeName);
                vendingMachinePaigeButton.normalEnabled = true;
                vendingMachinePaigeButton.hardEnabled = true;

                var sleepingPaigeChar = (SelectableCharacter) FindSelectableEntity("3-X");
                sleepingPaigeChar.normalEnabled = false;
                sleepingPaigeChar.hardEnabled = false;

                vendingMachinePaige.shaderDataSource = vendingMachinePaige;
                vendingMachinePaige.shaderData.borderColor = Color.black;
                vendingMachinePaige.shaderData.outline = 1;

                paigeMover.normalEnabled = true;
                paigeMover.hardEnabled = true;
                if (selectedEntity.id == "3-X")
                {
                    selectedEntityIndex = selectableEntities.IndexOf(paigeMover);
                    UpdateUI();
                }

                vendingMachinePaige.gameObject.SetActive(true);
                sleepingPaige.gameObject.SetActive(false);
            }
            else
            {
                dontMovePaigeYet = false;
                const float fadeDuration = 1f;
                StartFadeOut(fadeDuration);
                DG.Tweening.DOVirtual.DelayedCall(fadeDuration, () =>
                {
                    MovePaigeToVendingMachine(true);
                    SetUIVisible(true);
                    StartFadeIn();
                    controlsAreLocked = false;
                });
            }
        }
    }

    void GoToCredits()
    {
        scnBase.GoToMainMenu();
    }

    /// <summary>
    /// Opens as unplayed every locked level in the character's unlock list, except its own
    /// night-shift level.
    /// </summary>
    void UnlockNextNormalLevels(SelectableCharacter character)
    {
        foreach (Level level in character.unlocks)
        {
            if (level != character.levels[Difficulty.Hard] && RDUtils.Locked(level))
            {
                Persistence.SetLevelRank(level, (Rank)(-1), true);
            }
        }
    }

    /// <summary>
    /// Opens the character's night-shift level when the just-played level's rank allows it. Boss
    /// characters and characters without a Hard key are skipped.
    /// </summary>
    void UnlockNightShiftLevel(SelectableCharacter character)
    {
        if (character == null)
        {
            RDBaseDllDummy.printem("weird stuff going on, character is null");
            return;
        }

        if (character.levels == null)
        {
            RDBaseDllDummy.printem("weirder stuff going on, character.levels is null");
            return;
        }

        if (character.levels.ContainsKey(Difficulty.Hard) && !character.isBossLevel)
        {
            if (Persistence.GetLevelRank(justPlayedLevel).unlocksNightShift)
            {
                Level level = character.levels[Difficulty.Hard];

                if (RDUtils.Locked(level))
                {
                    printe("unlocked night shift: " + level);
                    Persistence.SetLevelRank(level, (Rank)(-1), false);
                }
            }
        }
    }

    Level justPlayedLevel;

    #region Cutscenes
    /// <summary>
    /// Picks at most one story event for this load, checked in order: Act 5 intro, Act 6 intro,
    /// airport cutscene, Act 7 intro, finale intro. If none applies, it handles the just-played
    /// level's pass or failure. Controls stay locked whenever a coroutine or dialogue will unlock
    /// them later.
    /// </summary>
    void CheckForCutscene()
    {
        SelectableCharacter character = null;
        if (selectedEntity is SelectableCharacter)
        {
            character = selectedEntity as SelectableCharacter;
        }

        // When InsomniacHard was passed in the run that just ended, the Act 5 intro is held back
        // until a later load.
        bool justPassedInsomniacHard = Persistence.GetGameResult() == GameResult.LevelJustPassed
                                    && character.levels[Difficulty.Hard] == Level.InsomniacHard;

        bool shouldPlayAct5Intro = !Persistence.GetPlayedPreAct5Cutscene()
                                && Persistence.GetLevelRank(Level.InsomniacHard).passed
                                && Persistence.GetStateFromLevel(Level.LuckyBreak) == LevelState.NotAvailable
                                && !justPassedInsomniacHard;

        bool shouldPlayAirportCutscene = !Persistence.GetPlayedPassedLevelCutscene()
                                      && !Persistence.GetPaigeEnding()
                                      && Persistence.GetLevelRank(Level.PaigesReckoning).passed
                                      && Persistence.GetStateFromLevel(Level.Blurred) == LevelState.NotAvailable;

        bool shouldPlayAct7Intro = Persistence.GetPlayedPassedLevelCutscene()
                                && Persistence.GetLevelRank(Level.PaigesReckoning).passed
                                && Persistence.GetStateFromLevel(Level.Blurred) == LevelState.NotAvailable;

        bool shouldPlayFinaleIntro = Persistence.GetPlayedRooftopCutscene()
                                  && !Persistence.GetPlayedPassedLevelCutscene()
                                  && Persistence.GetLevelRank(Level.Bitterness).passed
                                  && Persistence.GetStateFromLevel(Level.Montage) == LevelState.NotAvailable;

        bool shouldPlayAct6Intro = Persistence.GetPlayedPreAct6Cutscene() && !Persistence.GetPlayedAct6Intro();

        if (shouldPlayAct5Intro)
        {
            PlayAct5Intro(true);
            return;
        }

        if (shouldPlayAct6Intro)
        {
            PlayAct6Intro();
            return;
        }

        if (shouldPlayAirportCutscene)
        {
            Persistence.SetPlayedPassedLevelCutscene(true);
            Persistence.SetGameResult(GameResult.LevelAlreadyWasPassed);
            GoToCutscene("cutscene_airport");
            return;
        }

        if (shouldPlayAct7Intro)
        {
            PlayAct7Intro();
            return;
        }

        if (shouldPlayFinaleIntro)
        {
            Persistence.SetPlayedPassedLevelCutscene(true);
            PlayFinaleIntro();
            return;
        }

        controlsAreLocked = true;
        if (justPlayedLevel == Level.None || character == null)
        {
            controlsAreLocked = false;
            return;
        }

        Rank rank = RDUtils.GetRank(justPlayedLevel);
        // A pass runs the sequence when it happened just now, or when any normal unlock of the
        // character is still locked, which catches up saves that missed an unlock.
        if (rank.passed)
        {
            bool shouldGoThroughSequence = false;
            if (Persistence.GetGameResult() == GameResult.LevelJustPassed)
            {
                printe("Should go through sequence because level was just passed");
                shouldGoThroughSequence = true;
            }
            else
            {
                foreach (Level level in character.unlocks)
                {
                    if (level != character.levels[Difficulty.Hard] && RDUtils.Locked(level))
                    {
                        printe($"Should go through sequence because {level} is locked");
                        shouldGoThroughSequence = true;
                        break;
                    }
                }
            }

            if (shouldGoThroughSequence)
            {
                if (justPlayedLevel == Level.Lesmis)
                {
                    dontMovePaigeYet = true;
                }

                printe("shouldGoThroughSequence == true");
                StartCoroutine(LevelJustPassedSequenceCo(character));
            }
            else
            {
                controlsAreLocked = false;
            }
        }
        else if (!playerQuitLevel)
        {
            // After a failure, first and second act levels that are not bonus levels show the
            // intro dialogue. This happens only while the saved tries plus one is between 2 and 5.
            // The act is read from the first character of the GameObject name.
            string levelName = justPlayedLevel.ToString();
            int triesToClearLevel = Persistence.GetTriesToClearLevel(levelName) + 1;
            char act = character.gameObject.name[0];
            bool isEarlyAct = act == '1' || act == '2';
            if (!character.isBonus && isEarlyAct && triesToClearLevel > 1 && triesToClearLevel < 6)
            {
                SetUIVisible(false);
                Persistence.SetTriesToClearLevel(levelName, triesToClearLevel);
                RDBase.Vfx.SpotlightFocusIn(character.gamePosition.x, false, false, false, 1f, 0.5f, RDUtils.GetMixerGroup("StoryLevelSelect"));
                dialogueIsRunning = true;
                ink.Run(IntroductionNode, () =>
                {
                    RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
                    SetUIVisible(true);
                    dialogueIsRunning = false;
                    controlsAreLocked = false;
                }, GetStoryVariables(), false);
            }
            else
            {
                dialogueIsRunning = false;
                controlsAreLocked = false;
            }
        }
        else
        {
            dialogueIsRunning = false;
            controlsAreLocked = false;
        }

        // Marks the result as handled, so later loads do not replay the passed sequence.
        Persistence.SetGameResult(GameResult.LevelAlreadyWasPassed);
    }

    /// <summary>
    /// Chooses the post-pass presentation by level. Several levels also unlock an entrance or the
    /// next levels. Any other level uses the two-step transition on day shift and the single
    /// transition on night shift.
    /// </summary>
    IEnumerator LevelJustPassedSequenceCo(SelectableCharacter character)
    {
        Level level = justPlayedLevel;
        RDBaseDllDummy.printem(level);
        if (level == Level.Intro)
        {
            yield return IntroTransitionCo();
        }
        else if (level == Level.OrientalInsomniac)
        {
            UnlockEntrance(FindSelectableEntity(GoToSVTWard));
            yield return SinglePlaceTransitionCo(level, true, true);
            UnlockNextNormalLevels(character);
        }
        else if (level == Level.DistantDuet)
        {
            selectableEntities[osmIndex].normalEnabled = true;
            yield return PlaceToPlaceTransitionCo(level);
        }
        else if (level == Level.Boss2)
        {
            yield return SinglePlaceTransitionCo(level, true, true);
            UnlockNextNormalLevels(character);
        }
        else if (level == Level.Lesmis)
        {
            yield return SinglePlaceTransitionCo(level, true, false);
            UnlockNextNormalLevels(character);
        }
        else if (level == Level.InsomniacHard)
        {
            UnlockEntrance(FindSelectableEntity(GoToAthleteWard));
            yield return SinglePlaceTransitionCo(level, true, false);
            Persistence.SetLevelRank(Level.LuckyBreak, (Rank)(-1), false);
        }
        else if (level == Level.AthleteFinale)
        {
            UnlockEntrance(FindSelectableEntity(MainElevator));
            yield return SinglePlaceTransitionCo(level, true, false);
            UnlockNextNormalLevels(character);
        }
        else if (level == Level.Blurred)
        {
            yield return SinglePlaceTransitionCo(level, true, false);
            UnlockNextNormalLevels(character);
        }
        else if (level == Level.Montage2)
        {
            // Montage2 hides its own entity and Cole and opens the art room. It stores
            // HelpingHands as the last played level, so the next load restores there, then fades
            // into the cutscene.
            FindSelectableEntity(Montage2).gameObject.SetActive(false);
            montage2Cole.SetActive(false);
            UnlockEntrance(FindSelectableEntity(GoToArtRoom));
            Persistence.SetLastPlayedLevel(Level.HelpingHands);
            yield return SinglePlaceTransitionCo(level, true, false);
            controlsAreLocked = true;
            yield return new WaitForSecondsRealtime(0.5f);
            RDBase.Vfx.FadeOut(0.5f);
            yield return new WaitForSecondsRealtime(0.5f);
            GoToCutscene("cutscene_edega");
        }
        else if (currentDifficulty == Difficulty.Normal)
        {
            yield return PlaceToPlaceTransitionCo(level);
        }
        else
        {
            yield return SinglePlaceTransitionCo(level, true, false);
        }
    }

    /// <summary>
    /// Returns the first entity with a matching id, or null after logging a warning.
    /// </summary>
    SelectableEntity FindSelectableEntity(string name)
    {
        foreach (SelectableEntity entity in selectableEntities)
        {
            if (entity.id == name)
            {
                return entity;
            }
        }

        Debug.LogWarning("SelectableEntity not found: " + name);
        return null;
    }

    /// <summary>
    /// Runs the opening dialogue in a spotlight, then opens OrientalTechno and refreshes the
    /// characters with the unlock tween before handing control back.
    /// </summary>
    IEnumerator IntroTransitionCo()
    {
        SetUIVisible(false);
        SelectableCharacter character = selectedEntity as SelectableCharacter;
        RDBase.Vfx.SpotlightFocusIn(character.gamePosition.x, false, false, false, 1f, 0.5f, RDUtils.GetMixerGroup("StoryLevelSelect"));
        dialogueIsRunning = true;

        yield return ink.RunAndWait(LevelSelectDialogueFile, "OpeningCredsIntro", null, GetStoryVariables());

        Persistence.SetLevelRank(Level.OrientalTechno, (Rank)(-1), false);
        RDBase.Vfx.SpotlightFocusFromCenter(character.gamePosition.x, 0.5f, true, RDUtils.GetMixerGroup("StoryLevelSelect"), 1f);
        UpdateCharacters(true);
        RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
        SetUIVisible(true);
        dialogueIsRunning = false;
        controlsAreLocked = false;
        UpdateUI();
    }

    /// <summary>
    /// Plays the passed-level dialogue unless the passed cutscene flag is already set. If a
    /// cutscene resource exists, it sets that flag and loads the cutscene after a fade. Otherwise
    /// it continues into part 2.
    /// </summary>
    IEnumerator PlaceToPlaceTransitionCo(Level justPassedLevel)
    {
        RDBaseDllDummy.printem(justPassedLevel.ToString());
        SelectableCharacter character = selectedEntity as SelectableCharacter;
        string passedNode = "Level_" + justPassedLevel + PassedLevelNodeSuffix;

        RDBase.Vfx.SpotlightInstantOff(true, false, false);
        SetUIVisible(false);
        RDBase.Vfx.SpotlightFocusFromCenter(character.animation.transform.position.x, 0.5f, false, RDUtils.GetMixerGroup("StoryLevelSelect"), 1f);
        dialogueIsRunning = true;

        RDBaseDllDummy.printem("Transition: Place to place");

        string cutsceneName = justPassedLevel + "_passed";
        bool cutsceneExists = Resources.Load<TextAsset>(PathForCutscene(cutsceneName)) != null;
        bool cutscenePlayed = Persistence.GetPlayedPassedLevelCutscene();

        if (!cutscenePlayed)
        {
            printe("trying to play: " + passedNode);
            yield return ink.RunAndWait(LevelSelectDialogueFile, passedNode, null, GetStoryVariables());
        }

        printe("do we get here: " + cutsceneName);
        if (cutsceneExists && !cutscenePlayed)
        {
            printe("here");
            controlsAreLocked = true;
            StartFadeOut().OnComplete(() =>
            {
                Persistence.SetPlayedPassedLevelCutscene(true);
                GoToCutscene(cutsceneName);
            });
            yield break;
        }

        yield return new WaitForSeconds(0.5f);
        yield return PlaceToPlaceTransitionPart2Co(justPassedLevel);
    }

    /// <summary>
    /// Introduces the first level in the unlock list with its camera move, spotlight and "_New"
    /// dialogue, and unlocks all the normal unlocks. An unlock list containing InsomniacHard skips
    /// the focus and dialogue. The cutscene flag is cleared for the next level.
    /// </summary>
    IEnumerator PlaceToPlaceTransitionPart2Co(Level justPassedLevel)
    {
        RDBaseDllDummy.printem(justPassedLevel.ToString());
        SelectableCharacter character = selectedEntity as SelectableCharacter;
        List<Level> unlocks = character.unlocks;

        if (unlocks.Count > 0)
        {
            string newNode = "Level_" + unlocks[0] + NewLevelNodeSuffix;
            int newCharacterIndex = GetCharacterIndexFromLevel(character.unlocks[0]);
            SelectableCharacter newCharacter = selectableEntities[newCharacterIndex] as SelectableCharacter;
            Persistence.SetPlayedPassedLevelCutscene(false);

            bool skipFocus = false;
            foreach (Level level in unlocks)
            {
                if (level != character.levels[Difficulty.Hard] && RDUtils.Locked(level))
                {
                    Persistence.SetLevelRank(level, (Rank)(-1), false);
                    if (level == Level.InsomniacHard)
                    {
                        skipFocus = true;
                    }
                }
            }

            if (!skipFocus)
            {
                RDBase.Vfx.SpotlightInstantOff(true, true, false);
                MoveCamera(newCharacterIndex);
            }

            // Updating twice around the wait plays the unlock tweens before and after the
            // spotlight moves onto the new character.
            UpdateCharacters(true);
            yield return new WaitForSeconds(1f);

            if (!skipFocus)
            {
                RDBase.Vfx.SpotlightFocusFromCenter(newCharacter.animation.transform.position.x, 0.5f, true, RDUtils.GetMixerGroup("StoryLevelSelect"), 1f);
            }

            UpdateCharacters(true);

            if (!skipFocus)
            {
                yield return new WaitForSeconds(1f);
                yield return ink.RunAndWait(LevelSelectDialogueFile, newNode, null, GetStoryVariables());
            }
        }

        RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
        SetUIVisible(true);
        UpdateUI();
        yield return new WaitForSeconds(0.5f);
        controlsAreLocked = false;
        dialogueIsRunning = false;
    }

    /// <summary>
    /// Plays the passed dialogue in place without moving the camera. After Lesmis, InsomniacHard or
    /// Montage, it returns with controls still locked and the UI hidden. Otherwise it restores the
    /// UI after half a second, hiding it again after Montage2.
    /// </summary>
    IEnumerator SinglePlaceTransitionCo(Level levelPassed, bool isThereAnyDialogue, bool spotlightFocus = false)
    {
        RDBaseDllDummy.printem($"{levelPassed}, {isThereAnyDialogue}, {spotlightFocus}");
        if (isThereAnyDialogue)
        {
            RDBase.Vfx.SpotlightInstantOff(true, false, false);
            if (spotlightFocus)
            {
                SelectableCharacter character = selectedEntity as SelectableCharacter;
                RDBase.Vfx.SpotlightFocusFromCenter(character.animation.transform.position.x, 0.5f, false, RDUtils.GetMixerGroup("StoryLevelSelect"), 1f);
            }

            string passedNode = "Level_" + levelPassed + PassedLevelNodeSuffix;
            SetUIVisible(false);
            yield return ink.RunAndWait(LevelSelectDialogueFile, passedNode, null, GetStoryVariables());

            RDBase.Vfx.matrixMode = true;
            RDBase.Vfx.matrixModeColor = Color.clear;

            if (spotlightFocus)
            {
                RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
            }

            if (levelPassed == Level.Lesmis || levelPassed == Level.InsomniacHard || levelPassed == Level.Montage)
            {
                controlsAreLocked = true;
                yield break;
            }

            yield return new WaitForSeconds(0.5f);
            SetUIVisible(true);
            controlsAreLocked = false;
            UpdateUI();

            if (levelPassed == Level.InsomniacHard || levelPassed == Level.Montage2)
            {
                SetUIVisible(false);
            }
        }
        else
        {
            controlsAreLocked = false;
        }
    }
    #endregion

    /// <summary>
    /// Opens the heart monitor for a character. Unless skipCamAnim is set, the camera eases 90
    /// units left or right to make room for the pager, and the spotlight is placed using the camera
    /// position from before that move. The weightlifter level uses cabinet mode, AthleteTherapy
    /// play-only, and every other level play and practice.
    /// </summary>
    void SelectCharacter(SelectableCharacter selectable, Difficulty difficulty)
    {
        controlsAreLocked = true;
        LevelSelectPlaySound("sndPagerOpen");

        bool skipCamAnim = selectable.skipCamAnimOnSelect;
        bool leftPager = selectable.leftPager;
        float pagerOffset = skipCamAnim ? selectable.cameraOffset.x : 90f * (leftPager ? -1 : 1);
        float spotlightX = wrldCamera.transform.position.x - pagerOffset;

        if (!skipCamAnim)
        {
            float entityX = selectable.gamePosition.x;
            float cameraX = wrldCamera.transform.localPosition.x;
            float targetX = entityX - cameraX + pagerOffset;
            cameraObject.transform.DOKill();
            cameraObject.transform.DOLocalMoveX(targetX, 0.5f).SetEase(Ease.OutQuad);
        }

        RDBase.Vfx.SpotlightFocusIn(spotlightX, true, false, false, 0.4f, 0.5f, RDUtils.GetMixerGroup("StoryLevelSelect"));
        arrows.gameObject.SetActive(false);
        description.enabled = false;
        ShowPatientQuote(true, selectable, difficulty);

        LevelPlayMode playMode;
        switch (selectable.levels[currentDifficulty])
        {
            case Level.RhythmWeightlifter:
                playMode = LevelPlayMode.Cabinet;
                break;
            case Level.AthleteTherapy:
                playMode = LevelPlayMode.PlayOnly;
                break;
            default:
                playMode = LevelPlayMode.PlayAndPractice;
                break;
        }

        heartMonitor.Show(selectable, HeartMonitor.LevelSpeed.Normal, currentDifficulty, playMode);
        KeyInfoPanel.instance.UpdateShortcutsPanel(true);
    }

    /// <summary>
    /// Shows or hides the patient quote and the collab link buttons. Without a character,
    /// everything is hidden. The Unbeatable level shows only its button. The Lesmis quote is
    /// skipped while Paige is away.
    /// </summary>
    void ShowPatientQuote(bool show, SelectableCharacter selChar = null, Difficulty difficulty = Difficulty.Normal)
    {
        isPatientQuoteAnimating = false;
        show = selChar != null && show;

        Level level = Level.None;
        if (selChar != null)
        {
            level = selChar.levels[Difficulty.Normal];
        }

        bool isUnbeatable = level == Level.Unbeatable;
        bool isMuseDash = level == Level.BlackestLuxuryCar || level == Level.TapeStopNight || level == Level.The90sDecision;
        bool isBitsAndBops = level == Level.MeetAndTweet;
        bool isVividStasis = level == Level.VividStasis;
        bool isSparkLine = level == Level.SparkLine;
        bool isBeatblock = level == Level.Beatblock;

        if (level == Level.Lesmis && paigeIsAwayFromHospital)
        {
            return;
        }

        if (selChar != null)
        {
            printe("ShowPatientQuote " + selChar.levels[Difficulty.Normal]);
        }

        if (!isUnbeatable)
        {
            patientQuote.enabled = show;
        }

        if (quoteSeq != null)
        {
            quoteSeq.Kill(false);
        }

        unbeatableButton.gameObject.SetActive(show && isUnbeatable);
        museDashButton.gameObject.SetActive(show && isMuseDash);
        bitsAndBopsButton.gameObject.SetActive(show && isBitsAndBops);
        vividStasisButton.gameObject.SetActive(show && isVividStasis);
        sparklineButton.gameObject.SetActive(show && isSparkLine);
        beatblockButton.gameObject.SetActive(show && isBeatblock);

        patientQuote.rectTransform.AnchorPosY(isBitsAndBops ? -50f : -30f);

        if (isUnbeatable)
        {
            printe("we are here");
            unbeatableButton.gameObject.SetActive(show);
            return;
        }

        if (show)
        {
            patientQuote.text = "";
            Level selectedLevel = selChar.levels[difficulty];
            string passedKey = Persistence.GetLevelRank(selectedLevel).passed ? "passed" : "notPassed";
            string quote = RDString.Get($"levelSelect.{selectedLevel}.patient.{passedKey}");

            // Lets the text generator wrap the quote and then inserts explicit newlines at its
            // line starts, so the typed-out text keeps the final wrapping from the first letter.
            TextGenerator generator = patientQuote.cachedTextGenerator;
            generator.Populate(quote, patientQuote.GetGenerationSettings(patientQuote.rectTransform.rect.size));

            string wrappedQuote = "";
            for (int i = 0; i < generator.lineCount; i++)
            {
                bool isLastLine = i == generator.lineCount - 1;
                int start = generator.lines[i].startCharIdx;
                int end = isLastLine ? quote.Length : generator.lines[i + 1].startCharIdx;
                wrappedQuote += quote.Substring(start, end - start);
                if (!isLastLine)
                {
                    wrappedQuote += "\n";
                }
            }

            if (!GC.levelMetadata.TryGetValue(selectedLevel, out LevelMetadata metadata))
            {
                return;
            }

            // The voice is the level's only character, or its first portrait when there are
            // several characters or none.
            Character speaker = metadata.characters.Length > 1 || metadata.characters[0] == Character.None
                ? metadata.portraits[0]
                : metadata.characters[0];
            speechSource.clip = RDUtils.GetSpeechTickerSoundForCharacter(speaker, null);

            // Typing starts after 2 seconds at 0.05 seconds per character, so a 40-character quote
            // takes 2 seconds. The start and end callbacks toggle the flag that drives the tick
            // sounds in Update.
            float typingDuration = wrappedQuote.Length * 0.05f;
            quoteSeq = DOTween.Sequence()
                .AppendInterval(2f)
                .Append(patientQuote.DOText(wrappedQuote, typingDuration)
                    .SetEase(Ease.Linear)
                    .OnStart(() => isPatientQuoteAnimating = true)
                    .OnComplete(() => isPatientQuoteAnimating = false)
                    .OnKill(() => isPatientQuoteAnimating = false));
        }
    }

    /// <summary>
    /// Until LuckyBreak is passed, and on the load right after passing it, the athlete ward is
    /// replaced by the nightmare bubble. The particles are pre-simulated 5 seconds, and they only
    /// animate on the load right after passing.
    /// </summary>
    private void PrepareAthleteWardTransition()
    {
        bool hasNotPassedLuckyBreak = !RDUtils.Passed(Level.LuckyBreak);
        bool hasJustCompletedLuckyBreak = justPlayedLevel == Level.LuckyBreak
                    && Persistence.GetGameResult() == GameResult.LevelJustPassed;
        bool usingNightmareBubble = hasNotPassedLuckyBreak || hasJustCompletedLuckyBreak;

        if (usingNightmareBubble)
        {
            athleteWard.gameObject.SetActive(false);
            athleteDreamBubbleBig.gameObject.SetActive(true);
            athleteDreamBubbleBigParticles.gameObject.SetActive(true);

            athleteWard.StopAmbiences(1f);

            foreach (var bubble in athleteDreamBubbleBigParticles.bubbles)
            {
                bubble.Simulate(5.0f);
            }

            athleteDreamBubbleBigParticles.playing = !hasNotPassedLuckyBreak;

            // Fix athlete ward foreground refusing to die
            athleteWard.physioFg.GetComponent<MeshRenderer>().sortingLayerName = "Background";
        }
    }

    // Animtweens
    public Sequence DoAthleteWardTransition()
    {
        // Opens the athlete ward through a growing circular hole in the bubble mask, centred 600
        // units below the selected entity. The radius goes 0→88 in 0.5 s, shrinks to 66 over 0.75
        // s, then grows to 352 over 1.25 s. With 1 second before and after, the sequence lasts 4.5
        // seconds. Completion hides the bubble and restores the foreground layer.
        athleteWard.gameObject.SetActive(true);

        var circleHolder = new GameObject("Circle");
        circleHolder.transform.SetParent(athleteDreamBubbleBigParticles.transform);
        circleHolder.transform.position = selectedEntity.gamePosition + Vector2.down * 600;
        var circle = circleHolder.gameObject.AddComponent<CircleCollider2D>();
        athleteDreamBubbleBigParticles.shapes.Add(circle);
        athleteDreamBubbleBigParticles.invert = true;
        circle.radius = 0;
        var duration = 1f;
        var part1 = DOTween.To(() => circle.radius, x => circle.radius = x, 88f, duration / 2).SetEase(Ease.OutCubic)
            .Pause().OnPlay(() =>
            {
                StopAllAmbiences();
                scrConductor.PlayImmediately("sndTransitionNightmare");

                Narration.Say(RDString.Get("LuckyBreak.desc10"), NarrationCategory.Description);
            });
        var part2 = DOTween.To(() => circle.radius, x => circle.radius = x, 66f, duration * 0.75f)
            .SetEase(Ease.InOutSine).Pause();
        var part3 = DOTween.To(() => circle.radius, x => circle.radius = x, 352f, duration * 1.25f)
            .SetEase(Ease.InQuart).Pause();
        var sequence = DOTween.Sequence();
        sequence.Append(part1).Append(part2).Append(part3);
        const float initialDelay = 1;
        const float endDelay = 1;
        sequence.SetDelay(initialDelay).AppendInterval(endDelay).Play();
        sequence.onComplete += () =>
        {
            athleteDreamBubbleBig.gameObject.SetActive(false);
            athleteDreamBubbleBigParticles.playing = false;
            // Fix athlete ward foreground refusing to die
            athleteWard.physioFg.GetComponent<MeshRenderer>().sortingLayerName = "Foreground";
            StartAllAmbiences(2.0f);
        };
        return sequence;
    }

    public Sequence DoEdegaJumpscare()
    {
        athleteWard.ToggleEdega(true, 1f);
        athleteWard.ToggleEdega(false, 2f);
        return DOTween.Sequence();
    }

    #region Act Intros
    public void PlayAct5Intro(bool instant = false)
    {
        StartCoroutine(Act5IntroCo(instant));
    }

    /// <summary>
    /// Saves the Act 5 state first, then plays a typed title card. Text with more than two lines is
    /// treated as pre-split frames, where "/" becomes a line break and marks the pause. Otherwise
    /// the text is typed one character at a time, pausing after the first newline. The instant form
    /// shows night shift under the card before switching to day.
    /// </summary>
    IEnumerator Act5IntroCo(bool instant)
    {

        controlsAreLocked = true;
        dialogueIsRunning = true;

        Persistence.SetLastPlayedLevel(Level.OrientalInsomniac);
        Persistence.SetLevelRank(Level.LuckyBreak.ToString(), (Rank)(-1), false);
        Persistence.SetPlayedPreAct5Cutscene(true);
        Persistence.SaveAll();

        SetUIVisible(false);

        int musicCharacterIndex = GetCharacterIndexFromLevel(Level.OrientalInsomniac);
        var musicCharacterEntity = selectableEntities[musicCharacterIndex];
        MoveCamera(musicCharacterIndex, false);

        act5TransitionText.text = "";
        act5TransitionText.font = RDString.currentLanguageFont;

        string text = instant
            ? RDString.Get("levelSelect.act4CompleteTransitionAlternate")
            : RDString.Get("levelSelect.act4CompleteTransition");
        var splitText = text.Split('\n');
        var isManuallyWritten = splitText.Length > 2;
        string fullText = string.Empty;
        int newlineIndex = -1;

        // Pre-split text uses one line per typing step and shows the last line in full. For plain
        // text, newlineIndex is the position after the first newline. For "AB\nCD" it is 3, so
        // typing pauses at both "AB" and "AB\n".
        if (isManuallyWritten)
        {
            for (int i = 0; i < splitText.Length; i++)
            {
                if (splitText[i].Contains('/'))
                {
                    if (newlineIndex == -1)
                    {
                        newlineIndex = i;
                    }

                    splitText[i] = splitText[i].Replace('/', '\n');
                }
            }

            fullText = splitText.Last();
        }
        else
        {
            fullText = string.Join('\n', splitText);
            newlineIndex = fullText.IndexOf('\n');
            if (newlineIndex != -1)
            {
                newlineIndex++;
            }
        }

        // When the card has a second line, it is raised by 8 units.
        if (newlineIndex != -1)
        {
            var transform1 = act5TransitionText.rectTransform;
            transform1.localPosition = transform1.localPosition + Vector3.up * 8;
        }

        if (instant)
        {
            SetDifficulty(Difficulty.Hard);
            playSongCall?.Kill();
            StopAllAmbiences(0);
            act5TransitionCanvasGroup.alpha = 1;
            yield return new WaitForSeconds(1);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            conductor.StopSong(2.5f);
            StopAllAmbiences(2.5f);
            var fadeTween = act5TransitionCanvasGroup.DOFade(1f, 2f);
            yield return fadeTween.WaitForCompletion();
        }

        SetDifficulty(Difficulty.Normal);

        SetUIVisible(false);
        yield return StartCoroutine(BlinkCaret(act5TransitionText, string.Empty, 2.0f));

        int length = isManuallyWritten ? (splitText.Length - 1) : fullText.Length;
        float time = 0f;
        int prevProgress = -1;
        // Advances one step every 0.08 seconds and plays a typing sound per new step. The loop
        // ends once the step reaches length, at which point the full text has been shown.
        while (prevProgress < length)
        {
            int current = (int) (time / 0.08f);
            string currentText = isManuallyWritten ? splitText[current] : fullText.Substring(0, current);
            act5TransitionText.text = currentText + "|";

            if (prevProgress != current)
            {
                PlayTypingSound("StoryLevelSelect");
                prevProgress = current;

                if (current == newlineIndex - 1)
                {
                    yield return StartCoroutine(BlinkCaret(act5TransitionText, currentText, 1.0f));
                }
                else if (current == newlineIndex)
                {
                    yield return StartCoroutine(BlinkCaret(act5TransitionText, currentText, 1.0f));
                }
            }

            time += Time.deltaTime;
            yield return null;
        }

        Narration.StopSpeaking();
        Narration.Say(fullText, NarrationCategory.Notification);

        string invisibleText = isManuallyWritten ? splitText[length] : fullText.Substring(0, length);
        // The caret keeps blinking for 6 seconds, and the coroutine waits 4 of them before
        // starting music and ambience and fading the card away.
        StartCoroutine(BlinkCaret(act5TransitionText, invisibleText, 6.0f));

        yield return new WaitForSeconds(4f);

        StartConductor();
        StartAllAmbiences(3.0f);
        
        
        yield return act5TransitionCanvasGroup.DOFade(0f, 2f).WaitForCompletion();
        
        yield return ink.RunAndWait(LevelSelectDialogueFile, "Act5_Start");
        
        SetUIVisible(true);

        dialogueIsRunning = false;
        controlsAreLocked = false;

    }

    const string caret = "|";
    const string invisibleCaret = "<color=#0000>|</color>";
    /// <summary>
    /// Redraws text plus a caret every frame for the duration. The caret is visible for the first
    /// 0.25 seconds of each 0.5-second period. The other half uses a transparent caret that keeps
    /// the text from shifting.
    /// </summary>
    IEnumerator BlinkCaret(Text textComp, string text, float duration)
    {
        float blinkTime = 0f;
        while(blinkTime < duration)
        {
            blinkTime = blinkTime + Time.deltaTime;
            string currentCaret = (blinkTime % 0.5f * 2 < 0.5f) ? caret : invisibleCaret;
            textComp.text = text + currentCaret;
            yield return null;
        }
    }

    public void PlayAct6Intro()
    {
        StartCoroutine(Act6IntroCo());
    }

    /// <summary>
    /// Stores the Act 6 progress, moves to the elevator on day shift, and runs the Act 6 opening
    /// dialogue.
    /// </summary>
    IEnumerator Act6IntroCo()
    {
        RDBaseDllDummy.printem("Playing Act 6 intro...");

        controlsAreLocked = true;
        dialogueIsRunning = true;
        Persistence.SetLastPlayedLevel(Level.AthleteFinale);
        Persistence.SetLevelRank(Level.HaileyDuet, (Rank)(-1), false);
        Persistence.SetPlayedAct6Intro(true);
        Persistence.SaveCurrentSlot();

        MoveCamera(mainElevatorEntranceEntityIndex, false);
        SetDifficulty(Difficulty.Normal);
        SetUIVisible(false);

        yield return ink.RunAndWait(LevelSelectDialogueFile, "Act6_Start");
        
        SetUIVisible(true);

        dialogueIsRunning = false;
        controlsAreLocked = false;
    }

    public void PlayAct7Intro()
    {
        StartCoroutine(PlayAct7IntroCo());
    }

    /// <summary>
    /// Unlocks Blurred, plays its introduction at the elevator, and only then sets the passed
    /// cutscene flag.
    /// </summary>
    IEnumerator PlayAct7IntroCo()
    {
        controlsAreLocked = true;
        dialogueIsRunning = true;

        Persistence.SetLevelRank(Level.Blurred, (Rank)(-1), false);
        Persistence.SaveCurrentSlot();

        MoveCamera(mainElevatorEntranceEntityIndex, false);
        UpdateMusic(selectedEntity, true);
        SetDifficulty(Difficulty.Normal);
        SetUIVisible(false);
        

        yield return ink.RunAndWait(LevelSelectDialogueFile, "Level_Blurred_New");
        
        SetUIVisible(true);

        dialogueIsRunning = false;
        controlsAreLocked = false;

        Persistence.SetPlayedPassedLevelCutscene(true);
        Persistence.SaveCurrentSlot();
    }

    public void PlayFinaleIntro()
    {
        StartCoroutine(PlayFinaleIntroCo());
    }

    /// <summary>
    /// Preselects the elevator's second destination before the dialogue. That destination exists
    /// because this intro requires Bitterness to be passed.
    /// </summary>
    IEnumerator PlayFinaleIntroCo()
    {

        controlsAreLocked = true;
        dialogueIsRunning = true;

        MoveCamera(mainElevatorEntranceEntityIndex, false);
        selectedVerticalIndex = 1;
        SetDifficulty(Difficulty.Normal);
        SetUIVisible(false);
        
        yield return ink.RunAndWait(LevelSelectDialogueFile, "Level_Montage_New");
        
        SetUIVisible(true);

        dialogueIsRunning = false;
        controlsAreLocked = false;

        Persistence.SetPlayedPassedLevelCutscene(true);
        Persistence.SaveCurrentSlot();
    }
    #endregion

    /// <summary>
    /// Variables given to ink runs: the mistake feedback type and the rounded mistake count.
    /// </summary>
    public static Dictionary<string, object> GetStoryVariables()
    {
        return new Dictionary<string, object>
        {
            ["feedback"] = GetMistakeOffsetTypeString(),
            ["mistakeCount"] = Mathf.RoundToInt(Persistence.GetMistakeCount())
        };
    }

    #region Level Param

    /// <summary>
    /// Creates one entity per JSON entry of type character or object, with per-id rules that
    /// enable, hide or unlock content from save progress. A character whose GameObject is missing
    /// is skipped. Each entity then reads its camera, description and arrow offsets from child
    /// transforms with those names, or zero.
    /// </summary>
    void LoadLevelData()
    {
        var jsonLevelsWrapper =
            Json.Deserialize(Resources.Load<TextAsset>("levelSequence").text) as Dictionary<string, object>;

        // The "3-" characters are offered only after Boss2 is passed or while Garden is available.
        // Otherwise all of them are disabled below, and BeansHopper is re-enabled once allowed.
        bool canSpawnBeansHopper = Persistence.GetLevelRank(Level.Boss2).passed || (Persistence.GetStateFromLevel(Level.Garden) != LevelState.NotAvailable);

        foreach (var entry in jsonLevelsWrapper)
        {
            var info = entry.Value as Dictionary<string, object>;

            SelectableEntity thisEntity = null;

            bool load;
            // Entries with "load": false are skipped, and a missing key counts as true.
            if (info.TryGetValueAs("load", out load, false) && !load)
            {
                continue;
            }
            
            switch (info[TypeKey] as string)
            {
                case CharacterType:
                {
                    var character = new SelectableCharacter();
                    thisEntity = character;
                    character.id = entry.Key;
                    var levels = info["levels"] as Dictionary<string, object>;
                    var levelsDictionary = new Dictionary<Difficulty, Level>();
                    var difficulties = new[]
                    {
                        Difficulty.Tutorial,
                        Difficulty.Normal,
                        Difficulty.Hard
                    };
                    // Every difficulty key is filled, with None for missing ones, so later lookups
                    // by difficulty never miss.
                    for (int i = 0; i < difficulties.Length; i++)
                    {
                        Difficulty diff = difficulties[i];
                        string diffString = diff.ToString();
                        levelsDictionary[diff] = levels.ContainsKey(diffString)
                            ? LevelSelector.LevelFromString(levels[diffString] as string)
                            : Level.None;
                    }

                    character.levels = levelsDictionary;

                    var normalLevel = character.levels[Difficulty.Normal];
                    var hardLevel = character.levels[Difficulty.Hard];
                    if (GC.levelMetadata.ContainsKey(normalLevel))
                    {
                        var levelMeta = GC.levelMetadata[normalLevel];
                        character.charactersNormal = levelMeta.characters;
                        character.portraitsNormal = levelMeta.portraits;
                        character.bpmNormal = (int) levelMeta.bpm;
                        character.levelType = levelMeta.type;
                    }
 
                    if (GC.levelMetadata.ContainsKey(hardLevel))
                    {
                        var levelMeta = GC.levelMetadata[hardLevel];
                        character.charactersHard = GC.levelMetadata[hardLevel].characters;
                        character.portraitsHard = levelMeta.portraits;
                        character.bpmHard = (int) GC.levelMetadata[hardLevel].bpm;
                    }

                    // Optional flags default to false. group is required and converted to an int.
                    character.hardEnabled = info.ContainsKey("hardEnabled") && (bool) info["hardEnabled"];
                    character.skipCamAnimOnSelect = info.ContainsKey("skipCamAnimOnSelect") &&
                                                    (bool) info["skipCamAnimOnSelect"];
                    character.leftPager = info.ContainsKey("leftPager") && (bool) info["leftPager"];
                    character.group = Convert.ToInt32(info["group"]);

                    character.gameObject = GameObject.Find(character.id);

                    if (character.gameObject == null)
                    {
                        Debug.LogWarning("character with id: " + character.id + " not found.");
                        continue;
                    }

                    character.gamePosition = character.gameObject.transform.position;

                    character.normalEnabled = (bool) info["normalEnabled"];
                    if (entry.Key == "1-X") // Is Tobira in the right arm room
                    {
                        character.hardEnabled = RDUtils.Passed(Level.KnowYou);
                    }
                    else if (entry.Key == "2-X") // Kira in the office
                    {
                        character.normalEnabled = RDUtils.Passed(Level.SongOfTheSea);
                        character.hardEnabled = RDUtils.Passed(Level.Blurred);
                    }
                    else if (entry.Key == "3-X")
                    {
                        // The index recorded is the one this character will get when it is
                        // appended below. Once Lesmis is passed, the chair character is hidden and
                        // sleeping Paige replaces it, unless Paige is away, in which case the
                        // fireplace goes out.
                        character.normalEnabled = RDUtils.Passed(Level.DistantDuet);
                        osmIndex = selectableEntities.Count;
                        if (Persistence.GetLevelRank(Level.Lesmis).passed)
                        {
                            character.gameObject.SetActive(false);
                            sleepingPaige.gameObject.SetActive(!paigeIsAwayFromHospital);
                            if (paigeIsAwayFromHospital)
                            {
                                mainWard.ToggleFireplace(false);
                            }
                        }
                    }
                    else if (entry.Key == "7-X") // Marks in the v-dash room
                    {
                        // Keeps Montage2's rank in step with Montage: unlocked after Montage is
                        // passed, and relocked to -2 while Montage is not passed.
                        if (RDUtils.Passed(Level.Montage))
                        {
                            if (RDUtils.Locked(Level.Montage2))
                            {
                                Persistence.SetLevelRank(Level.Montage2, (Rank)(-1), false);
                            }
                        }
                        else if (!RDUtils.Locked(Level.Montage2))
                        {
                            Persistence.SetLevelRank(Level.Montage2, (Rank)(-2), true);
                        }

                        character.normalEnabled = !RDUtils.Locked(Level.Montage);
                    }
                    else if (entry.Key == Montage2)
                    {
                        character.normalEnabled = RDUtils.Passed(Level.Montage);
                    }
                    else if (entry.Key == "1-CNY")
                    {
                        // Shown only inside the Chinese New Year window and after
                        // OrientalInsomniac is passed. While shown, its level is opened as
                        // unplayed.
                        bool cny = CheckCNY() && RDUtils.Passed(Level.OrientalInsomniac);
                        character.normalEnabled = cny;
                        character.gameObject.SetActive(cny);
                        if (cny)
                        {
                            Persistence.SetLevelRank(Level.GongXi, (Rank)(-1), false);
                        }
                    }
                    else if (entry.Key == "1-BOO")
                    {
                        bool halloween = RDBase.IsHalloweenWeek() && RDUtils.Passed(Level.OrientalInsomniac);
                        character.normalEnabled = halloween;
                        character.gameObject.SetActive(halloween);
                        if (halloween)
                        {
                            Persistence.SetLevelRank(Level.Halloween, (Rank)(-1), false);
                        }
                    }
                    else if (entry.Key == "3-B1")
                    {
                        bool passedSong = false;
                        character.normalEnabled = passedSong;
                        character.gameObject.SetActive(passedSong);
                    }
                    else if (entry.Key == "X-1")
                    {
                        bool a1abletonLive = RDUtils.Passed(Level.Montage2);
                        character.normalEnabled = a1abletonLive;
                        character.gameObject.SetActive(a1abletonLive);
                    }
                    else if (character.group == 3)
                    {
                        // Group 3 characters appear after OrientalInsomniac is passed. Each collab
                        // level is opened once its matching main level is passed.
                        if (entry.Key == "X-MAT")
                        {
                            if (RDUtils.Passed(Level.Garden))
                            {
                                var level = Level.MeetAndTweet;
                                Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                            }
                        }
                        else if (entry.Key == "X-KOB")
                        {
                            if (RDUtils.Passed(Level.KnowYou))
                            {
                                var level = Level.SparkLine;
                                Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                            }
                        }
                        else if (entry.Key == "X-WOT")
                        {
                            if (RDUtils.Passed(Level.Heldbeats))
                            {
                                var level = Level.Unbeatable;
                                Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                            }
                        }
                        else if (entry.Key == "X-FTS")
                        {
                            if (RDUtils.Passed(Level.Freezeshot))
                            {
                                var level = Level.VividStasis;
                                Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                            }
                        }
                        else if (entry.Key == "X-PBC")
                        {
                            if (RDUtils.Passed(Level.HaileyDuet))
                            {
                                var level = Level.Beatblock;
                                Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                            }
                        }

                        character.normalEnabled = Persistence.GetLevelRank(Level.OrientalInsomniac).passed;
                    }
                    else if (entry.Key == "MD-1") // Musedash levelMd-1
                    {
                        // The collab room character appears after Lesmis is passed, and its first
                        // level is opened at the same time.
                        bool passedLesmis = RDUtils.Passed(Level.Lesmis);
                        character.normalEnabled = passedLesmis;
                        character.gameObject.SetActive(passedLesmis);
                        if (RDUtils.Locked(Level.BlackestLuxuryCar)
                            && passedLesmis)
                        {
                            var level = Level.BlackestLuxuryCar;
                            Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                        }
                    }
                    else if (entry.Key == "2-4") // Marshmallow below the grand piano
                    {
                        // Murmurs opens once KnowYou is ranked LessMiss or better.
                        bool passedKnowYou = RDUtils.GetRank(Level.KnowYou).ToNormal() >= RankType.LessMiss;
                        if (RDUtils.Locked(Level.Murmurs)
                            && passedKnowYou)
                        {
                            var level = Level.Murmurs;
                            Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                        }
                    }
                    else if (character.id == HelpingHands)
                    {
                        bool passedAthleteFinale = Persistence.GetLevelRank(Level.AthleteFinale).passed;
                        character.normalEnabled = passedAthleteFinale;
                        character.gameObject.SetActive(passedAthleteFinale);
                    }
                    else if (character.id == RhythmWeightlifter) // A5: Rhythm Weightlifter
                    {
                        bool passedAF = RDUtils.Passed(Level.AthleteFinale);
                        character.normalEnabled = passedAF;
                        if (RDUtils.Locked(Level.RhythmWeightlifter))
                        {
                            var level = Level.RhythmWeightlifter;
                            Persistence.SetLevelRank(level.ToString(), (Rank)(-1), false);
                        }
                    }
                    else if (character.group == 8) // Act 5
                    {
                        // Before LuckyBreak is passed, the Act 5 night shift is off and only "5-1"
                        // remains. "5-1" is enabled once InsomniacHard is passed while LuckyBreak
                        // is still locked. The other Act 5 characters are hidden.
                        if (!RDUtils.Passed(Level.LuckyBreak))
                        {
                            character.hardEnabled = false;

                            if (character.id == "5-1") // Lucky Break
                            {
                                if (Persistence.GetLevelRank(Level.InsomniacHard).passed && RDUtils.Locked(Level.LuckyBreak))
                                {
                                    character.normalEnabled = true;
                                }
                            }
                            else
                            {
                                character.normalEnabled = false;
                                character.gameObject.SetActive(false);
                            }
                        }

                        if (entry.Key == "5-3")
                        {
                            // StevensonsTango opens once AthleteTherapy is ranked LessMiss or
                            // better.
                            bool passedAthleteTherapy = RDUtils.GetRank(Level.AthleteTherapy).ToNormal() >= RankType.LessMiss;
                            if (RDUtils.Locked(Level.StevensonsTango) && passedAthleteTherapy)
                            {
                                Persistence.SetLevelRank(Level.StevensonsTango, (Rank)(-1), false);
                            }
                        }
                    }
                    else if (character.group == 10) // Act 6 & 7
                    {
                        // Every group 10 character except "6-1" needs HaileyDuet passed. "6-2" is
                        // only visible after EdegaRave.
                        var passedMD1 = RDUtils.Passed(Level.HaileyDuet);

                        if (character.id != "6-1")
                        {
                            character.normalEnabled = passedMD1;
                        }

                        if (character.id == "6-2")
                        {
                            character.gameObject.SetActive(RDUtils.Passed(Level.EdegaRave));
                        }
                    }
                    else
                    {
                        character.normalEnabled = (bool) info["normalEnabled"];
                    }

                    // Level names listed under "unlocks". The passed sequences open these, and the
                    // first one gets the introduction.
                    var unlocks = new List<Level>();
                    if (info.ContainsKey("unlocks"))
                    {
                        foreach (object unlockedID in info["unlocks"] as List<object>)
                        {
                            var id = unlockedID as string;
                            unlocks.Add(LevelSelector.LevelFromString(id));
                        }
                    }

                    character.unlocks = unlocks;

                    if (isMobile)
                    {
                        character.cameraOffset = new Vector2(0, character.cameraOffset.y);
                    }

                    if (!canSpawnBeansHopper && character.id.StartsWith("3-"))
                    {
                        character.normalEnabled = false;
                        character.hardEnabled = false;
                    }
                    
                    if(character.id == BeansHopper && canSpawnBeansHopper)
                    {
                        character.normalEnabled = true;
                    }

                    selectableEntities.Add(character);
                    break;
                }
                case ObjectType:
                {
                    var obj = new SelectableObject();
                    thisEntity = obj;
                    obj.id = entry.Key;
                    obj.action = info["action"] as string;
                    
                    obj.group = Convert.ToInt32(info["group"]);
                    obj.normalEnabled = (bool) info["normalEnabled"];
                    obj.hardEnabled = (bool) info["hardEnabled"];

                    obj.gameObject = GameObject.Find(obj.id);

                    // Objects whose id parses as a Level take their level type from the metadata.
                    if (Enum.TryParse(obj.id, out Level level))
                    {
                        LevelMetadata levelMeta = GC.levelMetadata[level];
                        obj.levelType = levelMeta.type;
                    }

                    if (obj.gameObject == null)
                    {
                        Debug.LogWarning("Couldn't find " + obj.id);
                    }

                    // Uses the renderer's bounds centre when there is one, so the entity point
                    // sits in the middle of the sprite rather than at its pivot.
                    var posRenderer = obj.gameObject.GetComponent<Renderer>();
                    Vector3 pos = posRenderer == null ? obj.gameObject.transform.position : posRenderer.bounds.center;
                    obj.gamePosition = new Vector2(pos.x, pos.y);
                    
                    // Ward entrances become enabled on both shifts once the progress each one
                    // needs is reached.
                    if (obj.id  == GoToSVTWard)
                    {
                        if (Persistence.GetLevelRank(Level.OrientalInsomniac).passed)
                        {
                            UnlockEntrance(obj);
                        }
                    }
                    else if (obj.id == MainElevator)
                    {
                        mainElevatorEntranceEntity = obj;
                        mainElevatorEntranceEntityIndex = selectableEntities.Count;
                        if (RDUtils.Passed(Level.AthleteFinale))
                        {
                            UnlockEntrance(obj);
                        }
                    }
                    else if(obj.id == GoToTrain)
                    {
                        if (Persistence.GetLevelRank(Level.Lesmis).passed && Persistence.GetPlayedPostAct3Cutscene())
                        {
                            UnlockEntrance(obj);
                        }
                    }
                    else if (obj.id == GoToArtRoom)
                    {
                        if (RDUtils.Passed(Level.Montage2))
                        {
                            UnlockEntrance(obj);
                        }
                    }
                    else if(obj.id == GoToMuseDashRoom)
                    {
                        if (Persistence.GetLevelRank(Level.Lesmis).passed && Persistence.GetPlayedPostAct3Cutscene())
                        {
                            UnlockEntrance(obj);
                            ActivateEntranceRin();
                        }
                    }
                    else if (obj.id == artCanvasName)
                    {
                        artCanvasEntity = obj;
                        artCanvasEntityIndex = selectableEntities.Count;
                    }
                    else if (obj.id == GoToAthleteWard)
                    {
                        if (Persistence.GetLevelRank(Level.InsomniacHard).passed)
                        {
                            UnlockEntrance(obj);
                        }
                    }
                    else if (obj.id.StartsWith("VoidItem"))
                    {
                        // Void items are enabled once Montage is unlocked. Disabled ones are
                        // hidden by their trailing digit, so "VoidItem2" clears sprite index 1.
                        if (!RDUtils.Locked(Level.Montage))
                        {
                            obj.normalEnabled = true;
                        }

                        if (!obj.normalEnabled)
                        {
                            int index = int.Parse(obj.id[obj.id.Length - 1].ToString()) - 1;
                            abandonedWard.voidItems[index].color = Color.white.WithAlpha(0f);
                        }
                    }

                    selectableEntities.Add(obj);
                    break;
                }
                default:
                    continue;
            }

            var cameraOffset = thisEntity.gameObject.transform.Find("CameraOffset");
            thisEntity.cameraOffset = cameraOffset ? cameraOffset.localPosition : Vector3.zero;

            var descriptionOffset = thisEntity.gameObject.transform.Find("DescriptionOffset");
            thisEntity.descriptionOffset = descriptionOffset ? descriptionOffset.localPosition : Vector3.zero;

            var downArrowOffset = thisEntity.gameObject.transform.Find("DownArrowOffset");
            thisEntity.downArrowOffset = downArrowOffset ? downArrowOffset.localPosition : Vector3.zero;

            var upArrowOffset = thisEntity.gameObject.transform.Find("UpArrowOffset");
            thisEntity.upArrowOffset = upArrowOffset ? upArrowOffset.localPosition : Vector3.zero;
        }
    }
    #endregion

    /// <summary>
    /// Enables the entrance on both shifts and removes its blockade. The athlete ward entrance also
    /// shows Nicole at the blockade until CareLess is passed, and the elevator opens its doors.
    /// </summary>
    public void UnlockEntrance(SelectableEntity selectableObject)
    {
        selectableObject.normalEnabled = true;
        selectableObject.hardEnabled = true;
        if (selectableObject.id == GoToSVTWard)
            mainWard.svtBlockage.SetActive(false);
        else if (selectableObject.id == GoToAthleteWard)
        {
            mainWard.rooftopBlockade.SetActive(false);
            if (!RDUtils.Passed(Level.CareLess))
            {
                // Display Nicole with A5 Blockage
                nicoleAct5Blockage.gameObject.SetActive(true);
                nicoleAct5Blockage.shaderDataSource = nicoleAct5Blockage;
                nicoleAct5Blockage.shaderData.borderColor = Color.black;
                nicoleAct5Blockage.shaderData.outline = 1;
            }
        }
        else if (selectableObject.id == MainElevator)
            mainWard.SetElevatorOpened(true, 999f);
    }

    /// <summary>
    /// Shows only the janitor for the act of the just-played level. All janitors are hidden after
    /// Intro or after a failed LuckyBreak. Act 1 picks janitor 1, 2 or 3 by where the level sits in
    /// the Level order. The extras group uses act 1's first janitor, and janitor 4 also stays for
    /// group 5.
    /// </summary>
    private void PlaceJanitor()
    {
        var janitorList = selectableEntities.FindAll(s => s.id.StartsWith(talkToJanitorName));
        var justPlayedFirstLevel = justPlayedLevel == Level.Intro;
        var justFailedLuckyBreak = justPlayedLevel == Level.LuckyBreak && !RDUtils.Passed(Level.LuckyBreak);
        if (justPlayedFirstLevel || justFailedLuckyBreak)
        {
            printe(justPlayedFirstLevel ? "is intro" : "is lucky break but hasn't beaten it yet.");
            foreach (SelectableEntity janitor in janitorList)
            {
                HideJanitor(janitor);
            }

            return;
        }

        var selectedLevelEntity = selectableEntities.Find(s => s is SelectableCharacter && (s as SelectableCharacter).levels.Values.Contains(justPlayedLevel));
        if (selectedLevelEntity == null)
        {
            Debug.LogWarning("No janitors available for level " + justPlayedLevel);
            return;
        }

        int actType = selectedLevelEntity.group;
        int janitorIndex = 0;

        if (actType == 1) // Movies
        {
            if (justPlayedLevel <= Level.IntermissionFlare)
            {
                janitorIndex = 1;
            }
            else if (justPlayedLevel <= Level.PaigesReckoning)
            {
                janitorIndex = 2;
            }
            else
            {
                janitorIndex = 3;
            }
        }

        if(actType == 3)
        {
            actType = 1;
            janitorIndex = 1;
        }

        foreach (SelectableEntity janitor in janitorList)
        {
            // The janitor number is the last character of the id, so "TalkToJanitor2" gives 2.
            int janitorNumber = (int)char.GetNumericValue(janitor.id.Last());
            if (doingRobots)
            {
                janitor.gameObject.GetComponentInChildren<scrChar>().ChangeCharacter(Character.RhythmJanitorReal, null);
            }

            if (janitor.group != actType)
            {
                if (!(janitorNumber == 4 && actType == 5))
                    HideJanitor(janitor);
            }
            else
            {
                if (actType == 1 && janitorNumber != janitorIndex)
                {
                    HideJanitor(janitor);
                }
            }
        }
    }

    private void HideJanitor(SelectableEntity janitor)
    {
        janitor.normalEnabled = false;
        janitor.hardEnabled = false;
        janitor.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits a random real-time delay, then plays the egg and makes its entity selectable on both
    /// shifts until the clip stops. The last entity with a matching id is used.
    /// </summary>
    IEnumerator ShowEasterEggCo(int easterEggPos)
    {
        EasterEggAnimation easterEgg = easterEggArray[easterEggPos];
        var easterEggActiveTime = UnityEngine.Random.Range(easterEgg.minTimeToPlayAnimation, easterEgg.maxTimeToPlayAnimation);
        yield return new WaitForSecondsRealtime(easterEggActiveTime);

        var entityIndex = -1;
        for (int i = 0; i < selectableEntities.Count; i++)
        {
            if (easterEgg.entityId == selectableEntities[i].id)
            {
                entityIndex = i;
            }
        }

        if (entityIndex >= 0)
        {
            easterEgg.animator.Play();
            
            SelectableEntity entity = selectableEntities[entityIndex];
            entity.hardEnabled = true;
            entity.normalEnabled = true;
            while (easterEgg.animator.IsPlaying(easterEgg.clipName))
            {
                yield return new WaitForEndOfFrame();
            }

            entity.hardEnabled = false;
            entity.normalEnabled = false;
        }
        else
        {
            printe("Easter egg entity " + easterEgg.entityId + " was not found");
        }
    }

    /// <summary>
    /// Opens one of two links, chosen by whether the campaign image is still active, so the choice
    /// follows the cutoff applied in Awake.
    /// </summary>
    public void OpenUnbeatableURL()
    {
        printe("openurl");

        string url = unbeatableKickstarter.gameObject.activeSelf
            ? "https://www.kickstarter.com/projects/dcellgames/unbeatable"
            : "https://www.unbeatablegame.com/";

        Application.OpenURL(url);
    }

    public void OpenMuseDashURL()
    {
        printe("openurl");
        Application.OpenURL("https://store.steampowered.com/app/774171/Muse_Dash/");
    }
    
    /// <summary>
    /// Like the method above, this picks between two links by whether the campaign image is active.
    /// </summary>
    public void OpenBitsAndBopsURL()
    {
        printe("openurl");

        string url = bitsAndBopsKickstarter.gameObject.activeSelf
            ? "https://www.kickstarter.com/projects/tempolabgames/bits-and-bops"
            : "https://www.tempolabgames.com/";

        Application.OpenURL(url);
    }

    public void OpenVividStasisURL()
    {
        printe("openurl");
        Application.OpenURL("https://store.steampowered.com/app/2093940/vividstasis/");
    }

    public void OpenSparkLineURL()
    {
        printe("openurl");
        Application.OpenURL("https://circleofsparks.com/");
    }
    
    public void OpenBeatblockURL()
    {
        printe("openurl");
        Application.OpenURL("https://store.steampowered.com/app/3045200/Beatblock/");
    }

    /// <summary>
    /// True only when both the day level and the night level exist and are enabled. Objects always
    /// return false.
    /// </summary>
    bool CharacterHasManyLevels()
    {
        if (selectedEntity is SelectableObject)
        {
            return false;
        }

        SelectableCharacter character = selectedEntity as SelectableCharacter;
        Dictionary<Difficulty, Level> levels = character.levels;
        int counter = 0;
        if (levels[Difficulty.Normal] != Level.None && character.normalEnabled)
        {
            counter++;
        }

        if (levels[Difficulty.Hard] != Level.None && character.hardEnabled)
        {
            counter++;
        }

        return counter > 1;
    }

    List<SelectableEntity> allWardEntities;

    /// <summary>
    /// Narrates the selected entity with its position among the ward's entities for the current
    /// shift. On a ward change, it rebuilds the ward list sorted by x and first announces the
    /// location, shift and entity count. Character narration adds the description's last line
    /// without its colour tags, and shift or destination hints when the arrows show.
    /// </summary>
    public void SayCurrentEntity(string speech)
    {
        // An unmapped ward index logs an error and yields null, which still counts as a ward
        // change compared with the previous name.
        string locationName = currentWardIndex switch
        {
            1 => "ExitSVTWard.day",
            2 => GoToSVTWard + ".day",
            3 => GoToBasement + ".day",
            5 => "GoToTrain.day",
            6 => "GoToArtRoom.day",
            7 => "GoToMuseDashRoom.day",
            8 => "GoToAthleteWard.day",
            9 => "GoToRooftop.day",
            10 => "GoToRecordsRoom.day",
            11 => "GoToVoid.day",
            _ => new Func<int, string>(v => { Debug.LogError($"new ward index not added here: {v}"); return null; })(currentWardIndex)
        };

        bool wardJustChanged = false;
        if (locationName != lastLocationName)
        {
            wardJustChanged = true;
            lastLocationName = locationName;
            List<SelectableEntity> filtered = new List<SelectableEntity>();
            foreach (SelectableEntity entity in selectableEntities)
            {
                if (currentWardIndex == entity.group
                    && (entity.normalEnabled || entity.hardEnabled))
                {
                    filtered.Add(entity);
                }
            }
            allWardEntities = new List<SelectableEntity>(filtered.OrderBy(p => p.gamePosition.x).ToList());
        }

        List<SelectableEntity> availableEntities = new List<SelectableEntity>();
        foreach(SelectableEntity entity in allWardEntities)
        {
            if(currentDifficulty == Difficulty.Normal && entity.normalEnabled
            || currentDifficulty == Difficulty.Hard && entity.hardEnabled)
            {
                if(entity.group == currentWardIndex)
                {
                    availableEntities.Add(entity);
                }
            }
        }

        // Position is 1-based in the narration. An entity missing from the list would be reported
        // as position 0.
        int entityIndex = availableEntities.FindIndex(entity => entity.id == selectedEntity.id);

        if (wardJustChanged)
        {
            string locationNameTranslated = RDString.Get($"levelSelect.{locationName}");
            var wardStr = changingWard ? RDString.Get("narration.locationMoving") : string.Empty;
            var shiftStr = currentDifficulty == Difficulty.Hard
                ? RDString.Get("narration.night")
                : RDString.Get("narration.day");
            Narration.Set(
                RDString.Get("narration.locationFull")
                               .Replace("[locationName]", locationNameTranslated)
                               .Replace("[movingTo]", wardStr)
                               .Replace("[shift]", shiftStr),
                ElementType.HorizontalList,
                allWardEntities.Count
            );
        }

        var extraText = string.Empty;

        if (selectedEntity is SelectableCharacter)
        {
            string[] titles = description.text.Split('\n');
            
            if (titles.Length >= 4)
            {
                string levelTitleString = titles[titles.Length - 1];
                // Removes the text from each "<" to the next ">" until no colour tags remain, then
                // turns dashes into spaces. "<color=#CCFF22>1-1</color> Name" becomes "1 1 Name".
                while (levelTitleString.Contains("<color=") || levelTitleString.Contains("</color>"))
                    levelTitleString = levelTitleString.Remove(levelTitleString.IndexOf('<'), levelTitleString.IndexOf('>') + 1 - levelTitleString.IndexOf('<'));
                extraText += levelTitleString.Replace("-", " ");
            }
        }

        var extraDescription = string.Empty;
        NarrationActionName[] narrationActionNames = {
            NarrationActionName.ToSelect,
            NarrationActionName.ToPause,
            NarrationActionName.ToNavigateHorizontal
        };

        if (arrowsShouldBeVisible)
        {
            if (selectedEntity is SelectableCharacter)
            {
                narrationActionNames = new[] {
                    NarrationActionName.ToSelect,
                    NarrationActionName.ToChangeShift,
                    NarrationActionName.ToPause,
                    NarrationActionName.ToNavigateHorizontal
                };
                if (currentDifficulty == Difficulty.Normal && selectedEntity.hardEnabled)
                {
                    extraDescription = RDString.Get("narration.nightShift");
                }
                else if (currentDifficulty == Difficulty.Hard && selectedEntity.normalEnabled)
                {
                    extraDescription = RDString.Get("narration.dayShift");
                }
            }
            else  // Object
            {
                narrationActionNames = new[] {
                    NarrationActionName.ToSelect,
                    NarrationActionName.ToChangeDestination,
                    NarrationActionName.ToPause,
                    NarrationActionName.ToNavigateHorizontal
                };
                extraDescription = RDString.Get("narration.destinationAvailable");
            }
        }

        // Hints are appended only when there is already extra text to attach them to.
        if (extraDescription != string.Empty && !string.IsNullOrEmpty(extraText))
        {
            extraText = extraText + RDString.Get("narration.shortPause") + extraDescription;
        }

        Narration.Say(
            speech,
            NarrationCategory.Navigation,
            entityIndex + 1,
            availableEntities.Count,
            ElementType.SelectableEntity,
            null,
            extraText,
            false,
            narrationActionNames
        );
        lastEntityNarration = speech;
    }
    private string firstSpeech = string.Empty;
    private string lastEntityNarration = string.Empty;
    private string lastLocationName = string.Empty;

    /// <summary>
    /// Plays on the level-select mixer group. The returned source lets GoToLevelSequence fade its
    /// sound out.
    /// </summary>
    public static AudioSource LevelSelectPlaySound(string sound = "sndMenuPop", float volume = 1f, float pitch = 1f, float pan = 0f)
    {
        return scrConductor.PlayImmediately(sound, volume, RDUtils.GetMixerGroup("StoryLevelSelect"), pitch, pan);
    }

    /// <summary>
    /// Every shift change rebuilds the characters through UpdateUI(true).
    /// </summary>
    void SetDifficulty(Difficulty newDifficulty)
    {
        currentDifficulty = newDifficulty;
        SetBackgroundAppearance(newDifficulty);
        UpdateUI(true);
    }

    /// <summary>
    /// Toggles between day and night shift. Unless forced, characters with one shift and all
    /// objects only narrate why nothing changed. The bounce is two yoyo moves of 5 and then 1
    /// units, about 0.4 seconds, after the previous bounce is completed and the parents are reset.
    /// </summary>
    void ChangeDifficulty(Direction direction, bool force = false)
    {
        if (!force)
        {
            if (selectedEntity is SelectableCharacter && !CharacterHasManyLevels())
            {
                var dayNight = currentDifficulty == Difficulty.Hard ? RDString.Get("narration.day") : RDString.Get("narration.night");
                Narration.Say(RDString.Get("narration.availableShift").Replace("[shift]", dayNight), NarrationCategory.Navigation);
                return;
            }
            else if(selectedEntity is SelectableObject)
            {
                Narration.Say(RDString.Get("narration.availableShiftNonLevel"), NarrationCategory.Navigation);
                return;
            }
        }

        sequence.Kill(true);

        verticalMovement.transform.localPosition = Vector3.zero;

        train.rowTween?.Kill(false);
        trainMovement.transform.localPosition = Vector3.zero;

        var newDifficulty = currentDifficulty == Difficulty.Normal ? Difficulty.Hard : Difficulty.Normal;

        if (newDifficulty != currentDifficulty)
        {
            SetDifficulty(newDifficulty);
            LevelSelectPlaySound(newDifficulty == Difficulty.Normal ? "sndShiftChangeToDay" : "sndShiftChangeToNight");
        }

        sequence = DOTween.Sequence();

        sequence.Append(verticalMovement.transform.DOLocalMoveY(5f, 0.12f, true).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo));
        sequence.Append(verticalMovement.transform.DOLocalMoveY(1f, 0.08f, true).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo));

        train.CheckForBumpyRows();

        if (!force)
        {
            if (direction == Direction.Up)
            {
                upArrow.Pulse();
            }
            else
            {
                downArrow.Pulse();
            }
        }
    }

    /// <summary>
    /// Only the elevator and the basement computer respond. The index wraps with Mathf.Repeat: with
    /// two destinations, Up from 1 gives 0 and Down from 0 gives 1. The sound plays only when the
    /// index actually changed, so a single destination stays silent.
    /// </summary>
    void ChangeVerticalDestination(Direction direction)
    {

        if (selectedEntity is not SelectableObject selectableObject
         || selectableObject.id != MainElevator
            && selectableObject.id != BasementComputer)
        {
            return;
        }

        var chosenArrow = direction == Direction.Up
                        ? upArrow
                        : downArrow;
        chosenArrow.Pulse();

        var previousIndex = selectedVerticalIndex;
        selectedVerticalIndex = (int) Mathf.Repeat(selectedVerticalIndex + (direction == Direction.Up ? 1 : -1), selectedVerticalDestinations.Count);

        if (selectedVerticalIndex != previousIndex)
            LevelSelectPlaySound("sndSelectObject", 1f, RDUtils.PitchSemitonesToPercent(direction == Direction.Up ? 0.5f : -0.5f));
        
        UpdateUI();
    }

    /// <summary>
    /// Locks input, fades out the quote, music and ambience, and plays the enter animation before
    /// loading the level. The Montage level rises and zooms into black. Others use the blit cutoff,
    /// distorted for bosses. Loading starts transitionDuration + 0.5 seconds after the first fade:
    /// 1 + 2 + 0.5 = 3.5 seconds normally, or 0.25 + 0.5 + 0.5 = 1.25 with fast menus.
    /// </summary>
    public void GoToLevelSequence(string levelToGo)
    {
        printe("levelToGo: " + levelToGo);
        controlsAreLocked = true;

        float startFadeTime = Persistence.GetFastMenu() ? 0.25f : 1f;
        var transitionDuration = Persistence.GetFastMenu() ? cutoffAnimDuration / 4f : cutoffAnimDuration;

        Persistence.SetPlayedPassedLevelCutscene(false);

        string regularOrBossMenuSelect = GC.levelMetadata[LevelSelector.LevelFromString(levelToGo)].type == LevelType.Boss ? "sndMenuSelectBoss" : "sndMenuSelect";

        // Audio
        var enterLevelSound = LevelSelectPlaySound(regularOrBossMenuSelect);
        Narration.Say(RDString.Get("common.startLevelButton"), NarrationCategory.Navigation);

        quoteSeq.Kill();
        patientQuote.DOFade(0f, startFadeTime).SetUpdate(true).OnComplete(() =>
        {
            patientQuote.gameObject.SetActive(false);
        });

        conductor.StopSong(startFadeTime);

        StopAllAmbiences(startFadeTime);

        if (!Persistence.GetReducedFlash())
        {
            RDBase.Vfx.Flash(-1, 0.5f);
        }

        Level levelVar = RDUtils.ParseEnum<Level>(levelToGo, Level.None);

        bool isBoss = false; // Bosses have distortion
        if (levelVar != Level.None)
        {
            isBoss = GC.levelMetadata[levelVar].type == LevelType.Boss;
        }

        if(levelVar == Level.Montage)
        { 
            abandonedWard.SetDoorOpened(true, 1f);
            heartMonitor.Hide(null);
            RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
        }

        // Playing the "open" expression for characters with a "character:Book*WhatEverTheNamIs".
        var currentEntity = (selectedEntity as SelectableCharacter);
        if(currentEntity != null)
        {
            scrChar thisChar = currentEntity.gameObject.GetComponent<scrChar>();
            if(thisChar.character.ToString().StartsWith("Book"))
            {
                thisChar.PlayExpression("open");
            }
        }

        var delayTime = startFadeTime;
        DOVirtual.DelayedCall(delayTime, () =>
        {
            if(enterLevelSound != null)
            {
                enterLevelSound.DOFade(0, transitionDuration);
            }

            if (levelVar != Level.None)//if a level was played
            {
                if(levelVar == Level.Montage)
                {
                    cameraObject.transform.DOLocalMoveY(10f, transitionDuration).SetRelative().SetEase(Ease.InSine);
                    cameraObject.GetComponentInChildren<RDCamera>().Zoom(5f, transitionDuration, Ease.InSine).SetUpdate(true);
                    RDBase.Vfx.GetRoomOverlay().sprite.DOColor(Color.black.WithAlpha(1f), transitionDuration)
                        .From(Color.black.WithAlpha(0f), true, false).SetEase(Ease.InQuad).SetUpdate(true);
                }
                else
                {
                    blitTransitionMaterial.SetTexture(TransitionTexID, transitionTexture);
                    blitTransitionMaterial.DOFloat(1f, CutoffID, transitionDuration);
                    blitTransitionMaterial.SetInt("_Distort", (isBoss) ? 1 : 0);
                }

                // The last played level is saved here, before loading, so returning to this scene
                // restores the selection to it unless dog mode is loading.
                if (!scnGame.loadDogMode)//if not dog mode, save the level
                {
                    Persistence.SetLastPlayedLevel(levelToGo);
                }
            }

            DOVirtual.DelayedCall(transitionDuration + 0.5f, () =>
            {
                if (levelVar == Level.RhythmWeightlifter)
                {
                    scnBase.GoToRhythmWeightlifter();
                }
                else
                {
                    // The speed flag for 1x is cleared for VividStasis in two-player mode.
                    // RhythmWeightlifter loads its own scene.
                    var is1x = scnGame.levelSpeed == 1;
                    if (is1x && GC.twoPlayerMode && levelVar == Level.VividStasis)
                    {
                        is1x = false;
                    }

                    scnBase.GoToLevel(levelToGo, true, is1x);
                }
            });
        });
    }

    /// <summary>
    /// True strictly after midnight of the computed New Year date and before midnight 15 days
    /// later, in local time. That covers the New Year day and the fourteen days after it.
    /// </summary>
    bool CheckCNY()
    {
        var dateBasedChineseNewYear = RDUtils.GetDateOfChineseNewYear();
        int year = dateBasedChineseNewYear.Item1;
        int month = dateBasedChineseNewYear.Item2;
        int day = dateBasedChineseNewYear.Item3;
        DateTime chineseNewYearOfTheDate = new DateTime(year, month, day);
        DateTime chineseNewYearOfTheDatePlus15Days = chineseNewYearOfTheDate.AddDays(15);
        long ticksNow = System.DateTime.Now.Ticks;
        long ticksChineseNewYear = chineseNewYearOfTheDate.Ticks;
        long ticksChineseNewYearPlus15 = chineseNewYearOfTheDatePlus15Days.Ticks;
        return ticksNow > ticksChineseNewYear && ticksNow < ticksChineseNewYearPlus15;
    }

    /// <summary>
    /// Builds the clock label from the hour modulo 12. On day shift, hours 6 to 11 of either half
    /// read AM and hours 0 to 5 read PM. Night shift swaps them. At 15:00 the hour is 3, which
    /// reads PM on day shift and AM on night shift.
    /// </summary>
    static string GetMeridiem(Difficulty difficulty)
    {
        int hour = DateTime.Now.Hour % 12;
        if (difficulty == Difficulty.Normal)
        {
            if (hour >= 6) return "AM"; return "PM";
        }
        else
        {
            if (hour >= 6) return "PM"; return "AM";
        }
    }

    private Level GetLevelWithIndexAndDifficulty(int index, Difficulty difficulty)
    {
        return (selectableEntities[index] as SelectableCharacter).levels[difficulty];
    }

    /// <summary>
    /// Restores day shift when the just-played level is the character's tutorial or day level, or
    /// is None, the opening credits or Intro. Any other level restores night shift.
    /// </summary>
    private Difficulty GetDifficultyFromIndex(int index)
    {
        SelectableCharacter character = selectableEntities[index] as SelectableCharacter;
        if (justPlayedLevel == character.levels[Difficulty.Tutorial] || justPlayedLevel == character.levels[Difficulty.Normal] || justPlayedLevel == Level.None || justPlayedLevel == Level.OpeningCreds || justPlayedLevel == Level.Intro)
        {
            return Difficulty.Normal;
        }

        return Difficulty.Hard;
    }

    /// <summary>
    /// Falls back to index 0 with a warning when the computer entity is missing.
    /// </summary>
    private int GetBasementComputerId()
    {
        for (int i = 0; i < selectableEntities.Count; i++)
        {
            if (selectableEntities[i] is SelectableObject && (selectableEntities[i] as SelectableObject).id == BasementComputer)
            {
                return i;
            }
        }

        Debug.LogWarning("Came from BasementComputer but no selectable object with the BasementComputer id was found");
        return 0;
    }

    /// <summary>
    /// Returns the first character that lists the level under any difficulty. Unknown levels and
    /// None return 0, so the selection falls back to the first entity.
    /// </summary>
    private int GetCharacterIndexFromLevel(Level level)
    {
        if (level == Level.None)
        {
            return 0;
        }

        for (int i = 0; i < selectableEntities.Count; i++)
        {
            if (selectableEntities[i] is SelectableCharacter)
            {
                var selectableLevels = (selectableEntities[i] as SelectableCharacter).levels;
                foreach (KeyValuePair<Difficulty, Level> diffLevel in selectableLevels)
                {
                    if (diffLevel.Value == level)
                    {
                        return i;
                    }
                }
            }
        }

        return 0;
    }

    private int GetNextAvailableLevelIndex(int currentIndex)
    {
        if (currentIndex == selectedEntityIndex)
        {
            return GetNextAvailableLevelIndex(currentIndex + 1);
        }

        var entity = selectableEntities[currentIndex];
        if (entity is SelectableObject || !entity.normalEnabled || entity.group != currentWardIndex)
        {
            return GetNextAvailableLevelIndex(currentIndex + 1);
        }

        return currentIndex;
    }

    private int GetNextAvailableIndex(int currentIndex)
    {
        // skipping the currently selected (because it would already be true)
        if (currentIndex == selectedEntityIndex)
        {
            return GetNextAvailableIndex(currentIndex + 1);
        }

        var entity = selectableEntities[currentIndex];
        if (!entity.normalEnabled || entity.group != currentWardIndex)
        {
            return GetNextAvailableIndex(currentIndex + 1);
        }

        return currentIndex;
    }

    private int GetPreviousAvailableIndex(int currentIndex)
    {
        // skipping the currently selected (because it would already be true)
        if (currentIndex == selectedEntityIndex)
        {
            return GetPreviousAvailableIndex(currentIndex - 1);
        }

        var entity = selectableEntities[currentIndex];
        if (!entity.normalEnabled || entity.group != currentWardIndex)
        {
            return GetPreviousAvailableIndex(currentIndex - 1);
        }

        return currentIndex;
    }

    private void MakeCharacterGiveGift(SelectableEntity character, Gift counter)
    {
        modeXX = !modeXX;
        if (modeXX)
        {
            Vector3 pos = character.gameObject.transform.position;

            float x = pos.x - cameraObject.transform.position.x;
            float y = pos.y;

            print(character.id + "| x: " + x + " y: " + y);
            FreeStar.MoveXY(x, y);
        }
        else
        {
            FreeStar.MoveXY(CounterStarIcon.position);
        }
    }
    #region Controller Input
    private bool IsAnyArrowKeyDown()
    {
        return RDInput.rightIsPressed || RDInput.leftIsPressed || RDInput.upIsPressed || RDInput.downIsPressed;
    }
    #endregion
    /// <summary>
    /// On-screen buttons step once on press and set a hold flag. Update uses that flag for
    /// auto-repeat until the matching release handler clears it.
    /// </summary>
    public void LeftArrowTouchButtonDown()
    {
        leftArrowButtonDown = true;
        LeftArrowAction();
    }

    public void RightArrowTouchButtonDown()
    {
        rightArrowButtonDown = true;
        RightArrowAction();
    }

    public void LeftArrowTouchButtonUp()
    {
        leftArrowButtonDown = false;
    }

    public void RightArrowTouchButtonUp()
    {
        rightArrowButtonDown = false;
    }

    /// <summary>
    /// Held buttons count only while at least one touch is active.
    /// </summary>
    private bool IsAnyTouchButtonDown()
    {
        return (leftArrowButtonDown || rightArrowButtonDown) && Input.touches.Length > 0;
    }

    /// <summary>
    /// Tries both a shift change and a destination change. Each one returns early when it does not
    /// apply to the selected entity. touchBlocked is then set on RDInput.
    /// </summary>
    public void UpArrowAction()
    {
        if (controlsAreLocked)
            return;
        ChangeDifficulty(Direction.Up);
        ChangeVerticalDestination(Direction.Up);
        RDInput.touchBlocked = true;
    }

    public void DownArrowAction()
    {
        if (controlsAreLocked)
            return;
        ChangeDifficulty(Direction.Down);
        ChangeVerticalDestination(Direction.Down);
        RDInput.touchBlocked = true;
    }

    public void LeftArrowAction()
    {
        if (controlsAreLocked)
            return;
        ChangeSelectedEntity(Direction.Previous);
        RDInput.touchBlocked = true;
    }

    public void RightArrowAction()
    {
        if (controlsAreLocked)
            return;
        ChangeSelectedEntity(Direction.Next);
        RDInput.touchBlocked = true;
    }

    public void EnterAction()
    {
        if (enterIsLocked)
        {
            return;
        }

        PerformEntityAction();
    }

    /// <summary>
    /// Same search as FindSelectableEntity, but returns null without logging.
    /// </summary>
    private SelectableEntity GetSelectableEntity(string id)
    {
        foreach (SelectableEntity entity in selectableEntities)
        {
            if (entity.id.Equals(id))
            {
                return entity;
            }
        }

        return null;
    }

    /// <summary>
    /// Animates a ward change. With fast menus or skipped transitions, unless forced, it plays a
    /// short sound and runs both callbacks at once. Otherwise the pieces close over the origin,
    /// onArrive runs at the halfway point while the pieces open onto the target, and onFinish runs
    /// at 1.85 times the half duration. With a half duration of 1 second, that is 1 and 1.85
    /// seconds.
    /// </summary>
    void DoTransition(SelectableEntity fromEntity, SelectableEntity toEntity, System.Action onArrive = null, System.Action onFinish = null, bool forceMenuTransition = false)
    {
        if (Persistence.GetFastMenu() || RDBase.debugSettings.SkipMenuTransitions)
        {
            if (!forceMenuTransition)
            {
                LevelSelectPlaySound("sndTransitionShort");
                onArrive?.Invoke();
                onFinish?.Invoke();
                UpdateMusic(toEntity, true);
                return;
            }
        }

        transitionAnimation.isReversed = true;
        transitionAnimation.CalculateTransitionPieces();
        transitionAnimation.PlayTransition(fromEntity, false);

        var halfDuration = transitionAnimation.transitionDuration;

        cameraObject.transform.DOKill();

        LevelSelectPlaySound("sndTransitionOut");

        StopAllAmbiences(halfDuration);

        DOVirtual.DelayedCall(halfDuration, () =>
        {
            LevelSelectPlaySound("sndTransitionIn");
            StartAllAmbiences(0.2f);
            UpdateMusic(toEntity, true);
            onArrive?.Invoke();
            transitionAnimation.isReversed = false;
            transitionAnimation.PlayTransition(toEntity, true);
            
        });

        DOVirtual.DelayedCall(halfDuration * 1.85f, () =>
        {
            onFinish?.Invoke();
        });
    }

    /// <summary>
    /// Acts on the selected entity. An available level opens the heart monitor, with a one-time
    /// overlay warning first for AthleteFinale on macOS. A locked level shakes and counts presses.
    /// Objects lock controls and then transition, open a scene, show the art canvas, run ink or run
    /// their own action.
    /// </summary>
    private void PerformEntityAction()
    {
        if (controlsAreLocked || dialogueIsRunning)
            return;

        if (selectedEntity is SelectableCharacter)
        {
            SelectableCharacter character = selectedEntity as SelectableCharacter;

            Level level = character.levels[currentDifficulty];

            if (Persistence.GetStateFromLevel(level) != LevelState.NotAvailable)
            {
                if(level == Level.AthleteFinale && !steamOverlayDialoguePlayed
                    && isMac && SteamWorkshop.OverlayEnabled()
                    && (RDC.windowMovement == WindowMovement.None || RDC.windowMovement == WindowMovement.OneScreen))
                {
                    controlsAreLocked = true;
                    steamOverlayDialoguePlayed = true;

                    ink.Run("Level_AthleteFinale_New_SteamOverlay", () =>
                    {
                        SelectCharacter(character, currentDifficulty);
                    }, null, false);
                }
                else
                {
                    SelectCharacter(character, currentDifficulty);
                }
            }
            else
            {
                // A locked level shakes both the camera and the scene root. The twentieth press in
                // a row, without moving in between, plays the mashing dialogue and unlocks its
                // achievement.
                wrldCamera.transform.DOKill(true);
                wrldCamera.transform.DOShakePosition(0.5f, 3, 40, 90, true);

                GameObject scene = GameObject.Find("Scene");

                scene.transform.DOKill(true);
                scene.transform.DOShakePosition(0.5f, 3, 40, 90, true);

                LevelSelectPlaySound("sndError");
                lockedLevelPresses += 1;
                if (lockedLevelPresses == 20)
                {
                    controlsAreLocked = true;

                    ink.Run("MashingLockedLevel", () =>
                    {
                        controlsAreLocked = false;
                    });

                    Persistence.UnlockAchievement(Achievement.LevelSelectSpam);
                }
            }
        }
        else if (selectedEntity is SelectableObject)
        {
            controlsAreLocked = true;

            SelectableObject currentSelectableObject = selectedEntity as SelectableObject;
            KeyInfoPanel.instance.UpdateShortcutsRowWithStrings(buttonInstructionsDefault);

            if (currentSelectableObject.action.StartsWith(TransitionKey) || currentSelectableObject.action == vendingMachinePaigeActionId)
            {
                // The elevator replaces the target with the chosen destination's entity id. The
                // void fades all music during the transition.
                var str = currentSelectableObject.action.Replace(TransitionKey, "");
                string transitionTo = str;
                if (currentSelectableObject.id == MainElevator)
                {
                    transitionTo = selectedVerticalDestinations[selectedVerticalIndex].targetObjectId;
                    if (transitionTo == ExitVoid)
                    {
                        MusicFadeOut(transitionAnimation.transitionDuration);
                        RDBaseDllDummy.printem("the void fades out all music");
                    }
                }

                // Each story cutscene plays once, when its exit or entrance is used after the
                // required level is passed. The post-Act-3 check has no played flag of its own.
                var shouldPlayPostAct2Cutscene = currentSelectableObject.id == ExitSVTWard && !Persistence.GetPlayedPostAct2Cutscene() && Persistence.GetLevelRank(Level.Boss2).passed;
                var shouldPlayPostAct3Cutscene = currentSelectableObject.id == vendingMachinePaigeName && Persistence.GetLevelRank(Level.Lesmis).passed;
                var shouldPlayPostAct4Cutscene = currentSelectableObject.id == "ExitTrain" && !Persistence.GetPlayedPostAct4Cutscene() && Persistence.GetLevelRank(Level.KnowYou).passed;
                var shouldPlayCareLess = currentSelectableObject.id == GoToAthleteWard && !Persistence.GetLevelRank(Level.CareLess).passed;
                var shouldPlayPreAct6Cutscene = currentSelectableObject.id == ExitAthleteWard && !Persistence.GetPlayedPreAct6Cutscene() && Persistence.GetLevelRank(Level.AthleteFinale).passed;
                var shouldPlayPreBitternessCutscene = currentSelectableObject.id == ExitRecordsRoom && !Persistence.GetPlayedPreBitternessCutscene() && Persistence.GetLevelRank(Level.Blurred).passed;
                var shouldPlayRooftopCutscene = currentSelectableObject.id == ExitSVTWard && !Persistence.GetPlayedRooftopCutscene() && Persistence.GetLevelRank(Level.Bitterness).passed;
                var shouldPlayCutscene = shouldPlayPostAct2Cutscene
                                      || shouldPlayPostAct3Cutscene
                                      || shouldPlayPostAct4Cutscene
                                      || shouldPlayPreAct6Cutscene
                                      || shouldPlayPreBitternessCutscene
                                      || shouldPlayRooftopCutscene;

                // Entering the athlete ward before CareLess is passed runs the blockade dialogue
                // instead. It then transitions to the SVT exit, switches to night shift, and
                // spotlights the CareLess character.
                if (shouldPlayCareLess)
                {
                    int careless = GetCharacterIndexFromLevel(Level.CareLess);
                    SelectableCharacter carelessChar = selectableEntities[careless] as SelectableCharacter;

                    SelectableEntity svtExit = GetSelectableEntity(ExitSVTWard);
                    controlsAreLocked = true;
                    dialogueIsRunning = true;

                    ink.Run("Act5_Blockade", () =>
                    {
                        dialogueIsRunning = false;
                        
                        System.Action onCareLessArrive = () =>
                        {
                            if (currentDifficulty == Difficulty.Normal)
                            {
                                ChangeDifficulty(Direction.Down, true);
                            }

                            MoveCamera(careless, false);
                            UpdateUI(true);
                            RDBase.Vfx.SpotlightFocusFromCenter(carelessChar.animation.transform.position.x, 0.5f, false, null, 1f);
                        };
                        System.Action onCareLessFinish = () =>
                        {
                            DOVirtual.DelayedCall(0.5f, () =>
                            {
                                controlsAreLocked = false;
                                RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
                            });
                        };

                        DoTransition(currentSelectableObject, svtExit, onCareLessArrive, onCareLessFinish);
                    });
                    return;
                }

                // indexToSelect ends at the target's index, or at the list count when no entity
                // matches.
                previousWard = transitionTo;
                SelectableEntity entityToSelect = null;
                int indexToSelect = 0;
                foreach (SelectableEntity entity in selectableEntities)
                {
                    if (entity.id.Equals(transitionTo))
                    {
                        entityToSelect = entity;
                        break;
                    }

                    indexToSelect += 1;
                }

                if (currentSelectableObject.id == "ExitRooftop")
                {
                    selectedVerticalIndex = 1;
                }
                else
                {
                    selectedVerticalIndex = 0;
                }

                // if entityToSelect is null and no cutscene is going to play
                if (entityToSelect == null && !shouldPlayCutscene)
                {
                    Debug.LogWarning("Object not found");
                    return;
                }

                if (currentSelectableObject.id == GoToTrain)
                {
                    LevelSelectPlaySound("sndTrainWhistle");
                }
                else if (currentSelectableObject.id == MainElevator
                        || currentSelectableObject.id == ExitRecordsRoom)
                {
                    LevelSelectPlaySound("sndElevatorDing");
                }


                // Arriving at the records room can queue the HaileyDuet introduction, once per
                // save, and the Bitterness warning, once per run while Bitterness is unlocked but
                // not passed.
                var shouldPlayHaileyDuetIntroduction = entityToSelect?.id == ExitRecordsRoom && !Persistence.GetPlayedHaileyDuetIntroduction();
                var shouldPlayBitternessWarning = entityToSelect?.id == ExitRecordsRoom && !bitternessWarningPlayed && !RDUtils.Locked(Level.Bitterness) && !RDUtils.Passed(Level.Bitterness);
                System.Action onArrive = delegate
                {
                    if (entityToSelect != null)
                    {
                        changingWard = true;
                        MoveCamera(indexToSelect, false, true);
                        UpdateUI();
                    }

                    // These destinations force day shift on arrival: the art room, the collab
                    // room, the basement, the athlete ward before LuckyBreak is passed, the void
                    // and the records room.
                    bool leavesNightShift = currentSelectableObject.id is GoToArtRoom or GoToMuseDashRoom or GoToBasement
                                         || currentSelectableObject.id == GoToAthleteWard && !RDUtils.Passed(Level.LuckyBreak)
                                         || entityToSelect?.id is ExitVoid or ExitRecordsRoom;
                    if (leavesNightShift && currentDifficulty == Difficulty.Hard)
                    {
                        ChangeDifficulty(Direction.Down, true);
                    }

                    // Cutscenes that load a new scene return right away, skipping Rin and the
                    // easter eggs.
                    if (shouldPlayPostAct2Cutscene)
                    {
                        GoToCutscene("act3_cutsceneA");
                        Persistence.SetLastPlayedLevel(Level.Garden);
                        Persistence.SetPlayedPostAct2Cutscene(true);
                        Persistence.SaveCurrentSlot();
                        return;
                    }
                    else if (shouldPlayPostAct3Cutscene)
                    {
                        GoToCutscene("act4_cutsceneA");
                        Persistence.SetLastPlayedLevel(Level.Heldbeats);
                        Persistence.SetPlayedPostAct3Cutscene(true);
                        Persistence.SaveCurrentSlot();
                        return;
                    }
                    else if (shouldPlayPostAct4Cutscene)
                    {
                        // After Act 4, the camera goes to OrientalInsomniac and switches to night
                        // shift for its introduction. The spotlight opens 1 second later and the
                        // dialogue unlocks controls.
                        controlsAreLocked = true;
                        dialogueIsRunning = true;
                        Persistence.SetLastPlayedLevel(Level.InsomniacHard);

                        int soiIndex = GetCharacterIndexFromLevel(Level.OrientalInsomniac);

                        MoveCamera(soiIndex, true, false);

                        var soiCharacter = selectableEntities[soiIndex] as SelectableCharacter;
                        DOVirtual.DelayedCall(1f, () => RDBase.Vfx.SpotlightFocusFromCenter(soiCharacter.animation.transform.position.x, 0.5f, true,
                            RDUtils.GetMixerGroup("StoryLevelSelect"), 1));

                        if (currentDifficulty == Difficulty.Normal)
                        {
                            ChangeDifficulty(Direction.Up, false);
                        }

                        Persistence.SetPlayedPostAct4Cutscene(true);
                        Persistence.SaveCurrentSlot();
                        ink.Run("Level_InsomniacHard_New", () =>
                        {
                            controlsAreLocked = false;
                            dialogueIsRunning = false;
                            RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
                        });
                    }

                    if (shouldPlayPreBitternessCutscene)
                    {
                        controlsAreLocked = true;
                        dialogueIsRunning = true;
                        Persistence.SetLastPlayedLevel(Level.Bitterness);

                        int bitternessIndex = GetCharacterIndexFromLevel(Level.Bitterness);

                        MoveCamera(bitternessIndex, true, false);

                        var bitternessCharacter = selectableEntities[bitternessIndex] as SelectableCharacter;
                        DOVirtual.DelayedCall(1f, () => RDBase.Vfx.SpotlightFocusFromCenter(bitternessCharacter.animation.transform.position.x, 0.5f, true,
                            RDUtils.GetMixerGroup("StoryLevelSelect"), 1));

                        if (currentDifficulty == Difficulty.Normal)
                        {
                            ChangeDifficulty(Direction.Up, false);
                        }

                        Persistence.SetPlayedPreBitternessCutscene(true);
                        Persistence.SaveCurrentSlot();

                        DOVirtual.DelayedCall(1f, () =>
                        {
                            ink.Run("Level_Bitterness_New", () =>
                            {
                                controlsAreLocked = false;
                                dialogueIsRunning = false;
                                RDBase.Vfx.SpotlightOpenAllTheWay(1f, true, RDUtils.GetMixerGroup("StoryLevelSelect"));
                            }, null, false);
                        });

                        entityToSelect = GetSelectableEntity(ExitSVTWard);
                    }

                    if (shouldPlayPreAct6Cutscene)
                    {
                        GoToCutscene("EdegaPerformance/EdegaPerformance");
                        Persistence.SetLastPlayedLevel(Level.AthleteFinale);
                        Persistence.SetLevelRank(Level.HaileyDuet, (Rank)(-1), false);
                        Persistence.SetPlayedPreAct6Cutscene(true);
                        Persistence.SaveCurrentSlot();
                    }

                    if (shouldPlayRooftopCutscene)
                    {
                        GoToCutscene(Persistence.GetPaigeEnding() ? "cutscene_rooftop_paige" : "cutscene_rooftop");
                        Persistence.SetLastPlayedLevel(Level.Bitterness);
                        Persistence.SetPlayedRooftopCutscene(true);
                        Persistence.SetPlayedPassedLevelCutscene(false);
                        Persistence.SaveCurrentSlot();
                    }

                    if (transitionTo == ExitMuseDashRoom)
                    {
                        MoveRin(1, transitionAnimation.transitionDuration);
                    }
                    else if (transitionTo == GoToMuseDashRoom)
                    {
                        MoveRin(3, transitionAnimation.transitionDuration);
                    }
                    else if (transitionTo == ExitSVTWard && halloweenMode)
                    {
                        TriggerSVTWindowMan();
                    }

                    // Half a second after arriving, each easter egg for this ward either counts
                    // down its cooldown or, at zero, resets the cooldown and rolls its chance.
                    DOVirtual.DelayedCall(0.5f, () =>
                    {
                        for (var i = 0; i < easterEggArray.Length; i++)
                        {
                            EasterEggAnimation easterEgg = easterEggArray[i];
                            if (easterEgg.wardName != previousWard)
                            {
                                continue;
                            }

                            if (easterEgg.currentBetweenShowUps == 0)
                            {
                                easterEgg.currentBetweenShowUps = easterEgg.minTimesBetweenShowUps;
                                if (UnityEngine.Random.Range(0f, 1f) <= easterEgg.showUpChance)
                                {
                                    StartCoroutine(ShowEasterEggCo(i));
                                }
                            }
                            else
                            {
                                easterEgg.currentBetweenShowUps -= 1;
                            }
                        }
                    });
                };

                System.Action onFinish = delegate
                {
                    // Controls are unlocked here unless a dialogue started on arrival will unlock
                    // them itself.
                    if (!(shouldPlayPostAct4Cutscene
                          || shouldPlayHaileyDuetIntroduction
                          || shouldPlayPreBitternessCutscene
                          || shouldPlayBitternessWarning))
                    {
                        controlsAreLocked = false;
                    }

                    if (shouldPlayHaileyDuetIntroduction)
                    {
                        SetUIVisible(false);
                        ink.Run("Act6_HaileyDuet_Appears", () =>
                        {
                            int hdIndex = GetCharacterIndexFromLevel(Level.HaileyDuet);

                            MoveCamera(hdIndex);
                            UpdateUI();

                            Persistence.SetPlayedHaileyDuetIntroduction(true);

                            controlsAreLocked = false;
                            SetUIVisible(true);
                        }, null, false);
                    }

                    if (shouldPlayBitternessWarning)
                    {
                        ink.Run("BitternessRecordsRoomWarning", () =>
                        {
                            bitternessWarningPlayed = true;
                            controlsAreLocked = false;
                        });
                    }
                };

                // These cutscenes always play the full transition, even with fast menus on.
                var forceMenuTransition = shouldPlayPostAct2Cutscene
                                       || shouldPlayPostAct3Cutscene
                                       || shouldPlayPreAct6Cutscene
                                       || shouldPlayPreBitternessCutscene
                                       || shouldPlayRooftopCutscene;

                DoTransition(selectedEntity, entityToSelect, onArrive, onFinish, forceMenuTransition);

                if (shouldPlayCutscene)
                {
                    MusicFadeOut(transitionAnimation.transitionDuration);
                }

                // With full transitions, Rin runs during the fade-out as well. Fast transitions
                // only place her through the arrival call.
                if (!Persistence.GetFastMenu() && !RDBase.debugSettings.SkipMenuTransitions)
                {
                    if (transitionTo == ExitMuseDashRoom)
                    {
                        MoveRin(0, transitionAnimation.transitionDuration);
                    }
                    else if (transitionTo == GoToMuseDashRoom)
                    {
                        MoveRin(2, transitionAnimation.transitionDuration);
                    }
                }
            }
            else
            {
                if (currentSelectableObject.action == BasementComputer)
                {
                    // Fades and silences the scene for half a second, then opens the scene of the
                    // chosen destination.
                    RDBase.Vfx.FadeOut(0.5f);
                    StopAllAmbiences(0.5f);
                    DOVirtual.DelayedCall(0.5f, () =>
                    {
                        string actionID = selectedVerticalDestinations[selectedVerticalIndex].targetObjectId;

                        if (actionID == SleevePaint)
                        {
                            GoToSleevePaint();
                        }
                        else if (actionID == IanDesktop)
                        {
                            GoToIanDesktop();
                        }
                    });
                }
                else if (currentSelectableObject.action == artCanvasId)
                {
                    // Fades to black, shows the loaded art, and fades back. It then runs a comment
                    // with the artist and one localized word per tag filled into the [emotionN]
                    // placeholders.
                    showingArtCanvas = true;
                    artCanvasFade.color = Color.clear;
                    artCanvasFade.DOFade(1f, 0.5f).SetEase(Ease.OutExpo).OnComplete(() =>
                    {
                        uiArtCanvasContainer.SetActive(true);
                        uiArtCanvasImage.texture = FanArtLoader.art;
                        artCanvasFade.DOFade(0f, 0.5f).SetEase(Ease.InExpo).OnComplete(() =>
                        {
                            var anomalyArtCanvasComment = RDString.Get("levelSelect.ArtCanvas.comment");
                            anomalyArtCanvasComment = anomalyArtCanvasComment.Replace("[artist]", FanArtLoader.artist);
                            for (var i = 0; i < FanArtLoader.tags.Length; i++)
                            {
                                var tag = FanArtLoader.tags[i];
                                anomalyArtCanvasComment = anomalyArtCanvasComment.Replace($"[emotion{i}]", RDString.Get($"levelSelect.ArtCanvas.{tag}"));
                            }
                            
                            ink.RunFromText(anomalyArtCanvasComment);
                        });
                    });
                }
                else if (currentSelectableObject.action.StartsWith("ink:"))
                {
                    // "ink:" actions name a knot in the level-select story.
                    string knot = currentSelectableObject.action.Replace("ink:", "");

                    RDInk.RDInkCallback onDialogEnd = () =>
                    {
                        controlsAreLocked = false;
                        dialogueIsRunning = false;
                    };

                    // While Montage is locked, reading a void item beyond voidItemProgress runs
                    // the knot and then "<knot>_Dialogue". Afterwards it advances progress. Item 3
                    // enables "7-X" and unlocks Montage. Items 1 and 2 enable the next item and
                    // fade its sprite in, so reading VoidItem1 reveals VoidItem2.
                    if (currentSelectableObject.id.StartsWith("VoidItem") && RDUtils.Locked(Level.Montage))
                    {
                        string id = currentSelectableObject.id;
                        int itemIndex = int.Parse(id[id.Length - 1].ToString());

                        if (voidItemProgress < itemIndex)
                        {
                            onDialogEnd += () =>
                            {
                                voidItemProgress = itemIndex;

                                if (voidItemProgress == 3)
                                {
                                    selectableEntities.Find(s => s.id == "7-X").normalEnabled = true;
                                    Persistence.SetLevelRank(Level.Montage, (Rank)(-1), false);
                                    Persistence.SaveCurrentSlot();
                                }
                                else
                                {
                                    int nextItemIndex = itemIndex + 1;
                                    selectableEntities.Find(s => s.id == $"VoidItem{nextItemIndex}").normalEnabled = true;
                                    abandonedWard.voidItems[nextItemIndex - 1].DOFade(1f, 1f);
                                }
                            };

                            ink.Run(LevelSelectDialogueFile, knot, () =>
                            {
                                ink.Run(LevelSelectDialogueFile, knot + "_Dialogue", onDialogEnd, null, false);
                            }, null, false);
                            ink.stickyPanel = true;
                        }
                        else
                        {
                            ink.Run(LevelSelectDialogueFile, knot, onDialogEnd, null, false);
                        }
                    }
                    else
                    {
                        ink.Run(LevelSelectDialogueFile, knot, onDialogEnd, null, false);
                    }
                }
                else if (currentSelectableObject.action == talkToJanitorId)
                {
                    dialogueIsRunning = true;
                    ink.startingFromPlayerAction = true;
                    RDInk.RDInkCallback callback = () =>
                    {
                        controlsAreLocked = false;
                        dialogueIsRunning = false;
                    };

                    // While the robots are present, the first janitor talk in a run plays the
                    // robot dialogue before the usual one.
                    if (doingRobots && !robotJanitorDialoguePlayed)
                    {
                        robotJanitorDialoguePlayed = true;
                        ink.Run(LevelSelectDialogueFile, "Janitor_Robot", () =>
                        {
                            ink.Run(LevelSelectDialogueFile, GetCurrentJanitorDialogue(), callback, null, false);
                        }, null, false);
                    }
                    else
                    {
                        ink.Run(LevelSelectDialogueFile, GetCurrentJanitorDialogue(), callback, null, false);
                    }
                }

                else
                {
                    dialogueIsRunning = true;
                    currentSelectableObject.ActionToPerform(currentDifficulty, currentSelectableObject.action);
                }
            }
        }
    }

    /// <summary>
    /// Picks the janitor knot for the last played level. An unpassed level counts as None, except
    /// Montage2, which counts as Montage. The default knot is used when the story has no function
    /// for "Janitor_" plus that level.
    /// </summary>
    string GetCurrentJanitorDialogue()
    {
        Level lastPlayedLevel = LevelSelector.LevelFromString(Persistence.GetLastPlayedLevel());
        
        if (lastPlayedLevel != Level.None && !RDUtils.Passed(lastPlayedLevel))
        {
            if (lastPlayedLevel == Level.Montage2)
            {
                lastPlayedLevel = Level.Montage;
            }
            else
            {
                lastPlayedLevel = Level.None;
            }
        }

        var possibleJanitorId = janitorActionId + lastPlayedLevel;

        return ink.story.HasFunction(possibleJanitorId) 
            ? possibleJanitorId 
            : janitorDefaultActionId;
    }
}
