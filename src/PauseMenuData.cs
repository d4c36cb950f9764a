/*
 * Asset that holds every pause menu option and every menu page (mode). Initialize indexes both
 * into dictionaries and must run before GetModeContents or GetModeByName, which read those
 * dictionaries. GetModeContents walks a mode's content names in order and returns the matching
 * options, leaving out those that the platform, the build or narration support rule out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PauseMenuData", menuName = "RhythmDoctor/PauseMenuData", order = 6)]
public class PauseMenuData : ScriptableObject
{
	public PauseMenuContentData[] contents;

	public PauseMenuModeData[] modes;

	private Dictionary<PauseContentName, PauseMenuContentData> pauseContentsDict;

	private Dictionary<PauseModeName, PauseMenuModeData> pauseModesDict;

	/// <summary>
	/// Marked NonSerialized, so the flag is not saved with the asset.
	/// </summary>
	[NonSerialized]
	private bool isInitialized = false;

	public void Initialize()
	{
		if (isInitialized)
		{
			return;
		}
		pauseContentsDict = new Dictionary<PauseContentName, PauseMenuContentData>();
		PauseMenuContentData[] array = contents;
		foreach (PauseMenuContentData pauseMenuContentData in array)
		{
			// On Linux the WindowMovement option is kept out of the dictionary, so no page can
			// show it there. A repeated option name throws from Dictionary.Add.
			if (!scnBase.isLinux || pauseMenuContentData.name != PauseContentName.WindowMovement)
			{
				pauseContentsDict.Add(pauseMenuContentData.name, pauseMenuContentData);
			}
		}
		pauseModesDict = new Dictionary<PauseModeName, PauseMenuModeData>();
		PauseMenuModeData[] array2 = modes;
		foreach (PauseMenuModeData pauseMenuModeData in array2)
		{
			// Mode names must be unique too, because Add throws on a duplicate.
			pauseModesDict.Add(pauseMenuModeData.name, pauseMenuModeData);
		}
		isInitialized = true;
	}

	public List<PauseMenuContentData> GetModeContents(PauseModeName modeName)
	{
		PauseMenuModeData value = new PauseMenuModeData();
		if (pauseModesDict.TryGetValue(modeName, out value))
		{
			List<PauseMenuContentData> list = new List<PauseMenuContentData>();
			PauseContentName[] contentNames = value.contentNames;
			foreach (PauseContentName name in contentNames)
			{
				// Searches all options for each listed name. The break after the first match means
				// each name adds at most one option, and a name with no option adds nothing.
				foreach (PauseMenuContentData value2 in pauseContentsDict.Values)
				{
					if (name != value2.name)
					{
						continue;
					}
					bool flag = true;
					// BackgroundDimming is left out on every platform.
					if (name == PauseContentName.BackgroundDimming)
					{
						flag = false;
					}
					switch (name)
					{
					case PauseContentName.NarrationSettings:
					case PauseContentName.NarrationDelayed:
					case PauseContentName.RowInfoCuesGlossary:
						if (!Narration.IsAvailable)
						{
							flag = false;
						}
						break;
					}
					// The build whose product name is the editor leaves out first-time setup,
					// calibration reset and voice options.
					if (Application.productName == "Rhythm Doctor Editor" && (name == PauseContentName.ReenterFirstTimeSetup || name == PauseContentName.ResetCalibrationDialogue || name == PauseContentName.Voices))
					{
						flag = false;
					}
					if (name == PauseContentName.ForceSAPINarration && !scnBase.isWindows)
					{
						flag = false;
						RDBaseDllDummy.printem("Hiding SAPI option for non-Windows system");
					}
					// Speech rate and volume are listed only on Mac and Linux.
					if (name == PauseContentName.SpeechRate || name == PauseContentName.SpeechVolume)
					{
						if (!scnBase.isMac && !scnBase.isLinux)
						{
							flag = false;
							RDBaseDllDummy.printem("Hiding Speech Rate and Volume settings for non-Mac, non-Linux system.");
						}
					}
					if (flag)
					{
						list.Add(value2);
					}
					break;
				}
			}
			return list;
		}
		// An unknown mode logs an error and returns null rather than an empty list.
		Debug.LogError("No Pause Mode exists with the name: " + modeName);
		return null;
	}

	public PauseMenuModeData GetModeByName(PauseModeName modeName)
	{
		PauseMenuModeData value = new PauseMenuModeData();
		if (pauseModesDict.TryGetValue(modeName, out value))
		{
			return value;
		}
		Debug.LogError("No Pause Mode exists with the name: " + modeName);
		return null;
	}
}
