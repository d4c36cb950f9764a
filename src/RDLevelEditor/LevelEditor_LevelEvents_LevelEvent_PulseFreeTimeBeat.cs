/*
 * Holds the settings for a free-time pulse: an action, a hold value, and a custom pulse that can
 * be edited only when the action is Custom. Run does nothing at play time. The event uses the
 * "FreeTimeBeat" custom control.
 */
using HeavyDutyInspector;
using RDLevelEditor;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnPrebar, rooms = RoomsUsage.NotUsed, usesMethodCache = true, showGeneralTab = false)]
    public class LevelEvent_PulseFreeTimeBeat : LevelEvent_Base
    {
        [JsonProperty("", "")]
        [ToggleGroup(true)]
        public PulseAction action { get; set; }
        [JsonProperty("", "")]
        public float hold { get; set; } = 0;
        public bool EnableCustomPulseIf() => action == PulseAction.Custom;
        /// <summary>
        /// This field can be edited only while EnableCustomPulseIf returns true, that is, while the
        /// action is Custom.
        /// </summary>
        [JsonProperty("", "", enableIf: nameof(EnableCustomPulseIf))]
        [PulsePicker]
        public int customPulse { get; set; } = 0;

        public override void Run()
        {
        }
        public override string CustomControlName() => "FreeTimeBeat";

    }
    public class InspectorPanel_ReadNarration : InspectorPanel
    {
    }
}
