/*
 * Level event that sets the conductor's crotchets per bar (at least 1) and its visual beat length
 * multiplier.
 */
using UnityEngine;
using UnityEngine.Assertions;
using RDLevelEditor;
using Newtonsoft.Json;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnPrebar, 0, RoomsUsage.NotUsed, true, false, true, false, -10, false, null, null, null, null)]
	public class LevelEvent_SetCrotchetsPerBar : LevelEvent_Base
	{
		[JsonProperty(null, null, null, null, false, true, null, null)]
		[IntInfo(1, int.MaxValue, false, 0, null)]
		public int crotchetsPerBar { get; set; } = 8;

		[JsonProperty(null, null, null, null, false, true, null, null)]
		[FloatInfo(0f, float.PositiveInfinity, 0f, 0f, null)]
		public float visualBeatMultiplier { get; set; } = 1f;

		public override void Run()
		{
			conductor.crotchetsPerBar = crotchetsPerBar;
			conductor.visualBeatLengthMultiplier = visualBeatMultiplier;
		}

		public override string GetTooltipText()
		{
			var visualSpeedMulti = $"{RDString.Get("editor.SetCrotchetsPerBar.visualBeatMultiplier")}: {visualBeatMultiplier}";
			// The bar count appears as n/4 only from 10 upward. For example, 12 gives "12/4" above
			// the multiplier line; below 10 only the multiplier line is shown.
			return crotchetsPerBar >= 10 ? string.Join('\n', new[] { $"{crotchetsPerBar}/4", visualSpeedMulti }) : visualSpeedMulti;
		}
	}
}
