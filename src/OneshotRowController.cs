/*
 * Controls the visuals of a oneshot row on top of its RDWaveManager: wave shadow renderers created
 * in Setup, line materials refreshed from the row entity's shader data every LateUpdate, the
 * sliding skipshot indicator, spark particles, and wave visibility and width.
 */
using DG.Tweening;
using UnityEngine;

public class OneshotRowController : RDBase
{
	public RDWave[] waves
	{
		get
		{
			return this.waveManager.allWaves;
		}
	}

	public RDWave firstWave
	{
		get
		{
			return this.waveManager.firstWave;
		}
	}

	public RDWaveRenderer[] shadows
	{
		get
		{
			return this.waveManager.shadows;
		}
	}

	public void Setup()
	{
		// Clones gc.shadowsNumber shadow renderers at the first wave's pose, hides them, and
		// stores them on the wave manager, which the shadows property reads back.
		if (gc.useShadows)
		{
			int shadowsNumber = gc.shadowsNumber;
			this.waveManager.shadows = new RDWaveRenderer[shadowsNumber];
			for (int i = 0; i < this.shadows.Length; i++)
			{
				GameObject gameObject = Object.Instantiate<GameObject>(this.waveShadowPrefab, this.firstWave.transform.localPosition, this.firstWave.transform.localRotation, this.waveshadowContainer);
				gameObject.name = string.Format("WaveShadow{0}", i);
				RDWaveRenderer component = gameObject.GetComponent<RDWaveRenderer>();
				component.ent = this.rowEntity;
				component.manager = this.waveManager;
				component.ShadowHide();
				this.shadows[i] = component;
			}
		}
		// The indicator starts fully transparent.
		this.skipshotIndicator.sprite.color = this.skipshotIndicator.sprite.color.WithAlpha(0f);
	}

	private void LateUpdate()
	{
		// Copied every frame so the line, its glow and its outline follow overlay and noise
		// changes on the row entity.
		void SetPropertiesToMaterial(Material material)
		{
			material.SetFloat(RDShaderProperties.OverlayTexturePowerID, this.rowEntity.shaderDataToUse.overlayTexturePower);
			material.SetFloat(RDShaderProperties.NoiseTexturePowerID, this.rowEntity.shaderDataToUse.noiseTexturePower);
			material.SetTexture("_OverlayTexture", this.rowEntity.shaderDataToUse.overlayTexture);
			material.SetTexture("_NoiseTexture", this.rowEntity.shaderDataToUse.noiseTexture);
			material.SetFloat(RDShaderProperties.PixelScaleID, (float)GC.RoomRenderTextureScale);
		}
		SetPropertiesToMaterial(this.lineRenderer.material);
		SetPropertiesToMaterial(this.lineGlow.material);
		SetPropertiesToMaterial(this.lineOutline.material);
	}

	public void PlaySkipshotAnimation(float duration)
	{
		Entity entity = this.skipshotIndicator;
		Transform transform = entity.transform;
		// Killing earlier tweens lets a new skipshot restart cleanly.
		entity.DOKill(false);
		entity.sprite.DOKill(false);
		transform.DOKill(false);
		// Positions are in 24-unit cells: with lineLeft scale 1 and visualRowLength 8, the
		// indicator slides from 36 to 36 + 6.5 * 24 = 192, plus half the hitline width.
		float num = (this.rowEntity.lineLeft.transform.localScale.x + 0.5f) * 24f;
		float num2 = num + (this.rowEntity.visualRowLength - 1.5f) * 24f + this.rowEntity.playerBox.HalfHitlineWidth;
		transform.DOLocalMoveX(num2, duration, false).From(num, true, false).SetEase(Ease.OutCubic);
		// Squashes from double height back to normal within the first 1/4.5 of the animation.
		transform.DOScaleY(1f, duration / 4.5f).From(2f, true, false).SetEase(Ease.OutSine);
		entity.animator.PlayFrom(0f);
		entity.sprite.color = this.skipshotIndicator.sprite.color.WithAlpha(1f);
		entity.visible = true;
		entity.sprite.DOFade(0f, duration).OnComplete(delegate()
		{
			entity.visible = false;
		});
	}

	public void PlaySparks(bool play)
	{
		// Character sparks come from the target character row's controller, not this one.
		foreach (ParticleSystem particleSystem in new ParticleSystem[]
		{
			this.rowEntity.targetCharacterRowEnt.oneshotRowController.charSparks,
			this.lineSparks,
			this.heartSparks
		})
		{
			if (play)
			{
				particleSystem.Play();
			}
			else
			{
				particleSystem.Stop();
			}
		}
	}

	public void EmitSparks(int count)
	{
		this.charSparks.Emit(count);
		// The line gets twice as many particles.
		this.lineSparks.Emit(count * 2);
		this.heartSparks.Emit(count);
	}

	public void ToggleAllWavesVisible(bool visible)
	{
		foreach (RDWave rdwave in this.waves)
		{
			// Polygon waves can be hidden here but are never shown by this method.
			if (!visible || !(rdwave.waveRenderer is RDWaveRenderer_Polygon))
			{
				rdwave.visible = visible;
			}
		}
	}

	public void ResizeLine(float width)
	{
		void ResizeTransform(RDWaveRenderer wave)
		{
			wave.transform.localScale = wave.transform.localScale.WithX(width);
			// Stretches to width and centres at width / 2, for pulse waves and every shadow.
			wave.transform.localPosition = Vector3.right * (width / 2f);
			wave.ResizeCanvas();
		}
		foreach (RDWave rdwave in this.waves)
		{
			RDWaveRenderer_Pulse rdwaveRenderer_Pulse;
			if ((rdwaveRenderer_Pulse = (rdwave.waveRenderer as RDWaveRenderer_Pulse)) != null)
			{
				ResizeTransform(rdwaveRenderer_Pulse);
			}
		}
		foreach (RDWaveRenderer wave in this.shadows)
		{
			ResizeTransform(wave);
		}
	}

	public void FlattenWaves()
	{
		this.waveManager.FlattenAll();
		this.waveManager.HideShadows();
	}

	public RowEntity rowEntity;

	public RDWaveManager waveManager;

	public GameObject waveShadowPrefab;

	public Transform waveshadowContainer;

	public Entity skipshotIndicator;

	public GameObject polygonsAndLine;

	public Transform line;

	public SpriteRenderer lineRenderer;

	public SpriteRenderer lineGlow;

	public SpriteRenderer lineOutline;

	public bool animateCharacter = true;

	public bool isSubdivision;

	public float waveHeightMultiplier = 1f;

	public float waveWidthMultiplier = 1f;

	public ParticleSystem charSparks;

	public ParticleSystem lineSparks;

	public ParticleSystem heartSparks;
}
