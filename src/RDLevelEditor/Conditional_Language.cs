/*
 * Language conditional and its editor panel. The dropdown lists RDString.AvailableLanguages in
 * order, so UpdateData and Save treat dropdown position and list index as the same. Check compares
 * RDString.language with the stored language and applies the negation. ToString joins the
 * localized language label with the localized name of the chosen language.
 */
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class ConditionalInspector_Language : ConditionalInspector
    {
        public Dropdown language;

        void OnEnable()
        {
            language.ClearOptions();
            language.AddOptionsWithEnumArray(RDString.AvailableLanguages.ToArray());
            language.onValueChanged.RemoveAllListeners();
            language.value = 0;
            language.onValueChanged.AddListener(index =>
            {
                editor.conditionalsPanel.UpdateConditional();
                LevelEditorPlaySound("sndListClick");
            });
        }

        public override void UpdateData(Conditional rawConditional)
        {
            var conditional = (Conditional_Language) rawConditional;
            // A language that is not in AvailableLanguages makes IndexOf return -1.
            language.value = RDString.AvailableLanguages.IndexOf(conditional.languageName);
        }

        public override Conditional Save(int id)
        {
            return new Conditional_Language(id) {
                languageName = RDString.AvailableLanguages[language.value]
            };
        }
    }

    [ConditionalInfo(true)]
    public class Conditional_Language : Conditional
    {
        [JsonProperty("Language", "")]
        public SystemLanguage languageName { get; set; }

        public Conditional_Language(int id) : base(id) { }
        
        public override bool Check(LevelEvent_Base levelEvent, bool negated)
        {
            // Compares against RDString.language, not the voiceLanguage used by the custom
            // voiceLanguage expressions.
            return (RDString.language == languageName).NegateIf(negated);
        }

        public override string ToString() {
            return RDString.Get("editor.language") + " " + RDString.Get("enum.SystemLanguage." + languageName.ToString());
        }
    }
}
