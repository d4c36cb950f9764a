/*
 * Inspector panel for an advance-text event. It edits the event's id and optional fade-out
 * duration, and previews which line of the matching floating-text event this advance will reveal.
 * UpdateUIInternal fills the fields from the event and looks up the floating text with the same
 * id. It shows that text's fade-out as the placeholder and counts earlier active advances to
 * choose the line to preview. SaveInternal writes back only the fade-out duration, and empty text
 * is stored as null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel_AdvanceText : InspectorPanel
	{
		public InputField id;
		public Text fragment;
		public InputField fadeOutDuration;

		void Awake()
		{
			base.Awake();
			// Only the id and fade-out fields are registered for edits; the fragment text is
			// display-only and is rebuilt on every UI update.
			AddOnEditListeners(null, id, fadeOutDuration);
			(fadeOutDuration as RDInputField).isNullableField = true;
		}

		public override void UpdateUIInternal(LevelEvent_Base levelEvent)
		{
			var e = (LevelEvent_AdvanceText)levelEvent;
			id.text = e.id.ToString();
			// A null duration is shown as empty text, and SaveInternal turns empty text back into
			// null, so the value survives a save round trip.
			fadeOutDuration.text = e.fadeOutDuration.HasValue ? e.fadeOutDuration.ToString() : "";

			fragment.text = "";

			if (e.active == true)
			{
				// If several floating texts share the id, the loop keeps overwriting, so the last
				// one in eventControls order wins along with its sort order.
				int lastSortOrder = -1;
				LevelEvent_FloatingText ft = null;

				foreach (var ec in editor.eventControls)
				{
					if (ec.levelEvent is LevelEvent_FloatingText ft_ && ft_.id == e.id)
					{
						ft = ft_;
						lastSortOrder = ft.sortOrder;
					}
				}

				if (ft == null)
				{
					// Returning here leaves the fragment empty and skips the final UpdateUIText
					// call.
					print("Missing FloatingText event with id: " + e.id);
					return;
				}

				// The placeholder shows the floating text's own fade-out, which is what applies
				// while this field is left empty.
				fadeOutDuration.placeholder.GetComponent<Text>().text = ft.fadeOutDuration.ToString();

				var sortOrder = e.sortOrder;
				// The count starts at 1 and grows by one for each active advance with the same id
				// whose sort order lies between the floating text and this event. Example:
				// floating text at 5 and advances at 7 and 9, with this one at 9, gives 2, so line
				// index 2 is shown.
				int advanceTextUntilMyCurrent = 1;

				foreach (var ec in editor.eventControls)
				{
					if (ec.levelEvent is LevelEvent_AdvanceText at && ec.levelEvent.active && e.id == at.id && at.sortOrder < e.sortOrder && at.sortOrder > lastSortOrder)
					{
						advanceTextUntilMyCurrent++;
					}
				}

				var splittedLyrics = LyricsGame.SplitLyricsLines(ft.GetLocalizedText());
				// An index at or past the number of split lines means this advance has no line
				// left to reveal, so it is marked red as unused.
				if (advanceTextUntilMyCurrent < splittedLyrics.Length)
				{
					fragment.color = Color.white;
					fragment.text = splittedLyrics[advanceTextUntilMyCurrent];
				}
				else
				{
					fragment.color = Color.red;
					fragment.text = RDString.Get("editor.FloatingText.unused");
				}
			}
			else
			{
				// Inactive events skip the lookup entirely and show the disabled label in gray.
				fragment.color = Color.gray;
				fragment.text = RDString.Get("editor.FloatingText.disabled");
			}

			RDEditorUtils.UpdateUIText(fragment, fragment.text);
		}

		public void SelectFloatingTextEvent()
		{
			foreach (var ec in editor.eventControls)
			{
				// Every floating-text control with the same id is selected in turn, not just the
				// first one.
				if (ec.levelEvent is LevelEvent_FloatingText ft && ft.id == (currentLevelEvent as LevelEvent_AdvanceText).id)
				{
					editor.SelectEventControl(ec, false);
				}
			}
		}

		protected override void SaveInternal(LevelEvent_Base levelEvent)
		{
			var e = (LevelEvent_AdvanceText)levelEvent;
			// Non-empty text is parsed with Convert.ToSingle, which throws on text that is not a
			// number.
			e.fadeOutDuration = RDUtils.IsNullOrEmpty(fadeOutDuration.text) ? null : (float?)Convert.ToSingle(fadeOutDuration.text);
		}
	}
}
