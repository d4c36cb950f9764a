/*
 * Loads one train per room. The train at x 3000 stays whole in night mode. The train at x 0 is
 * reduced to its night sky, with no tracks, wheels or other night sprites. FlipTrain mirrors one
 * of the two trains.
 */
using System.Collections;
using UnityEngine;

using RDLevelEditor;
using RDTools;

public class Level_Rollerdisco : LevelBase
{
    RDTrain train;
    RDTrain train2;

    public Level_Rollerdisco(RDLevelData data) : base(data)
    {
    }

    public override IEnumerator LoadBigAssets()
    {
        train = LoadLevelAsset<RDTrain>();
        train.transform.LocalMoveX(3000);
        train.transform.LocalMoveY(130);
        // Both rooms' row containers are lowered to y -30 to sit with the trains.
        room1.SetRowContainerY(-30f, -1f);
        train.SetNightMode(true);

        train2 = LoadLevelAsset<RDTrain>();
        train2.transform.LocalMoveX(0);
        train2.transform.LocalMoveY(130);
        room0.SetRowContainerY(-30f, -1f);
        
        train2.tracks.gameObject.SetActive(false);
        foreach (Transform wheel in train2.wheels)
            wheel.gameObject.SetActive(false);
        
        train2.SetNightMode(true);
        foreach (Transform child in train2.nightContainer.transform)
        {
            // Hides every night child except the nightSky sprite, including children with no
            // tk2dSprite.
            if (child.GetComponent<tk2dSprite>() == null || child.GetComponent<tk2dSprite>() != train2.nightSky)
                child.gameObject.SetActive(false);
        }
        
        yield return null;
    }

    public void FlipTrain(bool room1, bool flipped)
    {
        if (room1)
        {
            // room1 true selects the x-3000 train; false selects the other one.
            train.xReversed = flipped;
            return;
        }
        train2.xReversed = flipped;
    }
}
