using System;
using UnityEngine;
using UnityEngine.UI;

// Custom level select animations kept on the beat of the previewed song (BpmAnimationManager.onBeat).

// Steps through currentAnimData's sprites on the beat (speedMultiplier frames a beat). After data.loops loops (0: forever)
// it stops; Stop shows the default sprite and runs OnStopAction once.
public class BpmSpriteAnimation : CLSAnimation
{
	public SpriteAnimation.SpriteAnimationData currentAnimData;
	public Action OnStopAction;

	Image image;
	SpriteRenderer spriteRenderer;
	bool playing;
	int frame, loop, framesLeftInBeat;
	float frameInterval, sinceFrame;

	public override void Play()
	{
		image = GetComponent<Image>();
		spriteRenderer = image == null ? GetComponent<SpriteRenderer>() : null;
		frame = loop = framesLeftInBeat = 0;
		playing = true;
		ShowFrame(0);
		Listen(OnBeat, true);
	}

	public override void Stop()
	{
		playing = false;
		Listen(OnBeat, false);
		if (currentAnimData != null) ShowFrame(currentAnimData.defaultSpriteIndex);
		Action onStop = OnStopAction;
		OnStopAction = null;
		onStop?.Invoke();
	}

	void OnBeat(float timeToNextBeat)
	{
		if (!playing || currentAnimData == null) return;
		int perBeat = Mathf.Max(SpriteAnimation.SpriteAnimationData.MinAnimSpeedMultiplier, Mathf.RoundToInt(currentAnimData.speedMultiplier));
		framesLeftInBeat = perBeat - 1;
		frameInterval = timeToNextBeat / perBeat;
		sinceFrame = 0f;
		NextFrame();
	}

	void Update()
	{
		if (!playing || framesLeftInBeat <= 0) return;
		sinceFrame += Time.unscaledDeltaTime;
		if (sinceFrame < frameInterval) return;
		sinceFrame -= frameInterval;
		framesLeftInBeat--;
		NextFrame();
	}

	void NextFrame()
	{
		if (++frame >= currentAnimData.sprites.Length)
		{
			frame = 0;
			if (currentAnimData.loops > 0 && ++loop >= currentAnimData.loops) { Stop(); return; }
		}
		ShowFrame(frame);
	}

	void ShowFrame(int index)
	{
		Sprite[] sprites = currentAnimData?.sprites;
		if (sprites == null || sprites.Length == 0) return;
		Sprite sprite = sprites[Mathf.Clamp(index, 0, sprites.Length - 1)];
		if (image != null) image.sprite = sprite;
		else if (spriteRenderer != null) spriteRenderer.sprite = sprite;
	}

	internal static void Listen(BpmAnimationManager.OnBeat onBeat, bool listen)
	{
		BpmAnimationManager manager = BpmAnimationManager.instance;
		if (manager == null) return;
		manager.onBeat -= onBeat;
		if (listen) manager.onBeat += onBeat;
	}
}

// Knocks the object by offset on each beat and eases it back to where it rests before the next one.
public class BpmMovementAnimation : CLSAnimation
{
	public Vector2 offset = new Vector2(0f, -2f);

	bool playing;
	Vector3 restPosition;
	float beatLength, sinceBeat;

	public override void Play()
	{
		if (playing) return;
		playing = true;
		restPosition = transform.localPosition;
		beatLength = 0f;
		BpmSpriteAnimation.Listen(OnBeat, true);
	}

	public override void Stop()
	{
		if (!playing) return;
		playing = false;
		BpmSpriteAnimation.Listen(OnBeat, false);
		transform.localPosition = restPosition;
	}

	void OnBeat(float timeToNextBeat)
	{
		beatLength = timeToNextBeat;
		sinceBeat = 0f;
	}

	void Update()
	{
		if (!playing || beatLength <= 0f) return;
		sinceBeat += Time.unscaledDeltaTime;
		float k = 1f - Mathf.Clamp01(sinceBeat / beatLength);
		// Whole pixels, as the rest of the pixel-art screen.
		transform.localPosition = restPosition + new Vector3(Mathf.Round(offset.x * k), Mathf.Round(offset.y * k), 0f);
	}
}
