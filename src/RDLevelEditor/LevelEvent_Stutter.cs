/*
 * Level event that adds or cancels a stutter in each selected room. Decode clamps loaded values
 * through Validate. Prepare enables every selected room's stutter component before play. Run then
 * passes beat positions shifted down by one to each room's stutter, either to add a loop or to end
 * stutters at this beat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRooms)]
    public class LevelEvent_Stutter : LevelEvent_Base
    {
        [JsonProperty("")]
        [ToggleGroup(false, null, null, null, true, 14)]
        public StutterAction action { get; set; }

        public bool EnableIfAdd() => action == StutterAction.Add;

        [JsonProperty("", EnableIf = "EnableIfAdd")]
        [FloatInfo(1f, float.PositiveInfinity)]
        public float sourceBeat { get; set; } = 1f;

        [JsonProperty("", EnableIf = "EnableIfAdd")]
        [FloatInfo(0f, float.PositiveInfinity)]
        public float length { get; set; } = 1f;

        [JsonProperty("", EnableIf = "EnableIfAdd")]
        [IntInfo(1, int.MaxValue)]
        public int loops { get; set; } = 1;

        public override void Decode(Dictionary<string, object> dict)
        {
            base.Decode(dict);
            Validate();
        }

        /// <summary>
        /// Keeps values usable. Example: an event on beat 5 with sourceBeat 8 gets sourceBeat 5. A
        /// length of -2 becomes 0 and then 1, and loops below 1 become 1.
        /// </summary>
        public void Validate()
        {
            sourceBeat = Mathf.Clamp(sourceBeat, 1, beat);
            length = Mathf.Max(length, 0);
            loops = Math.Max(loops, 1);
            if (length == 0)
            {
                length = 1;
            }
        }

        /// <summary>
        /// Enables each room's stutter before play, so Run can call it without setup, then marks
        /// the event prepared.
        /// </summary>
        public override IEnumerator Prepare()
        {
            foreach (var statusText in rooms)
            {
                game.rooms[statusText].stutter.enabled = true;
            }
            prepared = true;
            yield return null;
        }

        public override void Run()
        {
            foreach (var curRoomIdx in rooms)
            {
                scrStutter curRoomStutter = game.rooms[curRoomIdx].stutter;
                switch (action)
                {
                    case StutterAction.Add:
                        curRoomStutter.AddStutter(beat - 1, sourceBeat - 1, length, loops);
                        break;
                    case StutterAction.Cancel:
                        curRoomStutter.EndStutterOnBeat(beat - 1);
                        break;
                    default:
                        // Any action other than Add or Cancel throws.
                        throw new ArgumentOutOfRangeException(nameof(action), action, null);
                }
            }
        }

        public override string GetTooltipText()
        {
            // Cancel shows only the action name; Add lists source beat, length and loops on
            // separate lines.
            return action == StutterAction.Cancel
                ? RDString.GetEnumValue(action)
                : $"{RDString.Get("editor.Stutter.sourceBeat")} {sourceBeat}\n" + $"{RDString.Get("editor.Stutter.length")} {length}\n" + $"{RDString.Get("editor.Stutter.loops")} {loops}";
        }
    }
}
