/*
 * Empty level shell whose Init, preactions and actions add nothing to LevelBase.
 */
using UnityEngine;

public class Level_MyLevel : LevelBase
{
	public Level_MyLevel(RDLevelEditor.RDLevelData data) : base(data)
	{
	}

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
