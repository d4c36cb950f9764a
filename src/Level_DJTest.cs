/*
 * On bar 1 only, preactions() sets the tempo, starts a song, adds a background and builds two hold
 * rows, then schedules one hold on each row. actions() does nothing.
 */
using UnityEngine;


public class Level_djtest : LevelBase
{
    public override void preactions () {
        int currentMeasure = conductor.barNumber;

        if (currentMeasure == 1) {
            conductor.SetBPM(65f);
            conductor.PlaySong("sndMurmurs", LevelBase.musicGroup);
            RDClass.Vfx.AddBg("MenuBackground", 1f, 1f);

            game.MakeRow(
                RowType.Hold, 1,
                1f, Character.Politician,
                RDPlayer.P1, RDPlayer.P1,
                -1, false, 0, true,
                null, null, true
            );
            // This row differs from row 1 in character and in its sixth argument, P2 instead of
            // P1.
            game.MakeRow(
                RowType.Hold, 2,
                1f, Character.Farmer,
                RDPlayer.P1, RDPlayer.P2,
                -1, false, 0, true,
                null, null, true
            );

            game.OnBeatHold(1, 1, 0f, 1f, 1f);
            game.OnBeatHold(2, 2, 0f, 2f, 1f);
        }
    }

    public override void actions() {

    }
}
