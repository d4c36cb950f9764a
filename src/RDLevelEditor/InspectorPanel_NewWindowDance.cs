/*
 * Declares an InspectorPanel subclass with an empty body, inheriting everything unchanged.
 */
namespace RDLevelEditor
{
	public class InspectorPanel_NewWindowDance : InspectorPanel
	{
	}
}
