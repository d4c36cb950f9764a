using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmDoctor.Tests;

public class BLevelSelectTests : SceneTest
{
	// The level-select data asset (levelSequence) is not in the repository: one ward of two patients and the door out stands in for it.
	const string Wards = @"{
""1-1"": {""type"": ""character"", ""levels"": {""Normal"": ""OrientalTechno""}, ""group"": 1, ""normalEnabled"": true, ""unlocks"": [""Intimate""]},
""1-2"": {""type"": ""character"", ""levels"": {""Normal"": ""Intimate""}, ""group"": 1, ""normalEnabled"": true},
""ExitSVTWard"": {""type"": ""object"", ""action"": ""transition:1-1"", ""group"": 1, ""normalEnabled"": true, ""hardEnabled"": false}}";

	internal static scnLevelSelect LevelSelect()
	{
		File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "levelSequence.json"), Wards);
		foreach (string id in new[] { "1-1", "1-2", "ExitSVTWard" }) new GameObject(id, typeof(tk2dSprite)).GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		BScene.Narrator();
		BScene.Build<KeyInfoPanel>();
		BScene.Build<scrGameManager>();
		scnLevelSelect select = BScene.Build<scnLevelSelect>(s =>
		{
			s.scene.name = "Scene";
			s.rwCabinetTarp.AddComponent<tk2dSprite>();
			s.heartMonitor.gameObject.AddComponent<Canvas>().worldCamera = s.wrldCamera;
			// The ward transition: tiles under the camera, each playing a sheet of the transition sprites.
			s.wrldCamera.tag = "MainCamera";
			s.transitionAnimation.transform.SetParent(s.wrldCamera.transform);
			s.transitionAnimation.transitionPiecePrefab.AddComponent<RDTransitionPiece>();
			var sheet = s.transitionAnimation.transitionPiecePrefab.AddComponent<tk2dSpriteCollectionData>();
			sheet.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = "t/0" }, new tk2dSpriteDefinition { name = "t/1" }, new tk2dSpriteDefinition() };
			s.transitionAnimation.transitionPiecePrefab.AddComponent<tk2dSprite>().Collection = sheet;
		});
		BScene.Wait(0.05f);
		return select;
	}

	[Fact]
	public void ArrowsWalkTheWardAndOnlyAnUnlockedPatientOpensThePager()
	{
		BScene.FreshSlot();
		scnLevelSelect select = LevelSelect();
		Assert.Equal("1-1", select.selectedEntity.id); // the first level, as nothing was played yet
		BScene.Press(KeyCode.RightArrow);
		Assert.Equal("1-2", select.selectedEntity.id);
		BScene.Press(KeyCode.Space);
		Assert.False(select.heartMonitor.visible);
		BScene.Press(KeyCode.LeftArrow);
		BScene.Press(KeyCode.Space);
		Assert.True(select.heartMonitor.visible);
		BScene.Press(KeyCode.Escape);
		BScene.Wait(0.5f);
		Assert.False(select.heartMonitor.visible);
	}

	[Fact]
	public void ThePagerStartsTheLevelWithItsTutorialAndRemembersIt()
	{
		BScene.FreshSlot();
		scnGame.levelSpeed = 1f;
		LevelSelect();
		BScene.Press(KeyCode.Space);
		BScene.Press(KeyCode.Space); // the pager's play
		BScene.Wait(4f);
		Assert.Equal("scnGame", SceneManager.GetActiveScene().name);
		Assert.Equal("OrientalTechno", scnGame.internalIdentifier);
		Assert.True(scnGame.attemptToLoadTutorial);
		Assert.Equal("OrientalTechno", Persistence.GetLastPlayedLevel());
	}

	[Fact]
	public void LeavingTheSVTWardAfterTheAct2BossPlaysTheAct3Cutscene()
	{
		BScene.FreshSlot();
		Persistence.SetFirstTimePlaying(false);
		Persistence.SetLevelRank(Level.Intimate, (Rank)(-1), false);
		Persistence.SetLevelRank(Level.Boss2, Rank.B, false);
		scnLevelSelect select = LevelSelect();
		BScene.Press(KeyCode.LeftArrow);
		Assert.Equal("ExitSVTWard", select.selectedEntity.id);
		BScene.Press(KeyCode.Space);
		BScene.Wait(3f);
		Assert.Equal("scnGame", SceneManager.GetActiveScene().name);
		Assert.Equal(LevelSource.CutscenesPath, scnGame.levelToLoadSource);
		Assert.Equal("act3_cutsceneA", scnGame.internalIdentifier);
		Assert.True(Persistence.GetPlayedPostAct2Cutscene());
		Assert.Equal("Garden", Persistence.GetLastPlayedLevel());
	}

	[Fact]
	public void DoubleTappingTheMobileButtonUnlocksEveryLevel()
	{
		BScene.FreshSlot();
		scnLevelSelect select = LevelSelect();
		select.UnlockAllLevels();
		Assert.True(select.MobileUnlockInstructions.activeSelf);
		BScene.Wait(0.1f);
		select.UnlockAllLevels();
		Assert.Equal(LevelState.NotPassed, Persistence.GetStateFromLevel(Level.Montage2));
		PlayerLoopHost.Step(Frame);
		Assert.NotSame(select, scnBase.instance); // the level select was loaded again
	}
}
