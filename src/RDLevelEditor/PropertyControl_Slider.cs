/*
 * Slider control for enum, int and float properties, optionally paired with a numeric input field
 * and a unit label. AddListeners sets up the layout and a range that depends on the kind of
 * property. Enums map to whole-number positions 1..N with an icon or label under each position.
 * Ints and floats take their bounds, with defaults for unbounded ends. Slider moves are snapped
 * and mirrored into the field, and field edits are pushed back onto the slider. UpdateUI and Save
 * convert between the event value and the slider position.
 */
using System;
using RDTools;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_Slider : PropertyControl
    {
        #pragma warning disable 0649
        
        public Slider slider;
        public InputField inputField;
        public Text unit;
        public RectTransform sliderDescriptions;
        
        #pragma warning restore 0649
        
        /// <summary>
        /// This is not serialized, so it is set from code; the default of 1 snaps to whole steps.
        /// </summary>
        [NonSerialized]
        public float snapInterval = 1;

        public override GameObject controlObject => slider.gameObject;

        SliderAttribute controlAttribute => (SliderAttribute) propertyInfo.controlAttribute;

        /// <summary>
        /// This is read only in enum branches; the explicit cast requires the underlying info to be
        /// an EnumPropertyInfo.
        /// </summary>
        Type enumType => ((EnumPropertyInfo)propertyInfo.NullableUnderlying)?.enumType;

        /// <summary>
        /// Enum names as returned by Enum.GetNames; slider position p stands for values[p-1].
        /// </summary>
        string[] values;
        
        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            if (controlAttribute.unit != null)
            {
                unit.text = controlAttribute.unit;
                unit.gameObject.SetActive(true);
                inputField.gameObject.SetActive(true);

                RectTransform rt = slider.GetComponent<RectTransform>();
                
                // The slider's right edge moves in by 40 to make room for the unit and the field,
                // and further by expandInputBy when the field grows to the left. For expandInputBy
                // 20 with expandToLeft, the offset is -60.
                float offset = -40 + (controlAttribute.expandToLeft ? -controlAttribute.expandInputBy : 0f);
                
                rt.offsetMax = new Vector2(offset, rt.offsetMax.y);
                sliderDescriptions.offsetMax = new Vector2(offset, sliderDescriptions.offsetMax.y);

                if (controlAttribute.expandInputBy != 0)
                {
                    rt = inputField.GetComponent<RectTransform>();
                    // When the field grows to the right it shifts right by expandInputBy; in both
                    // directions it widens by that amount.
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x + (controlAttribute.expandToLeft ? 0 : controlAttribute.expandInputBy), rt.anchoredPosition.y);
                    rt.sizeDelta = new Vector2(rt.sizeDelta.x + controlAttribute.expandInputBy, rt.sizeDelta.y);
                }
            }

            switch (propertyInfo.NullableUnderlying)
            {
                case EnumPropertyInfo _:
                    // The icon folder defaults to the enum type's name when the attribute gives no
                    // custom icon.
                    string iconType = controlAttribute.customIcon ?? enumType.Name;
                        
                    this.sliderDescriptions.gameObject.SetActive(true);
                    this.values = Enum.GetNames(enumType);
                    // Whole-number positions 1..N, so an enum with three names gives positions 1,
                    // 2 and 3.
                    this.slider.minValue = 1;
                    this.slider.maxValue = this.values.Length;
                    this.slider.wholeNumbers = true;

                    for (int i = 0; i < this.values.Length; i++)
                    {
                        GameObject controlSpawn = Instantiate(RDConstants.data.sliderDescriptionControlPrefab, this.sliderDescriptions, false);

                        string value = this.values[i];
                        // Looks for a sprite at "Editor/<icon>/<icon>_<name>". When none is found,
                        // the localized text "enum.<Type>.<name>" is shown instead.
                        Sprite s = Resources.Load<Sprite>("Editor/" + iconType + "/" + iconType + "_" + value);
                        if (s != null)
                        {
                            Image image = controlSpawn.GetComponentInChildren<Image>(true);
                            image.sprite = s;
                            image.preserveAspect = true;
                            image.gameObject.SetActive(true);

                            RectTransform rt = image.GetComponent<RectTransform>();
                            // The first description is anchored left with a 4 unit inset and the
                            // last is anchored right with a -4 inset; the rest are centred, so
                            // each sits under its end of the track.
                            rt.anchorMin = rt.anchorMax = i == 0
                                                              ? new Vector2(0f, 0.5f) : i == this.values.Length - 1
                                                              ? new Vector2(1f, 0.5f) : new Vector2(0.5f, 0.5f);
                            rt.localPosition = new Vector2(i == 0 ? 4 : i == this.values.Length - 1 ? -4 : 0, rt.localPosition.y);
                        }
                        else
                        {
                            Text text = controlSpawn.GetComponent<Text>();
                            text.text = RDString.Get("enum." + enumType.Name + "." + value);
                            text.alignment = i == 0 ? TextAnchor.MiddleLeft : i == this.values.Length - 1 ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter;
                        }
                    }
                    
                    this.SetPropertyControlHeight(28);
                    break;
                case IntPropertyInfo intProperty:
                    // The int extremes mean unbounded; the range then defaults to 0..100 for ints,
                    // and the infinities default to 0..1 for floats.
                    this.slider.minValue = intProperty.min != int.MinValue ? intProperty.min : 0;
                    this.slider.maxValue = intProperty.max != int.MaxValue ? intProperty.max : 100;
                    this.slider.wholeNumbers = true;
                    this.inputField.contentType = InputField.ContentType.IntegerNumber;
                    break;
                case FloatPropertyInfo floatProperty:
                    this.slider.minValue = float.IsNegativeInfinity(floatProperty.min) ? 0f : floatProperty.min;
                    this.slider.maxValue = float.IsPositiveInfinity(floatProperty.max) ? 1f : floatProperty.max;
                    this.slider.wholeNumbers = false;
                    this.inputField.contentType = InputField.ContentType.DecimalNumber;
                    break;
            }

            slider.onValueChanged.AddListener(value => {
                float interval = snapInterval;
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) interval /= 2f;
                // Rounds to the nearest multiple of the interval, and holding Shift halves the
                // interval. With snapInterval 1 and Shift held, a raw 2.3 gives Round(4.6) × 0.5 =
                // 2.5. SetValueWithoutNotify writes the snapped value back without re-entering
                // this listener.
                value = Mathf.Round(value / interval) * interval;
                this.inputField.text = value.ToString();
                slider.SetValueWithoutNotify(value);
                action();
                
            });
            slider.GetComponent<RDEventTrigger>().onClick += _ => action(null, "sndSliderGrab");
            this.inputField.onEndEdit.AddListener(value =>
            {
                switch (propertyInfo.NullableUnderlying)
                {
                    case IntPropertyInfo _:
                        // The slider clamps the parsed value to its range, and whole-number mode
                        // rounds it. The field is then re-read from the slider, so typing 150 with
                        // a maximum of 100 leaves 100 in the field. Enums do not use the field and
                        // return early.
                        this.slider.SetValueWithoutNotify(Convert.ToInt32(value));
                        break;
                    case FloatPropertyInfo _:
                        this.slider.SetValueWithoutNotify(float.Parse(value));
                        break;
                    default: return;
                }

                this.inputField.text = this.slider.value.ToString();
                action(null, "sndEditorValueChange");
            });
        }

        public override void Setup()
        {

        }
        
        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            object value = GetEventValue(levelEvent);
            switch (propertyInfo.NullableUnderlying)
            {
                case EnumPropertyInfo _:
                    // The enum value is matched by name, and position = index + 1. An unmatched
                    // name gives IndexOf -1, so the position would be 0, below the slider's
                    // minimum of 1.
                    this.slider.SetValueWithoutNotify(Array.IndexOf(this.values, value?.ToString()) + 1);
                    break;
                case IntPropertyInfo _:
                    this.slider.SetValueWithoutNotify(Convert.ToInt32(value));
                    break;
                case FloatPropertyInfo _:
                    this.slider.SetValueWithoutNotify(Convert.ToSingle(value));
                    break;
                default: return;
            }

            // The field is refreshed only when a unit is set, since that is the only case in which
            // it is shown.
            if (controlAttribute.unit != null) this.inputField.text = this.slider.value.ToString();
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            object value;
            switch (propertyInfo.NullableUnderlying)
            {
                // Turns the position back into the name at index position - 1 and parses it
                // ignoring case.
                case EnumPropertyInfo _: value = Enum.Parse(this.enumType, this.values[Convert.ToInt32(this.slider.value) - 1], true); break;
                case IntPropertyInfo _: value = Convert.ToInt32(this.slider.value); break;
                case FloatPropertyInfo _: value = this.slider.value; break;
                default: return;
            }

            SetEventValue(levelEvent, value);
        }

        /// <summary>
        /// Replaces the range that AddListeners derived from the property.
        /// </summary>
        public void UpdateBounds(float min, float max) {
            slider.minValue = min;
            slider.maxValue = max;
        }
    }
}
