/*
 * Level event that bursts many copies of a text across the screen at its beat. Prepare creates 20
 * scrolling text objects per selected room ahead of time. Run sets up each one at the beat with a
 * random per-item value scaled by speed, heights taken from vfx.RDHeight, an opaque color and a
 * room chosen from the item's index, then starts it.
 */
using System.Collections;
using System.Collections.Generic;
using CircularBuffer;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRooms)]
    public class LevelEvent_TextExplosion : LevelEvent_Base
    {
        [JsonProperty("")]
        [InputField("", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, true)]
        public string text { get; set; } = "Example";

        [JsonProperty("")]
        [ColorInfo(false)]
        public ColorOrPalette color { get; set; } = Color.black;

        [JsonProperty("")]
        [ToggleGroup(false, null, null, null, true, 14)]
        public TextExplosionMode mode { get; set; }

        [JsonProperty("")]
        [InputField("%", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        [FloatInfo(1f, 1000f)]
        public float speed { get; set; } = 100f;

        [JsonProperty("")]
        public Ease ease { get; set; } = Ease.Linear;

        [JsonProperty("")]
        [ToggleGroup(false, null, null, null, true, 14)]
        public TextExplosionDirection direction { get; set; }

        private List<RDScrollyText> textExplosions;
        /// <summary>
        /// Texts per room. Prepare fills the list room by room in blocks of this size, and Run uses
        /// it to map each index back to its room.
        /// </summary>
        const int textCount = 20;

        public override void Init()
        {
            base.Init();
            // The default "Example" is replaced by the localized example text only when that key
            // exists.
            string text = RDString.GetWithCheck("editor.TextExplosion.exampleText", out var found);
            if (found)
            {
                this.text = text;
            }
        }

        public override IEnumerator Prepare()
        {
            textExplosions = new List<RDScrollyText>();
            foreach (var room in rooms)
            {
                for (int i = 0; i < textCount; i++)
                {
                    textExplosions.Add(RDScrollyText.Create());
                }
            }
            prepared = true;
            yield return null;
        }

        public override void Run()
        {
            RunOnBeat(delegate
            {
                // In samurai mode the stored text property itself is overwritten.
                if (RDString.samuraiMode)
                {
                    this.text = "Samurai.";
                }
                string text = RDEditorUtils.EscapeTextForJSON(this.text);
                // Random mode turns on the jumbo flag for every text.
                bool jumbo = mode == TextExplosionMode.Random;
                float speedMultiplier = speed / 100f;
                float halfHeight = vfx.RDHeight / 2f;
                float height = vfx.RDHeight;
                // Alpha is forced to 1 whatever the chosen color or palette entry holds.
                UnityEngine.Color color = this.color.ToColor(false).WithAlpha(1f);
                bool toRight = direction == TextExplosionDirection.Right;
                int i = 0;
                foreach (var item in textExplosions)
                {
                    // value lies in [0.5, 2.0) and is divided by speed as a fraction; at speed 200
                    // the result lies in [0.25, 1.0).
                    float value = UnityEngine.Random.value * 1.5f + 0.5f;
                    // i / textCount picks the room; with two rooms, items 0 to 19 go to rooms[0]
                    // and 20 to 39 go to rooms[1].
                    item.Setup(text, halfHeight, value / speedMultiplier, ease, height, 2f, jumbo, color, rooms[i / textCount], toRight).Run();
                    i+=1;
                }
            });
        }

        public override string GetTooltipText()
        {
            return text;
        }
    }
}
