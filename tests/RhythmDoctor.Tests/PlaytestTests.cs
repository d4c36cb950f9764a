using System;
using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using static RhythmDoctor.Tests.TestScene;

namespace RhythmDoctor.Tests;

// The playtest (and the preferences the editor keeps, in the same editor). The game preview (scnGame, loaded beside the
// editor) is built as its scene wires it, the way the gameplay tests build it, in place of the bare script the stand-in loads.
public class PlaytestTests : EditorTest, IDisposable
{
	public PlaytestTests()
	{
		GC.twoPlayerMode = false;
		// Auto off leaves the beats to the player, so bar 3's beat is missed unless Otto plays it.
		RDBase.debugSettings.Auto = false;
		// A static event: unsubscribed in Dispose, or later tests would have every scnGame load
		// rebuilt.
		SceneManager.sceneLoaded += BuildPreview;
	}

	public new void Dispose()
	{
		GC.twoPlayerMode = RDBase.debugSettings.Auto = false;
		// Put back to -1 and 10, so the next test starts from the same saved editor size and
		// volume.
		Persistence.SetLevelEditorScaleFactor(-1);
		Persistence.SetLevelEditorVolume(10);
		SceneManager.sceneLoaded -= BuildPreview;
		base.Dispose();
	}

	static void BuildPreview(Scene scene, LoadSceneMode mode)
	{
		// Other scene loads are left untouched.
		if (scene.name != "scnGame") return;
		// DestroyImmediate removes the bare roots before the built ones are added in the same
		// frame.
		foreach (GameObject root in scene.GetRootGameObjects()) Object.DestroyImmediate(root);
		Scene editorScene = SceneManager.GetActiveScene();
		// BuildGame creates objects in the active scene; the editor is made active again because
		// the tests expect it to be.
		SceneManager.SetActiveScene(scene);
		GameplayTests.BuildGame();
		SceneManager.SetActiveScene(editorScene);
	}

	static scrConductor conductor => scrConductor.instance;

	[Fact]
	public void ClickingABarNumberPlaysTheEditedLevelInTheGameSceneFromThatBar()
	{
		Open();
		editor.SelectEventControl(Control(LevelEventType.MoveCamera, 4));
		// Deleting the MoveCamera at bar 4 leaves only the four events asserted below.
		Press(KeyCode.Delete);
		Click(16, -1); // the number of bar 3
		StepUntil(() => editor.isPlaying && !conductor.isScrubbing);
		scnGame game = scnEditor.gameInstance;
		Assert.Equal(("scnGame", "Test"), (game.gameObject.scene.name, SceneManager.GetActiveScene().name)); // beside the editor
		Assert.Equal("MakeRow 1|PlaySong 1|AddClassicBeat 2|AddClassicBeat 3", string.Join("|", game.currentLevel.data.levelEvents.Select(e => $"{e.type} {e.bar}")));
		Assert.Equal((3, 3), (game.barToScrubTo, conductor.barNumber));
		StepUntil(() => conductor.barNumber == 4);
		// Playing starts at bar 3, so only bar 3's beat is judged.
		Assert.Equal(OffsetType.Missed, Assert.Single(game.allHitOffsets).offsetType); // bar 3's beat; bar 2's was passed over
		Press(KeyCode.P);
		Assert.True(game.paused);
		Assert.False(editor.isPlaying);
	}

