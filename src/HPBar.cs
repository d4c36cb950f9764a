/*
 * Tracks damage against a maximum and shows remaining health as the horizontal anchor of a fill
 * rect. Health comes either from the current level's mistake count, or from hits over maxHP
 * reduced by compensated misses. DealDamage and ResetDamage change the counters and call
 * UpdateBar, which snaps or tweens the fill under a white flash. Update blinks the thermometer red
 * on the beat while health is at or below 30%.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HPBar : RDBase {
	public const float HealthAnimDuration = .5f;

	public RectTransform fill;
	public Image bar, flash, thermometer;
	public CanvasGroup canvasGroup;

	/// <summary>
	/// For example, maxHP 10, 2 hits and 2 compensated misses give 1 - 2 / (10 - 2) = 0.75.
	/// </summary>
	public float Health => useMistakes ? 1 - game.currentLevel.numMistakes / game.currentLevel.missesToCrackHeart : 1 - damageDealt / (maxHP - compensatedDamage);

	[System.NonSerialized]
	public float maxHP = 1;
	[System.NonSerialized]
	public float damageDealt, compensatedDamage;
	[System.NonSerialized]
	public bool compensateMisses, useMistakes;

	[System.NonSerialized]
	public int lastNarratedHealth;
	[System.NonSerialized]
	public bool startCalled;
	[System.NonSerialized] public string narrationKey; 
	public Color color {
		set => bar.color = value;
	}

	Tween healthTween;

	public void SetMaxHP(int hp, bool compensateMisses=true) {
		maxHP = hp;
		damageDealt = 0;
		compensatedDamage = 0;
		this.compensateMisses = compensateMisses;
		UpdateBar(true);
	}

	public void DealDamage(HitType hitType = HitType.Hit, int amount=1, bool instant=false) {
		if(hitType == HitType.Hit)
			damageDealt += amount;
		else if(compensateMisses)
			compensatedDamage += amount;
		// Misses only redraw at once when health has run out; otherwise their effect appears with
		// the next hit's redraw.
		if(hitType == HitType.Hit || Health <= 0)
			UpdateBar(instant);
	}

	public void ResetDamage() {
		damageDealt = 0;
		UpdateBar(true);
	}

	public void UpdateBar(bool instant = false) {
		Vector2 newPos = new Vector2(Health, 1);
		if(instant) {
			// Complete rather than Kill, so the running tween reaches its end and its OnComplete
			// clears the flash before the snap.
			if(healthTween != null && healthTween.IsActive())
				healthTween.Complete();
			fill.anchorMax = newPos;
		} else {
			if(healthTween != null && healthTween.IsActive())
				healthTween?.Kill();
			flash.color = Color.white;
			healthTween = fill.DOAnchorMax(newPos, HealthAnimDuration).OnComplete(() => {
				flash.color = Color.clear;
			});
		}
	}

	private void Start() {
		lastNarratedHealth = 100;
		startCalled = true;
	}

	private void Update() {
		bool lowHealth = Health <= .3f;
		bool blink = Time.timeSinceLevelLoad % conductor.crotchet < conductor.crotchet / 2f;
		thermometer.color = lowHealth && blink ? Color.red : Color.white;
	}
}
