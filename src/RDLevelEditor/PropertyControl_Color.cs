/*
 * Binds a ColorOrPalette property to a ColorPicker. Setup tells the picker whether to keep alpha,
 * using the property info's NullableUnderlying cast to ColorPropertyInfo. Edits finished in the
 * picker fire the change action, and UpdateUI and Save copy the value between event and picker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_Color : PropertyControl
    {
        private ColorAttribute controlAttribute => (ColorAttribute) propertyInfo.controlAttribute;
        public override GameObject controlObject => colorPicker.gameObject;

        public ColorPicker colorPicker;

        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            // Unless the attribute asks for left alignment, anchors and pivot move to the right
            // middle and the position is zeroed, so the picker sits against the right edge.
            if (!controlAttribute.alignToLeft)
            {
                var rectTransform = colorPicker.GetComponent<RectTransform>();

                rectTransform.anchorMin = rectTransform.anchorMax = rectTransform.pivot = new Vector2(1, 0.5f);
                rectTransform.anchoredPosition = Vector2.zero;
            }

            colorPicker.onEndEdit += delegate
            {
                action(null, "sndEditorValueChange");
            };
        }

        public override void Setup()
        {
            // Runs from PropertyControl.Create, before AddListeners and before any UpdateUI, so
            // the alpha setting is in place when the first value is shown.
            colorPicker.storesAlpha = ((ColorPropertyInfo)propertyInfo.NullableUnderlying).hasAlpha;
        }


        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            var value = (ColorOrPalette)GetEventValue(levelEvent);

            colorPicker.colorOrPalette = value;
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            var value = colorPicker.colorOrPalette;

            SetEventValue(levelEvent, value);
        }
    }
}
