/*
 * Lists the event types a tab offers as buttons and lets the user pick one by click or number key.
 * In the editor's filter mode it also acts as a filter, where each button's selected flag decides
 * which types are included. Awake builds one button per available event, skipping hidden ones, and
 * wires the optional category dropdown, select-all toggle and grid-view toggle. OnEnable stacks
 * the elements top to bottom, one 20-pixel step each as counted by sepIndex, or hands the buttons
 * to a grid layout, and then sizes the scroll content. Update handles shortcut keys and refreshes
 * the summary of selected types only when their count changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class SelectLevelEventPanel : RDEditorBase
    {
        /// <summary>
        /// Each stacked element sits at YStart + YSeparation × its row, so row 0 is at -3 and row 2
        /// at -43.
        /// </summary>
        const float YStart = -3f;
        const float YSeparation = -20f;
        /// <summary>
        /// The room buttons share the select toggle's row but start 2 pixels lower.
        /// </summary>
        const float YStartForRoomSelect = -5f;

        public Tab willDisplayLevelEventsFromTab;
        public GameObject selectLevelEventButtonPrefab;
        public RectTransform content;

        [NonSerialized]
        public List<SelectLevelEventButton> events = new List<SelectLevelEventButton>();
        /// <summary>
        /// Rooms passed to UpdateRoomButtons when the room selector is shown; starts as 0 through
        /// 4.
        /// </summary>
        [NonSerialized]
        public int[] rooms = new int[] { 0, 1, 2, 3, 4 };

        // Select all/none toggle
        public GameObject selectToggle;
        private Button selectToggleButton;

        private Text selectToggleText;
        const string SelectAllKey = "editor.selectAll";
        const string SelectNoneKey = "editor.selectNone";
        private bool _setSelectButtonToAll;
        /// <summary>
        /// The setter rebuilds the toggle only when the value changes, so Update can assign it
        /// every frame.
        /// </summary>
        private bool SetSelectButtonToAll
        {
            get { return _setSelectButtonToAll; }
            set
            {
                if (_setSelectButtonToAll == value) return;
                _setSelectButtonToAll = value;
                UpdateSelectToggle();
            }
        }

        // Show all events text
        public Text showText;
        public Image[] showIcons;
        const string ShowAllKey = "editor.showAll";
        const string ShowManyKey = "editor.showMany";
        const string ShowNoneKey = "editor.showNone";

        public GameObject roomSelect;
        public Button[] roomButtons;

        public GameObject categorySelect;
        /// <summary>
        /// Holds the enum's default value until the dropdown changes it.
        /// </summary>
        private EventCategory currentCategory;
        private Dropdown categorySelectDropdown;
        /// <summary>
        /// Static: filled once by the first panel to wake and then shared by every panel.
        /// </summary>
        static private Dictionary<Tab, EventCategory[]> categoriesForTab;
        /// <summary>
        /// Maps a dropdown option index to its category, as returned when the options are added.
        /// </summary>
        private Dictionary<int, EventCategory> categoryIds;

        public GridLayoutGroup gridGroup;

        public Button gridViewToggle;
        private Button gridViewButton;
        private Image gridViewIcon;
        private bool _gridView;
        /// <summary>
        /// The setter saves the choice per tab, only for Song and Actions, and swaps the icon;
        /// assigning the current value does nothing.
        /// </summary>
        private bool GridView
        {
            get { return _gridView; }
            set
            {
                if (_gridView == value) return;
                _gridView = value;
                switch (willDisplayLevelEventsFromTab)
                {
                    case Tab.Song:
                        Persistence.SetLevelEditorCollapseSoundEventList(value);
                        break;
                    case Tab.Actions:
                        Persistence.SetLevelEditorCollapseActionEventList(value);
                        break;
                }
                UpdateGridViewToggle();
            }
        }

        /// <summary>
        /// Whether the optional pieces were assigned in the inspector; decided once in Awake.
        /// </summary>
        private bool togglesEvents;
        private bool hasCategories;
        private bool hasRoomSelect;
        private bool hasGridViewButton;

        /// <summary>
        /// Count of selected buttons at the last summary refresh, compared in Update to skip
        /// redundant refreshes.
        /// </summary>
        [NonSerialized]
        public int lastSelectedEventsNumber;

        void Awake()
        {
            if (categoriesForTab == null)
            {
                CategoryDictInit();
            }

            // i tracks the position in availableEvents, which also indexes shortcuts. It advances
            // for hidden events too, so each shown button keeps the shortcut of its own event.
            int i = 0;
            TabSection tabSection = editor.tabSections[(int)willDisplayLevelEventsFromTab];
            Color shortcutColor = gc.colorPalette[(int)willDisplayLevelEventsFromTab];

            foreach (LevelEventType type in tabSection.availableEvents)
            {
                if (RDEditorConstants.hiddenEvents[tabSection.tab].Contains(type))
                {
                    i++;
                    continue;
                }

                SelectLevelEventButton levelEvent = Instantiate(selectLevelEventButtonPrefab).GetComponent<SelectLevelEventButton>();

                levelEvent.rect.SetParent(content, false);

                string eventName = type.ToString();
                levelEvent.label.text = RDString.Get("editor." + eventName);
                RDStringToUIText.Apply(levelEvent.label, persistNow: true);
                // Key names lose their "Alpha" prefix, so Alpha3 is shown as 3.
                levelEvent.shortcut.text = tabSection.shortcuts[i].ToString().Replace("Alpha", "");
                levelEvent.shortcut.color = shortcutColor;
                levelEvent.shortcutColor = shortcutColor;

                levelEvent.icon.sprite = LevelEventControl_Base.GetIconFromName(eventName);

                levelEvent.button.onClick.AddListener(() =>
                {
                    // Clicking NewWindowDance from the Actions tab outside filter mode switches to
                    // the window tab instead of setting the type. Otherwise the conditionals panel
                    // is cleared and the event control type is set, with the sprite flag on for
                    // the Sprites tab.
                    if (type == LevelEventType.NewWindowDance &&
                        willDisplayLevelEventsFromTab == Tab.Actions &&
                        !editor.filterMode)
                    {
                        editor.MoveToWindowTab();
                    }
                    else
                    {
                        editor.conditionalsPanel.currentPanel = null;
                        bool isSpriteTab = willDisplayLevelEventsFromTab == Tab.Sprites;
                        editor.SetLevelEventControlType(type, isSpriteTab);
                        LevelEditorPlaySound("sndEditorEventSetType");
                    }
                });

                // Advanced events get buttons too, but OnEnable hides them unless
                // RDBase.isAdvanced.
                levelEvent.isAdvanced = RDEditorConstants.advancedEvents[tabSection.tab].Contains(type);

                levelEvent.type = type;
                events.Add(levelEvent);

                // Every new button starts selected, so the filter initially includes all types.
                levelEvent.selected = true;

                i++;
            }

            // Optionals
            togglesEvents = (selectToggle != null) && (showText != null) && (showIcons != null);
            // The select toggle and summary work only when selectToggle, showText and showIcons
            // are all assigned.
            if (togglesEvents)
            {
                selectToggleButton = selectToggle.GetComponent<Button>();
                selectToggleText = selectToggle.GetComponentInChildren<Text>();

                UpdateSelectToggle();

                // -1 never equals a real count, so the first Update refreshes the summary.
                lastSelectedEventsNumber = -1; // Trigger anyway.
            }

            hasCategories = categorySelect != null;
            if (hasCategories)
            {
                categorySelectDropdown = categorySelect.GetComponentInChildren<Dropdown>();
                // Change how it looks in CJK languages.
                if (RDString.isCJK)
                {
                    categorySelectDropdown.template.GetComponentInChildren<Text>().font = RDString.currentLanguageFont;
                    categorySelectDropdown.captionText.font = RDString.currentLanguageFont;
                }

                EventCategory[] categories = SelectLevelEventPanel.categoriesForTab[willDisplayLevelEventsFromTab];
                // Set categorySelectDropdown options and get ids
                this.categoryIds = RDEditorUtils.AddOptionsWithEnumArray(categorySelectDropdown, categories, true);

                // Changing category re-runs OnEnable to re-filter and re-stack the buttons.
                categorySelectDropdown.onValueChanged.AddListener((int index) =>
                {
                    this.currentCategory = categoryIds[categorySelectDropdown.value];
                    OnEnable();
                });
            }

            hasGridViewButton = gridViewToggle != null;
            if (hasGridViewButton)
            {
                switch (willDisplayLevelEventsFromTab)
                {
                    case Tab.Song:
                        // The backing field is written directly so loading the saved state does
                        // not save it again. For tabs other than Song and Actions, grid view
                        // starts off.
                        _gridView = Persistence.GetLevelEditorCollapseSoundEventList();
                        break;
                    case Tab.Actions:
                        _gridView = Persistence.GetLevelEditorCollapseActionEventList();
                        break;
                }

                gridViewButton = gridViewToggle.GetComponent<Button>();
                gridViewButton.onClick.AddListener(() =>
                {
                    GridView = !GridView;
                    OnEnable();
                });
                // The last Image found among the toggle and its children is the icon that
                // UpdateGridViewToggle swaps.
                gridViewIcon = gridViewToggle.GetComponentsInChildren<Image>().Last();
                UpdateGridViewToggle();
            }

            hasRoomSelect = roomSelect != null;

        }

        public void OnEnable()
        {
            // Counts the stacked rows used so far; it sets each element's y and later the content
            // height.
            int sepIndex = 0;

            if (hasCategories)
            {
                RectTransform css = categorySelect.GetComponent<RectTransform>();
                css.anchoredPosition = css.anchoredPosition.WithY(YStart + YSeparation * sepIndex);
                sepIndex++;
            }

            bool isSelectingRooms = false;
            if (hasRoomSelect)
            {
                // The room selector appears only in filter mode while room event controls exist.
                isSelectingRooms = editor.eventControls_rooms.Count != 0 && editor.filterMode;
                roomSelect.SetActive(isSelectingRooms);
                if (isSelectingRooms)
                {
                    BarBeatPosition.UpdateRoomButtons(roomButtons, rooms.ToList());
                    if (editor.roomsSelectionPopup.gameObject.activeSelf)
                    {
                        editor.roomsSelectionPopup.UpdateUI();
                    }
                }
            }

            if (togglesEvents)
            {
                selectToggle.SetActive(editor.filterMode);
                if (editor.filterMode)
                {
                    RectTransform st = selectToggle.GetComponent<RectTransform>();
                    st.anchoredPosition = st.anchoredPosition.WithY(YStart + YSeparation * sepIndex);
                    // The toggle's right inset grows from 7 to 22 to leave space for the room
                    // buttons sharing its row.
                    st.offsetMax = st.offsetMax.WithX(isSelectingRooms ? -22 : -7);
                    if (isSelectingRooms)
                    {
                        RectTransform rs = roomSelect.GetComponent<RectTransform>();
                        rs.anchoredPosition = rs.anchoredPosition.WithY(YStartForRoomSelect + YSeparation * sepIndex);
                    }
                    sepIndex++;
                }
            }

            if (hasGridViewButton)
            {
                gridGroup.enabled = GridView;
                // In filter mode the top padding grows from 23 to 43 so the grid starts below the
                // select toggle row.
                gridGroup.padding.top = 23 - (editor.filterMode ? Mathf.RoundToInt(YSeparation) : 0);
            }

            foreach (var levelEvent in events)
            {
                // Outside filter mode every button looks selected, but its stored flag is left
                // untouched.
                if (editor.filterMode)
                    levelEvent.ShowAsSelected(levelEvent.selected);
                else
                    levelEvent.ShowAsSelected(true);

                // Category
                bool categoryShows = (!hasCategories) || 
                                     (currentCategory == EventCategory.All) ||
                                     Array.Exists(RDEditorConstants.eventCategories[currentCategory], t => t == levelEvent.type);

                // Advanced events stay hidden in any category unless advanced mode is on.
                if (!RDBase.isAdvanced && levelEvent.isAdvanced)
                {
                    categoryShows = false;
                }

                levelEvent.gameObject.SetActive(categoryShows);
                if (categoryShows)
                {
                    if (!GridView)
                    {
                        // In grid view the GridLayoutGroup places the buttons, so only list view
                        // sets y; sepIndex still counts each visible button.
                        levelEvent.rect.anchoredPosition = levelEvent.rect.anchoredPosition.WithY(YStart + YSeparation * sepIndex);
                    }
                    
                    levelEvent.SetGridMode(GridView);

                    sepIndex++;
                }
            }

            float sizeDelta;

            if (GridView)
            {
                float width = content.rect.width - gridGroup.padding.left - gridGroup.padding.right;
                float rowWidth = gridGroup.cellSize.x + gridGroup.spacing.x;
                // Buttons per grid row, e.g. 200 usable width with 40-wide cells and 4 spacing
                // gives floor(200 / 44) = 4.
                int maxNumPerRow = Mathf.FloorToInt(width / rowWidth);

                // Visible buttons only: sepIndex minus the category row and, in filter mode, the
                // select toggle row.
                int numberOfOtherEvents = sepIndex - (hasCategories ? 1 : 0) - (togglesEvents && editor.filterMode ? 1 : 0);
                int numberOfEventRows = numberOfOtherEvents / maxNumPerRow;
                // E.g. 10 buttons at 4 per row with category and toggle rows: 10 / 4 = 2 (integer
                // division), plus 2 header rows and 1 gives 5 rows, so the height is |-3 - 100| =
                // 103.
                numberOfEventRows += sepIndex - numberOfOtherEvents + 1; // One for category & maybe one for select toggles

                sizeDelta = Mathf.Abs(YStart + YSeparation * numberOfEventRows);
            }
            else
            {
                // E.g. a category row and 6 buttons make 7 rows, so the height is |-3 - 140| =
                // 143.
                sizeDelta = Mathf.Abs(YStart + YSeparation * sepIndex);
            }

            content.sizeDelta = content.sizeDelta.WithY(sizeDelta);

            editor.inspectorPanelManager.UpdateContentHeight(content);
        }

        void Update()
        {
            // Handle number keys
            for (KeyCode modifier = KeyCode.LeftControl; modifier <= KeyCode.AltGr; modifier++)
            {
                // Any held key whose KeyCode lies between LeftControl and AltGr disables shortcuts
                // this frame; shift falls outside that range and is read below.
                if (UnityEngine.Input.GetKey(modifier)) return;
            }

            TabSection tabSection = editor.tabSections[(int)willDisplayLevelEventsFromTab];

            LevelEventType[] availableEvents = tabSection.availableEvents;
            RDEditorKeycode[] shortcuts = tabSection.shortcuts;

            // A shortcut flagged with shift fires only while shift is held, and an unflagged one
            // only while it is not.
            bool shoudUnlistHiddenAndAdvancedEvents = UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);

            int i = 0;
            foreach (RDEditorKeycode shortcut in shortcuts)
            {
                if (UnityEngine.Input.GetKeyDown(shortcut.key) && (shortcut.shift == shoudUnlistHiddenAndAdvancedEvents))
                {
                    LevelEventType type = availableEvents[i];

                    // A pressed key for a hidden, or non-advanced-mode advanced, event is skipped
                    // and scanning continues with the next shortcut.
                    if (ShouldUnlistEvent(tabSection.tab, type))
                    {
                        i++;
                        continue;
                    }
                        
                    if (type == LevelEventType.NewWindowDance &&
                        willDisplayLevelEventsFromTab == Tab.Actions)
                    {
                        // On this keyboard path the switch to the window tab happens whatever
                        // filterMode is.
                        scnEditor.instance.MoveToWindowTab();
                    }
                    else
                    {
                        bool isSpriteTab = willDisplayLevelEventsFromTab == Tab.Sprites;
                        editor.SetLevelEventControlType(type, isSpriteTab);
                        LevelEditorPlaySound("sndEditorEventSetType");
                    }
                    // At most one shortcut is acted on per frame.
                    break;
                }
                i++;
            }

            if (togglesEvents)
            {
                List<SelectLevelEventButton> selectedButtons = events.FindAll(levelEvent => levelEvent.selected);

                int selectedButtonsCount = selectedButtons.Count;

                bool showAll = (selectedButtonsCount == events.Count);

                // With every type selected the button offers "select none", otherwise "select
                // all".
                SetSelectButtonToAll = !showAll;

                bool shouldUpdateUI = (selectedButtonsCount != lastSelectedEventsNumber);

                if (!shouldUpdateUI) return;
                lastSelectedEventsNumber = selectedButtonsCount;

                if (showAll)
                {
                    ShowAllEvents();
                }
                else if (selectedButtonsCount > 4)
                {
                    // More than four selected: text only, with every icon hidden.
                    showText.text = RDString.Get(ShowManyKey);

                    foreach (Image icon in showIcons)
                    {
                        icon.gameObject.SetActive(false);
                    }
                }
                else if (selectedButtonsCount > 0)
                {
                    showText.text = string.Empty;

                    // One to four selected: icons show the first selected types in list order;
                    // e.g. with 2 selected the first two icons are filled and the rest hidden.
                    for (int j = 0; j < showIcons.Length; j++)
                    {
                        if (j >= selectedButtonsCount)
                        {
                            showIcons[j].gameObject.SetActive(false);
                        }
                        else
                        {
                            showIcons[j].gameObject.SetActive(true);
                            string eventName = selectedButtons[j].type.ToString();
                            showIcons[j].sprite = LevelEventControl_Base.GetIconFromName(eventName);
                        }
                    }
                }
                else
                {
                    // Nothing selected: the "show none" text with every icon hidden.
                    showText.text = RDString.Get(ShowNoneKey);

                    foreach (Image icon in showIcons)
                    {
                        icon.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void UpdateSelectToggle()
        {
            // Old listeners are removed first so each rebuild leaves one. The new listener reads
            // SetSelectButtonToAll at click time, selecting every button when the label reads
            // "select all" and clearing them otherwise.
            selectToggleButton.onClick.RemoveAllListeners();
            selectToggleText.text = SetSelectButtonToAll ? RDString.Get(SelectAllKey) : RDString.Get(SelectNoneKey);
            // The font is picked from the resulting text so the label renders in the current
            // language.
            selectToggleText.font = RDString.GetAppropiateFontForString(selectToggleText.text);
            selectToggleButton.onClick.AddListener(() =>
            {
                events.ForEach(levelEvent => levelEvent.selected = SetSelectButtonToAll);
            });
        }

        public void ShowAllEvents()
        {
            // Does nothing when the optional toggle parts are not assigned.
            if (!togglesEvents) return;

            SetSelectButtonToAll = false;

            showText.text = RDString.Get(ShowAllKey);

            foreach (Image icon in showIcons)
            {
                icon.gameObject.SetActive(false);
            }
        }

        public void ShowRoomsSelectionPopup()
        {
            RDRoomsSelectionPopup popup = editor.roomsSelectionPopup;
            popup.Show();
            // The popup targets no single event and is flagged for action-event rooms before
            // UpdateUI redraws it.
            popup.levelEvent = null;
            popup.settingActionEventRooms = true;
            popup.UpdateUI();
        }

        public void UpdateGridViewToggle()
        {
            gridViewIcon.sprite = GridView ? editor.gridViewSprite : editor.rowViewSprite;
        }

        private void CategoryDictInit()
        {
            Dictionary<Tab, EventCategory[]> dict = new Dictionary<Tab, EventCategory[]>();
            // Only Actions and Song offer categories beyond All; the order here is the order of
            // the dropdown options.
            dict.Add(Tab.Actions, new EventCategory[] {
                EventCategory.All, EventCategory.Gameplay, EventCategory.Environment, EventCategory.RowFX, EventCategory.CamFX, EventCategory.VisualFX, EventCategory.Text, EventCategory.Utility,
            });
            dict.Add(Tab.Rooms, new EventCategory[] { EventCategory.All });
            dict.Add(Tab.Windows, new EventCategory[] { EventCategory.All });
            dict.Add(Tab.Song, new EventCategory[] { EventCategory.All, EventCategory.Song, EventCategory.Gameplay, EventCategory.Sounds });
            dict.Add(Tab.Sprites, new EventCategory[] { EventCategory.All });

            categoriesForTab = dict;
        }

        private bool ShouldUnlistEvent(Tab tab, LevelEventType type)
        {
            // Hidden events are always unlisted; advanced events are unlisted only outside
            // advanced mode.
            return RDEditorConstants.hiddenEvents[tab].Contains(type) ||
                (RDEditorConstants.advancedEvents[tab].Contains(type) && !RDBase.isAdvanced);
        }
    }
}
