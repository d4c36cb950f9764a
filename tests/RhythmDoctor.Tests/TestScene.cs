using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmDoctor.Tests;

// Each test that builds scene objects starts in a new, empty scene (objects of the previous test are gone, as after a scene load).
public abstract class SceneTest
{
	protected const float Frame = 1f / 100f;

	protected SceneTest()
	{
		SceneManager.LoadScene("Test");
		PlayerLoopHost.Step(Frame);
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
	}
}
