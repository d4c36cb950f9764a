using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// "Level settings" (scnEditor.LevelSettingsClick) fills the panel from the level's settings;
// each finished edit saves the fields back, within their limits.
public class SettingsTests : EditorTest
{
	[Fact]
	public void PanelShowsTheSettingsAndSavesEditsWithinTheirLimits()
	{
		// Only the other level whose name fits the 2P version is offered, not the backup.
		foreach (string file in new[] { "main 2P.rdlevel", "backup.rdlevel" }) File.WriteAllText(Path.Combine(dir, file), "{}");
		Enter();
		Dialog(Level("main.rdlevel"));
		Press(KeyCode.LeftControl, KeyCode.O);
		editor.levelSettings = new RDLevelSettings(67) { artist = "Someone", rankMaxMistakes = new[] { 20, 15, 10, 5 }, levelVolume = 0.8f, canBePlayedOn = LevelPlayMode.BothModes };
		InspectorPanel_LevelSettings panel = editor.levelSettingsPanel;

		editor.LevelSettingsClick();
		// A volume of 0.8 is shown as the percentage "80".
		Assert.Equal(("Someone", "80"), (panel.artist.text, panel.levelVolume.text));
		Assert.Equal(new[] { "20", "15", "10", "5" }, panel.maxMistakesList.Select(f => f.text));
		// Both modes: the other levels of the folder can be its 2P version.
		Assert.Equal(new[] { RDString.Get("editor.LevelSettings.noneSelected"), "main 2P.rdlevel" }, panel.separate2PLevel.options.Select(o => o.text));

		void Edit(InputField field, string text)
		{
			field.text = text;
			field.onEndEdit.Invoke(text);
		}
		Edit(panel.artist, "Another");
		// 250 is clamped to 200, which is saved as 2.0.
		Edit(panel.levelVolume, "250");
		// A negative count is refused: the field shows the old 15 again and the setting keeps it.
		Edit(panel.maxMistakesList[1], "-3");
		panel.difficulty.value = 3;
		// Option 0 is "none selected", so 1 picks "main 2P.rdlevel".
		panel.separate2PLevel.value = 1;
		RDLevelSettings settings = editor.levelSettings; // a struct: a copy
		Assert.Equal(("Another", 2f, "200"), (settings.artist, settings.levelVolume, panel.levelVolume.text));
		Assert.Equal((15, "15"), (settings.rankMaxMistakes[1], panel.maxMistakesList[1].text));
		Assert.Equal((LevelDifficulty.VeryTough, "main 2P.rdlevel"), (settings.difficulty, settings.separate2PLevelFilename));

		panel.canBePlayedOn.value = 0; // one player only: no 2P level any more
		// This is read from the editor again because the copy above does not see later edits.
		Assert.Equal((LevelPlayMode.OnePlayerOnly, ""), (editor.levelSettings.canBePlayedOn, editor.levelSettings.separate2PLevelFilename));
		Assert.False(panel.separate2PLevel.interactable);
	}
}
