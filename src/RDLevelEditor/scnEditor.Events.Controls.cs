/*
 * Manages event controls on the editor timeline. Row and sprite placement puts each new row or
 * sprite after the last one in its room. When a row is inserted, stored row indices in events are
 * shifted up. Deletion is funneled through DeleteEventControl, which detaches a control, refreshes
 * the affected timeline state, destroys its GameObject and updates the inspector panel for what is
 * still selected. Hover handling keeps a hovered control and the control whose tooltip is
 * currently shown. It refreshes tooltip content only when the hovered control changes and
 * positions the tooltips around the control each time the position update runs.
 */
using RDLevelEditor;
using SFB;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Ookii.Dialogs;
using TMPro;
using StudioCore;
using Steamworks;
using RDTools;
using RDTools.Crop;
using Newtonsoft.Json;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void UpdateUI_AllTabSections()
        {
            foreach (TabSection tabSection in tabSections)
            {
                tabSection.UpdateUI();
            }
        }

        /// <summary>
        /// Row headers are drawn by the tab sections, so initializing them is a full tab-section
        /// refresh.
        /// </summary>
        public void InitiateRowHeaders()
        {
            UpdateUI_AllTabSections();
        }

        /// <summary>
        /// The result is the index of the last row in the given room. If the room has no rows, it
        /// is the index just before the first row of a later room, and if there is no later room
        /// either, it is InvalidRowIndex. For example, rows in rooms [0, 0, 2, 3] give 1 for room
        /// 1, because the first later row is at index 2. The fallback is only meaningful when rows
        /// are ordered by room.
        /// </summary>
        public int LastRowOfRoom(int roomIndex)
        {
            int index = 0;
            int rowIndexLastRowOfRoom = InvalidRowIndex;
            int indexFirstRowNextRoom = InvalidRowIndex;
            foreach (LevelEvent_MakeRow rowData in rowsData)
            {
                if (rowData.room == roomIndex)
                {
                    rowIndexLastRowOfRoom = index;
                }
                if (indexFirstRowNextRoom == InvalidRowIndex && rowData.room > roomIndex)
                {
                    indexFirstRowNextRoom = index;
                }
                index++;
            }

            if (rowIndexLastRowOfRoom != InvalidRowIndex)
            {
                return rowIndexLastRowOfRoom;
            }
            else if (indexFirstRowNextRoom != InvalidRowIndex)
            {
                return indexFirstRowNextRoom - 1;
            }
            return InvalidRowIndex;
        }

        /// <summary>
        /// Works the same way as LastRowOfRoom, but over spritesData.
        /// </summary>
        public int LastSpriteOfRoom(int roomIndex)
        {
            int index = 0;
            int spriteIndexLastSpriteOfRoom = InvalidRowIndex;
            int indexFirstSpriteNextRoom = InvalidRowIndex;
            foreach (LevelEvent_MakeSprite spriteData in spritesData)
            {
                if (spriteData.room == roomIndex)
                {
                    spriteIndexLastSpriteOfRoom = index;
                }
                if (indexFirstSpriteNextRoom == InvalidRowIndex && spriteData.room > roomIndex)
                {
                    indexFirstSpriteNextRoom = index;
                }
                index++;
            }

            if (spriteIndexLastSpriteOfRoom != InvalidRowIndex)
            {
                return spriteIndexLastSpriteOfRoom;
            }
            else if (indexFirstSpriteNextRoom != InvalidRowIndex)
            {
                return indexFirstSpriteNextRoom - 1;
            }
            return InvalidRowIndex;
        }

        public void AddNewRow(LevelEvent_MakeRow data)
        {
            using var saveData = new SaveStateScope();

            int intendedRoom = data.room;

            int indexLastRowOfRoom = LastRowOfRoom(intendedRoom);
            // With no placement found, the row is appended. Otherwise it is inserted right after
            // the room's last row, and a matching empty control list is inserted at the same index
            // so both lists stay aligned.
            if (indexLastRowOfRoom == InvalidRowIndex ||
                indexLastRowOfRoom == rowsData.Count)
            {
                rowsData.Add(data);
                eventControls_rows.Add(new List<LevelEventControl_Base>());
            }
            else
            {
                int newIndex = indexLastRowOfRoom + 1;
                rowsData.Insert(newIndex, data);
                eventControls_rows.Insert(newIndex, new List<LevelEventControl_Base>());
                // Every non-sprite event pointing at the insertion index or a later one has its
                // row increased by one, so it keeps targeting the same row after the shift.
                foreach (LevelEventControl_Base control in eventControls)
                {
                    LevelEvent_Base levelEvent = control.levelEvent;
                    if (!levelEvent.isSpriteTabEvent)
                    {
                        if (levelEvent.row >= newIndex)
                        {
                            levelEvent.row++;
                        }
                        if (levelEvent is LevelEvent_ChangePlayersRows)
                        {
                            LevelEvent_ChangePlayersRows ce = (levelEvent as LevelEvent_ChangePlayersRows);
                            // A NoChange entry is inserted at the new row's slot and slot 15 is
                            // dropped, so a 16-entry players array stays at 16 entries with later
                            // rows shifted by one. Any other starting length triggers the error
                            // log.
                            var updatedPlayers = new List<RDPlayer>(ce.players);
                            updatedPlayers.Insert(newIndex, RDPlayer.NoChange);
                            updatedPlayers.RemoveAt(15);
                            if (updatedPlayers.Count != 16) { printe("something's not right"); }
                            ce.players = updatedPlayers.ToArray();
                        }
                    }
                }
            }
        }

        public void AddNewSprite(LevelEvent_MakeSprite data)
        {
            using var saveData = new SaveStateScope();

            int intendedRoom = data.room;

            // Sprites are placed with the same room rule as rows. Unlike AddNewRow, no event
            // indices are shifted here.
            int indexLastSpriteOfRoom = LastSpriteOfRoom(intendedRoom);
            if (indexLastSpriteOfRoom == InvalidRowIndex ||
                indexLastSpriteOfRoom == spritesData.Count)
            {
                spritesData.Add(data);
                eventControls_sprites.Add(new List<LevelEventControl_Base>());
            }
            else
            {
                int newIndex = indexLastSpriteOfRoom + 1;
                spritesData.Insert(newIndex, data);
                eventControls_sprites.Insert(newIndex, new List<LevelEventControl_Base>());
            }
        }

        public void DeleteAllSelectedEventControls(bool sound = false)
        {
            using var saveData = new SaveStateScope();
            DeleteEventControlsFromList(selectedControls, sound);
        }
        public void DeleteEventControlsFromList(List<LevelEventControl_Base> controls, bool sound = false)
        {
            // The sound follows the count: an error sound for an empty list, a single-delete sound
            // for one control and a multi-delete sound otherwise.
            if (sound)
            {
                string soundName = "";
                switch (controls.Count)
                {
                    case 0:
                        soundName = "sndEditorErrorSmall";
                        break;
                    case 1:
                        soundName = "sndEditorEventDelete";
                        break;
                    default:
                        soundName = "sndEditorEventDeleteMultiple";
                        break;
                }
                LevelEditorPlaySound(soundName, "LevelEditorActive");
            }

            // The loop always takes the first element and removes it explicitly, so it ends even
            // for null entries or controls that DeleteEventControl does not remove from this list.
            // The caller's list is left empty.
            while (controls.Count > 0)
            {
                var targetControl = controls.First();
                if (targetControl != null)
                {
                    DeleteEventControl(targetControl, false);
                }
                controls.Remove(targetControl);
            }
        }

        public void UpdateTimelineAccordingToLevelEventType(LevelEventType type)
        {
            // Only event types flagged by RDEditorUtils trigger timeline work.
            bool shouldUpdateTimeline = RDEditorUtils.LevelEventTypeShouldUpdateTimeline(type);
            if (shouldUpdateTimeline)
            {
                // SetRowXs only refreshes the beat-modifier cache and redraws classic-beat
                // controls, which is cheaper than a full timeline update.
                if (type == LevelEventType.SetRowXs)
                {
                    timeline.UpdateSetBeatModifiersCache();
                    foreach (var rowControls in eventControls_rows)
                    {
                        foreach (LevelEventControl_Base eventControl in rowControls)
                        {
                            if (eventControl is LevelEventControl_AddClassicBeat)
                            {
                                eventControl.UpdateUI();
                            }
                        }
                    }
                }
                else
                {
                    // Only SetCrotchetsPerBar makes the timeline update its controls as well.
                    bool updateBpm = type == LevelEventType.SetCrotchetsPerBar;
                    timeline.UpdateUI(updateControls: updateBpm);
                }
            }

            // Every type except MoveRow recomputes the timeline's maximum used Y, including types
            // that skipped the update above.
            bool shouldUpdateMaxY = type != LevelEventType.MoveRow;
            if (shouldUpdateMaxY)
            {
                timeline.UpdateMaxUsedY();
            }
        }

        public void DeleteEventControl(LevelEventControl_Base eventControl, bool selectControlToTheLeft, bool sound = false)
        {
            // Hover is cleared first so the tooltip never refers to a control that is about to be
            // destroyed.
            ClearHoveredEventControl();
            using var saveData = new SaveStateScope();

            eventControl.isShownAsSelected = false;
            eventControl.levelEvent.OnDelete();
            // The control may already be gone from its container, so a failed removal is logged
            // and deletion carries on.
            try
            {
                eventControl.container.Remove(eventControl);
            }
            catch (Exception e)
            {
                printe("control deleted already: " + e.Message);
            }
            eventControls.Remove(eventControl);
            selectedControls.Remove(eventControl);

            // The event type is read from the detached control before Destroy, so the timeline
            // refresh still works.
            UpdateTimelineAccordingToLevelEventType(eventControl.levelEvent.type);

            if (selectControlToTheLeft)
            {
                LevelEventControl_Base control = GetControlToTheLeft(eventControl);
                if (control != null)
                {
                    SelectEventControl(control, false);
                }
            }

            if (sound)
            {
                LevelEditorPlaySound("sndEditorEventDelete", "LevelEditorActive");
            }
            if (eventControl != null && eventControl.gameObject != null) Destroy(eventControl.gameObject);

            // The inspector then shows the empty panel, the multi-selection panel or the single
            // event's panel, based on what is still selected.
            if (selectedControls.Count == 0)
            {
                currentTabSection.ShowNothingSelectedPanel();
            }
            else if (selectedControls.Count > 1)
            {
                currentTabSection.ShowMultipleSelectedPanel();
            }
            else
            {
                InspectorPanel_UpdateUI();
            }
        }

        public void SetHoveredEventControl(LevelEventControl_Base eventControl)
        {
            // Re-hovering the same control is a no-op, so the tooltip is not rebuilt on every
            // pointer event.
            if (eventControl == hoveredLevelEventControl) return;
            hoveredLevelEventControl = eventControl;
            UpdateEventControlTooltip();
        }

        private void SetEventControlTooltipData(LevelEventControl_Base eventControl)
        {
            // This records which control the tooltip content now belongs to;
            // UpdateEventControlTooltip compares against it to detect a change of hover.
            hoveredLevelEventControlDisplayingTooltip = eventControl;

            conditionalsPreview.Show(eventControl.levelEvent, eventControl.transform.position + new Vector3(4f, 2f));
            var levelEvent = eventControl.levelEvent;

            string tag = levelEvent.tag;
            if (!RDUtils.IsNullOrEmpty(tag))
            {
                Vector3[] cornersConditionalsPreview = new Vector3[4];
                conditionalsPreview.box.GetWorldCorners(cornersConditionalsPreview);
            }
            tagPreview.text = tag;

            var tooltipText = levelEvent.GetTooltipText();
            if (!RDUtils.IsNullOrEmpty(tooltipText))
            {
                eventTooltip.font = RDString.GetAppropiateFontForString(tooltipText);
                eventTooltip.color = eventControl.initialColor;
                // The outline turns white only for comment events whose color is dark, so their
                // text stays readable. Every other case uses a black outline.
                eventTooltip.GetComponent<EightSidedOutline>().effectColor =
levelEvent is LevelEvent_Comment && RDEditorUtils.ColorIsDark(eventTooltip.color)
                    ? Color.white
                    : Color.black;
            }
            eventTooltip.text = tooltipText;

            bool shouldDisplayRoomsInTooltip = false;
            // Room info is worth showing if the level has room events or any window event displays
            // room content.
            foreach (LevelEventControl_Base eventControl_window in eventControls_windows)
            {
                var setWindowContentEvent = eventControl_window.levelEvent as LevelEvent_SetWindowContent;
                if (setWindowContentEvent != null && setWindowContentEvent.contentMode == WindowContentMode.Room)
                {
                    shouldDisplayRoomsInTooltip = true;
                    break;
                }
            }
            bool shouldDisplayRooms = (eventControls_rooms.Count != 0 || shouldDisplayRoomsInTooltip) &&
                levelEvent.roomsUsage != RoomsUsage.NoRooms &&
                !(levelEvent is LevelEvent_ShowRooms);
            // Passing null clears the rooms tooltip when the event does not use rooms or is itself
            // a ShowRooms event.
            eventRoomsTooltip.SetRooms(shouldDisplayRooms ? levelEvent.rooms : null);
        }

        private void UpdateEventControlTooltip()
        {
            // Tooltips show when the always-show option is on or either Shift key is held.
            bool displayTooltips = alwaysShowTooltips || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool eventsAreDifferent = hoveredLevelEventControlDisplayingTooltip != hoveredLevelEventControl;

            var eventControlToRevert = hoveredLevelEventControlDisplayingTooltip;

            // With nothing hovered, the displayed control is reset and tooltips are forced off, so
            // the visibility pass below hides them.
            if (hoveredLevelEventControl == null)
            {
                hoveredLevelEventControlDisplayingTooltip = hoveredLevelEventControl; // null
                displayTooltips = false;
            }

            // The control that lost hover has its duration bar turned off, unless it is selected
            // and so keeps showing it.
            if (eventControlToRevert != null &&
                eventsAreDifferent &&
                !eventControlToRevert.selected)
            {
                eventControlToRevert.UpdateDurationBar(false);
            }

            // Content is rebuilt only when the hovered control changed; holding or releasing Shift
            // over the same control only toggles visibility.
            if (displayTooltips && eventsAreDifferent)
            {
                SetEventControlTooltipData(hoveredLevelEventControl);
            }

            if (hoveredLevelEventControlDisplayingTooltip != null || eventsAreDifferent)
            {
                // Each tooltip part is shown only if it has something to display, for example
                // conditionals only when the preview counted at least one.
                conditionalsPreview.gameObject.SetActive(displayTooltips && conditionalsPreview.conditionalsCounter > 0);
                tagPreview.gameObject.SetActive(displayTooltips && !RDUtils.IsNullOrEmpty(tagPreview.text));
                eventTooltip.gameObject.SetActive(displayTooltips && !RDUtils.IsNullOrEmpty(eventTooltip.text));
                eventRoomsTooltip.gameObject.SetActive(displayTooltips && eventRoomsTooltip.enabled);

                // The null-conditional makes this false when nothing is hovered, so only a
                // hovered, unselected control gets its duration bar toggled.
                if (hoveredLevelEventControl?.selected == false)
                {
                    hoveredLevelEventControl.UpdateDurationBar(displayTooltips);
                }
            }
        }

        private void UpdateEventControlTooltipPosition()
        {
            // Positions are in world space, and each offset is multiplied by scaleFactor to
            // convert UI units.
            if (hoveredLevelEventControl == null) return;

            var eventControl = hoveredLevelEventControl;

            if (conditionalsPreview.gameObject.activeSelf)
            {
                var position = eventControl.transform.position + new Vector3(4f, 2f);
                conditionalsPreview.Move(position);
            }

            if (tagPreview.gameObject.activeSelf)
            {
                var rect = tagPreview.GetComponent<RectTransform>();

                Vector3[] cornersConditionalsPreview = new Vector3[4];
                conditionalsPreview.box.GetWorldCorners(cornersConditionalsPreview);

                Vector3 conditionalsPreviewTopLeftCorner = cornersConditionalsPreview[1];

                // The tag sits 2 units above the conditionals box's top-left corner when that box
                // is visible. Otherwise it sits half the control's width to the right of the
                // control's position.
                if (conditionalsPreview.gameObject.activeSelf)
                {
                    rect.position = eventControl.transform.position.WithY(conditionalsPreviewTopLeftCorner.y + 2f);
                }
                else
                {
                    var topRightCorner = eventControl.transform.position + Vector3.right * (eventControl.rt.sizeDelta.x / 2f) * scaleFactor;
                    rect.position = topRightCorner;
                }
            }

            if (eventTooltip.gameObject.activeSelf)
            {
                var rect = eventTooltip.GetComponent<RectTransform>();

                // The tooltip's top-left corner starts 3 units past the control's right edge and
                // half a cell below its position.
                var topLeftCorner = eventControl.transform.position + new Vector3(eventControl.rt.sizeDelta.x + 3f, -eventControl.cellHeight / 2f) * scaleFactor;
                rect.position = topLeftCorner;

                Vector3[] cornersTimeline = new Vector3[4];
                timeline.rectTransform.GetWorldCorners(cornersTimeline);

                Vector3 timelineTopRightCorner = cornersTimeline[2];
                Vector3 timelineBottomRightCorner = cornersTimeline[3];

                // The width is stretched so the tooltip ends at the timeline's right edge.
                var eventTooltipTopRightCornerX = timelineTopRightCorner.x;
                var sizeX = (eventTooltipTopRightCornerX - rect.position.x) / scaleFactor;
                RDUtils.SizeDeltaX(rect, sizeX);

                // If the tooltip's bottom would fall below the timeline's bottom edge, it is
                // raised by the overflow. For example, a bottom at y 10 against a timeline bottom
                // at y 25 moves it up 15; otherwise the offset is 0.
                float bottomY = rect.position.y - eventTooltip.preferredHeight * scaleFactor;
                float offset = Mathf.Max(0f, timelineBottomRightCorner.y - bottomY);

                float eventTooltipTopLeftCornerY = rect.position.y + offset;
                rect.position = rect.position.WithY(eventTooltipTopLeftCornerY);
            }

            if (eventRoomsTooltip.gameObject.activeSelf)
            {
                var rect = eventRoomsTooltip.GetComponent<RectTransform>();

                // The rooms tooltip is anchored 2 units in from the control's right edge and 2
                // units down.
                var position = eventControl.transform.position + new Vector3(eventControl.rt.sizeDelta.x - 2f, -2f) * scaleFactor;
                rect.position = position;
            }
        }

        public void ClearHoveredEventControl()
        {
            conditionalsPreview.Hide();
            tagPreview.gameObject.SetActive(false);
            eventTooltip.gameObject.SetActive(false);
            eventRoomsTooltip.gameObject.SetActive(false);
            hoveredLevelEventControl = null;
        }

        /// <summary>
        /// The container's controls are ordered by sortOrder, then by y. The search then steps left
        /// past events that are not visible and returns null at the start of the list or when
        /// nothing is selected.
        /// </summary>
        public LevelEventControl_Base GetControlToTheLeft(LevelEventControl_Base control)
        {
            if (selectedControl == null) return null;
            List<LevelEventControl_Base> list = control.container.OrderBy(c => c.levelEvent.sortOrder).ThenBy(c => c.levelEvent.y).ToList();
            int currIndex = list.IndexOf(control);
            do
            {
                currIndex--;
                if (currIndex < 0) return null;
            } while (!EventIsVisible(list[currIndex].levelEvent));
            return list[currIndex];
        }

        /// <summary>
        /// This mirrors GetControlToTheLeft, stepping right and returning null past the end of the
        /// list.
        /// </summary>
        public LevelEventControl_Base GetControlToTheRight(LevelEventControl_Base control)
        {
            if (selectedControl == null) return null;
            List<LevelEventControl_Base> list = control.container.OrderBy(c => c.levelEvent.sortOrder).ThenBy(c => c.levelEvent.y).ToList();
            int currIndex = list.IndexOf(control);
            do
            {
                currIndex++;
                if (currIndex > list.Count - 1) return null;
            } while (!EventIsVisible(list[currIndex].levelEvent));
            return list[currIndex];
        }
    }
}
