/*
 * Level class that adds nothing to LevelBase beyond passing its data to the base constructor.
 */
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

public class Level_GAndTonic : LevelBase
{
    public Level_GAndTonic(RDLevelData data) : base(data) { }
}
