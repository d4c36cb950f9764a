/*
 * Keeps the duration field's unit label in step with the status sign's useBeats flag. On refresh
 * and after saving, the label shows the localized "beats" string when useBeats is set and the
 * seconds unit otherwise. Saving writes every property before touching the label.
 */
using UnityEngine;
using RDEditor;
using RDLevelEditor;
using TMPro;
using DG.Tweening;

namespace RDLevelEditor
{
    public class InspectorPanel_ShowStatusSign : InspectorPanel
    {
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            var show = (LevelEvent_ShowStatusSign)levelEvent;
            foreach (var prop in properties)
            {
                if (prop.name == "duration")
                {
                    ((PropertyControl_InputField)prop.control).unit.text = show.useBeats ? RDString.Get("editor.beats") : RDString.Get("editor.unit.s");
                }
                prop.UpdateUI(levelEvent);
            }
        }
        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            var panelEvent = (LevelEvent_ShowStatusSign)levelEvent;
            foreach (var prop in properties)
            {
                prop.Save(levelEvent);
            }
            // This second pass runs only after every property is saved, so useBeats already holds
            // the checkbox's new value when the label is chosen.
            foreach (var prop in properties)
            {
                if (prop.name == "duration")
                {
                    ((PropertyControl_InputField)prop.control).unit.text = panelEvent.useBeats ? RDString.Get("editor.beats") : RDString.Get("editor.unit.s");
                }
            }
        }
    }
}
