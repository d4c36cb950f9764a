/*
 * Exposes each stored option as a getter and setter pair joined only by a key string, so both
 * sides must spell it the same, e.g. musicVolume. Getters read through Int, Bool and
 * generalPrefs.GetEnum, GetFloat or GetString, each given the value to return while nothing is
 * saved; setters write through SetSetting, and a few write generalPrefs.Set directly. Some members
 * compute instead of storing: the feature set, the resolution scale, the P2 calibration fallback
 * and the achievement unlock. GC reads two of these flags at its type initialization and RDStartup
 * reads the window movement before the first scene, so changes after those points do not reach
 * those copies by themselves.
 */
using System;
using UnityEngine;

// Options of the pause menu (general, audio, accessibility, narration, advanced), the editor and the platform flags.
// Defaults are the values "Restore default settings" writes.
public static partial class Persistence
{
	// Volumes, 0..10
	public static int GetGlobalVolume() => Int("volume", 7);
	/// <summary>
	/// Global volume defaults to 7, like ambience; most other volumes default to 10.
	/// </summary>
	public static void SetGlobalVolume(int v) => SetSetting("volume", v);
	public static int GetMusicVolume() => Int("musicVolume", 10);
	public static void SetMusicVolume(int v) => SetSetting("musicVolume", v);
	public static int GetGameplayVolume() => Int("gameplayVolume", 10);
	public static void SetGameplayVolume(int v) => SetSetting("gameplayVolume", v);
	public static int GetBeatsoundsVolume() => Int("beatsoundsVolume", 10);
	public static void SetBeatsoundsVolume(int v) => SetSetting("beatsoundsVolume", v);
	public static int GetHitsoundsVolume() => Int("hitsoundsVolume", 10);
	public static void SetHitsoundsVolume(int v) => SetSetting("hitsoundsVolume", v);
	public static int GetCountingVoiceVolume() => Int("countingVoiceVolume", 10);
	public static void SetCountingVoiceVolume(int v) => SetSetting("countingVoiceVolume", v);
	public static int GetCuesoundsVolume() => Int("cuesoundsVolume", 10);
	public static void SetCuesoundsVolume(int v) => SetSetting("cuesoundsVolume", v);
	public static int GetFeedbackVolume() => Int("feedbackVolume", 10);
	public static void SetFeedbackVolume(int v) => SetSetting("feedbackVolume", v);
	public static int GetInterfaceVolume() => Int("interfaceVolume", 10);
	public static void SetInterfaceVolume(int v) => SetSetting("interfaceVolume", v);
	public static int GetDialogueVolume() => Int("dialogueVolume", 10);
	public static void SetDialogueVolume(int v) => SetSetting("dialogueVolume", v);
	public static int GetAmbienceVolume() => Int("ambienceVolume", 7);
	public static void SetAmbienceVolume(int v) => SetSetting("ambienceVolume", v);
	public static int GetLevelEditorVolume() => Int("levelEditorVolume", 10);
	public static void SetLevelEditorVolume(int v) => SetSetting("levelEditorVolume", v);
	public static bool GetMoreVolumeSettings() => Bool("moreVolumeSettings", false);
	public static void SetMoreVolumeSettings(bool v) => SetSetting("moreVolumeSettings", v);
	public static bool GetMuteInBackground() => Bool("muteInBackground", false);
	public static void SetMuteInBackground(bool v) => SetSetting("muteInBackground", v);

	// Advanced audio (percentages)
	public static int GetPanningStrength() => Int("panningStrength", 100);
	public static void SetPanningStrength(int v) => SetSetting("panningStrength", v);
	/// <summary>
	/// Default 80; GC.PanP1 and PanP2 scale it by 0.01 into -0.8 and 0.8.
	/// </summary>
	public static int GetPanningStrength2P() => Int("panningStrength2P", 80);
	public static void SetPanningStrength2P(int v) => SetSetting("panningStrength2P", v);
	public static bool GetPanningInvert() => Bool("panningInvert", false);
	public static void SetPanningInvert(bool v) => SetSetting("panningInvert", v);
	public static int GetBeatsoundPitchVariance() => Int("beatsoundPitchVariance", 5);
	public static void SetBeatsoundPitchVariance(int v) => SetSetting("beatsoundPitchVariance", v);
	public static bool GetBeatsoundPitchMode() => Bool("beatsoundPitchMode", false);
	public static void SetBeatsoundPitchMode(bool v) => SetSetting("beatsoundPitchMode", v);

