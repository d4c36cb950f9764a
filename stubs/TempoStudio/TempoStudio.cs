// Stand-in for TempoStudio's native audio engine (TempoAudio, TempoSound): the engine is not available here; TempoAudio.IsAvailable is false and every other call throws PlatformNotSupportedException, so the game uses its Unity AudioSource path (RWSoundController_Unity, RWSoundHandler_Unity).
using System;
using UnityEngine;

namespace TempoStudio
{
	public static class TempoAudio
	{
		public static bool IsAvailable => false;
		public static double Clock => throw Unsupported();
		public static float Volume { set => throw Unsupported(); }

		public static void StartClock(int startSample) => throw Unsupported();

		internal static PlatformNotSupportedException Unsupported() => new PlatformNotSupportedException("TempoStudio audio engine is not available here");
	}

	public class TempoSound : MonoBehaviour
	{
		public float Volume { get => throw TempoAudio.Unsupported(); set => throw TempoAudio.Unsupported(); }
		public float Pan { get => throw TempoAudio.Unsupported(); set => throw TempoAudio.Unsupported(); }

		public void Init(AudioClip clip) => throw TempoAudio.Unsupported();
		public void Play() => throw TempoAudio.Unsupported();
		public void Schedule(double time) => throw TempoAudio.Unsupported();
		public void Unschedule() => throw TempoAudio.Unsupported();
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
