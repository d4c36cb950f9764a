using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmDoctor.Tests;

// Scene objects a test builds in place of a scene asset: every object the inspector would wire is a blank one (the art is not here).
static class BScene
{
	static void Wire(Component c, int depth)
	{
		for (Type t = c.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(c) != null) continue;
				if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, ScriptableObject.CreateInstance(ft));
				if (ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || typeof(scnBase).IsAssignableFrom(ft) || typeof(LevelBase).IsAssignableFrom(ft))) continue;
				var go = new GameObject(f.Name);
				go.transform.SetParent(c.transform, false);
				if (ft == typeof(GameObject)) { f.SetValue(c, go); continue; }
				Component made = go.AddComponent(ft);
				f.SetValue(c, made);
				if (depth > 0) Wire(made, depth - 1);
			}
	}

	// The component on a new object, its inspector fields wired before it wakes.
	public static T Build<T>(Action<T> setup = null, int depth = 1) where T : Component
	{
		var root = new GameObject(typeof(T).Name);
		root.SetActive(false);
		T c = root.AddComponent<T>();
		Wire(c, depth);
		setup?.Invoke(c);
		root.SetActive(true);
		return c;
	}

	// The persistent narration service of the first scene, with no narration data.
	public static void Narrator()
	{
		if (UnityEngine.Object.FindObjectOfType<Narration>() != null) return;
		var narration = new GameObject("Narration").AddComponent<Narration>();
		var data = ScriptableObject.CreateInstance<NarrationData>();
		data.actions = new NarrationAction[0];
		typeof(Narration).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(narration, data);
	}

	public static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Wait(0.01f);
		Input.SetKey(key, false);
		Wait(0.01f);
	}

	public static void Wait(float seconds) { for (float t = 0; t < seconds; t += 0.01f) PlayerLoopHost.Step(0.01f); }

	// A fresh save slot, as after choosing an empty slot. The constants asset holds no arm colours: plain ones stand in for them.
	public static void FreshSlot()
	{
		RDConstants gc = RDConstants.data;
		if (gc.skinColors == null || gc.skinColors.Length == 0)
		{
			gc.skinColors = gc.sleeveColors = gc.nailColors = new[] { Color.white };
			gc.defaultP1SkinColor = gc.defaultP1SleeveColor = gc.defaultP1NailColor = new int[Persistence.SlotCount];
			gc.defaultP2SkinColor = gc.defaultP2SleeveColor = gc.defaultP2NailColor = new int[Persistence.SlotCount];
			gc.defaultP1PalmLightness = gc.defaultP2PalmLightness = new float[Persistence.SlotCount];
		}
		Persistence.currentSlotIndex = 1;
		Persistence.DeleteSlotData(1);
	}
}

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
