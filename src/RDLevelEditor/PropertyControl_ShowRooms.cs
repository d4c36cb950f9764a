/*
 * Edits which rooms an event targets and a height for each room. Room index i is paired with
 * toggle i and height field i. A height field is shown only while its room's toggle is on.
 * UpdateUI reads the rooms from levelEvent.rooms and the heights from the property value. Save
 * writes both back. A height of 0 is shown as an empty field with the localized "auto"
 * placeholder, and an empty field saves as 0.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class PropertyControl_ShowRooms : PropertyControl
    {
        #pragma warning disable 0649

        public Toggle[] visibleRooms;
        public InputField[] heights;
        
        #pragma warning restore 0649

        public override GameObject controlObject => gameObject;

        ShowRoomsAttribute controlAttribute => (ShowRoomsAttribute)propertyInfo.controlAttribute;

        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            foreach (Toggle toggle in visibleRooms)
            {
                toggle.onValueChanged.AddListener(_ => action(null, "sndButtonRadio"));
            }

            foreach (InputField input in heights)
            {
                Text placeholder = input.placeholder.GetComponent<Text>();
                placeholder.text = RDString.Get("editor.auto");
                RDStringToUIText.Apply(placeholder);
                input.onEndEdit.AddListener(_ => action(null, "sndEditorValueChange"));
            }
        }

        public override void Setup()
        {

        }

        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            // The value must be an int sequence with at least as many entries as there are
            // toggles, because the loop below indexes it by toggle index.
            int[] heightValue = (GetEventValue(levelEvent) as System.Collections.Generic.IEnumerable<int>).ToArray();

            // Every toggle is cleared first so that rooms missing from the event end up off.
            foreach (Toggle t in visibleRooms)
            {
                t.isOn = false;
            }

            // Each listed room number is used directly as an index into the toggles.
            foreach (int room in levelEvent.rooms)
            {
                visibleRooms[room].isOn = true;
            }

            for (int i = 0; i < visibleRooms.Length; i++)
            {
                Toggle t = visibleRooms[i];
                InputField h = heights[i];
                
                h.gameObject.SetActive(t.isOn);

                // Zero is shown as an empty field so the "auto" placeholder appears.
                if (heightValue[i] == 0) {
                    h.text = "";
                }
                else {
                    h.text = heightValue[i].ToString();
                }
            }
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            var rooms = new System.Collections.Generic.List<int>();

            for (int i = 0; i < visibleRooms.Length; i++)
            {
                Toggle t = visibleRooms[i];
                // Field visibility is refreshed here too, so it matches the toggles at save time.
                heights[i].gameObject.SetActive(t.isOn);
                if (t.isOn) {
                    rooms.Add(i);
                }
            }

            levelEvent.rooms = rooms.ToArray();
            // Four slots, one per height field; hidden fields still contribute their text. For
            // example, fields "", "3", "", "" give {0,3,0,0}.
            int[] heightValue = new int[]{0,0,0,0};
            for (int i2 = 0; i2 < heights.Length; i2++)
            {
                InputField h = heights[i2];
                // Convert.ToInt32 throws a FormatException on text that is not an integer.
                heightValue[i2] = string.IsNullOrEmpty(h.text) ? 0 : System.Convert.ToInt32(h.text);
            }

            SetEventValue(levelEvent, heightValue);
        }
    }
}
