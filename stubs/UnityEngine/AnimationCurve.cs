// Stand-in for UnityEngine.AnimationCurve, Keyframe and WrapMode: curves evaluated over their keyframes (Hermite, as Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	/// <summary>
	/// Keyframe carries no inWeight, outWeight or weightedMode here, so every segment is evaluated
	/// as unweighted Hermite, while Unity's Keyframe has these weights and bends weighted segments
	/// by them.
	/// </summary>
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		readonly List<Keyframe> keyList = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;
		public Keyframe this[int index] => keyList[index];
		public Keyframe[] keys
		{
			get => keyList.ToArray();
			set { keyList.Clear(); keyList.AddRange(value); keyList.Sort((a, b) => a.time.CompareTo(b.time)); }
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, slope), new Keyframe(timeEnd, valueEnd, slope, 0));
		}

		public float Evaluate(float time)
		{
			int n = keyList.Count;
			if (n == 0) return 0;
			if (n == 1) return keyList[0].value;
			float start = keyList[0].time, end = keyList[n - 1].time, len = end - start;
			if (time < start) time = Wrap(preWrapMode, time, start, len);
			else if (time > end) time = Wrap(postWrapMode, time, start, len);
			if (time <= start) return keyList[0].value;
			if (time >= end) return keyList[n - 1].value;
			int i = 1;
			while (keyList[i].time < time) i++;
			Keyframe a = keyList[i - 1], b = keyList[i];
			float dt = b.time - a.time, s = (time - a.time) / dt;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}

		static float Wrap(WrapMode mode, float t, float start, float len) => len <= 0 ? start : mode switch
		{
			WrapMode.Loop => start + Mathf.Repeat(t - start, len),
			WrapMode.PingPong => start + Mathf.PingPong(t - start, len),
			_ => t,
		};
	}
}
