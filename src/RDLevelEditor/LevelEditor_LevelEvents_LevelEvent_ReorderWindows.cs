/*
 * Sets the stacking order of the game windows at the event's beat by handing the order array to
 * the window choreographer. The event does nothing when the game has no choreographer. The
 * inspector panel in this file, for the ready-get-set-go event, locks or unlocks the tick field
 * depending on whether the chosen phrase has a tick.
 */
using HeavyDutyInspector;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rooms = RoomsUsage.NotUsed, showGeneralTab = false)]
    public class LevelEvent_ReorderWindows : LevelEvent_Base
    {
        /// <summary>
        /// Each entry is a window index. The default keeps windows 0 to 3 in their natural order.
        /// </summary>
        [JsonProperty("", "")]
        [ReorderRooms(true)]
        public int[] order { get; set; } = { 0, 1, 2, 3 };
        public override void Run()
        {
            // Without a window choreographer, nothing is scheduled.
            if (game.windowChoreographer == null)
                return;
            RunOnBeat(() =>
            {
                // content to execute on beat
                game.windowChoreographer.zOrder = order;
            });
        }
    }
    /// <summary>
    /// Inspector for the ready-get-set-go event. The tick field can be edited only when
    /// EnableIfPhraseHasTick returns true.
    /// </summary>
    public class InspectorPanel_SayReadyGetSetGo : InspectorPanel
    {
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            LevelEvent_SayReadyGetSetGo levelEvent_SayReadyGetSetGo = (LevelEvent_SayReadyGetSetGo)levelEvent;
            foreach (Property property in this.properties)
            {
                // The tick field's interactable state is set before it refreshes, so the lock
                // matches the phrase that is currently selected.
                if (property.name == "tick")
                {
                    ((PropertyControl_InputField)property.control).inputField.interactable = levelEvent_SayReadyGetSetGo.EnableIfPhraseHasTick();
                }
                property.UpdateUI(levelEvent);
            }
        }
        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            LevelEvent_SayReadyGetSetGo levelEvent_SayReadyGetSetGo = (LevelEvent_SayReadyGetSetGo)levelEvent;
            foreach (Property property in this.properties)
            {
                // The tick field's interactable state is set again before each property is saved,
                // using the event's phrase at that point in the loop.
                if (property.name == "tick")
                {
                    ((PropertyControl_InputField)property.control).inputField.interactable = levelEvent_SayReadyGetSetGo.EnableIfPhraseHasTick();
                }
                property.Save(levelEvent);
            }
        }
    }
}
