/*
 * Inspector panel for bass drop events, adding nothing to its InspectorPanel base.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_BassDrop : InspectorPanel
	{
	}
}
