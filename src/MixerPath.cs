/// <summary>
/// String constants naming mixer groups, plus lookup arrays. Some values differ from their constant
/// names. Master maps to "MasterPrivate", LevelDialogue to "LevelDialogueBoxes", and broad groups
/// such as Music, Gameplay, Beatsounds, Hitsounds, Cuesounds, Feedback, HeartExplosions, Mistakes,
/// Interface, LevelEditor, Dialogue and Ambience end in Parent or SoundsParent. BeatsoundsRows
/// lists the sixteen row names in order, so index n gives row n. PlayerOneHitSounds and
/// PlayerTwoHitSounds each list four clap variants in the order ClassicIndex 0, OneshotIndex 1,
/// HoldStartIndex 2 and HoldEndIndex 3, so those indices work with either array.
/// </summary>
public class MixerPath
{
    public const string Master = "MasterPrivate";

    public const string LevelMaster = "LevelMaster";

    public const string Music = "MusicParent";

    public const string LevelMusic = "LevelMusic";

    public const string MenuMusic = "MenuMusic";

    public const string MenuNightMusic = "MenuNightMusic";

    public const string OtherMusic = "OtherMusic";

    public const string CLSPreviewMusic = "CLSPreviewMusic";

    public const string CustomMusicSound = "CustomMusicSound";

    public const string Gameplay = "GameplaySoundsParent";

    public const string Beatsounds = "BeatsoundsParent";

    public const string BeatsoundsRoom00 = "BeatsoundsRoom00";

    public const string BeatsoundsRoom01 = "BeatsoundsRoom01";

    public const string BeatsoundsRoom02 = "BeatsoundsRoom02";

    public const string BeatsoundsRoom03 = "BeatsoundsRoom03";

    public const string BeatsoundsRow00 = "BeatsoundsRow00";

    public const string BeatsoundsRow01 = "BeatsoundsRow01";

    public const string BeatsoundsRow02 = "BeatsoundsRow02";

    public const string BeatsoundsRow03 = "BeatsoundsRow03";

    public const string BeatsoundsRow04 = "BeatsoundsRow04";

    public const string BeatsoundsRow05 = "BeatsoundsRow05";

    public const string BeatsoundsRow06 = "BeatsoundsRow06";

    public const string BeatsoundsRow07 = "BeatsoundsRow07";

    public const string BeatsoundsRow08 = "BeatsoundsRow08";

    public const string BeatsoundsRow09 = "BeatsoundsRow09";

    public const string BeatsoundsRow10 = "BeatsoundsRow10";

    public const string BeatsoundsRow11 = "BeatsoundsRow11";

    public const string BeatsoundsRow12 = "BeatsoundsRow12";

    public const string BeatsoundsRow13 = "BeatsoundsRow13";

    public const string BeatsoundsRow14 = "BeatsoundsRow14";

    public const string BeatsoundsRow15 = "BeatsoundsRow15";

    public const string CustomBeatSound = "CustomBeatSound";

    public const string Hitsounds = "HitsoundsParent";

    public const string PlayerOneHitsounds = "PlayerOneHitsounds";

    public const string PlayerTwoHitsounds = "PlayerTwoHitsounds";

    public const string CPUHitsounds = "CPUHitsounds";

    public const string PlayerOneClapClassic = "PlayerOneClapClassic";

    public const string PlayerOneClapOneshot = "PlayerOneClapOneshot";

    public const string PlayerOneClapHoldStart = "PlayerOneClapHoldStart";

    public const string PlayerOneClapHoldEnd = "PlayerOneClapHoldEnd";

    public const string PlayerTwoClapClassic = "PlayerTwoClapClassic";

    public const string PlayerTwoClapOneshot = "PlayerTwoClapOneshot";

    public const string PlayerTwoClapHoldStart = "PlayerTwoClapHoldStart";

    public const string PlayerTwoClapHoldEnd = "PlayerTwoClapHoldEnd";

    public const string CustomHitSound = "CustomHitSound";

