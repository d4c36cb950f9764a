/*
 * Checks the package and level-settings services as plain calls, with no scene and no frames. Each
 * test instance works in its own temp folder, which the helpers fill with a level folder holding a
 * level, a song and two PNG headers whose sizes the validation reads. Coroutine services are
 * driven to their end at once by Run, and folders that unzipping makes outside the work folder are
 * noted in made so Dispose deletes them as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;

// The rules of the custom level services that the import (CustomLevelsTests) and publish (PublishTests) jobs rest on:
// where a package's level is found, the errors of bad packages and downloads, and the settings checks whose errors the
// publish popup and the level list show.
public class EditorServicesTests : IDisposable
{
	/// <summary>
	/// A new Guid per instance keeps tests from sharing files, since each test runs on its own
	/// instance.
	/// </summary>
	readonly string work = Path.Combine(Path.GetTempPath(), "rd-edsvc-" + Guid.NewGuid().ToString("N"));
	readonly List<string> made = new List<string>();

	public EditorServicesTests() => Directory.CreateDirectory(work);

	public void Dispose()
	{
		// Append yields a new sequence, so made is left as it is; the Exists check lets a test
		// that made nothing still be disposed.
		foreach (string dir in made.Append(work)) if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	/// <summary>
	/// A minimal level: settings with artist and song, and no rows or events.
	/// </summary>
	const string LevelText = "{\n\t\"settings\":\n\t{\n\t\t\"version\": 67,\n\t\t\"artist\": \"Someone\",\n\t\t\"song\": \"A Song\"\n\t},\n\t\"rows\": [],\n\t\"events\": []\n}";

	// Only the header GetImageDimensions reads: signature and IHDR width / height.
	static byte[] Png(int width, int height)
	{
		var bytes = new List<byte> { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
		// Each size goes in big-endian, high byte first: 160 gives 0, 0, 0, 160.
		foreach (int v in new[] { width, height }) bytes.AddRange(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
		bytes.AddRange(new byte[] { 8, 6, 0, 0, 0, 0, 0, 0, 0 });
		return bytes.ToArray();
	}

	string MakeLevelFolder(string name)
	{
		string dir = Path.Combine(work, name);
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "main.rdlevel"), LevelText);
		// The byte cast wraps, so the content runs 0..255 repeatedly; it is a file to be found,
		// not audio to play.
		File.WriteAllBytes(Path.Combine(dir, "song.ogg"), Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
		// With these sizes GoodSettings gives no errors; an icon rewritten as 32x20 gives
		// SyringeIconDimensions.
		File.WriteAllBytes(Path.Combine(dir, "preview.png"), Png(160, 90));
		File.WriteAllBytes(Path.Combine(dir, "icon.png"), Png(16, 16));
		return dir;
	}

	static void Run(IEnumerator coroutine)
	{
		// Every yielded value is ignored, so any wait the coroutine yields passes at once.
		while (coroutine.MoveNext()) { }
	}

	[Fact]
	public void PlainZipWithTheLevelInASubfolderIsFound()
	{
		string outer = Path.Combine(work, "outer");
		string inner = Path.Combine(outer, "Old Level");
		Directory.CreateDirectory(inner);
		File.WriteAllText(Path.Combine(inner, "old level.rdlevel"), LevelText);
		File.WriteAllText(Path.Combine(inner, "backup.rdlevel"), LevelText);
		string zip = Path.Combine(work, "old.zip");
		// Without the base directory the entries start at "Old Level/", so the level sits one
		// folder down in the archive.
		System.IO.Compression.ZipFile.CreateFromDirectory(outer, zip);

		string level = RDPackageInstaller.UnzipAndFindLevel(zip);
		// The unzipped folder is the level's grandparent and lies outside work, so it is noted for
		// Dispose.
		made.Add(Path.GetDirectoryName(Path.GetDirectoryName(level)));
		Assert.False(RDPackageInstaller.anyErrors);
		// Of the two levels, the one picked is "old level.rdlevel", not backup.rdlevel.
		Assert.Equal("old level.rdlevel", Path.GetFileName(level));
		Assert.Equal("Old Level", Path.GetFileName(Path.GetDirectoryName(level)));
	}

	[Fact]
	public void NotAZipOrNoLevelAreReportedAsErrorsAndAFileUrlIsFetched()
	{
		string text = Path.Combine(work, "notes.rdzip");
		File.WriteAllText(text, "not a zip");
		RDPackageInstaller.CheckFileIsZip(text);
		Assert.True(RDPackageInstaller.anyErrors);
		Assert.False(string.IsNullOrEmpty(RDPackageInstaller.errorMessage));

		string empty = Path.Combine(work, "empty");
		Directory.CreateDirectory(empty);
		Assert.Null(RDPackageInstaller.FindRDLevel(empty));
		Assert.True(RDPackageInstaller.anyErrors);

		// A file:// URL is fetched (a failed http download: CustomLevelsTests).
		string target = Path.Combine(work, "dl", "level.rdzip");
		string levelDir = MakeLevelFolder("Net");
		string rdzip = Path.Combine(work, "Net.rdzip");
		ZipUtils.Zip(rdzip, Directory.GetFiles(levelDir));
		// onDisk starts non-null so the Null check proves the callback set it.
		string name = null, onDisk = "x";
		Run(RDPackageInstaller.GetFileNameFromUrl(new Uri(rdzip).AbsoluteUri, (n, p) => { name = n; onDisk = p; }));
		Assert.Equal("Net.rdzip", name);
		Assert.Null(onDisk);
		// The download must copy the archive byte for byte to a file under a "dl" folder.
		Run(RDPackageInstaller.DownloadPackage(new Uri(rdzip).AbsoluteUri, target, null));
		Assert.False(RDPackageInstaller.anyErrors, RDPackageInstaller.errorMessage);
		Assert.Equal(File.ReadAllBytes(rdzip), File.ReadAllBytes(target));
	}

	RDLevelSettings GoodSettings()
	{
		var settings = new RDLevelSettings(0)
		{
			artist = "Someone", song = "A Song", author = "Me",
			previewImageName = "preview.png", syringeIconName = "icon.png", previewSongName = "song.ogg",
			previewSongStartTime = 5f, previewSongDuration = 10f, songLabelHue = 0.4f, description = "fine", tags = "a, b",
		};
		return settings;
	}

	[Fact]
	public void BadSettingsGiveTheErrorsThePanelShows()
	{
		string dir = MakeLevelFolder("Bad");
		Assert.Empty(LevelValidation.GetLevelSettingsErrors(dir, GoodSettings()));
		Assert.Equal(LevelErrorName.None, LevelValidation.GetSignatureImageError(dir, GoodSettings()));
		File.WriteAllBytes(Path.Combine(dir, "icon.png"), Png(32, 20));
		RDLevelSettings settings = GoodSettings();
		settings.artist = "";
		settings.description = new string('x', LevelValidation.MaxDescriptionLength + 1);
		settings.previewSongDuration = 30f;
		settings.songLabelHue = 1.5f;
		settings.previewImageName = "missing.png";
		settings.previewSongName = "preview.png";
		settings.separate2PLevelFilename = "2p.rdlevel";

		List<LevelErrorName> errors = LevelValidation.GetLevelSettingsErrors(dir, settings);
		// Assert.Equal compares in order, so the order in which the checks report is tested too.
		Assert.Equal(new[]
		{
			LevelErrorName.ArtistLength, LevelErrorName.DescriptionLength, LevelErrorName.PreviewImageFileNotFound,
			LevelErrorName.SyringeIconDimensions, LevelErrorName.PreviewSongWrongExtension, LevelErrorName.PreviewSongDurationOutRange,
			LevelErrorName.SongLabelHueOutRange, LevelErrorName.Separate2PLevelNotFound,
		}, errors);
		Assert.Equal(LevelErrorName.SyringeIconDimensions, LevelValidation.GetSignatureImageError(dir, settings));

		// What the importer and the publish popup do with them.
		var required = new List<LevelErrorName> { LevelErrorName.ArtistLength, LevelErrorName.SongLength, LevelErrorName.PreviewSongFileNotFound };
		// Here ArtistLength is in both lists and the call gives false; with none of the listed
		// errors present it gives true.
		Assert.False(LevelValidation.CheckLevelForErrors(required, errors));
		// The result is the errors common to both lists.
		Assert.Equal(new[] { LevelErrorName.ArtistLength }, LevelValidation.GetSharedErrors(required, errors));
		Assert.True(LevelValidation.CheckLevelForErrors(new List<LevelErrorName> { LevelErrorName.LevelDataNull, LevelErrorName.LevelSettingsNull }, errors));

		// ForceSettingsValidation reports the same and brings the values back within the limits.
		Assert.Equal(errors, LevelValidation.ForceSettingsValidation(dir, ref settings));
		// The values are clamped: description cut to the limit, a 30 s duration brought to 20, and
		// a hue of 1.5 brought to 1.
		Assert.Equal(LevelValidation.MaxDescriptionLength, settings.description.Length);
		Assert.Equal(20f, settings.previewSongDuration);
		Assert.Equal(1f, settings.songLabelHue);
	}

	[Fact]
	public void MissingFolderSettingsAndFinishLevel()
	{
		// A folder that does not exist reports LevelDataNull, and default settings report
		// LevelSettingsNull.
		Assert.Contains(LevelErrorName.LevelDataNull, LevelValidation.GetLevelSettingsErrors(Path.Combine(work, "nowhere"), GoodSettings()));
		Assert.Contains(LevelErrorName.LevelSettingsNull, LevelValidation.GetLevelSettingsErrors(work, default(RDLevelSettings)));
		// Settings built with no icon name report SyringeIconNull.
		Assert.Equal(LevelErrorName.SyringeIconNull, LevelValidation.GetSignatureImageError(work, new RDLevelSettings(0)));

		// An empty list has too few FinishLevel events; one such event is enough.
		Assert.Equal(LevelErrorName.FinishLevelEventNumberNotEnough, LevelValidation.GetFinishLevelEventError(new List<LevelEvent_Base>()));
		Assert.Equal(LevelErrorName.None, LevelValidation.GetFinishLevelEventError(new List<LevelEvent_Base> { new LevelEvent_FinishLevel() }));
	}
}
