/*
 * Binds an integer row property to a dropdown listing the level's rows, optionally preceded by an
 * "all rows" entry. When the attribute's includeAll flag is set, dropdown indexes are shifted by
 * one against stored row numbers, and the "all rows" entry saves as -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_Row : PropertyControl
	{
		public Dropdown dropdown;

		public override GameObject controlObject
		{
			get { return dropdown.gameObject; }
		}

		private RowAttribute controlAttribute
		{
			get { return (RowAttribute)propertyInfo.controlAttribute; }
		}

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			// Options are built here without the "all rows" entry; UpdateUI rebuilds them with the
			// attribute's flag before setting the value.
			SetDropdownOptionsUsingRows(false);
			dropdown.onValueChanged.AddListener(_ => action(null, "sndListClick"));
		}

		public override void Setup()
		{

		}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			var value = GetEventValue(levelEvent);
			SetDropdownOptionsUsingRows(controlAttribute.includeAll);

			int toUse = Convert.ToInt32(value);
			// With the extra first option, stored row 2 maps to dropdown index 3.
			if (controlAttribute.includeAll)
				toUse++;

			dropdown.value = toUse;
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			int row = dropdown.value;
			// Undoes the UpdateUI shift, so choosing "all rows" at index 0 stores -1.
			if (controlAttribute.includeAll)
				row--;

			SetEventValue(levelEvent, row);
		}

		public void SetDropdownOptionsUsingRows(bool includeAll = false)
		{
			dropdown.ClearOptions();

			if (includeAll)
			{
				dropdown.AddOptions(new List<string>()
									    {
										    RDString.Get("editor.TintRows.rows.allRows")
									    });
			}

			RDEditorUtils.AddOptionsWithRowsList(dropdown);
			
		}
	}
}
