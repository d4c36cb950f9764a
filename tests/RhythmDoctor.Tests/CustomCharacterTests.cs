/*
 * Tests copying a custom character into a level, generating a template character, and refusing
 * broken description files. Character writes one character's files to a downloads folder apart
 * from the open level's folder, so a test can see what was copied across. Pick clicks a choice in
 * the character picker popup.
 */
using System;
using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// Custom characters: a <name>.json (sprite size, clips) beside a <name>.png spritesheet. The row panel's
// "load custom character" copies them into the level folder (RDEditorUtils.InitializeCustomCharacterFromPath).
// The template generator (the row picker's "New") writes a blank sheet and a description from Resources/Characters.
public class CustomCharacterTests : EditorTest
{
	/// <summary>
	/// Sprites of 8x8 on the 16x16 sheet that Character writes make a 2x2 grid, so frames 0 to 3
	/// fit; the broken-file test widens them to 32.
	/// </summary>
	const string Bird = @"{ ""name"": ""Bird"", ""voice"": ""Bird"", ""size"": [8, 8], ""clips"": [
		{ ""name"": ""neutral"", ""frames"": [0, 1], ""loop"": ""yes"", ""fps"": 6 },
		{ ""name"": ""happy"", ""frames"": [2, 3], ""loop"": ""onBeat"", ""fps"": 12 } ] }";

	// An editor with a level open, and a character in another folder.
	string Character(string json)
	{
		Enter();
		// The open level's folder, where a loaded character's files belong.
		editor.openedFilePath = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "level")).FullName, "main.rdlevel");
		string downloads = Directory.CreateDirectory(Path.Combine(dir, "downloads")).FullName;
		var sheet = new Texture2D(16, 16);
		// Every third of the 256 pixels is red and the rest are clear, so the sheet isn't blank.
		sheet.SetPixels(Enumerable.Range(0, 256).Select(i => i % 3 == 0 ? Color.red : Color.clear).ToArray());
		File.WriteAllBytes(Path.Combine(downloads, "Bird.png"), sheet.EncodeToPNG());
		// A sound whose name starts with the character's, expected to be copied along with it.
		File.WriteAllBytes(Path.Combine(downloads, "Bird_happy.wav"), new byte[] { 1, 2, 3 });
		File.WriteAllText(Path.Combine(downloads, "Bird.json"), json);
		return Path.Combine(downloads, "Bird.json");
	}

	[Fact]
	public void LoadedCharacterIsCopiedIntoTheLevelWithGeneratedOutlineGlowAndFreeze()
	{
		Assert.True(RDEditorUtils.InitializeCustomCharacterFromPath(Character(Bird)));
		Answer(0); // "secondary textures not found": generate them
		string level = Path.Combine(dir, "level");
		Assert.Equal(new[] { "Bird.json", "Bird.png", "Bird_freeze.png", "Bird_glow.png", "Bird_happy.wav", "Bird_outline.png" },
			Directory.GetFiles(level).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
		var outline = new Texture2D(2, 2);
		outline.LoadImage(File.ReadAllBytes(Path.Combine(level, "Bird_outline.png")));
		Assert.Equal((16, 16), (outline.width, outline.height));

		var data = new CustomAnimationData();
		data.LoadFromJson(File.ReadAllText(Path.Combine(level, "Bird.json")));
		Assert.Empty(data.jsonErrors);
		Assert.Equal(("Bird", "Bird", new Vector2Int(8, 8), 1), (data.name, data.voice, data.spriteSize, data.rowPreviewFrame));
		// The clip is found as both "Happy" and "happy", so lookups ignore case; "onBeat" in the
		// file becomes LoopOnBeat.
		Assert.Equal((AnimationType.LoopOnBeat, 12f), (data.clips["Happy"].type, data.clips["happy"].fps));
	}

	// A choice of the character picker's popup, as its button is clicked (the row's picker offers "New").
	void Pick(CharacterPicker picker, global::Character character)
	{
		// Set so the popup includes a New button to click.
		picker.includesNew = true;
		picker.ShowCharacterPickerPopup();
		// Buttons are named after the Character value they pick.
		editor.characterPickerPopup.charactersContainer.GetComponentsInChildren<Button>().First(b => b.name == character.ToString()).onClick.Invoke();
		Frames(3);
	}

	[Fact]
	public void TemplateGeneratorWritesASheetAndDescriptionThatLoadAsTheRowsCharacter()
	{
		Open();
		((TabSection_Rows)editor.tabSections[1]).rowHeaders[0].GetComponent<RowHeader>().Select(); // the first row
		// New on the make-row picker opens the template generator panel checked next.
		Pick(editor.inspectorPanelManager.Get<InspectorPanel_MakeRow>().character, global::Character.New);
		var panel = editor.inspectorPanelManager.Get<InspectorPanel_CharacterTemplateGenerator>();
		Assert.True(panel.gameObject.activeInHierarchy);
		Pick(panel.character, global::Character.New); // a new custom character
		foreach ((InputField field, string text) in new[] { (panel.ccName, "blob"), (panel.sizeX, "20"), (panel.sizeY, "24"), (panel.frameCount, "6") })
			field.onEndEdit.Invoke(field.text = text);
		panel.generateButton.onClick.Invoke();
		// Generation completes within these frames, writing blob.png and blob.json to dir.
		Frames(30);
		var sheet = new Texture2D(2, 2);
		sheet.LoadImage(File.ReadAllBytes(Path.Combine(dir, "blob.png")));
		Assert.Equal((60, 48), (sheet.width, sheet.height)); // 3x2 frames of 20x24
		var data = new CustomAnimationData();
		data.LoadFromJson(File.ReadAllText(Path.Combine(dir, "blob.json")));
		Assert.Empty(data.jsonErrors);
		Assert.Equal(new Vector2Int(20, 24), data.spriteSize);
		var row = editor.rowsData[0];
		Assert.Equal((global::Character.Custom, "blob", false), (row.character, row.customCharacterName, row.failedLoadingCustomCharacter));
	}

	[Fact]
	public void BrokenCharacterFilesAreRefusedWithTheirErrors()
	{
		CustomAnimationData.JsonError[] Errors(string json)
		{
			var data = new CustomAnimationData();
			data.LoadFromJson(json);
			return data.jsonErrors.ToArray();
		}
		// Text that does not parse gives only the deserializing error, with no key checks after
		// it.
		Assert.Equal(new[] { CustomAnimationData.JsonError.FailedDeserializing }, Errors("{ not json"));
		Assert.Equal(new[] { CustomAnimationData.JsonError.NoSizeKey, CustomAnimationData.JsonError.NoClipsKey }, Errors("{}"));
		// Errors come in the order asserted: size first, then each clip's, then the missing
		// neutral clip.
		Assert.Equal(new[] { CustomAnimationData.JsonError.WrongSizeLength, CustomAnimationData.JsonError.NoFpsKey, CustomAnimationData.JsonError.NoNeutralAnim },
			Errors(@"{ ""size"": [8], ""clips"": [ { ""name"": ""happy"", ""frames"": [0], ""loop"": ""no"" } ] }"));
		// An fps of 0 raises nothing; only the second clip's missing name does.
		Assert.Equal(new[] { CustomAnimationData.JsonError.NoNameKey },
			Errors(@"{ ""size"": [8, 8], ""clips"": [ { ""name"": ""neutral"", ""frames"": [0], ""loop"": ""no"", ""fps"": 0 }, { ""frames"": [0], ""loop"": ""no"", ""fps"": 0 } ] }"));

		// Sprites larger than the sheet: the editor says why and copies nothing.
		Assert.False(RDEditorUtils.InitializeCustomCharacterFromPath(Character(Bird.Replace("[8, 8]", "[32, 8]"))));
		Assert.StartsWith(RDString.Get("editor.MakeRow.customCharacter.failedLoading"), editor.dialog.message.text);
		Assert.Empty(Directory.GetFiles(Path.Combine(dir, "level")));
	}
}
