/*
 * Level event that advances the lyrics of the floating-text event sharing its id. In the editor,
 * floatingText finds the first matching floating text, duration falls back to its fade-out, and
 * GetTooltipText previews the line this advance reveals. On the beat, Run converts the optional
 * fade-out from beats to seconds. It then advances every lyrics instance listed by the first
 * matching floating text in the level data.
 */
using System.Linq;
using static LyricsGame;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, order = -10, usage = RoomsUsage.NotUsed, showInEditorTimeline = true, showInDecorationsTimeline = true)]
	public class LevelEvent_AdvanceText : LevelEvent_Base, IDurationHaver
	{
		[Json(Group = nameof(EditorType.Normal))]
		public int id { get; set; }

		[Json(Group = nameof(EditorType.Normal), VisibleIf = nameof(EnableFadeOutDurationIf))]
		public float? fadeOutDuration { get; set; }

		public float duration
		{
			// Outside the editor the getter returns NaN, since the fallback lookup goes through
			// editor event controls; the setter always stores an explicit override.
			get => (editor != null) ? (fadeOutDuration ?? this.floatingText.fadeOutDuration) : float.NaN;
			set => fadeOutDuration = value;
		}

		public bool EnableFadeOutDurationIf() => fadeOutDuration != null;

		/// <summary>
		/// Use for getting properties (DO NOT SET THEM DIRECTLY).
		/// </summary>
		public LevelEvent_FloatingText floatingText => editor.eventControls.Select(ec => ec.levelEvent as LevelEvent_FloatingText).FirstOrDefault(ft => ft != null && ft.id == id);

		public override void Run()
		{
			RunOnBeat(() =>
			{
				// A null fade-out stays null and is passed to AdvanceText as it is.
				float? validFadeOutDuration = fadeOutDuration == null ? null : (float?)conductor.DurationBeatsToTime(beat - 1f, fadeOutDuration.Value);

				// Find floating text events with id
				foreach (LevelEvent_Base floatingTextEvent in RDLevelData.current.levelEvents)
				{
					if (floatingTextEvent is LevelEvent_FloatingText ft && ft.id == id)
					{
						// If no lyrics are registered under this id, the search stops and nothing
						// advances.
						if (vfx.allLyrics.ContainsKey(id) == false) break;
						foreach (var x in ft.currentIds)
						{
							if (vfx.allLyrics.TryGetValue(x, out LyricsGame lyricsGame))
								lyricsGame.AdvanceText(validFadeOutDuration);
						}

						// Only the first matching floating text is used.
						return;
					}
				}
			});
		}

		public override string GetTooltipText()
		{
			// Counting starts at 1 and adds one for each active advance with this id placed after
			// the floating text and before this event.
			int advanceTextUntilMyCurrent = 1;
			var ft = floatingText;
			if (ft == null)
				return null;

			foreach (var ec in editor.eventControls)
			{
				if (ec.levelEvent is LevelEvent_AdvanceText at && ec.levelEvent.active && id == at.id && at.sortOrder < sortOrder && at.sortOrder > ft.sortOrder)
				{
					advanceTextUntilMyCurrent++;
				}
			}

			string[] splittedLyrics = LyricsGame.SplitLyricsLines(ft.GetLocalizedText());
			// Returns the trimmed line, or null when there is no line left for this advance.
			if (advanceTextUntilMyCurrent < splittedLyrics.Length)
				return splittedLyrics[advanceTextUntilMyCurrent].Trim();
			else
				return null;
		}
	}
}
