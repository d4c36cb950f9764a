/*
 * Inspector control that holds a chosen character, custom character name and expression, and shows
 * them on its label. ShowCharacterPickerPopup and ShowExpressionsForCharacter hand this picker to
 * the shared popup. The picked values come back through SetCharacter and the SetExpression
 * methods, which update the label. When portraitPicker is set, those setters do nothing; instead,
 * hovering the control sometimes swaps its image for an alternate sprite. Opening the popup
 * restores the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class CharacterPicker : RDEditorBase, UnityEngine.EventSystems.IPointerEnterHandler
    {
        public bool portraitPicker;
        public bool returnsExpression;
        public bool includesCustomChars = true;
        public bool includesNew;
        public bool includesNone;
        public Text label;
        public bool emptyIsIgnore;

        /// <summary>
        /// Set from outside; GetCharsToShow returns it unchanged unless every character is
        /// requested.
        /// </summary>
        [NonSerialized] public Character[] availableCharacters;

        [NonSerialized] public string customCharacter;
        [NonSerialized] public Character character;
        [NonSerialized] public string expression;
        [NonSerialized] public GameObject textInput;

        public EndHandler onEndEdit;
        /// <summary>
        /// After the alternate sprite appears, the next hover is consumed without touching the
        /// image, so the sprite survives at least one more hover.
        /// </summary>
        private bool doctahShield;

        /// <summary>
        /// True while the alternate sprite is shown; ShowCharacterPickerPopup clears it together
        /// with the shield.
        /// </summary>
        private bool isDoctah;

        public Character[] GetCharsToShow(bool showAll)
        {
            if (!showAll)
            {
                return availableCharacters;
            }

            // Every Character value; builds where RDBase.isDev is false remove the
            // RDEditorConstants.UnsafeEditorCharacters entries.
            var chars = (Character[])Enum.GetValues(typeof(Character));
            return !RDBase.isDev
                ? chars.Except(RDEditorConstants.UnsafeEditorCharacters).ToArray()
                : chars;
        }

        public void ShowCharacterPickerPopup()
        {
            // Holding left Ctrl, Alt and Shift together shows all characters and leaves out the
            // None and New entries.
            var showDev = Input.GetKey(KeyCode.LeftControl)
                          && Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift);

            var chars = GetCharsToShow(showDev);

            var specialChars = new List<Character>();
            if (includesNone && !showDev)
            {
                specialChars.Add(Character.None);
            }

            if (includesNew && !showDev)
            {
                specialChars.Add(Character.New);
            }

            editor.characterPickerPopup.ShowCharacters(this, chars, returnsExpression, includesCustomChars, specialChars.ToArray());

            // Opening the popup while the alternate sprite is up plays a sound and puts the emoji
            // sprite back.
            if (isDoctah)
            {
                LevelEditorPlaySound("sndDoctahHehehe");
                GetComponent<Image>().sprite = editor.emojiSprite;
                isDoctah = false;
                doctahShield = false;
            }
        }

        public void ShowExpressionsForCharacter(Character character, string customCharacter = null, bool includeNone = false, bool includeNew = false)
        {
            var popup = editor.characterPickerPopup;
            // Assigns this picker to the popup before showing expressions, so the chosen
            // expression is reported back here.
            popup.AssignCharacterPicker(this, true);
            popup.ShowExpressions(character, customCharacter, true, includeNone, includeNew);
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData pointerData)
        {
            if (!portraitPicker)
            {
                return;
            }

            var image = GetComponent<Image>();
            if (doctahShield)
            {
                doctahShield = false;
                return;
            }

            // Range with int bounds excludes the maximum, giving 0 to 39, so the alternate sprite
            // appears on 1 hover in 40.
            if (UnityEngine.Random.Range(0, 40) == 1)
            {
                image.sprite = editor.doctahSprite;
                isDoctah = true;
                doctahShield = true;

                LevelEditorPlaySound("sndDoctahWeh");

                return;
            }

            image.sprite = editor.emojiSprite;
            isDoctah = false;
        }

        public void SetCharacter(Character character, string customCharacter = null)
        {
            // Portrait pickers never store a character, and choosing New leaves the current
            // character unchanged.
            if (portraitPicker || character == Character.New) return;

            this.character = character;
            this.customCharacter = customCharacter;

            // The label is the custom name for Custom with a name, else the localized short enum
            // text; Custom without a name uses "enum.Character.Custom.short".
            UpdateLabel(
                character == Character.Custom && customCharacter != null
                    ? customCharacter
                    : RDString.Get($"enum.Character.{character}.short"));
        }

        public void SetExpression(string expression)
        {
            if (portraitPicker) return;

            // With emptyIsIgnore set, both "" and "none" are stored as "", and the label shows the
            // localized none text in dark red.
            if (emptyIsIgnore && (expression == "" || expression == "none"))
            {
                this.expression = "";
                UpdateLabel("<color=#8b0000>" + RDString.Get("editor.expression.none") + "</color>");
                return;
            }

            this.expression = expression;

            // The label uses the translation under "editor.expression.<expression>" when it
            // exists, otherwise the raw expression.
            var translated = RDString.GetWithCheck("editor.expression." + expression, out var hasTranslation);
            name = hasTranslation ? translated : expression;

            UpdateLabel(name);
        }

        public void SetCustomExpression(string expression)
        {
            if (portraitPicker) return;

            this.expression = expression;
            UpdateLabel(expression);
        }

        /// <summary>
        /// An empty expression is replaced by ifEmpty before being stored and shown.
        /// </summary>
        public void SetCustomExpression(string expression, string ifEmpty)
        {
            SetCustomExpression(expression.Length > 0 ? expression : ifEmpty);
        }

        /// <summary>
        /// Label is optional; without one the values are stored with no visible change.
        /// </summary>
        private void UpdateLabel(string str)
        {
            if (label != null)
            {
                label.text = str;
                label.font = RDString.GetAppropiateFontForString(str);
            }
        }

        /// <summary>
        /// Swaps this control for the text input object, or back again. Does nothing when no input
        /// is assigned.
        /// </summary>
        public void EnableCustomInput(bool enable)
        {
            if (!textInput)
            {
                return;
            }

            gameObject.SetActive(!enable);
            textInput.SetActive(enable);
        }

        /// <summary>
        /// Callback signature a popup can use to report a finished choice: the character plus an
        /// optional expression and custom name.
        /// </summary>
        public delegate void EndHandler(Character character, string expression = null, string customCharacter = null);
    }
}
