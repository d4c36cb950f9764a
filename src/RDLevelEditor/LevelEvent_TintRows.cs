/*
 * Tints and decorates level rows on the event's beat: border glow, tint, opacity, a row effect and
 * a heart type, each applied to a row entity and its player box alike. Run resolves the nullable
 * color settings once into colors or null and hands them to TintRow, which tweens each property
 * and, for a single chosen row, repeats on its linked shadow or host row. With row -1 it walks
 * every row in the selected rooms, so UpdateRoomsUsage switches the event's rooms usage to match
 * after loading. Decode folds separate opacity percentages into color alpha where it can and fills
 * defaults for files below settings version 66.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -1, false)]
	public class LevelEvent_TintRows : LevelEvent_Base, IDurationHaver
	{
		/// <summary>
		/// Hides the base duration; TintRow converts this beat count to seconds, counting from beat
		/// - 1.
		/// </summary>
		[JsonProperty("", "", null, "")]
		[InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, characterLimit: 40)]
		[FloatInfo(0f, float.PositiveInfinity)]
		public new float duration { get; set; }
		[JsonProperty("", "", null, "")]
		[ToggleGroup(true)]
		public BorderType? border { get; set; } = BorderType.None;
		public bool EnableBorderColorIf()
		{
			if (!border.HasValue)
				return false;
			var colorTarget = border.Value;
			return colorTarget != BorderType.None;
		}
		[JsonProperty("", "", null, "", false, true, "EnableBorderColorIf")]
		[ColorInfo(true)]
		public ColorOrPalette borderColor { get; set; } = Color.white;
		/// <summary>
		/// Separate border opacity percentage, multiplied into the border alpha by GetTintColor;
		/// its field shows only when a border is active and the value is not 100, the state Decode
		/// leaves when it cannot fold it into borderColor.
		/// </summary>
		[JsonProperty("", "", null, "", false, true, "EnableBorderOpacityIf")]
		[InputField("%", UnityEngine.UI.InputField.LineType.SingleLine, characterLimit: 40)]
		public int borderOpacity { get; set; } = 100;
		public bool EnableBorderOpacityIf()
		{
			return EnableBorderColorIf() && borderOpacity != 100;
		}
		[JsonProperty("", "", null, "", false, true, "EnableBorderColorIf")]
		[Off]
		public bool? borderPulse { get; set; } = true;
		public bool EnableBorderPulseIf() => EnableBorderColorIf() && borderPulse.GetValueOrDefault();
		[JsonProperty("", "", null, "", false, true, "EnableBorderPulseIf")]
		public float borderPulseMin { get; set; } = 0.1f;
		[JsonProperty("", "", null, "", false, true, "EnableBorderPulseIf")]
		public float borderPulseMax { get; set; } = 1f;

		[JsonProperty("", "", null, "")]
		public bool? tint { get; set; } = false;
		public bool EnableTintColorIf() => tint == true;
		[JsonProperty("", "", null, "", false, true, "EnableTintColorIf")]
		[ColorInfo(true)]
		public ColorOrPalette tintColor { get; set; } = Color.white;
		/// <summary>
		/// Separate tint opacity percentage, handled the same way as borderOpacity but tied to the
		/// tint toggle.
		/// </summary>
		[JsonProperty("", "", null, "", false, true, "EnableTintOpacityIf")]
		[InputField("%", UnityEngine.UI.InputField.LineType.SingleLine, characterLimit: 40)]
		public int tintOpacity { get; set; } = 100;
		public bool EnableTintOpacityIf()
		{
			return EnableTintColorIf() && tintOpacity != 100;
		}

		[JsonProperty("", "", null, "")]
		[IntInfo(0, 100)]
		[SliderAlpha(useTextbox: false)]
		public int? opacity { get; set; } = 100;

		[JsonProperty("", "", null, "")]
		public Ease ease { get; set; } = Ease.Linear;

		/// <summary>
		/// A null effect leaves the row's current effect alone, since TintRow only calls SetEffect
		/// when it has a value.
		/// </summary>
		[JsonProperty("", "", null, "")]
		[Off]
		[Dropdown(new[] { "None", "Electric" })]
		public RowEffect? effect { get; set; } = RowEffect.None;
		[JsonProperty("", "", "editor.PlaySound.sound", "", false, true, "EnableEffectSoundIf")]
		[Checkbox]
		public bool effectSound { get; set; } = true;
		public bool EnableEffectSoundIf() => effect == RowEffect.Electric;
		/// <summary>
		/// A null heart leaves the row's heart unchanged; heartTransition is passed to SetHeart
		/// only when a heart is set.
		/// </summary>
		[JsonProperty("", "", "editor.MoveRow.Heart", "")]
		[Dropdown]
		[Off]
		public RDHeartType? heart { get; set; } = RDHeartType.Default;
		[JsonProperty("", "", null, "", false, true, "EnableHeartTransitionIf")]
		[Checkbox]
		public bool heartTransition { get; set; } = true;
		public bool EnableHeartTransitionIf() => heart != null;

		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);

			// Reconstruct color opacities
			if (dict.ContainsKey(nameof(borderOpacity)))
			{
				int opacity = Convert.ToInt32(dict[nameof(borderOpacity)]);
				// A percentage is folded into the color's alpha only if it lies in 0..100 and the
				// color is still fully opaque: 40 with opaque white gives alpha 0.4 and
				// borderOpacity resets to 100. Otherwise it stays separate and GetTintColor
				// applies it at run time.
				if (opacity is >= 0 and <= 100 && borderColor.ToColor().a == 1f)
				{
					borderColor = borderColor.WithAlpha(opacity / 100f);
					borderOpacity = 100;
				}
			}
			// Same folding for the tint opacity, against tintColor.
			if (dict.ContainsKey(nameof(tintOpacity)))
			{
				int opacity = Convert.ToInt32(dict[nameof(tintOpacity)]);
				if (opacity is >= 0 and <= 100 && tintColor.ToColor().a == 1f)
				{
					tintColor = tintColor.WithAlpha(opacity / 100f);
					tintOpacity = 100;
				}
			}

			if (RDLevelData.current.settings.version < 54)
				room = 4;

			// Convert old data to new
			if (RDLevelData.current.settings.version < 66)
			{
				if (!dict.ContainsKey(nameof(border)))
					border = BorderType.None;
				if (!dict.ContainsKey(nameof(tint)))
					tint = false;
				if (!dict.ContainsKey(nameof(opacity)))
					opacity = 100;
				if (!dict.ContainsKey(nameof(effect)))
					effect = RowEffect.None;
			}

			// Runs after base.Decode so the loaded row value decides the rooms usage.
			UpdateRoomsUsage();
		}

		public void UpdateRoomsUsage()
		{
			// Allow events apply to all rows including the ones in other rooms if the "Row" is set to All Rows
			var roomsUsage = row == -1 ? RoomsUsage.Many : RoomsUsage.NotUsed;

			this.roomsUsage = roomsUsage;
			// Called right after roomsUsage changes so the stored room selection is brought in
			// line with the new usage.
			SanitizeRoomsData();
		}

		public override void RunPrebar()
		{
			// Only Electric has a prebar action: with effectSound on it schedules the cue sound at
			// the event's beat; None or a null effect schedules nothing.
			if (effect != null)
			{
				switch (effect.Value)
				{
					// Electric Buzz
					case RowEffect.Electric:
						if (effectSound)
							conductor.PlayBeatInCrotchets("sndInsomniacVirusCue", beat - 1, 1, RDUtils.GetMixerGroup("ElectricCues"), 1, 0);
						break;
				}
			}
		}

		/// <summary>
		/// Scales alpha by a 0..100 percentage, so alpha 0.8 with opacity 50 gives 0.4; col.a is a
		/// float, so the product keeps its fraction. When shouldColor is false the result is clear,
		/// which fades that part of the row out.
		/// </summary>
		public static Color GetTintColor(Color col, int opacity, bool shouldColor) => 
			shouldColor ? col.WithAlpha(col.a * opacity / 100) : Color.clear;

		public override void Run()
		{
			RunOnBeat(() =>
			{
				// A null border or tint yields null, which TintRow reads as "leave this property
				// alone"; BorderType.None or tint false yields clear.
				Color? borderColorV = border is BorderType colorTarget ? GetTintColor(borderColor.ToColor(), borderOpacity, colorTarget != BorderType.None) : null;
				Color? tintColorV = tint is bool tintTarget ? GetTintColor(tintColor.ToColor(), tintOpacity, tintTarget) : null;

				// Apply tint
				if (row == -1) // All rows
				{
					foreach (var prop in game.rows)
					{
						// room -1 bypasses the rooms filter; otherwise only rows whose room is
						// listed in rooms are tinted. isShadow is false here because every row is
						// already visited once, while a single chosen row is passed with true.
						if (room == -1 || Array.IndexOf(rooms, prop.room) != -1)
							TintRow(prop, false, borderColorV, tintColorV);
					}
				}
				else
					TintRow(game.rows[row], true, borderColorV, tintColorV);
			});
		}
		/// <summary>
		/// With isShadow true it recurses once into the row at shadowOrHostID with isShadow false,
		/// so the chain stops after one step. A null entity skips all visuals, but the linked row
		/// is still processed.
		/// </summary>
		private void TintRow(Row prop, bool isShadow, Color? borderColor, Color? tintColor)
		{
			// Get row entity
			RowEntity entity = prop.ent;
			if (entity != null)
			{
				float durationSeconds = conductor.DurationBeatsToTime(beat - 1, duration);

				// Effect and heart are applied whenever set, independent of the color settings.
				if (effect != null)
					entity.SetEffect(effect.Value);

				if (heart != null)
					entity.SetHeart(heart.Value, heartTransition);

				// Apply border color
				if (borderColor != null)
				{
					// Entity and player box get the same border type and tween so both stay in
					// step.
					entity.SetBorderType(border == BorderType.Outline);
					entity.playerBox.SetBorderType(border == BorderType.Outline);
					entity.TweenBorder(borderColor.Value, durationSeconds, ease);
					entity.playerBox.TweenBorder(borderColor.Value, durationSeconds, ease);

					 // Set alpha tracker
					if (border != BorderType.None)
					{
						// With a positive duration, lastGlowColor follows the entity's live shader
						// border color on each tween update; with zero duration it is set straight
						// to the target color.
						if (durationSeconds > 0)
							entity.borderColorTween.OnUpdate(() =>
						{
                            entity.playerBox.lastGlowColor = entity.shaderData.borderColor;
                        });
                        else
                            entity.playerBox.lastGlowColor = borderColor.Value;

                        // A null borderPulse keeps any existing pulse tracker; true replaces it
                        // with one that writes the pulsing color to both the entity and the player
                        // box; false only deletes it.
                        if (borderPulse != null)
						{
							if ((bool)entity.borderGlowTracker)
								entity.borderGlowTracker.Delete();

							if (borderPulse.Value)
							{
								entity.borderGlowTracker = scrVolumeTracker.CreateAlphaTracker(
									() => entity.shaderData.borderColor,
									col =>
									{
										entity.shaderData.borderColor = col;
										entity.playerBox.shaderData.borderColor = col;
									},
									borderPulseMin, borderPulseMax, borderColor.Value.a);
							}
						}
					}
					else
					{
                        // Border None clears lastGlowColor and stops any pulse, matching the fade
                        // to clear tweened above.
                        entity.playerBox.lastGlowColor = Color.clear;
                        if ((bool)entity.borderGlowTracker)
							entity.borderGlowTracker.Delete();
					}
				}

				// Apply tint color
				if (tintColor != null)
				{
					entity.TweenTint(tintColor.Value, durationSeconds, ease);
					entity.playerBox.TweenTint(tintColor.Value, durationSeconds, ease);
				}

				// Apply opacity
				if (opacity != null)
				{
					// Opacity percent becomes a 0..1 value, so 60 tweens both targets to 0.6.
					entity.TweenOpacity(opacity.Value / 100f, durationSeconds, ease);
					entity.playerBox.TweenOpacity(opacity.Value / 100f, durationSeconds, ease);
				}
			}

			// Continue to apply tint to shadow row
			if (isShadow && prop.shadowOrHostID != -1)
				TintRow(game.rows[prop.shadowOrHostID], false, borderColor, tintColor);
		}

		public override string GetTooltipText()
		{
			List<string> lines = new List<string>();

			// Any out-of-range row, including -1, is labeled as all rows.
			if (row < 0 || row >= editor.rowsData.Count)
				lines.Add(RDString.Get("editor.TintRows.rows.allRows"));
			else
			{
				var rowData = editor.rowsData[row];
				lines.Add(rowData.GetRowString());
			}

			if (effect is RowEffect effectValue)
			{
				// An effect of None is left out of the tooltip.
				if (effect != null && effect != RowEffect.None)
					lines.Add(RDString.GetEnumValue(effectValue));
			}

			if (heart is RDHeartType heartValue)
				lines.Add(RDString.Get("editor.MoveRow.Heart") + ": " + RDString.GetEnumValue(heartValue));

			return string.Join('\n', lines);
		}
	}
}
