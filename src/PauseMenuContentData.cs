/*
 * Describes one pause menu option and holds its current choice in currentIndex. SetStartValue
 * seeds the choice from a stored setting, and ChangeValue steps it left or right. CanChangeLeft
 * and CanChangeRight report whether a step would stay in range, and IndexPercentage maps the
 * choice onto 0..1. Both SetStartValue and ChangeValue return a display string and set isKey,
 * which tells whether that string is a localization key built from an enum prefix or text to show
 * as it is. The resolution list is built from the monitor size and cached in a static field shared
 * by every instance.
 */
using System;
using System.Linq;
using RDLevelEditor;
using RDTools;
using UnityEngine;

[Serializable]
public class PauseMenuContentData
{
	private const int TrueInt = 1;

	private const int FalseInt = 0;

	public PauseContentName name;

	public Sprite icon;

	public bool needsConfirmation;

	public PauseContentValueType valueType;

	/// <summary>
	/// For list-backed types this is a position in the option list; for Int it is the value itself,
	/// clamped to minIntValue..maxIntValue; for Bool it is 1 for true and 0 for false.
	/// </summary>
	public int currentIndex;

	/// <summary>
	/// Which difficulty list is used depends on Persistence.GetExtraDifficultyOptions, so the same
	/// index names different modes in each list: index 2 is Hard in this list but Easy in the extra
	/// list.
	/// </summary>
	public readonly DefibMode[] DefaultDifficultyOptions = new DefibMode[3]
	{
		DefibMode.Easy,
		DefibMode.Normal,
		DefibMode.Hard
	};

	public readonly DefibMode[] ExtraDifficultyOptions = new DefibMode[5]
	{
		DefibMode.Unmissable,
		DefibMode.VeryEasy,
		DefibMode.Easy,
		DefibMode.Normal,
		DefibMode.Hard
	};

	/// <summary>
	/// Linux, mobile and console builds get only Simulate (see usesConsoleWindowMovement); other
	/// desktop builds get all three modes.
	/// </summary>
	private static readonly WindowMovement[] DesktopWindowMovements = new WindowMovement[3]
	{
		WindowMovement.Full,
		WindowMovement.OneScreen,
		WindowMovement.Simulate
	};

	private static readonly WindowMovement[] ConsoleWindowMovements = new WindowMovement[1] { WindowMovement.Simulate };

	/// <summary>
	/// Each of these prefixes, joined to an enum value's name, forms the localization key that
	/// ChangeValue and SetStartValue return.
	/// </summary>
	private const string windowMovementPrefixKey = "enum.WindowMovement.";

	private const string defibPrefixKey = "enum.DefibMode.";

	private const string accessibilityScopePrefixKey = "enum.AccessibilityScope.";

	private const string discordPresencePrefixKey = "enum.DiscordPresence.";

	public readonly AccessibilityScope[] AccessibilityScopes = new AccessibilityScope[2]
	{
		AccessibilityScope.StoryLevelsOnly,
		AccessibilityScope.AllLevels
	};

	public readonly DiscordPresence[] DiscordPresences = new DiscordPresence[5]
	{
		DiscordPresence.Full,
		DiscordPresence.NoEditor,
		DiscordPresence.NoCustom,
		DiscordPresence.Never,
		DiscordPresence.Disabled
	};

	/// <summary>
	/// Entries for the String type. They are returned with isKey left true, so each entry is used
	/// as a localization key.
	/// </summary>
	public string[] stringSelectablesValue;

	public int minIntValue;

	public int maxIntValue;

	/// <summary>
	/// changeIntValue is the normal step for Int. A shiftChangeIntValue above zero is the step used
	/// while shift is held; zero or less disables the shift step.
	/// </summary>
	public int changeIntValue;

	public int shiftChangeIntValue;

	/// <summary>
	/// Returned for Bool with isKey left true.
	/// </summary>
	public string trueText;

	public string falseText;

