// Stand-in for DOTween's shortcuts on Material, AudioSource and SpriteRenderer (DOColor, DOFade, DOFloat, DOVector, DOKill).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static partial class ShortcutExtensions
	{
		public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration) =>
			target.DOColor(endValue, Shader.PropertyToID(property), duration);
		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, int propertyID, float duration) =>
			DOTween.To(() => target.GetColor(propertyID), c => target.SetColor(propertyID, c), endValue, duration).SetTarget(target);
		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration) =>
			Plugs.Alpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);

		public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration) =>
			target.DOFloat(endValue, Shader.PropertyToID(property), duration);
		public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, int propertyID, float duration) =>
			DOTween.To(() => target.GetFloat(propertyID), v => target.SetFloat(propertyID, v), endValue, duration).SetTarget(target);

		public static TweenerCore<Vector4, Vector4, VectorOptions> DOVector(this Material target, Vector4 endValue, string property, float duration) =>
			target.DOVector(endValue, Shader.PropertyToID(property), duration);
		public static TweenerCore<Vector4, Vector4, VectorOptions> DOVector(this Material target, Vector4 endValue, int propertyID, float duration) =>
			new TweenerCore<Vector4, Vector4, VectorOptions>(() => target.GetVector(propertyID), v => target.SetVector(propertyID, v), endValue, duration, Plugs.V4) { target = target };

		/// <summary>
		/// DOTween clamps endValue to the 0 to 1 range before tweening the volume; this stub passes
		/// endValue on as given.
		/// </summary>
		public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration) =>
			DOTween.To(() => target.volume, v => target.volume = v, endValue, duration).SetTarget(target);

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration) =>
			DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
		public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) =>
			Plugs.Alpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
	}
}
