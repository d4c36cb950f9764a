/*
 * Accessibility conditional and its editor panel. The panel's dropdown lists AvailableEffectTypes
 * in order, so UpdateData and Save convert between dropdown position and effect type by list
 * index. At play time, Check reports whether the chosen effect is currently active in the game
 * settings and then applies the negation. The icon is chosen per effect type.
 */
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class ConditionalInspector_Accessibility : ConditionalInspector
    {
        /// <summary>
        /// The order of this list sets the dropdown positions used by both UpdateData and Save.
        /// </summary>
        public static readonly List<ConditionalEffectType> AvailableEffectTypes = new List<ConditionalEffectType>
        {
            ConditionalEffectType.Flashy,
            ConditionalEffectType.Narration
        };
        
        public Dropdown effectList;

        void OnEnable()
        {
            effectList.ClearOptions();
            effectList.AddOptionsWithEnumArray(AvailableEffectTypes.ToArray());
            // Listeners are cleared before the value is reset to 0, so rebuilding the options does
            // not trigger UpdateConditional.
            effectList.onValueChanged.RemoveAllListeners();
            effectList.value = 0;
            effectList.onValueChanged.AddListener(index =>
            {
                editor.conditionalsPanel.UpdateConditional();
                LevelEditorPlaySound("sndListClick");
            });
        }

        public override void UpdateData(Conditional rawConditional)
        {
            var conditional = (Conditional_Accessibility) rawConditional;
            // An effect type that is not in the list makes IndexOf return -1.
            effectList.value = AvailableEffectTypes.IndexOf(conditional.effectType);
        }

        public override Conditional Save(int id)
        {
            return new Conditional_Accessibility(id)
            {
                effectType = AvailableEffectTypes[effectList.value],
            };
        }
    }

    [ConditionalInfo(true)]
    public class Conditional_Accessibility : Conditional
    {
        [JsonProperty("effectType", "")]
        public ConditionalEffectType effectType { get; set; }

        public Conditional_Accessibility(int id) : base(id) { }
        public Conditional_Accessibility(string gid) : base(gid) { }

        public override bool Check(LevelEvent_Base levelEvent, bool negated)
        {
            var value = false;
            switch (effectType)
            {
                case ConditionalEffectType.Flashy:
                    // Flashy counts as active while reduced-flash mode is off.
                    value = !game.reducedFlash;
                    break;
                case ConditionalEffectType.Narration:
                    value = Narration.IsEnabled;
                    break;
            }
            // Effect types without a case stay false before negation.
            return value.NegateIf(negated);
        }

        public override string ToString() => effectType.GetEnumValue();

        /// <summary>
        /// Effect types without a dedicated resource icon fall back to the per-type icon from the
        /// conditionals panel.
        /// </summary>
        public override Sprite GetSprite()
        {
            return effectType switch
            {
                ConditionalEffectType.Flashy => Resources.Load<Sprite>("ConditionalIcons/Accessibility_Flashy"),
                ConditionalEffectType.Narration => Resources.Load<Sprite>("ConditionalIcons/Narration"),
                _ => base.GetSprite(),
            };
        }
    }
}
