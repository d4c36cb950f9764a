/*
 * Editor inspector panel for camera-move events, with typed access to the current event.
 */
namespace RDLevelEditor
{
    public class InspectorPanel_MoveCamera : InspectorPanel
    {
        LevelEvent_MoveCamera moveCamera => currentLevelEvent as LevelEvent_MoveCamera;
    }
}
