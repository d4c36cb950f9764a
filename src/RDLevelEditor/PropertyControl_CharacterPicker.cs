/*
 * Edits either a Character enum value or an expression name string through a CharacterPicker,
 * chosen by the attribute's returnsExpression. AddListeners copies the attribute's options onto
 * the picker, optionally shows a browse button that imports a custom character from JSON, and
 * routes end-edit events to the change action. In expression mode the control needs a MakeRow
 * event from SetRowData to know whose expressions to list; until then UpdateUI and the expression
 * list do nothing. Save takes the typed custom expression while the text input is showing, or the
 * picker's selection otherwise.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_CharacterPicker : PropertyControl
    {
        private CharacterPickerAttribute controlAttribute => (CharacterPickerAttribute)propertyInfo.controlAttribute;
        public override GameObject controlObject => characterPicker.gameObject;

        public CharacterPicker characterPicker;
        public Button browse;
        public InputField customInput;
        public GameObject inputContainer;
        public Button switchDropdown;

        private LevelEvent_MakeRow rowData;

        private bool includeNoneOption = false;
        private bool includeNewOption = false;



        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            // FILE PICKER
            if (controlAttribute.showFilePicker)
            {
                var characterPickerRectTransform = characterPicker.GetComponent<RectTransform>();
                // Pulls the picker's right edge in by 28 to make room for the browse button.
                characterPickerRectTransform.offsetMax = new Vector2(-28, characterPickerRectTransform.offsetMax.y);

                browse.onClick.AddListener(() =>
                {
                    OnFilePicker();
                    action();
                });

                if (controlAttribute.includesCustomChars)
                {
                    // When a custom character is chosen, loads
                    // <CustomCharactersPath>/<name>/<name>.json if that folder and file exist,
                    // then fires the change action.
                    characterPicker.onEndEdit += delegate(Character _, string path, string __)
                    {
                        if (characterPicker.character == Character.Custom && !RDUtils.IsNullOrEmpty(characterPicker.customCharacter))
                        {
                            string customCharacterFolderPath = Path.Combine(LevelValidation.CustomCharactersPath, characterPicker.customCharacter);

                            if (RDDirectory.Exists(customCharacterFolderPath))
                            {
                                string customCharacterPath = Path.Combine(customCharacterFolderPath, characterPicker.customCharacter + ".json");
                                if (File.Exists(customCharacterPath))
                                    RDEditorUtils.InitializeCustomCharacterFromPath(customCharacterPath, true, true, true);
                            }
                        }

                        action();
                    };
                }
            }
            else
            {
                browse.gameObject.SetActive(false);
            }

            characterPicker.availableCharacters = controlAttribute.availableCharacters;
            characterPicker.portraitPicker = controlAttribute.portraitPicker;
            characterPicker.returnsExpression = controlAttribute.returnsExpression;

            characterPicker.includesCustomChars = controlAttribute.includesCustomChars;
            // "New" is offered only when custom characters are enabled as well.
            characterPicker.includesNew = controlAttribute.includesCustomChars && controlAttribute.includesNew;
            characterPicker.includesNone = controlAttribute.includesNone;
            characterPicker.emptyIsIgnore = controlAttribute.emptyIsIgnore;

            characterPicker.onEndEdit += delegate
            {
                action(null, "sndButtonClick");
            };
            // A click opens the expression list in expression mode, and the character popup
            // otherwise.
            characterPicker.GetComponent<Button>().onClick.AddListener(characterPicker.returnsExpression ? ShowExpressionList : new UnityEngine.Events.UnityAction(characterPicker.ShowCharacterPickerPopup));

            customInput.onEndEdit.AddListener(delegate
            {
                action(null, "sndButtonClick");
            });

            // Hands the custom text input container to the picker.
            characterPicker.textInput = inputContainer;
        }

        public override void Setup()
        {
        }


        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            // The custom text input is hidden on every refresh.
            characterPicker.EnableCustomInput(false);

            // Update the Character Picker UI
            if (characterPicker.returnsExpression)
            {
                if (rowData == null)
                    return;

                string expression = GetEventValue(levelEvent).ToString();

                // Fix old beta version expression name
                if (expression == "what")
                    expression = "surprised";

                customInput.text = expression;

                characterPicker.SetExpression(expression);
            }
            else
            {
                // In character mode the property's value is cast directly to Character.
                Character c = (Character)GetEventValue(levelEvent);
                characterPicker.SetCharacter(c, characterPicker.customCharacter);
            }
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            if (characterPicker.returnsExpression)
            {
                // While the custom input is visible, its text becomes the picker's expression;
                // otherwise the field is synced to the picker's current expression.
                if (inputContainer.activeInHierarchy)
                {
                    characterPicker.SetCustomExpression(customInput.text, "Neutral");
                }
                else
                {
                    customInput.text = characterPicker.expression;
                }
            }

            var value = characterPicker.returnsExpression
                ? characterPicker.expression
                : (object)characterPicker.character;
            SetEventValue(levelEvent, value);
        }

        /// <summary>
        /// Ignored unless the picker returns expressions, so rowData stays null in character mode.
        /// </summary>
        public void SetRowData(LevelEvent_MakeRow rowData)
        {
            if (!characterPicker.returnsExpression)
                return;

            this.rowData = rowData;
        }

        /// <summary>
        /// These flags come from the caller, not the attribute, and are only used when listing
        /// expressions.
        /// </summary>
        public void SetNoneOption(bool includeNoneOption)
        {
            this.includeNoneOption = includeNoneOption;
        }

        public void SetNewOption(bool includeNewOption)
        {
            this.includeNewOption = includeNewOption;
        }

        private void ShowExpressionList()
        {
            if (rowData == null)
                return;

            characterPicker.ShowExpressionsForCharacter(rowData.character, rowData.customCharacterName, includeNoneOption, includeNewOption);
        }

        /// <summary>
        /// Passes the typed text to the picker before toggling the input.
        /// </summary>
        public void EnableCustomInput(bool enable)
        {
            characterPicker.SetCustomExpression(customInput.text, "Neutral");
            characterPicker.EnableCustomInput(enable);
        }

        /// <summary>
        /// Importing needs a saved level, so without an opened file path the user is asked to save
        /// first. Otherwise the editor is paused and a JSON file dialog opens in the last used
        /// folder. On success, the file name without its extension, such as "Hero" from
        /// "Hero.json", becomes the custom character's name.
        /// </summary>
        public void OnFilePicker()
        {
            if (string.IsNullOrEmpty(editor.openedFilePath))
                RDEditorUtils.AskUserToSaveLevel(RDString.Get("editor.dialog.saveBeforeImporting"));
            else
            {
                scnEditor.PauseIfUnpaused();
                string path =
                    UnityFileDialog.FileBrowser.PickFile(scnEditor.GetLastUsedFolder(),
                        RDString.Get("editor.dialog.jsonFileFormat"), GC.SupportedJSONFiles,
                        RDString.Get("editor.dialog.selectCustomCharacter"));

                if (RDEditorUtils.InitializeCustomCharacterFromPath(path, false, false, true))
                {
                    string characterName = Path.GetFileNameWithoutExtension(path);
                    characterPicker.SetCharacter(Character.Custom, characterName);
                }
            }
        }
    }
}
