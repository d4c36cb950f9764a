/*
 * Inspector panel for tag action events; it adds nothing to the base panel.
 */
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class InspectorPanel_TagAction : InspectorPanel
    {
    }
}
