/*
 * Inspector panel for the set-clap-sounds event. Both when filling the UI from an event and when
 * saving back into it, the sound property's input is first pointed at the mixer path for the
 * event's row type: the classic or the oneshot player-one clap. Each property then updates or
 * saves itself.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace RDLevelEditor
{
	public class InspectorPanel_SetClapSounds : InspectorPanel
	{
		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_SetClapSounds levelEvent_SetClapSounds = (LevelEvent_SetClapSounds)levelEvent;
			bool isClassic = levelEvent_SetClapSounds.rowType == RowType.Classic;
			string sourceType = isClassic ? Filetype.MusicTrackType.PlayerOneClapClassic.ToString() : Filetype.MusicTrackType.PlayerOneClapOneshot.ToString();
			foreach (Property property in base.properties)
			{
				// The mixer path is set before UpdateUI, so the control is already configured for
				// this row type when it reads the event.
				if (property.name == "sound")
					((PropertyControl_Sound)property.control).soundInput.SetMixerPath(sourceType);

				property.UpdateUI(levelEvent);
			}
		}

		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_SetClapSounds levelEvent_SetClapSounds = (LevelEvent_SetClapSounds)levelEvent;
			bool isClassic = levelEvent_SetClapSounds.rowType == RowType.Classic;
			string sourceType = isClassic ? Filetype.MusicTrackType.PlayerOneClapClassic.ToString() : Filetype.MusicTrackType.PlayerOneClapOneshot.ToString();
			foreach (Property property in properties)
			{
				if (property.name == "sound")
					((PropertyControl_Sound)property.control).soundInput.SetMixerPath(sourceType);

				property.Save(levelEvent);
			}
		}
	}
}
