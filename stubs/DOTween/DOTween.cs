// Stand-in for DOTween's static API (DOTween, DOVirtual) and its update: a hidden DontDestroyOnLoad object advances every running tween each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		public static float timeScale = 1f;
		public static LogBehaviour logBehaviour;

		// Running root tweens (tweens nested in a sequence are advanced by it and leave this list).
		static readonly List<Tween> tweens = new List<Tween>();
		static GameObject host;

		sealed class DOTweenUpdater : MonoBehaviour
		{
			/// <summary>
			/// Only Update drives this loop, so every active root tween is ticked there; DOTween
			/// itself also advances tweens from LateUpdate and FixedUpdate when they are set to
			/// those update types.
			/// </summary>
			void Update() => Tick(Time.deltaTime, Time.unscaledDeltaTime);
		}

		internal static void Add(Tween t)
		{
			if (host == null)
			{
				host = new GameObject("[DOTween]");
				host.AddComponent<DOTweenUpdater>();
				UnityEngine.Object.DontDestroyOnLoad(host);
			}
			tweens.Add(t);
		}

		static void Tick(float dt, float unscaledDt)
		{
			int n = tweens.Count;
			for (int i = 0; i < n; i++)
			{
				Tween t = tweens[i];
				if (!t.active || t.parent != null) continue;
				// As DOTween's safe mode: a tween whose target was destroyed is killed, and one that throws is killed with a warning.
				if (t.target is UnityEngine.Object o && o == null) { t.DoKill(false); continue; }
				try { t.Tick(t.isIndependentUpdate ? unscaledDt : dt); }
				catch (Exception e)
				{
					Debug.LogWarning("DOTween: a tween threw and was killed: " + e.Message);
					t.DoKill(false);
				}
			}
			tweens.RemoveAll(t => !t.active || t.parent != null);
		}

		static List<Tween> Find(Predicate<Tween> match) => tweens.FindAll(t => t.active && t.parent == null && match(t));

		static bool Is(Tween t, object targetOrId) => targetOrId != null && (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId));

		internal static int Each(object target, Action<Tween> action)
		{
			List<Tween> found = Find(t => Is(t, target));
			foreach (Tween t in found) action(t);
			return found.Count;
		}

		public static int Kill(object targetOrId, bool complete = false) => Each(targetOrId, t => t.DoKill(complete));

		public static int KillAll(bool complete = false, params object[] idsOrTargetsToExclude)
		{
			List<Tween> found = Find(t => idsOrTargetsToExclude == null || Array.FindIndex(idsOrTargetsToExclude, x => Is(t, x)) < 0);
			foreach (Tween t in found) t.DoKill(complete);
			return found.Count;
		}

		public static List<Tween> TweensByTarget(object target)
		{
			List<Tween> found = Find(t => ReferenceEquals(t.target, target));
			return found.Count > 0 ? found : null;
		}

		public static Sequence Sequence(object target = null)
		{
			var s = new Sequence { target = target };
			Add(s);
			return s;
		}

		public static TweenerCore<float, float, FloatOptions> To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
			new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, Plugs.F);

		public static TweenerCore<int, int, NoOptions> To(Func<int> getter, Action<int> setter, int endValue, float duration) =>
			new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, Plugs.I);

		public static TweenerCore<Color, Color, ColorOptions> To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
			new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, Plugs.C);

		public static TweenerCore<Color, Color, ColorOptions> ToAlpha(Func<Color> getter, Action<Color> setter, float endValue, float duration) =>
			Plugs.Alpha(getter, setter, endValue, duration);
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Sequence s = DOTween.Sequence().AppendInterval(delay);
			if (callback != null) s.AppendCallback(callback);
			s.isIndependentUpdate = ignoreTimeScale;
			return s;
		}

		public static Tweener Float(float from, float to, float duration, Action<float> onVirtualUpdate)
		{
			float value = from;
			return DOTween.To(() => value, x => { value = x; onVirtualUpdate(x); }, to, duration);
		}

		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType) =>
			from + (to - from) * Eases.Evaluate(easeType, lifetimePercentage, 1.70158f, 0f);
	}

	internal static class Plugs
	{
		internal static readonly Plug<float> F = new Plug<float> { lerp = (a, b, t) => a + (b - a) * t, add = (a, b) => a + b, snap = a => (float)Math.Round(a) };
		internal static readonly Plug<int> I = new Plug<int> { lerp = (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), add = (a, b) => a + b };
		internal static readonly Plug<Vector3> V3 = new Plug<Vector3> { lerp = Vector3.LerpUnclamped, add = (a, b) => a + b, snap = Round };
		internal static readonly Plug<Vector4> V4 = new Plug<Vector4> { lerp = (a, b, t) => a + (b - a) * t, add = (a, b) => a + b };
		internal static readonly Plug<Color> C = new Plug<Color> { lerp = Color.LerpUnclamped, add = (a, b) => a + b };

		internal static Vector3 Round(Vector3 a) => new Vector3((float)Math.Round(a.x), (float)Math.Round(a.y), (float)Math.Round(a.z));

		// A colour tween that writes only the alpha channel.
		internal static TweenerCore<Color, Color, ColorOptions> Alpha(Func<Color> get, Action<Color> set, float alpha, float duration) =>
			new TweenerCore<Color, Color, ColorOptions>(get, c => { Color cur = get(); cur.a = c.a; set(cur); }, new Color(0, 0, 0, alpha), duration, C);
	}

	// Easing curves: each family has an "in" curve; "out" mirrors it and "in-out" joins both halves.
	internal static class Eases
	{
		internal static float Evaluate(Ease e, float t, float s, float p)
		{
			if (e == Ease.Unset) e = Ease.OutQuad;
			if (e == Ease.Linear) return t;
			int k = (int)e - (int)Ease.InSine;
			if (e >= Ease.Flash) return Flash(t, s, p, k - 30);
			int family = k / 3;
			switch (k % 3)
			{
				case 0: return In(family, t, s, p);
				case 1: return 1f - In(family, 1f - t, s, p);
				default: return t < 0.5f ? In(family, 2f * t, s, p) / 2f : 1f - In(family, 2f - 2f * t, s, p) / 2f;
			}
		}

		static float In(int family, float t, float s, float p)
		{
			switch (family)
			{
				case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case 1: case 2: case 3: case 4: return (float)Math.Pow(t, family + 1);
				case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
				case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case 7:
					if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
					float a = Math.Max(1f, s), per = p > 0f ? p : 0.3f;
					double shift = per / (2 * Math.PI) * Math.Asin(1 / a);
					return -(float)(a * Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - shift) * 2 * Math.PI / per));
				case 8: return t * t * ((s + 1f) * t - s);
				default: return 1f - OutBounce(1f - t);
			}
		}

		static float OutBounce(float t)
		{
			const float n = 7.5625f, d = 2.75f;
			if (t < 1f / d) return n * t * t;
			if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
			if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
			return n * (t -= 2.625f / d) * t + 0.984375f;
		}

		// Flash eases go back and forth between start and end, as many times as the overshoot says (at least once):
		// an odd count ends on the end value, an even one back on the start. mode: 0 linear, 1 in, 2 out, 3 in-out strokes.
		static float Flash(float t, float s, float p, int mode)
		{
			// The period, which in DOTween weakens or strengthens the flashes over time, has no
			// effect here: it reaches only the nested quad stroke curves, which ignore it.
			int n = Math.Max(1, (int)s);
			float f = t * n;
			int i = Math.Min((int)f, n - 1);
			float local = f - i;
			if (mode > 0) local = Evaluate(Ease.InQuad + (mode - 1), local, s, p);
			return i % 2 == 0 ? local : 1f - local;
		}
	}
}
