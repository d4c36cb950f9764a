// Stand-in for DOTween's tween types (Tween, Tweener, TweenerCore, Sequence): a small tween engine of its own, driven by DOTween's frame hook.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

	// Order matters: Eases.Evaluate reads family and mode from the value (3 per family after Linear).
	public enum Ease
	{
		Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart,
		InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic,
		InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
	}

	/// <summary>
	/// Only Restart and Yoyo exist here; DOTween's LoopType also has Incremental.
	/// </summary>
	public enum LoopType { Restart, Yoyo }
	/// <summary>
	/// DOTween's RotateMode also has WorldAxisAdd, which this stub leaves out.
	/// </summary>
	public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }
	/// <summary>
	/// Only Normal exists here; DOTween also offers the Late, Fixed and Manual update loops.
	/// </summary>
	public enum UpdateType { Normal }
	/// <summary>
	/// DOTween's LogBehaviour also has Verbose and ErrorsOnly.
	/// </summary>
	public enum LogBehaviour { Default }
	/// <summary>
	/// DOTween's ShakeRandomnessMode also has Harmonic.
	/// </summary>
	public enum ShakeRandomnessMode { Full }

	public abstract class Tween
	{
		public float timeScale = 1f;
		public TweenCallback onComplete;
		internal TweenCallback onStart, onUpdate, onKill, onPlay, onRewind;
		internal object id, target;
		internal Sequence parent;
		internal Ease ease = Ease.OutQuad;
		internal AnimationCurve curve;
		internal EaseFunction easeFunc;
		internal float duration, delay, delayElapsed, overshoot = 1.70158f, period, loopPos;
		internal int loops = 1, completedLoops;
		internal LoopType loopType;
		internal bool isIndependentUpdate, isRelative, isBackwards, isPlaying = true, started, isComplete, playFired, snapping;
		// Time is kept in double so that tweens lasting millions of seconds still move by a frame's time.
		internal double fullPos;

		public bool active { get; internal set; } = true;
		public float position => loopPos;
		public float fullPosition { get => (float)fullPos; set => this.Goto(value, isPlaying); }

		internal double FullDuration => loops < 0 ? double.PositiveInfinity : (double)duration * loops;

		internal float EaseValue(float t) =>
			curve != null ? curve.Evaluate(t) : easeFunc != null ? easeFunc(t * duration, duration, overshoot, period) : Eases.Evaluate(ease, t, overshoot, period);

		internal virtual void Startup() { }
		internal abstract void Render(float t, bool newLoop, bool callbacks);

		internal void Tick(float dt)
		{
			if (!isPlaying) return;
			dt *= timeScale * DOTween.timeScale;
			if (!isBackwards && delayElapsed < delay)
			{
				delayElapsed += dt;
				if (delayElapsed < delay) return;
				dt = delayElapsed - delay;
			}
			if (!playFired)
			{
				playFired = true;
				onPlay?.Invoke();
			}
			if (!isBackwards) { GotoInternal(fullPos + dt, true); return; }
			GotoInternal(fullPos - dt, true);
			if (active && fullPos <= 0)
			{
				isPlaying = false;
				onRewind?.Invoke();
			}
		}

		internal void GotoInternal(double to, bool callbacks)
		{
			if (!active) return;
			double full = FullDuration;
			to = Math.Max(0, Math.Min(to, full));
			if (!started)
			{
				started = true;
				Startup();
				onStart?.Invoke();
				if (!active) return;
			}
			else if (parent != null && to == fullPos) return;
			int cl = 0;
			float p = 0;
			if (duration > 0)
			{
				cl = (int)Math.Floor(to / duration);
				p = (float)(to - cl * (double)duration);
				if (loops >= 0 && cl >= loops) { cl = loops; p = duration; }
			}
			else if (loops >= 0 && to >= full) cl = loops;
			// The loop being shown: reaching the end shows the last loop's end, not a new loop.
			int renderLoop = loops >= 0 && cl == loops ? cl - 1 : cl;
			bool newLoop = renderLoop > (loops >= 0 && completedLoops == loops ? completedLoops - 1 : completedLoops);
			fullPos = to;
			completedLoops = cl;
			loopPos = p;
			float t = duration > 0 ? p / duration : 1f;
			if (loopType == LoopType.Yoyo && renderLoop % 2 == 1) t = 1f - t;
			Render(t, newLoop, callbacks);
			if (!active) return;
			onUpdate?.Invoke();
			bool done = loops >= 0 && to >= full;
			if (!done) { isComplete = false; return; }
			if (isComplete || !active) return;
			isComplete = true;
			isPlaying = false;
			onComplete?.Invoke();
			if (parent == null && isComplete) DoKill(false);
		}

		internal void DoComplete(bool callbacks)
		{
			if (!active || loops < 0) return;
			delayElapsed = delay;
			GotoInternal(FullDuration, callbacks);
		}

		internal void DoKill(bool complete)
		{
			if (!active) return;
			if (complete) DoComplete(true);
			if (!active) return;
			active = false;
			isPlaying = false;
			if (this is Sequence s) s.KillChildren();
			onKill?.Invoke();
		}
	}

	public abstract class Tweener : Tween { }

	public sealed class Sequence : Tween
	{
		sealed class Item
		{
			public float time;
			public Tween tween;
			public TweenCallback callback;
		}

		readonly List<Item> items = new List<Item>();
		float lastStart, lastTime = -1f;

		internal Sequence() => ease = Ease.Linear;

		void Add(Item item)
		{
			int i = items.Count;
			while (i > 0 && items[i - 1].time > item.time) i--;
			items.Insert(i, item);
		}

		public Sequence Append(Tween t) => Insert(duration, t);
		public Sequence Join(Tween t) => Insert(lastStart, t);
		public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);
		public Sequence JoinCallback(TweenCallback callback) => InsertCallback(lastStart, callback);

		public Sequence Insert(float atPosition, Tween t)
		{
			if (t == null || !t.active || t.parent != null) return this;
			t.parent = this;
			if (t.loops < 0) t.loops = 1;
			Add(new Item { time = atPosition + t.delay, tween = t });
			lastStart = atPosition;
			duration = Math.Max(duration, atPosition + t.delay + (float)t.FullDuration);
			return this;
		}

		Sequence InsertCallback(float atPosition, TweenCallback callback)
		{
			Add(new Item { time = atPosition, callback = callback });
			lastStart = atPosition;
			duration = Math.Max(duration, atPosition);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			lastStart = duration;
			duration += interval;
			return this;
		}

		public Sequence PrependInterval(float interval)
		{
			foreach (Item it in items) it.time += interval;
			duration += interval;
			return this;
		}

		internal void KillChildren()
		{
			foreach (Item it in items) it.tween?.DoKill(false);
		}

		internal override void Render(float t, bool newLoop, bool callbacks)
		{
			if (newLoop && loopType == LoopType.Restart)
			{
				// Finish the loop just left, then send every child back to its start, last first.
				RenderTime(duration, callbacks);
				for (int i = items.Count - 1; i >= 0; i--)
					if (items[i].tween != null && items[i].tween.started) items[i].tween.GotoInternal(0, false);
				lastTime = -1f;
			}
			if (active) RenderTime(EaseValue(t) * duration, callbacks);
		}

		void RenderTime(float time, bool callbacks)
		{
			bool forward = time >= lastTime;
			for (int k = 0; k < items.Count && active; k++)
			{
				Item it = items[forward ? k : items.Count - 1 - k];
				if (it.tween == null)
				{
					if (forward && callbacks && it.time > lastTime && it.time <= time) it.callback?.Invoke();
				}
				else if (time >= it.time || it.tween.started) it.tween.GotoInternal(Math.Max(0f, time - it.time), callbacks);
			}
			lastTime = time;
		}
	}
}

