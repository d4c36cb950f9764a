/*
 * Keeps the action dropdown for show-hands events consistent with the chosen hand. Both hands
 * offer Show, Hide, Raise and Lower, while a single hand offers only Show and Hide. Each method
 * rebuilds the options only when their count differs from the set the current hand needs.
 */
using DG.Tweening;
using Newtonsoft.Json;
using RDTools;

namespace RDLevelEditor
{
	public class InspectorPanel_ShowHands : InspectorPanel
	{
		private readonly HandAction[] defaultHandActions = new HandAction[]
		{
			HandAction.Show,
			HandAction.Hide
		};

		private readonly HandAction[] bothHandActions = new HandAction[]
		{
			HandAction.Show,
			HandAction.Hide,
			HandAction.Raise,
			HandAction.Lower
		};

		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_ShowHands levelEvent_ShowHands = (LevelEvent_ShowHands)levelEvent;
			foreach (Property property in this.properties)
			{
				if (property.name == "action")
				{
					PropertyControl_Dropdown propertyControl_Dropdown = (PropertyControl_Dropdown)property.control;
					HandAction[] array = (levelEvent_ShowHands.hand == Hand.Both) ? this.bothHandActions : this.defaultHandActions;
					// Comparing lengths is enough because the two sets have different sizes, two
					// and four.
					if (propertyControl_Dropdown.dropdownOptions.Length != array.Length)
					{
						propertyControl_Dropdown.SetDropdownOptions(array, true);
					}
				}
				property.UpdateUI(levelEvent);
			}
		}

		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_ShowHands levelEvent_ShowHands = (LevelEvent_ShowHands)levelEvent;
			foreach (Property property in this.properties)
			{
				if (property.name == "action")
				{
					PropertyControl_Dropdown propertyControl_Dropdown = (PropertyControl_Dropdown)property.control;
					HandAction[] array = (levelEvent_ShowHands.hand == Hand.Both) ? this.bothHandActions : this.defaultHandActions;
					if (propertyControl_Dropdown.dropdownOptions.Length != array.Length)
					{
						// The selected index survives the rebuild only if it still fits before
						// Save reads it. For example, index 1 (Hide) survives a switch from four
						// options to two, but index 3 (Lower) does not.
						int value = propertyControl_Dropdown.dropdown.value;
						propertyControl_Dropdown.SetDropdownOptions(array, true);
						if (value < array.Length)
						{
							propertyControl_Dropdown.dropdown.value = value;
						}
					}
				}
				property.Save(levelEvent);
			}
		}
	}
}
