using System;
using UnityEngine.UI;
using System.Collections.Generic;

namespace RDLevelEditor
{
	/// <summary>
	/// Fills the sourceRoom dropdown with four room labels built once in Awake, numbered 1 to 4.
	/// </summary>
	public class InspectorPanel_MaskRoom : InspectorPanel
	{
		// Awake is called immediately after this object is instantiated (ie. before Start() is called)
		// For more information: https://docs.unity3d.com/ScriptReference/MonoBehaviour.Awake.html
		private string[] roomList;
		private void Awake()
		{
			base.Awake();

			List<string> rooms = new List<string>();
			for (int i = 0; i < 4; i++)
			{
				string option = RDString.Get("editor.roomIndex").Replace("[index]", (i + 1).ToString());
				rooms.Add(option);
			}
			roomList = rooms.ToArray();
		}
		
		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			foreach (Property property in properties)
			{
				// Options are set before property.UpdateUI so the stored value is selected from
				// the filled list.
				if (property.name == "sourceRoom")
				{
					((PropertyControl_Dropdown)property.control).SetDropdownOptions(roomList, false);
				}
				
				property.UpdateUI(levelEvent);
			}
		}
	}
}
