/*
 * Turns screen colour inversion on or off in each room the event targets. Run schedules one beat
 * callback per room, and each callback inverts only its own room.
 */
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rowsUsage = RoomsUsage.ManyRoomsAndOnTop, hasAdvancedProperties = true, canExecuteOnDJBeat = true, priority = -10)]
    public class LevelEvent_InvertColors : LevelEvent_Base
    {
        [Property, ToggleGroup("", newLine: true)] public bool enable { get; set; } = true;

        public override void Run()
        {
            // In C# 5 and later, each foreach iteration has its own room variable, so each
            // delegate keeps the room it was created for.
            foreach (var room in rooms) {
                RunOnBeat(delegate
                {
                    vfx.InvertScreenColors(enable, room);
                }, false);
            }
        }

        public override string GetTooltipText()
        {
            return RDString.Get(enable ? "editor.InvertColors.enable.on" : "editor.InvertColors.enable.off");
        }
    }
}
