/*
 * Fades the room on the event's row by tweening its material's _Opacity to opacity/100 over a
 * duration in beats. Any opacity tween still running on that room is replaced.
 */
using DG.Tweening;
using RDLevelEditor;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel_FadeRoom : InspectorPanel {}

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
	public class LevelEvent_FadeRoom : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty("flashPage", "")]
		[InputField("beats", InputField.LineType.SingleLine, 40, 14, false, false)]
		[IntInfo(0, int.MaxValue)]
		public float duration { get; set; } = 0f;

		[JsonProperty("flashPage", "")]
		[SliderAlpha(false)]
		[IntInfo(0, 100)]
		public int opacity { get; set; } = 100;

		[JsonProperty("flashPage", "")]
		public Ease ease { get; set; } = Ease.Linear;

		public override string CustomControlName() => "Room";

		/// <summary>
		/// Validate clamps opacity to 0–100, so 130 becomes 100.
		/// </summary>
		public void Validate() => opacity = UnityEngine.Mathf.Clamp(opacity, min: 0, max: 100);

		public override void Run()
		{
			RunOnBeat(delegate
			{
				float seconds = conductor.DurationBeatsToTime(beat - 1f, duration);
				RDRoom room = game.rooms[y];
				// The previous tween is killed so that two tweens never drive _Opacity at once.
				// The new tween is stored so the next fade can kill it in turn.
				room.opacityTween?.Kill();
				room.opacityTween = room.quadMaterial.DOFloat(opacity / 100f, "_Opacity", seconds).SetEase(ease).Done();
			}, false);
		}

		public override string GetTooltipText() => opacity.ToString() + "%";
	}
}
