/*
 * Declares an InspectorPanel subclass that adds no members of its own.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_NarrateRowInfo : InspectorPanel
	{
	}
}
