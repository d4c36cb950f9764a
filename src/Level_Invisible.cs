/*
 * A level with no behaviour beyond passing its data to LevelBase.
 */
using RDLevelEditor;

public class Level_Invisible : LevelBase
{
	public Level_Invisible(RDLevelData data) : base(data)
	{
	}
}
