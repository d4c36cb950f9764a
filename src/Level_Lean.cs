/*
 * Scripts one song by bar number. preactions sets up the visuals and row 1 at the start, then
 * swaps beat patterns, sounds, skips and bar lengths at set bars. actions advances the game-over
 * rank screen once per bar from bar 27 to 29.
 */
using DG.Tweening;
using UnityEngine;

public class Level_Lean : LevelBase
{
    Background[] arrMatrix;

    public override void Init()
    {
        songsUsed = new string[]
        {
            "sndLeanOn"
        };
    }

    public override void preactions()
    {
        int currentBar = conductor.barNumber;
        switch (currentBar)
        {
            case 1:
                // Bar 1 sets glow sprites, the song at 98 BPM with 4 crotchets per bar, a black
                // background and a vignette, plus the backgrounds.
                RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.white, -1, 1f); ;
                LEDSign.status = "Major Lazer & DJ Snake- Lean On ft MO";

                conductor.SetBPM(98f, true);
                PlayMusic(songsUsed[0]);
                conductor.crotchetsPerBar = 4;

                RDClass.Vfx.BgColor(RDUtils.ARGBToColor(RDPresetColors.Black), 0);
                room0.SetVignette(true);

                arrMatrix = new Background[3];
                
                // This backdrop isn't kept in arrMatrix, so nothing here can change it later.
                RDClass.Vfx.AddBg("TutorialNote", 2, 2, false, 0);
                arrMatrix[0] = RDClass.Vfx.AddBg("Matrix/0", 0, 1, false, 0);
                arrMatrix[1] = RDClass.Vfx.AddBg("Matrix/1", 0, 2, false, 0);
                arrMatrix[2] = RDClass.Vfx.AddBg("Matrix/2", 0, 3, false, 0);

                for (int i = 0; i < 3; i++)
                {
                    // Gives orders 4, 3 and 2 to Matrix/0, Matrix/1 and Matrix/2.
                    arrMatrix[i].SetBackgroundOrder(4 - i);
                }
                
                game.rows[1].rowSound = "sndStick";
                break;

            case 2:               
                // Row 1 is created here at bar 2, but bar 1 has already set its row sound.
                game.MakeRow(RowType.Classic, 1, 1f, Character.Samurai, RDPlayer.P1, RDPlayer.P1, -1, false, 0, true);
                rows[1].SetBeatSkipsLegacy("-x-x-x");
                break;

            case 3:
                LEDSign.status = "Press space on the clap!";
                break;

            case 5:
                // From bar 5, row 1 plays classic beats as beat 1.
                game.OnBeatClassic(1, 1, 0f, 0.375f, 1, SwingBeatType.Normal, false, 0f); 
                break;
            case 13:
                // Shakes the camera on every heartbeat; this is registered once and nothing here
                // removes it.
                scrExecuteOnEveryHB.Add(() => { (tkCam.transform).DOShakePosition(0.3f, 2f, 10, 90f, false, true); });

                game.OffBeat(1);
                // Bars 13 and 14 run at 8 crotchets per bar with kick sounds and no skips, on beat
                // 2.
                conductor.crotchetsPerBar = 8;
                rows[1].SetBeatSkipsLegacy("------");
                game.rows[1].rowSound = "sndKick";
                game.OnBeatClassic(2, 1, 0f, 999f, 1, SwingBeatType.Normal, false, 0f);
                break;
            case 15:
                rows[1].SetBeatSkipsLegacy("-xx-xx");
                conductor.crotchetsPerBar = 4;
                game.rows[1].rowSound = "sndStick";
                game.OffBeat(2);
                // Two classic beats, both with id 3, start at offsets 0 and 2; bar 18 stops beat
                // 3.
                game.OnBeatClassic(3, 1, 0f, 0.25f, 1, SwingBeatType.Normal, false, 0f);
                game.OnBeatClassic(3, 1, 2f, 0.25f, 1, SwingBeatType.Normal, false, 0f);
                break;
            case 18:
                conductor.crotchetsPerBar = 4;
                game.OffBeat(3);
                rows[1].SetBeatSkipsLegacy("------");
                game.OnBeatClassic(4, 1, 0f, 0.5f, 1, SwingBeatType.Normal, false, 0f);
                break;
            case 19:
                game.rows[1].rowSound = "sndKick";
                game.OffBeat(4);
                // Bars 19 to 22 use a SwingSimpleThird beat as beat 5.
                game.OnBeatClassic(5, 1, 0f, 0.5f, 1, SwingBeatType.SwingSimpleThird, false, 0f); 
                break;
            case 23:
                conductor.crotchetsPerBar = 4;
                game.OffBeat(5);
                game.rows[1].rowSound = "sndStick";
                rows[1].SetBeatSkipsLegacy("-xx-xx");
                // The row returns to stick sounds with the -xx-xx skips, and beatAlarm index 3 is
                // set.
                game.beatAlarm[3] = true;
                break;
            case 26:
                conductor.crotchetsPerBar = 4;
                game.OffBeat(3);
                rows[1].SetBeatSkipsLegacy("------");
                // Bar 26 stops beat 3 and starts beat 4, and bar 27 stops it.
                game.OnBeat(4);
                break;
            case 27:
                game.OffBeat(4);
                break;
        }
    }

    public override void actions()
    {
        switch (conductor.barNumber)
        {
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            case 27:
                // Bars 27 to 29 each advance the game-over screen once; bar 27 also shakes the
                // camera.
                rankscreen.AdvanceGameover();
                (tkCam.transform).DOShakePosition(0.3f, 2f, 10, 90f, false, true);
                break;
            case 28:
                rankscreen.AdvanceGameover();
                break;
            case 29:
                rankscreen.AdvanceGameover();
                break;
        }
    }

    public void reduceshadow()
    {
    }
}
