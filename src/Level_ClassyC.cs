/*
 * Scripts a challenge level bar by bar from conductor.barNumber. Init sets level-wide options, and
 * LoadBigAssets feeds the room 0 kaleidoscope camera into room 1's render texture and stacks the
 * backgrounds. preactions builds, retimes and removes rows and beats, while actions drives scrolly
 * text, rooms and colors. Both per-bar methods switch on the same bar number, so moving an event
 * in one often needs a matching move in the other. They share state through fields: cycler is made
 * in actions, shakeybeat in preactions, and actions removes both later. specialSpeedHack and the
 * visual speed drop to 0.25 at bar 13 and return to 1 at bar 17.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Level_ClassyC : LevelBase
{
    /// <summary>
    /// Per-channel weights that the row 5 volume callback multiplies by ColorBase and the tracked
    /// value, so A yields red 10x and blue 4x, and B yields green 4x and blue 10x.
    /// </summary>
    public Color colorMultiplierA = new Color(1 / 3f, 0, 2 / 15f, 1);
    public Color colorMultiplierB = new Color(0, 2 / 15f, 1/3f, 1);
    /// <summary>
    /// Multiplied by the tracked value to give the strength passed with each kaleidoscope color; at
    /// x = 0.1 both give 3.
    /// </summary>
    public float colorPowerA = 30;
    public float colorPowerB = 30;
    /// <summary>
    /// Heartbeat callback that cycles the overlay color; created only in single-player mode at bar
    /// 1, so it can stay null.
    /// </summary>
    scrExecuteOnEveryHB cycler;
    public const float ColorBase = 30f;
    /// <summary>
    /// Heartbeat callback shaking tkCam, set by preactions at bar 13 and removed without a null
    /// check by actions at bar 21, so bar 21 relies on bar 13 having run.
    /// </summary>
    scrExecuteOnEveryHB shakeybeat;
    public override void Init()
    {
        songsUsed = new string[] { "sndBarbraC" };
        heartExplodeType = HeartExplodeType.GatherAndCeil;
        multiroom = true;
        missesToCrackHeart = 2;
        levelType = LevelType.Challenge;
        game.animationRush = game.animationRushSpecial;
    }
    public override IEnumerator LoadBigAssets() {
        specialSpeedHack = 1;
        room0.kaleidoscopeMode = true;
        room0.camera.clearFlags = CameraClearFlags.SolidColor;
        // The kaleidoscope camera draws into room 1's render texture one depth step below room 1's
        // camera, so it renders first; room 1 then clears only depth and layers its contents over
        // the kaleidoscope image instead of wiping it.
        room0.kaleidoscope.kaleidoCam.targetTexture = RDClass.Vfx.rooms[1].camera.targetTexture;
        room1.camera.clearFlags = CameraClearFlags.Depth;
        room0.kaleidoscope.kaleidoCam.depth = RDClass.Vfx.rooms[1].camera.depth - 1;
        RDClass.Vfx.AddMatrixBackgrounds(0, 1, 0.1f);
        RDClass.Vfx.AddMatrixBackgrounds(0, 1.25f, 0.3f);
        // Each tracked value is written into scrollYMultiplier, so the background scroll speed
        // follows it.
        scrVolumeTracker.Add(x => RDClass.Vfx.scrollYMultiplier = x, 0.1f, 6);
        RDClass.Vfx.AddMatrixBackgrounds(1, 1, 1);
        RDClass.Vfx.BgColor(Color.black, 1);
        RDClass.Vfx.AddMatrixBackgrounds(2, 1, 1);
        yield return null;
    }
    /// <summary>
    /// Read fresh from game.rows on every access, so it reflects whatever entity row 5 holds at
    /// that moment.
    /// </summary>
    public RowEntity oneshotRowComp => game.rows[5].ent;
    public override void preactions()
    {
        switch (conductor.barNumber)
        {
            case 1:
                pauseOn7thBeat = true;
                game.nurseCount = true;
                conductor.SetBPM(130);
                game.MakeRow(RowType.Classic, 1, 1, Character.Samurai);
                PlayMusic(songsUsed[0]);
                game.OnBeatClassic(1, 1, 0, 999);
                RDClass.Vfx.BgColor(RDPresetColors.DarkGray);

                game.rows[4].rowSound = "sndStick";

                // Row 5 is the oneshot row that bar 12 hands beats into and bar 13 loops on; the
                // volume callback below keeps recoloring it.
                game.MakeRow(RowType.Oneshot, 5, 1, Character.Barista, RDPlayer.P1, RDPlayer.P1, -1, false, 1);
                rows[5].ent.SetBorderColor(Color.white);
                rows[5].rowSound = "sndKickEcho";
                game.SetPlayerHitSounds(RowType.Oneshot, "sndClapHitMassivePreEcho", "sndClapHitMassivePreEchoP2");

                game.MakeRow(RowType.Classic, 6, 1, Character.Samurai, RDPlayer.P1, RDPlayer.P1, -1, false, 2);

                RDClass.Vfx.BgColor(11776, 2);
                // The tracked value x becomes aCol (10x, 0, 4x) and bCol (0, 4x, 10x). For x = 0.1
                // that gives (1, 0, 0.4) and (0, 0.4, 1) with strength 3 each. Their midpoint
                // (0.5, 0.2, 0.7) is pulled 40% toward white to (0.7, 0.52, 0.82) with alpha 0.6,
                // and the border becomes (1, 2, 1, 1).
                scrVolumeTracker.Add(x => {
                    // Skips the whole update while row 5 has no entity, since both setters at the
                    // end act on it.
                    if (oneshotRowComp == null)
                        return;
                    Color aCol = new Color(x * colorMultiplierA.r * ColorBase,
                    x * colorMultiplierA.g * ColorBase,
                    x * colorMultiplierA.b * ColorBase,
                    1);
                    Color bCol = new Color(x * colorMultiplierB.r * ColorBase,
                    x * colorMultiplierB.g * ColorBase,
                    x * colorMultiplierB.b * ColorBase,
                    1);
                    room0.kaleidoscope.SetColor(0, aCol, x * colorPowerA);
                    room0.kaleidoscope.SetColor(1, bCol, x * colorPowerB);
                    Color fullColor = Color.Lerp(aCol, bCol, 0.5f);
                    fullColor = Color.Lerp(fullColor, Color.white, 0.4f);
                    fullColor.a = ColorBase * 0.2f * x;
                    oneshotRowComp.SetOverrideAdditiveColor(fullColor);
                    // Only green and alpha grow with x; red and blue stay at 1.
                    Color col1 = new Color(1, x * 20, 1, ColorBase / 3 * x);
                    oneshotRowComp.SetBorderColor(col1);
                }, 0.03f, 0.3f);
                break;
            case 3:
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P2 });
                break;
            case 4:
                LEDSign.status = "count!";
                rows[1].SetBeatSkipsLegacy("---xxx", 0);
                game.MakeRow(RowType.Classic, 2, 0.5f, Character.Boy, RDPlayer.P1, RDPlayer.P2);
                break;
            case 5:
                LEDSign.status = "";
                game.rows[2].rowSound = "sndClosedHat";
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P1, RDPlayer.P2 });
                game.OnBeatClassic(2, 2, 0, 999);
                rows[1].SetBeatSkipsLegacy("------", 0);
                rows[2].SetBeatSkipsLegacy("------", 0);
                break;
            case 9:
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P2, RDPlayer.P1 });
                
                LEDSign.status = "";
                game.OnBeatClassic(3, 2, 4, 999);
                break;
            case 12:
                // Counting sounds at crotchet offsets 0, 1, 0, 0.5, 1 and 1.5, so offsets 0 and 1
                // each get two sounds.
                conductor.PlayBeatInCrotchets("sndJyi - ChineseCount1", 0);
                conductor.PlayBeatInCrotchets("sndJyi - ChineseCount2", 1);
                conductor.PlayBeatInCrotchets("sndJyi - ChineseCount1", 0);
                conductor.PlayBeatInCrotchets("sndJyi - ChineseCount2", 0.5f);
                conductor.PlayBeatInCrotchets("sndJyi - ChineseCount3", 1);
                conductor.PlayBeatInCrotchets("sndJyi - ChineseCount4", 1.5f);
                game.nurseCount = false;
                game.OneshotWarn(3, 2);
                game.OffBeat(2);
                game.OffBeat(3);
                game.AddBeat(2, 0, 0.5f, length: 7);
                // The later half of row 2's beats hands off to row 5, which starts its oneshot
                // loop at bar 13.
                game.AddBeat(2, 4, 0.5f, length: 7).SetTransferRow(5);
                break;
            case 13:
                // The returned loop is kept only to switch off its visual speed change and
                // automatic weights.
                var loop = game.OnBeatOneshotConstInterval(5, 5, 0, 2, 0);
                loop.visualSpeedChange = false;
                loop.autoSetWeights = false;
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P2, RDPlayer.P1 });
                game.OffBeat(1);
                game.OffBeat(2);
                game.OffBeat(3);
                game.rows[3].rowSound = "sndHammer";
                rows[3].SetBeatSkipsLegacy("--x--x", 0);
                shakeybeat = scrExecuteOnEveryHB.Add(() => RDUtils.Shake(tkCam, 10, 5), -1);
                var row = rows[5].ent;
                row.oneshotRowController.waveHeightMultiplier = 1.5f;
                row.oneshotRowController.waveWidthMultiplier = 1.5f;
                // Slowed together with SetVisualSpeed; both go back to 1 at bar 17.
                specialSpeedHack = 0.25f;
                game.SetVisualSpeed(0.25f);
                break;
            case 16:
                // Player assignments alternate between this pattern and the swapped P2, P2, P1 one
                // at bars 18, 22 and 26.
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P1, RDPlayer.P1, RDPlayer.P2 }, 6);
                game.OneshotWarn(5, 1, 0, true);
                break;
            case 17:
                room0.kaleidoscope.kaleidoCam.backgroundColor = "1B3B52FF".HexToColor();
                game.SetVisualSpeed(1);
                specialSpeedHack = 1;
                game.ChangeLoopOneshot(5, 0, 2);
                break;
            case 18:
                game.SetOneshotSpillover(5);
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P2, RDPlayer.P2, RDPlayer.P1 }, 6);
                break;
            case 19:
                game.OffBeat(5);
                // After the loop on row 5 is switched off, oneshot beats are placed by hand at 0,
                // 2, 4 and 7, and the last hands off to classic row 6.
                game.AddBeatOneshot(5, 0, 1);
                game.AddBeatOneshot(5, 2, 1);
                game.AddBeatOneshot(5, 4, 1);
                game.AddBeatOneshot(5, 7, 1).SetTransferRow(6);
                break;
            case 20:
                game.OffBeat(1);
                game.OffBeat(2);
                game.OffBeat(3);
                game.AddBeat(6, 0, 0.5f, length: 7);

                // Only this row 6 beat, which starts at 4 with third-beat spacing, shakes the
                // camera when it is destroyed.
                game.AddBeat(6, 4, 1 / 3f, length: 7).SetOnDestroy(() =>
                {
                    RDClass.Vfx.ShakeCam(30, 5, 2);
                });
                break;
            case 21:
                game.OnBeat(1);
                game.OnBeat(2);
                game.OnBeat(3);
                break;
            case 22:
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P1, RDPlayer.P1, RDPlayer.P2 }, 6);
                break;
            case 24:
                game.MakeRow(RowType.Classic, 3, 0.25f, Character.Bodybuilder);
                break;
            case 25:
                game.OnBeatClassic(4, 3, 0, 999);
                break;
            case 26:
                game.ChangeRowPlayers(false, arrRowPlayers: new RDPlayer[] { RDPlayer.P2, RDPlayer.P2, RDPlayer.P1 }, 6);
                break;
            case 27:
                game.OnBeatClassic(4, 3, 4, 999);
                break;
            case 29:
                // Stops every loop before bar 30 deletes rows 1 to 3.
                game.OffAllBeatLoops();
                break;
            case 30:
                game.DeleteRow(1);
                game.DeleteRow(2);
                game.DeleteRow(3);
                break;
        }
    }
    public override void actions()
    {
        // Scrolly text is layered by bar: bars 1 to 12 get seven words at whole beats 0 to 6 at
        // speed 5, bars 5 to 12 add them at half-beat steps from 0 to 3, and bars 9 to 12 add
        // another set from 4 to 7.
        int bar = conductor.barNumber;
        if (bar < 13)
        {
            float scrollySpeed = 5;
            RDClass.Vfx.AddScrollyText(0, "yi", scrollySpeed: scrollySpeed);
            RDClass.Vfx.AddScrollyText(1, "er", scrollySpeed: scrollySpeed);
            RDClass.Vfx.AddScrollyText(2, "san", scrollySpeed: scrollySpeed);
            // Bar 4 leaves out the words at beats 3 to 5, lining up with the x marks in the skip
            // pattern that preactions gives row 1 at bar 4.
            if (bar != 4)
            {
                RDClass.Vfx.AddScrollyText(3, "si", scrollySpeed: scrollySpeed); //si
                RDClass.Vfx.AddScrollyText(4, "wu", scrollySpeed: scrollySpeed);
                RDClass.Vfx.AddScrollyText(5, "liu", scrollySpeed: scrollySpeed); //liu
            }
            RDClass.Vfx.AddScrollyText(6, "qi", scrollySpeed: scrollySpeed);
        }
        if (bar > 4 && bar < 13) {
            float scrollySpeed = 3;
            float color = 100;
            RDClass.Vfx.AddScrollyText(0, "yi", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(0.5f, "er", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(1, "san", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(1.5f, "si", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(2, "wu", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(2.5f, "liu", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(3, "qi", color, scrollySpeed);
        }
        if(bar >= 9 && bar < 13) {
            float scrollySpeed = 3;
            float color = 100;
            RDClass.Vfx.AddScrollyText(4, "yi", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(4.5f, "er", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(5, "san", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(5.5f, "si", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(6, "wu", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(6.5f, "liu", color, scrollySpeed);
            RDClass.Vfx.AddScrollyText(7, "qi", color, scrollySpeed);
        }
        base.actions();
        switch (conductor.barNumber)
        {
            case 1:
                RDClass.Vfx.BgColor(uint.MaxValue);
                
                // Silhouette mode and the overlay cycler are used only in single-player mode,
                // which is why cycler is null-checked at bars 13 and 21.
                if(!GC.twoPlayerMode) {
                    RDClass.Vfx.SetSpriteMode(SpriteMode.Silhouette, RDUtils.ARGBToColor(RDPresetColors.Avacado));
                    cycler = scrExecuteOnEveryHB.Add(() => RDClass.Vfx.CycleOverlayColor(), -1);
                }
                break;
            case 13:
                RDClass.Vfx.roomsAnimationDuration = 0;
                RDClass.Vfx.ShowRooms("0d,1");
                RDClass.Vfx.BgColor(uint.MaxValue);
                if (cycler != null)
                    cycler.Remove();
                RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.white);
                break;
            case 20:
                RDClass.Vfx.ShowRooms("0d,1d,2");
                RDClass.Vfx.GreenScreenOn(2);
                break;
            case 21:
                // Unlike cycler, this field gets no null check, because preactions sets it
                // unconditionally at bar 13.
                shakeybeat.Remove();
                RDClass.Vfx.ShowRooms("0,2d");
                RDClass.Vfx.Flash();
                if (cycler != null)
                    cycler.Remove();
                RDClass.Vfx.SetSpriteMode(SpriteMode.None, Color.white);
                RDClass.Vfx.BgColor(RDPresetColors.DarkGray);
                break;
            case 30:
                RDClass.Vfx.BgColor(0);
                // Called once in each of bars 30, 31 and 32, advancing the game-over rank screen
                // one call per bar.
                rankscreen.AdvanceGameover();
                break;
            case 31:
                rankscreen.AdvanceGameover();
                break;
            case 32:
                rankscreen.AdvanceGameover();
                break;
        }
    }
}
