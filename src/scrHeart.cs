/*
 * Drives a row's heart sprite. Each frame it wobbles on a sine of song position, it shows crack
 * frames in proportion to misses, and it handles beats, explosions and an infection sequence that
 * switches to the blue clip set. Clips are chosen through animPrefixName, which Setup,
 * ChangeSprite and InfectAnimation change. The slowdamage clip stays paused and is set frame by
 * frame, and prevCrackFrame keeps the crack level across prefix changes. HitHappy either explodes
 * at once or sets explodeCharging, which blocks the beat pulse until Explode.
 */
using DG.Tweening;
using UnityEngine;

public class scrHeart : Entity
{
	public RowEntity ent;

	public float rotationMultiplier = 1f;

	public float rotationSpeedMultiplier = 1f;

	private bool explodeCharging;

	private int prevCrackFrame;

	private const string HeartBlueAnimPrefix = "HeartBlue";

	private void Update()
	{
		// At multipliers of 1 the tilt swings between -10 and 10.
		RDUtils.Rotate2D(base.transform, Mathf.Sin((float)conductor.audioPos * rotationSpeedMultiplier) * 10f * rotationMultiplier, false);
	}

	public void Setup()
	{
		base.Setup();
		animPrefixName = "Heart";
		if (game.currentLevel is Level_Unbeatable)
		{
			animPrefixName = "HeartUnbeatable";
		}
		if (RDBase.IsHalloweenWeek() && (game.currentLevel is Level_OrientalTechno || game.currentLevel is Level_OrientalDubstep))
		{
			animPrefixName = "HeartPumpkin";
		}
		animator.AnimationCompleted = OnAnimEnd;
		// Slowdamage is played and then paused at frame 0, so it works as a static crack gauge.
		PlayAnim("slowdamage");
		animator.Pause();
		animator.SetFrame(0);
		explodeCharging = false;
	}

	public override void OnBeat()
	{
		// While chickling is showing, it restarts on every beat.
		if (IsCurrentEntityClip("chickling"))
		{
			PlayAnim("chickling");
		}
	}

	private void OnAnimEnd(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		if (IsCurrentEntityClip("fastfracture") && AnimExists("chickling"))
		{
			PlayAnim("chickling");
		}
		// When infection ends, the blue heart returns to paused slowdamage at the saved crack
		// frame, spins twice as fast, and its wobble eases up to 2 over 5 s.
		if (animPrefixName == "HeartBlue" && IsCurrentEntityClip("infection"))
		{
			animator.Paused = true;
			PlayAnim("slowdamage");
			animator.SetFrame(prevCrackFrame);
			rotationSpeedMultiplier = 2f;
			DOTween.To(() => rotationMultiplier, delegate(float x)
			{
				rotationMultiplier = x;
			}, 2f, 5f).SetEase(Ease.InSine);
		}
	}

	public void HitHappy(bool forceInstant = false)
	{
		if (game.currentLevel.heartExplodeType == HeartExplodeType.Disabled)
		{
			return;
		}
		// Forced or instant explosions happen now. Otherwise the heart swells to 1.2 and charges,
		// which blocks the beat pulse until Explode.
		if (forceInstant || game.currentLevel.heartExplodeType == HeartExplodeType.Instant)
		{
			SpriteFX.Flash(sprite, 1f, 0.5f);
			Explode();
			this.Beat();
		}
		else
		{
			explodeCharging = true;
			base.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			SpriteFX.ReverseFlash(sprite, 1f, 1f);
		}
	}

	public void Explode()
	{
		if (game.currentLevel.heartExplodeType != HeartExplodeType.Disabled)
		{
			SpriteFX.Flash(sprite, 1f, 1f);
			base.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			// A charged explosion ends the charge and beats without running the per-heartbeat
			// actions; instant explosions already beat in HitHappy.
			if (game.currentLevel.heartExplodeType != HeartExplodeType.Instant)
			{
				explodeCharging = false;
				this.Beat(false);
			}
			Vfx.rooms[ent.row.room].MakeShockwave(base.transform.position, ent);
		}
	}

