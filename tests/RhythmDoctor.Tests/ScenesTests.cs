using System.Collections.Generic;
using RhythmWeightlifter;
using UnityEngine;

namespace RhythmDoctor.Tests;

// For the lead: tests of helper "scenes" (src/Scenes). Copy into tests/RhythmDoctor.Tests/ once the files they use compile.
public class ScenesTests
{
	// jobs L2 / P11: the final Rhythm Weightlifter rank from the high-score table (2350, 2050, 1850, 1100, 650, 20).
	[Theory]
	[InlineData(2400, 15)]
	[InlineData(2350, 15)]
	[InlineData(2349, 14)]
	[InlineData(2050, 14)]
	[InlineData(1850, 13)]
	[InlineData(1849, 12)]
	[InlineData(700, 11)]
	[InlineData(0, 11)]
	public void FinalRankFollowsTheHighScoreTable(int score, int rank)
	{
		Assert.Equal((Rank)rank, scnRhythmWeightlifter.GetFinalRank(score));
	}

	// The ending adds the player's entry to the table as a default ScoreEntry and sorts by score.
	[Fact]
	public void PlayerEntryIsPlacedByScore()
	{
		var scores = new List<ScoreEntry>(scnRhythmWeightlifter.highScores);
		ScoreEntry player = default;
		player.character = Character.Athlete;
		player.score = 1900;
		scores.Add(player);
		scores.Sort((a, b) => b.score.CompareTo(a.score));
		Assert.Equal(2, scores.FindIndex(s => s.character == Character.Athlete));
		Assert.Equal(7, scores.Count);
	}

	[Fact]
	public void SelectablesAreEntities()
	{
		SelectableEntity boss = new SelectableCharacter { levelType = LevelType.Boss, levels = { [Difficulty.Normal] = Level.Boss2 } };
		SelectableEntity door = new SelectableObject { id = "GoToSVTWard", action = "transition:SVT" };
		Assert.True(boss is SelectableCharacter { isBossLevel: true, isBonus: false, isCollab: false });
		Assert.Equal("transition:SVT", (door as SelectableObject).action);
		Assert.True(new SelectableCharacter { levels = { [Difficulty.Normal] = Level.BeansHopper } }.isBonus);
		Assert.True(new SelectableCharacter { levels = { [Difficulty.Normal] = Level.MeetAndTweet } }.isCollab);
		Assert.False(new SelectableCharacter { levels = { [Difficulty.Normal] = Level.HelpingHands } }.isCollab);
	}

	[Fact]
	public void KeyInfoPanelShowsTheHelpersOfTheGivenKeys()
	{
		var panel = new GameObject("KeyInfoPanel").AddComponent<KeyInfoPanel>();
		KeyHelper Helper(string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(panel.transform);
			return go.AddComponent<KeyHelper>();
		}
		KeyHelper escape = Helper("Escape"), enter = Helper("Return"), restart = Helper("Restart");
		panel.shortcutKeyHelpers = new[] { escape, enter, restart };
		Assert.Same(panel, KeyInfoPanel.instance);

		panel.UpdateShortcutsRow(new[] { KeyCode.Escape });
		Assert.True(escape.gameObject.activeSelf);
		Assert.True(escape.enabledOnce);
		Assert.False(enter.gameObject.activeSelf);
		Assert.False(restart.gameObject.activeSelf);

		panel.canRestart = true;
		panel.UpdateShortcutsRow(null);
		Assert.False(escape.gameObject.activeSelf);
		Assert.True(restart.gameObject.activeSelf);
	}

	[Fact]
	public void RainSpawnerKillRemovesEveryBall()
	{
		var rain = new GameObject("Rain").AddComponent<BaseballRainSpawner>();
		rain.baseballPrefab = new GameObject("Baseball");
		rain.objList.Add(Object.Instantiate(rain.baseballPrefab));
		rain.ballsPerSecond = 5f;
		rain.Kill();
		Assert.Empty(rain.objList);
		Assert.Equal(0f, rain.ballsPerSecond);
	}
}