namespace DG.Tweening.Core
{
	// T1 is the target's property type and T2 the tweened value type; the game's tweens use the same type for both.
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener
	{
		internal readonly Func<T2> getter;
		internal readonly Action<T2> setter;
		internal readonly Plug<T2> plug;
		internal Func<T2, T2, float, T2> lerp;
		internal T2 startValue, endValue;
		internal bool fromSet;
		internal int axis = -1;

		internal TweenerCore(Func<T2> getter, Action<T2> setter, T2 endValue, float duration, Plug<T2> plug)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.plug = plug;
			lerp = plug.lerp;
			DOTween.Add(this);
		}

		internal override void Startup()
		{
			if (!fromSet) startValue = getter();
			if (isRelative) endValue = plug.add(startValue, endValue);
		}

		internal void Set(T2 value) => setter(snapping && plug.snap != null ? plug.snap(value) : value);

		internal override void Render(float t, bool newLoop, bool callbacks) => Set(lerp(startValue, endValue, EaseValue(t)));

		internal void SetFrom(T2 from, bool setImmediately, bool relative)
		{
			startValue = relative ? plug.add(getter(), from) : from;
			fromSet = true;
			if (setImmediately) Set(startValue);
		}
	}

	// How a value type is interpolated, offset and rounded.
	internal sealed class Plug<T>
	{
		internal Func<T, T, float, T> lerp;
		internal Func<T, T, T> add;
		internal Func<T, T> snap;
	}
}

namespace DG.Tweening.Plugins.Options
{
	/// <summary>
	/// These are empty classes here. In DOTween the option types are structs that hold each
	/// plugin's settings, such as snapping.
	/// </summary>
	public class FloatOptions { }
	public class VectorOptions { }
	public class ColorOptions { }
	public class StringOptions { }
	public class NoOptions { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
	/// <summary>
	/// Empty here; DOTween's Path holds the waypoints and the data computed from them.
	/// </summary>
	public class Path { }
}
