/*
 * Builds the grid of character buttons, and the expression buttons that follow them, inside a
 * popup for the level editor. ShowCharacters or ShowExpressions first clears the old buttons and
 * then makes new ones from the prefab. A click on a button comes back through SelectCharacter,
 * SelectExpression or SelectExpressionCustom, and these report the choice to the CharacterPicker
 * stored by ShowCharacters or AssignCharacterPicker, so one of those two must run first. The
 * selected character is kept between the two steps so that the expression step can report it.
 * Update makes every shown button bop to a fixed tempo.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class RDCharacterPickerPopup : RDEditorBase, IPointerExitHandler
    {
        public GameObject buttonPrefab;
        public Transform charactersContainer;
        public Text characterText, characterInfo;
        public RectTransform panel;

        /// <summary>
        /// Buttons currently in the grid, in display order; Update iterates it each beat, so every
        /// slot must be filled.
        /// </summary>
        CharacterButton[] characterButtons;
        bool expressionsPage = false;
        /// <summary>
        /// When true, choosing a character opens its expression page instead of closing the popup.
        /// </summary>
        bool returnsExpression = false;
        Character selectedCharacter = Character.None;
        string selectedCustomCharacter = null;

        CharacterPicker characterPicker;

        void Start()
        {
        }

        void ClearButtons()
        {
            // Null only before the first clear; afterwards it is an empty array, so the bop loop
            // in Update has nothing to touch.
            if (characterButtons != null)
                foreach (var b in characterButtons)
                {
                    Destroy(b.gameObject);
                }
            characterButtons = new CharacterButton[0];
            characterText.text = "";
        }

        public void ShowCharacters(CharacterPicker characterPicker, Character[] characters, bool returnsExpression = false, bool includeCustomChars = true, Character[] specialCharacters = null)
        {
            ShowWindow();
            ClearButtons();
            if (specialCharacters == null) specialCharacters = new Character[] { };
            // A custom character counts only if its folder holds a JSON file named after the
            // folder itself, e.g. folder "Foo" with "Foo.json" inside.
            var customChars = includeCustomChars ? Directory.GetDirectories(LevelValidation.CustomCharactersPath) : new string[] { };
            var customCharacters = new List<string>();
            foreach (var custChar in customChars)
            {
                var splitted = custChar.Split(Path.DirectorySeparatorChar);
                string chara = splitted[splitted.Length - 1];
                if (RDFile.Exists(custChar + Path.DirectorySeparatorChar + chara + ".json"))
                    customCharacters.Add(chara);
            }

            var characterLength = characters.Length;
            var specialLength = specialCharacters.Length;
            var customLength = customCharacters.Count;
            // Buttons run in three consecutive blocks: built-in characters, then custom ones, then
            // special ones.
            characterButtons = new CharacterButton[characterLength + customLength + specialLength];
            for (int i = 0; i < characterButtons.Length; i++)
            {
                var button = Instantiate(buttonPrefab, charactersContainer).GetComponent<CharacterButton>();
                // The index is shifted down by each block's length, so exactly one of the three
                // range checks matches; e.g. with 10 built-in and 2 custom, i = 11 gives custom
                // index 1.
                var index = i;
                if (index >= 0 && index < characterLength)
                {
                    button.Setup(characters[index]);
                }
                index -= characterLength;
                if (index >= 0 && index < customLength)
                    button.Setup(Character.Custom, customCharacters[index]);
                index -= customLength;
                if (index >= 0 && index < specialLength)
                {
                    button.SetupSpecial(specialCharacters[index]);
                }
                index -= specialLength;
                // Six columns, row-major: i = 13 lands at column 1, row 2.
                button.xPositionInGrid = i % 6;
                button.yPositionInGrid = i / 6;
                characterButtons[i] = button;
            }

            // Stored last, so the picker and the mode hold for the clicks that come after this
            // call.
            this.characterPicker = characterPicker;
            this.returnsExpression = returnsExpression;
        }

        CharacterButton CreateCharacterButton()
        {
            return Instantiate(buttonPrefab, charactersContainer).GetComponent<CharacterButton>();
        }

        /// <summary>
        /// The window is opened only on request, because SelectCharacter calls this while the popup
        /// is already showing.
        /// </summary>
        public void ShowExpressions(Character character, string customCharacter = null, bool showWindow = false, bool endWithNone = false, bool includeNew = false)
        {

            if (showWindow)
                ShowWindow();
            ClearButtons();
            var isCustomCharacter = character == Character.Custom;
            // The neutral expression is always built first and put in slot 0, whatever order the
            // clip keys come in.
            var neutralCharButton = Instantiate(buttonPrefab, charactersContainer).GetComponent<CharacterButton>();
            IEnumerable<string> expressions;

            if (isCustomCharacter)
            {
                neutralCharButton.Setup(Character.Custom, customCharacter, "neutral");
                var customCharacterData = editor.customCharacterData[customCharacter];
                expressions = customCharacterData.clips.Keys;
                Debug.Log("SET UP " + customCharacter);
            }
            else
            {
                neutralCharButton.Setup(character, null, "neutral");
                expressions = scrChar.baseCharacterAnimations[character].clips.Keys;
            }

            var extraButtonCount = 0;
            if (endWithNone) extraButtonCount++; // ADD NONE BUTTON TO THE END IF ASKED
            if (includeNew) extraButtonCount++; // ADD NEW BUTTON TO THE END IF ASKED
            // Slots are counted from all clip keys, neutral included, plus any extras. With 5 keys
            // and both extras that gives 7 slots: neutral at 0, the other four at 1 to 4, None at
            // 5 and New at 6.
            var characterLength = expressions.Count() + extraButtonCount;
            characterButtons = new CharacterButton[characterLength];

            characterButtons[0] = neutralCharButton;

            var i = 1;
            foreach (string key in expressions)
            {
                // Neutral already has slot 0.
                if (key == "neutral") continue;
                // Stops the loop before it can write into the slots kept for the extra buttons.
                if (i >= expressions.Count())
                {
                    Debug.Log("what how");
                    break;
                }
                var button = Instantiate(buttonPrefab, charactersContainer).GetComponent<CharacterButton>();
                button.Setup(character, customCharacter, key);
                characterButtons[i] = button;
                i++;
            }

            if (endWithNone)
            {
                var noneButton = Instantiate(buttonPrefab, charactersContainer).GetComponent<CharacterButton>();
                noneButton.Setup(Character.None, null, "none");
                // None takes the first slot after the expressions, ahead of New when both are
                // asked for.
                characterButtons[characterLength - extraButtonCount] = noneButton;
            }

            if (includeNew)
            {
                var newButton = Instantiate(buttonPrefab, charactersContainer).GetComponent<CharacterButton>();
                newButton.Setup(Character.New, null, RDString.Get("editor.custom"));
                characterButtons[characterLength - 1] = newButton;
            }

        }

        /// <summary>
        /// The selection is kept so that SelectExpression can report the character together with
        /// the expression chosen later.
        /// </summary>
        public void SelectCharacter(Character character, string customCharacter = null)
        {
            selectedCharacter = character;
            selectedCustomCharacter = customCharacter;
            if (returnsExpression)
            {
                ShowExpressions(character, customCharacter);
                return;
            }
            characterPicker.SetCharacter(character, customCharacter);
            characterPicker.onEndEdit.Invoke(character, null, customCharacter);
            Hide();
        }

        public void SelectExpression(string expression)
        {
            characterPicker.SetExpression(expression);
            characterPicker.onEndEdit.Invoke(selectedCharacter, expression, selectedCustomCharacter);
            Hide();
        }

        /// <summary>
        /// Unlike SelectExpression, this leaves the popup open and always reports the character as
        /// Custom.
        /// </summary>
        public void SelectExpressionCustom(string expression)
        {
            characterPicker.SetCustomExpression(expression);
            characterPicker.onEndEdit.Invoke(Character.Custom, expression, selectedCustomCharacter);
        }

        public void SwitchToInput()
        {
            characterPicker.EnableCustomInput(true);
            Hide();
        }

        void ShowWindow()
        {
            ClearCharacterInfo();
            gameObject.SetActive(true);
            editor.popupBackground.SetActive(true);

            LevelEditorPlaySound("sndEditorPopupLarge", "LevelEditorInspectorPanel");

            // Any running scale tween is completed first, so the pop-in always starts cleanly from
            // zero.
            panel.DOKill(true);
            panel.localScale = Vector3.zero;
            panel.DOScale(Vector3.one, gc.roomsSelectionPopup_showAnimDuration).SetEase(gc.roomsSelectionPopup_showAnimEase).SetUpdate(true).SetId("noKillOnReload");
        }

        public void Hide()
        {
            editor.popupBackground.SetActive(false);
            // Turning the background off runs even when already hidden; the early return keeps the
            // close sound from playing twice.
            if (!gameObject.activeSelf) return;
            gameObject.SetActive(false);

            LevelEditorPlaySound("sndEditorPopdownLarge", "LevelEditorInspectorPanel");
        }

        const float bpm = 100f;
        float time = 0;
        int curBeat = 0;
        /// <summary>
        /// At 100 BPM a beat lasts 0.6 s, measured in unscaled time so that pausing the game
        /// doesn't stop the bop. The while loop catches up on every beat that has passed but still
        /// triggers a single bop, so after a 1.3 s hitch curBeat advances by several while the
        /// buttons bop once. The very first frame bops at once, since beat 0 is at time 0.
        /// </summary>
        void Update()
        {
            time += Time.unscaledDeltaTime;
            float beatLenght = 60 / bpm;
            bool shouldBop = false;
            while (time > curBeat * beatLenght)
            {
                curBeat++;
                shouldBop = true;
            }
            if (shouldBop && characterButtons != null)
            {
                foreach (var b in characterButtons)
                {
                    b.portrait.OnBeat();
                    b.playerCharacter.PlayFromFrame(1);
                    b.ottoCharacter.PlayFromFrame(1);
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            DisplayName("");
            ClearCharacterInfo();
        }

        public void DisplayName(string name)
        {
            characterText.text = name;
            // The font is chosen from the text, so names in other scripts render with a suitable
            // font.
            characterText.font = RDString.GetAppropiateFontForString(characterText.text);
        }

        public void SetCharacterInfo(Character character)
        {
            // Groups of characters map to a fixed label naming where they come from; Custom gets
            // localized text, and every other character gets an empty label.
            characterInfo.text = character switch
            {
                Character.Custom => RDString.Get("editor.custom"),
                Character.Beat or Character.Quaver or Character.Clef or Character.Treble => "UNBEATABLE",
                Character.Rin or Character.Marija or Character.Buro => "Muse Dash",
                Character.Wren or Character.Canary => "Bits & Bops",
                Character.Saturday or Character.Allison => "vivid/stasis",
                Character.Lune or Character.Sophia => "Circle of Sparks",
                Character.Cranky => "Beatblock",
                _ => "",
            };
        }

        public void ClearCharacterInfo()
        {
            characterInfo.text = "";
        }

        /// <summary>
        /// Sets the target and the mode without rebuilding any buttons, for callers that go
        /// straight to ShowExpressions.
        /// </summary>
        public void AssignCharacterPicker(CharacterPicker characterPicker, bool returnsExpression)
        {
            this.characterPicker = characterPicker;
            this.returnsExpression = returnsExpression;
        }
    }
}
