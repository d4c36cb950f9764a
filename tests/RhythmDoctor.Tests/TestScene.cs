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
