using RDLevelEditor;

// A level made in the editor: LevelBase runs its .rdlevel's events (rows, beats, tags, conditionals) at their bars and beats.
public class CustomLevel : LevelBase
{
	public CustomLevel(RDLevelData data) : base(data) { }
}

// Built-in levels shipped as .rdlevels that name these classes (settings.customClass); the rank screen and the heart know them.
public class Level_VividStasis : CustomLevel
{
	public Level_VividStasis(RDLevelData data) : base(data) { }
}

public class Level_Unbeatable : CustomLevel
{
	public Level_Unbeatable(RDLevelData data) : base(data) { }
}
