using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmDoctor.Tests;

// Built-in levels come from Resources/InternalLevels (not in the repository): the tests write the few they play there.
public class GameLevelTests : SceneTest
{
	/// <summary>
	/// A version-60 level with no rows and no events, only the rank settings.
	/// </summary>
	const string EmptyLevel = @"{""settings"": {""version"": 60, ""rankMaxMistakes"": [20, 15, 10, 5], ""rankDescription"": [""F"", ""D"", ""C"", ""B"", ""A"", ""S""]}, ""rows"": [], ""events"": []}";

	/// <summary>
	/// Written as path.txt under Resources; each test keeps the handle in a using for its whole
	/// run.
	/// </summary>
	static IDisposable Resource(string path) => TestScene.Resource(path + ".txt", EmptyLevel);

	// The game scene as loaded: it resolves the level to play in its Start.
	static scnGame Game()
	{
		TestScene.FreshSlot();
		TestScene.Narrator();
		TestScene.Build<scrGameManager>();
		scnGame game = TestScene.Build<scnGame>(null, 2);
		// One frame lets the scene's Start run, which resolves the level that GoToLevel chose.
		PlayerLoopHost.Step(Frame);
		return game;
	}

	// A level with no .rdlevel runs its own script; each script sets itself up in the game scene.
	[Fact]
	public void BuiltInLevelsRunTheirOwnScripts()
	{
		scnBase.GoToLevel("Lofi", false);
		scnGame game = Game();
		Assert.IsType<Level_Lofi>(game.currentLevel);
		Assert.Equal("Lofi", game.levelIdentifier);
	}

	[Fact]
	public void ATutorialPlaysBeforeItsLevelAndLeadsIntoIt()
	{
		using var level = Resource("InternalLevels/Classy/Classy.tutorial");
		// With the tutorial flag, Classy.tutorial plays first, under the identifier
		// ClassyTutorial.
		scnBase.GoToLevel("Classy", false, attemptToLoadTutorial: true);
		scnGame game = Game();
		Assert.Equal(LevelType.Tutorial, game.currentLevel.levelType);
		Assert.Equal(Level.Classy, game.currentLevel.levelToSkipTo);
		Assert.Equal("ClassyTutorial", game.levelIdentifier);

		game.WinLevel();
		// Winning leads to the next scene over time rather than at once.
		TestScene.Wait(2f);
		Assert.Equal("scnGame", SceneManager.GetActiveScene().name);
		Assert.Equal("Classy", scnGame.internalIdentifier);
		// The flag is cleared, so this load plays Classy itself and not its tutorial again.
		Assert.False(scnGame.attemptToLoadTutorial);
	}

	[Fact]
	public void ACutscenePlaysAsACutsceneAndReturnsToTheWards()
	{
		using var level = Resource("InternalLevels/Cutscenes/b_test_cutscene");
		// A non-default speed, so the cutscene can be seen putting it back to 1.
		scnGame.levelSpeed = 1.5f;
		scnBase.currentLevelSelect = "scnLevelSelect"; // the wards were the last level select
		scnBase.GoToCutscene("b_test_cutscene");
		scnGame game = Game();
		Assert.Equal(LevelType.Cutscene, game.currentLevel.levelType);
		Assert.Equal("b_test_cutscene", game.levelIdentifier);
		Assert.Equal(1f, scnGame.levelSpeed);

		game.WinLevel();
		TestScene.Wait(2f);
		Assert.Equal("scnLevelSelect", SceneManager.GetActiveScene().name);
	}
}
