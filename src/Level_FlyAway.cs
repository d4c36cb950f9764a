/*
 * Only passes level data to the base class.
 */
using DG.Tweening;
using RDTools;
using RDLevelEditor;
using UnityEngine;

public class Level_FlyAway : LevelBase
{
    public Level_FlyAway(RDLevelData data) : base(data)
    { }
}
