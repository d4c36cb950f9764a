/*
 * Tweens the simulated desktop background image from a start colour to an end colour over a
 * duration given in beats. A null colour means the background's current colour is kept at that end
 * of the tween. The inspector panel class adds nothing to its base.
 */
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel_DesktopColor : InspectorPanel {}

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
	public class LevelEvent_DesktopColor : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty("flashPage", "editor.CustomFlash.startColor", "editor.CustomFlash.startColor")]
		[ColorInfo(false), Off]
		public ColorOrPalette? startColor { get; set; } = (ColorOrPalette)Color.white;

		[JsonProperty("flashPage", "editor.CustomFlash.endColor", "editor.CustomFlash.endColor")]
		[ColorInfo(false)]
		public ColorOrPalette? endColor { get; set; } = (ColorOrPalette)new Color(0.514f, 0.306f, 0.592f, 1f);

		[JsonProperty("flashPage", "editor.CustomFlash.duration")]
		[InputField("beats", InputField.LineType.SingleLine, 40, 14, false, false)]
		public float duration { get; set; } = 2f;

		[JsonProperty("flashPage", "editor.CustomFlash.curve")]
		public Ease ease { get; set; } = Ease.Linear;

		public override void Run()
		{
			RunOnBeat(delegate
			{
				Image background = game.simulateWD?.background;

				Color startColor = this.startColor != null ? this.startColor.Value.ToColor() : background.color;
				Color endColor = this.endColor != null ? this.endColor.Value.ToColor() : background.color;

				// DOKill(true) completes any running tween first, so its final colour is written
				// before the start colour overwrites it. A new tween starts only when the two
				// colours differ.
				background.DOKill(true);
				background.color = startColor;
				if (startColor != endColor)
					background.DOColor(endColor, conductor.DurationBeatsToTime(beat - 1f, duration)).SetEase(ease).Done();
			}, false);
		}
	}
}
