/*
 * Composite conditional, stored as free-text expression, and the panel that edits it. The panel's
 * dropdown starts with an "add tag" placeholder, followed by every other existing conditional
 * shown as "description (tag)". Choosing an entry appends the text after its first '(' up to its
 * last character to the expression, then snaps the dropdown back to the placeholder. Check throws
 * NotSupportedException, so a composite cannot be evaluated through Check.
 */
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class ConditionalInspector_Composite : ConditionalInspector
    {
        public Dropdown conditionalsDropdown;
        public InputField expression;

        void OnEnable()
        {
            var options = new List<Dropdown.OptionData>();
            options.Add(new Dropdown.OptionData(RDString.Get("editor.Conditionals.addTag")));
            foreach (var existingConditional in editor.conditionals)
            {
                // The conditional currently being edited is left out, so it is not offered as
                // something to append.
                if (existingConditional.id == editor.conditionalsPanel.editingId) continue;

                var option = new Dropdown.OptionData(existingConditional.description+" ("+existingConditional.tag+")");
                options.Add(option);
            }

            conditionalsDropdown.onValueChanged.RemoveAllListeners();
            conditionalsDropdown.options = options;
            conditionalsDropdown.value = 0;
            conditionalsDropdown.onValueChanged.AddListener(s => OnConditionalsDropdownChanged());

            expression.onValueChanged.RemoveAllListeners();
            expression.text = "";
            expression.onValueChanged.AddListener(s => editor.conditionalsPanel.UpdateConditional());
        }

        private void OnConditionalsDropdownChanged()
        {
            var conditionalsIndex = conditionalsDropdown.value; 
            if (conditionalsIndex != 0)
            {
                // Listeners are detached while the value is reset to 0, so the reset does not
                // re-enter this handler.
                conditionalsDropdown.onValueChanged.RemoveAllListeners();
                var text = conditionalsDropdown.options[conditionalsIndex].text;

                var start = text.IndexOf('(') + 1;

                // Example: for "Hit check (t1)", '(' is at 10, so start is 11 and s is "t1". A
                // description that itself contains '(' would shift start to that earlier bracket.
                var s = text[start..(text.Length - 1)];
                expression.text += s;
                conditionalsDropdown.value = 0;
                conditionalsDropdown.onValueChanged.AddListener(s => OnConditionalsDropdownChanged());
            }
        }

        public override void UpdateData(Conditional rawConditional)
        {
            var conditional = (Conditional_Composite) rawConditional;
            expression.text = conditional.compositeExpression;
        }

        public override Conditional Save(int id)
        {
            return new Conditional_Composite(id) {
                compositeExpression = expression.text
            };
        }
    }

    [ConditionalInfo(false)]
    public class Conditional_Composite : Conditional
    {
        [JsonProperty("compositeExpression", "")]
        public string compositeExpression { get; set; }

        public Conditional_Composite(int id) : base(id) { }
        
        public override bool Check(LevelEvent_Base levelEvent, bool negated)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The label is the localized type name only and does not depend on the expression.
        /// </summary>
        public override string ToString() => RDString.Get("enum.ConditionalType.Composite");
    }
}
