/*
 * Level that only sets keepHandsInFront while loading assets, then yields once.
 */
using System.Collections;

public class Level_Classy : LevelBase {
    public Level_Classy(RDLevelEditor.RDLevelData data) : base(data)
    {

    }

    public override IEnumerator LoadBigAssets(){
        keepHandsInFront = true;
        yield return null;
    }
}
