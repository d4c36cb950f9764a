/*
 * Overrides initialization and both per-bar hooks with empty bodies.
 */
using UnityEngine;



public class Level_Dummy : LevelBase
{
    public override void Init()
    {
    }

    public override void preactions()
    {
    }

    public override void actions()
    {
    }
}
