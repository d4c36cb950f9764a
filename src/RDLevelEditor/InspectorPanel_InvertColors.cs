/*
 * An inspector panel that adds nothing to the base InspectorPanel.
 */
using UnityEngine;

namespace RDLevelEditor
{
    public class InspectorPanel_InvertColors : InspectorPanel
    {
    }
}
