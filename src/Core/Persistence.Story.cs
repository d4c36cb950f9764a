/*
 * Stores each save slot's story progress as string entries in that slot's prefs file, and stores
 * custom-level ranks in a separate file. Level ranks live under "rank." plus the level name. Reads
 * take the current slot unless a slot index is given, and GetLevelRank can also take the best rank
 * across all slots through IsBetterRank. Most setters only change the in-memory slot, so callers
 * must later call SaveCurrentSlot or SaveAll. SetLevelRank, the unlock and delete methods,
 * SetDidCalibration, SetTempresScore and SetCustomLevelRank write their file themselves.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// Per-slot story progress and scores, and the custom level ranks.
public static partial class Persistence
{
	private const string RankPrefix = "rank.";

	/// <summary>
	/// The Level overload passes the enum name as the key part, so a Level and its name as a string
	/// share one entry.
	/// </summary>
	public static Rank GetLevelRank(Level level, bool fromAnySlot = false, int slotIndex = -1) => GetLevelRank(level.ToString(), fromAnySlot, slotIndex);

	// fromAnySlot: the best rank any slot holds.
	public static Rank GetLevelRank(string level, bool fromAnySlot = false, int slotIndex = -1)
	{
		// A slotIndex of -1 means the current slot. A level with no stored entry, or one that
		// won't parse, reads as NotAvailable.
		if (!fromAnySlot) return (Rank)Slot(slotIndex).GetInt(RankPrefix + level, (int)Rank.NotAvailable);
		// The loop starts at NotAvailable and takes each slot's rank only when IsBetterRank
		// prefers it, so a tie keeps the earlier slot's value.
		Rank best = Rank.NotAvailable;
		for (int i = 0; i < SlotCount; i++)
		{
			Rank r = GetLevelRank(level, false, i);
			if (IsBetterRank(r, best)) best = r;
		}
		return best;
	}

	public static void SetLevelRank(Level level, Rank rank, bool playerChoice = true, bool saveToFile = true) => SetLevelRank(level.ToString(), rank, playerChoice, saveToFile);
	public static void SetLevelRank(Level level, int rank, bool playerChoice = true, bool saveToFile = true) => SetLevelRank(level.ToString(), (Rank)rank, playerChoice, saveToFile);

	// Unlock states (negative ranks) are set as given. A result never replaces a better one the slot holds; when the
	// player's own result passes a level that was not passed, the game result becomes LevelJustPassed.
	public static void SetLevelRank(string level, Rank rank, bool playerChoice = true, bool saveToFile = true)
	{
		// Both the old rank read here and the write below use the current slot only.
		Rank old = GetLevelRank(level);
		// A result is dropped when the slot has already passed the level and the new rank is not
		// strictly better, so an equal rank is skipped. A negative rank skips this check and is
		// always written. A result for a level not yet passed is written even if it is lower.
		if ((int)rank >= 0 && old.passed && !IsBetterRank(rank, old)) return;
		slot.Set(RankPrefix + level, (int)rank);
		// The game result is set before the save below, so both land in the same file write. It is
		// set only on the first pass chosen by the player.
		if (playerChoice && rank.passed && !old.passed) SetGameResult(GameResult.LevelJustPassed);
		if (saveToFile) slot.Save();
	}

	/// <summary>
	/// Writes the raw value without comparing ranks, without setting a game result and without
	/// saving.
	/// </summary>
	public static void SetLevelRankInternal(Level level, int rank) => slot.Set(RankPrefix + level, rank);

	public static bool IsBetterRank(Rank rank, Rank than)
	{
		int a = rank.ComparativeInt(), b = than.ComparativeInt();
		// ComparativeInt decides first. Only when two ranks tie on it does the larger enum value
		// win. Equal ranks return false.
		return a != b ? a > b : (int)rank > (int)than;
	}

	public static LevelState GetStateFromLevel(Level level, int slotIndex = -1) => GetStateFromLevel(level.ToString(), slotIndex);

	public static LevelState GetStateFromLevel(string level, int slotIndex = -1)
	{
		// A slotIndex of -1 reads the current slot.
		Rank rank = GetLevelRank(level, false, slotIndex);
		if (rank == Rank.NotAvailable) return LevelState.NotAvailable;
		return rank.passed ? LevelState.Passed : LevelState.NotPassed;
	}

	/// <summary>
	/// Checks the best rank over all slots, so the level counts as cleared if any slot has passed
	/// it.
	/// </summary>
	public static bool GetLevelClearedByAnySlot(Level level) => GetLevelRank(level, true).passed;

	/// <summary>
	/// Distinct drops repeats that Enum.GetValues returns for aliased enum values. The array is
	/// rebuilt on each access.
	/// </summary>
	private static Level[] AllLevels => ((Level[])Enum.GetValues(typeof(Level))).Distinct().Where(l => l != Level.None && l != Level.Custom).ToArray();

	public static void UnlockAllLevels()
	{
		foreach (Level level in AllLevels)
			if (GetLevelRank(level) == Rank.NotAvailable) slot.Set(RankPrefix + level, (int)Rank.NeverPlayed);
		slot.Save();
	}

	// true: every level of the slot is open; false: every level is locked again.
	public static void ToggleLevelsState(bool unlocked)
	{
		// Locking calls DeleteRankLevelData, which removes every rank entry of the slot, including
		// earned results.
		if (unlocked) UnlockAllLevels();
		else DeleteRankLevelData();
	}

	public static void DeleteRankLevelData()
	{
		// Keys returns a copied list, so removing entries from the dictionary during this loop
		// does not disturb the enumeration.
		foreach (string key in slot.Keys.Where(k => k.StartsWith(RankPrefix)))
			slot.Remove(key);
		slot.Save();
	}

	/// <summary>
	/// Collects the current slot's rank for each metadata entry that is not of type Intro, Tutorial
	/// or Cutscene, and hands those ranks to GameCompletion.
	/// </summary>
	public static GameCompletion GetGameCompletion() =>
		new GameCompletion(GC.levelMetadata.Where(m => m.Value.type != LevelType.Intro && m.Value.type != LevelType.Tutorial
			&& m.Value.type != LevelType.Cutscene).Select(m => GetLevelRank(m.Key)));

	// Achievements for passed levels go to the platform's store, which is not available here.
	public static void GiveLevelAchievements()
	{
		// Counts only the current slot's passed levels, and the count is only logged.
		int passed = AllLevels.Count(l => GetLevelRank(l).passed);
		Debug.Log($"Level achievements: {passed} levels passed in slot {currentSlotIndex} (no platform achievement service here)");
	}

	/// <summary>
	/// The result is stored by enum name. A missing or unknown name reads as GameResult.None.
	/// </summary>
	public static GameResult GetGameResult() => slot.GetEnum("gameResult", GameResult.None);
	public static void SetGameResult(GameResult result) => slot.Set("gameResult", result);
	public static string GetLastPlayedLevel() => slot.GetString("lastPlayedLevel");
	public static void SetLastPlayedLevel(Level level) => slot.Set("lastPlayedLevel", level.ToString());
	public static void SetLastPlayedLevel(string level) => slot.Set("lastPlayedLevel", level);
	/// <summary>
	/// Each level has its own key, for example "tries.Level1". Missing counts read as 0.
	/// </summary>
	public static int GetTriesToClearLevel(string level) => slot.GetInt("tries." + level, 0);
	public static void SetTriesToClearLevel(string level, int tries) => slot.Set("tries." + level, tries);
	public static int GetLevelScore(string level) => slot.GetInt("score." + level, 0);
	public static void SetLevelScore(string level, int score) => slot.Set("score." + level, score);
	public static float GetMistakeCount() => slot.GetFloat("mistakeCount", 0f);
	/// <summary>
	/// Floats are stored with round-trip formatting, so they read back unchanged.
	/// </summary>
	public static void SetMistakeCount(float mistakes) => slot.Set("mistakeCount", mistakes);
	public static float GetMistakeOffset() => slot.GetFloat("mistakeOffset", 0f);
	public static void SetMistakeOffset(float offset) => slot.Set("mistakeOffset", offset);

	/// <summary>
	/// Defaults to true, so a new or cleared slot counts as a first play.
	/// </summary>
	public static bool GetFirstTimePlaying() => slot.GetBool("firstTimePlaying", true);
	public static void SetFirstTimePlaying(bool v) => slot.Set("firstTimePlaying", v);
	public static bool GetDidCalibration() => slot.GetBool("didCalibration", false);
	/// <summary>
	/// Unlike the neighbouring setters, this one writes the slot file at once.
	/// </summary>
	public static void SetDidCalibration(bool v) { slot.Set("didCalibration", v); slot.Save(); }
	public static bool GetPaigeEnding() => slot.GetBool("paigeEnding", false);
	public static void SetPaigeEnding(bool v) => slot.Set("paigeEnding", v);
	public static bool GetIanDesktopLogin() => slot.GetBool("ianDesktopLogin", false);
	public static void SetIanDesktopLogin(bool v) => slot.Set("ianDesktopLogin", v);

	// Cutscenes seen
	public static bool GetPlayedPassedLevelCutscene() => slot.GetBool("played.passedLevelCutscene", false);
	/// <summary>
	/// None of these cutscene setters save. An unset flag reads as false.
	/// </summary>
	public static void SetPlayedPassedLevelCutscene(bool v) => slot.Set("played.passedLevelCutscene", v);
	public static bool GetPlayedPostAct2Cutscene() => slot.GetBool("played.postAct2", false);
	public static void SetPlayedPostAct2Cutscene(bool v) => slot.Set("played.postAct2", v);
	public static bool GetPlayedPostAct3Cutscene() => slot.GetBool("played.postAct3", false);
	public static void SetPlayedPostAct3Cutscene(bool v) => slot.Set("played.postAct3", v);
	public static bool GetPlayedPostAct4Cutscene() => slot.GetBool("played.postAct4", false);
	public static void SetPlayedPostAct4Cutscene(bool v) => slot.Set("played.postAct4", v);
	public static bool GetPlayedPreAct5Cutscene() => slot.GetBool("played.preAct5", false);
	public static void SetPlayedPreAct5Cutscene(bool v) => slot.Set("played.preAct5", v);
	public static bool GetPlayedPreAct6Cutscene() => slot.GetBool("played.preAct6", false);
	public static void SetPlayedPreAct6Cutscene(bool v) => slot.Set("played.preAct6", v);
	public static bool GetPlayedAct6Intro() => slot.GetBool("played.act6Intro", false);
	public static void SetPlayedAct6Intro(bool v) => slot.Set("played.act6Intro", v);
	public static bool GetPlayedHaileyDuetIntroduction() => slot.GetBool("played.haileyDuetIntroduction", false);
	public static void SetPlayedHaileyDuetIntroduction(bool v) => slot.Set("played.haileyDuetIntroduction", v);
	public static bool GetPlayedPreBitternessCutscene() => slot.GetBool("played.preBitterness", false);
	public static void SetPlayedPreBitternessCutscene(bool v) => slot.Set("played.preBitterness", v);
	public static bool GetPlayedRooftopCutscene() => slot.GetBool("played.rooftop", false);
	public static void SetPlayedRooftopCutscene(bool v) => slot.Set("played.rooftop", v);

	// Rhythm Weightlifter (per level index) and Tempres
	public static int GetRhythmWeightlifterConsistency(int level) => slot.GetInt("rw.consistency." + level, 0);
	/// <summary>
	/// Keys take the numeric level index, so level 3 uses "rw.consistency.3".
	/// </summary>
	public static void SetRhythmWeightlifterConsistency(int level, int v) => slot.Set("rw.consistency." + level, v);
	public static int GetRhythmWeightlifterSpeed(int level) => slot.GetInt("rw.speed." + level, 0);
	public static void SetRhythmWeightlifterSpeed(int level, int v) => slot.Set("rw.speed." + level, v);
	public static int GetRhythmWeightlifterScore(int level) => slot.GetInt("rw.score." + level, 0);
	public static void SetRhythmWeightlifterScore(int level, int v) => slot.Set("rw.score." + level, v);
	public static int GetRhythmWeightlifterLastLevel() => slot.GetInt("rw.lastLevel", 0);
	/// <summary>
	/// Writes the same "rw.lastLevel" key that GetRhythmWeightlifterLastLevel reads.
	/// </summary>
	public static void SetRhythmWeightlifterLastLevelUnlocked(int v) => slot.Set("rw.lastLevel", v);
	public static int GetBestInfiniteRound() => slot.GetInt("rw.bestInfiniteRound", 0);
	public static void SetRhythmWeightlifterBestInfiniteRound(int v) => slot.Set("rw.bestInfiniteRound", v);
	public static float GetTempresScore() => slot.GetFloat("tempresScore", 0f);
	/// <summary>
	/// Saves at once, like SetDidCalibration.
	/// </summary>
	public static void SetTempresScore(float v) { slot.Set("tempresScore", v); slot.Save(); }

	// Custom levels, by the level's content hash and the speed it was played at; -2 (NotAvailable) when unknown.
	private static string CustomKey(string hash, float speed) => hash + "@" + speed.ToString("0.##", CultureInfo.InvariantCulture);
	public static int GetCustomLevelRank(string hash, float speed) => customLevelPrefs.GetInt(CustomKey(hash, speed), (int)Rank.NotAvailable);

	public static void SetCustomLevelRank(string hash, Rank rank, float speed)
	{
		// Overwrites without comparing to the stored rank, then writes the custom-levels file at
		// once.
		customLevelPrefs.Set(CustomKey(hash, speed), (int)rank);
		customLevelPrefs.Save();
	}
}
