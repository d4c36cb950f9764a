/*
 * Plays a character through a CustomAnimation component, choosing clips by expression name. Setup
 * takes clip data from the level's custom characters or the shared baseCharacterAnimations table,
 * and hooks completion and per-frame callbacks only on its first run. Clips can carry "name:param"
 * events that change the prefix, the character or the expression. PlayExpression maps standard
 * names through the overrides and the prefix before playing. OnBeat and OnCustomAnimEnd keep loops
 * and idle poses aligned with the conductor.
 */
using System.Collections.Generic;
using System;
using ADOFAI;
using UnityEngine;

public class scrChar : Entity
{
    /// <summary>
    /// Lookup for Named, emptied by FlushCharacters. A missing name makes Named's indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<string, scrChar> namedCharacters = new Dictionary<string, scrChar>();

    public string charName;

    public Character character;

    [NonSerialized]
    public int possessed = 0;

    //basically stops the character from automatically changing animation
    [NonSerialized]
    public bool keepAnimation = false;

    [NonSerialized]
    public bool noHappy = false;

    [NonSerialized]
    public bool noMiss = false;

    /// <summary>
    /// When set, OnBeat only counts beats, and PlayExpression won't replace a running happy, barely
    /// or missed clip early.
    /// </summary>
    [NonSerialized]
    public bool noBeat = false;

    [NonSerialized]
    public bool noBeep = false;

    /// <summary>
    /// Targets used by ExpressionOverride for the six standard names. ResetExpressions restores
    /// these defaults.
    /// </summary>
    public string neutralAnimName = "neutral";
    public string barelyAnimName = "barely";
    public string missedAnimName = "missed";
    public string happyAnimName = "happy";
    public string beepAnimName = "beep";
    public string prehitAnimName = "prehit";
    /// <summary>
    /// Joined with '_' in front of the expression in PlayExpression. For example, prefix "sad"
    /// turns "happy" into "sad_happy".
    /// </summary>
    public string expressionPrefix = "";

    /// <summary>
    /// Frames per beat used when a clip's fps is not positive.
    /// </summary>
    public const float DefaultFramesPerBeat = 4f;

    public static Dictionary<Character, CustomAnimationData> baseCharacterAnimations;

    /// <summary>
    /// Reset by PlayExpression and raised each beat. A still clip reverts to neutral on its third
    /// beat.
    /// </summary>
    private int beatsOnThisExpression = 0;
    
    /// <summary>
    /// Lets Start skip Setup when Create already ran it, and keeps callbacks from being added
    /// twice.
    /// </summary>
    private bool setup;
    
    public CustomAnimation customAnimation;
    
    private void Start()
    {
        if (!setup)
        {
            Setup(character);
        }
    }
    
    public void Setup(Character character, string expression = "neutral", string customCharacterName = null)
    {
        Setup();

        var currentLevel = scnGame.instance?.currentLevel;
        
        // A custom name the level doesn't define falls back to Samurai. The custom path needs a
        // current level.
        if (character == Character.Custom && customCharacterName != null && !currentLevel.customCharacterData.ContainsKey(customCharacterName))
        {
            character = Character.Samurai;
        }

        this.character = character;

        customAnimation.data = character == Character.Custom
            ? currentLevel.customCharacterData[customCharacterName]
            : baseCharacterAnimations[character];

        if (!setup)
        {
            // Subscribed only on the first Setup, because ChangeCharacter calls Setup again.
            customAnimation.onAnimationCompleted += OnCustomAnimEnd;
            customAnimation.onAnimationCompleted += DoAnimationCompletedEvent;
            customAnimation.onClipFrameUpdate += DoAnimationFrameEvent;
        }
        customAnimation.enabled = true;

        // just run the PlayExpression code to set the initial idle anim
        PlayExpression(expression);

        setup = true;
    }

    private void DoAnimationFrameEvent(CustomAnimation animation, CustomAnimationClip clip, int frame)
    {
        if (clip.frameEvents.TryGetValue(frame, out var eventInfo))
            DoAnimationEvent(eventInfo);
    }

    private void DoAnimationCompletedEvent(CustomAnimation animation, CustomAnimationClip clip)
    {
        DoAnimationEvent(clip.endEvent);
    }

