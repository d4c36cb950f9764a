/*
 * Level event that, on its beat, picks which choreographed window renders the UI: the one whose
 * index equals the event's y. Every other dancer's window has UI rendering switched off, so
 * exactly the matching index shows it.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_SetMainWindow : LevelEvent_Base
    {
        [JsonProperty]
        [Description("editor.SetMainWindow.description", 42, 16)]
        public bool description { get { return false; } }

        public int window { get { return y; } }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                var wc = game.windowChoreographer;
                // Does nothing when the game has no window choreographer.
                if (wc != null)
                {
                    foreach (var dancer in wc.dancers)
                    {
                        int i = dancer.window.index;
                        dancer.window.shouldRenderUI = i == window;
                    }
                }
            });
        }
    }
}
