using System.Linq;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

// Undo, the clipboard (copy, cut, paste, paste on the next bar, clone, delete) and the selection keys.
public class UndoTests : EditorTest
{
	[Fact]
	public void UndoBringsBackTheDeletedEventUnlessUndoIsOff()
	{
		Open();
		Press(KeyCode.Alpha3); // the Actions tab
		editor.SelectEventControl(Control(LevelEventType.MoveCamera, 4));
		Press(KeyCode.Delete);
		// Four events less the deleted one.
		Assert.Equal(3, editor.eventControls.Count);
		Press(KeyCode.LeftControl, KeyCode.Z);
		Assert.Equal(BeatsList, Events());

		editor.undoEnabledToggle.isOn = false; // Help menu: undo off
		// The toggle writes through to the saved setting.
		Assert.False(Persistence.GetUndoEnabled());
		editor.SelectEventControl(Control(LevelEventType.MoveCamera, 4));
		Press(KeyCode.Delete);
		Press(KeyCode.LeftControl, KeyCode.Z);
		// With undo off, Ctrl+Z leaves the deletion in place.
		Assert.Equal(3, editor.eventControls.Count);
	}

	[Fact]
	public void CopyCutPasteCloneAndDeleteEvents()
	{
		Open();
		editor.SelectEventControl(Control(LevelEventType.AddClassicBeat, 3));
		Press(KeyCode.LeftControl, KeyCode.C);
		// The copy keeps its beat, 2, and takes the playhead's bar.
		Press(KeyCode.LeftControl, KeyCode.V); // at the playhead: bar 1
		Press(KeyCode.LeftControl, KeyCode.B); // on the bar after the pasted one
		Assert.Equal("PlaySong 1 1|AddClassicBeat 1 2|AddClassicBeat 2 1|AddClassicBeat 2 2|AddClassicBeat 3 2|MoveCamera 4 1", Events());
		Press(KeyCode.LeftControl, KeyCode.D); // a clone in place, selected
		Assert.Equal(2, editor.eventControls.Count(c => c.bar == 2 && c.beat == 2f));
		// The clone gets its own uid: seven events, seven uids.
		Assert.Equal(7, editor.eventControls.Select(c => c.levelEvent.uid).Distinct().Count());

		editor.SelectEventControl(Control(LevelEventType.MoveCamera, 4));
		Press(KeyCode.LeftControl, KeyCode.X);
		Assert.DoesNotContain("MoveCamera", Events());
		// A cut event pastes at the playhead, bar 1 beat 1.
		Press(KeyCode.LeftControl, KeyCode.V);
		Assert.Contains("MoveCamera 1 1", Events());
		Press(KeyCode.Delete);
		Assert.DoesNotContain("MoveCamera", Events());
	}

	[Fact]
	public void SelectionKeysPickTheEventsAfterOrBeforeTheSelectedOne()
	{
		Open();
		int[] Bars() => editor.selectedControls.Select(c => c.bar).OrderBy(b => b).ToArray();
		editor.SelectEventControl(Control(LevelEventType.AddClassicBeat, 3));
		// Ctrl takes in every tab, so the MoveCamera on bar 4 joins.
		Press(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.End);
		Assert.Equal(new[] { 3, 4 }, Bars());
		Press(KeyCode.Escape);
		Assert.Empty(editor.selectedControls);
		editor.SelectEventControl(Control(LevelEventType.AddClassicBeat, 3));
		Press(KeyCode.LeftShift, KeyCode.Home); // this tab only: the beats before it on its row
		Assert.Equal(new[] { 2, 3 }, Bars());
		// All tabs again, counted from the earliest selected event, so bar 3 drops out.
		Press(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.Home);
		Assert.Equal(new[] { 1, 2 }, Bars());
	}
}
