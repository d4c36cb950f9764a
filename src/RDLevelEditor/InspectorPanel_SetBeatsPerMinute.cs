/*
 * Empty InspectorPanel subclass that adds nothing to its base panel.
 */
namespace RDLevelEditor;

public class InspectorPanel_SetBeatsPerMinute : InspectorPanel
{
    
}
