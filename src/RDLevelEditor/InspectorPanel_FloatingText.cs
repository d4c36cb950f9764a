/*
 * Binds a floating-text event to its inspector widgets and keeps its follow-up AdvanceText events
 * in step with it. UpdateUIInternal copies the event's fields into the controls, and SaveInternal
 * writes them back, parsing the numeric fields with Convert. The text anchor is split into a
 * column index and a row index for the two alignment toggle groups, then rebuilt when saving.
 * UpdateEvents adds AdvanceText events that share the floating text's id until there is one for
 * each lyric split after the first.
 */
using System;
using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel_FloatingText : InspectorPanel
	{
		public InputField lyrics;
		public ColorPicker color;
		public ColorPicker outlineColor;
		public ToggleGroup horizontalAlignment;
		public ToggleGroup verticalAlignment;
		public Dropdown textFont;
		public PositionPicker textPosition;
		public InputField size;
		public InputField angle;
		public ToggleGroup showChildren;
		public InputField fadeOutDuration;
		public ToggleGroup mode;
		public Image fillIcon;
		public Image outlineIcon;
		public Toggle narrate;
		public Dropdown narrationCategory;
		public GameObject narrationCategoryGO;
		public GameObject narrateToggleGO;

		private const int InvalidPosition = -1;
		private const char TimesSeparator = '\n';
		private const string Ln = "\n";

		private string oldText = "";

		private void Awake()
		{
			base.Awake();

			// Edits in the first group only save; edits in the second group also refresh the panel
			// from the current event, so the fill and outline icons and the narration-category row
			// follow the new values.
			AddOnEditListeners(null, lyrics, textPosition, horizontalAlignment, verticalAlignment, size, angle, showChildren, fadeOutDuration, mode);
			AddOnEditListeners(() => UpdateUI(currentLevelEvent), textFont, color, outlineColor, narrate, narrationCategory);

			// The narration widgets appear only when Narration.IsAvailable. The panel is 380 units
			// tall with them and 325 without them.
			narrationCategoryGO.SetActive(Narration.IsAvailable);
			narrateToggleGO.SetActive(Narration.IsAvailable);

			RDUtils.SizeDeltaY(GetComponent<RectTransform>(),
				Narration.IsAvailable
					? 380f
					: 325f);

			// Dropdown indices follow the order of the TextFont enum, and both UpdateUIInternal
			// and SaveInternal cast directly between that index and TextFont.
			RDEditorUtils.AddOptionsWithEnumValues<TextFont>(textFont);
			RDEditorUtils.AddOptionsWithEnumArray(narrationCategory, RDEditorConstants.availableNarrationCategories);
		}

		private void Update()
		{
			// oldText caches the last text that was rendered, so UpdateUIText runs only when the
			// field's content changes rather than on every frame.
			if (oldText != lyrics.text)
			{
				RDEditorUtils.UpdateUIText(lyrics.textComponent, lyrics.text);
				oldText = lyrics.text;
			}
		}

		public override void UpdateUIInternal(LevelEvent_Base levelEvent)
		{
			LevelEvent_FloatingText floatingText = (LevelEvent_FloatingText)levelEvent;
			lyrics.text = floatingText.text;
			RDEditorUtils.UpdateUIText(lyrics.textComponent, lyrics.textComponent.text);
			color.colorOrPalette = floatingText.color;
			outlineColor.colorOrPalette = floatingText.outlineColor;
			textPosition.percent = new Float2(floatingText.textPosition);
			size.text = floatingText.size.ToString();
			angle.text = floatingText.angle.ToString();
			textFont.value = (int)floatingText.font;
			RDEditorUtils.SetValue(showChildren, floatingText.showChildren ? "on" : "off");
			fadeOutDuration.text = floatingText.fadeOutDuration.ToString();
			RDEditorUtils.SetValue(mode, floatingText.mode.ToString());
			narrate.isOn = floatingText.narrate;
			// Array.IndexOf returns -1 when the stored category is not in
			// availableNarrationCategories.
			narrationCategory.value = System.Array.IndexOf(RDEditorConstants.availableNarrationCategories,
				floatingText.narrationCategory);
			UpdateShowNarrationCategory();

			// TextAnchor values run row by row in threes, from UpperLeft = 0 to LowerRight = 8, so
			// %3 gives the column and /3 gives the row. For example, MiddleRight = 5 gives
			// horizontal index 2 and vertical index 1.
			int i = Mathf.FloorToInt((int)floatingText.anchor % 3);
			RDEditorUtils.SetIndex(horizontalAlignment, i);
			int j = Mathf.FloorToInt((int)floatingText.anchor / 3);
			RDEditorUtils.SetIndex(verticalAlignment, j);
			fillIcon.color = floatingText.color.ToColor(true);
			outlineIcon.color = floatingText.outlineColor.ToColor(true);
		}

		protected override void SaveInternal(LevelEvent_Base levelEvent)
		{
			LevelEvent_FloatingText floatingText = (LevelEvent_FloatingText)levelEvent;
			floatingText.text = lyrics.text;
			floatingText.font = (TextFont)textFont.value;
			floatingText.color = color.colorOrPalette;
			floatingText.outlineColor = outlineColor.colorOrPalette;
			floatingText.textPosition = textPosition.percent.ToVector2();
			// Convert.ToInt32 throws on text that is not a whole number, such as "1.5".
			// Convert.ToSingle does the same for angle and fade-out duration when their text is
			// not numeric.
			floatingText.size = Convert.ToInt32(size.text);
			floatingText.angle = Convert.ToSingle(angle.text);
			floatingText.showChildren = (RDEditorUtils.GetValueFromActiveToggle(showChildren) == "on");
			floatingText.fadeOutDuration = Convert.ToSingle(fadeOutDuration.text);
			floatingText.mode = RDEditorUtils.GetEnumValueFromActiveToggle<FloatingTextMode>(mode);
			floatingText.narrate = narrate.isOn;
			// When narration is off, the event keeps whatever category it had before.
			if (narrate.isOn)
			{
				floatingText.narrationCategory = RDEditorConstants.availableNarrationCategories[narrationCategory.value];
			}

			int horizontalIdx = RDEditorUtils.GetIndexFromActiveToggle(horizontalAlignment);
			// This is the inverse of the split in UpdateUIInternal. For example, vertical index 2
			// and horizontal index 0 give 6, which is LowerLeft.
			var textAnchor = (TextAnchor)(RDEditorUtils.GetIndexFromActiveToggle(verticalAlignment) * 3 + horizontalIdx);
			floatingText.anchor = textAnchor;
			UpdateShowChildren(floatingText);
		}

		/// <summary>
		/// Scans every action control and refreshes only those holding an AdvanceText whose id
		/// matches this floating text.
		/// </summary>
		public void UpdateShowChildren(LevelEvent_FloatingText floatingText)
		{
			foreach(var control in editor.eventControls_actions)
			{
				if(control.levelEvent is LevelEvent_AdvanceText advanceText && advanceText.id == floatingText.id)
				{
					control.UpdateUI();
				}
			}
		}

		public void UpdateShowNarrationCategory()
		{
			narrationCategoryGO.SetActive(narrate.isOn && Narration.IsAvailable);
		}

		public void UpdateEvents()
		{
			using(new SaveStateScope())
			{
				int currentAmountOfCorrectEvents = 0;
				LevelEvent_FloatingText clickedFloatingText = currentLevelEvent as LevelEvent_FloatingText;
				// One AdvanceText is needed for each entry of splitLyrics after the first.
				int actionsNeeded = clickedFloatingText.splitLyrics.Length - 1;
				clickedFloatingText.showChildren = true;
				UpdateUI(clickedFloatingText);
				UpdateShowChildren(clickedFloatingText);

				foreach (var control in editor.eventControls_actions)
				{
					if (control.levelEvent is LevelEvent_AdvanceText advanceText &&
					    advanceText.id == clickedFloatingText.id)
					{
						currentAmountOfCorrectEvents += 1;
					}
				}

				// Events are only ever added, never removed. For example, 4 splits need 3 events;
				// if 1 exists, 2 are created, and if 3 or more exist, nothing happens.
				int eventsToCreate = actionsNeeded - currentAmountOfCorrectEvents;
				if (eventsToCreate > 0)
				{
					for (int i = 0; i < eventsToCreate; i++)
					{
						var levelEvent = new LevelEvent_AdvanceText();
						levelEvent.y = currentLevelEvent.y;
						levelEvent.id = ((LevelEvent_FloatingText)currentLevelEvent).id;
						var barAndBeat = currentLevelEvent.barAndBeat;
						// The new events land 1, 2, 3… beats after the floating text on the same
						// row. FixBarAndBeat is applied to each beat that would run past the end
						// of a bar.
						barAndBeat.beat += i + 1;
						levelEvent.barAndBeat = timeline.FixBarAndBeat(barAndBeat);
						editor.CreateEventControl(levelEvent, Tab.Actions, false);
					}
				}
			}
		}

		/// <summary>
		/// Counts matches at indices 0 through endIndex inclusive, and a negative endIndex gives 0.
		/// For example, ('a', "banana", 2) counts only index 1 and returns 1.
		/// </summary>
		public int CountOcurrencesInString(char character, string s, int endIndex)
		{
			int count = 0;
			int currentIdx = 0;
			foreach (char c in s)
			{
				if (currentIdx > endIndex)
				{
					return count;
				}
				if (c == character)
				{
					++count;
				}

				++currentIdx;
			}

			return count;
		}

		/// <summary>
		/// Collects the active floating texts in bar1000timesbeat order and copies them to the
		/// clipboard as tab-separated lines of the form level.&lt;folder&gt;.lyricsN and the quoted
		/// text. Here &lt;folder&gt; is the name of the directory holding the opened level. With
		/// andReplace set, each text is replaced by its [[key]] reference.
		/// </summary>
		private void DEBUG_FormatAllFloatingTextsToKeyboard(bool andReplace = false)
		{
			var keyboard = Path.GetFileName(Path.GetDirectoryName(editor.openedFilePath));
			var list = editor.eventControls.Select(x => x.levelEvent).OfType<LevelEvent_FloatingText>().ToList();
			list.Sort((left, right) => left.bar1000timesbeat.CompareTo(right.bar1000timesbeat));
			var strW = new StringWriter();
			// A using block accepts null, so no save-state scope is opened when the texts are not
			// being replaced.
			using (andReplace ? new SaveStateScope() : null)
			{
				int j = 1;
				foreach (var text in list)
				{
					if (!text.active)
					{
						continue;
					}

					string lyricLine = $"level.{keyboard}.lyrics{j}";
					strW.WriteLine(lyricLine + "\t\"" + text.text + "\"");
					if (andReplace)
					{
						text.text = "[[" + lyricLine + "]]";
					}

					// j advances only for active texts, so the numbering has no gaps.
					j++;
				}
			}

			GUIUtility.systemCopyBuffer = strW.ToString();
			strW.Dispose();
			// Show reloads the panel so that any replaced text appears in it.
			Show(currentEventControl);
			editor.LevelEditorPlaySound("sndEditorEventCreateMultiple");
		}
	}
}
