/*
 * Inspector control that is only a button. Property.Create attaches its click handler, which
 * invokes the method named by ButtonAttribute, and since it binds no event value, UpdateUI and
 * Save do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_Button : PropertyControl
    {
        public Button button;
        public Text text;

        public override GameObject controlObject => button.gameObject;
        private ButtonAttribute controlAttribute => (ButtonAttribute)propertyInfo.controlAttribute;


        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            // The caption is the localized key when one is given, otherwise the raw method name.
            text.text = RDUtils.IsNullOrEmpty(controlAttribute.key) ? controlAttribute.methodName : RDString.Get(controlAttribute.key);
            RDStringToUIText.Apply(text);
        }

        public override void Setup()
        {

        }


        public override void UpdateUI(LevelEvent_Base levelEvent)
        {

        }
        public override void Save(LevelEvent_Base levelEvent)
        {

        }
    }
}