    private void DoAnimationEvent(string eventInfo)
    {
        // Spaces are stripped before splitting on ':'. For example, "playClip: wave" gives
        // funcName playClip and param wave. Unrecognised names do nothing.
        if (RDUtils.IsNullOrEmpty(eventInfo)) return;

        eventInfo = RDUtils.TrimAllSpaces(eventInfo);
        var parts = eventInfo.Split(':');

        var funcName = parts[0];
        var param = parts.Length > 1 ? parts[1] : "";

        if (funcName == "changeExpressionPrefix")
        {
            expressionPrefix = param;
            return;
        }

        if (funcName == "changeCharacter")
        {
            // Enum.Parse throws for a name that isn't a Character member.
            var character = Enum.Parse<Character>(param);
            ChangeCharacter(character);
            return;
        }

        if (funcName == "playClip")
        {
            // playClip bypasses the overrides, while playExpression below applies them.
            PlayExpression(param, true);
            return;
        }

        if (funcName == "playExpression")
        {
            PlayExpression(param);
        }

        return;
    }

    public void ResetExpressions()
    {
        // reset expression name overrides
        neutralAnimName = "neutral";
        barelyAnimName = "barely";
        missedAnimName = "missed";
        happyAnimName = "happy";
        beepAnimName = "beep";
        prehitAnimName = "prehit";

        expressionPrefix = "";

        PlayExpression("neutral");
    }

    public void ChangeCharacter(Character newChar, string customName = null)
    {
        ResetExpressions();

        // && binds tighter than ||, so the change is skipped for the same built-in character, or
        // for a custom one whose clip data name matches. Expressions are reset even then.
        if (character != Character.Custom &&
            newChar == character ||
            character == Character.Custom && customName == customAnimation.data.name)
        {
            return;
        }

        Setup(newChar, customCharacterName: customName);
        charName = newChar.ToString();
    }

    public override void OnBeat()
    {
        beatsOnThisExpression++;

        if (noBeat) return;

        var clip = customAnimation.currentClip;
        if (clip == null) return;

        // Loop-on-beat clips restart on the beat. Otherwise a still clip (fps 0) returns to
        // neutral on the third beat after it started.
        if (customAnimation.isLoopOnBeat)
        {
            // restart the animation at the right time for loop on beat-enabled animations
            float fps = clip.fps <= 0 ? DefaultFramesPerBeat : clip.fps;
            // fps is frames per beat, so dividing by the visual crotchet (seconds per beat) gives
            // frames per second. For example, 4 frames per beat at 0.5 s gives 8.
            float playFps = fps / conductor.visualCrotchet;

            if (customAnimation.clipFrame >= clip.frames.Length - 1)
            {
                // The restart point is the loop start frame converted to seconds. For example,
                // frame 2 at 8 fps gives 0.25 s.
                var startTime = clip.loopStart * 1f / playFps;

                customAnimation.Play(clip.name, startTime, playFps);
            }
        }
        else if (clip.fps == 0 && beatsOnThisExpression == 3)
        {
            // disable a no-animation expression that waits a set # of beats
            PlayExpression("neutral");
        }
    }

    /// <summary>
    /// The override runs first, then the prefix, unless alreadyPrefixed. keepAnimation blocks
    /// playback unless ignoreKeep is set. time starts the clip partway in.
    /// </summary>
    public void PlayExpression(string expression, bool disableOverride = false, bool ignoreKeep = false,
        float speedMultiplier = 1f, bool alreadyPrefixed = false, float time = 0f)
    {
        // run the expression through the override, otherwise keep the expression
        if (!disableOverride)
        {
            expression = ExpressionOverride(expression);
        }

        if (!alreadyPrefixed && !RDUtils.IsNullOrEmpty(expressionPrefix))
        {
            expression = string.Join('_', expressionPrefix, expression);
        }

        if (expression == "") return;

        // don't play the animation if the character has 'keepAnimation' enabled
        if (keepAnimation && !ignoreKeep)
        {
            return;
        }

        // Under noBeat, a happy, barely or missed clip is replaced by anything other than neutral
        // only if there is no current clip or the clip is still, and it has lasted at least 3
        // beats.
        if (
            noBeat && expression != neutralAnimName &&
            (IsCurrentExpression("happy") || IsCurrentExpression("barely") || IsCurrentExpression("missed"))
            && !customAnimation.isLoopOnBeat)
        {
            var currentClip = customAnimation.currentClip;

            if (currentClip != null && currentClip.fps != 0 || beatsOnThisExpression < 3)
                return;
        }

        var customAnimations = customAnimation.data.clips;
        if (ExpressionExists(expression, disableOverride))
        {
            var custom = customAnimations[expression];
            customAnimation.PlayFromClip(custom, 1, 0, time);
        }
        else
        {
            printe($"animation for custom character {expression} was not found");
        }

        // The counter restarts even when the clip was missing.
        beatsOnThisExpression = 0;
    }

