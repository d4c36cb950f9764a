/*
 * Changes one row's visibility at the event's bar and beat. Decode turns the boolean "show" of
 * levels before version 17 into a RowVisibilityMode name. Run maps the mode and transition onto a
 * Show or Hide call on the row's entity. Rows and strips are repositioned only when the row moves
 * between hidden and not hidden. The tooltip lists row, mode and transition on separate lines.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rowsUsage = RoomsUsage.NotUsed, hasAdvancedProperties = true, canExecuteOnDJBeat = true)]
    public class LevelEvent_HideRow : LevelEvent_Base
    {
        [Property("", EditorStringTable.Name, EditorStringKey.Visibility)] public RowVisibilityMode show { get; set; } = RowVisibilityMode.Hidden;
        [Property("transition"), ToggleGroup(newLine: true, width: 14)] public TransitionType transitionType { get; set; } = TransitionType.Smooth;

        public override void Decode(Dictionary<string, object> dict)
        {
            if (RDLevelData.current.settings.version < 17)
            {
                // For example, a stored true becomes "Visible" and false becomes "Hidden".
                dict["show"] = RDEditorUtils.DecodeBool(dict["show"]) ? RowVisibilityMode.Visible.ToString() : RowVisibilityMode.Hidden.ToString();
            }
            base.Decode(dict);
        }
        
        public override void Run()
        {
            RunOnBeat(delegate
            {
                // The event logs and stops when the row is past the level's rows or the level data
                // has no rows. After this check, the clamp only guards against a negative row.
                if (row >= level.rows.Length || RDLevelData.current.rows.Count == 0)
                {
                    RDTools.RDClassDll.printem($"{row} >= {level.rows.Length}, {RDLevelData.current.rows.Count} == 0");
                    return;
                }
                // The clamp writes back into the event's row field, so the adjusted value
                // persists.
                row = Mathf.Clamp(row, 0, RDLevelData.current.rows.Count - 1);
                RowEntity ent = LevelEvent_Base.level.rows[row].ent;
                // Visibility before the change, compared with visible2 afterwards to detect a
                // flip.
                bool visible = ent.appearance != RowVisibilityMode.Hidden;
                bool animated = transitionType != TransitionType.Instant;
                if (show == RowVisibilityMode.Visible)
                {
                    // When showing, Smooth maps to InstantWithEffects, Full to FullAnimation and
                    // Instant to InstantNoEffects.
                    ShowAnimationType showAnimationType = ShowAnimationType.InstantWithEffects;
                    if (transitionType == TransitionType.Full)
                    {
                        showAnimationType = ShowAnimationType.FullAnimation;
                    }
                    else if (transitionType == TransitionType.Instant)
                    {
                        showAnimationType = ShowAnimationType.InstantNoEffects;
                    }
                    ent.Show(showAnimationType, false, true);
                }
                else if (show == RowVisibilityMode.OnlyRow)
                {
                    // For OnlyRow, Smooth and Full both animate fully, and Instant becomes
                    // InstantWithEffects.
                    ent.Show(animated ? ShowAnimationType.FullAnimation : ShowAnimationType.InstantWithEffects, false, false);
                }
                else if (show == RowVisibilityMode.OnlyCharacter)
                {
                    ent.Hide(true, animated);
                    // The character is set visible after Hide, so the row stays hidden while its
                    // character shows.
                    ent.character.visible = true;
                }
                else
                {
                    ent.Hide(false, animated);
                }
                bool visible2 = ent.appearance != RowVisibilityMode.Hidden;
                if (visible != visible2)
                {
                    // Layout and reflection updates run only on a change between hidden and not
                    // hidden. If the row became visible, rowReflectionsJumping is on and the row
                    // has a reflection, that reflection's updateOriginY is also set.
                    game.RepositionRowsAndStrips(false);
                    if (visible2 && scnGame.instance.currentLevel.rowReflectionsJumping && ent.row.reflection != null)
                    {
                        ent.row.reflection.updateOriginY = true;
                    }
                }
            }, false);
        }
        
        public override string GetTooltipText()
        {
            // Returns an empty tooltip when the editor has no row data or the row is out of range.
            if (editor.rowsData == null || editor.rowsData.Count == 0 || row >= editor.rowsData.Count)
            {
                return string.Empty;
            }

            string rowString = editor.rowsData[row].GetRowString(false);
            string showString = RDString.GetEnumValue(show);
            string transitionString = RDString.GetEnumValue(transitionType);
            List<string> strings = new List<string>{rowString, showString, transitionString};
            return string.Join('\n', strings);
        }
    }
}
