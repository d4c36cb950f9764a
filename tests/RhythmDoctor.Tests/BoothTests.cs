/*
 * Builds the booth menus with WiredScene.Build, adding the children each scene's Start looks up by
 * name. It then drives them with key presses and checks the static state they leave in scnGame,
 * RDC, GC and Persistence. Dispose turns booth mode off and calls WiredScene.Restore after every
 * test. Tests that point the file dialog or HOME at test files set an environment variable and
 * reset it in a finally block, so a failed assertion does not carry it into later tests.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RhythmDoctor.Tests;

public class BoothTests : SceneTest, IDisposable
{
	public void Dispose()
	{
		// The expo menu switches RDC.booth on (the full-game test asserts it), and the static
		// would otherwise carry into the next test.
		RDC.booth = false;
		WiredScene.Restore();
	}

	static GameObject Named(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name, components);
		// Passing false for worldPositionStays keeps the child's local position, rotation and
		// scale as created, instead of adjusting them to keep its world pose.
		go.transform.SetParent(parent, false);
		return go;
	}

	// The level objects of a booth menu, found by name; one is an Entity (the Insomniac patient, tinted).
	static void Levels(Transform root, string prefix, int count, int entity)
	{
		// GetComponent relies on tk2dSprite bringing a MeshRenderer with it, and each level gets
		// its own material built with a null shader.
		for (int i = 0; i < count; i++) Named(prefix + i, root, typeof(tk2dSprite)).GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		if (entity >= 0) root.Find(prefix + entity).gameObject.AddComponent<Entity>();
		// The three description text meshes are made only for a list with an entity, so an entity
		// of -1 (the two-player list) gets none.
		if (entity >= 0) foreach (string s in new[] { "LevelDescription1P", "LevelDescription1P_secret", "LevelDescription2P" }) Named(s, root, typeof(TextMesh));
	}

	// The expo menu with the objects its Start finds by name.
	static scnExpoMenu Expo() => WiredScene.Build<scnExpoMenu>(expo =>
	{
		Transform root = expo.transform, scenes = Named("Scenes", root).transform;
		foreach (string s in new[] { "Intro", "Players", "OnePlayer", "TwoPlayer", "Credits" }) Named(s, scenes);
		// There are eight one-player levels with the entity at index 4, and seven two-player
		// levels without one.
		Levels(root, "Level1P_", 8, 4);
		Levels(root, "Level2P_", 7, -1);
		foreach (string s in new[] { "OnePlayerButton", "TwoPlayersButton" }) Named(s, root, typeof(tk2dSprite));
		var options = expo.introMenu.TextSwitchDesktop.gameObject.AddComponent<TextSwitch>();
		options.label = Named("Label", root, typeof(TextMesh)).GetComponent<TextMesh>();
		// Ten option strings, option0 to option9, go to the intro's TextSwitch.
		options.options = Enumerable.Range(0, 10).Select(i => "option" + i).ToArray();
		expo.introMenu.TipDesktop.AddComponent<TextMesh>();
	});

	[Fact]
	public void StartOnePlayerFirstLevelPlaysTheIntro()
	{
		// Both statics start opposite to what the menu should set, so the asserts show that
		// picking one player and then the first level changed them.
		GC.twoPlayerMode = true;
		scnGame.internalIdentifier = null;
		Expo();
		TestScene.Frames(10);
		TestScene.Press(KeyCode.Space, 100); // Start
		TestScene.Press(KeyCode.Space, 100); // one player
		WiredScene.NoExceptions();
		TestScene.Press(KeyCode.Space, 300); // the first level
		Assert.Equal(LevelSource.InternalPath, scnGame.levelToLoadSource);
		Assert.Equal("Intro", scnGame.internalIdentifier);
		Assert.False(GC.twoPlayerMode);
	}

	[Fact]
	public void FullGameLeavesBoothModeWithTheThirdSlotOpen()
	{
		// Slot index 2, the third slot, is cleared first, so the later NeverPlayed check on it
		// shows that leaving booth mode wrote no progress there.
		Persistence.DeleteSlotData(2);
		Expo();
		TestScene.Frames(10);
		Assert.True(RDC.booth);
		// After eight RightArrow presses, Space leaves booth mode and loads scnMenu with slot 0
		// current.
		for (int i = 0; i < 8; i++) TestScene.Press(KeyCode.RightArrow, 2);
		TestScene.Press(KeyCode.Space, 10);
		Assert.False(RDC.booth);
		Assert.Equal("scnMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(0, Persistence.currentSlotIndex);
		Assert.Equal(Rank.NeverPlayed, Persistence.GetLevelRank(Level.Lofi, false, 2));
		Assert.False(Persistence.GetShowStartupWarnings());
		// Leaving booth mode saved startup warnings as off, so the saved setting is put back to
		// true for later tests.
		Persistence.SetShowStartupWarnings(true);
	}

	// Demo build: ArtExercise shows after four passed levels; hidden levels are skipped when moving.
	[Fact]
	public void DemoListHidesTheSecretLevelsUntilEarned()
	{
		Persistence.DeleteRankLevelData();
		// Three one-player levels are ranked B as passed. With the entity at index 3, the list
		// then shows levels 0–3 and 7 and hides 4–6.
		for (int i = 0; i < 3; i++) Persistence.SetLevelRank(scnDemoLevels.levels1p[i], Rank.B, true);
		var demo = WiredScene.Build<scnDemoLevels>(d =>
		{
			Transform root = d.transform;
			Named("OnePlayer", Named("Scenes", root).transform);
			Levels(root, "Level1P_", 8, 3);
		});
		TestScene.Frames(10);
		Transform levels = demo.transform;
		Assert.Equal(new[] { true, true, true, true, false, false, false, true }, Enumerable.Range(0, 8).Select(i => levels.Find("Level1P_" + i).gameObject.activeSelf));
		TestScene.Press(KeyCode.LeftArrow, 2);
		TestScene.Press(KeyCode.LeftArrow, 2);
		Assert.Equal("Level1P_3", demo.spotlightShouldFocus.name);
		WiredScene.NoExceptions();
	}

	// The booth's level runner: L picks a package (the file dialog answers with RD_FILE_DIALOG_PATH), Space plays it.
	[Fact]
	public void LevelRunnerPlaysThePickedPackage()
	{
		string zip = CustomLevelsTests.Rdzip("Booth", "Booth Song");
		Environment.SetEnvironmentVariable(UnityFileDialog.FileBrowser.PathVariable, zip);
		// Cleared first, so the asserts below show that the L press set it.
		RDWrldSRT.loadedFilePath = null;
		try
		{
			WiredScene.Build<RDWrldSRT>();
			TestScene.Frames(5);
			TestScene.Press(KeyCode.L, 2);
		}
		finally { Environment.SetEnvironmentVariable(UnityFileDialog.FileBrowser.PathVariable, null); }
		// The loaded path is the package's main.rdlevel, whose text holds the song name given to
		// Rdzip.
		Assert.Equal("main.rdlevel", Path.GetFileName(RDWrldSRT.loadedFilePath));
		Assert.Contains("Booth Song", File.ReadAllText(RDWrldSRT.loadedFilePath));
		TestScene.Press(KeyCode.Space, 2);
		Assert.Equal(LevelSource.ExternalPath, scnGame.levelToLoadSource);
		Assert.Equal(RDWrldSRT.loadedFilePath, scnGame.currentLevelPath);
	}

	// The signup screen appends each address to signupEmails.json on the desktop (under HOME here), one a line.
	[Fact]
	public void SignupAppendsEachEmailToTheDesktopFile()
	{
		// HOME points at a fresh folder under Persistence.DataPath with its Desktop folder made
		// ahead of time, and it is restored in finally.
		string home = Environment.GetEnvironmentVariable("HOME"), temp = Path.Combine(Persistence.DataPath, "home-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(temp, "Desktop"));
		Environment.SetEnvironmentVariable("HOME", temp);
		try
		{
			foreach (string email in new[] { "a@example.com", "b@example.com" })
			{
				// A new signup screen is built for each address, so the second has to append to
				// the file the first one wrote.
				var signup = WiredScene.Build<RDWrldSignup>();
				signup.email.text = email;
				signup.SubmitButton();
			}
			// Each address is added after a newline, so the file starts with a newline and has
			// none at the end.
			Assert.Equal("\na@example.com\nb@example.com", File.ReadAllText(Path.Combine(temp, "Desktop", "signupEmails.json")));
		}
		finally { Environment.SetEnvironmentVariable("HOME", home); }
	}
}
