// The game's global enums. Values are kept by name on disk (levels, saves); where code casts or compares
// numerically the order is fixed as noted.

// Story order first (level select compares: <= IntermissionFlare, <= PaigesReckoning), then night shifts and bonus levels.
public enum Level
{
	/// <summary>
	/// None takes 0, so an unset Level reads as None; counting on, Intro is 1, Boss2 is 9 and
	/// IntermissionFlare is 19, so a test level &lt;= IntermissionFlare holds for None and the
	/// first nineteen levels. A member added anywhere before PaigesReckoning shifts these numbers
	/// and moves the cut-off of both story comparisons.
	/// </summary>
	None, Intro, OrientalTechno, Intimate, OrientalInsomniac, Lofi, SVT, Smokin, SongOfTheSea, Boss2,
	Garden, Classy, DistantDuet, Lesmis, Heldbeats, Invisible, Steinway, KnowYou, InsomniacHard, IntermissionFlare,
	/// <summary>
	/// LuckyBreak is 20 and PaigesReckoning 26; a test level &lt;= PaigesReckoning therefore takes
	/// everything from None through this line and nothing after it.
	/// </summary>
	LuckyBreak, Freezeshot, AthleteTherapy, AthleteFinale, HaileyDuet, EdegaRave, PaigesReckoning,
	/// <summary>
	/// Values 27 to 30: past PaigesReckoning, so they fall outside both story comparisons, although
	/// GC.levelMetadata lists them as chapter 7 (7-1 to 7-X2).
	/// </summary>
	Blurred, Bitterness, Montage, Montage2,
	/// <summary>
	/// Night shifts and extra levels, numbered after the story ones, so they never pass the story
	/// comparisons above; their ids in GC.levelMetadata end in N or start with X.
	/// </summary>
	CareLess, Murmurs, StevensonsTango, FreezeshotH, HelpingHands, ArtExercise, Unreachable,
	BeansHopper, RhythmWeightlifter, MeetAndTweet, SparkLine, Unbeatable, VividStasis, Beatblock,
	/// <summary>
	/// Custom, like every member after it, has no entry in GC.levelMetadata, so looking it up there
	/// with the indexer throws.
	/// </summary>
	BlackestLuxuryCar, TapeStopNight, The90sDecision, GongXi, Halloween, OpeningCreds, Custom,
	// Levels with a script of their own (Level_<name>) that the story select does not list: variants, tutorials, test levels.
	OrientalDubstep, ClassyC, ClassyH, IntimateH, FreezeshotBooth, Lounge, Rollerdisco, Lean, Injury, FlyAway, GAndTonic,
	/// <summary>
	/// Placed after Custom so adding or removing variants here leaves the numbers of every earlier
	/// member, and so the story comparisons, unchanged.
	/// </summary>
	FinalRemix, EdegaPerformance, Cutscene_Airport, Tutorial_1, Tutorial_2, Tutorial_3, AfterimageTest, djtest, Dummy, MyLevel, Playground,
	/// <summary>
	/// An alias with value 0, so the lowercase text none parses too; because two names share 0,
	/// ToString on a zero Level may give either name.
	/// </summary>
	none = None
}

/// <summary>
/// GC's metadata table uses Regular, Boss, Intermission, Intro and Cutscene; Regular is 0, the
/// value of an unset LevelType.
/// </summary>
public enum LevelType { Regular, Boss, Tutorial, Intro, Cutscene, Intermission, Interlude, Challenge }
/// <summary>
/// NotAvailable is 0, so a default LevelState is the first of the three.
/// </summary>
public enum LevelState { NotAvailable, NotPassed, Passed }
public enum LevelSource { InternalPath, ExternalPath, CutscenesPath }
public enum LevelPlayMode { BothModes, OnePlayerOnly, TwoPlayerOnly, Playing, Cabinet, PlayOnly, PlayAndPractice }
public enum LevelDifficulty { Easy, Medium, Tough, VeryTough }
public enum Difficulty { Tutorial, Normal, Hard }
public enum LevelEventExecutionTime { OnBar, OnPrebar }