	// Difficulty and accessibility
	public static DefibMode GetDefibrillatorP1() => generalPrefs.GetEnum("defibrillatorP1", DefibMode.Normal);
	/// <summary>
	/// Read and written as enums; the default Normal is also DefibrillatorGameMode.ReallyHardish,
	/// the rank screen's dividing line.
	/// </summary>
	public static void SetDefibrillatorP1(DefibMode v) => SetSetting("defibrillatorP1", v);
	public static DefibMode GetDefibrillatorP2() => generalPrefs.GetEnum("defibrillatorP2", DefibMode.Normal);
	public static void SetDefibrillatorP2(DefibMode v) => SetSetting("defibrillatorP2", v);
	public static bool GetExtraDifficultyOptions() => Bool("extraDifficultyOptions", false);
	public static void SetExtraDifficultyOptions(bool v) => SetSetting("extraDifficultyOptions", v);
	public static bool GetTapsOnly() => Bool("tapsOnly", false);
	public static void SetTapsOnly(bool v) => SetSetting("tapsOnly", v);
	public static bool GetDrumMode() => Bool("drumMode", false);
	public static void SetDrumMode(bool v) => SetSetting("drumMode", v);
	public static bool GetReducedFlash() => Bool("reducedFlash", false);
	public static void SetReducedFlash(bool v) => SetSetting("reducedFlash", v);
	/// <summary>
	/// Kept as an int and returned as a float: the default 100 comes back as 100f, and the setter
	/// takes only whole numbers.
	/// </summary>
	public static float GetFlashIntensity() => Int("flashIntensity", 100);
	public static void SetFlashIntensity(int v) => SetSetting("flashIntensity", v);
	/// <summary>
	/// Same int-to-float reading, defaulting to 0.
	/// </summary>
	public static float GetBackgroundDimming() => Int("backgroundDimming", 0);
	public static void SetBackgroundDimming(int v) => SetSetting("backgroundDimming", v);
	// Default: the first window movement the platform offers (PauseMenuContentData; Linux, mobile and consoles offer only Simulate).
	public static WindowMovement GetWindowMovement() => generalPrefs.GetEnum("windowMovement", PauseMenuContentData.WindowMovements[0]);
	/// <summary>
	/// RDStartup.Boot reads the getter before the first scene; a value saved later reaches
	/// RDC.windowMovement only when code copies it there.
	/// </summary>
	public static void SetWindowMovement(WindowMovement v) => SetSetting("windowMovement", v);
	public static bool GetReducePixelFontUsage() => Bool("reducePixelFontUsage", false);
	public static void SetReducePixelFontUsage(bool v) => SetSetting("reducePixelFontUsage", v);
	public static bool GetAudibleSkipBeats() => Bool("audibleSkipBeats", false);
	public static void SetAudibleSkipBeats(bool v) => SetSetting("audibleSkipBeats", v);
	public static AccessibilityScope GetAccessibilityScope() => generalPrefs.GetEnum("accessibilityScope", AccessibilityScope.StoryLevelsOnly);
	public static void SetAccessibilityScope(AccessibilityScope v) => SetSetting("accessibilityScope", v);

