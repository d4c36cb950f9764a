/*
 * Holds an empty inspector panel subclass that adds nothing to InspectorPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RDLevelEditor
{
    public class InspectorPanel_MoveRow : InspectorPanel
    {

    }
}