/// <summary>
/// CharacterSheets gives every member a blank animation sheet and a marker named after it with 1
/// appended (Ian gives Ian1), and GC.characterExpressions gives every member an expression group,
/// so a member added here gets all three without further code; renaming one changes its marker key
/// and the name levels store.
/// </summary>
public enum Character
{
	/// <summary>
	/// None is 0; GC registers it as the character of a level listed without one.
	/// </summary>
	None, Player, Samurai, SamuraiBoss, SamuraiBossAlt, SamuraiBlue, SamuraiYellow, SamuraiGreen, SamuraiBaseball, SamuraiPirate,
	Ian, Paige, Edega, Otto, Boy, BoyTangzhuang, BoyRaya, Girl, GirlCNY, HoodieBoy, HoodieBoyBlue,
	Politician, Purritician, Farmer, Barista, SmokinBarista, Cranky, Athlete, AthleteAlt, Weightlifter, Bodybuilder,
	MrStevenson, MrsStevenson, MrStevensonTango, MrsStevensonTango, MrStevendog, MrsStevendog, Adog, DancingCouple,
	Beans, Miner, Rin, Tentacle, Janitor, RhythmJanitor, RhythmJanitorReal, RhythmSecurity, RhythmNurse,
	NicoleMints, NicoleCigs, NicoleCoffee, ColeGuitar, ColeSynth, Controller,
	LuckyBaseball, LuckyJersey, LuckyIce, LuckyBag, BookEdega, BookEye, BookDiary,
	Beat, Quaver, Clef, Treble, Marija, Buro, Wren, Canary, Saturday, Allison, Lune, Sophia, Mark,
	Cockatiel, Parrot, Owl, Oriole, Lucia, BlankCPU,
	/// <summary>
	/// New and Custom get sheets and markers like every other member; the player markers P11 and
	/// P21 come from the extra names CharacterSheets adds, not from this enum.
	/// </summary>
	New, Custom
}

// RDPlayer indexes per-player arrays (P1 = 0, P2 = 1, CPU = 2).
public enum RDPlayer { P1, P2, CPU, BOTH, NoChange, AutoDetect, PlayerOne = P1, PlayerTwo = P2, Player1 = P1 }
/// <summary>
/// p1 and p2 are aliases sharing 3 and 4 with PlayerOne and PlayerTwo, so parsing either spelling
/// gives the same value.
/// </summary>
public enum Hand { Left, Right, Both, PlayerOne, PlayerTwo, p1 = PlayerOne, p2 = PlayerTwo }
public enum HandAction { None, Show, Hide, Raise, Lower, Unset }
/// <summary>
/// Both is an alias of BothHands at 0, the default value.
/// </summary>
public enum HandUpdateType { BothHands, LeftHand, RightHand, LeftHandShort, RightHandShort, Both = BothHands }

/// <summary>
/// Kept by name in levels, so renaming a member changes the text saved data must hold; None is 0.
/// </summary>
public enum RDTheme
{
	None, Tutorial, OrientalTechno, OrientalTechnoClosed, Intimate, IntimateSimple, InsomniacDay, InsomniacNight,
	Matrix, NeonMuseum, PoliticiansRally, Sky, Skyline, SkylineBlue, NightSky, Space, Vaporwave,
	CubesFalling, CubesFallingNiceBlue, CrossesFalling, CrossesStraight, FloatingHeart, FloatingHeartWithCubes,
	FloatingHeartBroken, FloatingHeartBrokenWithCubes, Kaleidoscope, HallOfMirrors, ZenGarden, ProceduralTree,
	TrainDay, TrainNight, DesertDay, DesertNight, CoffeeShop, CoffeeShopNight, Garden, GardenNight, BackAlley,
	Rooftop, RooftopSummer, RooftopAutumn, Stadium, StadiumStormy, HospitalWard, HospitalWardNight,
	AthleteWard, AthleteWardNight, BoyWard, GirlWard, ColeWardNight, ColeWardSunrise, PaigeOffice, Basement,
	RollerDisco, RecordsRoom, Airport, AbandonedWard
}

