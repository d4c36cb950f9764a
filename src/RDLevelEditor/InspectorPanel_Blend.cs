/*
 * Inspector panel for blend events, adding nothing to its InspectorPanel base.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_Blend : InspectorPanel
	{
	}
}
