/// <summary>
/// String constants, each equal to its own name, for mixer volume and effect parameters. They cover
/// master and level master, music (menu and night menu), gameplay, and beat sounds by room 00 to 03
/// and by row 00 to 15. They also cover hit sounds for each player and the CPU, counting voice,
/// cues, feedback, each player's mistakes, hand pops, interface, level editor, mute while playing,
/// metronome clicks, dialogue with its echo and reverb wet levels, and ambience. The sixteen row
/// entries have no Volume suffix and match the row names in MixerPath.
/// </summary>
public class MixerParameters
{
    public const string MasterVolume = "MasterVolume";

    public const string LevelMasterVolume = "LevelMasterVolume";

    public const string MusicVolume = "MusicVolume";

    public const string MenuMusicVolume = "MenuMusicVolume";

    public const string MenuNightMusicVolume = "MenuNightMusicVolume";

    public const string GameplayVolume = "GameplayVolume";

    public const string BeatsoundsVolume = "BeatsoundsVolume";

    public const string BeatsoundsRoom00Volume = "BeatsoundsRoom00Volume";

    public const string BeatsoundsRoom01Volume = "BeatsoundsRoom01Volume";

    public const string BeatsoundsRoom02Volume = "BeatsoundsRoom02Volume";

    public const string BeatsoundsRoom03Volume = "BeatsoundsRoom03Volume";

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

    public const string HitsoundsVolume = "HitsoundsVolume";

    public const string PlayerOneHitsoundsVolume = "PlayerOneHitsoundsVolume";

    public const string PlayerTwoHitsoundsVolume = "PlayerTwoHitsoundsVolume";

    public const string CPUHitsoundsVolume = "CPUHitsoundsVolume";

    public const string CountingVoiceVolume = "CountingVoiceVolume";

    public const string CuesoundsVolume = "CuesoundsVolume";

    public const string FeedbackVolume = "FeedbackVolume";

    public const string PlayerOneMistakesVolume = "PlayerOneMistakesVolume";

    public const string PlayerTwoMistakesVolume = "PlayerTwoMistakesVolume";

    public const string HandPopSoundsVolume = "HandPopSoundsVolume";

    public const string InterfaceVolume = "InterfaceVolume";

    public const string LevelEditorVolume = "LevelEditorVolume";

    public const string LevelEditorMuteWhilePlayingVolume = "LevelEditorMuteWhilePlayingVolume";

    public const string MetronomeClicksVolume = "MetronomeClicksVolume";

    public const string DialogueVolume = "DialogueVolume";

    public const string DialogueEchoWet = "DialogueEchoWet";

    public const string DialogueReverbWet = "DialogueReverbWet";

    public const string AmbienceVolume = "AmbienceVolume";
}
