using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RhythmDoctor.Tests;

// The editor scene is a Unity asset and is not in the project: tests build the parts of it a job touches.
static class IEditorScene
{
	// An editor whose own Awake/Start (which set up the whole scene) do not run, with its timeline and dialog.
	public static scnEditor Editor()
	{
		scnEditor editor = Part<scnEditor>(false);
		typeof(scnEditor).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, editor);
		(editor.selectedControls, editor.scaleFactor) = (new List<LevelEventControl_Base>(), 2);
		editor.timelineScript.scrollRect = Part<tlHorizontalScrollRect>();
		Wire(editor.timelineScript).gameObject.SetActive(true);
		Wire(editor.dialog).buttons = Enumerable.Range(0, 3).Select(i => Part<Button>()).ToArray();
		foreach (Button button in editor.dialog.buttons) Text(button.transform);
		return editor;
	}

	// The user picks an option of the open dialog; its fade-out then runs the callback.
	public static void Answer(int option)
	{
		Assert.True(scnEditor.instance.dialog.gameObject.activeSelf, "no dialog is shown");
		scnEditor.instance.dialog.buttons[option].onClick.Invoke();
		BScene.Wait(0.3f);
	}

	// Wired as the scene asset would: each empty object field gets a plain object of its type, inactive (it wakes when
	// the code shows it), in a row of its own; for a prefab, as its children (so that a copy has its own).
	public static T Wire<T>(T c, bool prefab = false) where T : Component
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType;
			if (f.IsNotSerialized || f.GetValue(c) != null || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)) continue;
			var go = new GameObject(f.Name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(prefab ? c.transform : new GameObject(f.Name + " row", typeof(RectTransform)).transform);
			f.SetValue(c, t == typeof(GameObject) ? go : go.GetComponent(t) ?? go.AddComponent(t));
			if (f.GetValue(c) is InputField input) input.textComponent = Text(input.transform);
		}
		return c;
	}

	// The label of a button or input field.
	public static Text Text(Transform parent)
	{
		var text = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
		text.transform.SetParent(parent);
		return text;
	}

	// A part of the scene: wired, then woken (or left asleep to wire more).
	public static T Part<T>(bool wake = true) where T : Component
	{
		var go = new GameObject(typeof(T).Name, typeof(RectTransform));
		go.SetActive(false);
		T c = Wire(go.AddComponent<T>());
		go.SetActive(wake);
		return c;
	}

	// The game scene reduced to what running an event reads: the game, its level's variables and the conductor's clock.
	public static scnGame Game(LevelBase level)
	{
		scnGame game = Part<scnGame>(false);
		typeof(scnBase).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, game);
		(game.currentLevel, RDCalibration.latency) = (level, 0.6f);
		PlayerLoopHost.Step(0.01f);
		scrConductor.instance.PlayNoSong();
		return game;
	}

	// Frames until the bar after the one being prepared has played.
	public static void PlayBar()
	{
		scrConductor conductor = scrConductor.instance;
		double end = conductor.startOfNextBar + conductor.barLength;
		while (conductor.audioPos < end) PlayerLoopHost.Step(0.01f);
	}

	public static LevelEventControl_Base Control(LevelEvent_Base ev)
	{
		LevelEventControl_Action control = Part<LevelEventControl_Action>(false);
		control.levelEvent = ev;
		return control;
	}
}

// Jobs I16, I18, I21, I22 (snap), I24, I25 (I26: ASceneFlowTests.FileExtensionIsLookedForInTheCommandLine).
[Collection("Persistence")]
public class IEditorExtrasTests : SceneTest, IDisposable
{
	readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rd-extras-" + Guid.NewGuid().ToString("N"))).FullName;

	public void Dispose() => Directory.Delete(work, true);

	[Fact]
	public void RunAsStandaloneSavesTheLevelAndPlaysItInTheGameScene()
	{
		scnEditor editor = IEditorScene.Editor();
		editor.openedFilePath = Path.Combine(work, "main.rdlevel");
		editor.levelSettings = new RDLevelSettings(67) { artist = "Someone" };

		editor.RunAsStandaloneCustomLevel();
		Assert.Contains("\"artist\": \"Someone\"", File.ReadAllText(editor.openedFilePath));
		Assert.Equal((LevelSource.ExternalPath, editor.openedFilePath), (scnGame.levelToLoadSource, scnGame.currentLevelPath));
		// Leaving the level comes back to the editor, which opens it again.
		Assert.Equal(("scnEditor", editor.openedFilePath), (scnBase.currentLevelSelect, scnEditor.customLevelPath));
		PlayerLoopHost.Step(0.01f);
		Assert.Equal("scnGame", SceneManager.GetActiveScene().name);
		(scnBase.currentLevelSelect, scnEditor.customLevelPath) = (null, null);
	}

