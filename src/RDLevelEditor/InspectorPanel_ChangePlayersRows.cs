/*
 * Edits which player controls each row, the CPU marker character for each row, and the player mode
 * of a change-players-rows event. Awake wires a fixed set of prebuilt row widgets and keeps their
 * toggle groups and CPU pickers in parallel lists indexed by row. UpdateUIInternal copies the
 * event's per-row arrays into those widgets, and SaveInternal reads them back, then redraws.
 * Widget index i is used as the editor row index, so the number of rows that can be edited is
 * bounded by the length of rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class InspectorPanel_ChangePlayersRows : InspectorPanel
    {
        public Dropdown playerMode;
        public Text noRowsDescription;
        public GameObject rowsContainer;
        List<ToggleGroup> toggleGroups;
        List<CharacterPicker> cpuCharacterPickers;
        public RowAndPlayer[] rows;

        new private void Awake()
        {
            base.Awake();

            toggleGroups = new List<ToggleGroup>();
            cpuCharacterPickers = new List<CharacterPicker>();
            // Each row widget gets edit listeners, the CPU character set and a picker handler that
            // shows the Otto heart when Otto is chosen. Rows are stacked 21 units apart starting
            // at -1, so row 2 sits at y = -43.
            for (int i = 0; i < rows.Length; i++)
            {
                RowAndPlayer row = rows[i];
                ToggleGroup toggleGroup = row.toggleGroup;
                CharacterPicker cpuCharacterPicker = row.cpuCharacterPicker;
                AddOnEditListeners(null, toggleGroup, cpuCharacterPicker);
                toggleGroups.Add(toggleGroup);
                cpuCharacterPickers.Add(cpuCharacterPicker);
                cpuCharacterPicker.availableCharacters = RDEditorConstants.AvailableCPUCharacters;
                cpuCharacterPicker.onEndEdit += delegate (Character character, string expression, string customCharName)
                {
                    if (character == Character.Otto)
                    {
                        editor.ShowOttoHeart();
                    }
                };
                var rowRect = row.GetComponent<RectTransform>();
                rowRect.anchoredPosition = rowRect.anchoredPosition.WithY(i * -21f - 1);
            }

            // The dropdown is filled from the PlayerMode enum, but refresh and save map its
            // positions by hand: 0 is OneOrTwoPlayers, 1 is TwoPlayers and 2 is OnePlayer.
            RDEditorUtils.AddOptionsWithEnumValues<PlayerMode>(playerMode);
            AddOnEditListeners(null, playerMode);
        }

        public override void UpdateUIInternal(LevelEvent_Base levelEvent)
        {
            var customEvent = (LevelEvent_ChangePlayersRows)levelEvent;
            int rowCount = editor.eventControls_rows.Count;

            // With no rows, only the explanatory text is shown and the panel shrinks to a height
            // of 100.
            bool noRows = rowCount == 0;
            noRowsDescription.gameObject.SetActive(noRows);
            rowsContainer.gameObject.SetActive(!noRows);
            playerMode.transform.parent.gameObject.SetActive(!noRows);

            if (noRows)
            {
                content.sizeDelta = content.sizeDelta.WithY(100);
                return;
            }

            // Walks every row widget, not only the live ones, so hidden widgets still get their
            // toggles and pickers set from the event arrays.
            for (int i = 0; i < this.rows.Length; i++)
            {
                bool enable = i < rowCount;
                RowAndPlayer row = this.rows[i];
                row.gameObject.SetActive(enable);
                if (enable)
                {
                    LevelEvent_MakeRow rowData = editor.rowsData[i];
                    row.text.text = rowData.GetRowString(true);
                }
                else
                {
                    row.text.text = "";
                }
                ToggleGroup toggleGroup = toggleGroups[i];
                // NoChange leaves every toggle off; any other player selects the toggle whose
                // value matches the enum name.
                if (customEvent.players[i] == RDPlayer.NoChange)
                {
                    toggleGroup.SetAllTogglesOff();
                }
                else
                {
                    RDEditorUtils.SetValue(toggleGroup, customEvent.players[i].ToString());
                }
                cpuCharacterPickers[i].SetCharacter(customEvent.cpuMarkers[i]);
                row.UpdateCPUMarkerImage();
            }
            // Height grows by 21 per row on top of 67, matching the row spacing; three rows give
            // 130.
            content.sizeDelta = content.sizeDelta.WithY(67 + rowCount * 21);

            this.playerMode.value = customEvent.playerMode == PlayerMode.OneOrTwoPlayers
                ? 0
                : (customEvent.playerMode == PlayerMode.TwoPlayers ? 1 : 2);
        }

        protected override void SaveInternal(LevelEvent_Base levelEvent)
        {
            LevelEvent_ChangePlayersRows customEvent = (LevelEvent_ChangePlayersRows)levelEvent;
            for (int i = 0; i < editor.eventControls_rows.Count; i++)
            {
                // Stops when the rows container is hidden, as UpdateUIInternal leaves it when
                // there are no rows.
                if (!rowsContainer.activeSelf)
                {
                    break;
                }
                ToggleGroup t = toggleGroups[i];
                // An index of -1 means no toggle is on, which saves as NoChange; otherwise the
                // active toggle is read as an RDPlayer, with P1 as the fallback.
                int index = RDEditorUtils.GetIndexFromActiveToggle(t);
                bool nochange = index == -1;
                customEvent.players[i] = nochange ? RDPlayer.NoChange : RDEditorUtils.GetEnumValueFromActiveToggle<RDPlayer>(t, RDPlayer.P1);
                customEvent.cpuMarkers[i] = cpuCharacterPickers[i].character;
            }
            customEvent.playerMode = playerMode.value == 0
                    ? PlayerMode.OneOrTwoPlayers
                    : (playerMode.value == 1 ? PlayerMode.TwoPlayers : PlayerMode.OnePlayer);
            
            // Redraws so the widgets show exactly what was just stored.
            UpdateUIInternal(levelEvent);
        }
    }
}
