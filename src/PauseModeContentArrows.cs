/*
 * Runs one pause-menu settings row whose value is stepped left or right by arrow clicks or by
 * callers of ChangeContentValue. Initialize binds the row to its PauseMenuContentData. An unlocked
 * row then shows its stored value through UpdateValue, while a locked row gets glitch sprites that
 * play on every attempt to change it. Each change goes through UpdateContentDataValue, which asks
 * the content data for the next value and key; a per-setting case then applies it to live game
 * state and saves it through Persistence. The row then refreshes arrow visibility, plays a pitched
 * tick, updates the detail panel and narrates the new value. Several cases parse valueText.text
 * back into numbers, so the label's format matters.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Implements IPointerDownHandler explicitly, so Unity's event system delivers presses to
/// OnPointerDown without that method being callable through the class.
/// </summary>
public class PauseModeContentArrows : RDBase, IPointerDownHandler, IEventSystemHandler
{
    /// <summary>
    /// Raw value or key behind the label, set by every SetValueText variant and by
    /// UpdateContentDataValue. It may be a localization key, a bare number such as "75" with no
    /// percent sign, or a seconds string for offset rows.
    /// </summary>
    public string valueKey;
    public Text valueText;
    /// <summary>
    /// Arrows on the right and left; each arrow's rect is hidden at its range end and nudged on
    /// each accepted change.
    /// </summary>
    public PauseModeContentArrows.Arrow leftArrow;
    public PauseModeContentArrows.Arrow rightArrow;
    /// <summary>
    /// Cached in Initialize and read by OnPointerDown, so a press that arrives before Initialize
    /// has run finds it null.
    /// </summary>
    private RectTransform rectTransform;
    /// <summary>
    /// Set by OnPointerDown. While it is true, Initialize returns immediately, and nothing in this
    /// class sets it back to false.
    /// </summary>
    private bool skipNextInitialize;
    /// <summary>
    /// When false the row is locked: Initialize spawns glitches instead of reading a value, and
    /// ChangeContentValue plays the glitch instead of changing anything. It must be set before
    /// Initialize, which branches on it.
    /// </summary>
    [NonSerialized]
    public bool canChangeContentValue;
    public PauseMenuContentData contentData;
    /// <summary>
    /// Taken from the parent mode in Initialize. It supplies the camera for click mapping, the
    /// current category, the detail panel and the detail value text.
    /// </summary>
    [NonSerialized]
    public PauseMenu pauseMenu;
    /// <summary>
    /// Instantiated by Initialize at most once per row, as a sibling under this object's parent.
    /// </summary>
    [Header("Glitch")]
    public GameObject glitchesPrefab;
    /// <summary>
    /// Null until Initialize runs on a locked row. PlayGlitchAnimation needs it set, because
    /// Enumerable.Any throws on a null array.
    /// </summary>
    [NonSerialized]
    public SpriteAnimation[] glitches;
    /// <summary>
    /// Assigned elsewhere; ShowDisabledIcon activates it, so it must be non-null by then.
    /// </summary>
    [NonSerialized]
    public GameObject disabledImage;
    [NonSerialized]
    public bool showedGlitchOnce;
    /// <summary>
    /// Holds the last error sound so the next locked press can stop it before starting another.
    /// </summary>
    [NonSerialized]
    public AudioSource glitchAudioSource;
    /// <summary>
    /// Width, in local units, of the click zone at each end of the row. OnPointerDown treats a
    /// press within this distance of either edge as an arrow press.
    /// </summary>
    private const float arrowWidth = 10f;
    // Properties
    private int currentVolume
    {
        // Each of these properties forwards straight to a static field on scrGameManager. Reading
        // or writing them therefore changes the shared game-wide volume, not state held by this
        // row.
        get
        {
            return scrGameManager.volume;
        }
        set
        {
            scrGameManager.volume = value;
        }
    }
    private int currentMusicVolume
    {
        get
        {
            return scrGameManager.musicVolume;
        }
        set
        {
            scrGameManager.musicVolume = value;
        }
    }
    private int currentGameplayVolume
    {
        get
        {
            return scrGameManager.gameplayVolume;
        }
        set
        {
            scrGameManager.gameplayVolume = value;
        }
    }
    private int currentBeatsoundsVolume
    {
        get
        {
            return scrGameManager.beatsoundsVolume;
        }
        set
        {
            scrGameManager.beatsoundsVolume = value;
        }
    }
    private int currentHitsoundsVolume
    {
        get
        {
            return scrGameManager.hitsoundsVolume;
        }
        set
        {
            scrGameManager.hitsoundsVolume = value;
        }
    }
    private int currentCountingVoiceVolume
    {
        get
        {
            return scrGameManager.countingVoiceVolume;
        }
        set
        {
            scrGameManager.countingVoiceVolume = value;
        }
    }
    private int currentCuesoundsVolume
    {
        get
        {
            return scrGameManager.cuesoundsVolume;
        }
        set
        {
            scrGameManager.cuesoundsVolume = value;
        }
    }
    private int currentFeedbackVolume
    {
        get
        {
            return scrGameManager.feedbackVolume;
        }
        set
        {
            scrGameManager.feedbackVolume = value;
        }
    }
    private int currentInterfaceVolume
    {
        get
        {
            return scrGameManager.interfaceVolume;
        }
        set
        {
            scrGameManager.interfaceVolume = value;
        }
    }
    private int currentDialogueVolume
    {
        get
        {
            return scrGameManager.dialogueVolume;
        }
        set
        {
            scrGameManager.dialogueVolume = value;
        }
    }
    private int currentAmbienceVolume
    {
        get
        {
            return scrGameManager.ambienceVolume;
        }
        set
        {
            scrGameManager.ambienceVolume = value;
        }
    }
    /// <summary>
    /// Forwards to scrGameManager.levelEditorVolume and is written by the EditorUIVolume case,
    /// while UpdateValue reads that setting from Persistence instead.
    /// </summary>
    private int currentEditorVolume
    {
        get
        {
            return scrGameManager.levelEditorVolume;
        }
        set
        {
            scrGameManager.levelEditorVolume = value;
        }
    }

    // Methods
    public void PlayGlitchAnimation()
    {
        // Stopping the previous error sound first makes rapid presses restart the sound rather
        // than layer copies of it.
        if (this.glitchAudioSource != null) this.glitchAudioSource.Stop();
        
        // The sound plays on every locked press, even when the animation below is skipped.
        glitchAudioSource = scrConductor.PlayImmediately("sndError", 1f, RDUtils.GetMixerGroup("PauseMenu"), 1f, 0f, false, true, false);
        
        // If any glitch sprite is still playing, the running animation is left alone and only the
        // sound restarts.
        if (Enumerable.Any<SpriteAnimation>(glitches, glitch => glitch.playing))
        {
            return;
        }
        // Each sprite is stopped, reactivated and played again, so the whole set restarts
        // together.
        foreach (SpriteAnimation glitch in glitches)
        {
            glitch.Stop();
            glitch.gameObject.SetActive(true);
            glitch.Play();
        }
    }
    public void ShowDisabledIcon()
    {
        // Turns the row into a disabled display: the icon is shown, the label and key are blanked,
        // the label is shrunk to zero width, and the Buttons under this object are hidden so no
        // arrow can be pressed.
        disabledImage.SetActive(true);
        SetValueTextCustom("", "");
        RectTransform componentInChildren = valueText.GetComponent<RectTransform>();
        // Only the width is zeroed; the label keeps its height.
        componentInChildren.sizeDelta = new Vector2(0f, componentInChildren.sizeDelta.y);
        // GetComponentsInChildren without includeInactive skips inactive children and includes a
        // Button on this object itself.
        Button[] componentsInChildren = base.GetComponentsInChildren<Button>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            componentsInChildren[i].gameObject.SetActive(false);
        }
    }
    public void Initialize(PauseMenuMode newParentMode, PauseMenuContentData newContentData)
    {
        // Returns at once after a click has set skipNextInitialize, leaving the earlier binding,
        // label and glitches as they were.
        if (this.skipNextInitialize) return;
        // Caching and binding happen before the branch, so locked and unlocked rows both get
        // rectTransform, pauseMenu and contentData.
        this.rectTransform = base.GetComponent<RectTransform>();
        this.pauseMenu = newParentMode.parentPauseMenu;
        this.contentData = newContentData;
        
        // An unlocked row shows its stored value now. A locked row gets glitch sprites and keeps
        // whatever label it already had.
        if (this.canChangeContentValue)
        {
            this.UpdateValue();
        }
        else
        {
            // The null check keeps repeated Initialize calls from spawning a second set of
            // glitches.
            if (this.glitches == null)
            {
                GameObject gameObject = GameObject.Instantiate<GameObject>(this.glitchesPrefab, base.transform.parent);
                this.glitches = gameObject.GetComponentsInChildren<SpriteAnimation>();
            }
        }
    }
    public void SetValueText(string str, bool isKey)
    {
        // valueKey keeps the raw argument; only the label is localized through RDString.Get, and
        // only when isKey is true.
        this.valueKey = str;
        this.valueText.text = (isKey ? RDString.Get(str) : str);
    }
    public void SetValueTextPercent(int amt)
    {
        // Key and label differ by the sign: 75 gives valueKey "75" and label "75%". That is why
        // percent rows never parse valueText.text the way volume rows do.
        this.valueKey = amt.ToString();
        this.valueText.text = amt.ToString() + "%";
    }
    public void SetValueTextCustom(string key, string str = null)
    {
        this.valueKey = key;
        // A null str shows the key itself as the label.
        this.valueText.text = (str ?? key);
    }
    public string GetStartValueText(object startValue)
    {
        bool flag;
        // Lets contentData take the start value and returns its text. The flag saying whether that
        // text is a key is dropped, so callers format the result themselves.
        return this.contentData.SetStartValue(startValue, out flag);
    }
    public void SetStartValueText(object startValue)
    {
        bool flag;
        // The flag returned by SetStartValue decides whether SetValueText localizes the returned
        // text.
        this.SetValueText(this.contentData.SetStartValue(startValue, out flag), flag);
    }
    public void UpdateValue()
    {
        // Pushes the current setting into contentData and the label, one case per setting. A name
        // with no case leaves the label untouched but still reaches the arrow update below.
        switch (contentData.name)
        {
            case PauseContentName.Fullscreen:
                // Any mode other than Windowed counts as on, so both exclusive and borderless
                // fullscreen display as fullscreen.
                SetStartValueText(Screen.fullScreenMode != FullScreenMode.Windowed);
                break;
            case PauseContentName.VSync:
                // A vSyncCount of 1 or more counts as on. The live quality setting wins and is
                // written back to Persistence before it is displayed.
                bool enabled = QualitySettings.vSyncCount > 0;
                Persistence.SetVSync(enabled);
                SetStartValueText(enabled);
                break;
            case PauseContentName.Resolution:
            case PauseContentName.Language:
            case PauseContentName.Voices:
                // These rows pass null instead of a stored value.
                SetStartValueText(null);
                break;
            case PauseContentName.DefibrillatorP1:
                SetStartValueText(Persistence.GetDefibrillatorP1());
                break;
            case PauseContentName.DefibrillatorP2:
                SetStartValueText(Persistence.GetDefibrillatorP2());
                break;
            case PauseContentName.ForceDesktopFeatureSet:
                SetStartValueText(Persistence.GetForceDesktopFeatureSet());
                break;
            case PauseContentName.Volume:
                SetStartValueText(this.currentVolume);
                break;
            case PauseContentName.MusicVolume:
                SetStartValueText(this.currentMusicVolume);
                break;
            case PauseContentName.GameplayVolume:
                SetStartValueText(this.currentGameplayVolume);
                break;
            case PauseContentName.BeatsoundsVolume:
                SetStartValueText(this.currentBeatsoundsVolume);
                break;
            case PauseContentName.HitsoundsVolume:
                SetStartValueText(this.currentHitsoundsVolume);
                break;
            case PauseContentName.CountingVoiceVolume:
                SetStartValueText(this.currentCountingVoiceVolume);
                break;
            case PauseContentName.CuesoundsVolume:
                SetStartValueText(this.currentCuesoundsVolume);
                break;
            case PauseContentName.FeedbackVolume:
                SetStartValueText(this.currentFeedbackVolume);
                break;
            case PauseContentName.InterfaceVolume:
                SetStartValueText(this.currentInterfaceVolume);
                break;
            case PauseContentName.DialogueVolume:
                SetStartValueText(this.currentDialogueVolume);
                break;
            case PauseContentName.AmbienceVolume:
                SetStartValueText(this.currentAmbienceVolume);
                break;
            case PauseContentName.MuteInBackground:
                SetStartValueText(Persistence.GetMuteInBackground());
                break;
            case PauseContentName.PanningStrength:
                // The start text must be an integer string, since int.Parse throws otherwise. It
                // is reshown with a percent sign, so "50" becomes "50%".
                SetValueTextPercent(int.Parse(this.GetStartValueText(Persistence.GetPanningStrength())));
                break;
            case PauseContentName.PanningStrength2P:
                SetValueTextPercent(int.Parse(this.GetStartValueText(Persistence.GetPanningStrength2P())));
                break;
            case PauseContentName.PanningInvert:
                SetStartValueText(Persistence.GetPanningInvert());
                break;
            case PauseContentName.BeatsoundPitchVariance:
                SetValueTextPercent(int.Parse(this.GetStartValueText(Persistence.GetBeatsoundPitchVariance())));
                break;
            case PauseContentName.BeatsoundPitchMode:
                SetStartValueText(Persistence.GetBeatsoundPitchMode());
                break;
            case PauseContentName.HeartExplosionsGlossary:
            case PauseContentName.RowInfoCuesGlossary:
            case PauseContentName.BeatsoundsGlossary:
            case PauseContentName.HitsoundsGlossary:
            case PauseContentName.HeartCracksGlossary:
            case PauseContentName.ClassicCuesGlossary:
            case PauseContentName.OneshotCuesGlossary:
                // Glossary rows always start at 0 rather than at a saved value.
                SetStartValueText(0);
                break;
            case PauseContentName.EnableExtraDifficultyOptions:
                SetStartValueText(Persistence.GetExtraDifficultyOptions());
                break;
            case PauseContentName.EnableMoreVolumeSettings:
                SetStartValueText(Persistence.GetMoreVolumeSettings());
                break;
            case PauseContentName.AccessibilityScope:
                SetStartValueText(Persistence.GetAccessibilityScope());
                break;
            case PauseContentName.WindowMovement:
                SetStartValueText(Persistence.GetWindowMovement());
                break;
            case PauseContentName.StreamerMode:
                SetStartValueText(Persistence.GetWindowMovement());
                break;
            case PauseContentName.ReducePixelFontUsage:
                SetStartValueText(Persistence.GetReducePixelFontUsage());
                break;
            case PauseContentName.InstantReducePixelFontUsage:
                SetStartValueText(Persistence.GetReducePixelFontUsage());
                break;
            case PauseContentName.AudibleSkipBeats:
                SetStartValueText(Persistence.GetAudibleSkipBeats());
                break;
            case PauseContentName.TapsOnly:
                SetStartValueText(Persistence.GetTapsOnly());
                break;
            case PauseContentName.DrumMode:
                SetStartValueText(Persistence.GetDrumMode());
                break;
            case PauseContentName.FlashIntensity:
                // A stored flash intensity of 0 is displayed as 10%; any other value shows as
                // itself, so 40 shows as 40%.
                int num10 = int.Parse(this.GetStartValueText(Persistence.GetFlashIntensity()));
                SetValueTextPercent((num10 == 0) ? 10 : num10);
                break;
            case PauseContentName.BackgroundDimming:
                SetValueTextPercent(int.Parse(this.GetStartValueText(Persistence.GetBackgroundDimming())));
                break;
            case PauseContentName.ReducedFlash:
                SetStartValueText(Persistence.GetReducedFlash());
                break;
            case PauseContentName.Narration:
                SetStartValueText(Persistence.GetNarration());
                break;
            case PauseContentName.NarrationDelayed:
                SetStartValueText(Persistence.GetNarration());
                break;
            case PauseContentName.SpeechRate:
                int speechRate = Persistence.GetSpeechRate();
                SetStartValueText(speechRate);
                // A rate of 0 keeps the key "0" but swaps the label for the localized system-value
                // text, overriding what SetStartValueText just set.
                if (speechRate == 0) SetValueTextCustom(speechRate.ToString(), RDString.Get("pauseMenu.levelDetail.narrationSystemValue"));
                break;
            case PauseContentName.SpeechVolume:
                int speechVolume = Persistence.GetSpeechVolume();
                SetStartValueText(speechVolume);
                // A speech volume of 11 gets the same system-value label; any other value keeps
                // the text from SetStartValueText.
                if (speechVolume == 11) SetValueTextCustom(speechVolume.ToString(), RDString.Get("pauseMenu.levelDetail.narrationSystemValue"));
                break;
            case PauseContentName.NarrateDescriptions:
                SetStartValueText(Persistence.GetNarrateDescriptions());
                break;
            case PauseContentName.NarrateSubtitles:
                SetStartValueText(Persistence.GetNarrateSubtitles());
                break;
            case PauseContentName.LevelSelectReportPosition:
                SetStartValueText(Persistence.GetLevelSelectReportPosition());
                break;
            case PauseContentName.OtherMenusReportPosition:
                SetStartValueText(Persistence.GetOtherMenusReportPosition());
                break;
            case PauseContentName.ForceNarrateCustomLevels:
                SetStartValueText(Persistence.GetForceNarrateCustomLevels());
                break;
            case PauseContentName.ForceSAPINarration:
                SetStartValueText(Persistence.GetForceSAPINarration());
                break;
            case PauseContentName.InputOffsetP1:
                // Offsets are held in seconds, but contentData is given whole milliseconds, so
                // 0.0254 s rounds to 25. The returned text is discarded, and the next line builds
                // the label from the unrounded value.
                GetStartValueText(Mathf.RoundToInt(RDCalibration.calibration_i * 1000f));
                // valueKey holds the seconds value as a string, while the label shows its
                // millisecond form from RDUtils.ToMilliseconds.
                SetValueTextCustom(RDCalibration.calibration_i.ToString(), RDUtils.ToMilliseconds(RDCalibration.calibration_i));
                break;
            case PauseContentName.InputOffsetP2:
                GetStartValueText(Mathf.RoundToInt(RDCalibration.calibration_i_P2_internal * 1000f));
                SetValueTextCustom(RDCalibration.calibration_i_P2_internal.ToString(), RDUtils.ToMilliseconds(RDCalibration.calibration_i_P2_internal));
                break;
            case PauseContentName.VisualOffset:
                GetStartValueText(Mathf.RoundToInt(RDCalibration.calibration_v * 1000f));
                SetValueTextCustom(RDCalibration.calibration_v.ToString(), RDUtils.ToMilliseconds(RDCalibration.calibration_v));
                break;
            case PauseContentName.FrameOffsets:
                SetStartValueText(Persistence.GetFrameOffsets());
                break;
            case PauseContentName.ErrorMargins:
                SetStartValueText(Persistence.GetErrorMargins());
                break;
            case PauseContentName.ShowStartupWarnings:
                SetStartValueText(Persistence.GetShowStartupWarnings());
                break;
            case PauseContentName.InstantDialogue:
                SetStartValueText(Persistence.GetInstantDialogue());
                break;
            case PauseContentName.FastMenu:
                SetStartValueText(Persistence.GetFastMenu());
                break;
            case PauseContentName.DiscordPresence:
                SetStartValueText(Persistence.GetDiscordPresence());
                break;
            case PauseContentName.EditorAlwaysShowTooltips:
                SetStartValueText(Persistence.GetLevelEditorAlwaysShowTooltips());
                break;
            case PauseContentName.EditorUIVolume:
                SetStartValueText(Persistence.GetLevelEditorVolume());
                break;
            case PauseContentName.EditorEnableUndo:
                SetStartValueText(Persistence.GetUndoEnabled());
                break;
            case PauseContentName.EditorEnableComments:
                SetStartValueText(Persistence.GetCommentPlaybackEnabled());
                break;
            case PauseContentName.EditorWindowTab:
                SetStartValueText(Persistence.GetWindowTabEnabled());
                break;
        }
        // Runs once the label text is final, whichever case set it.
        PauseMenuMode.CheckCJKText(this.valueText);
        // Fullscreen leaves both arrows as they are. Every other row shows an arrow only while its
        // side can still change.
        if (this.contentData.name != PauseContentName.Fullscreen)
        {
            this.rightArrow.rect.gameObject.SetActive(this.contentData.CanChangeRight());
            this.leftArrow.rect.gameObject.SetActive(this.contentData.CanChangeLeft());
        }
    }
    public void ChangeContentValue(int direction, bool shiftPressed)
    {
        // The range check runs before the lock check, so at a range end even a locked row plays
        // the border sound instead of the glitch. A direction other than 1 or -1 always passes
        // this check.
        if (direction == 1 && !this.contentData.CanChangeRight() || direction == -1 && !this.contentData.CanChangeLeft())
        {
            scrConductor.PlayImmediatelyIgnoringTimeScale("sndPagerCursorBorder", 1f, RDUtils.GetMixerGroup("PauseMenu"), 1f, 0f);
            return;
        }
        // A locked row glitches and changes nothing; none of the sound, detail or narration steps
        // below run.
        if (!this.canChangeContentValue)
        {
            this.PlayGlitchAnimation();
            return;
        }
        // Each case first steps contentData through UpdateContentDataValue and then applies the
        // result. Passing set as false means the case writes the label itself, usually in another
        // format.
        switch (this.contentData.name)
        {
            case PauseContentName.Fullscreen:
            case PauseContentName.Resolution:
            case PauseContentName.ReducePixelFontUsage:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                break;
            case PauseContentName.InstantReducePixelFontUsage:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                break;
            case PauseContentName.VSync:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                // changedValue guards the live change; vSyncCount becomes 1 when on and 0 when
                // off.
                if (this.contentData.changedValue)
                {
                    bool enabled = this.contentData.CurrentBoolValue;
                    QualitySettings.vSyncCount = (enabled ? 1 : 0);
                    Persistence.SetVSync(enabled);
                }
                break;
            case PauseContentName.Language:
                // Language passes set as false and labels itself with the language's native name,
                // keyed by the enum's text.
                this.UpdateContentDataValue(direction, false, shiftPressed);
                this.SetValueTextCustom(this.contentData.CurrentLanguage.ToString(), RDString.GetNativeLanguageName(this.contentData.CurrentLanguage));
                break;
            case PauseContentName.ForceDesktopFeatureSet:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                break;
            case PauseContentName.Voices:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                // The voice language is changed only when the step actually moved the value.
                if (this.contentData.changedValue)
                {
                    RDString.ChangeVoiceLanguage(this.contentData.CurrentLanguage);
                }
                break;
            case PauseContentName.DefibrillatorP1:
            case PauseContentName.DefibrillatorP2:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    // flag2 tells P1 from P2. For the chosen player, both the static scnGame mode
                    // and the saved value are written.
                    bool flag2 = this.contentData.name == PauseContentName.DefibrillatorP1;
                    if (flag2)
                    {
                        scnGame.p1DefibMode = this.contentData.currentDefibValue;
                        Persistence.SetDefibrillatorP1(this.contentData.currentDefibValue);
                    }
                    else
                    {
                        scnGame.p2DefibMode = this.contentData.currentDefibValue;
                        Persistence.SetDefibrillatorP2(this.contentData.currentDefibValue);
                    }
                    // With a game running, the new mode is pushed to one arm on each of hand
                    // controllers 0 to 4.
                    if (game != null)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            scrHandController handControllerFromInt = game.GetHandControllerFromInt(i);
                            RDArm rdarm = handControllerFromInt.rightArm;
                            // The arm depends on the player and on P1's control scheme. P1 with
                            // scheme 0 uses the right arm, otherwise the left; P2 with scheme 0
                            // uses the left arm, otherwise the right.
                            if ((flag2 && RDInput.p1.schemeIndex != 0) || (!flag2 && RDInput.p1.schemeIndex == 0))
                            {
                                rdarm = handControllerFromInt.leftArm;
                            }
                            rdarm.SetDefibMode(this.contentData.currentDefibValue);
                        }
                    }
                }
                break;
            case PauseContentName.Volume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    // The label is parsed back into the volume, so for volume rows contentData
                    // must produce a plain integer label such as "7"; int.Parse throws on anything
                    // else.
                    this.currentVolume = int.Parse(this.valueText.text);
                }
                // The volume is saved on every press, whether or not it changed; an unchanged
                // press saves the same value again.
                Persistence.SetGlobalVolume(this.currentVolume);
                break;
            case PauseContentName.MusicVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentMusicVolume = int.Parse(this.valueText.text);
                }
                Persistence.SetMusicVolume(this.currentMusicVolume);
                break;
            case PauseContentName.GameplayVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentGameplayVolume = int.Parse(valueText.text);
                }
                Persistence.SetGameplayVolume(this.currentGameplayVolume);
                break;
            case PauseContentName.InterfaceVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentInterfaceVolume = int.Parse(valueText.text);
                }
                Persistence.SetInterfaceVolume(this.currentInterfaceVolume);
                break;
            case PauseContentName.BeatsoundsVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentBeatsoundsVolume = int.Parse(valueText.text);
                }
                Persistence.SetBeatsoundsVolume(this.currentBeatsoundsVolume);
                break;
            case PauseContentName.HitsoundsVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentHitsoundsVolume = int.Parse(valueText.text);
                }
                Persistence.SetHitsoundsVolume(this.currentHitsoundsVolume);
                break;
            case PauseContentName.CountingVoiceVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentCountingVoiceVolume = int.Parse(valueText.text);
                }
                Persistence.SetCountingVoiceVolume(this.currentCountingVoiceVolume);
                break;
            case PauseContentName.CuesoundsVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentCuesoundsVolume = int.Parse(valueText.text);
                }
                Persistence.SetCuesoundsVolume(this.currentCuesoundsVolume);
                break;
            case PauseContentName.FeedbackVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentFeedbackVolume = int.Parse(valueText.text);
                }
                Persistence.SetFeedbackVolume(this.currentFeedbackVolume);
                break;
            case PauseContentName.DialogueVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentDialogueVolume = int.Parse(valueText.text);
                }
                Persistence.SetDialogueVolume(this.currentDialogueVolume);
                break;
            case PauseContentName.AmbienceVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    this.currentAmbienceVolume = int.Parse(valueText.text);
                }
                Persistence.SetAmbienceVolume(this.currentAmbienceVolume);
                break;
            case PauseContentName.MuteInBackground:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                // Read after the step, so this is the new value. It is saved even when unchanged,
                // but applied live only on a change.
                bool muteInBackground = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    scrGameManager.muteInBackground = muteInBackground;
                }
                Persistence.SetMuteInBackground(muteInBackground);
                break;
            }
            case PauseContentName.PanningStrength:
            {
                this.UpdateContentDataValue(direction, false, shiftPressed);
                // For percent rows the index itself is the percent: index 75 shows "75%" and sets
                // panning strength to 0.75.
                int currentIndex = this.contentData.currentIndex;
                this.SetValueTextPercent(currentIndex);
                if (this.contentData.changedValue)
                {
                    scrConductor.GlobalPanningStrength = (float)currentIndex * 0.01f;
                }
                Persistence.SetPanningStrength(currentIndex);
                break;
            }
            case PauseContentName.PanningStrength2P:
            {
                this.UpdateContentDataValue(direction, false, shiftPressed);
                int currentIndex2 = this.contentData.currentIndex;
                this.SetValueTextPercent(currentIndex2);
                // This row saves before applying, and applies through RDInput rather than by
                // setting a scalar.
                Persistence.SetPanningStrength2P(currentIndex2);
                if (this.contentData.changedValue)
                {
                    RDInput.SetPlayerSoundPanning();
                }
                break;
            }
            case PauseContentName.PanningInvert:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool panningInvert = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    // The inversion is stored as a sign: on gives -1 and off gives 1.
                    scrConductor.GlobalPanningInvert = (float)(panningInvert ? -1 : 1);
                }
                Persistence.SetPanningInvert(panningInvert);
                break;
            }
            case PauseContentName.BeatsoundPitchVariance:
            {
                this.UpdateContentDataValue(direction, false, shiftPressed);
                int currentIndex3 = this.contentData.currentIndex;
                this.SetValueTextPercent(currentIndex3);
                if (this.contentData.changedValue)
                {
                    // A higher percent lowers the multiplier: index 30 gives 1 - 0.30 = 0.70, and
                    // 100 gives 0.
                    scrConductor.BeatsoundPitchVarianceMultiplier = 1f - (float)currentIndex3 * 0.01f;
                }
                Persistence.SetBeatsoundPitchVariance(currentIndex3);
                break;
            }
            case PauseContentName.BeatsoundPitchMode:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool beatsoundPitchMode = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    scrConductor.BeatsoundPitchMode = beatsoundPitchMode;
                }
                Persistence.SetBeatsoundPitchMode(beatsoundPitchMode);
                break;
            }
            case PauseContentName.HeartExplosionsGlossary:
            case PauseContentName.RowInfoCuesGlossary:
            case PauseContentName.BeatsoundsGlossary:
            case PauseContentName.HitsoundsGlossary:
            case PauseContentName.HeartCracksGlossary:
            case PauseContentName.ClassicCuesGlossary:
            case PauseContentName.OneshotCuesGlossary:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                break;
            case PauseContentName.EnableExtraDifficultyOptions:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetExtraDifficultyOptions(this.contentData.CurrentBoolValue);
                // Turning extra options off also raises any saved defibrillator mode of VeryEasy
                // or Disabled to Easy, for each player. Only Persistence changes here, not
                // scnGame's modes or the arms.
                if (!this.contentData.CurrentBoolValue)
                {
                    if (Persistence.GetDefibrillatorP1() == DefibMode.VeryEasy || Persistence.GetDefibrillatorP1() == DefibMode.Disabled)
                    {
                        Persistence.SetDefibrillatorP1(DefibMode.Easy);
                    }
                    if (Persistence.GetDefibrillatorP2() == DefibMode.VeryEasy || Persistence.GetDefibrillatorP2() == DefibMode.Disabled)
                    {
                        Persistence.SetDefibrillatorP2(DefibMode.Easy);
                    }
                }
                break;
            case PauseContentName.EnableMoreVolumeSettings:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool moreVolumeSettings = this.contentData.CurrentBoolValue;
                // Only turning the option off does extra work: the five extra volumes are saved as
                // 10 and reloaded into scrGameManager, and then the flag itself is saved.
                if (this.contentData.changedValue && !moreVolumeSettings)
                {
                    Persistence.SetBeatsoundsVolume(10);
                    Persistence.SetHitsoundsVolume(10);
                    Persistence.SetCountingVoiceVolume(10);
                    Persistence.SetCuesoundsVolume(10);
                    Persistence.SetFeedbackVolume(10);
                    scrGameManager.LoadSavedVolumes();
                }
                Persistence.SetMoreVolumeSettings(moreVolumeSettings);
                break;
            }
            case PauseContentName.WindowMovement:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                // The window-movement value chosen by contentData is handed to
                // RDC.UpdateWindowMovement on every press.
                RDC.UpdateWindowMovement(this.contentData.currentWindowMovementValue);
                break;
            case PauseContentName.StreamerMode:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                RDC.UpdateWindowMovement(this.contentData.currentWindowMovementValue);
                break;
            case PauseContentName.AudibleSkipBeats:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetAudibleSkipBeats(this.contentData.CurrentBoolValue);
                break;
            case PauseContentName.TapsOnly:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool tapsOnly = this.contentData.CurrentBoolValue;
                // The static taps-only flag follows a change at once, and the setting is saved on
                // every press.
                if (this.contentData.changedValue)
                {
                    scnGame.tapsOnly = tapsOnly;
                }
                Persistence.SetTapsOnly(tapsOnly);
                break;
            }
            case PauseContentName.DrumMode:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool drumMode = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    // Drum mode forces taps-only on; switching drum mode off falls back to the
                    // saved taps-only setting.
                    scnGame.drumMode = drumMode;
                    scnGame.tapsOnly = (drumMode || Persistence.GetTapsOnly());
                    if (game != null)
                    {
                        // The hold length for skipping a cutscene doubles in drum mode, from 0.59
                        // to 1.18, before conductor.NearestBPMMultiple adjusts it.
                        game.HoldDurationToSkipCutscene = conductor.NearestBPMMultiple(0.59f * (drumMode ? 2f : 1f));
                    }
                }
                Persistence.SetDrumMode(drumMode);
                break;
            }
            case PauseContentName.AccessibilityScope:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetAccessibilityScope(this.contentData.currentAccessibilityScopeValue);
                break;
            case PauseContentName.FlashIntensity:
            {
                this.UpdateContentDataValue(direction, false, shiftPressed);
                int currentIndex4 = this.contentData.currentIndex;
                // Index 0 is shown as 10% but saved and applied as 0, so Vfx.flashIntensity
                // becomes 0 while the label reads 10%. Other indexes pass straight through, so 60
                // gives 0.6.
                int num = (currentIndex4 == 0) ? 10 : currentIndex4;
                this.SetValueTextPercent(num);
                if (this.contentData.changedValue)
                {
                    Vfx.flashIntensity = (float)currentIndex4 * 0.01f;
                }
                Persistence.SetFlashIntensity(currentIndex4);
                break;
            }
            case PauseContentName.BackgroundDimming:
            {
                this.UpdateContentDataValue(direction, false, shiftPressed);
                int currentIndex5 = this.contentData.currentIndex;
                this.SetValueTextPercent(currentIndex5);
                if (this.contentData.changedValue)
                {
                    // The index is scaled to a fraction, so index 40 gives a dimming of 0.4.
                    Vfx.backgroundDimming = (float)currentIndex5 * 0.01f;
                }
                Persistence.SetBackgroundDimming(currentIndex5);
                break;
            }
            case PauseContentName.ReducedFlash:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetReducedFlash(this.contentData.CurrentBoolValue);
                break;
            case PauseContentName.Narration:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                break;
            case PauseContentName.NarrationDelayed:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                break;
            case PauseContentName.SpeechRate:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                int currentIndex6 = this.contentData.currentIndex;
                // Speed is applied to Narration and saved on every press, not only on a change.
                Narration.SetSpeed(currentIndex6);
                Persistence.SetSpeechRate(currentIndex6);
                // Index 0 replaces the numeric label with the system-value text.
                if (currentIndex6 == 0) SetValueTextCustom(currentIndex6.ToString(), RDString.Get("pauseMenu.levelDetail.narrationSystemValue"));
                break;
            }
            case PauseContentName.SpeechVolume:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                int currentIndex7 = this.contentData.currentIndex;
                // Volume is applied to Narration and saved on every press.
                Narration.SetVolume(currentIndex7);
                Persistence.SetSpeechVolume(currentIndex7);
                // Index 11 replaces the numeric label with the system-value text.
                if (currentIndex7 == 11) SetValueTextCustom(currentIndex7.ToString(), RDString.Get("pauseMenu.levelDetail.narrationSystemValue"));
                break;
            }
            case PauseContentName.NarrateDescriptions:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetNarrateDescriptions(this.contentData.CurrentBoolValue);
                // The cue sound plays on every press, changed or not, and matches the new state.
                scrConductor.PlayImmediately(this.contentData.CurrentBoolValue ? "sndNarrationDescriptionEnabled" : "sndNarrationDescriptionDisabled", 1f, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1f, 0f, false, true, false);
                break;
            case PauseContentName.NarrateSubtitles:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetNarrateSubtitles(this.contentData.CurrentBoolValue);
                scrConductor.PlayImmediately(this.contentData.CurrentBoolValue ? "sndNarrationSubtitlesEnabled" : "sndNarrationSubtitlesDisabled", 1f, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1f, 0f, false, true, false);
                break;
            case PauseContentName.LevelSelectReportPosition:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetLevelSelectReportPosition(this.contentData.currentReportPositionValue);
                break;
            case PauseContentName.OtherMenusReportPosition:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetOtherMenusReportPosition(this.contentData.currentReportPositionValue);
                break;
            case PauseContentName.ForceNarrateCustomLevels:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetForceNarrateCustomLevels(this.contentData.CurrentBoolValue);
                break;
            case PauseContentName.ForceSAPINarration:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                break;
            case PauseContentName.InputOffsetP1:
            case PauseContentName.InputOffsetP2:
            case PauseContentName.VisualOffset:
            {
                // Offsets step in whole milliseconds and are converted back to seconds, so "-25"
                // becomes -0.025. The returned key must be an integer string, or int.Parse throws.
                float num2 = (float)int.Parse(this.UpdateContentDataValue(direction, false, shiftPressed)) / 1000f;
                this.SetValueTextCustom(num2.ToString(), RDUtils.ToMilliseconds(num2));
                if (this.contentData.changedValue)
                {
                    // Only the offset for this row is replaced; then all three offsets and the
                    // latency are saved together.
                    if (this.contentData.name == PauseContentName.InputOffsetP1)
                    {
                        RDCalibration.calibration_i = num2;
                    }
                    else if (this.contentData.name == PauseContentName.InputOffsetP2)
                    {
                        RDCalibration.calibration_i_P2_internal = num2;
                    }
                    else if (this.contentData.name == PauseContentName.VisualOffset)
                    {
                        RDCalibration.calibration_v = num2;
                    }
                    Persistence.SetCalibrationValues(RDCalibration.calibration_v, RDCalibration.calibration_i, RDCalibration.calibration_i_P2_internal, RDCalibration.latency);
                    // In the editor scene, an open calibration panel is refreshed so that it shows
                    // the new offsets.
                    if (currentSceneName == "scnEditor" && editor.calibrationPanel.gameObject.activeInHierarchy)
                    {
                        editor.calibrationPanel.GetComponent<RDLevelEditor.InspectorPanel_Calibration>().UpdateUI();
                    }
                }
                break;
            }
            case PauseContentName.FrameOffsets:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool frameOffsets = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    // The live flag is toggled on a change, not set from frameOffsets; the saved
                    // value does come from frameOffsets.
                    GC.showAbsoluteOffsets = !GC.showAbsoluteOffsets;
                }
                Persistence.SetFrameOffsets(frameOffsets);
                break;
            }
            case PauseContentName.ErrorMargins:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool margins = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    // As with frame offsets, the live flag is toggled on a change while the new
                    // bool is saved.
                    GC.d_showMarginsNumerically = !GC.d_showMarginsNumerically;
                }
                Persistence.SetErrorMargins(margins);
                break;
            }
            case PauseContentName.ShowStartupWarnings:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetShowStartupWarnings(this.contentData.CurrentBoolValue);
                break;
            case PauseContentName.InstantDialogue:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool instantDialogue = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    // The debug flag follows a change at once, and the setting is saved on every
                    // press.
                    debugSettings.InstantDialogue = instantDialogue;
                }
                Persistence.SetInstantDialogue(instantDialogue);
                break;
            }
            case PauseContentName.FastMenu:
            {
                this.UpdateContentDataValue(direction, true, shiftPressed);
                bool fastMenu = this.contentData.CurrentBoolValue;
                if (this.contentData.changedValue)
                {
                    debugSettings.SkipMenuTransitions = fastMenu;
                }
                Persistence.SetFastMenu(fastMenu);
                break;
            }
            case PauseContentName.DiscordPresence:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetDiscordPresence(this.contentData.currentDiscordPresenceValue);
                // Presence is refreshed only when an instance exists.
                RDRichPresence.Instance?.UpdatePresence();
                break;
            case PauseContentName.EditorAlwaysShowTooltips:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetLevelEditorAlwaysShowTooltips(this.contentData.CurrentBoolValue);
                // editor tests false when there is no editor, so outside the editor only the saved
                // setting changes.
                if (editor && this.contentData.changedValue)
                {
                    editor.alwaysShowTooltips = this.contentData.CurrentBoolValue;
                }
                break;
            case PauseContentName.EditorUIVolume:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                if (this.contentData.changedValue)
                {
                    // Like the volume rows, this parses the label, which must therefore be an
                    // integer string.
                    this.currentEditorVolume = int.Parse(valueText.text);
                }
                Persistence.SetLevelEditorVolume(this.currentEditorVolume);
                break;
            case PauseContentName.EditorEnableUndo:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetUndoEnabled(this.contentData.CurrentBoolValue);
                if (editor && this.contentData.changedValue)
                {
                    editor.undoEnabled = this.contentData.CurrentBoolValue;
                }
                break;
            case PauseContentName.EditorEnableComments:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetCommentPlaybackEnabled(this.contentData.CurrentBoolValue);
                if (editor && this.contentData.changedValue)
                {
                    editor.commentPlaybackEnabled = this.contentData.CurrentBoolValue;
                }
                break;
            case PauseContentName.EditorWindowTab:
                this.UpdateContentDataValue(direction, true, shiftPressed);
                Persistence.SetWindowTabEnabled(this.contentData.CurrentBoolValue);
                if (editor && this.contentData.changedValue)
                {
                    editor.TryHideWindowTab();
                }
                break;
            default:
                // Unhandled names only log; the shared steps below still run.
                Debug.Log("contentData.name not found or set, check data: " + this.gameObject.name);
                break;
        }
        // In the audio categories, a real change reapplies all volumes and plays a preview for
        // this setting, so the result is heard at once.
        if (this.pauseMenu.currentMode.CurrentCategory.modeName == PauseModeName.AudioSettings || this.pauseMenu.currentMode.CurrentCategory.modeName == PauseModeName.AdvancedAudioSettings)
        {
            if (this.contentData.changedValue)
            {
                scrGameManager.ApplyLoadedVolumes();
                PauseMenuAudioPreview.PlayPreviewAudio(this.contentData.name, "");
            }
        }
        PauseMenuMode.CheckCJKText(this.valueText);
        // The tick's pitch rises with position: IndexPercentage 0 gives 0.5, 0.5 gives 0.75 and 1
        // gives 1. Outside 0 to 1, a bool row that is false gets 0.5 and anything else gets 1.
        float indexPcnt = 1f;
        float indexPercentage = this.contentData.IndexPercentage;
        if (0f <= indexPercentage && indexPercentage <= 1f)
        {
            indexPcnt = Mathf.Lerp(0.5f, 1f, indexPercentage);
        }
        else if (this.contentData.valueType == PauseContentValueType.Bool && !this.contentData.CurrentBoolValue)
        {
            indexPcnt = 0.5f;
        }
        scrConductor.PlayImmediately("sndPagerValue", 1f, RDUtils.GetMixerGroup("PauseMenu"), indexPcnt, 0f, false, true, false);
        string detailTitle = "pauseMenu.levelDetail." + this.contentData.name.ToString();
        // Window movement uses a separate detail text when console-style movement is in use.
        if (this.contentData.name == PauseContentName.WindowMovement && PauseMenuContentData.usesConsoleWindowMovement) detailTitle = detailTitle + "Console";
        string detailLabel = RDString.Get(detailTitle);
        string detailValue = this.pauseMenu.GetSettingDetailValue(this.contentData, this);
        // The detail panel gets the localized title, this row's detail value and whether
        // confirmation is pending.
        this.pauseMenu.UpdateLevelDetail(detailLabel, detailValue, this.contentData.needsConfirmation);
        string narrationOverride = null;
        NarrationActionName[] narrationActions;
        // A row that needs confirmation adds a confirm action first and overrides the narration
        // with the press-to-confirm prompt.
        if (this.contentData.needsConfirmation)
        {
            narrationActions = new NarrationActionName[]
            {
                NarrationActionName.ToConfirm, NarrationActionName.ToChangeHorizontal, NarrationActionName.ToGoBack
            };
            narrationOverride = RDString.Get("pauseMenu.levelDetail.pressToConfirm");
        }
        else
        {
            narrationActions = new NarrationActionName[]
            {
                NarrationActionName.ToChangeHorizontal, NarrationActionName.ToGoBack
            };
        }
        // When the option detail is shown, the detail value is spoken with its color tags removed;
        // otherwise the plain label is spoken.
        Narration.Say(this.pauseMenu.usingOptionDetail ? RDUtils.RemoveRichTextColorTags(detailValue) : this.valueText.text, NarrationCategory.Navigation, -1, -1, ElementType.None, null, narrationOverride, false, narrationActions);
        if (this.contentData.changedValue)
        {
            // Only a real change animates. The arrow on the pressed side moves 2 units along its
            // direction and back, as two 0.05 s yoyo loops on unscaled time, so it still moves
            // while the game is paused.
            PauseModeContentArrows.Arrow arrow = (direction == 1) ? this.rightArrow : this.leftArrow;
            // DOKill(true) completes any running nudge first, so rapid presses restart from the
            // resting position instead of drifting.
            arrow.rect.DOKill(true);
            arrow.rect.DOAnchorPosX(arrow.startPos.x + 2f * (float)arrow.direction, 0.05f, false).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear).SetUpdate(true);
            // Arrow visibility is refreshed after a change, except for Fullscreen.
            if (this.contentData.name != PauseContentName.Fullscreen)
            {
                this.rightArrow.rect.gameObject.SetActive(this.contentData.CanChangeRight());
                this.leftArrow.rect.gameObject.SetActive(this.contentData.CanChangeLeft());
            }
        }
    }
    private string UpdateContentDataValue(int direction, bool set = true, bool shiftPressed = false)
    {
        bool resetOnLock;
        // contentData picks the next value, taking shiftPressed into account, and returns its key;
        // the out flag decides whether SetValueText localizes it.
        this.valueKey = this.contentData.ChangeValue(direction, shiftPressed, out resetOnLock);
        // With set false the caller formats the label itself; valueKey is still updated and
        // returned either way.
        if (set) this.SetValueText(this.valueKey, resetOnLock);
        return this.valueKey;
    }
    void IPointerDownHandler.OnPointerDown(PointerEventData data)
    {
        Vector2 vector;
        // Converts the press to local coordinates through the pause menu camera. x is measured
        // from the pivot, so the bounds below match the row's edges only when the pivot sits on
        // the left side.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, data.position, this.pauseMenu.pauseMenuCamera, out vector);
        // For a row 200 units wide, x of 190 or more is a right press, x of 10 or less is a left
        // press, and anything between is ignored.
        int num = (vector.x >= this.rectTransform.sizeDelta.x - arrowWidth) ? 1 : ((vector.x <= arrowWidth) ? -1 : 0);
        if (num == 0)
        {
            return;
        }
        // Marks the row so a later Initialize neither rebinds nor relabels it.
        this.skipNextInitialize = true;
        // Either Shift key held down is passed through as shiftPressed to the value step.
        this.ChangeContentValue(num, (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)));
    }

    // Nested Types
    [Serializable]
    public struct Arrow
    {
        /// <summary>
        /// The arrow's graphic, which is shown, hidden and nudged by ChangeContentValue.
        /// </summary>
        public RectTransform rect;
        /// <summary>
        /// Sign of the nudge, expected to be 1 or -1; it multiplies the 2-unit offset.
        /// </summary>
        public int direction;
        /// <summary>
        /// Resting anchored position the nudge starts from. It is not read from rect, so it must
        /// match the arrow's layout.
        /// </summary>
        public Vector2 startPos;
    }
}