	public readonly ReportPosition[] ReportPositions = new ReportPosition[3]
	{
		ReportPosition.Never,
		ReportPosition.Once,
		ReportPosition.Always
	};

	private const string LanguageToken = "enum.SystemLanguage.";

	private const string MaxResolutionShortToken = "pauseMenu.levelDetail.maxResolutionShort";

	private const string MaxResolutionLongToken = "pauseMenu.levelDetail.maxResolutionLong";

	private const string reportPositionToken = "enum.ReportPosition.";

	/// <summary>
	/// ChangeValue sets this to true only when the last step actually moved the value. Steps that
	/// would leave the range leave it false, while Bool always sets it true.
	/// </summary>
	[NonSerialized]
	public bool changedValue;

	private bool changedValueUsingShift;

	public float iconSize = 10f;

	/// <summary>
	/// Shared cache of window sizes; null means AvailableResolutions rebuilds the list on its next
	/// read.
	/// </summary>
	private static Resolution[] _availableResolutions;

	/// <summary>
	/// Maps each option that opens a submenu to the mode it opens; any other name logs an error and
	/// yields PauseModeName.None.
	/// </summary>
	public PauseModeName targetMode
	{
		get
		{
			switch (name)
			{
			case PauseContentName.Settings:
				return PauseModeName.GameSettings;
			case PauseContentName.GeneralSettings:
				return PauseModeName.GameGeneralSettings;
			case PauseContentName.AccessibilitySettings:
				return PauseModeName.AccessibilitySettings;
			case PauseContentName.AdvancedSettings:
				return PauseModeName.AdvancedSettings;
			case PauseContentName.AudioSettings:
				return PauseModeName.AudioSettings;
			default:
				Debug.LogError("Add target mode for mode changer " + name.ToString() + " here");
				return PauseModeName.None;
			}
		}
	}

	public WindowMovement currentWindowMovementValue => WindowMovements[currentIndex];

	/// <summary>
	/// True on Linux, mobile and console builds.
	/// </summary>
	public static bool usesConsoleWindowMovement
	{
		get
		{
			if (!scnBase.isLinux && !scnBase.isMobile)
			{
				return scnBase.isConsole;
			}
			return true;
		}
	}

	public static WindowMovement[] WindowMovements
	{
		get
		{
			if (!usesConsoleWindowMovement)
			{
				return DesktopWindowMovements;
			}
			return ConsoleWindowMovements;
		}
	}

	public DefibMode currentDefibValue => defibOptions[currentIndex];

	public DefibMode[] defibOptions
	{
		get
		{
			if (!Persistence.GetExtraDifficultyOptions())
			{
				return DefaultDifficultyOptions;
			}
			return ExtraDifficultyOptions;
		}
	}

	public AccessibilityScope currentAccessibilityScopeValue => AccessibilityScopes[currentIndex];

	public DiscordPresence currentDiscordPresenceValue => DiscordPresences[currentIndex];

	public string CurrentStringValue => stringSelectablesValue[currentIndex];

	private bool UsesShiftChangeValue => shiftChangeIntValue > 0;

	/// <summary>
	/// Index 1 means true, matching the Bool handling in SetStartValue and ChangeValue.
	/// </summary>
	public bool CurrentBoolValue => currentIndex == 1;

	/// <summary>
	/// The Voices option uses the voice language list; every other language option uses the
	/// interface language list.
	/// </summary>
	private System.Collections.Generic.List<SystemLanguage> AvailableLanguages
	{
		get
		{
			if (name != PauseContentName.Voices)
			{
				return RDString.AvailableLanguages;
			}
			return RDString.AvailableVoiceLanguages;
		}
	}

	public SystemLanguage CurrentLanguage => AvailableLanguages[currentIndex];

	public ReportPosition currentReportPositionValue => ReportPositions[currentIndex];

