/*
 * Runs a two-player weightlifting rhythm minigame from one scene controller. Each frame, Update
 * reads input for the active screen (intro, level select, gameplay, ending, language selection or
 * data deletion), passes lifts to the barbell and then lets the barbell and body pose update. The
 * screen field changes only inside SetScreen, which waits for a white flash, swaps the active
 * screen objects at its peak and then calls an enter handler. A finished lift sets ShowingScore,
 * which computes and saves consistency and speed scores, unlocks the next level and decides
 * whether the ending follows. The last level slot is an infinite mode that serves generated levels
 * from shuffled difficulty pools and tracks lives and rounds. Shared state such as screen,
 * gameState, LevelIndex and canReceiveInput is changed through property setters whose side effects
 * refresh UI, narration and sound, so the order of assignments matters.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using RDTools;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine.Audio;

namespace RhythmWeightlifter {
    /// <summary>
    /// Awake stores this object in the base _instance field so gameInstance can hand it to other
    /// scripts. Start must run before any screen logic, because it loads the saved levels and
    /// builds the screens dictionary that SetScreen indexes.
    /// </summary>
    public class scnRhythmWeightlifter : scnBase {
        const float FadeDuration = 0.5f;
        /// <summary>
        /// Besides timing the fades of status texts and indicators, this 0.3 is also used by
        /// SetPaused as the crowd ambience volume while paused, and by the extra-life animation as
        /// its fade-out time.
        /// </summary>
        const float TextsFadeAnimDuration = 0.3f;

        /// <summary>
        /// Returns null when the stored base instance is some other scnBase type, because of the as
        /// cast.
        /// </summary>
        public static scnRhythmWeightlifter gameInstance { get { return _instance as scnRhythmWeightlifter; }}

        // original gameplay numbers for sim
        public const float originalMaxDistance = 255f;
        /// <summary>
        /// Used as the push strength in the speed simulation and as the divisor that turns a 0 to
        /// 50 consistency score into a bar fill, so a score of 25 fills half a bar.
        /// </summary>
        public const float originalPushStrength = 50f;
        /// <summary>
        /// Scales the per-rep gravity term in the speed simulation. Update also reuses this 0.8 as
        /// the metronome tick volume when not paused.
        /// </summary>
        public const float originalGravityMultiplier = 0.8f;
        public const float inconsistentDropRateMultiplier = 12f;

        /// <summary>
        /// Last screen size seen by SetupResolutionForMobile. Because it starts at zero, the first
        /// call on a device does the full layout pass.
        /// </summary>
        Vector2 lastScreenSize = Vector2.zero;

        /// <summary>
        /// Set from outside this class during play. Any value other than None makes the gameplay
        /// branch of Update call SetLevelFailed, and the value goes back to None only in that
        /// method's flash callback.
        /// </summary>
        [NonSerialized]
        public Failure failure;

        /// <summary>
        /// Returns the generated level only during gameplay in infinite mode. On every other
        /// screen, including level select with the infinite slot highlighted, it returns the
        /// authored entry at LevelIndex.
        /// </summary>
        public Level CurrentLevel {get{
            if (isInfiniteMode && screen == Screen.Gameplay) {
                return infiniteModeCurrentLevel;
            }
            return levels[LevelIndex];
        }}

        /// <summary>
        /// Consistency is clamped per player to 0..50 and speed to 0..100 before being stored on
        /// Level.
        /// </summary>
        const int consistencyScoreMin = 0;
        public const int consistencyScoreMax = 50;
        const int speedScoreMin = 0;
        public const int speedScoreMax = 100;

        const int MetronomeBeatsPerBar = 4;
        /// <summary>
        /// Time on soundController's clock after which Update schedules the next bar of ticks.
        /// Setting it to the current clock makes the next Update schedule a bar at once.
        /// </summary>
        double nextBar;
        const double MetronomeBPM = 220;
        [HeaderAttribute("General")]
        public GameObject weightlifter;
        public SpriteRenderer maxLimit;
        public Image foregroundFade;
        public RDImageEffectPixelate pixelateOverlay;
        public Image fadeOverlay;
        public Text[] texts;

        [HeaderAttribute("Scene Objects")]
        public GameObject intro;
        public GameObject levelSelect;
        public GameObject gameplay;
        public GameObject ending;
        public GameObject deleteRWLDataScreen;
        public GameObject languageSelectionScreen;

        [HeaderAttribute("Canvases and UI")]
        public RectTransform foregroundImageDefault;
        public RectTransform canvasContainer;
        public RectTransform foregroundCanvas;
        public RectTransform backgroundCanvas;
        public SpriteAnimation crowdSpriteAnim;
        public Image lightLeft;
        public Sprite lightLeftOff;
        public Sprite lightLeftOn;
        public Image metronomeLightL;
        public Image metronomeLightR;
        /// <summary>
        /// Clock times of the scheduled left and right ticks. Update lights a lamp for 70 ms after
        /// each entry, and ClearMetronomeSounds empties both lists whenever ticks are unscheduled.
        /// </summary>
        List<double> metronomeLTimes = new List<double>();
        List<double> metronomeRTimes = new List<double>();

        [HeaderAttribute("Crowd Animations")]
        public SpriteAnimation.SpriteAnimationData neutralAnimData;
        public SpriteAnimation.SpriteAnimationData winAnimData;
        public SpriteAnimation.SpriteAnimationData loseAnimData;
        public SpriteAnimation.SpriteAnimationData almostWinAnimData;
        public SpriteAnimation.SpriteAnimationData almostLoseAnimData;

        [HeaderAttribute("Intro")]
        public Text resetInstructions;
        public GameObject tempoCredits;

        [HeaderAttribute("Level Select")]
        public Level[] levels;
        public RectTransform levelsContainer;
        public Text speedText;
        public Text consistencyText;
        public Text rankText;
        public Text scoreText;
        public Text rankLetterText;
        public Text levelNumberText;
        public Text weightP1Text;
        public Text weightP2Text;
        /// <summary>
        /// Indexed by weight minus one. P2's label uses an entry as stored and P1's uses the same
        /// entry with x negated.
        /// </summary>
        public Vector2[] weightTextPositions;
        public Image medalImage;
        public Sprite bronzeMedalSprite;
        public Sprite silverMedalSprite;
        public Sprite goldMedalSprite;
        public Sprite perfectMedalSprite;
        public Text finalScoreText;
        public SpriteRenderer screenP1Barbel10kgWeight;
        public SpriteRenderer screenP2Barbel10kgWeight;

        /// <summary>
        /// Each new infinite run starts with this many lives. The S-rank bonus in ShowingScore caps
        /// lives with the literal 3, which equals this value.
        /// </summary>
        const int infiniteModeMaxLives = 3;

        /// <summary>
        /// Lives in the current infinite run. They are reset only when gameplay is entered from the
        /// intro or level select, so SetScreen(Gameplay) from gameplay continues the run.
        /// </summary>
        int infiniteModeCurrentLives;
        /// <summary>
        /// Generated level for the current infinite round. CurrentLevel returns it only while the
        /// gameplay screen is active.
        /// </summary>
        Level infiniteModeCurrentLevel;
        [HeaderAttribute("Infinite Mode")]
        public Sprite heartFullSprite;
        [HeaderAttribute("Infinite Mode")]
        public Sprite heartEmptySprite;
        public Transform infiniteModeHeartsContainer;
        public Text extraLifeText;
        public RectTransform infiniteModeLevelContainerLeftWeight;
        public RectTransform infiniteModeLevelContainerRightWeight;

        /// <summary>
        /// Palette for the animated weights of the infinite slot on level select. RandomWeightColor
        /// picks one of the three entries uniformly.
        /// </summary>
        static readonly UnityEngine.Color[] InfiniteWeightColors = new UnityEngine.Color[]
        {
            new UnityEngine.Color(0.788f, 0.235f, 0.098f), // heavy
            new UnityEngine.Color(0.192f, 0.651f, 0.494f), // light
            new UnityEngine.Color(1f, 1f, 1f),             // white
        };

        /// <summary>
        /// Rounds to the nearest multiple of 4 so that animated heights move in steps. 19 gives 20
        /// and 3 gives 4, while 10 gives 8, because Mathf.Round sends 2.5 to the even 2.
        /// </summary>
        static float SnapWeightHeight(float v) { return Mathf.Round(v / 4f) * 4f; }
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so indices 0 to 2 are possible.
        /// </summary>
        static UnityEngine.Color RandomWeightColor() { return InfiniteWeightColors[UnityEngine.Random.Range(0, InfiniteWeightColors.Length)]; }

        [HeaderAttribute("Gameplay Screen")]
        public Barbell barbell;
        public Camera camera;
        public Camera backgroundCanvasCamera;
        public Text goalText;
        public Text screenLevelNumberText;
        public Text screenWeightP1Text;
        public Text screenWeightP2Text;
        public Text gameplayWeightP1Text;
        public Text gameplayWeightP2Text;
        public GameObject[] p1Weights;
        public GameObject[] p2Weights;
        public GameObject pausedStatus;
        public GameObject noLiftStatus;
        public GameObject tooSlowStatus;
        public GameObject tooInconsistentStatus;
        public GameObject goodLiftStatus;
        public GameObject statsContainer;
        public GameObject pausedOptions;
        public GameObject rankContainer;
        public GameObject announcerCaption;
        public Text announcerCaptionText;
        public RDInk outGameInk;
        public RDInk inGameInk;
        public RectTransform topDisplay;
        public Sprite metronomeLightOff;
        public Sprite metronomeLightOn;

        /// <summary>
        /// The last authored slot is the infinite mode. LevelIndex is clamped, so in practice this
        /// is true only at levels.Length - 1.
        /// </summary>
        public bool isInfiniteMode => LevelIndex >= levels.Length - 1;

        [HeaderAttribute("Pause Screen + Rank Screen")]
        public RectTransform pausedSelector;
        public Image consistencyBarP1;
        public Image consistencyBarP2;
        public Image speedBar;
        public Text statsRankText;
        public Text statsScoreText;
        public Image pauseLed;
        public Color pauseLedColorPlaying;
        public Color pauseLedColorLost;
        public Color pauseLedColorWon;
        public Image[] pausedIcons;
        public Color pausedIconSelectedColor;
        public Color pausedIconUnselectedColor;
        public Color goodLiftColor;
        public Color noLiftColor;
        public Text[] pauseOptionTexts;
        public LevelCharacter[] characters;
        public RectTransform playersIndicators;
        public Text livesText;
        public RectTransform livesIndicators;
        public Image leftCharacterIcon;
        public Image rightCharacterIcon;
        public Text leftCharacterText;
        public Text rightCharacterText;
        public Text languageSelectableText;

        [HeaderAttribute("Gameplay Body parts")]
        public Transform torso;
        public Transform leftFoot;
        public Transform rightFoot;
        public float leftFootCloseX;
        public float leftFootOpenX;
        public float rightFootCloseX;
        public float rightFootOpenX;
        public float footDuration;
        public float torsoLowY;
        public float torsoMidY;
        public float torsoHighY;
        public float torsoDuration;
        public FixedJoint2D leftHandJoint;
        public FixedJoint2D rightHandJoint;
        public Rigidbody2D leftHandRB;
        public Rigidbody2D rightHandRB;
        public SpriteRenderer[] spritesAffectedByBuckling;
        Sprite torsoSprite;
        public Color bucklingTintColor;

        [HeaderAttribute("Gameplay Sounds")]
        public RWSound flexHigh;
        [HeaderAttribute("Gameplay Sounds")]
        public RWSound flexHighAlt;
        public RWSound flexLow;

        public RWSound flexLowAlt;
        public RWSound wobbleHigh;
        public RWSound wobbleLow;
        public RWSound dropP1;
        public RWSound dropP2;
        public RWSound metronomeLSound;
        public RWSound metronomeRSound;
        RWSoundController soundController;

        [HeaderAttribute("Ending")]
        public GameObject endingPrefab;
        public Ending endingComp;

        Dictionary<Screen, GameObject> screens;

        /// <summary>
        /// Set when this run's round passes the saved best, which turns the round label yellow.
        /// Cleared when a new infinite run starts.
        /// </summary>
        bool hasObtainedBestRound = false;

        /// <summary>
        /// Set when an S rank restores a life. OnEnterInfiniteModeGameplay consumes it by playing
        /// the extra-life animation once and then clearing it.
        /// </summary>
        bool hasEarnedExtraLife = false;

        [NonSerialized]
        public bool unbalancedWarning;
        /// <summary>
        /// Queued in ShowingScore once the campaign is finished and the rank improved, or after any
        /// infinite result. Cleared when the ending screen opens.
        /// </summary>
        bool shouldShowEnding;
        /// <summary>
        /// Set when a result unlocks a new level, so the next press after the score moves straight
        /// to that level instead of back to level select. Reset on each entry to gameplay.
        /// </summary>
        bool shouldAdvanceLevel;
        /// <summary>
        /// Pixelate transition started by DoSceneTransition. While it is active and playing,
        /// Responsive is false and gameplay input is ignored.
        /// </summary>
        Tween sceneTransitionTween;
        Tween infiniteModeWeightAnimTween;
        /// <summary>
        /// Highest level index the player may select. Start loads it from Persistence, and a result
        /// raises it when it unlocks the next level.
        /// </summary>
        int lastUnlockedLevelIndex;
        /// <summary>
        /// Selected pause option: 0 continue, 1 metronome, 2 quit, and 3 language on mobile only.
        /// </summary>
        int pausedOptionIndex;
        bool _metronome;
        bool paused;
        bool _showingScore;
        GameState _gameState;
        bool canReceiveInput;
        /// <summary>
        /// -1 means not yet resolved; the getter then looks up the current language in the
        /// available list.
        /// </summary>
        int _languageIndex = -1;
        /// <summary>
        /// Index of the level last started. ResetGameplay compares against it to choose between
        /// full narration and dialogue or just the whistle, and -1 forces the first choice.
        /// </summary>
        int lastLevelPlayed = -1;

        [HeaderAttribute("Dog Easter Egg")]
        public Sprite dogSprite;
        public RWSound dogHigh;
        public RWSound dogHighAlt;
        public RWSound dogLow;
        public RWSound dogLowAlt;

        /// <summary>
        /// Body pose bucket last applied by CheckBodyHeight. Tweens start only when the bucket
        /// changes.
        /// </summary>
        HeadHeight headCurrentHeight = HeadHeight.High;
        AudioMixerGroup mixerGroup;
        AudioSource ambienceLoopAudioSrc;

        /// <summary>
        /// Shuffled voice line IDs still to be played. It is refilled only when empty, so all
        /// twelve lines play before any line repeats.
        /// </summary>
        List<string> announcerPool;

        bool showingGameplayTexts;

        /// <summary>
        /// Time of the last LateUpdate frame in which any dialogue was playing. Responsive waits
        /// one second past it.
        /// </summary>
        float lastTimeDialogueWasPlayed;
        Screen screen;
        /// <summary>
        /// Screen to return to when cancelling out of language selection or data deletion.
        /// SetScreen never stores those two screens here.
        /// </summary>
        Screen lastScreenCache;

        bool DialoguePlaying { get { return inGameInk.isPlaying || outGameInk.isPlaying; } }

        /// <summary>
        /// Gameplay and result input is accepted only after more than one second has passed since
        /// the last frame with dialogue, and only while no scene transition tween is playing. This
        /// keeps a press that closes dialogue from also lifting or advancing.
        /// </summary>
        bool Responsive { get {
            return Time.time > lastTimeDialogueWasPlayed + 1f && (sceneTransitionTween == null || !sceneTransitionTween.IsActive() || !sceneTransitionTween.IsPlaying());
        } }

        bool finishedCampaign { get { return lastUnlockedLevelIndex >= levels.Length - 1; } }

        /// <summary>
        /// Turning the metronome on sets nextBar to the current clock, so the next Update schedules
        /// a bar immediately; turning it off unschedules pending ticks. The lamps slide to ±130
        /// when on and ±200 when off, animated only on the gameplay screen and set directly
        /// elsewhere. Awake assigns false only after creating soundController and setting up the
        /// tick sounds, which the setter touches.
        /// </summary>
        bool Metronome { get { return _metronome; } set {
            _metronome = value;
            string metronomeKey = _metronome ? "rhythmWeightlifter.metronomeOn" : "rhythmWeightlifter.metronomeOff";
            pauseOptionTexts[1].text = RDString.Get(metronomeKey);
            pauseOptionTexts[1].font = RDString.GetAppropiateFontForString(pauseOptionTexts[1].text);
            if (value) {
                nextBar = soundController.Clock;
            } else {
                ClearMetronomeSounds();
            }
            float distance = value ? 130f : 200f;
            if (screen == Screen.Gameplay) {
                float metronomeMoveDuration = 0.25f;
                metronomeLightL.rectTransform.DOLocalMoveX(-distance, metronomeMoveDuration).SetEase(Ease.OutQuad);
                metronomeLightR.rectTransform.DOLocalMoveX(distance, metronomeMoveDuration).SetEase(Ease.OutQuad);
            } else {
                metronomeLightL.rectTransform.localPosition = Vector2.right * -distance;
                metronomeLightR.rectTransform.localPosition = Vector2.right * distance;
            }
        }}

        /// <summary>
        /// Round counter for infinite mode. It advances when a result is shown and in the
        /// round-skip helpers, and goes back to 1 at the start of a run.
        /// </summary>
        int currentInfiniteModeRound = 1;

        int _levelIndex = -1;
        /// <summary>
        /// Setting the same value does nothing. Otherwise the value is clamped into the levels
        /// array and the level strip scrolls 50 units per index, so index 3 ends at x -150. Stats,
        /// barbell weights and labels are then rebuilt for the new level. Weights are displayed as
        /// ten times the weight value, so weight 2 reads as 20.
        /// </summary>
        int LevelIndex { get { return _levelIndex; } set {
            if (_levelIndex == value) {
                return;
            }
            _levelIndex = Mathf.Clamp(value, 0, levels.Length - 1);
            levelsContainer.DOKill();
            levelsContainer.DOAnchorPosX(-50f * _levelIndex, 0.2f).SetEase(Ease.OutExpo);
            RefreshStatsDisplay();
            barbell.Reset();
            barbell.p1Weight.CurrentWeight = CurrentLevel.player1Weight;
            barbell.p2Weight.CurrentWeight = CurrentLevel.player2Weight;
            // Campaign levels show their real weights at positions from weightTextPositions. The
            // infinite slot shows question marks at a fixed spot, mirrored for P2.
            if (!isInfiniteMode) {
                weightP1Text.text = RDString.Get("rhythmWeightlifter.kgNumber").Replace("[weightNumber]", (CurrentLevel.player1Weight * 10).ToString());
                weightP2Text.text = RDString.Get("rhythmWeightlifter.kgNumber").Replace("[weightNumber]", (CurrentLevel.player2Weight * 10).ToString());
                weightP1Text.rectTransform.anchoredPosition = weightTextPositions[CurrentLevel.player1Weight - 1] * new Vector2(-1f, 1f);
                weightP2Text.rectTransform.anchoredPosition = weightTextPositions[CurrentLevel.player2Weight - 1];
                screenP1Barbel10kgWeight.color = Color.white;
                screenP2Barbel10kgWeight.color = Color.white;
            } else {
                weightP2Text.text = "?";
                weightP1Text.text = "?";
                var pos = new Vector2(82f, 67f);
                weightP1Text.rectTransform.anchoredPosition = pos;
                weightP2Text.rectTransform.anchoredPosition = pos * new Vector2(-1f, 1);
            }
            screenLevelNumberText.text = RDString.Get("rhythmWeightlifter.level").Replace("[levelNumber]", (_levelIndex+1).ToString());
            screenWeightP1Text.text = (CurrentLevel.player1Weight * 10).ToString();
            screenWeightP2Text.text = (CurrentLevel.player2Weight * 10).ToString();
            gameplayWeightP1Text.text = weightP1Text.text;
            gameplayWeightP2Text.text = weightP2Text.text;
            // The gameplay labels keep their current height and take only x from the table.
            float gameplayWeightHeight = gameplayWeightP1Text.rectTransform.anchoredPosition.y;
            gameplayWeightP1Text.rectTransform.anchoredPosition = new Vector2(weightTextPositions[CurrentLevel.player1Weight - 1].x * -1, gameplayWeightHeight);
            gameplayWeightP2Text.rectTransform.anchoredPosition = new Vector2(weightTextPositions[CurrentLevel.player2Weight - 1].x, gameplayWeightHeight);
            UpdateWeights();
            UpdateChars();
        }}

        /// <summary>
        /// Activates only the plate object at index weight minus one on each side, so weight 3
        /// shows element 2. A weight of 0, or one beyond the array, leaves every plate on that side
        /// hidden. Collar positions are not updated on the intro screen.
        /// </summary>
        void UpdateWeights() {
            if (screen != Screen.Intro) {
                barbell.p1Weight.UpdateOuterCollarPosition();
                barbell.p2Weight.UpdateOuterCollarPosition();
            }
            // In infinite mode the generated level is used even off the gameplay screen. Before
            // the first infinite round it is null, and the plates are left as they were.
            Level currentLvl = isInfiniteMode ? infiniteModeCurrentLevel : CurrentLevel;
            if (currentLvl != null) {
                for (int i = 0; i < p1Weights.Length; i++) {
                    p1Weights[i].SetActive(i == currentLvl.player1Weight - 1);
                }                
                for (int i = 0; i < p2Weights.Length; i++) {
                    p2Weights[i].SetActive(i == currentLvl.player2Weight - 1);
                }
            }
        }

        /// <summary>
        /// Looks up both characters by name in characters and shows each one's sprite and localized
        /// name, with the font that RDString chooses for that text.
        /// </summary>
        void UpdateChars() {
            Level currentLvl = isInfiniteMode ? infiniteModeCurrentLevel : CurrentLevel;
            if (currentLvl != null) {
                LevelCharacter leftChar = Array.Find(characters, s => s.name == currentLvl.leftCharacter);
                leftCharacterIcon.sprite = leftChar.sprite;
                leftCharacterText.text = RDString.Get("rhythmWeightlifter." + leftChar.name);
                leftCharacterText.font = RDString.GetAppropiateFontForString(leftCharacterText.text);

                LevelCharacter rightChar = Array.Find(characters, s => s.name == currentLvl.rightCharacter);
                rightCharacterIcon.sprite = rightChar.sprite;
                rightCharacterText.text = RDString.Get("rhythmWeightlifter." + rightChar.name);
                rightCharacterText.font = RDString.GetAppropiateFontForString(rightCharacterText.text);
            }
        }

        /// <summary>
        /// Setting true ends a lift and builds the result: it freezes and lowers the hands,
        /// computes and saves scores, handles infinite rounds and lives, unlocks the next level,
        /// updates the campaign rank and fills the result panel. Setting false only moves the
        /// camera back and releases the hands. In both cases ShowGameplayScreen blocks input for
        /// part of its camera move.
        /// </summary>
        bool ShowingScore { get { return _showingScore; } set {
            _showingScore = value;
            ShowGameplayScreen(_showingScore, _showingScore);

            // Static bodies ignore physics, so the hands stay still and can be tweened down 32
            // units while the score shows.
            leftHandRB.bodyType = rightHandRB.bodyType = _showingScore ? RigidbodyType2D.Static : RigidbodyType2D.Dynamic;

            leftHandRB.DOKill();
            rightHandRB.DOKill();
            if (_showingScore) {
                Metronome = false;
                leftHandRB.transform.DOLocalMoveY(-32, 0.5f);
                rightHandRB.transform.DOLocalMoveY(-32, 0.5f);
                // An infinite run with no lives left is shown as a failure: no-lift status, zero
                // speed and an F rank.
                bool outOfLivesScore = isInfiniteMode && !(infiniteModeCurrentLives > 0);
                // GoodLift is set first because its setter activates goodLiftStatus; the
                // out-of-lives case then swaps it for noLiftStatus.
                gameState = GameState.GoodLift;
                if (outOfLivesScore) {
                    goodLiftStatus.SetActive(false);
                    noLiftStatus.SetActive(true);
                }
                ClearMetronomeSounds();
                CalculateConsistencyScore();
                if (outOfLivesScore) {
                    Level.lastSpeed = 0;
                }else{
                    CalculateSpeedScore();
                }
                // Only campaign levels save per-level results. Infinite results affect only the
                // round, the best-round flag and lives.
                if (!isInfiniteMode) {
                    CurrentLevel.Save();
                }
                if (isInfiniteMode) {
                    currentInfiniteModeRound++;
                    printe($"Incrementing infinite mode round to {currentInfiniteModeRound}" );
                    // The best round is written only on game over in SetLevelFailed. Here the
                    // comparison only decides the yellow label.
                    if (currentInfiniteModeRound > Persistence.GetBestInfiniteRound()) {
                        hasObtainedBestRound = true;
                    };
                    // An S rank restores one life, but only while at least one and fewer than
                    // three lives remain.
                    if (Level.GetRank(Level.lastScore) == "S" && infiniteModeCurrentLives > 0 && infiniteModeCurrentLives < 3) {
                        printe("Gained a life (S rank)");
                        infiniteModeCurrentLives++;
                        hasEarnedExtraLife = true;
                    }
                }
                // The level after the one just finished is unlocked the first time it is reached,
                // saved, and flagged so the next press advances to it. On desktop, a completion
                // knot named after the finished index, such as level3complete, runs if the story
                // has one.
                int nextLevelIndex = LevelIndex + 1;
                if (nextLevelIndex <= levels.Length && nextLevelIndex > lastUnlockedLevelIndex) {
                    printe($"level no. {nextLevelIndex+1} unlocked!");
                    lastUnlockedLevelIndex = nextLevelIndex;
                    Persistence.SetRhythmWeightlifterLastLevelUnlocked(nextLevelIndex);
                    string possibleKnot = $"level{LevelIndex}complete";
                    if (!isMobile && outGameInk.story.HasFunction(possibleKnot)) {
                        outGameInk.Run(possibleKnot);
                    } else if (!isMobile) {
                        printe("possible knot "+possibleKnot+" not found.");
                    }
                    shouldAdvanceLevel = true;
                }
                // Once the campaign is finished, every result recomputes the total of saved scores
                // and its rank. The ending is queued when the rank improved, and after every
                // infinite result.
                if (finishedCampaign) {
                    Rank previousRank = Persistence.GetLevelRank(global::Level.RhythmWeightlifter);
                    int finalScore = CalculateFinalScore();
                    Rank rank = GetFinalRank(finalScore);
                    Persistence.SetLevelScore(global::Level.RhythmWeightlifter.ToString(), finalScore);
                    Persistence.SetLevelRank(global::Level.RhythmWeightlifter, rank);
                    if (rank > previousRank || isInfiniteMode) {
                        shouldShowEnding = true;
                    }
                }
                // The bars fill as consistency out of 50 and speed out of 100, so a consistency of
                // 25 fills half a bar.
                consistencyBarP1.fillAmount = (float)Level.lastConsistencyP1/originalPushStrength;
                consistencyBarP2.fillAmount = (float)Level.lastConsistencyP2/originalPushStrength;
                speedBar.fillAmount = Level.lastSpeed/100f;
                string gameplayStatsText = outOfLivesScore ? "F" : Level.GetRank(Level.lastScore).ToString();
                statsRankText.text = gameplayStatsText;
                statsScoreText.color = isInfiniteMode ? Color.yellow : Color.white;
                // In infinite mode the score line shows the saved best round, or stays empty if no
                // best round has been saved yet. Campaign results show the last score.
                int bestRound = Persistence.GetBestInfiniteRound();
                if (isInfiniteMode && bestRound == 0) {
                    statsScoreText.text = ""; // Hide best round if there is none
                } else {
                    statsScoreText.text = isInfiniteMode 
                    ? RDString.Get("rhythmWeightlifter.bestInfiniteRound").Replace("[roundNumber]", bestRound.ToString())
                    : RDString.Get("rhythmWeightlifter.score").Replace("[score]", Level.lastScore.ToString());
                }
                RWPlaySound("sndCrowdCheer");
                RWPlaySound("sndSportsBell");
                Narration.Say(RDString.Get("rhythmWeightlifter.goodLift"), NarrationCategory.Notification);
                // On an S, the announcer line plays and the rank is read after it; otherwise the
                // rank is narrated at once.
                if (gameplayStatsText == "S") {
                    PlayRandomAnnouncerLine();
                } else {
                    SayCurrentRank();
                }
                ChangeCrowdAnimation(winAnimData);
            }
        }}

        /// <summary>
        /// Assigning the same state does nothing. A change shows only the status panel for the new
        /// state, picking the no-lift variant from failure, and sets the crowd animation and LED
        /// color. A return from NoLift to Playing also resets nextBar so the metronome restarts
        /// from now.
        /// </summary>
        GameState gameState { get { return _gameState; } set {
            if (_gameState == value) {
                return;
            }
            // Captured before the assignment because the comparison needs the old state.
            bool changedFromLostToPlaying = _gameState == GameState.NoLift && value == GameState.Playing;
            _gameState = value;

            // Indicator strips are expanded while playing and shrunk otherwise. Infinite mode uses
            // the lives strip and the campaign uses the player strip.
            if (isInfiniteMode) {
                ShowLivesIndicators((gameState == GameState.Playing) ? true : false);
            }

            if (!isInfiniteMode) {
                ShowPlayerIndicators((gameState == GameState.Playing) ? true : false);
            }
            bool goodLift = _gameState == GameState.GoodLift;
            bool noLift = _gameState == GameState.NoLift;
            pausedStatus.SetActive(_gameState == GameState.Paused);
            pausedOptions.SetActive(_gameState == GameState.Paused || _gameState == GameState.Playing);
            // failure is read here, so it must be set before gameState becomes NoLift for the
            // matching no-lift message to appear.
            noLiftStatus.SetActive(noLift && failure == Failure.None);
            tooInconsistentStatus.SetActive(noLift && failure == Failure.Consistency);
            tooSlowStatus.SetActive(noLift && failure == Failure.Speed);
            goodLiftStatus.SetActive(goodLift);
            statsContainer.SetActive(goodLift);
            rankContainer.SetActive(goodLift);
            // Turning each HorizontalLayoutGroup off and on after a forced canvas update makes it
            // lay out again around the texts that were just activated or changed.
            foreach (GameObject g in new[]{ pausedStatus, noLiftStatus, goodLiftStatus }) {
                Canvas.ForceUpdateCanvases();
                var lg = g.GetComponent<HorizontalLayoutGroup>();
                lg.enabled = false;
                lg.enabled = true;
            }
            if (goodLift) {
                ChangeCrowdAnimation(winAnimData);
                var goodLiftImage = goodLiftStatus.GetComponent<Image>();
                goodLiftStatus.GetComponentInChildren<Text>().text = RDString.Get("rhythmWeightlifter.goodLift");
                goodLiftImage.DOKill();
                goodLiftImage.color = Color.white;
                // Flashes from white to goodLiftColor three times.
                goodLiftImage.DOColor(goodLiftColor, TextsFadeAnimDuration).SetLoops(3);
            } else if (noLift) {
                ChangeCrowdAnimation(loseAnimData);
            } else if (_gameState == GameState.Playing) {
                // After a failed lift, the metronome bar grid restarts at the current clock.
                if (changedFromLostToPlaying) {
                    nextBar = soundController.Clock;
                }
                ChangeCrowdAnimation(neutralAnimData);
            }

            pauseLed.color = _gameState == GameState.GoodLift ? pauseLedColorWon
                           : _gameState == GameState.NoLift   ? pauseLedColorLost
                           :                                    pauseLedColorPlaying;
        }}

        List<SystemLanguage> availableLanguages { get { return RDString.AvailableLanguages; } }
        SystemLanguage language { get { return RDString.language; } }

        /// <summary>
        /// Resolved lazily from the current language on first read. The setter wraps around both
        /// ends, so with five languages -1 becomes 4 and 5 becomes 0.
        /// </summary>
        int languageIndex { get {
            if (_languageIndex == -1) {
                _languageIndex = availableLanguages.IndexOf(language);
            }
            return _languageIndex;
        } set {
            if (value < 0) { // circular!
                _languageIndex = availableLanguages.Count - 1;
            } else if (value >= availableLanguages.Count) {
                _languageIndex = 0;
            } else {
                _languageIndex = value;
            }
        }}

        /// <summary>
        /// Moves the highlighted language by direction, wrapping at both ends, and shows its native
        /// name between arrows. The language is not applied until ConfirmLanguageSelection.
        /// </summary>
        void ChangeLanguage(int direction) {
            languageIndex += direction;
            string nativeLanguageName = RDString.GetNativeLanguageName(availableLanguages[languageIndex]);
            languageSelectableText.font = RDString.GetAppropiateFontForString(nativeLanguageName);
            languageSelectableText.text = "< " + nativeLanguageName + " >";
            RWPlaySound(DogMode ? "sndDogToy" : "sndDesktopBeepD4_6");
        }

        /// <summary>
        /// Applies the highlighted language through RDString, then enters the minigame again
        /// through scnBase.GoToRhythmWeightlifter.
        /// </summary>
        void ConfirmLanguageSelection() {
            RWPlaySound(DogMode ? "sndDogToyOut" : "sndDesktopBeepD5_6");
            RDString.ChangeLanguage(availableLanguages[languageIndex]);
            scnBase.GoToRhythmWeightlifter();
        }

        /// <summary>
        /// Runs before Start. It registers the instance, loads the same dialogue story into both
        /// ink players, creates the sound controller and sets up every RWSound before Metronome =
        /// false touches the tick sounds. The original torso sprite is cached so DogMode can
        /// restore it, and volume is set to a tenth of the global setting. The mobile overlay, the
        /// last pause option (mobile only) and the resolution layout are then set for the platform.
        /// </summary>
        void Awake() {
            base.Awake();
            _instance = this;
            inGameInk.Load("diaRhythmWeightlifter");
            inGameInk.weightlifterInGameDialogue = true;
            outGameInk.Load("diaRhythmWeightlifter");
            soundController = new RWSoundController_Tempo();
            soundController.Setup();
            flexHigh.Setup();
            flexHighAlt.Setup();
            flexLow.Setup();
            flexLowAlt.Setup();
            dogHigh.Setup();
            dogHighAlt.Setup();
            dogLow.Setup();
            dogLowAlt.Setup();
            wobbleHigh.Setup();
            wobbleLow.Setup();
            dropP1.Setup();
            dropP2.Setup();
            metronomeLSound.Setup();
            metronomeRSound.Setup();
            Metronome = false;
            torsoSprite = torso.GetComponent<SpriteRenderer>().sprite;
            soundController.Volume = Persistence.GetGlobalVolume() * 0.1f;
            barbell.Setup();
            foregroundImageDefault.gameObject.SetActive(!isMobile);
            mobileForegroundOverlay.gameObject.SetActive(isMobile);

            pausedIcons.Last().transform.parent.gameObject.SetActive(isMobile);

            languageSelectionScreen.SetActive(false);
            deleteRWLDataScreen.SetActive(false);

            SetupResolutionForMobile();
        }
        /// <summary>
        /// Input stays blocked until the pixelate fade-in finishes and the intro music starts. When
        /// RDC.booth is true, progress is wiped on every start. Saved levels are loaded and the
        /// screens dictionary is built before LevelIndex and SetScreen run, since both rely on
        /// them. LevelIndex starts at -1, so this first assignment always runs the setter.
        /// </summary>
        void Start() {
            base.Start();
            RDInputType_Touch.ResetAllVirtualButtons();
            if (RDC.booth) {
                ResetProgress();
            }
            RDRichPresence.Instance?.UpdatePresence();
            canReceiveInput = false;
            DoSceneTransition(true, () => {
                scrConductor.PlayImmediately("sndChampionshipIntro", 1f, RDUtils.GetMixerGroup("MenuMusic"));
                Narration.Say(RDString.Get("rhythmWeightlifter.title") + Narration.ShortPause + RDString.Get("rhythmWeightlifter.holdToBegin"), NarrationCategory.Navigation);
                canReceiveInput = true;
            });
            foreach (Level level in levels) {
                level.Load();
            }
            lastUnlockedLevelIndex = Persistence.GetRhythmWeightlifterLastLevel();
            screens = new Dictionary<Screen, GameObject>{
                { Screen.Intro, intro },
                { Screen.LevelSelect, levelSelect },
                { Screen.Gameplay, gameplay },
                { Screen.Ending, ending },
                { Screen.DeleteData, deleteRWLDataScreen },
                { Screen.LanguageSelection, languageSelectionScreen },
            };
            LevelIndex = lastUnlockedLevelIndex;
            barbell.Reset();
            barbell.p1Weight.CurrentWeight = CurrentLevel.player1Weight;
            barbell.p2Weight.CurrentWeight = CurrentLevel.player2Weight;
            SetScreen(Screen.Intro);
            ChangeCrowdAnimation(neutralAnimData);
            scrConductor.LoadSavedAudioSettings();
            float panningStrength = scrConductor.GlobalPanningStrength;
            float panningInvert = scrConductor.GlobalPanningInvert;
            float panning = panningStrength * panningInvert;
            // Each sound's pan is scaled by the global panning strength times the invert value.
            // For example, strength 0.5 with invert -1 turns a pan of 1 into -0.5.
            flexHigh.Pan *= panning;
            flexHighAlt.Pan *= panning;
            flexLow.Pan *= panning;
            flexLowAlt.Pan *= panning;
            dogHigh.Pan *= panning;
            dogHighAlt.Pan *= panning;
            dogLow.Pan *= panning;
            dogLowAlt.Pan *= panning;
            wobbleHigh.Pan *= panning;
            wobbleLow.Pan *= panning;
            dropP1.Pan *= panning;
            dropP2.Pan *= panning;
            metronomeLSound.Pan *= panning;
            metronomeRSound.Pan *= panning;
            mixerGroup = RDUtils.GetMixerGroup("IanDesktop");
            Narration.SetInstructions(RDString.Get("rhythmWeightlifter.holdToBegin") + Narration.ShortPause + RDString.Get("narration.rhythmWeightlifter.resetProgress"), NarrationActionName.ToExit);
            if (RDInput.actuallySwapped) RDInput.SwapP1AndP2Controls();

            extraLifeText.gameObject.SetActive(false);
        }
        /// <summary>
        /// When the app resumes, ticks scheduled before the pause are dropped and the bar grid
        /// restarts from the current clock.
        /// </summary>
        void OnApplicationPause(bool paused) {
            if (!paused && Metronome) {
                ClearMetronomeSounds();
                nextBar = soundController.Clock;
            }
        }
        
        /// <summary>
        /// Each frame schedules metronome ticks, then handles the active screen's input if input is
        /// allowed, and finally steps the barbell and body pose. The last two steps also run while
        /// input is blocked.
        /// </summary>
        void Update() {
            base.Update();
            SetupResolutionForMobile();
            if (Metronome && screen == Screen.Gameplay) {
                if (gameState == GameState.Playing || gameState == GameState.Paused) {
                    double dspTime = soundController.Clock;
                    // A lamp is on for 70 ms after any scheduled tick and off otherwise.
                    void LightMetronomeLight(Image light, List<double> times) {
                        light.sprite = metronomeLightOff;
                        foreach (double tick in times) {
                            if (dspTime > tick && dspTime < tick + 0.07f) {
                                light.sprite = metronomeLightOn;
                                return;
                            }
                        }
                    }
                    // Once the clock passes nextBar, one bar of ticks is scheduled half a second
                    // ahead: P1's weight count on the right sound and P2's on the left, spread
                    // evenly over the bar. At 220 bpm a bar lasts 60/220*4 ≈ 1.09 s, so weight 3
                    // ticks at +0.5, +0.86 and +1.23 s. Ticks play at 0.25 volume while paused.
                    if (dspTime > nextBar) {
                        float barDuration = 60f / CurrentLevel.bpm * MetronomeBeatsPerBar;
                        int tempoP1 = CurrentLevel.player1Weight;
                        int tempoP2 = CurrentLevel.player2Weight;
                        float staggeredSoundDelay = 0.5f;
                        for (int i = 0; i < tempoP1; i++) {
                            metronomeRSound.Volume = paused ? 0.25f : originalGravityMultiplier;
                            double tick = dspTime + barDuration * i / tempoP1 + staggeredSoundDelay;
                            metronomeRSound.Schedule(tick);
                            metronomeRTimes.Add(tick);
                        }
                        for (int i = 0; i < tempoP2; i++) {
                            metronomeLSound.Volume = paused ? 0.25f : originalGravityMultiplier;
                            double tick = dspTime + barDuration * i / tempoP2 + staggeredSoundDelay;
                            metronomeLSound.Schedule(tick);
                            metronomeLTimes.Add(tick);
                        }
                        // A nextBar of 0 is treated as unset and aligned to the current clock
                        // before advancing.
                        if (nextBar == 0) {
                            nextBar = dspTime;
                        }
                        // Advances from the previous bar boundary rather than from now, so
                        // successive bars stay on one grid.
                        nextBar += barDuration;
                        printe($"{dspTime} nextbar {nextBar}, barDuration {barDuration}");
                    }
                    LightMetronomeLight(metronomeLightL, metronomeLTimes);
                    LightMetronomeLight(metronomeLightR, metronomeRTimes);
                }
            }
            // While input is blocked, the barbell and body still update, so lifts keep settling
            // during transitions.
            if (!canReceiveInput){
                barbell.Update(ShowingScore);
                CheckBodyHeight();
                return;
            }
            bool overlayIsActive = (mobileForegroundOverlay.gameObject.activeSelf);
            bool leftPress = RDInput.leftPress;
            bool leftIsPressed = RDInput.leftIsPressed;
            bool leftRelease = RDInput.leftRelease;
            bool rightIsPressed = RDInput.rightIsPressed;
            bool rightPress = RDInput.rightPress;
            bool rightRelease = RDInput.rightRelease;
            bool cancelPress = RDInput.cancelPress;
            bool cancelIsPressed = RDInput.cancelIsPressed;
            bool cancelRelease = RDInput.cancelRelease;
            // On mobile, the right touch side also acts as P1 and the left side as P2.
            bool p1Press = RDInput.p1Press || (isMobile && rightPress);
            bool p1IsPressed = RDInput.p1IsPressed || (isMobile && rightIsPressed);
            bool p1Release = RDInput.p1Release || (isMobile && rightRelease);
            bool p2Press = RDInput.p2Press || (isMobile && leftPress);
            bool p2IsPressed = RDInput.p2IsPressed || (isMobile && leftIsPressed);
            bool p2Release = RDInput.p2Release || (isMobile && leftRelease);
            bool bothAreHolding = (p1IsPressed && p2IsPressed);
            bool eitherPlayerPressed = (p1Press || p2Press);
            bool selectPress = RDInput.selectPress;
            bool selectIsPressed = RDInput.selectIsPressed;
            bool selectRelease = RDInput.selectRelease;
            switch (screen) {
                case Screen.Intro:
                    // Cancel on desktop leaves the minigame through the pixelate fade-out, and
                    // input stays blocked from then on.
                    if (cancelPress && !isMobile) {
                        canReceiveInput = false;
                        DoSceneTransition(false, () => scnBase.GoToLevelSelect());
                    } else {
                        // Both players holding with both plates shown starts play: a finished
                        // campaign goes to level select, otherwise play goes straight to gameplay.
                        if (bothAreHolding && (barbell.p1Weight.showing && barbell.p2Weight.showing)) {
                            barbell.p1Weight.AnimateOuterCollar();
                            barbell.p2Weight.AnimateOuterCollar();
                            SetScreen(finishedCampaign ? Screen.LevelSelect : Screen.Gameplay);
                        }
                        // A player's press raises their plate with a flex sound, and releasing
                        // drops it with a wobble.
                        if (p1Press) {
                            barbell.p1Weight.Toggle(true);
                            flexHigh.Play();
                        } else if (p1Release) {
                            barbell.p1Weight.Toggle(false);
                            wobbleHigh.Play();
                        }
                        if (p2Press) {
                            barbell.p2Weight.Toggle(true);
                            flexLow.Play();
                        } else if (p2Release) {
                            barbell.p2Weight.Toggle(false);
                            wobbleLow.Play();
                        }
                        // Ctrl+Shift+R wipes saved progress and restarts the minigame.
                        if (RDUtils.IsPressed(KeyCode.LeftControl) && RDUtils.IsPressed(KeyCode.LeftShift) && RDUtils.WentDown(KeyCode.R)) {
                            ResetProgress(); //reset rhythm weightlifter data
                            scnBase.GoToRhythmWeightlifter();
                        }
                    }
                    break;
                case Screen.LevelSelect:
                    // Cancel returns to the intro on mobile; on desktop it leaves the minigame.
                    if (cancelRelease) { 
                        if (isMobile) {
                            SetScreen(Screen.Intro);
                        } else {
                            canReceiveInput = false;
                            DoSceneTransition(false, () => scnBase.GoToLevelSelect());
                        }
                    }
                    // A select release that just fired the debug combo does not start gameplay.
                    // Left and right browse levels only while select is not held, so combo presses
                    // do not scroll.
                    if ((eitherPlayerPressed && !isMobile) || (selectRelease && !_debugComboFiredThisFrame)) {
                        SetScreen(Screen.Gameplay);
                        RWPlaySound(DogMode ? "sndDogToyOut" : "sndDesktopBeepD5_6");
                    } else if ((leftPress || rightPress) && !selectIsPressed) {
                        int dir = (leftPress ? -1 : 1);
                        if (ChangeLevel(dir)) {
                            RWPlaySound(DogMode ? "sndDogToy" : "sndDesktopBeepD4_6");
                        }
                    }
                    break;
                case Screen.Gameplay:
                    // While paused, cancel resumes. Left and right move the selection, with sound
                    // and speech only if it actually moved. A player press or select confirms the
                    // option.
                    if (paused) {
                        if (cancelRelease) {
                            SetPaused(false);
                            RWPlaySound(DogMode ? "sndDogToyOut" : "sndDesktopBeepD4_6");
                        } else if (leftPress || rightPress) {
                            int dir = (leftPress ? -1 : 1);
                            if (ChangePausedOption(dir)) {
                                RWPlaySound(DogMode ? "sndDogToy" : "sndDesktopBeepD4_6");
                                SayCurrentPauseSelection();
                            }
                        } else if ((eitherPlayerPressed && !isMobile) || selectRelease) {
                            SelectPauseOption();
                            RWPlaySound(DogMode ? "sndDogToy" : "sndDesktopBeepD5_6");
                        }
                    } else if (failure != Failure.None) {
                        SetLevelFailed();
                    } else if (ShowingScore) {
                        if ((cancelRelease || selectRelease) && DialoguePlaying) {
                            outGameInk.Stop();
                        } else if (isInfiniteMode && (eitherPlayerPressed || selectRelease) && Responsive) {
                            // Terminal lost - return to level select
                            if (infiniteModeCurrentLives <= 0) {
                                canReceiveInput = false;
                                SetScreen(Screen.LevelSelect);
                            } else {
                                // Continue infinite mode
                                canReceiveInput = false;
                                printe($"Starting round {currentInfiniteModeRound} with {infiniteModeCurrentLives} lives left.");
                                SetScreen(Screen.Gameplay); //changing the screen to gameplay restarts the current level
                            }
                        } else if ((eitherPlayerPressed || selectRelease) && Responsive) {
                            // Campaign results go to the ending if one is queued, to level select
                            // when nothing new was unlocked, or otherwise flash straight into the
                            // next level.
                            canReceiveInput = false;
                            ShowingScore = false;
                            if (shouldShowEnding) {
                                SetScreen(Screen.Ending);
                            } else if (!shouldAdvanceLevel) {
                                SetScreen(Screen.LevelSelect);
                            } else {
                                // Mid-flash the current level is reset without a whistle.
                                // ChangeLevel then moves to the next level; its setter reloads the
                                // barbell, and its dialogue ends with the whistle.
                                Flash(() => {
                                    canReceiveInput = true;
                                    ResetGameplay(playWhistle: false);
                                    ChangeLevel(1);
                                });
                            }
                        }
                    } else if (cancelRelease && DialoguePlaying) {
                        // Cancel during dialogue stops it on desktop; on mobile it does nothing
                        // here.
                        if (!isMobile) {
                            outGameInk.Stop();
                            inGameInk.Stop();
                        }
                    } else if (cancelRelease && Responsive) { // pause
                        SetPaused(true);
                        RWPlaySound(DogMode ? "sndDogToyIn" : "sndDesktopBeepD4_6");
                    } else if (Responsive) {
                        // The left face button or a select release toggles the metronome.
                        // Otherwise each player's press lifts their side with their level weight,
                        // ignored while select is held.
                        if (RDInput.faceLeftPress || (selectRelease && !_debugComboFiredThisFrame)) {
                            ToggleMetronome();
                        } else {
                            if (p1Press && !selectIsPressed) {
                                barbell.Lift(true, CurrentLevel.player1Weight);
                            }
                            if (p2Press && !selectIsPressed) {
                                barbell.Lift(false, CurrentLevel.player2Weight);
                            }
                        }
                        // barbell.completed is checked on every responsive frame, so the result
                        // appears on the first frame after the lift finishes.
                        if (barbell.completed) {
                            ShowingScore = true;
                        }
                    }
                    break;
                case Screen.Ending:
                    // Presses do nothing until the ending shows its down arrow. The first press
                    // shows the reward, and a later one, once the result description is visible,
                    // returns to the intro.
                    if ((eitherPlayerPressed || selectPress) && endingComp.endingDownArrow.activeSelf) {
                        if (endingComp.resultDescription.gameObject.activeSelf) {
                            endingComp.endingDownArrow.gameObject.SetActive(false);
                            SetScreen(Screen.Intro);
                        } else {
                            endingComp.ShowReward();
                        }
                    }
                    break;
                case Screen.LanguageSelection:
                    // Holding both players, select and cancel at once opens data deletion.
                    if (p1IsPressed && p2IsPressed && selectIsPressed && cancelIsPressed) {
                        SetScreen(Screen.DeleteData);
                    }
                    // P1 release moves to the previous language and P2 release to the next; select
                    // release applies the choice.
                    if (p1Release && !selectIsPressed) {
                        ChangeLanguage(-1);
                    } else if (p2Release && !selectIsPressed) {
                        ChangeLanguage(1);
                    } else if (selectRelease) {
                        ConfirmLanguageSelection();
                    }
                    // Cancel returns to lastScreenCache, the screen shown before this one.
                    if (cancelRelease) {
                        SetScreen(lastScreenCache);
                        RDInputType_Touch.ResetAllVirtualButtons();
                    }
                    break;
                case Screen.DeleteData:
                    // Select wipes all saved progress and restarts the minigame; cancel goes back
                    // to the previous screen.
                    if (selectPress) {
                        ResetProgress(); //reset all level progress
                        scnBase.GoToRhythmWeightlifter();
                    } else if (cancelPress) {
                        SetScreen(lastScreenCache);
                        RDInputType_Touch.ResetAllVirtualButtons();
                    }
                    break;
            }
            barbell.Update(ShowingScore);
            CheckBodyHeight();
        }

        /// <summary>
        /// Runs after every Update each frame. It hides the limit line and goal text during in-game
        /// dialogue, keeps the background camera in step with the main camera, and applies the
        /// buckling tint.
        /// </summary>
        void LateUpdate() {
            maxLimit.color = maxLimit.color.WithAlpha((screen == Screen.Gameplay && !inGameInk.isPlaying) ? 1 : 0);
            goalText.color = goalText.color.WithAlpha((screen == Screen.Gameplay && !inGameInk.isPlaying) ? 1 : 0);
            // The background camera's position is scaled by the ratio of the orthographic sizes.
            // With the sizes 99 and 32 that SetupResolutionForMobile assigns, a main camera at y
            // 15.838 puts it near 49, which matches the -99/32 canvas offset in
            // ShowGameplayScreen.
            backgroundCanvasCamera.transform.position = camera.transform.position * backgroundCanvasCamera.orthographicSize / camera.orthographicSize;
            resetInstructions.enabled = screen == Screen.Intro && Application.isEditor;
            Color destColor = unbalancedWarning ? bucklingTintColor : Color.white;
            foreach (SpriteRenderer sprite in spritesAffectedByBuckling) {
                // A new 0.2 s color tween toward the target is started on every frame.
                sprite.DOColor(destColor, 0.2f);
            }
            if (DialoguePlaying) {
                lastTimeDialogueWasPlayed = Time.time;
            }
        }

        /// <summary>
        /// Clamps each player's consistency to 0..50 and stores both on Level, where the result
        /// panel and narration read them.
        /// </summary>
        void CalculateConsistencyScore() {
            // track both players' scores so result screen can display each individually
            int consistencyScoreP1 = Mathf.Clamp(barbell.p1Weight.CalculateConsistency(), consistencyScoreMin, consistencyScoreMax);
            int consistencyScoreP2 = Mathf.Clamp(barbell.p2Weight.CalculateConsistency(), consistencyScoreMin, consistencyScoreMax);

            Level.lastConsistencyP1 = consistencyScoreP1;
            Level.lastConsistencyP2 = consistencyScoreP2;
        }

        /// <summary>
        /// Scores how quickly the lift finished against two simulated lifts of the heavier weight:
        /// a fast one whose time scores 100 and a slow one whose time scores 0, interpolated
        /// linearly between them and clamped. Speed here is the time since the earlier of the two
        /// players' last hits. If either player has no hits, time is measured from 0.
        /// </summary>
        void CalculateSpeedScore() {
            float lastPlayerFinishedTime = 0;
            if (barbell.p1Weight.hitTimes.Count > 0 && barbell.p2Weight.hitTimes.Count > 0) {
                lastPlayerFinishedTime = Mathf.Min(barbell.p1Weight.hitTimes.Last(), barbell.p2Weight.hitTimes.Last());
            } else {
                printe("cheat code used: " + barbell.p1Weight.hitTimes.Count + ", " + barbell.p2Weight.hitTimes.Count);
            }
            float speed = Time.time - lastPlayerFinishedTime;
            int targetWeight = Mathf.Max(barbell.p1Weight.CurrentWeight, barbell.p2Weight.CurrentWeight); //target weight - heavier weight
            // Infinite mode uses the ramped bpm and raises push strength by 220/bpm, so at 185 bpm
            // it becomes about 59.5. tempoMultiplier is bpm/220.
            float effectiveBPM = isInfiniteMode ? infiniteModeEffectiveBpm : CurrentLevel.bpm;
            float tempoMultiplier = (float)effectiveBPM / 220f;
            float pushStrength = isInfiniteMode ? originalPushStrength * (220f/effectiveBPM) : originalPushStrength;
            //Setting minimum and maximum to as close as possible to 80% score.
            float upwardsConsistency = Mathf.Min(4.3f, targetWeight * tempoMultiplier * 1.333f);
            float downwardsConsistency = targetWeight * tempoMultiplier * 0.666f;
            int repNum = 0;
            //4.3(4.2...) simulates a 255px lift with a weight of 10 and weight multiplier of 1.333.
            float dist = 0;
            // Each loop pass is one frame at 60 fps. The distance from constant pushes, minus a
            // gravity term that grows each rep, is compared with 255 until it exceeds it. Ignoring
            // the gravity term, weight 2 at 220 bpm covers 50/2 * 2.666/60 ≈ 1.11 per frame, which
            // takes 230 frames, so tooFastTime ≈ 3.83 s.
            while (dist <= originalMaxDistance) {
                repNum++;
                float additiveWeight = barbell.additiveWeight * originalMaxDistance / 5000f * originalGravityMultiplier * repNum;
                dist = pushStrength/targetWeight * (upwardsConsistency * repNum / 60f) - additiveWeight;
            }
            float tooFastTime = repNum / 60f;
            repNum = 0;
            dist = 0;
            //0.666(0.6...) more accurately simulates the same 255px lift with a weight multiplier of 0.666. This is a more accurate SPU, but results in 80% being much closer to the middle.
            float additiveWeight2 = 0;
            // The same simulation at half the upward rate covers about 0.555 per frame in that
            // example, which takes 460 frames, so tooSlowTime ≈ 7.67 s.
            while (dist <= originalMaxDistance) {
                repNum++;
                additiveWeight2 = barbell.additiveWeight * originalMaxDistance / 5000f * originalGravityMultiplier * repNum;
                dist = pushStrength/targetWeight * (downwardsConsistency * repNum / 60f) - additiveWeight2;
            }
            float tooSlowTime = repNum / 60f;
            //If it took less time than expected.
            Level.lastSpeed = Mathf.Clamp(Mathf.RoundToInt((speed - tooSlowTime) / (tooFastTime - tooSlowTime) * 100), speedScoreMin, speedScoreMax);
        }

        /// <summary>
        /// Restarts the current level: Playing state, a barbell reset with the level's weights, and
        /// a looping crowd ambience that is created only once. A level different from the last one
        /// played gets narration and its dialogue, and the metronome is switched off. Replaying the
        /// same level only plays the delayed whistle, unless playWhistle is false.
        /// </summary>
        void ResetGameplay(bool playWhistle = true) {
            gameState = GameState.Playing;
            barbell.Reset();
            barbell.p1Weight.CurrentWeight = CurrentLevel.player1Weight;
            barbell.p2Weight.CurrentWeight = CurrentLevel.player2Weight;
            if (ambienceLoopAudioSrc == null) {
                printe("ambience created");
                ambienceLoopAudioSrc = RWPlaySound("sndCrowdAmbienceLoop");
                ambienceLoopAudioSrc.loop = true;
            }
            if (LevelIndex != lastLevelPlayed) {
                printe($"LevelIndex {LevelIndex} lastLevelPlayed {lastLevelPlayed}");
                if (LevelIndex == 0) {
                    Narration.Say(RDString.Get("RhythmWeightlifter.desc1"), NarrationCategory.Description);
                }
                SayCurrentLevel();
                PlayLevelDialogue();
                Metronome = false;
            } else if (playWhistle) {
                PlayWhistleSound();
            }
            lastLevelPlayed = LevelIndex;
            announcerCaption.SetActive(false);
        }

        /// <summary>
        /// Refuses to step below 0, past the last unlocked index, or beyond the final slot, and
        /// returns false so callers skip the sound. For example, with lastUnlockedLevelIndex 4,
        /// index 4 cannot move right. A successful step also records the level as played, so a
        /// later ResetGameplay on it plays only the whistle.
        /// </summary>
        bool ChangeLevel(int direction) {
                if (LevelIndex + direction < 0 ||
                (LevelIndex + direction > lastUnlockedLevelIndex && lastUnlockedLevelIndex < levels.Length) ||
                (LevelIndex == levels.Length - 1 && direction > 0)
            ) {
                return false;
            }

            LevelIndex = LevelIndex + direction;
            lastLevelPlayed = LevelIndex;
            if (!isInfiniteMode) {
                screenP1Barbel10kgWeight.color = Color.white;
                screenP2Barbel10kgWeight.color = Color.white;
            }
            // Narration uses the level-select form while browsing there.
            SayCurrentLevel(screen == Screen.LevelSelect);
            PlayLevelDialogue();
            return true;
        }

        /// <summary>
        /// Runs only for the newest unlocked level or beyond, so replays have no dialogue, and only
        /// on the gameplay screen. The in-game knot levelN plays at the top. When it ends, a
        /// desktop follow-up knot levelN_0 runs if present, and the whistle follows whichever
        /// dialogue ends last.
        /// </summary>
        void PlayLevelDialogue() {
            if(LevelIndex < lastUnlockedLevelIndex)
                return;
            string possibleKnot = "level"+LevelIndex;
            if (screen == Screen.Gameplay) {
                if (inGameInk.story.HasFunction(possibleKnot)) {
                    
                    inGameInk.SetPanelSide(RDInk.PanelSide.Top);
                    inGameInk.Run(possibleKnot, () => {
                        string possibleOutginkKnot = $"{possibleKnot}_0";
                        if (!isMobile && outGameInk.story.HasFunction(possibleOutginkKnot)) {
                            outGameInk.Run(possibleOutginkKnot, () => PlayWhistleSound());
                            return;
                        }
                        PlayWhistleSound();
                        if (!isMobile) {
                            printe($"possible knot {possibleOutginkKnot} not found.");
                        }
                        
                    });
                } else {
                    printe("knot " + possibleKnot + " doesn't exist!");
                }
            }
        }

        /// <summary>
        /// Delays the start whistle by half a second.
        /// </summary>
        void PlayWhistleSound() {
            DOVirtual.DelayedCall(0.5f, () => { RWPlaySound("sndSportsWhistle"); });
        }

        /// <summary>
        /// Handles a failed lift: ticks are cleared, input is blocked, NoLift is shown, and in
        /// infinite mode a life is lost. One second later a flash clears failure and restarts the
        /// level. With no lives left, it instead saves the round as best if it is higher and shows
        /// the out-of-lives result.
        /// </summary>
        void SetLevelFailed() {
            ClearMetronomeSounds();
            RWPlaySound(DogMode ? "sndDogCry" : "sndCrowdAww");
            canReceiveInput = false;
            gameState = GameState.NoLift;
            if (isInfiniteMode) {
                infiniteModeCurrentLives--;
                UpdateInfiniteModeLivesUI();
                printe($"Lost a life, {infiniteModeCurrentLives} lives remaining.");
            }
            DOVirtual.DelayedCall(1f, delegate {
                Flash(delegate {
                failure = Failure.None;
                canReceiveInput = true;
                if (!isInfiniteMode || infiniteModeCurrentLives > 0) { //Restart for this level
                    ResetGameplay();
                } else { //Game over, show rank screen
                    if (isInfiniteMode && currentInfiniteModeRound > Persistence.GetBestInfiniteRound()) {
                        Persistence.SetRhythmWeightlifterBestInfiniteRound(currentInfiniteModeRound);
                    }
                    ShowingScore = true;
                }
                });
            });
        }

        /// <summary>
        /// Fades the overlay to opaque over animDuration, runs midFlashAction at full cover, then
        /// fades back over the same time, so the default flash lasts 1 s. Running fades are killed
        /// first, so a new flash restarts from transparent.
        /// </summary>
        void Flash(Action midFlashAction, float animDuration = 0.5f, bool black = false) {
            foregroundFade.color = (black ? Color.black : Color.white).WithAlpha(0);
            foregroundFade.DOKill();
            RWPlaySound("sndDesktopFlash", 0.5f);
            foregroundFade.DOFade(1, animDuration).SetEase(Ease.Linear).OnComplete(delegate {
                if (midFlashAction != null) {
                    midFlashAction();
                }
                foregroundFade.DOFade(0, animDuration).SetEase(Ease.Linear);
            });
        }

        /// <summary>
        /// Chooses a body pose from the lower of the two bar ends, as a percentage of the bar's
        /// range: up to 33 is Low, up to 66 is Mid, and above that is High. With a range of 0..100
        /// and ends at 80 and 50, the pose is Mid. Only a change of pose starts tweens: feet open
        /// for Low, close for Mid and stay put for High. Nothing changes while the score shows.
        /// </summary>
        void CheckBodyHeight() {
            if (ShowingScore) {
                return;
            }
            float barbelMinMaxRange = barbell.maxY - barbell.minY;
            float barbelAverageY = (Mathf.Min(barbell.p1Y, barbell.p2Y) - barbell.minY);
            float averagePercentage = (barbelAverageY / barbelMinMaxRange) * 100;
            HeadHeight newHeight = averagePercentage <= 33 ? HeadHeight.Low :
                                   averagePercentage <= 66 ? HeadHeight.Mid :
                                                             HeadHeight.High;
            if (headCurrentHeight == newHeight) {
                return;
            }
            headCurrentHeight = newHeight;
            float bodyY = headCurrentHeight == HeadHeight.Low ? torsoLowY : headCurrentHeight == HeadHeight.Mid ? torsoMidY : torsoHighY;
            torso.DOKill();
            torso.DOLocalMoveY(bodyY, torsoDuration).SetEase(Ease.Linear);
            if (headCurrentHeight == HeadHeight.Low || headCurrentHeight == HeadHeight.Mid) {
                float leftFootX = headCurrentHeight == HeadHeight.Low ? leftFootOpenX : leftFootCloseX;
                float rightFootX = headCurrentHeight == HeadHeight.Low ? rightFootOpenX : rightFootCloseX;
                leftFoot.DOKill();
                rightFoot.DOKill();
                leftFoot.DOLocalMoveX(leftFootX, footDuration).SetEase(Ease.Linear);
                rightFoot.DOLocalMoveX(rightFootX, footDuration).SetEase(Ease.Linear);
            }
        }

        /// <summary>
        /// The numeric values echo the 33 and 66 thresholds, but CheckBodyHeight compares
        /// percentages directly and never reads these values.
        /// </summary>
        enum HeadHeight {
            Low = 33,
            Mid = 66,
            High = 67,
        }

        /// <summary>
        /// Keys of the screens dictionary; SetScreen activates the object mapped to each key.
        /// </summary>
        enum Screen {
            Intro,
            LevelSelect,
            Gameplay,
            Ending,
            DeleteData,
            LanguageSelection,
        }

        /// <summary>
        /// Determines which status panel, LED color and crowd animation the gameState setter shows.
        /// </summary>
        enum GameState {
            Playing,
            Paused,
            NoLift,
            GoodLift,
        }

        /// <summary>
        /// Moves the highlighted pause option by direction and clamps it to 0..2 on desktop or 0..3
        /// on mobile, moving the selector onto the chosen icon and showing only its label. Returns
        /// false when clamping held it in place, for example pressing left at 0, so no sound or
        /// speech follows.
        /// </summary>
        bool ChangePausedOption(int direction) {
            pausedIcons[pausedOptionIndex].color = pausedIconUnselectedColor;

            pausedOptionIndex = pausedOptionIndex + direction;

            // remember the requested option to determine if the selection actually moved
            int requestedSelection = pausedOptionIndex;

            int pausedOptionCount = (isMobile) ? 3 : 2; //zero index based
            pausedOptionIndex = Mathf.Clamp(pausedOptionIndex, 0, pausedOptionCount);

            var rt = pausedIcons[pausedOptionIndex].rectTransform.parent as RectTransform;
            pausedSelector.anchoredPosition = rt.anchoredPosition;
            pausedIcons[pausedOptionIndex].color = pausedIconSelectedColor;
            for (int i = 0; i < pauseOptionTexts.Length; i++) {
                pauseOptionTexts[i].gameObject.SetActive(i == pausedOptionIndex);
            }

            // tell whether or not the pauseSelection will need to be spoken or not
            return pausedOptionIndex == requestedSelection;
        }

        /// <summary>
        /// Continue unpauses, the metronome option toggles and re-announces itself, quit moves the
        /// camera back and goes to level select, and option 3 opens language selection.
        /// </summary>
        void SelectPauseOption() {
            if (pausedOptionIndex == 0) { //Continue
                SetPaused(false);
                gameState = GameState.Playing;
            } else if (pausedOptionIndex == 1) { //Toggle metronome
                ToggleMetronome();
                SayCurrentPauseSelection();
            } else if (pausedOptionIndex == 2) { //Quit Level
                ShowGameplayScreen(false, false);
                SetScreen(Screen.LevelSelect);
            } else if (pausedOptionIndex == 3) { //Language (mobile only)
                SetScreen(Screen.LanguageSelection);
            }
        }

        /// <summary>
        /// Public, for callers outside this class. Texts are refreshed when both weights come to
        /// rest within 0.5 of minY and faded out when either leaves that band. The flag keeps each
        /// transition from repeating on every call.
        /// </summary>
        public void CheckGameplayTextsFade() {
            if (!showingGameplayTexts && Mathf.Abs(barbell.p1Weight.y - barbell.minY) < 0.5f && Mathf.Abs(barbell.p2Weight.y - barbell.minY) < 0.5f) {
                showingGameplayTexts = true;
                barbell.p1Weight.UpdateText();
                barbell.p2Weight.UpdateText();
            } else if (showingGameplayTexts && (Mathf.Abs(barbell.p1Weight.y - barbell.minY) > 0.5f || Mathf.Abs(barbell.p2Weight.y - barbell.minY) > 0.5f)) { //Get out of this screen
                showingGameplayTexts = false;
                barbell.p1Weight.text.DOKill();
                barbell.p1Weight.text.DOFade(0, TextsFadeAnimDuration);
                barbell.p2Weight.text.DOKill();
                barbell.p2Weight.text.DOFade(0, TextsFadeAnimDuration);
            }
        }

        /// <summary>
        /// Stop and Play would restart the animation, so assigning the same data reference again is
        /// ignored.
        /// </summary>
        void ChangeCrowdAnimation(SpriteAnimation.SpriteAnimationData animData) {
            if (animData == crowdSpriteAnim.currentAnimationData) {
                return;
            }
            crowdSpriteAnim.Stop();
            crowdSpriteAnim.currentAnimationData = animData;
            crowdSpriteAnim.Play();
        }

        /// <summary>
        /// Moves the camera up to 15.838 to reveal the pause and score panel, or back to 0, and
        /// shifts the UI canvas by -99/32 of that height. Input is blocked and re-enabled after
        /// three quarters of the move duration, counted from the call, so a score view unlocks
        /// after 1.5 s and other moves after 0.375 s.
        /// </summary>
        void ShowGameplayScreen(bool show, bool showingScore) {
            canReceiveInput = false;
            camera.transform.DOKill();
            canvasContainer.DOKill();
            float height = show ? 15.838f : 0f;
            float animDuration = showingScore ? 2f : 0.5f;
            float delay = showingScore ? 0.45f : 0.1f;
            camera.transform.DOMoveY(height, animDuration).SetEase(Ease.OutExpo).SetDelay(delay);
            canvasContainer.DOAnchorPosY(height * -99f / 32f, animDuration).SetEase(Ease.OutExpo).SetDelay(delay);
            DOVirtual.DelayedCall(animDuration * 0.75f, () => canReceiveInput = true);
        }

        /// <summary>
        /// Clears campaign progress back to the first level and zeroes the best infinite round,
        /// then saves. The infinite slot's own saved speed, consistency and score are left
        /// untouched by the loop.
        /// </summary>
        void ResetProgress() {
            printe("progress reset!");
            lastUnlockedLevelIndex = 0;
            LevelIndex = 0;
            shouldShowEnding = false;
            Persistence.SetRhythmWeightlifterLastLevelUnlocked(0);
            for (int i = 0; i < levels.Length - 1; i++) { //not including infinite mode
                Persistence.SetRhythmWeightlifterSpeed(i, speedScoreMin);
                Persistence.SetRhythmWeightlifterConsistency(i, consistencyScoreMin);
                Persistence.SetRhythmWeightlifterScore(i, 0);
            }
            Persistence.SetRhythmWeightlifterBestInfiniteRound(0);

            Persistence.SaveCurrentSlot();
        }

        /// <summary>
        /// The pool is refilled with the IDs 001 to 012 and shuffled whenever it is null or empty.
        /// After 0.8 s the drawn line plays with its caption. One second after the clip ends, the
        /// caption hides and the rank is narrated.
        /// </summary>
        void PlayRandomAnnouncerLine() {
            if (announcerPool == null || announcerPool.Count() == 0) {
                announcerPool = new List<string>();
                for (int i = 1; i < 13; i++) {
                    announcerPool.Add(i.ToString("d3"));
                }
                RXRandom.Shuffle(announcerPool);
                RDBaseDllDummy.printem(string.Join(", ", announcerPool));
            }
            string voicelineID = announcerPool.Pop();
            DOVirtual.DelayedCall(0.8f, () => {
                AudioSource line = scrConductor.PlayImmediately("sndSportsAnnouncer-" + voicelineID, 1.4f, mixerGroup);
                announcerCaptionText.text = RDString.Get("rhythmWeightlifter.announcer" + voicelineID);
                announcerCaptionText.font = RDString.GetAppropiateFontForString(announcerCaptionText.text);
                announcerCaption.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(announcerCaptionText.rectTransform);
                DOVirtual.DelayedCall(line.clip.length + 1, () => {
                    announcerCaption.SetActive(false);
                    SayCurrentRank();// this should retrigger the narration
                });
            });
        }

        /// <summary>
        /// Pausing moves the camera to the pause panel, lowers the crowd ambience to 0.3, and
        /// announces the pause menu and the current selection. Unpausing restores full volume,
        /// creating the ambience loop if there is none.
        /// </summary>
        public void SetPaused(bool value) {
            paused = value;
            Narration.Stop();
            ShowGameplayScreen(paused, false);
            gameState = (paused ? GameState.Paused : GameState.Playing);
            if (paused) {
                if (ambienceLoopAudioSrc != null) {
                    ambienceLoopAudioSrc.volume = TextsFadeAnimDuration;
                }
            } else { //unpausing
                if (ambienceLoopAudioSrc == null) {
                    ambienceLoopAudioSrc = RWPlaySound("sndCrowdAmbienceLoop");
                    ambienceLoopAudioSrc.loop = true;
                } else {
                     ambienceLoopAudioSrc.volume = 1f;
                }
            }
            if (paused) {
                Narration.Set(RDString.Get("rhythmWeightlifter.paused"), 1, 3, ElementType.HorizontalList);
                SayCurrentPauseSelection();
            }
        }

        /// <summary>
        /// Screen changes happen at the peak of a flash: the current screen object is hidden,
        /// screen is updated, the new object is shown, and then the matching enter handler runs.
        /// Until then, screen still holds the old value. A request for the intro while already on
        /// the intro is ignored, but re-entering gameplay from gameplay goes through and starts the
        /// next round or level.
        /// </summary>
        void SetScreen(Screen v)
        {
            if (v == Screen.Gameplay) {
                RDBaseDllDummy.printesw("going to gameplay screen");
            }
            bool fromIntro = screen == Screen.Intro;
            bool fromLevelSelect = screen == Screen.LevelSelect;
            bool fromEnding = screen == Screen.Ending;
            if (v == screen){
                if (fromIntro){
                    return;
                }
            }

            // Leaving level select stops the infinite-slot weight animation and sets the screen
            // plates back to white.
            if (fromLevelSelect)
            {
                // Kill any stale infinite mode animation state
                infiniteModeWeightAnimTween?.Kill();
                infiniteModeWeightAnimTween = null;
                screenP1Barbel10kgWeight?.DOKill();
                screenP2Barbel10kgWeight?.DOKill();
                screenP1Barbel10kgWeight.color = Color.white;
                screenP2Barbel10kgWeight.color = Color.white;
            }
            Narration.StopSpeaking();
            // Overlay screens are never cached, so cancelling out of them returns to the screen
            // underneath.
            if (screen != Screen.DeleteData && screen != Screen.LanguageSelection) {
                lastScreenCache = screen;
            }
            // Every screen change turns the metronome off.
            Metronome = false;
            if (v == Screen.Intro){
                if (fromEnding) {
                    scrConductor.PlayImmediately("sndChampionshipIntro", 1f, RDUtils.GetMixerGroup("MenuMusic"));
                }
                if (ambienceLoopAudioSrc != null) {
                    ambienceLoopAudioSrc.Stop();
                }
            }
            canReceiveInput = false;
            // Coming from the intro, a white flash fades out at once, the crowd cheers, the
            // ambience starts, and the screen flash waits 1.25 s.
            float delay = fromIntro ? 1.25f : 0f;
            if (fromIntro) {
                foregroundFade.color = Color.white;
                foregroundFade.DOFade(0f, TextsFadeAnimDuration).SetEase(Ease.Linear);
                RWPlaySound("sndCrowdCheer");
                if (ambienceLoopAudioSrc == null) {
                    printe("ambience created");
                    ambienceLoopAudioSrc = RWPlaySound("sndCrowdAmbienceLoop");
                    ambienceLoopAudioSrc.loop = true;
                }
            }
            ChangeCrowdAnimation(neutralAnimData);
            // A fresh ending is spawned before the flash, so the dictionary already points at the
            // new instance when it is shown.
            if (v == Screen.Ending) {
                SpawnEnding();
            }
            RDRichPresence.Instance?.UpdatePresence();
            DOVirtual.DelayedCall(delay, () => Flash(() => {
                canReceiveInput = true;
                screens[screen]?.SetActive(false);
                screen = v;
                screens[screen].SetActive(true);
                topDisplay.gameObject.SetActive(v == Screen.Gameplay);

                if (v == Screen.Gameplay) {
                    OnEnterGameplayScreen(fromLevelSelect, fromIntro);
                } else {
                    OnEnterNonGameplayScreen();
                }
            }, 0.5f));
            

        }

        /// <summary>
        /// Infinite setup runs first because it picks the generated level that the following
        /// ResetGameplay and indicators use. Afterwards the camera and canvas are snapped to 0,
        /// overriding the moves started by SetPaused and ShowingScore.
        /// </summary>
        void OnEnterGameplayScreen(bool fromLevelSelect, bool fromIntro)
        {
            livesIndicators.gameObject.SetActive(isInfiniteMode);
            playersIndicators.gameObject.SetActive(!isInfiniteMode);

            if (isInfiniteMode) {
                OnEnterInfiniteModeGameplay(fromLevelSelect, fromIntro);
            }
            weightlifter.SetActive(true);
            barbell.p1Weight.text.gameObject.SetActive(true);
            barbell.p2Weight.text.gameObject.SetActive(true);
            ResetGameplay();
            SetPaused(false);
            gameState = GameState.Playing;
            ShowingScore = false;
            camera.transform.DOKill();
            canvasContainer.DOKill();
            camera.transform.DOMoveY(0, 0f);
            canvasContainer.DOAnchorPosY(0f, 0f);
            shouldAdvanceLevel = false;
        }

        /// <summary>
        /// A new run, entered from level select or the intro, resets lives, round and the
        /// best-round flag and rebuilds the shuffled pools; coming from gameplay keeps them. It
        /// then picks the round's level, applies any forced debug level, ramps the bpm and rebuilds
        /// the labels.
        /// </summary>
        void OnEnterInfiniteModeGameplay(bool fromLevelSelect, bool fromIntro) {
            if (fromLevelSelect || fromIntro) {
                infiniteModeCurrentLives = infiniteModeMaxLives;
                currentInfiniteModeRound = 1; //reset
                printe("setting lives to " + infiniteModeMaxLives);
                hasObtainedBestRound = false;
                InitializeInfiniteModeLevels();
            }
            if (hasEarnedExtraLife) {
                extraLifeText.gameObject.SetActive(true);
                extraLifeText.text = extraLifeText.text.ToUpper();
                var rt = extraLifeText.rectTransform;
                var baseAnch = rt.anchoredPosition;
                var baseColor = extraLifeText.color;
                baseColor.a = 1f;
                extraLifeText.color = baseColor;

                const float sweepDuration = 2f;
                const float fadeDuration = TextsFadeAnimDuration;
                const float sineAmplitude = 8f;
                const int sineCycles = 3;
                const float riseAmount = 30f;

                // The hue cycles in a loop while the text rises along a sine path, then fades out
                var rainbowTween = DOVirtual.Float(0f, 1f, 1f, h => {
                    // Each hue step keeps the alpha currently on the text, so the later fade-out
                    // and the hue loop combine instead of overwriting each other.
                    float a = extraLifeText.color.a;
                    var col = UnityEngine.Color.HSVToRGB(h % 1f, 1f, 1f);
                    col.a = a;
                    extraLifeText.color = col;
                }).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);

                // Over 2 s the text rises 30 units while swaying ±8 units through three sine
                // cycles; at t = 1/12 it sits 8 to the right and 2.5 up. When the sweep ends, the
                // alpha fades over 0.3 s, then the hue loop is killed and the text is hidden at
                // its starting position.
                DOVirtual.Float(0f, 1f, sweepDuration, t => {
                    float xOffset = Mathf.Sin(t * Mathf.PI * 2 * sineCycles);
                    rt.anchoredPosition = baseAnch + new Vector2(xOffset * sineAmplitude, t * riseAmount);
                }).SetEase(Ease.Linear).OnComplete(() => {
                    DOVirtual.Float(extraLifeText.color.a, 0f, fadeDuration, a => {
                        var c = extraLifeText.color;
                        c.a = a;
                        extraLifeText.color = c;
                    }).SetEase(Ease.Linear).OnComplete(() => {
                        if (rainbowTween.IsActive()) rainbowTween.Kill();
                        var reset = baseColor;
                        reset.a = 0f;
                        extraLifeText.color = reset;
                        extraLifeText.gameObject.SetActive(false);
                        extraLifeText.rectTransform.anchoredPosition = baseAnch;
                    });
                });

                hasEarnedExtraLife = false; // Reset the flag after granting the life
            }
            UpdateInfiniteModeLivesUI();
            infiniteModeCurrentLevel = GetRandomInfiniteModeLevel();
            if (_debugForcedInfiniteLevel != null) {
                infiniteModeCurrentLevel = _debugForcedInfiniteLevel;
                _debugForcedInfiniteLevel = null;
                printe($"[INFINITE DEBUG] Forced level applied: p1={infiniteModeCurrentLevel.player1Weight} p2={infiniteModeCurrentLevel.player2Weight}");
            }
            
            // BPM ramp: +5 per round after round 16, capped at 260
            float rampedBpm = infiniteModeCurrentLevel.bpm + Mathf.Max(0, (currentInfiniteModeRound - 16) * 5f);
            // Round 20 at a base of 185 gives 185 + 20 = 205. Round 30 at a base of 220 would give
            // 290 and is capped at 260.
            infiniteModeEffectiveBpm = Mathf.Min(260f, rampedBpm);
            ResetGameplay();
            printe("Restarting or continuing to next round in infinite mode.");
            string infText = RDString.Get("rhythmWeightlifter.round").Replace("[roundNumber]", currentInfiniteModeRound.ToString());
            // The round label turns yellow once this run has passed the saved best round.
            screenLevelNumberText.text = hasObtainedBestRound
                ? "<color=#FFFF00>" + infText + "</color>"
                : (infText ?? "");
            weightP1Text.text = RDString.Get("rhythmWeightlifter.kgNumber").Replace("[weightNumber]", (infiniteModeCurrentLevel.player1Weight * 10).ToString());
            weightP2Text.text = RDString.Get("rhythmWeightlifter.kgNumber").Replace("[weightNumber]", (infiniteModeCurrentLevel.player2Weight * 10).ToString());
            screenWeightP1Text.text = (infiniteModeCurrentLevel.player1Weight * 10).ToString();
            screenWeightP2Text.text = (infiniteModeCurrentLevel.player2Weight * 10).ToString();
            gameplayWeightP1Text.text = weightP1Text.text;
            gameplayWeightP2Text.text = weightP2Text.text;
            livesIndicators.gameObject.SetActive(true);
            ShowingScore = false; //reset to gameplay
            ShowLivesIndicators(true); //show lives again
            UpdateWeights(); // update weights for infinite mode
            UpdateChars(); // update characters for infinite mode
        }

        /// <summary>
        /// When maximized, widens the player strip to 152 and shows the names; otherwise narrows it
        /// to 54. The whole strip fades out while the score shows.
        /// </summary>
        public void ShowPlayerIndicators(bool maximized)
        {
            float width = maximized ? 152f : 54f;
            Vector2 sizeDelta = playersIndicators.sizeDelta;
            sizeDelta = sizeDelta.WithX(width);
            playersIndicators.DOSizeDelta(sizeDelta, TextsFadeAnimDuration).SetEase(Ease.OutExpo);
            leftCharacterText.enabled = maximized;
            rightCharacterText.enabled = maximized;
            playersIndicators.GetComponent<CanvasGroup>().DOFade(ShowingScore ? 0 : 1, TextsFadeAnimDuration).SetEase(Ease.OutExpo);
        }

        /// <summary>
        /// Shows the lives label when maximized, and fades the lives strip out while the score
        /// shows.
        /// </summary>
        public void ShowLivesIndicators(bool maximized) {
            livesText.gameObject.SetActive(maximized);
            var canvasGroup = livesIndicators.GetComponent<CanvasGroup>();
            printe($"Showing Score {ShowingScore}");
            canvasGroup.DOFade(ShowingScore ? 0 : 1, TextsFadeAnimDuration).SetEase(Ease.OutExpo);
        }

        /// <summary>
        /// Runs after screen has already been set to the new value. The intro drops both plates,
        /// level select rebuilds its display, the ending shows the total score and clears the
        /// queued ending, and language selection shows the current language.
        /// </summary>
        void OnEnterNonGameplayScreen() {
            weightlifter.SetActive(false);
            barbell.p1Weight.text.gameObject.SetActive(false);
            barbell.p2Weight.text.gameObject.SetActive(false);
            if (screen == Screen.Intro) {
                barbell.p1Weight.Toggle(false);
                barbell.p2Weight.Toggle(false);
            } else if (screen == Screen.LevelSelect) {
                OnEnterLevelSelectScreen();
            } else if (screen == Screen.Ending) {
                endingComp.ShowScoreboard(CalculateFinalScore());
                shouldShowEnding = false;
            } else if (screen == Screen.LanguageSelection) {
                OnEnterLanguageSelectionScreen();
            }
        }

        /// <summary>
        /// On the infinite slot, the barbell takes the slot's authored weights while the labels
        /// show question marks. Level containers up to the last unlocked index are shown, the total
        /// score appears only once the campaign is finished, and narration is set for the current
        /// level.
        /// </summary>
        void OnEnterLevelSelectScreen() {
            barbell.Reset();
            if (isInfiniteMode) { // Ensures ? ? weights do not carry over from gameplay to level select screen
                barbell.p1Weight.CurrentWeight = CurrentLevel.player1Weight;
                barbell.p2Weight.CurrentWeight = CurrentLevel.player2Weight;
                weightP1Text.text = "?";
                weightP2Text.text = "?";
                var pos = new Vector2(82f, 67f);
                weightP1Text.rectTransform.anchoredPosition = pos;
                weightP2Text.rectTransform.anchoredPosition = pos * new Vector2(-1f, 1);
            }
            // Called for every level; the animation recolors the screen plates only when the
            // infinite slot is selected.
            StartInfiniteWeightAnimation();
            RefreshStatsDisplay();
            int lvlNum = 0;
            foreach (Level l in levels) {
                l.container.SetActive(lvlNum <= lastUnlockedLevelIndex);
                lvlNum++;
            }
            printe($"lastUnlockedLevelIndex {lastUnlockedLevelIndex} levels.Length {levels.Length}");
            // messy way of auto-hiding the final endless level until the player beats the preceding 16
            if (lastUnlockedLevelIndex >= levels.Length - 1) {
                finalScoreText.enabled = true;
            } else {
                finalScoreText.enabled = false;
            }
            finalScoreText.text = RDString.Get("rhythmWeightlifter.totalScore").Replace("[score]", CalculateFinalScore().ToString());
            string narrationText = RDString.Get("rhythmWeightlifter.selectLevel");
            if (finalScoreText.enabled) {
                narrationText = narrationText + Narration.ShortPause + finalScoreText.text;
            }
            Narration.Set(narrationText, LevelIndex + 1, lastUnlockedLevelIndex + 1, ElementType.HorizontalList);
            SayCurrentLevel(true); // pass in the same option so it does not trigger a duplicate narration
            ShowGameplayScreen(false, false);
            
        }

        /// <summary>
        /// Color tweens move in four steps of 0.25.
        /// </summary>
        const float infiniteModeColorSnapStep = 0.25f; // color change every 0.25 seconds

        /// <summary>
        /// Loops the infinite-slot weight graphics forever. The two weights swap heights between 20
        /// and 4 over 0.75 s, snapped to 4-unit steps, and after each swap each side snaps to a new
        /// random color. On level select with the infinite slot, the left image's color is mirrored
        /// on P2's screen plate and the right image's on P1's. The tween is stored so that leaving
        /// level select can kill it.
        /// </summary>
        void StartInfiniteWeightAnimation()
        {
            if (infiniteModeLevelContainerLeftWeight == null || infiniteModeLevelContainerRightWeight == null) return;
            var imageL = infiniteModeLevelContainerLeftWeight.GetComponent<Image>();
            var imageR = infiniteModeLevelContainerRightWeight.GetComponent<Image>();
            float snapLeftHeight = SnapWeightHeight(19);
            float snapRightHeight = SnapWeightHeight(3);

            infiniteModeLevelContainerLeftWeight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, snapLeftHeight);
            infiniteModeLevelContainerRightWeight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, snapRightHeight);

            imageL?.DOKill();
            imageR?.DOKill();

            screenP1Barbel10kgWeight?.DOKill();
            screenP2Barbel10kgWeight?.DOKill();

            if (imageL != null) imageL.color = RandomWeightColor();
            if (imageR != null) imageR.color = RandomWeightColor();
            if (isInfiniteMode) {
                screenP1Barbel10kgWeight.color = RandomWeightColor();
                screenP2Barbel10kgWeight.color = RandomWeightColor();
            }

            infiniteModeWeightAnimTween?.Kill();

            const float snapDuration = 0.75f;

            // Tween targets are set to the image or renderer, so DOKill on them cancels a running
            // snap. A t of 0.3 rounds to 0.25, which gives stepped color changes.
            void ApplyColorSnap(Image img, Color to) {
                if (img == null) return;
                img.DOKill();
                Color from = img.color;
                DOTween.To(() => 0f, t => {
                    float snapped = Mathf.Round(t / infiniteModeColorSnapStep) * infiniteModeColorSnapStep;
                    img.color = Color.Lerp(from, to, snapped);
                }, 1f, snapDuration).SetTarget(img);
            }
            void ApplySpriteColorSnap(SpriteRenderer sr, Color to) {
                if (sr == null) return;
                sr.DOKill();
                Color from = sr.color;
                DOTween.To(() => 0f, t => {
                    float snapped = Mathf.Round(t / infiniteModeColorSnapStep) * infiniteModeColorSnapStep;
                    sr.color = Color.Lerp(from, to, snapped);
                }, 1f, snapDuration).SetTarget(sr);
            }
            void ApplyColorSnapBothSprites(Color c) {
                ApplyColorSnap(imageL, c);
                if (isInfiniteMode && screen == Screen.LevelSelect) {
                    ApplySpriteColorSnap(screenP2Barbel10kgWeight, c);
                }
            }
            void ApplyColorSnapBothSpritesForImage2(Color c) {
                ApplyColorSnap(imageR, c);
                if (isInfiniteMode && screen == Screen.LevelSelect) {
                    ApplySpriteColorSnap(screenP1Barbel10kgWeight, c);
                }
            }
            Color GetRandomColor() => RandomWeightColor();
            float leftHeightVal = SnapWeightHeight(19), rightHeightVal = SnapWeightHeight(3);
            infiniteModeWeightAnimTween = DOTween.Sequence()
                .Append(
                    DOTween.To(() => leftHeightVal, v => { leftHeightVal = SnapWeightHeight(v); infiniteModeLevelContainerLeftWeight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, leftHeightVal); }, 3f, 0.75f)
                    .SetEase(Ease.InOutSine)
                )
                .Join(
                    DOTween.To(() => rightHeightVal, v => { rightHeightVal = SnapWeightHeight(v); infiniteModeLevelContainerRightWeight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rightHeightVal); }, 19f, 0.75f)
                    .SetEase(Ease.InOutSine)
                )
                .AppendCallback(() => {
                    ApplyColorSnapBothSprites(GetRandomColor());
                    ApplyColorSnapBothSpritesForImage2(GetRandomColor());
                })
                .Append(
                    DOTween.To(() => leftHeightVal, v => { leftHeightVal = SnapWeightHeight(v); infiniteModeLevelContainerLeftWeight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, leftHeightVal); }, 19f, 0.75f)
                    .SetEase(Ease.InOutSine)
                )
                .Join(
                    DOTween.To(() => rightHeightVal, v => { rightHeightVal = SnapWeightHeight(v); infiniteModeLevelContainerRightWeight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rightHeightVal); }, 3f, 0.75f)
                    .SetEase(Ease.InOutSine)
                )
                .AppendCallback(() => {
                    ApplyColorSnapBothSprites(GetRandomColor());
                    ApplyColorSnapBothSpritesForImage2(GetRandomColor());
                })
                .SetLoops(-1);
            
        }

        void OnEnterLanguageSelectionScreen()
        {
            string nativeLanguageName = RDString.GetNativeLanguageName(availableLanguages[languageIndex]);
            languageSelectableText.font = RDString.GetAppropiateFontForString(nativeLanguageName);
            languageSelectableText.text = "< " + nativeLanguageName + " >";
        }

        [HeaderAttribute("Mobile")]
        public VirtualTouchControls virtualTouchControls;
        public RectTransform mobileForegroundOverlay;
        public RectTransform mobileDecorationCablesLR;
        public RectTransform mobileDecorationSliderLeft;
        public RectTransform mobileDecorationKnobLeft;
        public RectTransform mobileDecorationHeartMonitor;
        public RectTransform mobileDecorationRhythmBoyLogo;
        public RectTransform foregroundLeftOverlay;
        public RectTransform foregroundRightOverlay;
        public RectTransform foregroundCenterBorders;
        public RectTransform foregroundTopBorder;
        public RectTransform foregroundBottomBorder;



        /// <summary>
        /// Runs only on mobile, and only when the screen size changes. The aspect is the safe-area
        /// width over the full height. Narrow screens keep a fixed 352 by 198 canvas and enlarge
        /// each orthographic camera by (16/9)/aspect, so at 4:3 a size of 32 becomes about 42.7.
        /// Wide screens keep the base size and widen the canvas by aspect/(16/9), with the side
        /// overlays capped at 70.
        /// </summary>
        void SetupResolutionForMobile()
        {
            if (!isMobile) return;

            float height = UnityEngine.Screen.height;
            float width = UnityEngine.Screen.width;
            Vector2 oldSize = new Vector2(width, height);
            if (lastScreenSize == oldSize)
            {
                return; //only run again when the screen size changes
            }
            lastScreenSize = oldSize;

            float screenAspect = UnityEngine.Screen.safeArea.width / height;

            for (int i = 0; i < Camera.allCamerasCount; i++)
            {
                if (Camera.allCameras[i].orthographic)
                {
                    // The main camera's base size is 32, and every other orthographic camera's is
                    // 99.
                    float originalOrthographicSize = Camera.allCameras[i] == camera ? 32f : 99f;
                    if (screenAspect < 16f/9f)//sort of narrow screen
                    {
                        float size = 16f/9f/screenAspect;
                        printe($"{Camera.allCameras[i].name} -> Resolution scale adjusted for narrow screen, resolution {width}x{height}, aspect {screenAspect}");
                        Camera.allCameras[i].orthographicSize = originalOrthographicSize * size;

                        foregroundCanvas.sizeDelta = new Vector2(352f, 198f);
                        backgroundCanvas.sizeDelta = new Vector2(266f, backgroundCanvas.sizeDelta.y);
                        foregroundLeftOverlay.sizeDelta = new Vector2(37f, foregroundLeftOverlay.sizeDelta.y);
                        foregroundRightOverlay.sizeDelta = new Vector2(37f, foregroundRightOverlay.sizeDelta.y);
                        foregroundCenterBorders.sizeDelta = new Vector2(278f, foregroundCenterBorders.sizeDelta.y);
                        foregroundTopBorder.sizeDelta = new Vector2(278f, foregroundTopBorder.sizeDelta.y);
                        foregroundBottomBorder.sizeDelta = new Vector2(278f, foregroundBottomBorder.sizeDelta.y);
                    } else //wide screens
                    {
                        Camera.allCameras[i].orthographicSize = originalOrthographicSize;
                        printe($"{Camera.allCameras[i].name} -> Resolution scale adjusted for wide screens, resolution {width}x{height}, aspect {screenAspect}");
                        // At aspect 2.0 the multiplier is 1.125: the canvas is 396 wide, the
                        // background 299.25, the side overlays (396 - 278)/2 = 59 and the center
                        // 278. At 2.4 the overlays would be 98.6; they are clamped to 70, leaving
                        // a center of 335.2.
                        float widthMultiplier = screenAspect/(16f/9f); // Amount of extra width, in proportion to a 16:9 screen
                        foregroundCanvas.sizeDelta = new Vector2(352f * widthMultiplier, 198f);
                        float dog = 266f * widthMultiplier;
                        backgroundCanvas.sizeDelta = new Vector2(dog, backgroundCanvas.sizeDelta.y);
                        float borders = (352f * widthMultiplier - 278f)/2f;
                        borders = Mathf.Clamp(borders, 0f, 70f);// prevent extremely wide screens expanding too much

                        foregroundLeftOverlay.sizeDelta = new Vector2(borders, foregroundLeftOverlay.sizeDelta.y);
                        foregroundRightOverlay.sizeDelta = new Vector2(borders, foregroundRightOverlay.sizeDelta.y);
                        float borderWidth = 352f * widthMultiplier - borders * 2;
                        foregroundCenterBorders.sizeDelta = new Vector2(borderWidth, foregroundCenterBorders.sizeDelta.y);
                        foregroundTopBorder.sizeDelta = new Vector2(borderWidth, foregroundTopBorder.sizeDelta.y);
                        foregroundBottomBorder.sizeDelta = new Vector2(borderWidth, foregroundBottomBorder.sizeDelta.y);
                    }
                }
            }
            // Decorations appear as the aspect grows past 1.77, 1.96 and 2.06.
            mobileDecorationCablesLR.gameObject.SetActive(screenAspect > 1.77f); 
            mobileDecorationSliderLeft.gameObject.SetActive(screenAspect > 1.96f);
            mobileDecorationKnobLeft.gameObject.SetActive(screenAspect > 1.96f); 
            mobileDecorationHeartMonitor.gameObject.SetActive(screenAspect > 2.06f);
            mobileDecorationRhythmBoyLogo.gameObject.SetActive(screenAspect > 1.96f); 
        }

        //Infinite mode

        List<Level> easyLevels;
        List<Level> mediumLevels;
        List<Level> hardLevels;
        List<Level> extremeLevels;
        /// <summary>
        /// Next position to serve in each pool. NextFromPool advances them and reshuffles when one
        /// runs past the end.
        /// </summary>
        int easyIndex, mediumIndex, hardIndex, extremeIndex;
        /// <summary>
        /// Last level served, used to avoid serving the same weight pair twice in a row across a
        /// reshuffle.
        /// </summary>
        Level previousInfiniteModeLevel = null;

        /// <summary>
        /// bpm actually used for the current infinite round after the ramp. The speed score reads
        /// it instead of the level's own bpm.
        /// </summary>
        public float infiniteModeEffectiveBpm;
        /// <summary>
        /// Builds the four difficulty pools as new Level objects, shuffles each one and restarts
        /// all indices. Called at the start of every infinite run.
        /// </summary>
        void InitializeInfiniteModeLevels() {
            easyLevels = new List<Level>{
                new Level(1, 1, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(1, 2, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(2, 1, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(2, 2, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
            };
            mediumLevels = new List<Level>{
                new Level(3, 3, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(2, 3, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(3, 2, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(4, 4, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(1, 3, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(3, 1, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
            };
            hardLevels = new List<Level>{
                new Level(4, 4, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(4, 2, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(2, 4, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(4, 3, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(3, 4, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(5, 5, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
                new Level(5, 1, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
                new Level(1, 5, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
            };
            extremeLevels = new List<Level>{
                new Level(4, 3, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(3, 4, LevelCharacterName.ian, LevelCharacterName.ian, 220f),
                new Level(5, 5, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
                new Level(5, 2, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
                new Level(2, 5, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
                new Level(5, 3, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
                new Level(3, 5, LevelCharacterName.ian, LevelCharacterName.ian, 185f),
                new Level(6, 6, LevelCharacterName.ian, LevelCharacterName.ian, 165f),
                new Level(6, 1, LevelCharacterName.ian, LevelCharacterName.ian, 165f),
                new Level(1, 6, LevelCharacterName.ian, LevelCharacterName.ian, 165f),
                new Level(6, 2, LevelCharacterName.ian, LevelCharacterName.ian, 165f),
                new Level(2, 6, LevelCharacterName.ian, LevelCharacterName.ian, 165f),
            };
            Shuffle(easyLevels); Shuffle(mediumLevels); Shuffle(hardLevels); Shuffle(extremeLevels);
            easyIndex = mediumIndex = hardIndex = extremeIndex = 0;
            previousInfiniteModeLevel = null;
        }

        /// <summary>
        /// Fisher–Yates shuffle. Random.Range with ints excludes the upper bound, so j runs from 0
        /// to i.
        /// </summary>
        void Shuffle(List<Level> list) {
            for (int i = list.Count - 1; i > 0; i--) {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// Serves the pool in shuffled order and reshuffles once every entry has been served. If a
        /// reshuffled pool's first entry has the same weights as the previous level, it is swapped
        /// with the last entry, so the same pair does not come twice in a row at the boundary.
        /// </summary>
        Level NextFromPool(List<Level> pool, ref int index) {
            if (index >= pool.Count) {
                Shuffle(pool);
                index = 0;
                // After reshuffle, if the first level repeats the previous one, swap it with the last
                if (pool.Count > 1 && pool[0].player1Weight == previousInfiniteModeLevel?.player1Weight && pool[0].player2Weight == previousInfiniteModeLevel?.player2Weight) {
                    (pool[0], pool[pool.Count - 1]) = (pool[pool.Count - 1], pool[0]);
                }
            }
            return pool[index++];
        }

        // Call after every category removal to keep indices pointing at the right unserved item.
        void RemoveAndAdjustIndex(List<Level> pool, Level level, ref int index) {
            // A level not in the pool is ignored. Removing an entry before the index shifts the
            // index back: with [A, B, C, D], index 3 and B removed, the pool becomes [A, C, D]
            // with index 2, and D is still next.
            int idx = pool.IndexOf(level);
            if (idx < 0) return;
            pool.RemoveAt(idx);
            if (idx < index) index--;
        }

        /// <summary>
        /// Rounds 1 to 5 draw easy levels, 6 to 11 medium, 12 to 17 hard, and later rounds extreme.
        /// </summary>
        Level GetRandomInfiniteModeLevel() {
            Level selected;
            if (currentInfiniteModeRound <= 5) {
                selected = NextFromPool(easyLevels, ref easyIndex);
            } else if (currentInfiniteModeRound <= 11) {
                selected = NextFromPool(mediumLevels, ref mediumIndex);
            } else if (currentInfiniteModeRound <= 17) {
                selected = NextFromPool(hardLevels, ref hardIndex);
            } else {
                selected = NextFromPool(extremeLevels, ref extremeIndex);
            }

            /* Exception - Same weight for p1 and p2 - remove immediately from ALL pools */
            if (selected.player1Weight == selected.player2Weight) {
                // Removal goes through RemoveAndAdjustIndex, so each pool's next-item index stays
                // on the same unserved entry.
                RemoveAndAdjustIndex(easyLevels, selected, ref easyIndex);
                RemoveAndAdjustIndex(mediumLevels, selected, ref mediumIndex);
                RemoveAndAdjustIndex(hardLevels, selected, ref hardIndex);
                RemoveAndAdjustIndex(extremeLevels, selected, ref extremeIndex);
            }
            previousInfiniteModeLevel = selected;
            return selected;
        }

        /// <summary>
        /// Walks the heart children in order, marking the first livesLeft hearts full and the rest
        /// empty; with 2 lives and three hearts that gives full, full, empty. Children without an
        /// Image are skipped and do not use up a life.
        /// </summary>
        void UpdateInfiniteModeLivesUI() {
            //set heart sprites to full or empty
            int livesLeft = infiniteModeCurrentLives;

            foreach (Transform heartContainer in infiniteModeHeartsContainer) {
                var heartImg = heartContainer.GetComponent<Image>();
                if (heartImg != null) {
                    heartImg.sprite = livesLeft > 0 ? heartFullSprite : heartEmptySprite;
                    livesLeft--;
                }
            }
        }
        /// <summary>
        /// Announces the level number and weights. The left weight in the text is P2's and the
        /// right is P1's, and the first level outside level select uses the long weights text. On
        /// level select the saved rank follows and navigation instructions are set; otherwise the
        /// gameplay instructions include the weights.
        /// </summary>
        void SayCurrentLevel(bool levelSelect = false) {
            bool isFirstLevel = !levelSelect && LevelIndex == 0;
            string weights = RDString.Get("narration.rhythmWeightlifter." + (isFirstLevel ? "weightsLong" : "weights"))
                .Replace("[leftWeight]", (CurrentLevel.player2Weight * 10).ToString())
                .Replace("[rightWeight]", (CurrentLevel.player1Weight * 10).ToString());
            List<string> parts = new List<string> {
                RDString.Get("rhythmWeightlifter.level").Replace("[levelNumber]", (LevelIndex+1).ToString()),
                weights,
            };
            Narration.Say(string.Join(Narration.ShortPause, parts), levelSelect ? NarrationCategory.Navigation : NarrationCategory.Notification, _levelIndex + 1, lastUnlockedLevelIndex + 1, ElementType.SelectableEntity);
            if (levelSelect) {
                SayCurrentRank(true);
            }
            if (levelSelect) {
                Narration.SetInstructions("", NarrationActionName.ToSelect, NarrationActionName.ToNavigateHorizontal, NarrationActionName.ToExit);
            } else {
                Narration.SetInstructions(weights + Narration.ShortPause + RDString.Get("narration.rhythmWeightlifter.gameInstruction"), NarrationActionName.ToExit);
            }
        }
        /// <summary>
        /// On level select, reads the saved stats of the highlighted level; elsewhere, the last
        /// result. A '-' rank is read with the NotFinished key.
        /// </summary>
        void SayCurrentRank(bool levelSelect = false) {
            int speed = (levelSelect) ? CurrentLevel.speed : Level.lastSpeed;
            int cons = (levelSelect) ? CurrentLevel.consistency : Level.lastConsistency;
            int score = (levelSelect) ? CurrentLevel.score : Level.lastScore;
            string rank = Level.GetRank(score).Replace("-", "NotFinished");
            string rankPart = RDString.Get("narration.rank." + rank);
            string[] parts = null;
            if (levelSelect) {
                parts = new string[]{
                    RDString.Get("narration.rank").Replace("[rank]", rankPart),
                    RDString.Get("rhythmWeightlifter.score").Replace("[score]", score.ToString()),
                };
            } else {
                parts = new string[]{
                    RDString.Get("narration.rhythmWeightlifter.speedPercent").Replace("[percent]", speed.ToString()),
                    RDString.Get("narration.rhythmWeightlifter.rhythmPercent").Replace("[percent]", cons.ToString()),
                    RDString.Get("narration.rank").Replace("[rank]", rankPart),
                };
            }
            string narrationText = string.Join(Narration.ShortPause, parts);
            if (levelSelect) {
                Narration.Say(narrationText, NarrationCategory.Navigation, _levelIndex + 1, lastUnlockedLevelIndex + 1, ElementType.SelectableEntity, null, "", true, NarrationActionName.ToSelect, NarrationActionName.ToNavigateHorizontal, NarrationActionName.ToExit);
            } else {
                Narration.Say(narrationText, NarrationCategory.Notification);
            }
        }
        /// <summary>
        /// Speaks the selected pause option as item index + 1 of 3, or of 4 on mobile. The
        /// metronome option is announced as a horizontal list.
        /// </summary>
        void SayCurrentPauseSelection() {
            string selectionText = pausedOptionIndex == 0 ? "rhythmWeightlifter.continue"
                                 : pausedOptionIndex == 1 ? (Metronome ? "rhythmWeightlifter.metronomeOn" : "rhythmWeightlifter.metronomeOff")
                                 : pausedOptionIndex == 2 ? "rhythmWeightlifter.quit"
                                 :                          "rhythmWeightlifter.language";
            int pausedOptionCount = (isMobile) ? 4 : 3; //one indexed
            Narration.Say(RDString.Get(selectionText), NarrationCategory.Navigation, pausedOptionIndex + 1, pausedOptionCount, pausedOptionIndex == 1 ? ElementType.HorizontalList : ElementType.SelectableEntity, null, "", false, NarrationActionName.ToSelect, NarrationActionName.ToNavigateHorizontal, NarrationActionName.ToGoBack);
        }

        /// <summary>
        /// Opens a fixed web page in the default browser through Application.OpenURL.
        /// </summary>
        public void TempoEngineURL() {
            Application.OpenURL("https://www.studio.example/engine");
        }

        /// <summary>
        /// On mobile, the lamp sprite follows the metronome state and pulses while the metronome is
        /// on.
        /// </summary>
        void ToggleMetronome(bool playSound = true) {
            Metronome = !Metronome;
            if (isMobile) {
                lightLeft.sprite = Metronome ? lightLeftOn : lightLeftOff;
                lightLeft.DOKill();
                if (Metronome) {
                    lightLeft.color = Color.white;
                    lightLeft.DOColor(new Color(0.9f, 0.9f, 0.9f), 0.25f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutBack);
                }
            }
            if (playSound) {
                RWPlaySound(Metronome ? "sndLightsEnter" : "sndLightsExit");
            }
        }

        /// <summary>
        /// Replaces any existing ending with a fresh clone of the prefab, placed at the prefab's
        /// position in the hierarchy, and points the Ending entry of screens at it, so every visit
        /// starts from the prefab's state.
        /// </summary>
        void SpawnEnding() {
            if (endingComp != null) {
                Destroy(endingComp.gameObject);
            }
            endingComp = GameObject.Instantiate(endingPrefab, endingPrefab.transform.parent, true).GetComponent<Ending>();
            endingComp.transform.SetSiblingIndex(endingPrefab.transform.GetSiblingIndex());
            screens[Screen.Ending] = endingComp.gameObject;
        }

        /// <summary>
        /// Unschedules all pending ticks, forgets their times and turns both lamps off.
        /// </summary>
        void ClearMetronomeSounds() {
            metronomeLSound.Unschedule();
            metronomeRSound.Unschedule();
            metronomeLTimes.Clear();
            metronomeRTimes.Clear();
            metronomeLightL.sprite = metronomeLightOff;
            metronomeLightR.sprite = metronomeLightOff;
        }

        /// <summary>
        /// Fixed rival scores, highest first; GetFinalRank relies on this order.
        /// </summary>
        public static readonly ScoreEntry[] highScores = new ScoreEntry[] {
            new ScoreEntry(){ initialsKey = "rhythmWeightlifter.initialsIan", score = 2350, character = Character.Ian },
            new ScoreEntry(){ initialsKey = "rhythmWeightlifter.initialsSmokinBarista", score = 2050, character = Character.SmokinBarista },
            new ScoreEntry(){ initialsKey = "rhythmWeightlifter.initialsMiner", score = 1850, character = Character.Miner },
            new ScoreEntry(){ initialsKey = "rhythmWeightlifter.initialsSamurai", score = 1100, character = Character.Samurai },
            new ScoreEntry(){ initialsKey = "rhythmWeightlifter.initialsPaige", score = 650, character = Character.Paige },
            new ScoreEntry(){ initialsKey = "rhythmWeightlifter.initialsPolitician", score = 20, character = Character.Politician },
        };

        /// <summary>
        /// Finds the first rival score that the total reaches and converts its index to a rank
        /// value of 15 minus the index, with the index capped at 4. A total of 2100 first passes
        /// entry 1 and gives 14, and 2400 gives 15. A total below every entry gives index 6, capped
        /// to 4, which is 11.
        /// </summary>
        public static Rank GetFinalRank(int score) {
            // find highscore that score is beating
            int i;
            for (i = 0; i < highScores.Length; i++) {
                if (score >= highScores[i].score) {
                    break;
                }
            }
            Rank rank = (Rank)(15 - Mathf.Min(i, 4));
            return rank;
        }

        /// <summary>
        /// Sums the saved scores of all campaign levels, leaving out the infinite slot.
        /// </summary>
        int CalculateFinalScore() {
            int result = 0;
            for (int i = 0; i < levels.Length - 1; i++) { //not including infinite mode
                result = result + Persistence.GetRhythmWeightlifterScore(i);
            }
            return result;
        }

        /// <summary>
        /// Fills the level select stats panel. The infinite slot shows its title and the saved best
        /// round in a taller, centered score line, with rank and medal hidden. Campaign levels show
        /// a score out of 200 and a medal chosen from the rank letter.
        /// </summary>
        void RefreshStatsDisplay() {
            levelNumberText.text = isInfiniteMode
                ? RDString.Get("rhythmWeightlifter.infiniteMode")
                : RDString.Get("rhythmWeightlifter.level").Replace("[levelNumber]", _levelIndex+1+"");
            consistencyText.text = RDString.Get("rhythmWeightlifter.rhythmPercent").Replace("[percent]", CurrentLevel.consistency.ToString());
            speedText.text = RDString.Get("rhythmWeightlifter.speedPercent").Replace("[percent]", CurrentLevel.speed.ToString());
            scoreText.text = isInfiniteMode
                ? RDString.Get("rhythmWeightlifter.bestInfiniteRound").Replace("[roundNumber]", Persistence.GetBestInfiniteRound().ToString())
                : RDString.Get("rhythmWeightlifter.score").Replace("[score]", CurrentLevel.score+"/200");
            var rt = scoreText.rectTransform;
            Vector2 pos = rt.anchoredPosition;
            pos.y = isInfiniteMode ? 0f : -19f;
            rt.anchoredPosition = pos;
            Vector2 size = rt.sizeDelta;
            size.y = isInfiniteMode ? 40f : 16f;
            rt.sizeDelta = size;
            rankText.gameObject.SetActive(!isInfiniteMode);
            rankLetterText.gameObject.SetActive(!isInfiniteMode);
            rankLetterText.text = Level.GetRank(CurrentLevel.score).ToString();
            medalImage.gameObject.SetActive(!isInfiniteMode);
            medalImage.sprite = rankLetterText.text switch {
                "S" => perfectMedalSprite,
                "A" => goldMedalSprite,
                "B" => silverMedalSprite,
                _ => bronzeMedalSprite,
            };
        }

        /// <summary>
        /// Fading in runs the pixelate effect from 8 to 0 and fades the overlay from opaque to
        /// clear, then disables the pixelate effect; fading out does the reverse. Responsive checks
        /// the stored tween, and callback runs when it completes.
        /// </summary>
        void DoSceneTransition(bool fadeIn, TweenCallback callback = null) {
            float animDuration = fadeIn ? 1 : 1f;
            pixelateOverlay.time = fadeIn ? 8 : 0;
            sceneTransitionTween = DOTween.To(()=> pixelateOverlay.time, x=> pixelateOverlay.time = x, fadeIn ? 0 : 8, animDuration).OnComplete(callback);
            if (fadeIn) {
                sceneTransitionTween.onComplete += delegate{
                    pixelateOverlay.enabled = false;
                };
            } else {
                pixelateOverlay.enabled = true;
            }
            fadeOverlay.color = fadeOverlay.color.WithAlpha(fadeIn ? 1f : 0f);
            fadeOverlay.DOFade(fadeIn ? 0 : 1, animDuration).SetEase(fadeIn ? Ease.InQuad : Ease.OutQuad);
            scrConductor.PlayImmediatelyIgnoringTimeScale("sndTransition" + (fadeIn ? "In" : "Out"), 1f, RDUtils.GetMixerGroup("LevelInterface"));
        }

        /// <summary>
        /// Plays every sound in this scene through the mixer group chosen in Start.
        /// </summary>
        AudioSource RWPlaySound(string sound, float volume = 1f, float pitch = 1f) {
            return scrConductor.PlayImmediately(sound, volume, mixerGroup, pitch);
        }

        /// <summary>
        /// Sets the unlocked frontier to levelIndex and zeroes saved stats from that index to the
        /// end, including the infinite slot, then reloads the levels and their visibility. On level
        /// select it refreshes with a flash and clears lastLevelPlayed, so the next start gets full
        /// narration; on other screens it switches to level select.
        /// </summary>
        void DebugSetProgressToLevel(int levelIndex) {
            int idx = levelIndex;
            lastUnlockedLevelIndex = idx;
            Persistence.SetRhythmWeightlifterLastLevelUnlocked(idx);
            for (int i = idx; i < levels.Length; i++) {
                Persistence.SetRhythmWeightlifterSpeed(i, 0);
                Persistence.SetRhythmWeightlifterConsistency(i, 0);
                Persistence.SetRhythmWeightlifterScore(i, 0);
            }
            Persistence.SaveCurrentSlot();
            foreach (Level l in levels) {
                l.Load();
            }
            int lvlNum = 0;
            foreach (Level l in levels) {
                l.container.SetActive(lvlNum <= lastUnlockedLevelIndex);
                lvlNum++;
            }
            if (screen == Screen.LevelSelect) {
                RefreshStatsDisplay();
                Flash(null, 0.5f);
                lastLevelPlayed = -1;
            }
            printe($"[DEBUG COMBO] Progress set to level {idx + 1}.");
            if (screen != Screen.LevelSelect) {
                SetScreen(Screen.LevelSelect);
            }
        }

        bool _dogMode;

        int _debugLeftPressCount = 0;
        bool _debugComboArmed = false;
        /// <summary>
        /// True for the frame in which the combo fires. Update's level select and gameplay checks
        /// read it, so that select release does not also start a level or toggle the metronome.
        /// This works only if UpdateDebugCombo runs before those checks in the same frame.
        /// </summary>
        bool _debugComboFiredThisFrame = false;


        /// <summary>
        /// Mobile-only combo: while select is held, the fifth left press arms it, and releasing
        /// select while armed runs ExecuteDebugCombo. Releasing select while unarmed resets the
        /// count; presses after the fifth keep it armed.
        /// </summary>
        void UpdateDebugCombo() {
            // Debug combo: Select + 5x Left Faces activates the combo
            if (!isMobile) return;
            _debugComboFiredThisFrame = false;

            bool heldSelect  = RDInput.selectIsPressed;
            bool nowLeftPress   = RDInput.leftPress;

            if (!heldSelect) {
                // Select released with combo armed
                if (_debugComboArmed) {
                    _debugComboArmed = false;
                    _debugLeftPressCount = 0;
                    _debugComboFiredThisFrame = true;
                    ExecuteDebugCombo();
                    return;
                } else {
                    _debugLeftPressCount = 0;
                }
                return;
            }

            // Select is held - count our left faces
            if (nowLeftPress) {
                _debugLeftPressCount++;
                if (_debugLeftPressCount == 5) {
                    _debugComboArmed = true;
                    printe("[DEBUG COMBO] Armed! Release select to activate.");
                }
            }
        }

        /// <summary>
        /// Acts according to the screen. On the intro it maxes every level and jumps to the
        /// infinite slot; on level select it moves progress to the highlighted level; in campaign
        /// gameplay it replays the level dialogue; on language selection it sets progress to index
        /// 11.
        /// </summary>
        void ExecuteDebugCombo() {
            printe($"[DEBUG COMBO] Activated on screen: {screen}");

            switch (screen) {
                case Screen.Intro:
                    // Unlock all levels with maximum scores
                    lastUnlockedLevelIndex = levels.Length;
                    Persistence.SetRhythmWeightlifterLastLevelUnlocked(levels.Length - 1);
                    for (int i = 0; i < levels.Length; i++) {
                        Persistence.SetRhythmWeightlifterSpeed(i, speedScoreMax);
                        Persistence.SetRhythmWeightlifterConsistency(i, consistencyScoreMax);
                        Persistence.SetRhythmWeightlifterScore(i, 200);
                    }
                    Persistence.SaveCurrentSlot();
                    foreach (Level l in levels) {
                        l.Load();
                    }
                    LevelIndex = levels.Length - 1;

                    Flash(null, 0.5f);
                    
                    printe("[DEBUG COMBO] All levels maxed out.");
                    break;

                case Screen.LevelSelect:
                    DebugSetProgressToLevel(LevelIndex); // jump to current selection
                    break;

                case Screen.Gameplay:
                    if (!ShowingScore && !isInfiniteMode) {
                        PlayLevelDialogue();
                        printe("[DEBUG COMBO] Replayed level dialogue.");
                    }
                    break;
                case Screen.LanguageSelection:
                    DebugSetProgressToLevel(11);
                    printe("[DEBUG COMBO] Skipping to level 11.");
                    break;
                case Screen.Ending:
                case Screen.DeleteData:
                    break;
            }
        }

        // Infinite mode debug combo while in gameplay:
        // hold select and press left to set the first count; releasing select at a count of 5 skips the round.
        // After holding for a second, phase 2 starts: further left presses set the second count,
        // and releasing select skips to a custom level built from both counts. Phase 2 times out after 5 seconds.

        int _infiniteDebugPhase = 0;
        int _infiniteDebugFirstCount = 0;
        int _infiniteDebugSecondCount = 0;
        float _infiniteDebugPhaseTimer = 0f;
        Level _debugForcedInfiniteLevel = null;
        bool _debugInfiniteWaitTimeSoundPlayed = false;

        /// <summary>
        /// Mobile-only combo for infinite gameplay; when those conditions do not hold, it is reset.
        /// While select is held, left presses raise the first count, up to 6. One second after the
        /// latest press, a second phase starts in which left presses raise the second count and 5 s
        /// without a press cancels. On release, five first-phase presses skip the round; a second
        /// count builds a custom level from both counts; five first presses with no second count
        /// skip normally.
        /// </summary>
        void UpdateInfiniteDebugCombo() {
            if (!isMobile || screen != Screen.Gameplay || !isInfiniteMode) {
                if (_infiniteDebugPhase != 0 || _infiniteDebugFirstCount != 0)
                    ResetInfiniteDebugCombo();
                return;
            }

            bool heldSelect  = RDInput.selectIsPressed;
            bool nowSelect = RDInput.selectRelease;
            bool nowLeft  = RDInput.leftPress;

            // --- Release logic ---
            if (nowSelect) {
                if (_infiniteDebugFirstCount > 0) {
                    // Phase 0 normal skip
                    if (_infiniteDebugPhase == 0 && _infiniteDebugFirstCount == 5) {
                        printe("[INFINITE DEBUG] Normal skip.");
                        ResetInfiniteDebugCombo();
                        SkipInfiniteRound();
                        return;
                    }

                    // Phase 2 custom skip
                    if (_infiniteDebugPhase == 1) {
                        if (_infiniteDebugSecondCount > 0) {
                            printe($"[INFINITE DEBUG] Custom skip: left={_infiniteDebugFirstCount} right={_infiniteDebugSecondCount}.");
                            // The second count becomes P1's weight and the first becomes P2's. For
                            // example, three presses, a one-second wait and two more presses, then
                            // a release, give P1 weight 2 and P2 weight 3.
                            Level customLevel = new Level(_infiniteDebugSecondCount, _infiniteDebugFirstCount, LevelCharacterName.ian, LevelCharacterName.ian, 220f);
                            ResetInfiniteDebugCombo();
                            SkipInfiniteRoundWithLevel(customLevel);
                            return;
                        }
                        // Right wasn't pressed in phase 2 - fall back to normal skip
                        if (_infiniteDebugFirstCount == 5) {
                            printe("[INFINITE DEBUG] Phase 2 with no second count, normal skip.");
                            ResetInfiniteDebugCombo();
                            SkipInfiniteRound();
                            return;
                        }
                    } else {
                        // Releasing during the first phase with a count other than five abandons
                        // the combo.
                        ResetInfiniteDebugCombo();
                    }
                }
                return;
            }

            if (!heldSelect) return;

            // --- Phase transitions ---
            if (_infiniteDebugPhase == 0) {
                if (nowLeft) {
                    _infiniteDebugFirstCount = Mathf.Clamp(_infiniteDebugFirstCount + 1, 0, 6);
                    _infiniteDebugPhaseTimer = 0f; // reset so phase 2 always gets a full 5s
                    printe($"[INFINITE DEBUG] First count: {_infiniteDebugFirstCount}");
                }
                if (_infiniteDebugFirstCount > 0) {
                    _infiniteDebugPhaseTimer += Time.deltaTime;
                   
                    // The cheer plays once per combo to mark the switch to the second phase.
                    if (_infiniteDebugPhaseTimer >= 1f) {
                        if (!_debugInfiniteWaitTimeSoundPlayed) {
                            RWPlaySound("sndCrowdCheer");
                            _debugInfiniteWaitTimeSoundPlayed = true;
                        }
                        printe($"[INFINITE DEBUG] Entering phase 2. Left weight = {_infiniteDebugFirstCount}.");
                        _infiniteDebugPhase = 1;
                        _infiniteDebugPhaseTimer = 0f;
                    }
                }
            } else if (_infiniteDebugPhase == 1) {
                if (nowLeft) {
                    _infiniteDebugSecondCount = Mathf.Clamp(_infiniteDebugSecondCount + 1, 0, 6);
                    _infiniteDebugPhaseTimer = 0f; // reset phase 2 timer on second count, since the combo has just been triggered fresh
                    printe($"[INFINITE DEBUG] Second count: {_infiniteDebugSecondCount}");
                }
                _infiniteDebugPhaseTimer += Time.deltaTime;
                if (_infiniteDebugPhaseTimer >= 5f) {
                    printe("[INFINITE DEBUG] Phase 2 timed out, cancelling.");
                    ResetInfiniteDebugCombo();
                }
            }
        }

        void ResetInfiniteDebugCombo() {
            _infiniteDebugPhase = 0;
            _infiniteDebugFirstCount = 0;
            _infiniteDebugSecondCount = 0;
            _infiniteDebugPhaseTimer = 0f;
            _debugInfiniteWaitTimeSoundPlayed = false;
        }

        /// <summary>
        /// Advances the round and re-enters gameplay from gameplay, which keeps the lives and draws
        /// the next generated level.
        /// </summary>
        void SkipInfiniteRound() {
            ShowingScore = false;
            canReceiveInput = false;
            currentInfiniteModeRound++;
            SetScreen(Screen.Gameplay);
            printe("[INFINITE DEBUG] Round skipped normally.");
        }

        /// <summary>
        /// OnEnterInfiniteModeGameplay picks up the forced level once and clears it after use.
        /// </summary>
        void SkipInfiniteRoundWithLevel(Level customLevel) {
            _debugForcedInfiniteLevel = customLevel;
            ShowingScore = false;
            canReceiveInput = false;
            currentInfiniteModeRound++;
            SetScreen(Screen.Gameplay);
            printe($"[INFINITE DEBUG] Skipping to custom level p1={customLevel.player1Weight} p2={customLevel.player2Weight}.");
        }

        /// <summary>
        /// Can be changed only on level select; assignments on other screens are ignored. It swaps
        /// the torso sprite for the dog sprite and back, and while it is on, menu sounds elsewhere
        /// use their dog variants.
        /// </summary>
        public bool DogMode {
            get { return _dogMode; }
            set {
                if (screen != Screen.LevelSelect) {
                    return;
                }
                _dogMode = value;
                torso.GetComponent<SpriteRenderer>().sprite = value ? dogSprite : torsoSprite;
                RWPlaySound(value ? "sndDogHowl" : "sndDogCry");
            }
        }
    }
}
