using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace RhythmDoctor.Tests;

// Each test that builds scene objects starts in a new, empty scene (objects of the previous test are gone, as after a scene load).
public abstract class SceneTest
{
	protected const float Frame = 1f / 100f;

	protected SceneTest()
	{
		Leftovers.Reset();
		SceneManager.LoadScene("Test");
		PlayerLoopHost.Step(Frame);
	}
}

// What one test leaves for the next beyond its scene (Unity keeps it across loads), set back as a start has it: the game's
// pause, the scene the player came from (the level select and booth menu open differently after the basement computer),
// and the booth menu's idle timer (a DontDestroyOnLoad object that, 180 s after the last key, sends any scene to the booth menu).
static class Leftovers
{
	internal static void Reset()
	{
		Time.timeScale = 1f;
		AudioListener.pause = false;
		scnBase.lastSceneName = null;
		if (typeof(BoothTimer).GetField("runner", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) is Component timer && timer != null)
			Object.DestroyImmediate(timer.gameObject);
	}
}

// Keeps the game's save data of the test run out of the user's folders.
static class TestDataFolder
{
	[ModuleInitializer]
	internal static void Init()
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RHYTHMDOCTOR_DATA")))
			Environment.SetEnvironmentVariable("RHYTHMDOCTOR_DATA", Path.Combine(Path.GetTempPath(), "rd-tests-" + Guid.NewGuid().ToString("N")));
		// Numbers in level files and expressions are written with the machine's culture; the tests expect the dot.
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
	}
}
