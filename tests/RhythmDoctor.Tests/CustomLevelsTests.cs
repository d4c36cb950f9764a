using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RhythmDoctor.Tests;

// A scene as Unity loads it, its main script wired as TestScene wires a scene, with the first scene's managers. The log (exceptions
// included) goes to `log`.
static class WiredScene
{
	public static readonly StringWriter log = new StringWriter();
	/// <summary>
	/// The original writers are kept so Restore can put them back.
	/// </summary>
	static readonly TextWriter stdout = Console.Out, stderr = Console.Error;
	static Transform constantsArt;

	public static T Build<T>(Action<T> setUp = null) where T : Component
	{
		DG.Tweening.DOTween.KillAll(); // the previous test's tweens
		UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(T).Name + " test");
		// One frame lets the loaded scene become the active one.
		TestScene.Frames(1);
		Console.SetError(log);
		Console.SetOut(log);
		// The shared log is cleared so NoExceptions only sees this test's output.
		log.GetStringBuilder().Clear();
		TestScene.NewScene();
		// The first scene's persistent managers, and the assets not in the repository: an empty narration table and ink
		// punctuation table, placeholders for the art of the constants asset.
		TestScene.Narrator();
		// The manager is made once and kept across scene loads by DontDestroyOnLoad.
		if (scrGameManager.instance == null)
		{
			var manager = new GameObject("GameManager");
			// It stays inactive while hudCamera is set, so Awake already sees the camera.
			manager.SetActive(false);
			Object.DontDestroyOnLoad(manager);
			manager.AddComponent<scrGameManager>().hudCamera = TestScene.Ui<Camera>("HUD camera", manager.transform);
			manager.SetActive(true);
		}
		// Other tests put their own art (fonts without a Font) into the shared constants asset: fill in what is missing each time.
		if (constantsArt == null)
		{
			constantsArt = new GameObject("RDConstants art").transform;
			Object.DontDestroyOnLoad(constantsArt.gameObject);
		}
		TestScene.Wire(RDConstants.data, 5, constantsArt);
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		return TestScene.Build(setUp, 4);
	}

	public static void Restore()
	{
		Console.SetOut(stdout);
		Console.SetError(stderr);
	}

	// Fails with the exceptions the frame loop logged (and the tweens that threw).
	public static void NoExceptions()
	{
		bool trace = false;
		// A line starting "Exception" opens a trace, and following "   at " lines stay in it. Any
		// other line ends the trace.
		string[] thrown = log.ToString().Split('\n').Where(l => (trace = l.StartsWith("Exception") || trace && l.StartsWith("   at ")) || l.Contains("tween threw")).ToArray();
		if (thrown.Length > 0) Assert.Fail(string.Join("\n", thrown));
	}
}

public class CustomLevelsTests : SceneTest, IDisposable
{
	public void Dispose() => WiredScene.Restore();

	public CustomLevelsTests()
	{
		// Each test starts with an empty levels folder and no cached list.
		foreach (string dir in Directory.GetDirectories(LevelValidation.CustomLevelsPath)) Directory.Delete(dir, true);
		scnCLS.CachedData.hasSavedData = false;
		scnCLS.urlProtocolArg = null;
		scnGame.levelToLoadSource = LevelSource.InternalPath;
	}

	static string Level(string folder, string song)
	{
		string dir = Path.Combine(LevelValidation.CustomLevelsPath, folder);
		Directory.CreateDirectory(dir);
		// The level's author, artist and song are the fields Hash uses, so Hash(song) names this
		// level.
		File.WriteAllText(Path.Combine(dir, "main.rdlevel"), "{ \"settings\": { \"version\": 67, \"song\": \"" + song
			+ "\", \"artist\": \"Artist\", \"author\": \"Me\", \"previewImage\": \"preview.png\" }, \"rows\": [], \"events\": [] }");
		File.WriteAllBytes(Path.Combine(dir, "preview.png"), new Texture2D(4, 4).EncodeToPNG());
		return dir;
	}

