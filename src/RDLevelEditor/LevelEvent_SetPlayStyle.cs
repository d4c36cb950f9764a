/*
 * Level event that, on its beat, sets the next bar to play and then switches the conductor's play
 * style. The next bar is either an offset from the current bar or an absolute bar clamped to at
 * least 1. The Relative setter reapplies NextBar, so switching modes reclamps the stored value.
 * Both fields are disabled in the inspector while the style is Loop, although Run still sets the
 * next bar.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_SetPlayStyle : LevelEvent_Base
    {
        [JsonProperty("PlayStyle", "", null, "", false, true, null, null)]
        [Dropdown(new string[] { "Normal", "Loop", "Prolong", "Immediately", "ExtraImmediately", "ProlongOneBar" })]
        public PlayStyleChange playStyle { get; set; } = PlayStyleChange.Normal;

        [JsonProperty("NextBar", "", null, "", false, true, "EnableIfNotLoop", null)]
        public int NextBar
        {
            get
            {
                return nextBar;
            }
            set
            {
                if (relative)
                {
                    nextBar = value;
                } else
                {
                    // Absolute bars start at 1, so setting 0 or -3 stores 1.
                    nextBar = Mathf.Max(1, value);
                }

                // When clamping changed the value, the inspector is refreshed so the field shows
                // the stored bar. Example: typing -2 in absolute mode stores 1 and triggers a
                // refresh.
                if (value != nextBar)
                {
                    inspectorPanel.UpdateUI(this);
                }
            }
        }

        [JsonProperty("Relative", "", null, "", false, true, "EnableIfNotLoop", null)]
        [Checkbox]
        public bool Relative { get { return relative; } set { relative = value; NextBar = nextBar; } }

        private int nextBar = 1;
        public bool relative = true;

        public bool EnableIfNotLoop()
        {
            return playStyle != PlayStyleChange.Loop;
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                if (relative)
                {
                    game.currentLevel.SetNextBarRelative(nextBar);
                } else
                {
                    game.currentLevel.SetNextBar(nextBar);
                }
                conductor.SetPlayStyle(playStyle, false);
            });
        }

        public override string GetTooltipText()
        {
            var list = new List<String>() {
                    RDString.GetEnumValue(playStyle)
                };
            if (playStyle != PlayStyleChange.Loop)
            {
                // Relative offsets always carry a sign: 3 shows as +3, -2 as -2 and 0 as +0;
                // absolute bars show plainly.
                var nextBarText = relative ? nextBar.ToString("+#;-#;+0") : nextBar.ToString();
                var nextBarLabel = RDString.Get("editor.SetPlayStyle.nextBar") + " " + nextBarText;
                list.Add(nextBarLabel);
            }
            
            return String.Join('\n', list);
        }
    }
}
