/*
 * Shows floating text in one or more rooms at the event's bar and beat, and can also narrate it.
 * On creation the event takes the lowest id no other floating-text event in the editor uses, and
 * deleting it also deletes AdvanceText events that carry that id. Prepare replaces a [[key]]
 * localization marker with its string. On the first run it builds one LyricsGame per room and
 * records their ids in currentIds. A later run whose id is already in vfx.allLyrics resets and
 * re-advances those texts instead of creating new ones.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rowsUsage = RoomsUsage.ManyRoomsAndOnTop, hasAdvancedProperties = true, canExecuteOnDJBeat = true, priority = -10)]
    public class LevelEvent_FloatingText : LevelEvent_Base, IDurationHaver
    {
        /// <summary>
        /// Cache of floating-text ids for the level in allIdsLevel; it is rebuilt whenever
        /// RDLevelData.current changes to another level.
        /// </summary>
        private static List<int> allIds;
        private static RDLevelData allIdsLevel;

        private const char LyricsSeparator = '/';
        private const char LyricsSeparatorCJK = '／';
        private const char ln = '\n';

        [Property] public ColorOrPalette color { get; set; } = Color.white;
        [Property] public ColorOrPalette outlineColor { get; set; } = Color.black;
        [Property] public Vector2 textPosition { get; set; } = new Vector2(50, 50);
        [Property, IntInfo(0, int.MaxValue)] public int size { get; set; } = 8;
        [Property] public bool showChildren { get; set; } = true;
        [Property("fadeOutRate"), FloatInfo(0, float.PositiveInfinity)]
        public float fadeOutDuration { get; set; } = 3f;
        /// <summary>
        /// Exposes fadeOutDuration under the IDurationHaver name; both read and write the same
        /// value.
        /// </summary>
        public float duration
        {
            get => fadeOutDuration;
            set => fadeOutDuration = value;
        }
        [Property] public FloatingTextMode mode { get; set; } = FloatingTextMode.FadeOut;
        [Property] public TextAnchor anchor { get; set; } = TextAnchor.MiddleCenter;
        public bool EnableNarrateIf() => Narration.IsAvailable;
        [Property, EnableIf(nameof(EnableNarrateIf)), Checkbox] public bool narrate { get; set; } = true;
        [Property, EnableIf(nameof(EnableNarrateIf))]
        public NarrationCategory narrationCategory { get; set; } = NarrationCategory.Subtitles;

        [Property] public int id { get; set; }
        [Property] public string text { get; set; }
        [Property] public string times { get; set; }
        [Property] public TextFont font { get; set; }
        [Property] public float angle { get; set; }

        public string[] splitLyrics => LyricsGame.SplitLyricsLines(this.text, true);

        /// <summary>
        /// Filled by Run in the same order as rooms.
        /// </summary>
        public int[] currentIds;	// in OnBar, currentIds[0] == id

        public override void Init()
        {
            base.Init();
            text = RDString.Get("editor.FloatingText.text.example");
        }

        public override void OnCreate()
        {
            base.OnCreate();
            GenerateNewID();
        }

        /// <summary>
        /// id starts at -1 and is incremented before each scan, so 0 is the first candidate. Every
        /// duplicate restarts the scan with the next number; with ids 0 and 1 taken by other
        /// events, the result is 2. The event itself is skipped so its own id does not count.
        /// </summary>
        public void GenerateNewID()
        {
            id = -1;

            bool isDupe = false;

            do
            {
                id++;
                isDupe = false;
                foreach (LevelEventControl_Base evtc in editor.eventControls)
                {
                    if (evtc.levelEvent is LevelEvent_FloatingText && (evtc.levelEvent as LevelEvent_FloatingText).id == id && this != evtc.levelEvent)
                    {
                        isDupe = true;
                    }
                }
            } while (isDupe);
        }

        public override void OnDelete()
        {
            // AdvanceText events linked by id are gathered first and then deleted in one call.
            using var state = new SaveStateScope(true, false, false);
            List<LevelEventControl_Base> list = new List<LevelEventControl_Base>();
            foreach (LevelEventControl_Base levelEventControl_Base in editor.eventControls)
            {
                if (levelEventControl_Base.levelEvent is LevelEvent_AdvanceText && (levelEventControl_Base.levelEvent as LevelEvent_AdvanceText).id == id)
                {
                    list.Add(levelEventControl_Base);
                }
            }
            editor.DeleteEventControlsFromList(list, false);
        }

        public string GetLocalizedText()
        {
            string localizationStartTag = "[[";
            string localizationEndTag = "]]";
            // Only the first "[[" and the first "]]" are used. "Hi [[greet]]!" gives oldText
            // "[[greet]]" and key "greet". If the end marker is missing or comes first, the text
            // is returned as is.
            int localizationStart = this.text.IndexOf(localizationStartTag);
            int localizationEnd = this.text.IndexOf(localizationEndTag);
            if (localizationStart == -1 || localizationEnd == -1 || localizationStart >= localizationEnd)
            {
                return this.text;
            }

            var oldText = this.text.Substring(localizationStart, localizationEnd + localizationEndTag.Length - localizationStart);
            var key = oldText.Replace(localizationStartTag, "").Replace(localizationEndTag, "");
            bool available;
            var localizedText = RDString.GetWithCheck(key, out available);
            if (available)
            {
                // Replace swaps every copy of the same marker. If the key is not available, the
                // text keeps its marker.
                return this.text.Replace(oldText, localizedText);
            }
            return this.text;
        }

        public override System.Collections.IEnumerator Prepare()
        {
            // text is overwritten in place, so after Prepare the event holds the localized string
            // rather than the marker.
            this.text = GetLocalizedText();
			prepared = true;
			yield return null;
        }

        public override void Decode(Dictionary<string, object> dict)
        {
            // Levels saved at version 50 or below have narration forced off. The old category name
            // "Main" is renamed "Fallback" before the base decoder reads the dictionary.
            if (RDLevelData.current.settings.version <= 50)
            {
                dict["narrate"] = false;
            }

            if (dict.ContainsKey("narrationCategory") && (string)dict["narrationCategory"] == "Main")
            {
                dict["narrationCategory"] = "Fallback";
            }

            base.Decode(dict);
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                // An existing entry means an earlier run already created the texts. Those texts,
                // found through the currentIds array from that run, are reset and advanced again
                // rather than rebuilt.
                if (vfx.allLyrics.ContainsKey(id))
                {
                    foreach (int id in currentIds)
                    {
                        LyricsGame lyricsGame = vfx.allLyrics[id];
                        lyricsGame.Reset();
                        lyricsGame.AdvanceText(null);
                    }
                    return;
                }
                else
                {
                    // Converts fadeOutDuration from beats to time, counted from beat - 1.
                    float duration = conductor.DurationBeatsToTime(beat - 1, fadeOutDuration);

                    // Maps percent coordinates to pixel offsets from the screen centre. With
                    // RDWidth 352, x = 50 gives floor(0) - 0.5 = -0.5 and x = 100 gives floor(176)
                    // - 0.5 = 175.5.
                    Vector2 floatingTextPosition = new Vector2(Mathf.Floor(vfx.RDWidth * (textPosition.x / 100 - 0.5f)) - 0.5f, Mathf.Floor(vfx.RDHeight * (textPosition.y / 100 - 0.5f)) - 0.5f);
                    currentIds = new int[rooms.Length];
                    for (int i = 0; i < rooms.Length; i++)
                    {
                        int indexOfRoom = rooms[i];
                        // Only the first room uses the event's own id. Every other room gets a
                        // temporary id, so each LyricsGame has a distinct key.
                        int id = i == 0 ? this.id : GenerateNewTempId();
                        currentIds[i] = id;
                        // A room index of -1 or a room in peek-window mode makes the text not
                        // visible.
                        bool room_visible = indexOfRoom != -1 && !game.rooms[indexOfRoom].peekWindowMode;
                        LyricsGame lyricsBit = vfx.MakeLyrics(text, font, floatingTextPosition, size, angle, color.ToColor(), indexOfRoom, id, duration, mode == FloatingTextMode.HideAbruptly, outlineColor.ToColor(), anchor, room_visible, !RDUtils.IsNullOrEmpty(tag));
                        lyricsBit.AdvanceText(null);
                    }

                    // No narration while the conductor is scrubbing. Otherwise narration runs if
                    // the event asks for it or if forced narration is on for a level loaded from
                    // an external path.
                    if (Narration.CheckCategoryEnabled(narrationCategory) && !conductor.isScrubbing)
                    {
                        if (narrate || (Persistence.GetForceNarrateCustomLevels() && scnGame.levelToLoadSource == LevelSource.ExternalPath))
                        {
                            // The split lyric lines are joined with no separator and their colour
                            // tags are removed. If curly-bracket evaluation throws, the error is
                            // logged and the unevaluated text is still spoken.
                            string textToNarrate = RDUtils.RemoveRichTextColorTags(String.Join("", this.splitLyrics));

                            try
                            {
                                textToNarrate = game.currentLevel.EvaluateCurlyBracketsInString(textToNarrate);
                            }
                            catch (Exception ex)
                            {
                                RDTools.RDClassDll.printem("Using curly brackets but is not a variable: " + ex.Message);
                            }
                            Narration.Say(textToNarrate, narrationCategory);
                        }
                    }
                }
            }, false);
        }

        /// <summary>
        /// Builds the id cache from the level's floating-text events once per level, then merges
        /// every key currently in vfx.allLyrics. It returns the lowest non-negative integer not in
        /// that set; with {0, 1, 3} it returns 2.
        /// </summary>
        private int GenerateNewTempId()
        {
            if (allIds == null || allIdsLevel != RDLevelData.current)
            {
                allIdsLevel = RDLevelData.current;
                allIds = new List<int>();
                foreach (var evt in RDLevelData.current.levelEvents)
                {
                    if (evt is LevelEvent_FloatingText floatingText)
                    {
                        allIds.Add(floatingText.id);
                    }
                }
            }

            foreach (var id in vfx.allLyrics.Keys)
            {
                if (!allIds.Contains(id))
                {
                    allIds.Add(id);
                }
            }

            int result = -1;
            for (int i = 0; i < int.MaxValue; i++)
            {
                if (!allIds.Contains(i))
                {
                    result = i;
                    break;
                }
            }
            // Stays -1 only if every value below int.MaxValue is taken.
            return result;
        }

        public override string GetTooltipText()
        {
            return text;
        }

        public override void CopyFromInternal(LevelEvent_Base levelEvent)
        {
            LevelEvent_FloatingText evt = (LevelEvent_FloatingText)levelEvent;
            text = evt.text;
            times = evt.times;
            color = evt.color;
            font = evt.font;
            textPosition = evt.textPosition;
            size = evt.size;
            angle = evt.angle;
            fadeOutDuration = evt.fadeOutDuration;
            mode = evt.mode;
            outlineColor = evt.outlineColor;
            anchor = evt.anchor;
            narrate = evt.narrate;
            narrationCategory = evt.narrationCategory;
            // The copy also receives the source's id, so both events end up sharing one id.
            id = evt.id;
        }
    }
}
