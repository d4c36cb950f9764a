using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static RhythmDoctor.Tests.TestScene;

namespace RhythmDoctor.Tests;

// The game scene: a custom level played in scnGame as the scene wires it, blank objects standing in for its art.
public partial class GameplayTests : SceneTest, IDisposable
{
	// A custom level: its rows, its song from bar 1 at 120 BPM (8 crotchets a bar: a bar is 4 s), and its events.
	static string Level(string[] rows, params string[] events) => @"{ ""settings"": { ""version"": 60, ""song"": ""Test"",
		""rankMaxMistakes"": [20, 15, 10, 5], ""rankDescription"": [""F"", ""D"", ""C"", ""B"", ""A"", ""S""] }, ""rows"": [" + string.Join(",", rows)
		+ @"], ""events"": [ { ""bar"": 1, ""beat"": 1, ""y"": 0, ""type"": ""PlaySong"", ""song"": { ""filename"": ""song.wav"", ""volume"": 100 }, ""bpm"": 120 }"
		+ string.Concat(events.Select(e => ", " + e)) + "] }";

	/// <summary>
	/// A classic Samurai row in room 0, owned by the given player.
	/// </summary>
	static string Row(int row, string player = "P1") =>
		$@"{{ ""character"": ""Samurai"", ""rowType"": ""Classic"", ""row"": {row}, ""rooms"": [0], ""player"": ""{player}"" }}";

	static string Event(int bar, string type, string fields = "", int y = 0) => $@"{{ ""bar"": {bar}, ""beat"": 1, ""y"": {y}, ""type"": ""{type}"" {fields} }}";

	// Seven beats from the bar's start, a crotchet apart: at bar 2 the seventh (the press) comes 7 s into the song.
	static string ClassicBeat(int row = 0, int bar = 2) => Event(bar, "AddClassicBeat", $@", ""row"": {row}, ""tick"": 1");

	/// <summary>
	/// One row and one classic beat at bar 2, pressed 7 s into the song.
	/// </summary>
	static readonly string OneRow = Level(new[] { Row(0) }, ClassicBeat());

	internal static scnGame BuildGame()
	{
		// Art the game reads that is not in the repository: characters.
		scrChar.baseCharacterAnimations ??= Enum.GetValues<Character>().Distinct().ToDictionary(c => c,
			c => new CustomAnimationData { name = c.ToString(), clips = new Dictionary<string, CustomAnimationClip>(), jsonErrors = new List<CustomAnimationData.JsonError>() });
		Narrator();

		// The scene, built inactive and woken at once as a loaded scene is; prefabs sit under an inactive object.
		// The decoration prefab (RDConstants.customSprite) holds its animation and renderer beside the sprite.
		TestScene.NewScene(name => name == "customSprite" ? typeof(CustomSprite) : null, (c, name) =>
		{
			// Only the decoration prefab gets these parts; the other prefabs keep what NewScene
			// gives them.
			if (name != "customSprite") return;
			c.gameObject.AddComponent<CustomAnimation>();
			c.gameObject.AddComponent<MeshFilter>();
			// The renderer needs a material to carry the decoration's texture, which the image
			// test reads back from renderer.material.
			c.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		}, listItems: 0);
		TestScene.Build<scrGameManager>(depth: 6);
		return TestScene.Build<scnGame>(game =>
		{
			TestScene.Constants(game.transform, 2);
			game.Room = TestScene.Prefab<RDRoom>();
			game.RowEntity = TestScene.Prefab<RowEntity>(6);
			ClassicRowController classic = game.RowEntity.GetComponent<RowEntity>().classicRowController;
			classic.beatboxes = Enumerable.Range(0, 6).Select(i => (scrBeatbox)TestScene.Part(typeof(scrBeatbox), "Beatbox" + i, classic.transform, 5)).ToArray();
			RDBase.Vfx.hitStripPrefab = TestScene.Prefab<RDHitStrip>();
			game.simulateWD.virtualWindowPrefab = TestScene.Prefab<VirtualWindowView>();
			// Under timerGO, the text shows and hides with it.
			game.timerText.transform.SetParent(game.timerGO.transform, false);
			game.handControllerOnTop.room = scrHandController.OnTopRoomIndex;
			game.rankscreen.header.gameObject.AddComponent<RDStringToUIText>();
			// The pause phone, hidden until the game pauses: a page with Continue, Restart and Quit.
			PauseMenu menu = game.pauseMenu;
			menu.gameObject.SetActive(false);
			menu.screenColors = new Color[3];
			menu.firstModeName = PauseModeName.Game;
			// The page lists these in order. Continue comes first, so Space in the menu continues.
			PauseContentName[] items = { PauseContentName.Continue, PauseContentName.Restart, PauseContentName.Quit };
			menu.pauseMenuData.contents = items.Select(n => new PauseMenuContentData { name = n }).ToArray();
			// The mode's contentNames must name entries of contents above.
			menu.pauseMenuData.modes = new[] { new PauseMenuModeData { name = PauseModeName.Game, localizedText = "pauseMenu", contentNames = items } };
			var mode = TestScene.Prefab<PauseMenuMode>().GetComponent<PauseMenuMode>();
			mode.separatorContainer.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
			TestScene.Part(typeof(UnityEngine.UI.Text), "Label", mode.contentPrefab.transform);
			menu.modePrefab = mode.gameObject;
		}, 6);
	}

	// As the custom level screen starts a level (written in folder): its path to scnBase.GoToLevel, then the game scene; wait: until it can start.
	internal static scnGame PlayIn(string folder, string rdlevel, bool wait = true)
	{
		// The level's PlaySong names song.wav, so the song is written beside it.
		File.WriteAllText(Path.Combine(folder, "main.rdlevel"), rdlevel);
		// 20 s × 8000 samples × 2 bytes = 320000 data bytes; RIFF size 320000 + 36 = 320036; byte
		// rate 8000 × 2 = 16000; block align 2.
		using (var w = new BinaryWriter(File.Create(Path.Combine(folder, "song.wav")))) // 20 s of silence: 8 kHz mono 16-bit
			foreach (object v in new object[] { "RIFF", 320036, "WAVEfmt ", 16, (short)1, (short)1, 8000, 16000, (short)2, (short)16, "data", 320000, new byte[320000] })
				if (v is string text) w.Write(text.ToCharArray()); else if (v is int i) w.Write(i); else if (v is short h) w.Write(h); else w.Write((byte[])v);
		// The full path, as the custom level screen passes it.
		scnBase.GoToLevel(Path.Combine(folder, "main.rdlevel"), false);
		scnGame game = BuildGame();
		if (wait)
		{
			StepUntil(() => game.levelFinishedLoading);
			StepUntil(() => !game.handControllerOnTop.slidingIn); // the hands are in: the player may start
		}
		return game;
	}

	static scrConductor conductor => scrConductor.instance;

	static Beat NextBeat(scnGame game)
	{
		// A beat is only in game.beats once it is spawned, so wait for one.
		StepUntil(() => game.beats.Count > 0);
		return game.beats[0];
	}

	// A press on the beat's seventh beat, offset seconds late.
	static void PressAt(Beat beat, KeyCode key = KeyCode.Space, double offset = 0)
	{
		// Stops one frame short of the target time, so the press falls on the frame that reaches
		// it rather than up to a frame after.
		StepUntil(() => conductor.audioPos >= beat.inputTime + offset - Frame);
		Press(key);
	}

	/// <summary>
	/// Saved before any test changes RDC.windowMovement; Dispose puts it back.
	/// </summary>
	readonly WindowMovement movement = RDC.windowMovement;
	/// <summary>
	/// A new folder per test instance, so the tests' levels and songs never meet; Dispose deletes
	/// it with its files.
	/// </summary>
	readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "c-test-" + Guid.NewGuid().ToString("N"))).FullName;

	scnGame Play(string rdlevel, bool wait = true) => PlayIn(work, rdlevel, wait);

	/// <summary>
	/// These settings are static and outlive a test, so they are reset both before and after each
	/// one.
	/// </summary>
	public GameplayTests() => Reset();

	public void Dispose()
	{
		Reset();
		RDC.windowMovement = movement;
		Directory.Delete(work, true);
	}

	// The settings and modes these tests change, as a new start has them.
	static void Reset()
	{
		GC.twoPlayerMode = false;
		scnGame.levelSpeed = RDTime.speed = Time.timeScale = 1f;
		AudioListener.pause = false;
		RDBase.debugSettings.Debug = RDBase.debugSettings.Auto = false;
		scnBase.currentLevelSelect = null;
		scnCLS.CachedData.ClearData(); // a level started from the custom level screen keys its rank by that screen's data
		// P1 on the first scheme and P2 on the second, as a new start has them.
		RDInput.p1.schemeIndex = 0;
		RDInput.p2.schemeIndex = 1;
		Persistence.SetDefibrillatorP1(DefibMode.Normal);
		// The swap is persisted (the two-player test swaps it), so it is undone here.
		Persistence.SetSwapP1AndP2Controls(false);
	}

	[Fact]
	public void CustomLevelPlaysAndAPressOnTheSeventhBeatIsAHit()
	{
		scnGame game = Play(OneRow);
		Assert.NotNull(game.rows[0].ent);
		// The first Space only starts the level; no beat is pressed by it.
		Press(KeyCode.Space); // press to begin
		Assert.Equal(GameState.Handmode, game.gameState);
		Beat beat = NextBeat(game);
		// The press time less calibration and song start: bar 2's seventh beat at 7 s, to two
		// decimal places.
		Assert.Equal(7.0, beat.inputTime - RDCalibration.calibration_i - conductor.startOfSong, 2);
		PressAt(beat);
		Assert.Equal(OffsetType.Perfect, Assert.Single(game.allHitOffsets).offsetType);
		Assert.Equal(0f, game.mistakesManager.mistakes);
	}

	// In the game, an image decoration (a PNG beside the level) is made from the constants' sprite prefab in its room and shows that image.
	[Fact]
	public void AnImageDecorationBesideTheLevelShowsThatImageInItsRoom()
	{
		var image = new Texture2D(16, 16);
		image.SetPixels(Enumerable.Range(0, 256).Select(i => i % 3 == 0 ? Color.red : Color.blue).ToArray());
		File.WriteAllBytes(Path.Combine(work, "bird.png"), image.EncodeToPNG());
		// The decoration list is put in ahead of the rows key, in row 0 and room 0.
		scnGame game = Play(OneRow.Replace(@"""rows"": [", @"""decorations"": [ { ""id"": ""bird"", ""row"": 0, ""rooms"": [0], ""filename"": ""bird.png"", ""depth"": 0 } ], ""rows"": ["));
		Press(KeyCode.Space);
		CustomSprite sprite = game.currentLevel.sprites["bird"];
		Assert.Same(game.rooms[0].spriteContainer, sprite.transform.parent);
		Assert.True(sprite.gameObject.activeInHierarchy);
		var shown = (Texture2D)sprite.renderer.material.mainTexture;
		Assert.Equal((16, 16), (shown.width, shown.height));
		// Every pixel matches, so the PNG is shown as written.
		Assert.Equal(image.GetPixels32(), shown.GetPixels32());
		Assert.Equal(new Vector2Int(16, 16), sprite.customAnimation.data.spriteSize);
	}

	[Fact]
	public void OnHardALatePressIsAMistakeAndSoIsABeatLetPass()
	{
		Persistence.SetDefibrillatorP1(DefibMode.Hard); // the settings' defibrillator
		// Beats at bars 2 and 3, 4 s apart: the first is pressed late, the second left to pass.
		scnGame game = Play(Level(new[] { Row(0) }, ClassicBeat(0, 2), ClassicBeat(0, 3)));
		Press(KeyCode.Space);
		PressAt(NextBeat(game), offset: 0.06); // within Normal's 0.08 s, not Hard's 0.04 s
		Assert.Equal(OffsetType.SlightlyLate, Assert.Single(game.allHitOffsets).offsetType);
		// On Hard a slightly late hit already counts as a mistake.
		Assert.Equal(1f, game.mistakesManager.mistakes);
		StepUntil(() => game.allHitOffsets.Count == 2); // the next one passes without a press
		Assert.Equal(OffsetType.Missed, game.allHitOffsets[1].offsetType);
		Assert.Equal(2f, game.mistakesManager.mistakes);
		// Both mistakes in a row, with no hit between them.
		Assert.Equal(2, game.mistakesManager.consecutiveMistakesP1);
	}

	[Fact]
	public void EscapePausesTheSongAndTheGameAndContinueResumesThem()
	{
		scnGame game = Play(OneRow);
		Press(KeyCode.Space);
		Beat beat = NextBeat(game);
		Press(KeyCode.Escape);
		Assert.True(game.paused);
		Assert.True(Time.timeScale == 0f && AudioListener.pause);
		double at = conductor.audioPos;
		for (int i = 0; i < 400; i++) PlayerLoopHost.Step(Frame); // past the beat's time
		Assert.Equal(at, conductor.audioPos, 3); // the song clock stands still
		Assert.Empty(game.allHitOffsets); // and the beat is not missed
		Press(KeyCode.Space); // the pause menu's first item: Continue
		StepUntil(() => !game.paused);
		Assert.Equal(1f, Time.timeScale);
		PressAt(beat);
		Assert.Equal(OffsetType.Perfect, Assert.Single(game.allHitOffsets).offsetType);
	}

	[Fact]
	public void RestartInThePauseMenuReloadsTheGameAndQuitReturnsToTheLevelList()
	{
		scnBase.currentLevelSelect = "scnCLS"; // the custom level screen started the level
		// R restarts into scnGame. Q quits to scnCLS, the level select set above.
		foreach ((KeyCode key, string scene) in new[] { (KeyCode.R, "scnGame"), (KeyCode.Q, "scnCLS") })
		{
			// Each round starts from the Test scene, so reaching scnGame after R shows a reload
			// rather than the scene staying put.
			SceneManager.LoadScene("Test");
			Play(OneRow);
			Press(KeyCode.Space);
			Press(KeyCode.Escape);
			// The menu takes no keys until its inputs unlock.
			StepUntil(() => !PauseMenu.inputsLocked);
			Press(key);
			StepUntil(() => SceneManager.GetActiveScene().name == scene);
		}
		// The quit is recorded, and time runs again once the game is left.
		Assert.True(scnLevelSelect.playerQuitLevel && Time.timeScale == 1f);
	}

	[Fact]
	public void InTwoPlayerModeEachPlayerHitsTheirOwnRowAndTheSidesCanBeSwapped()
	{
		GC.twoPlayerMode = true;
		// P1's row 0 beat at bar 2, P2's row 1 beat at bar 3.
		scnGame game = Play(Level(new[] { Row(0, "P1"), Row(1, "P2") }, ClassicBeat(0), ClassicBeat(1, 3)));
		Press(KeyCode.LeftArrow); // on the start screen the players swap sides: P1 takes the W key
		Assert.True(RDInput.actuallySwapped && Persistence.GetSwapP1AndP2Controls());
		Input.SetKey(KeyCode.Space, true); // both players hold their key to begin
		PlayerLoopHost.Step(Frame);
		Press(KeyCode.W);
		Input.SetKey(KeyCode.Space, false);
		Beat p1Beat = NextBeat(game);
		Assert.Equal(RDPlayer.P1, p1Beat.player);
		PressAt(p1Beat, KeyCode.W);
		StepUntil(() => game.beats.Any(b => b.player == RDPlayer.P2));
		// After the swap, P2 presses Space.
		PressAt(game.beats.First(b => b.player == RDPlayer.P2), KeyCode.Space);
		Assert.Equal(new[] { OffsetType.Perfect, OffsetType.Perfect }, game.allHitOffsets.Select(h => h.offsetType));
		// Each row got exactly one hit.
		Assert.Equal(2, game.rowsHitOffsets.Count(r => r.Count == 1));
	}

	[Fact]
	public void AtChiliSpeedTheSongAndBeatsRunFaster()
	{
		scnGame.levelSpeed = 1.5f; // chosen on the custom level screen (its rank is kept for that speed: RankTests)
		scnGame game = Play(OneRow);
		Press(KeyCode.Space);
		Assert.Equal(1.5f, RDTime.speed);
		Beat beat = NextBeat(game);
		// 7 s of song at 1.5× speed comes after 7 / 1.5 ≈ 4.67 s.
		Assert.Equal(7.0 / 1.5, beat.inputTime - RDCalibration.calibration_i - conductor.startOfSong, 2);
	}

	[Fact]
	public void WindowDanceIsSimulatedAndItsEventsMoveTheWindows()
	{
		scnGame game = Play(Level(new[] { Row(0) }, Event(2, "WindowResize", @", ""tab"": ""Windows"", ""scale"": [2, 2], ""duration"": 1", 1)));
		var dance = Assert.IsType<VirtualWindowChoreographer>(game.windowChoreographer);
		Assert.True(dance.setup);
		Assert.Equal(2, dance.dancers.Length);
		Press(KeyCode.Space);
		// Bar 3 starts 4 s after the resize at bar 2, long enough for its one-beat duration.
		StepUntil(() => conductor.barNumberUpdateOnBar == 3);
		Assert.Equal(new Vector2(2f, 2f), dance.dancers[1].windowScale);
	}

	// Autoplay hitting the beats: PlaytestTests (Otto).
	[Fact]
	public void InDebugModeShiftAStartsAutoplay()
	{
		RDBase.debugSettings.Debug = true;
		Play(OneRow);
		Press(KeyCode.Space);
		// Shift is held only around the A press.
		Input.SetKey(KeyCode.LeftShift, true);
		Press(KeyCode.A);
		Input.SetKey(KeyCode.LeftShift, false);
		Assert.True(RDBase.debugSettings.Auto);
	}

	[Fact]
	public void SpeedrunTimersSeeTheLoadingTheStartAndTheRankScreen()
	{
		// Not waited on, so the loading can be seen; FinishLevel at bar 2 brings the rank screen.
		scnGame game = Play(Level(new[] { Row(0) }, Event(2, "FinishLevel")), wait: false);
		PlayerLoopHost.Step(Frame);
		Assert.True(SpeedrunValues.isLoading);
		StepUntil(() => game.levelFinishedLoading);
		Assert.False(SpeedrunValues.isLoading);
		Assert.Equal(GameState.SpacePressedPreStart, SpeedrunValues.currentGameState);
		StepUntil(() => !game.handControllerOnTop.slidingIn);
		Press(KeyCode.Space);
		Assert.Equal(GameState.Handmode, SpeedrunValues.currentGameState);
		StepUntil(() => game.rankscreen.rankscreen.activeSelf);
		// Space on the rank screen moves the state on to RankShown.
		Press(KeyCode.Space);
		Assert.Equal(GameState.RankShown, SpeedrunValues.currentGameState);
	}
}
