/*
 * Sets the draw order of the game's rooms at the event's beat, following the order array. The
 * first entry is drawn with the highest sorting order.
 */
using HeavyDutyInspector;
using RDLevelEditor;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rooms = RoomsUsage.NotUsed, showGeneralTab = false)]
    public class LevelEvent_ReorderRooms : LevelEvent_Base
    {
        [JsonProperty("", "")]
        [ReorderRooms(false)]
        public int[] order { get; set; } = { 0, 1, 2, 3 };
        public override void Run()
        {
            RunOnBeat(() =>
            {
                for (int i = 0; i < order.Length; i++)
                {
                    // Sorting order counts down from 4. For example, {2,0,1,3} gives room 2 order
                    // 4, room 0 order 3, room 1 order 2 and room 3 order 1.
                    int order = 4 - i;
                    int index = this.order[i];
                    game.rooms[index].renderQuad.GetComponent<Renderer>().sortingOrder = order;
                }
            });
        }
        public override string CustomControlName() => "ShowRooms";
    }
    public class InspectorPanel_ReorderRow : InspectorPanel
    {
    }
}
