// Stand-in for TempoStudio's native audio engine (TempoAudio, TempoSound): there is no audio device here; the engine's clock
// runs on the audio clock (AudioSettings.dspTime) from StartClock, and sounds keep their settings and schedule; nothing is heard.
using UnityEngine;

namespace TempoStudio
{
	public static class TempoAudio
	{
		static double clockStart;

		// Seconds since the clock started, counted from its start sample (48 kHz output).
		public static double Clock => AudioSettings.dspTime - clockStart;
		public static float Volume { get; set; } = 1f;

		public static void StartClock(int startSample) => clockStart = AudioSettings.dspTime - startSample / 48000d;
	}

	public class TempoSound : MonoBehaviour
	{
		AudioClip clip;
		double? scheduledTime;

		public float Volume { get; set; } = 1f;
		public float Pan { get; set; }

		public void Init(AudioClip clip) => this.clip = clip;
		public void Play() => scheduledTime = TempoAudio.Clock;
		public void Schedule(double time) => scheduledTime = time;
		public void Unschedule() => scheduledTime = null;
	}
}

namespace TempoStudio.Core
{
	static class StandIn { }
}

namespace TempoStudio.Utils
{
	static class StandIn { }
}
