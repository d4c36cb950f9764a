/*
 * Shows a help text under the method-name field of the custom-method event inspector. After each
 * UI refresh or save, CheckMethodDesc turns the typed call into a lookup key. UpdateMethodDesc
 * then fills the description control with the text for that key, or ClearMethodDesc empties it.
 * The description control and the last filled key are static, so the helpers work without an
 * instance and a repeated key skips the redraw. Start must have run first, because every helper
 * returns early while the control is null.
 */
using SA.GoogleDoc;
using System.Linq;
using UnityEngine;

namespace RDLevelEditor
{
    public class InspectorPanel_CallCustomMethod : InspectorPanel
    {
        new private void Start()
        {
            // Finds the property named "description", keeps its control in the static field and
            // starts it blank.
            foreach (Property p in properties)
            {
                if (p.name == "description")
                {
                    methodDescription = ((PropertyControl_Description)p.control);
                    methodDescription.SetText("");
                }
            }
        }
        private void CheckMethodDesc(LevelEvent_Base levelEvent)
        {
            if (methodDescription == null)
            {
                return;
            }
            string methodNameStr = ((LevelEvent_CallCustomMethod)levelEvent)
                .methodName;
            // Text shorter than five characters is treated as having nothing to describe, so the
            // help text is cleared.
            if (methodNameStr.Length < 5)
            {
                ClearMethodDesc();
                return;
            }
            // Drops the argument list and splits on dots. "room2.Shake(1)" gives ["room2",
            // "Shake"], so the method is "Shake" and the object is "room", with the key
            // "customMethod.room.Shake". A bare "Shake()" gives the object "level".
            string[] methodNameSplit = methodNameStr.Split('(')[0].Split('.');
            string methodName = methodNameSplit.Last();
            string objName = methodNameSplit.Length == 1 
                ? "level" 
                : (methodNameSplit[0].StartsWith("room") 
                    ? "room" 
                    : methodNameSplit[0]);
            string key = "customMethod." + objName + "." + methodName;
            // Skips the lookup when this key is already shown.
            if (key != filledMethodKey)
            {
                UpdateMethodDesc(methodName, key);
            }
        }
        public static void UpdateMethodDesc(string name, string key)
        {
            if (methodDescription == null)
            {
                return;
            }
            if (!RDUtils.IsNullOrEmpty(key))
            {
                var description = RDString.GetWithCheck(key, out var keyFound);
                // Shows the text only if the key exists and either the language is English or the
                // returned text differs from Localization.GetLocalizedString for the same key.
                // Every other case falls through to clearing.
                if (keyFound && (RDString.language == SystemLanguage.English ||
                        description != Localization.GetLocalizedString(key)))
                {
                    filledMethodKey = key;
                    methodDescription.SetText("\n<color=yellow>" + name + "</color>" + "\n\n" + description);
                    return;
                }
            }
            ClearMethodDesc();
        }
        public static void ClearMethodDesc()
        {
            if (methodDescription == null)
            {
                return;
            }
            // Forgets the key so the next check redraws, even for the same method.
            filledMethodKey = null;
            methodDescription.SetText("");
        }
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            base.UpdateUIProperties(levelEvent);
            CheckMethodDesc(levelEvent);
        }
        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            base.SaveProperties(levelEvent);
            CheckMethodDesc(levelEvent);
        }
        public static string filledMethodKey;
        public static PropertyControl_Description methodDescription;
    }

}
