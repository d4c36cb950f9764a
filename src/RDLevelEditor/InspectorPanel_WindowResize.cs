/*
 * Empty inspector panel subclass; all behavior is inherited from InspectorPanel.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_WindowResize : InspectorPanel
	{
	}
}
