/*
 * Event that swaps the character on one row to a built-in character or a named custom character.
 * Prepare registers a non-empty custom name through LevelEvent_MakeRow.UpdateCustomCharacter
 * before playback. Run then changes the row entity on the beat, with a smooth change unless the
 * transition is Instant.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

namespace RDLevelEditor {
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0)]
    public class LevelEvent_ChangeCharacter : LevelEvent_Base
    {
        [JsonProperty("", "", "editor.MakeRow.character"), CharacterPicker(null, true, false, false, true, false, true, false, true, true)]
        public Character character { get; set; }
        /// <summary>
        /// Used by the customCharacter property so it is shown only while Custom is selected.
        /// </summary>
        public bool EnableCCIf() { return character == Character.Custom; }

        [JsonProperty("", "", "editor.MakeRow.character", "", false, true, nameof(EnableCCIf)), DontShow]
        public string customCharacter { get; set; } = "";

        [JsonProperty("", "", "editor.HideRow.transition"), ToggleGroup(false, null, null, new[] { "Smooth", "Instant" }, true, 14)]
        public TransitionType transition { get; set; } = TransitionType.Instant;

        public override System.Collections.IEnumerator Prepare()
        {
            if (!RDUtils.IsNullOrEmpty(customCharacter))
            {
                LevelEvent_MakeRow.UpdateCustomCharacter(customCharacter, false, false, false);
            }
            prepared = true;
            yield return null;
            yield break;
        }

        public override void Run() {
            RunOnBeat(() =>
            {
                // Custom with an empty name does nothing. Any built-in character goes through
                // ChangeCharacter, and Custom with a name goes through ChangeCharacterCustom.
                if (character != Character.Custom || RDUtils.IsNullOrEmpty(customCharacter))
                {
                    if (character == Character.Custom)
                    {
                        return;
                    }
                    game.rows[row].ent.ChangeCharacter(character, transition != TransitionType.Instant);
                }
                else
                {
                    game.rows[row].ent.ChangeCharacterCustom(customCharacter, transition != TransitionType.Instant);
                }
            });
		}

        public override string GetTooltipText()
        {
            // A row index outside the editor's row list gives an empty tooltip instead of an
            // out-of-range read.
            if (row >= editor.rowsData.Count || row < 0)
            {
                return string.Empty;
            }

            string markerText = editor.rowsData[row].GetRowString(false);
            // Two lines: the row label, then the custom name or the localized character name.
            string characterText = character == Character.Custom
				? customCharacter
				: RDString.GetEnumValue<Character>(character);
            return markerText + "\n" + characterText;
        }
	}
}
