/*
 * Moves a row's character between rooms and changes its draw order at the event's beat. Then, if
 * asked, it lays out the affected rooms again. Each nullable setting is applied only when it is
 * not null. The room move comes first, then the sort order, then the layer, then the slot in the
 * shared row order list. A room change or a real depth change marks the rooms for layout. The
 * transition type picks how that layout is done, and None skips it.
 */
using HeavyDutyInspector;
using System.Collections.Generic;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rooms = RoomsUsage.NotUsed, showGeneralTab = false, showDebugMessage = false)]
    public class LevelEvent_ReorderRow : LevelEvent_Base
    {
        /// <summary>
        /// The sorting layer and raw sorting order fields can be edited only in dev builds.
        /// </summary>
        public static bool EnableSortingOrderIf() => RDBase.isDev;
        [JsonProperty("", "")]
        [EnumInfo(true)]
        public RoomSelectType? newRoom { get; set; } = RoomSelectType.Room1;
        [JsonProperty("", "")]
        [Off]
        [IntInfo(1, 16)]
        public int? order { get; set; } = 1;
        [JsonProperty("", "", enableIf: nameof(EnableSortingOrderIf))]
        [Dropdown(new string[] { "Default", "Background", "Foreground" }, false)]
        [Off]
        public RDSortingLayer? sortingLayerName { get; set; } = RDSortingLayer.Default;
        [JsonProperty("", "", enableIf: nameof(EnableSortingOrderIf))]
        [Off]
        public int? sortingOrder { get; set; } = 0;
        [JsonProperty("", "")]
        [ToggleGroup(false)]
        public CharacterReorderType transition { get; set; }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                var r = level.rows[row];
                var c = r.ent;
                bool roomsChanged = false;

                // Saved before any change, so the old room is laid out again after a move.
                int previousRoom = r.room;
                // Stays -1 when no room change was asked for. That lets the layout step below skip
                // a second room.
                int actualRoom = -1;

                if (newRoom != null)
                {
                    actualRoom = (int)newRoom;
                    r.room = actualRoom;
                    // Keeps local transform values when moving under the new room's row container.
                    c.transform.SetParent(game.rooms[actualRoom].rowContainer, false);
                    roomsChanged = true;
                }

                if (sortingOrder != null)
                {
                    // Sets an explicit sort order. When one is given, the depth step below is
                    // skipped.
                    c.SetSortOrder((int)sortingOrder, true);
                }

                if (sortingLayerName != null)
                {
                    var rdsl = (RDSortingLayer)sortingLayerName;
                    string stringSortingLayer = rdsl == RDSortingLayer.Background ? "Background" : rdsl == RDSortingLayer.Foreground ? "Foreground" : "Default";
                    c.SetSortLayer(stringSortingLayer);
                }

                // The depth step applies only when order is set and sortingOrder is null.
                if (order != null)
                {
                    if (sortingOrder == null)
                    {
                        int lastDepth = c.sortDepth;
                        // Order is 1-based, so order 1 becomes sibling index and depth 0.
                        int newDepth = (int)order - 1;
                        c.transform.SetSiblingIndex(newDepth);

                        if (lastDepth != newDepth)
                        {
                            game.rowSortOrder.Remove(row);
                            // For example, with rowSortOrder [3,1,2], moving row 2 to order 1
                            // gives [3,1] after the removal and [2,3,1] after the insert.
                            game.rowSortOrder.Insert(newDepth, row);

                            // Gives consecutive sort orders to rows that have an entity. Rows
                            // without one are skipped and do not use up a number.
                            int i = 0;
                            foreach (int row2 in game.rowSortOrder)
                            {
                                if (level.rows[row2].ent)
                                {
                                    level.rows[row2].ent.SetSortOrder(i, false);
                                    i++;
                                }
                            }
                            roomsChanged = true;
                        }
                    }
                }
  
                
                // A layout happens only after a room move or a depth change, and only when the
                // transition is not None.
                if (roomsChanged && transition != CharacterReorderType.None)
                {
                    // CutToMoveBack passes false. Every other transition passes true.
                    game.rooms[previousRoom].RepositionRowsAndStrips((transition == CharacterReorderType.CutToMoveBack ? false : true));
                    if (actualRoom >= 0)
                    {
                        // update current room only if we reordered rows amongst rooms
                        game.rooms[actualRoom].RepositionRowsAndStrips((transition == CharacterReorderType.CutToMoveBack ? false : true));
                    }

                }
            });
        }
        public override string GetTooltipText()
        {
            // A row index outside the editor's row data gives an empty tooltip.
            if (row >= editor.rowsData.Count || row < 0)
                return string.Empty;
            var rowName = editor.rowsData[row].GetRowString(false);
            List<string> stuff = new() { rowName };
            if (newRoom != null)
            {
                stuff.Add(RDString.GetEnumValue((RoomSelectType)newRoom));
            }
            if (order != null)
            {
                // Shows the room name, then the order, one per line, and only for the fields that
                // are set.
                stuff.Add(string.Format("{0} {1}", RDString.Get("editor.ReorderRow.order"), order));
            }
            return string.Join('\n', stuff);
        }
    }
    public class InspectorPanel_ReorderSprite : InspectorPanel
    {
    }
}
