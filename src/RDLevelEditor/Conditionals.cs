/*
 * Drives the level editor's conditionals inspector. It lists the editor's conditionals and a
 * fixed, cached set of global conditionals as buttons, and lets the user add, clone, edit and
 * delete them. When it is opened from an event's inspector panel, it can also attach, negate and
 * detach conditionals on that event. OnEnable picks the mode from whether currentPanel is null and
 * then calls ShowListPanel, which rebuilds every button. Edit switches to the single-conditional
 * view, where the type dropdown and the text fields call UpdateType and UpdateConditional. Those
 * methods rebuild the entry identified by editingId from the matching ConditionalInspector, and
 * deletion goes through CheckDelete so that events using the conditional can be confirmed and
 * detached first.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Immutable;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using RDTools;

namespace RDLevelEditor
{
    public class Conditionals : RDEditorBase
    {
        /// <summary>
        /// Id of the conditional shown in the single view. It is set by AddNew and Edit, and
        /// UpdateConditional, UpdateType and EditDelete all look the conditional up by this value.
        /// </summary>
        [NonSerialized] public int editingId;
        /// <summary>
        /// Inspector panel of the event that opened this view. When it is null, OnEnable switches
        /// to the standalone mode that shows all conditionals, and ShowCurrentPanel clears it on
        /// the way back.
        /// </summary>
        [NonSerialized] public InspectorPanel currentPanel;
        [NonSerialized] public bool showingListPanel;

        public RectTransform rectTransform;

        /// <summary>
        /// Floor applied by UpdateContentHeight, so the panel keeps this height even when it holds
        /// few or no buttons.
        /// </summary>
        private const float MinPanelHeight = 101f;

        /// <summary>
        /// Expected to hold exactly one inspector per shown type, because the lookups below use
        /// Single, which throws when there is no match or more than one.
        /// </summary>
        [Header("Conditionals List")]
        public ConditionalInspector[] conditionalsInspectors;

        public GameObject            backButton;
        public GameObject            listContainer;
        public GameObject            conditionalButtonPrefab;
        public RectTransform         conditionalButtonsContainer;
        public RectTransform         addNewButton;
        public RectTransform         detachFromEventButton;
        public RectTransform         globalConditionalsContainer;
        public Button                clone;
        public Button                edit;
        public Button                delete;

        /// <summary>
        /// Set by OnEnable: 22 in standalone mode, or 61 when attached to an event, where the back,
        /// select and global rows sit above the list.
        /// </summary>
        private float topPadding;
        public  float bottomPadding;
        public  float leftPadding;
        public  float rightPadding;
        public  float height;
        public  float spacing;

        /// <summary>
        /// The order of this array is the order of the dropdown options. A dropdown index is mapped
        /// back to a type through conditionalsToShow, not through enum values.
        /// </summary>
        private static readonly ImmutableArray<ConditionalType> allConditionalTypes = ImmutableArray.Create
        (
            ConditionalType.LastHit,
            ConditionalType.Custom,
            ConditionalType.TimesExecuted,
            ConditionalType.Language,
            ConditionalType.PlayerMode,
            ConditionalType.Accessibility
        );

        /// <summary>
        /// Options currently loaded into typeDropdown. typeDropdown.value indexes this array, so it
        /// must be swapped together with the dropdown options, as Edit does.
        /// </summary>
        private ImmutableArray<ConditionalType> conditionalsToShow = allConditionalTypes;
        /// <summary>
        /// Subset of allConditionalTypes, in the same order, whose info marks them as constant. It
        /// is filled in Awake.
        /// </summary>
        private ImmutableArray<ConditionalType> constantConditionalTypes;

        private Dictionary<ConditionalType, Sprite> _typeIconsDict;
        /// <summary>
        /// Built lazily on first access, with one sprite per enum value loaded from Resources under
        /// "ConditionalIcons/&lt;type name&gt;". A missing resource loads as null and is stored as
        /// such.
        /// </summary>
        public Dictionary<ConditionalType, Sprite> typeIconsDict
        {
            get
            {
                if (_typeIconsDict == null)
                {
                    _typeIconsDict = new Dictionary<ConditionalType, Sprite>();
                    foreach (ConditionalType type in RDEditorUtils.GetAllValuesFromEnum<ConditionalType>())
                    {
                        Sprite sprite = Resources.Load<Sprite>("ConditionalIcons/" + type);
                        _typeIconsDict.Add(type, sprite);
                    }
                }
                return _typeIconsDict;
            }
        } 

        /// <summary>
        /// Buttons created by the latest ShowListPanel call. They are destroyed and replaced on
        /// every rebuild.
        /// </summary>
        private List<ConditionalButton> conditionalButtons = new List<ConditionalButton>();

        /// <summary>
        /// Static cache filled once by GetGlobalConditionals and shared by every instance.
        /// </summary>
        private static List<Conditional> globalConditionals = new List<Conditional>();
        /// <summary>
        /// Tooltip text shown for a global conditional while it is negated, keyed by its gid.
        /// </summary>
        public static Dictionary<string, string> globalNegatedDescriptions = new Dictionary<string, string>();
        public static List<string> usedGlobalConditionals = new List<string> { "p", "f", "h", "n", "o" };

        public GameObject selectConditional;

        [Header("Popup")]
        public GameObject popupButton;
        public RectTransform popup;
        public InputField duration;
        public Image durationIcon;
        public Color continuousConditionalIconColor;
        public Text durationPreviewText;
        /// <summary>
        /// Length in seconds of the popup scale tween in TogglePopup.
        /// </summary>
        const float popupAnimDuration = 0.15f;

        [Header("Conditional Shared")]
        public GameObject singleContainer;

        public InputField tagText;
        public InputField descriptionText;
        public Text       namePlaceholder;
        public Dropdown   typeDropdown;
        public RectTransform  deleteButton;

        [Header("Global Tooltip")]
        public GameObject globalTooltipBubble;

        public RectTransform globalTooltipTriangle;
        public Text          globalTooltipName;
        public Image         globalTooltipIcon;
        public Image         globalTooltipNegation;

        /// <summary>
        /// True when the panel was opened without an event panel. In that mode buttons cannot be
        /// toggled and the duration field is not loaded.
        /// </summary>
        bool showingAllConditionals;

        /// <summary>
        /// True only when attached to an event whose info requires constant conditionals, except
        /// for a SetRowXs event in dev builds. Because of short-circuiting, currentPanel is never
        /// read in standalone mode.
        /// </summary>
        bool ShowOnlyConstantConditionals => !showingAllConditionals && currentPanel.currentLevelEvent.info.attribute.constantConditionalsOnly && !(currentPanel.currentLevelEvent is LevelEvent_SetRowXs && RDBase.isDev);

        // Event handlers

        void Awake()
        {
            // Parses the typed duration into the event. For example, "2.5" stores 2.5 and tints
            // the icon. If DecodeFloat throws, 0 is stored and the button preview is left
            // unchanged.
            duration.onValueChanged.AddListener((string duration) =>
            {
                try
                {
                    float inputFieldValue = RDEditorUtils.DecodeFloat(duration);
                    currentPanel.currentLevelEvent.conditionalDuration = inputFieldValue;
                    UpdateDurationButton(inputFieldValue);
                }
                catch
                {
                    currentPanel.currentLevelEvent.conditionalDuration = 0f;
                }
            });

            tagText.onValueChanged.AddListener((string index) =>
            {
                // Automatically remove spaces from tag field.
                TrimTagSpaces();
            });

            descriptionText.onValueChanged.AddListener((string index) =>
            {
                UpdateConditional();
            });

            // Looks each type up in GC.conditionalsInfo by its enum name. This must run before
            // Edit, which chooses between this subset and the full list.
            constantConditionalTypes = ImmutableArrayExtensions.Where(allConditionalTypes, (ConditionalType type) => { return GC.conditionalsInfo[type.ToString()].attribute.isConstant; }).ToImmutableArray();

            // conditionalsToShow still holds every type here, so the dropdown starts with all
            // options. Edit reloads the options for each conditional.
            RDEditorUtils.AddOptionsWithEnumArray(typeDropdown, conditionalsToShow);

            typeDropdown.onValueChanged.AddListener((int typeIndex) =>
            {
                // The index is translated through conditionalsToShow, because the option list can
                // be the constant-only subset.
                UpdateType(conditionalsToShow[typeIndex]);
                LevelEditorPlaySound("sndListClick");
            });

            // Every instance shares the same cached list object.
            editor.globalConditionals = GetGlobalConditionals();

            globalTooltipBubble.SetActive(false);
        }

        void TrimTagSpaces()
        {
            // Listeners are removed before the text is assigned so that the assignment cannot
            // re-enter this method through onValueChanged. Only the trimming listener is added
            // back.
            tagText.onValueChanged.RemoveAllListeners();
            tagText.text = RDUtils.TrimAllSpaces(tagText.text);
            UpdateConditional();
            tagText.onValueChanged.AddListener((string index) =>
            {
                TrimTagSpaces();
            });
        }

        /// <summary>
        /// Creates the four built-in global conditionals on the first call and returns the same
        /// cached list afterwards. Each one gets a single-letter gid, a localized description from
        /// "editor.GlobalConditionals.&lt;key&gt;", and a negated description that falls back to
        /// the plain one when the ".negated" key is absent.
        /// </summary>
        public static List<Conditional> GetGlobalConditionals()
        {
            void AddGlobalConditionalDescription(Conditional e, string k)
            {
                string key = "editor.GlobalConditionals." + k;
                e.description = RDString.Get(key);

                string negationKey = key + ".negated";
                string description = RDString.GetWithCheck(negationKey, out bool exists);
                globalNegatedDescriptions[e.gid] = exists ? description : e.description;
            }

            // Later calls return before any conditional is rebuilt or any description is re-read.
            if (globalConditionals.Count > 0) return globalConditionals;

            Conditional_PlayerMode Conditional_PlayerMode = new Conditional_PlayerMode("p");
            AddGlobalConditionalDescription(Conditional_PlayerMode, "2p");
            Conditional_PlayerMode.playerModeIsTwoPlayer = true;
            globalConditionals.Add(Conditional_PlayerMode);

            Conditional_Accessibility Conditional_Accessibility = new Conditional_Accessibility("f");
            AddGlobalConditionalDescription(Conditional_Accessibility, "flashy");
            Conditional_Accessibility.effectType = ConditionalEffectType.Flashy;
            globalConditionals.Add(Conditional_Accessibility);

            Conditional_Narration Conditional_Narration = new Conditional_Narration("n");
            AddGlobalConditionalDescription(Conditional_Narration, "narration");
            Conditional_Narration.narrationEnabled = true;
            globalConditionals.Add(Conditional_Narration);

            Conditional_TimesExecuted Conditional_TimesExecuted = new Conditional_TimesExecuted("o");
            AddGlobalConditionalDescription(Conditional_TimesExecuted, "once");
            Conditional_TimesExecuted.maxTimes = 1;
            globalConditionals.Add(Conditional_TimesExecuted);

            return globalConditionals;
        }

        /// <summary>
        /// Tints the icon and preview when the duration is positive. The preview shows the rounded
        /// value: 2.4 becomes "2", and 99.6 rounds to 100, which shows "..." because anything above
        /// 99 is elided.
        /// </summary>
        void UpdateDurationButton(float duration)
        {
            durationIcon.color = duration > 0f ? continuousConditionalIconColor : Color.white;

            int roundedDuration = Mathf.RoundToInt(duration);
            durationPreviewText.text = roundedDuration > 99 ? "..." : roundedDuration.ToString();
            durationPreviewText.color = durationIcon.color;
        }

        void OnEnable()
        {
            // Standalone mode applies exactly when no event panel was handed in before enabling.
            showingAllConditionals = currentPanel == null;

            if (showingAllConditionals)
            {
                addNewButton.sizeDelta = addNewButton.sizeDelta.WithX(160);
                addNewButton.anchoredPosition = addNewButton.anchoredPosition.WithY(-3);

                detachFromEventButton.gameObject.SetActive(false);
                selectConditional.SetActive(false);
                backButton.SetActive(false);
                popupButton.SetActive(false);
                globalConditionalsContainer.gameObject.SetActive(false);

                topPadding = 22;
            }
            else
            {
                // The event's inspector panel is hidden while this view replaces it, and
                // ShowCurrentPanel brings it back.
                currentPanel.gameObject.SetActive(false);

                addNewButton.sizeDelta = addNewButton.sizeDelta.WithX(70);
                addNewButton.anchoredPosition = addNewButton.anchoredPosition.WithY(-22);

                selectConditional.SetActive(true);
                detachFromEventButton.gameObject.SetActive(true);
                backButton.SetActive(true);
                popupButton.SetActive(true);
                globalConditionalsContainer.gameObject.SetActive(true);

                topPadding = 61;
            }

            // The list is rebuilt on every enable so that it reflects the current event and the
            // current conditionals.
            ShowListPanel(true);
        }

        void Update()
        {
            // Shift only matters while the hover buttons are showing. Holding LeftShift swaps
            // clone and edit for delete.
            if (!conditionalButtonsContainer.gameObject.activeSelf) return;

            bool deleteMode = Input.GetKey(KeyCode.LeftShift);
            clone.gameObject.SetActive(!deleteMode);
            edit.gameObject.SetActive(!deleteMode);
            delete.gameObject.SetActive(deleteMode);
        }

        public void ShowListPanel(bool visible)
        {
            showingListPanel = visible;

            listContainer.SetActive(showingListPanel);
            singleContainer.SetActive(!showingListPanel);

            // The single view hides the hover buttons, sets its own title and returns before any
            // button is rebuilt.
            if (!showingListPanel)
            {
                conditionalButtonsContainer.gameObject.SetActive(false);
                editor.inspectorTitle.text = RDString.Get("editor.Conditionals.editCondition");
                return;
            }

            editor.inspectorTitle.text = RDString.Get("editor.Conditionals");

            if (!showingAllConditionals)
            {
                float currentDuration = currentPanel.currentLevelEvent.conditionalDuration;
                duration.text = currentDuration.ToString();
                UpdateDurationButton(currentDuration);
            }

            // Rows stack downward from -topPadding and step by height plus spacing. For example,
            // with topPadding 61, height 30 and spacing 5, rows sit at y -61, -96 and -131.
            float currentXPos = leftPadding;
            float currentYPos = topPadding * -1;

            RectTransform list = listContainer.GetComponent<RectTransform>();
            // Each row fills the list width minus the left and right padding.
            float width = list.sizeDelta.x - (leftPadding + rightPadding);

            // The hover button container may currently be a child of an old row. It is moved back
            // under this panel first so that destroying the rows below does not destroy it too.
            conditionalButtonsContainer.SetParent(rectTransform);

            foreach (ConditionalButton conditionalButton in conditionalButtons)
            {
                Destroy(conditionalButton.gameObject);
            }
            conditionalButtons = new List<ConditionalButton>();

            void ConditionalButtonInstantiate(Conditional conditional, bool isGlobal = false)
            {
                // The Has* calls return null when the conditional is not on the event. In
                // standalone mode the ?. chain also yields null, so hasConditional is false.
                bool hasConditional = (isGlobal ? currentPanel?.currentLevelEvent?.HasGlobalConditional(conditional.gid) : currentPanel?.currentLevelEvent?.HasConditional(conditional.id)) != null;
                bool isConstant = conditional.info.attribute.isConstant;
                // In constant-only mode, non-constant conditionals are hidden unless the event
                // already uses them, so an existing attachment stays visible and removable.
                if (ShowOnlyConstantConditionals && isConstant == false && hasConditional == false) return;

                GameObject conditionalButtonObject = Instantiate(conditionalButtonPrefab, listContainer.transform);
                RectTransform currentConditionalRect = conditionalButtonObject.GetComponent<RectTransform>();
                // Regular conditionals become full-width stacked rows. Global ones are moved into
                // their own container as icon-only buttons, with the name hidden and the icon
                // centered.
                if (!isGlobal)
                {
                    currentConditionalRect.anchoredPosition = new Vector2(currentXPos, currentYPos);
                    currentYPos -= height + spacing;
                    currentConditionalRect.sizeDelta = new Vector2(width, height);
                }
                else
                {
                    currentConditionalRect.SetParent(globalConditionalsContainer);
                    ConditionalButton cb = currentConditionalRect.GetComponent<ConditionalButton>();
                    RectTransform iconRect = cb.icon.rectTransform;
                    cb.conditionalName.gameObject.SetActive(false);
                    iconRect.anchorMax = iconRect.anchorMin = iconRect.pivot = new Vector2(0.5f, 0.5f);
                    cb.icon.rectTransform.anchoredPosition = Vector2.zero;
                }
                ConditionalButton conditionalButton = conditionalButtonObject.GetComponent<ConditionalButton>();
                conditionalButtons.Add(conditionalButton);

                // Ids are stored on the button, and the actions and toggles below read them from
                // there.
                conditionalButton.conditionId    = conditional.id;
                conditionalButton.conditionGId   = conditional.gid;
                conditionalButton.conditionalName.text = conditional.description;
                conditionalButton.conditionalName.font = RDString.GetAppropiateFontForString(conditional.description);
                conditionalButton.icon.sprite = conditional.GetSprite();

                // These actions are bound to this row, but they are only wired to the three shared
                // hover buttons when the pointer enters the row.
                UnityAction clone  = () =>
                {
                    Clone(conditionalButton.conditionId);
                    LevelEditorPlaySound("sndEditorPanelCreate");
                };

                UnityAction edit   = () =>
                {
                    Edit(conditionalButton.conditionId);
                    LevelEditorPlaySound("sndButtonClick");
                };

                UnityAction delete = () =>
                {
                    CheckDelete(conditionalButton.conditionId);
                };

                // For a global button, this shows the tooltip instead of the hover buttons. For a
                // row, it moves the shared hover container onto the row and replaces the listeners
                // on the shared buttons, so only this row's actions fire.
                conditionalButton.eventTrigger.onPointerEnter = new RDPointerEventData((data) =>
                {
                    if (isGlobal)
                    {
                        conditionalButtonsContainer.gameObject.SetActive(false);
                        globalTooltipName.text = conditionalButton.Negated ? globalNegatedDescriptions[conditional.gid] : conditional.description;
                        // Negated text is light red, selected text is cyan, and any other text is
                        // white.
                        globalTooltipName.color = conditionalButton.Negated ? new Color(1f, .5f, .5f) : conditionalButton.Selected ? Color.cyan : Color.white;
                        globalTooltipIcon.sprite = conditionalButton.icon.sprite;
                        globalTooltipNegation.enabled = conditionalButton.Negated;
                        // Points the tooltip triangle at the horizontal center of the hovered
                        // button.
                        globalTooltipTriangle.AnchorPosX(currentConditionalRect.anchoredPosition.x + currentConditionalRect.sizeDelta.x / 2);
                        globalTooltipBubble.SetActive(true);
                        return;
                    }
                    conditionalButtonsContainer.gameObject.SetActive(true);
                    conditionalButtonsContainer.SetParent(currentConditionalRect);
                    conditionalButtonsContainer.anchoredPosition = conditionalButtonsContainer.anchoredPosition.WithY(0);

                    this.clone.onClick.RemoveAllListeners();
                    this.clone.onClick.AddListener(clone);

                    this.edit.onClick.RemoveAllListeners();
                    this.edit.onClick.AddListener(edit);

                    this.delete.onClick.RemoveAllListeners();
                    this.delete.onClick.AddListener(delete);
                });

                conditionalButton.eventTrigger.onPointerExit = new RDPointerEventData((data) =>
                {
                    conditionalButtonsContainer.gameObject.SetActive(false);
                    globalTooltipBubble.SetActive(false);
                });

                // Clicking a button toggles its attachment, which only makes sense when an event
                // is being edited.
                conditionalButton.conditional.enabled = !showingAllConditionals;
                if (!showingAllConditionals)
                {
                    // Null means not attached, false means attached, and true means attached and
                    // negated, which maps onto Selected and Negated.
                    bool? conditionalState = isGlobal ? currentPanel.currentLevelEvent.HasGlobalConditional(conditional.gid) : currentPanel.currentLevelEvent.HasConditional(conditional.id);
                    conditionalButton.Selected = conditionalState != null;
                    conditionalButton.Negated = conditionalState == true;

                    conditionalButton.conditional.onClick.AddListener(() =>
                    {
                        ToggleConditionalButton(conditionalButton);
                    });
                }
            }

            // Global buttons are created first, so the last entry in conditionalButtons is the
            // lowest regular row whenever any regular row exists.
            foreach (Conditional globalConditional in editor.globalConditionals)
            {
                ConditionalButtonInstantiate(globalConditional, true);
            }

            foreach (Conditional conditional in editor.conditionals)
            {
                ConditionalButtonInstantiate(conditional);
            }

            // Drawn after the rows so that the hover buttons appear above them.
            conditionalButtonsContainer.SetAsLastSibling();

            // Content height runs from the top to the bottom of the last button plus
            // bottomPadding. For example, a last button at y -131 with height 30 and bottomPadding
            // 10 gives 171. With no buttons, addNewButton is measured instead.
            RectTransform lastButton = conditionalButtons.Count > 0 ? conditionalButtons[conditionalButtons.Count - 1].GetComponent<RectTransform>() : addNewButton;
            float contentHeight = (lastButton.anchoredPosition.y - (lastButton.sizeDelta.y + bottomPadding)) * -1f;
            UpdateContentHeight(contentHeight);
        }

        // Button handlers

        public void ShowCurrentPanel()
        {
            // The event control is read before currentPanel is cleared, because it is reached
            // through the panel.
            LevelEventControl_Base currentEventControl = currentPanel.currentEventControl;
            currentPanel = null;
            currentEventControl.ShowDataOnInspector();
            gameObject.SetActive(false);

            LevelEditorPlaySound("sndButtonClick");
        }

        public void AddNew()
        {
            // New conditionals default to Language in constant-only mode and to LastHit otherwise.
            // The tag starts as the id text and the description starts empty.
            editingId = GetUniqueId();
            Conditional conditional = ShowOnlyConstantConditionals ? new Conditional_Language(editingId) : new Conditional_LastHit(editingId);
            conditional.tag = editingId.ToString();
            conditional.description = string.Empty;
            editor.conditionals.Add(conditional);

            LevelEditorPlaySound("sndEditorPanelCreate");

            if (!showingAllConditionals)
            {
                // Add to current event
                currentPanel.currentLevelEvent.SetConditional(editingId, null, false);
                currentPanel.currentEventControl.UpdateUIInternal();
            }

            Edit(editingId);
        }

        /// <summary>
        /// Clears every selected button, regular and global, which removes all of this view's
        /// conditionals from the event.
        /// </summary>
        public void DetachFromEvent()
        {
            foreach (ConditionalButton conditionalButton in conditionalButtons)
            {
                if (conditionalButton.Selected)
                {
                    ToggleConditionalButton(conditionalButton, true);
                }
            }

            LevelEditorPlaySound("sndButtonClick");
        }

        /// <summary>
        /// Each click cycles a button through off, then selected, then negated, then off again.
        /// forceDisable jumps straight to off. The result is then written to the event.
        /// </summary>
        void ToggleConditionalButton(ConditionalButton conditionalButton, bool forceDisable = false)
        {
            if (forceDisable)
            {
                conditionalButton.Selected = false;
                conditionalButton.Negated = false;
            }
            else
            {
                if (conditionalButton.Selected)
                {
                    if (conditionalButton.Negated)
                    {
                        conditionalButton.Selected = false;
                        conditionalButton.Negated = false;
                        LevelEditorPlaySound("sndButtonClick");
                    }
                    else
                    {
                        conditionalButton.Negated = true;
                        LevelEditorPlaySound("sndButtonClick");
                    }
                }
                else
                {
                    conditionalButton.Selected = true;
                    conditionalButton.Negated = false;
                    LevelEditorPlaySound("sndButtonClickOn");
                }
            }

            if (conditionalButton.Selected)
            {
                currentPanel.currentLevelEvent.SetConditional(conditionalButton.conditionId, conditionalButton.conditionGId, conditionalButton.Negated);
            }
            else
            {
                // When the button is no longer selected, the call without a negation flag is made.
                // Delete uses the same form on events that lose a conditional.
                currentPanel.currentLevelEvent.SetConditional(conditionalButton.conditionId, conditionalButton.conditionGId);
            }

            currentPanel.currentEventControl.UpdateUIInternal();

            // Global buttons show state in the tooltip, so a pointer-enter is re-sent to redraw it
            // with the new state.
            if (conditionalButton.transform.parent == globalConditionalsContainer)
            {
                ExecuteEvents.Execute(conditionalButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            }
        }

        /// <summary>
        /// Replaces the entry wholesale with a new object saved by the inspector for the dropdown's
        /// current type. An empty tag falls back to the id, and an empty description falls back to
        /// ToString. If editingId is not in the list, FindIndex returns -1 and the indexer throws.
        /// </summary>
        public void UpdateConditional()
        {
            int index = editor.conditionals.FindIndex(delegate (Conditional conditional) { return conditional.id == editingId; });
            ConditionalType currentType = conditionalsToShow[typeDropdown.value];
            editor.conditionals[index] = conditionalsInspectors.Single(delegate (ConditionalInspector inspector) { return inspector.typeName == currentType; }).Save(editingId);
            editor.conditionals[index].tag = string.IsNullOrEmpty(tagText.text) ? editor.conditionals[index].id.ToString() : tagText.text;
            editor.conditionals[index].description = string.IsNullOrEmpty(descriptionText.text) ? editor.conditionals[index].ToString() : descriptionText.text;
            namePlaceholder.text = editor.conditionals[index].description;
        }

        /// <summary>
        /// The copy gets a fresh id and a localized suffix on its description. It is inserted right
        /// after the original so that it appears directly below it, and then the list is rebuilt.
        /// </summary>
        public void Clone(int id)
        {
            int index = editor.conditionals.FindIndex(delegate (Conditional c) { return c.id == id; });
            Conditional conditional = editor.conditionals[index];
            int newId = GetUniqueId();
            Conditional clone = editor.conditionals[index].CopyWithId(newId);
            clone.description = conditional.description + " " + RDString.Get("editor.Conditionals.clone");
            index++;
            editor.conditionals.Insert(index, clone);
            ShowListPanel(true);
        }

        /// <summary>
        /// Switches to the single view and loads the conditional into the tag and description
        /// fields, the dropdown and its type inspector.
        /// </summary>
        public void Edit(int id)
        {
            editingId = id;
            Conditional conditional = editor.conditionals.Find(delegate (Conditional c) { return c.id == editingId; });
            ShowListPanel(false);

            tagText.text = conditional.tag;
            descriptionText.text = conditional.description;

            // The constant-only options are used only when the conditional's own type is constant.
            // An existing non-constant conditional therefore still finds its type among the
            // options.
            conditionalsToShow = ShowOnlyConstantConditionals && constantConditionalTypes.Contains(conditional.type) ? constantConditionalTypes : allConditionalTypes;

            typeDropdown.ClearOptions();
            RDEditorUtils.AddOptionsWithEnumArray(typeDropdown, conditionalsToShow);
            // Maps the conditional's type to its position in the option list that was just loaded,
            // not to its enum value.
            typeDropdown.value = conditionalsToShow.IndexOf(conditional.type);
            UpdateType(conditional.type);
            conditionalsInspectors.Single(delegate (ConditionalInspector inspector) { return inspector.typeName == conditional.type; }).UpdateData(conditional);
        }

        public void EditDelete()
        {
            CheckDelete(editingId);
        }

        /// <summary>
        /// Kills any running tween, resets the scale and then tweens the popup in or out, ignoring
        /// time scale. When hiding, the popup is deactivated only after the tween completes, and
        /// the close sound plays only if it was open.
        /// </summary>
        public void TogglePopup(bool show)
        {
            Vector3 targetScale = show ? Vector3.one : Vector3.zero;
            Ease easeFunction = show ? Ease.OutBack : Ease.InBack;
            Vector3 startScale = show ? Vector3.zero : Vector3.one;

            if (show)
            {
                popup.gameObject.SetActive(true);
                editor.popupBackground.SetActive(true);
                LevelEditorPlaySound("sndEditorPopupSmall");
            }
            if (!show && popup.gameObject.activeSelf)
            {
                LevelEditorPlaySound("sndEditorPopdownSmall");
            }

            popup.DOKill();
            popup.localScale = startScale;
            popup.DOScale(targetScale, popupAnimDuration).SetEase(easeFunction).SetUpdate(true).OnComplete(delegate ()
            {
                if (!show)
                {
                    popup.gameObject.SetActive(false);
                }
            });
        }

        // Other utility stuff

        void CheckDelete(int id)
        {
            List<LevelEventControl_Base> eventsWithCondition = new List<LevelEventControl_Base>();

            foreach (LevelEventControl_Base eventControl in editor.eventControls)
            {
                if (eventControl.levelEvent.HasConditional(id) != null)
                {
                    eventsWithCondition.Add(eventControl);
                }
            }

            if (eventsWithCondition.Count == 0)
            {
                Delete(eventsWithCondition, id);
                LevelEditorPlaySound("sndEditorPanelDelete");
                return;
            }

            string message = string.Empty;
            if (eventsWithCondition.Count == 1)
            {
                message = RDString.Get("editor.Conditionals.deleteDialogSingle");
            }
            else
            {
                message = RDString.Get("editor.Conditionals.deleteDialog").Replace("[eventsNumber]", eventsWithCondition.Count.ToString());
            }

            editor.dialog.Show(message, new string[] { RDString.Get("editor.dialog.cancel"), RDString.Get("editor.Conditionals.delete") }, delegate (int option)
            {
                editor.dialog.Hide(delegate ()
                {
                    if (option == 1)
                    {
                        Delete(eventsWithCondition, id);
                        LevelEditorPlaySound("sndEditorPanelDelete");
                    }

                });

            });
        }

        /// <summary>
        /// Removes the conditional from the editor list, detaches it from each event found by
        /// CheckDelete, refreshes those events and rebuilds the list.
        /// </summary>
        private void Delete(List<LevelEventControl_Base> eventsWithCondition, int id)
        {
            editor.conditionals.RemoveAll((Conditional c) => { return c.id == id; });
            foreach (LevelEventControl_Base eventControl in eventsWithCondition)
            {
                LevelEvent_Base e = eventControl.levelEvent;
                e.SetConditional(id);
                eventControl.UpdateUIInternal();
            }

            conditionalButtonsContainer.gameObject.SetActive(false);
            ShowListPanel(true);
        }

        /// <summary>
        /// Returns the smallest positive id not yet used. For example, with ids {1, 2, 4} it
        /// returns 3.
        /// </summary>
        int GetUniqueId()
        {
            int uniqueId = 0;
            bool exists = false;
            do
            {
                uniqueId++;
                exists = editor.conditionals.Find(delegate (Conditional c) { return c.id == uniqueId; }) != null;
            }
            while (exists);
            return uniqueId;
        }

        /// <summary>
        /// Shows only the inspector for the chosen type and places the delete button below it. For
        /// example, an inspector at y -40 with height 120 and bottomPadding 10 puts the button at
        /// -170, and a 30-high button then gives a content height of 210. It also saves the
        /// conditional under the new type.
        /// </summary>
        void UpdateType(ConditionalType currentType)
        {
            foreach (ConditionalInspector conditionalInspector in conditionalsInspectors)
            {
                if (conditionalInspector.typeName == currentType)
                {
                    conditionalInspector.container.SetActive(true);

                    float height = conditionalInspector.rectTransform.anchoredPosition.y - (conditionalInspector.rectTransform.sizeDelta.y + bottomPadding);
                    deleteButton.anchoredPosition = deleteButton.anchoredPosition.WithY(height);

                    float contentHeight = (height - (deleteButton.sizeDelta.y + bottomPadding)) * -1f;
                    UpdateContentHeight(contentHeight);

                    UpdateConditional();

                    Conditional conditional = editor.conditionals.Find(delegate (Conditional c) { return c.id == editingId; });
                    namePlaceholder.text = conditional.ToString();
                    continue;
                }

                conditionalInspector.container.SetActive(false);
            }
        }

        void UpdateContentHeight(float height)
        {
            // Clamps the height to MinPanelHeight before resizing, then lets the inspector panel
            // manager react to the new size.
            height = Mathf.Max(height, MinPanelHeight);
            rectTransform.sizeDelta = rectTransform.sizeDelta.WithY(height);
            editor.inspectorPanelManager.UpdateContentHeight(rectTransform);
        }
    }
}
