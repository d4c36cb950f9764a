/*
 * Runs a boss level with cup-throwing and baseball set pieces, a boss HP bar and a custom failure
 * sequence. On bar 1, preactions caches the rows and scenery components and registers a miss
 * handler. On each bar it creates cups or baseballs for that bar's beats when the matching flag is
 * set. OnHit passes each hit result to the cup code and the stadium, and to the boss HP while
 * dealBossDamage is set. Cups live in two per-beat dictionaries: SetupCup fills them, HitCup
 * replaces a cup's flight, and DestroyCup removes the cup. The other public methods tween scenery,
 * swap rooftop layers and throw or return a special ball.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDTools;
using UnityEngine;

public class Level_AthleteFinale : LevelBase
{
	private RDBossStageText bossText;
	/// <summary>
	/// Set as the boss's maximum HP on bar 1.
	/// </summary>
	public int notesCount = 29;
	public bool samuraiHittingCups;
	public bool hittingBaseballs;
	private Row nicoleRow;
	private Row samuraiRow;
	private Row samuraiRowP2;
	private Row luckyRow;
	private Row luckyRowP2;
	private RDCoffeeShop coffeeShop;
	private RDAthleteWard stadium;
	private GameObject cupPrefab;
	private const string DialogueFile = "diaAthleteFinale";
	private HPBarController hpController;
	private bool dealBossDamage;
	private const int sortingOrderOffset = 10;
	/// <summary>
	/// Holds each cup under the beat it belongs to, from the moment SetupCup clones it until
	/// DestroyCup removes it.
	/// </summary>
	private Dictionary<Beat, Transform> cupDict = new Dictionary<Beat, Transform>();
	/// <summary>
	/// A beat's sequence is added only when its scheduled throw fires, so a cup can be in cupDict
	/// before it has an entry here.
	/// </summary>
	private Dictionary<Beat, Sequence> cupSeqDict = new Dictionary<Beat, Sequence>();

	public Level_AthleteFinale(RDLevelEditor.RDLevelData data) : base(data) {
	}
	
	public override void Init() {
		checkpointBarsDesc = new[] {71};
		// Start and end bar pairs, listed from latest to earliest like checkpointBarsDesc.
		cutsceneBarsDesc = new [] {(199, 222), (133, 160), (71, 99)};
		songsUsed = new[] {"sndDDS"};
		game.barToSkipToOnSlash = 151;
		hpController = game.hpController;
		ink.Load(DialogueFile);
	}

	public override IEnumerator LoadBigAssets() {
		if (game.currentLevel == null) {
			RDClassDll.printem("current level is null!");
		}
		// Twenty-five misses crack the heart until bar 199, where actions raises this to 999.
		missesToCrackHeart = 25;
		levelType = LevelType.Boss;
		bossActNum = 5;
		SetUpFlashMarginFeedback(RowType.Oneshot, 1, false);
		bossText = LoadLevelAsset<RDBossStageText>();
		bossText.transform.localPosition = new Vector3(3000f + RDClass.Vfx.RDWidth * 0.5f, RDClass.Vfx.RDHeight * 0.5f, 20f);
		yield return null;
	}
	
	/// <summary>
	/// Marks the level unfinished and returns true. It clears periodic beat actions, hides all
	/// sprites and rows, and runs FailLevel-tagged events right away. The rest is staged on
	/// unscaled delays: the final heart crack at 2 s, a spotlight on the main character at 3 s,
	/// then restart text and game-over dialogue at 5 s.
	/// </summary>
	public override bool FailLevel(RowEntity ent)
	{
		Persistence.SetLevelRank(game.levelIdentifier, Rank.NotFinished, false, true);
		scrChar mainCharacter = rowEnt0.character;
		failedLevel = true;
		RDClass.Vfx.KillFlashTextUIAnimations();
		mainCharacter.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.Animation;
		DOVirtual.DelayedCall(2f, delegate()
		{
			ent.heart.DoFinalCrack();
			ent.heart.transform.Rotate2D(0f, false);
		}, true);
		DOVirtual.DelayedCall(3f, delegate()
		{
			RDClass.Vfx.SpotlightFocusFromCenter((mainCharacter).transform.position.x, 0.5f, true, RDUtils.GetMixerGroup("FeedbackSoundsParent"), 1f);
		}, true);
		DOVirtual.DelayedCall(5f, delegate()
		{
			game.statusText.Show("status.bossFailRestart", true);
			GameOverBarInfo item = new GameOverBarInfo(-1, new int[] { 1, 1, 1, 1 });
			GameOverBarInfo item2 = new GameOverBarInfo(99, new int[] { 1, 1, 1, 1 });
			GameOverBarInfo item3 = new GameOverBarInfo(151, new int[] { 1, 1, 1, 1 });
			GameOverBarInfo item4 = new GameOverBarInfo(185, new int[] { 1, 1, 1, 1 });
			// The bar -1 entry is passed apart from the list of bars 99, 151 and 185, and all four
			// carry the same four-entry array.
			List<GameOverBarInfo> barsToShake = new List<GameOverBarInfo> { item2, item3, item4 };
			PlayGameOverDialogue(barsToShake, item, "GameOver");
		}, true);
		scrExecuteOnPeriodicBeat.Clear();
		HideEntities();
		RunEventsWithTag("FailLevel", -1f);
		return true;
	}

	private void HideEntities() {
		foreach (CustomSprite sprite in sprites.Values) {
			sprite.gameObject.SetActive(false);
		}
		foreach (Row row in game.rows) {
			row.ent.Hide();
		}
	}

	/// <summary>
	/// Bar 1 runs the one-time setup below. Cups and baseballs are prepared each bar only while
	/// their flags are on.
	/// </summary>
	public override void preactions() {
		int bar = conductor.barNumber;
		if (bar == 1) {
			// Fixed row indices: 10 is the thrower, 1 and 3 are the samurai rows for players 1 and
			// 2, and 0 and 2 are the lucky rows for players 1 and 2.
			nicoleRow = game.rows[10];
			samuraiRow = game.rows[1];
			samuraiRowP2 = game.rows[3];
			luckyRow = game.rows[0];
			luckyRowP2 = game.rows[2];
			coffeeShop = game.rooms[0].coffeeShop.GetComponent<RDCoffeeShop>();
			stadium = game.rooms[0].athleteWard.GetComponent<RDAthleteWard>();
			ShowEdega(true);
			// prepare character rendering
			Renderer nicoleRend = nicoleRow.ent.character.GetComponent<MeshRenderer>();
			nicoleRend.sortingLayerName = "Background";
			nicoleRend.sortingOrder = 5;
			// prepare cup
			cupPrefab = coffeeShop.cups_4[0].gameObject;
			SpeedTrail cupTrail = cupPrefab.gameObject.AddComponent<SpeedTrail>();
			cupTrail.length = 10;
			cupTrail.enabled = false;
			// finale
			hpController.bossHP.SetMaxHP(notesCount);
			// On any miss the lucky row cracks and the samurai row heals by mistakeWeight,
			// mirrored on the P2 rows in two-player mode. From bar 163, with weight 2, each miss
			// moves both by 2.
			scrExecuteOnHit.Add(() => {
				luckyRow.ent.CrackAdvance(mistakeWeight);
				samuraiRow.ent.Heal(mistakeWeight);
				if (GC.twoPlayerMode) {
					luckyRowP2.ent.CrackAdvance(mistakeWeight);
					samuraiRowP2.ent.Heal(mistakeWeight);
				}
			}, HitType.AnyMiss, true, false, 1, true);
		}
		if (samuraiHittingCups) {
			PrepareCups(bar);
		}
		if (hittingBaseballs) {
			stadium.PrepareBaseballs(bar);
		}
	}

	/// <summary>
	/// Boss damage is on for bars 163–182 and 193–198, with misses weighted 2 in both spans. Bar
	/// 199 turns damage off and raises missesToCrackHeart to 999, leaving mistakeWeight at 2.
	/// </summary>
	public override void actions() {
		if (conductor.barNumber == 163) {
			dealBossDamage = true;
			mistakeWeight = 2;
		}

		if (conductor.barNumber == 183) {
			dealBossDamage = false;
			mistakeWeight = 1;
		}

		if (conductor.barNumber == 193) {
			dealBossDamage = true;
			mistakeWeight = 2;
		}

		if (conductor.barNumber == 199) {
			dealBossDamage = false;
			missesToCrackHeart = 999f;
		}
	}

	public override void OnHit(HitType hitType, Beat beat = null)
	{
		HitCup(hitType, beat);
		stadium.HitBaseball(hitType, beat);
		if (dealBossDamage) {
			hpController.bossHP.DealDamage(hitType);
		}
	}

	public void ShowBossText(float enterSpeed, float waitSpeed, float exitSpeed) {
		// While scrubbing, the text is deactivated instead of played.
		if (!conductor.isScrubbing) {
			bossText.gameObject.SetActive(true);
			bossText.SetColor(Color.white);
			bossText.Play(1f, 1f, 1f);
		} else {
			bossText.gameObject.SetActive(false);
		}
	}

	public void MoveSky(int room, float y, float durBeats, string easeStr) {
		// Converts the beat length, counted from the current beat, into seconds. Enum.Parse throws
		// on an unknown ease name. The skyscraper and roof methods below follow the same pattern.
		float durTime = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
		Ease ease = Enum.Parse<Ease>(easeStr);
		game.rooms[room].rooftop.GetComponent<RDRooftop>().TweenSky(y, durTime, ease);
	}
	
	public void MoveSkyscrapers(int room, float y, float durBeats, string easeStr) {
		float durTime = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
		Ease ease = Enum.Parse<Ease>(easeStr);
		game.rooms[room].rooftop.GetComponent<RDRooftop>().TweenSkyscraper(y, durTime, ease);
	}
	
	public void MoveRooftop(int room, float y, float durBeats, string easeStr) {
		float durTime = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
		Ease ease = Enum.Parse<Ease>(easeStr);
		game.rooms[room].rooftop.GetComponent<RDRooftop>().TweenRoof(y, durTime, ease);
	}

	/// <summary>
	/// Set by the first RooftopTransition call so the autumn reset runs only once for the whole
	/// level, not once per room.
	/// </summary>
	private bool startedRooftopTransition;
	public void RooftopTransition(int room, int step) {
		RDRooftop rooftop = game.rooms[room].rooftop.GetComponent<RDRooftop>();
		// The first call shows the autumn parent with all three autumn layers hidden, so steps 0,
		// 1 and 2 swap sky, skyscrapers and roof one at a time. Step 3 shows all six layers, and
		// any other step changes nothing further.
		if (!startedRooftopTransition) {
			rooftop.autumnParent.SetActive(true);
			rooftop.autumnSky.gameObject.SetActive(false);
			rooftop.autumnSkyscrapers.gameObject.SetActive(false);
			rooftop.autumnRoof.gameObject.SetActive(false);
			startedRooftopTransition = true;
		}
		switch (step) {
			default:
				break;
			case 0:
				rooftop.summerSky.gameObject.SetActive(false);
				rooftop.autumnSky.gameObject.SetActive(true);
				break;
			case 1:
				rooftop.summerSkyscrapers.gameObject.SetActive(false);
				rooftop.autumnSkyscrapers.gameObject.SetActive(true);
				break;
			case 2:
				rooftop.summerRoof.gameObject.SetActive(false);
				rooftop.autumnRoof.gameObject.SetActive(true);
				break;
			case 3:
				rooftop.summerSky.gameObject.SetActive(true);
				rooftop.summerSkyscrapers.gameObject.SetActive(true);
				rooftop.summerRoof.gameObject.SetActive(true);
				rooftop.autumnSky.gameObject.SetActive(true);
				rooftop.autumnSkyscrapers.gameObject.SetActive(true);
				rooftop.autumnRoof.gameObject.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// Only a Hit on a beat that has both a cup and a sequence launches the cup. The cup snaps to
	/// 26, 5 from the hitting samurai, then flies linearly to 360, 200 plus up to 40 on x and z
	/// while spinning −2880° (eight turns). The landing sequence is killed first without
	/// completing, so only this flight's end destroys the cup.
	/// </summary>
	private void HitCup(HitType hittype, Beat beat) {
		if (hittype != HitType.Hit) {
			return;
		}
		if (!cupDict.TryGetValue(beat, out Transform cup)) {
			return;
		}
		if (!cupSeqDict.ContainsKey(beat)) {
			return;
		}
		// In two-player mode a beat on samuraiRowP2 launches the cup from the second samurai;
		// every other beat uses samuraiRow.
		Row targetRow = GC.twoPlayerMode && beat.rowID == samuraiRowP2.id ? samuraiRowP2 : samuraiRow;
		Vector3 samuraiPos = targetRow.ent.transform.position + new Vector3(26f, 5f);
		Vector3 randomOffset = new Vector3(UnityEngine.Random.Range(0f, 40f), 0f, UnityEngine.Random.Range(0f, 40f));
		Vector3 cupTargetPos = new Vector3(360, 200) + randomOffset;
		float cupZRot = -2880f;
		// At RDTime.speed 2 this gives 0.25 s, which the move then scales by game.visualSpeed.
		float cupDuration = 0.5f / RDTime.speed;
		cup.position = samuraiPos;
		cup.GetComponent<SpeedTrail>().enabled = true;
		cupSeqDict[beat].Kill();
		cupSeqDict[beat] = DG.Tweening.DOTween.Sequence()
			.Append(cup.DOMove(cupTargetPos, cupDuration * game.visualSpeed)
				.SetEase(Ease.Linear))
			.Join(cup.DORotate(Vector3.forward * cupZRot, cupDuration, RotateMode.LocalAxisAdd)
				.SetEase(Ease.Linear))
			.OnComplete(() => {
				DestroyCup(beat);
			});
	}

	/// <summary>
	/// Gives a cup to every hittable oneshot in this bar. In two-player mode, only beats on either
	/// samurai row get one.
	/// </summary>
	private void PrepareCups(int bar) {
		foreach (Beat beat in game.beats) {
			if (beat is BeatOneshot oneshot) {
				if (oneshot.bar == bar && !oneshot.unhittable) {
					if (!GC.twoPlayerMode) {
						SetupCup(oneshot, false); // if 1p, only player 1 should throw a cup at all
					} else if (beat.rowID == samuraiRow.id) {
						SetupCup(oneshot, false); // if 2p, player 1 plays as Samurai under these circumstances
					} else if (beat.rowID == samuraiRowP2.id) {
						SetupCup(oneshot, true); // if 2p, player 2 plays as Samurai under these circumstances
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Clones the cup hidden, then schedules the throw at chakTime. With chakTimeAbs 10, speed 1
	/// and visualSpeed 1: chakTime = 10 − 0.1667 − 0.39 = 9.443. The cup appears at 9.61 and its
	/// 0.455 s jump ends at 10.065. It then shakes for 0.2 s, fades over 0.5 s and is destroyed
	/// unless HitCup took it over.
	/// </summary>
	private void SetupCup(BeatOneshot oneshot, bool player2) {
		// set up
		Transform cup = UnityEngine.Object.Instantiate(cupPrefab, game.rooms[0].transform).transform;
		cup.gameObject.SetActive(false);
		float height = 40f;
		float throwDelay = 1f / 6f;
		float airTime = 0.39f;
		float landTime = 0.065f;
		double chakTime = oneshot.chakTimeAbs - throwDelay - airTime / RDTime.speed;
		Vector3 initialRot = Vector3.forward * UnityEngine.Random.Range(0f, 360f);
		Vector3 randomOffset = new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f, UnityEngine.Random.Range(-2f, 2f));
		Row targetRow = player2 ? samuraiRowP2 : samuraiRow;
		if (!player2) {
			// only the first player's cup plays the throw animation
			scrExecuteOnCertainTime.Add(() => {
				nicoleRow.ent.character.PlayExpression("throw");
			}, chakTime);
		}
		// make the cup and have it jump towards the player
		scrExecuteOnCertainTime.Add(() => {
			Vector3 throwPos = nicoleRow.ent.transform.position + new Vector3(-15, 16);
			Vector3 targetPos = targetRow.ent.transform.position + new Vector3(11, -14) + randomOffset;
			cup.position = throwPos;
			cup.eulerAngles = initialRot;
			float duration = (airTime + landTime) / RDTime.speed * game.visualSpeed;
			Sequence sequence = DG.Tweening.DOTween.Sequence()
				.AppendInterval(throwDelay)
				.AppendCallback(() => {
					cup.gameObject.SetActive(true);
				})
				.Append(cup.DOLocalJump(targetPos, height, 1, duration)
					.SetEase(Ease.Linear))
				.Join(cup.transform.DORotate(new Vector3(0f, 0f, 720f), duration, RotateMode.LocalAxisAdd)
					.SetEase(Ease.InOutCubic))
				.Append(cup.transform.DOShakePosition(0.2f, 1f, 10, 90f, true, true))
				.Append(cup.GetComponent<tk2dSprite>().DOFade(0f, 0.5f)
					.SetEase(Ease.Linear))
				.OnComplete(() => {
					DestroyCup(oneshot);
				})
				.Play();
			// Registered only when the throw fires, so HitCup ignores this beat until then.
			cupSeqDict.Add(oneshot, sequence);
		}, chakTime);
		cupDict.Add(oneshot, cup);
	}

	/// <summary>
	/// Reached from the end of whichever sequence is still alive, landing or hit flight. The beat
	/// must still be in cupDict.
	/// </summary>
	private void DestroyCup(Beat beat) {
		UnityEngine.Object.Destroy(cupDict[beat].gameObject);
		cupDict.Remove(beat);
	}

	private float specialBallBeats;
	private Sequence specialBallSequence;
	/// <summary>
	/// Throws a new special ball at the row over beats × crotchet seconds, then jumps to skipTo as
	/// a fraction of that time. For example, 4 beats at crotchet 0.5 with skipTo 0.5 starts 1 s
	/// into a 2 s throw. The sequence is kept for DoSpecialBallSpeed and HitSpecialBall.
	/// </summary>
	public void ThrowSpecialBall(int row, float beats, float skipTo) {
		Transform ball = UnityEngine.Object.Instantiate(stadium.specialBaseballPrefab, stadium.baseballHolder).transform;
		Perspective2DSprite sprite = ball.GetComponent<Perspective2DSprite>();
		ball.gameObject.SetActive(true);
		float duration = conductor.crotchet * beats;
		specialBallSequence = stadium.ThrowBaseball(sprite, game.rows[row].ent, duration);
		specialBallSequence.Goto(skipTo * duration, true);
	}

	/// <summary>
	/// Tweens the kept sequence's timeScale to speed over beats × crotchet seconds. Before any ball
	/// has been thrown, it returns without doing anything.
	/// </summary>
	public void DoSpecialBallSpeed(float speed, float beats, string easeStr) {
		if (specialBallSequence == null) {
			return;
		}
		float duration = conductor.crotchet * beats;
		Ease ease = Enum.Parse<Ease>(easeStr);
		DG.Tweening.DOTween.To(() => specialBallSequence.timeScale,
				x => specialBallSequence.timeScale = x, speed, duration)
			.SetEase(ease);
	}

	private bool doingSpecialBall;
	/// <summary>
	/// Registers a hit handler and a miss handler on the row. Whichever runs first clears
	/// doingSpecialBall, so only a hit that comes before any miss sends the ball back.
	/// </summary>
	public void TryHitSpecialBall(int row, float beats) {
		doingSpecialBall = true;
		scrExecuteOnHit.Add(() => {
			if (doingSpecialBall) {
				HitSpecialBall(row, beats);
			}
			doingSpecialBall = false;
		}, HitType.Hit, false, true, row);
		scrExecuteOnHit.Add(() => {
			doingSpecialBall = false;
		}, HitType.AnyMiss, false, true, row);
	}

	/// <summary>
	/// Completes the incoming throw, then spawns a new ball at the row's projected position offset
	/// by 13, −4. The ball flies linearly 352 units at 7π/9 (140°), about 226 on x and −270 on z,
	/// and 100 up, spinning eight turns.
	/// </summary>
	public void HitSpecialBall(int row, float beats) {
		specialBallSequence?.Complete();
		Transform ball = UnityEngine.Object.Instantiate(stadium.specialBaseballPrefab, stadium.baseballHolder).transform;
		Perspective2DSprite sprite = ball.GetComponent<Perspective2DSprite>();
		ball.gameObject.SetActive(true);
		Vector2 rowPos2D = game.rows[row].ent.character.transform.position - stadium.perspective2DRoom.transform.position;
		Vector2 randomOffset = new Vector2(13, -4);
		Vector3 targetPosition = stadium.perspective2DRoom.GetProjectedPosition(sprite, rowPos2D + randomOffset, Vector3.one);
		// Uses the same beat length as the throw, divided by RDTime.speed and multiplied by
		// game.visualSpeed.
		float duration = beats * conductor.crotchet / RDTime.speed * game.visualSpeed;
		float randomRotation = 7f * Mathf.PI / 9f;
		Vector3 targetPositionZ = new Vector3(Mathf.Sin(randomRotation) * 352f, 100f, Mathf.Cos(randomRotation) * 352f) + targetPosition;
		float zRot = -2880f;
		sprite.position = targetPosition;
		DG.Tweening.DOTween.Sequence()
			.Append(sprite.DOMove(targetPositionZ, duration)
				.SetEase(Ease.Linear))
			.Join(ball.DORotate(Vector3.forward * zRot, duration, RotateMode.LocalAxisAdd)
				.SetEase(Ease.Linear));
	}
	
	public void SetCharacterLayer(int row, int layer) {
		// Sorting order is layer × 10, so layer 2 gives 20.
		rows[row].ent.character.sprite.SortingOrder = sortingOrderOffset * layer;
	}

	public void ShowEdega(bool show) {
		stadium.physioEdega.gameObject.SetActive(show);
	}

	public void TogglePhysioLights(bool on) {
		stadium.TweenPhysioLightingAlpha(on ? 1f : 0f, 0);
	}

	public void SetRain(float baseballsPerSecond) {
		stadium.SetRain(baseballsPerSecond);
	}
	
	public void KillRain() {
		stadium.KillRain();
	}
	
	public void PlayLightning(bool showTeam) {
		stadium.AnimateLightning(showTeam);
	}

	public void PlaySystemErrorSound(int num) {
		// Only on Windows: 1 plays Beep, 2 Hand, 3 Exclamation, 4 Question, and any other number
		// Asterisk.
		if (scnBase.isWindows) {
			// windows only
			var sound = System.Media.SystemSounds.Asterisk;
			switch (num) {
				case 1: sound = System.Media.SystemSounds.Beep; break;
				case 2: sound = System.Media.SystemSounds.Hand; break;
				case 3: sound = System.Media.SystemSounds.Exclamation; break;
				case 4: sound = System.Media.SystemSounds.Question; break;
				default: break;
			}
			sound.Play();
		}
	}
}
