// Stand-in for DOTween's 2D Toolkit module: colour, fade and scale tweens on tk2d sprites.
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public static class ShortcutExtensionsTk2d
{
	public static TweenerCore<Color, Color, ColorOptions> DOColor(this tk2dBaseSprite target, Color endValue, float duration) =>
		DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
	public static TweenerCore<Color, Color, ColorOptions> DOFade(this tk2dBaseSprite target, float endValue, float duration) =>
		Plugs.Alpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
	public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this tk2dBaseSprite target, float endValue, float duration) =>
		ShortcutExtensions.Axis(() => target.scale, v => target.scale = v, 1, endValue, duration, target);
}
