/*
 * Base renderer for wave visuals, shared by pulse, polygon and shadow renderers whose subclasses
 * override UpdateVisuals, ShadowHide, ShadowFade and ResizeCanvas. RDWave writes its animation
 * slots, speed and hold state here, and subclasses draw from them. In LateUpdate, a shadow copies
 * the first wave's transform and stops there. Other renderers push shader data only when it has
 * changed, switch outline, glow and wave-count keywords on pulse materials, and enable drawing.
 * Shader property IDs are static and computed once, when the manager wakes.
 */
using UnityEngine;

public class RDWaveRenderer : InvisibleEntity
{
	/// <summary>
	/// Four slots, matching waveAnimations and the wave-count keywords, which go up to 4.
	/// </summary>
	const int maxPulses = 4;
    public bool isShadow;
    public float x_offset;
    public bool visible;
    public RowEntity ent;
    public RDWaveManager manager;
    [System.NonSerialized] public RDWave wave;
    [System.NonSerialized] public RDWaveRenderer source;
    [System.NonSerialized] public RDWaveAnimation[] waveAnimations = new RDWaveAnimation[maxPulses];
	[System.NonSerialized] public float playbackSpeed = 1;
	[System.NonSerialized] public float lastValidTimeScale = 1;
	[System.NonSerialized] public bool hold = false;
	[System.NonSerialized] public bool readyForShadowUpdate = true;

	Material _material;
	public Material material
    {
        get
        {
            // Cached on first use; Renderer.material gives each renderer its own material
            // instance.
            if (_material == null)
            {
                _material = shaderRenderer.material;
            }

            return _material;
        }
    }

	protected float flashTime;
	protected float flash = 0f;
	protected float flashDuration = 0f;

	/// <summary>
	/// The setter only works with a source: it copies the source's wave color with the new alpha
	/// and its overlay, and clears the glow.
	/// </summary>
	public float shadowAlpha
	{
		get
		{
			return material.GetColor(waveColorID).a;
		}
		set
		{
			if (source == null)
			{
				return;
			}

			var color = source.material.GetColor(waveColorID);
			var color2 = source.material.GetColor(colorOverlayID);
			material.SetColor(waveColorID, color.WithAlpha(value));
			material.SetColor(colorOverlayID, color2);
			material.SetColor(RDShaderProperties.GlowColorID, Color.clear);
		}
	}

	protected virtual void UpdateColor()
	{
	}

	public virtual void UpdateVisuals(float t, float wavePos, int pulseIndex = 0)
	{
	}

	public virtual void ShadowHide()
	{
	}

	public virtual void ShadowFade(float duration)
	{
	}

	public virtual void ResizeCanvas()
	{
	}

	protected Color GetColor()
	{
		var player = ent.row.GetCurrentPlayer();
		// CPU rows take the CPU color before the two-player check.
		if (player == RDPlayer.CPU)
		{
			return gc.playerCPUStripColor;
		}

		if (!GC.twoPlayerMode)
        {
			return gc.oneshotWaveNormalColor;
        }

        return (player == RDPlayer.Player1) ? gc.player1StripColor : gc.player2StripColor;
	}

