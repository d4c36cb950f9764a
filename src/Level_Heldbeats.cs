/*
 * Level class whose only behavior of its own is MoveSnake, which finds the Train_Rattlesnake child
 * of room 0's train day container and sets its local x to 376.
 */
using System;
using RDLevelEditor;
using RDTools;
using UnityEngine;
using DG.Tweening;
using static GC;

public class Level_Heldbeats : LevelBase
{
    public Level_Heldbeats(RDLevelData data) : base(data) { }

    public override void Init()
    {
       
    }

    public override void preactions()
    {
        
    }

    public override void actions()
    {
        
    }

    public void MoveSnake()
    {
        // Transform.Find returns null when no child has that name.
        var snek = room0.train.GetComponent<RDTrain>().dayContainer.transform.Find("Train_Rattlesnake");
        snek.transform.LocalMoveX(376);
    }
    

}