	// Narration
	public static bool GetNarration() => Bool("narration", true);
	/// <summary>
	/// Narration, subtitle narration and description narration all default to on.
	/// </summary>
	public static void SetNarration(bool v) => SetSetting("narration", v);
	public static int GetSpeechRate() => Int("speechRate", 0);
	public static void SetSpeechRate(int v) => SetSetting("speechRate", v);
	public static int GetSpeechVolume() => Int("speechVolume", 11);
	public static void SetSpeechVolume(int v) => SetSetting("speechVolume", v);
	public static bool GetNarrateSubtitles() => Bool("narrateSubtitles", true);
	public static void SetNarrateSubtitles(bool v) => SetSetting("narrateSubtitles", v);
	public static bool GetNarrateDescriptions() => Bool("narrateDescriptions", true);
	public static void SetNarrateDescriptions(bool v) => SetSetting("narrateDescriptions", v);
	/// <summary>
	/// Both report positions default to Once.
	/// </summary>
	public static ReportPosition GetLevelSelectReportPosition() => generalPrefs.GetEnum("levelSelectReportPosition", ReportPosition.Once);
	public static void SetLevelSelectReportPosition(ReportPosition v) => SetSetting("levelSelectReportPosition", v);
	public static ReportPosition GetOtherMenusReportPosition() => generalPrefs.GetEnum("otherMenusReportPosition", ReportPosition.Once);
	public static void SetOtherMenusReportPosition(ReportPosition v) => SetSetting("otherMenusReportPosition", v);
	public static bool GetForceNarrateCustomLevels() => Bool("forceNarrateCustomLevels", false);
	public static void SetForceNarrateCustomLevels(bool v) => SetSetting("forceNarrateCustomLevels", v);
	public static bool GetForceSAPINarration() => Bool("forceSAPINarration", false);
	public static void SetForceSAPINarration(bool v) => SetSetting("forceSAPINarration", v);

	// General and advanced
	public static void SetVSync(bool v) => SetSetting("vSync", v);
	public static bool GetFastMenu() => Bool("fastMenu", false);
	public static void SetFastMenu(bool v) => SetSetting("fastMenu", v);
	public static bool GetInstantDialogue() => Bool("instantDialogue", false);
	public static void SetInstantDialogue(bool v) => SetSetting("instantDialogue", v);
	public static DiscordPresence GetDiscordPresence() => generalPrefs.GetEnum("discordPresence", DiscordPresence.Full);
	public static void SetDiscordPresence(DiscordPresence v) => SetSetting("discordPresence", v);
	public static bool GetShowStartupWarnings() => Bool("showStartupWarnings", true);
	public static void SetShowStartupWarnings(bool v) => SetSetting("showStartupWarnings", v);
	/// <summary>
	/// GC copies this into GC.showAbsoluteOffsets once, when GC is first used.
	/// </summary>
	public static bool GetFrameOffsets() => Bool("frameOffsets", false);
	public static void SetFrameOffsets(bool v) => SetSetting("frameOffsets", v);
	/// <summary>
	/// GC copies this into GC.d_showMarginsNumerically once, when GC is first used.
	/// </summary>
	public static bool GetErrorMargins() => Bool("errorMargins", false);
	public static void SetErrorMargins(bool v) => SetSetting("errorMargins", v);
	public static bool GetForceDesktopFeatureSet() => Bool("forceDesktopFeatureSet", false);
	public static void SetForceDesktopFeatureSet(bool v) => SetSetting("forceDesktopFeatureSet", v);
	public static bool GetForceFirstTimeSetup() => Bool("forceFirstTimeSetup", false);
	public static void SetForceFirstTimeSetup(bool v) => SetSetting("forceFirstTimeSetup", v);
	/// <summary>
	/// Reads RDString.language rather than a key of its own.
	/// </summary>
	public static SystemLanguage GetLanguage() => RDString.language;

	/// <summary>
	/// The checks run in order and the first hit wins: forced desktop, then mobile, then Steam
	/// Deck, otherwise Desktop.
	/// </summary>
	public static string GetFeatureSet()
	{
		// The forced flag beats everything: a mobile device with it set gets Desktop.
		if (GetForceDesktopFeatureSet()) return FeatureSet.Desktop;
		if (scnBase.isMobile) return FeatureSet.Mobile;
		// Steam Deck is reached only when not forced and not mobile.
		if (RDBase.debugSettings.RunningOnSteamDeck) return FeatureSet.SteamDeck;
		return FeatureSet.Desktop;
	}

