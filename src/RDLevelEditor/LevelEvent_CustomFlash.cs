/*
 * Tweens a colour overlay on each targeted room, either the foreground overlay or the background
 * overlay, from a start colour and opacity to an end colour and opacity over a duration given in
 * beats. Decode moves the alpha of older 8-character colour strings into the separate opacity
 * fields. Run scales brightness by the user's flash-intensity setting and, when reduced flash is
 * on, scales the start opacity.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_CustomFlash : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty("eventPage", "editor.CustomFlash.target")]
		[ToggleGroup(true, null, null, null, false, 14)]
		public bool background { get; set; } = false;

		[JsonProperty("eventPage", "editor.CustomFlash.startColor")]
		[ColorInfo(false)]
		public ColorOrPalette? startColor { get; set; } = (ColorOrPalette)Color.white;

		[JsonProperty("eventPage", "editor.CustomFlash.startOpacity")]
		[SliderAlpha(false)]
		public int? startOpacity { get; set; } = 100;

		[JsonProperty("eventPage", "editor.CustomFlash.endColor")]
		[ColorInfo(false)]
		public ColorOrPalette? endColor { get; set; } = (ColorOrPalette)Color.white;

		[JsonProperty("eventPage", "editor.CustomFlash.endOpacity")]
		[SliderAlpha(false)]
		public int? endOpacity { get; set; } = 0;

		[JsonProperty("durationPage", "")]
		[InputField("beats", InputField.LineType.SingleLine, 40, 14, false, false)]
		public float duration { get; set; } = 2f;

		[JsonProperty("durationPage", "")]
		public Ease ease { get; set; } = Ease.Linear;

		[JsonProperty("eventPage", "editor.CustomFlash.reducedStrength", null, "", false, true, nameof(EnabledReducedStrengthIf))]
		[SliderAlpha(false), Off]
		public int? reducedStrength { get; set; } = 50;

		/// <summary>
		/// The reduced-strength field is editable in advanced mode, when it already has a value, or
		/// when the reduced-flash setting is on.
		/// </summary>
		public bool EnabledReducedStrengthIf() => RDBase.isAdvanced || reducedStrength.HasValue ||
												  Persistence.GetReducedFlash();

		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);
			// This applies only when the file has no explicit opacity but its colour string has 8
			// characters, meaning it carries alpha. For example, alpha 0.5 becomes startOpacity
			// 50, and the int cast truncates.
			if(!dict.ContainsKey("startOpacity") && dict.ContainsKey("startColor") && ((string) dict["startColor"]).Length == 8
				&& startColor != null && startColor.Value.alpha != null)
			{
				startOpacity = (int) (startColor.Value.alpha.Value * 100);
			}
			if(!dict.ContainsKey("endOpacity") && dict.ContainsKey("endColor") && ((string) dict["endColor"]).Length == 8
				&& endColor != null && endColor.Value.alpha != null)
			{
				endOpacity = (int) (endColor.Value.alpha.Value * 100);
			}
		}

		public override void Run()
		{
			RunOnBeat(delegate
			{
				// A background flash whose room is -1 does nothing.
				if(room == -1 && background)
				{
					return;
				}
				foreach(int i in rooms)
				{
					scrQuad quad = background ? vfx.GetRoomBackgroundOverlay(i) : vfx.GetRoomOverlay(i);
					// The intensity setting is a percentage. It is eased toward 1 as the flash
					// gets longer and reaches full brightness once the flash lasts 3 seconds or
					// more.
					float strength = Persistence.GetFlashIntensity() * 0.01f;
					float seconds = conductor.DurationBeatsToTime(beat - 1f, duration);
					strength = DOVirtual.EasedValue(
						strength,
						1f,
						RDUtils.Clamp01(seconds / 3f),
						Ease.InSine
					);

					Color originalColor = quad.sprite.color;
					// A null colour falls back to the sprite's current colour. Alpha is forced to
					// 1 here because opacity is applied separately below.
					ColorOrPalette calculatedStartColor = startColor ?? (ColorOrPalette)quad.sprite.color;
					calculatedStartColor = calculatedStartColor.WithAlpha(1f);
					ColorOrPalette calculatedEndColor = endColor ?? (ColorOrPalette)quad.sprite.color;
					calculatedEndColor = calculatedEndColor.WithAlpha(1f);

					// reducedStrength is clamped to 0–100 and scales only the start opacity. For
					// example, 50 turns a start opacity of 100 into 0.5. A null opacity keeps the
					// sprite's current alpha.
					float reducedFlashMul = reducedStrength != null && game.reducedFlash
						? Math.Clamp(reducedStrength.Value, 0, 100) / 100f
						: 1;

					quad.TweenColorFromTo(
						from: calculatedStartColor
							.ToColor().WithAlpha(startOpacity != null ? startOpacity.Value / 100f * reducedFlashMul : originalColor.a)
							.WithBrightness(strength),
						to: calculatedEndColor
							.ToColor().WithAlpha(endOpacity != null ? endOpacity.Value / 100f : originalColor.a)
							.WithBrightness(strength),
						seconds: seconds,
						ease: ease
					).Done();
				}
			}, false);
		}
	}
}
