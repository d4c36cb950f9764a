/*
 * Tints one custom sprite's material on the event's beat, tweening its border glow, overlay tint
 * and opacity over a duration given in beats. Nullable settings act as "leave unchanged" switches:
 * Run only touches a shader property when its field has a value. Decode turns separate
 * borderOpacity and tintOpacity percentages back into color alpha, and assigns defaults for
 * missing keys in files below settings version 66. The Enable...If methods are named in the
 * JsonProperty attributes so that dependent fields follow the border, pulse and tint settings.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, true, -10, false)]
	public class LevelEvent_Tint : LevelEvent_Base, IDurationHaver
	{
		/// <summary>
		/// Hides the base duration; Run converts this beat count to seconds, counting from beat -
		/// 1.
		/// </summary>
		[JsonProperty("", "", null, "")]
		[InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, characterLimit: 40)]
		[FloatInfo(0f, float.PositiveInfinity)]
		public new float duration { get; set; }
		[JsonProperty("", "", null, "")]
		[ToggleGroup(true)]
		public BorderType? border { get; set; } = BorderType.None;
		/// <summary>
		/// A null border counts as off just like BorderType.None, so border color and pulse
		/// settings only apply for some other border value.
		/// </summary>
		public bool EnableBorderColorIf()
		{
			if (!border.HasValue)
				return false;
			var colorTarget = border.Value;
			return colorTarget != BorderType.None;
		}
		[JsonProperty("", "", null, "", false, true, "EnableBorderColorIf")]
		public ColorOrPalette borderColor { get; set; } = Color.white;
		[JsonProperty("", "", "editor.TintRows.borderPulse", "", false, true, "EnableBorderColorIf")]
		[Off]
		public bool? borderPulse { get; set; } = true;
		/// <summary>
		/// Pulse range settings apply only when a border is active and borderPulse is true; a null
		/// borderPulse reads as false here.
		/// </summary>
		public bool EnableBorderPulseIf() => EnableBorderColorIf() && borderPulse.GetValueOrDefault();
		[JsonProperty("", "", "editor.TintRows.borderPulseMin", "", false, true, "EnableBorderPulseIf")]
		public float borderPulseMin { get; set; } = 0.1f;
		[JsonProperty("", "", "editor.TintRows.borderPulseMax", "", false, true, "EnableBorderPulseIf")]
		public float borderPulseMax { get; set; } = 1f;

		[JsonProperty("", "", null, "")]
		public bool? tint { get; set; } = false;
		public bool EnableTintColorIf() => tint == true;
		[JsonProperty("", "", null, "", false, true, "EnableTintColorIf")]
		public ColorOrPalette tintColor { get; set; } = Color.white;

		[JsonProperty("", "", null, "")]
		[IntInfo(0, 100)]
		[SliderAlpha(useTextbox: false)]
		public int? opacity { get; set; } = 100;

		[JsonProperty("", "", null, "")]
		public Ease ease { get; set; } = Ease.Linear;

		public override string Encode()
		{
			var json = base.Encode();

			// Set custom component opacities
			if (borderColor.alpha is float borderOpacity && borderOpacity is < 0f or > 1f)
				json += ", " + RDEditorUtils.EncodeFloat(nameof(borderOpacity), borderColor.alpha.Value * 100, true);
			if (tintColor.alpha is float tintOpacity && tintOpacity is < 0f or > 1f)
				json += ", " + RDEditorUtils.EncodeFloat(nameof(tintOpacity), tintColor.alpha.Value * 100, true);

			return json;
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);

			// Reconstruct color opacities
			if (dict.ContainsKey("borderOpacity"))
				borderColor = borderColor.WithAlpha(Convert.ToInt32(dict["borderOpacity"]) * 0.01f);
			if (dict.ContainsKey("tintOpacity"))
				tintColor = tintColor.WithAlpha(Convert.ToInt32(dict["tintOpacity"]) * 0.01f);

			// For files below version 66, absent border, tint and opacity keys are given explicit
			// defaults after base.Decode has run.
			if (RDLevelData.current.settings.version < 66)
			{
				if (!dict.ContainsKey(nameof(border)))
					border = BorderType.None;
				if (!dict.ContainsKey(nameof(tint)))
					tint = false;
				if (!dict.ContainsKey(nameof(opacity)))
					opacity = 100;
			}
		}

		/// <summary>
		/// Keeps opacity within 0..100, so 130 becomes 100; a null opacity stays null.
		/// </summary>
		public void Validate()
		{
			if (opacity.HasValue)
				opacity = Mathf.Clamp(opacity.Value, 0, 100);
		}

		public override void Run()
		{
			RunOnBeat(() =>
			{
				// Get sprite to be tinted
				if (!level.sprites.ContainsKey(target))
					return;
				CustomSprite sprite = level.sprites[target];
				if (sprite == null)
					return;

				float durationSeconds = conductor.DurationBeatsToTime(beat - 1f, duration);
				Material mat = sprite.renderer.material;

				if (border is BorderType colorTarget)
				{
					// BorderType.None still tweens the glow, to clear, so an earlier border fades
					// out over the duration instead of staying; the outline flag is 1 only for
					// Outline.
					Color borderCol = colorTarget == BorderType.None ? Color.clear : borderColor.ToColor();
					mat.SetInt(RDShaderProperties.OutlineID, colorTarget == BorderType.Outline ? 1 : 0);
					// Killing the previous tween first keeps two tweens from writing the glow
					// color at the same time.
					sprite.borderTween?.Kill();
					sprite.borderTween = mat.DOColor(borderCol, RDShaderProperties.GlowColorID, durationSeconds).SetEase(ease);

					if (colorTarget != BorderType.None)
					{
						// A null borderPulse leaves any running pulse tracker alone; true replaces
						// it with a new tracker between borderPulseMin and borderPulseMax, false
						// only deletes it.
						if (borderPulse != null)
						{
							if ((bool)sprite.borderGlowTracker)
								sprite.borderGlowTracker.Delete();

							if (borderPulse.Value)
								sprite.borderGlowTracker = scrVolumeTracker.CreateAlphaTracker(
									() => mat.GetColor(RDShaderProperties.GlowColorID),
									col => mat.SetColor(RDShaderProperties.GlowColorID, col),
									borderPulseMin, borderPulseMax, borderCol.a);
						}
					}
					else if ((bool)sprite.borderGlowTracker)
						sprite.borderGlowTracker.Delete();
				}

				// tint false tweens the overlay to clear; null leaves the overlay untouched.
				if (tint != null)
				{
					Color tintCol = tint == true ? tintColor.ToColor() : Color.clear;
					sprite.tintTween?.Kill();
					sprite.tintTween = mat.DOColor(tintCol, RDShaderProperties.OverlayColorID, durationSeconds).SetEase(ease);
				}

				// The 0..100 percentage maps to the shader's 0..1 opacity, so 75 tweens to 0.75.
				if (opacity is int opacityValue)
				{
					sprite.opacityTween?.Kill();
					sprite.opacityTween = mat.DOFloat(opacityValue / 100f, RDShaderProperties.OpacityID, durationSeconds).SetEase(ease);
				}
			});
		}
	}
}
