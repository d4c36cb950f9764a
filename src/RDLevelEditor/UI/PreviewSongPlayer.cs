using System;
using UnityEngine;

// Plays a level's preview: the part of its song from startTime lasting duration seconds, looped, fading in and out
// at the ends of the part. onStartPreviewSong runs each time the part (re)starts.
[RequireComponent(typeof(AudioSource))]
public class PreviewSongPlayer : MonoBehaviour
{
	public delegate void OnStartPreviewSong();

	const float FadeTime = 1f, SeekToEndLead = 3f;

	public OnStartPreviewSong onStartPreviewSong;
	// Set while a level is starting: the caller fades the source out itself, so the volume is left alone.
	[NonSerialized] public bool StartingLevel;
	[NonSerialized] public float startTime;
	public bool Playing { get; private set; }

	AudioSource source;
	float duration, stopFadeTime;

	AudioSource Source => source != null ? source : source = GetComponent<AudioSource>();

	public void Play(AudioClip clip, float startTime, float duration)
	{
		if (clip == null) return;
		this.startTime = Mathf.Clamp(startTime, 0f, clip.length);
		this.duration = Mathf.Max(0.1f, Mathf.Min(duration, clip.length - this.startTime));
		StartingLevel = false;
		Source.clip = clip;
		Source.loop = false;
		Source.volume = 0f;
		Playing = true;
		Restart();
	}

	// Stops now, or fades out over fadeTime seconds; Playing is false at once either way.
	public void Stop(float fadeTime = 0f)
	{
		Playing = false;
		stopFadeTime = fadeTime;
		if (fadeTime <= 0f) Source.Stop();
	}

	// Jumps to a little before the end of the part, to hear where it loops.
	public void SeekToEnd()
	{
		if (Playing) Source.time = startTime + Mathf.Max(0f, duration - SeekToEndLead);
	}

	void Restart()
	{
		Source.time = startTime;
		if (!Source.isPlaying) Source.Play();
		Source.time = startTime;
		onStartPreviewSong?.Invoke();
	}

	void Update()
	{
		if (!Playing)
		{
			if (stopFadeTime > 0f && Source.isPlaying)
			{
				Source.volume = Mathf.MoveTowards(Source.volume, 0f, Time.unscaledDeltaTime / stopFadeTime);
				if (Source.volume <= 0f) Source.Stop();
			}
			return;
		}
		float t = Source.time - startTime;
		if (t >= duration || t < 0f || !Source.isPlaying)
		{
			Restart();
			t = 0f;
		}
		if (!StartingLevel) Source.volume = Mathf.Clamp01(Mathf.Min(t, duration - t) / FadeTime);
	}
}
