/*
 * On Awake, makes the ShowRooms inspector set its position control's forceRoomsHidden flag.
 */
using Newtonsoft.Json;
using RDTools;

namespace RDLevelEditor
{
	public class InspectorPanel_ShowRooms : InspectorPanel
	{
		private void Awake()
		{
			base.Awake();
			this.position.forceRoomsHidden = true;
		}
	}
}
