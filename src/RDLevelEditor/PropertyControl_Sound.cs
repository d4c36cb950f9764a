/*
 * Wraps a PropertyControl_SoundInput for sound data properties. It forwards listener setup, loads
 * the event's SoundDataStruct into the input, and fetches dropdown options from a method named by
 * the attribute. The options method is looked up by reflection on the type that declares the
 * property. Save writes back only while this control is active and its input is the current sound
 * input.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace RDLevelEditor
{
    public class PropertyControl_Sound : PropertyControl
    {
        #pragma warning disable 0649
        
        public PropertyControl_SoundInput soundInput;
        
        #pragma warning restore 0649
        
        public override GameObject controlObject { get => this.soundInput.gameObject; }
        private SoundAttribute controlAttribute { get => (SoundAttribute)this.propertyInfo.controlAttribute; }
        
        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            var property = (SoundDataPropertyInfo) propertyInfo.NullableUnderlying;
            // The dropdown is enabled only when the attribute names an options method.
            var hasDropdown = controlAttribute.optionsMethod != null;
            
            soundInput.AddListeners(this, action, useOptions: hasDropdown);
        }

        public override void Setup() {}

        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            SoundDataStruct soundData = (SoundDataStruct)GetEventValue(levelEvent);
            
            soundInput.soundData = soundData;
            // The offset control is shown only for external clips.
            soundInput.SetShowOffset(soundInput.soundData.IsExternalClip());
            soundInput.UpdateUI(GetOptions(levelEvent));
        }

        /// <summary>
        /// Returns an empty array when no method name is set; otherwise the reflected method is
        /// invoked with the event as its target.
        /// </summary>
        string[] GetOptions(LevelEvent_Base levelEvent) {
            string methodName = this.controlAttribute.optionsMethod;
            string[] options = new string[0];
            if (!methodName.IsNullOrEmpty())
            {
                var method = GetOptionsMethod(methodName, this.propertyInfo.propertyInfo.DeclaringType);

                if (method != null)
                {
                    options = method(levelEvent);
                }
            }
            return options;
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            // Saving is skipped while the control is hidden or another sound input is current, so
            // the event keeps its existing value.
            if (!gameObject.activeInHierarchy || PropertyControl_SoundInput.currentSoundInput != soundInput) return;
            
            this.soundInput.Save();
            this.SetEventValue(levelEvent, this.soundInput.soundData);
        }
        
        /// <summary>
        /// Type.GetMethod(string) finds only public methods. The lookup throws if the method is
        /// missing, takes parameters, or does not return string[]. The returned delegate invokes
        /// the method with the given event as its target and no arguments.
        /// </summary>
        private static Func<LevelEvent_Base, string[]> GetOptionsMethod(string methodName, Type containingType)
        {
            if (methodName == null) throw new ArgumentNullException(nameof(methodName));
            if (containingType == null) throw new ArgumentNullException(nameof(containingType));

            MethodInfo optionsMethodInfo = containingType.GetMethod(methodName);
            if (optionsMethodInfo == null) throw new Exception($"Cannot find method with name '{methodName}' in type '{containingType}'.");
            if (optionsMethodInfo.GetParameters().Length != 0) throw new Exception($"Method '{methodName}' should have no parameters.");
            if (optionsMethodInfo.ReturnType != typeof(string[])) throw new Exception($"Method '{methodName}' should return string[].");

            return e => (string[])optionsMethodInfo.Invoke(e, new object[]{});
        }
    }
}
