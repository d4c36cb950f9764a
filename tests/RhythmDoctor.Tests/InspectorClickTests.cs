using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RhythmDoctor.Tests;

// A checkbox of an event's inspector clicked as Unity's input module sends the click; the event and the saved level take the new value.
public class InspectorClickTests : EditorTest
{
	[Fact]
	public void ClickingAnInspectorCheckboxChangesTheEventItSaves()
	{
		Open(Beats + ", { 'bar': 2, 'beat': 1, 'y': 0, 'type': 'ShowStatusSign', 'text': 'hi', 'duration': 4, 'useBeats': true }");
		editor.SelectEventControl(Control(LevelEventType.ShowStatusSign, 2));
		var sign = (LevelEvent_ShowStatusSign)editor.selectedControl.levelEvent;
		var useBeats = (PropertyControl_Checkbox)sign.inspectorPanel.properties.Single(p => p.name == "useBeats").control;
		// The level sets useBeats true, so one click sent as the input module sends it turns it
		// off.
		ExecuteEvents.Execute(useBeats.checkbox.gameObject, new PointerEventData(editor.eventSystem), ExecuteEvents.pointerClickHandler);
		Assert.False(sign.useBeats);

		// Ctrl+S writes to openedFilePath; reading that file back shows the saved value.
		Press(KeyCode.LeftControl, KeyCode.S);
		Assert.Contains(Saved(editor.openedFilePath).levelEvents, e => e is LevelEvent_ShowStatusSign s && !s.useBeats);
	}
}
