/*
 * Advances the rank screen's game-over sequence when the event's beat arrives. The description
 * property always returns false; it carries the Description attribute for the inspector page.
 */
using RDLevelEditor;
using UnityEngine;

namespace RDLevelEditor
{
	public class InspectorPanel_FinishLevel : InspectorPanel {}

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
	public class LevelEvent_FinishLevel : LevelEvent_Base
	{
		[JsonProperty("eventPage")]
		[Description("editor.FinishLevel.description", 84, 16, TextAnchor.MiddleCenter)]
		public bool description { get => false; }

		public override void Run()
		{
			RunOnBeat(
				action: () => game.rankscreen.AdvanceGameover()
			);
		}
	}
}
