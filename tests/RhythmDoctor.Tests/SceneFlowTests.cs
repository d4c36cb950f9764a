/*
 * Drives the startup scenes, scene navigation, cheat codes and several small scenes. It steps
 * frames and presses keys through PlayerLoopHost and TestScene, then checks the active scene's
 * name and the static state the game leaves behind. Tests that set PlayerPrefs keys, debug
 * settings, booth mode or samurai mode put them back before they end.
 */
using RDLevelEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static RhythmDoctor.Tests.MenuTests;
using static RhythmDoctor.Tests.TestScene;

namespace RhythmDoctor.Tests;

// The start, the developer boot, scene navigation, global keys, the other scenes and the developer tools.
public class SceneFlowTests : SceneTest
{
	static string Active => SceneManager.GetActiveScene().name;

	/// <summary>
	/// Each key is down for one frame, then one frame passes before the next.
	/// </summary>
	static void Type(params KeyCode[] keys)
	{
		foreach (KeyCode k in keys) Press(k);
	}

	[Fact]
	public void LogoLeadsThroughTheStartupWarningToTheMainMenu()
	{
		Persistence.SetShowStartupWarnings(true);
		Persistence.SetForceFirstTimeSetup(true);
		// At 0.01 s a frame, 2.6 s is 260 frames. That is enough for the logo to pass to the
		// warning and to clear the forced first-time setup.
		PlayerLoopHost.LoadFirstScene("scnLogo");
		Wait(2.6f);
		Assert.Equal("scnWarning", Active);
		Assert.False(Persistence.GetForceFirstTimeSetup());
		Press(KeyCode.Space);
		Assert.Equal("scnMenu", Active);
	}

	[Fact]
	public void GameSceneStartedDirectlyPlaysTheSwitcherLevel()
	{
		PlayerPrefs.SetString("switcherCustomLevel", "Lofi");
		PlayerPrefs.SetInt("switcherLoadTutorial", 1);
		PlayerPrefs.SetFloat("switcherGameSpeed", 1.5f);
		// Setting the first scene to the current one makes the game scene count as started
		// directly. The test expects the first scene to be cleared once the game wakes.
		RDStartup.firstScene = Active;
		var go = new GameObject("scnGame");
		// The object stays inactive while its fields are filled. Depth 0 gives only its own fields
		// objects, so the game wakes with them set.
		go.SetActive(false);
		var game = go.AddComponent<scnGame>();
		game.eventSystem = new GameObject("EventSystem");
		game.rankscreen = Wire(go.AddComponent<Rankscreen>(), 0);
		game.statusText = Wire(go.AddComponent<LEDSign>(), 0);
		go.SetActive(true);
		Assert.Null(RDStartup.firstScene);
		Assert.Equal(LevelSource.InternalPath, scnGame.levelToLoadSource);
		Assert.Equal("Lofi", scnGame.internalIdentifier);
		Assert.True(scnGame.attemptToLoadTutorial);
		Assert.Equal(1.5f, scnGame.levelSpeed);
		scnGame.levelSpeed = 1f;
		// PlayerPrefs outlive the test, so the switcher keys are deleted.
		foreach (string key in new[] { "switcherCustomLevel", "switcherLoadTutorial", "switcherGameSpeed" }) PlayerPrefs.DeleteKey(key);
	}

	[Fact]
	public void GoToSceneLeavesForTheNamedSceneWithoutItsSoundsOrAutoplay()
	{
		RDBase.debugSettings.Debug = false;
		// Auto is turned on first, so the test can show that leaving the scene turns it off.
		RDBase.debugSettings.Auto = true;
		AudioSource sound = scrConductor.PlayImmediately("sndHammer", 1f, null);
		scnBase.GoToSignupScreen();
		PlayerLoopHost.Step(Frame);
		Assert.Equal("scnSignup", Active);
		Assert.Equal("Test", scnBase.lastSceneName);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<RDWrldSignup>());
		Assert.False(RDBase.debugSettings.Auto);
		// Unity's overloaded equality reports the destroyed AudioSource as null, so leaving the
		// scene stopped its sound.
		Assert.True(sound == null);