/// <summary>
/// None is 0. Several names here (Matrix, HallOfMirrors, Tutorial) also exist in other enums; each
/// belongs to its own type, so text has to be parsed with the right one.
/// </summary>
public enum RDThemeFX
{
	None, Vignette, VignetteFlicker, CutsceneMode, WavyRows, LightStripVert, SilhouettesOnHBeat, ColourfulShockwaves,
	ShakeOnHeartBeat, ShakeOnHit, BassDropOnHit, NumbersAbovePulses, RowGlowWhite, RowOutline, RowShadow, RowAllWhite,
	RowSilhouetteGlow, RowPlain, FallingPetals, FallingPetalsInstant, FallingPetalsSnow, FallingLeaves, Rain, Snow,
	Blizzard, Embers, Matrix, Diamonds, Confetti, ConfettiBurst, Balloons, VHS, VHSRewind, Scanlines, Aberration,
	JPEG, Grain, Blur, RadialBlur, Fisheye, HallOfMirrors, TileN, Tile2, Tile3, Tile4, CustomScreenScroll,
	ScreenScroll, ScreenScrollX, ScreenScrollSansVHS, ScreenScrollXSansVHS, ScreenWaves, HeatDistortion, Pixelate,
	Mosaic, GlassShatter, GlitchObstruction, Noise, HueShift, Brightness, Contrast, Saturation, BlackAndWhite, Sepia,
	Bloom, OrangeBloom, BlueBloom, Funk, Drawing, Dots, EyesBig, EyesSmall, Tutorial, Blackout, MiawMiaw, DisableAll
}

// BeatClassic casts 33 and 45: the P1 and P2 hold-start pulse sounds; each hold block has 12 members.
public enum GameSoundType
{
	/// <summary>
	/// Implicit numbering: Hand1PopSound 0 to BigMistake 3, then the claps 4 to 9 (P1, P2 and CPU
	/// for classic, then for oneshot).
	/// </summary>
	Hand1PopSound, Hand2PopSound, SmallMistake, BigMistake,
	ClapSoundP1Classic, ClapSoundP2Classic, ClapSoundCPUClassic, ClapSoundP1Oneshot, ClapSoundP2Oneshot, ClapSoundCPUOneshot,
	/// <summary>
	/// HeartExplosion to Skipshot take 10 to 13, the holdshot sounds 14 to 18 and the freezeshot
	/// sounds 19 to 23.
	/// </summary>
	HeartExplosion, HeartExplosion2, HeartExplosion3, Skipshot,
	HoldshotSound, HoldshotSoundCue, HoldshotSoundClapStart, HoldshotSoundClapShortEnd, HoldshotSoundClapLongEnd,
	FreezeshotSound, FreezeshotSoundCueLow, FreezeshotSoundCueHigh, FreezeshotSoundRiser, FreezeshotSoundCymbal,
	/// <summary>
	/// The burnshot sounds take 24 to 28, so 29 to 32 carry no name; casting one of those numbers
	/// gives a value whose ToString is just the number.
	/// </summary>
	BurnshotSound, BurnshotSoundCueLow, BurnshotSoundCueHigh, BurnshotSoundRiser, BurnshotSoundCymbal,
	/// <summary>
	/// Pinned to 33 for BeatClassic's cast; the block then counts 33 to 44, seven pulse sounds
	/// followed by five clap sounds.
	/// </summary>
	PulseSoundHoldStart = 33, PulseSoundHold, PulseSoundHoldEnd, PulseSoundHoldShortEnd,
	PulseSoundHoldStartAlt, PulseSoundHoldEndAlt, PulseSoundHoldShortEndAlt,
	ClapSoundHold, ClapSoundHoldLongStart, ClapSoundHoldLongEnd, ClapSoundHoldShortStart, ClapSoundHoldShortEnd,
	/// <summary>
	/// Counting on from 44 would also reach 45, but with the pin a member added to the P1 block
	/// would share 45 with PulseSoundHoldStartP2, which C# allows without warning; this block runs
	/// 45 to 56 in the same order as the P1 block, 12 apart.
	/// </summary>
	PulseSoundHoldStartP2 = 45, PulseSoundHoldP2, PulseSoundHoldEndP2, PulseSoundHoldShortEndP2,
	PulseSoundHoldStartAltP2, PulseSoundHoldEndAltP2, PulseSoundHoldShortEndAltP2,
	ClapSoundHoldP2, ClapSoundHoldLongStartP2, ClapSoundHoldLongEndP2, ClapSoundHoldShortStartP2, ClapSoundHoldShortEndP2,
	// Other names the game uses for the player clap sounds.
	ClapP1 = ClapSoundP1Classic, ClapP2 = ClapSoundP2Classic, ClapCPU = ClapSoundCPUClassic,
	OneshotClapP1 = ClapSoundP1Oneshot, OneshotClapP2 = ClapSoundP2Oneshot, OneshotClapCPU = ClapSoundCPUOneshot,
	P1SingleClick = ClapSoundP1Classic, P2SingleClick = ClapSoundP2Classic, CPUSingleClick = ClapSoundCPUClassic,
	/// <summary>
	/// The HoldStart aliases point at the oneshot claps (7, 8 and 9), not at the hold blocks from
	/// 33.
	/// </summary>
	P1HoldStart = ClapSoundP1Oneshot, P2HoldStart = ClapSoundP2Oneshot, CPUHoldStart = ClapSoundCPUOneshot
}

