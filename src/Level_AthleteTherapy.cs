/*
 * Drives a level with a bungee rope prop and a held-note explosion sound that an early release can
 * cancel. It also runs a beat-length timer, checked in Update, that fires one tagged event group,
 * and keeps a counter that grants an achievement at exactly three.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Level_AthleteTherapy : LevelBase
{
	// Local handles
	private AudioSource hitSound;
	private double hitTime;
	private BungeeRope rope;
	private float timerDestination;
	private string tagToRunAfterTimer = null;
	private AudioSource rummageSound;
	private int eavesdroppingProgress = 0;
	
	public Level_AthleteTherapy(RDLevelEditor.RDLevelData data) : base(data) {
		
	}

	public override IEnumerator LoadBigAssets() {
		rope = LoadPublicPrefab("BungeeRope/BungeeRope").GetComponent<BungeeRope>();
		rope.gameObject.SetActive(false);
		yield return null;
	}

	public override void preactions() {
		if (conductor.barNumber == 1) {
			// Scaling the player particle to zero on bar 1 hides it while leaving it active.
			game.rows[0].ent.playerParticle.transform.localScale = Vector3.zero;
		}
	}

	public override void OnHeldPress(HitType hitType, Beat beat = null) {
		// Queues the sound at the beat's release time and keeps that time. A JustMiss reported
		// before it stops the queued sound in OnHit.
		hitTime = beat.releaseTime;
		hitSound = AudioManager.Play("Sfx\\ClapsAndExplosions\\sndExplodeNewv1_Highpass", hitTime, 0.3f);
	}

	public override void OnHit(HitType hitType, Beat beat = null) {
		if (hitType == HitType.JustMiss) {
			if (conductor.audioPos < hitTime) {
				hitSound?.Stop();
			}
		}
	}

	public void MoveRope(float x, float y) {
		rope.transform.position = new Vector2(x, y);
	}

	public void ShowRope(bool show) {
		rope.gameObject.SetActive(show);
	}

	public void ScheduleRummageSound() {
		DOVirtual.DelayedCall(2.3f, () => {
			rummageSound = scrConductor.PlayImmediately("sndStretchRummage");
		}, true);
	}

	public void FadeRummageSound() {
		rummageSound?.DOFadeStop(0.15f);
	}

	public void KillBeats() {
		// Iterates over a copy so the loop does not depend on game.beats staying unchanged while
		// beats are destroyed.
		foreach (Beat beat in game.beats.ToArray()) {
			beat.DestroyBeat(false, true);
		}
	}

	public override void Update() {
		// Time.timeSinceLevelLoad follows Time.timeScale. Clearing the tag makes the events run
		// once, and a new StartTimer before then replaces both the tag and the deadline.
		if (!string.IsNullOrEmpty(tagToRunAfterTimer) && Time.timeSinceLevelLoad >= timerDestination) {
			game.currentLevel.RunEventsWithTag(tagToRunAfterTimer);
			tagToRunAfterTimer = null;
		}
	}

	public void StartTimer(float beats, string tagToRun) {
		timerDestination = Time.timeSinceLevelLoad + conductor.DurationBeatsToTime(beats);
		tagToRunAfterTimer = tagToRun;
	}

	public void IncrementEavesdroppingProgress() {
		eavesdroppingProgress++;
	}
	
	public void TryGrantEavesdroppingAchievement() {
		// Only a count of exactly 3 unlocks the achievement.
		if (eavesdroppingProgress == 3) {
			Persistence.UnlockAchievement(Achievement.Eavesdropping);
		}
	}
}
