/*
 * On its beat, this level event builds a window-dance preset description from its serialized
 * settings and hands it to one dancer of the game's window choreographer. The Enable*If predicates
 * are named by the JsonProperty attributes as the conditions for each property, and each depends
 * on the chosen preset and the same-preset behaviour. Decode first upgrades values saved by older
 * level versions. Run then converts percent, beat and degree values into fractions, time and
 * radians. It calls ChangePreset, calls SetPivot only in some cases, then calls UpdatePreset, and
 * finally sets game.windowDanceEventCalled.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using RDLevelEditor;
namespace RDLevelEditor {
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
	public class LevelEvent_NewWindowDance : LevelEvent_Base, IDurationHaver {
		#region Properties
		[JsonProperty]
		public WindowDancePreset preset { get; set; }
		[ToggleGroup, JsonProperty("", "", null, "", false, true, "EnableReferenceIf")]
		public ReferenceType reference { get; set; }
		[InputField("%/beat"), JsonProperty("", "", null, "", false, true, "EnableSpeedIf")]
		public float speed { get; set; }
		[JsonProperty("", "", null, "", false, true, "EnableUseCircleIf")]
		public bool useCircle { get; set; }
		[InputField("/beat"), JsonProperty("", "", null, "", false, true, "EnableFrequencyIf")]
		public float frequency { get; set; }
		[InputField("beats"), JsonProperty("", "", null, "", false, true, "EnablePeriodIf")]
		public float period { get; set; }
		[ToggleGroup, JsonProperty("", "", null, "", false, true, "EnableEaseTypeIf")]
		public EasingType easeType { get; set; }
		[JsonProperty, InputField("beats")]
		public float easingDuration { get => duration; set => duration = value; }
		[ToggleGroup(false, null, null, null, true), JsonProperty("", "", null, "", false, true, "EnablePresetBehaviorIf")]
		public SamePresetBehavior samePresetBehavior { get; set; } = SamePresetBehavior.Reset;
		[JsonProperty]
		public Float2 position { get; set; } = new Float2(50f, 50f);
		[Off, InputField("%"), JsonProperty("", "", null, "", false, true, "EnableAmplitudeIf")]
		public float? amplitude { get; set; } = 0f;
		[JsonProperty("", "", null, "", false, true, "EnableAmplitudeVectorIf")]
		public Float2 amplitudeVector { get; set; } = new Float2(0f, 0f);
		[Off, InputField("°"), JsonProperty("", "", null, "", false, true, "EnableAngleIf")]
		public float? angle { get; set; } = 0f;
		[JsonProperty("", "", null, "", false, true, "EnableSubEaseIf")]
		public Ease subEase { get; set; } = Ease.Linear;
		public float duration { get; set; } = 1f;
		[JsonProperty]
		public Ease ease { get; set; } = Ease.Linear;
		#endregion Properties
		#region Helper Properties
		/// <summary>
		/// Dancer index used in Run: the event's y when it sits on the Windows tab, otherwise 0.
		/// </summary>
		public int window => tab == Tab.Windows ? y : 0;

		/// <summary>
		/// True for Ellipse without useCircle and for ShakePer; in those cases amplitudeVector
		/// replaces the scalar amplitude everywhere below.
		/// </summary>
		private bool amplitudeIsVector => (preset == WindowDancePreset.Ellipse && !useCircle) || preset == WindowDancePreset.ShakePer;
		/// <summary>
		/// Keep turns off the speed, frequency, period, subEase and easeType inputs, and also the
		/// angle input for Wrap.
		/// </summary>
		private bool presetBehaviorIsKeep => samePresetBehavior == SamePresetBehavior.Keep;
		#endregion Helper Properties
		#region Property Functions
		public bool EnableReferenceIf() => preset == WindowDancePreset.Move;
		public bool EnablePresetBehaviorIf() => preset != WindowDancePreset.Move;
		public bool EnableSpeedIf() => (preset == WindowDancePreset.Wrap || preset == WindowDancePreset.Ellipse) && !presetBehaviorIsKeep;
		public bool EnableUseCircleIf() => preset == WindowDancePreset.Ellipse;
		/// <summary>
		/// This and EnableAmplitudeVectorIf share the same preset list and differ only on
		/// amplitudeIsVector, so for Sway, Wrap, Ellipse and ShakePer exactly one of the two is
		/// enabled.
		/// </summary>
		public bool EnableAmplitudeIf() => !amplitudeIsVector && (preset == WindowDancePreset.Sway || preset == WindowDancePreset.Wrap || preset == WindowDancePreset.Ellipse || preset == WindowDancePreset.ShakePer);
		public bool EnableAmplitudeVectorIf() => amplitudeIsVector && (preset == WindowDancePreset.Sway || preset == WindowDancePreset.Wrap || preset == WindowDancePreset.Ellipse || preset == WindowDancePreset.ShakePer);
		public bool EnableAngleIf() => preset == WindowDancePreset.Sway || preset == WindowDancePreset.Ellipse || (preset == WindowDancePreset.Wrap && !presetBehaviorIsKeep);
		public bool EnableFrequencyIf() => (preset == WindowDancePreset.Sway || preset == WindowDancePreset.Wrap || preset == WindowDancePreset.ShakePer) && !presetBehaviorIsKeep;
		public bool EnablePeriodIf() => preset == WindowDancePreset.ShakePer && !presetBehaviorIsKeep;
		public bool EnableSubEaseIf() => (preset == WindowDancePreset.Sway || preset == WindowDancePreset.ShakePer) && !presetBehaviorIsKeep;
		public bool EnableEaseTypeIf() => preset == WindowDancePreset.Sway && !presetBehaviorIsKeep;
		#endregion Property Functions
		public override void Decode(Dictionary<string, object> dict) {
			base.Decode(dict);
			int version = RDLevelData.current.settings.version;
			// Upgrade path for levels saved before version 56.
			if (version < 56) {
				// When the legacy usePosition key is present, the behaviour is forced to Reset,
				// and a value of No clears the position to Float2.empty.
				if (dict.ContainsKey("usePosition")) {
					samePresetBehavior = SamePresetBehavior.Reset;
					if (RDUtils.ParseEnum<PositionType>((dict["usePosition"] as string), PositionType.New) == PositionType.No) {
						position = Float2.empty;
					}
				}

				// Nullable arithmetic leaves a null angle null. Otherwise the old angle maps to 90
				// minus itself mod 360: 0 becomes 90, and 450 becomes 0.
				angle = 90f - angle % 360f;

				switch (preset) {
				case WindowDancePreset.Wrap:
					// Doubles the Wrap amplitudes (10 becomes 20); a null scalar stays null.
					amplitude *= 2;
					amplitudeVector *= 2;
					break;
				case WindowDancePreset.Sway:
					subEase = ease;
					// The old easing duration becomes a frequency: 2 beats gives 0.5 per beat.
					// Zero is kept as zero so there is no division by zero.
					frequency = easingDuration == 0 ? easingDuration : 1 / easingDuration;
					break;
				case WindowDancePreset.ShakePer:
					subEase = ease;
					// Order matters here. The old period is read into frequency before it is
					// overwritten: 0.25 gives 4, and the 0.001 floor caps the result at 1000. The
					// old easingDuration then becomes the period, and easingDuration is zeroed.
					frequency = 1 / Mathf.Max(period, 0.001f);
					period = easingDuration;
					easingDuration = 0;
					break;
				}
			}
			// Ellipse speed is rescaled for levels before version 63, so 0.5 becomes 50; this
			// matches the division by 100 in Run.
			if (version < 63 && preset == WindowDancePreset.Ellipse) {
				speed *= 100f;
			}
		}

		public override void Run() {
			// Nothing is scheduled when there is no choreographer.
			if (game.windowChoreographer is null) return;
			RunOnBeat(() => {
				var dancer = game.windowChoreographer.dancers[window];
				// The scalar amplitude is applied to both axes. When it is off (null), the
				// amplitude is zero.
				var amplitudeVal = amplitudeIsVector ? amplitudeVector : (amplitude is float val) ? Float2.one * val : Float2.zero;
				// Move always uses Keep, whatever samePresetBehavior holds.
				var setBehavior = preset == WindowDancePreset.Move ? SamePresetBehavior.Keep : samePresetBehavior;
				// Percent per beat becomes a fraction divided by the crotchet. For example, speed
				// 50 with a crotchet of 0.5 gives 0.5 / 0.5 = 1.
				float speedVal = speed / 100f / conductor.unscaledCrotchet;
				// easingDuration and period are both converted from beats to time by the
				// conductor, measured from beat - 1.
				float amplitudeDuration = conductor.DurationBeatsToTime(beat - 1, easingDuration, false);
				float frequencyVal = frequency / conductor.unscaledCrotchet;
				float periodVal = conductor.DurationBeatsToTime(beat - 1, period, false);
				// Position and amplitude percentages become fractions (50 becomes 0.5), and unused
				// axes become 0. A null angle becomes 0 radians.
				var presetInfo = new WindowDancePresetInfo {
					preset = preset,
					samePresetBehavior = setBehavior,
					pos = new Vector2(position.xUsed ? (position.x / 100f) : 0, position.yUsed ? (position.y / 100f) : 0),
					speed = speedVal,
					amplitude = new Vector2(amplitudeVal.xUsed ? amplitudeVal.x / 100 : 0, amplitudeVal.yUsed ? amplitudeVal.y / 100 : 0),
					angle = (angle is float val2 ? val2 * Mathf.Deg2Rad : 0),
					frequency = frequencyVal,
					period = periodVal,
					easeType = easeType,
					subEase = subEase,
					easeDur = amplitudeDuration,
					ease = ease
				};
				// The flags tell the dancer which position, angle and amplitude components are
				// really set. For a scalar amplitude, both amplitude flags follow whether
				// amplitude is non-null.
				dancer.ChangePreset(
					presetInfo,
					position.xUsed,
					position.yUsed,
					angle != null,
					!amplitudeIsVector ? amplitude != null : amplitudeVal.xUsed,
					!amplitudeIsVector ? amplitude != null : amplitudeVal.yUsed
				);
				// Only Move honours the chosen reference. SetPivot is skipped only when the
				// reference is Window and the dancer is already in center mode; otherwise the
				// pivot moves to (0.5, 0.5) over the easing time.
				var finalReference = preset != WindowDancePreset.Move ? ReferenceType.Window : reference;
				if (finalReference != ReferenceType.Window || !dancer.pivotIsInCenterMode) {
					dancer.SetPivot(Float2.one * 0.5f, finalReference, finalReference, amplitudeDuration, ease);
				}
				// Applied after ChangePreset and SetPivot, so the dancer sees both.
				dancer.UpdatePreset();
				game.windowDanceEventCalled = true;
			});
		}

		/// <summary>
		/// Each optional tooltip line is added under the same predicate that enables its inspector
		/// field. Amplitude is also skipped when it is null.
		/// </summary>
		public override string GetTooltipText() {
			List<string> strings = new () { RDString.GetEnumValue(preset) };
			if (position.xUsed || position.yUsed) {
				strings.Add($"{RDString.Get("editor.NewWindowDance.position")} {position}");
			}
			if (EnableSpeedIf()) {
				strings.Add($"{RDString.Get("editor.NewWindowDance.speed")} {speed}{RDString.Get("editor.%/beat")}");
			}
			if (amplitude != null && EnableAmplitudeIf()) {
				strings.Add($"{RDString.Get("editor.NewWindowDance.amplitude")} {amplitude}%");
			}
			if (EnableFrequencyIf()) {
				strings.Add($"{RDString.Get("editor.NewWindowDance.frequency")} {frequency}{RDString.Get("editor./beat")}");
			}
			return string.Join('\n', strings);
		}
	}
}
