/*
 * Each entity adds itself to a static list in Awake and removes itself in OnDestroy. One shared
 * update action, registered by the first Awake, calls OnBeat on every active entity in the frames
 * the conductor flags as onBeat. The colour setters and tweens always write the entity's own
 * shaderData. shaderDataToUse is the data chosen by UpdateShaderDataSource or set directly, and it
 * falls back to shaderData when nothing was chosen. A border tween is stored and replaced by the
 * next one, but tint and opacity tweens are not stored, so they can overlap.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// A game object the rows and levels tint (its shader data, or the data of the entity it follows) and that hears every beat.
public class InvisibleEntity : RDBase
{
	static readonly List<InvisibleEntity> live = new List<InvisibleEntity>();
	/// <summary>
	/// This is a component on the holder object of RDExecuteOn, so it is destroyed with that
	/// holder. Unity's == null is then true, and the next Awake registers a new one.
	/// </summary>
	static scrExecuteOnUpdate beatWatch;

	public RDShaderProperties shaderData = new RDShaderProperties();
	public InvisibleEntity shaderDataSource;
	public bool usesOwnShaderData;
	public Renderer shaderRenderer;
	public int lastFrameUpdatedGraphics = -1;
	public scrVolumeTracker borderGlowTracker;
	public Tween borderColorTween;
	RDShaderProperties dataToUse;

	public RDShaderProperties shaderDataToUse { get => dataToUse ?? shaderData; set => dataToUse = value; }

	public float x
	{
		get => transform.localPosition.x;
		set { Vector3 p = transform.localPosition; p.x = value; transform.localPosition = p; }
	}

	public virtual void Awake()
	{
		live.Add(this);
		if (beatWatch == null) beatWatch = scrExecuteOnUpdate.Add(CallOnBeat);
	}

	public virtual void OnDestroy() => live.Remove(this);

	public virtual void OnBeat() { }

	public virtual void OnNewBar() { }

	// The conductor flags the frame a beat starts in; every entity hears it.
	static void CallOnBeat()
	{
		if (!scrConductor.instance.onBeat) return;
		// The loop walks a copy of the list, so OnBeat code that creates or destroys entities
		// doesn't change the list mid-loop. The null check skips destroyed entities that are still
		// listed.
		foreach (InvisibleEntity entity in live.ToArray())
			if (entity != null && entity.isActiveAndEnabled) entity.OnBeat();
	}

	public void UpdateShaderDataSource()
	{
		// Own data takes precedence over a source. If neither applies, dataToUse keeps whatever it
		// held before.
		if (usesOwnShaderData) dataToUse = shaderData;
		else if (shaderDataSource != null) dataToUse = shaderDataSource.shaderData;
	}

	public void SetAdditiveColor(Color color) => shaderData.additiveColor = color;
	public void SetOverlayColor(Color color) => shaderData.overlayColor = color;
	public void SetBorderType(bool outline) => shaderData.outline = outline ? 1 : 0;

	public void SetBorderColor(Color color, bool outline = false, float glowPower = 1f)
	{
		shaderData.borderColor = color;
		shaderData.outline = outline ? 1 : 0;
		shaderData.glowPower = glowPower;
	}

	public void TweenBorder(Color color, float duration, Ease ease)
	{
		// Killing the old tween first stops two tweens from writing borderColor at once.
		borderColorTween?.Kill();
		borderColorTween = DOTween.To(() => shaderData.borderColor, c => shaderData.borderColor = c, color, duration).SetEase(ease);
	}

	public void TweenTint(Color color, float duration, Ease ease) =>
		DOTween.To(() => shaderData.overlayColor, c => shaderData.overlayColor = c, color, duration).SetEase(ease);

	public void TweenOpacity(float opacity, float duration, Ease ease) =>
		DOTween.To(() => shaderData.opacity, o => shaderData.opacity = o, opacity, duration).SetEase(ease);

	public void TweenColor(Color overlay, Color border, float duration, Ease ease = Ease.Linear)
	{
		// Only the border half of this pair is stored in borderColorTween.
		TweenTint(overlay, duration, ease);
		TweenBorder(border, duration, ease);
	}
}
