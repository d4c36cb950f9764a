/*
 * Cycles through the Level enum values whose names start with "Level_", shows the selected one
 * without that prefix, and starts it. Start builds the filtered array; the previous and next
 * buttons wrap around it; PlayLevel copies the autoplay toggle into the debug settings before
 * loading the level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RDAlphaLevelSelect : MonoBehaviour
{
	private Level[] mLevels;
	private int mLevelIndex = 0;

	public Text levelName;
	public Toggle autoplayToggle;

	private void Start()
	{
		scnBase.currentLevelSelect = "scnAlphaLevelSelect";

		Array levelEnumValues = Enum.GetValues(typeof(Level));
		mLevels = levelEnumValues as Level[];

		// Count levels and create new array with correct size
		List<Level> levels = new List<Level>();
		foreach (Level level in mLevels)
		{
			if (level.ToString().StartsWith("Level_"))
				levels.Add(level);
		}
		mLevels = levels.ToArray();

		autoplayToggle.isOn = DebugSettings.instance.Auto;
		
		ShowLabel();
	}

	// Display Label corresponding to current mLevelIndex
	private void ShowLabel()
	{
		// Substring(6) drops the six-character "Level_" prefix, so "Level_Foo" is shown as "Foo".
		levelName.text = mLevels[mLevelIndex].ToString().Substring(6);
	}

	public void GoToPreviousLevel()
	{
		mLevelIndex--;
		if (mLevelIndex == -1)
			mLevelIndex = mLevels.Length - 1;
		ShowLabel();
	}

	public void GoToNextLevel()
	{
		// The modulo wraps the last index back to 0.
		mLevelIndex = (mLevelIndex + 1) % mLevels.Length;
		ShowLabel();
	}

	public void PlayLevel()
	{
		print(mLevels[mLevelIndex].ToString());
		DebugSettings.instance.Auto = autoplayToggle.isOn;
		scnBase.GoToLevelWithEnum(mLevels[mLevelIndex]);
	}
}
