/*
 * Converts level names into Level values and Level values into the type named "Level_" followed by
 * the value's name. The struct pairs a bar number with an array of death-variant numbers.
 */
using System;

public struct GameOverBarInfo {
	public int bar;
	public int[] deathVariantInfo;

	public GameOverBarInfo(int bar, int[] deathVariantInfo) {
		this.bar = bar;
		this.deathVariantInfo = deathVariantInfo;
	}
}

public class LevelSelector
{
	public static Type GetLevelTypeFromEnum(Level ln) {
		return Type.GetType("Level_" + ln.ToString());
	}

	public static Level LevelFromString(string levelName) {
		if (string.IsNullOrEmpty(levelName)) {
			return Level.None;
		}
		// A name containing the internal marker maps to Custom before enum parsing is tried.
		if (levelName.Contains("*internal*/")) {
			return Level.Custom;
		}
		if (!Enum.TryParse(levelName, out Level result)) {
			result = Level.None;
			RDBaseDllDummy.printem("we had problems parsing " + levelName + ", returning " + result.ToString());
		}
		return result;
	}
}
