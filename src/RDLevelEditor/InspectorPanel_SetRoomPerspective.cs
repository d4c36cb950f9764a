/*
 * Keeps the event's per-corner used flags in step with the perspective control. Both the UI
 * refresh and the save copy the control's positionPickersUsed into the event before that
 * property's own UpdateUI or Save runs.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    public class InspectorPanel_SetRoomPerspective : InspectorPanel
    {
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            var _levelEvent = (LevelEvent_SetRoomPerspective)levelEvent;

            foreach (Property property in properties)
            {
                if (property.name == "cornerPositions")
                {
                    var control = (PropertyControl_SetRoomPerspective)property.control;

                    // The copy runs control to event even on a UI refresh, so the control's picker
                    // state overrides whatever flags the event held.
                    _levelEvent.cornerPositionsUsed = control.positionPickersUsed;
                }
                property.UpdateUI(levelEvent);
            }
        }

        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            var _levelEvent = (LevelEvent_SetRoomPerspective)levelEvent;

            foreach (Property property in properties)
            {
                if (property.name == "cornerPositions")
                {
                    var control = (PropertyControl_SetRoomPerspective)property.control;

                    _levelEvent.cornerPositionsUsed = control.positionPickersUsed;
                }
                // The flags are set before Save, so the saved property already sees which corners
                // are enabled.
                property.Save(levelEvent);
            }
        }
    }
}
