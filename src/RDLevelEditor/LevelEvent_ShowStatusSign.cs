/*
 * Level event that shows status-sign text at its beat, optionally narrated. Run resolves
 * localization keys inside the text and converts duration to seconds when it is counted in beats.
 * It then schedules the sign on the beat with curly-bracket expressions evaluated. Nothing runs
 * while the conductor is scrubbing. Decode turns narration off for levels saved at version 50 or
 * below.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RDLevelEditor;
using SteamworksHelper;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true)]
    public class LevelEvent_ShowStatusSign : LevelEvent_Base, IDurationHaver
    {
        [JsonProperty("")]
        [InputField("", UnityEngine.UI.InputField.LineType.MultiLineNewline, 200, 32, false, true)]
        public string text { get; set; } = "";

        [JsonProperty("")]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        [FloatInfo(0f, float.PositiveInfinity)]
        public float duration { get; set; } = 4f;

        [JsonProperty("")]
        [Checkbox]
        public bool useBeats { get; set; } = true;

        [JsonProperty("", EnableIf = "EnableNarrateIf")]
        [Checkbox]
        public bool narrate { get; set; } = true;

        /// <summary>
        /// Named by narrate's EnableIf, so the narrate checkbox is enabled only when
        /// Narration.IsAvailable is true.
        /// </summary>
        public bool EnableNarrateIf() => Narration.IsAvailable;

        public override void Decode(Dictionary<string, object> dict)
        {
            // This is written into the dictionary before base.Decode, so the forced false is what
            // gets loaded, overriding both the stored value and the true default.
            if (RDLevelData.current.settings.version <= 50)
                dict["narrate"] = false;
            base.Decode(dict);
        }

        public override void Run()
        {
            if (conductor.isScrubbing)
            {
                return;
            }
            var textBits = text.Split('|');
            for (int i = 0; i < textBits.Length; i++)
            {
                var textBit = textBits[i];
                // Pieces are split on '|' and a piece wrapped in [[ ]] is treated as a key;
                // Substring(2, Length - 4) strips the brackets. Example: "Hi |[[k]]|!" gives "Hi
                // ", the localized string for "k", and "!", joined with no separator.
                if (textBit.StartsWith("[[") && textBit.EndsWith("]]"))
                    textBits[i] = RDString.Get(textBit.Substring(2, textBit.Length - 4));
            }
            var textToShow = string.Join("", textBits);

            // Converts the beat count to seconds measured from this event's beat and writes the
            // result back into duration.
            if (useBeats)
                duration = conductor.DurationBeatsToTime(beat - 1, duration);

            RunOnBeat(() =>
            {
                // && binds tighter than ||, so narration happens when narrate is set, or when the
                // force-narrate setting is on and the level was loaded from an external path.
                game.statusText.SetStatusText(game.currentLevel.EvaluateCurlyBracketsInString(textToShow), null, duration, narrate || Persistence.GetForceNarrateCustomLevels() && scnGame.levelToLoadSource == LevelSource.ExternalPath);
            });
        }

        public override string GetTooltipText()
        {
            return text;
        }
    }
}