	public void Beat(bool hbAction = true)
	{
		// The beat pulse shrinks the scale from 1.2 back to 1 over 0.3 s.
		if (IsCurrentEntityClip("slowdamage") && !explodeCharging)
		{
			base.transform.DOKill();
			base.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			base.transform.DOScale(Vector3.one, 0.3f);
		}
		else if (IsCurrentEntityClip("chickling"))
		{
			base.transform.localScale = Vector3.one;
		}
		foreach (scrExecuteOnEveryHB item in RDExecuteOn.FindAll<scrExecuteOnEveryHB>())
		{
			// Actions run for this row or for rowID -1, and only when hbAction is true and the
			// item is active and not removed.
			if (!item.removed && (item.rowID == ent.rowID || item.rowID == -1) && hbAction && item.isActive)
			{
				item.action();
			}
		}
		game.currentLevel.OnHeartBeat();
	}

	public void RevertAnimationsToNormal()
	{
		sprite.KillAllTweens();
		sprite.flash = 0f;
		base.transform.DOKill();
		base.transform.DOScale(Vector3.one, 0.1f);
	}

	public void Infect()
	{
		DOTween.To(() => rotationMultiplier, delegate(float x)
		{
			rotationMultiplier = x;
		}, 0f, 1f).SetEase(Ease.OutSine);
		// The wobble fades out over 1 s. Two crotchets later the heart shakes and infects, and
		// seven crotchets after that it shakes harder.
		DOVirtual.DelayedCall(conductor.crotchet * 2f, delegate
		{
			base.transform.DOShakePosition(0.5f, 2f, 40);
			InfectAnimation();
			DOVirtual.DelayedCall(conductor.crotchet * 7f, delegate
			{
				base.transform.DOShakePosition(0.5f, 5f, 80);
			});
		});
	}

	public void InfectAnimation()
	{
		animPrefixName = "HeartBlue";
		animator.Paused = false;
		PlayAnim("infection");
	}

	public void QuickInfect()
	{
		ChangeSprite("HeartBlue");
		rotationSpeedMultiplier = 2f;
	}

	public void Reset()
	{
		ChangeSprite("Heart");
		rotationSpeedMultiplier = 1f;
	}

	public void SetCrackFrame(int frame)
	{
		animator.SetFrame(frame);
		prevCrackFrame = frame;
	}

	public void SetMisses(float misses)
	{
		if (!IsCurrentEntityClip("slowdamage"))
		{
			return;
		}
		LevelBase currentLevel = game.currentLevel;
		float missesToCrackHeart = game.currentLevel.missesToCrackHeart;
		bool finalCrack = misses >= missesToCrackHeart;
		int num = animator.CurrentClip.frames.Length;
		float t = misses / missesToCrackHeart;
		// With missesToCrackHeart 4 and a 10-frame clip, 2 misses give t 0.5 and Lerp(1, 10, 0.5)
		// = 5.5, so frame 5. Zero misses show frame 0, and any miss starts at frame 1 or higher.
		int frame = ((t == 0f) ? 0 : ((int)Mathf.Lerp(1f, num, t)));
		if (!finalCrack)
		{
			SetCrackFrame(frame);
			return;
		}
		// When the threshold is reached, the final crack runs only in levels without a health bar.
		if (currentLevel.shouldMakeHealthBar)
		{
			return;
		}
		DoFinalCrack();
		RDUtils.Rotate2D(base.transform, 0f, false);
	}

	public void ChangeSprite(string prefix)
	{
		animPrefixName = prefix;
		PlayAnim("slowdamage");
		animator.SetFrame(prevCrackFrame);
	}

	public void DoFinalCrack()
	{
		// Only clip sets that have fastfracture crack; the wobble fades to 0 over 0.25 s.
		if (AnimExists("fastfracture"))
		{
			DOTween.To(() => rotationMultiplier, delegate(float x)
			{
				rotationMultiplier = x;
			}, 0f, 0.25f).SetEase(Ease.Linear);
			animator.Paused = false;
			PlayAnim("fastfracture");
		}
	}
}
