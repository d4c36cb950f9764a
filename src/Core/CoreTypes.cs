using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

// What the start-up knows: the scene the program began in (scnGame boots a level directly when it is the first
// scene) and, per level class, how often the player died at each bar this session.
public static class RDStartup
{
	public static string firstScene;

	// The scene the program was started in (a developer may start straight in scnGame: scnGame.Awake).
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void RecordFirstScene() => firstScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

	// Before the first scene: the game writes and reads numbers (level files, expressions, dialogue speeds) with ToString and
	// Parse, so it runs in the invariant culture whatever the machine's; levels play with the saved window movement.
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Boot()
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		RDC.windowMovement = Persistence.GetWindowMovement();
	}
	public static readonly Dictionary<Type, Dictionary<int, int>> levelDeathsAtBars = new Dictionary<Type, Dictionary<int, int>>();
}

// Values a speedrun timer reads from the running game.
public static class SpeedrunValues
{
	public static GameState currentGameState;
	public static string currentLevel;
	public static bool inGame;
	public static bool isLoading;
	public static int rank;
}

public static class Releases
{
	public const int releaseNumber = 0;
	public const string buildCommit = "local";
	public const string buildDate = "";
}

public static class Platform
{
	public const string Windows = "Windows", Mac = "Mac", Linux = "Linux", Android = "Android", iOS = "iOS", Switch = "Switch", Web = "Web", Other = "Other";
}

public static class FeatureSet
{
	public const string Desktop = "Desktop", SteamDeck = "SteamDeck", Mobile = "Mobile";
}

public enum Achievement { LevelSelectHeadache, LevelSelectSpam, Eavesdropping, RhythmDogtor }

public enum GameResult { None, LevelJustPassed, LevelAlreadyWasPassed }

public static class DefibrillatorGameMode
{
	// Modes above it count as hard, below it as easy (rank screen hand sprite).
	public const DefibMode ReallyHardish = DefibMode.Normal;
}

public static class PlayStyle
{
	public const PlayStyleChange BeatLoopOnly = PlayStyleChange.BeatLoopOnly;
}

public enum LangSection { Other }

// Marker for scenes that need a controller connected to go on.
public interface IRequiredControllerPrompt { }

// On-screen touch buttons of the mobile version; touch is not available here, so it holds no state.
public class VirtualTouchControls : MonoBehaviour { }

// Imported with `using static` by the error presentation; it has no members.
public static class LevelCorruptSave { }

// The booth (expo) build's idle timer: after a long time without input the booth goes back to its menu.
public static class BoothTimer
{
	public const float idleSeconds = 180f;
	private static BoothTimerRunner runner;

	public static void Run()
	{
		if (runner != null) return;
		var go = new GameObject("BoothTimer");
		UnityEngine.Object.DontDestroyOnLoad(go);
		runner = go.AddComponent<BoothTimerRunner>();
	}

	private class BoothTimerRunner : MonoBehaviour
	{
		private float lastInput;

		private void Update()
		{
			if (Input.anyKey) lastInput = Time.unscaledTime;
			if (Time.unscaledTime - lastInput > idleSeconds && scnBase.instance != null && !(scnBase.instance is scnExpoMenu))
			{
				lastInput = Time.unscaledTime;
				scnBase.GoToExpoLevelSelect();
			}
		}
	}
}

public static class PlayerPrefsJson
{
	// Folder holding the player's files (save data, arm drawings).
	public static string GetFileFolderPath() => Persistence.DataPath;
}

// How much of the story a slot has done: counted over the story levels of GC.levelMetadata.
public class GameCompletion
{
	public int passedLevels;
	public int perfectLevels;
	public float percentCompletion;

	public GameCompletion(IEnumerable<Rank> storyRanks)
	{
		var ranks = storyRanks.ToList();
		passedLevels = ranks.Count(r => r.passed);
		perfectLevels = ranks.Count(r => r.perfected);
		percentCompletion = ranks.Count == 0 ? 0f : (passedLevels + perfectLevels) * 50f / ranks.Count;
	}
}
