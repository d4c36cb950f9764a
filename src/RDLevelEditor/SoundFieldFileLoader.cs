/*
 * Controls a sound field row in the inspector. ShowLabel stores an on flag, shows or hides the
 * filename and buttons, and tints the label. SetTextFromSoundType and HideLabelButton read that
 * stored flag, so ShowLabel must run first for the label text and color to match the field's
 * state.
 */
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class SoundFieldFileLoader : RDEditorBase
    {
        public InputField filename;
        public UnityEngine.RectTransform rect;
        public Button settingsButton;
        public Button browseButton;

        public Text labelText;
        public Button labelButton;

        public RDColorHoverEventTrigger colorHoverEventTrigger;

        private bool on;

        public void ShowLabel(bool on)
        {
            this.on = on;
            filename.gameObject.SetActive(on);
            browseButton.gameObject.SetActive(on);
            settingsButton.gameObject.SetActive(on);

            // White marks the field as on and gray as off.
            labelText.color = on ? UnityEngine.Color.white : UnityEngine.Color.gray;

            // The hover trigger's exit color is updated so that moving the pointer off the label
            // restores the current tint and not a stale one.
            colorHoverEventTrigger.exitColor = labelText.color;
        }

        public void SetTextFromSoundType(GameSoundType soundType)
        {
            // When the field is off, a localized "off" suffix in parentheses is appended to the
            // sound type name.
            string stuffToAppend = on ? "" : $" ({RDString.Get("editor.off")})";
            labelText.text = RDString.GetEnumValue(soundType) + stuffToAppend;
        }

        public void HideLabelButton(bool hidden)
        {
            // Reapplies the current on state so the label color is restored before the text is
            // possibly cleared.
            ShowLabel(on);  // Set text color
            if (hidden)
            {
                labelText.text = "";
            }
            // A hidden label also stops receiving raycasts, so it can no longer be clicked.
            labelText.raycastTarget = !hidden;
        }
    }
}
