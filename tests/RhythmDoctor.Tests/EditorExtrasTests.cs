using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmDoctor.Tests;

// The editor's extras: running as a standalone level, quitting, lyrics syncing, the snap and the localization fetch.
[Collection("Persistence")]
public class EditorExtrasTests : EditorTest
{
	[Fact]
	public void RunAsStandaloneSavesTheLevelAndPlaysItInTheGameScene()
	{
		Open();
		RDLevelSettings settings = editor.levelSettings;
		settings.artist = "Someone";
		// Assigned back so the editor takes the changed settings.
		editor.levelSettings = settings;

		Press(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.R);
		string path = Path.Combine(dir, "a.rdlevel");
		Assert.Contains("\"artist\": \"Someone\"", File.ReadAllText(path));
		Assert.Equal((LevelSource.ExternalPath, path), (scnGame.levelToLoadSource, scnGame.currentLevelPath));
		// Leaving the level comes back to the editor, which opens it again.
		Assert.Equal(("scnEditor", path), (scnBase.currentLevelSelect, scnEditor.customLevelPath));
		Assert.Equal("scnGame", SceneManager.GetActiveScene().name);
		// Reset so a later test's level does not return to the editor.
		scnBase.currentLevelSelect = null;
	}

	[Fact]
	public void QuitAsksAboutUnsavedChangesThenKeepsTheEditorSizeAndGoesToTheMenu()
	{
		Open();
		editor.SelectEventControl(Control(LevelEventType.MoveCamera, 4));
		Press(KeyCode.Delete);
		(editor.scaleFactor, editor.timelineScript.rowCellCount) = (3, 6);
		Press(KeyCode.LeftAlt, KeyCode.Q);
		Assert.Equal(RDString.Get("editor.dialog.unsavedChanges"), editor.dialog.message.text);
		Answer(2); // cancel
		Frames(150);
		Assert.Equal("Test", SceneManager.GetActiveScene().name);

		editor.Quit(false); // the menu's Quit (the editor takes no keys after a cancelled quit)
		Answer(1); // discard
		// Discarding still saves the editor's scale and timeline height.
		Assert.Equal((3, 6), (Persistence.GetLevelEditorScaleFactor(), Persistence.GetLevelEditorTimelineHeight()));
		Frames(150); // the fade to black
		Assert.Equal("scnMenu", SceneManager.GetActiveScene().name);
	}

	// Fetching the online localization sheets is not available here (the stand-in logs it): the editor reloads with the shipped table.
	[Fact]
	public void LocalizationFetchReloadsTheEditor()
	{
		Enter();
		editor.FetchLocalization();
		Frames(1);
		Assert.Equal("scnEditor", SceneManager.GetActiveScene().name);
		Assert.Equal("On", RDString.Get("editor.on"));
	}

	// Sync lyrics (Ctrl+Shift+T): a floating text goes on each classic beat and its six advances on the sub-beats (swing moves the off-beats).
	[Fact]
	public void SyncLyricsMovesTheTextAndItsAdvancesOntoTheBeat()
	{
		Open("{ 'bar': 2, 'beat': 2, 'y': 0, 'type': 'AddClassicBeat', 'row': 0, 'tick': 0.5, 'swing': 0.25 }, { 'bar': 9, 'beat': 1, 'y': 3, 'type': 'FloatingText', 'id': 7 }"
			+ string.Concat(Enumerable.Repeat(", { 'bar': 9, 'beat': 1, 'y': 3, 'type': 'AdvanceText', 'id': 7 }", 6)));
		Press(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.T);
		LevelEvent_Base text = editor.eventControls.Single(c => c.levelEvent is LevelEvent_FloatingText).levelEvent;
		Assert.Equal((2, 2f, 0), (text.bar, text.beat, text.y));
		LevelEvent_Base[] advances = editor.eventControls.Select(c => c.levelEvent).OfType<LevelEvent_AdvanceText>().ToArray();
		// A tick of 0.5 from beat 2 gives 2.5, 3, 3.5 and on to 5. A swing of 0.25 pushes each
		// off-beat later, to 2.75, 3.75 and 4.75.
		Assert.Equal(new[] { 2.75f, 3f, 3.75f, 4f, 4.75f, 5f }, advances.Select(a => a.beat).Order());
		Assert.All(advances, a => Assert.Equal((2, 0), (a.bar, a.y)));
	}

	// The grid snap cycles 1/1 .. 1/16 and a free value typed by the user.
	[Fact]
	public void SnapCyclesThroughTheGridsAndTakesAFreeValue()
	{
		Enter();
		editor.CycleSnapValues(1);
		Assert.Equal((6, "1/6"), (editor.denominator, editor.snapValueUI.text));
		// Going back five grids passes the first one and wraps round to the free value.
		editor.CycleSnapValues(-5); // wraps round to the free value
		Assert.True(editor.snapValueInput.gameObject.activeSelf && !editor.snapValueUI.gameObject.activeSelf);
		editor.snapValueInput.onEndEdit.Invoke("12");
		// 0 is not taken, and the value stays 12.
		editor.snapValueInput.onEndEdit.Invoke("0");
		Assert.Equal((12, "12"), (editor.denominator, editor.snapValueInput.text));
	}
}