    public bool ExpressionExists(string expression, bool disableOverride = false)
    {
        // run the expression through the override, otherwise keep the expression
        if (!disableOverride)
        {
            expression = ExpressionOverride(expression);
        }

        return customAnimation.data.clips.ContainsKey(expression);
    }

    /// <summary>
    /// Returns null when no clip matches the resolved name.
    /// </summary>
    public CustomAnimationClip GetCustomExpression(string expression, bool disableOverride = false)
    {
        // run the expression through the override, otherwise keep the expression
        if (!disableOverride)
        {
            expression = ExpressionOverride(expression);
        }

        var customAnimations = customAnimation.data.clips;
        CustomAnimationClip anim = null;
        if (customAnimations.ContainsKey(expression))
        {
            anim = customAnimations[expression];
        }

        return anim;
    }

    /// <summary>
    /// Compares the current clip's name with the overridden name. No prefix is applied here.
    /// </summary>
    public bool IsCurrentExpression(string expression, bool disableOverride = false)
    {
        // run the expression through the override, otherwise keep the expression
        string ex = expression;
        if (!disableOverride)
        {
            ex = ExpressionOverride(expression);
        }

        return customAnimation.currentClip.name == ex;
    }

    public string ExpressionOverride(string expression)
    {
        return expression switch
        {
            "neutral" => neutralAnimName,
            "barely" => barelyAnimName,
            "missed" => missedAnimName,
            "happy" => happyAnimName,
            "beep" => beepAnimName,
            "prehit" => prehitAnimName,
            _ => expression
        };
    }

    // for oneshot custom animations that make the character go back into the neutral pose
    public void OnCustomAnimEnd(CustomAnimation animation, CustomAnimationClip clip)
    {
        // Compares against the literal "neutral", not the overridden neutral name.
        if (customAnimation.currentClip.name != "neutral" && !customAnimation.isLoopOnBeat)
        {
            if (!customAnimation.data.clips.TryGetValue("neutral", out var clipAsset))
            {
                return;
            }
            
            var frameCount = clipAsset.frames.Length;
            var fps = clipAsset.fps > 0 ? clipAsset.fps : DefaultFramesPerBeat;
            // Restarts neutral where its loop would be had it run since beat 0. The clip length is
            // rounded up to whole beats: for example, 10 frames at 4 per beat gives 3 beats, and
            // at currentBeat 7.5 playback starts 1.5 beats (times crotchet) in.
            int beats = Mathf.CeilToInt(frameCount / fps);
            float seconds = conductor.currentBeat % beats * conductor.crotchet;

            PlayExpression("neutral", time: seconds);
        }
    }

    public static scrChar Named(string name)
    {
        return namedCharacters[name];
    }

    public static void FlushCharacters()
    {
        namedCharacters.Clear();
    }
    
    /// <summary>
    /// Builds an object with its own material instance, a mesh filter, this component and a
    /// CustomAnimation. Setup then runs here, so Start's guard skips a second setup.
    /// </summary>
    public static scrChar Create(Character character, string expression = "neutral")
    {
        var charObj = new GameObject();
        charObj.name = character.ToString();
        var renderer = charObj.AddComponent<MeshRenderer>();
        
        renderer.material = UnityEngine.Object.Instantiate(RDConstants.data.RDSpriteMaterial);
        charObj.AddComponent<MeshFilter>();
        
        var spriteComponent = charObj.AddComponent<scrChar>();
        spriteComponent.customAnimation = charObj.AddComponent<CustomAnimation>();
        spriteComponent.shaderDataToUse = RDBase.Vfx.globalShaderData;
        
        spriteComponent.Setup(character, expression);
        
        return spriteComponent;
    }
}
