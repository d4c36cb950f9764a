/*
 * Drives a scene of doors, a vase, lanterns and particles. MoveLanterns slides the lantern
 * container between its Awake height and showLanternsTargetY. OpenDoors is a coroutine: it either
 * jumps sprites to their final frames, or plays the animations and waits for the doors before
 * starting the lantern idles. PlayLanternIdle creates staggered bobbing tweens once and afterwards
 * pauses or resumes them. The empty and old variants switch scenery, vase frame, vase layer and
 * lantern height.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class RDSamuraiWard : RDBase
{
	private bool isOpen;

	private bool isEmpty;

	private bool lanternsStarted;

	private bool openedOnce;

	/// <summary>
	/// Lantern container Y taken in Awake; hiding returns the container here.
	/// </summary>
	private float baseLanternsY;

	public float oldLanternsY;

	public float newLanternsY;

	public Vector2 oldVasePos;

	public Vector2 newVasePos;

	public bool legacyLanternBehavior = true;

	[Header("Show Lanterns")]
	public tk2dSpriteAnimator[] lanternTails;

	public Transform lanternsMasterContainer;

	public Transform lanternsContainer;

	public float showLanternsDuration;

	public Ease showLanternsEase;

	public float showLanternsTargetY;

	public float fastLanternsDuration;

	public Ease fastLanternsEase;

	[Header("Lanterns Idle")]
	public float lanternIdleDuration;

	public Ease lanternIdleEase;

	public float lanternIdleHeight;

	public tk2dSpriteAnimator[] lanterns;

	[Header("Open Doors")]
	public tk2dSpriteAnimator backgroundDoors;

	public tk2dSpriteAnimator vase;

	public tk2dSpriteAnimator particleEffects;

	public GameObject landscape;

	public tk2dSprite[] lanternGlows;

	public Color lanternGlowColor;

	public tk2dSprite particle1;

	public tk2dSprite particle2;

	public GameObject letterBox;

	private void Awake()
	{
		baseLanternsY = lanternsContainer.transform.localPosition.y;
	}

	public void ShowLanterns()
	{
		ToggleLanternPositions(enabled: true, fast: false);
	}

	public void ToggleLanternPositions(bool enabled, bool fast = false)
	{
		// fast swaps in the fast duration and ease. enabled false moves the lanterns back to the
		// Awake height.
		MoveLanterns(enabled, fast ? fastLanternsDuration : showLanternsDuration, fast ? fastLanternsEase : showLanternsEase);
	}

	public void MoveLanterns(bool show, float duration, Ease ease)
	{
		float endValue = (show ? showLanternsTargetY : baseLanternsY);
		lanternsContainer.transform.DOLocalMoveY(endValue, duration).SetEase(ease);
	}

	public void MoveLanternsInstant(bool show)
	{
		lanternsContainer.transform.localPosition = lanternsContainer.transform.localPosition.WithY(show ? showLanternsTargetY : baseLanternsY);
	}

	public IEnumerator OpenDoors(bool opened = true, bool instant = false, bool lightLanterns = true)
	{
		// A call for the current state does nothing. Because isOpen starts false, a close call
		// before any open returns at once.
		if (isOpen == opened)
		{
			yield break;
		}
		isOpen = opened;
		if (!openedOnce)
		{
			particle1.DOColor(Color.clear, 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
			particle2.DOColor(Color.white, 0.4f).SetDelay(0.2f).SetEase(Ease.Linear)
				.SetLoops(-1, LoopType.Yoyo);
			particleEffects.Play();
		}
		if (lightLanterns)
		{
			tk2dSprite[] array = lanternGlows;
			foreach (tk2dSprite t2d in array)
			{
				t2d.DOColor(opened ? lanternGlowColor : lanternGlowColor.WithAlpha(0f), instant ? 0f : 0.5f);
			}
		}
		if (instant)
		{
			// Instant mode jumps to the last frames: doors show 3 when open and 0 when closed, and
			// the vase shows 0 when open and 3 when closed. The vase is skipped in the empty
			// version.
			backgroundDoors.Sprite.SetSprite(scrVfxControl.instance.scBackground, "SamuraiWard_BackgroundDoorsEmpty/" + (opened ? "3" : "0"));
			if (!isEmpty)
			{
				vase.Sprite.SetSprite(scrVfxControl.instance.scBackground, "SamuraiWard_VaseSS/" + (opened ? "0" : "3"));
			}
			if (lightLanterns)
			{
				PlayLanternIdle(opened);
			}
			PlayLanternTailIdle(base.enabled);
		}
		else
		{
			backgroundDoors.Play("SamuraiWard_BackgroundDoorsEmpty" + (opened ? "" : "_Reverse"));
			if (!isEmpty)
			{
				vase.Play("SamuraiWard_VaseSS" + (opened ? "" : "_Reverse"));
			}
			if (lightLanterns)
			{
				tk2dSpriteAnimator[] array = lanterns;
				foreach (tk2dSpriteAnimator a in array)
				{
					a.Play("SamuraiWard_LanternTurn" + (opened ? "On" : "Off"));
				}
			}
			// Lantern idles wait for the door animation to end; with legacyLanternBehavior set,
			// the tail loop is not started here.
			yield return new WaitUntil(() => !backgroundDoors.Playing);
			if (lightLanterns)
			{
				PlayLanternIdle(opened);
			}
			if (!legacyLanternBehavior)
			{
				PlayLanternTailIdle(base.enabled);
			}
		}
		if (opened)
		{
			openedOnce = true;
		}
	}

	/// <summary>
	/// Disabling does nothing before the first enabled call. That first call starts one yoyo tween
	/// per lantern, delayed by duration / count * index; duration 2 with 4 lanterns gives 0, 0.5, 1
	/// and 1.5 s. Later calls pause or resume those tweens.
	/// </summary>
	public void PlayLanternIdle(bool enabled = true)
	{
		if (!lanternsStarted && !enabled)
		{
			return;
		}
		int num = 0;
		tk2dSpriteAnimator[] array = lanterns;
		foreach (tk2dSpriteAnimator tk2dSpriteAnimator2 in array)
		{
			if (enabled)
			{
				tk2dSpriteAnimator2.Play("SamuraiWard_LanternIdle");
			}
			else
			{
				tk2dSpriteAnimator2.Sprite.SetSprite(scrVfxControl.instance.scBackground, "SamuraiWard_Lantern2/0");
			}
			if (!lanternsStarted)
			{
				float delay = lanternIdleDuration / (float)lanterns.Length * (float)num++;
				tk2dSpriteAnimator2.transform.DOLocalMoveY(tk2dSpriteAnimator2.transform.localPosition.y + lanternIdleHeight, lanternIdleDuration).SetEase(lanternIdleEase).SetLoops(-1, LoopType.Yoyo)
					.SetDelay(delay);
			}
			else if (!enabled)
			{
				tk2dSpriteAnimator2.transform.DOPause();
			}
			else
			{
				tk2dSpriteAnimator2.transform.DOPlay();
			}
		}
		// Once set, this stays set, so the bob tweens are created only once.
		lanternsStarted |= enabled;
	}

	public void PlayLanternTailIdle(bool enabled = true)
	{
		tk2dSpriteAnimator[] array = lanternTails;
		foreach (tk2dSpriteAnimator tk2dSpriteAnimator2 in array)
		{
			if (enabled)
			{
				tk2dSpriteAnimator2.Play("SamuraiWard_LanternTailLoop");
			}
			else
			{
				tk2dSpriteAnimator2.Stop();
			}
		}
	}

	public void SetToEmptyVersion(bool empty)
	{
		isEmpty = empty;
		landscape.SetActive(!empty);
		particle1.gameObject.SetActive(!empty);
		particle2.gameObject.SetActive(!empty);
		particleEffects.gameObject.SetActive(!empty);
		// The vase shows frame 0 only while the doors are open and the scene isn't empty;
		// otherwise it shows frame 3.
		vase.Sprite.SetSprite(scrVfxControl.instance.scBackground, "SamuraiWard_VaseSS/" + ((isOpen && !empty) ? "0" : "3"));
	}

	public void SetOldVersion(bool old)
	{
		// The old layout uses the old lantern height and vase spot, puts the vase on the
		// background layer and shows the letterbox.
		lanternsMasterContainer.LocalMoveY(old ? oldLanternsY : newLanternsY);
		vase.transform.localPosition = (old ? oldVasePos : newVasePos);
		SetVaseForeground(!old);
		letterBox.SetActive(old);
	}

	public void SetVaseForeground(bool foreground)
	{
		// The sorting layer name is the enum member's name.
		string text = (foreground ? RDSortingLayer.Foreground : RDSortingLayer.Background).ToString();
		vase.GetComponent<Renderer>().sortingLayerName = text;
	}

	private void OnDestroy()
	{
		tk2dSpriteAnimator[] array = lanterns;
		foreach (tk2dSpriteAnimator tk2dSpriteAnimator2 in array)
		{
			// Destroyed lanterns compare equal to null and are skipped; for the rest, every tween
			// on their transforms, including the bobs, is killed.
			if (tk2dSpriteAnimator2 != null)
			{
				DOTween.Kill(tk2dSpriteAnimator2.transform);
			}
		}
	}
}
