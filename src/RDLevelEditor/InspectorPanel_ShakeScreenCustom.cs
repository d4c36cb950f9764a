/*
 * Keeps the unit label beside the custom shake's duration field in step with the event's useBeats
 * flag, showing the localized beats or seconds string. UpdateUIProperties sets the label before
 * refreshing each property. SaveProperties saves every property first and only then relabels, so
 * the label follows the useBeats value just saved.
 */
using DG.Tweening;
using Newtonsoft.Json;
using RDTools;

namespace RDLevelEditor
{
	public class InspectorPanel_ShakeScreenCustom : InspectorPanel
	{
		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_ShakeScreenCustom levelEvent_ShakeScreenCustom = (LevelEvent_ShakeScreenCustom)levelEvent;
			foreach (Property property in this.properties)
			{
				if (property.name == "duration")
				{
					// The cast means the duration property must use an input-field control, or an
					// InvalidCastException is thrown.
					var unit = ((PropertyControl_InputField)property.control).unit;
					string text;
					if (levelEvent_ShakeScreenCustom.useBeats)
					{
						text = RDString.Get("editor.beats");
					}
					else
					{
						text = RDString.Get("editor.unit.s");
					}
					unit.text = text;
				}
				property.UpdateUI(levelEvent);
			}
		}

		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_ShakeScreenCustom levelEvent_ShakeScreenCustom = (LevelEvent_ShakeScreenCustom)levelEvent;
			foreach (Property property in this.properties)
			{
				property.Save(levelEvent);
			}
			foreach (Property unitProperty in this.properties)
			{
				if (unitProperty.name == "duration")
				{
					var unit = ((PropertyControl_InputField)unitProperty.control).unit;
					string text;
					if (levelEvent_ShakeScreenCustom.useBeats)
					{
						text = RDString.Get("editor.beats");
					}
					else
					{
						text = RDString.Get("editor.unit.s");
					}
					unit.text = text;
				}
			}
		}
	}
}
