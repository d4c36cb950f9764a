/*
 * Turns clicks and drags on the level editor timeline grid into edits. A left click on the number
 * strip scrubs to that bar, and on a grid row it creates an event for the current tab at the
 * clicked bar and beat. A right click on the number strip adds, recolours or deletes a bookmark. A
 * right click elsewhere clears the selection. A right drag deletes every active event control the
 * pointer passes over. OnBeginDrag and OnEndDrag raise and lower editor.changingState around right
 * drags, so the two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

using TouchPhase = UnityEngine.TouchPhase;

namespace RDLevelEditor
{
    public class TimelineEventTrigger : RDEventTrigger, IScrollHandler
    {
        public override void OnPointerClick(PointerEventData data)
        {
            // A click that ends a drag is ignored, so a right drag that deletes events does not
            // also clear the selection or toggle a bookmark.
            if (isDragging) return;

            // index.x is the column and index.y is the row under the mouse, with -1 for the number
            // strip; posX is the left edge of that column, for example 3 × cellWidth for column 3.
            Int2 index = timeline.cellPointedByMouse;
            int posX = timeline.cellWidth * index.x;
            bool mouseIsOnNumbers = index.y == -1 || timeline.mouseIsOnNumbers;

            if (data.button == PointerEventData.InputButton.Left)
            {
                int rowIndex = index.y;

                if (mouseIsOnNumbers)
                {
                    // Scrub Handle
                    BarAndBeat barAndBeat = timeline.GetBarAndBeatWithPosX(posX);
                    // Only the bar is passed to ScrubToBar, so any click inside a bar scrubs to
                    // that bar.
                    BarAndBeat barAndBeatFlat = new BarAndBeat(barAndBeat.bar, 1);
                    editor.ScrubToBar(barAndBeatFlat.bar, true);
                }
                else if (rowIndex <= timeline.usedRowCount)
                {
                    // Add Event Handle
                    BarAndBeat barAndBeat = timeline.GetBarAndBeatWithPosX(posX);
                    Tab tab = editor.currentTab;

                    if (tab == Tab.Rows)
                    {
                        // The visible row index is converted to an index into rowsData using the
                        // Rows tab's current page; a row past the last existing row returns
                        // without creating anything.
                        int rowDataIndex = RowHeader.GetRowDataIndex(rowIndex, rowsTab.pageIndex);
                        if (rowDataIndex >= editor.eventControls_rows.Count) return;

                        RowType rowType = editor.rowsData[rowDataIndex].rowType;
                        editor.lastUsedRow = rowDataIndex;

                        LevelEvent_Base beatEvent;
                        // Only Classic and Oneshot rows have a beat event type here; any other row
                        // type logs a warning and creates nothing.
                        switch (rowType)
                        {
                            case RowType.Classic: beatEvent = new LevelEvent_AddClassicBeat(); break;
                            case RowType.Oneshot: beatEvent = new LevelEvent_AddOneshotBeat(); break;
                            default: beatEvent = null; break;
                        }

                        if (beatEvent == null)
                        {
                            Debug.LogWarning(string.Format("We don't yet support {0} row type", rowType));
                            return;
                        }

                        beatEvent.OnCreate();
                        beatEvent.row = rowDataIndex;
                        beatEvent.barAndBeat = barAndBeat;

                        // The control is built here from the event created above, so the Rows tab
                        // never uses the GetNewControl path that the other tabs use below.
                        LevelEventControl_Base beatControl = editor.CreateEventControl(beatEvent, editor.currentTab, false);

                        //Copy the settings of the selected event if it is of the same type
                        LevelEventControl_Base selectedControl = editor.selectedControl;
                        if (selectedControl != null && selectedControl.levelEvent.GetType() == beatEvent.GetType())
                        {
                            // Settings are copied only when the selected event has exactly the
                            // same runtime type. The copy can carry an X position that clashes
                            // with the freeze and burn cue timing, so oneshot beats are re-capped
                            // right after it.
                            beatControl.levelEvent.CopyFromInternal(selectedControl.levelEvent);
                            LevelEvent_AddOneshotBeat oneshotBeat = beatEvent as LevelEvent_AddOneshotBeat;
                            if (oneshotBeat != null)
                                oneshotBeat.CapXPosForPositiveFreezeBurnCueTime();
                        }

                        editor.SelectEventControl(beatControl);
                        beatControl.UpdateUI();
                        scrConductor.PlayImmediately("sndEditorEventCreate", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);

                        // y takes the control's visual row rather than rowIndex. The return keeps
                        // the generic creation below from running a second time.
                        beatEvent.y = beatControl.visualRowIndex;
                        return;
                    }

                    switch (tab)
                    {
                        case Tab.Sprites:
                            {
                                int spriteIndex = SpriteHeader.GetSpriteDataIndex(rowIndex, spritesTab.pageIndex);
                                // A missing, empty or too-short sprite list aborts the click, so
                                // the event's row is never set to a sprite index that does not
                                // exist.
                                if (editor.spritesData == null || editor.spritesData.Count == 0 || spriteIndex >= editor.spritesData.Count)
                                {
                                    RDBaseDllDummy.printem("no sprites or index is too high!");
                                    return;
                                }
                                editor.lastUsedSprite = editor.spritesData[spriteIndex].spriteId;
                                break;
                            }
                        // Windows and Rooms accept only rows 0–3; a click on row 4 or below
                        // creates nothing.
                        case Tab.Windows: if (rowIndex >= 4) return; break;
                        case Tab.Rooms: if (rowIndex >= 4) return; break;
                    }

                    GameObject newEvent = editor.currentTabSection.GetNewControl();
                    LevelEventControl_Base eventControl = newEvent.GetComponent<LevelEventControl_Base>();
                    eventControl.levelEvent.barAndBeat = barAndBeat;

                    if (tab == Tab.Sprites)
                    {
                        int id = SpriteHeader.GetSpriteDataIndex(rowIndex, spritesTab.pageIndex);
                        // For sprites, the event's row holds the sprite data index for this page,
                        // not the visible row.
                        eventControl.levelEvent.row = id;
                    }

                    RectTransform rt = newEvent.GetComponent<RectTransform>();

                    editor.AddNewEventControl(eventControl, editor.currentTab);
                    editor.SelectEventControl(eventControl);
                    eventControl.UpdateUI();
                    scrConductor.PlayImmediately("sndEditorEventCreate", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);

                    // y is the visible row that was clicked. Windows events also target that row
                    // as their only room.
                    eventControl.levelEvent.y = rowIndex;

                    if (tab == Tab.Actions)
                    {
                        //Select the event if it is the only selected from selectevent panel
                        List<SelectLevelEventButton> list = editor.inspectorPanelManager.eventListPanels[2].GetComponent<SelectLevelEventPanel>().events.FindAll(levelEvent => levelEvent.selected);
                        // The event type is switched only when exactly one entry is selected in
                        // the third event list panel; with none or several selected, the control
                        // keeps the type GetNewControl gave it.
                        if (list.Count == 1)
                            editor.SetLevelEventControlType(list[0].type);
                    }
                    else if (tab == Tab.Windows)
                    {
                        eventControl.levelEvent.rooms = new int[] { rowIndex };
                    }
                }
            }
            else if (data.button == PointerEventData.InputButton.Right)
            {
                if (mouseIsOnNumbers)
                {
                    // All bookmark changes happen inside one save-state scope.
                    using (new SaveStateScope(true))
                    {
                        if (timeline.IsMousePointerCloserToCellOnRight)
                        {
                            // Moving posX one cell to the right snaps it to the nearer column
                            // boundary, so the bookmark lands on the grid line closest to the
                            // pointer.
                            posX += cellWidth;
                        }

                        tlBookmark hoveredBookmark = null;
                        foreach (var bookmark in timeline.bookmarks)
                        {
                            // Bookmarks are matched by exact anchored x. This works because every
                            // bookmark is created by AddBookmark at a posX that is a whole
                            // multiple of the cell width.
                            if (bookmark.rt.anchoredPosition.x == posX)
                            {
                                hoveredBookmark = bookmark;
                                break;
                            }
                        }

                        if (hoveredBookmark != null)
                        {
                            // Shift is tested before Ctrl, so Shift+Ctrl cycles forward.
                            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                            {
                                hoveredBookmark.GetComponent<tlBookmark>().NextColor();
                                scrConductor.PlayImmediately("sndEditorBookmarkJump", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);
                            }
                            else if (RDEditorUtils.ControlIsPressed())
                            {
                                hoveredBookmark.GetComponent<tlBookmark>().PreviousColor();
                                scrConductor.PlayImmediately("sndEditorBookmarkJump", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);
                            }
                            else
                            {
                                GameObject bookmarkObject = hoveredBookmark.gameObject;
                                timeline.bookmarks.Remove(hoveredBookmark);
                                // The bookmark's line lives in a separate container, so it has to
                                // be destroyed on its own before the bookmark object goes.
                                hoveredBookmark.DestroyLine();
                                Destroy(bookmarkObject);
                                scrConductor.PlayImmediately("sndEditorBookmarkDelete", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);
                                timeline.UpdateUI(false);
                            }
                        }
                        else
                        {
                            timeline.AddBookmark(posX);
                            scrConductor.PlayImmediately("sndEditorBookmarkCreate", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);
                            timeline.UpdateUI(false);
                        }
                    }
                }
                else
                {
                    editor.DeselectAllEventControls(true, true);
                }
            }
        }
        public override void OnBeginDrag(PointerEventData data)
        {
            base.OnBeginDrag(data);

            // Any drag on the grid stops the view from following the playhead.
            timeline.UnfollowPlayhead();

            if (data.button == PointerEventData.InputButton.Right)
            {
                // One state is saved at the start of a right drag, before any deletions happen.
                editor.SaveState(true, false);

                // The counter stays raised for the whole right drag; OnEndDrag lowers it again, so
                // an early return between the two would leave it raised.
                editor.changingState++;
            }
        }
        public override void OnDrag(PointerEventData data)
        {
            base.OnDrag(data);

            Vector2 posOnTimeline = timeline.MousePositionOnTimeline;
            if (data.button == PointerEventData.InputButton.Right)
            {
                List<LevelEventControl_Base> eventsToDelete = new List<LevelEventControl_Base>();
                foreach (Transform eventTransform in editor.currentTabSection.containerTransform)
                {
                    // Inactive children are skipped, so hidden controls cannot be deleted.
                    if (!eventTransform.gameObject.activeSelf) continue;

                    RectTransform rt = eventTransform.GetComponent<RectTransform>();
                    Vector2 posRt = rt.anchoredPosition;
                    Vector2 sizeRt = rt.sizeDelta;

                    // The anchored y of each control is negated to match the sign of the timeline
                    // mouse position. For example, a control at (100, -28) with size (40, 14) is
                    // hit for x from 100 to 140 and y from 28 to 42.
                    if (posOnTimeline.x >= posRt.x && posOnTimeline.x <= posRt.x + sizeRt.x && posOnTimeline.y >= -posRt.y && posOnTimeline.y <= -posRt.y + sizeRt.y)
                    {
                        eventsToDelete.Add(eventTransform.GetComponent<LevelEventControl_Base>());
                    }
                }

                // The delete sound plays only on drag frames that actually removed something.
                if (eventsToDelete.Count != 0)
                {
                    editor.DeleteEventControlsFromList(eventsToDelete, false);
                    scrConductor.PlayImmediately("sndEditorEventDelete", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);
                }
            }
        }
        public override void OnEndDrag(PointerEventData data)
        {
            base.OnEndDrag(data);

            if (data.button == PointerEventData.InputButton.Right)
            {
                editor.changingState--;
            }
        }
        public void OnScroll(PointerEventData data)
        {
            // Holding Left Shift turns the wheel into vertical scrolling, which keeps following
            // the playhead; unshifted scrolling moves horizontally and stops following it.
            if (!Input.GetKey(KeyCode.LeftShift))
                timeline.UnfollowPlayhead();
        }

        public override void OnPointerEnter(PointerEventData data)
        {
            base.OnPointerEnter(data);
        }
        public override void OnPointerExit(PointerEventData data)
        {
            base.OnPointerExit(data);
        }
    }

}
