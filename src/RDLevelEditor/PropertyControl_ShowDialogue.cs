/*
 * Inspector control that edits a dialogue event's text in an input field and offers two pickers
 * that splice markup into that text. The portrait picker puts a "Name_expression: " prefix at the
 * start of the line that holds the remembered caret. The letter movement picker wraps the
 * remembered selection in an opening and closing tag. The caret and selection anchor are read only
 * when the field ends editing and are cleared by UpdateUI, so insertions use the position from the
 * last finished edit. In dev builds F1 and F2 copy all active dialogue events to the clipboard,
 * and F2 also swaps their text for ink references.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.Events;
using System.IO;
using RDTools;

namespace RDLevelEditor
{
    public class PropertyControl_ShowDialogue : PropertyControl
    {
        
        #pragma warning disable 0649

        public Text dialogueText;
        public Dropdown language;
        public InputField inputField;
        
        public CharacterPicker portraitPicker;
        public LetterMovementPicker letterMovementPicker;
        
        #pragma warning restore 0649
        
        public override GameObject controlObject => inputField.gameObject;

        /// <summary>
        /// Only these three movement types are offered by the letter movement picker.
        /// </summary>
        readonly LetterMovementType[] availableLetterMovementTypes = new[] {
            LetterMovementType.Shake,
            LetterMovementType.Wave,
            LetterMovementType.Swirl
        };
        string[] allLanguages = null;
        
        private ShowDialogueAttribute controlAttribute => (ShowDialogueAttribute)propertyInfo.controlAttribute;
        
        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            dialogueText.text = RDString.Get("editor.ShowDialogue.text");
            // UpdateCaretPosition is handed to the change action here, so the stored caret and
            // anchor follow the last finished edit rather than every keystroke.
            inputField.onEndEdit.AddListener(_ => action(UpdateCaretPosition, "sndEditorValueChange"));
            inputField.onValueChanged.AddListener(s => RDEditorUtils.UpdateUIText(inputField.textComponent, s, false));
            

            portraitPicker.availableCharacters = RDEditorUtils.GetAvailableDialogueCharacters().ToArray();
            // Custom characters go through AddCustomPortrait, which inserts nothing if the
            // character's folder or json cannot be loaded; built-in characters are inserted
            // directly.
            portraitPicker.onEndEdit += (character, expression, customCharName) => {
                if (character == Character.Custom)
                    AddCustomPortrait(customCharName, expression);
                else
                    AddPortrait(character, expression);
            };
            // Multicast delegates run in subscription order, so the change action and click sound
            // come after the insertion handler has changed the text.
            portraitPicker.onEndEdit += (_, _, _) => action(null, "sndButtonClick");
            
            // letter movement
            letterMovementPicker.availableLetterMovementTypes = availableLetterMovementTypes;
            
            letterMovementPicker.onEndEdit += movementType => {
                // The anchor lies after the caret when text was selected backwards, so min and max
                // put the pair in order: anchor 10 and caret 4 give start 4 and end 10. With no
                // selection both are equal, and an empty tag pair lands at the caret.
                int start = Mathf.Min(selectionStart, caretPosition);
                int end = Mathf.Max(selectionStart, caretPosition);
                
                AddTextEffect(start, end, movementType);
            };
        }
        /// <summary>
        /// These hold the positions from the last end of edit, not the live caret.
        /// </summary>
        int caretPosition = 0;
        int selectionStart = 0;
        private void UpdateCaretPosition() {
            caretPosition = inputField.caretPosition;
            selectionStart = inputField.selectionAnchorPosition;
        }
        private void ResetCaretPosition()
        {
            caretPosition = 0;
            selectionStart = 0;
        }
        public override void Setup()
        {

        }
        
        public override void UpdateUI(LevelEvent_Base levelEvent) {
            // The stored positions belong to the previously shown text, so they are cleared before
            // a new event's text, which may be shorter, is loaded.
            ResetCaretPosition();
            string input = GetEventValue(levelEvent)?.ToString();
            inputField.text = input;
        }
        
        public override void Save(LevelEvent_Base levelEvent) {
            string text = inputField.text;
            SetEventValue(levelEvent, text);
        }
        
        
        void Update() {
            if (!RDBase.isDev) return;

            if (Input.GetKeyDown(KeyCode.F1)) {
                DEBUG_FormatAllDialogToClipboard();
            } else if (Input.GetKeyDown(KeyCode.F2)) {
                DEBUG_FormatAllDialogToClipboard(true);
            }
        }
        
        /// <summary>
        /// Null or "neutral" expressions are left out, so a character with expression "happy" gives
        /// "Name_happy: " and a neutral one gives "Name: ". The loop finds the last newline before
        /// the caret and inserts just after it. For text "a\nbc" with caret 3, lastNewLine becomes
        /// 2 and the prefix goes before "bc". With no newline before the caret it goes at index 0.
        /// </summary>
        private void AddPortrait(Character character, string expression)
        {
            string toInsert = character.ToString();
            if (expression != null && expression != "neutral") toInsert += "_"+expression;
            toInsert += ": ";
            
            string text = inputField.text;
            char[] charArray = text.ToCharArray();
            int lastNewLine = 0;
            for (int i = 0; i < caretPosition; i++)
            {
                if (charArray[i] == '\n') lastNewLine = i + 1;
            }

            inputField.text = text.Insert(lastNewLine, toInsert);
        }

        /// <summary>
        /// Same insertion as AddPortrait, but only after the folder &lt;charName&gt; under the
        /// custom characters path exists and &lt;charName&gt;/&lt;charName&gt;.json initializes
        /// successfully; otherwise the text is left unchanged.
        /// </summary>
        private void AddCustomPortrait(string charName, string expression) {
            string path = Path.Combine(LevelValidation.CustomCharactersPath, charName);

            if (!RDDirectory.Exists(path)) return;

            if (!RDEditorUtils.InitializeCustomCharacterFromPath(Path.Combine(path, charName+".json"), true, false
                , true)) {
                return;
            }

            string toInsert = charName;
            if (expression != null && expression != "neutral") toInsert += "_"+expression;
            toInsert += ": ";
            
            string text = inputField.text;
            char[] charArray = text.ToCharArray();
            int lastNewLine = 0;
            for (int i = 0; i < caretPosition; i++)
            {
                if (charArray[i] == '\n') lastNewLine = i + 1;
            }

            inputField.text = text.Insert(lastNewLine, toInsert);
        }

        private void AddTextEffect(int start, int end, LetterMovementType movementType)
        {
            string text = inputField.text;

            string type = movementType.ToString().ToLower();
            string insertStart = "<"+type+">";
            string insertEnd = "</"+type+">";
            
            // The closing tag is inserted first so that the start index still points at the same
            // character. For "abcdefg", start 2, end 5 and Wave, the result is
            // "ab<wave>cde</wave>fg".
            inputField.text = text.Insert(end, insertEnd).Insert(start, insertStart);
        }
            
        /// <summary>
        /// The chapter name is the name of the opened file's parent folder, and the ink knot prefix
        /// is "dia" plus that name. Events are sorted by bar1000timesbeat. Inactive ones are
        /// skipped and do not use up a number, so the active ones are numbered dia1, dia2 and so
        /// on. Each becomes a block "*diaN*", its text and "-&gt; END", followed by a blank line.
        /// </summary>
        private void DEBUG_FormatAllDialogToClipboard(bool andReplace = false) {
            string chapter = Path.GetFileName(Path.GetDirectoryName(this.editor.openedFilePath));
            string chapterink = "dia"+chapter;
            List<LevelEvent_ShowDialogue> order = this.editor.eventControls.Select(x => x.levelEvent).OfType<LevelEvent_ShowDialogue>().ToList();
            order.Sort((left, right) => left.bar1000timesbeat.CompareTo(right.bar1000timesbeat));
            StringWriter text = new StringWriter();
            // The save state scope is used only when text is replaced; a using statement accepts a
            // null resource and simply disposes nothing.
            using (andReplace ? new SaveStateScope() : null) {
                int i = 1;
                foreach (LevelEvent_ShowDialogue funny in order) {
                    if (!funny.active) continue;
                    
                    string ink = $"dia{i}";
                    text.WriteLine("*" + ink + "*\n" + funny.text + "\n-> END");
                    text.WriteLine();
                    if (andReplace) {
                        // The event text becomes a reference of the form
                        // [[ink:dia<chapter>,\ndiaN]] that points at the exported block.
                        funny.text = "[[ink:"+chapterink+",\n"+ink+"]]";
                    }
                    i++;
                }
            }
            // Trailing newlines from the last blank separator are trimmed before the text is
            // copied.
            GUIUtility.systemCopyBuffer = text.ToString().TrimEnd('\n');
            text.Dispose();
            this.editor.LevelEditorPlaySound("sndEditorEventCreateMultiple");
        }
    }
}
