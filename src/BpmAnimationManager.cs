/*
 * Raises onBeat in step with the song preview, timed by the audio DSP clock. SetBpm folds the
 * tempo into 70–200 and turns the first-beat offset into a wait after the preview start.
 * OnStartPreviewSong, hooked up in Awake, restarts that wait. Update fires onBeat when the wait
 * ends and every 60/bpm seconds after, passing the seconds to the next beat.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(PreviewSongPlayer))]
public class BpmAnimationManager : RDBase
{
	private const float MinBpm = 70f;

	private const float MaxBpm = 200f;

	private const float DefaultBpm = 100f;

	public static BpmAnimationManager instance;

	public static float deltaDspTime;

	public BpmAnimationManager.OnBeat onBeat;

	private PreviewSongPlayer previewSongPlayer;

	private double lastDspTime;

	private float currentTime;

	private float timeToNextBeat;

	private float bpm;

	private float offset;

	private bool hasWaitedOffsetTime;

	private void Awake()
	{
		BpmAnimationManager.instance = this;
		// An empty handler lets onBeat be called with no null check.
		this.onBeat = delegate(float timeToNextBeat)
		{
		};
		this.previewSongPlayer = base.GetComponent<PreviewSongPlayer>();
		this.previewSongPlayer.onStartPreviewSong = (PreviewSongPlayer.OnStartPreviewSong)Delegate.Combine(this.previewSongPlayer.onStartPreviewSong, new PreviewSongPlayer.OnStartPreviewSong(this.OnStartPreviewSong));
		this.bpm = 100f;
	}

	private void Start()
	{
		this.currentTime = 0f;
		this.lastDspTime = AudioSettings.dspTime;
	}

	private void Update()
	{
		if (this.bpm < 0f)
		{
			return;
		}
		BpmAnimationManager.deltaDspTime = (float)(AudioSettings.dspTime - this.lastDspTime);
		this.currentTime += BpmAnimationManager.deltaDspTime;
		this.lastDspTime = AudioSettings.dspTime;
		if (this.hasWaitedOffsetTime)
		{
			if (this.currentTime >= this.timeToNextBeat)
			{
				// Keeping the overshoot stops beats drifting on late frames.
				this.currentTime -= this.timeToNextBeat;
				this.timeToNextBeat = 60f / this.bpm;
				this.onBeat(this.timeToNextBeat);
				return;
			}
		}
		else if (this.currentTime >= this.offset)
		{
			this.hasWaitedOffsetTime = true;
			this.currentTime -= this.offset;
			this.timeToNextBeat = 60f / this.bpm;
			this.onBeat(this.timeToNextBeat);
		}
	}

	private void OnStartPreviewSong()
	{
		this.hasWaitedOffsetTime = false;
		this.currentTime = 0f;
		this.onBeat(0f);
	}

	public void SetBpm(float newBpm, float newOffset = 0f)
	{
		this.bpm = ((newBpm <= 0f) ? 100f : newBpm);
		// Halves or doubles into range: 260 becomes 130, and 35 becomes 70.
		do
		{
			if (this.bpm > 200f)
			{
				this.bpm /= 2f;
			}
			else if (this.bpm < 70f)
			{
				this.bpm *= 2f;
			}
		}
		while (this.bpm < 70f || this.bpm > 200f);
		newOffset /= 1000f;
		float num = newOffset + RDCalibration.calibration_v;
		float num2 = 60f / this.bpm;
		// Whole beats are added until the beat is not before the preview start: 200 ms at 120 bpm,
		// with zero calibration and a start of 10 s, gives 10.2 s, so the offset is 0.2 s.
		while (num < this.previewSongPlayer.startTime)
		{
			num += num2;
		}
		this.offset = num - this.previewSongPlayer.startTime;
		this.currentTime = 0f;
	}

	public delegate void OnBeat(float timeToNextBeat);
}
