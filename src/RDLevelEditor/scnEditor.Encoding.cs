/*
 * Rebuilds the editor's level model from level JSON text. It runs in one of two modes. When
 * changingState is 0, all data is wiped and every row, sprite, event control and bookmark is
 * recreated. When changingState is nonzero, the decoded data is reconciled with what is already
 * loaded. Rows and sprites are rebuilt only if their encoded forms differ. Event controls are
 * matched by uid and updated in place, and controls with no matching uid are deleted. Row and
 * sprite control lists are regrouped whenever their parent data was rebuilt.
 */
using RDLevelEditor;
using SFB;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Ookii.Dialogs;
using StudioCore;
using Steamworks;
using RDTools;
using Newtonsoft.Json;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void DecodeData(string text, bool forceLatestVersion = false)
        {
            // A full wipe happens only in the non-incremental mode; the incremental path needs the
            // existing rows, sprites and controls so it can compare against them.
            if (changingState == 0)
            {
                DeleteAllData();
            }

            // The text passes through LevelBase.FlipScreenFix before it is parsed.
            text = LevelBase.FlipScreenFix(text);

            RDLevelData d;
            LevelErrorName levelErrorName = LevelErrorName.None;

            try
            {
                // Either a parse exception or a nonzero errorName on the parsed data aborts the
                // load before any editor state other than the wipe is touched.
                d = new RDLevelData(Json.Deserialize(text) as Dictionary<string, object>, false, forceLatestVersion: forceLatestVersion);
                levelErrorName = d.errorName;
            }
            catch (Exception ex)
            {
                Debug.Log("Error loading level:\n" + ex.Message + "\n\n" + ex.StackTrace + "\n\n" + text);
                ShowLevelLoadingError(LevelErrorName.LevelDataNull);
                openedFilePath = null; // the editor holds no file now: a save asks where, not over the file that failed
                return;
            }

            // A parse that succeeds but reports a level error is handled like a failed parse: the
            // error dialog is shown and the open file path is cleared.
            if (levelErrorName != LevelErrorName.None)
            {
                RDBaseDllDummy.printem(levelErrorName);
                ShowLevelLoadingError(levelErrorName);
                openedFilePath = null;
                return;
            }
            levelSettings = d.settings;

            conditionals = d.conditionals;
            colorPalette = d.colorPalette;

            bool rowDataIsDifferent = false;
            // Rows count as changed if the counts differ or any row's encoded form differs at the
            // same position. For example, reordering two rows is treated as a change even if the
            // set of rows is the same.
            if (changingState != 0)
            {
                if (rowsData.Count != d.rows.Count)
                {
                    rowDataIsDifferent = true;
                }
                else
                {
                    int index = 0;
                    foreach (LevelEvent_MakeRow rowData in d.rows)
                    {
                        LevelEvent_MakeRow current = rowsData[index];
                        if (rowData.Encode() != current.Encode())
                        {
                            rowDataIsDifferent = true;
                            printe("rows data changed, compare rowData:\n" + rowData.Encode() + "vs: \n" + current.Encode());
                        }

                        index++;
                    }
                }

                // Clearing both lists together keeps rowsData and eventControls_rows the same
                // length, which row-index lookups elsewhere depend on.
                if (rowDataIsDifferent)
                {
                    rowsData.Clear();
                    eventControls_rows.Clear();
                }
            }
            

            if (changingState == 0 || rowDataIsDifferent)
            {
                foreach (LevelEvent_MakeRow rowData in d.rows)
                {
                    AddNewRow(rowData);
                }
                // The map takes each row's stored row value to its position in rowsData. For
                // example, rows whose row values are 2, 0 and 1 and sit at positions 0, 1 and 2
                // send an event with row 2 to row 0. Dictionary.Add throws if two rows share a row
                // value.
                Dictionary<int, int> indexRemaps = new Dictionary<int, int>();
                {
                    int index = 0;
                    foreach (LevelEvent_MakeRow rowData2 in rowsData)
                    {
                        indexRemaps.Add(rowData2.row, index);
                        index++;
                    }
                    foreach (LevelEvent_Base levelEvent in d.levelEvents)
                    {
                        // Sprite-tab events use row as a sprite index, so they are left out of the
                        // row remap.
                        if (!levelEvent.isSpriteTabEvent)
                        {
                            if (indexRemaps.ContainsKey(levelEvent.row))
                            {
                                levelEvent.row = indexRemaps[levelEvent.row];
                            }
                        }
                    }
                    tabSection_rows.UpdateUI();
                }
            }

            bool spriteDataIsDifferent = false;
            // This sprite comparison mirrors the row comparison above: a count mismatch or any
            // encoded difference at the same index causes a full sprite rebuild.
            if (changingState != 0)
            {
                if (spritesData.Count != d.sprites.Count)
                {
                    spriteDataIsDifferent = true;
                }
                else
                {
                    int index = 0;
                    foreach (LevelEvent_MakeSprite spriteData in d.sprites)
                    {
                        LevelEvent_MakeSprite current = spritesData[index];
                        if (spriteData.Encode() != current.Encode())
                        {
                            spriteDataIsDifferent = true;
                            printe("sprites data changed, compare spriteData:\n" + spriteData.Encode() + "vs: \n" + current.Encode());
                        }

                        index++;
                    }
                }

                if (spriteDataIsDifferent)
                {
                    spritesData.Clear();
                    eventControls_sprites.Clear();
                }
            }

            if (changingState == 0 || spriteDataIsDifferent)
            {
                foreach (LevelEvent_MakeSprite spriteData in d.sprites)
                {
                    AddNewSprite(spriteData);
                }
                tabSection_sprites.UpdateUI();
            }

            // This is a snapshot of the controls before the decode. Each control matched by uid is
            // removed from it, so whatever is left at the end is stale and gets deleted.
            var oldEvents = new List<LevelEventControl_Base>();
            foreach (LevelEventControl_Base ec in eventControls)
            {
                oldEvents.Add(ec);
            }

            // Create levelEvents
            foreach (LevelEvent_Base levelEvent in d.levelEvents)
            {
                bool createNewControl = true;

                if (changingState != 0)
                {
                    LevelEventControl_Base found = null;

                    foreach (var eventControl in oldEvents)
                    {
                        if (eventControl.levelEvent.uid == levelEvent.uid)
                        {
                            found = eventControl;

                            // A matched control is only rewritten and redrawn when its encoded
                            // form differs, so unchanged events cost one comparison and no UI
                            // work.
                            if (levelEvent.Encode() != eventControl.levelEvent.Encode())
                            {
                                eventControl.levelEvent.CopyFrom(levelEvent);
                                eventControl.UpdateUI();
                                var eventType = eventControl.levelEvent.type;
                                editor.UpdateTimelineAccordingToLevelEventType(eventType);
                            }

                            createNewControl = false;
                            break;
                        }
                    }

                    if (found != null)
                    {
                        oldEvents.Remove(found);
                    }
                }

                if (createNewControl)
                {
                    // Events whose default tab is None get no control. MakeRow and MakeSprite are
                    // expected here because they already live in rowsData and spritesData; any
                    // other such type is logged as a warning.
                    Tab tab = levelEvent.defaultTab;
                    if (tab == Tab.None)
                    {
                        if (!(levelEvent is LevelEvent_MakeRow) && !(levelEvent is LevelEvent_MakeSprite))
                        {
                            printw($"LevelEvent {levelEvent.type} is not being handled by any TabSection.");
                        }
                    }
                    else
                    {
                        var control = CreateEventControl(levelEvent, tab, false);
                        control.UpdateUI();
                    }
                }
            }

            // Once all controls exist, the bar-and-beat of AdvanceText events in the actions tab
            // and AddOneshotBeat events in the rows tab are passed through timeline.FixBarAndBeat.
            foreach (LevelEventControl_Base eventControl in eventControls_actions)
            {
                LevelEvent_Base levelEvent = eventControl.levelEvent;
                bool isAdvanceTextEvent = levelEvent is LevelEvent_AdvanceText;
                if (isAdvanceTextEvent)
                {
                    levelEvent.barAndBeat = timeline.FixBarAndBeat(levelEvent.barAndBeat);
                }
            }

            foreach (List<LevelEventControl_Base> controlsList in eventControls_rows)
            {
                foreach (LevelEventControl_Base eventControl in controlsList)
                {
                    LevelEvent_Base levelEvent = eventControl.levelEvent;
                    bool isAddOneshotBeatEvent = levelEvent is LevelEvent_AddOneshotBeat;
                    if (isAddOneshotBeatEvent)
                    {
                        levelEvent.barAndBeat = timeline.FixBarAndBeat(levelEvent.barAndBeat);
                    }
                }
            }

            // When rows were rebuilt, the per-row control lists were cleared earlier. They are
            // recreated empty, one per row, and every surviving control in the Rows tab is put
            // back under its event's row. That row must be a valid index into the new list.
            if (changingState != 0 && rowDataIsDifferent)
            {
                eventControls_rows.Clear();
                foreach (LevelEvent_MakeRow rowData in rowsData)
                {
                    eventControls_rows.Add(new List<LevelEventControl_Base>());
                }
                foreach (LevelEventControl_Base eventControl in eventControls)
                {
                    // Controls still in oldEvents are about to be deleted, so they are not
                    // regrouped.
                    if (!oldEvents.Contains(eventControl))
                    {
                        if (eventControl.tab == Tab.Rows)
                        {
                            int indexRow = eventControl.levelEvent.row;
                            eventControls_rows[indexRow].Add(eventControl);
                            eventControl.UpdateUI();
                        }
                    }
                }
            }
            if (changingState != 0 && spriteDataIsDifferent)
            {
                eventControls_sprites.Clear();
                foreach (LevelEvent_MakeSprite spriteData in spritesData)
                {
                    eventControls_sprites.Add(new List<LevelEventControl_Base>());
                }
                foreach (LevelEventControl_Base eventControl in eventControls)
                {
                    if (!oldEvents.Contains(eventControl))
                    {
                        if (eventControl.tabSection.tabIndex == (int)Tab.Sprites)
                        {
                            int indexRow = eventControl.levelEvent.row;
                            eventControls_sprites[indexRow].Add(eventControl);
                            eventControl.UpdateUI();
                        }
                    }
                }
            }

            // Stale controls are deleted last, after regrouping, so none of them is placed into a
            // new row or sprite list. This call empties oldEvents.
            if (changingState != 0)
            {
                DeleteEventControlsFromList(oldEvents);
            }

            // Create bookmarks
            timeline.ClearBookmarks();
            List<BookmarkData> datas = d.bookmarks;
            // The loop assumes each AddBookmark call appends to timeline.bookmarks, so the
            // bookmark at index lines up with datas[index] when its color is set.
            for (int index = 0; index < datas.Count; index++)
            {
                BookmarkData bookmarkData = datas[index];
                timeline.AddBookmark(timeline.GetPosXFromBarAndBeat(bookmarkData.barAndBeat));
                timeline.bookmarks[index].SetColor(bookmarkData.colorIndex);
            }

            // A full timeline redraw including controls happens only on a full load; incremental
            // updates already redrew the controls they changed.
            if (changingState == 0)
            {
                timeline.UpdateUI(updateControls: true);
            }

            UpdateUI_AllTabSections();
        }
    }
}
