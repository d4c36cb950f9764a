/*
 * Binds a bool property to a Toggle and also makes the text label clickable to flip it. UpdateUI
 * parses the event value's string form as a bool, and Save writes the toggle state back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_Checkbox : PropertyControl
    {
        private CheckboxAttribute controlAttribute => (CheckboxAttribute) propertyInfo.controlAttribute;
        public override GameObject controlObject => checkbox.gameObject;

        public Toggle checkbox;
        public Text text;
        public GameObject disabledIcon;

        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            // Clicking the label flips the toggle and fires the change action with a click sound.
            text.GetComponent<Button>().onClick.AddListener(() =>
            {
                checkbox.isOn = !checkbox.isOn;

                action(null, "sndButtonClick");
            });

            RDStringToUIText.Apply(text);

            InspectorPanel.RegisterToggle(checkbox, action, sfxName: "sndButtonClick");
        }

        public override void Setup()
        {
            
        }

        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            object value = GetEventValue(levelEvent);
            // bool.Parse accepts the "True"/"False" text that ToString produces for a bool.
            checkbox.isOn = bool.Parse(value.ToString());
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            bool value = checkbox.isOn;
            SetEventValue(levelEvent, value);
        }

        /// <summary>
        /// The icon is shown when active is false and hidden when it is true; prefabs without the
        /// icon are skipped.
        /// </summary>
        public void ShowDisabledIcon(bool active)
        {
            if (disabledIcon != null)
                disabledIcon.SetActive(!active);
        }
        
        /// <summary>
        /// Localization waits for Start, because Property.Create assigns inspectorPanel only after
        /// AddListeners has already run.
        /// </summary>
        private void Start()
        {
            inspectorPanel.LocalizeLabel(text, propertyInfo.customLocalizationKey ?? propertyInfo.name, propertyInfo.customLocalizationKey != null);
        }
    }
}
