/*
 * Schedules a row's classic beat of pulses spaced by tick, with optional swing or hold. Decode
 * infers the legacy flag for older files and clamps values. Prepare builds a SetRowXs event for
 * held beats with Xs, preloads held-beat sounds behind a level-wide flag, and turns the sound
 * setting into SoundData. Run then adds a plain or held beat to every unmuted row that gets it.
 * Two inspector buttons either hand control to a SetRowXs event or replace this event with an
 * AddFreeTimeBeat plus PulseFreeTimeBeat events placed at swing offsets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DitzyExtensions;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, 0, RoomsUsage.NotUsed, true, true, true, false, 0, false)]
	public class LevelEvent_AddClassicBeat : LevelEvent_Base
	{
		public LevelEvent_AddClassicBeat() { }

		/// <summary>
		/// Spacing between pulses in beats; Validate raises negative values to 0.
		/// </summary>
		[JsonProperty("", "", null, "", false, true, null, null)]
		[FloatInfo(0, float.PositiveInfinity)]
		public float tick
		{
			get;
			set;
		} = 1;
		/// <summary>
		/// Filled by Prepare from sound, or null when sound is null; Run passes it only to this
		/// event's own row.
		/// </summary>
		SoundData soundData;
		/// <summary>
		/// Built by Prepare only when hold is nonzero and setXs is not Off, carrying this event's
		/// bar, beat and row.
		/// </summary>
		public LevelEvent_SetRowXs setRowXs;

		[JsonProperty("", "", null, "", false, true, "EnableSwingIf", null)]
		[Slider("", null, 8f, false, false)]
		[FloatInfo(0, float.PositiveInfinity)]
		public float swing { get; set; }

		[JsonProperty("", "", null, "", false, true, null, null)]
		[InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
		public float hold { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableXsIf", null)]
		[ToggleGroup(false, null, null, null, false, 14)]
		public SetXs setXs { get; set; }

		/// <summary>
		/// Builds the clip key by prepending the folder path to the game sound's filename, so the
		/// clip is loaded before the first held beat needs it.
		/// </summary>
		internal static void PreloadGameSound(GameSoundType soundType, string folderPrefix)
		{
			string key = folderPrefix + RDGameSounds.Get(soundType).filename;
			AudioManager.Instance.FindOrLoadAudioClip(key);
		}

		[JsonProperty("", "", null, "", false, true, "EnableLegacyIf", null)]
		[DontShow]
		public bool legacy { get; set; }

		public static string[] GetBeatSounds() => RDEditorConstants.BeatSounds.Select(s => s.ToString()).ToArray();

		/// <summary>
		/// A null length counts as 7 through GetLength, so null and 7 both mean the full seven
		/// pulses.
		/// </summary>
		[JsonProperty("", "", null, "", false, true, "EnableLengthIf", null)]
		[IntInfo(1, 7)]
		[Off]
		public int? length { get; set; } = 7;

		[JsonProperty("", "", "editor.MakeRow.pulseSound", "", false, true, null, null)]
		[Sound(true, true, false, false, nameof(GetBeatSounds), true, 16)]
		[Off]
		public SoundDataStruct? sound { get; set; } = new SoundDataStruct("Shaker", 100, 100, 0, 0, true);

		[JsonProperty("", "", null, "", false, true, "EnableSwitchIf", null)]
		[Button("SwitchControlToSetRowXs", "editor.AddClassicBeat.switchToSetRowXs")]
		public bool switchToSetRowXs => false;

		[JsonProperty("", "", null, "", false, true, null, null)]
		[Button("BreakIntoFreeTimeBeats", "editor.AddClassicBeat.breakIntoFreeTime")]
		public bool breakIntoFreeTime => false;

		/// <summary>
		/// Xs are offered only for a held beat of full length; for example, hold 0 or length 5 both
		/// give false.
		/// </summary>
		public bool EnableXsIf()
		{
			return hold != 0 && (!length.HasValue || length == 7);
		}

		public bool EnableLegacyIf()
		{
			return legacy;
		}

		/// <summary>
		/// The switch button is enabled exactly when the Xs field is disabled.
		/// </summary>
		public bool EnableSwitchIf()
		{
			return !EnableXsIf();
		}

		public bool EnableSwingIf()
		{
			return hold == 0;
		}

		public static bool EnableLengthIf()
		{
			return RDBase.isAdvanced;
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			// When the file has no legacy key, the event counts as legacy if the level settings
			// version is below 29 and a nonzero swing was saved; Run then picks swing type 3
			// instead of 4.
			if (!dict.ContainsKey(nameof(legacy)))
			{
				legacy = RDLevelData.current.settings.version < 29 && dict.ContainsKey(nameof(swing)) && Convert.ToSingle(dict[nameof(swing)]) != 0;
			}
			base.Decode(dict);
			// Runs after base.Decode so the loaded tick and swing are clamped.
			Validate();
		}

		public override IEnumerator Prepare()
		{
			Validate();

			if (hold != 0 && setXs != SetXs.Off)
			{
				setRowXs = new LevelEvent_SetRowXs();
				setRowXs.Init();
				setRowXs.bar = bar;
				setRowXs.beat = beat;
				setRowXs.sortOrderOffset = -1;
				setRowXs.row = row;
				// FourBeat gives "-x-x-x"; any other non-Off value gives "-xx-xx".
				setRowXs.pattern = setXs == SetXs.FourBeat ? "-x-x-x" : "-xx-xx";
				setRowXs.prepared = true;

				// The level flag makes later events skip this block; the P2 variants load only in
				// two-player mode.
				if (!level.loadedHeldBeatSounds)
				{
					string beatSoundsFolder = "Sfx/Beatsounds/";
					string clapsFolder = "Sfx/ClapsAndExplosions/";
					PreloadGameSound(GameSoundType.PulseSoundHoldStart, beatSoundsFolder);
					PreloadGameSound(GameSoundType.PulseSoundHoldStartAlt, beatSoundsFolder);
					PreloadGameSound(GameSoundType.ClapSoundHoldLongStart, clapsFolder);
					if (GC.twoPlayerMode)
					{
						PreloadGameSound(GameSoundType.PulseSoundHoldStartP2, beatSoundsFolder);
						PreloadGameSound(GameSoundType.PulseSoundHoldStartAltP2, beatSoundsFolder);
						PreloadGameSound(GameSoundType.ClapSoundHoldLongStartP2, clapsFolder);
					}
					level.loadedHeldBeatSounds = true;
				}
			}

			if (sound is SoundDataStruct soundData)
			{
				this.soundData = soundData.ToSoundData();
				yield return this.soundData.Prepare();
				// After SoundData.Prepare, an external clip or a named sound has its filename
				// replaced by conductorFilename.
				if (this.soundData.externalClip || this.soundData.filename != "None")
				{
					this.soundData.filename = this.soundData.conductorFilename;
				}
			}
			else
			{
				this.soundData = null;
			}

			prepared = true;
			yield return null;
		}

		public void Validate()
		{
			tick = Mathf.Max(0, tick);
			// Swing stays within 0 to twice the tick; for example, tick 1 and swing 3 become 2.
			swing = Mathf.Clamp(swing, 0, tick * 2);
		}

		public int GetLength()
		{
			return this.length ?? 7;
		}

		public override void Run()
		{
			RunOnBeat(() =>
			{
				Row[] rows = game.rows;
				for (int i = 0; i < rows.Length; i++)
				{
					// RowGetsBeat decides from row and tag which rows take the beat, and muted
					// rows are skipped.
					if (level.RowGetsBeat(row, i, tag) && !level.data.rows[i].muted)
					{
						SoundData rowSoundData = soundData;
						// Other rows that get the beat play it with null sound data.
						if (row != i)
						{
							rowSoundData = null;
						}
						int length = GetLength();
						if (hold != 0)
						{
							// beat - 1 turns the 1-based beat into a 0-based offset within the
							// bar.
							game.AddBeatHold(i, beat - 1, tick, hold, length, rowSoundData);
						}
						else
						{
							// Swing 0 gives type 0; otherwise the legacy flag picks type 3 and
							// everything else type 4.
							SwingBeatType swingBeatType = (SwingBeatType)(swing == 0 ? 0 : legacy ? 3 : 4);
							game.AddBeat(i, beat - 1, tick, swingBeatType, swing, 0f, length, rowSoundData);
						}
					}
				}
			});
		}

		public void SwitchControlToSetRowXs()
		{
			using (new SaveStateScope(true))
			{
				inspectorPanel.LevelEditorPlaySound("sndEditorEventCreate");
				editor.SetLevelEventControlType(LevelEventType.SetRowXs);
			}
		}

		public void BreakIntoFreeTimeBeats()
		{
			using (new SaveStateScope(true))
			{
				inspectorPanel.LevelEditorPlaySound("sndEditorEventBreak");
				// Index of the last pulse, compared with the syncopation beat; length 7 gives 6.
				int length = GetLength() - 1;

				int syncoBeat = -1;//The number of beats (0-based) before the beat is supposed to swing. If -1, there is no sync moment.
				float syncoOffset = 0; //How many beats to add or subtract after the sync moment to align a following beat.
				bool hasSyncoMoment = false;

				Timeline timeline = inspectorPanel.timeline;
				// The nearest SetRowXs for this row at this position supplies the syncopation beat
				// and swing.
				LevelEvent_SetRowXs extraRowXs = timeline.GetClosestSetBeatModifiersEventWithRow(row, barAndBeat);
				if (extraRowXs != null)
				{
					syncoBeat = extraRowXs.syncoBeat;
					// With length 7 the index is 6, so syncoBeat 3 counts but syncoBeat 6 does
					// not.
					hasSyncoMoment = syncoBeat != -1 && syncoBeat < length;
					if (hasSyncoMoment)
					{
						float swing = extraRowXs.syncoSwing;
						if (swing > 0) 
							syncoOffset = -swing; //move 16th notes closer if we're swinging 16th notes.
						else 
							syncoOffset = -0.5f; // move pulse closer to stop the offset growing
					}
				}
				LevelEvent_AddFreeTimeBeat addFreeTimeBeat = new LevelEvent_AddFreeTimeBeat();
				addFreeTimeBeat.CopyBasePropertiesFrom(this);
				// Starts the free-time beat so the pulses still end on the last one: length 7
				// starts at pulse 0, length 5 at pulse 2.
				addFreeTimeBeat.pulse = 7 - GetLength();
				addFreeTimeBeat.hold = hold;
				editor.CreateEventControl(addFreeTimeBeat, Tab.Rows, false);
				// One PulseFreeTimeBeat is made for each of pulse indexes 1 to length - 1.
				for (int i = 1; i < GetLength(); i++)
				{
					if (hold > 0 && setXs != SetXs.Off)
					{
						// With Xs, only every second pulse (FourBeat: 2, 4, 6) or every third
						// pulse (3, 6) is kept, each set to its index as a custom pulse.
						int numbeats = setXs == SetXs.FourBeat ? 2 : 3;
						if (i % numbeats != 0) 
							continue;
					}

					LevelEvent_PulseFreeTimeBeat pulse = new LevelEvent_PulseFreeTimeBeat();
					pulse.CopyBasePropertiesFrom(this);
					LevelEventControl_Base control = editor.CreateEventControl(pulse, Tab.Rows, false);
					pulse.action = PulseAction.Increment;
					pulse.hold = hold;
					if (hold > 0 && setXs != SetXs.Off)
					{
						pulse.action = PulseAction.Custom;
						pulse.customPulse = i;
					}
					// For example, tick 1, swing 0.5 and hold 0 give pulse 1 an offset of 1 × 2 -
					// 0.5 = 1.5 and pulse 2 an offset of 2.
					double offset = GetOffsetFromSwingNew(i, this);
					// Pulses after the syncopation beat shift by syncoOffset scaled by tick.
					if (hasSyncoMoment && i > syncoBeat)
					{
						offset += syncoOffset * tick;
					}
					control.beat = (float)(control.beat + offset);
					// Re-derives bar and beat from the timeline position, so the shifted beat is
					// expressed in the timeline's own bar and beat.
					float pos = timeline.GetPosXFromBarAndBeat(control.levelEvent.barAndBeat, false);

					control.levelEvent.barAndBeat = timeline.GetBarAndBeatWithPosX(pos, null, 0f);
					control.UpdateUI();
				}

				//add X's
				if (hold > 0 && setXs != SetXs.Off)
				{
					LevelEvent_SetRowXs setRowXs = new LevelEvent_SetRowXs();
					setRowXs.CopyBasePropertiesFrom(this);
					setRowXs.pattern = setXs == SetXs.FourBeat ? "-x-x-x" : "-xx-xx";
					editor.CreateEventControl(setRowXs, Tab.Rows, false);
				}
				// Deleted last, after every new event has copied this event's properties.
				editor.DeleteEventControl(inspectorPanel.currentEventControl, false, false);
			}
		}


		/// <summary>
		/// for the classic beat that started it all (pulse index 0 = "clap")
		/// </summary>
		public static double GetOffsetFromSwing(int pulseIndex, LevelEvent_AddClassicBeat data)
		{
			// Parity is taken from the absolute pulse position. For example, beat 1, tick 1 and
			// pulse 1 give 1, which is odd, so that pulse is swung. Held beats are still swung
			// here.
			if (data.swing != 0 && Mathf.RoundToInt((data.beat - 1) / data.tick + pulseIndex) % 2 == 1)
			{
				return data.tick * (pulseIndex + 1) - data.swing; // "(pulseIndex + 1)" to account for the old modified tick behaviour
			}
			// Rounds to four decimal places.
			return System.Math.Round(data.tick * pulseIndex * 10000) / 10000;
		}

		/// <summary>
		/// for the new-and-improved Shake Beat
		/// </summary>
		public static double GetOffsetFromSwingNew(int pulseIndex, LevelEvent_AddClassicBeat data)
		{
			// Parity uses the pulse index alone, and held beats are never swung.
			if (data.swing != 0 && pulseIndex % 2 == 1 && data.hold == 0)
			{
				return data.tick * (pulseIndex + 1) - data.swing; // "(pulseIndex + 1)" to account for the old modified tick behaviour
			}
			return System.Math.Round(data.tick * pulseIndex * 10000) / 10000;
		}
	}
}
