/*
 * Edits a float property through a text field that can be filled by typing or by the attached
 * BPMCalculator. Save parses the text and clamps it to the property's min and max before writing
 * it to the event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace RDLevelEditor
{
    public class PropertyControl_BPMCalculator : PropertyControl
    {
        public Text beatsPerMinuteText;
        public InputField inputField;
        public BPMCalculator bpmCalculator;

        public override GameObject controlObject => gameObject;

        private FloatPropertyInfo floatPropertyInfo => (FloatPropertyInfo)propertyInfo;

        private BPMCalculatorAttribute controlAttribute => (BPMCalculatorAttribute)propertyInfo.controlAttribute;


        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            beatsPerMinuteText.text = RDString.Get("editor.beatsPerMinute");

            // The calculator's callback only fills the text field; nothing is written to the event
            // until the change action and Save run.
            bpmCalculator.onBeatsPerMinuteUpdated = bpm =>
            {
                inputField.text = bpm.ToString();
            };
            // Finishing an edit fires the change action with a callback that refreshes the
            // timeline. currentInspectorPanel is set on the calculator in Property.Create.
            inputField.onEndEdit.AddListener(_ => action(() =>
            {
                bpmCalculator.currentInspectorPanel.timeline.UpdateUI(false);
            }, "sndEditorValueChange"));
        }

        public override void Setup()
        {

        }


        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            object value = GetEventValue(levelEvent);
            inputField.text = value.ToString();
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            // The parsed number is clamped, so with a max of 250 the text "300" is stored as 250.
            // float.Parse throws on text that is not a number.
            object parsed = (float) Mathf.Clamp(float.Parse(inputField.text), floatPropertyInfo.min, floatPropertyInfo.max);
            SetEventValue(levelEvent, parsed);
        }
    }
}
