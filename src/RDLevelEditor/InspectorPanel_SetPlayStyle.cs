/*
 * Refreshes the inspector for a play-style event by writing its NextBar value into the NextBar
 * input field, then lets the base panel update the rest.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    public class InspectorPanel_SetPlayStyle : InspectorPanel
    {
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            foreach (Property property in this.properties)
            {
                if (property.name == "NextBar")
                {
                    PropertyControl_InputField control = (PropertyControl_InputField)property.control;
                    // Reads through the property getter, so the field shows the stored bar after
                    // any clamping the setter did, not the raw typed text.
                    var nextBar = ((LevelEvent_SetPlayStyle)levelEvent).NextBar;
                    control.inputField.text = nextBar.ToString();
                }
            }
            base.UpdateUIProperties(levelEvent);
        }
    }
}
