/*
 * Drives the visuals and health of one gameplay row: its character, heart, hit lines, beatboxes,
 * oneshot waves, player box and marker. Setup builds the tintableEntities list and points each
 * entity's shader data at this row, so Setup must run before the sorting, tinting, flashing and
 * fading methods that walk that list. Show, Hide and DoEntrance share the appearance state and the
 * entranceSequence and beatboxFadeTween tweens, and each kills the running sequence before
 * starting its own work. Update and LateUpdate apply per-frame state: flash darkening, the
 * freeze-shot overlay frames, strip and marker colours, and the pivot offset. CrackAdvance and
 * Heal move rowMisses, which feeds the heart, the health bars and level failure.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using RDTools;
using UnityEngine;

/// <summary>
/// One row's visual entity. It extends InvisibleEntity, so it carries its own shaderData and can
/// act as the shaderDataSource for its child entities.
/// </summary>
public class RowEntity : InvisibleEntity
{
	/// <summary>
	/// Caches the heart's MeshRenderer so LateUpdate can make the character marker follow the
	/// heart's enabled state.
	/// </summary>
	private void Awake()
	{
		base.Awake();
		this.heartMeshRenderer = this.heart.GetComponent<MeshRenderer>();
	}

	/// <summary>
	/// Shows a marker in two-player mode or when the row is CPU-controlled, and hides it otherwise.
	/// The lookup key is the CPU character's name for CPU rows and the player enum name for human
	/// rows. An exact key gets a single static sprite. Any other key gets a one-loop animation
	/// built from every dictionary key that contains it as a substring.
	/// </summary>
	public void UpdatePlayerSprites()
	{
		if (!GC.twoPlayerMode && this.row.GetCurrentPlayer() != RDPlayer.CPU)
		{
			this.characterMarker.enabled = false;
			return;
		}
		this.characterMarker.enabled = true;
		RDPlayer currentPlayer = this.row.GetCurrentPlayer();
		string key = (currentPlayer == RDPlayer.CPU) ? this.row.cpuCharacter.ToString() : currentPlayer.ToString();
		// On an exact match, any SpriteAnimation left from an earlier animated marker is destroyed
		// so it cannot overwrite the static sprite.
		if (RowEntity.markersDict.ContainsKey(key))
		{
			this.characterMarker.sprite = RowEntity.markersDict[key];
			SpriteAnimation component = this.characterMarker.GetComponent<SpriteAnimation>();
			if (component != null)
			{
				UnityEngine.Object.Destroy(component);
				return;
			}
		}
		else
		{
			List<string> list = new List<string>();
			// Frames follow the dictionary's enumeration order. If no key contains the lookup key,
			// the animation is built with an empty sprite array.
			foreach (string key2 in RowEntity.markersDict.Keys)
			{
				if (key2.Contains(key))
				{
					list.Add(key2);
				}
			}
			this.characterMarkerAnimation = this.characterMarker.gameObject.GetOrAddComponent<SpriteAnimation>();
			SpriteAnimation.SpriteAnimationData spriteAnimationData = new SpriteAnimation.SpriteAnimationData();
			spriteAnimationData.defaultSpriteIndex = 0;
			spriteAnimationData.loops = 1;
			spriteAnimationData.name = key;
			spriteAnimationData.speedMultiplier = 1f;
			spriteAnimationData.sprites = new Sprite[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				spriteAnimationData.sprites[i] = RowEntity.markersDict[list[i]];
			}
			this.characterMarkerAnimation.currentAnimationData = spriteAnimationData;
			this.characterMarkerAnimation.singleSpriteDuration = 0.12f;
			this.characterMarkerAnimation.stopOnLoopEnding = true;
			// The animation is configured but stopped here, so it stays on the default frame until
			// something plays it.
			this.characterMarkerAnimation.Stop();
		}
	}

	/// <summary>
	/// Runs every frame, so the level's invisibleChars and invisibleHeart flags override any code
	/// that turned the character or heart visible during the frame.
	/// </summary>
	private void Update()
	{
		if (game.currentLevel.invisibleChars)
		{
			this.character.visible = false;
		}
		if (game.currentLevel.invisibleHeart)
		{
			this.heart.visible = false;
		}
		if (this.row.isFlashing)
		{
			// flashTimer counts frames. Values 1 and 2 modulo 4 give black 0.3 and values 0 and 3
			// give 0.6, so the darkening alternates every two frames: timers 1–2 use 0.3, timers
			// 3–4 use 0.6.
			this.flashTimer++;
			bool flag = this.flashTimer % 4 == 1 || this.flashTimer % 4 == 2;
			// Before the row and player box take over their own shader data, they copy the global
			// values so that only the black level differs from the rest of the scene.
			if (this.shaderDataSource == null)
			{
				this.shaderDataSource = this;
				this.shaderData.CopyFrom(RDBase.Vfx.globalShaderData);
			}
			if (this.playerBox.shaderDataSource == null)
			{
				this.playerBox.shaderDataSource = this.playerBox;
				this.playerBox.shaderData.CopyFrom(RDBase.Vfx.globalShaderData);
			}
			float black = flag ? 0.3f : 0.6f;
			this.shaderDataSource = this;
			this.playerBox.shaderDataSource = this.playerBox;
			this.shaderData.black = black;
			this.playerBox.shaderData.black = black;
		}
		this.debugText.gameObject.SetActive(RDBase.debugSettings.Debug);
		if (RDBase.debugSettings.Debug)
		{
			this.debugText.text = string.Format("{0}/{1}", this.rowID, this.row.GetCurrentPlayer());
		}
		// Freeze-shot frames advance on elapsed time rather than frame count. For example, at 30
		// fps after 0.1 s the index is round(3.0) = 3. Once the index reaches the texture count,
		// playback stops and the overlay rests on frame 1.
		if (this.playingFreezeAnim)
		{
			this.tFreezeAnim += Time.deltaTime;
			Texture2D[] freezeshot_textures = gc.freezeshot_textures;
			int num = Mathf.RoundToInt(this.tFreezeAnim * gc.freezeshot_animationFPS);
			if (num >= freezeshot_textures.Length)
			{
				this.playingFreezeAnim = false;
				num = 1;
			}
			this.SetOverlayTextureAsFreezeshot(num);
		}
	}

	/// <summary>
	/// Puts one freeze-shot texture into this row's shader data. frameIndex must lie within
	/// gc.freezeshot_textures.
	/// </summary>
	public void SetOverlayTextureAsFreezeshot(int frameIndex)
	{
		this.usesOwnShaderData = true;
		this.shaderData.overlayTexture = gc.freezeshot_textures[frameIndex];
	}

	/// <summary>
	/// Moves sorting orders by the difference from the previous depth, not to absolute values, so
	/// repeated calls do not pile up. With exactDepth false the step is 10 per depth: going from
	/// sortDepth 2 to depth 3 adds (3 − 2) × 10 = 10 to every renderer. With exactDepth true the
	/// step is 1.
	/// </summary>
	public void SetSortOrder(int depth, bool exactDepth = false)
	{
		int num = exactDepth ? 1 : 10;
		int num2 = this.sortDepth * num;
		int num3 = depth * num - num2;
		this.sortDepth = depth;
		foreach (InvisibleEntity invisibleEntity in this.tintableEntities)
		{
			invisibleEntity.GetComponent<Renderer>().sortingOrder += num3;
		}
		foreach (RDWave rdwave in this.oneshotRowController.waves)
		{
			// Multi-pulse waves use their polygon renderer here. Every non-null renderer is
			// treated as RDWaveRenderer_Polygon, and its main, glow and outline meshes are
			// shifted.
			RDWaveRenderer rdwaveRenderer = rdwave.usesMultiPulse ? rdwave.multiPulse_PolygonRenderer : rdwave.waveRenderer;
			if (!(rdwaveRenderer == null))
			{
				RDWaveRenderer_Polygon rdwaveRenderer_Polygon = rdwaveRenderer as RDWaveRenderer_Polygon;
				(rdwaveRenderer as RDWaveRenderer_Polygon).polygonMain.meshRenderer.sortingOrder += num3;
				rdwaveRenderer_Polygon.polygonGlow.meshRenderer.sortingOrder += num3;
				rdwaveRenderer_Polygon.polygonOutline.meshRenderer.sortingOrder += num3;
			}
		}
		this.oneshotRowController.charSparks.GetComponent<Renderer>().sortingOrder += num3;
		this.oneshotRowController.lineSparks.GetComponent<Renderer>().sortingOrder += num3;
		this.oneshotRowController.heartSparks.GetComponent<Renderer>().sortingOrder += num3;
		this.characterMarker.sortingOrder += num3;
		// Unlike the other renderers, the hit particle gets an absolute order: 16 × 10 + 50 = 210
		// normally, or 16 + 50 = 66 with exactDepth.
		this.playerParticle.GetComponent<Renderer>().sortingOrder = 16 * num + 50;
		// Electric smokes get their sort refreshed last, after sortDepth has been updated.
		this.UpdateEffectSort();
	}

	/// <summary>
	/// Moves every renderer that belongs to the row onto the named sorting layer. The electric
	/// smokes move only while that effect is active.
	/// </summary>
	public void SetSortLayer(string layerName)
	{
		foreach (InvisibleEntity invisibleEntity in this.tintableEntities)
		{
			invisibleEntity.GetComponent<Renderer>().sortingLayerName = layerName;
		}
		foreach (RDWave rdwave in this.oneshotRowController.waves)
		{
			RDWaveRenderer rdwaveRenderer = rdwave.usesMultiPulse ? rdwave.multiPulse_PolygonRenderer : rdwave.waveRenderer;
			if (!(rdwaveRenderer == null))
			{
				RDWaveRenderer_Polygon rdwaveRenderer_Polygon = rdwaveRenderer as RDWaveRenderer_Polygon;
				rdwaveRenderer_Polygon.polygonMain.meshRenderer.sortingLayerName = layerName;
				rdwaveRenderer_Polygon.polygonGlow.meshRenderer.sortingLayerName = layerName;
				rdwaveRenderer_Polygon.polygonOutline.meshRenderer.sortingLayerName = layerName;
			}
		}
		this.oneshotRowController.charSparks.GetComponent<Renderer>().sortingLayerName = layerName;
		this.oneshotRowController.lineSparks.GetComponent<Renderer>().sortingLayerName = layerName;
		this.oneshotRowController.heartSparks.GetComponent<Renderer>().sortingLayerName = layerName;
		this.characterMarker.sortingLayerName = layerName;
		this.playerParticle.GetComponent<Renderer>().sortingLayerName = layerName;
		if (this.effect == RowEffect.Electric)
		{
			GameObject[] array = this.smokes;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].GetComponent<Renderer>().sortingLayerName = layerName;
			}
		}
	}

	/// <summary>
	/// Entry point for showing a new row. With charsOnlyOnStart only the character stays visible,
	/// with no smoke or shake. Otherwise the row shows with FullAnimation, with InstantWithEffects
	/// when noRowAnimsOnStart is set, or with Instant when animate is false. Because setup is true,
	/// any non-full entrance is deferred through scrExecuteOnCertainBeat.
	/// </summary>
	public void Present(bool animate)
	{
		if (!game.currentLevel.charsOnlyOnStart)
		{
			this.Show(animate ? (game.currentLevel.noRowAnimsOnStart ? ShowAnimationType.InstantWithEffects : ShowAnimationType.FullAnimation) : ShowAnimationType.Instant, true, true);
			return;
		}
		this.Hide(true, false);
	}

	public virtual void Setup(int id, Character _char, bool animate, bool customPosition, string customCharacter, bool present)
	{
		// Collects everything that shares the row's tint and sort. The index list assumes at least
		// six beatboxes.
		this.tintableEntities = new List<InvisibleEntity>
		{
			this.character,
			this.lineLeft,
			this.classicRowController.beatboxes[0],
			this.classicRowController.beatboxes[1],
			this.classicRowController.beatboxes[2],
			this.classicRowController.beatboxes[3],
			this.classicRowController.beatboxes[4],
			this.classicRowController.beatboxes[5],
			this.classicRowController.beatboxes[0].beatSkip,
			this.classicRowController.beatboxes[1].beatSkip,
			this.classicRowController.beatboxes[2].beatSkip,
			this.classicRowController.beatboxes[3].beatSkip,
			this.classicRowController.beatboxes[4].beatSkip,
			this.classicRowController.beatboxes[5].beatSkip,
			this.lineHitLeftGreen,
			this.lineHitLeft,
			this.playerBox,
			this.lineHitRight,
			this.lineHitRightGreen,
			this.heart,
			this.lineEntrance,
			this.iceBlock
		};
		// Multi-pulse waves contribute both their pulse and polygon renderers. The local function
		// skips renderers that are already in the list.
		foreach (RDWave rdwave in this.oneshotRowController.waves)
		{
			if (rdwave.usesMultiPulse)
			{
				AddWaveRenderer(rdwave.multiPulse_PulseRenderer);
				AddWaveRenderer(rdwave.multiPulse_PolygonRenderer);
			}
			else
			{
				AddWaveRenderer(rdwave.waveRenderer);
			}
		}
		void AddWaveRenderer(RDWaveRenderer rend)
		{
			if (!this.tintableEntities.Contains(rend))
			{
				this.tintableEntities.Add(rend);
			}
		}
		// sortDepth starts at 0, so this first call shifts every listed renderer by id × 10.
		this.SetSortOrder(id, false);
		if (present)
		{
			this.Present(animate);
		}
		this.row = game.rows[id];
		base.name = "Row " + this.rowID;
		this.appearance = RowVisibilityMode.Visible;
		if (!customPosition)
		{
			// Rows without a custom position start at mid-screen height, and then every row and
			// strip is laid out again.
			base.transform.localPosition = base.transform.localPosition.WithY(RDBase.Vfx.RDHeight / 2f);
			game.RepositionRowsAndStrips(false);
		}
		this.heart.Setup();
		this.character.Setup(_char, "neutral", customCharacter);
		Dictionary<string, scrChar> namedCharacters = scrChar.namedCharacters;
		string str = "rowChar";
		int num = this.rowID;
		// Registers the character under "rowChar" plus the row id. Dictionary.Add throws if that
		// key is already registered.
		namedCharacters.Add(str + num.ToString(), this.character);
		this.character.gameObject.name = ((_char == Character.Custom) ? ("Char: " + customCharacter + " (Custom)") : string.Format("Char: {0}", _char));
		this.playerBox.Setup(this.rowID);
		this.rowMisses = 0f;
		game.hitStripManager.PingRow(this.row);
		// From here on, tint and shader changes made on the row reach every tintable entity.
		foreach (InvisibleEntity invisibleEntity in this.tintableEntities)
		{
			invisibleEntity.shaderDataSource = this;
		}
		this.UpdatePlayerSprites();
		if (game.currentLevel.rowReflections)
		{
			// With row reflections on, each tk2dSprite in the row that has no SpriteReflection of
			// its own or in its children gets a new reflection object. That object mirrors the
			// character's custom animation and is anchored to the character's existing reflection
			// transform.
			tk2dSprite[] componentsInChildren = base.GetComponentsInChildren<tk2dSprite>();
			SpriteReflection componentInChildren = this.character.GetComponentInChildren<SpriteReflection>();
			foreach (tk2dSprite tk2dSprite in componentsInChildren)
			{
				if (!tk2dSprite.GetComponent<SpriteReflection>() && !tk2dSprite.GetComponentInChildren<SpriteReflection>())
				{
					SpriteReflection orAddComponent = new GameObject(tk2dSprite.name + "Reflection").GetOrAddComponent<SpriteReflection>();
					orAddComponent.SetSprite(this.character.customAnimation, false, componentInChildren.transform, this.rowID);
				}
			}
		}
		// Levels saved with settings version below 49, or levels that request classic particles,
		// simulate hit particles in world space with local scaling.
		if (game.currentLevel.data != null && (game.currentLevel.data.settings.version < 49 || game.currentLevel.classicHitParticles))
		{
			ParticleSystem.MainModule main = this.playerParticle.main;
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			main.scalingMode = ParticleSystemScalingMode.Local;
		}
		this.oneshotRowController.Setup();
		// Custom characters supply their own freeze texture. Built-in characters get the basic ice
		// setup later, in ShowIceBlock.
		if (this.character.character == Character.Custom)
		{
			Texture2D freezeTexture = this.character.customAnimation.data.freezeTexture;
			this.freezeshotIceController.Setup(freezeTexture);
		}
		for (int j = 0; j < this.classicRowController.beatboxes.Length; j++)
		{
			this.classicRowController.beatboxes[j].Setup(j, this.rowID, animate, this);
		}
		this.subdivisionSpotlightController.Init(this.character, this.rowID);
	}

	/// <summary>
	/// Remembers what was visible before. The character slides in only when the row was Hidden or
	/// OnlyRow, and a row that showed only its character keeps it through the internal Hide.
	/// </summary>
	public void Show(ShowAnimationType animationType, bool setup = false, bool keepCharacterVisible = true)
	{
		base.gameObject.SetActive(true);
		RowVisibilityMode rowVisibilityMode = this.appearance;
		bool flag = rowVisibilityMode == RowVisibilityMode.OnlyCharacter;
		bool flag2 = rowVisibilityMode == RowVisibilityMode.Visible;
		this.animateCharacterEntrance = (!flag2 && !flag);
		this.Hide(flag, false);
		this.appearance = RowVisibilityMode.Visible;
		// Cancels a deferred entrance from an earlier Show so that two entrances cannot run.
		if (this.scheduledEntrance != null)
		{
			this.scheduledEntrance.enabled = false;
		}
		// During setup, non-full entrances run through scrExecuteOnCertainBeat instead of
		// immediately. A full animation always starts right away.
		if (setup && animationType != ShowAnimationType.FullAnimation)
		{
			this.scheduledEntrance = scrExecuteOnCertainBeat.Add(delegate
			{
				this.DoEntrance(animationType);
			}, 0f, null, false, false, RDLevelEditor.LevelEventType.None);
		}
		else
		{
			this.DoEntrance(animationType);
		}
		// The final appearance comes from keepCharacterVisible. OnlyRow leaves rowIsVisible true
		// while the character is hidden.
		this.character.visible = keepCharacterVisible;
		this.appearance = (keepCharacterVisible ? RowVisibilityMode.Visible : RowVisibilityMode.OnlyRow);
	}

	/// <summary>
	/// Kill(true) completes the entrance tweens before killing them, so their end callbacks run
	/// first and may turn parts visible. The visibility settings below must therefore come after
	/// the kills.
	/// </summary>
	public void Hide(bool keepCharacterVisible = false, bool effects = true)
	{
		DG.Tweening.Sequence sequence = this.entranceSequence;
		if (sequence != null)
		{
			sequence.Kill(true);
		}
		Tween tween = this.beatboxFadeTween;
		if (tween != null)
		{
			tween.Kill(true);
		}
		if (this.scheduledEntrance != null)
		{
			this.scheduledEntrance.enabled = false;
		}
		this.lineEntrance.visible = false;
		this.heart.visible = false;
		this.lineLeft.visible = false;
		this.lineHitLeftGreen.visible = false;
		this.lineHitLeft.visible = false;
		this.lineHitRight.visible = false;
		this.lineHitRightGreen.visible = false;
		this.playerBox.visible = false;
		// Resets the player box position, and SwitchRowTypeAppearance(None) scales both row
		// controllers to zero.
		this.playerBox.SetHorizontalPosition(0);
		this.SwitchRowTypeAppearance(RowType.None);
		this.holdBar.visibleHold = false;
		if (keepCharacterVisible)
		{
			this.character.visible = true;
			this.appearance = RowVisibilityMode.OnlyCharacter;
		}
		else
		{
			this.character.visible = false;
			this.appearance = RowVisibilityMode.Hidden;
		}
		// A character that stays visible is snapped to its resting x of 0.
		if (keepCharacterVisible)
		{
			this.character.x = 0f;
		}
		foreach (scrBeatbox scrBeatbox in this.classicRowController.beatboxes)
		{
			scrBeatbox.visible = false;
			scrBeatbox.beatSkip.visible = false;
		}
		// With effects, the row smokes, shakes its room's camera and puffs smoke at the character
		// and heart.
		if (effects)
		{
			foreach (scrBeatbox scrBeatbox2 in this.classicRowController.beatboxes)
			{
				if (((scrBeatbox2 != null) ? new bool?(scrBeatbox2.visible) : null) == true && !(base.gameObject == null))
				{
					Smoke.Add(scrBeatbox2.xGlobal, scrBeatbox2.yGlobal, base.transform.localScale, -8);
				}
			}
			this.ShowRowSmokes();
			RDUtils.Shake(RDBase.Vfx.rooms[this.row.room].camera, 10, 2);
			this.DoRemoveRowEffects();
		}
		this.oneshotRowController.ToggleAllWavesVisible(false);
	}

	/// <summary>
	/// Builds one DOTween sequence: character slide, a callback that reveals the entrance line, a
	/// 0.6 s group that grows the line and pops in the heart, a callback that switches to the real
	/// row type and lays out the hit lines, a 0.3 s heart shake with the marker scaling in, a 0.6 s
	/// group that settles the hit lines, and a final callback that shows the player box.
	/// </summary>
	public void DoEntrance(ShowAnimationType entranceType)
	{
		DG.Tweening.Sequence sequence = this.entranceSequence;
		if (sequence != null)
		{
			sequence.Kill(true);
		}
		Tween tween = this.beatboxFadeTween;
		if (tween != null)
		{
			tween.Kill(true);
		}
		// The character slides in from −100 only when the entrance animates it and the row has no
		// custom position.
		bool arg = this.animateCharacterEntrance && !this.customPosition;
		bool instant = entranceType != ShowAnimationType.FullAnimation;
		if (!this.customPosition)
		{
			this.character.transform.LocalMoveX(-100f);
		}
		this.oneshotRowController.ToggleAllWavesVisible(true);
		this.character.visible = true;
		// The marker starts at zero scale and scales to 1 in the fourth step of the sequence.
		this.characterMarker.transform.localScale = Vector3.zero;
		float rowWidth = this.GetRowWidth();
		this.playerBox.doingEntranceAnimation = true;
		this.entranceSequence = DOTween.Sequence().Append(this.GetCharEntryTween(arg)).AppendCallback(delegate
		{
			if (!instant)
			{
				RDBase.Vfx.ShakeCam(10, 2, this.row.room);
			}
			this.lineEntrance.gameObject.SetActive(true);
			this.lineEntrance.visible = true;
			this.heart.visible = !this.hideHeart;
			// A random triangle offset in [0, 1) varies each entrance's line pattern. The camera
			// shake above is skipped for instant entrances.
			this.lineEntrance.material.SetVector(RDWaveRenderer.triangleOffsetID, RowEntity.VectorX(UnityEngine.Random.Range(0f, 1f)));
			this.lineEntrance.material.SetFloat("_FlashPower", 1f);
		}).Append(this.lineEntrance.transform.DOScaleX(rowWidth, 0.6f).From(0f, true, false).SetEase(Ease.OutSine)).Join(this.lineEntrance.transform.DOLocalMoveX(rowWidth / 2f, 0.6f, false).From(0f, true, false).SetEase(Ease.OutSine)).Join(this.heartContainer.transform.DOLocalMoveX(0f, 0.6f, false).From(-rowWidth, true, false).SetEase(Ease.OutSine)).Join(this.heart.transform.DOScale(1f, 0.6f).From(0f, true, false).SetEase(Ease.OutBack, 2.5f)).Join(this.lineEntrance.material.DOFloat(rowWidth, RDWaveRenderer.canvasWidthID, 0.6f).From(0f, true, false).SetEase(Ease.OutSine)).Join(this.lineEntrance.material.DOVector(RowEntity.VectorX(rowWidth), RDWaveRenderer.sineWidthID, 0.6f).From(Vector4.zero, true, false).SetEase(Ease.OutSine)).Join(this.lineEntrance.material.DOVector(RowEntity.VectorX(0f), RDWaveRenderer.triangleFrequencyID, 0.6f).From(RowEntity.VectorX(UnityEngine.Random.Range(0.02f, 0.03f)), true, false).SetEase(Ease.Linear)).Join(this.lineEntrance.material.DOVector(RowEntity.VectorX(0f), RDWaveRenderer.sineHeightID, 0.6f).From(RowEntity.VectorX(15f), true, false).SetEase(Ease.InOutElastic)).Join(this.lineEntrance.material.DOVector(RowEntity.VectorX(5f), RDWaveRenderer.triangleOffsetID, 0.6f).From(RowEntity.VectorX(0f), true, false).SetEase(Ease.OutSine)).AppendCallback(delegate
		{
			this.SwitchRowTypeAppearance(this.row.rowType);
			this.lineEntrance.visible = false;
			this.lineLeft.visible = true;
			this.lineHitLeftGreen.visible = true;
			// The hit-line scales are divided by 24, the same per-beat unit used for beatbox
			// spacing in SetRowLength. The left green line starts at half the hit-line width,
			// centred over that half, and later shrinks to zero at x 0.
			this.lineHitLeftGreen.transform.ScaleX(this.playerBox.HalfHitlineWidth / 24f);
			this.lineHitLeftGreen.transform.localPosition = Vector3.right * this.playerBox.HalfHitlineWidth / 2f;
			this.lineHitRightGreen.visible = true;
			this.lineHitRightGreen.transform.ScaleX(this.playerBox.HalfHitlineWidth / 24f + 0.5f);
			this.lineHitRightGreen.transform.localPosition = Vector3.right * (this.playerBox.HitlineWidth + 12f - (this.playerBox.HalfHitlineWidth + 12f) / 2f);
			this.lineHitLeft.visible = true;
			this.lineHitLeft.transform.ScaleX(0f);
			this.lineHitLeft.transform.localPosition = Vector3.right * this.playerBox.HalfHitlineWidth;
		}).Append(this.heart.transform.parent.DOShakePosition(0.3f, 2f, 50, 90f, false, true, ShakeRandomnessMode.Full)).Join(this.characterMarker.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack)).Append(this.lineHitLeftGreen.transform.DOScaleX(0f, 0.6f).SetEase(Ease.OutExpo)).Join(this.lineHitLeftGreen.transform.DOLocalMoveX(0f, 0.6f, false).SetEase(Ease.OutExpo)).Join(this.lineHitRightGreen.transform.DOScaleX(0.5f, 0.6f).SetEase(Ease.OutExpo)).Join(this.lineHitRightGreen.transform.DOLocalMoveX(this.playerBox.HitlineWidth + 6f, 0.6f, false).SetEase(Ease.OutExpo)).Join(this.lineHitLeft.transform.DOScaleX(this.playerBox.HitlineWidth / 24f, 0.6f).SetEase(Ease.OutExpo)).Join(this.lineHitLeft.transform.DOLocalMoveX(this.playerBox.HalfHitlineWidth, 0.6f, false).SetEase(Ease.OutExpo)).AppendCallback(delegate
		{
			// The player box stops sizing itself for the entrance and recalculates its size only
			// after every line tween has settled.
			this.playerBox.doingEntranceAnimation = false;
			this.playerBox.UpdateSize();
			this.playerBox.visible = true;
			this.lineHitRight.visible = true;
			this.lineEntrance.visible = false;
		}).OnUpdate(delegate
		{
			this.lineEntrance.UpdateShaderDataSource();
		}).Done();
		// Complete(true) jumps the whole sequence to its end and fires every callback
		// synchronously, so an instant entrance ends in the same state as an animated one.
		if (instant)
		{
			this.entranceSequence.Complete(true);
			if (entranceType == ShowAnimationType.InstantWithEffects)
			{
				this.ShowRowSmokes();
			}
		}
	}

	/// <summary>
	/// Animates the row to a new length in beats. With the six beatboxes, beatbox i sits at slot
	/// length − 7 + i. For length 7 the slots are 0–5, so the boxes sit at x = 12, 36 … 132. For
	/// length 5 the first two slots are negative, so those boxes collapse to x 0 with scale 0, and
	/// the third box sits at 12.
	/// </summary>
	public void SetRowLength(int length, float duration)
	{
		this.row.rowLengthForNarration = length;
		int num = length - this.classicRowController.beatboxes.Length - 1;
		for (int i = 0; i < this.classicRowController.beatboxes.Length; i++)
		{
			Transform transform = this.classicRowController.beatboxes[i].transform;
			int num2 = num + i;
			if (num2 >= 0)
			{
				transform.DOLocalMoveX((float)(12 + num2 * 24), duration, false).Done();
				transform.DOScaleX(1f, duration).Done();
			}
			else
			{
				transform.DOLocalMoveX(0f, duration, false).Done();
				transform.DOScaleX(0f, duration).Done();
			}
		}
		// visualRowLength is tweened rather than set, and each step resizes the line, the player
		// box, the hit particles, the strip centre, the right green line, the heart and the hold
		// bar from it.
		DOTween.To(() => this.visualRowLength, delegate(float x)
		{
			this.visualRowLength = x;
		}, (float)length, duration).OnUpdate(delegate
		{
			this.oneshotRowController.ResizeLine(24f * (this.visualRowLength - 1f));
			this.playerBox.hitLineLength = this.visualRowLength - 1f;
			this.playerBox.UpdateSize();
			this.playerParticle.transform.localPosition = Vector3.right * this.playerBox.HalfHitlineWidth;
			this.hitstripCenter.localPosition = Vector3.right * this.playerBox.HalfHitlineWidth;
			this.lineHitRightGreen.transform.localPosition = Vector3.right * (this.playerBox.HitlineWidth + 6f);
			this.heartContainer.transform.parent.localPosition = Vector3.right * (this.playerBox.HitlineWidth + 12f);
			this.holdBar.transform.localPosition = this.holdBar.transform.localPosition.WithX(this.playerBox.HalfHitlineWidth - 15f);
		}).Done();
		// Moves the hit-line group to 19 + (length − 1) × 24, which is 163 for length 7.
		this.lineHitContainer.transform.DOLocalMoveX(19f + (float)(length - 1) * 24f, duration, false).Done();
	}

	/// <summary>
	/// Total row span: 19 plus 24 per beat after the first, plus the player box hit-line width,
	/// plus 12. At the default visualRowLength of 7 this is 163 + HitlineWidth + 12.
	/// </summary>
	public float GetRowWidth()
	{
		return 19f + (this.visualRowLength - 1f) * 24f + this.playerBox.HitlineWidth + 12f;
	}

	/// <summary>
	/// Pivot 0 maps to the row's left end and pivot 1 to its right end. LateUpdate interpolates
	/// between the two ends without clamping.
	/// </summary>
	public float GetLeftmostPivot()
	{
		return 0f;
	}

	public float GetRightmostPivot()
	{
		return this.GetRowWidth();
	}

	/// <summary>
	/// Reacts to a hit result. The expression is played on targetCharacterRowEnt's character, but
	/// the noHappy and noMiss suppression flags are read from this row's own character. Any other
	/// expression is never suppressed.
	/// </summary>
	public void ExpressionPlusFX(string expression, bool forceInstantExplosion = false)
	{
		if (game.receptive)
		{
			bool flag;
			switch (expression)
			{
			case "happy":
				flag = this.character.noHappy;
				break;
			case "barely":
			case "missed":
				flag = this.character.noMiss;
				break;
			default:
				flag = false;
				break;
			}
			if (!flag)
			{
				this.targetCharacterRowEnt.character.PlayExpression(expression, false, false, 1f, false, 0f);
			}
		}
		if (this.hideHitFX)
		{
			return;
		}
		// The heart explosion and particles run at most once per frame for a row, even if several
		// happy hits arrive in one frame.
		if (expression == "happy" && Time.frameCount > this.lastFrameExplosion)
		{
			this.lastFrameExplosion = Time.frameCount;
			this.heart.HitHappy(forceInstantExplosion);
			if (game.currentLevel.noHitParticles)
			{
				return;
			}
			RDPlayer currentPlayer = this.row.GetCurrentPlayer();
			// CPU rows use the CPU colour. In two-player mode P1 and P2 use their box colours, and
			// in single-player mode the generic particle colour is used.
			Color color = (currentPlayer == RDPlayer.CPU) ? gc.playerboxCPUColor : (GC.twoPlayerMode ? ((currentPlayer == RDPlayer.P1) ? gc.playerboxP1Color : gc.playerboxP2Color) : gc.particleColor);
			if (GC.twoPlayerMode)
			{
				// Two-player colours take the particle colour's alpha and are brightened by 15%
				// per channel. For example, r = 0.8 becomes 0.92.
				color = color.WithAlpha(gc.particleColor.a);
				color.r *= 1.15f;
				color.g *= 1.15f;
				color.b *= 1.15f;
			}
			ParticleSystem.MainModule main = this.playerParticle.main;
			main.startColor = new ParticleSystem.MinMaxGradient(color);
			this.playerParticle.Emit(200);
		}
	}

	/// <summary>
	/// Lowers misses by weightAbs, never below zero: 0.3 misses healed by 0.5 gives 0. The game is
	/// notified with the negative weight.
	/// </summary>
	public void Heal(float weightAbs = 0.5f)
	{
		this.rowMisses = Mathf.Max(this.rowMisses - weightAbs, 0f);
		game.OnMistakeOrHeal(0f, -weightAbs, this.row, false, RDPlayer.NoChange);
		// With manualHeartCrack the heart sprite is left to level events.
		if (!game.currentLevel.manualHeartCrack)
		{
			this.heart.SetMisses(this.rowMisses);
		}
		if (game.currentLevel.shouldMakeHealthBar)
		{
			game.UpdatePlayerHealthBars();
		}
	}

	/// <summary>
	/// Adds weight to this row's misses. In Level_Boss2, damage arriving within 0.02 s of real time
	/// after the last accepted damage is dropped unless ignoreBoss2Hack is set.
	/// </summary>
	public void CrackAdvance(float weight = 1f, bool ignoreBoss2Hack = false)
	{
		if (!ignoreBoss2Hack && game.currentLevel is Level_Boss2)
		{
			if (Time.realtimeSinceStartup - this.lastTimeLoweredHealth < 0.02f)
			{
				printe("canceled because too close beats");
				return;
			}
			this.lastTimeLoweredHealth = Time.realtimeSinceStartup;
		}
		this.heart.Shake(20, 5);
		this.character.Shake(20, 2);
		bool shouldMakeHealthBar = game.currentLevel.shouldMakeHealthBar;
		// When one of two players remains and health bars are on, positive damage counts double: 1
		// becomes 2.
		if (GC.twoPlayerMode && shouldMakeHealthBar && game.playersAlive == 1 && weight > 0f)
		{
			weight *= 2f;
		}
		this.rowMisses += weight;
		if (!game.currentLevel.manualHeartCrack)
		{
			// With health bars the heart shows this row's misses. Without them it shows the
			// game-wide mistake count.
			this.heart.SetMisses(shouldMakeHealthBar ? this.rowMisses : ((float)game.mistakesManager.mistakes));
		}
		if (shouldMakeHealthBar)
		{
			game.UpdatePlayerHealthBars();
			// A cracked heart with health bars fails the level in single-player mode. In
			// two-player mode the row's beats stop, the row is deleted and marked dead, and
			// failure follows only if playersAlive is 0 afterwards.
			if (this.heartHasCracked && !game.currentLevel.noBossFail)
			{
				if (GC.twoPlayerMode)
				{
					game.StopBeatsFromRow(this.rowID, false);
					game.DeleteRow(this.rowID, 0f, false, true);
					this.row.dead = true;
					if (game.playersAlive == 0)
					{
						game.FailLevel(this);
						return;
					}
				}
				else
				{
					game.FailLevel(this);
				}
			}
		}
	}

	/// <summary>
	/// True once misses reach the level's threshold. With a threshold of 3, misses of 3.0 count as
	/// cracked and 2.5 do not.
	/// </summary>
	public bool heartHasCracked
	{
		get
		{
			return this.rowMisses >= (float)game.currentLevel.missesToCrackHeart;
		}
	}

	/// <summary>
	/// Rows with a custom position ignore layout. Otherwise x is fixed at 35, y comes from the
	/// layout, z is kept, and the pivot resets to 0.
	/// </summary>
	public void Reposition(int yNew, bool instant = false)
	{
		if (this.customPosition)
		{
			return;
		}
		Vector3 v = new Vector3(35f, (float)yNew, base.transform.localPosition.z);
		this.pivot = 0f;
		if (!instant)
		{
			// The move lasts scrConductor.latency. Earlier position and scale tweens are killed
			// without completing so they do not fight the new ones, and rotation and scale return
			// to neutral.
			float duration = scrConductor.latency;
			Tween tween = this.positionTweenX;
			if (tween != null)
			{
				tween.Kill(false);
			}
			Tween tween2 = this.positionTweenY;
			if (tween2 != null)
			{
				tween2.Kill(false);
			}
			this.positionTweenX = base.transform.DOLocalMoveX(v.x, duration, false);
			this.positionTweenY = base.transform.DOLocalMoveY(v.y, duration, false);
			this.Rotate(0f, duration, Ease.Linear, MoveRowTarget.WholeRow);
			tween = this.scaleTweenX;
			if (tween != null)
			{
				tween.Kill(false);
			}
			tween2 = this.scaleTweenY;
			if (tween2 != null)
			{
				tween2.Kill(false);
			}
			this.scaleTweenX = base.transform.DOScaleX(1f, duration);
			this.scaleTweenY = base.transform.DOScaleY(1f, duration);
			return;
		}
		// The instant path completes any running position tweens before snapping, so no leftover
		// tween moves the row afterwards.
		this.positionTweenX.Kill(true);
		this.positionTweenY.Kill(true);
		base.transform.localPosition = v;
	}

	/// <summary>
	/// Puffs three smokes 2 units apart at the character's world x, at half its local y-scale above
	/// the row, adds one at the heart if it is visible, and shakes the room camera.
	/// </summary>
	public void DoRemoveRowEffects()
	{
		if (this.character != null)
		{
			float x = this.character.transform.position.x;
			float num = this.character.transform.localScale.y * 0.5f;
			Smoke.Add(x, this.yGlobal + num, base.transform.localScale, -8);
			Smoke.Add(x + 2f, this.yGlobal + num, base.transform.localScale, -8);
			Smoke.Add(x + 4f, this.yGlobal + num, base.transform.localScale, -8);
			if (this.heart.visible)
			{
				Smoke.Add(this.heart.xGlobal, this.heart.yGlobal, base.transform.localScale, -8);
			}
		}
		RDBase.Vfx.ShakeCam(10, 2, this.row.room);
	}

	/// <summary>
	/// Re-points every tintable entity to this row before writing the colour to both the row and
	/// each entity's own data.
	/// </summary>
	public void SetOverrideAdditiveColor(Color additiveColor)
	{
		this.shaderData.additiveColor = additiveColor;
		foreach (InvisibleEntity invisibleEntity in this.tintableEntities)
		{
			invisibleEntity.shaderDataSource = this;
			invisibleEntity.shaderData.additiveColor = additiveColor;
		}
	}

	/// <summary>
	/// Flashes only the tintable entities that also carry an Entity component.
	/// </summary>
	public void FlashChildren(float duration = 2f, float alpha = 1f)
	{
		foreach (InvisibleEntity invisibleEntity in this.tintableEntities)
		{
			Entity entity;
			if (invisibleEntity.gameObject.TryGetComponent<Entity>(out entity))
			{
				SpriteFX.Flash(entity.sprite, duration, alpha);
			}
		}
	}

	/// <summary>
	/// CPU rows are held at half black and their flashing is switched off. Global shader values are
	/// copied first when no source is set. Human rows reset black to 0, except during an entrance.
	/// </summary>
	public void TintIfCPU(bool isEntrance)
	{
		if (this.cpuControlled)
		{
			if (this.shaderDataSource == null)
			{
				this.shaderData.CopyFrom(RDBase.Vfx.globalShaderData);
			}
			if (this.playerBox.shaderDataSource == null)
			{
				this.playerBox.shaderData.CopyFrom(RDBase.Vfx.globalShaderData);
			}
			this.shaderDataSource = this;
			this.playerBox.shaderDataSource = this.playerBox;
			this.shaderData.black = 0.5f;
			this.playerBox.shaderData.black = 0.5f;
			this.row.isFlashing = false;
			return;
		}
		if (!isEntrance)
		{
			this.shaderData.black = 0f;
			this.playerBox.shaderData.black = 0f;
		}
	}

	public void ChangeCharacter(Character newChar, bool withFade = false)
	{
		this.character.ChangeCharacter(newChar, null);
		if (withFade)
		{
			this.ShowRowSmokes();
		}
	}

	public void ChangeCharacterCustom(string charName, bool showParticles = false)
	{
		this.character.ChangeCharacter(Character.Custom, charName);
		if (showParticles)
		{
			this.ShowRowSmokes();
		}
	}

	/// <summary>
	/// Picks among every declared Character value.
	/// </summary>
	public void ChangeCharacterRandom()
	{
		Array values = Enum.GetValues(typeof(Character));
		System.Random random = new System.Random();
		Character newChar = (Character)values.GetValue(random.Next(values.Length));
		this.character.ChangeCharacter(newChar, null);
	}

	/// <summary>
	/// Copies the given properties into both the row's and the player box's shader data.
	/// </summary>
	public void SetMaterial(bool usesOwnShaderData, RDShaderProperties newMaterial = null)
	{
		this.usesOwnShaderData = true;
		this.playerBox.shaderData.CopyFrom(newMaterial);
		this.shaderData.CopyFrom(newMaterial);
	}

	/// <summary>
	/// Starts the Update-driven freeze-shot frame sequence from time 0 and sets the overlay
	/// strength right away.
	/// </summary>
	public void PlayFreezeAnimation(float power)
	{
		Tween tween = this.overlayTween;
		if (tween != null)
		{
			tween.Kill(false);
		}
		this.usesOwnShaderData = true;
		this.tFreezeAnim = 0f;
		this.playingFreezeAnim = true;
		this.SetOverlayTexturePower(power, true);
	}

	/// <summary>
	/// killTween lets the overlay tween's own setter pass false, so each step does not kill the
	/// tween that is running it.
	/// </summary>
	public void SetOverlayTexturePower(float power, bool killTween = true)
	{
		if (killTween)
		{
			Tween tween = this.overlayTween;
			if (tween != null)
			{
				tween.Kill(false);
			}
		}
		this.usesOwnShaderData = true;
		this.shaderData.overlayTexturePower = power;
	}

	/// <summary>
	/// Tweens from the current overlay power. A new call replaces any overlay tween still running.
	/// </summary>
	public void TweenOverlayTexturePower(float power, float dur)
	{
		Tween tween = this.overlayTween;
		if (tween != null)
		{
			tween.Kill(false);
		}
		this.overlayTween = DOTween.To(() => this.shaderData.overlayTexturePower, delegate(float p)
		{
			this.SetOverlayTexturePower(p, false);
		}, power, dur);
	}

	/// <summary>
	/// Same pattern as SetOverlayTexturePower, for noise power.
	/// </summary>
	public void SetNoiseTexturePower(float power, bool killTween = true)
	{
		if (killTween)
		{
			Tween tween = this.noiseTween;
			if (tween != null)
			{
				tween.Kill(false);
			}
		}
		this.usesOwnShaderData = true;
		this.shaderData.noiseTexturePower = power;
	}

	public void TweenNoiseTexturePower(float power, float dur)
	{
		Tween tween = this.noiseTween;
		if (tween != null)
		{
			tween.Kill(false);
		}
		this.noiseTween = DOTween.To(() => this.shaderData.noiseTexturePower, delegate(float p)
		{
			this.SetNoiseTexturePower(p, false);
		}, power, dur);
	}

	/// <summary>
	/// Fades the character to alpha and every other tk2dSprite in the row to 0. Entities without a
	/// tk2dSprite are left alone.
	/// </summary>
	public void FadeOutRowExceptChar(float alpha, float duration)
	{
		foreach (InvisibleEntity invisibleEntity in this.tintableEntities)
		{
			tk2dSprite component = invisibleEntity.gameObject.GetComponent<tk2dSprite>();
			if (component != null)
			{
				if (invisibleEntity == this.character)
				{
					component.DOFade(alpha, duration);
				}
				else
				{
					component.DOFade(0f, duration);
				}
			}
		}
	}

	/// <summary>
	/// Restores full alpha on every tintable tk2dSprite, the character included.
	/// </summary>
	public void FadeInRow(float duration)
	{
		foreach (InvisibleEntity invisibleEntity in this.tintableEntities)
		{
			tk2dSprite tk2dSprite;
			if (invisibleEntity.gameObject.TryGetComponent<tk2dSprite>(out tk2dSprite))
			{
				tk2dSprite.DOFade(1f, duration);
			}
		}
	}

	/// <summary>
	/// Places 12 smokes evenly along the line from character to heart at t = 1/12 … 12/12. The last
	/// sits on the heart, and none sits exactly on the character.
	/// </summary>
	public void ShowRowSmokes()
	{
		Vector3 position = this.heart.transform.position;
		Vector3 position2 = this.character.transform.position;
		for (int i = 1; i <= 12; i++)
		{
			float t = (float)i / 12f;
			Vector3 vector = Vector3.Lerp(position2, position, t);
			Smoke.Add(vector.x, vector.y, base.transform.localScale, -8);
		}
	}

	/// <summary>
	/// (int)target indexes the three-slot angle and tween arrays, so each target keeps its own
	/// angle, and a new rotation on the same target kills the previous one.
	/// </summary>
	public void Rotate(float finalAngle, float duration, Ease ease, MoveRowTarget target = MoveRowTarget.WholeRow)
	{
		Transform targetTransform;
		switch (target)
		{
		case MoveRowTarget.Character:
			targetTransform = this.character.transform;
			break;
		case MoveRowTarget.Heart:
			targetTransform = this.heartContainer;
			break;
		default:
			targetTransform = base.transform;
			break;
		}
		int tweenIndex = (int)target;
		DG.Tweening.Tween[] array = this.rotationTweens;
		int num = tweenIndex;
		Tween tween = array[num];
		if (tween != null)
		{
			tween.Kill(false);
		}
		// The stored float is tweened rather than the transform, and each step writes it as a z
		// rotation. This keeps the angle independent of Unity's Euler readback.
		this.rotationTweens[tweenIndex] = DOTween.To(() => this.angles[tweenIndex], delegate(float x)
		{
			this.angles[tweenIndex] = x;
		}, finalAngle, duration).SetEase(ease).OnUpdate(delegate
		{
			targetTransform.localEulerAngles = Vector3.forward * this.angles[tweenIndex];
		}).Done<TweenerCore<float, float, FloatOptions>>();
	}

	public void LateUpdate()
	{
		// Flips the marker's local x whenever its world scale is mirrored, so the marker never
		// appears reversed.
		if (this.characterMarker.transform.lossyScale.x < 0f)
		{
			this.characterMarker.transform.localScale = Vector3.Scale(this.characterMarker.transform.localScale, new Vector3(-1f, 1f, 1f));
		}
		if (!GC.twoPlayerMode && this.row.GetCurrentPlayer() != RDPlayer.CPU)
		{
			this.characterMarker.enabled = false;
		}
		else
		{
			// Where the marker is allowed, it appears and disappears with the heart's renderer.
			this.characterMarker.enabled = this.heartMeshRenderer.enabled;
		}
		RDPlayer currentPlayer = this.row.GetCurrentPlayer();
		// The strip lines take the CPU, P1, P2 or single-player beatbox colour and keep their
		// current alpha, so running fades are preserved.
		Color white = (currentPlayer == RDPlayer.CPU) ? gc.playerCPUStripColor : (GC.twoPlayerMode ? ((currentPlayer == RDPlayer.P1) ? gc.player1StripColor : gc.player2StripColor) : gc.beatboxColor);
		this.lineLeft.sprite.color = white.WithAlpha(this.lineLeft.sprite.color.a);
		this.lineHitLeftGreen.sprite.color = white.WithAlpha(this.lineHitLeftGreen.sprite.color.a);
		this.lineHitRightGreen.sprite.color = white.WithAlpha(this.lineHitRightGreen.sprite.color.a);
		switch (currentPlayer)
		{
		case RDPlayer.P1:
			white = gc.player1StripColor;
			break;
		case RDPlayer.P2:
			white = gc.player2StripColor;
			break;
		default:
			white = Color.white;
			break;
		}
		// The marker is white for CPU rows and coloured only for P1 and P2. Its alpha follows the
		// heart's opacity.
		this.characterMarker.color = white.WithAlpha(this.heart.shaderDataToUse.opacity);
		string text = this.character.ExpressionOverride("prehit");
		// While beats remain to hit and the character is neutral, it switches to its prehit
		// expression if that expression exists.
		if (this.beatsLeftToHit > 0 && this.character.IsCurrentExpression("neutral", false) && this.character.ExpressionExists(text, false))
		{
			this.character.PlayExpression(text, false, false, 1f, false, 0f);
		}
		// Shifts the row content left by the interpolated pivot. At pivot 0.5 it moves by half of
		// GetRowWidth.
		this.pivotTransform.LocalMoveX(-Mathf.LerpUnclamped(this.GetLeftmostPivot(), this.GetRightmostPivot(), this.pivot));
	}

	/// <summary>
	/// Does nothing if the effect is unchanged. Otherwise it switches the electric smoke objects on
	/// or off.
	/// </summary>
	public void SetEffect(RowEffect effect)
	{
		if (this.effect == effect)
		{
			return;
		}
		this.effect = effect;
		switch (effect)
		{
		case RowEffect.None:
		{
			GameObject[] array = this.smokes;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].gameObject.SetActive(false);
			}
			return;
		}
		case RowEffect.Electric:
		{
			GameObject[] array = this.smokes;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].gameObject.SetActive(true);
			}
			this.UpdateEffectSort();
			return;
		}
		}
	}

	/// <summary>
	/// Adds sortDepth × 10 to each electric smoke's current order.
	/// </summary>
	public void UpdateEffectSort()
	{
		if (this.effect == RowEffect.Electric)
		{
			GameObject[] array = this.smokes;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].GetComponent<Renderer>().sortingOrder += this.sortDepth * 10;
			}
		}
	}

	/// <summary>
	/// Smoke plays on smooth changes, except for Infected, which has its own animation.
	/// </summary>
	public void SetHeart(RDHeartType heartType, bool smooth)
	{
		if (smooth && heartType != RDHeartType.Infected)
		{
			this.ShowRowSmokes();
		}
		if (heartType == RDHeartType.None)
		{
			// hideHeart makes later entrances keep the heart hidden.
			this.hideHeart = true;
			this.heart.visible = false;
			return;
		}
		this.hideHeart = false;
		// The heart reappears only if the row itself is showing.
		this.heart.visible = this.rowIsVisible;
		switch (heartType)
		{
		case RDHeartType.Infected:
			if (!smooth)
			{
				this.heart.QuickInfect();
				return;
			}
			this.heart.InfectAnimation();
			return;
		case RDHeartType.Cracked:
			this.heart.ChangeSprite("Heart_Joined");
			return;
		case RDHeartType.SplitLeft:
			this.heart.ChangeSprite("Heart_Left");
			return;
		case RDHeartType.SplitRight:
			this.heart.ChangeSprite("Heart_Right");
			return;
		case RDHeartType.Halloween:
			this.heart.ChangeSprite("HeartPumpkin");
			return;
		case RDHeartType.Unbeatable:
			this.heart.ChangeSprite("HeartUnbeatable");
			return;
		default:
			this.heart.Reset();
			return;
		}
	}

	/// <summary>
	/// Puts the marker at local x 7 for the right corner and −9 for the left.
	/// </summary>
	public void SetRowMarkerCorner(bool rightCorner)
	{
		this.characterMarker.transform.LocalMoveX(rightCorner ? 7f : -9f);
	}

	/// <summary>
	/// Returns the character's slide to x 0. The duration is 0 when there is no entrance, so it
	/// snaps. Without a custom position the slide starts from −100.
	/// </summary>
	public Tween GetCharEntryTween(bool doCharacterEntrance)
	{
		TweenerCore<Vector3, Vector3, VectorOptions> tweenerCore = this.character.transform.DOLocalMoveX(0f, doCharacterEntrance ? 1f : 0f, false).SetEase(Ease.OutQuad);
		if (!this.customPosition)
		{
			tweenerCore.From(-100f, true, false);
		}
		return tweenerCore;
	}

	/// <summary>
	/// Built-in characters get the basic ice at this point. Custom ones were configured with their
	/// freeze texture in Setup. The ice follows the character's visibility, and the character
	/// outline is hidden while the ice is shown.
	/// </summary>
	public void ShowIceBlock(bool show)
	{
		if (show)
		{
			if (this.character.character != Character.Custom)
			{
				this.freezeshotIceController.SetupBasic();
			}
			this.iceBlock.visible = this.character.visible;
		}
		else
		{
			this.iceBlock.visible = false;
			// Removing the ice also triggers the ice explosion.
			this.freezeshotIceController.Explode();
		}
		this.character.shaderRenderer.material.SetFloat(RDShaderProperties.HideOutlineID, (float)(show ? 1 : 0));
	}

	/// <summary>
	/// Counts both Visible and OnlyRow, so a row whose character is hidden still counts as showing.
	/// </summary>
	public bool rowIsVisible
	{
		get
		{
			RowVisibilityMode rowVisibilityMode = this.appearance;
			return rowVisibilityMode == RowVisibilityMode.Visible || rowVisibilityMode == RowVisibilityMode.OnlyRow;
		}
	}

	/// <summary>
	/// The inactive controller is scaled to zero. RowType.None hides both controllers, and waves
	/// and beatboxes are shown only if the row is visible.
	/// </summary>
	public void SwitchRowTypeAppearance(RowType rowType)
	{
		this.oneshotRowController.transform.localScale = ((rowType == RowType.Oneshot) ? Vector3.one : Vector3.zero);
		this.classicRowController.transform.localScale = ((rowType == RowType.Classic) ? Vector3.one : Vector3.zero);
		this.classicRowController.SetVisible(rowType == RowType.Classic && this.rowIsVisible);
		this.oneshotRowController.ToggleAllWavesVisible(rowType == RowType.Oneshot && this.rowIsVisible);
	}

	/// <summary>
	/// Packs a scalar into x of a Vector4 for the shader vector properties that DoEntrance tweens.
	/// </summary>
	internal static Vector4 VectorX(float x)
	{
		return new Vector4(x, 0f, 0f, 0f);
	}

	public Entity iceBlock
	{
		get
		{
			return this.freezeshotIceController.iceBlock;
		}
	}

	public int rowID
	{
		get
		{
			return this.row.id;
		}
	}

	private bool cpuControlled
	{
		get
		{
			return this.row.GetCurrentPlayer() == RDPlayer.CPU;
		}
	}

	public List<InvisibleEntity> tintableEntities { get; protected set; } = new List<InvisibleEntity>();

	public const float InitialCharPosX = -100f;

	public const float CharPosX = 0f;

	public const float DefaultHitlineWidth = 106f;

	private const float lineLeftSize = 0.7916667f;

	private const float lineRightSize = 0.5f;

	public float hitlineWidth = 106f;

	[NonSerialized]
	public bool animateCharacterEntrance = true;

	public ClassicRowController classicRowController;

	public OneshotRowController oneshotRowController;

	/// <summary>
	/// Shared by every row. UpdatePlayerSprites reads marker sprites from it by exact key or by
	/// substring.
	/// </summary>
	public static Dictionary<string, Sprite> markersDict;

	public ParticleSystem playerParticle;

	/// <summary>
	/// Fraction along the row used by LateUpdate. 0 is the left end and 1 the right end, and values
	/// outside that range extrapolate.
	/// </summary>
	public float pivot;

	public Transform pivotTransform;

	public Transform rowContainer;

	public scrHeart heart;

	public Transform heartContainer;

	public scrChar character;

	public Transform characterContainer;

	public scrPlayerbox playerBox;

	public scrHoldBar holdBar;

	public Entity lineLeft;

	public Entity lineHitLeftGreen;

	public Entity lineHitLeft;

	public Entity lineHitRight;

	public Entity lineHitRightGreen;

	public Transform hitstripCenter;

	public Transform lineContainer;

	public Transform lineHitContainer;

	public RDWaveRenderer_Pulse lineEntrance;

	public SpriteRenderer playerIndicator;

	public SpriteRenderer playerIndicatorInner;

	public TextMesh debugText;

	public SpriteRenderer characterMarker;

	public SpriteAnimation characterMarkerAnimation;

	public GameObject[] smokes;

	public RowEntity targetCharacterRowEnt;

	[NonSerialized]
	public Row row;

	[NonSerialized]
	public RowVisibilityMode appearance;

	/// <summary>
	/// Length in beats as currently drawn. It starts at 7 and lags behind the target length while
	/// SetRowLength tweens.
	/// </summary>
	[NonSerialized]
	public float visualRowLength = 7f;

	[NonSerialized]
	public RowEffect effect;

	[NonSerialized]
	protected scrExecuteOnCertainBeat scheduledEntrance;

	[NonSerialized]
	public DG.Tweening.Sequence entranceSequence;

	[NonSerialized]
	public Tween positionTweenX;

	[NonSerialized]
	public Tween positionTweenY;

	[NonSerialized]
	public Tween scaleTweenX;

	[NonSerialized]
	public Tween scaleTweenY;

	[NonSerialized]
	public Tween charPositionTweenX;

	[NonSerialized]
	public Tween charPositionTweenY;

	[NonSerialized]
	public Tween charScaleTweenX;

	[NonSerialized]
	public Tween charScaleTweenY;

	[NonSerialized]
	public Tween heartPositionTweenX;

	[NonSerialized]
	public Tween heartPositionTweenY;

	[NonSerialized]
	public Tween heartScaleTweenX;

	[NonSerialized]
	public Tween heartScaleTweenY;

	[NonSerialized]
	public Tween pivotTweenX;

	[NonSerialized]
	public Tween overlayTween;

	[NonSerialized]
	public Tween noiseTween;

	[NonSerialized]
	public Tween beatboxFadeTween;

	/// <summary>
	/// One angle and one tween slot for each MoveRowTarget, indexed by the enum's integer value.
	/// </summary>
	private float[] angles = new float[3];

	private Tween[] rotationTweens = new Tween[3];

	/// <summary>
	/// Accumulated damage for this row. Fractions are allowed, it is floored at 0 by Heal, and it
	/// is compared with missesToCrackHeart.
	/// </summary>
	[NonSerialized]
	public float rowMisses;

	[NonSerialized]
	public int flashTimer;

	[NonSerialized]
	public bool customPosition;

	[NonSerialized]
	public int beatsLeftToHit;

	/// <summary>
	/// Last depth passed to SetSortOrder. It is the baseline for the next relative shift and for
	/// the electric smoke order.
	/// </summary>
	[NonSerialized]
	public int sortDepth;

	[NonSerialized]
	public bool hideHitFX;

	[NonSerialized]
	public SpinningRows spinningRowsController;

	public SubdivisionSpotlightController subdivisionSpotlightController;

	public FreezeshotIceController freezeshotIceController;

	private MeshRenderer heartMeshRenderer;

	public const int SmokesNumber = 12;

	/// <summary>
	/// Frame number of the last happy explosion, used to limit explosions to one per frame.
	/// </summary>
	private int lastFrameExplosion;

	private bool hideHeart;

	/// <summary>
	/// Real-time stamp used by the Level_Boss2 damage spacing in CrackAdvance.
	/// </summary>
	private float lastTimeLoweredHealth;

	/// <summary>
	/// Seconds since the freeze animation started. Update converts it to a frame index.
	/// </summary>
	private float tFreezeAnim;

	private bool playingFreezeAnim;
}