/// <summary>
/// None 0 and NotFound 1 come before the sounds themselves.
/// </summary>
public enum SoundEffect
{
	None, NotFound, Shaker, ShakerHi, Stick, StickOld, Sidestick, Punch, Ride2, Kick, KickChroma, KickClean, KickTight,
	KickHouse, KickRupture, KickEcho, Hammer, Jumpsnare, Chuck, ClosedHat, HatTight, HatHouse, Sizzle, ClavesLow,
	ClavesHigh, TomLowE, TomMidG, TomMidB, TomHighD, WoodblockHigh, WoodblockLow, TriangleMute, Cowbell, TimbaleHigh,
	TimbaleLow, ClapHit, ClapHitP2, ClapHitCPU, ReverbClap, ReverbClapP2, ClapHitEcho, ClapHitEchoP2,
	ClapHitMassivePreEcho, ClapHitMassivePreEchoP2, SnareAcoustic2, SnareAcoustic4, SnareHouse, SnareHouseP2,
	SnareVapor, SnareVaporP2, MistakeSmall3, MistakeBig, InsomniacVirusCue, Switch, Vibraslap, Squareshot,
	Triangleshot1, Triangleshot2, Triangleshot3, Triangleshot4, FreezeshotTick, FreezeshotCymbal, BurnshotCymbal,
	HoldshotCue, HoldshotClapShortEnd, HoldshotClapLongEnd, OttoActivate, OttoDeactivate, MetronomeClickLow,
	MetronomeClickMid, MetronomeClickHigh, SyncoModifierOn, SyncoModifierOff, SyncoFirstPulse, SyncoPull,
	SyncoRelease, SyncopationBeepLow, SyncopationBeepMid, SyncopationBeepHigh, RefereeLow, RefereeShort, RefereeHigh
}

public enum PauseContentName
{
	/// <summary>
	/// None is 0, the value of a content entry that was never set.
	/// </summary>
	None, Continue, Restart, RestartFromCheckpoint, Skip, Quit, Settings, Back, StartGame, CategorySelector,
	Dog_Continue, Dog_Restart, Dog_Skip, Dog_Quit, Dog_Settings,
	GeneralSettings, AudioSettings, AdvancedAudioSettings, AccessibilitySettings, NarrationSettings, AdvancedSettings,
	SoundGlossary, RestoreDefaultSettings, CalibrationScreen, ResetCalibrationDialogue, ReenterFirstTimeSetup,
	Resolution, Fullscreen, VSync, Language, Voices, ForceDesktopFeatureSet, FastMenu, InstantDialogue,
	DiscordPresence, ShowStartupWarnings, FrameOffsets, ErrorMargins,
	Volume, MusicVolume, GameplayVolume, InterfaceVolume, DialogueVolume, AmbienceVolume, BeatsoundsVolume,
	HitsoundsVolume, CountingVoiceVolume, CuesoundsVolume, FeedbackVolume, EnableMoreVolumeSettings, MuteInBackground,
	PanningStrength, PanningStrength2P, PanningInvert, BeatsoundPitchVariance, BeatsoundPitchMode,
	HeartExplosionsGlossary, RowInfoCuesGlossary, BeatsoundsGlossary, HitsoundsGlossary, HeartCracksGlossary,
	ClassicCuesGlossary, OneshotCuesGlossary,
	VisualOffset, InputOffsetP1, InputOffsetP2, DefibrillatorP1, DefibrillatorP2, EnableExtraDifficultyOptions,
	TapsOnly, DrumMode, ReducedFlash, FlashIntensity, BackgroundDimming, WindowMovement, StreamerMode,
	ReducePixelFontUsage, InstantReducePixelFontUsage, AudibleSkipBeats, AccessibilityScope,
	Narration, NarrationDelayed, SpeechRate, SpeechVolume, NarrateSubtitles, NarrateDescriptions,
	LevelSelectReportPosition, OtherMenusReportPosition, ForceNarrateCustomLevels, ForceSAPINarration,
	EditorUIVolume, EditorEnableUndo, EditorEnableComments, EditorAlwaysShowTooltips, EditorWindowTab
}

