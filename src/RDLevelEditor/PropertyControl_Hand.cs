/*
 * Maps a Hand enum property to a group of toggles. It selects the toggle whose value is the
 * lowercased enum name and reads the enum back from whichever toggle is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_Hand : PropertyControl
	{
		public ToggleGroup hand;

		public override GameObject controlObject => hand.gameObject;

		HandAttribute controlAttribute => (HandAttribute) propertyInfo.controlAttribute;

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			// Child objects without a Toggle component are skipped.
			foreach (Transform t in hand.transform)
			{
				var toggle = t.GetComponent<Toggle>();
				if (toggle != null) InspectorPanel.RegisterToggle(toggle, action, sfxName: "sndButtonClick");
			}
		}

		public override void Setup() {}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			object obj = GetEventValue(levelEvent);
			RDEditorUtils.SetValue(hand, obj.ToString().ToLower());
		}

		public override void Save(LevelEvent_Base levelEvent) => SetEventValue(levelEvent, RDEditorUtils.GetEnumValueFromActiveToggle(hand, Hand.Left));
	}
}
