/*
 * Builds two scrolling sky sets and lets level events control them and the three hand controllers.
 * The first set (sky, back city, front city) uses a blue variant when the level description is
 * "nightshift". The second set holds only city layers, starts hidden, and one frame later is
 * flipped, raised and greyscaled. SetSkySpeed scales all five scroll speeds through skySpeedMult,
 * either at once or tweened over beats.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using RDTools;
using UnityEngine;

public class Level_DistantDuet : LevelBase
{
    Background sky, cityFront, cityBack;
    Background cityFront2, cityBack2;
    Background[] skyBackgrounds, skyBackgrounds2;
    Background[] allSkyBackgrounds;

    Tween skySpeedTween;
    float skySpeedMult = 1f;

    public Level_DistantDuet(RDLevelEditor.RDLevelData data) : base(data)
    { }

    // LOADBIGASS
    public override IEnumerator LoadBigAssets()
    {
        // The suffix is added only to the first set's asset names. The second set always loads the
        // plain assets.
        string _blue = data.settings.description == "nightshift" ? "_Blue/0" : "";

        #region HOSPITAL SKY
        /// SKY ANIM ///
        sky = RDClass.Vfx.AddBg($"Intimate_SkySS{_blue}", gc.intimate_skyScrollX, 0f, false, 0);

        /// CITYBACK ///
        cityBack = RDClass.Vfx.AddBg($"Intimate_CityBackSS{_blue}", gc.intimate_cityBackScrollX, 0f, false, 0);
        // Horizontal tiling lets the scrolling city repeat instead of running out.
        cityBack.SetTileType(TileType.Horizontal);
        cityBack2 = RDClass.Vfx.AddBg($"Intimate_CityBackSS", gc.intimate_cityBackScrollX, 0f, false, 0);
        cityBack2.SetTileType(TileType.Horizontal);

        /// CITYFRONT ///
        cityFront = RDClass.Vfx.AddBg($"Intimate_CityFrontSS{_blue}", gc.intimate_cityFrontScrollX, 0f, false, 0);
        cityFront.SetTileType(TileType.Horizontal);
        cityFront2 = RDClass.Vfx.AddBg($"Intimate_CityFrontSS", gc.intimate_cityFrontScrollX, 0f, false, 0);
        cityFront2.SetTileType(TileType.Horizontal);
        #endregion

        skyBackgrounds = new Background[]{
            sky,
            cityBack,
            cityFront
        };
        skyBackgrounds2 = new Background[]{
            cityBack2,
            cityFront2
        };
        allSkyBackgrounds = skyBackgrounds.Concat(skyBackgrounds2).ToArray();

        foreach (Background bg in skyBackgrounds) bg.visible = true;
        foreach (Background bg in skyBackgrounds2) bg.visible = false;

        runFirstActionBarInPreactions = true;

        // The second set's transforms are changed only after this frame has passed.
        yield return null;

        foreach (Background bg in skyBackgrounds2) {
            // A 180° turn about Z and Y = 60 show the second cities upside down and higher up.
            bg.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            bg.transform.localPosition = bg.transform.localPosition.WithY(60f);
            bg.SetGreyscale(true);
        }

        yield return null;
    }
    

    #region NIGHTMODE
    /// NIGHTMODE ///
    /// Apply night mode to every ward.
    public void SetNightMode()
    {
        // This finds every active RDMainWard in the scene, not just the ones in this level's
        // rooms.
        foreach (var Ward in UnityEngine.Object.FindObjectsOfType<RDMainWard>())
        {
            Ward.SetNightMode(true);
        }
    }
    #endregion

    #region DISTANT DUET BEHAVIOURS
    /// DDHANDSETUP ///
    /// Setup hands for the level.
    public void DDHandSetup(bool isNightShift)
    {
        // In 1P, room 2's hand goes to Paige every time, and room 0's only when it is not night
        // shift.
        if (!GC.twoPlayerMode)
        {
            if (!isNightShift) SetHandToPaige(0, false);

            SetHandToPaige(2, false);
        }

        // Offset Paige's left and right arm down to sync up with the arms above. 
        if (GC.twoPlayerMode)
        {
            game.handController2.UpdateHandsPositions(game.GetP2HandUpdateType(false), 1f, true);
        }
        else
        {
            game.handController2.UpdateHandsPositions(HandUpdateType.LeftHand, 1f, true);
        }
        // Both controllers get the same Y of -25, which keeps their arms level with each other.
        game.handController2.transform.localPosition = game.handController2.transform.localPosition.WithY(-25f);

        // Offset the Samurai's left and right arms down to sync up with the arms above.
        game.handController1.UpdateHandsPositions(game.GetP1HandUpdateType(false), 1f, true);
        game.handController1.transform.localPosition = game.handController1.transform.localPosition.WithY(-25f);
    }

    /// GLOWHANDSON & GLOWHANDSOFF ///
    /// Set the hands border color to white or let them stop glowing, respectively, for all three sets of hands.
    public void GlowHandsOn() => SetAllHandsBorderColor(1.0f, 1.0f, 1.0f, 1.0f);
    /// <summary>
    /// A zero color with zero alpha removes the glow border.
    /// </summary>
    public void GlowHandsOff() => SetAllHandsBorderColor(0.0f, 0.0f, 0.0f, 0.0f);

    /// ROOM1HANDSETUP ///
    /// Setup for room 1's Paige hands. Placement, animation, visibility and button bounce
    public void Room1HandSetup(bool isNightShift)
    {
        game.handController0.Show(true, true, false);
        // In 1P night shift only the right hand is shown; in every other case both hands are
        // shown.
        game.handController0.UpdateHandsPositions(isNightShift && !GC.twoPlayerMode ? HandUpdateType.RightHand : HandUpdateType.Both, 0f, true);
    }

    /// HIDEPAIGEHAND ///
    /// Hides Paige's left arm in 1P mode.
    public void HidePaigeHand()
    {
        if (GC.twoPlayerMode) return;
        game.handController2.leftArm.Toggle(HandAction.Hide, 0.75f);
    }
    #endregion

    #region SKY MOVEMENT CONTROL
    /// Set skySpeedMult to a particular value over a duration in beats.
    [ListedMethod(false)]
    public void SetSkySpeed(float speed, float durBeats, string easeStr)
    {
        // Kill(true) completes the old tween, so its OnComplete runs and applies its target before
        // the new change starts.
        skySpeedTween?.Kill(true);

        // A zero duration sets the speed at once instead of building a zero-length tween.
        if (durBeats == 0f) {
            skySpeedMult = speed;
            UpdateSkyScroll();
            return;
        }

        // Beats are turned into seconds from the current beat, so tempo changes are taken into
        // account.
        float skySpeedTimeBased = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats, true);
        // Ease.Linear is passed as the fallback for an unrecognized ease name.
        Ease ease = RDUtils.ParseEnum(easeStr, Ease.Linear);
        skySpeedTween = DOTween.To(() => skySpeedMult, s => skySpeedMult = s, speed, skySpeedTimeBased)
                                .SetEase(ease).OnUpdate(() => {
                                    UpdateSkyScroll();
                                }).OnComplete(() => {
                                    // This sets the exact target so the last eased frame does not
                                    // leave a rounding gap.
                                    skySpeedMult = speed;
                                    UpdateSkyScroll();
                                });
    }

    // helper function for SetSkySpeed
    private void UpdateSkyScroll()
    {
        // Each layer's X speed is its base scroll speed times the multiplier, e.g. 0.5 halves it.
        // Y speed is kept.
        sky.velocity = sky.velocity.WithX(gc.intimate_skyScrollX * skySpeedMult);
        cityBack.velocity = cityBack.velocity.WithX(gc.intimate_cityBackScrollX * skySpeedMult);
        cityBack2.velocity = cityBack2.velocity.WithX(gc.intimate_cityBackScrollX * skySpeedMult);
        cityFront.velocity = cityFront.velocity.WithX(gc.intimate_cityFrontScrollX * skySpeedMult);
        cityFront2.velocity = cityFront2.velocity.WithX(gc.intimate_cityFrontScrollX * skySpeedMult);
    }

    /// Toggle the second set of cities on or off.
    [ListedMethod(false)]
    public void ToggleSecondSky(bool on)
    {
        foreach (var bg in skyBackgrounds2) bg.visible = on;
    }

    [ListedMethod(false)]
    public void ToggleGreySky(bool on)
    {
        // Only the first set changes here. The second set stays greyscale from loading.
        foreach (var bg in skyBackgrounds) bg.SetGreyscale(on);
    }
    #endregion
}
