/*
 * Shared behaviour for the game's scenes. On Start it clears leftover tweens, resets the global
 * time scales and audio pause, and builds three key-sequence detectors that Update polls every
 * frame to toggle debug mode, reload the scene or jump to a level. The static GoTo methods store
 * what to load in static fields on scnGame, then call GoToScene, which records the outgoing scene
 * name, destroys audio sources and loads the target by name. ShowDebugMessage stores a message
 * that OnGUI draws until its duration runs out in unscaled time. The platform flags come from
 * persisted flags, the runtime platform and the last active Rewired controller.
 */
using System;
using DG.Tweening;
using RDTools;
using RDUI;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base MonoBehaviour for Rhythm Doctor Scenes
/// </summary>
public class scnBase : RDBase
{
    public Camera wrldCamera;

    /// <summary>
    /// Muting also needs the game to be unfocused and scrGameManager.muteInBackground to be set;
    /// FocusVolumeUpdate checks all three.
    /// </summary>
    public bool muteWhenGameUnfocused;

    /// <summary>
    /// Seconds of unscaled time that the current message stays up. Each ShowDebugMessage call
    /// overwrites it.
    /// </summary>
    private float debugMessageDuration = 4f;

    protected static scnBase _instance;

    /// <summary>
    /// GoToScene sets this just before loading, so after a load it holds the scene that was left.
    /// It stays null until the first GoToScene call.
    /// </summary>
    public static string lastSceneName = null;

    /// <summary>
    /// GoToLevelSelect fills this on its first call and reuses that value from then on.
    /// </summary>
    public static string currentLevelSelect = null;

    /// <summary>
    /// Each array is a key sequence, checked in the order listed. Start wraps it in an
    /// RDCheatCode.CheatCode, and Update polls that detector every frame.
    /// </summary>
    private static readonly KeyCode[] DebugModeCheatCode = new KeyCode[]
    {
        KeyCode.D,
        KeyCode.E,
        KeyCode.S,
        KeyCode.P,
        KeyCode.A,
        KeyCode.C,
        KeyCode.I,
        KeyCode.T,
        KeyCode.Alpha0
    };

    /// <summary>
    /// Keys may repeat within a sequence; here A appears twice.
    /// </summary>
    private static readonly KeyCode[] SamuraiModeCheatCode = new KeyCode[]
    {
        KeyCode.LeftShift,
        KeyCode.S,
        KeyCode.A,
        KeyCode.M,
        KeyCode.U,
        KeyCode.R,
        KeyCode.A,
        KeyCode.I,
        KeyCode.Period
    };

    private static readonly KeyCode[] SongOfTheSeaCheatCode = new KeyCode[]
    {
        KeyCode.J,
        KeyCode.J,
        KeyCode.D,
        KeyCode.F
    };

    private RDCheatCode.CheatCode debugModeCheat;

    private RDCheatCode.CheatCode samuraiModeCheat;

    private RDCheatCode.CheatCode songOfTheSeaCheat;

    /// <summary>
    /// Holds the unscaled timestamp at which the message was set, not an elapsed time. OnGUI
    /// subtracts it from the current time.
    /// </summary>
    private float timeSinceLastDebugMessage;

    private string currentDebugMessage;

    /// <summary>
    /// Index of the last typing sound played. It starts at 0, so a first roll of 0 is bumped to 1.
    /// </summary>
    private int previousTypingSound;

    /// <summary>
    /// Frame count of the last typing sound. It lets PlayTypingSound play at most once per frame.
    /// </summary>
    private int lastTypingFrame;
    
    public static scnBase instance => _instance;

    /// <summary>
    /// Wraps the global AudioListener.pause, so it affects all audio, not only this scene's.
    /// </summary>
    public bool audioPaused
    {
        get
        {
            return AudioListener.pause;
        }
        set
        {
            AudioListener.pause = value;
        }
    }

    protected void Awake()
    {
        // scnGame instances skip the window-dance check.
        if (!(this is scnGame))
            scrVfxControl.CheckForWindowDanceChanges();
    }

