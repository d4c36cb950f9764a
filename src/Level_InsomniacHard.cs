/*
 * Scripts a multi-phase boss level as a timeline keyed on conductor.barNumber. Init and
 * LoadBigAssets set HP, dialogue, backgrounds and the boss row; then preactions queues each bar's
 * beats and tempo changes while actions drives its visuals, stutters, dialogue and cutscenes. Both
 * return early once FailLevel sets failedLevel. The static hasGlitched and numberOfTries outlive
 * one attempt, so a retry skips the long glitch intro and the fifth try picks another interlude.
 * Bar 69 points the conductor at bar 166, where the last phase runs until the rank screen, while
 * low-health warnings keep their own per-bar countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Level_InsomniacHard : LevelBase
{
	private const int Phase1HP = 21;

	private const int Phase1HPLeftover = 4;

	private const int Phase2HP = 25;

	private const int Phase2HPLeftover = 4;

	private const int Phase3HP = 19;

	private const string DialogueFile = "diaInsomniacHard";

	private const float MinHealthPctToBeep = 0.3f;

	private const string LowHPBeepSound1 = "sndJyi - ChineseCount1";

	private const string LowHPBeepSound2 = "sndJyi - ChineseCount2";

	/// <summary>
	/// Static, so it keeps its value when the level is reloaded for another attempt. Bar 1 sets it
	/// after the first full glitch intro, and Init copies it into hasGlitchedBefore.
	/// </summary>
	public static bool hasGlitched;

	/// <summary>
	/// Static try counter, raised once per run at bar 1 and never reset in this class. At bar 20, a
	/// value of exactly 5 runs the "InterludeAlt" dialogue knot instead of "Interlude".
	/// </summary>
	public static int numberOfTries;

	/// <summary>
	/// Three stacked matrix layers. A volume tracker sets their alpha, and ShowMatrixes sets their
	/// visibility.
	/// </summary>
	private Background[] arrMatrix;

	/// <summary>
	/// Snapshot of hasGlitched taken in Init, before bar 1 sets the static. This keeps the first
	/// attempt on the long intro path for every bar that checks it.
	/// </summary>
	private bool hasGlitchedBefore;

	private Background mDayBackground;

	private Background mNightBackground;

	private Background mPagoda;

	private Background mPagodaLights;

	private Background mStars;

	private Background mPetals;

	private Background mCat;

	private Background mBat;

	private scrStutter stutter;

	private RDBossStageText mBossStageText;

	private scrChar mBossCharacter;

	private scrChar mBossCharacter2;

	private HPBarController hpController;

	private CameraFilterPack_TV_VHS vhs;

	private CameraFilterPack_TV_VHS_Rewind vhsRewind;

	private float mBossLife;

	private Background mGreenTrees;

	private Background mSkyBackground;

	/// <summary>
	/// Disabled at beat 2 of bar 2 to freeze the matrix alpha during the glitch, and re-enabled at
	/// bar 4.
	/// </summary>
	private scrVolumeTracker matrixVolTracker;

	private ParticleSystem petals1;

	private ParticleSystem petals2;

	private ParticleSystem petals3;

	/// <summary>
	/// Row 1 heart's global x, captured at bar 8 while the row is on screen. The bar 31 spotlight
	/// focuses on this point.
	/// </summary>
	private float heartCenter;

	/// <summary>
	/// Low-health warning budget, set to 32 on entering low health. Generic warnings subtract 4 per
	/// bar and each custom beep subtracts 1; when it reads 0 at a prebar the warning text is
	/// cleared.
	/// </summary>
	public int LowHealthBeepCounter;

	/// <summary>
	/// Set by LowHealthBeep so OnLowHealthEveryPrebar skips its generic text flashes for a bar that
	/// already had custom beeps.
	/// </summary>
	private bool LowHealthBeepCustomPlayed;

	/// <summary>
	/// Once set, the spoken low-health notification is never scheduled again for this level
	/// instance.
	/// </summary>
	private bool narratedLowHealth;

	/// <summary>
	/// Handles to the periodic pagoda pulses created at bar 4, kept so SetAllPulses can pause and
	/// resume them together.
	/// </summary>
	private List<scrExecuteOnPeriodicBeat> mPagodaPulses = new List<scrExecuteOnPeriodicBeat>();

	/// <summary>
	/// Layers that ShowMainBackgrounds toggles as a group. Bars 1 and 4 append mDayBackground, mCat
	/// and mPetals after LoadBigAssets, so an entry can appear twice; toggling through SetActive
	/// just sets the same state again.
	/// </summary>
	private List<Background> mBackgrounds = new List<Background>();

	public override void Init()
	{
		// Level setup: music, boss stage text, hidden HP bar, boss HP and dialogue file.
		multiroom = true;
		songsUsed = new string[1] { "sndOrientalInsomniacHardRep" };
		mBossStageText = LoadLevelAsset<RDBossStageText>();
		mBossStageText.lowerText.color = Color.black;
		mBossStageText.upperText.color = Color.black;
		mBossStageText.glitchMode = true;
		// Must be read before bar 1's actions set hasGlitched, or the first attempt would take the
		// retry path.
		hasGlitchedBefore = hasGlitched;
		// Centres the stage text on screen; z is 20.
		mBossStageText.transform.localPosition = new Vector3(RDClass.Vfx.RDWidth * 0.5f, RDClass.Vfx.RDHeight * 0.5f, 20f);
		heartExplodeType = HeartExplodeType.Instant;
		hpController = game.hpController;
		// Hidden until the bar 2 preaction turns it back on.
		hpController.gameObject.SetActive(value: false);
		// First-phase boss HP. In two-player mode it doubles, e.g. 25 becomes 50. Bars 41 and 166
		// replace it with 29 and 19.
		int maxHP = 25;
		if (GC.twoPlayerMode)
		{
			maxHP *= 2;
		}
		hpController.bossHP.SetMaxHP(maxHP);
		levelType = LevelType.Boss;
		missesToCrackHeart = 11f;
		skippableRankScreen = false;
		ink.Load("diaInsomniacHard");
		game.barToSkipToOnSlash = 174;
	}

	/// <summary>
	/// Creates the sprites, particle-free backgrounds and boss row the timeline uses. All
	/// night-scene layers start hidden until SetBgStyle(2) shows them.
	/// </summary>
	public override IEnumerator LoadBigAssets()
	{
		bossActNum = 4;
		stutter = room0.stutter;
		// The same "SkySS" sprite is loaded twice: once as mSkyBackground, which StartInterlude
		// shows again, and once as mDayBackground, which joins the toggled list at bar 1.
		mSkyBackground = RDClass.Vfx.AddBgSingle("SkySS");
		mGreenTrees = RDClass.Vfx.AddBgSingle("TreesSS").SetFPS(1.5f);
		mGreenTrees.visible = false;
		mDayBackground = RDClass.Vfx.AddBgSingle("SkySS");
		float fPS = 1.5f;
		mNightBackground = RDClass.Vfx.AddBgSingle("InsomniacHard_Background");
		mNightBackground.visible = false;
		mStars = RDClass.Vfx.AddBgSingle("InsomniacHard_Stars", new int[5] { 0, 1, 2, 3, 4 }, fPS);
		mStars.visible = false;
		mPagoda = RDClass.Vfx.AddBgSingle("InsomniacHard_PagodaUnlit");
		mPagoda.visible = false;
		mPagodaLights = RDClass.Vfx.AddBgSingle("InsomniacHard_PagodaGlowAndLights");
		mPagodaLights.visible = false;
		mBat = RDClass.Vfx.AddBgSingle("InsomniacHard_Bat", new int[5] { 0, 1, 2, 3, 4 }, 8f);
		mBat.visible = false;
		// The frame list runs 0 to 4 and back down to 1, so the cat animation loops forwards and
		// backwards without a jump.
		mCat = RDClass.Vfx.AddBgSingle("InsomniacHard_Cat", new int[8] { 0, 1, 2, 3, 4, 3, 2, 1 }, 6f);
		mCat.visible = false;
		mPetals = RDClass.Vfx.AddBgSingle("InsomniacHard_FrontPetals");
		mPetals.visible = false;
		// Only the night layers go in here. The day layer and extra entries are added in actions.
		mBackgrounds.Add(mNightBackground);
		mBackgrounds.Add(mStars);
		mBackgrounds.Add(mPagoda);
		mBackgrounds.Add(mPagodaLights);
		mBackgrounds.Add(mPetals);
		mBackgrounds.Add(mBat);
		mBackgrounds.Add(mCat);
		game.SetupDistractions(RuntimePlatform.IPhonePlayer);
		// Each matrix layer gets a higher draw order and a scale of 0.75 times its layer number:
		// 0.75, 1.5 and 2.25.
		arrMatrix = new Background[3];
		arrMatrix[0] = RDClass.Vfx.AddBg("Matrix/0", 0f, 1f).SetBackgroundOrder(15).SetScale(0.75f);
		arrMatrix[1] = RDClass.Vfx.AddBg("Matrix/1", 0f, 2f).SetBackgroundOrder(16).SetScale(1.5f);
		arrMatrix[2] = RDClass.Vfx.AddBg("Matrix/2", 0f, 3f).SetBackgroundOrder(17).SetScale(2.25f);
		// Each time the tracker reports a value, the same alpha is written to all three matrix
		// layers so they fade together.
		matrixVolTracker = scrVolumeTracker.Add(delegate(float s)
		{
			Background[] array = arrMatrix;
			foreach (Background background in array)
			{
				background.SetAlpha(s);
			}
		}, 0f, 5f);
		vhs = tkCam.GetComponent<CameraFilterPack_TV_VHS>();
		vhsRewind = tkCam.GetComponent<CameraFilterPack_TV_VHS_Rewind>();
		// Builds the boss row 1 and hides it at once. The bar 4 preaction shows it again with no
		// effects.
		game.MakeRow(RowType.Classic, 1, 0.5f, Character.SamuraiBoss, RDPlayer.P1, RDPlayer.P1, 2, isShadow: false, 0);
		game.rows[1].ent.Hide(effects: true);
		if (GC.twoPlayerMode)
		{
			game.rows[2].ent.Hide(effects: true);
		}
		yield return null;
	}

	/// <summary>
	/// ID 1 applies the day bloom and vignette. ID 2 switches to the night scene with matrices,
	/// sprite glow, stronger bloom, and all day layers and noise hidden. Any other ID returns
	/// without changing anything. Bar 1 uses ID 1; bars 4 and 49 use ID 2.
	/// </summary>
	private void SetBgStyle(int ID)
	{
		VideoBloom component = tkCam.GetComponent<VideoBloom>();
		if (ID != 1)
		{
			if (ID != 2)
			{
				return;
			}
			ShowMatrixes(show: true);
			RDClass.Vfx.spriteGlowColor = Color.white.WithAlpha(1f);
			RDClass.Vfx.spriteGlowPower = 0.75f;
			printe("enabling bloom");
			component.enabled = true;
			// Tint is given as a packed RGBA integer converted by RDUtils.RGBAToColor.
			component.Tint = RDUtils.RGBAToColor(641858559u);
			component.Threshold = 0.14f;
			component.KernelSize = 74.9f;
			component.MasterAmount = 3.36f;
			room0.SetVignette(on: true);
			mGreenTrees.visible = false;
			mSkyBackground.visible = false;
			// Hides the noise obstruction in case it was left visible.
			RDClass.Vfx.fxNoise.visible = false;
			mDayBackground.visible = false;
			mStars.visible = true;
			mBat.visible = true;
			mCat.visible = true;
			mPetals.visible = true;
			mPagoda.visible = true;
			mPagodaLights.visible = true;
			mNightBackground.visible = true;
		}
		else
		{
			component.enabled = true;
			component.Tint = RDUtils.RGBAToColor(4284618239u);
			component.Threshold = 0.4f;
			component.KernelSize = 59f;
			component.MasterAmount = 2.18f;
			room0.SetVignette(on: true);
		}
	}

	/// <summary>
	/// Sets visibility only. Alpha stays under the volume tracker's control.
	/// </summary>
	public void ShowMatrixes(bool show)
	{
		Background[] array = arrMatrix;
		foreach (Background background in array)
		{
			background.visible = show;
		}
	}

	private void Pthis()
	{
	}

	/// <summary>
	/// Runs the per-bar setup for beats and tempo and checks bar numbers outside the switch for the
	/// final phase. After a failure it queues nothing more.
	/// </summary>
	public override void preactions()
	{
		if (failedLevel)
		{
			return;
		}
		switch (conductor.barNumber)
		{
		// Starts the song at 90 BPM with 4 crotchets per bar. The shaker row sound plays at
		// quarter volume, and in two-player mode row 2's pitch is fixed at 1.3 while row 1 keeps
		// its default.
		case 1:
			SetBgStyle(1);
			game.shadowRowStyle = ShadowRowStyle.HostToShadowIf2P;
			conductor.SetBPM(90f);
			PlayMusic(songsUsed[0]);
			RDClass.Vfx.BgColor(Color.white);
			conductor.crotchetsPerBar = 4;
			conductor.visualBeatLengthMultiplier = 1f;
			game.rows[1].rowSound = "sndShaker";
			if (GC.twoPlayerMode)
			{
				game.rows[2].rowSound = "sndShaker";
			}
			game.SetPlayerHitSounds(RowType.Classic, "sndReverbClap", "sndReverbClapP2");
			rows[1].rowSoundVolMultiplier = 0.25f;
			if (GC.twoPlayerMode)
			{
				rows[2].rowSoundVolMultiplier = 0.25f;
				rows[2].rowSoundMinPitch = 1.3f;
				rows[2].rowSoundMaxPitch = 1.3f;
			}
			Pthis();
			break;
		// The HP bar hidden in Init becomes visible from bar 2.
		case 2:
			Pthis();
			hpController.gameObject.SetActive(value: true);
			break;
		case 3:
			Pthis();
			break;
		// First playable bar: 160 BPM, petal particles, glow sprite mode and the boss row shown.
		// In two-player mode row 1's character changes to the alternate samurai and row 2 appears
		// as well.
		case 4:
		{
			conductor.SetBPM(160f);
			petals1 = RDClass.Vfx.ShowParticlePreset("petals1", -1f);
			petals2 = RDClass.Vfx.ShowParticlePreset("petals2", -1f);
			petals3 = RDClass.Vfx.ShowParticlePreset("petals3", -1f);
			RDClass.Vfx.SetSpriteMode(SpriteMode.Glow, Color.white.WithAlpha(0.6f), -1);
			game.rows[1].ent.Show(ShowAnimationType.InstantNoEffects);
			mBossCharacter = rows[1].ent.character;
			if (GC.twoPlayerMode)
			{
				mBossCharacter2 = rows[2].ent.character;
				mBossCharacter.ChangeCharacter(Character.SamuraiBossAlt);
				game.rows[2].ent.Show(ShowAnimationType.InstantNoEffects);
			}
			// Sets each particle system's playback time to 50 seconds so the petals are already
			// spread across the screen when they appear.
			petals1.time = 50f;
			petals2.time = 50f;
			petals3.time = 50f;
			OnBeatClassic(1, 1);
			mBossCharacter.PlayExpression("neutral");
			if (GC.twoPlayerMode)
			{
				mBossCharacter2.PlayExpression("neutral");
			}
			if (Narration.IsEnabled)
			{
				// The connect cue for row 2 is offset by half a crotchet after row 1's, so the two
				// cues can be heard apart.
				conductor.PlayBeatInCrotchets("sndPatientConnect", 0f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, rows[1].rowSoundPanAdjustedFor2P);
				if (GC.twoPlayerMode)
				{
					conductor.PlayBeatInCrotchets("sndPatientConnect", 0.5f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, rows[2].rowSoundPanAdjustedFor2P);
				}
			}
			break;
		}
		// Bars 20 to 23 are a cutscene: the pre-cutscene state is set here and OffBeat stops row
		// 1's beats until bar 24 turns them back on.
		case 20:
			game.gameState = GameState.HandmodePreCutscene;
			OffBeat(1);
			break;
		case 24:
			game.gameState = GameState.Handmode;
			OnBeat(1);
			break;
		// Row sounds are silent for bar 25 only. Bar 26 restores the bar 1 sound, volume and pitch
		// settings.
		case 25:
			rows[1].rowSound = null;
			if (GC.twoPlayerMode)
			{
				rows[2].rowSound = null;
			}
			break;
		case 26:
			rows[1].rowSound = "sndShaker";
			if (GC.twoPlayerMode)
			{
				rows[2].rowSound = "sndShaker";
			}
			rows[1].rowSoundVolMultiplier = 0.25f;
			if (GC.twoPlayerMode)
			{
				rows[2].rowSoundVolMultiplier = 0.25f;
				rows[2].rowSoundMinPitch = 1.3f;
				rows[2].rowSoundMaxPitch = 1.3f;
			}
			break;
		case 29:
			OffBeat(1);
			break;
		// At 360 BPM a crotchet lasts 60/360 ≈ 0.167 s, so the 10-crotchet bar 33 takes about 1.67
		// s and the 7-crotchet bars from 34 about 1.17 s. The visual beat length multiplier is 2
		// here.
		case 33:
			conductor.SetBPM(360f);
			conductor.visualBeatLengthMultiplier = 2f;
			conductor.crotchetsPerBar = 10;
			break;
		case 34:
			conductor.crotchetsPerBar = 7;
			break;
		// Row 1's beats start again here; bar 66 stops them.
		case 41:
			OnBeatClassic(2, 1, 0f, 1f);
			break;
		case 66:
			OffBeat(2);
			break;
		// A 9-crotchet bar; afterwards the conductor is directed to bar 166. No branch in this
		// class handles bars 70 to 165.
		case 69:
			conductor.crotchetsPerBar = 9;
			conductor.barNumberToGo = 166;
			break;
		case 49:
		case 166:
		case 182:
			break;
		}
		// Final phase at 180 BPM in 4-crotchet bars. One beat is added every 3.5 crotchets: bar
		// 166 gets beats at 0 and 3.5, bar 167 at 3 (absolute 7), bar 168 at 2.5 (10.5), and so on
		// down to 0.5. Bar 173 restarts the pattern at 0 and 3.5, so it repeats every 7 bars (28
		// crotchets, 8 beats).
		if (conductor.barNumber == 166)
		{
			conductor.SetBPM(180f);
			conductor.crotchetsPerBar = 4;
			conductor.visualBeatLengthMultiplier = 1f;
			SetPossessed(2);
			game.gameState = GameState.Handmode;
			AddBeat(1);
			AddBeat(1, 3.5f);
		}
		if (conductor.barNumber == 167)
		{
			AddBeat(1, 3f);
		}
		if (conductor.barNumber == 168)
		{
			AddBeat(1, 2.5f);
		}
		if (conductor.barNumber == 169)
		{
			AddBeat(1, 2f);
		}
		if (conductor.barNumber == 170)
		{
			AddBeat(1, 1.5f);
		}
		if (conductor.barNumber == 171)
		{
			AddBeat(1, 1f);
		}
		if (conductor.barNumber == 172)
		{
			AddBeat(1, 0.5f);
		}
		if (conductor.barNumber == 173)
		{
			AddBeat(1);
			AddBeat(1, 3.5f);
		}
		if (conductor.barNumber == 174)
		{
			AddBeat(1, 3f);
		}
		if (conductor.barNumber == 175)
		{
			AddBeat(1, 2.5f);
		}
		if (conductor.barNumber == 176)
		{
			AddBeat(1, 2f);
		}
		if (conductor.barNumber == 177)
		{
			AddBeat(1, 1.5f);
		}
		if (conductor.barNumber == 178)
		{
			AddBeat(1, 1f);
		}
		if (conductor.barNumber == 179)
		{
			AddBeat(1, 0.5f);
		}
		if (conductor.barNumber == 180)
		{
			AddBeat(1);
			AddBeat(1, 3.5f);
		}
		if (conductor.barNumber == 181)
		{
			AddBeat(1, 3f);
		}
		// Disconnect cues are spaced half a crotchet apart, like the connect cues at bar 4.
		if (conductor.barNumber == 182 && Narration.IsEnabled)
		{
			conductor.PlayBeatInCrotchets("sndPatientDisconnect", 2.5f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, rows[1].rowSoundPanAdjustedFor2P);
			if (GC.twoPlayerMode)
			{
				conductor.PlayBeatInCrotchets("sndPatientDisconnect", 3f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, rows[2].rowSoundPanAdjustedFor2P);
			}
		}
	}

	/// <summary>
	/// Runs the per-bar visual and story events. Every bar first updates the number flashing
	/// between bars 41 and 49.
	/// </summary>
	public override void actions()
	{
		// The stutter cache is cleared every bar, even after a failure, before the failedLevel
		// check.
		if (stutter != null)
		{
			stutter.ClearStutterCache();
		}
		if (failedLevel)
		{
			return;
		}
		NumberFlashingOnAction();
		switch (conductor.barNumber)
		{
		// First attempt: the glitching stage title plays and hasGlitched is set. Retries instead
		// scrub straight to bar 4 at a random beat between 0.2 and 2.7, skipping the glitch intro.
		case 1:
			room0.showTextAboveBeatboxes = true;
			room0.stutter.enabled = true;
			game.gameState = GameState.Cutscene;
			mBackgrounds.Add(mDayBackground);
			if (!hasGlitchedBefore)
			{
				mBossStageText.Play(1f, 1f, 1f);
				hasGlitched = true;
			}
			else
			{
				scrExecuteOnCertainBeat.Add(delegate
				{
					conductor.ScrubToBarNumNoCoroutine(4);
				}, 0.2f + UnityEngine.Random.value * 2.5f);
			}
			numberOfTries++;
			break;
		// The first attempt gets 13 quarter-beat stutters. The 13 spoken glitch notifications at
		// beats 0.25 to 3.25 run on every attempt. At beat 2 the scroll and matrix alpha freeze.
		case 2:
			mGreenTrees.FadeIn(4f * conductor.crotchet);
			if (!hasGlitchedBefore)
			{
				stutter.AddStutter(0.25f, 0.25f, 0.25f, 13, stutterTrain: false, 1);
			}
			for (int i = 0; i < 13; i++)
			{
				scrExecuteOnCertainBeat.Add(delegate
				{
					Narration.Say(RDString.Get("status.bossStageGlitch"), NarrationCategory.Notification, true);
				}, 0.25f * (float)(i + 1));
			}
			scrExecuteOnCertainBeat.Add(delegate
			{
				RDClass.Vfx.scrollYMultiplier = 0f;
				matrixVolTracker.enabled = false;
			}, 2f);
			break;
		case 3:
			// First attempt: at beat 3.25 the pause menu is closed, pausing is allowed again,
			// bloom is turned off and the indicators, overlay and stage text are hidden. Retries
			// invert the screen and play the rewind effect instead.
			if (!hasGlitchedBefore)
			{
				scrExecuteOnCertainBeat.Add(delegate
				{
					if (game.pauseMenu.showing)
					{
						game.pauseMenu.Hide();
					}
					scnGame.pauseBlocked = false;
					VideoBloom component = tkCam.GetComponent<VideoBloom>();
					printe("disabling bloom");
					component.enabled = false;
					game.activityIndicator.gameObject.SetActive(value: false);
					game.activityIndicatorPivot.gameObject.SetActive(value: false);
					game.frontOfAllOverlay.gameObject.SetActive(value: false);
					mBossStageText.gameObject.SetActive(value: false);
				}, 3.25f);
			}
			else
			{
				RDClass.Vfx.invertScreen = true;
				SetVHSRewindEffect(on: true);
			}
			AddObstruction(1, 3.5f, 0.5f);
			break;
		// Undoes the bar 2 and bar 3 glitch state, switches to the night scene and unpauses the
		// conductor.
		case 4:
			RDClass.Vfx.invertScreen = false;
			RDClass.Vfx.scrollYMultiplier = 1f;
			matrixVolTracker.enabled = true;
			SetVHSRewindEffect(on: false);
			SetBgStyle(2);
			game.gameState = GameState.Handmode;
			game.handControllerOnTop.SetHandsInFront(inFront: false);
			scrConductor.instance.Pause(pause: false);
			if (!game.reducedFlash)
			{
				RDClass.Vfx.Flash();
			}
			mBackgrounds.Add(mCat);
			mBackgrounds.Add(mPetals);
			// A second volume tracker drives the pagoda lights' alpha, but only while their object
			// is active.
			scrVolumeTracker.Add(delegate(float x)
			{
				if (mPagodaLights.gameObject.activeSelf)
				{
					mPagodaLights.SetAlpha(x);
				}
			}, 0f, 7f);
			// Both pagoda sprites are anchored at their lower-right corner, and that corner is
			// placed half the screen width right and half the height down from the parent's
			// origin.
			mPagoda.tiledSprite.anchor = tk2dBaseSprite.Anchor.LowerRight;
			mPagodaLights.tiledSprite.anchor = tk2dBaseSprite.Anchor.LowerRight;
			Vector3 localPosition = new Vector3(RDClass.Vfx.RDWidth * 0.5f, (0f - RDClass.Vfx.RDHeight) * 0.5f, 2f);
			mPagoda.transform.localPosition = localPosition;
			mPagodaLights.transform.localPosition = localPosition;
			// Six pulses per bar at beats 0, 0.5, 1, 2, 2.75 and 3. The stronger 1.1 pulses fall
			// on beats 1 and 3.
			PulseOnEveryBar(1.03f, 0.1f, 0f);
			PulseOnEveryBar(1.03f, 0.1f, 0.5f);
			PulseOnEveryBar(1.1f, 0.25f, 1f);
			PulseOnEveryBar(1.03f, 0.1f, 2f);
			PulseOnEveryBar(1.03f, 0.05f, 2.75f);
			PulseOnEveryBar(1.1f, 0.25f, 3f);
			Narration.NarrateRowInfo(rows[1], NarrateInfoType.Connect);
			// Row 2's connect narration waits half a beat so it does not overlap row 1's.
			if (GC.twoPlayerMode)
			{
				scrExecuteOnCertainBeat.Add(delegate
				{
					Narration.NarrateRowInfo(rows[2], NarrateInfoType.Connect);
				}, 0.5f);
			}
			break;
		case 5:
			room0.wavyRows = true;
			break;
		// Headspin idle for the boss plus stutters at beats 1 and 3. The second stutter repeats a
		// quarter-beat slice twice.
		case 7:
			SetPossessed(1);
			stutter.AddStutter(1f, 1f, 0.16666667f, 3, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.25f, 2, stutterTrain: false);
			break;
		case 8:
			// Read here, while the boss row is visible, for the bar 31 spotlight.
			heartCenter = rows[1].ent.heart.xGlobal;
			stutter.AddStutter(2.5f, 2.5f, 0.16666667f, 3, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.125f, 8, stutterTrain: false);
			NarrateDescription("InsomniacHard.desc2");
			break;
		case 9:
			stutter.AddStutter(1f, 1f, 0.25f, 4, stutterTrain: false);
			stutter.AddStutter(3.75f, 3f, 0.25f, 1, stutterTrain: false);
			break;
		case 10:
			stutter.AddStutter(1f, 1f, 0.25f, 4, stutterTrain: false);
			stutter.AddStutter(2f, 2f, 0.25f, 4, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.25f, 4, stutterTrain: false);
			break;
		case 11:
			stutter.AddStutter(2f, 2f, 0.25f, 4, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.16666667f, 6, stutterTrain: false);
			break;
		case 12:
			room0.showTextAboveBeatboxes = false;
			stutter.AddStutter(1f, 1f, 0.25f, 4, stutterTrain: false);
			NarrateDescription("InsomniacHard.desc3");
			break;
		case 13:
			stutter.AddStutter(1.75f, 1f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.25f, 1f, 0.25f, 1, stutterTrain: false);
			break;
		case 14:
			stutter.AddStutter(1.75f, 1f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.25f, 1f, 0.25f, 1, stutterTrain: false);
			break;
		case 15:
			stutter.AddStutter(1.75f, 1f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.25f, 1f, 0.25f, 1, stutterTrain: false);
			break;
		case 16:
			NarrateDescription("InsomniacHard.desc4");
			stutter.AddStutter(1f, 1f, 0.125f, 3, stutterTrain: false);
			stutter.AddStutter(2.5f, 2.5f, 0.125f, 4, stutterTrain: false);
			break;
		// Unless reduced flash is on, the screen is mirrored between beats 1.25 and 1.5. The
		// stutter sequence ends on beat 3.
		case 17:
			if (!game.reducedFlash)
			{
				scrExecuteOnCertainBeat.Add(delegate
				{
					RDClass.Vfx.SetFlipScreenX(newFlipScreenX: true);
				}, 1.25f);
				scrExecuteOnCertainBeat.Add(delegate
				{
					RDClass.Vfx.SetFlipScreenX(newFlipScreenX: false);
				}, 1.5f);
			}
			stutter.AddStutter(1.5f, 1.5f, 1f, 2, stutterTrain: false);
			stutter.EndStutterOnBeat(3f);
			break;
		case 18:
			stutter.AddStutter(0f, 0f, 0.75f, 2, stutterTrain: false);
			stutter.AddStutter(1f, 1f, 0.75f, 2, stutterTrain: false);
			stutter.AddStutter(2.5f, 2.5f, 0.125f, 4, stutterTrain: false);
			NarrateDescription("InsomniacHard.desc5");
			break;
		case 19:
			stutter.AddStutter(0f, 0f, 0.75f, 2, stutterTrain: false);
			stutter.AddStutter(1f, 1f, 0.75f, 2, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.25f, 4, stutterTrain: false);
			break;
		// End of phase one. The boss returns to a neutral idle, the interlude dialogue runs (fifth
		// try uses the alternate knot) and the pagoda pulses pause until bar 24.
		case 20:
			if (!game.reducedFlash)
			{
				RDClass.Vfx.Flash();
			}
			SetPossessed(0);
			mBossCharacter.PlayExpression("neutral");
			if (GC.twoPlayerMode)
			{
				mBossCharacter2.PlayExpression("neutral");
			}
			if (numberOfTries != 5)
			{
				ink.Run("Interlude");
			}
			else
			{
				ink.Run("InterludeAlt");
			}
			SetAllPulses(active: false);
			break;
		// Before phase two starts at bar 24, each row is healed to at least 3 and dead rows are
		// revived.
		case 22:
			game.HealRowsToMinimum(3f);
			game.ReviveDeadRows();
			break;
		case 24:
			SetAllPulses(active: true);
			game.gameState = GameState.Handmode;
			SetPossessed(1);
			stutter.AddStutter(1.5f, 1.25f, 0.125f, 1, stutterTrain: false);
			stutter.AddStutter(1.625f, 1.5f, 0.125f, 1, stutterTrain: false);
			stutter.AddStutter(2f, 1.75f, 0.125f, 1, stutterTrain: false);
			stutter.AddStutter(2.125f, 2f, 0.125f, 1, stutterTrain: false);
			break;
		// The single popup appears only while conductor.lastBarScrubbed is below 4, and is removed
		// at beat 3.
		case 25:
			if (conductor.lastBarScrubbed < 4)
			{
				game.ShowDistraction_OnePopup();
				scrExecuteOnCertainBeat.Add(delegate
				{
					game.KillDistraction_OnePopup();
				}, 3f);
			}
			stutter.AddStutter(3f, 3f, 0.25f, 4, stutterTrain: true);
			break;
		case 26:
			if (conductor.lastBarScrubbed < 4)
			{
				game.ShowDistraction_ManyPopups();
			}
			break;
		// The many-popup distraction is removed here whether or not bar 26 showed it. The rewind
		// effect runs from beat 3.5 until bar 28 turns it off.
		case 27:
			game.KillDistraction_ManyPopups();
			stutter.AddStutter(1f, 1f, 0.125f, 4, stutterTrain: false);
			stutter.AddStutter(2.5f, 2.5f, 0.125f, 4, stutterTrain: false);
			stutter.AddStutter(3.5f, 0f, 3.5f, 1, stutterTrain: false, -7);
			scrExecuteOnCertainBeat.Add(delegate
			{
				SetVHSRewindEffect(on: true);
			}, 3.5f);
			break;
		case 28:
			SetVHSRewindEffect(on: false);
			stutter.AddStutter(1f, 1f, 0.125f, 4, stutterTrain: false);
			stutter.AddStutter(2.5f, 2.5f, 0.125f, 4, stutterTrain: false);
			break;
		// StartInterlude switches to the black matrix scene in cutscene state.
		case 29:
			StartInterlude();
			NarrateDescription("InsomniacHard.desc6");
			break;
		case 30:
			scrExecuteOnCertainBeat.Add(delegate
			{
				scrConductor.PlayImmediately("sndBossVirusDie", 0.8f, RDUtils.GetMixerGroup("LevelCutscene"), RDTime.speed);
			}, 4.5f);
			break;
		// Spotlights the heart x stored at bar 8. Each heart is infected only if its row entity
		// still exists.
		case 31:
		{
			RDClass.Vfx.SpotlightFocusFromCenter(heartCenter, 0.7f, tweenEnter: true, RDUtils.GetMixerGroup("LevelCutscene"));
			NarrateDescription("InsomniacHard.desc7");
			if (rows[1].ent != null)
			{
				rows[1].ent.heart.Infect();
			}
			if (GC.twoPlayerMode && rows[2].ent != null)
			{
				rows[2].ent.heart.Infect();
			}
			break;
		}
		// Interlude2 starts on beat 4, and its finish callback returns control to the player.
		case 33:
			scrExecuteOnCertainBeat.Add(delegate
			{
				scrConductor.PlayImmediately("sndBossDisappear", 1f, RDUtils.GetMixerGroup("LevelCutscene"), RDTime.speed);
			}, 1f);
			if (!game.reducedFlash)
			{
				RDClass.Vfx.Flash(-1, 2f);
			}
			game.gameState = GameState.Cutscene;
			ink.RunOnBeat("Interlude2", delegate
			{
				game.gameState = GameState.Handmode;
			}, 4f);
			break;
		// Heal and revive again before phase three begins at bar 41.
		case 35:
			game.HealRowsToMinimum(3f);
			game.ReviveDeadRows();
			break;
		// Phase three HP is 29, doubled to 58 only when two players are alive. This differs from
		// Init, which doubles whenever GC.twoPlayerMode is set.
		case 41:
		{
			int maxHP = 29;
			if (GC.twoPlayerMode && game.playersAlive > 1)
			{
				maxHP *= 2;
			}
			hpController.bossHP.SetMaxHP(maxHP);
			room0.showTextAboveBeatboxes = false;
			game.gameState = GameState.Handmode;
			room0.wavyRows = true;
			RDClass.Vfx.SpotlightOpenAllTheWay(1f, playSound: false, RDUtils.GetMixerGroup("LevelCutscene"));
			break;
		}
		// A half-alpha noise obstruction from beat 6 for one beat.
		case 48:
			AddObstruction(2, 6f, 1f, 0.5f);
			break;
		// Hides the sky, starts infinite zoom, the VHS filter and double visual speed, and
		// reapplies the night scene.
		case 49:
			room0.showTextAboveBeatboxes = true;
			mSkyBackground.visible = false;
			if (!game.reducedFlash)
			{
				RDClass.Vfx.Flash();
			}
			RDClass.Vfx.infiniteZoom = true;
			SetVHSEffect(on: true);
			vhs.Calibrage = 0.35f;
			game.SetVisualSpeed(2f);
			SetBgStyle(2);
			NarrateDescription("InsomniacHard.desc8");
			break;
		case 57:
			if (!game.reducedFlash)
			{
				RDClass.Vfx.Flash();
			}
			game.SetVisualSpeed(3f);
			NarrateDescription("InsomniacHard.desc9");
			break;
		// Ends phase three: revives rows, drops zoom and VHS, plays the rewind effect at normal
		// speed, and hands control back after Interlude3.
		case 66:
			if (!game.reducedFlash)
			{
				RDClass.Vfx.Flash();
			}
			game.ReviveDeadRows();
			RDClass.Vfx.infiniteZoom = false;
			SetVHSEffect(on: false);
			SetVHSRewindEffect(on: true);
			game.SetVisualSpeed(1f);
			game.gameState = GameState.Cutscene;
			ink.Run("Interlude3", delegate
			{
				game.gameState = GameState.Handmode;
			});
			break;
		// In this 9-crotchet bar the overlay becomes fully opaque at beat 7.
		case 69:
			RDBaseDllDummy.printem("case 69");
			scrExecuteOnCertainBeat.Add(delegate
			{
				RDClass.Vfx.SetOverlayToAlpha(1f);
			}, 7f);
			break;
		// Start of the final phase. Boss HP is 19, or 38 with two living players. Petals hidden in
		// StartInterlude come back with time 200 so they start out spread.
		case 166:
		{
			RDBaseDllDummy.printem("all of this is happening");
			int maxHP = 19;
			if (GC.twoPlayerMode && game.playersAlive > 1)
			{
				maxHP *= 2;
			}
			hpController.bossHP.SetMaxHP(maxHP);
			room0.showTextAboveBeatboxes = false;
			petals1.gameObject.SetActive(value: true);
			petals2.gameObject.SetActive(value: true);
			petals3.gameObject.SetActive(value: true);
			petals1.time = 200f;
			petals2.time = 200f;
			petals3.time = 200f;
			SetPossessed(2);
			// Drops callbacks still queued from earlier bars before new ones are scheduled.
			scrExecuteOnCertainBeat.Clear();
			RDClass.Vfx.Flash();
			RDClass.Vfx.FadeIn(0f);
			ShowMainBackgrounds(on: true);
			// Removes every volume tracker, including the matrix and pagoda-light trackers, so the
			// matrix alpha is fixed at 1 and a new tracker drives vertical scroll.
			scrVolumeTracker.ClearAll();
			Background[] array2 = arrMatrix;
			foreach (Background background4 in array2)
			{
				background4.SetAlpha(1f);
			}
			scrVolumeTracker.Add(delegate(float s)
			{
				RDClass.Vfx.scrollYMultiplier = s;
			}, 0.1f, 2f);
			stutter.AddStutter(1f, 1f, 0.25f, 4, stutterTrain: false);
			game.SetVisualSpeed(2f);
			// The wave amplitude is multiplied each time this bar runs, not set to a fixed value.
			room0.wavyRowsAmplitude *= 2f;
			NarrateDescription("InsomniacHard.desc10");
			break;
		}
		case 167:
			stutter.AddStutter(1f, 1f, 0.125f, 2, stutterTrain: false);
			stutter.AddStutter(1.25f, 1f, 0.25f, 2, stutterTrain: false);
			stutter.AddStutter(2.5f, 1f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.75f, 1f, 0.125f, 2, stutterTrain: false);
			stutter.AddStutter(3.5f, 3f, 0.5f, 1, stutterTrain: false);
			break;
		case 168:
			stutter.AddStutter(0.5f, 0.5f, 0.083333336f, 3, stutterTrain: false);
			stutter.AddStutter(1f, 1f, 0.083333336f, 3, stutterTrain: false);
			stutter.AddStutter(1.75f, 1.75f, 0.083333336f, 3, stutterTrain: false);
			stutter.AddStutter(2.25f, 2.25f, 0.083333336f, 3, stutterTrain: false);
			break;
		case 169:
			stutter.AddStutter(0f, 0f, 0.25f, 8, stutterTrain: false);
			stutter.AddStutter(2f, 2f, 0.5f, 2, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.16666667f, 3, stutterTrain: false);
			AddObstruction(1, 3.5f, 0.5f);
			break;
		case 170:
			stutter.AddStutter(3f, 3f, 0.25f, 4, stutterTrain: false);
			break;
		case 171:
			stutter.AddStutter(1f, 1f, 0.0625f, 4, stutterTrain: false);
			stutter.AddStutter(1.25f, 1f, 0.083333336f, 3, stutterTrain: false);
			stutter.AddStutter(1.5f, 1f, 0.125f, 2, stutterTrain: false);
			stutter.AddStutter(1.75f, 1f, 0.25f, 3, stutterTrain: false);
			stutter.AddStutter(3.5f, 1f, 0.125f, 4, stutterTrain: false);
			break;
		case 172:
			stutter.AddStutter(0.5f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(1.25f, 0.75f, 0.75f, 1, stutterTrain: false);
			stutter.AddStutter(2f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.25f, 0.25f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.5f, 2.25f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.75f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(3.5f, 0f, 0.25f, 1, stutterTrain: false);
			break;
		case 173:
			stutter.AddStutter(2f, 2f, 0.25f, 4, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.25f, 2, stutterTrain: false);
			AddObstruction(1, 3.5f, 0.5f);
			SetVHSEffect(on: true);
			game.SetVisualSpeed(3f);
			NarrateDescription("InsomniacHard.desc11");
			break;
		case 174:
		case 175:
		case 178:
			stutter.AddStutter(1.25f, 0f, 0.5f, 1, stutterTrain: false);
			stutter.AddStutter(1.75f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2f, 0.75f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.25f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.75f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.5f, 2, stutterTrain: false);
			break;
		// Three noise obstructions. The middle one is added only when reduced flash is off.
		case 176:
			AddObstruction(2, 0.55f, 0.52000004f);
			if (!game.reducedFlash)
			{
				AddObstruction(2, 1.32f, 0.54999995f);
			}
			AddObstruction(2, 2.07f, 0.93000007f);
			break;
		case 177:
			stutter.AddStutter(1.25f, 0f, 0.5f, 1, stutterTrain: false);
			stutter.AddStutter(1.75f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2f, 0.75f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.25f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(2.75f, 0f, 0.25f, 1, stutterTrain: false);
			stutter.AddStutter(3f, 3f, 0.5f, 2, stutterTrain: false);
			AddObstruction(1, 3.5f, 0.5f);
			break;
		case 179:
			stutter.AddStutter(0.5f, 0f, 0.32000002f, 1, stutterTrain: false);
			stutter.AddStutter(0.8f, 0f, 0.2f, 1, stutterTrain: false);
			stutter.AddStutter(1f, 0.75f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(1.08f, 0f, 0.08f, 7, stutterTrain: false);
			stutter.AddStutter(1.64f, 0f, 0.16f, 1, stutterTrain: false);
			stutter.AddStutter(1.8f, 0f, 0.2f, 1, stutterTrain: false);
			stutter.AddStutter(0.5f, 0f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.08f, 0.8f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.16f, 1.4f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.24f, 2f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.48f, 2f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.56f, 1.8f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.64f, 1.6f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.72f, 0.8f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.8f, 0.3f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.88f, 0f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(3.47f, 0f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(3.56f, 0.5f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(3.63f, 1f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.72f, 1.5f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.8f, 2f, 0.08f, 1, stutterTrain: false);
			stutter.AddStutter(2.88f, 2.5f, 0.08f, 1, stutterTrain: false);
			break;
		// The VHS calibration rises in steps: 1 here, 2 at beat 3.5, then 3 at beat 3 of bar 181.
		// Unless reduced flash is on, every hit from here also flashes the screen.
		case 180:
			vhs.Calibrage = 1f;
			scrExecuteOnCertainBeat.Add(delegate
			{
				vhs.Calibrage = 2f;
			}, 3.5f);
			if (!game.reducedFlash)
			{
				scrExecuteOnHit.Add(delegate
				{
					RDClass.Vfx.Flash();
				}, HitType.Hit);
			}
			break;
		case 181:
			scrExecuteOnCertainBeat.Add(delegate
			{
				vhs.Calibrage = 3f;
			}, 3f);
			break;
		// Ends the fight: neutral boss idle, a longer flash, half visual speed, and the VHS
		// effects turned off at beat 3. Disconnect narration runs at 2.5 for row 1 and at 3 for
		// row 2.
		case 182:
		{
			SetPossessed(0);
			mBossCharacter.PlayExpression("neutral");
			if (GC.twoPlayerMode)
			{
				mBossCharacter2.PlayExpression("neutral");
			}
			if (!game.reducedFlash)
			{
				RDClass.Vfx.Flash(-1, 3f);
			}
			game.SetVisualSpeed(0.5f);
			scrExecuteOnCertainBeat.Add(delegate
			{
				Narration.NarrateRowInfo(rows[1], NarrateInfoType.Disconnect);
			}, 2.5f);
			scrExecuteOnCertainBeat.Add(delegate
			{
				SetVHSEffect(on: false);
				SetVHSRewindEffect(on: false);
				if (GC.twoPlayerMode)
				{
					Narration.NarrateRowInfo(rows[2], NarrateInfoType.Disconnect);
				}
			}, 3f);
			break;
		}
		case 185:
			game.DeleteRow(1, 0f);
			if (GC.twoPlayerMode)
			{
				// Row 2 exists only in two-player mode, so it is deleted only then.
				game.DeleteRow(2, 0f);
			}
			NarrateDescription("InsomniacHard.desc12");
			break;
		// Outro: pulses stop, the HP bar shows, and the night layers fade out over bars 187 to
		// 189.
		case 187:
			SetAllPulses(active: false);
			game.handControllerOnTop.Show(show: false);
			hpController.Show(show: true);
			RDClass.Vfx.BgColor(Color.black);
			scrVolumeTracker.ClearAll();
			mPagodaLights.FadeOut(1f);
			mPagoda.FadeOut(1f);
			break;
		case 188:
			mCat.FadeOut(1f);
			mBat.FadeOut(1f);
			break;
		case 189:
			mPetals.FadeOut(1f);
			mNightBackground.FadeOut(1f);
			break;
		// Exactly one exit path runs. A run with zero mistakes plays "Perfect" and leaves 2 s
		// after it ends; any other run leaves at bar 192 after 3 s.
		case 190:
			scrExecuteOnEveryBeat.Clear();
			rankscreen.AdvanceGameover(false);
			rankscreen.AdvanceGameover(false);
			if (game.mistakesManager.mistakes == 0f)
			{
				ink.Run("Perfect", delegate
				{
					rankscreen.ExitLevelAfterSeconds(2f);
				});
			}
			break;
		case 191:
			rankscreen.AdvanceGameover(false);
			break;
		case 192:
			if (game.mistakesManager.mistakes != 0f)
			{
				rankscreen.ExitLevelAfterSeconds(3f);
			}
			break;
		case 6:
		case 21:
		case 23:
		case 32:
		case 34:
		case 36:
		case 37:
		case 38:
		case 39:
		case 40:
		case 42:
		case 43:
		case 44:
		case 45:
		case 46:
		case 47:
		case 50:
		case 51:
		case 52:
		case 53:
		case 54:
		case 55:
		case 56:
		case 58:
		case 59:
		case 60:
		case 61:
		case 62:
		case 63:
		case 64:
		case 65:
		case 67:
		case 68:
		case 183:
		case 184:
		case 186:
			break;
		}
	}

	/// <summary>
	/// Between bars 41 and 48, which have 7 crotchets each, the numbers 1 to 7 flash one per beat.
	/// The 7 is cyan, and the room overlay flashes on it unless reduced flash is on. The 99-beat
	/// duration keeps the text up until bar 49 overwrites it with an empty string.
	/// </summary>
	public void NumberFlashingOnAction()
	{
		if (conductor.barNumber >= 41 && conductor.barNumber < 49)
		{
			int fontsize = 90;
			float duration = 99f;
			RDClass.Vfx.FlashTextUI("1", 0f, duration, fontsize);
			RDClass.Vfx.FlashTextUI("2", 1f, duration, fontsize);
			RDClass.Vfx.FlashTextUI("3", 2f, duration, fontsize);
			RDClass.Vfx.FlashTextUI("4", 3f, duration, fontsize);
			RDClass.Vfx.FlashTextUI("5", 4f, duration, fontsize);
			RDClass.Vfx.FlashTextUI("6", 5f, duration, fontsize);
			RDClass.Vfx.FlashTextUI("<color=cyan>7</color>", 6f, duration, fontsize);
			if (!game.reducedFlash)
			{
				scrExecuteOnCertainBeat.Add(delegate
				{
					RDClass.Vfx.GetRoomOverlay().Flash(0.25f, 0.5f);
				}, 6f);
			}
		}
		if (conductor.barNumber == 49)
		{
			RDClass.Vfx.FlashTextUI("", 0f, 0f, 40, overwrite: true);
		}
	}

	/// <summary>
	/// Moves into the black matrix scene used for bars 29 to 165. Bar 166's actions reverse it by
	/// reactivating the petals and main backgrounds.
	/// </summary>
	private void StartInterlude()
	{
		RDBaseDllDummy.printem("starting interlude");
		if (!game.reducedFlash)
		{
			RDClass.Vfx.Flash();
		}
		petals1.gameObject.SetActive(value: false);
		petals2.gameObject.SetActive(value: false);
		petals3.gameObject.SetActive(value: false);
		game.gameState = GameState.Cutscene;
		SetPossessed(0);
		mBossCharacter.PlayExpression("neutral");
		if (GC.twoPlayerMode)
		{
			mBossCharacter2.PlayExpression("neutral");
		}
		ShowMainBackgrounds(on: false);
		mSkyBackground.visible = true;
		tkCam.GetComponent<VideoBloom>().masterAmount = 0.35f;
		RDClass.Vfx.BgColor(Color.black);
		room0.wavyRows = false;
		ShowMatrixes(show: true);
	}

	/// <summary>
	/// Ends any stutter in progress on every mistake.
	/// </summary>
	public override void OnMistake(RowEntity ent = null)
	{
		stutter.EndCurrentStutter();
	}

	private void ShowMainBackgrounds(bool on)
	{
		foreach (Background mBackground in mBackgrounds)
		{
			mBackground.gameObject.SetActive(on);
		}
	}

	/// <summary>
	/// Shows a full-screen obstruction from playbeat for length crotchets. Type 1 is the glitch
	/// sprite at the given alpha, type 2 is noise at the given alpha, and type 3 is noise that
	/// ignores alpha and fades from 0 to 1 over two crotchets.
	/// </summary>
	public void AddObstruction(int type, float playbeat, float length, float alpha = 1f)
	{
		float fadeInCrotchets = 0f;
		Background obstruction = null;
		if (type == 1)
		{
			obstruction = RDClass.Vfx.fxGlitch;
		}
		else if (type == 2)
		{
			obstruction = RDClass.Vfx.fxNoise;
		}
		else if (type == 3)
		{
			obstruction = RDClass.Vfx.fxNoise;
			// DOFade takes seconds, so at 160 BPM (crotchet 0.375 s) the fade lasts 0.75 s.
			fadeInCrotchets = conductor.crotchet * 2f;
		}
		else
		{
			print("error NOT implemented");
		}
		if (fadeInCrotchets != 0f)
		{
			obstruction.SetAlpha(0f);
			obstruction.tiledSprite.DOFade(1f, fadeInCrotchets);
		}
		else
		{
			obstruction.SetAlpha(alpha);
		}
		scrExecuteOnCertainBeat.Add(delegate
		{
			obstruction.visible = true;
		}, playbeat);
		// A negative playbeat can't schedule the hide on a beat, so the hide uses a real-time
		// delay of length × crotchet seconds. For example, at 180 BPM with length 1 the sprite
		// hides after about 0.333 s.
		if (playbeat >= 0f)
		{
			scrExecuteOnCertainBeat.Add(delegate
			{
				obstruction.visible = false;
			}, playbeat + length);
		}
		else
		{
			DOVirtual.DelayedCall(length * conductor.crotchet, delegate
			{
				obstruction.visible = false;
			});
		}
	}

	/// <summary>
	/// Handles losing. The level is saved as not finished, overlays and distractions are cleared,
	/// and failedLevel stops further preactions and actions. A timed sequence follows, then the
	/// level exits. Returns true.
	/// </summary>
	public override bool FailLevel(RowEntity ent)
	{
		Persistence.SetLevelRank(game.levelIdentifier, Rank.NotFinished, playerChoice: false, saveToFile: true);
		RDClass.Vfx.fxGlitch.visible = false;
		RDClass.Vfx.fxNoise.visible = false;
		game.KillDistraction_ManyPopups();
		game.KillDistraction_OnePopup();
		failedLevel = true;
		RDClass.Vfx.Flash();
		RDClass.Vfx.ShakeCam(30, 20);
		if (RDClass.Vfx.infiniteZoom)
		{
			print("just show as simple screen");
			RDClass.Vfx.garveRixArmy.JustShowASimpleScreen();
		}
		room0.wavyRows = false;
		game.frontOfAllOverlay.gameObject.SetActive(value: false);
		SetVHSRewindEffect(on: false);
		SetVHSEffect(on: false);
		// Switches the boss animators to run independently of time scale so their animations keep
		// advancing.
		mBossCharacter.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.IndependentOfTimeScale;
		if (GC.twoPlayerMode)
		{
			mBossCharacter2.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.IndependentOfTimeScale;
		}
		// Timeline after failing: heart cracks at 2 s, spotlight on the boss at 3 s, game-over
		// expression at 5 s, restart text and dialogue at 8 s.
		DOVirtual.DelayedCall(2f, delegate
		{
			ent.heart.DoFinalCrack();
			ent.heart.transform.Rotate2D(0f, moveRightSprite: false);
		});
		DOVirtual.DelayedCall(3f, delegate
		{
			RDClass.Vfx.SpotlightFocusFromCenter(mBossCharacter.transform.position.x, 0.5f, tweenEnter: true, RDUtils.GetMixerGroup("FeedbackSoundsParent"), 1.4f);
		});
		DOVirtual.DelayedCall(5f, delegate
		{
			mBossCharacter.PlayExpression("gameover");
			if (mBossCharacter2 != null)
			{
				mBossCharacter2.PlayExpression("gameover");
			}
		});
		DOVirtual.DelayedCall(8f, delegate
		{
			game.statusText.Show("status.bossFailRestart");
			// The dialogue knot depends on the failing bar: 30 or below gives GameOver0, 31 to 100
			// gives GameOver1, and above 100 (the final phase) gives GameOverClose.
			string text = "GameOver0";
			if (conductor.barNumber > 30)
			{
				text = "GameOver1";
			}
			if (conductor.barNumber > 100)
			{
				text = "GameOverClose";
			}
			ink.Run(text, delegate
			{
				AddObstruction(1, -1f, 1f);
				scrConductor.PlayImmediately("sndNoiseMed", 0.5f);
				rankscreen.ExitLevelAfterSeconds(0.3f);
			});
		});
		// Clears the periodic beats, which include the pagoda pulses.
		scrExecuteOnPeriodicBeat.Clear();
		return true;
	}

	private void QuitLevel()
	{
		rankscreen.ExitLevelAfterSeconds(1f);
	}

	private void SetVHSEffect(bool on)
	{
		vhs.enabled = on;
	}

	/// <summary>
	/// With reduced flash on, this neither enables nor disables the rewind filter.
	/// </summary>
	private void SetVHSRewindEffect(bool on)
	{
		if (!game.reducedFlash)
		{
			vhsRewind.enabled = on;
		}
	}

	/// <summary>
	/// 1 selects the headspin idle, 2 selects headspin2, and any other value falls back to neutral.
	/// Both boss characters get the same idle in two-player mode.
	/// </summary>
	private void SetPossessed(int possessed)
	{
		string text = "neutral";
		if (possessed == 1)
		{
			text = "headspin";
		}
		else if (possessed == 2)
		{
			text = "headspin2";
		}
		mBossCharacter.neutralAnimName = text;
		if (GC.twoPlayerMode)
		{
			mBossCharacter2.neutralAnimName = text;
		}
	}

	/// <summary>
	/// The period is conductor.crotchetsPerBar read at call time; at bar 4 that is 4 crotchets.
	/// Beat is the offset within that period.
	/// </summary>
	private void PulseOnEveryBar(float pulseScale, float pulseLength, float beat)
	{
		scrExecuteOnPeriodicBeat item = scrExecuteOnPeriodicBeat.Add(delegate
		{
			PulsePagoda(pulseScale, pulseLength);
		}, conductor.crotchetsPerBar, beat);
		mPagodaPulses.Add(item);
	}

	private void PulsePagoda(float s, float pulseLength)
	{
		// The scale is squared, so 1.03 gives about 1.061 and 1.1 gives 1.21. DOKill stops an
		// earlier pulse's tween before the sprite snaps up and eases back to 1 over pulseLength.
		s = Mathf.Pow(s, 2f);
		Vector3 localScale = new Vector3(s, s, 1f);
		mPagoda.transform.localScale = localScale;
		mPagoda.transform.DOKill();
		mPagoda.transform.DOScale(Vector3.one, pulseLength);
		mPagodaLights.transform.localScale = localScale;
		mPagodaLights.transform.DOKill();
		mPagodaLights.transform.DOScale(Vector3.one, pulseLength);
	}

	private void SetAllPulses(bool active)
	{
		foreach (scrExecuteOnPeriodicBeat mPagodaPulse in mPagodaPulses)
		{
			mPagodaPulse.active = active;
		}
	}

	/// <summary>
	/// Gives 32 units of warning budget before the base handling, then shows the low-health text at
	/// once.
	/// </summary>
	public override void OnEnterLowHealth()
	{
		LowHealthBeepCounter = 32;
		base.OnEnterLowHealth();
		RDClass.Vfx.FlashTextUIInstant("<color=red>LOW HEALTH</color>\n", 32);
	}

	public override void OnExitLowHealth()
	{
		base.OnExitLowHealth();
		RDClass.Vfx.FlashTextUIInstant("", 32);
	}

	/// <summary>
	/// Called before each bar while health is low. In bars 4–19 and 24–28 two beeps play on beats 0
	/// and 2. In bars 41–65 they play on beats 0 and 4, with text only from bar 50. Bars 166–182
	/// use a custom beep pattern. Other bars just clear the text.
	/// </summary>
	public override void OnLowHealthEveryPrebar()
	{
		if (LowHealthBeepCounter == 0)
		{
			RDClass.Vfx.FlashTextUI("", 0f, 0f, 40);
			return;
		}
		int barNumber = conductor.barNumber;
		bool flag = false;
		int num = 4;
		LowHealthBeepCustomPlayed = false;
		float gainmultiplier = 1f;
		if (barNumber >= 4 && barNumber < 20)
		{
			conductor.PlayBeatInCrotchets("sndLowHealthDA", 0f, gainmultiplier);
			conductor.PlayBeatInCrotchets("sndLowHealthDA", 2f, gainmultiplier);
			flag = true;
		}
		else if (barNumber >= 24 && barNumber < 29)
		{
			conductor.PlayBeatInCrotchets("sndLowHealthDA", 0f, gainmultiplier);
			conductor.PlayBeatInCrotchets("sndLowHealthDA", 2f, gainmultiplier);
			flag = true;
		}
		else if (barNumber >= 41 && barNumber < 66)
		{
			conductor.PlayBeatInCrotchets("sndLowHealthDA", 0f, gainmultiplier);
			conductor.PlayBeatInCrotchets("sndLowHealthDA", 4f, gainmultiplier);
			if (barNumber >= 50)
			{
				flag = true;
			}
		}
		else if (barNumber >= 166 && barNumber <= 182)
		{
			// Each custom beep subtracts 1 instead of 4 per bar. Entering at bar 166 with 32, the
			// counts 5, 4, 5, 4, 5, 4, 5 use up exactly 32 by the end of bar 172.
			flag = true;
			num = 1;
			if (barNumber == 166)
			{
				LowHealthBeep("sndLowHealthE", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3.5f, gainmultiplier);
			}
			if (barNumber == 167)
			{
				LowHealthBeep("sndLowHealthB", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3f, gainmultiplier);
			}
			if (barNumber == 168)
			{
				LowHealthBeep("sndLowHealthB", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3.5f, gainmultiplier);
			}
			if (barNumber == 169)
			{
				LowHealthBeep("sndLowHealthE", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3f, gainmultiplier);
			}
			if (barNumber == 170)
			{
				LowHealthBeep("sndLowHealthE", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3.5f, gainmultiplier);
			}
			if (barNumber == 171)
			{
				LowHealthBeep("sndLowHealthB", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3f, gainmultiplier);
			}
			if (barNumber == 172)
			{
				LowHealthBeep("sndLowHealthB", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3.5f, gainmultiplier);
			}
			if (barNumber == 173)
			{
				LowHealthBeep("sndLowHealthE", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3.5f, gainmultiplier);
			}
			if (barNumber == 174)
			{
				LowHealthBeep("sndLowHealthB", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3f, gainmultiplier);
			}
			if (barNumber == 175)
			{
				LowHealthBeep("sndLowHealthB", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3.5f, gainmultiplier);
			}
			if (barNumber == 176)
			{
				LowHealthBeep("sndLowHealthE", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3f, gainmultiplier);
			}
			if (barNumber == 177)
			{
				LowHealthBeep("sndLowHealthE", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3.5f, gainmultiplier);
			}
			if (barNumber == 178)
			{
				LowHealthBeep("sndLowHealthB", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3f, gainmultiplier);
			}
			if (barNumber == 179)
			{
				LowHealthBeep("sndLowHealthB", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3.5f, gainmultiplier);
			}
			if (barNumber == 180)
			{
				LowHealthBeep("sndLowHealthE", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 2f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 3f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3.5f, gainmultiplier);
			}
			if (barNumber == 181)
			{
				LowHealthBeep("sndLowHealthB", 0.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2.5f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 3f, gainmultiplier);
			}
			if (barNumber == 182)
			{
				LowHealthBeep("sndLowHealthB", 0f, gainmultiplier);
				LowHealthBeep("sndLowHealthE", 1f, gainmultiplier);
				LowHealthBeep("sndLowHealthB", 2f, gainmultiplier);
			}
		}
		// Custom beeps already flashed text and adjusted the counter, so the generic warning below
		// is skipped.
		if (LowHealthBeepCustomPlayed)
		{
			return;
		}
		string text = RDString.Get("status.lowHealth");
		if (flag)
		{
			// Four red text flashes, one per beat, with a darker red one a quarter beat after
			// each. That costs 4 per bar, so 32 lasts 8 bars.
			for (int i = 0; i < 4; i++)
			{
				RDClass.Vfx.FlashTextUI("<color=red>" + text + "</color>\n", 0f + (float)i, 0f, 32);
				RDClass.Vfx.FlashTextUI("<color=#d23131ff>" + text + "</color>\n", 0.25f + (float)i, 0f, 32);
				NarrateLowHealth(0f + (float)i);
			}
		}
		else
		{
			RDClass.Vfx.FlashTextUI("", 0f, 0f, 40);
		}
		if (flag)
		{
			LowHealthBeepCounter -= num;
		}
	}

	/// <summary>
	/// Schedules one beep on the low-health mixer group at the given crotchet of the bar. The text
	/// is red for the E sound and darker red for the B sound. It also marks the bar as custom and
	/// spends 1 from the counter.
	/// </summary>
	private void LowHealthBeep(string soundfile, float crotchet, float gainmultiplier)
	{
		conductor.PlayBeatInCrotchets(soundfile, crotchet, gainmultiplier, RDUtils.GetMixerGroup("LowHealthBeeps"));
		string text = RDString.Get("status.lowHealth");
		if (soundfile == "sndLowHealthE")
		{
			RDClass.Vfx.FlashTextUI("<color=red>" + text + "</color>\n", crotchet, 0f, 32);
			NarrateLowHealth(crotchet);
		}
		if (soundfile == "sndLowHealthB")
		{
			RDClass.Vfx.FlashTextUI("<color=#d23131ff>" + text + "</color>\n", crotchet, 0f, 32);
			NarrateLowHealth(crotchet);
		}
		LowHealthBeepCustomPlayed = true;
		LowHealthBeepCounter--;
	}

	/// <summary>
	/// Only the first call per level instance schedules speech, at the given crotchet. Later calls
	/// do nothing.
	/// </summary>
	private void NarrateLowHealth(float crotchet)
	{
		if (!narratedLowHealth)
		{
			scrExecuteOnCertainBeat.Add(delegate
			{
				Narration.Say(RDString.Get("status.lowHealth"), NarrationCategory.Notification, false);
			}, crotchet);
			narratedLowHealth = true;
		}
	}

	/// <summary>
	/// Each hit damages the boss HP bar according to its hit type.
	/// </summary>
	public override void OnHit(HitType hitType, Beat beat = null)
	{
		hpController.bossHP.DealDamage(hitType);
	}
}
