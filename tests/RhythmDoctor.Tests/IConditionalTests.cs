using System;
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

// Jobs I15 and P7: conditionals. Events carry them in "if" ("0&~p d1.5": ids, ~ for not, global p f n o h, a duration); when an
// event's beat comes, LevelEvent_Base.RunOnBeat runs its action only if they hold.
[Collection("rdlevel codec")]
public class IConditionalTests : SceneTest
{
	const string Level = @"{ ""settings"": { ""version"": 67, ""rankMaxMistakes"": [20, 15, 10, 5], ""rankDescription"": ["""", """", """", """", """", """"] },
	""rows"": [], ""events"": [
		{ ""bar"": 1, ""beat"": 2, ""type"": ""Comment"", ""if"": ""0d0"" },
		{ ""bar"": 1, ""beat"": 2, ""type"": ""Comment"", ""if"": ""~p&~1d0"" } ],
	""conditionals"": [
		{ ""type"": ""TimesExecuted"", ""tag"": ""0"", ""name"": ""once"", ""id"": 0, ""maxTimes"": 1 },
		{ ""type"": ""Custom"", ""tag"": ""1"", ""name"": ""enough hits"", ""id"": 1, ""expression"": ""i0>2"" } ] }";

	[Fact]
	public void EventsRunOnlyWhenTheirConditionsHold()
	{
		var data = new RDLevelData(Json.Deserialize(Level) as Dictionary<string, object>, false);
		var level = new CustomLevel(null); // the test runs the events itself, as their Run() does
		IEditorScene.Game(level);
		LevelEvent_Base once = data.levelEvents[0], notEnoughHits = data.levelEvents[1];
		int ranOnce = 0, ranOther = 0;
		// Bar by bar: 1P with few hits, 2P, 1P with enough hits, 1P with few hits again.
		foreach ((bool twoPlayers, int hits) in new[] { (false, 0), (true, 0), (false, 3), (false, 0) })
		{
			once.RunOnBeat(() => ranOnce++);
			notEnoughHits.RunOnBeat(() => ranOther++);
			(GC.twoPlayerMode, level.i0) = (twoPlayers, hits);
			IEditorScene.PlayBar();
		}
		Assert.Equal((1, 1, 2), (ranOnce, once.timesRun, ranOther));
		GC.twoPlayerMode = false;
	}

	// The conditions panel of an event: "add new" makes a condition and attaches it; it is edited by type and fields;
	// a click on it in the list negates it.
	[Fact]
	public void ConditionalIsCreatedEditedAndAttachedNegatedToTheEvent()
	{
		scnEditor editor = IEditorScene.Editor();
		IEditorScene.Wire(editor.inspectorPanelManager);
		Conditionals panel = editor.conditionalsPanel = IEditorScene.Part<Conditionals>(false);
		panel.conditionalButtonPrefab = new GameObject("ConditionalButton", typeof(RectTransform));
		IEditorScene.Wire(panel.conditionalButtonPrefab.AddComponent<ConditionalButton>(), true);
		ConditionalInspector Inspector<T>(ConditionalType type) where T : ConditionalInspector
		{
			T inspector = IEditorScene.Part<T>();
			inspector.typeName = type;
			return inspector;
		}
		panel.conditionalsInspectors = new[] { Inspector<ConditionalInspector_LastHit>(ConditionalType.LastHit), Inspector<ConditionalInspector_TimesExecuted>(ConditionalType.TimesExecuted) };
		var ev = new LevelEvent_MoveCamera { bar = 2, beat = 1f };
		InspectorPanel eventPanel = IEditorScene.Part<InspectorPanel>();
		LevelEventControl_Base control = IEditorScene.Control(ev);
		control.gameObject.SetActive(true);
		(eventPanel.currentLevelEvent, eventPanel.currentEventControl) = (ev, control);

		editor.ShowPanelConditionals(eventPanel);
		panel.AddNew();
		Conditional created = Assert.Single(editor.conditionals);
		Assert.Equal(new[] { created.id }, ev.conditionals);

		panel.typeDropdown.value = 2; // TimesExecuted
		((ConditionalInspector_TimesExecuted)panel.conditionalsInspectors[1]).timesExecutedMaxTimes.text = "2";
		panel.descriptionText.text = "twice";
		var edited = Assert.IsType<Conditional_TimesExecuted>(Assert.Single(editor.conditionals));
		Assert.Equal((2, "twice", created.id), (edited.maxTimes, edited.description, edited.id));

		panel.ShowListPanel(true);
		ConditionalButton button = Array.Find(UnityEngine.Object.FindObjectsOfType<ConditionalButton>(), b => b.conditionGId == null && b.conditionId == created.id);
		Assert.True(button.Selected);
		button.conditional.onClick.Invoke();
		Assert.Equal(new[] { -created.id - 1 }, ev.conditionals);
		Assert.Equal(control.negatedConditionsColor, control.conditional.color);
		Assert.Contains($"\"if\": \"~{created.id}d0\"", ev.Encode());
	}
}
