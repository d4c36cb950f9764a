/*
 * Inspector control that holds a chosen letter movement type. It opens the shared popup limited to
 * availableLetterMovementTypes. SetLetterMovementType stores the choice and shows its localized
 * name on the optional label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class LetterMovementPicker : RDEditorBase
    {
        /// <summary>
        /// Set from outside and passed as is to the popup as the list to offer.
        /// </summary>
        [NonSerialized] public LetterMovementType[] availableLetterMovementTypes;

        [NonSerialized] public LetterMovementType letterMovementType;
        public Text label;

        public EndHandler onEndEdit;

        public void SetLetterMovementType(LetterMovementType movementType)
        {
            letterMovementType = movementType;
            // The label reads from "enum.LetterMovementType.<type>".
            UpdateLabel(RDString.Get("enum.LetterMovementType." + movementType));
        }

        public void ShowLetterMovementPickerPopup()
        {
            editor.letterMovementPickerPopup.ShowLetterMovementTypes(this, availableLetterMovementTypes);
        }

        private void UpdateLabel(string str)
        {
            if (label != null)
            {
                label.text = str;
                label.font = RDString.GetAppropiateFontForString(str);
            }
        }

        /// <summary>
        /// Callback signature for reporting a chosen movement type.
        /// </summary>
        public delegate void EndHandler(LetterMovementType movementType);
    }
}
