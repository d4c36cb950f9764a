/*
 * Builds one cell of the character picker popup and routes its clicks and hovers back to that
 * popup. Setup sends the listed special characters to SetupSpecial, which shows placeholder
 * objects instead of the portrait. Other characters load a portrait, either built-in or custom by
 * name. Both paths add a click listener that calls Select. The expression passed to Setup is kept
 * in a field. Select and OnPointerEnter read it to decide whether the button picks a character or
 * an expression.
 */
using System.Linq;
using DG.Tweening;
using RDTools;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class CharacterButton : RDEditorBase, UnityEngine.EventSystems.IPointerEnterHandler
    {
        /// <summary>
        /// Characters that Setup hands to SetupSpecial, which shows a dedicated placeholder object
        /// for them instead of the portrait.
        /// </summary>
        public readonly Character[] specialCharacters = new Character[]
        {
            Character.None, Character.New, Character.Otto, Character.Player, Character.BlankCPU
        };

        public Button button;
        public CustomPortrait portrait;

        // position related things
        public int xPositionInGrid;
        /// <summary>
        /// The sum of the two grid coordinates sets the pitch of the hover sound in OnPointerEnter.
        /// </summary>
        public int yPositionInGrid;

        /// <summary>
        /// Null means this button picks a character; any other value means it picks this
        /// expression. Set on each Setup call.
        /// </summary>
        private string expression;
        public bool isCustomChar;
        public GameObject noCharacter;
        public GameObject newCharacter;
        public SpriteAnimation playerCharacter;
        public SpriteAnimation ottoCharacter;

        /// <summary>
        /// The click listener is added only at the end. A Custom call with a null name, or one
        /// whose portrait fails to set up, returns first, leaving a button whose click does
        /// nothing.
        /// </summary>
        public void Setup(Character character, string customCharacter = null, string expression = null)
        {
            this.expression = expression;

            if (specialCharacters.Contains(character))
            {
                SetupSpecial(character);

                return;
            }

            // custom crotchet because we don't know what the other crotchet was
            portrait.customCrotchet = 0.6f;
            portrait.customAnimation.ignoreTimescale = true;
            portrait.gameObject.SetActive(true);
            portrait.forceLoop = true;

            // For Custom with no name, the portrait has already been activated above but nothing
            // is loaded and no listener is added.
            if (character == Character.Custom)
            {
                if (customCharacter == null)
                {
                    return;
                }

                isCustomChar = true;
                // The button object is named after the custom character rather than the Custom
                // enum value.
                button.transform.name = customCharacter;

                // if custom character doesn't exist then add it to the dict
                if (!editor.customCharacterData.ContainsKey(customCharacter))
                {
                    LevelEvent_MakeRow.UpdateCustomCharacter(customCharacter, false, true, true);
                }

                // With no expression the portrait shows "neutral".
                if (!portrait.Setup(customCharacter, expression ?? "neutral", true))
                {
                    // false (character doesn't exist) so don't add listeners
                    return;
                }
            }
            else
            {
                portrait.Setup(character, expression ?? "neutral");
                button.transform.name = character.ToString();
            }

            var clip = portrait.customAnimation.currentClip;
            if (clip != null)
            {
                // Only resized when a clip is playing; otherwise the rect keeps its current size.
                portrait.GetComponent<RectTransform>().sizeDelta = clip.portraitSize;
            }

            button.onClick.AddListener(delegate
            {
                Select();
                LevelEditorPlaySound("sndListClick");
            });
        }

        /// <summary>
        /// Sets portrait.character even though the portrait is hidden, because Select reads it to
        /// detect New. Player and Otto get their own animations, None and BlankCPU share the empty
        /// placeholder, and New and Custom share the new placeholder.
        /// </summary>
        public void SetupSpecial(Character character)
        {
            portrait.character = character;

            // Frame time shared by both animated placeholders; only the one matching the character
            // is made active.
            var singleSpriteDuration = 0.15f;
            playerCharacter.gameObject.SetActive(character == Character.Player);
            playerCharacter.singleSpriteDuration = singleSpriteDuration;
            ottoCharacter.gameObject.SetActive(character == Character.Otto);
            ottoCharacter.singleSpriteDuration = singleSpriteDuration;
            noCharacter.SetActive(character == Character.None || character == Character.BlankCPU);
            newCharacter.SetActive(character == Character.New || character == Character.Custom);

            button.onClick.AddListener(delegate
            {
                Select();
                LevelEditorPlaySound("sndListClick", LevelEditorCueID.LevelEditorInspectorPanel);
            });

            portrait.gameObject.SetActive(false);
            button.transform.name = character.ToString();
        }

        /// <summary>
        /// The checks run in a fixed order. A custom character with no saved level first prompts a
        /// save and selects nothing. Then a null expression selects the character. Then the New
        /// button switches the popup to text input. Any other button selects its expression.
        /// </summary>
        private void Select()
        {
            var popup = editor.characterPickerPopup;
            var exp = expression;

            // Custom characters require the level to have a file path, so with an empty path the
            // user is asked to save and the click ends here.
            if (isCustomChar && string.IsNullOrEmpty(editor.openedFilePath))
            {
                RDEditorUtils.AskUserToSaveLevel(RDString.Get("editor.dialog.saveBeforeImporting"));
                return;
            }

            if (exp == null)
            {
                popup.SelectCharacter(portrait.character, portrait.customCharacter);
                return;
            }

            // Only reached with a non-null expression, so New opens the text input only in
            // expression mode.
            if (portrait.character == Character.New)
            {
                popup.SwitchToInput();
                return;
            }

            popup.SelectExpression(exp);
        }

        /// <summary>
        /// Shows the hovered item's name in the popup and plays a hover sound. In character mode it
        /// also sends character info; in expression mode it plays that expression on the portrait.
        /// </summary>
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            string name;
            if (expression == null)
            {
                if (isCustomChar)
                {
                    // Custom characters take their display name from the editor's
                    // customCharacterData entry under the portrait's custom name, and info is sent
                    // as Character.Custom.
                    name = editor.customCharacterData[portrait.customCharacter].name;
                    editor.characterPickerPopup.SetCharacterInfo(Character.Custom);
                }
                else
                {
                    name = RDString.GetEnumValue(portrait.character);
                    editor.characterPickerPopup.SetCharacterInfo(portrait.character);
                }
            }
            else
            {
                // Uses the localized text under "editor.expression.<expression>" when that key
                // exists, otherwise the raw expression string.
                var translated = RDString.GetWithCheck("editor.expression." + expression, out var hasTranslation);
                name = hasTranslation ? translated : expression;

                portrait.PlayExpression(expression);
            }

            editor.characterPickerPopup.DisplayName(name);

            // Grid sum minus 3 is the semitone offset: a cell at (0,0) plays 3 semitones low,
            // (1,2) at the base pitch, and (2,3) 2 semitones high.
            var sound = RDUtils.PitchSemitonesToPercent(xPositionInGrid + yPositionInGrid - 3);
            LevelEditorPlaySound("sndListHover", LevelEditorCueID.LevelEditorInspectorPanel, 1, sound);
        }
    }
}
