/*
 * Edits a Float2 position with a PositionPicker, whose percent value is read and written directly
 * with no clamping.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_PositionPicker : PropertyControl
	{
		public PositionPicker positionPicker;

		public override GameObject controlObject => positionPicker.gameObject;

		PositionPickerAttribute controlAttribute => (PositionPickerAttribute) propertyInfo.controlAttribute;

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			PositionPickerAttribute positionPickerAttribute = (PositionPickerAttribute) propertyInfo.controlAttribute;
			positionPicker.crosshair.SetActive(positionPickerAttribute.crosshair);
			// A fixed units string from the attribute replaces the label. The label is shown when
			// units are fixed or switchable, and its button works only when units are switchable
			// and not fixed.
			positionPicker.units.text = positionPickerAttribute.units ?? positionPicker.units.text;
			positionPicker.units.gameObject.SetActive(positionPickerAttribute.switchUnits || positionPickerAttribute.units != null);
			positionPicker.units.GetComponent<Button>().interactable = positionPickerAttribute.switchUnits && positionPickerAttribute.units == null;
			// PlayOnEndEdit decides whether the edit plays a sound.
			positionPicker.x.onEndEdit.AddListener(_ => action(null, positionPicker.PlayOnEndEdit ? "sndEditorValueChange" : null));
			positionPicker.y.onEndEdit.AddListener(_ => action(null, positionPicker.PlayOnEndEdit ? "sndEditorValueChange" : null));
		}

		public override void Setup() {}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			object obj = GetEventValue(levelEvent);
			positionPicker.percent = (Float2) obj;
		}

		public override void Save(LevelEvent_Base levelEvent) => SetEventValue(levelEvent, positionPicker.percent);
	}
}
