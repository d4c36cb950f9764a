/*
 * Picks an int property through a toggle group whose toggles carry the values as text, and hides
 * the background at the selected index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_PulsePicker : PropertyControl
	{
		public ToggleGroup  toggle;
		public Image[]      backgrounds;
		
		public override GameObject controlObject => toggle.gameObject;

		PulsePickerAttribute controlAttribute => (PulsePickerAttribute) propertyInfo.controlAttribute;

		IntPropertyInfo intPropertyInfo => (IntPropertyInfo) propertyInfo;

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			foreach (Transform t in toggle.transform)
			{
				var toggle = t.GetComponent<Toggle>();
				if (toggle != null) InspectorPanel.RegisterToggle(toggle, action, sfxName: "sndButtonClick");
			}
		}

		public override void Setup() {}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			object     obj   = GetEventValue(levelEvent);
			RDEditorUtils.SetValue(toggle, obj.ToString());
			UpdateToggleBackground(Convert.ToInt32(obj));
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			// The active toggle's value is converted to int and clamped to the property's min and
			// max before saving.
			int value = Convert.ToInt32(RDEditorUtils.GetValueFromActiveToggle(toggle));
			value = Mathf.Clamp(value, intPropertyInfo.min, intPropertyInfo.max);
			SetEventValue(levelEvent, value);
			UpdateToggleBackground(value);
		}

		private void UpdateToggleBackground(int selectedIndex)
		{
			// backgrounds is indexed by value: saving 2 hides backgrounds[2] and shows all the
			// others.
			for (var i = 0; i < backgrounds.Length; i++)
			{
				backgrounds[i].enabled = i != selectedIndex;
			}
		}
	}
}