	// Pixel scale of the game view: how many times the 352x198 picture fits the window.
	public static int GetResolutionScale() => Mathf.Max(1, Mathf.Min(Screen.width / 352, Screen.height / 198));
	/// <summary>
	/// Same as GetResolutionScale: at 1920x1080, 1920/352 = 5 and 1080/198 = 5 give 5; at 1366x768,
	/// 3 and 3 give 3; a window smaller than 352x198 gives 0, raised to 1.
	/// </summary>
	public static int GetRenderTextureScale() => GetResolutionScale();

	// Calibration: visual offset, input offset (P1, P2) and audio latency, all in seconds; RDCalibration.NotSet until set.
	public static void GetCalibrationValues(out float visual, out float input, out float inputP2, out float latency)
	{
		// A value never saved comes back as RDCalibration.NotSet.
		visual = generalPrefs.GetFloat("calibrationVisual", RDCalibration.NotSet);
		input = generalPrefs.GetFloat("calibrationInput", RDCalibration.NotSet);
		// P2 falls back to the input offset just read, so without a saved P2 value both players
		// share P1's offset, and if that is unset too both are NotSet; input must therefore be
		// read before this line.
		inputP2 = generalPrefs.GetFloat("calibrationInputP2", input);
		latency = generalPrefs.GetFloat("calibrationLatency", RDCalibration.NotSet);
	}

	public static void SetCalibrationValues(float visual, float input, float inputP2, float latency)
	{
		// The three offsets are written with generalPrefs.Set; latency comes last, through
		// SetSetting.
		generalPrefs.Set("calibrationVisual", visual);
		generalPrefs.Set("calibrationInput", input);
		generalPrefs.Set("calibrationInputP2", inputP2);
		SetSetting("calibrationLatency", latency);
	}

	/// <summary>
	/// Writes only the latency, leaving the offsets as they are.
	/// </summary>
	public static void SetLatencyValue(float latency) => SetSetting("calibrationLatency", latency);
	/// <summary>
	/// Default false.
	/// </summary>
	public static bool GetSwapP1AndP2Controls() => Bool("swapP1AndP2Controls", false);
	public static void SetSwapP1AndP2Controls(bool v) => SetSetting("swapP1AndP2Controls", v);

	// Window state before the window dance changed the resolution.
	public static bool GetHasWindowDanceChangedResolution() => Bool("windowState.saved", false);

	public static void SaveWindowState()
	{
		// Width, height and full-screen mode go first; the saved flag, which
		// GetHasWindowDanceChangedResolution reports, is set last.
		generalPrefs.Set("windowState.width", Screen.width);
		generalPrefs.Set("windowState.height", Screen.height);
		generalPrefs.Set("windowState.fullScreenMode", Screen.fullScreenMode);
		SetSetting("windowState.saved", true);
	}

