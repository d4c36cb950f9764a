// Stand-in for UnityEngine.AudioSource: the play head of a clip, moved by the engine's frame clock and pitch; nothing is heard.
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip _clip;
		float _pitch = 1f;
		bool _loop, _ignoreListenerPause, playing, paused;
		double pos, at, startAt, endAt = double.PositiveInfinity, oneShotEnd; // pos: seconds into the clip at clock time `at`

		public float volume { get; set; } = 1f;
		public float panStereo { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public AudioClip clip { get => _clip; set { if (value != _clip) Stop(); _clip = value; } }
		public float pitch { get => _pitch; set { Advance(); _pitch = value; } }
		public bool loop { get => _loop; set { Advance(); _loop = value; } }
		public bool ignoreListenerPause { get => _ignoreListenerPause; set { Advance(); _ignoreListenerPause = value; at = Clock; } }
		public bool isPlaying { get { Advance(); return playing && !paused || Clock < oneShotEnd; } }
		public float time { get { Advance(); return (float)pos; } set { Advance(); pos = value; } }
		public int timeSamples { get => (int)(time * (_clip?.frequency ?? 0)); set => time = _clip == null ? 0 : (float)value / _clip.frequency; }

		double Clock => AudioListener.Clock(_ignoreListenerPause);

		// Moves the play head up to now; stops at the scheduled end or at the clip's end unless looping.
		void Advance()
		{
			double now = Clock;
			if (playing && !paused && _clip != null)
			{
				double from = System.Math.Max(at, startAt), to = System.Math.Min(now, endAt);
				if (to > from) pos += (to - from) * _pitch;
				double len = _clip.length;
				if (now >= endAt || len <= 0) Stop();
				else if (pos >= len || pos < 0)
				{
					if (_loop) pos = (pos % len + len) % len;
					else Stop();
				}
			}
			at = now;
		}

		// From the position `time` holds (0 after Stop); restarts from 0 if already playing.
		void Start(double startDelay)
		{
			Advance();
			if (_clip == null) return;
			if (playing) pos = 0;
			playing = true;
			paused = false;
			startAt = Clock + startDelay;
			endAt = double.PositiveInfinity;
		}

		public void Play() => Start(0);

		public void PlayScheduled(double time) => Start(time - AudioSettings.dspTime);

		public void SetScheduledStartTime(double time) { Advance(); startAt = Clock + time - AudioSettings.dspTime; }

		public void SetScheduledEndTime(double time) { Advance(); endAt = Clock + time - AudioSettings.dspTime; }

		public void Stop()
		{
			playing = paused = false;
			pos = oneShotEnd = 0;
			at = Clock;
		}

		public void Pause() { Advance(); paused = true; }

		public void UnPause() { Advance(); paused = false; }
	}

	public class AudioListener : Behaviour
	{
		static bool _pause;
		static double pausedAt, pausedFor;

		public static float volume { get; set; } = 1f;

		// Pausing the listener stops the clock of every source that does not ignore it.
		public static bool pause
		{
			get => _pause;
			set
			{
				if (value == _pause) return;
				if (value) pausedAt = Time.realtimeSinceStartupAsDouble;
				else pausedFor += Time.realtimeSinceStartupAsDouble - pausedAt;
				_pause = value;
			}
		}

		internal static double Clock(bool ignorePause) => ignorePause ? Time.realtimeSinceStartupAsDouble : (_pause ? pausedAt : Time.realtimeSinceStartupAsDouble) - pausedFor;

		// Nothing is heard: the spectrum is silence.
		public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) => System.Array.Clear(samples, 0, samples.Length);
	}

	public static class AudioSettings
	{
		// The output's clock: the frame clock the sources play on (no device here; frames may be stepped faster than real time).
		public static double dspTime => Time.realtimeSinceStartupAsDouble;
	}

	public enum AudioType { UNKNOWN = 0, AIFF = 2, MPEG = 13, OGGVORBIS = 14, VORBIS = 14, WAV = 20 }

	public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

	public class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }

	public class AudioHighPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }

	public class AudioDistortionFilter : Behaviour { public float distortionLevel { get; set; } = 0.5f; }
}
