/*
 * Plays the animated logo frame by frame. Rewind hides every image, records the start frame and
 * picks the Chinese or default word art. Update then advances the chosen Animatables and starts
 * them at fixed frame offsets. Each Animatable steps through its sprites by unscaled time, then
 * loops or holds the last sprite.
 */
using System;
using System.Runtime.CompilerServices;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

public class Logo : RDBase
{
	private void Awake()
	{
		if (this.playAtStart)
		{
			this.Rewind();
		}
	}

	public void Play(Logo.PlaybackPreset preset)
	{
		switch (preset)
		{
		case Logo.PlaybackPreset.Rhythm:
			break;
		case Logo.PlaybackPreset.Doctor:
			break;
		case Logo.PlaybackPreset.Monitor:
			break;
		case Logo.PlaybackPreset.RhythmDoctorLoop:
			break;
		default:
			return;
		}
	}

	public void Rewind()
	{
		this.initialFrame = Time.frameCount;
		this.monitor.image.enabled = false;
		this.rhythm.image.enabled = false;
		this.doctor.image.enabled = false;
		this.rhythmChinese.image.enabled = false;
		this.doctorChinese.image.enabled = false;
		this.currentRhythm = (RDString.isChinese ? this.rhythmChinese : this.rhythm);
		this.currentDoctor = (RDString.isChinese ? this.doctorChinese : this.doctor);
	}

	private void Update()
	{
		// A value of -1 means Rewind has not run yet, so nothing animates.
		if (this.initialFrame == -1)
		{
			return;
		}
		this.monitor.Update();
		this.currentRhythm.Update();
		this.currentDoctor.Update();
		// Each trigger tests for equality, so it fires on exactly one frame. For a rewind at frame
		// 100, the monitor starts at 111, and the words and optional scribble sound start at 126.
		int num = this.initialFrame + 10;
		if (Time.frameCount == num + 1)
		{
			this.monitor.Play(false);
		}
		if (Time.frameCount == num + 16)
		{
			if (this.playSounds)
			{
				scrConductor.PlayImmediately("sndScribble", 1f, RDUtils.GetMixerGroup("MainMenu"), 1f, 0f, false, false, false);
			}
			this.currentRhythm.Play(false);
			this.currentDoctor.Play(false);
		}
	}

	public Logo.Animatable monitor;
	public Logo.Animatable rhythm;
	public Logo.Animatable rhythmChinese;
	public Logo.Animatable doctor;
	public Logo.Animatable doctorChinese;
	private Logo.Animatable currentRhythm;
	private Logo.Animatable currentDoctor;
	public bool playAtStart = true;
	[NonSerialized]
	public bool playSounds = true;
	private int initialFrame = -1;

	[Serializable]
	public class Animatable
	{
		public void Play(bool rewind = false)
		{
			if (rewind)
			{
				this.time = 0f;
			}
			this.playing = true;
		}

		public void PlayPause()
		{
			this.playing = !this.playing;
		}

		public void Update()
		{
			if (!this.playing)
			{
				return;
			}
			this.image.enabled = true;
			this.time += Time.unscaledDeltaTime;
			// The sprite index is elapsed seconds times speed, so at speed 12 after 0.5 s it is 6.
			// Past the end, the index wraps when loop is set and otherwise stays on the last
			// sprite.
			int num = Mathf.FloorToInt(this.time * this.speed);
			if (num >= this.sprites.Length)
			{
				num = (this.loop ? (num % this.sprites.Length) : (this.sprites.Length - 1));
			}
			this.image.sprite = this.sprites[num];
		}

		public UnityEngine.UI.Image image;
		public Sprite[] sprites;
		public bool loop;
		public float speed;
		public float time;
		public bool playing;
	}

	public enum PlaybackPreset
	{
		Rhythm,
		Doctor,
		Monitor,
		RhythmDoctorLoop
	}
}