	// A level packed as the editor publishes it, outside the levels folder.
	internal static string Rdzip(string name, string song)
	{
		// The pack goes to its own unique folder outside the levels folder, so packs never
		// collide.
		string dir = Level("pack-" + name, song), zip = Path.Combine(Persistence.DataPath, "packs-" + Guid.NewGuid().ToString("N"), name + ".rdzip");
		Directory.CreateDirectory(Path.GetDirectoryName(zip));
		System.IO.Compression.ZipFile.CreateFromDirectory(dir, zip);
		// Only the zip remains. The level exists nowhere unpacked.
		Directory.Delete(dir, true);
		return zip;
	}

	static string Hash(string song) => new CustomLevelData { settings = { author = "Me", artist = "Artist", song = song } }.Hash;

	// The custom level select as its scene wires it, with the scene's option lists and the components found on its objects.
	static scnCLS Ward() => WiredScene.Build<scnCLS>(cls =>
	{
		cls.customLevelPrefab = TestScene.Prefab<CustomLevelSyringe>();
		cls.dialog.gameObject.SetActive(false);
		cls.previewSongPlayer.gameObject.AddComponent<BpmAnimationManager>();
		// Only the first four signs are kept, each named by its index.
		cls.wardOptions = cls.wardOptions.Take(4).ToList();
		for (int i = 0; i < 4; i++) cls.wardOptions[i].name = (scnCLS.WardOptionName)i;
		LevelDetail detail = cls.levelDetail;
		detail.playableOptions = detail.playableOptions.Take(6).ToArray();
		for (int i = 0; i < 6; i++) detail.playableOptions[i].optionName = (LevelDetail.DetailOptionName)i;
		for (int i = 0; i < 3; i++) detail.levelPlayModes.Add(new LevelDetail.CustomLevelPlayMode { name = (LevelPlayMode)i });
		LevelImporter importer = cls.levelImporter;
		importer.dragAndDrop.AddComponent<FileDragAndDrop>();
		foreach (Button b in new[] { importer.closeButton, importer.insertUrl, importer.browseButton, importer.stopButton, importer.installButton, importer.startOverButton, importer.backToLevelsInstalledButton })
			b.transform.SetParent(importer.options.transform);
		importer.importLevelPrefab = TestScene.Prefab<ImportLevel>();
		importer.importLevelPrefab.GetComponent<ImportLevel>().progressText.AddComponent<Text>();
	});

	// The ward, then its first sign (Library) with the main key.
	static scnCLS Library()
	{
		scnCLS cls = Ward();
		TestScene.Frames(100);
		// Space is held for 200 frames to choose the first sign.
		TestScene.Press(KeyCode.Space, 200);
		return cls;
	}

	[Fact]
	public void LibraryListsTheLocalLevelsNeverPlayedFirst()
	{
		Level("z", "Zulu");
		Level("b", "Beta");
		Level("a", "Alpha");
		// Never selected comes first: Zulu (NotAvailable), then Alpha (Incomplete), then Beta
		// (passed with A).
		Persistence.SetCustomLevelRank(Hash("Beta"), Rank.A, 1f);
		Persistence.SetCustomLevelRank(Hash("Alpha"), Rank.Incomplete, 1f);
		Persistence.SetCustomLevelRank(Hash("Zulu"), Rank.NotAvailable, 1f);

		scnCLS cls = Library();

		Assert.DoesNotContain(cls.wardOptions, w => w.name == scnCLS.WardOptionName.OpenSteamWorkshop); // no Steam here
		Assert.Equal(new[] { "Zulu", "Alpha", "Beta" }, cls.levelsData.Select(l => l.settings.song));
		// The syringes show song and artist; a level started but never passed is still in its box.
		Assert.Equal(new[] { "ZuluArtistFalse", "AlphaArtistTrue", "BetaArtistFalse" },
			cls.visibleLevels.Select(s => s.songText.text + s.artistText.text + s.box.gameObject.activeSelf));
		WiredScene.NoExceptions();
	}

	[Fact]
	public void LegacyLevelIdentityIsItsFolderName()
	{
		var a = new CustomLevelData { isLegacyLevel = true, path = "/levels/My Level" };
		// A legacy level's identity is its folder name alone. The parent path does not count.
		Assert.Equal(a.Hash, new CustomLevelData { isLegacyLevel = true, path = "/other/My Level" }.Hash);
		Assert.NotEqual(a.Hash, new CustomLevelData { isLegacyLevel = true, path = "/levels/Other" }.Hash);
	}

