/*
 * Level event that schedules oneshot beats on every row receiving this event's row. Decode
 * migrates legacy fields, and Validate normalizes values before both encoding and preparing.
 * Prepare shifts the event earlier by the freeze/burn offset, keeps that offset in boomOffset,
 * loads the sound, and adds one copy per loop to level.dynamicallyAddedEvents. RunPrebar schedules
 * skipshot cues, counting voices and spotlight subdivisions ahead of time. Run, on the beat,
 * registers the beats with level.AddBeatOneshot and splits triangle pulses into subdivisions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using RDLevelEditor;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, order = 0, usage = RoomsUsage.NotUsed, showInEditorTimeline = true, showInDecorationsTimeline = true)]
	public class LevelEvent_AddOneshotBeat : LevelEvent_Base
	{
		const int NotUsingSubdivisions = 0;

		/// <summary>
		/// Built from sound in Prepare, or null when sound is off; loop copies reuse this same
		/// instance.
		/// </summary>
		[CanBeNull] SoundData soundData = null;
		/// <summary>
		/// Set by Prepare to the number of beats the event was moved earlier; it feeds clapPosition
		/// and every AddBeatOneshot call.
		/// </summary>
		public float boomOffset = 0f;

		/// <summary>
		/// Zero means not computed yet, so a position that really is zero is recomputed on each
		/// read.
		/// </summary>
		float _absoluteClapPos = 0f;
		const float floatingError = 0.001f;

		[Json(Group = nameof(EditorType.Normal))]
		public OneshotPulseType pulseType { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableFreezeBurnModeIf))]
		public FreezeBurnMode freezeBurnMode { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableDelayIf))]
		public float delay { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableLoopIf))]
		public int loops { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableSubdivisionsIf))]
		public int subdivisions { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableSkipshotIf))]
		public bool skipshot { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableHoldIf))]
		public bool hold { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableHoldIf))]
		public HoldCueType holdCue { get; set; }
		
		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableSubdivTickOverrideIf))]
		public float subdivTickOverride { get; set; }

		public static string[] GetBeatSounds() =>
			RDEditorConstants.BeatSounds.Select(s => s.ToString()).ToArray();

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableIntervalIf))]
		public float interval { get; set; } = 2f;

		[Json(Group = nameof(EditorType.Normal))]
		public float tick { get; set; } = 1f;

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableSubdivisionsIf))]
		public bool subdivSound { get; set; } = true;

		[Json(Group = nameof(EditorType.Normal))]
		[Sound(nameof(GetBeatSounds), allowNone: true, volume: 100, pitch: 100)]
		[Off]
		public SoundDataStruct? sound { get; set; } =
			new SoundDataStruct(name: "Shaker", volumePercentage: 100, pitchPercentage: 100);

		public float absoluteClapPos
		{
			get
			{
				// Once cached, the value is never refreshed; reading it before Prepare sets
				// boomOffset keeps the pre-Prepare position.
				if (this._absoluteClapPos == 0f)
					this._absoluteClapPos = this.BarAndBeatToAbsoluteBeat(new BarAndBeat(bar, beat + clapPosition));
				return this._absoluteClapPos;
			}
		}

		public bool EnableFreezeBurnModeIf() => freezeBurnMode != FreezeBurnMode.None;

		public bool EnableIntervalIf() => interval > 0f && (loops > 0 || freezeBurnMode != FreezeBurnMode.None || skipshot || hold);

		public bool EnableDelayIf() => freezeBurnMode == FreezeBurnMode.Freezeshot;

		public bool EnableLoopIf() => loops > 0;

		public bool EnableSubdivisionsIf() => pulseType == OneshotPulseType.Square || pulseType == OneshotPulseType.Triangle;

		public bool EnableSubdivTickOverrideIf() => subdivTickOverride > 0f;

		public bool EnableSkipshotIf() => skipshot;

		public bool EnableHoldIf() => hold;

		public List<AudioSource> prebarAudioSrcs = new List<AudioSource>();

		public override IEnumerator Prepare()
		{
			Validate();

			var beatDouble = (float)BarAndBeatToAbsoluteBeat(barAndBeat);

			bool isFreezeshot = freezeBurnMode == FreezeBurnMode.Freezeshot;
			bool isBurnshot = freezeBurnMode == FreezeBurnMode.Burnshot;

			// Freezeshot, or hold with a non-late cue, moves the event back by interval − tick;
			// Burnshot moves it by interval; otherwise it does not move. Example: Freezeshot with
			// interval 2 and tick 1 moves it 1 beat earlier. Hold is checked first, so a Burnshot
			// with an early hold also gets interval − tick.
			float freezeBurnOffset = (isFreezeshot || (hold && holdCue != HoldCueType.Late)
				? interval - tick
				: isBurnshot
					? interval
					: 0f);

			// The clamp keeps the shifted event from going before beat 0, but boomOffset still
			// stores the full, unclamped offset.
			beatDouble = Mathf.Max((float)beatDouble - freezeBurnOffset, 0f);
			barAndBeat = Timeline.GetBarAndBeatWithColumn(beatDouble, level.cpbEvents);

			this.boomOffset = freezeBurnOffset;

			if (this.sound is SoundDataStruct sound)
			{
				this.soundData = sound.ToSoundData();
				yield return this.soundData.Prepare();

				if (this.soundData.externalClip || this.soundData.filename != "None")
					this.soundData.filename = this.soundData.conductorFilename; // convert to filename to RDConductor's struct-based audiosource's sound data key
			}
			else
				this.soundData = null;

			// Each copy sits interval × (i + 1) after the already-shifted beat. Example: loops 2,
			// interval 2, shifted beat 10 gives copies at 12 and 14. Copies carry no loops,
			// skipshot or subdivTickOverride, so they spawn no further copies and play no skipshot
			// cue.
			for (int i = 0; i < this.loops; i++)
			{
				var beat = Timeline.GetBarAndBeatWithColumn(beatDouble + (this.interval * (i + 1)), level.cpbEvents);
				var oneshot = new LevelEvent_AddOneshotBeat
				{
					prepared = true,
					barAndBeat = beat,
					tick = this.tick,
					pulseType = this.pulseType,
					subdivisions = this.subdivisions,
					executionTime = LevelEventExecutionTime.OnPrebar,
					row = this.row,
					delay = this.delay,
					freezeBurnMode = this.freezeBurnMode,
					interval = this.interval,
					sortOrderOffset = this.sortOrderOffset,
					subdivSound = this.subdivSound,
					boomOffset = freezeBurnOffset,
					hold = this.hold,
					holdCue = this.holdCue,
					soundData = this.soundData,
				};

				level.dynamicallyAddedEvents.Add(oneshot);
			}

			this.prepared = true;
			yield return null;
		}

		public void Validate()
		{
			bool isFreezeshot = freezeBurnMode == FreezeBurnMode.Freezeshot;
			bool isBurnshot = freezeBurnMode == FreezeBurnMode.Burnshot;

			// Negative loop counts become 0.
			loops = Mathf.Max(0, loops);

			// Only Freezeshot keeps a delay, defaulting to 0.5 when it is not positive; every
			// other mode forces it to 0.
			if(isFreezeshot)
			{
				if (this.delay <= 0f)
					this.delay = 0.5f;
			}
			else
				this.delay = 0f;

			tick = Mathf.Max(0f, tick);

			// Without any mode that uses interval, it is tied to tick, e.g. tick 0.75 gives
			// interval 1.5.
			if(freezeBurnMode != FreezeBurnMode.None || loops > 0 || skipshot || hold)
				interval = Mathf.Max(0f, interval);
			else
				interval = 2f * tick;

			// Square is always 1, Triangle is clamped to 1..10, and every other pulse type gets 0,
			// which keeps countingSounds[subdivisions − 1] in range for square and triangle.
			if (pulseType == OneshotPulseType.Square)
				subdivisions = 1;
			else if (pulseType == OneshotPulseType.Triangle)
				subdivisions = Mathf.Clamp(subdivisions, 1, 10);
			else
				subdivisions = 0;

			// The override survives only for a Burnshot triangle with more than one subdivision.
			if (subdivisions <= 1 || freezeBurnMode != FreezeBurnMode.Burnshot)
				subdivTickOverride = 0f;
		}

		public override string Encode()
		{
			Validate();

			return base.Encode();
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			// Legacy squareSound is copied to subdivSound before base decoding reads the fields.
			if(dict.ContainsKey("squareSound"))
				dict["subdivSound"] = dict["squareSound"];

			base.Decode(dict);

			// A legacy Burnshot delay is folded into tick. A legacy delay with no mode becomes a
			// Freezeshot: with interval 3, delay 1, tick 1 and beat 1, interval becomes 2 and beat
			// becomes 2.
			if (this.freezeBurnMode == FreezeBurnMode.Burnshot && this.delay > 0f)
			{
				this.tick -= this.delay;
				this.delay = 0f;
			}
			else if(this.freezeBurnMode == FreezeBurnMode.None && delay > 0f)
			{
				this.freezeBurnMode = FreezeBurnMode.Freezeshot;
				this.interval -= this.delay;
				this.beat += this.interval - this.tick;
			}

			// Older levels with a plain skipshot at the default interval get interval = 2 × tick,
			// e.g. tick 0.5 gives 1.
			if (RDLevelData.current.settings.version < 59 && freezeBurnMode == FreezeBurnMode.None && loops == 0 && skipshot && interval == 2f)
				interval = tick * 2f;

			Validate();
		}

		public float actualDelay => freezeBurnMode != FreezeBurnMode.Freezeshot ? 0f : this.delay;

		/// <summary>
		/// Beats from the event to the clap. Example: interval 2, loops 1, boomOffset 1, tick 1 and
		/// Freezeshot delay 0.5 give 2 + 1 + 1 + 0.5 = 4.5.
		/// </summary>
		float clapPosition => interval * loops + this.boomOffset + tick + actualDelay;

		public override void RunPrebar()
		{
			// Muting beats on this event's own row skips every prebar cue, including those for
			// other receiving rows.
			if (level.data.rows[this.row].muteBeats)
				return;

			var targetRow = game.rows[this.row];

			void TryToPlaySkipshotAny(Row row)
			{
				// A subdivided skipshot cue is pushed later by tick × (1 − 1/n); with tick 1 and n
				// = 3 that is about 0.667.
				var delay = this.subdivisions > 1
					? this.tick * (1f - (1f / this.subdivisions))
					: 0f;

				var gameSound = RDGameSounds.Get(GameSoundType.Skipshot);
				// The sound's own pan is used, adjusted for 2P, only when the row has no pan of
				// its own.
				var pan = row.rowSoundPan == 0f && gameSound.pan != 0f
					? RDUtils.OverridePanFor2P(row, gameSound.pan)
					: row.rowSoundPanAdjustedFor2P;

				this.prebarAudioSrcs.Add(this.conductor.PlayBeatInCrotchets(gameSound.filename,
					(this.beat - 1f + clapPosition + delay), row.rowSoundVolMultiplier * gameSound.volume, 
					RDUtils.GetMixerGroup("SpecialOneshotCues"), gameSound.maxPitch, pan));
			}

			if (this.skipshot)
			{
				foreach (var r in game.rows)
				{
					if (level.RowGetsBeat(row, r.id, tag))
						TryToPlaySkipshotAny(r);
				}
			}

			if (this.pulseType == OneshotPulseType.Square || this.pulseType == OneshotPulseType.Triangle)
			{
				foreach (var r in game.rows)
				{
					if (level.RowGetsBeat(row, r.id, tag) && r.rowCountingVoiceEnabled)
					{
						float GetCountOffset()
						{
							// Burnshot spreads subdivisions over the override, or half the
							// interval, instead of tick.
							var secondBeatDuration = this.freezeBurnMode == FreezeBurnMode.Burnshot
								? (this.subdivTickOverride > 0f)
									? this.subdivTickOverride
									: (this.interval / 2f)
								: this.tick;
							
							// Subtracting the same shift Prepare applied moves the count back to
							// where the event stood before that shift.
							float countOffset = this.subdivisions == 1 ? 0f : targetRow.rowCountingVoiceSubdivOffset * secondBeatDuration;

							if (this.freezeBurnMode == FreezeBurnMode.Freezeshot)
								countOffset -= this.interval - this.tick;
							else if (this.freezeBurnMode == FreezeBurnMode.Burnshot)
								countOffset -= this.interval;
							
							return countOffset;
						}

						void PlayCountForRow(float countOffset, Row row)
						{
							// The subdivision count picks the counting sound, which is safe
							// because Validate keeps square and triangle at 1 or more.
							var countingVoice = row.countingSounds[this.subdivisions - 1];
							var pan = row.rowSoundPan == 0f && countingVoice.panPercentage != 0f
								? RDUtils.OverridePanFor2P(row, countingVoice.panPercentage)
								: row.rowSoundPanAdjustedFor2P;

							this.prebarAudioSrcs.RDAdd(this.conductor.PlayBeatInCrotchets(countingVoice.filename,
								(this.beat - 1f) - countOffset, countingVoice.volumePercentage,
								RDUtils.GetMixerGroup("RDGSVoice"), countingVoice.pitchPercentage, pan));
						}
							
						var countOffset = GetCountOffset();

						float countBeat = this.beat - 1f - countOffset;
						// rare, but hack for shots prepared at the start of a song
						if (countBeat < 0f && countBeat >= -1f)
							countBeat = 0f;

						// The spotlight starts its subdivision at the count beat, using the
						// event's own row offset for every receiving row.
						scrExecuteOnCertainBeat.Add(() =>
						{
							r.ent.targetCharacterRowEnt.subdivisionSpotlightController.DoSubdiv(
								this.bar, this.beat, this.subdivisions);
						}, countBeat);

						PlayCountForRow(countOffset, r);
					}
				}
			}
		}

		public override void Run()
		{
			RunOnBeat(() =>
			{
				for (int rowIndex = 0; rowIndex < game.rows.Length; rowIndex++)
				{
					if (level.RowGetsBeat(this.row, rowIndex, tag) && !level.data.rows[rowIndex].muted)
					{
						var rowEnt = game.rows[rowIndex].ent;
						// With no sound, an empty filename is passed on.
						string filename = this.soundData?.filename ?? string.Empty;

						if (this.pulseType == OneshotPulseType.Square && this.subdivSound)
							filename = "sndSquareshot";

						var isSubdivisioned = this.pulseType == OneshotPulseType.Triangle;
						var isBurnshot = this.freezeBurnMode == FreezeBurnMode.Burnshot;
						var subdivCount = this.subdivisions;
						
						// The cue counts as early for an Early hold cue, or for Auto when one tick
						// lasts 0.666 s or less at this beat.
						var early = (this.holdCue == HoldCueType.Early || (this.holdCue == HoldCueType.Auto && this.conductor.DurationBeatsToTime(this.beat - 1f, this.tick) <= 0.666f));

						var tickForHolds = 0f;

						// For early cues, tickForHolds starts from the same offset Prepare applied
						// for the mode.
						if (early)
							tickForHolds = isBurnshot ? this.interval : this.interval - this.tick;

						if (isSubdivisioned)
						{
							float actualBeat = this.beat - 1f;
							float secondBeatDuration = this.tick;

							if (isBurnshot)
							{
								if (this.subdivTickOverride > 0f)
									secondBeatDuration = this.subdivTickOverride;
								else
									secondBeatDuration = this.interval / 2f;
							}
							
							// Example: tick 1 with 3 subdivisions gives 1/3 per subdivision; a
							// Burnshot with interval 4 and no override gives 2/3.
							float subdivTick = secondBeatDuration / subdivCount;
							
							// Adds the span of the subdivisions after the first.
							tickForHolds += subdivTick * (subdivCount - 1);

							float lateCueBeat = actualBeat + this.tick;

							// Each list is shared by all beats of its kind, so every subdivision
							// sees the same growing set of buddies.
							var firstAsTart = new List<BeatOneshot>();
							var secondAsTart = new List<BeatOneshot>();

							for (int i = 0; i < subdivCount; i++)
							{
								var isLastInPair = i == subdivCount - 1;

								// Only the last subdivision carries the hold offset, which is
								// reduced by the subdivisions before it.
								var offsetForHolds = this.hold && isLastInPair ? this.interval - (this.tick + this.delay + subdivTick * i) : 0f;
								var subdivBeatMajor = actualBeat + subdivTick * i;
								// The subdivision sounds are numbered from 1.
								var subdivSoundOverride = this.subdivSound ? $"sndTriangleshot{i + 1}" : filename;
								
								var bo = level.AddBeatOneshot(rowIndex, subdivBeatMajor, this.tick, this.pulseType,
									subdivSoundOverride, this.actualDelay, this.boomOffset, lateCueBeat, subdivCount, i,
									isBurnshot, offsetForHolds, tickForHolds);

								var startHere = bo.Item1;
								
								// A null first result skips the buddy lists and the spotlight
								// advance for that subdivision.
								if (startHere != null)
								{
									firstAsTart.Add(startHere);
									startHere.subdivBuddies = firstAsTart;
									
									var echo = bo.Item2;

									if (echo != null)
									{
										secondAsTart.Add(echo);
										echo.subdivBuddies = secondAsTart;
									}
									
									// The loop variable is copied so that each scheduled callback
									// uses its own subdivision index instead of the final value of
									// i.
									int subdivIndex = i;
									
									scrExecuteOnCertainBeat.Add(() => 
									{
										rowEnt.targetCharacterRowEnt.subdivisionSpotlightController.AdvanceSubdiv(bar, beat, subdivIndex);
									}, subdivBeatMajor + this.actualDelay + this.tick + this.boomOffset);
								}
							}
						}
						else
						{
							var offsetForHolds = this.hold ? (this.interval - (this.tick + this.delay)) : 0f;

							// A non-triangle beat passes overrideBeat 0, whereas the triangle
							// beats pass the late cue beat.
							level.AddBeatOneshot(rowIndex, this.beat - 1f, this.tick, this.pulseType, filename, this.actualDelay, this.boomOffset, overrideBeat:0f, subdivisions: 1, 0, isBurnshot, offsetForHolds, tickForHolds);

							if (this.pulseType == OneshotPulseType.Square)
							{
								scrExecuteOnCertainBeat.Add(() =>
								{
									rowEnt.targetCharacterRowEnt.subdivisionSpotlightController.AdvanceSubdiv(bar, beat, 0);
								}, this.beat - 1f + this.actualDelay + this.tick + this.boomOffset);
							}
						}
						
						if (this.skipshot)
						{
							// The skipshot animation starts at the clap plus the subdivision
							// offset and lasts for the rest of the interval, converted to seconds.
							var subdivOffset = isSubdivisioned
								? (this.tick * (1f - (1f / subdivisions)))
								: 0f;

							scrExecuteOnCertainBeat.Add(() =>
							{
								float interval = this.conductor.DurationBeatsToTime(this.beat, this.interval - subdivOffset);
								rowEnt.oneshotRowController.PlaySkipshotAnimation(interval);
							}, this.beat - 1f + this.clapPosition + subdivOffset);
						}
					}
				}
			});
		}

		public void CapXPosForPositiveFreezeBurnCueTime()
		{
			// Events with no freeze/burn mode are not moved earlier by Prepare, so no clamp is
			// needed.
			if ((freezeBurnMode == FreezeBurnMode.None))
				return;
			
			// This is the same shift Prepare applies, so the clamp keeps the shifted cue at or
			// after the timeline start.
			float interval = freezeBurnMode == FreezeBurnMode.Freezeshot
				? this.interval - this.tick
				: this.interval;

			Timeline timeline = editor.timeline;
			float posX = timeline.GetPosXFromBarAndBeat(barAndBeat);
            // The minimum x is interval × cellWidth; for example, interval 2 with cells 30 wide
            // keeps the event at x 60 or more.
            barAndBeat = timeline.GetBarAndBeatWithPosX(posX, minX: (interval * timeline.cellWidth));
		}

        public override string CustomControlName() => "AddOneshotBeat";
	}
}
