using System.Collections.Generic;
using RhythmWeightlifter;
using UnityEngine;

namespace RhythmDoctor.Tests;

// For the lead: tests of helper "scenes" (src/Scenes). Copy into tests/RhythmDoctor.Tests/ once the files they use compile.
public class ScenesTests
{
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