	[Fact]
	public void StartLevelPlaysTheSelectedLevelFile()
	{
		string dir = Level("play", "Alpha");
		scnCLS cls = Library();
		TestScene.Press(KeyCode.Space, 100); // select the level
		Assert.Equal(LevelDetail.DetailOptionName.StartLevel, cls.levelDetail.CurrentOption.optionName);
		WiredScene.NoExceptions();
		TestScene.Press(KeyCode.Space, 300);
		Assert.Equal(LevelSource.ExternalPath, scnGame.levelToLoadSource);
		Assert.Equal(Path.Combine(dir, "main.rdlevel"), scnGame.currentLevelPath);
		Assert.Equal("scnGame", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void LevelsCacheKeepsSettingsUntilTheLevelFileChanges()
	{
		string file = Path.Combine(Level("cache", "Old"), "main.rdlevel");
		Level("gone", "Gone");
		Library();
		Directory.Delete(Path.Combine(LevelValidation.CustomLevelsPath, "gone"), true);
		DateTime written = File.GetLastWriteTimeUtc(file);
		File.WriteAllText(file, File.ReadAllText(file).Replace("Old", "New"));
		// The content changes but the write time is put back, so the cache keeps the old settings.
		File.SetLastWriteTimeUtc(file, written);
		Assert.Equal(new[] { "Old" }, Library().levelsData.Select(l => l.settings.song));

		// A later write time makes the level file be read again.
		File.SetLastWriteTimeUtc(file, written.AddMinutes(1));
		Assert.Equal(new[] { "New" }, Library().levelsData.Select(l => l.settings.song));
		string cache = File.ReadAllText(Path.Combine(Persistence.DataPath, "LevelsCache.rd"));
		Assert.Contains("\"Local/cache\"", cache);
		// A deleted level's entry is dropped from the cache.
		Assert.DoesNotContain("Local/gone", cache);
		WiredScene.NoExceptions();
	}

	[Fact]
	public void DroppedPackagesAreInstalledExceptALevelAlreadyThere()
	{
		Level("alpha", "Alpha");
		// The second pack has the same song, artist and author as the installed Alpha, under
		// another name.
		string[] dropped = { Rdzip("Gamma", "Gamma"), Rdzip("Alpha again", "Alpha") };
		scnCLS cls = Ward();
		TestScene.Frames(100);
		TestScene.Press(KeyCode.I, 100);
		Assert.True(cls.levelImporter.Showing);
		cls.levelImporter.dragAndDrop.GetComponent<FileDragAndDrop>().OnFilesDropped(dropped);
		TestScene.Frames(5);
		cls.levelImporter.Install_Public();
		TestScene.Frames(20);

		// Only Gamma is installed. The duplicate goes to the errors section.
		Assert.Equal(new[] { "alpha", "Gamma" }, Directory.GetDirectories(LevelValidation.CustomLevelsPath).Select(Path.GetFileName).OrderBy(n => n));
		Assert.Equal((int)Rank.NeverSelected, Persistence.GetCustomLevelRank(Hash("Gamma"), 1f));
		Assert.Single(cls.levelImporter.errorsIS.levels);
		Assert.Contains("\"Local/Gamma\"", File.ReadAllText(Path.Combine(Persistence.DataPath, "LevelsCache.rd")));
		WiredScene.NoExceptions();
	}

	// No network here: the level is listed from the URL, and its download fails into the issues section.
	[Fact]
	public void LaunchedWithALevelUrlTheImporterListsItAndReportsTheFailedDownload()
	{
		// As the level URL given at launch, the importer opens with it listed.
		scnCLS.urlProtocolArg = "https://levels.example/My%20Level.rdzip";
		LevelImporter importer = Ward().levelImporter;
		TestScene.Frames(100);
		Assert.True(importer.Showing);
		ImportLevel level = importer.toInstallIS.levels.Single();
		Assert.True(level.isUrl);
		importer.Install_Public();
		TestScene.Frames(20);
		Assert.Same(level, importer.errorsIS.levels.Single());
		Assert.StartsWith("customLevelSelect.import.downloadError", level.errorToken);
		// A failed download installs nothing.
		Assert.Empty(Directory.GetDirectories(LevelValidation.CustomLevelsPath));
		WiredScene.NoExceptions();
	}
}
