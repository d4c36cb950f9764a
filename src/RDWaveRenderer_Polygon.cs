/*
 * Draws a wave as a spinning regular polygon built from three PolygonWave layers: a main fill, a
 * glow and an outline. UpdateVisuals sizes the polygon from the wave height, sets its side count
 * and pushes the shader settings to all three materials. It also slides the polygon along x as the
 * wave advances. LateUpdate picks glow or outline from the shader data and sets the rotation each
 * frame. UpdateColor derives a brightened fill colour and a border colour for the layers.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class RDWaveRenderer_Polygon : RDWaveRenderer
{
	private Transform polyTrans
	{
		get
		{
			return polygonMain.transform;
		}
	}

	public float polygonAngle
	{
		get
		{
			return _polygonAngle;
		}
		set
		{
			_polygonAngle = value;
			polyTrans.localEulerAngles = Vector3.forward * _polygonAngle;
		}
	}

	/// <summary>
	/// Leaves the polygon unchanged when this pulse has no animation. Example: a wave height of 19
	/// with a row multiplier of 1 gives a scale of 19 / 19 * 0.669 = 0.669.
	/// </summary>
	public override void UpdateVisuals(float t, float wavePos, int pulseIndex = 0)
	{
		if (waveAnimations[pulseIndex] == null)
		{
			return;
		}
		SetPolygonSideLength(GetWaveHeight(t, pulseIndex) * ent.oneshotRowController.waveHeightMultiplier / 19f * 0.669f);
		// All three layers get the same side count so the glow and outline stay aligned with the
		// fill.
		SetPolygonSideCount(sides);
		void SetPropertiesToMaterial(Material material)
		{
			material.SetFloat(RDShaderProperties.OverlayTexturePowerID, shaderDataToUse.overlayTexturePower);
			material.SetTexture("_OverlayTexture", (Texture)shaderDataToUse.overlayTexture);
			material.SetFloat(RDShaderProperties.NoiseTexturePowerID, shaderDataToUse.noiseTexturePower);
			material.SetTexture("_NoiseTexture", (Texture)shaderDataToUse.noiseTexture);
			material.SetFloat(RDShaderProperties.PixelScaleID, (float)GC.RoomRenderTextureScale);
		}
		SetPropertiesToMaterial(polygonMain.meshRenderer.material);
		SetPropertiesToMaterial(polygonGlow.meshRenderer.material);
		SetPropertiesToMaterial(polygonOutline.meshRenderer.material);
		// Example: wavePos 0 gives x = 20, 0.5 gives 75 and 1 gives 130.
		float d = Mathf.Lerp(20f, 130f, wavePos);
		// The polygon is shown only while the wave is strictly between its start and end.
		polyTrans.gameObject.SetActive(wavePos > 0f && wavePos < 1f);
		polyTrans.transform.localPosition = new Vector3(d, -0.5f, -2.8f);
	}

	protected override void LateUpdate()
	{
		// Returns early only when the wave is hidden and the fill is already off, so a wave that
		// has just been hidden still reaches the code that turns its renderers off.
		if (!visible && !polygonMain.meshRenderer.enabled)
		{
			return;
		}
		base.LateUpdate();
		if (!Application.isPlaying)
		{
			return;
		}
		// Shadow copies keep their renderer state as it is; all other waves show either the glow
		// or the outline, never both.
		if (!isShadow)
		{
			bool flag = shaderDataToUse.outline == 1;
			polygonMain.meshRenderer.enabled = visible;
			polygonGlow.meshRenderer.enabled = visible && !flag;
			polygonOutline.meshRenderer.enabled = visible && flag;
		}
		if (wave != null)
		{
			// Spins at 100 degrees per second clockwise; time spent frozen is subtracted so a
			// frozen wave does not jump ahead when it resumes.
			polygonAngle = (Time.timeSinceLevelLoad - wave.timeSpentFrozen) * -100f + (float)wave.polygonRotOffset;
		}
	}

	public void SetPolygonSideLength(float s)
	{
		polyTrans.transform.localScale = new Vector3(s, s, 1f);
	}

	public void SetPolygonSideCount(int sides)
	{
		polygonMain.sides = sides;
		polygonGlow.sides = sides;
		polygonOutline.sides = sides;
	}

	protected override void UpdateColor()
	{
		base.UpdateColor();
		if (!polygonMain.meshRenderer.enabled)
		{
			return;
		}
		Color color = GetColor();
		// The fill is the wave colour with its HSV value raised by 23 percent, then mixed toward
		// the opaque overlay colour by the overlay alpha, darkened by the black amount and faded
		// by the opacity.
		Color.RGBToHSV(color, out var H, out var S, out var V);
		V *= 1.23f;
		Color color2 = Color.HSVToRGB(H, S, V);
		Color color3 = Color.Lerp(color, shaderDataToUse.overlayColor.WithAlpha(1f), shaderDataToUse.overlayColor.a);
		Color color4 = Color.Lerp(color2, shaderDataToUse.overlayColor.WithAlpha(1f), shaderDataToUse.overlayColor.a);
		color4 = Color.Lerp(color4, Color.black, shaderDataToUse.black);
		color4.a *= shaderDataToUse.opacity;
		color3 = Color.Lerp(color3, Color.black, shaderDataToUse.black);
		color3.a *= shaderDataToUse.opacity;
		Color color5 = shaderDataToUse.borderColor.WithAlpha(shaderDataToUse.borderColor.a);
		bool flag = shaderDataToUse.outline == 1;
		polygonMain.color = color4;
		// Outline mode shows the outline layer, and otherwise the glow layer is shown; both take
		// the border colour.
		polygonOutline.meshRenderer.enabled = flag;
		polygonGlow.meshRenderer.enabled = !flag;
		polygonOutline.color = color5;
		polygonGlow.color = color5;
	}

	public PolygonWave polygonMain;

	public PolygonWave polygonGlow;

	public PolygonWave polygonOutline;

	private float _polygonAngle;

	public int sides = 3;
}
