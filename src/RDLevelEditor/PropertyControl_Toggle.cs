/*
 * Holds references to one toggle option's toggle, icon and label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_Toggle : MonoBehaviour
    {
        public Toggle toggle;
        public Image icon;
        public Text text;
    }
}
