/*
 * Level event that maps its strength setting to a multiplier and, on its beat, fires a bass drop
 * effect in each of its rooms with fixed line, scale and particle settings.
 */
using System;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, order = -10, usage = RoomsUsage.ManyRoomsAndOnTop, showInEditorTimeline = true, showInDecorationsTimeline = true)]
	public class LevelEvent_BassDrop : LevelEvent_Base
	{
		[Json(Group = nameof(EditorType.Normal))]
		[Slider(null, "BassDrop", 0f, true, false)]
		public StrengthLevel strength { get; set; } = StrengthLevel.High;

        [Json(Group = nameof(EditorType.Normal))]
		[Description("editor.BassDrop.description")]
		public bool description => false;

		public override void Run()
		{
			// Low maps to 0.15, Medium to 0.4 and High to 1.
			var strengthValue = 0f;

            switch (strength)
			{
				case StrengthLevel.Low:
					strengthValue = 0.15f;
					break;
				case StrengthLevel.Medium:
					strengthValue = 0.4f;
					break;
				case StrengthLevel.High:
					strengthValue = 1f;
					break;
				default:
					// Any other value throws before any room effect is scheduled.
					throw new ArgumentOutOfRangeException();
			}
            
			// One callback is scheduled per room, and each captures its own room value.
			foreach (int room in rooms)
			{
				RunOnBeat(() =>
				{
					vfx.BassDropNew(reactorId: room,
						strength: strengthValue,
						redOutterLineWidthMultiplier: 0.35f,
						drumBaseEffectScaleMultiplier: 0.5f,
						particleRuntimeDurationSeconds: 14);
				});
			}
		}
	}
}
