/*
 * Checks what finishing a level records. Each test builds a game scene with Game, adds mistakes
 * through the mistakes manager, and ends the level with FinishAndPress. It then checks the rank
 * screen's text and what Persistence saved. The last two tests skip the rank screen. One calls the
 * static hit-window and offset helpers directly. The other saves a MistakesManager and reads the
 * level select's story variables. Tests that change static game settings (level speed,
 * defibrillator modes) set them back at the end, because the next test starts with them.
 */
using System.IO;

namespace RhythmDoctor.Tests;

public class RankTests : SceneTest
{
	/// <summary>
	/// The order matters. The scene is reset before anything is built, and the level source is set
	/// before Build, because Build wakes the game only at its end. That is also why the setup
	/// action can add the header's text component before the game wakes. With no level given,
	/// Lofi's level class is used. Making the rank screen skippable lets the player's presses
	/// advance it.
	/// </summary>
	static scnGame Game(LevelSource source, string identifier, LevelBase level = null)
	{
		TestScene.NewScene(); // a game scene each time
		TestScene.Narrator();
		scnGame.levelToLoadSource = source;
		scnGame game = TestScene.Build<scnGame>(g => g.rankscreen.header.gameObject.AddComponent<RDStringToUIText>());
		game.levelIdentifier = identifier;
		game.currentLevel = level ?? LevelBase.InstantiateLevelClass(Level.Lofi);
		game.currentLevel.skippableRankScreen = true;
		return game;
	}

	// The level's end shows the header; each press of the player goes on: the rank (saved), then its description.
	static void FinishAndPress(scnGame game)
	{
		game.WinLevel();
		game.rankscreen.AdvanceGameover(true);
		game.rankscreen.AdvanceGameover(true);
	}

	[Fact]
	public void FinishingABuiltInLevelShowsAndSavesItsRank()
	{
		TestScene.FreshSlot();
		scnGame game = Game(LevelSource.InternalPath, "Lofi");
		// Three mistakes at 0.3 each. The test expects rank A, and the fifth description (index 4)
		// is the one shown, so it stands for A here.
		for (int i = 0; i < 3; i++) game.mistakesManager.AddMistake(RDPlayer.P1, 0.3f);
		game.currentLevel.rankDescriptions = new[] { "F", "D", "C", "B", "nearly there", "S", "S+" };

		FinishAndPress(game);

		Assert.Equal("A", game.rankscreen.rank.text);
		Assert.Equal(Rank.A, Persistence.GetLevelRank(Level.Lofi));
		Assert.Equal(GameResult.LevelJustPassed, Persistence.GetGameResult());
		Assert.Equal("Lofi", Persistence.GetLastPlayedLevel());
		Assert.Equal(3f, Persistence.GetMistakeCount());
		Assert.Equal("nearly there", game.rankscreen.description.text);
	}

	[Fact]
	public void ACustomLevelKeepsItsBestRankPerSpeed()
	{
		// A unique folder per run keeps saved ranks from earlier runs out of the test. The rank
		// key is the hash of this folder's name.
		string folder = Path.Combine(Path.GetTempPath(), "rd-b-custom-" + System.Guid.NewGuid().ToString("N"));
		scnGame.currentLevelPath = Path.Combine(folder, "main.rdlevel");
		// The cached level file data is cleared, so no earlier level's data is used for this path.
		scnCLS.CachedData.levelFileData = null;
		scnGame.levelSpeed = 1.5f;
		string hash = RDUtils.GetHash(new[] { Path.GetFileName(folder) });
		// Three finishes at speed 1.5: 12 mistakes, then 0, then 30. The later, worse run does not
		// replace the S+ of the 0-mistake run, and speed 1 has no rank at all.
		foreach (int mistakes in new[] { 12, 0, 30 })
		{
			scnGame game = Game(LevelSource.ExternalPath, scnGame.currentLevelPath, new CustomLevel(null));
			for (int i = 0; i < mistakes; i++) game.mistakesManager.AddMistake(RDPlayer.P1, -0.1f);
			FinishAndPress(game);
		}
		Assert.Equal((int)Rank.SPlus, Persistence.GetCustomLevelRank(hash, 1.5f));
		Assert.Equal((int)Rank.NotAvailable, Persistence.GetCustomLevelRank(hash, 1f));
		// Level speed is static, so it is set back for the next test.
		scnGame.levelSpeed = 1f;
	}

	[Fact]
	public void HitWindowFollowsTheDefibrillatorModeAndClassifiesOffsets()
	{
		// With P1 on Easy and P2 on Hard, the hit margin is 0.12 for P1, 0.04 for P2 and 0.08 for
		// the CPU.
		scnGame.p1DefibMode = DefibMode.Easy;
		scnGame.p2DefibMode = DefibMode.Hard;
		Assert.Equal(0.12f, scnGame.GetHitMargin(RDPlayer.P1));
		Assert.Equal(0.04f, scnGame.GetHitMargin(RDPlayer.P2));
		Assert.Equal(0.08f, scnGame.GetHitMargin(RDPlayer.CPU));
		Assert.Equal(0.12f, scnGame.GetReleaseMargin(RDPlayer.P1));
		// These offsets are classified with P1's Easy margin of 0.12. ±0.1 is Perfect, and ±0.13
		// is Slightly late or early. 0.25 is VeryLate and -0.3 is VeryEarly. 0.5 is Missed, and
		// -0.5 gives Null.
		float[] offsets = { 0.5f, 0.25f, 0.13f, 0.1f, -0.1f, -0.13f, -0.3f, -0.5f };
		OffsetType[] p1 = { OffsetType.Missed, OffsetType.VeryLate, OffsetType.SlightlyLate, OffsetType.Perfect, OffsetType.Perfect, OffsetType.SlightlyEarly, OffsetType.VeryEarly, OffsetType.Null };
		for (int i = 0; i < offsets.Length; i++)
			Assert.Equal(p1[i], MistakesManager.GetOffsetTypeFromMistakeOffset(offsets[i]));
		// The same 0.1 offset, against P2's Hard margin of 0.04, is only SlightlyLate.
		Assert.Equal(OffsetType.SlightlyLate, MistakesManager.GetOffsetTypeFromMistakeOffset(0.1f, RDPlayer.P2));
		scnGame.p1DefibMode = scnGame.p2DefibMode = DefibMode.Normal;
	}

	// The mistakes of the last level are what the level select's dialogue says about the player's timing.
	[Fact]
	public void SavedMistakesTellTheDialogueHowLateThePlayerWas()
	{
		TestScene.FreshSlot();
		// The test runs in one-player mode, where a mistake of BOTH still counts toward the saved
		// total of 2.
		GC.twoPlayerMode = false;
		var mistakes = new MistakesManager();
		mistakes.AddMistake(RDPlayer.P1, 0.3f);
		mistakes.AddMistake(RDPlayer.BOTH, 0.2f);
		mistakes.SaveMistakesData();
		Assert.Equal("VeryLate", scnLevelSelect.GetStoryVariables()["feedback"]);
		Assert.Equal(2, scnLevelSelect.GetStoryVariables()["mistakeCount"]);
		// Clearing first means the second save holds only the -0.1 mistake, which reads as
		// SlightlyEarly.
		mistakes.ClearMistakes();
		mistakes.AddMistake(RDPlayer.P1, -0.1f);
		mistakes.SaveMistakesData();
		Assert.Equal("SlightlyEarly", scnLevelSelect.GetStoryVariables()["feedback"]);
	}
}
