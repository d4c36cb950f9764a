/*
 * Links the row-beat event to its inspector. On refresh, the pattern control gets the event's
 * syncopated beat. On save, that beat is read back from the control, and the swing slider's snap
 * step follows the editor denominator. After saving, the timeline's classic controls for the
 * event's row are refreshed.
 */
using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    public class InspectorPanel_SetRowXs : InspectorPanel
    {
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            var _levelEvent = (LevelEvent_SetRowXs)levelEvent;

            foreach (var prop in properties)
            {
                if (prop.name == "pattern")
                {
                    var beatControl = (PropertyControl_BeatModifiers)prop.control;

                    // Set before prop.UpdateUI so the control draws with the event's current
                    // syncopation beat.
                    beatControl.syncoBeat = _levelEvent.syncoBeat;
                }
                prop.UpdateUI(levelEvent);
            }
        }

        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            var _levelEvent = (LevelEvent_SetRowXs)levelEvent;

            foreach (var prop in properties)
            {
                if (prop.name == "pattern")
                {
                    var beatControl = (PropertyControl_BeatModifiers)prop.control;

                    _levelEvent.syncoBeat = beatControl.syncoBeat;
                }
                if (prop.name == "syncoSwing")
                {
                    var slider = (PropertyControl_Slider)prop.control;
                    // The float cast avoids integer division: denominator 4 gives a snap step of
                    // 0.25 rather than 0.
                    slider.snapInterval = 1 / (float)editor.denominator;
                }

                prop.Save(levelEvent);
            }
            // Runs after every property is saved, so the timeline reads the new pattern and
            // syncopation.
            timeline.UpdateClassicControlsForRow(_levelEvent.row);
        }
    }
}
