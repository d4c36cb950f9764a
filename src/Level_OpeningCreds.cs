/*
 * Plays the opening-credits intro: a single classic row, with visuals, credits and character swaps
 * timed to the song by bar number. Init sets the level flags and rank bounds, and LoadBigAssets
 * preloads backgrounds, effects and the credits asset. Each bar, preactions schedules the row's
 * beats and actions changes the scene. Bar 1 starts the music at 94 BPM and ties the room overlay,
 * vignette, scroll and noise to volume trackers. From bar 33 an infinite zoom speeds up until bar
 * 41 removes the row, and bar 42 fades out and returns to level select.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Level_OpeningCreds : LevelBase
{
	private const int BLNormal = 1;
	private const int BLHalftime = 2;

	private const int BarVerse1 = 5;
	private const int BarHalftime = 13;
	private const int BarVerse2 = 25;
	private const int BarVerse2Infinite = 33;
	private const int BarGameOver = 41;

	private const int BLVerse1 = 1;
	private const int BLVerse2 = 2;
	private const int BLBridge = 8;
	private const int BLChorus1 = 5;

	private const int BarChorus = 21;
	private const int BarPrechorus1 = 13;
	private const int BarChorusSnare = 25;
	private const int BarBridge = 29;
	private const int BarPrechorus2 = 37;
	private const int BarChorus2 = 45;
	private const int BarChorus2Snare = 49;

	/// <summary>
	/// Kept so that bar 5 can delete the tracker that lifts the black overlay as the music gets
	/// louder.
	/// </summary>
	private scrVolumeTracker volTracker1;

	/// <summary>
	/// Added hidden at load, shown at bar 1 and hidden again at bar 5.
	/// </summary>
	private Background noise;
	private RDCreditsNames credits;

	public Level_OpeningCreds(RDLevelEditor.RDLevelData data) : base(data)
	{
	}

	public override void Init()
	{
		songsUsed = new[] { "sndOpeningCredits" };
		rankLowerBounds = new[] { 100f, 99f, 98f, 97f, 96f, 95f };
		multiroom = true;
		fullResolutionRenderTextures = true;
		heartExplodeType = HeartExplodeType.GatherAndCeil;
		isOneRowButNotBoss = true;
		levelType = LevelType.Intro;
	}

	public override IEnumerator LoadBigAssets()
	{
		base.LoadBigAssets();

		room0.PreloadFX();

		noise = RDClass.Vfx.AddBg("Noise", new[] { 0, 1, 2, 3 }, 60f, 0f, 0f, true);
		noise.visible = false;
		RDClass.Vfx.spriteGlowColor = Color.white.WithAlpha(1f);
		RDClass.Vfx.spriteGlowPower = 0.75f;

		room0.LoadLightStrip();

		// These eight themes are the ones shown from bar 13 through the switch at beat 2 of bar
		// 24.
		PreloadTheme(RDTheme.Rooftop);
		PreloadTheme(RDTheme.InsomniacNight);
		PreloadTheme(RDTheme.Intimate);
		PreloadTheme(RDTheme.NeonMuseum);
		PreloadTheme(RDTheme.Matrix);
		PreloadTheme(RDTheme.OrientalTechno);
		PreloadTheme(RDTheme.InsomniacDay);
		PreloadTheme(RDTheme.PoliticiansRally);

		// Only ShakeOnHeartBeat is listed before the second PreloadFX; actions adds it as a theme
		// effect at bar 13.
		var list = new System.Collections.Generic.List<RDThemeFX> { RDThemeFX.ShakeOnHeartBeat };
		room0.preloadedVFX = list;
		room0.PreloadFX();

		credits = LoadLevelAsset<RDCreditsNames>();

		yield return null;
	}

	public override void preactions()
	{
		switch (conductor.barNumber)
		{
			// Bar 5 switches row 1 to classic beats, with the reverb clap set as the P1 classic
			// clap sound.
			case BarVerse1:
				RDGameSounds.Set(GameSoundType.ClapSoundP1Classic, "sndReverbClap");
				game.OnBeatClassic(1, 1);
				break;

			// At bar 13 the steady beat stops, and single beats are then added on bars 13, 15, 17
			// and 19.
			case BarHalftime:
				game.OffBeat(1);
				game.AddBeat(1);
				break;

			case 15:
			case 17:
			case 19:
				game.AddBeat(1);
				break;

			// Bars 21 to 23 each add one beat with a third argument of 0.5. Bar 24 adds two beats,
			// with second arguments 0 and 2 and a third argument of 0.25.
			case 21:
			case 22:
			case 23:
				game.AddBeat(1, 0f, 0.5f);
				break;

			case 24:
				game.AddBeat(1, 0f, 0.25f);
				game.AddBeat(1, 2f, 0.25f);
				break;

			// From bar 25 the row returns to steady beats, until bar 41 stops them.
			case 25:
				game.OnBeat(1);
				break;

			case BarGameOver:
				game.OffBeat(1);
				break;
		}

		if (conductor.barNumber == 1)
		{
			RDClass.Vfx.GetRoomOverlay(0).SetColor(Color.black);
			// The overlay's alpha is 1 minus the tracked volume, so a volume of 0.25 leaves it at
			// 0.75, and louder music reveals more of the room.
			volTracker1 = scrVolumeTracker.Add(s => RDClass.Vfx.GetRoomOverlay(0).alpha = 1f - s, 0.5f);
			scrVolumeTracker.Add(s => RDClass.Vfx.SetVignetteAlpha(1f - s, 0), 0f);
			room0.showTextAboveBeatboxes = true;
			noise.visible = true;
			room0.SetVignette(true);
			game.textMaskTexture.texture = room0.camera.targetTexture;
			game.textMaskTexture.texture = tkCam.targetTexture;
			room0.kaleidoscopeModeEmbers = true;
			// The tempo is set before PlayMusic starts the song.
			conductor.SetBPM(94f, true);
			PlayMusic(songsUsed[0]);
			conductor.crotchetsPerBar = 4;

			// The row must exist before rows[1] is read below.
			game.MakeRow(RowType.Classic, 1, 0.5f, Character.Samurai);
			conductor.visualBeatLengthMultiplier = 1f;

			rows[1].rowSound = "sndShaker";

			// These two trackers keep running; only volTracker1 is deleted, at bar 5.
			scrVolumeTracker.Add(s => RDClass.Vfx.scrollYMultiplier = s, 0.1f, 6f);
			// The noise alpha scales the tracked volume by gc.noiseMultiplier.
			scrVolumeTracker.Add(s => noise.SetAlpha(s * gc.noiseMultiplier), 0f, 5f);
		}
	}

	public override void actions()
	{
		switch (conductor.barNumber)
		{
			// Bars with no case change nothing.
			default:
				return;

			case 1:
				// Each entry runs at its beat offset within bar 1, building up the studio name in
				// steps.
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("ORBIT       "), 0f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("ORBIT       \n"), 0.25f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("ORBIT NOTE\n"), 1f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("ORBIT NOTE\nSTUDIO"), 1.75f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("PRESENT", 15), 2.5f);
				break;

			case 2:
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("RHYTHM DOCTOR", 70, 1000f, true), 0f);
				break;

			case 3:
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText(""), 0f);
				RDClass.Vfx.AddObstruction("StarboyCutoutSpace", 0f, 4f).SetColor(Color.black).SetBackgroundOrder(10).SetLayer(GC.GameHUDLayer).SetForeground(true).SetScale(1f);
				break;

			case 4:
				// GET READY flickers from beat 3 on. On each quarter beat the text shows, 0.05
				// beats later the [blank] entry runs, and the entry at beat 4 clears the text.
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\n", 32), 0f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\n", 32), 0.5f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\nREADY", 32), 1.5f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\nREADY", 32), 2f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText(""), 4f);
				// With inc at 0, every flicker entry uses basesize, which is 32.
				var inc = 0;
				const int basesize = 32;
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\nREADY", basesize), 3f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("[blank]", basesize), 3.05f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\nREADY", basesize + inc), 3.25f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("[blank]", basesize + inc), 3.3f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\nREADY", basesize + 2 * inc), 3.5f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("[blank]", basesize + 2 * inc), 3.55f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("GET\nREADY", basesize + 3 * inc), 3.75f);
				scrExecuteOnCertainBeat.Add(() => RDClass.Vfx.ShowMaskedText("[blank]", basesize + 3 * inc), 3.8f);
				break;

			case 5:
				RDClass.Vfx.Flash();
				ShowThemeBackgrounds(RDTheme.CrossesStraight, fadeInTime: 0);
				noise.visible = false;
				// After this deletion the overlay no longer follows the volume.
				volTracker1.Delete(1f);

				SetUpFlashMarginFeedback(RowType.Classic, 1);
				break;

			case 9:
				ShowThemeBackgrounds(RDTheme.CubesFallingNiceBlue, fadeInTime: 0);
				RDClass.Vfx.SetSpriteMode(SpriteMode.Silhouette, Color.black);
				break;

			case 13:
				AddThemeFX(RDThemeFX.BassDropOnHit);
				AddThemeFX(RDThemeFX.ShakeOnHeartBeat);
				RDClass.Vfx.Flash();
				MarginFlashFeedback(false, true);
				ShowThemeBackgrounds(RDTheme.Matrix, fadeInTime: 0);
				RDClass.Vfx.SetSpriteMode(SpriteMode.Silhouette, Color.white);

				RDClass.Vfx.spriteGlowColor = Color.white.WithAlpha(1f);
				RDClass.Vfx.spriteGlowPower = 0.75f;
				break;

			case 15:
				rowEnt1.ChangeCharacter(Character.Barista, withFade: false);
				break;

			case 17:
				RDClass.Vfx.Flash();
				RDClass.Vfx.SetSpriteMode(SpriteMode.None, Color.white);
				rowEnt1.ChangeCharacter(Character.Paige, withFade: false);
				ShowThemeBackgrounds(RDTheme.Rooftop, fadeInTime: 0);
				// The background camera and the row container move by the same Y distance, with
				// the same duration and ease, so rows and background stay aligned.
				var bgVector = new Vector3(0f, gc.opening_rooftopYDistance, 0f);
				var rowVector = new Vector3(room0.rowContainer.localPosition.x, room0.rowContainer.localPosition.y + gc.opening_rooftopYDistance, 0f);
				room0.backgroundContainerCamera.DOLocalMove(bgVector, gc.opening_rooftopYDuration).SetEase(gc.opening_rooftopYEase);
				room0.rowContainer.DOLocalMove(rowVector, gc.opening_rooftopYDuration).SetEase(gc.opening_rooftopYEase);
				// Credits appear at bars 17, 19, 21, 22 and 24, and are hidden at bar 23 and at
				// beat 2 of bar 24.
				credits.ShowThis(credits.galvovo);

				room0.emberBloom.Tint = RDUtils.RGBAToColor(3660054783U);
				break;

			case 19:
				// Snaps the background camera back from its bar-17 move before the next theme is
				// shown.
				room0.backgroundContainerCamera.localPosition = Vector3.zero;
				ShowThemeBackgrounds(RDTheme.InsomniacNight, fadeInTime: 0);
				credits.ShowThis(credits.galvonix);
				rowEnt1.ChangeCharacter(Character.SamuraiBoss, withFade: false);
				break;

			case 21:
				ShowThemeBackgrounds(RDTheme.OrientalTechno, fadeInTime: 0);
				credits.ShowThis(credits.garledor);
				rowEnt1.ChangeCharacter(Character.Samurai, withFade: false);
				break;

			case 22:
				ShowThemeBackgrounds(RDTheme.PoliticiansRally, fadeInTime: 0);
				credits.ShowThis(credits.lanvivia);
				rowEnt1.ChangeCharacter(Character.Politician, withFade: false);
				break;

			case 23:
				ShowThemeBackgrounds(RDTheme.Intimate, fadeInTime: 0);
				credits.HideAll();
				rowEnt1.ChangeCharacter(Character.Boy, withFade: false);
				break;

			case 24:
				ShowThemeBackgrounds(RDTheme.NeonMuseum, fadeInTime: 0);
				credits.ShowThis(credits.pelnorix);
				rowEnt1.ChangeCharacter(Character.HoodieBoy, withFade: false);

				// At beat 2 the theme and character change again and the credits are hidden; the
				// vertical strip stays on until beat 3.5.
				scrExecuteOnCertainBeat.Add(() =>
				{
					ShowThemeBackgrounds(RDTheme.InsomniacDay, fadeInTime: 0);
					credits.HideAll();
					rowEnt1.ChangeCharacter(Character.SamuraiBoss, withFade: false);
					room0.beatboxVerticalStrip = true;
				}, 2f);
				scrExecuteOnCertainBeat.Add(() => room0.beatboxVerticalStrip = false, 3.5f);
				break;

			case 25:
				RDClass.Vfx.Flash();
				ShowThemeBackgrounds(RDTheme.CrossesFalling, fadeInTime: 0);
				rowEnt1.ChangeCharacter(Character.Samurai, withFade: false);
				break;

			case 33:
				RDClass.Vfx.Flash();
				// The infinite zoom starts here with beat-synced pulses. Bar 37 switches it to
				// unsynced linear motion at speed 2, and bars 39 and 40 raise the speed to 3.
				RDClass.Vfx.infiniteZoom = true;
				RDClass.Vfx.garveRixArmy.beatSynced = true;
				RDClass.Vfx.garveRixArmy.borderOffset = -0.33f;
				RDClass.Vfx.garveRixArmy.factor = 5f;
				RDClass.Vfx.garveRixArmy.curve = gc.curveInfiniteZoomPulse;
				RDClass.Vfx.garveRixArmy.speed = 1f;
				break;

			case 37:
				RDClass.Vfx.Flash();
				RDClass.Vfx.garveRixArmy.beatSynced = false;
				RDClass.Vfx.garveRixArmy.borderOffset = -0.33f;
				RDClass.Vfx.garveRixArmy.factor = 5f;
				RDClass.Vfx.garveRixArmy.curve = gc.curveLinear;
				RDClass.Vfx.garveRixArmy.speed = 2f;
				game.SetVisualSpeed(2f);
				break;

			case 39:
				game.SetVisualSpeed(2f);
				RDClass.Vfx.garveRixArmy.speed = 3f;
				break;
			
			case 40:
				game.SetVisualSpeed(3f);
				RDClass.Vfx.garveRixArmy.speed = 3f;
				break;

			case BarGameOver:
				RDClass.Vfx.Flash();
				RDClass.Vfx.infiniteZoom = false;
				game.DeleteRow(1, 0f, true, false);
				game.SetVisualSpeed(0.5f);
				break;

			case 42:
				FinishOpeningCreds();
				break;
		}
	}

	public void FinishOpeningCreds()
	{
		RDClass.Vfx.FadeOut();
		// Saving the mistakes data and loading level select wait one second behind the fade-out
		// started above.
		DOVirtual.DelayedCall(1f, () =>
		{
			game.mistakesManager.SaveMistakesData();
			scnBase.GoToLevelSelect();
		});
	}
}
