using UnityEngine;
using tk2dRuntime.TileMap;
using DG.Tweening;

public class SpriteFX : RDBase {

	/// <summary>
	/// Flash the specified sprite with an overlay color.
	/// </summary>
	/// <param name="sprite">Sprite.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="alpha">Alpha.</param>
	public static Tweener Flash(tk2dSprite sprite, float duration = 4f, float alpha = 1f) {
		// Starts at alpha and tweens flash down to 0 over duration.
		sprite.flash = alpha;
		Tweener flashFxTween = DOTween.To(
			() => { return sprite.flash; },
			x => { sprite.flash = x; },
			0f,
			duration
		);
		// Existing tweens are killed before this one is recorded, so an earlier flash cannot keep
		// writing to flash.
		sprite.KillAllTweens();
		sprite.tweens.Add(flashFxTween);
		return null;
	}

	/// <summary>
	/// Reverses the flash, graudally going from white to sprite as tween progresses
	/// </summary>
	public static Tweener ReverseFlash(tk2dSprite sprite, float duration = 1f, float alpha = 1f) {
		// Tweens flash from its current value up to 1.
		Tweener flashFxTween = DOTween.To(
			() => { return sprite.flash; },
			x => { sprite.flash = x; },
			1f,
			duration
		);
		sprite.KillAllTweens();
		sprite.tweens.Add(flashFxTween);
		return flashFxTween;
	}

	public static void Tint(tk2dSprite sprite, Color color) {
		sprite.KillAllTweens();
		sprite.overlayColor = color;
	}
}
