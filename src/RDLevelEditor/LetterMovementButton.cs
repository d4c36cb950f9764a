/*
 * Builds one entry of the letter-movement picker popup. Setup shows the type's localized name and
 * animates each letter of that name in the type's own motion. A click reports the type to the
 * popup, and hovering plays a sound pitched by the entry's row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class LetterMovementButton : RDEditorBase, IPointerEnterHandler
    {
        public Button button;
        public LetterMovementType letterMovementType;
        public Text text;

        public int yPosition;

        public void Setup(LetterMovementType movementType)
        {
            letterMovementType = movementType;
            text.text = RDString.Get($"enum.LetterMovementType.{movementType}");
            // Picks a font that can render the localized text.
            text.font = RDString.GetAppropiateFontForString(text.text);
            
            var lmc = text.GetComponent<LetterMovementController>();
            // Every letter of the label gets the same parameters. Shake passes one value of 1,
            // Wave and Swirl pass two ones, None adds nothing, and any other type gets an empty
            // array.
            switch (movementType)
            {
                case LetterMovementType.Shake: float[] shakeValues = {1}; 
                    for (var i = 0; i < text.text.Length; i++) lmc.AddCharIndex(i, movementType, shakeValues);
                    break;
                
                case LetterMovementType.Wave: float[] waveValues = {1, 1}; 
                    for (var i = 0; i < text.text.Length; i++) lmc.AddCharIndex(i, movementType, waveValues);
                    break;
                
                case LetterMovementType.Swirl: float[] swirlValues = {1, 1}; 
                    for (var i = 0; i < text.text.Length; i++) lmc.AddCharIndex(i, movementType, swirlValues);
                    break;
                
                case LetterMovementType.None: 
                    break;

                default: float[] defaultValues = new float[0];
                    for (var i = 0; i < text.text.Length; i++) lmc.AddCharIndex(i, movementType, defaultValues);
                    break;
            }
            
            // Each Setup call adds one more click listener.
            button.onClick.AddListener(delegate
            {
                Select();
                LevelEditorPlaySound("sndListClick");
            });
        }

        private void Select()
        {
            editor.letterMovementPickerPopup.SelectLetterMovementType(letterMovementType);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Row 3 plays at the base pitch; each row above or below shifts the pitch by one
            // semitone.
            var sound = RDUtils.PitchSemitonesToPercent(yPosition - 3);
            LevelEditorPlaySound("sndListHover", LevelEditorCueID.LevelEditorInspectorPanel, 1, sound);
        }
    }
}
