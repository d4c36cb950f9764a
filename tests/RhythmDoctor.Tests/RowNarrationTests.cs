/*
 * Checks the sentences the game builds for row info and narration events. It reads the last
 * non-instruction speech from the scene's Narration object instead of hearing anything spoken. The
 * constructor turns narration on and loads it before each test. Dispose turns it back off, resets
 * two-player mode and deletes the test's work folder. Play writes a one-row Samurai level with the
 * given events, plays it through GameplayTests.PlayIn, and presses Space to start the song.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

// Row / patient info narration: the sentence the game builds and hands to the speech queue (what F5 repeats; nothing is spoken here).
[Collection("Persistence")]
public class RowNarrationTests : SceneTest, IDisposable
{
	/// <summary>
	/// The speech is a private instance field, so it is read by reflection from the first Narration
	/// object found in the scene.
	/// </summary>
	static string Spoken => (string)typeof(Narration).GetField("lastNonInstructionSpeech", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<Narration>());

	public RowNarrationTests()
	{
		PauseMenuTests.Persistent();
		Persistence.SetNarration(true);
		Narration.LoadNarration();
		Narration.InitializeNarrateRowInfo();
	}

	public void Dispose()
	{
		GC.twoPlayerMode = false;
		Persistence.SetNarration(false);
		Narration.LoadNarration();
		Directory.Delete(work, true);
	}

	/// <summary>
	/// The field initializer runs before the constructor. Each test instance gets its own temporary
	/// folder, which Dispose deletes with everything in it.
	/// </summary>
	readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rd-narration-" + Guid.NewGuid().ToString("N"))).FullName;

	// The level played in the game scene: a classic row of the Samurai (its Row: the game's first) and these events.
	scnGame Play(string events = "")
	{
		// The extra events are pasted after the PlaySong event inside the events array, so each
		// caller's text must begin with a comma.
		scnGame game = GameplayTests.PlayIn(work, @"{ ""settings"": { ""version"": 67, ""rankMaxMistakes"": [20, 15, 10, 5], ""rankDescription"": ["""", """", """", """", """", """"] },
			""rows"": [ { ""character"": ""Samurai"", ""rowType"": ""Classic"", ""row"": 0, ""rooms"": [0], ""player"": ""P1"" } ], ""events"": [
			{ ""bar"": 1, ""beat"": 1, ""type"": ""PlaySong"", ""song"": { ""filename"": ""song.wav"" }, ""bpm"": 120 }" + events + "] }");
		TestScene.Press(KeyCode.Space); // the song starts
		return game;
	}

	[Fact]
	public void LevelEventsNarrateTheRowInfoAndReadTheirText()
	{
		scnGame game = Play(@",
			{ ""bar"": 2, ""beat"": 1, ""row"": 0, ""type"": ""NarrateRowInfo"", ""infoType"": ""Connect"", ""narrateSkipBeats"": ""Custom"", ""customPattern"": ""-x-x--"", ""customRowLength"": 5 },
			{ ""bar"": 3, ""beat"": 1, ""type"": ""ReadNarration"", ""category"": ""Notification"", ""text"": ""Lives: {i0}|[[enum.Character.Samurai.short]]"" }");
		((CustomLevel)game.currentLevel).i0 = 3;
		// At bar 2, the pattern "-x-x--" has x at beats 2 and 4, so those are the skips said, and
		// the length is the custom 5. At bar 3, {i0} becomes the level's i0 (set to 3), and the
		// enum key becomes "Samurai".
		foreach ((int bar, string said) in new[] { (2, "Samurai connected, length 5, skips 2 4."), (3, "Lives: 3 Samurai.") })
		{
			TestScene.StepUntil(() => scrConductor.instance.barNumber == bar);
			TestScene.Wait(2f); // half the bar
			Assert.Equal(said, Spoken);
		}
	}

	[Fact]
	public void RepeatsSayOnlyTheSkipsDisconnectsNoLengthAndTwoPlayersNameThePlayer()
	{
		Row row = Play().rows[0];
		// "--x---" gives a single skip, at beat 3.
		row.SetBeatSkips(Row.ShowBeatsFromString("--x---"));
		Narration.NarrateRowInfo(row, NarrateInfoType.Update, customRowLength: null);
		Assert.Equal("Samurai update, skips 3.", Spoken); // length 7 (the usual) is not said
		// With soundOnly and an all-dash pattern, only "no skips unstable." is said: no row name
		// and no info type.
		Narration.NarrateRowInfo(row, NarrateInfoType.Update, soundOnly: true, customPattern: "------", skipsUnstable: true);
		Assert.Equal("no skips unstable.", Spoken);
		// In two-player mode, the sentence is led by the player the row changes into, here Player
		// 2. Dispose turns the mode back off.
		GC.twoPlayerMode = true;
		row.multiplayerToChangeInto = RDPlayer.P2;
		Narration.NarrateRowInfo(row, NarrateInfoType.Disconnect);
		Assert.Equal("Player 2: Samurai disconnected.", Spoken);
	}
}
