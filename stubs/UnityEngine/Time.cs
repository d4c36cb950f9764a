// Stand-in for UnityEngine.Time: the frame clock, advanced by the host through PlayerLoopHost.Step.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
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
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
		public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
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