	/// <summary>
	/// Builds the 16:9 window sizes on offer. It first crops the current monitor size to 16:9. It
	/// then lists multiples of a 352x198 base, from 2x upward, while each is smaller than the
	/// cropped monitor in both width and height, and finally adds the cropped monitor size.
	/// Example: a 2560x1080 monitor crops to 1920x1080; the loop adds 704x396 through 1760x990 (2x
	/// to 5x) and stops at 6x (2112x1188); 1920x1080 comes last.
	/// </summary>
	public static void UpdateAvailableResolutions()
	{
		Resolution sourceMonitor = default(Resolution);
		sourceMonitor = (PlatformHelper.instance as PlatformHelperWindows).GetCurrentMonitorResolution(IntPtr.Zero);
		float num = (float)sourceMonitor.width * 1f / (float)sourceMonitor.height;
		// A monitor wider than 16:9 keeps its height and loses width, and a taller one keeps its
		// width and loses height. For example, 1920x1200 becomes 1920x1080.
		if (num != 16f / 9f)
		{
			if (num > 16f / 9f)
			{
				sourceMonitor.width = Mathf.RoundToInt((float)sourceMonitor.height * (16f / 9f));
			}
			else
			{
				sourceMonitor.height = Mathf.RoundToInt((float)sourceMonitor.width / (16f / 9f));
			}
		}
		int num2 = 2;
		// Every generated size carries the current screen refresh rate.
		RefreshRate refreshRateRatio = Screen.currentResolution.refreshRateRatio;
		Resolution xResolution = GetXResolution(num2, refreshRateRatio);
		System.Collections.Generic.List<Resolution> list = new System.Collections.Generic.List<Resolution>();
		// The do-while always adds the 2x size, even when the monitor is smaller than 704x396.
		do
		{
			list.Add(xResolution);
			num2++;
			xResolution = GetXResolution(num2, refreshRateRatio);
		}
		while (xResolution.width < sourceMonitor.width && xResolution.height < sourceMonitor.height);
		list.Add(sourceMonitor);
		_availableResolutions = list.Distinct().ToArray();
	}

	/// <summary>
	/// Built lazily on first read and reused after that. SetStartValue clears the cache for the
	/// Resolution type, so the list is rebuilt for the current monitor.
	/// </summary>
	public static Resolution[] AvailableResolutions
	{
		get
		{
			if (_availableResolutions == null)
			{
				UpdateAvailableResolutions();
			}
			return _availableResolutions;
		}
	}

	public bool IsFullResolution => scrVfxControl.ScaleIsFullResolution(CurrentResolutionScale);

	/// <summary>
	/// The first generated entry is the 2x multiple, so index n stands for scale n+2.
	/// </summary>
	public int CurrentResolutionScale => currentIndex + 2;

	/// <summary>
	/// Returns text such as "3x", or the localized max-resolution label when scrVfxControl reports
	/// the scale as full resolution.
	/// </summary>
	public string CurrentShortResolution
	{
		get
		{
			if (!IsFullResolution)
			{
				return $"{CurrentResolutionScale}x";
			}
			return RDString.Get("pauseMenu.levelDetail.maxResolutionShort");
		}
	}

	/// <summary>
	/// Reads the size from the resolution list; for example, index 0 gives "704x396".
	/// </summary>
	public string CurrentLongResolution
	{
		get
		{
			Resolution resolution = AvailableResolutions[currentIndex];
			return $"{resolution.width}x{resolution.height}";
		}
	}

