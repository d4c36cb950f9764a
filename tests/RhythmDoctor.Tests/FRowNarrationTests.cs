using System;
using System.Collections.Generic;
using System.Reflection;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

// Row / patient info narration: the sentence the game builds and hands to the speech queue (what F5 repeats; nothing is spoken here).
[Collection("Persistence")]
public class FRowNarrationTests : SceneTest, IDisposable
{
	static string Spoken => (string)typeof(Narration).GetField("lastNonInstructionSpeech", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<Narration>());

	public FRowNarrationTests()
	{
		DPauseMenuTests.Persistent();
		Persistence.SetNarration(true);
		Narration.LoadNarration();
		Narration.InitializeNarrateRowInfo();
	}

	public void Dispose()
	{
		GC.twoPlayerMode = false;
		Persistence.SetNarration(false);
		Narration.LoadNarration();
	}

	// The game scene reduced to what the events read, with its first row.
	static Row GameWithARow()
	{
		scnGame game = IEditorScene.Game(new CustomLevel(null) { i0 = 3 });
		var go = new GameObject("Row");
		go.SetActive(false);
		var row = new Row(0) { rowType = RowType.Classic, ent = go.AddComponent<RowEntity>() };
		row.ent.character = go.AddComponent<scrChar>();
		row.ent.character.character = Character.Samurai;
		game.rows = new Row[16];
		game.rows[0] = row;
		return row;
	}

	[Fact]
	public void LevelEventsNarrateTheRowInfoAndReadTheirText()
	{
		GameWithARow();
		var data = new RDLevelData(Json.Deserialize(@"{ ""settings"": { ""version"": 67, ""rankMaxMistakes"": [20, 15, 10, 5], ""rankDescription"": ["""", """", """", """", """", """"] }, ""rows"": [], ""events"": [
			{ ""bar"": 2, ""beat"": 1, ""row"": 0, ""type"": ""NarrateRowInfo"", ""infoType"": ""Connect"", ""narrateSkipBeats"": ""Custom"", ""customPattern"": ""-x-x--"", ""customRowLength"": 5 },
			{ ""bar"": 3, ""beat"": 1, ""type"": ""ReadNarration"", ""category"": ""Notification"", ""text"": ""Lives: {i0}|[[enum.Character.Samurai.short]]"" } ] }") as Dictionary<string, object>, false);
		foreach ((LevelEvent_Base ev, string said) in new[] { (data.levelEvents[0], "Samurai connected, length 5, skips 2 4."), (data.levelEvents[1], "Lives: 3 Samurai.") })
		{
			ev.Run();
			IEditorScene.PlayBar();
			Assert.Equal(said, Spoken);
		}
	}

	[Fact]
	public void RepeatsSayOnlyTheSkipsDisconnectsNoLengthAndTwoPlayersNameThePlayer()
	{
		Row row = GameWithARow();
		row.SetBeatSkips(Row.ShowBeatsFromString("--x---"));
		Narration.NarrateRowInfo(row, NarrateInfoType.Update, customRowLength: null);
		Assert.Equal("Samurai update, skips 3.", Spoken); // length 7 (the usual) is not said
		Narration.NarrateRowInfo(row, NarrateInfoType.Update, soundOnly: true, customPattern: "------", skipsUnstable: true);
		Assert.Equal("no skips unstable.", Spoken);
		GC.twoPlayerMode = true;
		row.multiplayerToChangeInto = RDPlayer.P2;
		Narration.NarrateRowInfo(row, NarrateInfoType.Disconnect);
		Assert.Equal("Player 2: Samurai disconnected.", Spoken);
	}
}
