/*
 * Inspector panel for tint events; it adds nothing to the base panel.
 */
using RDLevelEditor;

namespace RDLevelEditor
{
    public class InspectorPanel_Tint : InspectorPanel
    {
    }
}
