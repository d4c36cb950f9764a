/*
 * A level whose Init does nothing and whose constructor just passes data on.
 */
using RDTools;
using RDLevelEditor;

public class Level_KnowYou : LevelBase
{
	public override void Init()
	{
	}

	public Level_KnowYou(RDLevelData data) : base(data)
	{
	}
}
