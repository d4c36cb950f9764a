/*
 * Level event that sets, during prebar, how the level times heart explosions: the explode type and
 * the interval in beats. The interval field is enabled in the inspector only while the type is not
 * Disabled, but Run stores the interval in every case.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnPrebar, -1, RoomsUsage.NotUsed, true, true, true, false, -10, true)]
    public class LevelEvent_SetHeartExplodeInterval : LevelEvent_Base
    {
        [JsonProperty]
        [Dropdown()]
        public HeartExplodeType intervalType { get; set; } = HeartExplodeType.GatherAndCeil;

        [JsonProperty("", "", null, "", false, true, "EnableIntervalIf", null)]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
        public float interval { get; set; } = 1;

        public bool EnableIntervalIf()
        {
            return this.intervalType != HeartExplodeType.Disabled;
        }

        public override void Run()
        {
            level.heartExplodeType = this.intervalType;
            // The interval is copied in beats exactly as entered.
            level.crotchetsToExplode = interval;
        }

        public override string GetTooltipText()
        {
            // With the defaults this reads as the localized type name followed by ": 1".
            return RDString.GetEnumValue(this.intervalType) + ": " + this.interval;
        }
    }
}
