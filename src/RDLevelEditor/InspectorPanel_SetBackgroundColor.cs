/*
 * Declares an empty subclass of InspectorPanel, so it behaves exactly like its base panel.
 */
using RDTools;
using UnityEngine;
using UnityEngine.UI;
using Timeline = RDLevelEditor.Timeline;
using Direction = RDLevelEditor.Direction;
using RDUI = RDTools.RDUI;
using MaintainMode = RDLevelEditor.MaintainMode;

namespace RDLevelEditor
{
	public class InspectorPanel_SetBackgroundColor : InspectorPanel
	{

	}
}