	/// <summary>
	/// For list-backed types this asks whether currentIndex+1 is still a valid index. For Int it
	/// allows a step if the normal step stays at or below max, or else if a shift step is set and
	/// that step fits. Example: value 8, max 10, step 5, shift step 2 returns true, because 8+2
	/// fits. Bool can always change because it toggles.
	/// </summary>
	public bool CanChangeRight()
	{
		switch (valueType)
		{
		case PauseContentValueType.String:
			return currentIndex + 1 <= stringSelectablesValue.Length - 1;
		case PauseContentValueType.Int:
			if (currentIndex + changeIntValue > maxIntValue)
			{
				if (UsesShiftChangeValue)
				{
					return currentIndex + shiftChangeIntValue <= maxIntValue;
				}
				return false;
			}
			return true;
		case PauseContentValueType.Bool:
			return true;
		case PauseContentValueType.LanguageLocalization:
			return currentIndex + 1 <= AvailableLanguages.Count - 1;
		case PauseContentValueType.Resolution:
			return currentIndex + 1 <= AvailableResolutions.Length - 1;
		case PauseContentValueType.Defibrillator:
			return currentIndex + 1 <= defibOptions.Length - 1;
		case PauseContentValueType.WindowMovement:
			return currentIndex + 1 <= WindowMovements.Length - 1;
		case PauseContentValueType.AccessibilityScope:
			return currentIndex + 1 <= AccessibilityScopes.Length - 1;
		case PauseContentValueType.NarrationReportPosition:
			return currentIndex + 1 <= ReportPositions.Length - 1;
		case PauseContentValueType.DiscordPresence:
			return currentIndex + 1 <= DiscordPresences.Length - 1;
		default:
			RDBaseDllDummy.printem("Did not found valueType: " + valueType.ToString());
			return false;
		}
	}

	/// <summary>
	/// Mirrors CanChangeRight: it checks Int against minIntValue and every list-backed type against
	/// index 0.
	/// </summary>
	public bool CanChangeLeft()
	{
		switch (valueType)
		{
		case PauseContentValueType.Int:
			if (currentIndex - changeIntValue >= minIntValue)
			{
				return true;
			}
			if (UsesShiftChangeValue)
			{
				return currentIndex - shiftChangeIntValue >= minIntValue;
			}
			return false;
		case PauseContentValueType.Bool:
			return true;
		case PauseContentValueType.String:
		case PauseContentValueType.LanguageLocalization:
		case PauseContentValueType.Resolution:
		case PauseContentValueType.Defibrillator:
		case PauseContentValueType.WindowMovement:
		case PauseContentValueType.AccessibilityScope:
		case PauseContentValueType.NarrationReportPosition:
		case PauseContentValueType.DiscordPresence:
			return currentIndex - 1 >= 0;
		default:
			RDBaseDllDummy.printem("Did not found valueType: " + valueType.ToString());
			return false;
		}
	}

	/// <summary>
	/// List-backed types move one slot through UpdateIntValue, so a step past either end leaves the
	/// index unchanged and changedValue false. Int moves by the shift step only when shift is held
	/// and a shift step is set. Example: value 50, step 5, shift step 10, direction -1 with shift
	/// held gives 40, and a step that would leave min..max changes nothing. Bool ignores direction
	/// and flips. Unknown types return null.
	/// </summary>
	public string ChangeValue(int direction, bool shiftPressed, out bool isKey)
	{
		isKey = true;
		changedValueUsingShift = shiftPressed;
		switch (valueType)
		{
		case PauseContentValueType.Defibrillator:
			UpdateIntValue(direction, 0, defibOptions.Length - 1);
			return "enum.DefibMode." + defibOptions[currentIndex];
		case PauseContentValueType.String:
			UpdateIntValue(direction, 0, stringSelectablesValue.Length - 1);
			return CurrentStringValue;
		case PauseContentValueType.Int:
		{
			changedValue = false;
			int num = ((shiftPressed && UsesShiftChangeValue) ? shiftChangeIntValue : changeIntValue);
			int num2 = currentIndex + num * direction;
			if (num2 >= minIntValue && num2 <= maxIntValue)
			{
				currentIndex = num2;
				changedValue = true;
			}
			isKey = false;
			return currentIndex.ToString();
		}
		case PauseContentValueType.Bool:
			changedValue = true;
			currentIndex = ((currentIndex == 1) ? 0 : 1);
			if (currentIndex != 1)
			{
				return falseText;
			}
			return trueText;
		case PauseContentValueType.LanguageLocalization:
			UpdateIntValue(direction, 0, AvailableLanguages.Count - 1);
			return "enum.SystemLanguage." + AvailableLanguages[currentIndex];
		// Returns the short label, such as "3x", with isKey false.
		case PauseContentValueType.Resolution:
			UpdateIntValue(direction, 0, AvailableResolutions.Length - 1);
			isKey = false;
			return CurrentShortResolution;
		case PauseContentValueType.WindowMovement:
			UpdateIntValue(direction, 0, WindowMovements.Length - 1);
			return "enum.WindowMovement." + currentWindowMovementValue;
		case PauseContentValueType.AccessibilityScope:
			UpdateIntValue(direction, 0, AccessibilityScopes.Length - 1);
			return "enum.AccessibilityScope." + currentAccessibilityScopeValue;
		case PauseContentValueType.NarrationReportPosition:
			UpdateIntValue(direction, 0, ReportPositions.Length - 1);
			return "enum.ReportPosition." + currentReportPositionValue;
		case PauseContentValueType.DiscordPresence:
			UpdateIntValue(direction, 0, DiscordPresences.Length - 1);
			return "enum.DiscordPresence." + currentDiscordPresenceValue;
		default:
			return null;
		}
	}

