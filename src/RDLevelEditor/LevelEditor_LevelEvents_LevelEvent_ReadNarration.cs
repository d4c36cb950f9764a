/*
 * Speaks a line of narration at the event's beat. Localized pieces are substituted, color tags are
 * removed, and curly-bracket expressions are evaluated first. The text is built when Run is
 * called, and Narration.Say runs on the beat.
 */
using HeavyDutyInspector;
using RDLevelEditor;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rooms = RoomsUsage.NotUsed, showGeneralTab = false)]
    public class LevelEvent_ReadNarration : LevelEvent_Base
    {
        public override void Init()
        {
            base.Init();
            // New events start with localized example text in place of an empty string.
            text = RDString.Get("editor.ReadNarration.exampleText");
        }

        [JsonProperty("", "")]
        [Dropdown(new string[] { "Notification", "Description", "Subtitles", "Instruction" }, false)]
        public NarrationCategory category { get; set; } = NarrationCategory.Description;
        [JsonProperty("", "")]
        [InputField("", UnityEngine.UI.InputField.LineType.MultiLineNewline, 900, 84, false, true)]
        public string text { get; set; }
        public override void Run()
		{
			// Nothing is scheduled while scrubbing, or when narration for this category is turned
			// off.
			if (conductor.isScrubbing || !Narration.CheckCategoryEnabled(category))
				return;

			string textToSay = text;
			// Splits on '|'. A piece wrapped in [[ ]] is replaced by the localized string for its
			// key. For example, "Hi|[[some.key]]" becomes "Hi" plus a space plus that string.
			string[] parts = text.Split('|');
			for (var i = 0; i < parts.Length; i++)
			{
				var original = parts[i].Trim();
				if (original.StartsWith("[[") && original.EndsWith("]]"))
				{
					var fetched = original[2..^2];
					parts[i] = RDString.Get(fetched);
				}
			}

			// Pieces that were not replaced keep their own spaces, because only the key check used
			// the trimmed text.
			textToSay = string.Join(' ', parts);
			textToSay = RDUtils.RemoveRichTextColorTags(textToSay);
			textToSay = game.currentLevel.EvaluateCurlyBracketsInString(textToSay);
			RunOnBeat(() =>
			{
				Narration.Say(textToSay, category);
			});
		}
        public override string GetTooltipText()
        {
            return text;
        }
    }
    public class InspectorPanel_RenameWindow : InspectorPanel
    {
    }
}
