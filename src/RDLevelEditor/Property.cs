/*
 * Builds and maintains one row of the level editor inspector: a label plus a control, bound to one
 * property of a level event through a BasePropertyInfo. Create instantiates the row under the
 * inspector's properties container and asks PropertyControl.Create for the matching control. It
 * then wires listeners and lays out sizes through UpdateProperty. UpdateUI and Save both first run
 * UpdateControlUsed and UpdateControlVisibility, so an optional (nullable) property that is
 * switched off hides its control, and saving it writes null to the event instead of the control's
 * value. The label button toggles such optional values between null and toggleOnValue.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class Property : MonoBehaviour
    {
        public PropertyControl control { get; set; }

        public BasePropertyInfo propertyInfo { get; set; }

        public Text label;
        public Button labelButton;
        public RectTransform controlContainer;
        /// <summary>
        /// Suffix added to the label text while an optional property is off; Create builds it from
        /// a colon and the localized "editor.off" string.
        /// </summary>
        public string offString;



        /// <summary>
        /// For nullable properties, shows or hides the control according to whether the event's
        /// value is in use, marks the label with offString and gray when off, and resizes the row.
        /// Any other property counts as always used.
        /// </summary>
        protected bool UpdateControlUsed(LevelEvent_Base levelEvent)
        {
            if (propertyInfo is NullablePropertyInfo nullablePropertyInfo)
            {
                bool isUsed = nullablePropertyInfo.IsUsed(levelEvent);

                control.gameObject.SetActive(isUsed);

                // Removing offString before appending it keeps the suffix from piling up when this
                // runs repeatedly, so "Label: off" stays "Label: off" instead of becoming "Label:
                // off: off".
                label.text = label.text.Replace(offString, "") + (isUsed ? "" : offString);
                label.color = isUsed ? Color.white : Color.gray;

                // The hover trigger's exit color is updated too, so that after the pointer leaves,
                // the label returns to the current white or gray.
                label.GetComponent<RDColorHoverEventTrigger>().exitColor = label.color;

                // The off branch always gets propertySize (154), so the label spans the whole row
                // while the control is hidden. The used branch rebuilds the layout through
                // SetPropertyControlHeight, which calls UpdateProperty.
                int width = isUsed && !propertyInfo.controlAttribute.multiline
                    ? labelSize
                    : propertySize;

                if (!isUsed)
                    UpdatePropertySizeWithLabel(width, label.rectTransform.sizeDelta.y);
                else
                    control.SetPropertyControlHeight(controlContainer.sizeDelta.y, updateProperty: true);

                return isUsed;
            }

            return true;
        }


        /// <summary>
        /// Hides the whole row (the parent of controlContainer) when enableIf rejects the event, or
        /// when the event's type uses a row but the panel currently has none.
        /// </summary>
        private void UpdateControlVisibility(LevelEvent_Base levelEvent)
        {
            bool gameObjectActive = propertyInfo.enableIf == null || propertyInfo.enableIf(levelEvent);
            bool rowActive = !(levelEvent.inspectorPanel.levelEventInfo.usesRow && !levelEvent.inspectorPanel.theresRows);

            controlContainer.parent.gameObject.SetActive(gameObjectActive && rowActive);
        }

        /// <summary>
        /// Sets the label and row heights, then turns the parent VerticalLayoutGroup off and on to
        /// force it to lay out its siblings again with the new height.
        /// </summary>
        private void UpdatePropertySizeWithLabel(float width, float height)
        {
            label.rectTransform.sizeDelta = new Vector2(width, height);

            var rectTransform = gameObject.GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);

            var layoutGroup = transform.parent.GetComponent<VerticalLayoutGroup>();
            layoutGroup.enabled = false;
            layoutGroup.enabled = true;
        }


        /// <summary>
        /// Usage and visibility are refreshed first, so the control only loads its widgets from the
        /// event when the optional value is switched on.
        /// </summary>
        public void UpdateUI(LevelEvent_Base levelEvent)
        {
            bool controlUsed = UpdateControlUsed(levelEvent);
            UpdateControlVisibility(levelEvent);

            if (controlUsed)
                control.UpdateUI(levelEvent);
        }

        /// <summary>
        /// When the optional value is off, null is written to the event so the property stays
        /// cleared; otherwise the control writes its own widget value.
        /// </summary>
        public void Save(LevelEvent_Base levelEvent)
        {
            bool controlUsed = UpdateControlUsed(levelEvent);
            UpdateControlVisibility(levelEvent);

            if (controlUsed)
                control.Save(levelEvent);
            else
                control.SetEventValue(levelEvent, null);
        }

        /// <summary>
        /// Widths in UI units: a full row is 154, and single-line layouts split it into a 77-wide
        /// label and a 77-wide control.
        /// </summary>
        public static readonly int propertySize = 154;
        public static readonly int labelSize = 77;
        public static readonly int controlSize = 77;


        /// <summary>
        /// The order matters: the control must exist before its listeners are added, and before
        /// UpdateProperty reads the height of the control's RectTransform.
        /// </summary>
        public static Property Create(BasePropertyInfo propertyInfo, InspectorPanel inspectorPanel)
        {
            var prefab = RDConstants.data.propertyPrefab;
            var obj = Instantiate(prefab, inspectorPanel.propertiesContainer.transform, false);
            var property = obj.GetComponent<Property>();

            property.gameObject.name = propertyInfo.name;
            property.propertyInfo = propertyInfo;


            // CREATE CONTROL & ADD LISTENERS

            property.control = PropertyControl.Create(property);
            property.control.AddListeners(inspectorPanel.RegisterForChangeAction);
            property.control.inspectorPanel = inspectorPanel;


            // INCLUDE SPECIFIC LOGIC PER CONTROL

            // BUTTON CONTROL
            if (property.control is PropertyControl_Button button)
            {
                // The attribute names a method on the property's declaring type. It is resolved at
                // each click against the panel's current event, so one row serves whichever event
                // is selected, and the panel is refreshed afterwards to show any changes.
                var controlAttribute = (ButtonAttribute)propertyInfo.controlAttribute;
                button.button.onClick.AddListener(() =>
                {
                    var levelEvent = inspectorPanel.currentLevelEvent;

                    var action = BasePropertyInfo.GetAction(controlAttribute.methodName, propertyInfo.propertyInfo.DeclaringType, levelEvent);
                    action();

                    inspectorPanel.UpdateUI(levelEvent);
                });
            }


            // BPMCALCULATOR CONTROL
            if (property.control is PropertyControl_BPMCalculator bpmCalculator)
            {
                bpmCalculator.bpmCalculator.currentInspectorPanel = inspectorPanel;
            }


            // OPTIONAL EVENT VALUE LABEL TOGGLE
            if (propertyInfo is NullablePropertyInfo nullablePropertyInfo)
            {
                // Clicking the label flips the optional value: if used it becomes null, otherwise
                // it becomes toggleOnValue. It plays the matching click sound, refreshes this row,
                // then saves and refreshes the current event's control.
                property.labelButton.onClick.AddListener(() =>
                {
                    bool isUsed = nullablePropertyInfo.IsUsed(inspectorPanel.currentLevelEvent);

                    object value = isUsed
                        ? null
                        : (object)nullablePropertyInfo.toggleOnValue;
                    propertyInfo.propertyInfo.SetValue(inspectorPanel.currentLevelEvent, value);

                    scrConductor.PlayImmediately(
                        isUsed
                            ? "sndButtonClick"
                            : "sndButtonClickOn",
                        1f, RDUtils.GetMixerGroup("LevelEditorInspectorPanel"));
                    
                    property.UpdateUI(inspectorPanel.currentLevelEvent);
                    inspectorPanel.currentEventControl.SaveAndUpdateUI();
                });
            }
            else
            {
                // For non-optional properties the label is made inert: the button does nothing and
                // gets no hover color.
                property.labelButton.enabled = false;
                RDUtils.DisableComponent<RDColorHoverEventTrigger>(property.labelButton.gameObject);
            }


            // PROPERTY SETUP

            UpdateProperty(property, propertyInfo);
            inspectorPanel.SetupPropertyControl(property.control.transform);


            // LOCALIZATION

            if (propertyInfo.controlAttribute.labelHeight != 0)
                inspectorPanel.LocalizeLabel(property.label, propertyInfo.customLocalizationKey ?? propertyInfo.name, propertyInfo.customLocalizationKey != null);

            // Built last from localized strings; UpdateControlUsed strips and appends exactly this
            // text.
            property.offString = RDString.colon + RDString.Get("editor.off");

            return property;
        }

        /// <summary>
        /// Lays out label and control from the attribute. Multiline stacks the label above the
        /// control, both 154 wide. Single-line puts a 77-wide label on the left and the control to
        /// its right. Row height: single-line with labelHeight 14 and a control 20 high gives
        /// max(14,20)=20; multiline with label 14 and control 40 gives 14+40=54; multiline with a
        /// hidden label gives 0+40=40.
        /// </summary>
        public static void UpdateProperty(Property property, BasePropertyInfo propertyInfo)
        {
            var rectTransform = property.gameObject.GetComponent<RectTransform>();

            bool multiline = propertyInfo.controlAttribute.multiline;
            var labelSize = new Vector2(multiline ? Property.propertySize : Property.labelSize, 14);
            var controlSize = new Vector2(multiline ? Property.propertySize : Property.controlSize, 14);

            int labelHeight = propertyInfo.controlAttribute.labelHeight;
            bool labelVisible = labelHeight != 0;

            property.label.rectTransform.sizeDelta = new Vector2(labelSize.x, propertyInfo.controlAttribute.labelHeight);
            property.controlContainer.sizeDelta = new Vector2(controlSize.x, property.control.GetComponent<RectTransform>().sizeDelta.y);

            property.label.gameObject.SetActive(labelVisible);

            // The control is shifted right by 77 beside a visible single-line label, or down by
            // labelHeight below a visible multiline label; otherwise it sits at the container
            // origin.
            property.controlContainer.anchoredPosition =
                new Vector2(
                    !labelVisible || multiline
                        ? 0
                        : labelSize.x,
                    !labelVisible || !multiline
                        ? 0
                        : -propertyInfo.controlAttribute.labelHeight);

            int labelHeightOrZero = propertyInfo.controlAttribute.labelHeight;
            float controlHeight = property.controlContainer.sizeDelta.y;

            float heightOfLabelOrControl = labelVisible ? multiline ? labelHeightOrZero : (Mathf.Max(labelHeightOrZero, controlHeight)) : 0;
            float heightOfControl = multiline ? controlHeight : 0;
            float heightOfProperty = heightOfLabelOrControl + heightOfControl;

            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, heightOfProperty);
        }
    }
}