	// Level editor
	public static bool GetLevelEditorAlwaysShowTooltips() => Bool("editor.alwaysShowTooltips", false);
	public static void SetLevelEditorAlwaysShowTooltips(bool v) => SetSetting("editor.alwaysShowTooltips", v);
	/// <summary>
	/// Undo, comment playback and the window tab default to on; the other editor flags here default
	/// to off.
	/// </summary>
	public static bool GetUndoEnabled() => Bool("editor.undo", true);
	public static void SetUndoEnabled(bool v) => SetSetting("editor.undo", v);
	public static bool GetCommentPlaybackEnabled() => Bool("editor.commentPlayback", true);
	public static void SetCommentPlaybackEnabled(bool v) => SetSetting("editor.commentPlayback", v);
	public static bool GetWindowTabEnabled() => Bool("editor.windowTab", true);
	public static void SetWindowTabEnabled(bool v) => SetSetting("editor.windowTab", v);
	public static bool GetSawWindowTab() => Bool("editor.sawWindowTab", false);
	public static void SetSawWindowTab(bool v) => SetSetting("editor.sawWindowTab", v);
	public static bool GetLevelEditorCollapseActionEventList() => Bool("editor.collapseActionEvents", false);
	public static void SetLevelEditorCollapseActionEventList(bool v) => SetSetting("editor.collapseActionEvents", v);
	public static bool GetLevelEditorCollapseSoundEventList() => Bool("editor.collapseSoundEvents", false);
	public static void SetLevelEditorCollapseSoundEventList(bool v) => SetSetting("editor.collapseSoundEvents", v);
	/// <summary>
	/// Default 100.
	/// </summary>
	public static float GetLevelEditorGamePreviewScale() => generalPrefs.GetFloat("editor.gamePreviewScale", 100f);
	public static void SetLevelEditorGamePreviewScale(float v) => SetSetting("editor.gamePreviewScale", v);
	// -1: fit the window (the editor picks the largest scale).
	public static int GetLevelEditorScaleFactor() => Int("editor.scaleFactor", -1);
	public static void SetLevelEditorScaleFactor(int v) => SetSetting("editor.scaleFactor", v);
	public static int GetLevelEditorTimelineHeight() => Int("editor.timelineHeight", 4);
	public static void SetLevelEditorTimelineHeight(int v) => SetSetting("editor.timelineHeight", v);
	/// <summary>
	/// Default Full, unlike the play setting, whose default is the platform's first option.
	/// </summary>
	public static WindowMovement GetLevelEditorWindowMovement() => generalPrefs.GetEnum("editor.windowMovement", WindowMovement.Full);
	public static void SetLevelEditorWindowMovement(WindowMovement v) => SetSetting("editor.windowMovement", v);
	public static bool GetAdvancedEditorFeatures() => Bool("editor.advancedFeatures", false);
	public static void SetAdvancedEditorFeatures(bool value) => SetSetting("editor.advancedFeatures", value);
	public static bool GetAcceptedAgreement() => Bool("editor.acceptedAgreement", false);
	public static void SetAcceptedAgreement(bool v) => SetSetting("editor.acceptedAgreement", v);
	public static void SetPlayTutorial(bool v) => SetSetting("editor.playTutorial", v);
	/// <summary>
	/// Read with GetString and no default argument.
	/// </summary>
	public static string GetLocalizationPassword() => generalPrefs.GetString("localizationPassword");
	public static void SetLocalizationPassword(string v) => SetSetting("localizationPassword", v);

	// Booth and platform flags
	public static bool GetSwitchFlag() => Bool("switchFlag", false);
	/// <summary>
	/// The platform flags default to false.
	/// </summary>
	public static void SetSwitchFlag(bool v) => SetSetting("switchFlag", v);
	public static bool GetCustomButtonFlag() => Bool("customButtonFlag", false);
	public static void SetCustomButtonFlag(bool v) => SetSetting("customButtonFlag", v);
	public static string GetCustomDialogueFolder() => generalPrefs.GetString("customDialogueFolder");
	public static void SetCustomDialogueFolder(string v) => SetSetting("customDialogueFolder", v);

	// Achievements are a platform service that is not available here; the unlocks are kept in the settings.
	public static void UnlockAchievement(Achievement achievement, bool evenInDebugMode = false)
	{
		// With debug settings on, nothing is recorded unless the caller passes evenInDebugMode.
		if (RDBase.debugSettings.Debug && !evenInDebugMode) return;
		// The key is achievement. plus the enum name (achievement.RhythmDogtor); once it is true,
		// later calls return here, so each unlock is written and logged only once per settings
		// store.
		if (Bool("achievement." + achievement, false)) return;
		SetSetting("achievement." + achievement, true);
		Debug.Log($"Achievement unlocked: {achievement} (no platform achievement service here)");
	}
}