    protected void Start()
    {
        // Clears the dialogue flags only when both the game manager and ink exist.
        if (scrGameManager.instance != null && ink != null) {
            ink.activeDialoguePresent = false;
            ink.isPlaying = false;
        }

        // KillAll(false, ids) kills tweens without completing them, sparing those whose ids are in
        // the list. With an editor present, tweens tagged "noKillOnReload" survive; otherwise only
        // those tagged "noKillOnReloadGeneral" do.
        if (editor != null) {
            var tag = "noKillOnReload";
            DOTween.KillAll(false, new [] {tag});
        } else {
            DOTween.KillAll(false, new [] {"noKillOnReloadGeneral"});
        }

        FocusVolumeUpdate();
        // These settings are global and outlive scene loads, so a scene left paused or slowed
        // would otherwise hand that state to the next one.
        AudioListener.pause = false;
        RDTime.speed = 1f;
        Time.timeScale = 1f;
        DOTween.timeScale = 1f;

        debugModeCheat = new RDCheatCode.CheatCode(DebugModeCheatCode);
        samuraiModeCheat = new RDCheatCode.CheatCode(SamuraiModeCheatCode);
        songOfTheSeaCheat = new RDCheatCode.CheatCode(SongOfTheSeaCheatCode);

        // Hides the cursor only in scnGame outside editor mode.
        Cursor.visible = !(this is scnGame) || editorMode;
    }

    protected void Update()
    {
        RDInput.Update();
        // Either the typed sequence or Ctrl+Home triggers the toggle, but it has an effect only
        // when isDev is set. The message shows the new value.
        if (debugModeCheat.CheckCheatCode() || (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Home))) {
            if (isDev) {
                debugSettings.Debug = !debugSettings.Debug;
                ShowDebugMessage("Debug mode is now " + debugSettings.Debug, 4f);
            }
        }

        // Not allowed in the editor, in scnGame or in scnCLS. Reloading the current scene rebuilds
        // it under the new RDString.samuraiMode value.
        if (samuraiModeCheat.CheckCheatCode() && editor == null && !(this is scnGame) && !(this is scnCLS)) {
            RDString.samuraiMode = !RDString.samuraiMode;
            GoToScene(currentSceneName);
        }

        if (songOfTheSeaCheat.CheckCheatCode() && this is scnMenu) {
            GoToLevelWithEnum(Level.SongOfTheSea);
        }

