/*
 * Plays a free-time beat whose later pulses come from PulseFreeTimeBeat events on the same row.
 * Prepare walks those events in sort order, tracking the pulse index after each one and its press
 * and release beats relative to this event's bar. It stops at the last pulse or at a Remove. Run
 * converts the beats to times and adds one free-flex beat to the row and to each shadow row it
 * hosts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace RDLevelEditor
{
	public class InspectorPanel_AddFreeTimeBeat : InspectorPanel { }

	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, 0, RoomsUsage.NotUsed, true, true, true, false, 0, false)]
	public class LevelEvent_AddFreeTimeBeat : LevelEvent_Base
	{
		[JsonProperty("", "", null, "", false, true, null, null)]
		[PulsePicker]
		[IntInfo(0, 6)]
		public int pulse { get; set; }
		[JsonProperty("", "", null, "", false, true, null, null)]
		public float hold { get; set; }

		/// <summary>
		/// DestroyPulse marks a Remove in pulseIndexes and stops the walk.
		/// </summary>
		const int LastPulse = 6;
		const int DestroyPulse = -99;

		/// <summary>
		/// Parallel arrays filled by Prepare; entry 0 is this event's own press.
		/// </summary>
		float[] pulseBeats;
		float[] pulseReleaseBeats;
		int[] pulseIndexes;

		public override IEnumerator Prepare()
		{
			yield return null;
			List<LevelEvent_Base> events = level.data.levelEvents;
			int calculatedPulse = this.pulse;

			List<LevelEvent_PulseFreeTimeBeat> pulses = new List<LevelEvent_PulseFreeTimeBeat>();
			// Indexes are stored one higher than the pulse, so pulse 0 is stored as 1;
			// DestroyPulse is stored as is.
			List<int> pulseIndexes = new List<int> { calculatedPulse + 1 };

			// An event that starts on the last pulse collects no later pulses.
			if (calculatedPulse != LastPulse)
			{
				for (int i = 0; i < events.Count; i++)
				{
					LevelEvent_Base ev = events[i];
					// Only pulse events with a higher sortOrder on the same row count, taken in
					// list order.
					if (ev.row == row && ev.sortOrder > sortOrder && ev is LevelEvent_PulseFreeTimeBeat)
					{
						LevelEvent_PulseFreeTimeBeat pulse = ev as LevelEvent_PulseFreeTimeBeat;
						pulses.Add(pulse);
						if (pulse.action == PulseAction.Remove)
						{
							pulseIndexes.Add(DestroyPulse);
							calculatedPulse = DestroyPulse;
						}
						else
						{
							if (pulse.action == PulseAction.Increment)
							{
								calculatedPulse++;
							}
							else if (pulse.action == PulseAction.Decrement)
							{
								calculatedPulse--;
							}
							else
							{
								calculatedPulse = pulse.customPulse;
							}
							// Keeps the result within 0 to 6; a Decrement from 0 stays 0.
							calculatedPulse = System.Math.Min(System.Math.Max(calculatedPulse, 0), LastPulse);
							pulseIndexes.Add(calculatedPulse + 1);
						}
						if (calculatedPulse == LastPulse)
						{
							break;
						}
						else if (calculatedPulse == DestroyPulse)
						{
							break;
						}
					}
				}
			}

			//most recent crotchets per bar
			int crotchets = 8;
			// Uses the last SetCrotchetsPerBar event before this one in the list, or 8 if there is
			// none.
			for (int i = 0; i < events.Count; i++)
			{
				LevelEvent_Base ev = events[i];
				if (ev is LevelEvent_SetCrotchetsPerBar setCPB)
				{
					crotchets = setCPB.crotchetsPerBar;
				}
				if (ev == this) break;
			}

			List<float> pulseBeats = new List<float>();
			List<float> pulseReleaseBeats = new List<float>();
			pulseBeats.Add(beat - 1);
			pulseReleaseBeats.Add(beat + hold - 1);
			foreach (LevelEvent_PulseFreeTimeBeat pulse in pulses)
			{
				// Beats counted from this event's bar start; with 8 crotchets, a pulse one bar
				// later on beat 3 is at 8 + 2 = 10.
				float beat = ((pulse.bar - bar) * crotchets) + (pulse.beat - 1);
				pulseBeats.Add(beat);
				// A Remove releases at the moment it is pressed.
				float hold = pulse.action == PulseAction.Remove ? 0 : pulse.hold;
				float releaseBeat = ((pulse.bar - bar) * crotchets) + (pulse.beat + hold - 1);
				pulseReleaseBeats.Add(releaseBeat);
			}

			this.pulseBeats = pulseBeats.ToArray();
			this.pulseReleaseBeats = pulseReleaseBeats.ToArray();
			this.pulseIndexes = pulseIndexes.ToArray();
			prepared = true;
		}

		public override void Run()
		{
			List<float> pulseBeats = new List<float>();
			for (int i = 0; i < this.pulseBeats.Length; i++)
			{
				pulseBeats.Add(conductor.BeatToTime(this.pulseBeats[i]));
			}
			float[] pulseTimes = pulseBeats.ToArray();
			List<float> pulseReleaseBeats = new List<float>();
			// Uses the press array's length; both arrays were built with one entry per pulse.
			for (int i = 0; i < this.pulseBeats.Length; i++)
			{
				pulseReleaseBeats.Add(conductor.BeatToTime(this.pulseReleaseBeats[i]));
			}
			float[] pulseReleaseTimes = pulseReleaseBeats.ToArray();
			for (int i = 0; i < game.rows.Length; i++)
			{
				if (i == row || (game.rows[i].isShadow && game.rows[i].shadowOrHostID == row))
				{
					if (!level.data.rows[i].muted)
					{
						BeatClassic beat = game.AddBeatFreeFlex(i, pulseIndexes, pulseTimes, pulseReleaseTimes);
						// A null result ends Run, so the rows left in the loop get no beat.
						if (beat == null)
						{
							return;
						}
						beat.freeTimeEvent = this;
					}
				}
			}
		}

		public override string CustomControlName() => "FreeTimeBeat";
	}
}
