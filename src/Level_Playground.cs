/*
 * Sets up a small test level. Init declares one song and single-row settings. At bar 1, preactions
 * sets 200 BPM, starts the song and adds matrix background layers.
 */
using System.Collections;

public class Level_Playground : LevelBase
{
    /// <summary>
    /// Has five slots, but only indices 0 to 2 are filled.
    /// </summary>
    private Background[] arrMatrix;
    
    public override void Init()
    {
        this.songsUsed = new string[]
        {
            "sndOrientalTechno"
        };
        this.heartExplodeType = HeartExplodeType.Instant;
        this.isOneRowButNotBoss = true;
    }

    public override IEnumerator LoadBigAssets()
    {
        yield return null;
    }

    public override void preactions()
    {
        // Runs every bar, so the debug text always shows the current bar.
        RDClass.Vfx.debugText = "Bar: " + conductor.barNumber.ToString();

        if (conductor.barNumber == 1)
        {
            conductor.SetBPM(200f);
            this.PlayMusic(this.songsUsed[0]);
            
            this.arrMatrix = new Background[5];
            // Each later layer gets a higher order and a larger scale: 0.75, 1.5, then 2.25.
            this.arrMatrix[0] = RDClass.Vfx.AddBg("Matrix/0", 00, 1f).SetBackgroundOrder(5).SetScale(0.75f);
            this.arrMatrix[1] = RDClass.Vfx.AddBg("Matrix/1", 00, 2f).SetBackgroundOrder(6).SetScale(1.5f);
            this.arrMatrix[2] = RDClass.Vfx.AddBg("Matrix/2", 00, 3f).SetBackgroundOrder(7).SetScale(2.25f);
        }
    }

    public override void actions()
    {
    }
}
