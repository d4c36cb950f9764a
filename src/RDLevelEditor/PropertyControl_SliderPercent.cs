/*
 * Edits a float stored as a fraction through a slider and text field in percent units. UpdateUI
 * multiplies the stored value by 100 and Save divides the slider value by 100. Drags mirror the
 * value into the field. When the field ends editing, UpdateSlider is passed to the change action
 * to push the typed number back onto the slider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_SliderPercent : PropertyControl
    {
        #pragma warning disable 0649
        
        public Slider slider;
        public InputField inputField;
        
        #pragma warning restore 0649

        public override GameObject controlObject => slider.gameObject;
        ButtonAttribute controlAttribute => (ButtonAttribute)propertyInfo.controlAttribute;

        public void UpdateSlider()
        {
            // Text that does not parse falls back to the current slider value, so the field is
            // reset instead of throwing.
            if (!float.TryParse(this.inputField.text, out float value))
                value = this.slider.value;
            this.slider.value = value;
            this.inputField.text = $"{value}";
        }
        
        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            var floatProperty= (FloatPropertyInfo) propertyInfo.NullableUnderlying;
            
            // The property bounds are copied onto the slider without scaling; unbounded ends
            // default to 0 and 100.
            this.slider.minValue = float.IsNegativeInfinity(floatProperty.min) ? 0f : floatProperty.min;
            this.slider.maxValue = float.IsPositiveInfinity(floatProperty.max) ? 100f : floatProperty.max;
            
            this.slider.onValueChanged.AddListener(value =>
            {
                this.inputField.text = value.ToString();
                action();
            });
            
            // Create grab sound
            this.slider.GetOrAddComponent<RDEventTrigger>().onClick += _ => action(null, "sndSliderGrab");
            
            // Link inputField
            this.inputField.onEndEdit.AddListener(_ => action(this.UpdateSlider, "sndEditorValueChange"));
        }

        public override void Setup()
        {

        }
        
        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            // The cast needs a boxed float, and any other type throws InvalidCastException. A
            // stored 0.25 shows as 25.
            float value = (float)GetEventValue(levelEvent);
            this.slider.value = value * 100f;
        }
        
        public override void Save(LevelEvent_Base levelEvent)
        {
            // A slider value of 25 is saved as 0.25.
            object value = this.slider.value / 100f;

            SetEventValue(levelEvent, value);
        }
    }
}
