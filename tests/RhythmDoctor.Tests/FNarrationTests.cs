using System.Linq;
using UnityEngine;

namespace RhythmDoctor.Tests;

// The narration service's hotkeys; the speech itself goes to the platform's text-to-speech, which is not here.
[Collection("Persistence")]
public class FNarrationTests : SceneTest
{
	static bool Played(string sound) => Object.FindObjectsOfType<AudioSource>().Any(s => s.name == $"Audio Source ({sound})");

	[Fact]
	public void F8TogglesNarrationF7SubtitlesAndTheNarrationSettingsPageLocksThem()
	{
		DPauseMenuTests.Persistent();
		Narration.lockToggleHotkeys = false;
		Persistence.SetNarration(false);
		Persistence.SetNarrateSubtitles(true);
		Narration.LoadNarration();
		Assert.False(Narration.IsEnabled);

		BScene.Press(KeyCode.F8);
		Assert.True(Narration.IsEnabled && Persistence.GetNarration() && Played("sndNarrationEnabled"));
		BScene.Press(KeyCode.F7);
		Assert.False(Persistence.GetNarrateSubtitles() || Narration.CheckCategoryEnabled(NarrationCategory.Subtitles));
		Assert.True(Played("sndNarrationSubtitlesDisabled"));

		DPauseMenuTests.Menu(PauseModeName.NarrationSettings, (PauseModeName.NarrationSettings, new[] { DPauseMenuTests.Item(PauseContentName.Back) }));
		BScene.Press(KeyCode.F8);
		Assert.True(Narration.IsEnabled);
		BScene.Press(KeyCode.Escape, 50); // back out of the settings: the hotkeys work again
		BScene.Press(KeyCode.F8);
		Assert.False(Narration.IsEnabled || Persistence.GetNarration());
	}
}
