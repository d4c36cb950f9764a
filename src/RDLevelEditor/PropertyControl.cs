/*
 * Abstract base for inspector controls, one per Property row, plus the factory that builds them.
 * Create maps the runtime type of the property's control attribute to a prefab from
 * RDConstants.data, instantiates it into the row's controlContainer, links it back to its Property
 * and calls Setup. Subclasses implement AddListeners to wire their widgets to the panel's change
 * action, UpdateUI to copy event values into the widgets, and Save to copy widget values back.
 * Reads and writes go through reflection on the property's PropertyInfo via GetEventValue and
 * SetEventValue.
 */
using System;
using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RDLevelEditor
{
    public abstract class PropertyControl : RDBase
    {
        /// <summary>
        /// Set only by Create, before Setup runs; propertyInfo and the event accessors all depend
        /// on it.
        /// </summary>
        private Property parentProperty { get; set; }
        internal BasePropertyInfo propertyInfo => parentProperty.propertyInfo;
        /// <summary>
        /// Null-conditional, so this yields null when no parent is linked, while propertyInfo would
        /// throw in that case.
        /// </summary>
        internal Text label => parentProperty?.label;

        /// <summary>
        /// Property.Create assigns this after Setup and AddListeners have run, so it is still null
        /// inside both of them.
        /// </summary>
        internal InspectorPanel inspectorPanel;

        /// <summary>
        /// The widget whose height SetPropertyControlHeight also adjusts.
        /// </summary>
        public abstract GameObject controlObject { get; }



        /// <summary>
        /// Boxed reflection access to the bound property of the given event; the value's type is
        /// whatever that property declares.
        /// </summary>
        internal object GetEventValue(LevelEvent_Base levelEvent) => parentProperty.propertyInfo.propertyInfo.GetValue(levelEvent);
        internal void SetEventValue(LevelEvent_Base levelEvent, object value) => parentProperty.propertyInfo.propertyInfo.SetValue(levelEvent, value);

        /// <summary>
        /// Sets the control's own height and, if asked, the height of controlObject. With
        /// updateProperty, it reruns UpdateProperty, which copies the new control height into
        /// controlContainer and recomputes the row height, and then forces the inspector's layout
        /// group to rebuild. The height must be set first for UpdateProperty to read it.
        /// </summary>
        internal void SetPropertyControlHeight(float height, bool updateControlObject = true, bool updateProperty = false)
        {
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);

            if (updateControlObject)
            {
                var controlObjectRectTransform = controlObject.GetComponent<RectTransform>();
                controlObjectRectTransform.sizeDelta = new Vector2(controlObjectRectTransform.sizeDelta.x, height);
            }

            if (updateProperty)
            {
                Property.UpdateProperty(parentProperty, propertyInfo);
                var layoutGroup = parentProperty.transform.parent.GetComponent<VerticalLayoutGroup>();
                layoutGroup.enabled = false;
                layoutGroup.enabled = true;
            }
        }

        /// <summary>
        /// Changes the value the label toggle writes when an optional property is switched on;
        /// properties that are not nullable ignore this.
        /// </summary>
        internal void SetToggleOnValue(object val)
        {
            if (parentProperty.propertyInfo is NullablePropertyInfo nullablePropertyInfo)
                nullablePropertyInfo.UpdateToggleOnValue(val);
        }


        /// <summary>
        /// The action passed in is the panel's change handler. Subclasses call it with an optional
        /// callback and a sound name.
        /// </summary>
        public abstract void AddListeners(InspectorPanel.ChangeAction action);
        public abstract void Setup();

        public abstract void UpdateUI(LevelEvent_Base levelEvent);
        public abstract void Save(LevelEvent_Base levelEvent);


        /// <summary>
        /// Cases are tested top to bottom on the attribute's runtime type, so a derived attribute
        /// type would have to come before its base. An attribute with no case throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static PropertyControl Create(Property property)
        {
            var data = RDConstants.data;

            GameObject prefab;

            switch (property.propertyInfo.controlAttribute)
            {
                case DescriptionAttribute:
                    prefab = data.descriptionControlPrefab;
                    break;

                case ButtonAttribute:
                    prefab = data.buttonControlPrefab;
                    break;

                case InputFieldAttribute:
                    prefab = data.inputFieldControlPrefab;
                    break;

                case ColorAttribute:
                    prefab = data.colorControlPrefab;
                    break;

                case DropdownAttribute:
                    prefab = data.dropdownControlPrefab;
                    break;

                case RowAttribute:
                    prefab = data.rowControlPrefab;
                    break;

                case CheckboxAttribute:
                    prefab = data.checkboxControlPrefab;
                    break;

                case ToggleGroupAttribute:
                    prefab = data.toggleGroupControlPrefab;
                    break;

                case SliderAttribute:
                    prefab = data.sliderControlPrefab;
                    break;

                case SliderAlphaAttribute:
                    prefab = data.sliderAlphaControlPrefab;
                    break;

                case SliderPercentAttribute:
                    prefab = data.sliderPercentControlPrefab;
                    break;

                case PositionPickerAttribute:
                    prefab = data.positionPickerControlPrefab;
                    break;

                case ExpPositionPickerAttribute:
                    prefab = data.expPositionPickerControlPrefab;
                    break;

                case CharacterPickerAttribute:
                    prefab = data.characterPickerControlPrefab;
                    break;

                case HandAttribute:
                    prefab = data.handControlPrefab;
                    break;

                case SetCountingSound:
                    prefab = data.setCountingSoundControlPrefab;
                    break;

                case SetGameSoundAttribute:
                    prefab = data.setGameSoundControlPrefab;
                    break;

                case SoundAttribute:
                    prefab = data.soundControlPrefab;
                    break;

                case ImageAttribute:
                    prefab = data.imageControlPrefab;
                    break;

                case ReorderRoomsAttribute:
                    prefab = data.reorderRoomsControlPrefab;
                    break;

                case ShowRoomsAttribute:
                    prefab = data.showRoomsControlPrefab;
                    break;

                case SetRoomPerspectiveAttribute:
                    prefab = data.setRoomPerspectiveControlPrefab;
                    break;

                case FlipScreenAttribute:
                    prefab = data.flipScreenControlPrefab;
                    break;

                case PulsePickerAttribute:
                    prefab = data.pulsePickerControlPrefab;
                    break;

                case BPMCalculatorAttribute:
                    prefab = data.bpmCalculatorControlPrefab;
                    break;

                case BeatModifiersAttribute:
                    prefab = data.beatModifiersControlPrefab;
                    break;

                case ShowDialogueAttribute:
                    prefab = data.showDialogueControlPrefab;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Passing false keeps the prefab's local layout under the container instead of
            // preserving its world position.
            var controlObj = Instantiate(prefab, property.controlContainer, false);

            var control = controlObj.GetComponent<PropertyControl>();
            control.parentProperty = property;
            // Setup runs after the back-reference is set, so it can already read propertyInfo, as
            // the color control does.
            control.Setup();

            return control;
        }
    }
}