    public const string Cuesounds = "CuesoundsParent";

    public const string RDGSVoice = "RDGSVoice";

    public const string RDGSClicks = "RDGSClicks";

    public const string CountingVoice = "CountingVoice";

    public const string SpecialOneshotCues = "SpecialOneshotCues";

    public const string ElectricCues = "ElectricCues";

    public const string Distractions = "Distractions";

    public const string LowHealthBeeps = "LowHealthBeeps";

    public const string CustomCueSound = "CustomCueSound";

    public const string Feedback = "FeedbackSoundsParent";

    public const string HeartExplosions = "HeartExplosionsParent";

    public const string HeartExplosion00 = "HeartExplosion00";

    public const string HeartExplosion01 = "HeartExplosion01";

    public const string HeartExplosion02 = "HeartExplosion02";

    public const string Mistakes = "MistakesParent";

    public const string PlayerOneMistakes = "PlayerOneMistakes";

    public const string PlayerTwoMistakes = "PlayerTwoMistakes";

    public const string HandPopSounds = "HandPopSounds";

    public const string PlayerOneHandPops = "PlayerOneHandPops";

    public const string PlayerTwoHandPops = "PlayerTwoHandPops";

    public const string Applause = "Applause";

    public const string Interface = "InterfaceSoundsParent";

    public const string LevelInterface = "LevelInterface";

    public const string LevelCutscene = "LevelCutscene";

    public const string LevelDialogue = "LevelDialogueBoxes";

    public const string LevelResults = "LevelResults";

    public const string MainMenu = "MainMenu";

    public const string PauseMenu = "PauseMenu";

    public const string StoryLevelSelect = "StoryLevelSelect";

    public const string CustomLevelSelect = "CustomLevelSelect";

    public const string LevelEditor = "LevelEditorParent";

    public const string LevelEditorOtto = "LevelEditorOtto";

    public const string LevelEditorActive = "LevelEditorActive";

    public const string LevelEditorInspectorPanel = "LevelEditorInspectorPanel";

    public const string LevelEditorMuteWhilePlaying = "LevelEditorMuteWhilePlaying";

    public const string LevelEditorTabClicks = "LevelEditorTabClicks";

    public const string LevelEditorTimeline = "LevelEditorTimeline";

    public const string LevelEditorPassive = "LevelEditorPassive";

    public const string MetronomeClicks = "MetronomeClicks";

    public const string CustomOtherSound = "CustomOtherSound";

    public const string IanDesktop = "IanDesktop";

    public const string Dialogue = "DialogueParent";

    public const string Ambience = "AmbienceParent";

    public const string Fallback = "Fallback";

    public const int ClassicIndex = 0;

    public const int OneshotIndex = 1;

    public const int HoldStartIndex = 2;

    public const int HoldEndIndex = 3;

    public static readonly string[] BeatsoundsRows = new string[]
    {
        "BeatsoundsRow00",
        "BeatsoundsRow01",
        "BeatsoundsRow02",
        "BeatsoundsRow03",
        "BeatsoundsRow04",
        "BeatsoundsRow05",
        "BeatsoundsRow06",
        "BeatsoundsRow07",
        "BeatsoundsRow08",
        "BeatsoundsRow09",
        "BeatsoundsRow10",
        "BeatsoundsRow11",
        "BeatsoundsRow12",
        "BeatsoundsRow13",
        "BeatsoundsRow14",
        "BeatsoundsRow15"
    };

    public static readonly string[] PlayerOneHitSounds = new string[]
    {
        "PlayerOneClapClassic",
        "PlayerOneClapOneshot",
        "PlayerOneClapHoldStart",
        "PlayerOneClapHoldEnd"
    };

    public static readonly string[] PlayerTwoHitSounds = new string[]
    {
        "PlayerTwoClapClassic",
        "PlayerTwoClapOneshot",
        "PlayerTwoClapHoldStart",
        "PlayerTwoClapHoldEnd"
    };
}
