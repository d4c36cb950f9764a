/*
 * Level event that sets, during prebar, the level's heart explosion volume multiplier from a
 * whole-number percentage.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnPrebar, -1, RoomsUsage.NotUsed, true, false, true, false, -10, true)]
    public class LevelEvent_SetHeartExplodeVolume : LevelEvent_Base
    {
        [JsonProperty]
        [Description("editor.SetHeartExplodeVolume.description", 56, 16)]
        public bool description { get { return false; } }

        [JsonProperty]
        [InputField("%", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
        [IntInfo(0, int.MaxValue)]
        public int volume { get; set; } = 60;

        public override void Run()
        {
            // Converts percent to multiplier: the default 60 becomes 0.6, and since IntInfo allows
            // any non-negative value, 150 gives 1.5.
            level.heartExplodeMultiplier = volume * 0.01f;
        }

        public override string GetTooltipText()
        {
            return this.volume + "%";
        }
    }
}
