/*
 * Changes the title of one game window at the event's beat: it overwrites the title, appends to
 * it, or resets it. The window index comes from the event's y. The event does nothing when the
 * game has no window choreographer.
 */
using HeavyDutyInspector;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rooms = RoomsUsage.NotUsed, showGeneralTab = false)]
    public class LevelEvent_RenameWindow : LevelEvent_Base
    {
        /// <summary>
        /// The event's y value is used directly as the index into the choreographer's dancers.
        /// </summary>
        public int window => y;

        [JsonProperty("", "")]
        [ToggleGroup(false)]
        public WindowNameAction action { get; set; } = WindowNameAction.Overwrite;
        /// <summary>
        /// Text is ignored, and locked, when the action is Reset.
        /// </summary>
        public bool EnableTextIf() => action != WindowNameAction.Reset;
        [JsonProperty("", "", enableIf: nameof(EnableTextIf))]
        [InputField("", UnityEngine.UI.InputField.LineType.SingleLine, 200, 14, false, true)]
        public string text { get; set; } = "";
        public override void Run()
        {
            // Without a window choreographer, nothing is scheduled.
            if (game.windowChoreographer == null)
                return;
            RunOnBeat(() =>
            {
                // content to execute on beat
                var win = game.windowChoreographer.dancers[window].window;
                printe($"setting name to window {window}, y {y}, tab {tab}");
                switch (action)
                {
                    case WindowNameAction.Reset:
                        win.ResetTitle();
                        break;
                    case WindowNameAction.Overwrite:
                        win.SetTitle(text);
                        break;
                    case WindowNameAction.Append:
                        // The second argument separates appending from the overwrite in the case
                        // above.
                        win.SetTitle(text, true);
                        break;
                }
            });
        }
        public override string GetTooltipText()
        {
            // Shows "+text" for Append, the plain text for Overwrite, and nothing for Reset.
            return action != WindowNameAction.Reset ? (action == WindowNameAction.Append ? "+" : "") + text : "";
        }
    }
    public class InspectorPanel_ReorderRooms : InspectorPanel
    {
    }
}
