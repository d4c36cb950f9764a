/*
 * Controls a row entry's CPU character display. UpdateCPUMarkerImage picks a marker sprite for the
 * picked character and shifts the label to fit. ShowCharacterPickerIfActive opens the picker popup
 * only when a toggle in the group is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class RowAndPlayer : MonoBehaviour
    {
        public Text text;
        public ToggleGroup toggleGroup;

        public CharacterPicker cpuCharacterPicker;
        public Image cpuMarkerImage;
        public Sprite cpuNoChangeSprite;
        public RectTransform cpuLabelTrans;

        public void UpdateCPUMarkerImage()
        {
            var markers = RowEntity.markersDict;
            // The key is the character's name with "1" appended, because concatenating a string
            // with the number 1 produces text. A character printing as "X" looks up "X1".
            var key = cpuCharacterPicker.character.ToString() + 1;
            if (markers.ContainsKey(key))
            {
                cpuMarkerImage.sprite = markers[key];
                // The image is resized to the sprite's own pixel rectangle so the sprite is not
                // stretched.
                cpuMarkerImage.rectTransform.sizeDelta = cpuMarkerImage.sprite.rect.size;
            }
            else if (cpuCharacterPicker.character == Character.None)
            {
                cpuMarkerImage.sprite = cpuNoChangeSprite;
                cpuMarkerImage.rectTransform.sizeDelta = cpuMarkerImage.sprite.rect.size;
            }
            // The label's right edge sits at 0 for BlankCPU and at -21 for every other character,
            // including None.
            cpuLabelTrans.offsetMax = cpuLabelTrans.offsetMax.WithX(cpuCharacterPicker.character == Character.BlankCPU ? 0 : -21);
        }

        public void ShowCharacterPickerIfActive()
        {
            if (toggleGroup.AnyTogglesOn())
            {
                cpuCharacterPicker.ShowCharacterPickerPopup();
            }
        }
    }
}
