/*
 * Drives one oneshot wave line on a row. The manager first binds a beat to the wave with
 * AttemptToAssignBeat, then calls UpdateMechanicsUsingBeat every frame. That call plays the boom
 * animation at phase 0 and the rush animation at phase 1, advancing the beat's phase each time.
 * Each frame the manager also calls AdvanceTime and then UpdateWaveToCurrentTime. These scale the
 * elapsed time into animation time, apply position offsets and push the result to the renderer.
 * While a rush animation plays, shadows shared through the manager are placed at even steps along
 * it.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

public class RDWave : RDBase
{
	private RDWaveAnimation _waveAnimation = default;

	public RDWaveAnimation waveAnimation
	{
		get
		{
			return _waveAnimation;
		}
		set
		{
			// The renderer keeps one animation slot per pulse: multi-pulse waves write their own
			// slot, and single waves write slot 0.
			_waveAnimation = value;
			var idx = usesMultiPulse ? multiPulseIndex : 0;

			waveRenderer.waveAnimations[idx] = value;
		}
	}

	public RowEntity ent = default;
	public RDWaveManager manager = default;
	public RDWaveRenderer waveRenderer = default;

	WaveType lastWaveType = default;

	[NonSerialized] public BeatOneshot assignedBeat = default;
	public List<BeatOneshot> currentFriendsList = default;
	[NonSerialized] public int friendsAdded = default;


	[NonSerialized] public OneshotPulseType pulseType = default;

	public bool frozen
	{
		get
		{
			return _frozen;
		}
		set
		{
			// Every assignment leaves freezeshotAndNotFrozenYet false: setting false clears it,
			// setting true clears it if set, and otherwise it was already false.
			if (!value || (value && freezeshotAndNotFrozenYet))
			{
				freezeshotAndNotFrozenYet = false;
			}
			_frozen = value;
		}
	}

	WaveType waveType => manager.waveType;
	RDWaveAnimation flatAnimation => manager.animationFlat;

	/// <summary>
	/// A beat counts as active only while it is still in game.beats, so a removed beat frees the
	/// wave for AttemptToAssignBeat.
	/// </summary>
	public bool assignedToActiveBeat => assignedBeat != null && game.beats.Contains(assignedBeat);

	public RDWaveRenderer_Pulse multiPulse_PulseRenderer = default;
	public RDWaveRenderer_Polygon multiPulse_PolygonRenderer = default;

	float timeElapsed = 0;
	float timeOffset = 0;
	float positionOffset = 0;

	[NonSerialized] public float polygonRotOffset = 0;

	bool freezeshotAndNotFrozenYet = false;
	[NonSerialized] public float timeSpentFrozen = default;
	bool _frozen = false;

	bool shadowsOnForNewestBeat = true;

	[NonSerialized] public float positionOverride = 0;
	[NonSerialized] public float positionOverrideLerp = 0;

	float _playbackSpeed = 1;
	/// <summary>
	/// Mirrored into the renderer so that it samples curves at the same speed this wave uses.
	/// </summary>
	float playbackSpeed { get { return _playbackSpeed; } set { _playbackSpeed = value; waveRenderer.playbackSpeed = value; } }

	float _lastValidTimeScale = 1;
	/// <summary>
	/// Holds the last nonzero Time.timeScale, so the time scaling never divides by zero while the
	/// game is paused.
	/// </summary>
	float lastValidTimeScale { get { return _lastValidTimeScale; } set { _lastValidTimeScale = value; waveRenderer.lastValidTimeScale = value; } }

	bool isPulse => waveRenderer is RDWaveRenderer_Pulse;

	/// <summary>
	/// -1 means the wave drives a single renderer; 0 or more picks its slot in the multi-pulse
	/// renderers.
	/// </summary>
	public int multiPulseIndex = -1;
	public bool usesMultiPulse => multiPulseIndex >= 0;

	public bool visible
	{
		get
		{
			return waveRenderer.visible;
		}
		set
		{
			// Returning early on an unchanged value keeps HideShadows from running every time the
			// property is set.
			if (value == visible)
			{
				return;
			}

			if (usesMultiPulse)
			{
				multiPulse_PulseRenderer.visible = value;
				// The polygon renderer is shown only when the active renderer is not the pulse
				// one.
				multiPulse_PolygonRenderer.visible = !isPulse && value;
			}
			else
			{
				waveRenderer.visible = value;
			}

			manager.HideShadows();
		}
	}

	/// <summary>
	/// Links each renderer back to this wave before any update uses it.
	/// </summary>
	public void Awake()
	{
		if (waveRenderer != null)
		{
			waveRenderer.wave = this;
		}

		if (usesMultiPulse)
		{
			multiPulse_PulseRenderer.wave = this;
			multiPulse_PolygonRenderer.wave = this;
		}
	}

	public void AdvanceTime()
	{
		// Time spent frozen is counted apart from elapsed time and is later added to the beat's
		// rush time, so a freeze delays the rush.
		if (!frozen)
		{
			timeElapsed += Time.deltaTime;
		}
		else
		{
			timeSpentFrozen += Time.deltaTime;
		}

		// Shadows are placed only while a Rush animation is past rushAnimMinPercentage in scaled
		// time. For example, elapsed 0.5, timeScale 2, speed 1 and lastValidTimeScale 1 give 1.0.
		if (visible &&
			gc.useShadows &&
			!game.currentLevel.noOneshotShadows &&
			assignedToActiveBeat &&
			waveAnimation != null &&
			waveAnimation.name.Contains("Rush") &&
			timeElapsed * waveAnimation.timeScale * playbackSpeed / lastValidTimeScale > gc.rushAnimMinPercentage &&
			shadowsOnForNewestBeat
		)
		{
			PlaceStaticShadows(timeElapsed, playbackSpeed);
		}
	}

	public void UpdateWaveToCurrentTime()
	{
		UpdateWave(timeElapsed);
	}

	/// <summary>
	/// Sets the animation and speed, and rewinds unless asked not to. A non-rewinding call keeps
	/// the current progress under the new curve.
	/// </summary>
	public void PlayAnimation(RDWaveAnimation animation, bool rewind = true, float playbackSpeed = 1)
	{
		waveAnimation = animation;
		this.playbackSpeed = playbackSpeed;

		if (rewind)
		{
			timeElapsed = 0;
		}

		// When flattening, each live beat on this row in phase 2 that skips to flat with shadows
		// resets and lays all shadows as at time 1. This runs once per matching beat.
		if (animation == flatAnimation && gc.useShadows && !game.currentLevel.noOneshotShadows)
		{
			foreach (var beat in game.beats)
			{
				var shot = beat as BeatOneshot;
				if (shot != null && shot.rowID == ent.rowID && !shot.dead && shot.ShouldHaveShadows() && shot.phase == 2 && shot.skipToFlatAnim)
				{
					manager.ResetShadows(this.playbackSpeed);
					PlaceStaticShadows(1f, this.playbackSpeed);
				}
			}
		}
	}

	public void Flatten()
	{
		PlayAnimation(flatAnimation);

		// Draws the flat state at time 0 right away instead of waiting for the next frame.
		UpdateWave(0);
	}

	void UpdateWave(float time)
	{
		if (waveAnimation == null)
		{
			return;
		}

		if (!game.audioPaused && Time.timeScale != 0)
		{
			lastValidTimeScale = Time.timeScale;
		}

		// Converts seconds into curve time. For example, 0.4 s with timeScale 2.5, speed 1.5 and
		// lastValidTimeScale 1 gives 1.5.
		time *= waveAnimation.timeScale * playbackSpeed / lastValidTimeScale;
		
		int idx = usesMultiPulse ? multiPulseIndex : 0;

		if (isPulse)
		{
			float widthFriendPercent = 1f;
			float heightMult = 1f;

			if (currentFriendsList != null && currentFriendsList.Count > 0)
			{
				// Width grows with the friends that have boomed so far. For example, 2 of 4 gives
				// width 0.5 and height 0.75, and all 4 give 1 and 1.
				widthFriendPercent = (float)friendsAdded / currentFriendsList.Count;
				if (friendsAdded < currentFriendsList.Count)
				{
					heightMult = .75f;
				}
			}

			var pulse = waveRenderer as RDWaveRenderer_Pulse;

			pulse.friendsWidthMultipliers[idx] = widthFriendPercent;
			pulse.friendsHeightMultipliers[idx] = heightMult;
		}
		else
		{
			var poly = waveRenderer as RDWaveRenderer_Polygon;
			poly.sides = pulseType == OneshotPulseType.Triangle ? 3 : 4;
			// A polygon shows only while its beat is active and the row appearance is 0 or
			// OnlyRow.
			poly.visible = assignedToActiveBeat && (ent.appearance == 0 || ent.appearance == RowVisibilityMode.OnlyRow);
		}

		if (!game.audioPaused && Time.timeScale != 0)
		{
			lastValidTimeScale = Time.timeScale;
		}

		float waveTime = GetWaveTimeWithOffsets(time);
		// positionOverrideLerp 0 keeps the animated position and 1 replaces it with
		// positionOverride.
		float overridenWaveTime = Mathf.Lerp(waveTime, positionOverride, positionOverrideLerp);

		waveRenderer.UpdateVisuals(time, overridenWaveTime, idx);
	}

	/// <summary>
	/// Lays shadows at even steps from rushAnimMinPercentage toward rushAnimMaxPercentage and stops
	/// after the step that passes the current progress. Each shadow is drawn once until
	/// ResetShadows marks it ready again. For example, with min 0.2, max 0.8 and 6 shadows, the
	/// step is 0.1. A progress of 0.45 then places shadows at 0.2, 0.3 and 0.4.
	/// </summary>
	void PlaceStaticShadows(float time, float playbackSpeed)
	{
		var allShadows = manager.shadows;
		float shadowFillPercent = (gc.rushAnimMaxPercentage - gc.rushAnimMinPercentage) / allShadows.Length;
		if (!game.audioPaused && Time.timeScale != 0)
		{
			lastValidTimeScale = Time.timeScale;
		}
		float currentPercent = time * waveAnimation.timeScale * playbackSpeed / lastValidTimeScale;
		float shadowPercentAlpha = (gc.shadowStartMaxAlpha - gc.shadowStartMinAlpha) / allShadows.Length;
		float currentAlpha = gc.shadowStartMinAlpha + shadowPercentAlpha;
		float timePercent = gc.rushAnimMinPercentage;
		var orderIndex = allShadows.Length - 1;
		foreach (var shadow in allShadows)
		{
			if (shadow.readyForShadowUpdate)
			{
				shadow.readyForShadowUpdate = false;
				float waveTime = GetWaveTimeWithOffsets(timePercent);
				manager.FlashShadow(shadow, waveRenderer, timePercent, waveTime);
				// orderIndex starts at the last index, so the first shadow gets the shortest fade,
				// and alpha rises with each step.
				float duration = gc.shadowFadeDuration - (gc.shadowDurationDifference * orderIndex);

				shadow.shadowAlpha = currentAlpha;
				manager.FadeShadow(shadow, duration);
			}

			timePercent += shadowFillPercent;
			currentAlpha += shadowPercentAlpha;
			if (timePercent > currentPercent)
			{
				break;
			}
			orderIndex--;
		}
	}

	public void UpdateMechanicsUsingBeat(BeatOneshot e)
	{
		// Only phases 0 (boom) and 1 (rush) do work here; other phases are ignored.
		if (e.phase == 0)
		{
			UpdateBoom(e);
		}
		else if (e.phase == 1)
		{
			UpdateRush(e);
		}
	}

	void UpdateBoom(BeatOneshot e)
	{
		positionOffset = e.waveOffset;
		polygonRotOffset = e.pulseType == OneshotPulseType.Triangle ? e.polygonRotation : 0;

		bool isNowPulse = e.pulseType == OneshotPulseType.Circle || e.pulseType == OneshotPulseType.Heart;
		bool wasPulse = pulseType == OneshotPulseType.Circle || pulseType == OneshotPulseType.Heart;

		// Switching between pulse shapes (circle or heart) and polygons flattens the old shape
		// first. Multi-pulse waves then swap to the renderer that matches the new shape.
		if (wasPulse != isNowPulse)
		{
			Flatten();

			if (usesMultiPulse)
			{
				RDWaveRenderer newRenderer;

				switch (e.pulseType)
				{
					case OneshotPulseType.Triangle:
					case OneshotPulseType.Square:
						newRenderer = multiPulse_PolygonRenderer;
						break;

					default:
						newRenderer = multiPulse_PulseRenderer;
						break;
				}

				waveRenderer = newRenderer;
				multiPulse_PolygonRenderer.visible = !isPulse;
			}
		}

		pulseType = e.pulseType;
		frozen = false;
		timeSpentFrozen = 0;
		e.phase = e.phase + 1;

		if (isPulse)
		{
			var pulse = waveRenderer as RDWaveRenderer_Pulse;
			if (pulse != null)
			{
				pulse.isHeart = pulseType == OneshotPulseType.Heart;
			}
		}

		// Under the old subdivision rule, the last triangle of a subdivision flattens the wave of
		// the first circle found among its buddies' friends.
		if (game.currentLevel.oldSubdivFriendBehavior && pulseType == OneshotPulseType.Triangle && (e.subdivIndex == e.subdivCount - 1))
		{
			var foundCircle = false;

			foreach (BeatOneshot buddy in e.subdivBuddies)
			{
				if (buddy.friends != null)
				{
					foreach (BeatOneshot friend in buddy.friends)
					{
						if (friend.pulseType == OneshotPulseType.Circle)
						{
							friend.assignedToWave.Flatten();
							foundCircle = true;
							break;
						}
					}
				}

				if (foundCircle)
				{
					break;
				}
			}
		}

		waveRenderer.hold = assignedBeat.isHeldClap;
		if (waveType == WaveType.Single)
		{
			#region Single
			float beatDuration = e.wavePeriod;
			// Single waves scale the rush length to the beat period. For example, rush duration 2,
			// timeScale 1 and period 0.5 give 1.2 × 2 / 0.5 = 4.8.
			float animTime = 1.2f * game.animationRush.duration / game.animationRush.timeScale / beatDuration;
			PlayAnimation(game.animationSingle, true, animTime);
			ent.heart.Beat(true);
			game.hitStripManager.PingRow(ent.row);
			// Phase 3 skips the rush step entirely.
			e.phase = 3;
			#endregion
		}
		else
		{
			#region Hold and Boom

			if (e.friendGroup.hasFreezeshot)
			{
				// Caps the wave position through GetWaveTimeWithOffsets until the wave is actually
				// frozen.
				freezeshotAndNotFrozenYet = true;
			}

			float boomTimeSec = e.boomPeriod;

			float rushTimeSec = game.animationRush.duration / game.animationRush.timeScale;
			// Speeds up only, never slows: a rush of 1 s with a boom of 0.5 s gives 2, and a boom
			// of 2 s clamps to 1.
			float animTimeSec = Mathf.Max(1, rushTimeSec / boomTimeSec);

			RDWaveAnimation animToUse;
			switch (waveType)
			{
				case WaveType.Ball:
					animToUse = game.animationBallBoom;
					break;

				case WaveType.Spring:
					animToUse = game.animationSpringBoom;
					break;

				case WaveType.Spike:
					animToUse = game.animationSpikeBoom;
					break;

				case WaveType.SpikeHuge:
					animToUse = game.animationSpikeHugeBoom;
					break;

				default:
					animToUse = game.animationBoom;
					break;
			}

			PlayAnimation(animToUse, true, animTimeSec);
			lastWaveType = waveType;
			ent.heart.Beat(true);
			game.hitStripManager.PingRow(ent.row);

			// A new friends list restarts the count. Each boom then adds one, and the last friend
			// flashes brighter (0.75 against 0.25).
			if (e.friends != currentFriendsList)
			{
				currentFriendsList = e.friends;
				friendsAdded = 0;
			}

			waveRenderer.hold = assignedBeat.isHeldClap;
			if (currentFriendsList == null)
			{
				friendsAdded = 0;
			}
			else
			{
				friendsAdded++;

				bool isCurrent = friendsAdded == currentFriendsList.Count;
				waveRenderer.Flash(isCurrent ? 0.75f : 0.25f, boomTimeSec);

				foreach (var friend in currentFriendsList)
				{
					// If any friend is a held clap, the whole wave is drawn as held.
					if (friend.isHeldClap)
					{
						waveRenderer.hold = true;
						break;
					}
				}
			}
			#endregion
		}
	}

	void UpdateRush(BeatOneshot e)
	{
		// Under the old subdivision rule, a circle with a triangle friend advances its phase
		// without playing a rush.
		if (game.currentLevel.oldSubdivFriendBehavior && pulseType == OneshotPulseType.Circle && e.friends != null)
		{
			if (e.friends.Exists(f => f.pulseType == OneshotPulseType.Triangle))
			{
				e.phase = e.phase + 1;
				return;
			}
		}

		// If the wave type changed since the boom, the boom animation is replayed without
		// rewinding so its progress is kept.
		if (lastWaveType != waveType)
		{
			#region Boom.phase2
			float boomTimeSec = e.boomPeriod;

			float rushTimeSec = game.animationRush.duration / game.animationRush.timeScale;
			float animTimeSec = Mathf.Max(1, rushTimeSec / boomTimeSec);

			RDWaveAnimation animToUse;
			switch (waveType)
			{
				case WaveType.Ball:
					animToUse = game.animationBallBoom;
					break;

				case WaveType.Spring:
					animToUse = game.animationSpringBoom;
					break;

				case WaveType.Spike:
					animToUse = game.animationSpikeBoom;
					break;

				case WaveType.SpikeHuge:
					animToUse = game.animationSpikeHugeBoom;
					break;

				default:
					animToUse = game.animationBoom;
					break;
			}
			PlayAnimation(animToUse, false, animTimeSec);
			lastWaveType = waveType;
			#endregion
		}

		if (waveType == WaveType.Single)
		{
			return;
		}

		// The rush waits the extra time the wave spent frozen.
		var rushTime = e.rushTimeAbs + timeSpentFrozen;
		if (!conductor.HasReachedVisual(rushTime))
		{
			return;
		}

		shadowsOnForNewestBeat = e.ShouldHaveShadows();
		e.phase = e.phase + 1;

		// Rush plays only once every friend has boomed, when there are no friends, or for
		// triangles.
		if (e.friends == null || friendsAdded == e.friends.Count || e.pulseType == OneshotPulseType.Triangle)
		{
			#region Pulse.phase3
			float rushTimeSec = game.animationRush.duration / game.animationRush.timeScale / e.rushAnimDuration;
			if (e.rushAnimDuration == 0)
			{
				Debug.Log("Rush animation duration is 0?");
			}
			var newAnim = game.animationRush;
			if (waveType == WaveType.Ball)
			{
				newAnim = game.animationBallRush;
			}
			else if (waveType == WaveType.Spring)
			{
				newAnim = game.animationSpringRush;
			}
			PlayAnimation(newAnim, true, rushTimeSec);
			if (gc.useShadows && !game.currentLevel.noOneshotShadows && e.ShouldHaveShadows())
			{
				manager.ResetShadows(playbackSpeed);
			}
			#endregion
		}
	}

	public float GetWaveTimeWithOffsets(float time)
	{
		var final = EvaluateOffsetWave(waveAnimation, time, positionOffset);
		final += timeOffset;
		if (frozen || freezeshotAndNotFrozenYet)
		{
			// While frozen, or while a freeze is pending, the position is capped: 0.745 for pulses
			// and 0.99 for polygons.
			final = Mathf.Min(final, isPulse ? 0.745f : 0.99f);
		}
		return final;
	
	}

	/// <summary>
	/// Boom curves shift by the offset. Rush curves stretch their distance from 1 by (offset +
	/// peak) / peak, where peak is the first key minus 1. For example, a first key of 3 gives peak
	/// 2, an offset of 1 gives speed 1.5, and a height of 2 becomes 2.5. Other animations ignore
	/// the offset.
	/// </summary>
	float EvaluateOffsetWave(RDWaveAnimation baseAnim, float time, float posOffset)
	{
		var baseHeight = baseAnim.waveTime.Evaluate(time);
		if (posOffset == 0)
		{
			return baseHeight;
		}

		if (baseAnim.name.Contains("Boom"))
		{
			return baseHeight + posOffset;
		}
		else if (baseAnim.name.Contains("Rush"))
		{
			var highestPoint = baseAnim.waveTime[0].value - 1;
			var baseSpeed = (posOffset + highestPoint) / highestPoint;
			return ((baseHeight - 1) * baseSpeed) + 1;
		}
		else
		{
			return baseHeight;
		}
	}

	/// <summary>
	/// Claims the beat only if this wave has no beat still in game.beats, and reports whether it
	/// did.
	/// </summary>
	public bool AttemptToAssignBeat(BeatOneshot e)
	{
		var wasAvailable = !assignedToActiveBeat;
		if (wasAvailable)
		{
			e.assignedToWave = this;
			assignedBeat = e;
		}

		return wasAvailable;
	}
}
