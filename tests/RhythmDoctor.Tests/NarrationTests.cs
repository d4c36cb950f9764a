/*
 * Tests the narration hotkeys. F8 toggles narration and F7 toggles subtitle narration. Each change
 * is saved through Persistence and confirmed by a sound, which Played finds by its AudioSource's
 * name. While the pause menu's narration settings page is open, F8 has no effect.
 */
using System.Linq;
using UnityEngine;

namespace RhythmDoctor.Tests;

// The narration service's hotkeys; the speech itself goes to the platform's text-to-speech, which is not here.
[Collection("Persistence")]
public class NarrationTests : SceneTest
{
	static bool Played(string sound) => Object.FindObjectsOfType<AudioSource>().Any(s => s.name == $"Audio Source ({sound})");

	[Fact]
	public void F8TogglesNarrationF7SubtitlesAndTheNarrationSettingsPageLocksThem()
	{
		PauseMenuTests.Persistent();
		Narration.lockToggleHotkeys = false;
		Persistence.SetNarration(false);
		Persistence.SetNarrateSubtitles(true);
		Narration.LoadNarration();
		Assert.False(Narration.IsEnabled);

		TestScene.Press(KeyCode.F8);
		Assert.True(Narration.IsEnabled && Persistence.GetNarration() && Played("sndNarrationEnabled"));
		TestScene.Press(KeyCode.F7);
		Assert.False(Persistence.GetNarrateSubtitles() || Narration.CheckCategoryEnabled(NarrationCategory.Subtitles));
		Assert.True(Played("sndNarrationSubtitlesDisabled"));

		// With the narration settings page open, the hotkeys are locked, so F8 leaves narration
		// on.
		PauseMenuTests.Menu(PauseModeName.NarrationSettings, (PauseModeName.NarrationSettings, new[] { PauseMenuTests.Item(PauseContentName.Back) }));
		TestScene.Press(KeyCode.F8);
		Assert.True(Narration.IsEnabled);
		TestScene.Press(KeyCode.Escape, 50); // back out of the settings: the hotkeys work again
		TestScene.Press(KeyCode.F8);
		Assert.False(Narration.IsEnabled || Persistence.GetNarration());
	}
}
