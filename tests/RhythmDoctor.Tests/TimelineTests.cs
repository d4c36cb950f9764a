/*
 * Checks how the timeline maps columns to bars and beats, then drives the editor with clicks, keys
 * and the wheel. It reads back the events, the selection and the saved level.
 */
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RhythmDoctor.Tests;

// The timeline's bar and beat columns, clicking its cells and its bar numbers, and nudging events with the wheel.
public class TimelineTests : EditorTest
{
	[Fact]
	public void ColumnsFollowTheCrotchetsPerBarChanges()
	{
		// Bars 1 and 2 have eight columns each, and bar 3 onward has four.
		var cpb = new List<LevelEvent_SetCrotchetsPerBar>
		{
			new LevelEvent_SetCrotchetsPerBar { bar = 1, crotchetsPerBar = 8 }, new LevelEvent_SetCrotchetsPerBar { bar = 3, crotchetsPerBar = 4 },
		};
		// Bars 1 and 2 fill columns 0 to 15, so bar 3 beat 1 starts at 16.
		Assert.Equal(16f, Timeline.GetColumnFromBarAndBeat(3, 1f, cpb, false));
		// 16 for bar 3's start, plus 4 for bar 3, plus 1 for beat 2, gives 21.
		Assert.Equal(21f, Timeline.GetColumnFromBarAndBeat(4, 2f, cpb, false));
		Assert.Equal(9.5f, Timeline.GetColumnFromBarAndBeat(2, 2.5f, cpb, false));
		Assert.Equal(new BarAndBeat(4, 2f), Timeline.GetBarAndBeatWithColumn(21f, cpb));
		// Column 15 is the last of bar 2's eight columns, which is its beat 8.
		Assert.Equal(new BarAndBeat(2, 8f), Timeline.GetBarAndBeatWithColumn(15f, cpb));
		Assert.Same(cpb[0], Timeline.GetClosestSetCPBEventWithBar(2, cpb));
		// Bar 7 takes the latest change at or before it, which is bar 3's.
		Assert.Same(cpb[1], Timeline.GetClosestSetCPBEventWithBar(7, cpb));
	}

	[Fact]
	public void ClickingARowCellAddsABeatAndABarNumberABookmark()
	{
		Open();
		Press(KeyCode.Alpha2); // the Rows tab
		// Column 12 is bar 1's 8 columns plus 4, so it is bar 2 beat 5.
		Click(12, 0);
		Assert.Contains("AddClassicBeat 2 5", Events());
		Assert.Equal(new BarAndBeat(2, 5f), editor.selectedControl.levelEvent.barAndBeat);

		// Column 16 is bar 3 beat 1, where the saved bookmark is expected.
		Click(16, -1, PointerEventData.InputButton.Right);
		Press(KeyCode.LeftControl, KeyCode.S);
		var saved = Saved(editor.openedFilePath);
		Assert.Equal(new BarAndBeat(3, 1f), Assert.Single(saved.bookmarks).barAndBeat);
		Assert.Contains(saved.levelEvents, e => e is LevelEvent_AddClassicBeat && e.bar == 2 && e.beat == 5f);
	}

	[Fact]
	public void WheelNudgesTheSelectedEventsAndCtrlWheelTheirTick()
	{
		Open();
		var beat = (LevelEvent_AddClassicBeat)Control(LevelEventType.AddClassicBeat, 2).levelEvent;
		editor.SelectEventControl(Control(LevelEventType.AddClassicBeat, 2));
		Frames(2);
		Input.SetKey(KeyCode.LeftAlt, true);
		Input.SetMouseScroll(new Vector2(0, 1));
		Frames(1);
		Input.SetKey(KeyCode.LeftAlt, false);
		float step = 1f / editor.denominator; // the snap
		Assert.Equal(new BarAndBeat(2, 1f + step), beat.barAndBeat);
		Input.SetKey(KeyCode.LeftControl, true);
		Input.SetMouseScroll(new Vector2(0, 1));
		Frames(1);
		Input.SetKey(KeyCode.LeftControl, false);
		Assert.Equal(1f + step, beat.tick);
	}
}