	/// <summary>
	/// Turns a stored setting into currentIndex and the text to show. The runtime type of value
	/// must match valueType: a DefibMode, an int index for String, anything whose ToString parses
	/// as an int for Int, a bool, or the matching enum. Language and Resolution ignore value and
	/// read the current language or screen size.
	/// </summary>
	public string SetStartValue(object value, out bool isKey)
	{
		isKey = true;
		switch (valueType)
		{
		case PauseContentValueType.Defibrillator:
		{
			DefibMode defibMode = (DefibMode)value;
			DefibMode[] array = (Persistence.GetExtraDifficultyOptions() ? ExtraDifficultyOptions : DefaultDifficultyOptions);
			// IndexOf gives -1 for a mode missing from the active list, and the clamp turns that
			// into 0. For example, VeryEasy with extra options off starts at Easy.
			currentIndex = Array.IndexOf(array, defibMode);
			currentIndex = Mathf.Clamp(currentIndex, 0, array.Length - 1);
			return "enum.DefibMode." + array[currentIndex];
		}
		case PauseContentValueType.String:
			currentIndex = (int)value;
			currentIndex = Mathf.Clamp(currentIndex, 0, stringSelectablesValue.Length - 1);
			return CurrentStringValue;
		case PauseContentValueType.Int:
			// When parsing fails, TryParse leaves currentIndex at 0 before the clamp.
			int.TryParse(value.ToString(), out currentIndex);
			currentIndex = Mathf.Clamp(currentIndex, minIntValue, maxIntValue);
			isKey = false;
			return currentIndex.ToString();
		case PauseContentValueType.Bool:
			currentIndex = (((bool)value) ? 1 : 0);
			if (currentIndex != 1)
			{
				return falseText;
			}
			return trueText;
		case PauseContentValueType.LanguageLocalization:
		{
			// The interface language is shown by its native name with isKey false; the Voices
			// option returns an enum key instead.
			SystemLanguage systemLanguage = ((name == PauseContentName.Voices) ? RDString.voiceLanguage : RDString.language);
			currentIndex = AvailableLanguages.IndexOf(systemLanguage);
			if (name == PauseContentName.Voices)
			{
				return "enum.SystemLanguage." + systemLanguage;
			}
			isKey = false;
			return RDString.GetNativeLanguageName(systemLanguage);
		}
		case PauseContentValueType.Resolution:
			_availableResolutions = null;
			isKey = false;
			// Chooses the entry that matches the current screen size. If no entry matches, it
			// falls back to the last entry, the cropped monitor size.
			currentIndex = Array.FindIndex(AvailableResolutions, (Resolution resolution) => resolution.width == Screen.width && resolution.height == Screen.height);
			if (currentIndex == -1)
			{
				currentIndex = AvailableResolutions.Length - 1;
			}
			return CurrentShortResolution;
		case PauseContentValueType.WindowMovement:
		{
			WindowMovement windowMovement = (WindowMovement)value;
			currentIndex = Array.IndexOf(WindowMovements, windowMovement);
			// A value missing from the list gives -1, which the clamp raises to the first entry.
			currentIndex = Mathf.Clamp(currentIndex, 0, WindowMovements.Length);
			return "enum.WindowMovement." + currentWindowMovementValue;
		}
		case PauseContentValueType.AccessibilityScope:
		{
			AccessibilityScope accessibilityScope2 = (AccessibilityScope)value;
			currentIndex = Array.IndexOf(AccessibilityScopes, accessibilityScope2);
			return "enum.AccessibilityScope." + currentAccessibilityScopeValue;
		}
		case PauseContentValueType.NarrationReportPosition:
		{
			ReportPosition reportPosition = (ReportPosition)value;
			currentIndex = Array.IndexOf(ReportPositions, reportPosition);
			return "enum.ReportPosition." + currentReportPositionValue;
		}
		case PauseContentValueType.DiscordPresence:
		{
			DiscordPresence discordPresence = (DiscordPresence)value;
			currentIndex = Array.IndexOf(DiscordPresences, discordPresence);
			currentIndex = Mathf.Clamp(currentIndex, 0, DiscordPresences.Length);
			return "enum.DiscordPresence." + currentDiscordPresenceValue;
		}
		default:
			return null;
		}
	}