	// Otto (A) plays the beats; a level named for two players opens in 2P mode, which the 2P button turns off; M switches the
	// metronome clicks; the camera saves the preview beside the level, or asks to save a level never saved; Home rewinds
	// to a new preview waiting at the start.
	[Fact]
	public void ToolsPlayForThePlayerSwitchModesAndTheCameraSavesBesideTheLevel()
	{
		Enter();
		Dialog(Level("duet 2P.rdlevel"));
		// A "2P" in the file name opens the level in two-player mode.
		Press(KeyCode.LeftControl, KeyCode.O);
		Assert.True(GC.twoPlayerMode);
		editor.TwoPlayerButtonClick();
		Assert.False(GC.twoPlayerMode);
		// A turns Otto on: a perfect hit and no mistakes.
		Press(KeyCode.A);
		Click(16, -1);
		StepUntil(() => conductor.barNumber == 4);
		scnGame game = scnEditor.gameInstance;
		Assert.Equal((OffsetType.Perfect, 0f), (Assert.Single(game.allHitOffsets).offsetType, game.mistakesManager.mistakes));

		float Metronome() => Singleton<AudioManager>.Instance.Mixer.GetFloat("MetronomeClicksVolume", out float db) ? db : float.NaN;
		Press(KeyCode.M);
		// On is 0 dB; off is -80 dB.
		Assert.Equal(0f, Metronome());
		Press(KeyCode.M);
		Assert.Equal(-80f, Metronome());

		editor.TakeScreenshot();
		// The second screenshot gets " (1)" instead of overwriting the first.
		editor.TakeScreenshot();
		Assert.Equal(new[] { "duet 2P.rdlevel", "screenshot (1).png", "screenshot.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).Order());
		Press(KeyCode.Home);
		Assert.Equal((0, false), (editor.startBar, editor.isPlaying));
		Assert.NotSame(game, scnEditor.gameInstance);
		Assert.Equal(GameState.SpacePressedPreStart, scnEditor.gameInstance.gameState);
		// A null path counts as never saved.
		editor.openedFilePath = null;
		editor.TakeScreenshot();
		Assert.Equal(RDString.Get("editor.takeScreenshot.levelIsNotSaved"), editor.dialog.message.text);
	}

	// "Calculate BPM" in the song's panel plays the level from its bar; the player taps along 20 times, half a second apart.
	[Fact]
	public void BpmCalculatorTakesTheTempoFromTwentyTapsAndPausesThePlaytest()
	{
		Open();
		editor.SelectEventControl(Control(LevelEventType.PlaySong, 1));
		Frames(1);
		var control = (PropertyControl_BPMCalculator)editor.selectedControl.levelEvent.inspectorPanel.properties.Single(p => p.control is PropertyControl_BPMCalculator).control;
		control.bpmCalculator.calculateBPMButton.onClick.Invoke();
		StepUntil(() => editor.isPlaying && !conductor.isScrubbing);
		// 1 + 49 = 50 frames per tap is half a second, and 60 / 0.5 s gives 120 BPM.
		for (int tap = 0; tap < 20; tap++)
		{
			Input.SetKey(KeyCode.Space, true);
			Frames(1);
			Input.SetKey(KeyCode.Space, false);
			Frames(49);
		}
		Assert.Equal(("120", 120f), (control.inputField.text, control.bpmCalculator.audioBPM));
		Assert.False(editor.isPlaying);
	}

	// What the editor keeps through Persistence for the next session: the advanced features (Otto clicked seven
	// times, then confirmed; one more click turns them off), the editor size (Ctrl+minus / Ctrl+plus, never below 2) and
	// the settings toggles.
	[Fact]
	public void AdvancedOttoTheEditorSizeAndTheSettingsAreKeptForTheNextSession()
	{
		Persistence.SetAdvancedEditorFeatures(false);
		Persistence.SetLevelEditorScaleFactor(-1); // the largest that fits the 1920x1080 screen: 5
		Enter();
		// Six clicks do nothing; the seventh asks.
		for (int i = 0; i < 6; i++) editor.OnAdvancedOttoClick();
		Assert.Empty(editor.dialog.message.text);
		editor.OnAdvancedOttoClick();
		Assert.Equal(RDString.Get("editor.ConfirmAdvancedFeatures"), editor.dialog.message.text);
		Answer(0);
		// 5 → 4 → 3 → 2, then 2 stays at 2; Ctrl+plus brings it to 3.
		for (int i = 0; i < 4; i++) Press(KeyCode.LeftControl, KeyCode.Minus);
		Press(KeyCode.LeftControl, KeyCode.Equals);
		editor.undoEnabledToggle.isOn = editor.sfxEnabledToggle.isOn = false;

		// Entering again reads the settings back from Persistence, as a new session would.
		Enter();
		GameObject lengthPicker = editor.inspectorPanelManager.Get<InspectorPanel_MakeRow>().length.transform.parent.gameObject;
		Assert.True(lengthPicker.activeSelf);
		Assert.Equal((3, 3f), (editor.scaleFactor, editor.canvasScaler.scaleFactor));
		Assert.Equal((false, false), (editor.undoEnabled, editor.sfxEnabled));
		// Turning them off needs one click and no confirmation.
		editor.OnAdvancedOttoClick();
		Assert.False(lengthPicker.activeSelf);
		Assert.False(Persistence.GetAdvancedEditorFeatures());
	}
}
