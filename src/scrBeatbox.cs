/*
 * Drives one beatbox cell of a classic row. Each RefreshPulseStatus scans the game's beats for
 * live BeatClassic beats on this row, then pulses the cell, starts a held roll, flashes its X
 * overlay, or flattens it back. State persists between refreshes through numOfPulsesOnBeatbox and
 * the current animator clip, which the isPulsed and isAFlattenableClip properties read back.
 * Banana bends animate the sprite curve through bendTween. SetBeatSkip and SetSynco switch the X
 * overlay (beatSkip) and synco mode, and CheckXState reads the overlay back. Setup must run first,
 * since it assigns ent, renderer and the animation-completed callbacks.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class scrBeatbox : Entity
{
    private const string PulseUpArrowAnim = "pulseUpArrow";
    private const string PulseDownArrowAnim = "pulseDownArrow";
    private const string DieUpArrowAnim = "dieUpArrow";
    private const string DieDownArrowAnim = "dieDownArrow";
    private const string PulseInstantAnim = "pulseInstant";
    private const string PulseInstantDoubleAnim = "pulseInstantDouble";
    private const string PulseInstantTripleAnim = "pulseInstantTriple";
    private const string HoldAnim = "hold";
    private const string ReleaseAnim = "release";
    private const string DieAnim = "die";
    private const string FlatAnim = "flat";
    private const string XOnAnim = "X_on";
    private const string XOffAnim = "X_off";
    private const string XGapAnim = "X_gap";
    private const string XGapToOnAnim = "X_gap_to_on";
    private const string XGapToOffAnim = "X_gap_to_off";
    private const string XOnToGapAnim = "X_on_to_gap";
    private const string SyncoAnim = "synco";
    private const string SyncoOnAnim = "synco_on";
    private const string SyncoOffAnim = "synco_off";
    
    public Entity beatSkip; // refers to the child beatboxX object, used for skipping beats

    // used for bend pull animations
    [NonSerialized]
    public Beat theBeatThatPulsedMe;

    private const float pulseDelay = 0f;
    /// <summary>
    /// Bend limits in sprite curve units. Pulls tween toward minBend and releases toward maxBend,
    /// and each is multiplied by flipX, so a flipped cell bends to the opposite side.
    /// </summary>
    private const float maxBend = 8f;
    private const float minBend = -8f;
    
    
    /// <summary>
    /// Zero-based position in the row. Beats report currentBeatbox one-based, so RefreshPulseStatus
    /// compares it with index + 1, but it indexes beatboxStatuses with index directly.
    /// </summary>
    [NonSerialized]
    public int index;

    /// <summary>
    /// When set, OnNewBar destroys this cell's GameObject at the next bar.
    /// </summary>
    [NonSerialized]
    public bool removeOnNextBar;

    /// <summary>
    /// Visual state of the X overlay. CheckXState derives it from beatSkip's current clip instead
    /// of storing it.
    /// </summary>
    public enum XState
    {
        On,
        Off,
        Gap
    }

    [NonSerialized]
    public bool animate;

    /// <summary>
    /// Cleared in Update and set at the end of RefreshPulseStatus, so it reads true only if a
    /// refresh ran since this object's last Update.
    /// </summary>
    [NonSerialized]
    public bool beatboxRefreshedThisFrame = false;

    /// <summary>
    /// Chooses the pulse clip. '-', 'b' and 'r' play the instant clips, and 'b' or 'r' also add a
    /// banana pull or release. 'u' and 'd' play the up or down arrow clips. Any other character
    /// plays no pulse clip.
    /// </summary>
    [NonSerialized]
    public char pulseMode = '-';

    /// <summary>
    /// LateUpdate sends shine minus index to the material, so each cell receives the same value
    /// offset by its position.
    /// </summary>
    [NonSerialized]
    public float shine;

    // for the beatbox material's smoke
    private Renderer renderer;
    private const string SmokeTextureShaderProperty = "_SmokeTexture";
    public const string ShineShaderProperty = "_Shine";

    private int rowID;
    private RowEntity ent;

    /// <summary>
    /// Pulse count from the previous refresh. Comparing it with the new count decides whether an
    /// already-pulsed cell replays its pulse.
    /// </summary>
    private int numOfPulsesOnBeatbox = 0;

    private bool isSynco = false;

    private bool isBendPull = false;
    private bool isBendRelease = false;
    private Tween bendTween = null;

    private Tween arrowFlashTween;
    private Tween arrowSpeedTween;
    /// <summary>
    /// Clips that Flatten replaces with the plain die clip. Arrow pulses are left out because they
    /// have their own die clips.
    /// </summary>
    private bool isAFlattenableClip => IsCurrentEntityClip(PulseInstantAnim)
                                       || IsCurrentEntityClip(PulseInstantDoubleAnim)
                                       || IsCurrentEntityClip(PulseInstantTripleAnim)
                                       || IsCurrentEntityClip(HoldAnim)
                                       || IsCurrentEntityClip(ReleaseAnim);
    private bool isPulsed => isAFlattenableClip
                             || IsCurrentEntityClip(PulseDownArrowAnim)
                             || IsCurrentEntityClip(PulseUpArrowAnim);

    private bool isRollingAnim => IsCurrentEntityClip(HoldAnim);

    /// <summary>
    /// Reads and writes the sprite's curve, so every bend tween reshapes the cell through this
    /// property.
    /// </summary>
    private float Bend {
        get => sprite.curve;
        set => sprite.Bend(value);
    }

    public void Setup(int index, int rowID, bool animate, RowEntity ent)
    {
        Setup();
        this.rowID = rowID;
        this.animate = animate;
        this.ent = ent;
        this.index = index;
        // Starts flat, then hooks completion callbacks so die and transition clips can hand off to
        // a resting clip.
        PlayAnim(FlatAnim, true);
        animator.AnimationCompleted = OnAnimEnd;

        beatSkip.animator.AnimationCompleted = OnBeatSkipAnimEnd;
        theBeatThatPulsedMe = null;

        // Both animators use the Conductor delta-time style rather than the default.
        animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.Conductor;
        beatSkip.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.Conductor;



        // get the material for the beatbox smoke
        renderer = GetComponent<Renderer>();
        renderer.material.SetTexture(SmokeTextureShaderProperty, gc.beatboxSmokeTexture);
        
        UpdateSpriteColor();
    }

    private void Update()
    {
        if (!ent) return;
        beatboxRefreshedThisFrame = false;
        // Time is wrapped with % 1 so the factor stays between 0 and 1 before scaling by the smoke
        // speed. For example, at 3.25 s with speed (2, 0) the offset is (0.5, 0).
        Vector2 beatboxSmokeOffset = new Vector2(Time.timeSinceLevelLoad % 1f * gc.beatboxSmokeSpeed.x, Time.timeSinceLevelLoad % 1f * gc.beatboxSmokeSpeed.y);
        renderer.material.SetTextureOffset(SmokeTextureShaderProperty, beatboxSmokeOffset);
    }
    
    // Use this method for beatbox pulsing LOGIC
    public void RefreshPulseStatus()
    {
        // The normal pulse flag, the roll flag and the count are filled by the loop below.
        // _thisBeat ends as the last matching beat in game.beats.
        bool shouldPulseNormalBeatbox = false;
        bool shouldPulseRoll = false;
        bool forcePulse = false;
        BeatClassic _thisBeat = null;
        int _numOfPulses = 0;
        
        // this loops through every beat on this row
        // at the end of the looping, the two bools indicating pulse/die status are now correct
        foreach (var beat in game.beats)
        {
            var beatClassic = beat as BeatClassic;
            
            // only pulse the beatbox if the beat's current beatbox number is on this beatbox
            if (beatClassic != null && !beatClassic.dead && beatClassic.rowID == rowID)
            {
                
                // A value of -1 means the beat is not sitting on a single beatbox. Such a beat can
                // only contribute a roll, through its per-beatbox status.
                if (beatClassic.currentBeatbox != -1)
                {
                    if (beatClassic.currentBeatbox == index + 1)
                    {
                        _thisBeat = beatClassic;
                        shouldPulseNormalBeatbox = true;
                        _numOfPulses++;
                        // A beat that just pulsed forces a replay even when the pulse count is
                        // unchanged.
                        if (beatClassic.justPulsed) forcePulse = true;
                    }
                }
                else
                {
                    if (beatClassic.beatboxStatuses[index] == BeatboxStatus.Rolling)
                    {
                        shouldPulseRoll = true;
                    }
                }
            }
        }

        // When only a roll applies, _thisBeat stays null and the roll path never reads it.
        if (shouldPulseNormalBeatbox || shouldPulseRoll)
        {
            PulseOrXPulseOrRoll(_thisBeat, shouldPulseRoll, _numOfPulses, forcePulse);
        }
        else if (isPulsed)
        {
            // With no beat here, any pulsed clip is turned into its die clip.
            Flatten();
        }

        // Stored only after pulsing, so PulseOrXPulseOrRoll can still compare the new count with
        // the previous one.
        numOfPulsesOnBeatbox = _numOfPulses;
        
        beatboxRefreshedThisFrame = true;
        
        
    }

    /// <summary>
    /// Plays whichever reaction fits the cell's state. With the X off and no synco, it plays a
    /// pulse or roll plus banana bend. With the X on or in gap, it flashes the X. In synco mode, it
    /// flashes the arrow and speeds it up.
    /// </summary>
    public void PulseOrXPulseOrRoll(Beat beat, bool roll, int _numOfPulses, bool forcePulse = false)
    {
        var beatClassic = beat as BeatClassic;

        // Does nothing when the player drives the seventh beat and the beat is at array position
        // 6.
        if (beat != null && beat.playerDrives7thBeat && beatClassic.currentActivatedArrayPosition == 6) return;
        
        ent.SwitchRowTypeAppearance(RowType.Classic);
        
        game.hitStripManager.PingRow(ent.row);

        // if "X" is off for this beatbox, then pulse it, otherwise, X the beat off
        bool isOff = CheckXState() == XState.Off;
        // Pulses only when the X is off and synco is not shown. Otherwise one of the branches
        // below reacts instead.
        if (isOff && !isSynco)
        {
            // just kinda like flash the row white and make yellow squiqqle
            ent.heart.Beat(true);

            // if the beat to play is a roll, then do roll things
            if (roll)
            {
                // A roll already on the hold clip is left running, so repeated refreshes don't
                // restart it.
                if (!isRollingAnim)
                {
                    PlayAnim(HoldAnim, true);
                }
            }
            // if not, do normal pulse things
            else
            {
                    // Without doublePulse, only a rise in count forces a replay; with doublePulse,
                    // any change does. For example, previous 1 and now 2 forces a replay in both
                    // modes, while previous 2 and now 1 forces one only under doublePulse.
                    bool shouldForcePulse = _numOfPulses > numOfPulsesOnBeatbox && !game.currentLevel.doublePulse
                                            || _numOfPulses != numOfPulsesOnBeatbox && game.currentLevel.doublePulse;
                // Also replays when the cell is flat or currently rolling, or when the beat just
                // pulsed.
                if ((!isPulsed || isRollingAnim) || shouldForcePulse || forcePulse) {
                    if (pulseMode == '-' || pulseMode == 'b' || pulseMode == 'r')
                    {
                        // Double and triple clips appear only under doublePulse. Otherwise a
                        // single instant clip plays whatever the count.
                        if (_numOfPulses <= 1 || !game.currentLevel.doublePulse)
                        {
                            PlayAnim(PulseInstantAnim, true);
                            
                            // handle bananas
                            if (!game.currentLevel.noBananaBeats)
                            {

                                // Flags are reset on each pulse, so Flatten only tweens the bend
                                // back when this pulse bent.
                                isBendPull = isBendRelease = false;

                                bool isQuick = false;
                                int flipX = 1; // Flip the banana animation if the subsequent beat is on an earlier beatbox
                                int pos = beatClassic.currentActivatedArrayPosition;


                                // A negative position means no activated beat, so neither a bend
                                // nor a flip is chosen, and pulseMode 'b' or 'r' has no effect
                                // either.
                                if (beatClassic.currentActivatedArrayPosition >= 0)
                                {

                                    // The bend is mirrored when this beat's beatbox number is
                                    // lower than the previous beat's.
                                    if (pos > 0 && beatClassic.beats[pos].beatboxNumber < beatClassic.beats[pos - 1].beatboxNumber)
                                        flipX = -1;

                                    var bend = beatClassic.beats[pos].bend;

                                    if (bend == BananaBend.Pull)
                                    {
                                        isBendPull = true;
                                    }
                                    else if (bend == BananaBend.PullLittle)
                                    {
                                        isBendPull = true;
                                        isQuick = true;
                                    }
                                    else if (bend == BananaBend.Release)
                                    {
                                        isBendRelease = true;
                                    }
                                    else if (bend == BananaBend.ReleaseNoSpring)
                                    {
                                        isBendRelease = true;
                                        isQuick = true;
                                    }

                                    // These add a pull or release on top of the beat's own bend.
                                    // When both flags end up set, the pull branch below wins.
                                    if (pulseMode == 'b') isBendPull = true;
                                    if (pulseMode == 'r') isBendRelease = true;
                                }

                                if (isBendPull || isBendRelease)
                                {
                                    // The earlier tween is killed so two tweens don't write Bend
                                    // at once.
                                    bendTween?.Kill();

                                    // timeToNextBeat caps the bend duration so it ends by the next
                                    // beat. For example, 0.4 against a maximum of 0.6 gives 0.4.
                                    var bpm = (float) beatClassic.beats[pos].timeToNextBeat;

                                    if (isBendPull)
                                    {
                                        var duration = Mathf.Min(bpm, gc.bananaPullMaxDuration);
                                        // Getter and setter both multiply by flipX (±1, which is
                                        // its own inverse). The tween therefore runs in unflipped
                                        // space toward -8, and a flipped cell ends at +8. The
                                        // start is delayed by a fraction of the duration.
                                        bendTween = DOTween.To(() => Bend * flipX, x => Bend = x * flipX, minBend, duration)
                                            .SetEase(isQuick ? gc.beatPullQuick : gc.beatPull)
                                            .SetDelay(duration * gc.bananaBeatboxDelay)
                                            .SetUpdate(true);
                                    }
                                    else
                                    {
                                        // Releases run immediately toward +8 (or -8 when flipped),
                                        // and the no-spring variant uses its own cap and ease.
                                        var duration = Mathf.Min(bpm, isQuick ? gc.bananaReleaseNoSpringMaxDuration : gc.bananaReleaseMaxDuration);
                                        bendTween = DOTween.To(() => Bend * flipX, x => Bend = x * flipX, maxBend, duration)
                                            .SetEase(isQuick ? gc.beatReleaseNoSpring : gc.beatRelease)
                                            .SetUpdate(true);
                                    }
                                }
                            }
                        }
                        else if (_numOfPulses == 2)
                        {
                            PlayAnim(PulseInstantDoubleAnim, true);
                        }
                        else
                        {
                            PlayAnim(PulseInstantTripleAnim, true);
                        }
                        
                    }

                    else if (pulseMode == 'u')
                    {
                        PlayAnim(PulseUpArrowAnim, true);
                    }

                    else if (pulseMode == 'd')
                    {
                        PlayAnim(PulseDownArrowAnim, true);
                    }
                }
            }

            // Queues a VFX pulse report for this room with a .03 timer, passing the one-based cell
            // number. The sprite check skips the report if the sprite has gone before the timer
            // runs.
            Timer.Add(() =>
            {
                if (sprite != null)
                {
                    RDBase.Vfx.rooms[ent.row.room].BeatboxPulsed(sprite.transform.position, index + 1);
                }
            }, .03f, true);


        }

        // to run xpulse stuff if the "x" is not off
        if (!isOff)
        {
            // Existing tweens on the X sprite are killed before it is stretched to 1.5 on Y and
            // eased back to 1 over 0.3 s. Rapid hits therefore restart the bounce from the same
            // stretch.
            var beatboxXSprite = beatSkip.sprite;
            if (beatboxXSprite != null)
            {
                Timer.Add(() => SpriteFX.Flash(beatboxXSprite, 1f, 0.5f), 0, true);
                beatboxXSprite.DOKill();
                beatboxXSprite.ScaleY(1.5f);
                RDUtils.DOScaleXY(beatboxXSprite, 1f, 0.3f)
                    .SetEase(Ease.OutCubic).SetUpdate(true);
            }
            else
            {
                printem("beatboxSprite es null");
            }
        }

        if (isSynco && beatClassic != null)
        {
            var syncoSprite = sprite;
            if (syncoSprite != null)
            {
                // Uses the time to the next beat so the arrow's delayed flash and slow-down start
                // there. It needs a valid currentActivatedArrayPosition.
                var syncoDelay = beatClassic.beats[beatClassic.currentActivatedArrayPosition].timeToNextBeat;
                syncoSprite.DOKill();
                ArrowPulseAnimation(syncoSprite, (float) syncoDelay);
            }
            else
            {
                printem("synco arrow sprite es null");
            }


        }
    }

    /// <summary>
    /// Replaces any running bend tween with one that moves the curve to amount over duration.
    /// </summary>
    public void TweenBend(float amount, float duration, Ease ease)
    {
        bendTween?.Kill();
        bendTween = DOTween.To(() => Bend, x => Bend = x, amount, duration).SetEase(ease)
            .SetUpdate(true).Done();
    }
    /// <summary>
    /// Triples the current clip's rate at once, then after duration eases it back over 0.5 s while
    /// flash tweens light the arrow. The base rate comes from CurrentClip.fps, the clip's own rate
    /// rather than the animator's current ClipFps, so a restart mid-tween doesn't stack the
    /// speed-up.
    /// </summary>
    public void ArrowPulseAnimation(tk2dSprite syncoSprite, float duration)
    {
        arrowFlashTween?.Kill();
        arrowSpeedTween?.Kill();

        arrowFlashTween = DOTween.To(() => { return syncoSprite.flash; },
            x => { syncoSprite.flash = x; }, 0.7f, 0.1f);
        Timer.Add(() => SpriteFX.Flash(syncoSprite, 0.5f, 0.7f).OnStart(() => printem("flash start"))
            .OnComplete(() => printem("flash complete")), 0 + duration, true);

        float origAnimFps = animator.CurrentClip.fps;
        animator.ClipFps = origAnimFps * 3;
        arrowSpeedTween = DOTween.To(() => { return animator.ClipFps; }, x => { animator.ClipFps = x; },
            origAnimFps, 0.5f).SetEase(Ease.OutQuad).Pause().SetDelay(duration).Play();
    }

    /// <summary>
    /// Eases any bend back to 0 over 0.1 s, then plays the die clip matching the current pulse.
    /// OnAnimEnd later turns that die clip into the flat or synco resting clip.
    /// </summary>
    public void Flatten()
    {
        if (isBendPull || isBendRelease)
        {
            bendTween = DOTween.To(() => Bend, x => Bend = x, 0, 0.1f)
                .SetEase(Ease.OutExpo)
                .SetUpdate(true);
        }

        if (isAFlattenableClip)
            PlayAnim(DieAnim, true);
        else if (IsCurrentEntityClip(PulseUpArrowAnim))
            PlayAnim(DieUpArrowAnim, true);
        else if (IsCurrentEntityClip(PulseDownArrowAnim))
            PlayAnim(DieDownArrowAnim, true);
    }

    /// <summary>
    /// After a die clip or the synco_on transition finishes, the cell settles into synco if synco
    /// is shown, otherwise flat.
    /// </summary>
    public void OnAnimEnd(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        if (IsCurrentEntityClip(DieAnim) ||
            IsCurrentEntityClip(DieDownArrowAnim) ||
            IsCurrentEntityClip(DieUpArrowAnim) ||
            IsCurrentEntityClip(SyncoOnAnim))
            PlayAnim(isSynco ? SyncoAnim : FlatAnim, true);
    }

    public void OnBeatSkipAnimEnd(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        // The X child is hidden only once an off transition has finished.
        if (beatSkip.IsCurrentEntityClip(XOffAnim) || beatSkip.IsCurrentEntityClip(XGapToOffAnim)) beatSkip.visible = false;
    }

    /// <summary>
    /// When shouldPulse is false, the X is shown: off goes to X_on (or X_gap under synco), gap goes
    /// to on without synco, and on goes to gap with synco. When it is true, the X is removed
    /// through X_off or X_gap_to_off, whose completion hides beatSkip.
    /// </summary>
    public void SetBeatSkip(bool shouldPulse)
    {
        var xState = CheckXState();
        if (!shouldPulse)
        {
            // The X child is only made visible if this cell itself is visible.
            if (visible) beatSkip.visible = true;
            if (xState == XState.Off)
            {
                if (isSynco)
                    beatSkip.PlayAnim(XGapAnim, true);
                else
                    beatSkip.PlayAnim(XOnAnim, true);
            }
            else if (xState == XState.Gap)
            {
                if (!isSynco) beatSkip.PlayAnim(XGapToOnAnim, true);
            }
            else if (xState == XState.On)
            {
                if (isSynco) beatSkip.PlayAnim(XOnToGapAnim, true);
            }
        }
        else
        {
            if (xState == XState.On) beatSkip.PlayAnim(XOffAnim, true);
            else if (xState == XState.Gap) beatSkip.PlayAnim(XGapToOffAnim, true);
        }
    }

    /// <summary>
    /// Synco transitions start only from resting clips, so a pulse in progress is not cut off.
    /// </summary>
    public void SetSynco(bool shouldShow)
    {
        isSynco = shouldShow;
        if (isSynco)
        {
            if (IsCurrentEntityClip(FlatAnim) || IsCurrentEntityClip(SyncoOffAnim))
                PlayAnim(SyncoOnAnim, true);
        }
        if (!isSynco)
        {
            if (IsCurrentEntityClip(SyncoAnim) || IsCurrentEntityClip(SyncoOnAnim))
                PlayAnim(SyncoOffAnim, true);
        }
    }

    /// <summary>
    /// Transition clips count as their destination state. For example, X_gap_to_on reads as On, and
    /// X_off or X_gap_to_off read as Off.
    /// </summary>
    public XState CheckXState()
    {
        if (beatSkip.IsCurrentEntityClip(XOnAnim) || beatSkip.IsCurrentEntityClip(XGapToOnAnim)) return XState.On;
        if (beatSkip.IsCurrentEntityClip(XGapAnim) || beatSkip.IsCurrentEntityClip(XOnToGapAnim)) return XState.Gap;
        return XState.Off;
    }
    
    private void LateUpdate()
    {
        base.LateUpdate();
        UpdateSpriteColor();
        renderer.material.SetFloat(ShineShaderProperty, shine - index);
    }

    private void UpdateSpriteColor()
    {
        // pick beatbox strip color for single player and player 1
        var player = ent.row.GetCurrentPlayer();

        // CPU rows use the CPU color whatever the mode. Otherwise single-player uses the beatbox
        // color, and two-player mode picks the P1 or P2 color.
        Color color = player == RDPlayer.CPU
                    ? gc.playerCPUStripColor
                    : (!GC.twoPlayerMode
                        ? gc.beatboxColor
                        : (player == RDPlayer.P1
                            ? gc.player1StripColor
                            : gc.player2StripColor));
        
        // Only the RGB changes, so fades applied to the sprite's alpha are kept.
        sprite.color = color.WithAlpha(sprite.color.a);
    }

    public override void OnNewBar()
    {
        if (removeOnNextBar) Destroy(gameObject);
    }
}
