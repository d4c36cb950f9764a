/*
 * Shows or hides one window of the window choreographer at the event's bar and beat; the window
 * index comes from the event's y. transparent and frameless can be null: null leaves that window
 * setting as it is, and any other value is applied after visibility. Both can be edited only when
 * RDBase.isAdvanced is set. Run does nothing when the game has no window choreographer.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rowsUsage = RoomsUsage.NotUsed, hasAdvancedProperties = true, canExecuteOnDJBeat = true, priority = -10)]
    public class LevelEvent_HideWindow : LevelEvent_Base
    {
        public int window => y;
        [OffAttribute]
        [Property, EnableIf(nameof(EnableIfDev))] public bool? transparent { get; set; } = false;
        [OffAttribute]
        [Property, EnableIf(nameof(EnableIfDev))] public bool? frameless { get; set; } = false;

        public static bool EnableIfDev()
        {
            return RDBase.isAdvanced;
        }

        [Property, ToggleGroup(onText: "editor.SetVisible.visible")] public bool show { get; set; } = false;

        public override void Run()
        {
            RunOnBeat(delegate
            {
                WindowChoreographer wc = game.windowChoreographer;
                if (wc == null)
                {
                    return;
                }
                // y is used directly as the index into dancers, with no range check here.
                WindowDancer windowDancer = wc.dancers[window];
                windowDancer.SetVisible(show);
                if (transparent != null)
                {
                    windowDancer.window.SetTransparent(transparent.Value);
                }
                if (frameless != null)
                {
                    windowDancer.window.SetFrameless(frameless.Value);
                }
            }, false);
        }

        public override string GetTooltipText()
        {
            // The tooltip only reflects show; transparent and frameless are not mentioned.
            if (!show)
            {
                return RDString.Get("editor.SetVisible.hide");
            }
            return RDString.Get("editor.SetVisible.show");
        }
    }
}
