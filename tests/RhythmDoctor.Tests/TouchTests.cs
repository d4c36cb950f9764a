using System;
using UnityEngine;

namespace RhythmDoctor.Tests;

// Touch play. Only the level select's swipe runs on a desktop build: it is on for mobile and for the Switch, whose flag is a
// setting (the booth menu toggles it), and it takes the mouse as a finger. scnGame's finger tracking needs a mobile platform.
public class TouchTests : SceneTest, IDisposable
{
	/// <summary>
	/// Clears the Switch flag so later tests don't start with the swipe on.
	/// </summary>
	public void Dispose() => Persistence.SetSwitchFlag(false);

	// A drag with the mouse from x to x + dx (fractions of the screen), one step a frame.
	static void Swipe(float x, float dx, int steps = 4)
	{
		float y = Screen.height * 0.5f;
		Input.SetMousePosition(new Vector3(x * Screen.width, y));
		Input.SetKey(KeyCode.Mouse0, true);
		// The press is seen a frame before the finger moves.
		PlayerLoopHost.Step(Frame);
		for (int i = 1; i <= steps; i++)
		{
			// Swipe(0.7f, -0.3f) passes 0.625, 0.55, 0.475 and ends at 0.4 of the width.
			Input.SetMousePosition(new Vector3((x + dx * i / steps) * Screen.width, y));
			PlayerLoopHost.Step(Frame);
		}
		Input.SetKey(KeyCode.Mouse0, false);
		PlayerLoopHost.Step(Frame);
		// Gives the flick time to settle on its patient.
		TestScene.Wait(0.5f);
	}

	[Fact]
	public void OnTheSwitchAQuickSwipeFlicksToTheNextOrPreviousPatient()
	{
		TestScene.FreshSlot();
		Persistence.SetSwitchFlag(true);
		// The level select of LevelSelectTests: the main ward's two patients.
		scnLevelSelect select = LevelSelectTests.LevelSelect();
		Assert.Equal("1-1", select.selectedEntity.id);
		Swipe(0.7f, -0.3f); // finger to the left: the next one
		Assert.Equal("1-2", select.selectedEntity.id);
		// Finger to the right: back to the previous one.
		Swipe(0.3f, 0.3f);
		Assert.Equal("1-1", select.selectedEntity.id);
	}
}
