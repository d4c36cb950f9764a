using System;
using System.Linq;
using RhythmWeightlifter;
using UnityEngine;
using RWLevel = RhythmWeightlifter.Level;

namespace RhythmDoctor.Tests;

public class WeightlifterTests : SceneTest, IDisposable
{
	/// <summary>
	/// Puts the wired scene back after each test.
	/// </summary>
	public void Dispose() => WiredScene.Restore();

	// A level's letter is from half its score; the campaign's rank from the place its total takes in the high-score table.
	[Fact]
	public void LevelLettersAndFinalRanksFollowTheScoreTables()
	{
		// Half of each score: 0 gives "-", 1 and 19 F, 20 D, 40 C, 75 B, 99 A, 100 S.
		Assert.Equal("-FFDCBAS", string.Concat(new[] { 1, 2, 39, 40, 80, 150, 199, 200 }.Select(RWLevel.GetRank)));
		// A total equal to a table entry takes its place: 2350 gives 15, 2349 drops to 14; 1850
		// gives 13, 1849 drops to 12.
		Assert.Equal(new[] { 15, 15, 14, 13, 12, 11, 11 }, new[] { 2400, 2350, 2349, 1850, 1849, 650, 0 }.Select(s => (int)scnRhythmWeightlifter.GetFinalRank(s)));
	}

	[Fact]
	public void ScoreboardPlacesThePlayerAmongTheChampions()
	{
		var ending = WiredScene.Build<Ending>(e => e.scoreEntryCells = e.scoreEntryCells.Take(7).ToArray());
		ending.ShowScoreboard(1900);
		// The rank is counted from 1, as its "3." label shows.
		Assert.Equal(3, ending.playerHighScoreRank);
		Assert.Equal(new[] { "2350", "2050", "1900", "1850" }, ending.scoreEntryCells.Take(4).Select(c => c.score.text));
		Assert.Equal("3.", ending.scoreEntryCells[2].rank.text);
		WiredScene.NoExceptions();
	}

	// Two players hold their keys to begin, then lift in time until the bar is up: the level's score is kept and the next level opens.
	[Fact]
	public void LiftingTheFirstLevelSavesItsScoreAndOpensTheNext()
	{
		// Starts from nothing unlocked and no score, so the checks below see only this run.
		Persistence.SetRhythmWeightlifterLastLevelUnlocked(0);
		Persistence.SetRhythmWeightlifterScore(0, 0);
		var game = WiredScene.Build<scnRhythmWeightlifter>(g =>
		{
			// Three levels, each index its place in the array.
			g.levels = new[] { new RWLevel(1, 1, 0, 0), new RWLevel(2, 2, 0, 0), new RWLevel(1, 1, 0, 0) };
			for (int i = 0; i < 3; i++) g.levels[i].index = i;
			g.weightTextPositions = new Vector2[3];
			g.characters = g.characters.Take(1).ToArray();
			g.barbell.maxLimit.localPosition = new Vector3(0f, 100f, 0f);
			g.barbell.collarOuterXPos = new float[3];
			g.torso.gameObject.AddComponent<SpriteRenderer>();
			g.playersIndicators.gameObject.AddComponent<CanvasGroup>();
			g.livesIndicators.gameObject.AddComponent<CanvasGroup>();
			foreach (RDInk ink in new[] { g.inGameInk, g.outGameInk })
			{
				ink.choicesUI.SetActive(false);
				ink.dialogue_panelUI.AddComponent<CanvasGroup>();
				ink.notification_panelUI.AddComponent<CanvasGroup>();
			}
			foreach (GameObject status in new[] { g.pausedStatus, g.noLiftStatus, g.goodLiftStatus })
			{
				status.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
				new GameObject("Text", typeof(UnityEngine.UI.Text)).transform.SetParent(status.transform);
			}
		});
		// The announcer clips 001 to 012; "d3" pads 1 to "001".
		for (int i = 1; i < 13; i++) Singleton<AudioManager>.Instance.audioLib["sndSportsAnnouncer-" + i.ToString("d3")] = AudioClip.Create("announcer", 100, 1, 44100, false);
		// The compiled dialogue (diaRhythmWeightlifter) is an asset not in the repository: an empty story stands in.
		foreach (RDInk ink in new[] { game.inGameInk, game.outGameInk }) ink.LoadFromJSONText("{\"inkVersion\":21,\"root\":[[\"done\",null],\"done\",null],\"listDefs\":{}}");
		TestScene.Frames(200);
		Both(true, 100); // hold to begin
		Both(false, 200);
		// Twelve lifts, each one frame down and 24 up.
		for (int i = 0; i < 12; i++)
		{
			Both(true, 1); // a lift each quarter second
			Both(false, 24);
		}
		TestScene.Frames(100);
		// Lifting level 0 unlocks level 1.
		Assert.Equal(1, Persistence.GetRhythmWeightlifterLastLevel());
		Assert.Equal(200, Persistence.GetRhythmWeightlifterScore(0)); // lifts in steady time: full consistency and speed
		WiredScene.NoExceptions();
	}

	// Player 1 presses Space, player 2 W.
	static void Both(bool down, int frames)
	{
		// Both keys change on the same frame, so the players press together.
		Input.SetKey(KeyCode.Space, down);
		Input.SetKey(KeyCode.W, down);
		TestScene.Frames(frames);
	}
}
