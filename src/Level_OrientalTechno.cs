/*
 * Drives one rhythm level bar by bar: Init sets the song and level flags, LoadBigAssets loads the
 * ward and space backdrops, and preactions and actions each switch on conductor.barNumber.
 * preactions builds the rows and schedules beats and sounds, while actions runs the matching
 * visuals. State is shared through fields: bar 1 records row 1's start height for
 * PlaceSamuraiInTechnoWard, bar 12 creates the particle list that bars 13 and 30 reuse, and
 * ShowSpaceBackground(true) creates fallingStars, which ShowSpaceBackground(false) then hides.
 * Timed effects are registered with scrExecuteOnCertainBeat or scrExecuteOnEveryHB rather than run
 * at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using RDLevelEditor;
using UnityEngine;

public class Level_OrientalTechno : LevelBase
{
	public Level_OrientalTechno(RDLevelEditor.RDLevelData data) : base(data)
	{
	}

	public override void Init()
	{
		// PlayMusic in bar 1 reads songsUsed[0].
		base.songsUsed = new string[] { "sndOrientalTechno" };
		base.heartExplodeType = HeartExplodeType.Instant;
		base.isOneRowButNotBoss = true;
		base.hideHandsAfterStart = true;
	}

	/// <summary>
	/// Loads and places the ward, then registers a Hit callback that restarts every lantern tail
	/// animation from frame 0 on each hit. It yields once after loading the space background.
	/// </summary>
	public override IEnumerator LoadBigAssets()
	{
		samuraiWard = LoadLevelAsset<RDSamuraiWard>();
		samuraiWard.transform.localPosition = new Vector3(176f, 99f, 0f);
		scrExecuteOnHit.Add(delegate()
		{
			foreach (tk2dSpriteAnimator tk2dSpriteAnimator in samuraiWard.lanternTails)
			{
				tk2dSpriteAnimator.PlayFromFrame(0);
			}
		}, HitType.Hit, true, false, -1, true);
		spaceBackground = LoadLevelAsset<RDSpaceBackground>();
		yield return null;
		yield break;
	}

	/// <summary>
	/// The door coroutine runs on its own while this loop blends row shader colors from the *0 to
	/// the *1 set over 0.4 s, with t = i / 0.4; at i = 0.2, t is 0.5 and the colors sit halfway.
	/// The loop exits before t reaches 1, so the final frame stops just short of the end colors.
	/// ShowSpaceBackground(false) later writes the exact *1 values.
	/// </summary>
	private IEnumerator OpenDoors()
	{
		game.StartCoroutine(samuraiWard.OpenDoors(true, false, true));
		float duration = 0.4f;
		for (float i = 0f; i < duration; i += Time.deltaTime)
		{
			float t = i / duration;
			Color c = Color.Lerp(gc.techno_additive0, gc.techno_additive1, t);
			Color c2 = Color.Lerp(gc.techno_overlay0, gc.techno_overlay1, t);
			Color c3 = Color.Lerp(gc.techno_glow0, gc.techno_glow1, t);
			foreach (Row row in game.rows)
			{
				RowEntity rowEntity = row.ent;
				if (!(rowEntity == null))
				{
					rowEntity.shaderDataSource = rowEntity;
					rowEntity.shaderData.additiveColor = c;
					rowEntity.shaderData.overlayColor = c2;
					rowEntity.shaderData.borderColor = c3;
				}
			}
			yield return null;
		}
		yield break;
	}

	public override void preactions()
	{
		RDClass.Vfx.debugText = "Bar: " + this.conductor.barNumber.ToString();
		switch (this.conductor.barNumber)
		{
		case 1:
			// The tempo is set before PlayMusic starts the song.
			this.conductor.SetBPM(200.095f, true);
			base.PlayMusic(this.songsUsed[0]);
			this.game.shadowRowStyle = ShadowRowStyle.HostToShadowIf2P;
			this.game.MakeRow(RowType.Classic, 1, 1f, Character.Samurai, RDPlayer.P1, RDPlayer.P1, 2, false, 0, true, null, null, true);
			// In two-player mode row 1 becomes SamuraiBlue, and row 2 becomes SamuraiPirate while
			// IsHalloweenWeek is true; in single-player, row 1 takes SamuraiPirate instead.
			// rows[2] is read only under twoPlayerMode here.
			if (GC.twoPlayerMode)
			{
				base.ChangeCharacter("SamuraiBlue", 1);
				if (RDBase.IsHalloweenWeek())
				{
					base.ChangeCharacter("SamuraiPirate", 2);
				}
			}
			else if (RDBase.IsHalloweenWeek())
			{
				base.ChangeCharacter("SamuraiPirate", 1);
			}
			this.game.rows[1].rowSoundVolMultiplier = 1f;
			this.game.rows[1].rowCountingVoiceEnabled = true;
			this.game.rows[1].SetCountingSounds(CountingVoiceSource.JyiCountFast, 1f);
			if (GC.twoPlayerMode)
			{
				this.game.rows[2].rowSoundVolMultiplier = 1f;
				this.game.rows[2].rowCountingVoiceEnabled = true;
				this.game.rows[2].SetCountingSounds(CountingVoiceSource.IanCountFast, 1f);
			}
			foreach (Row row in this.game.rows)
			{
				RowEntity rowEntity = row.ent;
				if (!(rowEntity == null))
				{
					rowEntity.SetAdditiveColor(this.gc.techno_additive0);
					rowEntity.SetOverlayColor(this.gc.techno_overlay0);
				}
			}
			// Must run before PlaceSamuraiInTechnoWard, which offsets both rows from this stored
			// height; later calls reuse the same value, so rows return to the same spots.
			this.row1StartY = this.rowEnt1.y;
			this.PlaceSamuraiInTechnoWard();
			RDClass.Vfx.BgColor(Color.black, 0);
			base.SetHandsAdditiveColor(0, this.gc.techno_additive0);
			base.SetHandsOverlayColor(0, this.gc.techno_overlay0);
			break;
		case 2:
		case 3:
			break;
		case 4:
			if (Narration.IsEnabled)
			{
				// Connect cues play at crotchet 0 for row 1 and crotchet 4 for row 2, each panned
				// for its own row. The actions bar 4 narration uses the same timing.
				this.conductor.PlayBeatInCrotchets("sndPatientConnect", 0f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, this.game.rows[1].rowSoundPanAdjustedFor2P);
			}
			if (Narration.IsEnabled && GC.twoPlayerMode)
			{
				this.conductor.PlayBeatInCrotchets("sndPatientConnect", 4f, 1f, RDUtils.GetMixerGroup("CuesoundsParent"), 1f, this.game.rows[2].rowSoundPanAdjustedFor2P);
			}
			break;
		case 5:
			base.OnBeatClassic(1, 1, 0f, 1f, 1, SwingBeatType.Normal, false, 0f);
			break;
		case 6:
			break;
		case 7:
		case 11:
			// Bars 7/8 and 11/12 repeat one pattern: a beat on 7 in the first bar, then OffBeat
			// and a beat on 3 in the next.
			base.AddBeat(1, 7f, 0.5f, SwingBeatType.Normal, 0f, 0f);
			break;
		case 8:
		case 12:
			base.OffBeat(1);
			base.AddBeat(1, 3f, 0.5f, SwingBeatType.Normal, 0f, 0f);
			break;
		case 9:
			base.OnBeat(1);
			break;
		case 10:
			break;
		case 13:
			LEDSign.status = "";
			LEDSign.showMarginError = false;
			// Counting voices switch off here for row 1, and for row 2 in two-player mode.
			this.game.rows[1].rowCountingVoiceEnabled = false;
			if (GC.twoPlayerMode)
			{
				this.game.rows[2].rowCountingVoiceEnabled = false;
			}
			base.OnBeatClassic(2, 1, 0f, 0.5f, 1, SwingBeatType.Normal, false, 0f);
			base.OnBeatClassic(3, 1, 4f, 0.5f, 1, SwingBeatType.Normal, false, 0f);
			break;
		// Bars 25–32 are handled in this nested switch; bars 14–24 and 30 do nothing in
		// preactions.
		default:
			switch (this.conductor.barNumber)
			{
			case 25:
			case 26:
			case 27:
				if (this.conductor.barNumber == 25)
				{
					if (GC.twoPlayerMode)
					{
						// Row 2 switches to sndChuck in bar 25 and back to sndKick in bar 28.
						this.game.rows[2].rowSound = "sndChuck";
					}
					base.OffBeat(2);
					base.OffBeat(3);
				}
				this.game.AddBeat(1, 0f, 0.5f, SwingBeatType.Normal, 0f, 0f, 7, null);
				// In two-player mode the 4.5 beat goes to row 2, splitting each bar between
				// players; otherwise both beats land on row 1.
				this.game.AddBeat(GC.twoPlayerMode ? 2 : 1, 4.5f, 0.5f, SwingBeatType.Normal, 0f, 0f, 7, null);
				break;
			case 28:
				if (GC.twoPlayerMode)
				{
					this.game.rows[2].rowSound = "sndKick";
				}
				base.AddBeat(1, 3.5f, 0.5f, SwingBeatType.Normal, 0f, 0f);
				base.AddBeat(1, 7.5f, 0.5f, SwingBeatType.Normal, 0f, 0f);
				// The scroll multipliers compound. The three callbacks, at 6.5 in bar 28 and at
				// 2.5 and 6.5 in bar 29, leave X at 1.2³ ≈ 1.728 and Y at 1.4³ = 2.744 times their
				// earlier values. actions bar 1 resets only X to 1. The flash is skipped under
				// reducedFlash.
				scrExecuteOnCertainBeat.Add(delegate()
				{
					if (!this.game.reducedFlash)
					{
						RDClass.Vfx.Flash(-1, 0.5f, 1f);
					}
					RDClass.Vfx.scrollXMultiplier *= 1.2f;
					RDClass.Vfx.scrollYMultiplier *= 1.4f;
				}, 6.5f, null, false, false, LevelEventType.None);
				break;
			case 29:
				scrExecuteOnCertainBeat.Add(delegate()
				{
					if (!this.game.reducedFlash)
					{
						RDClass.Vfx.Flash(-1, 0.5f, 1f);
					}
					RDClass.Vfx.scrollXMultiplier *= 1.2f;
					RDClass.Vfx.scrollYMultiplier *= 1.4f;
				}, 2.5f, null, false, false, LevelEventType.None);
				scrExecuteOnCertainBeat.Add(delegate()
				{
					if (!this.game.reducedFlash)
					{
						RDClass.Vfx.Flash(-1, 0.5f, 1f);
					}
					RDClass.Vfx.scrollXMultiplier *= 1.2f;
					RDClass.Vfx.scrollYMultiplier *= 1.4f;
				}, 6.5f, null, false, false, LevelEventType.None);
				base.AddBeat(1, 3.5f, 0.5f, SwingBeatType.Normal, 0f, 0f);
				break;
			case 31:
				scrExecuteOnEveryHB.Add(new Action(this.BeatShake), -1);
				base.AddBeat(1, 1f, 0.5f, SwingBeatType.Normal, 0f, 0f);
				this.game.DeleteRow(1, 6f, true, false);
				break;
			case 32:
				base.OffBeat(1);
				break;
			}
			break;
		}
	}

	/// <summary>
	/// Ramps pixelate.time from 0 to 8 over time, then back to 0 over time / 2.5, then disables the
	/// effect. Bar 12 passes two crotchets, so a 0.3 s crotchet gives 0.6 s up and 0.24 s down.
	/// Both loops step by the deltaTime captured on the first frame.
	/// </summary>
	private IEnumerator PixelateAnimation(float time)
	{
		RDImageEffectPixelate pixelate = RDClass.Vfx.hudCamera.GetComponent<RDImageEffectPixelate>();
		pixelate.referenceCamera = RDClass.Vfx.hudCamera;
		float delta = Time.deltaTime;
		pixelate.enabled = true;
		for (float t = 0f; t < time; t += delta)
		{
			pixelate.time = Mathf.Lerp(0f, 8f, t / time);
			yield return null;
		}
		float time2 = time / 2.5f;
		for (float t = 0f; t < time2; t += delta)
		{
			pixelate.time = Mathf.Lerp(8f, 0f, t / time2);
			yield return null;
		}
		pixelate.enabled = false;
		yield break;
	}

	public override void actions()
	{
		switch (this.conductor.barNumber)
		{
		case 1:
			RDClass.Vfx.scrollXMultiplier = 1f;
			Camera camera = this.room0.camera;
			// Depths −2 and −1 relative to room0's camera make the space cameras render before it.
			// mainCam draws into room0's target texture, and starsCam draws into room1's.
			this.spaceBackground.mainCam.depth = camera.depth - 2f;
			this.spaceBackground.mainCam.targetTexture = camera.targetTexture;
			this.spaceBackground.starsCam.depth = camera.depth - 1f;
			this.spaceBackground.starsCam.targetTexture = this.room1.camera.targetTexture;
			this.game.handControllerOnTop.Show(false, false, false, false, false);
			this.samuraiWard.ShowLanterns();
			base.NarrateDescription("OrientalTechno.desc1");
			return;
		case 2:
		case 5:
		case 6:
		case 7:
		case 10:
		case 11:
		case 22:
		case 23:
		case 24:
		case 26:
		case 29:
			return;
		case 3:
			this.game.statusText.SetStatusText(RDString.Get("status.hitOnSeventhBeat"), null, 4f, true, false);
			this.game.handController0.SlideIn(1f);
			return;
		case 4:
			// Row 2's connect narration is delayed to beat 4, matching the cue sounds scheduled in
			// preactions bar 4.
			Narration.NarrateRowInfo(this.rows[1], NarrateInfoType.Connect, false, false, null, false, RDPlayer.AutoDetect, new int?(-1));
			this.game.statusText.SetStatusText(RDString.Get("OrientalTechno.statusStart"), null, 4f, true, false);
			scrExecuteOnCertainBeat.Add(delegate()
			{
				Narration.NarrateRowInfo(this.rows[2], NarrateInfoType.Connect, false, false, null, false, RDPlayer.AutoDetect, new int?(-1));
			}, 4f, null, false, false, LevelEventType.None);
			return;
		case 8:
			scrExecuteOnCertainBeat.Add(delegate()
			{
				this.game.StartCoroutine(this.OpenDoors());
			}, this.gc.techno_openDoorsBeat, null, false, false, LevelEventType.None);
			return;
		case 9:
			if (!this.game.reducedFlash)
			{
				RDClass.Vfx.Flash(-1, 0.5f, 1f);
			}
			base.NarrateDescription("OrientalTechno.desc2");
			return;
		case 12:
			scrExecuteOnCertainBeat.Add(delegate()
			{
				// The targets 250 and 231 keep the rows 19 units apart, the same gap as
				// PlaceSamuraiInTechnoWard's −30 and −49 offsets.
				this.rowEnt1.transform.DOLocalMoveY(250f, this.gc.techno_rowFlyDuration, true).SetEase(this.gc.techno_rowFlyEase);
				if (GC.twoPlayerMode)
				{
					this.rowEnt2.transform.DOLocalMoveY(231f, this.gc.techno_rowFlyDuration, true).SetEase(this.gc.techno_rowFlyEase);
				}
				base.NarrateDescription("OrientalTechno.desc3");
			}, this.gc.techno_rowFlyBeat, null, false, false, LevelEventType.None);
			scrExecuteOnCertainBeat.Add(delegate()
			{
				float time = this.conductor.crotchet * 2f;
				this.game.StartCoroutine(this.PixelateAnimation(time));
			}, 6f, null, false, false, LevelEventType.None);
			// Six streams use i % 3 to pick assets 0, 1 and 2 twice. Indexes 3–5 start from the
			// right, so each asset enters from both sides. The pairs 0/3, 1/4 and 2/5 share speeds
			// of 100, 90 and 140.
			List<RDParticleSystem> list = new List<RDParticleSystem>();
			for (int i = 0; i < 6; i++)
			{
				scrVfxControl vfx = RDClass.Vfx;
				string name = "OrientalTechno/" + (i % 3).ToString();
				RDParticleSystem rdparticleSystem = vfx.SpawnParticles(name, 0, null, null, 150f);
				rdparticleSystem.durationBetweenSpawns = 5f;
				rdparticleSystem.angularSpeed = new Range(10f, 18f);
				rdparticleSystem.scale = new Range(0.5f, 1.5f);
				rdparticleSystem.parallaxPower = 1.2f;
				rdparticleSystem.startFromRight = (i > 2);
				rdparticleSystem.StartStream(-1f, 0);
				list.Add(rdparticleSystem);
				rdparticleSystem.negativeSortingOrder = true;
				rdparticleSystem.sortingLayer = RDSortingLayer.Background.ToString();
			}
			list[0].baseSpeed = (list[3].baseSpeed = 100f);
			list[1].baseSpeed = (list[4].baseSpeed = 90f);
			list[2].baseSpeed = (list[5].baseSpeed = 140f);
			// Kept for ShowSpaceBackground, SetBackgroundScrollingSpeed and bar 30, which indexes
			// entries 0–5.
			this.mParticleSystems = list;
			foreach (RDParticleSystem rdparticleSystem2 in this.mParticleSystems)
			{
				rdparticleSystem2.gameObject.SetActive(true);
			}
			return;
		case 13:
			// Switches to the space scene and halves visual speed. Bars 25, 27 and 28 then set
			// speed to 0.25, 0.5 and 1.
			this.ShowSpaceBackground(true);
			if (!this.game.reducedFlash)
			{
				RDClass.Vfx.Flash(-1, 0.5f, 1f);
			}
			this.game.SetVisualSpeed(0.5f);
			base.NarrateDescription("OrientalTechno.desc4");
			return;
		case 21:
			base.NarrateDescription("OrientalTechno.desc5");
			return;
		case 25:
			this.game.SetVisualSpeed(0.25f);
			return;
		case 27:
			this.game.SetVisualSpeed(0.5f);
			return;
		case 28:
			this.game.SetVisualSpeed(1f);
			return;
		case 30:
			scrExecuteOnCertainBeat.Add(delegate()
			{
				RDClass.Vfx.FadeOut(2f, -1);
			}, 2f, null, false, false, LevelEventType.None);
			scrExecuteOnCertainBeat.Add(delegate()
			{
				// Stops and clears all six streams and drops their base speed to 20 just before
				// bar 31 hides them.
				for (int j = 0; j < 6; j++)
				{
					this.mParticleSystems[j].StopStream();
					this.mParticleSystems[j].KillAllParticles();
					this.mParticleSystems[j].baseSpeed = 20f;
				}
				this.game.SetVisualSpeed(0.5f);
				base.NarrateDescription("OrientalTechno.desc6");
			}, 7f, null, false, false, LevelEventType.None);
			return;
		case 31:
			// Back to the ward scene, with a quick fade-in that undoes the bar 30 fade-out.
			this.ShowSpaceBackground(false);
			RDClass.Vfx.FadeIn(0.2f, -1);
			return;
		case 32:
			RDClass.Vfx.BgColor(Color.black, 0);
			// Bars 32, 33 and 34 each advance the game-over screen one step.
			this.rankscreen.AdvanceGameover(false);
			return;
		case 33:
			this.rankscreen.AdvanceGameover(false);
			return;
		case 34:
			this.rankscreen.AdvanceGameover(false);
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Picks a random palette entry other than the current one, so consecutive half-beats never
	/// repeat a color.
	/// </summary>
	private void CycleFallingStarsColor()
	{
		uint[] array = new uint[]
		{
			4291189578u,
			4291198794u,
			4283090599u,
			4283081414u,
			4283070918u,
			4283058886u,
			4285745862u,
			4288039622u,
			4290136774u,
			4291185316u,
			4291185279u
		};
		int num = this.currentCycleColorID;
		// Rerolls until the index changes, which needs at least two entries. currentCycleColorID
		// starts at 0, so index 0 is excluded on the first call.
		while (this.currentCycleColorID == num)
		{
			this.currentCycleColorID = Mathf.FloorToInt(UnityEngine.Random.value * (float)array.Length);
		}
		this.fallingStars.SetColor(RDUtils.ARGBToColor(array[this.currentCycleColorID]));
	}

	/// <summary>
	/// Abs makes a negative speed act like its magnitude on every stream.
	/// </summary>
	private void SetBackgroundScrollingSpeed(float speed)
	{
		foreach (RDParticleSystem rdparticleSystem in this.mParticleSystems)
		{
			rdparticleSystem.speedMultiplier = Mathf.Abs(speed);
		}
	}

	/// <summary>
	/// true swaps the ward for the particle and star scene, drops and then tweens the rows, and
	/// clears their tint; false restores the ward colors and positions. The false branch reads
	/// fallingStars, so true must have run first.
	/// </summary>
	private void ShowSpaceBackground(bool visible)
	{
		this.samuraiWard.gameObject.SetActive(!visible);
		this.room0.wavyRows = visible;
		this.mParticleSystems.ForEach(delegate(RDParticleSystem ps)
		{
			ps.gameObject.SetActive(visible);
		});
		this.game.handController0.Show(visible, false, false, false, false);
		if (visible)
		{
			RDClass.Vfx.SetBloomParams(0.19f, 3.52f, 50f, 1058401023u, VideoBloom.BlendingMode.Screen, -1);
			// Rows start centered at −200, ±21 in two-player mode, i.e. 179 and 221. At
			// techno_rowFly2Beat the tween moves the shared local rowsCenter to RDHeight / 2, and
			// OnUpdate re-applies the offsets each frame.
			float rowsCenter = -200f;
			float rowOffset = 21f;
			if (GC.twoPlayerMode)
			{
				// customPosition is cleared and rows are re-laid out before the manual LocalMoveY
				// calls, which then override the layout height.
				this.rowEnt1.customPosition = false;
				this.rowEnt2.customPosition = false;
				this.room0.RepositionRowsAndStrips(true);
				this.rowEnt1.transform.LocalMoveY(rowsCenter + rowOffset);
				this.rowEnt2.transform.LocalMoveY(rowsCenter - rowOffset);
			}
			else
			{
				this.rowEnt1.customPosition = false;
				this.rowEnt1.transform.LocalMoveY(rowsCenter);
			}
			scrExecuteOnCertainBeat.Add(delegate()
			{
				TweenerCore<float, float, FloatOptions> tween = DOTween.To(() => rowsCenter, delegate(float r)
				{
					rowsCenter = r;
				}, RDClass.Vfx.RDHeight / 2f, this.gc.techno_rowFly2Duration).SetEase(this.gc.techno_rowFly2Ease);
				if (GC.twoPlayerMode)
				{
					tween.OnUpdate(delegate
					{
						this.rowEnt1.transform.LocalMoveY(rowsCenter + rowOffset);
						this.rowEnt2.transform.LocalMoveY(rowsCenter - rowOffset);
					});
					return;
				}
				tween.OnUpdate(delegate
				{
					this.rowEnt1.transform.LocalMoveY(rowsCenter);
				});
			}, this.gc.techno_rowFly2Beat, null, false, false, LevelEventType.None);
			RDClass.Vfx.BgColor(Color.black, 0);
			foreach (Row row in this.game.rows)
			{
				RowEntity rowEntity = row.ent;
				if (!(rowEntity == null))
				{
					rowEntity.SetAdditiveColor(Color.clear);
					rowEntity.SetOverlayColor(Color.clear);
					rowEntity.SetBorderColor(Color.white.WithAlpha(0.8f), false, 1f);
				}
			}
			base.SetHandsAdditiveColor(0, Color.clear);
			base.SetHandsOverlayColor(0, Color.clear);
			base.SetHandsBorderColor(0, 1f, 1f, 1f, 0.8f, 0);
			this.room0.wavyRowsFrequency = 5.0010004f;
			// The camera clears depth only, so whatever was drawn earlier in the frame, here the
			// space cameras, stays visible behind it. The false branch restores SolidColor.
			this.tkCam.clearFlags = CameraClearFlags.Depth;
			// Each true call creates a new background and adds another every-half-beat color
			// callback.
			this.fallingStars = RDClass.Vfx.AddBg("OrientalTechno/4", -1f, -2f, false, 0);
			scrExecuteOnEveryHB.Add(delegate()
			{
				this.CycleFallingStarsColor();
			}, -1);
			return;
		}
		// Same bloom call with the second value set to 0 instead of 3.52.
		RDClass.Vfx.SetBloomParams(0.19f, 0f, 50f, 1058401023u, VideoBloom.BlendingMode.Screen, -1);
		this.PlaceSamuraiInTechnoWard();
		RDClass.Vfx.BgColor(Color.black, 0);
		foreach (Row row2 in this.game.rows)
		{
			RowEntity rowEntity2 = row2.ent;
			if (!(rowEntity2 == null))
			{
				// These are the exact end colors of the OpenDoors fade.
				rowEntity2.shaderDataSource = rowEntity2;
				rowEntity2.shaderData.additiveColor = this.gc.techno_additive1;
				rowEntity2.shaderData.overlayColor = this.gc.techno_overlay1;
				rowEntity2.shaderData.borderColor = this.gc.techno_glow1;
			}
		}
		this.tkCam.clearFlags = CameraClearFlags.SolidColor;
		this.fallingStars.visible = false;
	}

	/// <summary>
	/// Places row 1 at 30 below the recorded start and row 2 at 49 below; with row1StartY = 100
	/// they go to 70 and 51. customPosition marks both as placed by hand.
	/// </summary>
	private void PlaceSamuraiInTechnoWard()
	{
		this.rowEnt1.Reposition((int)(this.row1StartY - 30f), true);
		this.rowEnt1.customPosition = true;
		if (GC.twoPlayerMode)
		{
			this.rowEnt2.Reposition((int)(this.row1StartY - 49f), true);
			this.rowEnt2.customPosition = true;
			this.room0.RepositionRowsAndStrips(true);
		}
	}

	/// <summary>
	/// Created by ShowSpaceBackground(true) and hidden by ShowSpaceBackground(false).
	/// </summary>
	private Background fallingStars;

	/// <summary>
	/// Six streams, filled in bar 12.
	/// </summary>
	private List<RDParticleSystem> mParticleSystems;

	private RDSpaceBackground spaceBackground;

	/// <summary>
	/// Row 1's height at bar 1, the base for PlaceSamuraiInTechnoWard.
	/// </summary>
	private float row1StartY;

	public RDSamuraiWard samuraiWard;

	/// <summary>
	/// Index into CycleFallingStarsColor's palette of the current star color.
	/// </summary>
	private int currentCycleColorID;
}
