/*
 * A new event is placed from the Actions tab, given a type, edited through its inspector, then
 * saved and read back. EventRulesTests builds its objects directly to check how settings decode
 * and encode, and how expressions and text are written as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

// An event picked from the list and edited in its inspector panel; the settings and expression rules the
// panels and the file rest on (conditionals: ConditionalTests).
public class EventsTests : EditorTest
{
	[Fact]
	public void AnEventPickedFromTheListIsEditedInItsInspector()
	{
		Open();
		Press(KeyCode.Alpha3); // the Actions tab
		Click(8, 2); // an empty event at bar 2, then its type from the event list
		// Before a type is chosen, the selected control holds the base event.
		// SetLevelEventControlType then swaps in a PulseCamera at the clicked place.
		Assert.True(editor.selectedControl.isBase);
		editor.SetLevelEventControlType(LevelEventType.PulseCamera);
		var camera = Assert.IsType<LevelEvent_PulseCamera>(editor.selectedControl.levelEvent);
		Assert.Equal((2, 1f, 2), (camera.bar, camera.beat, camera.y));

		InspectorPanel panel = camera.inspectorPanel;
		Assert.True(panel.gameObject.activeInHierarchy);
		var count = (PropertyControl_InputField)panel.properties.Single(p => p.name == "count").control;
		count.inputField.text = "6";
		// Setting the text does not raise onEndEdit. Invoking it, as the end of an edit would, is
		// what writes 6 into the event's count.
		count.inputField.onEndEdit.Invoke("6");
		Assert.Equal(6, camera.count);

		Press(KeyCode.LeftControl, KeyCode.S);
		var saved = Saved(editor.openedFilePath);
		Assert.Contains(saved.levelEvents, e => e is LevelEvent_PulseCamera p && p.bar == 2 && p.count == 6);
	}
}

public class EventRulesTests
{
	[Fact]
	public void SettingsAreCutToTheirLimitsAndModsReadFromTextOrList()
	{
		var settings = new RDLevelSettings(0);
		var dict = new Dictionary<string, object>
		{
			["version"] = 55, ["artist"] = new string('a', 300), ["description"] = new string('d', 1200), ["mods"] = "classicHitParticles, oldVFXEasing",
			["rankMaxMistakes"] = new List<object> { 20, 15, 10, 5 }, ["rankDescription"] = new List<object> { "F", "D", "C", "B", "A", "S" },
		};
		// Decoding cuts artist to 256 characters and description to 1000, and splits the
		// comma-separated mods text into trimmed names.
		settings.Decode(dict);
		Assert.Equal((256, 1000), (settings.artist.Length, settings.description.Length));
		Assert.Equal(new[] { "classicHitParticles", "oldVFXEasing" }, settings.mods);
		// A list of names is read as well, and the second Decode replaces the earlier mods.
		dict["mods"] = new List<object> { "booleansDefaultToTrue" };
		settings.Decode(dict);
		Assert.Equal(new[] { "booleansDefaultToTrue" }, settings.mods);
		// Plain Encode writes version 67 whatever was decoded; with cache data included it keeps
		// the decoded 55.
		Assert.Contains("\"version\": 67", settings.Encode());
		Assert.Contains("\"version\": 55", settings.Encode(includeCacheData: true));
	}

	[Fact]
	public void ExpressionsAreKeptAsTextAndNumbersAsNumbers()
	{
		Assert.Equal("12.5", FloatExpression.FromString("12.5").ToJsonValue());
		// Non-literal text is written as a JSON string with its inner quotes escaped, and empty
		// text becomes null.
		Assert.Equal("\"i0 * \\\"2\\\"\"", FloatExpression.FromString("i0 * \"2\"").ToJsonValue());
		Assert.Equal("null", FloatExpression.FromString("").ToJsonValue());
		Assert.True(FloatExpression.FromJsonObject(3).isLiteral);
		Assert.False(FloatExpression.FromJsonObject("bar + 1").isLiteral);
		Assert.Equal("a\\nb\\\\c", RDEditorUtils.EscapeTextForJSON("a\nb\\c"));
		Assert.True(RDEditorUtils.StringIsValidHexColor("ff00aa"));
		// Passing true makes the same six digits fail, and letters past f fail either way.
		Assert.False(RDEditorUtils.StringIsValidHexColor("ff00aa", true));
		Assert.False(RDEditorUtils.StringIsValidHexColor("ggeeff"));
	}
}