// A mode's lastModeName starts at 0 (none): going Back from it hides the menu.
public enum PauseModeName
{
	/// <summary>
	/// none aliases None at 0, so both spellings parse to the same mode.
	/// </summary>
	None, Game, DogMode, LevelSelect, MainMenuSettings, GameSettings, DefaultCategory, GameGeneralSettings,
	LevelSelectGeneralSettings, AudioSettings, AdvancedAudioSettings, AccessibilitySettings, NarrationSettings,
	AdvancedSettings, SoundGlossary, FirstTimeSetup, none = None
}

public enum PauseContentValueType
{
	None, Bool, Int, String, ModeChanger, Defibrillator, Resolution, LanguageLocalization, WindowMovement,
	AccessibilityScope, NarrationReportPosition, DiscordPresence
}

public enum NarrationCategory { Unknown, Navigation, Notification, Description, Instruction, Subtitles, Dialogue }
public enum NarrationActionName
{
	ToSelect, ToConfirm, ToGoBack, ToExit, ToClose, ToContinue, ToStart, ToPause, ToNavigateVertical,
	ToNavigateHorizontal, ToChangeHorizontal, ToChangeValue, ToChangeShift, ToChangeDestination, ToChangePlayerMode,
	ToSwitchPlayers, ToRepeatLastMessage, ToToggleNarration, ForContextInstructions, ToConfirmMultiline,
	ToCancelEscape, ToCancelSpace, ToCancelCopy, ToCancelErase, ToEraseSlot, ToCopyOrEraseSaveFile, ToImport,
	ToUnwrap, ToViewSearchResults, ToSearchCustomLevels, ToMakeBlinksEarlier, ToMakeBlinksLater
}
public enum NarrateInfoType { Connect, Disconnect, Update, Online, Offline }
/// <summary>
/// Never is 0; the narration settings default both report positions to Once.
/// </summary>
public enum ReportPosition { Never, Once, Always }
public enum ElementType
{
	None, Button, Link, Tab, Slider, Inputfield, Selection, SelectableEntity, HorizontalList, VerticalList,
	HorizontalMenu, VerticalMenu
}
public enum AccessibilityScope { StoryLevelsOnly, AllLevels }
public enum DiscordPresence { Full, NoEditor, NoCustom, Never, Disabled }

// Ordered from most lenient to strictest (the rank screen compares against Normal).
public enum DefibMode { Disabled, Unmissable, UltraEasy, VeryEasy, Easy, Normal, Hard }
/// <summary>
/// The play default is the first entry of PauseMenuContentData.WindowMovements and the editor
/// default is Full; RDStartup copies the saved play value into RDC.windowMovement before the first
/// scene.
/// </summary>
public enum WindowMovement { Full, OneScreen, Simulate, Off, Normal, AllScreensAtOnce, None }

/// <summary>
/// None is last (3) here, so a default RowType is Classic, not None.
/// </summary>
public enum RowType { Classic, Oneshot, Hold, None }
public enum RowVisibilityMode { Visible, Hidden, OnlyRow, OnlyCharacter, AlwaysVisible }
public enum ShowAnimationType { FullAnimation, InstantWithEffects, InstantNoEffects, Instant }
public enum RowEffect { None, Electric }
public enum RDHeartType { Default, None, Cracked, SplitLeft, SplitRight, Infected, Halloween, Unbeatable }
public enum HeartExplodeType { Instant, GatherAndCeil, GatherNoCeil, Disabled }
public enum ShadowRowStyle { None, PairsOfRows, HostToShadowIf2P, ShadowToHost }
public enum MoveRowTarget { WholeRow, Character, Heart }
public enum MultiplayerAppearance { HorizontalStrips, Rooms, Nothing }

