/*
 * Builds the story debug screen with a label under its expand button, then picks the "Passed 2-1"
 * story step with Paige staying. The test checks that the save slot now matches that point and
 * that the screen returns to the level select. Garden is given rank A first, so its NotAvailable
 * state afterwards shows the chosen step also undoes progress past that point.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

public class StoryDebugTests : SceneTest
{
	[Fact]
	public void ChoosingAStoryStepSetsTheSlotToThatPointAndReturnsToTheWards()
	{
		TestScene.FreshSlot();
		Persistence.SetLevelRank(Level.Garden, Rank.A);
		scnBase.currentLevelSelect = "scnLevelSelect";
		StoryDebugScreen screen = TestScene.Build<StoryDebugScreen>(s => new GameObject("Label", typeof(Text)).transform.SetParent(s.expandButton.transform));
		// One frame lets the screen wake and fill its dropdown before an option is looked up by
		// text.
		PlayerLoopHost.Step(Frame);

		screen.paigeStays.isOn = true;
		// FindIndex gives -1 if no option has this text.
		screen.storyDropdown.value = screen.storyDropdown.options.FindIndex(o => o.text == "Passed 2-1");
		PlayerLoopHost.Step(Frame);

		foreach (Level passed in new[] { Level.OrientalTechno, Level.Intimate, Level.OrientalInsomniac, Level.Lofi })
			Assert.Equal(LevelState.Passed, Persistence.GetStateFromLevel(passed));
		Assert.Equal(LevelState.NotAvailable, Persistence.GetStateFromLevel(Level.Garden));
		Assert.Equal("Lofi", Persistence.GetLastPlayedLevel());
		Assert.True(Persistence.GetDidCalibration());
		Assert.True(Persistence.GetPaigeEnding());
		Assert.Equal("scnLevelSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}
}
