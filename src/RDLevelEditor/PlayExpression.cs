/*
 * The inspector panel binds the character picker to the event's row data. It keeps the expression
 * from staying empty when not replacing by writing neutral. On its beat, the event either plays
 * the expression on the row's character, or, with replace on, overwrites one of the character's
 * named animation slots and plays it only if the character was showing that slot's animation. When
 * the level's shadowRowsCopyExpressions is on, rows whose shadowOrHostID is this row play it too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RDLevelEditor;
namespace RDLevelEditor {
	public class InspectorPanel_PlayExpression : InspectorPanel {
		/// <summary>
		/// The first pass binds row data and refreshes each control. The second pass sets the None
		/// option from replace, enables the New option, and writes neutral into the event, the
		/// picker and the saved value when the expression is empty and replace is off.
		/// </summary>
		public override void UpdateUIProperties(LevelEvent_Base levelEvent) {
			LevelEvent_PlayExpression t = (LevelEvent_PlayExpression)levelEvent;
			foreach (Property property in properties) {
				if (property.name == "expression" && scnEditor.instance.rowsData.Count > 0) {
					// t.row indexes rowsData directly; the guard only checks that the list is
					// non-empty.
					LevelEvent_MakeRow levelEvent_MakeRow = scnEditor.instance.rowsData[t.row];
					PropertyControl_CharacterPicker pcp = (PropertyControl_CharacterPicker)property.control;
					pcp.SetRowData(levelEvent_MakeRow);
				}
				property.UpdateUI(levelEvent);
			}
			foreach (Property property in properties) {
				if (property.name == "expression") {
					PropertyControl_CharacterPicker pcp = (PropertyControl_CharacterPicker)property.control;
					bool replace = t.replace;
					pcp.SetNoneOption(replace);
					pcp.SetNewOption(true);
					if (RDUtils.IsNullOrEmpty(t.expression) && !replace) {
						t.expression = "neutral";
						pcp.characterPicker.SetExpression(t.expression);
						property.Save(levelEvent);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors UpdateUIProperties but saves instead of refreshing, and does not call
		/// SetNewOption.
		/// </summary>
		public override void SaveProperties(LevelEvent_Base levelEvent) {
			LevelEvent_PlayExpression t = (LevelEvent_PlayExpression)levelEvent;
			foreach (Property property in properties) {
				if (property.name == "expression" && scnEditor.instance.rowsData.Count > 0) {
					LevelEvent_MakeRow levelEvent_MakeRow = scnEditor.instance.rowsData[t.row];
					PropertyControl_CharacterPicker pcp = (PropertyControl_CharacterPicker)property.control;
					pcp.SetRowData(levelEvent_MakeRow);
				}
				property.Save(levelEvent);
			}
			foreach (Property property in properties) {
				if (property.name == "expression") {
					PropertyControl_CharacterPicker pcp = (PropertyControl_CharacterPicker)property.control;
					bool replace = t.replace;
					pcp.SetNoneOption(replace);
					if (RDUtils.IsNullOrEmpty(t.expression) && !replace) {
						t.expression = "neutral";
						pcp.characterPicker.SetExpression(t.expression);
						property.Save(levelEvent);
					}
				}
			}
		}
	}

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, 0, false)]
	public class LevelEvent_PlayExpression : LevelEvent_Base {
		#region Properties
		[JsonProperty, CharacterPicker(new Character[] { }, false, false, true, false, true, false, true, false, false)]
		public string expression { get; set; } = "neutral";
		[JsonProperty, ToggleGroup(false, null, "editor.PlayExpression.replace")]
		public bool replace { get; set; }
		[JsonProperty("target", "", null, "", false, true, "EnableTargetIf"), Dropdown(new string[] { "Neutral", "Happy", "Barely", "Missed", "Prehit", "Beep" })]
		public OverrideExpression targetExpression { get; set; }
		#endregion Properties

		/// <summary>
		/// The target slot dropdown is enabled only while replace is on.
		/// </summary>
		public bool EnableTargetIf() => replace;

		public override void Run() {
			RunOnBeat(() => {
				int len = RDLevelData.current.rows.Count;
				// With no rows nothing happens. Otherwise the clamp is written back to the event's
				// row, so row 5 with 3 rows becomes 2.
				if (len == 0) return;
				row = Mathf.Clamp(row, 0, len - 1);
				scrChar character = game.rows[row].ent.character;
				bool match = false;
				// Each case compares against the slot's old name before overwriting it.
				if (replace) {
					switch (targetExpression) {
					case OverrideExpression.Neutral:
						match = CompareWithCurrentExpression(character, character.neutralAnimName);
						character.neutralAnimName = expression;
						break;
					case OverrideExpression.Happy:
						match = CompareWithCurrentExpression(character, character.happyAnimName);
						character.happyAnimName = expression;
						break;
					case OverrideExpression.Barely:
						match = CompareWithCurrentExpression(character, character.barelyAnimName);
						character.barelyAnimName = expression;
						break;
					case OverrideExpression.Missed:
						match = CompareWithCurrentExpression(character, character.missedAnimName);
						character.missedAnimName = expression;
						break;
					case OverrideExpression.Prehit:
						match = CompareWithCurrentExpression(character, character.prehitAnimName);
						character.prehitAnimName = expression;
						break;
					case OverrideExpression.Beep:
						match = CompareWithCurrentExpression(character, character.beepAnimName);
						character.beepAnimName = expression;
						break;
					}
				}
				// Plays when not replacing, or when the character was showing the slot that was
				// just replaced.
				if (!replace || match) {
					if (character.character == Character.Boy) {
						// For Boy, whaat is swapped for surprised, and this also changes the
						// event's stored expression.
						if (expression == "whaat") {
							expression = "surprised";
						}
					}
					character.PlayExpression(expression, true, false, 1, true, 0);
					// The error is only logged; the copy loop still runs over all other rows
					// hosted by this row.
					if (game.currentLevel.shadowRowsCopyExpressions) {
						if (game.shadowRowStyle == ShadowRowStyle.None) {
							Debug.LogError("Can't use this shadow row style here!");
						}
						for (int rindex = 0; rindex < game.rows.Length; rindex++) {
							if (rindex != row) {
								Row row_ = game.rows[rindex];
								if (row_.shadowOrHostID == row) {
									row_.ent.character.PlayExpression(expression, true, false, 1, true, 0);
								}
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Custom characters compare the current clip name, giving false when there is no custom
		/// animation or clip; other characters use IsCurrentExpression.
		/// </summary>
		private bool CompareWithCurrentExpression(scrChar character, string expression) => character.character == Character.Custom ? (character.customAnimation == null || character.customAnimation.currentClip is null ? false : character.customAnimation.currentClip.name == expression) : character.IsCurrentExpression(expression);

		public override string GetTooltipText() {
			// Returns an empty tooltip when there are no rows or the row is out of range.
			if (editor.rowsData == null || editor.rowsData.Count == 0 || row >= editor.rowsData.Count) {
				return string.Empty;
			}
			string rowStr = editor.rowsData[row].GetRowString();
			List<string> lines = new() { rowStr };
			string expr = RDString.GetWithCheck("editor.expression." + expression, out bool found);
			string exprStr = found ? expr : expression;
			// With replace on, the tooltip reads "target -> expression".
			if (replace) {
				string target = RDString.GetEnumValue(targetExpression);
				lines.Add(string.Join(" -> ", new[] { target, exprStr }));
			} else {
				lines.Add(exprStr);
			}
			return string.Join('\n', lines);
		}
	}
}