/// <summary>
/// NOTSTARTED is 0, so SpeedrunValues.currentGameState reads NOTSTARTED until something sets it.
/// </summary>
public enum GameState
{
	NOTSTARTED, SpacePressedPreStart, Playing, Handmode, HandmodePreCutscene, Cutscene, CutsceneSkippable, RankShown
}
public enum HitType { None, Normal, Hit, Perfect, JustMiss, BigMiss, MissCompletely, AnyMiss, AnyMissWithinCounted, EarlyOnly, LateOnly }
public enum OffsetType { Null, Perfect, SlightlyEarly, SlightlyLate, VeryEarly, VeryLate, Missed, AnyEarlyOrLate }
// The legacy editor swing converts 0 / 3 / 4 to Normal / SwingCustom / SwingCustomNew.
public enum SwingBeatType
{
	/// <summary>
	/// The legacy conversion relies on Normal, SwingCustom and SwingCustomNew being 0, 3 and 4, so
	/// the first five members must keep their order.
	/// </summary>
	Normal, SwingSimpleThird, SwingSimpleQuarter, SwingCustom, SwingCustomNew, SwingCustomReverse, SwingSimpleCustom,
	SwingDefineSpacing
}
public enum OneshotPulseType { Regular, Triangle, Square, Heart, Wave, Circle }
/// <summary>
/// PlayStyle.BeatLoopOnly is this enum's member of that name (3).
/// </summary>
public enum PlayStyleChange { Normal, Loop, Prolong, BeatLoopOnly, None, OnNextBar, Immediately }
public enum BananaBend { Straight, InitialPull, Pull, PullLittle, SpringPrep, Release, ReleaseNoSpring }
public enum BeatboxStatus { Flat, Rolling }
public enum SyncoStyle { Chirp, Beep, Clap }
public enum BeatSoundMode { HighPitchOnFirstBeat, CustomPitchForEachBeat }
public enum WaveType { Single, Spike, SpikeHuge, Ball, Spring }
public enum SubdivisionRowMode { Normal, Mini }

/// <summary>
/// None is 0, the value before any error has been recorded.
/// </summary>
public enum LevelErrorName
{
	None, LevelDataNull, LevelSettingsNull, LevelEventsNull, LevelRowsNull, MainRDLevelFilecorruption,
	FinishLevelEventNumberNotEnough, Separate2PLevelNotFound, SyringeIconNull, SyringeIconFileNotFound,
	SyringeIconFileSize, SyringeIconWrongExtension, SyringeIconDimensions, PreviewImageFileNotFound,
	PreviewImageFileSize, PreviewSongFileNotFound, PreviewSongWrongExtension, PreviewSongDurationOutRange,
	SongLabelHueOutRange, ArtistLength, SongLength, AuthorLength, DescriptionLength, TagsLength
}
public enum LevelErrorType { FileNotFound, FileCorruption, EventNumberNotEnough, FileSize, Length, NumberOutRange, WrongExtension, Dimensions }

public enum RDAudioLoadType
{
	NoError, Okay, SuccessInternalClipLoaded, SuccessExternalClipLoaded, SuccessStreamingClipLoaded, ErrorFileNotFound,
	ErrorFormatNotSupported, ErrorLoadingOggVorbis, ErrorLoadingWAV, ErrorLoadingAIFF, ErrorLoadingMP3
}
public enum RDSortingLayer { Default, Background, Foreground, Back, Front }
public enum RotatingVoxelMode { Empty, Heart, BrokenHeart, FloatingHearts, HeartbrokenRaver, ZenGarden, Baseball }
public enum RDInputAction { Main, Cancel, Up, Down, Left, Right, Quit, Restart, Skip }
public enum RDButtonState { IsDown, WentDown, WentUp }
public enum RDInkType { Active, Passive }
public enum LetterMovementType { None, Shake, Wave, Swirl }
public enum AnimationType { Default, Loop, Once, LoopOnBeat }
public enum CameraSizeCalculation { Default, DefaultOrLess }
public enum BlendOp { Add, Subtract, ReverseSubtract, Min, Max }
public enum RoomTransitionType { None, Show, Hide, KeepVisible, KeepHidden, MoveRight }

public enum WindowDancePreset { Move, Sway, Wrap, Ellipse, ShakePer }
public enum PivotAnchorType { None, LeftEdge, RightEdge, TopEdge, BottomEdge }
public enum ReferenceType { Window, Center, Edge }
public enum SamePresetBehavior { Reset, Keep }
public enum EasingType { Repeat, Mirror }

// Rhythm Weightlifter
public enum LevelCharacterName { ian }
/// <summary>
/// None is 0, the default.
/// </summary>
public enum Failure { None, Consistency, Speed }

public enum FollowBeatType { None, Normal, HeadbobStyle }
