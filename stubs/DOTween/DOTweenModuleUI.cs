// Stand-in for DOTween's UI module: shortcuts on Graphic (Image, Text, RawImage), Text, CanvasGroup and ScrollRect.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static partial class DOTweenModuleUI
	{
		// Writes the end text over the start text, one more character of it at a time.
		static readonly Plug<string> text = new Plug<string>
		{
			lerp = (a, b, t) =>
			{
				int n = (int)System.Math.Round(b.Length * System.Math.Max(0f, System.Math.Min(1f, t)));
				return b.Substring(0, n) + (a.Length > n ? a.Substring(n) : "");
			},
			add = (a, b) => a + b,
		};

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
			DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration) =>
			Plugs.Alpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
		/// <summary>
		/// DOTween's DOText takes rich-text and scramble options and by default treats rich-text
		/// tags as whole units; this stub takes neither and counts tag characters like any other
		/// text.
		/// </summary>
		public static TweenerCore<string, string, StringOptions> DOText(this Text target, string endValue, float duration) =>
			new TweenerCore<string, string, StringOptions>(() => target.text ?? "", s => target.text = s, endValue ?? "", duration, text) { target = target };
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
			DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).SetTarget(target);
		public static TweenerCore<float, float, FloatOptions> DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
			DOTween.To(() => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration).SetTarget(target);
		public static TweenerCore<float, float, FloatOptions> DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
			DOTween.To(() => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration).SetTarget(target);
	}
}
