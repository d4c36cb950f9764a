/*
 * Runs a small popup of room toggles that edits the rooms array of either the level event being
 * inspected or the event held by the action-event panel, chosen by settingActionEventRooms. Start
 * wires a click handler onto each toggle. ToggleClicked rewrites the chosen rooms array under
 * one-room and "on top" rules, then refreshes that event's inspector. UpdateUI mirrors the array
 * back onto the toggles. Show and Hide run scale tweens, and LateUpdate closes the popup on Escape
 * unless it opened in the same frame.
 */
using DG.Tweening;
using RDLevelEditor.RDLevel;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class RDRoomsSelectionPopup : RDEditorBase
    {
        public RectTransform background;
        public bool openedThisFrame;
        private bool hidden = true;
        public Toggle[] toggles;
        /// <summary>
        /// The event whose rooms are edited when settingActionEventRooms is false.
        /// </summary>
        public LevelEvent_Base levelEvent;

        private SelectLevelEventPanel _actionEventPanel;
        public SelectLevelEventPanel actionEventPanel
        {
            // Looked up lazily from the inspector panel list on first access and cached after
            // that.
            get
            {
                if (_actionEventPanel == null)
                {
                    GameObject gameObject = editor.inspectorPanelManager.eventListPanels[2];
                    _actionEventPanel = gameObject.GetComponent<SelectLevelEventPanel>();
                }

                return _actionEventPanel;
            }
        }
        /// <summary>
        /// When true, clicks edit actionEventPanel.rooms and the one-room and "on top" rules are
        /// skipped.
        /// </summary>
        public bool settingActionEventRooms;

        private void Start()
        {
            int index = 0;
            foreach (Toggle toggle in toggles)
            {
                EventTrigger eventTrigger = RDUtils.GetOrAddComponent<EventTrigger>(toggle.gameObject);
                // A click entry is added only when the trigger has no entries yet, so a trigger
                // that already has entries gets no extra handler.
                if (eventTrigger.triggers.Count == 0)
                {
                    EventTrigger.Entry entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerClick;
                    // Each toggle needs its own copy of the index; capturing the loop variable
                    // would leave every closure with the final count.
                    int iCaptured = index;
                    entry.callback.AddListener((eventData) => { ToggleClicked(iCaptured); });
                    eventTrigger.triggers.Add(entry);

                    if (index != 4)  // On top
                    {
                        Text labelText = toggle.transform.GetChild(1).GetComponent<Text>();
                        // Room toggles are labelled one-based, so the toggle at index 0 shows the
                        // room number 1.
                        labelText.text = RDString.Get("editor.roomIndex").Replace("[index]", (index + 1).ToString());
                        RDStringToUIText.Apply(labelText, instant: true);
                    }
                }

                // Initialize the toggle color
                toggle.graphic.color = gc.colorPalette[3];

                index++;
            }
        }

        void ToggleClicked(int index)
        {
            // A copy is edited, so the event's array is replaced only in the write-back below.
            List<int> roomsInList = new List<int>(settingActionEventRooms ? actionEventPanel.rooms : levelEvent.rooms);

            // Automatically set the correct room if the event is limited to one room
            bool oneRoomOnly = !settingActionEventRooms
                && (levelEvent.roomsUsage == RoomsUsage.OneRoom || levelEvent.roomsUsage == RoomsUsage.OneRoomOrOnTop);

            // Example of the multi-room rules below: rooms [0,2], clicking 2 gives [0]. Clicking 0
            // on [0] leaves [0], because the last room is never removed. Clicking 4 gives [4], and
            // clicking 1 after that gives [1].
            if (oneRoomOnly)
            {
                roomsInList.Clear();
                roomsInList.Add(index);
            }
            // Logic for hacking multiple selection toggles
            else if (index == 4 && !settingActionEventRooms) // "On top"
            {
                roomsInList.Clear();
                roomsInList.Add(4);
            }
            else if (roomsInList.IndexOf(4) != -1 && !settingActionEventRooms) // "On top" is on
            {
                roomsInList.Clear();
                roomsInList.Add(index);
            }
            else if (roomsInList.IndexOf(index) == -1)
            {
                roomsInList.Add(index);
            }
            else if (roomsInList.Count > 1)
            {
                roomsInList.Remove(index);
            }

            if (settingActionEventRooms)
            {
                // We're setting the rooms of a level event.
                // Not the same as the "base" level event being edited.
                actionEventPanel.rooms = roomsInList.ToArray();
                // Re-running OnEnable makes the action-event panel pick up the new rooms.
                actionEventPanel.OnEnable();
            }
            else
            {
                // We're setting the rooms of the "base" level event being edited.
                levelEvent.rooms = roomsInList.ToArray();

                levelEvent.inspectorPanel.UpdateUI(levelEvent);
            }
        }

        public void UpdateUI()
        {
            // The action-event case always shows the "on top" toggle. Otherwise it appears only
            // for the two room-usage modes that allow it.
            bool showOnTopToggle = settingActionEventRooms
                ? true
                : (levelEvent.roomsUsage == RoomsUsage.ManyRoomsAndOnTop || levelEvent.roomsUsage == RoomsUsage.OneRoomOrOnTop);

            // Deselect all toggles first
            foreach (Toggle toggle in toggles)
            {
                toggle.isOn = false;
                toggle.transform.GetChild(1).GetComponent<Text>().color = Color.white;
            }

            // Toggle on those in rooms list
            int[] roomsList = settingActionEventRooms
                ? actionEventPanel.rooms
                : levelEvent.rooms;

            foreach (int room in roomsList)
            {
                // Each stored room is used directly as an index into toggles, so its value must be
                // below toggles.Length.
                Toggle toggle = toggles[room];
                toggle.isOn = true;
                toggle.transform.GetChild(1).GetComponent<Text>().color = Color.white;
            }

            // Hide some toggles
            toggles[4].gameObject.SetActive(showOnTopToggle);

            // Adjust background's height according to the number of toggles
            background.sizeDelta = background.sizeDelta.WithY(showOnTopToggle ? 78 : 61);
        }

        public void Show()
        {
            hidden = false;
            gameObject.SetActive(true);
            // Stops LateUpdate from treating an Escape press in this same frame as a request to
            // close.
            openedThisFrame = true;

            // Show the popup with animation
            RectTransform menu = GetComponent<RectTransform>();
            // Finishes any running scale tween before restarting the scale from zero.
            menu.DOKill(true);
            menu.localScale = Vector3.zero;
            menu.DOScale(Vector3.one, gc.roomsSelectionPopup_showAnimDuration).SetEase(gc.roomsSelectionPopup_showAnimEase).SetUpdate(true);

            LevelEditorPlaySound("sndEditorPopupSmall");

            editor.popupBackground.SetActive(true);
        }

        public void Hide()
        {
            // The hidden flag keeps repeated calls from replaying the sound and animation.
            if (hidden) { return; }  // Already hidden
            hidden = true;
            // The object is kept active so the shrink tween can play; the tween's completion
            // callback deactivates it.
            gameObject.SetActive(true);

            // Hide the popup with animation
            RectTransform menu = GetComponent<RectTransform>();
            menu.DOKill(true);
            menu.localScale = Vector3.one;
            // SetUpdate(true) makes the tween ignore Time.timeScale, so it still runs while the
            // game is paused.
            menu.DOScale(Vector3.zero, gc.roomsSelectionPopup_hideAnimDuration).SetEase(gc.roomsSelectionPopup_hideAnimEase).SetUpdate(true)
                .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });

            LevelEditorPlaySound("sndEditorPopdownSmall");

            editor.popupBackground.SetActive(false);
        }

        void LateUpdate()
        {
            if (gameObject.activeSelf)
            {
                if (!openedThisFrame)
                {
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        Hide();
                    }
                }
            }
            // Cleared every frame, so the Escape guard lasts only for the frame in which Show ran.
            openedThisFrame = false;
        }
    }
}
