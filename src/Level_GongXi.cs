/*
 * Sets up a level that uses one song and moves every MakeRow event to bar 1 at load. It blacks out
 * room 0 during bar 1, clears the overlay at bar 2, and turns on text above the beatboxes of rooms
 * 0 and 1 at bar 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;
using static GC;

public class Level_GongXi : LevelBase
{
    public Level_GongXi(RDLevelData data) : base(data) { }

    public override void Init()
    {
        songsUsed = new string[] { "gongxirag2" };
    }
    
    public override IEnumerator LoadBigAssets()
    {
        foreach (LevelEvent_Base e in levelEvents)
        {
            if (e is LevelEvent_MakeRow)
            {
                // Each row is now made on bar 1, whatever bar and timing the event had.
                e.executionTime = LevelEventExecutionTime.OnBar;
                e.bar = 1;
            }
        }
        yield return null;
    }

    public override void preactions()
    {
        switch (conductor.barNumber)
        {
            case 1: //Main menu black
                RDClass.Vfx.GetRoomOverlay(0).SetColor(Color.black);
                break;
            case 2: //Playing level normal
                RDClass.Vfx.GetRoomOverlay(0).SetColor(Color.clear);
                break;
        }
    }

    public override void actions()
    {
        switch (conductor.barNumber)
        {
            case 1: //Game booth text always shows immediately
                room0.showTextAboveBeatboxes = true;
                room1.showTextAboveBeatboxes = true;
                break;
        }
    }
}
