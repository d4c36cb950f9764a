/*
 * Inspector panel for the set-game-sound event. It runs the base update or save first, then tells
 * the sounds control which sound type the event holds. It passes false when filling the UI and
 * true when saving.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_SetGameSound : InspectorPanel
	{
		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			base.UpdateUIProperties(levelEvent);
			LevelEvent_SetGameSound levelEvent_SetGameSound = (LevelEvent_SetGameSound)levelEvent;
			foreach (Property property in base.properties)
			{
				if (property.name == "sounds")
				{
					((PropertyControl_SetGameSound)property.control).SetSoundType(levelEvent_SetGameSound.soundType, false);
				}
			}
		}

		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			base.SaveProperties(levelEvent);
			LevelEvent_SetGameSound levelEvent_SetGameSound = (LevelEvent_SetGameSound)levelEvent;
			foreach (Property property in base.properties)
			{
				if (property.name == "sounds")
				{
					((PropertyControl_SetGameSound)property.control).SetSoundType(levelEvent_SetGameSound.soundType, true);
				}
			}
		}
	}
}