	[Fact]
	public void QuitAsksAboutUnsavedChangesThenKeepsTheEditorSizeAndGoesToTheMenu()
	{
		scnEditor editor = IEditorScene.Editor();
		(editor.scaleFactor, editor.timelineScript.rowCellCount) = (3, 6);
		editor.Quit(false);
		Assert.Equal(RDString.Get("editor.dialog.unsavedChanges"), editor.dialog.message.text);
		IEditorScene.Answer(2); // cancel
		BScene.Wait(1.5f);
		Assert.Equal("Test", SceneManager.GetActiveScene().name);

		editor.Quit(false);
		IEditorScene.Answer(1); // discard
		Assert.Equal((3, 6), (Persistence.GetLevelEditorScaleFactor(), Persistence.GetLevelEditorTimelineHeight()));
		BScene.Wait(1.5f); // the fade to black
		Assert.Equal("scnMenu", SceneManager.GetActiveScene().name);
	}

	// Opening a URL and fetching the online localization sheets are not available here (the stand-ins log them).
	[Fact]
	public void HelpOpensTheEditorDocsAndTheLocalizationFetchReloadsTheEditor()
	{
		scnEditor editor = IEditorScene.Editor();
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		editor.OpenPelveniaTutorialWebsite();
		editor.FetchLocalization();
		Console.SetOut(console);
		Assert.Contains("https://rd-editor-docs.github.io/intro/", log.ToString());
		PlayerLoopHost.Step(0.01f);
		Assert.Equal("scnEditor", SceneManager.GetActiveScene().name);
		Assert.Equal("On", RDString.Get("editor.on")); // the shipped table
	}

	// Job I16: "Calculate BPM" while the level plays; the player taps along 20 times.
	[Fact]
	public void BpmCalculatorTakesTheTempoFromTwentyTapsAndPausesThePlaytest()
	{
		scnEditor editor = IEditorScene.Editor();
		IEditorScene.Wire(editor.levelSettingsPanel);
		editor.playPauseButton.targetGraphic = IEditorScene.Part<Image>();
		scnGame game = scnEditor.gameInstance = IEditorScene.Part<scnGame>(false);
		(game.gameState, game.levelFinishedLoading, RDCalibration.latency) = (GameState.Playing, true, 0.6f);
		PlayerLoopHost.Step(0.01f);
		scrConductor.instance.PlayNoSong();
		BPMCalculator calculator = IEditorScene.Part<BPMCalculator>(false);
		IEditorScene.Text(calculator.calculateBPMButton.transform);
		calculator.calculateBPMButton.gameObject.SetActive(true);
		calculator.currentInspectorPanel = IEditorScene.Part<InspectorPanel>();
		calculator.gameObject.SetActive(true);
		double bpm = 0, offset = -1;
		(calculator.onBeatsPerMinuteUpdated, calculator.onOffsetUpdated) = (b => bpm = b, o => offset = o);
		PlayerLoopHost.Step(0.01f);

		calculator.calculateBPMButton.onClick.Invoke();
		for (int tap = 0; tap < 20; tap++)
		{
			Input.SetKey(KeyCode.Space, true);
			PlayerLoopHost.Step(0.01f);
			Input.SetKey(KeyCode.Space, false);
			BScene.Wait(0.49f);
		}
		Assert.Equal((120.0, 120f), (bpm, calculator.audioBPM));
		Assert.InRange(offset, 0.0, 0.5);
		Assert.True(game.paused);
		scnEditor.gameInstance = null;
	}

	// Job I21: a floating text goes on each classic beat and its six advances on the sub-beats (swing moves the off-beats).
	// Texts it has to make come from event-control prefabs, scene assets: here they exist already.
	[Fact]
	public void SyncLyricsMovesTheTextAndItsAdvancesOntoTheBeat()
	{
		scnEditor editor = IEditorScene.Editor();
		var beat = new LevelEvent_AddClassicBeat { bar = 2, beat = 2f, row = 1, tick = 0.5f, swing = 0.25f };
		editor.eventControls_rows.Add(new List<LevelEventControl_Base> { IEditorScene.Control(beat) });
		var text = new LevelEvent_FloatingText { bar = 9, beat = 1f, id = 7 };
		LevelEvent_AdvanceText[] advances = Enumerable.Range(0, 6).Select(i => new LevelEvent_AdvanceText { bar = 9, beat = 1f, id = 7 }).ToArray();
		editor.eventControls_actions.AddRange(advances.Prepend<LevelEvent_Base>(text).Select(IEditorScene.Control));

		editor.SyncLyricsToBeats();
		Assert.Equal((2, 2f, 1), (text.bar, text.beat, text.y));
		Assert.Equal(new[] { 2.75f, 3f, 3.75f, 4f, 4.75f, 5f }, advances.Select(a => a.beat));
		Assert.All(advances, a => Assert.Equal((2, 1), (a.bar, a.y)));
	}

	// Job I22 (snap): the grid snap cycles 1/1 .. 1/16 and a free value typed by the user.
	[Fact]
	public void SnapCyclesThroughTheGridsAndTakesAFreeValue()
	{
		scnEditor editor = IEditorScene.Editor();
		editor.CycleSnapValues(1);
		Assert.Equal((6, "1/6"), (editor.denominator, editor.snapValueUI.text));
		editor.CycleSnapValues(-5); // wraps round to the free value
		Assert.True(editor.snapValueInput.gameObject.activeSelf && !editor.snapValueUI.gameObject.activeSelf);
		editor.UpdateFreetimeSnapValue("12");
		editor.UpdateFreetimeSnapValue("0");
		Assert.Equal((12, "12"), (editor.denominator, editor.snapValueInput.text));
	}
}
