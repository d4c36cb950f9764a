/*
 * Owns a row's waves and the shadow renderers they share. Each frame it first binds beats that
 * have visually reached their boom time to free waves and advances their phases. Then, in play
 * mode, it advances and redraws every wave. Position overrides are tweened on the first primary
 * wave only, and shadows are reset, flashed, faded and hidden on behalf of the waves.
 */
using UnityEngine;
using System.Linq;
using System;
using DG.Tweening;

public class RDWaveManager : RDBase
{
	public static float heldwave_speed = 47.5f;
	public static float heldwave_vertOffset = 1.2f;
	public static float heldwave_vertMult = 0.429f;
	public static float heldwave_t = 0f;
	public static float heldwave_offsetSpeed = 12.34f;
	public static float heldwave_offsetFPS = 25f;

	public RowEntity ent;

	public RDWaveAnimation animationFlat;
	public RDWaveAnimation animationWobble;

	[NonSerialized] public RDWave[] allWaves;

	public RDWave[] primaryWaves;
	public RDWave[] subdivWaves;

	public RDWave firstWave => primaryWaves[0];

	public RDWaveRenderer[] shadows;

	public WaveType waveType;

	Tween positionOverrideTween = null;
	Tween positionOverrideLerpTween = null;

	void Awake()
	{
		RDWaveRenderer.GetShaderPropertyIDs();

		// Built once, primary waves first and then subdivision waves, so later changes to either
		// array are not picked up.
		allWaves = primaryWaves.Concat(subdivWaves).ToArray();
	}

	void Update()
	{
		UpdateWaveMechanics();

		// Beat mechanics also run outside play mode, but time advances and redraws happen only
		// while playing.
		if (!Application.isPlaying)
		{
			return;
		}

		foreach (var wave in allWaves)
		{
			// While audio is paused, time holds still but waves are still redrawn.
			if (!game.audioPaused)
			{
				wave.AdvanceTime();
			}

			wave.UpdateWaveToCurrentTime();
		}
	}

	void UpdateWaveMechanics()
    {
		bool allBeatsPhaseOne = true;

		foreach (Beat beat in game.beats)
		{
			if (beat is BeatOneshot e && e.rowID == ent.rowID && !e.dead && conductor.HasReachedVisual(e.boomTimeAbs))
            {
				allBeatsPhaseOne = false;

				// Phase 2 beats have already started their rush and need no further mechanics.
				if (e.phase == 2)
                {
					continue;
                }

				if (e.assignedToWave == null)
				{
					#region assigning wave
					bool assignedWave = false;

					// A beat reuses a friend's wave so that friends share one line, except for
					// triangles under the old subdivision rule.
					if (e.friends != null && !(game.currentLevel.oldSubdivFriendBehavior && e.pulseType == OneshotPulseType.Triangle))
					{
						foreach (var friend in e.friends)
						{
							if (friend.assignedToWave != null)
							{
								e.assignedToWave = friend.assignedToWave;
								assignedWave = true;
								break;
							}
						}
					}

					if (!assignedWave)
                    {
						// Polygon beats go to subdivision waves unless any friend is not a
						// polygon, which forces the primary waves.
						var dgnForceMainWaves = e.friends != null && e.friends.Exists(f => !f.isPolygon);

						if (e.isPolygon && !dgnForceMainWaves)
                        {
							foreach (var subdivWave in subdivWaves)
							{
								if (subdivWave.AttemptToAssignBeat(e))
								{
									assignedWave = true;
									break;
								}
							}
						}
						else
                        {
							foreach (var primaryWave in primaryWaves)
							{
								if (primaryWave.AttemptToAssignBeat(e))
								{
									assignedWave = true;
									break;
								}
							}
						}

						if (!assignedWave)
						{
							Debug.LogWarning("Couldn't find a wave for this beat!");
							// Returning here stops processing the remaining beats for this frame.
							return;
						}
					}
					#endregion
				}

				e.assignedToWave.UpdateMechanicsUsingBeat(e);
			}
		}
	}

	void PlayAnimation(RDWaveAnimation animation, RDWave targetWave)
	{
		targetWave.PlayAnimation(animation);
	}

	public void PlayWobble()
	{
		PlayAnimation(animationWobble, firstWave);
	}


	public void SetPositionOverride(float posOverride, float dur, Ease ease)
	{
		if (positionOverrideTween != null)
		{
			// Kill(true) completes the running tween, snapping it to its end value before the new
			// one starts.
			positionOverrideTween.Kill(true);
		}

		positionOverrideTween = DOTween.To(() => firstWave.positionOverride, x => firstWave.positionOverride = x, posOverride, dur).SetEase(ease).Done();
	}

	public void SetPositionOverrideLerp(float posOverrideLerp, float dur, Ease ease)
	{
		if (positionOverrideLerpTween != null)
		{
			positionOverrideLerpTween.Kill(true);
		}

		positionOverrideLerpTween = DOTween.To(() => firstWave.positionOverrideLerp, x => firstWave.positionOverrideLerp = x, posOverrideLerp, dur).SetEase(ease).Done();
	}

	public void FlashShadow(RDWaveRenderer shadow, RDWaveRenderer source, float time, float offsetTime)
	{
		shadow.shaderRenderer.enabled = true;
		shadow.enabled = true;
		shadow.source = source;
		if (source is RDWaveRenderer_Pulse sourcePulse)
        {
			(shadow as RDWaveRenderer_Pulse).isHeart = sourcePulse.isHeart;
        }
		shadow.UpdateVisuals(time, offsetTime);
	}

	public void FadeShadow(RDWaveRenderer shadow, float duration)
	{
		shadow.ShadowFade(duration);
	}

	public void ResetShadows(float playbackSpeed)
	{
		// Shadow i is shifted by shadowOffsetPer × i, capped at half the hitline width minus 3.
		float max = ent.playerBox.HitlineWidth / 2 - 3f;
		for (int i = 0; i < shadows.Length; i++)
		{
			RDWaveRenderer item = shadows[i];
			item.source = null;
			item.readyForShadowUpdate = true;
			// Shadows always draw the rush animation in slot 0 at the given speed.
			item.waveAnimations[0] = game.animationRush;
			item.playbackSpeed = playbackSpeed;
			item.x_offset = Mathf.Min(max, RDConstants.data.shadowOffsetPer * i);
		}
	}

	public void HideShadows()
	{
		if (shadows == null)
		{
			return;
		}

		foreach (var shadow in shadows)
		{
			if (shadow != null)
			{
				shadow.ShadowHide();
			}
		}
	}

	public void FlattenAll()
    {
		foreach (var wave in allWaves)
        {
			wave.Flatten();
        }
    }
}
