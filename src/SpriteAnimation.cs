/*
 * Plays a sprite sequence frame by frame on unscaled time, on an Image or, failing that, on a
 * SpriteRenderer on the same object. Play and PlayFromFrame reset the counters and start playback;
 * Update steps a frame every singleSpriteDuration and counts loops; Stop shows the default sprite
 * and can deactivate the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SpriteAnimation : CLSAnimation
{
	public SpriteAnimation.SpriteAnimationData currentAnimationData;

	public float singleSpriteDuration;

	public bool stopOnLoopEnding;

	public bool deactivateOnStop;

	public bool playing;

	private Image image;

	private SpriteRenderer spriteRenderer;

	[NonSerialized]
	public float currentAnimationTime;

	private int currentSpriteIndex;

	private int currentLoopNumber;

	private void Awake()
	{
		this.SetTargetComponent();
	}

	private void SetTargetComponent()
	{
		this.image = base.GetComponent<Image>();
		if (this.image == null)
		{
			this.spriteRenderer = base.GetComponent<SpriteRenderer>();
		}
	}

	private void Update()
	{
		if (!this.playing)
		{
			return;
		}
		this.currentAnimationTime += RDTime.unscaledDeltaTime;
		if (this.currentAnimationTime < this.singleSpriteDuration)
		{
			return;
		}
		this.currentSpriteIndex++;
		// The overshoot is dropped, so long frames stretch the timing rather than skipping
		// sprites.
		this.currentAnimationTime = 0f;
		if (this.currentSpriteIndex >= this.currentAnimationData.sprites.Length)
		{
			this.currentSpriteIndex = 0;
			this.currentLoopNumber++;
			// Stop runs before the sprite update below, so the first sprite ends up shown, not the
			// default.
			if (this.stopOnLoopEnding)
			{
				this.Stop();
			}
		}
		this.SetSprite(this.currentAnimationData.sprites[this.currentSpriteIndex]);
		// With loops set to 2, the second wrap back to frame 0 stops it; loops of 0 or less repeat
		// forever.
		if (this.currentAnimationData.loops > 0 && this.currentLoopNumber == this.currentAnimationData.loops)
		{
			this.playing = false;
			this.Stop();
			return;
		}
	}

	public override void Play()
	{
		this.PlayFromFrame(0);
	}

	public void PlayFromFrame(int frameIndex)
	{
		// Resolved again in case this runs before Awake.
		this.SetTargetComponent();
		this.currentLoopNumber = 0;
		this.currentAnimationTime = 0f;
		this.currentSpriteIndex = frameIndex;
		if (this.currentAnimationData.sprites.Length != 0 && frameIndex >= 0 && frameIndex < this.currentAnimationData.sprites.Length)
		{
			this.SetSprite(this.currentAnimationData.sprites[this.currentSpriteIndex]);
		}
		else if (this.currentAnimationData.sprites.Length == 0)
		{
			Debug.LogError("trying to play animation with no sprites / non-existent animation");
		}
		else
		{
			Debug.LogError("trying to play animation from an out-of-bounds index");
		}
		// Set even after a logged error.
		this.playing = true;
	}

	public void Rewind()
	{
		this.currentAnimationTime = 0f;
		this.SetSprite(this.currentAnimationData.sprites[0]);
		this.playing = false;
	}

	public override void Stop()
	{
		this.playing = false;
		// Clamping to Length, not Length−1, lets an out-of-range default fail the check and leave
		// the current sprite.
		int num = Mathf.Clamp(this.currentAnimationData.defaultSpriteIndex, 0, this.currentAnimationData.sprites.Length);
		if (this.currentAnimationData.sprites.Length > num)
		{
			this.SetSprite(this.currentAnimationData.sprites[num]);
		}
		if (this.deactivateOnStop)
		{
			base.gameObject.SetActive(false);
		}
	}

	public void SetSprite(Sprite sprite)
	{
		// An Image wins over a SpriteRenderer; with neither, nothing happens.
		if (this.image != null)
		{
			this.image.sprite = sprite;
			return;
		}
		if (this.spriteRenderer != null)
		{
			this.spriteRenderer.sprite = sprite;
		}
	}

	[Serializable]
	public class SpriteAnimationData
	{
		public const int MinAnimSpeedMultiplier = 1;

		public string name;

		public Sprite[] sprites;

		public int loops;

		public int defaultSpriteIndex;

		public float speedMultiplier = 1f;
	}
}
