/*
 * Drives a mesh-rendered sprite's rotation, expression animation and texture tiling. Rotate eases
 * the z angle in a coroutine hosted on a MonoBehaviour of scnGame.instance, and LateUpdate counts
 * beats on the current expression, falling back to "neutral" for still clips. SetTileSpeedX and
 * SetTileSpeedY put each axis into scroll mode, where a tweened speed is integrated into
 * scrollOffset, or pulse mode, where a beat callback tweens pulseOffset by one step. UpdateTile
 * writes the result to the material every frame. Awake must run first, since rotation and tiling
 * use renderer and monoBehaviour.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomSprite : RDBase
{
	public void Awake()
	{
		this.renderer = base.GetComponent<MeshRenderer>();
		// Coroutines run on the scene's game object, so disabling this object does not stop them;
		// Rotate stops them itself.
		this.monoBehaviour = scnGame.instance.GetComponent<MonoBehaviour>();
	}

	public void Rotate(float finalAngle, float duration, Ease ease)
	{
		// A new call replaces the running rotation and eases on from the angle it had reached,
		// because RotateCoroutine starts from the stored angle.
		if (this.rotateCoroutine != null)
		{
			this.monoBehaviour.StopCoroutine(this.rotateCoroutine);
		}
		// Zero duration snaps at once, which also avoids a division by zero in RotateCoroutine.
		if (duration == 0f)
		{
			this.angle = finalAngle;
			base.transform.localEulerAngles = Vector3.forward * finalAngle;
			return;
		}
		this.rotateCoroutine = this.monoBehaviour.StartCoroutine(this.RotateCoroutine(finalAngle, duration, ease));
	}

	private IEnumerator RotateCoroutine(float finalAngle, float duration, Ease ease)
	{
		float t = 0f;
		float t0 = Time.timeSinceLevelLoad;
		float initialAngle = this.angle;
		do
		{
			// With duration 2 and 1 second elapsed, t is 0.5. The do-while writes at least one
			// frame and stops after the frame where t reaches 1, which lands on finalAngle.
			t = Mathf.Clamp01((Time.timeSinceLevelLoad - t0) / duration);
			float num = DOVirtual.EasedValue(initialAngle, finalAngle, t, ease);
			this.angle = num;
			this.transform.localEulerAngles = Vector3.forward * num;
			yield return null;
		}
		while (t < 1f);
		yield break;
	}

	private void Update()
	{
		this.UpdateTile();
	}

	public void LateUpdate()
	{
		if (!conductor.onBeat)
		{
			return;
		}
		if (this.customAnimation.currentClip == null)
		{
			return;
		}
		this.beatsOnThisExpression++;
		if (this.customAnimation.isLoopOnBeat)
		{
			this.customAnimation.AttemptLoopOnBeat(0f);
			return;
		}
		// A still clip is held for three beats: PlayExpression resets the counter to 0, and the
		// third beat after that switches to "neutral".
		if (this.customAnimation.currentClip.fps == 0f && this.beatsOnThisExpression == 3)
		{
			this.PlayExpression("neutral", 1f);
		}
	}

	public void PlayExpression(string expression, float speedMultiplier = 1f)
	{
		string expressionName = expression;
		// Empty names are ignored; unknown names log an error and leave the current clip and beat
		// counter unchanged.
		if (!(expressionName == ""))
		{
			Dictionary<string, CustomAnimationClip> clips = this.customAnimation.data.clips;
			if (clips.ContainsKey(expressionName))
			{
				CustomAnimationClip customAnimationClip = clips[expressionName];
				this.customAnimation.PlayFromClip(customAnimationClip, speedMultiplier, 0f, 0f);
				this.beatsOnThisExpression = 0;
				return;
			}
			this.printe("animation for custom character " + expressionName + " was not found");
			return;
		}
	}

	private void UpdateTile()
	{
		// Only Scroll axes accumulate, in texture units per second scaled by RDTime.speed: at
		// speed.x 0.5 and RDTime.speed 1 the offset grows by 0.5 each second.
		this.scrollOffset = new Vector2(this.scrollOffset.x + ((this.tilingTypeX != null && this.tilingTypeX.Value == TilingType.Scroll) ? (this.speed.x * RDTime.speed * Time.deltaTime) : 0f), this.scrollOffset.y + ((this.tilingTypeY != null && this.tilingTypeY.Value == TilingType.Scroll) ? (this.speed.y * RDTime.speed * Time.deltaTime) : 0f));
		Material material = this.renderer.material;
		Vector2 mainTextureScale = this.tileAmount;
		Vector2 vector = this.tileOffset;
		// Subtracts the scroll offset in Scroll mode, the pulse offset in any other mode, and
		// nothing for an axis that was never configured.
		float num = -((this.tilingTypeX != null) ? ((this.tilingTypeX.Value == TilingType.Scroll) ? this.scrollOffset.x : this.pulseOffset.x) : 0f);
		Vector2 mainTextureOffset = this.tileOffset;
		float num2 = -((this.tilingTypeY != null) ? ((this.tilingTypeY.Value == TilingType.Scroll) ? this.scrollOffset.y : this.pulseOffset.y) : 0f);
		material.mainTextureOffset = new Vector2(vector.x + num, mainTextureOffset.y + num2);
		this.renderer.material.mainTextureScale = mainTextureScale;
	}

	/// <summary>
	/// Tiling types, speeds and offsets are kept, so a scroll axis keeps moving at its current
	/// speed.
	/// </summary>
	public void SetTileSpeedOff()
	{
		Tween tween = this.pulseOrScrollTweenX;
		if (tween != null)
		{
			tween.Kill(false);
		}
		scrExecuteOnPeriodicBeat scrExecuteOnPeriodicBeat = this.pulseEventX;
		if (scrExecuteOnPeriodicBeat != null)
		{
			scrExecuteOnPeriodicBeat.Remove();
		}
		Tween tween2 = this.pulseOrScrollTweenY;
		if (tween2 != null)
		{
			tween2.Kill(false);
		}
		scrExecuteOnPeriodicBeat scrExecuteOnPeriodicBeat2 = this.pulseEventY;
		if (scrExecuteOnPeriodicBeat2 == null)
		{
			return;
		}
		scrExecuteOnPeriodicBeat2.Remove();
	}

	public void SetTileSpeedX(float speedX, TilingType tilingType, float duration, Ease ease, float pulseIntervalBeats, float pulseStartBeat)
	{
		TilingType? tilingType2 = this.tilingTypeX;
		this.tilingTypeX = new TilingType?(tilingType);
		Tween tween = this.pulseOrScrollTweenX;
		if (tween != null)
		{
			tween.Kill(false);
		}
		scrExecuteOnPeriodicBeat scrExecuteOnPeriodicBeat = this.pulseEventX;
		if (scrExecuteOnPeriodicBeat != null)
		{
			scrExecuteOnPeriodicBeat.Remove();
		}
		Texture mainTexture = this.renderer.material.mainTexture;
		if (tilingType == TilingType.Scroll)
		{
			// Entering Scroll from another mode ramps speed up from 0; staying in Scroll ramps
			// from the current speed. Pixel speeds are divided by texture width, so 128 on a
			// 256-wide texture tweens speed.x to 0.5.
			if (tilingType2 != this.tilingTypeX)
			{
				this.speed.x = 0f;
			}
			this.pulseOrScrollTweenX = DOTween.To(() => this.speed.x, delegate(float s)
			{
				this.speed.x = s;
			}, speedX / (float)mainTexture.width, duration).SetEase(ease);
			return;
		}
		if (tilingType2 != this.tilingTypeX)
		{
			this.pulseOffset.x = 0f;
		}
		// In pulse mode speed.x is the pixel step per beat, not a rate, and UpdateTile does not
		// integrate it.
		this.speed.x = speedX;
		this.pulseEventX = scrExecuteOnPeriodicBeat.Add(delegate()
		{
			// Kill(true) completes the previous step first so steps never overlap; each step adds
			// speed.x / width, for example 32 / 128 = 0.25, and OnComplete pins the exact end
			// value.
			Tween tween2 = this.pulseOrScrollTweenX;
			if (tween2 != null)
			{
				tween2.Kill(true);
			}
			Vector2 currentOffset = new Vector2(this.pulseOffset.x, this.pulseOffset.y);
			this.pulseOrScrollTweenX = DOTween.To(() => this.pulseOffset.x, delegate(float v)
			{
				this.pulseOffset.x = v;
			}, currentOffset.x + this.speed.x / (float)mainTexture.width, duration).SetEase(ease).OnComplete(delegate
			{
				this.pulseOffset.x = currentOffset.x + this.speed.x / (float)mainTexture.width;
			});
		}, pulseIntervalBeats, pulseStartBeat);
	}

	/// <summary>
	/// Mirrors SetTileSpeedX for the Y axis, dividing by texture height.
	/// </summary>
	public void SetTileSpeedY(float speedY, TilingType tilingType, float duration, Ease ease, float pulseIntervalBeats, float pulseStartBeat)
	{
		TilingType? tilingType2 = this.tilingTypeY;
		this.tilingTypeY = new TilingType?(tilingType);
		Tween tween = this.pulseOrScrollTweenY;
		if (tween != null)
		{
			tween.Kill(false);
		}
		scrExecuteOnPeriodicBeat scrExecuteOnPeriodicBeat = this.pulseEventY;
		if (scrExecuteOnPeriodicBeat != null)
		{
			scrExecuteOnPeriodicBeat.Remove();
		}
		Texture mainTexture = this.renderer.material.mainTexture;
		if (tilingType == TilingType.Scroll)
		{
			if (tilingType2 != this.tilingTypeY)
			{
				this.speed.y = 0f;
			}
			this.pulseOrScrollTweenY = DOTween.To(() => this.speed.y, delegate(float s)
			{
				this.speed.y = s;
			}, speedY / (float)mainTexture.height, duration).SetEase(ease);
			return;
		}
		if (tilingType2 != this.tilingTypeY)
		{
			this.pulseOffset.y = 0f;
		}
		this.speed.y = speedY;
		this.pulseEventY = scrExecuteOnPeriodicBeat.Add(delegate()
		{
			Tween tween2 = this.pulseOrScrollTweenY;
			if (tween2 != null)
			{
				tween2.Kill(true);
			}
			Vector2 currentOffset = new Vector2(this.pulseOffset.y, this.pulseOffset.y);
			this.pulseOrScrollTweenY = DOTween.To(() => this.pulseOffset.y, delegate(float v)
			{
				this.pulseOffset.y = v;
			}, currentOffset.y + this.speed.y / (float)mainTexture.height, duration).SetEase(ease).OnComplete(delegate
			{
				this.pulseOffset.y = currentOffset.y + this.speed.y / (float)mainTexture.height;
			});
		}, pulseIntervalBeats, pulseStartBeat);
	}

	public CustomAnimation customAnimation;

	public Tween positionTweenX;

	public Tween positionTweenY;

	public Tween scaleTweenX;

	public Tween scaleTweenY;

	public Tween pivotTweenX;

	public Tween pivotTweenY;

	public Tween borderTween;

	public Tween tintTween;

	public Tween opacityTween;

	public Tween offsetTweenX;

	public Tween offsetTweenY;

	public Tween tilingTweenX;

	public Tween tilingTweenY;

	public Tween speedTweenX;

	public Tween speedTweenY;

	private scrExecuteOnPeriodicBeat pulseEventX;

	private scrExecuteOnPeriodicBeat pulseEventY;

	private Tween pulseOrScrollTweenX;

	private Tween pulseOrScrollTweenY;

	[NonSerialized]
	public Renderer renderer;

	[NonSerialized]
	public Vector2 tileOffset;

	[NonSerialized]
	public Vector2 tileAmount = Vector2.one;

	[NonSerialized]
	public MonoBehaviour monoBehaviour;

	[NonSerialized]
	public scrVolumeTracker borderGlowTracker;

	private Coroutine rotateCoroutine;

	private float angle;

	private int beatsOnThisExpression;

	private Vector2 speed;

	private Vector2 pulseOffset;

	private Vector2 scrollOffset;

	/// <summary>
	/// Null until configured; a null axis adds no offset.
	/// </summary>
	private TilingType? tilingTypeX;

	private TilingType? tilingTypeY;
}
