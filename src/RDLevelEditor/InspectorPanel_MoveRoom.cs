/*
 * Editor inspector panel for room-move events; it adds nothing to the base panel.
 */
namespace RDLevelEditor
{
    public class InspectorPanel_MoveRoom : InspectorPanel
    {
    }
}
