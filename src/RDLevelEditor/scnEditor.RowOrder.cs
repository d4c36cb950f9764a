/*
 * Reorders rows within a room by swapping a row with the nearest row of the same room above or
 * below it. MoveRowVertically finds that neighbour and updates selectedRowIndex. SwapRowPositions
 * then swaps the entries in rowsData and eventControls_rows together, since both are indexed by
 * row. It also rewrites every row number stored in row, action and sound events, so each event
 * keeps following its row. The move runs inside a save-state scope.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RDLevelEditor
{
    public partial class scnEditor
    {
        public bool MoveRowVertically(LevelEvent_MakeRow row, VerticalDirection direction)
        {
            using (new SaveStateScope())
            {
                // This is checked even though the row is passed in; the button handlers pass
                // rowsData[selectedRowIndex].
                if (selectedRowIndex == InvalidRowIndex)
                {
                    printe("no row was selected");
                    return false;
                }
                int selectedRow = rowsData.IndexOf(row);
                LevelEvent_MakeRow rowToSwap = null;
                if (direction == VerticalDirection.Down)
                {
                    // Rows of other rooms are skipped. With rooms [0, 1, 0], moving index 0 down
                    // skips index 1 and swaps with index 2, and selectedRowIndex becomes 2 so the
                    // selection follows the moved row.
                    for (int i = selectedRow + 1; i < rowsData.Count; i++)
                    {
                        LevelEvent_MakeRow loopRow = rowsData[i];
                        if (loopRow.room == row.room)
                        {
                            rowToSwap = loopRow;
                            selectedRowIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = selectedRow - 1; i >= 0; i--)
                    {
                        LevelEvent_MakeRow loopRow = rowsData[i];
                        if (loopRow.room == row.room)
                        {
                            rowToSwap = loopRow;
                            selectedRowIndex = i;
                            break;
                        }
                    }
                }
                // When no same-room row exists in that direction, order and selection stay
                // unchanged and the method returns false.
                if (rowToSwap == null)
                {
                    printe("Can't move further in the " + direction.ToString() + " direction.");
                    return false;
                }
                printe("RowToSwap: " + rowToSwap.character);
                SwapRowPositions(row, rowToSwap);
                return true;
            }
        }

        public void SwapRowPositions(LevelEvent_MakeRow a, LevelEvent_MakeRow b)
        {
            // Both rows must be in rowsData. Their indices are read before either list changes.
            int indexRow1 = rowsData.IndexOf(a);
            int indexRow2 = rowsData.IndexOf(b);
            rowsData[indexRow1] = b;
            rowsData[indexRow2] = a;
            // The whole control lists are swapped, then each control's event gets its new row
            // index.
            var tempEventControl = eventControls_rows[indexRow1];
            eventControls_rows[indexRow1] = eventControls_rows[indexRow2];
            eventControls_rows[indexRow2] = tempEventControl;
            foreach (LevelEventControl_Base control in eventControls_rows[indexRow1])
            {
                control.levelEvent.row = indexRow1;
                control.UpdateUI();
            }
            foreach (LevelEventControl_Base control in eventControls_rows[indexRow2])
            {
                control.levelEvent.row = indexRow2;
                control.UpdateUI();
            }

            // Events are collected first and rewritten afterwards. Setting row inline would let
            // the second check in the same iteration match an event that was just moved and swap
            // it back.
            List<LevelEvent_Base> row1EventsControls = new List<LevelEvent_Base>();
            List<LevelEvent_Base> row2EventsControls = new List<LevelEvent_Base>();
            foreach (LevelEventControl_Base control in eventControls_actions)
            {
                if (control.levelEvent.row == indexRow1)
                {
                    row1EventsControls.Add(control.levelEvent);
                }
                if (control.levelEvent.row == indexRow2)
                {
                    row2EventsControls.Add(control.levelEvent);
                }
                if (control.levelEvent is LevelEvent_ChangePlayersRows reorderRowsEvent)
                {
                    // Swaps the players and cpuMarkers entries at the two indices. Both values are
                    // read into temporaries before either ref is written.
                    ref RDPlayer orderRows1 = ref reorderRowsEvent.players[indexRow1];
                    ref RDPlayer orderRows2 = ref reorderRowsEvent.players[indexRow2];

                    var temp1 = reorderRowsEvent.players[indexRow2];
                    var temp2 = reorderRowsEvent.players[indexRow1];

                    orderRows1 = temp1;
                    orderRows2 = temp2;

                    ref Character cpuMarkerOrderRows1 = ref reorderRowsEvent.cpuMarkers[indexRow1];
                    ref Character cpuMarkerOrderRows2 = ref reorderRowsEvent.cpuMarkers[indexRow2];

                    var temp3 = reorderRowsEvent.cpuMarkers[indexRow2];
                    var temp4 = reorderRowsEvent.cpuMarkers[indexRow1];

                    cpuMarkerOrderRows1 = temp3;
                    cpuMarkerOrderRows2 = temp4;
                }
                if (control.levelEvent is LevelEvent_SpinningRows spinningRows)
                {
                    // A spin target on either swapped row is pointed at the other index, so it
                    // keeps targeting the same row.
                    if (spinningRows.toRow == indexRow1)
                    {
                        spinningRows.toRow = indexRow2;
                    }
                    else if (spinningRows.toRow == indexRow2)
                    {
                        spinningRows.toRow = indexRow1;
                    }
                }
            }
            // Sound events follow their rows the same way through the collected lists.
            foreach (LevelEventControl_Base control in eventControls_sounds)
            {
                if (control.levelEvent.row == indexRow1)
                {
                    row1EventsControls.Add(control.levelEvent);
                }
                if (control.levelEvent.row == indexRow2)
                {
                    row2EventsControls.Add(control.levelEvent);
                }
            }
            foreach (LevelEvent_Base ev in row1EventsControls)
            {
                ev.row = indexRow2;
            }
            foreach (LevelEvent_Base ev in row2EventsControls)
            {
                ev.row = indexRow1;
            }
            tabSection_rows.UpdateUI();
        }
    }
}
