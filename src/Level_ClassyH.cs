/*
 * Level whose constructor only forwards editor data to the base class, and whose asset loading and
 * per-bar hooks do nothing.
 */
using System.Collections;

public class Level_ClassyH : LevelBase
{
    public Level_ClassyH(RDLevelEditor.RDLevelData data) : base(data)
    {
    }

    public override IEnumerator LoadBigAssets()
    {
        yield return null;
    }
    public override void preactions()
    {

    }
    public override void actions()
    {

    }
}
