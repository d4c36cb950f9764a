/*
 * Room event that, on its beat, sets the content mode of the room indexed by the event's y to
 * Center, AspectFill or Real.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo( LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_SetRoomContentMode : LevelEvent_Base
    {
        [JsonProperty]
        [ToggleGroup(false, null, null, new string[3]
        {
            "Center",
            "AspectFill",
            "Real"
        }, true, 28)]
        public ContentMode mode { get; set; }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                // y is used directly as the index into game.rooms, so it must be a valid room
                // index.
                game.rooms[y].contentMode = mode;
            });
        }

        public override string CustomControlName()
        {
            return "Room";
        }

        public override string GetTooltipText()
        {
            return RDString.GetEnumValue(mode);
        }
    }
}
