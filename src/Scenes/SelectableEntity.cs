using System.Collections.Generic;
using UnityEngine;

// Something the cursor can stop at in the level-select wards: a patient (SelectableCharacter) or an object (door, elevator, item).
// Built from the levelSequence data, not a component: gameObject is the scene object it stands for.
public class SelectableEntity
{
	public string id;
	public GameObject gameObject;
	public Vector2 gamePosition;
	public int group;
	public bool normalEnabled;
	public bool hardEnabled;
	public LevelType levelType;
	public Vector3 cameraOffset;
	public Vector3 descriptionOffset;
	public Vector3 upArrowOffset;
	public Vector3 downArrowOffset;
}

public class SelectableCharacter : SelectableEntity
{
	public Dictionary<Difficulty, Level> levels = new Dictionary<Difficulty, Level>();
	public List<Level> unlocks = new List<Level>();
	public Character[] charactersNormal = new Character[0];
	public Character[] charactersHard = new Character[0];
	public Character[] portraitsNormal = new Character[0];
	public Character[] portraitsHard = new Character[0];
	public int bpmNormal;
	public int bpmHard;
	public bool leftPager;
	public bool skipCamAnimOnSelect;
	public scrChar[] childAnimations = new scrChar[0];
	scrChar _animation;

	// The patient's sprite: set by the level select, or the scrChar on its scene object.
	public scrChar animation
	{
		get => _animation != null ? _animation : (_animation = gameObject != null ? gameObject.GetComponent<scrChar>() : null);
		set => _animation = value;
	}

	Level normalLevel => levels.TryGetValue(Difficulty.Normal, out Level l) ? l : Level.None;
	string levelId => GC.levelMetadata.TryGetValue(normalLevel, out LevelMetadata m) ? m.id ?? "" : "";

	public bool isBossLevel => levelType == LevelType.Boss;
	public bool isIntermission => levelType == LevelType.Intermission;
	// Bonus levels carry a "B" in their ward id (2-B1, 5-B1, B-1); collabs are the guest games' levels (X-MAT, MD-1, ...).
	public bool isBonus => levelId.StartsWith("B-") || levelId.Contains("-B");
	public bool isCollab => levelId.StartsWith("MD-") || (levelId.StartsWith("X-") && levelId.Length > 3);
}

public class SelectableObject : SelectableEntity
{
	public string action;

	// What an object does when no special case of the level select took it: a level name starts that level,
	// anything else is a knot of the level-select dialogue.
	public void ActionToPerform(Difficulty difficulty, string action)
	{
		scnLevelSelect levelSelect = scnLevelSelect.instance;
		if (RDUtils.ParseEnum(action, Level.None) != Level.None)
		{
			levelSelect.dialogueIsRunning = false;
			levelSelect.GoToLevelSequence(action);
			return;
		}
		levelSelect.ink.Run(scnLevelSelect.LevelSelectDialogueFile, action, () =>
		{
			levelSelect.controlsAreLocked = false;
			levelSelect.dialogueIsRunning = false;
		});
	}
}
