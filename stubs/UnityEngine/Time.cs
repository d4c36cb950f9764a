// Stand-in for UnityEngine.Time: the frame clock, advanced by the host through PlayerLoopHost.Step.

namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;
		internal static float levelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime => deltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad => time - levelLoadTime;
		// The host's clock is the player's real time: frames may be stepped faster than the wall clock, and runs repeat exactly.
		public static float realtimeSinceStartup => unscaledTime;
		public static double realtimeSinceStartupAsDouble => unscaledTime;
		public static float timeScale
		{
			get => scale;
			set { if (value < 0) Debug.LogError("Time.timeScale can't be negative"); else scale = value; }
		}

		internal static void Advance(float seconds)
		{
			frameCount++;
			unscaledDeltaTime = seconds;
			unscaledTime += seconds;
			deltaTime = Mathf.Min(seconds, maximumDeltaTime) * scale;
			time += deltaTime;
		}
	}
}
