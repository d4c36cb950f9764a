/*
 * Schedules one oneshot pulse on a row. AddBeatOneShot turns beat positions into boom, rush and
 * chak times, queues the boom, hit and cue sounds through the conductor, and registers timed
 * callbacks that drive the freezeshot and burnshot visuals. Pulses on the same row whose input
 * times are within 0.001 s of each other share one friend group, and only one member of that group
 * stays hittable. Times are first computed relative to the bar, then made absolute by adding
 * conductor.startOfNextBar, and MoveBackBy shifts those absolute copies together with the base
 * beat.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

public class BeatOneshot : Beat
{
	[NonSerialized] public bool freezeshot;
	[NonSerialized] public bool secondSubdivisionOrLater;
	[NonSerialized] public bool addedBeatEvent;
	[NonSerialized] public bool skipToFlatAnim;
	/// <summary>
	/// Guards KillSubdivBuddyWeights so a buddy's weight is multiplied by subdivisionMissWeight at
	/// most once.
	/// </summary>
	[NonSerialized] public bool weightWasReduced;

	public int phase;
	[NonSerialized] public float tick;
	public float boomTime;
	public float chakTime;
	public float rushTime;
	public float rushAnimDuration;

	/// <summary>
	/// wavePeriod runs from boom to chak, so for a freezeshot it includes the delay; boomPeriod is
	/// half the boom-to-rush span.
	/// </summary>
	public float boomPeriod { get { return (float)(rushTimeAbs - boomTimeAbs) / 2; } }
	public float wavePeriod { get { return (float)(chakTimeAbs - boomTimeAbs); } }
	/// <summary>
	/// Set in AddBeatOneShot as bar-relative time plus conductor.startOfNextBar; MoveBackBy keeps
	/// them shifted with the base beat.
	/// </summary>
	public double boomTimeAbs, rushTimeAbs, chakTimeAbs;

	public OneshotPulseType pulseType;
	public OneshotFriendGroup friendGroup;
	[NonSerialized] public RDWave assignedToWave;
	[NonSerialized] public int subdivCount;
	[NonSerialized] public int subdivIndex;
	[NonSerialized] public float waveOffset;
	public List<BeatOneshot> subdivBuddies;
	[NonSerialized] public float polygonRotation;

	#region friendGroup wrappers
	public List<BeatOneshot> friends { get { return friendGroup.friends; } }

	/// <summary>
	/// Reads this beat's own pulseType, not the friend group's; Square and Triangle count as
	/// polygons.
	/// </summary>
	public bool isPolygon
	{
		get 
		{
			OneshotPulseType p = pulseType;
			return p == OneshotPulseType.Square || p == OneshotPulseType.Triangle;
		}
	}
	#endregion friendGroup wrappers

	/// <summary>
	/// Any player other than P1 or P2 falls back to the CPU clap sound.
	/// </summary>
	protected override RDGameSoundData hitSoundData
	{
		get
		{
			GameSoundType type = GameSoundType.ClapSoundCPUOneshot;
			switch (row.GetPlayerWeAreGoingToChangeInto())
			{
				case RDPlayer.P1:
					type = GameSoundType.ClapSoundP1Oneshot;
					break;
				case RDPlayer.P2:
					type = GameSoundType.ClapSoundP2Oneshot;
					break;
			}
			return RDGameSounds.Get(type);
		}
	}

	/// <summary>
	/// A new array is built on each read, ordered cue low, cue high, riser, cymbal; AddBeatOneShot
	/// relies on that order when it expands it to six slots.
	/// </summary>
	protected RDGameSoundData[] freezeshotSoundData
	{
		get
		{
			return new RDGameSoundData[]
			{
				RDGameSounds.Get(GameSoundType.FreezeshotSoundCueLow),
				RDGameSounds.Get(GameSoundType.FreezeshotSoundCueHigh),
				RDGameSounds.Get(GameSoundType.FreezeshotSoundRiser),
				RDGameSounds.Get(GameSoundType.FreezeshotSoundCymbal)
			};
		}
	}

	protected RDGameSoundData[] burnshotSoundData
	{
		get
		{
			return new RDGameSoundData[]
			{
				RDGameSounds.Get(GameSoundType.BurnshotSoundCueLow),
				RDGameSounds.Get(GameSoundType.BurnshotSoundCueHigh),
				RDGameSounds.Get(GameSoundType.BurnshotSoundRiser),
				RDGameSounds.Get(GameSoundType.BurnshotSoundCymbal)
			};
		}
	}

	public BeatOneshot(int _rowID)
	{
		playerHitSoundsIndex = 1;
		rowID = _rowID;

		RefreshMistakeWeight();
	}

	/// <summary>
	/// Fills this beat from bar-relative beat positions and returns itself. delayBeatOffset shifts
	/// boom and chak but not the start-based cues, delay inserts a freeze gap between the mirror
	/// cue and the chak, and a positive holdDuration makes it a held clap.
	/// </summary>
	public BeatOneshot AddBeatOneShot(
		float boomStartBeat,
		float tick,
		OneshotPulseType pulseType = OneshotPulseType.Wave,
		string customHitSound = "",
		float delay = 0f,
		float delayBeatOffset = 0f,
		float visualFreezeBeatOverride = 0f,
		int subdivCount = 1,
		int subdivIndex = 0,
		bool isBurnshot = false,
		float holdDuration = 0f,
		float holdCueOffset = 0f	
	)
	{
		float beatLength = conductor.crotchet;
		// start keeps the unshifted beat, so the opening cues and the row appearance change land
		// before delayBeatOffset applies.
		float start = boomStartBeat;
		boomStartBeat += delayBeatOffset;
		this.tick = tick;
		this.pulseType = pulseType;
		this.subdivCount = subdivCount;
		this.subdivIndex = subdivIndex;
		// Later subdivisions get smaller offsets and the last always gets 0; with subdivCount 3,
		// index 0 gives (2/3)/1.33 ≈ 0.501.
		waveOffset = ((float)(subdivCount - (subdivIndex + 1)) / subdivCount) / 1.33f;
		if (subdivCount > 1)
		{
			// Spreads rotations from 0 to 60: with 3 subdivisions, indices 0, 1, 2 give 0, 30, 60.
			// A single pulse skips this because subdivCount - 1 would be zero.
			polygonRotation = ((float)(subdivIndex) / (subdivCount - 1)) * 60;
		}
		freezeshot = delay > 0;
		secondSubdivisionOrLater = subdivIndex > 0;

		bool hitOn7 = false;
		// boom is quick; chak pushes out wave by 1 crotchet on 7s
		float halfDurationStargazer = conductor.DurationBeatsToTime (boomStartBeat, tick) / 2f;
		float rushClipLength = game.animationRush.duration / game.animationRush.timeScale;
		// The rush lasts its clip length at the current time scale, capped at half the
		// boom-to-mirror span; e.g. a 0.5 s clip over a 0.6 s span gives 0.3 s.
		rushAnimDuration = Mathf.Min (rushClipLength, halfDurationStargazer);
		boomTime = conductor.BeatToTime(boomStartBeat);
		chakTime = conductor.BeatToTime(boomStartBeat+tick+delay);
		// mirrorCue is where the chak would land without a delay; the rush is timed to finish
		// there, or at the chak for a burnshot.
		float mirrorCue = conductor.BeatToTime(boomStartBeat+ tick);
		rushTime = (isBurnshot ? chakTime : mirrorCue) - rushAnimDuration;

		float holdCueBeat = boomStartBeat - holdCueOffset;

		float releaseTime = conductor.BeatToTime (boomStartBeat + tick + delay + holdDuration);

		isHeldClap = hasHeldPulses = holdDuration > 0;

		float freezeshotBoomTime = conductor.BeatToTime(start);
		// The second cue sound lands delay beats after start for a freezeshot, tick beats after it
		// otherwise.
		float burnshotChakTime = conductor.BeatToTime(start+(freezeshot?delay:tick));

		// Six crotchets from the bar start is the stopping point. A pulse that booms before it but
		// whose chak or rush falls at or after it has those pushed one crotchet later; e.g.
		// crotchet 0.5 s, boom 2.5 s, chak 3.2 s gives chak 3.7 s. hitOn7 later swaps the normal
		// hit and cue sounds for the two-part clap.
		if (game.currentLevel.pauseOn7thBeat) {
			float stoppingTime = (beatLength * 6);
			if (boomTime < stoppingTime) {
				if (chakTime >= stoppingTime) {
					chakTime += beatLength;
					hitOn7 = true;
				}
				if (rushTime >= stoppingTime) {
					rushTime += beatLength;
				}
			}
		}

		boomTimeAbs = boomTime + conductor.startOfNextBar;
		chakTimeAbs = chakTime + conductor.startOfNextBar;
		rushTimeAbs = rushTime + conductor.startOfNextBar;
		double releaseTimeAbs = releaseTime + conductor.startOfNextBar;
		
		// Explosion is counted from the release, so a held clap gets its crotchetsToExplode only
		// after it is let go.
		explodeTimeAbs = releaseTimeAbs + (beatLength * game.currentLevel.crotchetsToExplode);

		string tempHitSoundForAdding = customHitSound != "" ? customHitSound : row.rowSound;

		AudioMixerGroup boomGroup = BeatSoundMixerGroup;
		AudioMixerGroup powerhourCueGroup = SpecialOneshotCuesMixerGroup;
		AudioMixerGroup specialCueGroup = SpecialOneshotCuesMixerGroup;

		AudioMixerGroup hitGroup = HitSoundMixerGroup;

		audioSources.RDAdd(conductor.PlayBeat(tempHitSoundForAdding, boomTime, row.rowSoundVolMultiplier, boomGroup, row.rowSoundMinPitch, row.rowSoundMaxPitch, row.rowSoundPanAdjustedFor2P));
		// Must be set before the loop below, which matches friends by this absolute chak time.
		inputTimeSansCalibration = conductor.startOfNextBar + chakTime;
		releaseTimeSansCalibration = releaseTimeAbs;

		BeatOneshot holdClapForFriendGroup = null;
		// The hittable beat is this one if it is held, else the last held clap found, else the
		// first match in game.beats order.
		foreach (Beat beat in game.beats)
		{
			BeatOneshot bo = beat as BeatOneshot;
			if (bo != null && beat.rowID == rowID && Math.Abs(beat.inputTimeSansCalibration - inputTimeSansCalibration) < 0.001)
			{
				if (!isHeldClap && bo.isHeldClap)
				{
					holdClapForFriendGroup = bo;
				}
				else if (isHeldClap)
				{
					holdClapForFriendGroup = this;
				}
				if (holdClapForFriendGroup == null)
				{
					holdClapForFriendGroup = bo;
				}

				// we don't need to reference ourself in friendGroup.friends then
				if (beat != this)
				{
					// The matched beat takes this beat's subdivision count and index.
					bo.subdivCount = subdivCount;
					bo.subdivIndex = subdivIndex;
					// A group without a list gets one holding the existing beat, so a non-null
					// friends list marks a shared group; this beat adopts the last matching group.
					if (bo.friendGroup.friends == null)
					{
						bo.friendGroup.friends = new List<BeatOneshot>() { bo };
					}
					friendGroup = bo.friendGroup;
				}
			}
		}

		// The delay is stored on the shared group so non-freezeshot friends can re-time their rush
		// below.
		if (freezeshot)
		{
			friendGroup.hasFreezeshot = true;
			friendGroup.delay = delay;
		}
		if (friends != null)
		{
			// A plain friend of a freezeshot ends its rush the group's delay earlier than its
			// mirror cue, with the duration capped by half of tick minus that delay.
			if (!freezeshot && friendGroup.hasFreezeshot)
			{
				float delayBoomTime = friendGroup.delay;
				float reDurationFreezeBoomToChak = conductor.DurationBeatsToTime(boomStartBeat, delayBoomTime);
				float halfDuration = conductor.DurationBeatsToTime (boomStartBeat, tick - delayBoomTime) / 2f;
				rushAnimDuration = Mathf.Min (rushClipLength, halfDuration);
				rushTime = mirrorCue - reDurationFreezeBoomToChak - rushAnimDuration;
				rushTimeAbs = rushTime + conductor.startOfNextBar;
			}
			foreach (BeatOneshot b in friends)
			{
				// polygons need waveOffset, but we still want to retain the synced behavior of oldSubdiv patterns
				if (waveOffset != b.waveOffset && !game.currentLevel.oldSubdivFriendBehavior)
				{
					// Only a zero offset is replaced, so two non-zero offsets stay different.
					if (waveOffset == 0) waveOffset = b.waveOffset;
					else if (b.waveOffset == 0) b.waveOffset = waveOffset;
				}
				b.unhittable = b != holdClapForFriendGroup;
			}

			unhittable = this != holdClapForFriendGroup;
			// Added after the loop so the loop never visits this beat.
			friends.Add (this);
		}

		RowEntity ent = row.ent;

		// Only one hittable beat per group registers the counter events: beatsLeftToHit rises at
		// start and drops at the chak beat.
		if (!unhittable && (friends == null || !friends.Exists(f => f.addedBeatEvent)))
		{
			scrExecuteOnCertainBeat.Add(() => ent.beatsLeftToHit--, boomStartBeat + tick + delay);
			scrExecuteOnCertainBeat.Add(() => ent.beatsLeftToHit++, start);
			addedBeatEvent = true;
		}

		scrExecuteOnCertainBeat.Add (() => row.ent.SwitchRowTypeAppearance (RowType.Oneshot), start);

		if (!game.currentLevel.pauseOn7thBeat || !hitOn7)
		{
			PlayHitSoundIfNoOthersPlaying(chakTime);

			RDGameSoundData[] data = freezeshot ? freezeshotSoundData : burnshotSoundData;
			// Expands the four sounds to six, matched index by index with soundTimes: low, high,
			// high, riser, low, cymbal.
			RDGameSoundData[] dataClone = new RDGameSoundData[]
			{
				data[0], data[1], data[1], data[2], data[0], data[3]
			};
			if (freezeshot)
			{
				// Only the first subdivision plays cues and visuals, so subdivided freezeshots do
				// not stack them.
				if (!secondSubdivisionOrLater)
				{
					// Low at start, high at start plus delay, high at the mirror cue, riser 0.74 s
					// before it, then low and cymbal at the chak.
					float[] soundTimes = new float[]
					{
						freezeshotBoomTime,
						burnshotChakTime,
						mirrorCue,
						mirrorCue-0.74f,
						chakTime,
						chakTime
					};
					PlayFreezeshotBurnshotSounds(dataClone, soundTimes, powerhourCueGroup, row);
					ent.SetOverlayTextureAsFreezeshot(1);
					// With a positive delay these fire in order: overlay set at start, freeze and
					// paused animation at the mirror beat, tween at start plus delay, and reset
					// and resume at the chak beat.
					scrExecuteOnCertainBeat.Add(() =>
					{
						ent.targetCharacterRowEnt.character.shaderDataSource = ent;
						ent.targetCharacterRowEnt.iceBlock.shaderDataSource = ent;

						ent.SetOverlayTexturePower(0.8f, true);
						ent.TweenOverlayTexturePower(0.2f, conductor.DurationBeatsToTime(delay));
						ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 0.5f;
					}, start);
					scrExecuteOnCertainBeat.Add(() =>
					{
						ent.targetCharacterRowEnt.iceBlock.shaderDataSource = ent;

						ent.PlayFreezeAnimation(1);
						ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 0;
						ent.targetCharacterRowEnt.ShowIceBlock(true);
						ent.targetCharacterRowEnt.character.customAnimation.Pause();
					}, boomStartBeat + tick);
					scrExecuteOnCertainBeat.Add(() =>
					{
						ent.targetCharacterRowEnt.iceBlock.shaderDataSource = ent;

						ent.PlayFreezeAnimation(1);
						ent.TweenOverlayTexturePower(0.5f, conductor.DurationBeatsToTime(tick /2));
						ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 0.1f;
					},  start + delay);
					scrExecuteOnCertainBeat.Add (() =>
					{
						ent.targetCharacterRowEnt.iceBlock.shaderDataSource = ent;

						ent.SetOverlayTexturePower(0, true);
						ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 1f;
						ent.targetCharacterRowEnt.ShowIceBlock(false);
						ent.targetCharacterRowEnt.character.customAnimation.Resume();
					}, boomStartBeat + tick + delay);
				}
				// Runs for every subdivision: all row waves freeze at the override beat (shifted
				// by delayBeatOffset) or the mirror beat, and thaw delay beats later.
				float realTimeToFreeze = visualFreezeBeatOverride > 0 ? visualFreezeBeatOverride + delayBeatOffset : boomStartBeat + tick;
				Action<bool> setFrozen = frozen =>
				{
					foreach (RDWave w in ent.oneshotRowController.waveManager.allWaves)
					{
						w.frozen = frozen;
					}
				};
				scrExecuteOnCertainBeat.Add (() => setFrozen(true), realTimeToFreeze);
				scrExecuteOnCertainBeat.Add (() => setFrozen(false), realTimeToFreeze + delay);
			}
			else if (isBurnshot && !secondSubdivisionOrLater)
			{
				// Low at start, high at start plus tick, high and riser at the shifted boom, low
				// and cymbal at the chak.
				float[] soundTimes = new float[]
				{
					freezeshotBoomTime,
					burnshotChakTime,
					boomTime,
					boomTime,
					chakTime,
					chakTime
				};
				PlayFreezeshotBurnshotSounds(dataClone, soundTimes, specialCueGroup, row);
				// Noise and spotlight speed escalate at start, start plus tick and boom, then
				// reset at the mirror beat.
				scrExecuteOnCertainBeat.Add (() =>
				{
					ent.targetCharacterRowEnt.character.shaderDataSource = ent;

					ent.SetNoiseTexturePower(0.4f, true);
					ent.TweenNoiseTexturePower(0.2f, conductor.DurationBeatsToTime(tick));
					ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 1.25f;
				}, start);

				scrExecuteOnCertainBeat.Add (() => {
					ent.SetNoiseTexturePower(0.8f, true);
					ent.TweenNoiseTexturePower(0.5f, conductor.DurationBeatsToTime((boomStartBeat - start) / 2));
					ent.oneshotRowController.EmitSparks(5);
					ent.oneshotRowController.PlaySparks(true);
					ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 1.5f;
				}, start + tick);
				
				scrExecuteOnCertainBeat.Add (() => {
					ent.SetNoiseTexturePower(2f, true);
					ent.oneshotRowController.EmitSparks(15);
					ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 2;
				}, boomStartBeat);
				scrExecuteOnCertainBeat.Add (() => {
					ent.SetNoiseTexturePower(0f, true);
					ent.oneshotRowController.PlaySparks(false);
					ent.targetCharacterRowEnt.subdivisionSpotlightController.speed = 1;
				}, boomStartBeat + tick);
			}
		}
		else
		{
			// The first part plays one beat before the unshifted chak beat, the second at the
			// shifted chakTime.
			audioSources.RDAdd(conductor.PlayBeat("sndClapHitMassivePreEchoCut1", conductor.BeatToTime(boomStartBeat+tick+delay-1), row.rowSoundVolMultiplier, hitGroup, 1f, 1f, row.rowSoundPanAdjustedFor2P));
			audioSources.RDAdd(conductor.PlayBeat("sndClapHitMassivePreEchoCut2", chakTime, row.rowSoundVolMultiplier, hitGroup, 1f, 1f, row.rowSoundPanAdjustedFor2P));
		}

		if (isHeldClap)
		{
			PlayHeldClapSound(chakTime, releaseTime);

			RDGameSoundData cue = RDGameSounds.Get(GameSoundType.HoldshotSoundCue);
			// The cue plays holdCueOffset beats before the shifted boom; when the row has no pan
			// but the cue does, the cue's pan is used.
			audioSources.RDAdd(conductor.PlayBeat(cue.filename, conductor.BeatToTime(holdCueBeat), cue.volume * row.rowSoundVolMultiplier, SpecialOneshotCuesMixerGroup, cue.minPitch, cue.maxPitch, row.rowSoundPan == 0 && cue.pan != 0 ? RDUtils.OverridePanFor2P(row, cue.pan) : row.rowSoundPanAdjustedFor2P));
		}
		// Ticks of 0.1 beat or less skip straight to phase 2.
		skipToFlatAnim = tick <= 0.1f;
		if (skipToFlatAnim)
			phase = 2;
		return this;
	}

	/// <summary>
	/// soundTimes must be at least as long as data, since each sound takes the time at its own
	/// index.
	/// </summary>
	void PlayFreezeshotBurnshotSounds(RDGameSoundData[] data, float[] soundTimes, AudioMixerGroup mixerGroup, Row row)
	{
		for (int i = 0; i < data.Length; i++)
		{
			RDGameSoundData dat = data[i];
			float time = soundTimes[i];
			audioSources.RDAdd(conductor.PlayBeat(dat.filename, time, dat.volume * row.rowSoundVolMultiplier, mixerGroup, dat.minPitch, dat.maxPitch, row.rowSoundPan == 0 && dat.pan != 0 ? RDUtils.OverridePanFor2P(row, dat.pan) : row.rowSoundPanAdjustedFor2P));
		}
	}

	/// <summary>
	/// Shadows need a positive tick, no freezeshot in the group, a wave period under
	/// gc.minOneshotLengthForShadows, and a non-polygon pulse.
	/// </summary>
	public bool ShouldHaveShadows()
	{
		return tick > 0 && !friendGroup.hasFreezeshot && wavePeriod < gc.minOneshotLengthForShadows
			   && pulseType != OneshotPulseType.Square && pulseType != OneshotPulseType.Triangle;
	}

	public void KillSubdivBuddyWeights()
	{
		if (subdivBuddies == null)
		{
			return;
		}
		foreach (BeatOneshot buddy in subdivBuddies)
		{
			if (!buddy.weightWasReduced)
			{
				buddy.weight *= game.currentLevel.subdivisionMissWeight;
				buddy.weightWasReduced = true;
			}
		}
	}

	/// <summary>
	/// Keeps the absolute boom, chak and rush times moving with the base beat's times.
	/// </summary>
	public override void MoveBackBy(double timeDiff)
	{
		base.MoveBackBy(timeDiff);
		boomTimeAbs -= timeDiff;
		chakTimeAbs -= timeDiff;
		rushTimeAbs -= timeDiff;
	}
}