		// In booth mode, the main menu is the expo menu.
		RDC.booth = true;
		scnBase.GoToMainMenu();
		Assert.Equal("scnExpoMenu", Active);
		RDC.booth = false;
		scnBase.currentLevelSelect = null;
		scnBase.GoToLevelSelect();
		Assert.Equal("scnLevelSelect", Active);
	}

	[Fact]
	public void GoToLevelWithoutLoadingSetsWhereTheLevelComesFrom()
	{
		// GoToLevel with false changes no scene, as the final check on the active scene shows.
		// Boss2 keeps its checkpoint when it is the level chosen, but InsomniacHard's glitch flag
		// is reset. Going to the external paths clears the Boss2 checkpoint.
		Level_Boss2.passedCheckpoint = Level_InsomniacHard.hasGlitched = true;
		scnBase.GoToLevel("Boss2", false);
		Assert.True(Level_Boss2.passedCheckpoint);
		Assert.False(Level_InsomniacHard.hasGlitched);
		foreach (string path in new[] { "/levels/a/main.rdlevel", "/levels/b.rdzip" })
		{
			scnBase.GoToLevel(path, false);
			Assert.Equal(LevelSource.ExternalPath, scnGame.levelToLoadSource);
			Assert.Equal(path, scnGame.currentLevelPath);
		}
		Assert.False(Level_Boss2.passedCheckpoint);
		Assert.Equal("Test", Active);
	}

	[Fact]
	public void SamuraiCodeReloadsTheSceneAndSongOfTheSeaCodeWorksOnlyOnTheMenu()
	{
		// samuraiMode is static, so it is saved here and restored after the toggle.
		bool samurai = RDString.samuraiMode;
		var scene = new GameObject("scene").AddComponent<scnBase>();
		Type(KeyCode.J, KeyCode.J, KeyCode.D, KeyCode.F); // not the menu: no effect
		// Shift, then "samurai.", toggles samurai mode and reloads the scene, which destroys the
		// plain scene object made above.
		Type(KeyCode.LeftShift, KeyCode.S, KeyCode.A, KeyCode.M, KeyCode.U, KeyCode.R, KeyCode.A, KeyCode.I, KeyCode.Period);
		Assert.Equal(!samurai, RDString.samuraiMode);
		Assert.True(scene == null);
		RDString.samuraiMode = samurai;

		Menu();
		Type(KeyCode.J, KeyCode.J, KeyCode.D, KeyCode.F);
		Assert.Equal("scnGame", Active);
		Assert.Equal("SongOfTheSea", scnGame.internalIdentifier);
	}

	[Fact]
	public void RhythmCodeCompletesOnlyOnTheWholeSequenceInOrder()
	{
		// A code of Right, Left, Right. Hit holds the key for one frame, checks the code, then
		// releases and steps a frame.
		var code = new RDCheatCode.CheatCode(new[] { RDInputAction.Right, RDInputAction.Left, RDInputAction.Right });
		bool Hit(KeyCode key)
		{
			Input.SetKey(key, true);
			PlayerLoopHost.Step(Frame);
			bool done = code.CheckCheatCode();
			Input.SetKey(key, false);
			PlayerLoopHost.Step(Frame);
			return done;
		}
		// Right then Right: the second Right is not the expected Left, and the index goes back to
		// 0.
		Assert.False(Hit(KeyCode.RightArrow) || Hit(KeyCode.RightArrow));
		Assert.Equal(0, code.currentIndex);
		Assert.False(Hit(KeyCode.RightArrow) || Hit(KeyCode.LeftArrow));
		Assert.True(Hit(KeyCode.RightArrow));
		Assert.False(Hit(KeyCode.RightArrow)); // completed: starts over
		// The completing Right finished the sequence. The next Right is counted as the first step
		// again, leaving the index at 1.
		Assert.Equal(1, code.currentIndex);
	}

	[Fact]
	public void SleevePainterPaintsAndSavesTheSlotsArmSkin()
	{
		FirstSceneManagers();
		// Two sleeve colours on slot 1. The click at the screen's centre paints, Right Arrow moves
		// from white to red, and Escape leaves for the level select.
		RDConstants.data.sleeveColors = new[] { Color.white, Color.red };
		Persistence.currentSlotIndex = 1;
		scnBase.currentLevelSelect = null;
		scnBase.GoToSleevePaint();
		Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
		Input.SetKey(KeyCode.Mouse0, true);
		PlayerLoopHost.Step(Frame);
		Input.SetKey(KeyCode.Mouse0, false);
		Type(KeyCode.RightArrow, KeyCode.Escape);
		Assert.Equal("scnLevelSelect", Active);
		ArmSkin skin = Persistence.skins[1, 0];
		// Reloading reads the saved skin back, so the checks see what was saved rather than what
		// is in memory.
		skin.Reload();
		Assert.Equal(Color.red, skin.sleeveColor);
		Assert.Equal(Color.black, skin.drawing.GetPixel(ArmSkin.textureWidth / 2, ArmSkin.textureHeight / 2));
	}

	[Fact]
	public void IanDesktopOpensOnceTheTempresLoginIsWon()
	{
		Persistence.SetIanDesktopLogin(false);
		scnBase.currentLevelSelect = null;
		scnBase.GoToIanDesktop();
		var desk = UnityEngine.Object.FindObjectOfType<scnIanDesktop>();
		desk.loginScreen = new GameObject("login");
		desk.desktop = new GameObject("desktop");
		desk.desktop.SetActive(false);
		// The desktop is hidden before the login starts, so its activation afterwards comes from
		// the login animation.
		Wait(0.1f);
		desk.StartLoginAnimation();
		Wait(desk.loginDuration + 0.05f); // a frame past it, whatever the clock's rounding
		Assert.True(desk.desktop.activeSelf && !desk.loginScreen.activeSelf);
		Assert.True(Persistence.GetIanDesktopLogin());
		Press(KeyCode.Escape);
		Assert.Equal("scnLevelSelect", Active);
	}

	[Fact]
	public void LyricsRecorderShowsTheLinePassedAndRecordsTaps()
	{
		// The temporary resource file is removed, with any folders made for it, when the using
		// block ends.
		using (TestScene.Resource("Lyrics/Chinese/lesmis_lyrics_interlude_doctor.txt", "one/ two\nthree\n-Times-\n0.05\n0.1\n5"))
		{
			FirstSceneManagers();
			var go = new GameObject("recorder");
			go.SetActive(false);
			var recorder = Wire(go.AddComponent<RDLyricsRecorder>(), 0);
			recorder.offset.text = "0";
			recorder.times.lineType = InputField.LineType.MultiLineNewline;
			recorder.music.clip = AudioClip.Create("song", 44100 * 10, 1, 44100, false);
			go.SetActive(true);
			recorder.music.Play();
			Wait(0.5f);
			Press(KeyCode.Space);
			// The slash in "one/ two" is not shown on screen.
			Assert.StartsWith("one two  ", recorder.textDisplay.text);
			string[] taps = recorder.times.text.Split('\n');
			Assert.Equal("-Times-", taps[0]);
			// Space pressed at about 0.5 s into the song writes its time as the first line under
			// the "-Times-" header.
			Assert.InRange(float.Parse(taps[1]), 0.4f, 0.7f);
		}
	}

	[Fact]
	public void LevelNamesMapToTheLevelsAndTheirScripts()
	{
		Assert.Equal(Level.Lesmis, LevelSelector.LevelFromString("Lesmis"));
		Assert.Equal(Level.Custom, LevelSelector.LevelFromString("*internal*/x"));
		Assert.Equal(Level.None, LevelSelector.LevelFromString("NoSuchLevel"));
		Assert.Equal(Level.None, LevelSelector.LevelFromString(""));
	}

	// On Windows the editor registers .rdlevel and opens a level named on its command line; on Linux it is built
	// without that step (no registry): only the argument scan is plain logic.
	[Fact]
	public void FileExtensionIsLookedForInTheCommandLine()
	{
		// The test program's command line names no .rdlevel file, so the scan returns null.
		Assert.Null(ExtensionAssociation.CheckForFileExtension(".rdlevel"));
	}
}
