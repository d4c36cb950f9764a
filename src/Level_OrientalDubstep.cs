/*
 * Stages the level's scripted visuals, keyed to the conductor's bar number and to public methods
 * that switch effects on demand. Init stores the Halloween flag, which preactions and actions
 * later read to swap characters. Bar 1's preactions builds the samurai rows and registers a hit
 * handler for the bass-drop slowdown, left inactive until EnableBassDropTimeSlow, so that bar must
 * run before either toggle method is called. The white part shares the cycler field: entering
 * registers it and leaving removes it.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

public class Level_OrientalDubstep : LevelBase
{
    public RDSamuraiWard samuraiWard;

    scrExecuteOnEveryHB cycler;
    scrExecuteOnHit bassDropTimeSlow;
    bool halloweenWeek;
    int currentCycleColorID = 0;
    /// <summary>
    /// ARGB values read through RDUtils.ARGBToColor in HueShiftCycler, where only the hue of the
    /// chosen entry is used.
    /// </summary>
    uint[] ColorPalette = new uint[]
    {
    0xffc65b4a, 0xffc67f4a, 0xff4ac6a7, 0xff4aa2c6, 0xff4a79c6,
    0xff4a4ac6, 0xff734ac6, 0xff964ac6, 0xffb64ac6,
    0xffc64aa4, 0xffc64a7f
    };

    public Level_OrientalDubstep(RDLevelEditor.RDLevelData data) : base(data)
    {
    }

    public override void Init()
    {
        halloweenWeek = RDBase.IsHalloweenWeek();
    }

    public override IEnumerator LoadBigAssets()
    {
        this.samuraiWard = this.LoadLevelAsset<RDSamuraiWard>();
        this.samuraiWard.transform.localPosition = new Vector3(3176f, 99f, 0f);
        this.samuraiWard.SetToEmptyVersion(true);
        // The method is not an iterator, so the ward is loaded, placed and emptied as soon as it
        // is called, before the base enumerator starts.
        return base.LoadBigAssets();
    }

    public void SetBgStyle(int style)
    {
        // Style 0 turns the kaleidoscope cross on and style 1 turns it off; any other value
        // changes nothing.
        switch (style)
        {
            case 0:
                this.room0.kaleidoscopeModeCross = true;
                this.room0.camera.clearFlags = RDClass.Vfx.infiniteZoom ? CameraClearFlags.SolidColor : CameraClearFlags.Depth;
                // One depth below the main camera, the kaleidoscope camera renders first into the
                // room's render texture.
                this.room0.mKaleidoscopeCross.kaleidoCam.depth = this.room0.camera.depth - 1f;
                this.room0.mKaleidoscopeCross.kaleidoCam.targetTexture = room0.renderTexture;
                this.room0.mKaleidoscopeCross.kaleidoCam.GetComponent<VideoBloom>().enabled = true;
                this.room0.mKaleidoscopeCross.particleSystems[3].gameObject.SetActive(true);
                break;
            case 1:
                this.room0.kaleidoscopeModeCross = false;
                this.room0.camera.clearFlags = CameraClearFlags.SolidColor;
                this.room0.mKaleidoscopeCross.kaleidoCam.depth = this.room0.camera.depth - 1f;
                this.room0.mKaleidoscopeCross.kaleidoCam.targetTexture = room0.renderTexture;
                this.room0.mKaleidoscopeCross.particleSystems[3].gameObject.SetActive(false);
                break;
        }
    }



    public override void preactions()
    {
        // Runs only on bar 1, so the rows and the hit handler are created once.
        if (conductor.barNumber == 1)
        {
            this.room2.rotatingVoxelMode = true;
            game.MakeRow(RowType.Classic, 2, 1f, Character.Samurai, RDPlayer.P1, RDPlayer.P1, -1, false, 1, true, null, null, true);
            RowEntity row2 = this.rows[2].ent;
            row2.SetAdditiveColor(gc.techno_additive0);
            row2.SetOverlayColor(gc.techno_overlay0);
            if (GC.twoPlayerMode)
            {
                this.ChangeCharacter("SamuraiBlue", 2);
                game.MakeRow(RowType.Classic, 3, 1f, Character.Samurai, RDPlayer.P1, RDPlayer.P2, -1, false, 1, true, null, null, true);
                if (halloweenWeek)
                {
                    this.ChangeCharacter("SamuraiPirate", 3);
                }
                RowEntity row3 = this.rows[3].ent;
                row3.SetAdditiveColor(gc.techno_additive0);
                row3.SetOverlayColor(gc.techno_overlay0);
                // Row 3 sits 19 units below row 2, cast to int, so a row 2 y of 100.7 gives 81.
                row3.Reposition((int)(row2.y - 19f), true);
                row3.customPosition = true;
                room1.RepositionRowsAndStrips(true);
            }
            else
            {
                if (halloweenWeek)
                {
                    this.ChangeCharacter("SamuraiPirate", 2);
                }
            }
            room0.SetRowContainerY(-30f, -1f);
            room1.SetRowContainerY(-30f, -1f);
            this.samuraiWard.ShowLanterns();
            // Each counted hit starts the bass-drop effect, then drops visual speed to 0.1 after
            // 0.05 seconds.
            bassDropTimeSlow = scrExecuteOnHit.Add(() =>
            {
                RDClass.Vfx.BassDropNew(0, 1f, 0.35f, 0.5f, 14);
                DOTween.Sequence().AppendInterval(0.05f).AppendCallback(delegate ()
                {
                    game.SetVisualSpeed(0.1f);
                });
            }, HitType.Hit, true, false, -1, false);
            // Off until EnableBassDropTimeSlow sets it active.
            bassDropTimeSlow.isActive = false;
        }
    }

    public override void actions()
    {
        int bar = conductor.barNumber;
        switch (bar)
        {
            case 5:
                if(halloweenWeek)
                {
                    // The Halloween character goes on row 1 in two-player mode and on row 0
                    // otherwise.
                    int ID = GC.twoPlayerMode ? 1 : 0;
                    this.ChangeCharacter("SamuraiPirate", ID);
                }
                break;
            case 6:
                this.samuraiWard.gameObject.SetActive(false);
                this.room0.rowContainer.DOMoveY(0, 1f, false).SetEase(Ease.OutBack);
                this.room0.rotatingVoxelMode = true;
                this.room2.rotatingVoxelMode = false;
                if (!game.reducedFlash)
                {
                    RDClass.Vfx.Flash(-1, 0.5f, 1f);
                }
                RDUtils.Shake(tkCam, 20, 10);
                break;
            // Row 1 exists only in two-player mode, so it is deleted only then.
            case 31:
                game.DeleteRow(0, 0f, true, false);
                if (GC.twoPlayerMode)
                {
                    game.DeleteRow(1, 0f, true, false);
                }
                break;
            case 8:
            case 12:
                RDUtils.Shake(tkCam, 20, 10);
                break;
        }
    }

    /// <summary>
    /// Leaving calls cycler.Remove, so an earlier entering call must have set cycler.
    /// </summary>
    private void EnterWhitePart(bool enter)
    {
        RDHueShift hue = RDClass.Vfx.hudCamera.GetComponent<RDHueShift>();
        if (enter)
        {
            hue.enabled = true;
            RDClass.Vfx.BgColor(Color.white, 0);
            Color overlayColor = new Color(0.83f, 0.40f, 0.40f, 1f);
            this.rowEnt1.SetOverlayColor(overlayColor);

            // The -1 passes to scrExecuteOnEveryHB.Add, which then calls HueShiftCycler on every
            // heartbeat until Remove.
            cycler = scrExecuteOnEveryHB.Add(HueShiftCycler, -1);

        }
        else
        {
            hue.enabled = false;
            // This exit color goes through the RGBA converter, not the ARGB one used for the
            // palette.
            RDClass.Vfx.BgColor(RDUtils.RGBAToColor(0x4FF939FF), 0);
            cycler.Remove();
        }
    }

    private void HueShiftCycler()
    {
        int lastColorID = this.currentCycleColorID;

        // Rolls again until the index differs from the last one, so no color repeats on
        // consecutive beats; on the first call index 0 is excluded because the field starts at 0.
        while (currentCycleColorID == lastColorID)
        {
            currentCycleColorID = (Mathf.FloorToInt(UnityEngine.Random.value * ColorPalette.Length));
        }

        Color color = RDUtils.ARGBToColor(ColorPalette[currentCycleColorID]);
        float h, s, v;
        // Saturation and value are dropped; only h reaches the hue shift.
        Color.RGBToHSV(color, out h, out s, out v);
        // Sets the same overlay as entering the white part, every beat.
        rowEnt1.SetOverlayColor(new Color(0.83f, 0.40f, 0.40f, 1f));
        RDHueShift hue = RDClass.Vfx.hudCamera.GetComponent<RDHueShift>();
        hue.enabled = true;
        hue.Hue = h;
    }

    public void EnableBassDropTimeSlow()
    {
        bassDropTimeSlow.isActive = true;
    }

    public void DisableBassDropTimeSlow()
    {
        bassDropTimeSlow.isActive = false;
    }

    public void SetToZenGarden()
    {
        room0.voxelObj.SetVoxelMode(RotatingVoxelMode.ZenGarden);
    }

    public void SetToHeart()
    {
        room0.voxelObj.SetVoxelMode(RotatingVoxelMode.Heart);
    }

    public void SetToBrokenHeart()
    {
        room0.voxelObj.SetVoxelMode(RotatingVoxelMode.BrokenHeart);
        room0.voxelObj.SetCubeMode(true);
    }

    public void OpenDoors()
    {
        game.StartCoroutine(samuraiWard.OpenDoors(true, false, false));
    }

    public void SpeedUpRoom3Heart(float duration)
    {
        float distance = 1280f;

        float bDuration = 6;
        // The 6 beats are converted to seconds with the caller's duration argument.
        float timeDuration = conductor.DurationBeatsToTime(bDuration, duration, false);
        // Eases room2's voxel speed from its current value up to 1280 over that time, slow at
        // first.
        DOTween.To(() => room2.rotatingVoxelSpeed, s => room2.rotatingVoxelSpeed = s, distance, timeDuration).SetEase(Ease.InSine);

    }
}
