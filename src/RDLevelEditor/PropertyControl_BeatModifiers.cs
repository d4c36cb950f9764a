/*
 * Edits a string in which each character encodes the modifier for one beat, shown as one clickable
 * button per character. A separate row of synco buttons selects at most one beat index in
 * syncoBeat, where -1 means none. A click cycles the character at that button's index through a
 * pool chosen by mouse button and attribute flags, keeps the result in value, and fires the change
 * action. UpdateUI loads the string from the event and paints the sprites; Save paints them the
 * same way and writes the string back.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace RDLevelEditor
{
    public class PropertyControl_BeatModifiers : PropertyControl
    {
        private BeatModifiersAttribute controlAttribute => (BeatModifiersAttribute)propertyInfo.controlAttribute;
        public override GameObject controlObject => gameObject;

        public RDEventTrigger[] buttons;
        public RDEventTrigger[] syncoButtons;

        public Sprite normalPulse, beatX, upArrow, downArrow, pull, release;
        public Sprite syncoOn, syncoOff;

        /// <summary>
        /// Order matches the sprites array built in AddListeners, so a character's index here
        /// selects its sprite: '-' normalPulse, 'x' beatX, 'u' upArrow, 'd' downArrow, 'b' pull,
        /// 'r' release.
        /// </summary>
        private char[] allIdentifiers = new char[] {'-', 'x', 'u', 'd', 'b', 'r'};
        private char[] commonIdentifiers = new char[] {'-', 'x'};
        private char[] uncommonIdentifiers = new char[] {'u', 'd'};
        private char[] specialIdentifiers = new char[] {'b', 'r'};

        private Sprite[] sprites;
        /// <summary>
        /// Working copy of the event string. UpdateUI must load it before any click, because clicks
        /// index into it.
        /// </summary>
        private string value;

        [NonSerialized] public int[] buttonState;
        public int syncoBeat = -1;

        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            sprites = new Sprite[]
            {
                normalPulse, beatX, upArrow, downArrow, pull, release
            };

            buttonState = new int[6];

            int b = 0;
            foreach (RDEventTrigger button in buttons)
            {
                // A copy of the counter is captured so each closure keeps its own button index.
                int x = b;
                button.onClick = new RDPointerEventData(e =>
                {
                    var getCommon = controlAttribute.leftClick && e.button == PointerEventData.InputButton.Left;
                    var getSpecial = controlAttribute.middleClick && e.button == PointerEventData.InputButton.Middle;
                    var getUncommon = controlAttribute.rightClick && e.button == PointerEventData.InputButton.Right;

                    // Left click uses the common pool, middle click the special pool and right
                    // click the uncommon pool, each only if the attribute allows it; any other
                    // click is ignored.
                    char[] pool = getCommon
                        ? commonIdentifiers
                        : getSpecial
                            ? specialIdentifiers
                            : getUncommon
                                ? uncommonIdentifiers
                                : null;

                    if (pool == null)
                        return;

                    int index = Array.IndexOf(pool, value[x]);
                    // Cycles within the pool: with {'-','x'} and current 'x' (index 1), (1+1)%2=0
                    // gives '-'. A character not in the pool gives index -1, which maps to the
                    // pool's first entry.
                    int newIndex = index != -1 ? (index + 1) % pool.Length : 0;

                    char[] chars = value.ToCharArray();
                    chars[x] = pool[newIndex];

                    value = new string(chars);

                    action(null, "sndButtonClick");
                });
                b++;
            }

            int c = 0;
            foreach (RDEventTrigger syncoButton in syncoButtons)
            {
                int x = c;
                syncoButton.onClick = new RDPointerEventData(e =>
                {
                    if (controlAttribute.syncoBeat && e.button == PointerEventData.InputButton.Left)
                    {
                        // Clicking the selected synco button clears the selection to -1; clicking
                        // another one selects that index instead.
                        syncoBeat = syncoBeat == x ? -1 : x;

                        action(null, "sndButtonClick");
                    }
                });
                c++;
            }
        }

        public override void Setup()
        {
            
        }


        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            value = GetEventValue(levelEvent).ToString();

            int a = 0;
            foreach (RDEventTrigger button in buttons)
            {
                // value needs at least as many characters as there are buttons, each one of
                // allIdentifiers, for the sprite lookup to land in range.
                int index = Array.IndexOf(allIdentifiers, value[a]);
                button.GetComponent<Image>().sprite = sprites[index];
                a++;
            }

            int g = 0;
            foreach (RDEventTrigger removeI in syncoButtons)
            {
                removeI.GetComponent<Image>().sprite = g == syncoBeat ? syncoOn : syncoOff;
                g++;
            }
        }
        public override void Save(LevelEvent_Base levelEvent)
        {
            int a = 0;
            foreach (RDEventTrigger button in buttons)
            {
                int index = Array.IndexOf(allIdentifiers, value[a]);
                button.GetComponent<Image>().sprite = sprites[index];
                a++;
            }

            int g = 0;
            foreach (RDEventTrigger removeI in syncoButtons)
            {
                removeI.GetComponent<Image>().sprite = g == syncoBeat ? syncoOn : syncoOff;
                g++;
            }

            SetEventValue(levelEvent, value);
        }
    }
}
