// Stand-in for DOTween's tween settings and controls (SetEase, SetLoops, OnComplete, Kill, Goto, ...); like DOTween's, they do nothing on a null or killed tween.
using System.Collections;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenExtensions
	{
		static bool Ok(Tween t) => t != null && t.active;

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (Ok(t)) { t.ease = ease; t.curve = null; t.easeFunc = null; }
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
		{
			if (Ok(t)) t.SetEase(ease).overshoot = overshoot;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
		{
			if (Ok(t)) { t.SetEase(ease, amplitude).period = period; }
			return t;
		}

		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			if (Ok(t)) { t.curve = animCurve; t.easeFunc = null; }
			return t;
		}

		public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween
		{
			if (Ok(t)) { t.easeFunc = customEase; t.curve = null; }
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (Ok(t)) t.delay = delay;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			if (Ok(t)) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; }
			return t;
		}

		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			if (Ok(t)) t.isRelative = isRelative;
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			if (Ok(t)) t.id = id;
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			if (Ok(t)) t.target = target;
			return t;
		}

		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			if (Ok(t)) t.isIndependentUpdate = isIndependentUpdate;
			return t;
		}

		/// <summary>
		/// The updateType argument is ignored here; DOTween uses it to choose which update loop
		/// advances the tween.
		/// </summary>
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween => t.SetUpdate(isIndependentUpdate);

		/// <summary>
		/// Here this is accepted on any tween. DOTween offers SetOptions(snapping) only on tweeners
		/// whose plugin supports snapping.
		/// </summary>
		public static T SetOptions<T>(this T t, bool snapping) where T : Tween
		{
			if (Ok(t)) t.snapping = snapping;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (Ok(t)) t.onComplete = action;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			if (Ok(t)) t.onStart = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (Ok(t)) t.onUpdate = action;
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (Ok(t)) t.onKill = action;
			return t;
		}

		public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
		{
			if (Ok(t)) t.onPlay = action;
			return t;
		}

		public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
		{
			if (Ok(t)) t.onRewind = action;
			return t;
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (Ok(t) && !(t.isComplete && !t.isBackwards)) t.isPlaying = true;
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (Ok(t)) { t.isPlaying = false; t.playFired = false; }
			return t;
		}

		// From: the tween starts at fromValue instead of the target's value (sent there now if setImmediately).
		public static TweenerCore<T1, T2, O> From<T1, T2, O>(this TweenerCore<T1, T2, O> t, T2 fromValue, bool setImmediately = true, bool isRelative = false)
		{
			if (Ok(t)) t.SetFrom(fromValue, setImmediately, isRelative);
			return t;
		}

		// A single number starts the tweened axis (or every axis).
		public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t, float fromValue, bool setImmediately = true, bool isRelative = false)
		{
			if (!Ok(t)) return t;
			Vector3 v = isRelative ? Vector3.zero : t.getter();
			if (t.axis < 0) v = new Vector3(fromValue, fromValue, fromValue);
			else v[t.axis] = fromValue;
			t.SetFrom(v, setImmediately, isRelative);
			return t;
		}

		// A single number starts the alpha.
		public static TweenerCore<Color, Color, ColorOptions> From(this TweenerCore<Color, Color, ColorOptions> t, float fromAlphaValue, bool setImmediately = true, bool isRelative = false)
		{
			if (!Ok(t)) return t;
			Color c = isRelative ? Color.clear : t.getter();
			c.a = fromAlphaValue;
			t.SetFrom(c, setImmediately, isRelative);
			return t;
		}

		public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);

		public static void Complete(this Tween t, bool withCallbacks = false) => t?.DoComplete(withCallbacks);

		public static void Goto(this Tween t, float to, bool andPlay = false)
		{
			if (!Ok(t)) return;
			t.delayElapsed = t.delay;
			t.GotoInternal(to, true);
			if (t.active) t.isPlaying = andPlay && !t.isComplete;
		}

		public static void Rewind(this Tween t)
		{
			t.Goto(0);
			if (Ok(t)) t.delayElapsed = 0;
		}

		public static void Flip(this Tween t)
		{
			if (Ok(t)) t.isBackwards = !t.isBackwards;
		}

		public static void PlayForward(this Tween t)
		{
			if (Ok(t)) { t.isBackwards = false; t.Play(); }
		}

		public static void PlayBackwards(this Tween t)
		{
			if (Ok(t)) { t.isBackwards = true; t.isPlaying = t.fullPos > 0; }
		}

		public static float Duration(this Tween t, bool includeLoops = true) => t == null ? 0f : includeLoops ? (float)t.FullDuration : t.duration;

		public static bool IsActive(this Tween t) => t != null && t.active;

		public static bool IsPlaying(this Tween t) => Ok(t) && t.isPlaying;

		// For coroutines: `yield return tween.WaitForCompletion();` resumes once the tween completes or is killed.
		public static IEnumerator WaitForCompletion(this Tween t)
		{
			while (Ok(t) && !t.isComplete) yield return null;
		}
	}
}
