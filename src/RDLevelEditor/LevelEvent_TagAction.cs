/*
 * Level event that runs, enables or disables tagged events by name at its beat. Enable and Disable
 * actions are scheduled once. Run actions are scheduled as two passes, one excluding sound and one
 * for sound only. When the level is itself running from a tag, a single pass is used instead,
 * matching the running tag's type. RunTag evaluates curly brackets in the name and dispatches to
 * the level method for the action.
 */
using System;
using RDLevelEditor;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true)]
    public class LevelEvent_TagAction : LevelEvent_Base
    {
        [JsonProperty("Action")]
        [Dropdown(new[]
        {
            "Run",
            "RunAll",
            "RunRandom",
            "Enable",
            "Disable",
            "EnableAll",
            "DisableAll"
        }, true)]
        public TagAction action { get; set; }

        [JsonProperty("Tag")]
        [InputField("", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, true)]
        public string tagName { get; set; }

        public override void Run()
        {
            var level = game.currentLevel;
            // The enable and disable actions have no sound split, so they are scheduled once with
            // soundOnly false.
            if (TagAction.Run != action && TagAction.RunAll != action && TagAction.RunRandom != action)
            {
                RunOnBeat(delegate
                {
                    RunTag(tagName, false, level);
                });
            }
            else if (!level.runningFromTag)
            {
                // Top-level run: two scheduled calls, one with ExcludeSound and one with
                // OnlySound, so together they cover every tagged event.
                RunTagOnBeat(tagName, false, level);
                RunTagOnBeat(tagName, true, level);
            }
            else
            {
                // Nested run: an OnlySound parent gives a sound-only pass, and any other type
                // gives the non-sound pass.
                RunTagOnBeat(tagName, level.runningTagEventType == TaggedEventType.OnlySound, level);
            }
        }

        private void RunTagOnBeat(string tagName, bool soundOnly, LevelBase level)
        {
            if (!soundOnly)
            {
                RunOnBeat(delegate
                {
                    RunTag(tagName, false, level);
                });
                return;
            }
            // The sound-only pass uses the longer RunOnBeat overload and passes this event's beat
            // explicitly.
            RunOnBeat(delegate
            {
                RunTag(tagName, true, level);
            }, false, null, beat, false, false, true);
        }

        private void RunTag(string tagName, bool soundOnly, LevelBase level)
        {
            // If evaluation throws, the message is printed and the unevaluated tag name is used.
            try { tagName = level.EvaluateCurlyBracketsInString(tagName); } catch (Exception e) { RDTools.RDClassDll.printem("Using curly brackets but is not a variable: " + e.Message); }
            // During a scrub refresh on bar, an event whose own tag equals the target is skipped,
            // so it doesn't rerun the tag it belongs to.
            if (conductor.isScrubbingRefreshOnBar && tag == tagName) return;

            // eventType only affects the three run actions; enable and disable ignore it.
            var eventType = soundOnly ? TaggedEventType.OnlySound : TaggedEventType.ExcludeSound;
            switch (action)
            {
                case TagAction.Run:
                    level.RunTagWithType(tagName, eventType);
                    break;
                case TagAction.RunAll:
                    level.RunTagContaining(false, eventType, tagName);
                    break;
                case TagAction.Enable:
                    level.EnableTag(tagName);
                    break;
                case TagAction.Disable:
                    level.DisableTag(tagName);
                    break;
                case TagAction.EnableAll:
                    level.EnableTagsContaining(tagName);
                    break;
                case TagAction.DisableAll:
                    level.DisableTagsContaining(tagName);
                    break;
                case TagAction.RunRandom:
                    level.RunRandomTagWithType(tagName, eventType);
                    break;
                default:
                    // Any action not listed throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override string GetTooltipText()
        {
            // Run shows only the tag name; the other actions show the action name above it.
            return action == TagAction.Run ? tagName : RDString.GetEnumValue(action) + "\n" + tagName;
        }
    }
}
