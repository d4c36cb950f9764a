/*
 * Handles the row, sprite and transport buttons. DeleteRowClick removes the selected row with its
 * controls, decreases the row index of every later non-sprite event and adjusts row references
 * stored inside ChangePlayersRows and SpinningRows events. DeleteSpriteClick removes the selected
 * sprite's controls and data and shifts later sprite-tab events down by one. The rewind and next
 * buttons reset or move playback.
 */
using RDLevelEditor;
using SFB;
using System;
using System.Linq;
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
using TMPro;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void DeleteRowClick()
        {
            if (selectedRowIndex == InvalidRowIndex)
            {
                printe("no row selected, ignoring");
                return;
            }
            using var saveData = new SaveStateScope();
            int deletedRowIndex = selectedRowIndex;

            LevelEditorPlaySound("sndEditorPanelDelete", "LevelEditorActive");

            if(deletedRowIndex < rowsData.Count)
            {
                // The row's control list is read by index before any removal, so it still matches
                // rowsData at the same index.
                List<LevelEventControl_Base> rowControls = eventControls_rows[deletedRowIndex];
                LevelEvent_MakeRow rowData = rowsData[deletedRowIndex];
                // The loop ends only because DeleteEventControl removes each control from this
                // list through the control's container.
                while (rowControls.Count > 0)
                {
                    DeleteEventControl(rowControls[0], false, false);
                }
                eventControls_rows.Remove(rowControls);
                rowsData.Remove(rowData);

                // Events still pointing at the deleted row are collected and deleted after the
                // loop, because DeleteEventControl removes entries from eventControls, the list
                // being iterated.
                List<LevelEventControl_Base> eventControls_toBeDeleted = new List<LevelEventControl_Base>();
                foreach (LevelEventControl_Base eventControl in eventControls)
                {
                    LevelEvent_Base levelEvent = eventControl.levelEvent;
                    if (!levelEvent.isSpriteTabEvent)
                    {
                        if (levelEvent.row > deletedRowIndex)
                        {
                            levelEvent.row--;
                            eventControl.UpdateUI();
                        }
                        else if (levelEvent.row == deletedRowIndex)
                        {
                            eventControls_toBeDeleted.Add(eventControl);
                        }
                        if (levelEvent is LevelEvent_ChangePlayersRows)
                        {
                            var ce = (LevelEvent_ChangePlayersRows)levelEvent;
                            // Each entry after the deleted row moves one slot left, and the last
                            // slot keeps its old value.
                            for (int i = deletedRowIndex; i < ce.players.Length - 1; i++)
                            {
                                ce.players[i] = ce.players[i + 1];
                            }
                        } else if (levelEvent is LevelEvent_SpinningRows)
                        {
                            LevelEvent_SpinningRows sr = levelEvent as LevelEvent_SpinningRows;
                            // toRow is left alone only when both the event's row and toRow are the
                            // deleted row. Otherwise a toRow at or past the deleted row is reduced
                            // by one; deleting row 2 turns toRow 4 into 3 and toRow 2 into 1.
                            if (sr.toRow != deletedRowIndex || levelEvent.row != deletedRowIndex)
                            {
                                if (sr.toRow >= deletedRowIndex)
                                {
                                    sr.toRow--;
                                    eventControl.UpdateUI();
                                }
                            }
                        }
                    }
                }

                while(eventControls_toBeDeleted.Count > 0)
                {
                    LevelEventControl_Base c = eventControls_toBeDeleted[0];
                    printe("deleting: " + c.levelEvent);
                    eventControls_toBeDeleted.Remove(c);
                    DeleteEventControl(c, false, false);
                }

                selectedRowIndex = InvalidRowIndex;
                UpdateUI_AllTabSections();
                currentTabSection.ShowNothingSelectedPanel();
            }
        }

        public void DeleteSpriteClick()
        {
            LevelEvent_MakeSprite spriteData = SpriteHeader.GetSpriteData(selectedSprite);
            if(spriteData == null)
            {
                printe("no sprite selected, ignoring");
                return;
            }
            using var saveData = new SaveStateScope();
            LevelEditorPlaySound("sndEditorPanelDelete", "LevelEditorActive");

            int spriteIndex = SpriteHeader.GetSpriteDataIndex(spriteData.spriteId);
            List<LevelEventControl_Base> spriteControls = eventControls_sprites[spriteIndex];

            // The loop iterates a copy because DeleteEventControl removes controls from this list
            // while it runs.
            foreach (LevelEventControl_Base spriteControl in spriteControls.ToArray())
            {
                if (spriteControl.levelEvent.target == spriteData.spriteId)
                {
                    DeleteEventControl(spriteControl, false, false);
                }
            }
            eventControls_sprites.Remove(spriteControls);

            spritesData.Remove(spriteData);

            // Sprite-tab events store a sprite index in row, so events after the removed sprite
            // shift down by one to stay on their sprite.
            foreach (LevelEventControl_Base eventControl in eventControls)
            {
                LevelEvent_Base levelEvent = eventControl.levelEvent;
                if (levelEvent.isSpriteTabEvent && levelEvent.row > spriteIndex)
                {
                    levelEvent.row -= 1;
                    eventControl.UpdateUI();
                }
            }

            selectedSprite = null;
            UpdateUI_AllTabSections();
            currentTabSection.ShowNothingSelectedPanel();
        }

        public void RewindButtonClick()
        {
            if (eyedropperActive) CancelCrosshairSelection();
            LevelEditorPlaySound("sndEditorTransportScrub", "LevelEditorActive");
            startBar = 0;
            timeline.whereToGo = 0f;
            // Jumping to the first page happens only when there are no bookmarks.
            if (timeline.bookmarks.Count == 0) timeline.FirstPage();
            // A started game scene is reloaded; otherwise the game scene is unloaded.
            if (game.started) ReloadGameScene();
            else UnloadGameScene(true);
        }

        public void NextButtonClick()
        {
            // Skipping to the next bar only works during playback.
            if (isPlaying)
            {
                LevelEditorPlaySound("sndEditorTransportScrub", "LevelEditorActive");
                conductor.ScrubToNextBar(true, false, true);
            }
        }
    }
}
