/*
 * Level event that, on its beat, moves, scales, rotates and re-pivots a row entity, either the
 * whole row or only its character or heart container, using DOTween tweens. Run resolves the row
 * entity and, for whole-row moves, sets the entity's customPosition flag and asks the room to
 * reposition rows. SetMovingTweens then converts beat lengths to seconds, picks an ease and starts
 * one tween per axis. Each tween is kept in a per-target slot on the entity through the Kill/Set
 * helper pairs, so a later event first kills the tween it replaces. The Enable...If predicates
 * named in the JsonProperty attributes decide which inspector fields are editable.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar)]
	public class LevelEvent_MoveRow : LevelEvent_Base, IDurationHaver
	{
		[JsonProperty("", "", null, "", false, true, "EnableCustomPositionIf"), ToggleGroup]
		public bool customPosition { get; set; } = true;
		[JsonProperty("target"), ToggleGroup]
		public MoveRowTarget rowTarget { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableIfCustomPosition"), ExpPositionPicker(true)]
		public FloatExpression2? rowPosition { get; set; } = new FloatExpression2(50f, 50f);

		[JsonProperty("", "", null, "", false, true, "EnableIfCustomPosition"), Off]
		public FloatExpression2? scale { get; set; } = new FloatExpression2(1f, 1f);

		[JsonProperty("", "", null, "", false, true, "EnableIfCustomPosition"), Off, InputField("°")]
		public FloatExpression? angle { get; set; } = new FloatExpression(0f);

		[JsonProperty("", "", null, "", false, true, "EnablePivotIf"), Off, SliderPercent]
		public float? pivot { get; set; } = 0f;

		[JsonProperty("", "", null, "", false, true, "EnableIfCustomPosition"), InputField("beats")]
		public float duration { get; set; } = 1f;

		[JsonProperty("", "", null, "", false, true, "EnableEaseIf")]
		public Ease ease { get; set; } = Ease.Linear;

		[JsonProperty("", "", null, "", false, true, "EnableAccelerationIf"), Off, InputField("beats"), FloatInfo(0f, float.PositiveInfinity)]
		public float? accelerationDuration { get; set; } = 0f;

		[JsonProperty("", "", null, "", false, true, "EnableDecelerationIf"), Off, InputField("beats"), FloatInfo(0f, float.PositiveInfinity)]
		public float? decelerationDuration { get; set; } = 0f;

		[JsonProperty("", "", null, "", false, true, "EnableOffDescriptionIf"), Description("editor.MoveRow.offDescription", 28, 16, TextAnchor.MiddleCenter)]
		public bool offDescription => false;

		/// <summary>
		/// The customPosition toggle is only offered when the whole row is targeted.
		/// </summary>
		public bool EnableCustomPositionIf()
		{
			return rowTarget == MoveRowTarget.WholeRow;
		}

		public bool EnablePivotIf()
		{
			return EnableIfCustomPosition() && rowTarget == MoveRowTarget.WholeRow;
		}

		/// <summary>
		/// True when the transform fields apply: either custom positioning is on, or the target is
		/// the character or heart, which always move by their own values.
		/// </summary>
		public bool EnableIfCustomPosition()
		{
			return customPosition || !EnableCustomPositionIf();
		}

		/// <summary>
		/// The fixed ease curve only applies while no acceleration duration is set; once one is
		/// set, SetMovingTweens builds a velocity-based curve instead.
		/// </summary>
		public bool EnableEaseIf()
		{
			if (EnableIfCustomPosition())
				return !accelerationDuration.HasValue;
			return false;
		}

		public bool EnableOffDescriptionIf()
		{
			return !EnableIfCustomPosition();
		}

		public bool EnableAccelerationIf()
		{
			return EnableIfCustomPosition();
		}

		/// <summary>
		/// A deceleration duration is only editable after an acceleration duration is set; if it
		/// stays null, SetMovingTweens reuses the acceleration value.
		/// </summary>
		public bool EnableDecelerationIf()
		{
			if (EnableIfCustomPosition())
				return accelerationDuration.HasValue;
			return false;
		}

		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);
			// Levels whose settings version is below 25 are treated as using custom positioning,
			// whatever value was decoded.
			if (RDLevelData.current.settings.version < 25)
				customPosition = true;
		}

		public override void Run()
		{
			RunOnBeat((Action)delegate
			{
				// Nothing happens if the row has no entity.
				RowEntity ent = level.rows[row].ent;
				if (!(ent == null))
				{
					if (rowTarget == MoveRowTarget.WholeRow)
					{
						// When the row switches from automatic layout to custom positioning, the
						// running layout position tweens are killed so they stop moving the row
						// while the new tweens run.
						if (!ent.customPosition && customPosition)
						{
							ent.positionTweenX.Kill();
							ent.positionTweenY.Kill();
						}
						ent.customPosition = customPosition;
						if (customPosition)
							SetMovingTweens(ent);
						// Runs after the flag change in both directions, so turning customPosition
						// off hands the row back to the room's layout.
						vfx.rooms[room].RepositionRowsAndStrips();
					}
					else
					{
						// Character and heart moves ignore customPosition and always tween.
						SetMovingTweens(ent);
					}
					// For near-instant moves of 0.001 beats or less of the row or character, while
					// reflections jump, the reflection is flagged to refresh its origin Y.
					if ((rowTarget == MoveRowTarget.WholeRow || rowTarget == MoveRowTarget.Character) && scnGame.instance.currentLevel.rowReflectionsJumping && ent.row.reflection != null && duration <= 0.001f)
						ent.row.reflection.updateOriginY = true;
				}
			});
		}

		private void SetMovingTweens(RowEntity ent)
		{
			// Converts the length in beats to seconds through the conductor, measured from beat -
			// 1f. This local shadows the duration property for the rest of the method.
			float duration = conductor.DurationBeatsToTime(beat - 1f, this.duration);
			EaseFunction easeFunc = null;
			// With an acceleration duration set, a null deceleration duration falls back to the
			// acceleration one. If both are zero, the ease property itself is set to Linear, which
			// rotation and pivot tweens below then also use. Otherwise a zero deceleration becomes
			// 0.001, because without a deceleration phase VelocityBasedEase returns 0 once
			// progress reaches the end.
			if (accelerationDuration.HasValue)
			{
				float accelerationDuration = conductor.DurationBeatsToTime(beat - 1f, this.accelerationDuration.Value);
				float decelerationDuration = this.decelerationDuration.HasValue ? conductor.DurationBeatsToTime(beat - 1f, this.decelerationDuration.Value) : accelerationDuration;
				if (accelerationDuration == 0f && decelerationDuration == 0f)
					ease = Ease.Linear;
				else
					easeFunc = VelocityBasedEase(accelerationDuration, (decelerationDuration == 0f) ? 0.001f : decelerationDuration);
			}
			Transform transform;
			// Position tweens move this transform's local position; any other enum value throws.
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					transform = ent.transform;
					break;
				case MoveRowTarget.Character:
					transform = ent.characterContainer;
					break;
				case MoveRowTarget.Heart:
					transform = ent.heartContainer;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			if (rowPosition != null)
			{
				// Unbox resolves each expression against the level. A null component leaves that
				// axis untouched, and its running tween keeps going.
				var (num, num2) = rowPosition.Value.Unbox(level);
				if (num.HasValue)
				{
					// The previous tween on this axis and target is killed first so two tweens
					// never drive the same value; the new one is then stored in its place.
					KillXTween(ent);
					// Position is a percentage of the screen space: if RDWidth were 400, an x of
					// 25 gives a local x of 100.
					float value = vfx.RDWidth * num.Value / 100f;
					var tween = transform.DOLocalMoveX(value, duration);
					if (easeFunc != null)
						tween.SetEase(easeFunc);
					else
						tween.SetEase(ease);
					tween.Done();
					SetXTween(ent, tween);
				}
				if (num2.HasValue)
				{
					KillYTween(ent);
					float value2 = vfx.RDHeight * num2.Value / 100f;
					var tween2 = transform.DOLocalMoveY(value2, duration);
					if (easeFunc != null)
						tween2.SetEase(easeFunc);
					else
						tween2.SetEase(ease);
					tween2.Done();
					SetYTween(ent, tween2);
				}
			}
			if (angle != null)
			{
				float? num3 = angle.Value.Unbox(level);
				if (num3.HasValue)
				{
					float value3 = num3.Value;
					// Rotation is handed to the entity and always receives the ease property,
					// never the velocity-based curve.
					ent.Rotate(value3, duration, ease, rowTarget);
				}
			}
			if (scale != null)
			{
				var (num4, num5) = scale.Value.Unbox(level);
				// For the character, scale goes to the character's own transform rather than the
				// container that position tweens move.
				if (rowTarget == MoveRowTarget.Character)
					transform = ent.character.transform;
				if (num4.HasValue)
				{
					KillScaleTweenX(ent);
					var tween3 = transform.DOScaleX(num4.Value, duration);
					if (easeFunc != null)
						tween3.SetEase(easeFunc);
					else
						tween3.SetEase(ease);
					tween3.Done();
					SetScaleTweenX(ent, tween3);
				}
				if (num5.HasValue)
				{
					KillScaleTweenY(ent);
					var tween4 = transform.DOScaleY(num5.Value, duration);
					if (easeFunc != null)
						tween4.SetEase(easeFunc);
					else
						tween4.SetEase(ease);
					tween4.Done();
					SetScaleTweenY(ent, tween4);
				}
			}
			if (pivot != null)
			{
				float value4 = pivot.Value;
				// Pivot is only tweened for the whole row; the tween is kept in pivotTweenX and
				// drives ent.pivot through a getter and setter pair.
				if (rowTarget == MoveRowTarget.WholeRow)
				{
					ent.pivotTweenX?.Kill();
					ent.pivotTweenX = DOTween.To(() => ent.pivot, delegate (float x)
					{
						ent.pivot = x;
					}, value4, duration).SetEase(ease).Done();
				}
			}
		}

		/// <summary>
		/// Kills the running X-position tween for the current target, if any. The Kill/Set pairs
		/// below share one mapping: WholeRow uses the plain slots, Character the char slots and
		/// Heart the heart slots.
		/// </summary>
		private void KillXTween(RowEntity ent)
		{
			Tween obj;
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					obj = ent.positionTweenX;
					break;
				case MoveRowTarget.Character:
					obj = ent.charPositionTweenX;
					break;
				case MoveRowTarget.Heart:
					obj = ent.heartPositionTweenX;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			Tween tween = obj;
			tween?.Kill();
		}

		/// <summary>
		/// Stores the tween in the X slot matching the target so the next event for that target can
		/// kill it.
		/// </summary>
		private void SetXTween(RowEntity ent, Tween tween)
		{
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					ent.positionTweenX = tween;
					break;
				case MoveRowTarget.Character:
					ent.charPositionTweenX = tween;
					break;
				case MoveRowTarget.Heart:
					ent.heartPositionTweenX = tween;
					break;
				default:
					throw new ArgumentOutOfRangeException("rowTarget", rowTarget, null);
			}
		}

		private void KillYTween(RowEntity ent)
		{
			Tween obj;
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					obj = ent.positionTweenY;
					break;
				case MoveRowTarget.Character:
					obj = ent.charPositionTweenY;
					break;
				case MoveRowTarget.Heart:
					obj = ent.heartPositionTweenY;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			Tween tween = obj;
			tween?.Kill();
		}

		private void SetYTween(RowEntity ent, Tween tween)
		{
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					ent.positionTweenY = tween;
					break;
				case MoveRowTarget.Character:
					ent.charPositionTweenY = tween;
					break;
				case MoveRowTarget.Heart:
					ent.heartPositionTweenY = tween;
					break;
				default:
					throw new ArgumentOutOfRangeException("rowTarget", rowTarget, null);
			}
		}

		private void KillScaleTweenX(RowEntity ent)
		{
			Tween obj;
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					obj = ent.scaleTweenX;
					break;
				case MoveRowTarget.Character:
					obj = ent.charScaleTweenX;
					break;
				case MoveRowTarget.Heart:
					obj = ent.heartScaleTweenX;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			Tween tween = obj;
			tween?.Kill();
		}

		private void SetScaleTweenX(RowEntity ent, Tween tween)
		{
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					ent.scaleTweenX = tween;
					break;
				case MoveRowTarget.Character:
					ent.charScaleTweenX = tween;
					break;
				case MoveRowTarget.Heart:
					ent.heartScaleTweenX = tween;
					break;
				default:
					throw new ArgumentOutOfRangeException("rowTarget", rowTarget, null);
			}
		}

		private void KillScaleTweenY(RowEntity ent)
		{
			Tween obj;
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					obj = ent.scaleTweenY;
					break;
				case MoveRowTarget.Character:
					obj = ent.charScaleTweenY;
					break;
				case MoveRowTarget.Heart:
					obj = ent.heartScaleTweenY;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			Tween tween = obj;
			tween?.Kill();
		}

		private void SetScaleTweenY(RowEntity ent, Tween tween)
		{
			switch (rowTarget)
			{
				case MoveRowTarget.WholeRow:
					ent.scaleTweenY = tween;
					break;
				case MoveRowTarget.Character:
					ent.charScaleTweenY = tween;
					break;
				case MoveRowTarget.Heart:
					ent.heartScaleTweenY = tween;
					break;
				default:
					throw new ArgumentOutOfRangeException("rowTarget", rowTarget, null);
			}
		}

		/// <summary>
		/// Builds a DOTween ease that follows a velocity profile: speed rises linearly over the
		/// acceleration time, holds, then falls linearly over the deceleration time, with the peak
		/// chosen so the distance covered is exactly 1. Both arguments are in the same units as the
		/// tween duration DOTween passes in, and each is clamped to at most the whole tween.
		/// </summary>
		public static EaseFunction VelocityBasedEase(float accelerationDuration, float decelerationDuration)
		{
			return delegate (float time, float duration, float overshoot, float period)
			{
				float num = Mathf.Clamp01(time / duration);
				float num2 = Mathf.Clamp01(accelerationDuration / duration);
				float num3 = Mathf.Clamp01(decelerationDuration / duration);
				// num2 and num3 are the acceleration and deceleration shares of the tween, and
				// num4 is the cruise share left between them.
				float num4 = 1f - num2 - num3;
				float num5 = 0f;
				if (num4 >= 0f)
				{
					// Peak speed that makes the trapezoid's area 1: with shares 0.25, 0.25 and
					// 0.5, num6 = 1 / (0.5 + 0.25) = 4/3, so progress is 1/6 at t = 0.25 and 0.5
					// at t = 0.5.
					float num6 = 1f / (num4 + 0.5f * (num2 + num3));
					if (num2 > 0f && num < num2)
						num5 = 0.5f * (num6 / num2) * num * num;
					else if (num < num2 + num4)
						num5 = 0.5f * num6 * num2 + num6 * (num - num2);
					else if (num3 > 0f)
					{
						float num7 = num - (num2 + num4);
						// Distance from the acceleration and cruise phases, plus the distance at
						// peak speed since deceleration began, minus what the linear slowdown
						// loses.
						num5 = 0.5f * num6 * num2 + num6 * num4 + num6 * num7 - 0.5f * (num6 / num3) * num7 * num7;
					}
					else
						num5 = 0f;
				}
				else
				{
					// When the two phases overlap, with shares summing above 1, they are rescaled
					// to fill the tween with no cruise, giving a triangle with peak speed 2. With
					// both shares clamped to 1, num9 = num10 = 0.5, and progress reaches 0.5 at t
					// = 0.5 and 1 at t = 1.
					float num8 = num2 + num3;
					if (num8 <= 0f)
						return num;
					float num9 = num2 / num8;
					float num10 = num3 / num8;
					const float num11 = 2f;
					if (num < num9)
						num5 = 0.5f * (2f / num9) * num * num;
					else
					{
						float num12 = num - num9;
						num5 = 0.5f * num11 * num9 + num11 * num12 - 0.5f * (2f / num10) * num12 * num12;
					}
				}
				// Clamped so rounding cannot push progress outside 0 to 1.
				return Mathf.Clamp01(num5);
			};
		}

		public override string GetTooltipText()
		{
			// Returns an empty tooltip when the row index has no editor row data.
			if (editor.rowsData == null || editor.rowsData.Count == 0 || row >= editor.rowsData.Count)
				return string.Empty;
			string text = editor.rowsData[row].GetRowString();
			// Names the target only when it is not the enum's zero value.
			if (rowTarget != 0)
				text = text + " - " + RDString.GetEnumValue(rowTarget);
			List<string> list = new List<string>
			{
				text
			};
			// Transform values are listed only when they would be applied, matching
			// EnableIfCustomPosition. Position, scale and angle appear only when their expression
			// converts to true; pivot appears whenever it is set.
			if (rowTarget != MoveRowTarget.WholeRow || customPosition)
			{
				if (rowPosition.HasValue && (bool)rowPosition.Value)
					list.Add($"{RDString.Get("editor.MoveRow.rowPosition")} {rowPosition}");
				if (scale.HasValue && (bool)scale.Value)
					list.Add($"{RDString.Get("editor.MoveRow.scale")} {scale}");
				if (angle.HasValue && (bool)angle.Value)
					list.Add($"{RDString.Get("editor.MoveRow.angle")} {angle}");
				if (pivot.HasValue)
					list.Add($"{RDString.Get("editor.MoveRow.pivot")} {pivot}");
			}
			return string.Join('\n', list);
		}
	}
}
