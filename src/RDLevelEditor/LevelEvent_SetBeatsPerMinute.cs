/*
 * Level event that sets the tempo. When run it records a BPM change at beat minus one, and when
 * placed at beat 1 it also sets the conductor's BPM straight away.
 */
using UnityEngine;
using DG.Tweening;
using RDLevelEditor;
using Newtonsoft.Json;
using RDLevelEditor.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, -9, RoomsUsage.NotUsed, true, true, true, generatedByEditor: false, -10, true, null, null, null, null)]
	public class LevelEvent_SetBeatsPerMinute : LevelEvent_Base
	{
		[JsonProperty(null, null, null, null, false, true, null, null)]
		[BPMCalculator]
		[FloatInfo(1f, 1000f, 0f, 0f, null)]
		public float beatsPerMinute { get; set; } = 100f;

		public override void Run()
		{
			// A tolerance check rather than equality, so a float beat very close to 1 still counts
			// as the first beat.
			if (RDUtils.WithinSmallMargin(beat, 1f))
			{
				conductor.SetBPM(beatsPerMinute, true);
			}
			conductor.AddBPMChange(beat - 1, beatsPerMinute, true);
		}

		public override string GetTooltipText()
		{
			return beatsPerMinute.ToString() + " BPM";
		}
	}
}
