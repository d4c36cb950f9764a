/*
 * On its beat, this level event restyles the arm sprites of the hand controllers in each of its
 * rooms. It can change the border type and colour, add an optional pulsing border glow, and change
 * the tint and opacity, all tweened over the event duration with its ease. For the nullable
 * border, borderPulse, tint and opacity settings, null means that aspect is left untouched. Run
 * resolves the border and tint target colours once and passes them to TintArm for each targeted
 * arm. An empty inspector panel type is declared alongside.
 */
using DG.Tweening;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;
namespace RDLevelEditor {
	public class InspectorPanel_PaintHands : InspectorPanel { }

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_PaintHands : LevelEvent_Base, IDurationHaver {
		#region Properties
		[JsonProperty, Hand] public Hand hands { get; set; } = Hand.Right;
		/// <summary>
		/// Null leaves borders unchanged, while None fades them to clear.
		/// </summary>
		[ToggleGroup(true), JsonProperty] public BorderType? border { get; set; } = BorderType.None;
		[JsonProperty("", "", null, "", false, true, "EnableBorderColorIf")] public ColorOrPalette borderColor { get; set; } = Color.white;
		[Off, JsonProperty("", "", "editor.TintRows.borderPulse", "", false, true, "EnableBorderColorIf")] public bool? borderPulse { get; set; } = true;
		[JsonProperty("", "", "editor.TintRows.borderPulseMin", "", false, true, "EnableBorderPulseIf")] public float borderPulseMin { get; set; } = 0.1f;
		[JsonProperty("", "", "editor.TintRows.borderPulseMax", "", false, true, "EnableBorderPulseIf")] public float borderPulseMax { get; set; } = 1f;
		[JsonProperty] public bool? tint { get; set; } = false;
		[JsonProperty("", "", null, "", false, true, "EnableTintColorIf")] public ColorOrPalette tintColor { get; set; } = Color.white;
		[SliderAlpha(false), IntInfo(0, 100), JsonProperty] public int? opacity { get; set; } = 100;
		[JsonProperty] public Ease ease { get; set; } = Ease.Linear;
		[JsonProperty, InputField("beats"), FloatInfo(0, float.PositiveInfinity)] public float duration { get; set; }
		#endregion Properties
		#region Property Functions
		/// <summary>
		/// Both null and None disable the border colour input.
		/// </summary>
		public bool EnableBorderColorIf() => border != BorderType.None && border != null;
		public bool EnableBorderPulseIf() => EnableBorderColorIf() && borderPulse.GetValueOrDefault();
		public bool EnableTintColorIf() => tint == true;
		#endregion Property Functions

		public void Validate() {
			// Clamps opacity into 0–100 (150 becomes 100); a null opacity is left as is.
			if (opacity.HasValue) opacity = Mathf.Clamp(opacity.Value, 0, 100);
		}

		public override void Decode(Dictionary<string, object> dict) {
			base.Decode(dict);
			// For levels before version 66, missing border, tint and opacity keys are set
			// explicitly to None, false and 100.
			if (RDLevelData.current.settings.version < 66) {
				if (!dict.ContainsKey("border")) border = BorderType.None;
				if (!dict.ContainsKey("tint")) tint = false;
				if (!dict.ContainsKey("opacity")) opacity = 100;
			}
		}

		public override void Run() {
			RunOnBeat(() => {
				// colA is null when border is null, clear for None, otherwise the border colour.
				// colB is null when tint is null, clear when tint is false, otherwise the tint
				// colour.
				var colA = border != null ? (Color?)(border == BorderType.None ? Color.clear : borderColor.ToColor()) : null;
				var colB = tint != null ? (Color?)(tint == true ? tintColor.ToColor() : Color.clear) : null;
				foreach (int row in rooms) {
					var hand = game.GetHandControllerFromInt(row);
					// The two checks are independent, so a hands value covering both hands
					// restyles both arms.
					if (hand.DoesEnumTargetLeftHand(hands)) {
						TintArm(hand.leftArm, colA, colB);
					}
					if (hand.DoesEnumTargetRightHand(hands)) {
						TintArm(hand.rightArm, colA, colB);
					}
				}
			});
		}

		private void TintArm(RDArm arm, Color? borderColor, Color? tintColor) {
			// Duration is converted from beats to time once per arm, measured from beat - 1.
			float crotchetAtTime = conductor.DurationBeatsToTime(beat - 1, duration, false);
			foreach (Entity ent in arm.allSprites) {
				if (ent != null) {
					if (border != null) {
						// Sprites in dontOutline always fade their border to clear.
						Color endColor = arm.dontOutline.Contains(ent) ? Color.clear : borderColor.Value;
						// Passes true only for Outline.
						ent.SetBorderType(border == BorderType.Outline);
						ent.TweenBorder(endColor, crotchetAtTime, ease);
						if (border != BorderType.None) {
							// When borderPulse is null, any existing glow tracker is left alone.
							// Otherwise the old tracker is deleted first, so each sprite holds at
							// most one tracker, and a new one is made only when the pulse is on.
							if (borderPulse != null) {
								if (ent.borderGlowTracker)
									ent.borderGlowTracker.Delete();
								if (borderPulse.Value)
									ent.borderGlowTracker = scrVolumeTracker.CreateAlphaTracker(() => ent.shaderData.borderColor, col => ent.shaderData.borderColor = col, borderPulseMin, borderPulseMax, borderColor.Value.a);
							}
						} else if (ent.borderGlowTracker) {
							// A None border also removes any existing glow tracker.
							ent.borderGlowTracker.Delete();
						}
					}
					if (tintColor != null) {
						ent.TweenTint(tintColor.Value, crotchetAtTime, ease);
					}
					if (opacity != null) {
						// Percent becomes 0–1 alpha: 75 gives 0.75.
						ent.TweenOpacity(opacity.Value * 0.01f, crotchetAtTime, ease);
					}
				}
			}
		}

		public override string GetTooltipText() {
			return RDString.GetEnumValue(hands);
		}
	}
}
