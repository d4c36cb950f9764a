/*
 * Flashes each targeted room for a preset length: Short is 1 beat, Medium is 2 and Long is 4. The
 * duration property is derived from that preset, and its setter discards any written value.
 */
using DG.Tweening;
using RDLevelEditor;
using System;

namespace RDLevelEditor
{
	public class InspectorPanel_Flash : InspectorPanel {}

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_Flash : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty("duration", "")]
		[Slider(null, null, 0f, true, false)]
		public SimpleDuration simpleDuration { get; set; } = SimpleDuration.Short;

		public float duration { get => GetSimpleDurationCrotchets(simpleDuration); set { } }

		public float GetSimpleDurationCrotchets(SimpleDuration simpleDuration) => simpleDuration switch
		{
			SimpleDuration.Long => 4f,
			SimpleDuration.Medium => 2f,
			SimpleDuration.Short => 1f,
			_ => throw new ArgumentOutOfRangeException()
		};

		public override void Run()
		{
			// The length in seconds is computed once, before scheduling. A separate RunOnBeat is
			// then queued for each room.
			float seconds = conductor.DurationBeatsToTime(beat - 1f, GetSimpleDurationCrotchets(simpleDuration));
			foreach (int room in rooms)
				RunOnBeat(() => vfx.Flash(room, seconds), false);
		}
	}
}
