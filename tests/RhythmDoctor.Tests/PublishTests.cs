using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

// Publish. The popup checks the level settings; with blocking errors only "force export" (a .zip) is offered;
// without, "export" copies the level and every file it uses into a temporary folder and zips them as an .rdzip.
// Steam is not available here: its buttons stay hidden.
[Collection("rdlevel codec")]
public class PublishTests : EditorTest
{
	string[] Export(Action choose, string name)
	{
		Dialog(Path.Combine(dir, name));
		choose();
		// Up to 500 steps of 0.01 s, 5 s, for the export to finish and show its dialog.
		for (int i = 0; i < 500 && !editor.dialog.gameObject.activeSelf; i++) PlayerLoopHost.Step(0.01f);
		Assert.Equal(RDString.Get("editor.PublishLevel.finishExport"), editor.dialog.message.text);
		using ZipArchive zip = ZipFile.OpenRead(Path.Combine(dir, name));
		// Ordinal sort, so the order does not depend on the culture.
		return zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
	}

	[Fact]
	public void ExportZipsTheLevelWithEveryFileItUsesOnceTheSettingsAreComplete()
	{
		string level = Directory.CreateDirectory(Path.Combine(dir, "My Level")).FullName;
		// unused.png sits in the folder without being referenced, so export leaves it out.
		foreach (string file in new[] { "song.ogg", "preview.png", "icon.png", "unused.png" }) File.WriteAllBytes(Path.Combine(level, file), new byte[] { 1, 2, 3 });
		Enter();
		Dialog(Level("My Level/level.rdlevel", "{ 'bar': 1, 'beat': 1, 'y': 0, 'type': 'PlaySong', 'song': { 'filename': 'song.ogg' }, 'bpm': 100 }"));
		Press(KeyCode.LeftControl, KeyCode.O);
		// No artist is set, so the ArtistLength error applies.
		editor.levelSettings = new RDLevelSettings(67) { song = "A Song", author = "Me", previewImageName = "preview.png", syringeIconName = "icon.png", specialArtistType = SpecialArtistType.AuthorIsArtist };
		RDPublishPopup popup = editor.publishPopup;
		// Which errors block publishing is an asset of the scene.
		var errors = ScriptableObject.CreateInstance<LevelErrorContainer>();
		// required makes the artist error block the normal export.
		errors.showableErrors = new[] { new SettingErrorLocalization("editor.LevelSettings.artist") { required = true, errors = new List<SettingCondition> { new SettingCondition { name = LevelErrorName.ArtistLength } } } };
		popup.levelErrorPresentation.errorContainer = errors;

		editor.ShowPublishUI(); // no artist
		Assert.False(popup.rdzipButton.gameObject.activeSelf);
		Assert.True(popup.forcePublishButton.gameObject.activeSelf);
		Assert.Contains(RDString.Get("editor.LevelSettings.artist"), popup.levelErrorPresentation.errorsText.text);
		Assert.Contains("main.rdlevel", Export(() => { popup.ForcePublish(); Answer(1); }, "forced.zip"));
		Answer(0);

		editor.levelSettings.artist = "Someone";
		// Show checks the settings again, now with an artist.
		popup.Show();
		Assert.True(popup.rdzipButton.gameObject.activeSelf);
		Assert.False(popup.forcePublishButton.gameObject.activeSelf || popup.steamPublishButton.gameObject.activeSelf || popup.steamUpdateExistingButton.gameObject.activeSelf);
		Assert.StartsWith("Someone - A Song", popup.levelName.text);
		// The level file is stored as main.rdlevel next to the three files it uses.
		Assert.Equal(new[] { "icon.png", "main.rdlevel", "preview.png", "song.ogg" }, Export(() => popup.PrepareToPublish(false), "My Level.rdzip"));
	}
}