        // Booth builds only: Ctrl+Shift+X switches between the expo menu and the main menu. It
        // checks the static instance rather than this, and other scenes ignore it.
        if (isBooth && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) &&
            Input.GetKeyDown(KeyCode.X))
            if (instance is scnExpoMenu)
                GoToScene("scnMenu");
            else if (instance is scnMenu)
                GoToExpoLevelSelect();

        CheckShowPersistentDataPath();
    }

    public static void CheckShowPersistentDataPath()
    {
        // Ctrl+Shift+L opens the persistence data folder. The method is static, so code outside
        // scnBase can poll it too.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.L)) {
            RDUtils.RevealInExplorer(Persistence.DataPath);
        }
    }
    
    /// <summary>
    /// Called before the start of each bar
    /// </summary>
    public virtual void OnPreBar()
    {
    }

    public virtual void OnBeat()
    {
    }

    public virtual void OnNewBar()
    {
        // Forwards the bar to every entity in gm.entityPool. Overrides that skip the base call
        // stop this forwarding.
        foreach (var entity in gm.entityPool)
            entity.OnNewBar();
    }

    /// <summary>
    /// Translates text. Does nothing by default.
    /// </summary>
    public virtual void Localize()
    {
    }

    private void OnApplicationQuit()
    {
        // Writes all persisted data when the application quits.
        Persistence.SaveAll();
    }

    public void ShowDebugMessage(string message, float duration = 4f)
    {
        // Replaces any message on screen and restarts its timer, so only one message shows at a
        // time.
        currentDebugMessage = message;
        timeSinceLastDebugMessage = Time.unscaledTime;
        debugMessageDuration = duration;
    }

    protected void OnGUI()
    {
        // Example: a message set at 10s with duration 4 shows while unscaledTime < 14. Unscaled
        // time keeps the countdown running when Time.timeScale is 0.
        if (Time.unscaledTime - timeSinceLastDebugMessage < debugMessageDuration)
            ShowGUIText(currentDebugMessage);
    }

    protected void OnApplicationFocus(bool hasFocus)
    {
        GC.gameHasFocus = hasFocus;
        FocusVolumeUpdate();
    }

    private void FocusVolumeUpdate()
    {
        // Full mute only when all three conditions hold. Regaining focus passes false and unmutes.
        scrGameManager.ToggleFullMute(muteWhenGameUnfocused && !GC.gameHasFocus && scrGameManager.muteInBackground);
    }

    public static void GoToSignupScreen()
    {
        GoToScene("scnSignup");
    }

    public static void GoToWarning()
    {
        GoToScene("scnWarning");
    }

    public static void GoToCalibration()
    {
        GoToScene("scnCalibration");
    }

    public static void GoToAlphaLevelSelect()
    {
        GoToScene("scnAlphaLevelSelect");
    }

    public static void GoToExpoLevelSelect()
    {
        GoToScene("scnExpoMenu");
    }

    public static void GoToCustomLevelSelect()
    {
        GoToScene("scnCLS");
    }

    public static void GoToSleevePaint()
    {
        GoToScene("scnSleevePaint");
    }

    public static void GoToIanDesktop()
    {
        GoToScene("scnIanDesktop");
    }

    public static void GoToRhythmWeightlifter()
    {
        GoToScene("scnRhythmWeightlifter");
    }

    public static void GoToMainMenu()
    {
        // Booth builds go to the expo menu instead of scnMenu.
        if (isBooth) {
            GoToExpoLevelSelect();
            return;
        }

        GoToScene("scnMenu");
    }

    public static void GoToLevelEditor()
    {
        // The editor always opens in single-player mode.
        GC.twoPlayerMode = false;
        GoToScene("scnEditor");
    }

    public static void GoToLevelSelect()
    {
        scrVfxControl.FlushCustomLevelData();

        // The first call picks the expo menu on booth builds and scnLevelSelect elsewhere; later
        // calls reuse that choice.
        if (currentLevelSelect == null) {
            currentLevelSelect = isBooth ? "scnExpoMenu" : "scnLevelSelect";
        }
        
        GoToScene(currentLevelSelect);
    }

    public static void GoToLevel(string path, bool loadGameScene = true, bool attemptToLoadTutorial = false)
    {
        // Any path containing ".rdlevel" or ".rdzip" is treated as a file path; anything else is
        // an internal identifier, which also becomes the speedrun's current level. Example:
        // "x/a.rdzip" loads as external, "Boss2" as internal. attemptToLoadTutorial is stored only
        // on the internal branch.
        if (path.Contains(".rdlevel") || path.Contains(".rdzip")) {
            scnGame.levelToLoadSource = LevelSource.ExternalPath;
            scnGame.currentLevelPath = path;
        } else {
            scnGame.levelToLoadSource = LevelSource.InternalPath;
            SpeedrunValues.currentLevel = scnGame.internalIdentifier = path;
            scnGame.attemptToLoadTutorial = attemptToLoadTutorial;
        }

        // Loading any other level resets these per-level static flags. Only reloading the same
        // level keeps its checkpoint or glitch state.
        if (path != Level.Boss2.ToString()) {
            Level_Boss2.passedCheckpoint = false;
        }
        
        if (path != Level.InsomniacHard.ToString()) {
            Level_InsomniacHard.hasGlitched = false;
        }

        // With false, only the load fields are set, and the caller must load the scene later.
        if (loadGameScene) {
            GoToScene("scnGame");
        }
    }

    public static void GoToCutscene(string cutsceneName)
    {
        RDBaseDllDummy.printes("playing cutscene " + cutsceneName);
        scnGame.levelToLoadSource = LevelSource.CutscenesPath;
        scnGame.internalIdentifier = cutsceneName;
        // Cutscenes always play at normal speed.
        scnGame.levelSpeed = 1f;
        GoToScene("scnGame");
    }

    public static string PathForCutscene(string cutsceneName)
    {
        // Builds "InternalLevels/Cutscenes/<cutsceneName>".
        return $"{"InternalLevels"}/{"Cutscenes"}/{cutsceneName}";
    }

    public static void GoToLevelWithEnum(Level level)
    {
        // The enum name serves as the internal identifier.
        GoToLevel(level.ToString());
    }

    public static void GoToLevelWithSteamCustomID(string id)
    {
        RDBaseDllDummy.printes("GoToLevelWithSteamCustomID: " + id);
    }

    public static void GoToLevelWithExternalPath(string path)
    {
        RDBaseDllDummy.printes("GoToLevelWithPath: " + path);
        // Always treated as external, whatever the extension, unlike GoToLevel.
        scnGame.levelToLoadSource = LevelSource.ExternalPath;
        scnGame.currentLevelPath = path;
        GoToScene("scnGame");
    }

    public static void GoToScene(string name)
    {
        // Every scene change turns auto-play off unless debug mode is on.
        if (!debugSettings.Debug) {
            debugSettings.Auto = false;
        }

        // Read before LoadScene, while the active scene is still the one being left.
        lastSceneName = SceneManager.GetActiveScene().name;
        Singleton<AudioManager>.Instance.DestroyAllAudioSources();
        SceneManager.LoadScene(name);
    }

    public void PlayHammerSound(string group = "InterfaceSoundsParent", float pitch = 1f)
    {
        scrConductor.PlayImmediately("sndHammer", 0.8f, RDUtils.GetMixerGroup(group), pitch, 0f, false,
            false, false);
    }

    public void PlayCursorSound(string group = "InterfaceSoundsParent", float pitch = 1f)
    {
        scrConductor.PlayImmediately("sndPagerCursorMove", 1f, RDUtils.GetMixerGroup(group), pitch, 0f, false,
            false, false);
    }

    public void PlayButtonSound(string group = "InterfaceSoundsParent", float pitch = 1f)
    {
        scrConductor.PlayImmediately("sndPagerButton", 1f, RDUtils.GetMixerGroup(group), pitch, 0f, false,
            false, false);
    }

    public void PlayValueSound(string group = "InterfaceSoundsParent", float pitch = 1f)
    {
        scrConductor.PlayImmediately("sndPagerValue", 1f, RDUtils.GetMixerGroup(group), pitch, 0f, false,
            false, false);
    }

    public void PlayBorderSound(string group = "InterfaceSoundsParent", float pitch = 1f)
    {
        scrConductor.PlayImmediately("sndPagerCursorBorder", 1f, RDUtils.GetMixerGroup(group), pitch, 0f,
            false, false, false);
    }

    public void PlayTypingSound(string group = "InterfaceSoundsParent")
    {
        // A second call in the same frame plays nothing.
        if (Time.frameCount == lastTypingFrame) return;
        lastTypingFrame = Time.frameCount;

        var soundNames = new[]
        {
            "sndTypingInput00", "sndTypingInput01", "sndTypingInput02", "sndTypingInput03", "sndTypingInput04",
            "sndTypingInput05"
        };
        // The int overload excludes 6, giving 0–5. A roll equal to the previous index is bumped by
        // one, wrapping 5 to 0. Example: previous 2, roll 2, plays 3. The same sound never plays
        // twice in a row.
        var soundId = UnityEngine.Random.Range(0, 6);
        if (soundId == previousTypingSound)
            soundId = soundId != soundNames.Length - 1
                ? soundId + 1
                : 0;
        var soundName = soundNames[soundId];
        // Picks a random pitch within half a semitone up or down, converted to a percent value.
        var val = UnityEngine.Random.Range(RDUtils.PitchSemitonesToPercent(-0.5f),
            RDUtils.PitchSemitonesToPercent(0.5f));
        var vol = 1f;
        var pitch = val;
        scrConductor.PlayImmediately(soundName, vol, RDUtils.GetMixerGroup(group), pitch, 0f, false, true, false);
        previousTypingSound = soundId;
    }

    /// <summary>
    /// Desktop flags read the platform field, whereas isMobile reads Application.platform directly.
    /// </summary>
    public static bool isDesktop => isMac || isWindows || isLinux;
    public static bool isMac => platform == Platform.Mac;
    public static bool isWindows => platform == Platform.Windows;
    public static bool isLinux => platform == Platform.Linux;
    public static bool isMobile => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

    /// <summary>
    /// True on any runtime when the persisted Switch flag is set.
    /// </summary>
    public static bool isSwitch => Persistence.GetSwitchFlag() || Application.platform == RuntimePlatform.Switch;
    public static bool isXbox => false;
    public static bool isMicrosoft => false;
    public static bool isSteamDeck => Persistence.GetFeatureSet() == FeatureSet.SteamDeck;
    /// <summary>
    /// Steam Deck counts as a console because of its feature set.
    /// </summary>
    public static bool isConsole => isXbox || isSwitch || isSteamDeck;
    public static bool isBooth => RDC.booth;
    public static bool isCustomButton => Persistence.GetCustomButtonFlag();
    [Obsolete] public static bool isDivekick => false;
    /// <summary>
    /// True when debugSettings.RunningOnSteamDeck is set, or when the last active Rewired
    /// controller exists and is neither a keyboard nor a mouse. With no active controller, only the
    /// first two checks can make it true.
    /// </summary>
    public static bool isGamepad => isXbox || debugSettings.RunningOnSteamDeck || ReInput.controllers.GetLastActiveController() is var lastController && lastController != null && lastController.type != ControllerType.Keyboard && lastController.type != ControllerType.Mouse;
}
