/*
 * Drives a shader-drawn sine and triangle wave in which up to four pulses share one material. Each
 * shader property is a Vector4 whose component at pulseIndex belongs to one pulse, and
 * SetVectorComponent changes one component at a time. UpdateVisuals evaluates the pulse's
 * animation curves at time t and applies row and per-pulse multipliers. In hold mode it also
 * scrolls, compresses and bobs the wave. UpdateColor fades a flash highlight back to the wave
 * colour, and the shadow methods fade a shadow copy out and then disable it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public class RDWaveRenderer_Pulse : RDWaveRenderer
{
	/// <summary>
	/// The keywords are built once from the first material's shader and then reused by every
	/// instance, so all pulse materials are expected to use that same shader.
	/// </summary>
	public static void SetupLocalKeywords(Material material)
	{
		if (localKeywordsSetup)
		{
			return;
		}
		heartKeyword = new LocalKeyword(material.shader, "HEART");
		shadowKeyword = new LocalKeyword(material.shader, "SHADOW");
		waves2Keyword = new LocalKeyword(material.shader, "_2WAVES");
		waves3Keyword = new LocalKeyword(material.shader, "_3WAVES");
		waves4Keyword = new LocalKeyword(material.shader, "_4WAVES");
		outlineKeyword = new LocalKeyword(material.shader, "OUTLINE");
		glowKeyword = new LocalKeyword(material.shader, "GLOW");
		localKeywordsSetup = true;
	}

	public override void Awake()
	{
		base.Awake();
		// Starts with zero height for all four pulses, so no pulse is drawn before UpdateVisuals
		// sets one.
		material.SetVector(RDWaveRenderer.sineHeightID, Vector4.zero);
		SetupLocalKeywords(material);
		material.SetKeyword(ref heartKeyword, isHeart);
		material.SetKeyword(ref shadowKeyword, isShadow);
	}

	public override void UpdateVisuals(float t, float wavePos, int pulseIndex = 0)
	{
		if (waveAnimations[pulseIndex] == null)
		{
			return;
		}
		float waveHeight = GetWaveHeight(t, pulseIndex);
		RDWaveAnimation rdwaveAnimation = waveAnimations[pulseIndex];
		currentAnim = rdwaveAnimation;
		if (pulseIndex == 0)
		{
			RDWaveManager.heldwave_t = wavePos;
		}
		// Time is stepped at heldwave_offsetFPS. Example: at 10 fps, a Time.time of 1.23 gives
		// floor(12.3) / 10 = 1.2, so the held wave scrolls in steps and not smoothly.
		float num = Mathf.Floor(Time.time * RDWaveManager.heldwave_offsetFPS) / RDWaveManager.heldwave_offsetFPS;
		float num2 = (hold ? (-num) * RDWaveManager.heldwave_offsetSpeed : 1f);
		float num3 = (hold ? 0.75f : 1f);
		// In hold mode the height factor bobs between heldwave_vertOffset (sine at -1) and
		// heldwave_vertOffset + heldwave_vertMult (sine at 1). pulseIndex must be 0 to 3 to index
		// these arrays and the Vector4 components.
		float num4 = (hold ? (RDWaveManager.heldwave_vertOffset + (Mathf.Sin(Time.time * RDWaveManager.heldwave_speed) + 1f) / 2f * RDWaveManager.heldwave_vertMult) : 1f) * friendsHeightMultipliers[pulseIndex];
		material.SetKeyword(ref heartKeyword, isHeart);
		SetWaveWidth(rdwaveAnimation.sineWidth.Evaluate(t) * ent.oneshotRowController.waveWidthMultiplier * friendsWidthMultipliers[pulseIndex], pulseIndex);
		SetWaveHeight(waveHeight * ent.oneshotRowController.waveHeightMultiplier * num4, pulseIndex);
		SetTriangleOffset(rdwaveAnimation.triangleOffset.Evaluate(t) + num2, pulseIndex);
		SetTriangleFrequency(rdwaveAnimation.triangleFrequency.Evaluate(t) * num3, pulseIndex);
		SetTriangleOffsetLock(rdwaveAnimation.triangleLock, pulseIndex);
		SetVectorComponent(RDWaveRenderer.waveTimeID, pulseIndex, wavePos);
	}

	/// <summary>
	/// Reads the whole vector and writes it back so the other pulses' components are kept.
	/// </summary>
	private void SetVectorComponent(int propertyID, int pulseIndex, float x)
	{
		Vector4 vector = material.GetVector(propertyID);
		vector[pulseIndex] = x;
		material.SetVector(propertyID, vector);
	}

	protected override void UpdateColor()
	{
		Color color = GetColor();
		if (flashDuration > 0f && material != null)
		{
			flashTime += Time.deltaTime;
			// Eases from 1 - flash up to 1 over flashDuration. Example: with flash = 1 the
			// highlight starts pure white and ends at the wave colour mixed with the overlay
			// colour by the overlay alpha.
			float t = DOVirtual.EasedValue(1f - flash, 1f, flashTime / flashDuration, Ease.InQuad);
			Color color2 = material.GetColor(RDWaveRenderer.colorOverlayID);
			Color b = Color.Lerp(color, color2, color2.a);
			Color value = Color.Lerp(Color.white, b, t);
			material.SetColor(RDWaveRenderer.waveHighlightColorID, value);
			if (flashTime > flashDuration)
			{
				// A zero duration stops the flash until a new one is set.
				flashDuration = 0f;
			}
		}
		material.SetColor(RDWaveRenderer.waveColorID, color);
	}

	public override void ResizeCanvas()
	{
		base.ResizeCanvas();
		// Writes to the shared material, so every renderer using it gets this transform's scale as
		// its canvas size.
		Material sharedMaterial = shaderRenderer.sharedMaterial;
		Vector3 localScale = base.transform.localScale;
		sharedMaterial.SetFloat(RDWaveRenderer.canvasWidthID, localScale.x);
		sharedMaterial.SetFloat(RDWaveRenderer.canvasHeightID, localScale.y);
	}

	public override void ShadowHide()
	{
		// Kill(false) drops the tween without firing its OnComplete, so ShadowHide is not entered
		// again.
		if (isShadow && shadowFadeTween != null)
		{
			shadowFadeTween.Kill(false);
		}
		shaderRenderer.enabled = false;
		enabled = false;
		material.SetColor(RDWaveRenderer.waveColorID, Color.clear);
		material.SetColor(RDWaveRenderer.colorOverlayID, Color.clear);
	}

	public override void ShadowFade(float duration)
	{
		if (shadowFadeTween != null)
		{
			shadowFadeTween.Kill(false);
		}
		// Tweens shadowAlpha to 0 over duration and then hides the wave; any fade already running
		// is killed first so two tweens never write shadowAlpha at once.
		shadowFadeTween = DOTween.To(() => shadowAlpha, delegate(float x)
		{
			shadowAlpha = x;
		}, 0f, duration).SetEase(gc.shadowFadeEase).OnComplete(delegate()
		{
			ShadowHide();
		});
	}

	public void SetWaveWidth(float w, int pulseIndex = 0)
	{
		SetVectorComponent(RDWaveRenderer.sineWidthID, pulseIndex, w);
	}

	public void SetTriangleOffset(float x, int pulseIndex = 0)
	{
		SetVectorComponent(RDWaveRenderer.triangleOffsetID, pulseIndex, x);
	}

	public void SetTriangleFrequency(float f, int pulseIndex = 0)
	{
		SetVectorComponent(RDWaveRenderer.triangleFrequencyID, pulseIndex, f);
	}

	public void SetTriangleOffsetLock(float x, int pulseIndex = 0)
	{
		SetVectorComponent(RDWaveRenderer.triangleOffsetLockID, pulseIndex, x);
	}

	/// <summary>
	/// Besides the material, the height is kept in waveHeightCache and the update flag is set for
	/// code that reads it.
	/// </summary>
	public void SetWaveHeight(float h, int pulseIndex = 0)
	{
		SetVectorComponent(RDWaveRenderer.sineHeightID, pulseIndex, h);
		materialWaveHeightNeedsUpdating = true;
		waveHeightCache[pulseIndex] = h;
	}

	public bool isHeart;

	public RDWaveAnimation currentAnim;

	/// <summary>
	/// Per-pulse scale factors default to 1, so they have no effect until set; NonSerialized keeps
	/// them out of saved component data.
	/// </summary>
	[NonSerialized]
	public float[] friendsWidthMultipliers = new float[]
	{
		1f,
		1f,
		1f,
		1f
	};

	[NonSerialized]
	public float[] friendsHeightMultipliers = new float[]
	{
		1f,
		1f,
		1f,
		1f
	};

	private static bool localKeywordsSetup;

	public static LocalKeyword heartKeyword;

	public static LocalKeyword shadowKeyword;

	public static LocalKeyword waves2Keyword;

	public static LocalKeyword waves3Keyword;

	public static LocalKeyword waves4Keyword;

	public static LocalKeyword outlineKeyword;

	public static LocalKeyword glowKeyword;

	public Vector4 waveHeightCache = Vector4.zero;

	public int lastWaveCount = -1;

	private Tween shadowFadeTween;

	public bool materialWaveHeightNeedsUpdating;
}
