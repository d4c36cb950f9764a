/*
 * Edits a FloatExpression2 position through an ExpPositionPicker, optionally showing it scaled by
 * 100 as a percentage. AddListeners reads the attribute flags, and UpdateUI and Save convert
 * between the stored value and the displayed one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_ExpPositionPicker : PropertyControl
	{
		public ExpPositionPicker expPositionPicker;
		
		bool percent;

		public override GameObject controlObject => expPositionPicker.gameObject;

		ExpPositionPickerAttribute controlAttribute => (ExpPositionPickerAttribute) propertyInfo.controlAttribute;

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			expPositionPicker.crosshair.SetActive(controlAttribute.crosshair);
			// The flag is cached here for UpdateUI and Save, so AddListeners must run first; in
			// percent mode the units button is disabled.
			percent = controlAttribute.percent;
			expPositionPicker.units.GetComponent<Button>().enabled = !percent;
			expPositionPicker.x.onEndEdit.AddListener(_ => action(null, expPositionPicker.PlayOnEndEdit ? "sndEditorValueChange" : null));
			expPositionPicker.y.onEndEdit.AddListener(_ => action(null, expPositionPicker.PlayOnEndEdit ? "sndEditorValueChange" : null));
		}

		public override void Setup() {}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			var expression2 = (FloatExpression2) GetEventValue(levelEvent);
			expPositionPicker.percent = expression2 * (percent ? 100f : 1f);
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			// The displayed value is divided back, clamped by the property info, then shown again.
			// In percent mode, typing 50 stores 0.5, and an out-of-range entry is replaced on
			// screen by the clamped value.
			var expression = ((FloatExpression2PropertyInfo) propertyInfo.NullableUnderlying).Clamp(expPositionPicker.percent / (percent ? 100f : 1f));
			expPositionPicker.percent = expression * (percent ? 100f : 1f);
			SetEventValue(levelEvent, expression);
		}
	}
}
