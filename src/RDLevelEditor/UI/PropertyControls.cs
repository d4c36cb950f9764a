using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	// The row dropdown inspector panels put above their properties when the event targets a row;
	// when the level has no rows the dropdown is hidden and a note says so.
	public class PropertyControl_RowLegacy : MonoBehaviour
	{
		public Dropdown dropdown;
		public GameObject dropdownContainer;
		public Text noRowsDescription;

		// Fits the control to what it shows: the dropdown, or the note.
		public void UpdateHeight()
		{
			var rect = (RectTransform)transform;
			float height = dropdownContainer.activeSelf
				? ((RectTransform)dropdownContainer.transform).sizeDelta.y
				: noRowsDescription.preferredHeight;
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
		}
	}

	// A line of explanatory text in an inspector ([Description(key, height, padding, alignment)]); it edits nothing.
	public class PropertyControl_Description : PropertyControl
	{
		public Text text;

		DescriptionAttribute controlAttribute => (DescriptionAttribute)propertyInfo.controlAttribute;

		public override GameObject controlObject => text.gameObject;

		public override void Setup()
		{
			DescriptionAttribute attribute = controlAttribute;
			text.alignment = attribute.alignment;
			RectTransform rect = text.rectTransform;
			rect.offsetMin = new Vector2(attribute.padding, rect.offsetMin.y);
			rect.offsetMax = new Vector2(-attribute.padding, rect.offsetMax.y);
			SetText(string.IsNullOrEmpty(attribute.key) ? "" : RDString.Get(attribute.key));
			SetPropertyControlHeight(attribute.height, false);
		}

		public void SetText(string value)
		{
			RDStringToUIText.Apply(text);
			text.text = value;
		}

		public override void AddListeners(InspectorPanel.ChangeAction action) { }

		public override void UpdateUI(LevelEvent_Base levelEvent) { }

		public override void Save(LevelEvent_Base levelEvent) { }
	}
}
