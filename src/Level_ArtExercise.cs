/*
 * Level class whose bar hook does nothing and needs no setup.
 */
using UnityEngine;

public class Level_ArtExercise : LevelBase
{
	public Level_ArtExercise(RDLevelEditor.RDLevelData data) : base(data) {
		
	}

	public override void preactions() {
		
	}
}
