/*
 * Defines a level with no setup and no per-bar behaviour: its Init, preactions and actions
 * overrides are all empty.
 */
using RDLevelEditor;

public class Level_Lounge : LevelBase
{
	public Level_Lounge(RDLevelData data) : base(data)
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