    protected virtual void LateUpdate()
    {
        // Shadows follow the first wave's renderer, shifted sideways by x_offset.
        if (isShadow)
        {
            var wave = manager.firstWave.waveRenderer.transform;
            transform.localPosition = wave.localPosition.AddX(x_offset);
            transform.localScale = wave.transform.localScale;
            return;
        }

		UpdateShaderDataSource();

		if (shaderRenderer != null)
        {
	        // Shader properties are pushed only when the data changed after the last push.
	        if (lastFrameUpdatedGraphics < shaderDataToUse.frameChanged)
	        {
		        shaderDataToUse.SetPropertiesInRenderer(shaderRenderer);

		        var hasOutlineGlow = shaderDataToUse.borderColor.a > 0;
		        var hasOutline = hasOutlineGlow && shaderDataToUse.outline == 1;
		        var hasGlow = hasOutlineGlow && shaderDataToUse.outline == 0;

		        var material = shaderRenderer.material;
		        if (this is RDWaveRenderer_Pulse pulseRenderer)
		        {
			        material.SetKeyword(ref RDWaveRenderer_Pulse.outlineKeyword, hasOutline);
			        material.SetKeyword(ref RDWaveRenderer_Pulse.glowKeyword, hasGlow);
		        }
		        
		        lastFrameUpdatedGraphics = RDTime.currentFrame;
	        }

	        if (this is RDWaveRenderer_Pulse pulse)
	        {
		        if (pulse.materialWaveHeightNeedsUpdating)
		        {
			        var heights = pulse.waveHeightCache;
			        // Counts up to the highest slot with positive height. For example, heights [5,
			        // 5, 2, 0] give 3.
			        var waveCount = heights[3] > 0 ? 4 : heights[2] > 0 ? 3 : heights[1] > 0 ? 2 : 1;

			        if (waveCount != pulse.lastWaveCount)
			        {
				        material.SetKeyword(ref RDWaveRenderer_Pulse.waves4Keyword, waveCount == 4);
				        material.SetKeyword(ref RDWaveRenderer_Pulse.waves3Keyword, waveCount == 3);
				        material.SetKeyword(ref RDWaveRenderer_Pulse.waves2Keyword, waveCount == 2);
				        pulse.lastWaveCount = waveCount;
			        }

			        pulse.materialWaveHeightNeedsUpdating = false;
		        }
	        }

			// Polygon renderers never enable their shader renderer here.
			shaderRenderer.enabled = visible && !(this is RDWaveRenderer_Polygon);
		}

        UpdateColor();
    }

	public float GetWaveHeight(float t, int pulseIndex = 0)
	{
		var anim = waveAnimations[pulseIndex];

		float height = anim.sineHeight.Evaluate(t);
		if (anim.heightDecays)
		{
			// Damped oscillation. For example, height 10, decay 1, t 1 and angular frequency 0
			// give about 3.68. Values under 1 in magnitude snap to 0.
			height *= Mathf.Exp(-anim.decayConstant * t) * Mathf.Cos(anim.angularFrequency * t);
			if (Mathf.Abs(height) < 1f)
			{
				height = 0f;
			}
		}
		return height;
	}

	public void Flash(float alpha, float duration)
	{
		// Restarts the flash timer; subclasses read flash, flashDuration and flashTime.
		flash = alpha;
		flashDuration = duration;
		flashTime = 0;
	}

	public static int waveTimeID, sineWidthID, sineHeightID, triangleOffsetID, triangleFrequencyID, triangleOffsetLockID, canvasWidthID, canvasHeightID, waveColorID, colorOverlayID, waveHighlightColorID;
	public static bool shaderPropertyIDsSetup = false;

	public static void GetShaderPropertyIDs()
    {
		// The static flag makes every later call return at once.
		if (shaderPropertyIDsSetup)
        {
			return;
        }
		shaderPropertyIDsSetup = true;

		waveTimeID = Shader.PropertyToID("_WaveTime");
		sineWidthID = Shader.PropertyToID("_SineWidth");
		sineHeightID = Shader.PropertyToID("_SineHeight");
		triangleOffsetID = Shader.PropertyToID("_TriangleOffset");
		triangleFrequencyID = Shader.PropertyToID("_TriangleFrequency");
		triangleOffsetLockID = Shader.PropertyToID("_TriangleOffsetLock");
		canvasWidthID = Shader.PropertyToID("_CanvasWidth");
		canvasHeightID = Shader.PropertyToID("_CanvasHeight");
		waveColorID = Shader.PropertyToID("_WaveColor");
		colorOverlayID = Shader.PropertyToID("_ColorOverlay");
		waveHighlightColorID = Shader.PropertyToID("_WaveHighlightColor");
	}
}
