// Stand-in for UnityEngine.Time: the frame clock, advanced by the host through PlayerLoopHost.Step.

namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;
		internal static float levelLoadTime;

		// Held in double and read as float, as Unity does: a float sum of frame steps drifts with the clock's size (by 0.1% after
		// 256 s, 2% after 4096 s), so timing would depend on how long the player (or the tests before) had run.
		static double clock, unscaledClock;
		public static float time => (float)clock;
		public static float deltaTime { get; private set; }
		public static float unscaledTime => (float)unscaledClock;
		public static float unscaledDeltaTime { get; private set; }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad => time - levelLoadTime;
		// The host's clock is the player's real time: frames may be stepped faster than the wall clock, and runs repeat exactly.
		public static float realtimeSinceStartup => unscaledTime;
		public static double realtimeSinceStartupAsDouble => unscaledClock;
		public static float timeScale
		{
			get => scale;
			set { if (value < 0) Debug.LogError("Time.timeScale can't be negative"); else scale = value; }
		}

		internal static void Advance(float seconds)
		{
			frameCount++;
			unscaledDeltaTime = seconds;
			unscaledClock += seconds;
			deltaTime = Mathf.Min(seconds, maximumDeltaTime) * scale;
			clock += deltaTime;
		}
	}
}
