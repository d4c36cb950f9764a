/*
 * Init lists the one song, sets instant heart explosions and marks the level as multiroom. On bar
 * 1 only, preactions() sets 200 BPM, starts that song, builds five classic rows and adds
 * backgrounds and three matrix layers, then sets seven background colors. actions() shows rooms
 * 1–4 on bar 1 and advances the game-over screen on bars 32 and 33.
 */
using RDTools;
using RDLevelEditor;
using UnityEngine;


public class Level_FinalRemix : LevelBase
{
    private Background[] arrMatrix;

    public override void Init()
	{
		songsUsed = new string[]
		{
			"sndLeanOn"
		};

		heartExplodeType = LevelBase.HeartExplodeType.Instant;
		multiroom = true;
	}

    public override void preactions()
	{
		int barNumber = conductor.barNumber;

		// Every setup step below runs only on bar 1.
		if (barNumber != 1)
		{
			return;
		}

		conductor.SetBPM(200f, true);
		// songsUsed is filled in Init, so Init must run before this.
		PlayMusic(songsUsed[0]);

        // Row 1 - Samurai
		game.MakeRow(RowType.Classic, 1, 1f, Character.Samurai, RDPlayer.P1, RDPlayer.BOTH, 2, false, 2, true, null, null, true);

		// Row 2 - Boy
		game.MakeRow(RowType.Classic, 2, 1f, Character.Boy, RDPlayer.P1, RDPlayer.BOTH, 2, false, 1, true, null, null, true);
		
		// Row 3 - Girl
		game.MakeRow(RowType.Classic, 3, 1f, Character.Girl, RDPlayer.P1, RDPlayer.BOTH, 2, false, 0, true, null, null, true);
		
		// Row 4 - Samurai
		game.MakeRow(RowType.Classic, 4, 1f, Character.Samurai, RDPlayer.P1, RDPlayer.BOTH, 2, false, 3, true, null, null, true);
		
		// Row 5 - Boss
		game.MakeRow(RowType.Classic, 5, 1f, Character.SamuraiBoss, RDPlayer.P1, RDPlayer.BOTH, 2, false, 4, true, null, null, true);
		
		RDClass.Vfx.AddBg("IntimateRain", 100000f, 100000f, false, 1).SetAlpha(0.2f);

		RDClass.Vfx.AddBg("Sakura/5", 0f, 0f, false, 3);

		RDClass.Vfx.AddBg("Sakura/5", 0f, 0f);

		// Create Matrix
		arrMatrix = new Background[3];
		// The three matrix layers differ only in their third argument (1, 2, 3).
		arrMatrix[0] = RDClass.Vfx.AddBg("Matrix/0", 0f, 1f, false, 2);
		arrMatrix[1] = RDClass.Vfx.AddBg("Matrix/1", 0f, 2f, false, 2);
		arrMatrix[2] = RDClass.Vfx.AddBg("Matrix/2", 0f, 3f, false, 2);

		// Set colors
		RDClass.Vfx.BgColor(RDPresetColors.Blue, 1);
		RDClass.Vfx.BgColor(RDPresetColors.Chocolate, 2);
		RDClass.Vfx.BgColor(RDPresetColors.CornflowerBlue, 3);
		RDClass.Vfx.BgColor(RDPresetColors.Fuchsia, 4);
		RDClass.Vfx.BgColor(RDPresetColors.FireBrick, 5);
		RDClass.Vfx.BgColor(RDPresetColors.Indigo, 6);
		RDClass.Vfx.BgColor(RDPresetColors.Salmon, 7);
	}

    public override void actions()
    {
        switch (conductor.barNumber) {
            case 1:
                RDClass.Vfx.ShowRooms("1,2,3,4");
                break;
            case 32:
                // Bars 32 and 33 make the same call, so the screen advances twice.
                rankscreen.AdvanceGameover(false);
                break;
            case 33:
                rankscreen.AdvanceGameover(false);
                break;
        }
    }
}
