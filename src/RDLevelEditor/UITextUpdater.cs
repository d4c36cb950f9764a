/*
 * Keeps a Text component refreshed by polling its source string each frame and passing changes to
 * RDEditorUtils.UpdateUIText. The source is this object's Text, or, when there is none, the
 * InputField's text with its text component as the target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class UITextUpdater : MonoBehaviour
    {
        private string oldText = string.Empty;
        private Text currentText;
        private InputField inputField;

        /// <summary>
        /// Reads from the input field when one was found, so typed text is the source, not the
        /// displayed component.
        /// </summary>
        private string currentTextString { get { return inputField == null ? currentText.text : inputField.text; } }

        void Awake()
        {
            currentText = GetComponent<Text>();

            if (currentText == null)
            {
                inputField = GetComponent<InputField>();
                currentText = inputField.textComponent;
            }
        }

        void Update()
        {
            // oldText starts empty, so any non-empty starting text triggers an update on the first
            // frame. After that, the utility runs only when the string changes.
            if (oldText != currentTextString)
            {
                RDEditorUtils.UpdateUIText(currentText, currentTextString);
                oldText = currentTextString;
            }
        }
    }
}
