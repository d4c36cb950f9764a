/*
 * Provides the inspector header for one level event: its bar and beat fields, tag field,
 * run-normally toggle, room buttons and conditions button. Setup must run once with the owning
 * InspectorPanel before anything else, because it stores the panel and wires every button and
 * field to it. Room clicks edit roomsData directly and then call UpdateUI, which redraws the room
 * buttons from that list. Update decides whether the rooms row shows at all, and UpdateUI calls it
 * first so the row's visibility is current before buttons and labels are refreshed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class BarBeatPosition : RDEditorBase
    {
        public Text barLabel;
        public InputField bar;
        public Text beatLabel;
        public InputField beat;
        public Text evTagLabel;
        public InputField evTag;
        public Toggle evTagRunToggle;
        public GameObject roomsContainer;
        public Button[] roomButtons;
        public Button conditionsButton;
        public Image conditionsButtonIcon;
        public Color noConditionsColor, anyConditionsColor, negatedConditionsColor, mixedConditionsColor;
        public Button[] labelButtons;

        [NonSerialized]
        public InspectorPanel panel;
        [NonSerialized]
        public LevelEvent_Base levelEvent;
        [NonSerialized]
        public bool forceRoomsHidden;
        [NonSerialized]
        public RoomsUsage roomsUsage;

        /// <summary>
        /// Reads by parsing the two input fields, so bar must hold an integer and beat a float in
        /// the current culture, or Convert.ToInt32 and float.Parse throw.
        /// </summary>
        public BarAndBeat barAndBeat
        {
            get
            {
                return new BarAndBeat(Convert.ToInt32(bar.text), float.Parse(beat.text));
            }
            set
            {
                bar.text = value.bar.ToString();
                beat.text = value.beat.ToString();
            }
        }

        /// <summary>
        /// Returns a copy of roomsData, and the setter copies the given array, so callers and this
        /// object never share a list; setting also redraws the room buttons.
        /// </summary>
        public int[] rooms
        {
            get
            {
                return roomsData.ToArray();
            }
            set
            {
                roomsData = new List<int>(value);
                UpdateUI();
            }
        }

        public string eventTag
        {
            get
            {
                return evTag.text;
            }
            set
            {
                evTag.text = value;
            }
        }
        /// <summary>
        /// Sets panel.isUpdatingUI around the toggle change so the panel can tell this change comes
        /// from code, not from the user.
        /// </summary>
        public bool tagRunNormally
        {
            get
            {
                return evTagRunToggle.isOn;
            }
            set
            {
                panel.isUpdatingUI = true;
                evTagRunToggle.isOn = value;
                panel.isUpdatingUI = false;
            }
        }

        /// <summary>
        /// Shows the rooms row only if it is not forced hidden, the level uses more than one room,
        /// and either room events exist or some SetWindowContent event is in Room mode.
        /// </summary>
        void Update()
        {
            bool showRoomsByDefault = editor.eventControls_rooms.Count != 0;
            bool hasMultipleRooms = roomsUsage != RoomsUsage.OneRoom;

            bool anyRoomsReferenced = false;
            // Stops at the first window event whose content mode is Room; one match is enough to
            // show the rows.
            foreach (LevelEventControl_Base ev in editor.eventControls_windows)
            {
                if (ev.levelEvent is LevelEvent_SetWindowContent)
                {
                    if (((LevelEvent_SetWindowContent)ev.levelEvent).contentMode == WindowContentMode.Room)
                    {
                        anyRoomsReferenced = true;
                        break;
                    }
                }
            }

            roomsContainer.SetActive(!forceRoomsHidden && hasMultipleRooms && (showRoomsByDefault || anyRoomsReferenced));
        }

        public void UpdateUI()
        {
            Update();

            UpdateRoomButtons(roomButtons, roomsData);
            if (editor.roomsSelectionPopup.gameObject.activeSelf) editor.roomsSelectionPopup.UpdateUI();
            // Copies the inspector title colour into each label button's hover colour so the hover
            // tint matches the current title.
            foreach (Button t in labelButtons) t.gameObject.GetComponent<RDColorHoverEventTrigger>().enterColor = editor.inspectorTitle.color;
            barLabel.gameObject.SetActive(!editor.tagFieldMode);
            beatLabel.gameObject.SetActive(levelEvent.usesBeat && !editor.tagFieldMode);
            evTagLabel.gameObject.SetActive(editor.tagFieldMode);

            // Without a beat field, the bar label moves to x = 0 to take the space the beat field
            // would use.
            if (!levelEvent.usesBeat) barLabel.transform.localPosition = barLabel.transform.localPosition.WithX(0f);
        }

        bool didSetup = false;


        public void Setup(InspectorPanel panel)
        {
            // Guards against a second call, which would add every listener again and make one
            // click toggle a room twice.
            if (didSetup) return;
            didSetup = true;

            this.panel = panel;

            int i = 0;
            foreach (Button button in roomButtons)
            {
                // Each lambda needs its own copy of the index; capturing i directly would give
                // every button the value i has after the loop.
                int iCaptured = i; //Captured variable
                button.onClick.AddListener(
                    () => {
                        print("setup2: " + panel.name);
                        // A click toggles the room: an absent index is added, a present one
                        // removed, so clicking room 2 twice leaves roomsData as it was.
                        if (roomsData.IndexOf(iCaptured) == -1) roomsData.Add(iCaptured);
                        else roomsData.Remove(iCaptured);

                        print("roomsdata:");
                        foreach (int l in roomsData) print(l + "//");
                        UpdateUI();

                    });
                i += 1;

                panel.AddOnEditListeners(null, button);
            }


            foreach (Button button in labelButtons)
            {
                button.onClick.AddListener(()=>{
                    // Flips the editor-wide tag mode, which swaps the bar and beat labels for the
                    // tag label in UpdateUI.
                    editor.tagFieldMode = !editor.tagFieldMode;
                    UpdateUI();
                });
                panel.AddOnEditListeners(null, button);
            }

            panel.AddOnEditListeners(null, bar, beat, evTag, evTagRunToggle);

            if(conditionsButton != null)
            {
                conditionsButton.onClick.AddListener(() => {
                    editor.ShowPanelConditionals(this.panel);
                    editor.conditionalsPreview.Hide();
                    panel.currentEventControl.UpdateUI();
                    LevelEditorPlaySound("sndButtonClickOn", "LevelEditorInspectorPanel");
                });
            }
        }

        public void ShowRoomsSelectionPopup()
        {
            var popup = editor.roomsSelectionPopup;
            popup.Show();
            popup.levelEvent = levelEvent;
            popup.settingActionEventRooms = false;
            popup.UpdateUI();
        }


        public void UpdateConditionalsButton()
        {
            LevelEvent_Base ev = levelEvent;
            // Hides the conditions button for SetCrotchetsPerBar and PulseFreeTimeBeat events and
            // returns before any other button setup.
            bool hideConditionsButton = ev is LevelEvent_SetCrotchetsPerBar || ev is LevelEvent_PulseFreeTimeBeat;
            conditionsButton.gameObject.SetActive(!hideConditionsButton);
            if (hideConditionsButton) return;

            var ev_conditionalsButton = conditionsButton.GetComponent<RDEventTrigger>();

            if (!levelEvent.HasAnyConditionals())
            {
                conditionsButtonIcon.color = noConditionsColor;
                // With no conditionals, the hover trigger is disabled so no preview appears.
                ev_conditionalsButton.enabled = false;
            }
            else
            {
                ev_conditionalsButton.enabled = true;
                // Hover shows the conditionals preview 8 units below the button; leaving hides it.
                ev_conditionalsButton.onPointerEnter = data => {
                    editor.conditionalsPreview.Show(
                        ev: levelEvent,
                        position: conditionsButton.transform.position + Vector3.down * 8
                        );
                };
                ev_conditionalsButton.onPointerExit = data => {
                    editor.conditionalsPreview.Hide();
                };
                bool hasPositive = levelEvent.HasPositiveConditionals();
                bool hasNegative = levelEvent.HasNegativeConditionals();

                // Only positive conditionals give anyConditionsColor, only negative give
                // negatedConditionsColor, and any other mix falls to mixedConditionsColor.
                Color c = noConditionsColor;
                if (hasPositive && !hasNegative) c = anyConditionsColor;
                else if (!hasPositive && hasNegative) c = negatedConditionsColor;
                else c = mixedConditionsColor;

                conditionsButtonIcon.color = c;
            }
        }

        public List<int> roomsData = new List<int>();

        public void toggleTagRun(bool val){
            levelEvent.tagRunNormally = val;
        }

        /// <summary>
        /// Each value in data is used as an index into buttons, so it must lie within the array;
        /// button 4 must also exist.
        /// </summary>
        public static void UpdateRoomButtons(Button[] buttons, List<int> data)
        {
            // Resets every button to grey first so rooms removed from data lose their highlight.
            foreach (Button button in buttons) button.GetComponent<Image>().color = "5B5B5BFF".HexToColor();

            // The fifth button is visible only while room 4 is selected.
            buttons[4].gameObject.SetActive(data.IndexOf(4) != -1);

            int i = 0;
            foreach (int room in data)
            {
                buttons[room].GetComponent<Image>().color = RDConstants.data.colorPalette[3];
                i++;
            }
        }

    }
}
