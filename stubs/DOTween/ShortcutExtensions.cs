// Stand-in for DOTween's shortcuts on Component, Transform and RectTransform (DOMove, DOScale, DORotate, DOJump, DOShake*, DOAnchorPos, DOKill, ...).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static partial class ShortcutExtensions
	{
		internal static TweenerCore<Vector3, Vector3, VectorOptions> V3(Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, object target, bool snapping = false) =>
			new TweenerCore<Vector3, Vector3, VectorOptions>(get, set, end, duration, Plugs.V3) { target = target, snapping = snapping };

		// Tweens one axis of a vector property and leaves the others as they are at each step.
		internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(Func<Vector3> get, Action<Vector3> set, int axis, float end, float duration, object target, bool snapping = false)
		{
			Vector3 e = Vector3.zero;
			e[axis] = end;
			var t = V3(get, v => { Vector3 cur = get(); cur[axis] = v[axis]; set(cur); }, e, duration, target, snapping);
			t.axis = axis;
			return t;
		}

		// A shake: a fixed path of points drawn from UnityEngine.Random, each turned about half a circle (± randomness degrees)
		// from the one before, shrinking to nothing when fadeOut; it ends where it started.
		internal static TweenerCore<Vector3, Vector3, VectorOptions> Shake(Func<Vector3> get, Action<Vector3> set, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut, object target, bool snapping = false)
		{
			int n = Math.Max(2, (int)Math.Round(vibrato * duration));
			var points = new Vector3[n + 1];
			float angle = UnityEngine.Random.Range(-randomness, randomness);
			for (int i = 1; i < n; i++)
			{
				double r = angle * Math.PI / 180;
				float k = fadeOut ? 1f - (float)i / n : 1f;
				points[i] = new Vector3((float)Math.Cos(r) * strength.x, (float)Math.Sin(r) * strength.y, UnityEngine.Random.Range(-1f, 1f) * strength.z) * k;
				angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
			}
			var t = V3(get, set, Vector3.zero, duration, target, snapping).SetEase(Ease.Linear);
			t.lerp = (start, end, p) =>
			{
				float f = Math.Max(0f, Math.Min(1f, p)) * n;
				int i = Math.Min((int)f, n - 1);
				return start + Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
			};
			return t;
		}

		static TweenerCore<Vector3, Vector3, VectorOptions> Jump(Func<Vector3> get, Action<Vector3> set, Vector3 end, float jumpPower, int numJumps, float duration, bool snapping, object target)
		{
			var t = V3(get, set, end, duration, target, snapping);
			t.lerp = (a, b, p) =>
			{
				float f = p * Math.Max(1, numJumps) % 1f;
				return Vector3.LerpUnclamped(a, b, p) + Vector3.up * (4f * jumpPower * f * (1f - f));
			};
			return t;
		}

		static TweenerCore<Vector3, Vector3, VectorOptions> Rotate(Transform tr, bool local, Vector3 end, float duration, RotateMode mode)
		{
			Func<Quaternion> get = local ? () => tr.localRotation : () => tr.rotation;
			Action<Quaternion> set = local ? q => tr.localRotation = q : q => tr.rotation = q;
			if (mode == RotateMode.LocalAxisAdd)
			{
				// The tweened value is the rotation added about the object's own axes to the one it had when the tween started.
				Quaternion from = Quaternion.identity;
				return V3(() => { from = get(); return Vector3.zero; }, v => set(from * Quaternion.Euler(v)), end, duration, tr);
			}
			// DOTween's WorldAxisAdd mode adds end about the world axes; here every mode but Fast
			// and LocalAxisAdd tweens the Euler angles straight to end, with no shortest-path
			// wrap.
			var t = V3(() => get().eulerAngles, v => set(Quaternion.Euler(v)), end, duration, tr);
			if (mode == RotateMode.Fast)
				t.lerp = (a, b, p) => a + new Vector3(Mathf.DeltaAngle(a.x, b.x), Mathf.DeltaAngle(a.y, b.y), Mathf.DeltaAngle(a.z, b.z)) * p;
			return t;
		}

		public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
		public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Each(target, t => t.DoComplete(withCallbacks));
		public static int DOPause(this Component target) => DOTween.Each(target, t => t.Pause());
		public static int DOPlay(this Component target) => DOTween.Each(target, t => t.Play());

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
			V3(() => target.position, v => target.position = v, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
			Axis(() => target.position, v => target.position = v, 0, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
			Axis(() => target.position, v => target.position = v, 1, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
			V3(() => target.localPosition, v => target.localPosition = v, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
			Axis(() => target.localPosition, v => target.localPosition = v, 0, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
			Axis(() => target.localPosition, v => target.localPosition = v, 1, endValue, duration, target, snapping);

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
			V3(() => target.localScale, v => target.localScale = v, endValue, duration, target);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
			target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
			Axis(() => target.localScale, v => target.localScale = v, 0, endValue, duration, target);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration) =>
			Axis(() => target.localScale, v => target.localScale = v, 1, endValue, duration, target);

		public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			Rotate(target, false, endValue, duration, mode);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			Rotate(target, true, endValue, duration, mode);

		/// <summary>
		/// DOTween's DOJump returns a Sequence; here it is a single tweener along a straight line
		/// plus a lift of 4·jumpPower·f·(1−f), which peaks at jumpPower halfway through each jump
		/// (f = 0.5).
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
			Jump(() => target.position, v => target.position = v, endValue, jumpPower, numJumps, duration, snapping, target);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
			Jump(() => target.localPosition, v => target.localPosition = v, endValue, jumpPower, numJumps, duration, snapping, target);

		/// <summary>
		/// DOTween uses randomnessMode to choose between fully random and more balanced (Harmonic)
		/// shake directions; this stub ignores it, so every shake is drawn the same way.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
			target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
			Shake(() => target.localPosition, v => target.localPosition = v, duration, strength, vibrato, randomness, fadeOut, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
			Shake(() => target.localEulerAngles, v => target.localEulerAngles = v, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut, target);
	}

	public static partial class DOTweenModuleUI
	{
		/// <summary>
		/// DOTween returns Vector2 tweeners for anchored position, anchors, pivot and size; these
		/// tween a Vector3 instead, whose z ends at zero and is dropped when written back to the
		/// Vector2 property.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
			ShortcutExtensions.V3(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false) =>
			ShortcutExtensions.V3(() => target.anchoredPosition3D, v => target.anchoredPosition3D = v, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
			ShortcutExtensions.Axis(() => target.anchoredPosition, v => target.anchoredPosition = v, 0, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
			ShortcutExtensions.Axis(() => target.anchoredPosition, v => target.anchoredPosition = v, 1, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
			ShortcutExtensions.V3(() => target.anchorMax, v => target.anchorMax = v, endValue, duration, target, snapping);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOPivot(this RectTransform target, Vector2 endValue, float duration) =>
			ShortcutExtensions.V3(() => target.pivot, v => target.pivot = v, endValue, duration, target);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
			ShortcutExtensions.V3(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, target, snapping);
		/// <summary>
		/// randomnessMode is ignored here as in DOShakePosition; the Vector2 strength gives a z
		/// strength of zero, so the z part of every shake point is zero.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
			ShortcutExtensions.Shake(() => target.anchoredPosition, v => target.anchoredPosition = v, duration, strength, vibrato, randomness, fadeOut, target, snapping);
	}
}
