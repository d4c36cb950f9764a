/*
 * Declares no members; the dialogue inspector inherits everything from InspectorPanel.
 */
using Newtonsoft.Json;
using RDTools;

namespace RDLevelEditor
{
	public class InspectorPanel_ShowDialogue : InspectorPanel
	{
	}
}