	/// <summary>
	/// Moves currentIndex by direction only when the result stays within minValue..maxValue, and
	/// records in changedValue whether it moved.
	/// </summary>
	private void UpdateIntValue(int direction, int minValue, int maxValue)
	{
		changedValue = false;
		int num = currentIndex + direction;
		if (num >= minValue && num <= maxValue)
		{
			currentIndex = num;
			changedValue = true;
		}
	}

	/// <summary>
	/// Position of the current choice on a 0..1 scale. Int measures from minIntValue, so value 30
	/// in 0..100 gives 0.3. Bool and unknown types return -1.
	/// </summary>
	public float IndexPercentage
	{
		get
		{
			switch (valueType)
			{
			case PauseContentValueType.String:
				return (float)currentIndex / (float)(stringSelectablesValue.Length - 1);
			case PauseContentValueType.Int:
				return (float)(currentIndex - minIntValue) / (float)(maxIntValue - minIntValue);
			case PauseContentValueType.LanguageLocalization:
				return (float)currentIndex / (float)(AvailableLanguages.Count - 1);
			case PauseContentValueType.Resolution:
				return (float)currentIndex / (float)(AvailableResolutions.Length - 1);
			case PauseContentValueType.Defibrillator:
				return (float)currentIndex / (float)(defibOptions.Length - 1);
			case PauseContentValueType.WindowMovement:
				return (float)currentIndex / (float)(WindowMovements.Length - 1);
			case PauseContentValueType.AccessibilityScope:
				return (float)currentIndex / (float)(AccessibilityScopes.Length - 1);
			case PauseContentValueType.NarrationReportPosition:
				return (float)currentIndex / (float)(ReportPositions.Length - 1);
			case PauseContentValueType.DiscordPresence:
				return (float)currentIndex / (float)(DiscordPresences.Length - 1);
			case PauseContentValueType.Bool:
				return -1f;
			default:
				RDBaseDllDummy.printem("Did not found valueType: " + valueType.ToString());
				return -1f;
			}
		}
	}

	/// <summary>
	/// Multiplies a 352x198 base by scale; for example, scale 3 gives 1056x594.
	/// </summary>
	private static Resolution GetXResolution(int scale, RefreshRate refreshRate)
	{
		Resolution result = default(Resolution);
		result.width = 352 * scale;
		result.height = 198 * scale;
		result.refreshRateRatio = refreshRate;
		return result;
	}
}
