/*
 * Edits a narration conditional with an on toggle and an off toggle. UpdateData switches on the
 * toggle that matches narrationEnabled. Save reads onToggle only, and only changes to onToggle ask
 * the conditionals panel to rebuild its conditional.
 */
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class ConditionalInspector_Narration : ConditionalInspector
    {
        public Toggle onToggle;
        public Toggle offToggle;

        void OnEnable()
        {
            onToggle.onValueChanged.AddListener(a => editor.conditionalsPanel.UpdateConditional());
        }

        public override void UpdateData(Conditional rawCond)
        {
            var cond = (Conditional_Narration) rawCond;
            var toggle = cond.narrationEnabled ? onToggle : offToggle;
            toggle.isOn = true;
        }

        public override Conditional Save(int id)
        {
            return new Conditional_Narration(id) {
                narrationEnabled = onToggle.isOn
            };
        }
    }
}
