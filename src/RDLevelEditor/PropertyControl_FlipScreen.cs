/*
 * Shows a two-element bool array, [horizontal, vertical], as four mutually exclusive toggles and
 * rebuilds the array from them on save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_FlipScreen : PropertyControl
	{
		public ToggleGroup toggleGroup;
		public Toggle      none;
		public Toggle      horizontally;
		public Toggle      vertically;
		public Toggle      bothAxes;

		public override GameObject controlObject => toggleGroup.gameObject;

		FlipScreenAttribute controlAttribute => (FlipScreenAttribute) propertyInfo.controlAttribute;

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			// All four toggles share the click sound and report through the same change action.
			InspectorPanel.RegisterToggle(none, action, sfxName: "sndButtonClick");
			InspectorPanel.RegisterToggle(horizontally, action, sfxName: "sndButtonClick");
			InspectorPanel.RegisterToggle(vertically, action, sfxName: "sndButtonClick");
			InspectorPanel.RegisterToggle(bothAxes, action, sfxName: "sndButtonClick");
		}

		public override void Setup() {}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			var bools = (GetEventValue(levelEvent) as IEnumerable<bool>)?.ToArray();

			// Each pair maps to exactly one toggle: [true,false] turns on horizontally,
			// [true,true] turns on bothAxes, and [false,false] turns on none.
			none.isOn         = !bools[0] && !bools[1];
			horizontally.isOn = bools[0] && !bools[1];
			vertically.isOn   = !bools[0] && bools[1];
			bothAxes.isOn     = bools[0] && bools[1];
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			// bothAxes sets both entries; none leaves both false, since it appears in neither
			// expression.
			var value = new[]
						{
							horizontally.isOn || bothAxes.isOn,
							vertically.isOn || bothAxes.isOn
						};
			SetEventValue(levelEvent, value);
		}
	}
}
