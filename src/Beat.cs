/*
 * Models one scheduled hit on a row: it keeps uncalibrated input and release times and adds
 * per-player calibration when they are read. Each frame, Update compares them with the conductor's
 * audio position to judge misses, press for CPU rows and pop held beats. LateUpdate emulates key
 * presses in Auto mode and auto-pulses beats that fall inside a hold. Scheduled sounds are kept in
 * audioSources, with their start times in audioTimes, so that DestroyBeat and KillSounds can stop
 * them. DestroyBeat marks the beat dead, fires OnDestroyBeat and removes it from game.beats.
 * Create8thBeat schedules the heart explosion and its sound, and can merge nearby explosions into
 * one time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Beat : RDClass
{
	/// <summary>
	/// Lets a Beat be tested directly as a condition, as LateUpdate does with currentHoldBeat; it
	/// is true when the reference compares unequal to null.
	/// </summary>
	public static implicit operator bool(Beat beat)
	{
		return beat != null;
	}

	/// <summary>
	/// Read fresh from the row on each access, so calibration and mixer routing follow any player
	/// change on the row.
	/// </summary>
	public RDPlayer player
	{
		get
		{
			return this.row.GetCurrentPlayer();
		}
	}

	/// <summary>
	/// Records the conductor's monotonic bar number; DestroyBeat uses it when given a _bar so that
	/// only beats created in that bar are destroyed.
	/// </summary>
	public Beat()
	{
		this.bar = this.conductor.barNumberMonotonic;
		this.audioTimes = new Dictionary<AudioSource, double>();
		this.audioEndTimes = new Dictionary<AudioSource, double>();
		this.isHeldClap = false;
		this.dead = false;
		this.deadByMistake = false;
		this.hasPulsed7thBeat = false;
		this.heartExplosionsGroup = RDUtils.GetMixerGroup("HeartExplosionsParent");
		this.heartExplosion00Group = RDUtils.GetMixerGroup("HeartExplosion00");
		this.heartExplosion01Group = RDUtils.GetMixerGroup("HeartExplosion01");
		this.heartExplosion02Group = RDUtils.GetMixerGroup("HeartExplosion02");
	}

	/// <summary>
	/// Indexed by rowID into MixerPath.BeatsoundsRows; used only when DestroyBeat plays the hit of
	/// a player-driven beat.
	/// </summary>
	public AudioMixerGroup BeatSoundMixerGroup
	{
		get
		{
			return RDUtils.GetMixerGroup(MixerPath.BeatsoundsRows[this.rowID]);
		}
	}

	public AudioMixerGroup SpecialOneshotCuesMixerGroup
	{
		get
		{
			return RDUtils.GetMixerGroup("SpecialOneshotCues");
		}
	}

	public AudioMixerGroup CountingVoiceMixerGroup
	{
		get
		{
			return RDUtils.GetMixerGroup("CountingVoice");
		}
	}

	/// <summary>
	/// Chooses the P2 path list for P2 and the P1 list for everyone else, CPU included, then
	/// indexes it by playerHitSoundsIndex. PlayHeldClapSound sets that index to 2 and then 3 so its
	/// start and end sounds go to different groups.
	/// </summary>
	public AudioMixerGroup HitSoundMixerGroup
	{
		get
		{
			return RDUtils.GetMixerGroup(((this.player == RDPlayer.P2) ? MixerPath.PlayerTwoHitSounds : MixerPath.PlayerOneHitSounds)[this.playerHitSoundsIndex]);
		}
	}

	/// <summary>
	/// P1 and CPU add calibration_i; any other player adds calibration_i_P2. For a player-driven
	/// beat with a recorded hit time, that time replaces the scheduled one; 0.0 counts as not
	/// recorded. Example: scheduled 10.0 and calibration 0.05 give 10.05.
	/// </summary>
	public double inputTime
	{
		get
		{
			float num;
			switch (this.player)
			{
			case RDPlayer.P1:
			case RDPlayer.CPU:
				num = RDCalibration.calibration_i;
				break;
			default:
				num = RDCalibration.calibration_i_P2;
				break;
			}
			float num2 = num;
			return (double)num2 + ((this.playerDrives7thBeat && this.playerDriven7thBeatHitTime != 0.0) ? this.playerDriven7thBeatHitTime : this.inputTimeSansCalibration);
		}
	}

	/// <summary>
	/// In the player-driven case the hold length is kept relative to the recorded hit and no
	/// calibration is added. Example: input 10.0, release 10.5, hit 10.2 gives 10.7. Otherwise the
	/// calibration is added to the scheduled release.
	/// </summary>
	public double releaseTime
	{
		get
		{
			if (this.playerDrives7thBeat && this.playerDriven7thBeatHitTime != 0.0)
			{
				double num = this.releaseTimeSansCalibration - this.inputTimeSansCalibration;
				return this.playerDriven7thBeatHitTime + num;
			}
			float num2;
			switch (this.player)
			{
			case RDPlayer.P1:
			case RDPlayer.CPU:
				num2 = RDCalibration.calibration_i;
				break;
			default:
				num2 = RDCalibration.calibration_i_P2;
				break;
			}
			float num3 = num2;
			return this.releaseTimeSansCalibration + (double)num3;
		}
	}

	/// <summary>
	/// The setter swaps the whole row reference by index into game.rows, and the getter reads the
	/// id back from that row.
	/// </summary>
	public int rowID
	{
		get
		{
			return this.row.id;
		}
		set
		{
			this.row = this.game.rows[value];
		}
	}

	/// <summary>
	/// Keyed on the player the row is going to change into, not the current one, so a beat
	/// scheduled before a swap gets the new player's clap. Any other value keeps the CPU clap.
	/// </summary>
	protected virtual RDGameSoundData hitSoundData
	{
		get
		{
			GameSoundType gameSoundType = GameSoundType.ClapSoundCPUClassic;
			switch (this.row.GetPlayerWeAreGoingToChangeInto())
			{
			case RDPlayer.P1:
				gameSoundType = GameSoundType.ClapSoundP1Classic;
				break;
			case RDPlayer.P2:
				gameSoundType = GameSoundType.ClapSoundP2Classic;
				break;
			}
			return RDGameSounds.Get(gameSoundType);
		}
	}

	/// <summary>
	/// The row's override wins whenever it differs from the empty string. beatHitSoundMultiplier
	/// below tests the same condition, so the volume always matches the chosen file.
	/// </summary>
	private string beatHitSound
	{
		get
		{
			if (!(this.row.rowSoundHitOverride != ""))
			{
				return this.hitSoundData.filename;
			}
			return this.row.rowSoundHitOverride;
		}
	}

	private float beatHitSoundMultiplier
	{
		get
		{
			if (!(this.row.rowSoundHitOverride != ""))
			{
				return this.hitSoundData.volume;
			}
			return this.row.rowSoundHitOverrideMultiplier;
		}
	}

	/// <summary>
	/// Product of the level and row weights, e.g. 1.0 × 0.5 = 0.5. Update passes it to
	/// OnMistakeOrHeal and CrackAdvance to scale a miss.
	/// </summary>
	public void RefreshMistakeWeight()
	{
		float mistakeWeight = this.game.currentLevel.mistakeWeight;
		this.weight = mistakeWeight * this.row.mistakeWeight;
	}

	public virtual void Update()
	{
		if (this.dead)
		{
			return;
		}
		// Once the input time has passed, the beatbox is pulsed at the hitstrip centre on every
		// frame until the beat is destroyed.
		if (this.conductor.audioPos > this.inputTime && this.row.ent != null && this.row.ent.hitstripCenter != null)
		{
			RDClass.Vfx.rooms[this.row.room].BeatboxPulsed(this.row.ent.hitstripCenter.position, 7, "", 0.5f);
		}
		// The miss window: more than 0.4 s past the calibrated input time.
		bool flag = this.conductor.audioPos > this.inputTime + 0.4000000059604645;
		// Without a player box or entity, or on a dead row, the beat cannot be judged, so it is
		// only removed once the window has passed, with no penalty.
		if (this.row.playerBox == null || this.row.ent == null || this.row.dead)
		{
			if (flag)
			{
				this.DestroyBeat(false, true, true, -1);
				base.printe("Beat deleted cause no corresponding rowProperty");
			}
			return;
		}
		// Letting a bomb pass untouched is scored as Perfect.
		if (this.bomb & flag)
		{
			this.game.AddHitOffset(this.rowID, OffsetType.Perfect);
			this.DestroyBeat(false, true, true, -1);
			return;
		}
		// A normal miss is skipped for player-driven beats and for beats already pulsed, which
		// DestroyBeatIfNotHeldBeat flags for held beats. The beat is removed first, then penalties
		// follow.
		if (flag && !this.playerDrives7thBeat && !this.hasPulsed7thBeat && !this.bomb)
		{
			this.DestroyBeat(false, true, true, -1);
			if (this.unhittable)
			{
				return;
			}
			if (LEDSign.showMarginError && this.game != null)
			{
				this.game.statusText.SetStatusText(RDString.Get("status.wayTooLateFeedback"), null, 4f, true, false);
			}
			// lastMissedFrame limits each row to one miss penalty per frame even if several beats
			// expire together. Human rows are penalised outside Auto; CPU rows only when
			// clumsyCPUTiming is nonzero.
			if (Time.frameCount > this.row.lastMissedFrame && ((!RDClass.debugSettings.Auto && !this.row.cpuControlled) || (this.row.cpuControlled && this.row.playerBox.clumsyCPUTiming != 0f)))
			{
				this.row.ent.ExpressionPlusFX("missed", false);
				this.game.AddHitOffset(this.rowID, OffsetType.Missed);
				this.game.OnMistakeOrHeal(0.4f, this.weight, this.row, false, RDPlayer.NoChange);
				this.row.ent.CrackAdvance(this.weight, false);
				this.game.mistakesManager.UpdateConsecutiveMistakes(this.player, OffsetType.Missed);
				if (this is BeatOneshot)
				{
					((BeatOneshot)this).KillSubdivBuddyWeights();
				}
				bool flag2 = false;
				Row row = this.row;
				if (row.isShadow && row.shadowOrHostID != -1)
				{
					flag2 = true;
				}
				if (!flag2 || row.isShadow || this.game.rows[row.shadowOrHostID].GetCurrentPlayer() != this.player)
				{
					// The mistake sound goes to a per-player group, with CPU on the parent group.
					// dontPlayMistakeSound is set by PlayHitSoundIfNoOthersPlaying when another
					// beat lands at the same time for the same player, so only one plays.
					string mixerGroupName = "MistakesParent";
					if (this.player == RDPlayer.P1)
					{
						mixerGroupName = "PlayerOneMistakes";
					}
					else if (this.player == RDPlayer.P2)
					{
						mixerGroupName = "PlayerTwoMistakes";
					}
					if (!this.dontPlayMistakeSound)
					{
						scrConductor.PlayFeedback(GameSoundType.BigMistake, 1.25f, RDUtils.GetMixerGroup(mixerGroupName), 0.8f, this.player, false, false);
					}
				}
				this.game.FlashBorderFeedback(false, this.row);
				this.row.lastMissedFrame = Time.frameCount;
			}
			// Fires miss handlers for this row or for any row (rowID -1). A handler is removed if
			// it fired and is not persistent, or if it is autodelete, whether it fired or not.
			foreach (scrExecuteOnHit scrExecuteOnHit in RDExecuteOn.FindAll<scrExecuteOnHit>())
			{
				bool flag3 = false;
				if (scrExecuteOnHit.hitType == HitType.MissCompletely || scrExecuteOnHit.hitType == HitType.AnyMiss)
				{
					if (scrExecuteOnHit.isActive)
					{
						if (scrExecuteOnHit.rowID == -1 || scrExecuteOnHit.rowID == this.rowID)
						{
							scrExecuteOnHit.Execute(this);
							flag3 = true;
						}
					}
				}
				if ((!scrExecuteOnHit.persistent && flag3) || scrExecuteOnHit.autodelete)
				{
					scrExecuteOnHit.Remove();
				}
			}
			Beat.RunEventsTaggedOnMiss(this.rowID);
			this.game.currentLevel.OnHit(HitType.BigMiss, this);
		}
		// CPU rows press once the audio passes the input time plus the clumsy offset; bombs are
		// never pressed.
		if (this.row.cpuControlled && this.conductor.audioPos > this.inputTime + (double)this.row.playerBox.clumsyCPUTiming && !this.bomb)
		{
			Character character = this.row.cpuCharacter;
			this.game.handController0.cpuHandPress(character);
			this.game.handController1.cpuHandPress(character);
			this.game.handController2.cpuHandPress(character);
			this.game.handController3.cpuHandPress(character);
			this.game.handControllerOnTop.cpuHandPress(character);
			this.row.playerBox.SpaceBarEvent(true);
		}
		// If this player is holding a beat that began at or before this one, the hold is released
		// when this beat's time arrives.
		if (this.game.BeatIsBeingHeldByPlayer(this.row.GetCurrentPlayer()) && this.conductor.audioPos >= this.inputTime && this.row.ent.playerBox.currentHoldBeat != null && this.row.ent.playerBox.currentHoldBeat.inputTime <= this.inputTime && !this.hasPulsed7thBeat)
		{
			this.row.ent.playerBox.ReleasePop();
		}
	}

	/// <summary>
	/// First runs [onMiss] events whose tag has no row marker, then [onMiss] events tied to this
	/// row; rowID 3 builds "[row3]". Returns early when the level has no data.
	/// </summary>
	public static void RunEventsTaggedOnMiss(int rowID)
	{
		LevelBase currentLevel = scnGame.instance.currentLevel;
		if (currentLevel.data == null)
		{
			return;
		}
		Dictionary<string, List<RDLevelEditor.LevelEvent_Base>> source = RDUtils.Filter<string, List<RDLevelEditor.LevelEvent_Base>>(currentLevel.taggedEvents, (KeyValuePair<string, List<RDLevelEditor.LevelEvent_Base>> kvp) => !kvp.Key.Contains("[row"));
		currentLevel.RunTagContainingGeneric(source, true, new string[]
		{
			"[onMiss]"
		});
		currentLevel.RunTagContaining(true, new string[]
		{
			"[onMiss]",
			"[row" + rowID.ToString() + "]"
		});
	}

	/// <summary>
	/// autoHeldBeatCounter counts auto holds in progress; the emulated key goes up only when it
	/// reaches zero, so the 0.2 s release timer of a tap cannot end an ongoing hold.
	/// </summary>
	private void ReleaseIfClear(RDPlayer player, bool heldbeat)
	{
		if (heldbeat)
		{
			this.game.autoHeldBeatCounter--;
		}
		if (this.game.autoHeldBeatCounter <= 0)
		{
			RDInput.emuStates[(int)player].SetKey(RDInput.PlayerEmuKey.Up);
		}
	}

	public virtual void LateUpdate()
	{
		// Finds this player's first row with an active hold and stores its window in the shared
		// static arrays. They are overwritten only by a later release time.
		if (!RDClass.debugSettings.Auto && this.player != RDPlayer.CPU)
		{
			RDInput.PlayerEmuState playerEmuState = RDInput.emuStates[(int)this.player];
			bool flag = false;
			foreach (Row row in this.game.rows)
			{
				if (this.player == row.GetCurrentPlayer() && !(row.playerBox == null))
				{
					if (row.playerBox.currentHoldBeat)
					{
						flag = true;
						if (row.playerBox.currentHoldBeat && row.playerBox.currentHoldBeat.releaseTime > Beat.lastHoldReleaseTime[(int)this.player])
						{
							Beat.lastHoldReleaseTime[(int)this.player] = row.playerBox.currentHoldBeat.releaseTime;
							Beat.lastHoldInputTime[(int)this.player] = row.playerBox.currentHoldBeat.inputTime;
							break;
						}
						break;
					}
				}
			}
			if (flag)
			{
				// A plain beat whose time falls inside the stored hold window, on a row with no
				// hold of its own, is pulsed automatically with its offset (audioPos minus
				// inputTime), and its explosion is scheduled.
				if (!this.row.playerBox.currentHoldBeat && !this.isHeldClap && this.conductor.audioPos >= this.inputTime && Beat.lastHoldReleaseTime[(int)this.player] >= this.inputTime && Beat.lastHoldInputTime[(int)this.player] <= this.inputTime)
				{
					this.row.playerBox.Pulse((float)(this.conductor.audioPos - this.inputTime), this, true, false);
					this.game.FlashBorderFeedback(true, this.row);
					this.Create8thBeat();
				}
				// A held clap still going 0.4 s after its release time forces the emulated key up.
				if (this.isHeldClap && this.conductor.audioPos >= this.releaseTime + 0.4000000059604645)
				{
					playerEmuState.SetKey(RDInput.PlayerEmuKey.Up);
				}
			}
		}
		// Auto mode presses once: autoPressedCount goes from 0 to 1 at input time. A tap releases
		// 0.2 s later through Timer; a held clap raises the counter and releases when the count
		// goes from 1 to 2 at its release time.
		if (RDClass.debugSettings.Auto && !this.bomb && this.player != RDPlayer.CPU)
		{
			RDInput.PlayerEmuState playerEmuState2 = RDInput.emuStates[(int)this.player];
			if (this.conductor.audioPos > this.inputTime && this.autoPressedCount < 1)
			{
				this.autoPressedCount++;
				if (!this.row.playerBox.currentHoldBeat)
				{
					playerEmuState2.SetKey(RDInput.PlayerEmuKey.Down);
				}
				if (!this.isHeldClap)
				{
					Timer.Add(delegate
					{
						this.ReleaseIfClear(this.player, false);
					}, 0.2f, true);
				}
				if (this.isHeldClap)
				{
					this.game.autoHeldBeatCounter++;
				}
			}
			if (this.conductor.audioPos > this.releaseTime && this.isHeldClap && this.autoPressedCount == 1)
			{
				this.autoPressedCount++;
				this.ReleaseIfClear(this.player, true);
			}
		}
		// Beats marked dead, e.g. by MoveBackBy, are removed here without stopping their scheduled
		// sounds, though held sounds are cut.
		if (this.dead)
		{
			this.DestroyBeat(false, false, true, -1);
		}
	}

	/// <summary>
	/// Beats with held pulses stay alive; they are only flagged as pulsed, which turns off miss
	/// detection in Update.
	/// </summary>
	public void DestroyBeatIfNotHeldBeat(bool killSounds = false, bool evenIfHalfwayPlaying = true)
	{
		if (this.hasHeldPulses)
		{
			this.hasPulsed7thBeat = true;
			return;
		}
		this.DestroyBeat(killSounds, evenIfHalfwayPlaying, true, -1);
	}

	/// <summary>
	/// Stops the drum roll, release clap and listed hold sounds, and empties the list. The drum
	/// roll and release clap fields keep their references.
	/// </summary>
	public void CutOffHeldSounds()
	{
		if (this.audsrcDrumRoll != null)
		{
			this.audsrcDrumRoll.Stop();
		}
		if (this.audsrcReleaseClap != null)
		{
			this.audsrcReleaseClap.Stop();
		}
		using (List<AudioSource>.Enumerator enumerator = this.audsrcHoldSounds.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AudioSource audioSource = enumerator.Current;
				if (audioSource != null)
				{
					audioSource.Stop();
				}
			}
		}
		this.audsrcHoldSounds.Clear();
	}

	/// <summary>
	/// _bar -1 matches any bar. Beatbox statuses are flattened before the beatboxes refresh, so
	/// they redraw flat. killSounds spares the drum roll and release clap, which cutHeldSounds
	/// handles; with evenIfHalfwayPlaying false, only sounds that are scheduled but not yet audible
	/// are stopped.
	/// </summary>
	public void DestroyBeat(bool killSounds = false, bool evenIfHalfwayPlaying = true, bool cutHeldSounds = true, int _bar = -1)
	{
		if (_bar != -1 && this.bar != _bar)
		{
			return;
		}
		if (this is BeatClassic)
		{
			for (int i = 0; i < (this as BeatClassic).beatboxStatuses.Length; i++)
			{
				(this as BeatClassic).beatboxStatuses[i] = BeatboxStatus.Flat;
			}
		}
		this.dead = true;
		if (this.row.ent != null && this is BeatClassic)
		{
			foreach (scrBeatbox scrBeatbox in this.row.ent.classicRowController.beatboxes)
			{
				scrBeatbox.RefreshPulseStatus();
			}
		}
		if (killSounds)
		{
			foreach (AudioSource audioSource in this.audioSources)
			{
				if (audioSource != null && (evenIfHalfwayPlaying || !RDUtils.IsActuallyPlayingNotJustScheduled(audioSource)) && audioSource != this.audsrcDrumRoll && audioSource != this.audsrcReleaseClap)
				{
					audioSource.Stop();
				}
			}
		}
		if (cutHeldSounds)
		{
			this.CutOffHeldSounds();
		}
		// A player-driven beat plays its hit sound at the moment of destruction, on the row's
		// beat-sound group.
		if (this.playerDrives7thBeat)
		{
			scrConductor.PlayImmediately(this.beatHitSound, this.beatHitSoundMultiplier, this.BeatSoundMixerGroup, 1f, 0f, false, false, false);
		}
		if (this.OnDestroyBeat != null)
		{
			this.OnDestroyBeat();
		}
		this.hasPulsed7thBeat = true;
		this.game.beats.Remove(this);
	}

	/// <summary>
	/// Like the killSounds path of DestroyBeat, but stops every listed source whatever its play
	/// state, except the drum roll and release clap.
	/// </summary>
	public void KillSounds()
	{
		using (List<AudioSource>.Enumerator enumerator = this.audioSources.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AudioSource audioSource = enumerator.Current;
				if (audioSource != null && audioSource != this.audsrcDrumRoll && audioSource != this.audsrcReleaseClap)
				{
					audioSource.Stop();
				}
			}
		}
	}

	/// <summary>
	/// Replaces any earlier callback and returns this beat for chaining.
	/// </summary>
	public Beat SetOnDestroy(Action _OnDestroy)
	{
		this.OnDestroyBeat = _OnDestroy;
		return this;
	}

	public Beat SetLastBeat()
	{
		this.isLastBeat = true;
		return this;
	}

	/// <summary>
	/// Disabled does nothing. Player-driven beats are treated as Instant, which returns before
	/// scheduling anything.
	/// </summary>
	public virtual void Create8thBeat()
	{
		if (this.game.currentLevel.heartExplodeType == HeartExplodeType.Disabled)
		{
			return;
		}
		HeartExplodeType heartExplodeType = this.game.currentLevel.heartExplodeType;
		if (this.playerDrives7thBeat)
		{
			heartExplodeType = HeartExplodeType.Instant;
		}
		if (heartExplodeType == HeartExplodeType.Instant)
		{
			return;
		}
		// Gathering adopts any later explosion within one crotchet plus 0.2 s, measured from the
		// time already adopted. With crotchet 0.5, base 10.0 and others at 10.3 then 10.6 in list
		// order, 10.3 is taken, then 10.6 since it is within 11.0.
		foreach (Beat beat in this.game.beats)
		{
			if (beat != null && (heartExplodeType == HeartExplodeType.GatherAndCeil || heartExplodeType == HeartExplodeType.GatherNoCeil) && beat.explodeTimeAbs > this.explodeTimeAbs && beat.explodeTimeAbs <= this.explodeTimeAbs + (double)this.conductor.crotchet + 0.20000000298023224)
			{
				this.explodeTimeAbs = beat.explodeTimeAbs;
			}
		}
		scrExecuteOnCertainTime.Add(new Action(this.game.rows[this.rowID].ent.heart.Explode), this.explodeTimeAbs, false, false);
		// Stops explosion sounds already scheduled at the same time and counts them. The count
		// picks the variation: 1 for the first, 2 for the second, 3 or more for the third.
		int num = 1;
		foreach (KeyValuePair<AudioSource, double> keyValuePair in this.conductor.explosionAudioSources)
		{
			if (!(keyValuePair.Key == null) && RDUtils.WithinSmallMargin(keyValuePair.Value, this.explodeTimeAbs))
			{
				keyValuePair.Key.Stop();
				num++;
			}
		}
		RDGameSoundData rdgameSoundData;
		AudioMixerGroup audioMixerGroup;
		if (this.gc.playExplosionFileVariations)
		{
			GameSoundType gameSoundType;
			switch (num)
			{
			case 1:
				gameSoundType = GameSoundType.HeartExplosion;
				audioMixerGroup = this.heartExplosion00Group;
				break;
			case 2:
				gameSoundType = GameSoundType.HeartExplosion2;
				audioMixerGroup = this.heartExplosion01Group;
				break;
			default:
				gameSoundType = GameSoundType.HeartExplosion3;
				audioMixerGroup = this.heartExplosion02Group;
				break;
			}
			rdgameSoundData = RDGameSounds.Get(gameSoundType);
		}
		else
		{
			rdgameSoundData = RDGameSounds.Get(GameSoundType.HeartExplosion);
			audioMixerGroup = this.heartExplosionsGroup;
		}
		float num2 = rdgameSoundData.volume;
		AudioSource item = this.conductor.PlayAbs(rdgameSoundData.filename, this.explodeTimeAbs, num2 * this.game.currentLevel.heartExplodeMultiplier, true, audioMixerGroup, rdgameSoundData.maxPitch, rdgameSoundData.pan, false);
		this.audioSources.RDAdd(item);
		this.audioTimes.RDAdd(this.audioSources.GetLastObject<AudioSource>(), this.conductor.lastScheduledTime);
		if (this.gc.playExplosionPitchVariations)
		{
			item.pitch = this.row.rowExplosionPitch;
		}
		// Registered with the conductor so that later beats exploding at the same time can find
		// and stop this sound.
		this.conductor.explosionAudioSources.Add(item, this.explodeTimeAbs);
	}

	public void SetWeight(float weight)
	{
		this.weight = weight;
	}

	public Beat SetTransferRow(int _row)
	{
		this.specialRowToTransferHitTo = _row;
		return this;
	}

	/// <summary>
	/// Skips the hit sound when another beat within 0.01 s has the same sound and player and
	/// gc.dontplaysametime is set. A second pass sets dontPlayMistakeSound when another beat within
	/// 0.01 s targets the same upcoming player.
	/// </summary>
	public void PlayHitSoundIfNoOthersPlaying(float time, bool fromSongStart = false, bool isReleaseSound = false)
	{
		bool flag = true;
		using (List<Beat>.Enumerator enumerator = this.game.beats.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Beat beat = enumerator.Current;
				if (Math.Abs(beat.inputTime - this.inputTime) < 0.009999999776482582 && this != beat && beat.beatHitSound == this.beatHitSound && beat.player == this.player && this.gc.dontplaysametime)
				{
					flag = false;
					break;
				}
			}
		}
		int num = 0;
		using (List<Beat>.Enumerator enumerator = this.game.beats.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Beat beat2 = enumerator.Current;
				if (Math.Abs(beat2.inputTime - this.inputTime) < 0.009999999776482582 && this != beat2 && this.row.GetPlayerWeAreGoingToChangeInto() == beat2.row.GetPlayerWeAreGoingToChangeInto())
				{
					this.dontPlayMistakeSound = true;
					break;
				}
				num++;
			}
		}
		AudioSource audioSource = null;
		if (flag && this.beatHitSound != null)
		{
			if (fromSongStart)
			{
				this.audioSources.RDAdd(this.conductor.PlayBeatFromSongStart(this.beatHitSound, time, this.beatHitSoundMultiplier, this.HitSoundMixerGroup, 1f, 0f));
				if (this.audioSources.GetLastObject<AudioSource>() != null)
				{
					this.audioTimes.RDAdd(this.audioSources.GetLastObject<AudioSource>(), this.conductor.lastScheduledTime);
				}
			}
			else
			{
				audioSource = this.conductor.PlayBeat(this.beatHitSound, time, this.beatHitSoundMultiplier, this.HitSoundMixerGroup, this.hitSoundData.minPitch, this.hitSoundData.maxPitch, RDUtils.OverridePanFor2P(this.row, this.hitSoundData.pan), 0f, true, true);
				this.audioSources.RDAdd(audioSource);
				if (audioSource != null)
				{
					this.audioTimes.RDAdd(audioSource, this.conductor.lastScheduledTime);
				}
			}
		}
		// Only the PlayBeat branch fills audioSource, so a release clap is recorded only for
		// sounds not played from song start. Once recorded, KillSounds spares it and
		// CutOffHeldSounds stops it.
		if (isReleaseSound && audioSource != null)
		{
			this.audsrcReleaseClap = audioSource;
		}
	}

	internal void PlayHeldClapSound(float holdStart, float holdEnd)
	{
		// The first switch picks an end sound only to read its offset. A hold shorter than that
		// offset adds ShortEnd, e.g. 0.3 s against 0.5 s. The second switch then picks the start
		// and end pair; a P2 oneshot uses the oneshot sounds, and unlisted combinations keep the
		// long defaults.
		float num = holdEnd - holdStart;
		bool flag = this.player == RDPlayer.P2;
		bool flag2 = this is BeatOneshot;
		Beat.HeldbeatSoundFlag heldbeatSoundFlag = 0;
		if (flag)
		{
			heldbeatSoundFlag |= Beat.HeldbeatSoundFlag.P2;
		}
		if (flag2)
		{
			heldbeatSoundFlag |= Beat.HeldbeatSoundFlag.Oneshot;
		}
		GameSoundType gameSoundType = GameSoundType.ClapSoundHoldLongEnd;
		switch (heldbeatSoundFlag)
		{
		case Beat.HeldbeatSoundFlag.P2:
			gameSoundType = GameSoundType.ClapSoundHoldLongEndP2;
			break;
		case Beat.HeldbeatSoundFlag.Oneshot:
		case (Beat.HeldbeatSoundFlag.P2 | Beat.HeldbeatSoundFlag.Oneshot):
			gameSoundType = GameSoundType.HoldshotSoundClapLongEnd;
			break;
		}
		if (num < RDUtils.GetOffsetForSoundType(gameSoundType, 1f))
		{
			heldbeatSoundFlag |= Beat.HeldbeatSoundFlag.ShortEnd;
		}
		GameSoundType gameSoundType2 = GameSoundType.ClapSoundHoldLongStart;
		GameSoundType gameSoundType3 = GameSoundType.ClapSoundHoldLongEnd;
		switch (heldbeatSoundFlag)
		{
		case Beat.HeldbeatSoundFlag.ShortEnd:
			gameSoundType2 = GameSoundType.ClapSoundHoldShortStart;
			gameSoundType3 = GameSoundType.ClapSoundHoldShortEnd;
			break;
		case Beat.HeldbeatSoundFlag.P2:
			gameSoundType2 = GameSoundType.ClapSoundHoldLongStartP2;
			gameSoundType3 = GameSoundType.ClapSoundHoldLongEndP2;
			break;
		case (Beat.HeldbeatSoundFlag.ShortEnd | Beat.HeldbeatSoundFlag.P2):
			gameSoundType2 = GameSoundType.ClapSoundHoldShortStartP2;
			gameSoundType3 = GameSoundType.ClapSoundHoldShortEndP2;
			break;
		case Beat.HeldbeatSoundFlag.Oneshot:
		case (Beat.HeldbeatSoundFlag.P2 | Beat.HeldbeatSoundFlag.Oneshot):
			gameSoundType2 = GameSoundType.HoldshotSoundClapStart;
			gameSoundType3 = GameSoundType.HoldshotSoundClapLongEnd;
			break;
		case (Beat.HeldbeatSoundFlag.ShortEnd | Beat.HeldbeatSoundFlag.Oneshot):
		case (Beat.HeldbeatSoundFlag.ShortEnd | Beat.HeldbeatSoundFlag.P2 | Beat.HeldbeatSoundFlag.Oneshot):
			gameSoundType2 = GameSoundType.HoldshotSoundClapStart;
			gameSoundType3 = GameSoundType.HoldshotSoundClapShortEnd;
			break;
		}
		this.playerHitSoundsIndex = 2;
		AudioSource item = this.audioSources.RDAdd(this.conductor.PlayBeat(gameSoundType2, holdStart, this.HitSoundMixerGroup, this.hitSoundData.minPitch, this.hitSoundData.maxPitch, RDUtils.OverridePanFor2P(this.row, this.hitSoundData.pan), this.hitSoundData.volume, 0f, true));
		this.audioTimes.RDAdd(item, this.conductor.lastScheduledTime);
		// The start sound is cut off at holdEnd plus startOfNextBar, and that end time is stored
		// in audioEndTimes.
		item.SetScheduledEndTime(holdEnd + this.conductor.startOfNextBar);
		this.audioEndTimes.Add(item, holdEnd + this.conductor.startOfNextBar);
		this.playerHitSoundsIndex = 3;
		AudioSource item2 = this.audioSources.RDAdd(this.conductor.PlayBeat(gameSoundType3, holdEnd, this.HitSoundMixerGroup, this.hitSoundData.minPitch, this.hitSoundData.maxPitch, RDUtils.OverridePanFor2P(this.row, this.hitSoundData.pan), this.hitSoundData.volume, 0f, true));
		this.audioTimes.RDAdd(item2, this.conductor.lastScheduledTime);
		this.audsrcDrumRoll = item;
		this.audsrcReleaseClap = item2;
	}

	/// <summary>
	/// Shifts every time earlier by the same amount. If the new input time is already behind the
	/// audio position, the beat is marked dead for LateUpdate to remove.
	/// </summary>
	public virtual void MoveBackBy(double time)
	{
		this.inputTimeSansCalibration -= time;
		this.releaseTimeSansCalibration -= time;
		this.explodeTimeAbs -= time;
		if (this.inputTimeSansCalibration < this.conductor.audioPos)
		{
			this.dead = true;
		}
	}

	private const float downTime = 0.2f;

	/// <summary>
	/// Index into the per-player hit-sound mixer path lists read by HitSoundMixerGroup.
	/// </summary>
	public int playerHitSoundsIndex;

	public AudioMixerGroup heartExplosionsGroup;

	public AudioMixerGroup heartExplosion00Group;

	public AudioMixerGroup heartExplosion01Group;

	public AudioMixerGroup heartExplosion02Group;

	public bool hasHeldPulses;

	public bool isHeldClap;

	public double inputTimeSansCalibration;

	public double releaseTimeSansCalibration;

	public float weight;

	/// <summary>
	/// Bar number captured in the constructor and matched by DestroyBeat's _bar.
	/// </summary>
	public int bar;

	public int specialRowToTransferHitTo = -1;

	public Row row;

	/// <summary>
	/// Every sound scheduled for this beat; audioTimes maps each one to its scheduled start.
	/// </summary>
	public List<AudioSource> audioSources = new List<AudioSource>();

	public List<AudioSource> audsrcHoldSounds = new List<AudioSource>();

	public bool isLenientMargins;

	public Action OnDestroyBeat;

	public bool isLastBeat;

	public bool dontPlayMistakeSound;

	/// <summary>
	/// Once set, Update returns at once and LateUpdate destroys the beat.
	/// </summary>
	public bool dead;

	public bool deadByMistake;

	public bool unhittable;

	/// <summary>
	/// Set by DestroyBeat and DestroyBeatIfNotHeldBeat; while true, Update neither judges a miss
	/// nor pops a hold.
	/// </summary>
	public bool hasPulsed7thBeat;

	public bool bomb;

	public Dictionary<AudioSource, double> audioTimes;

	public Dictionary<AudioSource, double> audioEndTimes;

	public AudioSource audsrcDrumRoll;

	public AudioSource audsrcReleaseClap;

	public double explodeTimeAbs;

	private int autoPressedCount;

	public bool playerDrives7thBeat;

	public double playerDriven7thBeatHitTime;

	/// <summary>
	/// Shared by all beats, with two slots indexed by (int)player, and written only in LateUpdate
	/// for non-CPU players.
	/// </summary>
	public static double[] lastHoldInputTime = new double[2];

	public static double[] lastHoldReleaseTime = new double[2];

	/// <summary>
	/// Bits combined in PlayHeldClapSound to choose the start and end sounds of a held clap.
	/// </summary>
	[Flags]
	internal enum HeldbeatSoundFlag
	{
		ShortEnd = 1,
		Alt = 2,
		P2 = 4,
		Oneshot = 8
	}
}
