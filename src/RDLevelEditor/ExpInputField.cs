/*
 * Text field for expressions. Brace-wrapped text is accepted as typed; any other text goes through
 * the base RDInputField validation. Awake attaches Validator to onValidateInput. IsInvalid skips
 * the validity check while the text starts with a brace.
 */
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class ExpInputField : RDInputField
    {
        protected override void Awake()
        {
            base.Awake();

            onValidateInput += Validator;
        }

        /// <summary>
        /// Returning '\0' rejects the typed character. At the start, nothing can go in front of an
        /// existing "{" and a "{" is always allowed. At the end, nothing can follow a closing "}"
        /// and a "}" is always allowed. Once the text starts with "{", every character is accepted.
        /// Otherwise the base Validate decides.
        /// </summary>
        private char Validator(string text, int charIndex, char addedChar)
        {
            if (charIndex == 0)
            {
                if (text.StartsWith("{"))
                {
                    return '\0';
                }

                if (addedChar == '{')
                {
                    return '{';
                }
            }
            else if (charIndex == text.Length)
            {
                if (text.EndsWith("}"))
                {
                    return '\0';
                }

                if (addedChar == '}')
                {
                    return '}';
                }
            }

            if (text.StartsWith("{"))
            {
                return addedChar;
            }

            return Validate(text, charIndex, addedChar);
        }

        protected override bool IsInvalid(string str)
        {
            if (text.StartsWith("{")) // if json then don't check for validity
            {
                return false;
            }

            return base.IsInvalid(str);
        }
    }
}
