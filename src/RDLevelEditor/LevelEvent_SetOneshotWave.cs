/*
 * Row event that, on its beat, changes the oneshot wave shape on the event's row and scales the
 * wave's height and width. The percentage inputs become multipliers, and the change is skipped
 * when the row has no entity.
 */
using Newtonsoft.Json;
using System;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, -1, RoomsUsage.NotUsed, true, true, true, false, 0, false)]
    public class LevelEvent_SetOneshotWave : LevelEvent_Base
    {
        [JsonProperty]
        [Dropdown(new string[] { "BoomAndRush", "Ball", "Spring", "Spike", "SpikeHuge", "Single" })]
        public WaveType waveType { get; set; }

        [JsonProperty]
        [InputField("%", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
        public int height { get; set; } = 100;

        [JsonProperty]
        [InputField("%", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
        public int width { get; set; } = 100;

        public override void Run()
        {
            RunOnBeat(() =>
            {
                var rowEnt = level.rows[row].ent;

                // Returns early when the row's entity is null, so the controller is never
                // dereferenced.
                if (rowEnt == null) return;

                rowEnt.oneshotRowController.waveManager.waveType = waveType;
                // The float cast keeps fractions: a height of 150 gives 1.5 and 50 gives 0.5,
                // whereas integer division would give 1 and 0.
                rowEnt.oneshotRowController.waveHeightMultiplier = (float)height / 100;
                rowEnt.oneshotRowController.waveWidthMultiplier = (float)width / 100;
            });
        }

        public override string CustomControlName()
        {
            return "RowAction";
        }

        public override string GetTooltipText()
        {
            return $"{RDString.GetEnumValue(waveType)}" 
            + $"\n{RDString.Get("editor.SetOneshotWave.height")} {height}%" 
            + $"\n{RDString.Get("editor.SetOneshotWave.width")} {width}%";
        }
    }
}
