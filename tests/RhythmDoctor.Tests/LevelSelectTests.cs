/*
 * Builds the level select as its scene would wire it and drives it with keys. LevelSelect creates
 * placeholder objects for five ward entities, the narrator, a KeyInfoPanel and a scrGameManager,
 * then a scnLevelSelect with its transition tiles under the camera. Each test starts from
 * TestScene.FreshSlot, may write save data through Persistence before LevelSelect runs, and then
 * checks the selected entity, the pager (heartMonitor) or what scnGame was told to load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmDoctor.Tests;

public class LevelSelectTests : SceneTest
{
	// The wards of Resources/levelSequence as far as the scene holds them: two patients of the main ward, the SVT ward's boss and its doors.
	internal static scnLevelSelect LevelSelect()
	{
		// The shaderless material goes on the MeshRenderer that comes with each entity's
		// tk2dSprite; the object names are the ids that the assertions compare with
		// selectedEntity.id.
		foreach (string id in new[] { "1-1", "1-2", "GoToSVTWard", "2-X", "ExitSVTWard" }) new GameObject(id, typeof(tk2dSprite)).GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		TestScene.Narrator();
		TestScene.Build<KeyInfoPanel>();
		TestScene.Build<scrGameManager>();
		scnLevelSelect select = TestScene.Build<scnLevelSelect>(s =>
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
		// A short wait lets the scene start before the caller reads selectedEntity.
		TestScene.Wait(0.05f);
		return select;
	}

	[Fact]
	public void ArrowsWalkTheWardAndOnlyAnUnlockedPatientOpensThePager()
	{
		TestScene.FreshSlot();
		scnLevelSelect select = LevelSelect();
		Assert.Equal("1-1", select.selectedEntity.id); // the first level, as nothing was played yet
		TestScene.Press(KeyCode.RightArrow);
		Assert.Equal("1-2", select.selectedEntity.id);
		// On a fresh slot 1-2 is still locked, so space leaves the pager hidden; back on 1-1 the
		// same key opens it.
		TestScene.Press(KeyCode.Space);
		Assert.False(select.heartMonitor.visible);
		TestScene.Press(KeyCode.LeftArrow);
		TestScene.Press(KeyCode.Space);
		Assert.True(select.heartMonitor.visible);
		TestScene.Press(KeyCode.Escape);
		// Escape only starts the close; the half-second wait lets the pager finish hiding.
		TestScene.Wait(0.5f);
		Assert.False(select.heartMonitor.visible);
	}

	[Fact]
	public void ThePagerStartsTheLevelWithItsTutorialAndRemembersIt()
	{
		TestScene.FreshSlot();
		scnGame.levelSpeed = 1f;
		LevelSelect();
		TestScene.Press(KeyCode.Space);
		TestScene.Press(KeyCode.Space); // the pager's play
		// Four seconds cover the pager's play and the load of scnGame: level 1-1 is loaded as
		// OrientalTechno, with its tutorial requested and recorded as the last played level.
		TestScene.Wait(4f);
		Assert.Equal("scnGame", SceneManager.GetActiveScene().name);
		Assert.Equal("OrientalTechno", scnGame.internalIdentifier);
		Assert.True(scnGame.attemptToLoadTutorial);
		Assert.Equal("OrientalTechno", Persistence.GetLastPlayedLevel());
	}

	[Fact]
	public void LeavingTheSVTWardAfterTheAct2BossPlaysTheAct3Cutscene()
	{
		TestScene.FreshSlot();
		Persistence.SetFirstTimePlaying(false);
		Persistence.SetLevelRank(Level.Garden, (Rank)(-1), false); // what 2-X unlocks: no unlock scene on return
		Persistence.SetLevelRank(Level.Boss2, Rank.B, false);
		Persistence.SetLastPlayedLevel(Level.Boss2); // back at the SVT ward's boss
		scnLevelSelect select = LevelSelect();
		// From the boss, the left arrow lands on the ward's exit door.
		TestScene.Press(KeyCode.LeftArrow);
		Assert.Equal("ExitSVTWard", select.selectedEntity.id);
		TestScene.Press(KeyCode.Space);
		TestScene.Wait(3f);
		Assert.Equal("scnGame", SceneManager.GetActiveScene().name);
		// Leaving the ward loads a cutscene rather than a level, marks it as played and records
		// Garden as the last played level.
		Assert.Equal(LevelSource.CutscenesPath, scnGame.levelToLoadSource);
		Assert.Equal("act3_cutsceneA", scnGame.internalIdentifier);
		Assert.True(Persistence.GetPlayedPostAct2Cutscene());
		Assert.Equal("Garden", Persistence.GetLastPlayedLevel());
	}

	[Fact]
	public void DoubleTappingTheMobileButtonUnlocksEveryLevel()
	{
		TestScene.FreshSlot();
		scnLevelSelect select = LevelSelect();
		// The first call only shows the instructions; a second call 0.1 s later unlocks every
		// level, so Montage2 reads as NotPassed.
		select.UnlockAllLevels();
		Assert.True(select.MobileUnlockInstructions.activeSelf);
		TestScene.Wait(0.1f);
		select.UnlockAllLevels();
		Assert.Equal(LevelState.NotPassed, Persistence.GetStateFromLevel(Level.Montage2));
		// One frame step lets the reload take place.
		PlayerLoopHost.Step(Frame);
		Assert.NotSame(select, scnBase.instance); // the level select was loaded again
	}
}
