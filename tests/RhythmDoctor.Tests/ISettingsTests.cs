using System;
using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// Job I14: "Level settings" fills the panel from the level's settings (InspectorPanel_LevelSettings.UpdateUI);
// each finished edit saves the fields back, within their limits.
public class ISettingsTests : SceneTest, IDisposable
{
	readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rd-settings-" + Guid.NewGuid().ToString("N"))).FullName;

	public void Dispose() => Directory.Delete(work, true);

	[Fact]
	public void PanelShowsTheSettingsAndSavesEditsWithinTheirLimits()
	{
		scnEditor editor = IEditorScene.Editor();
		foreach (string file in new[] { "main.rdlevel", "main 2P.rdlevel", "backup.rdlevel" }) File.WriteAllText(Path.Combine(work, file), "{}");
		editor.openedFilePath = Path.Combine(work, "main.rdlevel");
		editor.levelSettings = new RDLevelSettings(67) { artist = "Someone", rankMaxMistakes = new[] { 20, 15, 10, 5 }, levelVolume = 0.8f, canBePlayedOn = LevelPlayMode.BothModes };
		InspectorPanel_LevelSettings panel = editor.levelSettingsPanel = IEditorScene.Part<InspectorPanel_LevelSettings>(false);
		InputField Field()
		{
			InputField field = IEditorScene.Part<InputField>();
			field.textComponent = IEditorScene.Text(field.transform);
			return field;
		}
		panel.maxMistakesList = Enumerable.Range(0, 4).Select(i => Field()).ToList();
		panel.rankDescriptionList = Enumerable.Range(0, 6).Select(i => Field()).ToList();
		for (int i = 0; i < 21; i++) IEditorScene.Part<ColorPicker>().transform.SetParent(panel.colorPaletteHolder);
		panel.gameObject.SetActive(true);

		panel.UpdateUI(true);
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
		Edit(panel.levelVolume, "250");
		Edit(panel.maxMistakesList[1], "-3");
		panel.difficulty.value = 3;
		panel.separate2PLevel.value = 1;
		RDLevelSettings settings = editor.levelSettings; // a struct: a copy
		Assert.Equal(("Another", 2f, "200"), (settings.artist, settings.levelVolume, panel.levelVolume.text));
		Assert.Equal((15, "15"), (settings.rankMaxMistakes[1], panel.maxMistakesList[1].text));
		Assert.Equal((LevelDifficulty.VeryTough, "main 2P.rdlevel"), (settings.difficulty, settings.separate2PLevelFilename));

		panel.canBePlayedOn.value = 0; // one player only: no 2P level any more
		Assert.Equal((LevelPlayMode.OnePlayerOnly, ""), (editor.levelSettings.canBePlayedOn, editor.levelSettings.separate2PLevelFilename));
		Assert.False(panel.separate2PLevel.interactable);
	}
}
