/*
 * Keeps undo and redo history as whole-level snapshots. SaveState encodes the level with
 * EncodeData and appends a LevelState holding selection, tab, pages, selected row and sprite, and
 * timeline scroll. UndoOrRedo decodes a snapshot with DecodeData and restores the rest.
 * Navigational undo and redo walk the same history by navigationalStateIndex, restoring selection,
 * tabs, panels and scroll over the current level. Both methods return early while a state or file
 * change is under way or undo is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        /// <summary>
        /// Write-only. True tints the rewind, backward and forward buttons with the needs-reload
        /// color, and false resets them.
        /// </summary>
        private bool previewNeedsReload
        {
            set
            {
                Color color = value ? RDEditorConstants.NeedsReloadColor : RDEditorConstants.NormalColor;
                rewindButton.GetComponent<Button>().targetGraphic.color = color;
                backwardButton.GetComponent<Button>().targetGraphic.color = color;
                forwardButton.GetComponent<Button>().targetGraphic.color = color;
            }
        }

        public void SaveState(bool clearRedo = true, bool skipTimelinePos = false)
        {
            // Skips saving before initialization, while a state or file change runs, while a save
            // is already in progress, or when undo is off.
            if (!initialized || changingState != SaveStateReason.NoChange || changingFile || savingState || !undoEnabled)
            {
                return;
            }

            RDUtils.StartMeasuringTime(MeasuredOperation.SaveLevelEditorState);
            savingState = true;
            string level = EncodeData();
            bool repeatedState = false;
            if (undoStates.Count > 0)
            {
                LevelState oldState = undoStates.Last();
                // A snapshot counts as repeated only if data, tab and both page indices match the
                // newest one. In that case only its selection is refreshed, so a selection-only
                // change adds no step.
                repeatedState = level.Equals(oldState.data) && oldState.tab == currentTab && oldState.rowsTabIndex == selectedRowsTabPageIndex && oldState.spritesTabIndex == selectedSpritesTabPageIndex;
            }
            List<int> selectionIds = new List<int>();
            foreach (var control in selectedControls)
            {
                selectionIds.Add(control.levelEvent.uid);
            }
            if (repeatedState)
            {
                undoStates.Last().selectedIds = selectionIds;
            }
            else
            {
                // A real change marks the level as dirty. It also marks the preview for reload,
                // unless skipPreviewReloadUpdate was set for this one save; that flag is cleared
                // here.
                theresChangesToSave = true;
                if (skipPreviewReloadUpdate)
                {
                    skipPreviewReloadUpdate = false;
                }
                else
                {
                    previewNeedsReload = true;
                }
                // With skipTimelinePos, both scroll positions are stored as NaN, which UndoOrRedo
                // reads as "keep the current scroll". The x position is stored negated.
                undoStates.Add(new LevelState(level, selectionIds, currentTab, selectedRowsTabPageIndex, selectedRowIndex, selectedSpritesTabPageIndex, selectedSprite, skipTimelinePos ? float.NaN : -timeline.scrollviewContent.anchoredPosition.x, skipTimelinePos ? float.NaN : timeline.scrollViewVertContent.anchoredPosition.y));
                if (clearRedo)
                {
                    redoStates.Clear();
                    // A new edit discards redo history and resets navigation to the newest state.
                    navigationalStateIndex = 0;
                }
                // The oldest snapshot is dropped once more than MaxUndoSteps are held.
                if (undoStates.Count > MaxUndoSteps)
                {
                    undoStates.RemoveAt(0);
                }
            }
            savingState = false;
            // Set on every call that gets past the guard, including repeated states.
            unsavedIndicatorCheck = true;
        }

        public void ClearStateCache()
        {
            // Also clears the dirty flag along with both histories.
            theresChangesToSave = false;
            undoStates.Clear();
            redoStates.Clear();
        }

        private void Undo()
        {
            UndoOrRedo(false);
        }

        private void Redo()
        {
            UndoOrRedo(true);
        }

        private void NavigationalUndo()
        {
            UndoOrRedo(false, true);
        }

        private void NavigationalRedo()
        {
            UndoOrRedo(true, true);
        }

        private void UndoOrRedo(bool redo, bool navigationalOnly = false)
        {
            if (changingState != SaveStateReason.NoChange || changingFile || !undoEnabled)
            {
                return;
            }

            // Plain undo needs a state in undoStates, and plain redo needs one in redoStates.
            List<LevelState> statesList = redo ? redoStates : undoStates;
            bool canPerform = false;
            if (!navigationalOnly)
            {
                if (statesList.Count > 0)
                {
                    canPerform = true;
                }
            }
            else
            {
                // Navigational index 0 is the newest state. With 2 redo and 3 undo states, the
                // index runs 0 to 4, so undo works while it is below 4 and redo while it is above
                // 0.
                if ((redo && navigationalStateIndex > 0) || (!redo && navigationalStateIndex < redoStates.Count + undoStates.Count - 1))
                {
                    canPerform = true;
                }
            }
            if (!canPerform)
            {
                printe("nothing to " + (redo ? "redo" : "undo"));
                return;
            }

            using (new SaveStateScope(skipSaving: true))
            {
                // caching the colors used for optimizing the row controls
                string[] cachedPalette = new string[21];
                colorPalette.CopyTo(cachedPalette, 0);

                if (navigationalOnly)
                {
                    if (redo)
                    {
                        navigationalStateIndex--;
                    }
                    else
                    {
                        navigationalStateIndex++;
                    }
                }
                else
                {
                    if (!redo)
                    {
                        // On plain undo, the newest undo state, which is the current level, is
                        // appended to redoStates, and the state restored is the one before it.
                        // Plain redo takes the last redo state directly.
                        redoStates.Add(statesList.Pop());
                    }
                    // After a plain undo or redo, navigation restarts from the newest position.
                    navigationalStateIndex = redoStates.Count();
                }

                LevelState state;

                if (navigationalOnly)
                {
                    // An index at or above the redo count walks back into undoStates; below it,
                    // redoStates is read directly by index.
                    if (navigationalStateIndex >= redoStates.Count)
                    {
                        //Undo forwards (like redo)
                        int negativeIndex = undoStates.Count - (navigationalStateIndex - redoStates.Count + 1);
                        // With 2 redo and 3 undo states, index 2 gives undoStates[2] and index 4
                        // gives undoStates[0].
                        state = undoStates[negativeIndex];
                    }
                    else
                    {
                        //Redo backwards (like undo)
                        state = redoStates[navigationalStateIndex];
                    }
                }
                else
                {
                    state = statesList.Last();
                    // Only this path decodes level data; navigational steps leave the level data
                    // as it is.
                    DecodeData(state.data);
                }

                // Selection is rebuilt from the stored uids, with missing ones logged and skipped.
                SelectLevelEventControlsWithIds(state.selectedIds);
                ShowTabSection(state.tab, true, false);
                if (currentTab == Tab.Rows)
                {
                    // The page change applies only to the tab now shown.
                    tabSection_rows.ChangePage(state.rowsTabIndex, false);
                }
                else if (currentTab == Tab.Sprites)
                {
                    tabSection_sprites.ChangePage(state.spritesTabIndex, false);
                }
                int rowIndex = 0;
                // Each row's controls are moved into the container for that row's room. rowsData
                // and eventControls_rows share indices.
                foreach (List<LevelEventControl_Base> controlsRow in editor.eventControls_rows)
                {
                    int room = rowsData[rowIndex].room;
                    foreach (LevelEventControl_Base control in controlsRow)
                    {
                        control.transform.SetParent(tabSection_rows.container[room].transform, false);
                    }
                    rowIndex++;
                }
                int spriteIndex = 0;
                // Sprite controls are moved the same way, using the room from spritesData at the
                // same index.
                foreach (List<LevelEventControl_Base> controlsRow in editor.eventControls_sprites)
                {
                    int room = spritesData[spriteIndex].room;
                    foreach (LevelEventControl_Base control in controlsRow)
                    {
                        control.transform.SetParent(tabSection_sprites.container[room].transform, false);
                    }
                    spriteIndex++;
                }
                if (state.rowSelected >= 0)
                {
                    InspectorPanel_MakeRow makerowInspectorPanel = inspectorPanelManager.Get<InspectorPanel_MakeRow>();
                    // The panel is refreshed only when it is the last sibling, which uGUI draws on
                    // top of the others.
                    if (makerowInspectorPanel.transform.GetSiblingIndex() + 1 == makerowInspectorPanel.transform.parent.childCount)
                    {
                        printe("updated make row");
                        RowHeader.ShowPanel(state.rowSelected);
                    }
                }
                else if(state.spriteSelected != null)
                {
                    InspectorPanel_MakeSprite spriteInspectorPanel = inspectorPanelManager.Get<InspectorPanel_MakeSprite>();
                    if (spriteInspectorPanel.transform.GetSiblingIndex() + 1 == spriteInspectorPanel.transform.parent.childCount)
                    {
                        printe("updated make sprite");
                        SpriteHeader.ShowPanel(state.spriteSelected);
                    }
                }
                // Playhead following is turned off before scrolling. NaN positions, saved with
                // skipTimelinePos, leave the scroll unchanged.
                timeline.UnfollowPlayhead();
                if (!float.IsNaN(state.timelinePosX))
                {
                    timeline.ScrollTo(state.timelinePosX);
                }
                if (!float.IsNaN(state.timelinePosY))
                {
                    timeline.ScrollToVert(state.timelinePosY);
                }
                timeline.UpdateSetBeatModifiersCache();
                // Row controls always refresh after the beat-modifier cache is rebuilt.
                foreach (var row in eventControls_rows)
                {
                    foreach (var control in row)
                    {
                        control.UpdateUI();
                    }
                }
                // All controls refresh only when decoding changed the palette.
                if (!cachedPalette.SequenceEqual(colorPalette))
                {
                    foreach (var control in editor.eventControls)
                    {
                        control.UpdateUI();
                    }
                }
                if (!navigationalOnly)
                {
                    // The restored state is removed from the list it came from. Navigational steps
                    // leave both lists intact.
                    statesList.Remove(state);
                }
                // The level settings panel is refreshed only while it is open.
                if (rankSettingsPanel.gameObject.activeSelf)
                {
                    rankSettingsPanel.GetComponent<InspectorPanel_LevelSettings>().UpdateUI(false);
                }
            }
        }
    }
}
