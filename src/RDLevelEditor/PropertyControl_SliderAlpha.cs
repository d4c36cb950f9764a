/*
 * Integer slider with a linked text field. Dragging writes the integer into the field and fires
 * the change action. When the field ends editing, UpdateSlider is passed to the change action to
 * push the typed number onto the slider. The range comes from the int property, and unbounded ends
 * default to 0..100.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_SliderAlpha : PropertyControl
    {
        #pragma warning disable 0649
        
        public Slider slider;
        public InputField inputField;
        
        #pragma warning restore 0649

        public override GameObject controlObject => slider.gameObject;
        SliderAlphaAttribute controlAttribute => (SliderAlphaAttribute)propertyInfo.controlAttribute;

        public void UpdateSlider()
        {
            // Int32.Parse throws on text that is not an integer. Assigning slider.value, rather
            // than using SetValueWithoutNotify, fires the drag listener when the value changes.
            int value = Int32.Parse(this.inputField.text);
            this.slider.value = value;
            this.inputField.text = $"{value}";
        }
        
        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            var intProperty= (IntPropertyInfo) propertyInfo.NullableUnderlying;
            
            this.slider.minValue = intProperty.min;
            this.slider.maxValue = intProperty.max;
            
            // The slider stores bounds as floats, so the int sentinels are checked with <= and >=
            // after the assignment.
            if (this.slider.minValue <= int.MinValue) this.slider.minValue = 0;
            if (this.slider.maxValue >= int.MaxValue) this.slider.maxValue = 100;
            
            this.slider.onValueChanged.AddListener(value =>
            {
                this.inputField.text = Convert.ToInt32(value).ToString();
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
            int value = Convert.ToInt32(GetEventValue(levelEvent));
            // Because this is a plain assignment, the slider listener runs whenever the value
            // changes, and that is what rewrites the field text.
            this.slider.value = value;
        }
        
        public override void Save(LevelEvent_Base levelEvent)
        {
            object value = Convert.ToInt32(this.slider.value);

            SetEventValue(levelEvent, value);
        }
    }
}
