/*
 * Keeps a change-character event's built-in character and custom character name consistent with
 * its character picker, both when the inspector refreshes and when it saves. Both entry points go
 * through checkForCC. It first reconciles the picker with the event data, then pushes any new
 * custom name into the customCharacter input field. Finally it updates or saves every property in
 * the usual way.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class InspectorPanel_ChangeCharacter : InspectorPanel
    {
        private void checkForCC(LevelEvent_Base levelEvent, bool isUI)
        {
            LevelEvent_ChangeCharacter data = (LevelEvent_ChangeCharacter)levelEvent;
            // The custom name before reconciling; the later branches compare against it to tell
            // whether the picker changed it.
            string ccCache = data.customCharacter;
            foreach (Property p in properties)
            {
                if (p.name == "character")
                {
                    var characterPicker = ((PropertyControl_CharacterPicker)p.control).characterPicker;
                    if (isUI)
                    {
                        characterPicker.SetCharacter(data.character, data.customCharacter);
                    }
                    // A built-in pick clears the custom name. A Custom pick with an empty name
                    // restores the cached name, and a new non-empty name is stored. When neither
                    // has a name but they still differ, such as null against an empty string, the
                    // event falls back to Samurai.
                    if (characterPicker.character != Character.Custom)
                    {
                        data.customCharacter = "";
                        data.character = characterPicker.character;
                    }
                    else if (RDUtils.IsNullOrEmpty(characterPicker.customCharacter) &&
                        !RDUtils.IsNullOrEmpty(ccCache))
                    {
                        characterPicker.SetCharacter(Character.Custom, ccCache);
                    }else if (!RDUtils.IsNullOrEmpty(characterPicker.customCharacter) &&
                        characterPicker.customCharacter != ccCache)
                    {
                        data.customCharacter = characterPicker.customCharacter;
                    }
                    else if (characterPicker.customCharacter != ccCache)
                    {
                        characterPicker.SetCharacter(Character.Samurai, null);
                        data.customCharacter = "";
                        data.character = Character.Samurai;
                    }
                }
                // Checked inside the loop, so the input field is only rewritten if the
                // customCharacter property comes after character in the list.
                if (ccCache != data.customCharacter && p.name == "customCharacter")
                {
                    ((PropertyControl_InputField)p.control).inputField.text = data.customCharacter;
                }
                if (isUI)
                {
                    p.UpdateUI(levelEvent);
                }
                else
                {
                    p.Save(levelEvent);
                }
            }
        }

        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            checkForCC(levelEvent, true);
        }

        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            checkForCC(levelEvent, false);
        }
    }
}
