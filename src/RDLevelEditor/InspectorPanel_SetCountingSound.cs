/*
 * Inspector panel for the set-counting-sound event. Before each property updates or saves,
 * row-dependent context is fed into the controls. The custom-sounds control receives the event's
 * row data. The voice dropdown is limited to subdivision voices for oneshot rows, or counting
 * voices otherwise, with Custom appended in both cases. On save, the subdivision-offset slider
 * snaps to one editor division. The two static arrays hold those voice lists.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace RDLevelEditor
{
	public class InspectorPanel_SetCountingSound : InspectorPanel
	{
		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_SetCountingSound levelEvent_SetCountingSound = (LevelEvent_SetCountingSound)levelEvent;
			// With no rows this falls back to the counting voices, and the count check also keeps
			// rowsData from being indexed when it is empty. Example: a oneshot row gives the four
			// subdivision voices plus Custom, five options.
			var source = (editor.rowsData.Count > 0) && editor.rowsData[levelEvent.row].rowType == RowType.Oneshot ? subdivisionVoiceSources : countingVoiceSources;
			var voiceSources = source.Append(CountingVoiceSource.Custom).ToArray();
			foreach (Property property in base.properties)
			{
				if (property.name == "sounds" && scnEditor.instance.rowsData.Count > 0)
				{
					LevelEvent_MakeRow rowData = scnEditor.instance.rowsData[levelEvent_SetCountingSound.row];
					((PropertyControl_SetCountingSound)property.control).SetRowData(rowData);
				}
				if (property.name == "voiceSource")
				{
					((PropertyControl_Dropdown)property.control).SetDropdownOptions<CountingVoiceSource>(voiceSources, true);
				}
				property.UpdateUI(levelEvent);
			}
		}

		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_SetCountingSound levelEvent_SetCountingSound = (LevelEvent_SetCountingSound)levelEvent;
			var source = (editor.rowsData.Count > 0) && editor.rowsData[levelEvent.row].rowType == RowType.Oneshot ? subdivisionVoiceSources : countingVoiceSources;
			var voiceSources = source.Append(CountingVoiceSource.Custom).ToArray();
			foreach (Property property in base.properties)
			{
				if (property.name == "sounds" && scnEditor.instance.rowsData.Count > 0)
				{
					LevelEvent_MakeRow rowData = scnEditor.instance.rowsData[levelEvent_SetCountingSound.row];
					((PropertyControl_SetCountingSound)property.control).SetRowData(rowData);
				}
				if (property.name == "voiceSource")
				{
					var dropdown = ((PropertyControl_Dropdown)property.control);
					// Options are rebuilt only when the count differs, so saving does not reset
					// the dropdown while the row type is unchanged. With Custom the two lists have
					// 21 and 5 entries, so a change of row type always changes the length.
					if (dropdown.dropdownOptions.Length != voiceSources.Length)
						dropdown.SetDropdownOptions<CountingVoiceSource>(voiceSources, true);
				}
				if (property.name == "subdivOffset")
				{
					var slider = ((PropertyControl_Slider)property.control);
					// Example: with a denominator of 4 the slider snaps in steps of 0.25.
					slider.snapInterval = 1f / editor.denominator;
				}

				property.Save(levelEvent);
			}
		}

		public static readonly CountingVoiceSource[] countingVoiceSources = new CountingVoiceSource[]
		{
			CountingVoiceSource.JyiCount,
			CountingVoiceSource.JyiCountFast,
			CountingVoiceSource.JyiCountCalm,
			CountingVoiceSource.JyiCountTired,
			CountingVoiceSource.JyiCountVeryTired,
			CountingVoiceSource.JyiCountJapanese,
			CountingVoiceSource.IanCount,
			CountingVoiceSource.IanCountFast,
			CountingVoiceSource.IanCountCalm,
			CountingVoiceSource.IanCountSlow,
			CountingVoiceSource.IanCountSlower,
			CountingVoiceSource.WhistleCount,
			CountingVoiceSource.BirdCount,
			CountingVoiceSource.ParrotCount,
			CountingVoiceSource.OwlCount,
			CountingVoiceSource.OrioleCount,
			CountingVoiceSource.WrenCount,
			CountingVoiceSource.CanaryCount,
			CountingVoiceSource.SpearCount,
			CountingVoiceSource.JyiCountLegacy
		};

		public static readonly CountingVoiceSource[] subdivisionVoiceSources = new CountingVoiceSource[]
		{
			CountingVoiceSource.JyiCountEnglish,
			CountingVoiceSource.IanCountEnglish,
			CountingVoiceSource.IanCountEnglishCalm,
			CountingVoiceSource.IanCountEnglishSlow
		};
	}
}
