using System;
using System.Linq;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

// Conditionals. Events carry them in "if" ("0&~p d1.5": ids, ~ for not, global p f n o h, a duration); when an
// event's beat comes, LevelEvent_Base.RunOnBeat runs its action only if they hold.
[Collection("rdlevel codec")]
public class ConditionalTests : EditorTest
{
	/// <summary>
	/// "0d0" is condition 0 with no duration. "~p&amp;~1d0" holds when not in two-player mode and
	/// condition 1 fails. Condition 0 allows one run, and condition 1 holds when i0 &gt; 2.
	/// </summary>
	const string Conditions = @"{ ""settings"": { ""version"": 67, ""rankMaxMistakes"": [20, 15, 10, 5], ""rankDescription"": ["""", """", """", """", """", """"] },
	""rows"": [], ""events"": [
		{ ""bar"": 1, ""beat"": 1, ""type"": ""PlaySong"", ""song"": { ""filename"": ""song.wav"" }, ""bpm"": 120 },
		{ ""bar"": 1, ""beat"": 2, ""type"": ""Comment"", ""if"": ""0d0"" },
		{ ""bar"": 1, ""beat"": 2, ""type"": ""Comment"", ""if"": ""~p&~1d0"" } ],
	""conditionals"": [
		{ ""type"": ""TimesExecuted"", ""tag"": ""0"", ""name"": ""once"", ""id"": 0, ""maxTimes"": 1 },
		{ ""type"": ""Custom"", ""tag"": ""1"", ""name"": ""enough hits"", ""id"": 1, ""expression"": ""i0>2"" } ] }";

	// The level played in the game scene; the test runs its two comments' actions itself, as their Run() does.
	[Fact]
	public void EventsRunOnlyWhenTheirConditionsHold()
	{
		scnGame game = GameplayTests.PlayIn(dir, Conditions);
		// The level waits for this press to start the song.
		TestScene.Press(KeyCode.Space); // the song starts
		var level = (CustomLevel)game.currentLevel;
		LevelEvent_Base[] comments = level.data.levelEvents.Where(e => e.type == LevelEventType.Comment).ToArray();
		LevelEvent_Base once = comments[0], notEnoughHits = comments[1];
		int ranOnce = 0, ranOther = 0;
		// Bar by bar: 1P with few hits, 2P, 1P with enough hits, 1P with few hits again.
		foreach ((bool twoPlayers, int hits) in new[] { (false, 0), (true, 0), (false, 3), (false, 0) })
		{
			once.RunOnBeat(() => ranOnce++);
			notEnoughHits.RunOnBeat(() => ranOther++);
			(GC.twoPlayerMode, level.i0) = (twoPlayers, hits);
			PlayBar();
		}
		// "once" runs only in the first bar. The other runs in bars 1 and 4: bar 2 is two-player,
		// and in bar 3 the 3 hits satisfy condition 1, so its negation fails.
		Assert.Equal((1, 1, 2), (ranOnce, once.timesRun, ranOther));
		// The mode is static and shared, so it is put back for later tests.
		GC.twoPlayerMode = false;
	}

	// Frames until the bar after the one being prepared has played.
	internal static void PlayBar()
	{
		scrConductor conductor = scrConductor.instance;
		// The end is the bar after the one being prepared, so the beats queued for that bar have
		// all come by then.
		double end = conductor.startOfNextBar + conductor.barLength;
		while (conductor.audioPos < end) PlayerLoopHost.Step(SceneTest.Frame);
	}

	// The conditions panel of an event: "add new" makes a condition and attaches it; it is edited by type and fields;
	// a click on it in the list negates it.
	[Fact]
	public void ConditionalIsCreatedEditedAndAttachedNegatedToTheEvent()
	{
		Open();
		LevelEventControl_Base control = Control(LevelEventType.MoveCamera, 4);
		editor.SelectEventControl(control);
		LevelEvent_Base ev = control.levelEvent;
		Conditionals panel = editor.conditionalsPanel;
		// The scene's inspector of each type of condition.
		ConditionalInspector Inspector<T>(ConditionalType type) where T : ConditionalInspector
		{
			// The list order matters: TimesExecuted is read back later at index 1.
			T inspector = TestScene.Build<T>(depth: 2);
			inspector.typeName = type;
			return inspector;
		}
		panel.conditionalsInspectors = new[] { Inspector<ConditionalInspector_LastHit>(ConditionalType.LastHit), Inspector<ConditionalInspector_TimesExecuted>(ConditionalType.TimesExecuted) };

		editor.ShowPanelConditionals(ev.inspectorPanel);
		panel.AddNew();
		Conditional created = Assert.Single(editor.conditionals);
		Assert.Equal(new[] { created.id }, ev.conditionals);

		panel.typeDropdown.value = 2; // TimesExecuted
		((ConditionalInspector_TimesExecuted)panel.conditionalsInspectors[1]).timesExecutedMaxTimes.text = "2";
		panel.descriptionText.text = "twice";
		// Changing the type replaces the object but keeps its id.
		var edited = Assert.IsType<Conditional_TimesExecuted>(Assert.Single(editor.conditionals));
		Assert.Equal((2, "twice", created.id), (edited.maxTimes, edited.description, edited.id));

		panel.ShowListPanel(true);
		// conditionGId == null picks the button of this level's condition, not a global one.
		ConditionalButton button = Array.Find(UnityEngine.Object.FindObjectsOfType<ConditionalButton>(), b => b.conditionGId == null && b.conditionId == created.id);
		Assert.True(button.Selected);
		button.conditional.onClick.Invoke();
		// Negation is stored as -id - 1, so condition 0 becomes -1 and can be told apart from a
		// plain 0.
		Assert.Equal(new[] { -created.id - 1 }, ev.conditionals);
		Assert.Equal(control.negatedConditionsColor, control.conditional.color);
		Assert.Contains($"\"if\": \"~{created.id}d0\"", ev.Encode());
	}
}
