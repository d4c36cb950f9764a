/*
 * Foreground inspector panel relying entirely on the base InspectorPanel behaviour.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_SetForeground : InspectorPanel
	{
	}
}
