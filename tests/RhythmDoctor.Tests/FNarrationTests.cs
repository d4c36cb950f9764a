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

		DPauseMenuTests.Press(KeyCode.F8, 1);
		Assert.True(Narration.IsEnabled && Persistence.GetNarration() && Played("sndNarrationEnabled"));
		DPauseMenuTests.Press(KeyCode.F7, 1);
		Assert.False(Persistence.GetNarrateSubtitles() || Narration.CheckCategoryEnabled(NarrationCategory.Subtitles));
		Assert.True(Played("sndNarrationSubtitlesDisabled"));

		DPauseMenuTests.Menu(PauseModeName.NarrationSettings, (PauseModeName.NarrationSettings, new[] { DPauseMenuTests.Item(PauseContentName.Back) }));
		DPauseMenuTests.Press(KeyCode.F8, 1);
		Assert.True(Narration.IsEnabled);
		DPauseMenuTests.Press(KeyCode.Escape); // back out of the settings: the hotkeys work again
		DPauseMenuTests.Press(KeyCode.F8, 1);
		Assert.False(Narration.IsEnabled || Persistence.GetNarration());
	}
}
