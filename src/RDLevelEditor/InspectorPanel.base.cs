/*
 * Shows one level event's settings in the editor inspector and writes edits back to it. UpdateUI
 * copies the event into the controls, and Save copies the controls back into the event. When auto
 * is set, Awake builds the controls from the LevelEventInfo whose type comes from the subclass
 * name; other panels use existing children and override SaveInternal and UpdateUIInternal. The
 * AddOnEditListeners methods hook UI controls to a ChangeAction that saves the event. That action
 * may also play a sound and run extra steps. isUpdatingUI stops those saves while the UI is being
 * filled. Localization fills labels from the editor string table and collects toggles and hover
 * triggers, so SetToggleAndHoverColor can later recolor them to the current tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DG.Tweening;
using RDTools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel : RDEditorBase
	{
		/// <summary>
		/// Compared against the sound passed to RegisterForChangeAction to decide playSoundOnEdit.
		/// </summary>
		protected const string sndSliderRelease = "sndSliderRelease";
		[NonSerialized] public BarBeatPosition position;
		public                Transform        extraParent;
		/// <summary>
		/// When true, Awake generates the controls, saving and refreshing go through SaveAuto and
		/// UpdateUIAuto, and Localize does nothing.
		/// </summary>
		[NonSerialized] public bool            auto;
		public                LevelEventInfo   levelEventInfo;
		/// <summary>
		/// Set from the GameObject name in Awake and used as the middle part of panel-specific
		/// localization keys.
		/// </summary>
		private               string           panelName;
		/// <summary>
		/// Set by Localize or Show, and used as an index into gc.colorPalette for toggle and hover
		/// colors.
		/// </summary>
		private               Tab              tab;
		private               PropertyControl_RowLegacy row;
		/// <summary>
		/// Set just before extraActions run, so they can see whether the edit came from the
		/// sndSliderRelease sound.
		/// </summary>
		protected bool playSoundOnEdit;
		[NonSerialized] public ScrollRect                   scrollRect;
		[NonSerialized] public LevelEventControl_Base       currentEventControl;
		[NonSerialized] public LevelEvent_Base              currentLevelEvent;
		/// <summary>
		/// True only while UpdateUIInternal runs, so listeners fired by setting control values do
		/// not save back into the event.
		/// </summary>
		[NonSerialized] public bool                         isUpdatingUI;
		[NonSerialized] public string                       defaultGroup;
		[NonSerialized] public VerticalLayoutGroup          propertiesContainer;
		[NonSerialized] public ImmutableList<Property> properties;

		private const string EditorKey = "editor.";
		/// <summary>
		/// A dropdown is useful when at least one row exists, or when defaultRow is -1, because the
		/// "all rows" entry is then always present.
		/// </summary>
		public bool theresRows => editor.eventControls_rows.Count != 0 || levelEventInfo.attribute.defaultRow == -1;
		protected RectTransform content => editor.inspectorPanelManager.content;
		/// <summary>
		/// Controls live under the scroll view's content when there is a scroll view, otherwise
		/// directly under the panel.
		/// </summary>
		protected Transform propertiesParent => scrollRect == null ? transform : scrollRect.content;

		public void Awake()
		{
			// Stored before anything else because GetLocalizedString builds its keys from it.
			panelName = name;
			if (auto)
			{
				AwakeAuto();
			}
			else
			{
				// Non-auto panels reuse a child named "position" if there is one; otherwise
				// position stays null and the block below is skipped.
				propertiesParent.Find("position")?.TryGetComponent(out position);
			}

			if (position != null)
			{
				position.gameObject.SetActive(true);
				position.Setup(this);
			}

			// Sound group used by RegisterForChangeAction when a caller passes no group.
			defaultGroup = "LevelEditorInspectorPanel";
		}

		private void AwakeAuto()
		{
			// Auto panels create their own position control and property list as children of the
			// panel.
			position = Instantiate(editor.inspectorPanelManager.positionPrefab, transform).GetComponent<BarBeatPosition>();

			propertiesContainer = Instantiate(gc.propertiesList, transform).GetComponent<VerticalLayoutGroup>();
			// ReSharper disable once PossibleNullReferenceException
			var call = GetType().Name.Replace("InspectorPanel_", "");
			// The type comes from the class name, e.g. InspectorPanel_AddClassicBeat gives
			// "AddClassicBeat"; InspectorPanel_Base gives None and returns before properties is
			// filled.
			var eventType = call is "Base" ? LevelEventType.None : RDUtils.ParseEnum<LevelEventType>(call);
			if (eventType is LevelEventType.None)
			{
				return;
			}

			if (!GC.levelEventsInfo.ContainsKey(eventType))
			{
				throw new Exception(name + " is missing a LevelEventInfoAttribute. Maybe make this more descriptive later");
			}

			levelEventInfo = GC.levelEventsInfo[eventType];

			// The row dropdown exists only for events that show a row control; any change saves
			// with the sndListClick sound.
			if (levelEventInfo.showsRowControl)
			{
				var rowParent = Instantiate(gc.rowPrefab, propertiesContainer.transform, false);
				rowParent.name = "row";
				row = rowParent.GetComponent<PropertyControl_RowLegacy>();
				row.dropdown.onValueChanged.AddListener(_ => RegisterForChangeAction(null, "sndListClick"));
				row.noRowsDescription = rowParent.transform.Find("noRowsDescription").GetComponent<Text>();
			}

			// One Property per property info, skipping those marked DontShowAttribute, kept in
			// order for UpdateUIProperties and SaveProperties.
			properties = levelEventInfo.propertiesInfo.Where(info => info.controlAttribute.GetType() != typeof(DontShowAttribute))
			                           .Select(info => Property.Create(info, this)).ToImmutableList();
		}

		private void Start()
		{
			// Runs after Awake, so panelName and position are already set; the localize flag makes
			// it a one-time step.
			Localize();
		}

		#region General

		public void Show(LevelEventControl_Base levelEventControl)
		{
			var                levelEvent = levelEventControl.levelEvent;
			// The beat label is only visible for events that use a beat.
			position.beatLabel.gameObject.SetActive(levelEvent.usesBeat);
			position.roomsUsage = levelEvent.roomsUsage;

			// If this panel is already the last sibling it is the one on screen, so hiding the
			// others and resetting the title can be skipped.
			var lastSibling = transform.parent.GetChild(transform.parent.childCount - 1);
			var cachedTransform = transform;
			if (lastSibling != cachedTransform)
			{
				var inspectorPanelManager = editor.inspectorPanelManager;
				inspectorPanelManager.UpdateContentHeight(GetComponent<RectTransform>());
				inspectorPanelManager.HideAll();

				var tabSection = levelEventControl.tabSection;

				inspectorPanelManager.emptyInspectorLabel.gameObject.SetActive(false);

				editor.inspectorTitle.color = tabSection.color;
				editor.inspectorTitle.text = RDString.Get(EditorKey + levelEvent.type);
				SetToggleAndHoverColor(tabSection.color);

				gameObject.transform.SetAsLastSibling();
				gameObject.SetActive(true);
			}
			else if (currentLevelEvent is not null && currentLevelEvent.type == levelEvent.type && levelEvent.tab != tab)
			{
				tab = levelEvent.tab;
				var tabSection = levelEventControl.tabSection;
				editor.inspectorTitle.color = tabSection.color;
				SetToggleAndHoverColor(tabSection.color);
			}

			currentLevelEvent = levelEvent;
			currentEventControl = levelEventControl;
			// UpdateUI runs after currentLevelEvent is set, because edit listeners check
			// currentLevelEvent.
			UpdateUI(levelEvent);

			// Keeps an open conditionals list in step: it shows this panel's conditionals if the
			// conditions button is visible, otherwise it closes the list.
			if (editor.conditionalsPanel.currentPanel != null && editor.conditionalsPanel.showingListPanel)
			{
				if (position.conditionsButton.gameObject.activeSelf)
				{
					editor.ShowPanelConditionals(this);
				}
				else
				{
					editor.conditionalsPanel.ShowListPanel(false);
				}
			}
		}

		/// <summary>
		/// Shows a panel that is not tied to a level event. It deselects all event controls and
		/// takes its color from the tab's section.
		/// </summary>
		public static void ShowPanel(Transform panel, string title, Tab tab)
		{
			var ed = scnEditor.instance;
			ed.DeselectAllEventControls(false, false);
			ed.inspectorTitle.text = title;
			var color = ed.tabSections[(int) tab].color;
			ed.inspectorTitle.color = color;
			// The panel may have no InspectorPanel component, in which case only the recoloring is
			// skipped.
			panel.GetComponent<InspectorPanel>()?.SetToggleAndHoverColor(color);
			ed.inspectorPanelManager.HideAll();
			panel.SetAsLastSibling();
			panel.gameObject.SetActive(true);
			ed.inspectorPanelManager.UpdateContentHeight(panel.GetComponent<RectTransform>());
		}

		public void Save(LevelEvent_Base levelEvent, bool isNew)
		{
			// For a new event the position values are not copied, so the event keeps the timing
			// and rooms it already has.
			if (!isNew && position != null)
			{
				levelEvent.barAndBeat = position.barAndBeat;
				levelEvent.rooms     = position.rooms;
				levelEvent.tag       = position.eventTag;
				levelEvent.tagRunNormally = position.tagRunNormally;
			}

			SaveInternal(levelEvent);
			if (auto && gameObject.activeSelf)
			{
				// Height is refreshed without scrolling to the top, so the view stays where the
				// user is editing.
				StartCoroutine(UpdateLevelEventHeight(false));
			}
		}

		protected virtual void SaveInternal(LevelEvent_Base levelEvent)
		{
			if (auto)
			{
				SaveAuto(levelEvent);
			}
			else
			{
				// Non-auto panels must override SaveInternal.
				RDEditorUtils.NotImplemented();
			}
		}

		public void UpdateUI(LevelEvent_Base levelEvent)
		{
			// Guards against reentry, and against refreshing a hidden panel; an inactive panel is
			// never updated.
			if (isUpdatingUI)
			{
				return;
			}

			if (!gameObject.activeSelf)
			{
				return;
			}

			if (position != null)
			{
				position.levelEvent = levelEvent;
				position.rooms      = levelEvent.rooms;
				position.barAndBeat = levelEvent.barAndBeat;
				position.eventTag = levelEvent.tag;
				position.tagRunNormally = levelEvent.tagRunNormally;
				position.UpdateConditionalsButton();
			}

			// The flag is on while Localize and UpdateUIInternal run, so listeners fired by
			// setting control values do not save the half-filled UI.
			isUpdatingUI = true;
			Localize();
			UpdateUIInternal(levelEvent);
			isUpdatingUI = false;

			if (auto)
			{
				StartCoroutine(UpdateLevelEventHeight(true));
			}
		}

		private IEnumerator UpdateLevelEventHeight(bool scrollToTop)
		{
			// Waits until the end of the frame so the layout has resized propertiesContainer
			// before its height is read.
			yield return new WaitForEndOfFrame();
			ipm.UpdateLevelEventHeight(propertiesContainer.GetComponent<RectTransform>().sizeDelta.y, scrollToTop);
		}

		public virtual void UpdateUIInternal(LevelEvent_Base levelEvent)
		{
			if (auto)
			{
				UpdateUIAuto(levelEvent);
			}
			else
			{
				RDEditorUtils.NotImplemented();
			}
		}
		#endregion

		#region Editing
		/// <summary>
		/// Shared signature for the three edit strategies: save then run extras, run extras then
		/// save, or only run extras.
		/// </summary>
		public delegate void ChangeAction(Action extraActions = null, string sound = null, string group = null);

		public void AddOnEditListenersNoSave(Action extraActions, params object[] objects)
		{
			AddOnEditListenersGeneric(RegisterForChangeActionNoSave, extraActions, objects);
		}

		public void AddOnEditListenersSaveLast(Action extraActions, params object[] objects)
		{
			AddOnEditListenersGeneric(RegisterForChangeActionSaveLast, extraActions, objects);
		}
        
		public void AddOnEditListeners(Action extraActions, params object[] objects)
		{
			AddOnEditListenersGeneric(RegisterForChangeAction, extraActions, objects);
		}

		/// <summary>
		/// Attaches a listener suited to each control type. A null entry is logged and skipped,
		/// LetterMovementPicker gets no listener, and other unknown types are printed.
		/// </summary>
		public void AddOnEditListenersGeneric(ChangeAction action, Action extraActions, object[] objects)
		{
			foreach (var obj in objects)
			{
				if (obj is null)
				{
					print("theres a null object on inspector panel " + gameObject.name);
					continue;
				}
				
				switch (obj)
				{
					case InputField inputField:
						inputField.onEndEdit.AddListener(_ => action(extraActions, "sndEditorValueChange"));
						break;
					case ColorPicker picker:
						picker.onEndEdit += _ => action(extraActions, "sndEditorValueChange");
						break;
					case ExpPositionPicker picker:
						picker.x.onEndEdit.AddListener(_ => action(extraActions, "sndEditorValueChange"));
						picker.y.onEndEdit.AddListener(_ => action(extraActions, "sndEditorValueChange"));
						break;
					case PositionPicker picker:
						picker.x.onEndEdit.AddListener(_ => action(extraActions, "sndEditorValueChange"));
						picker.y.onEndEdit.AddListener(_ => action(extraActions, "sndEditorValueChange"));
						break;
					case ToggleGroup toggleGroup:
						// Each Toggle child of the group is wired through RegisterToggle's click
						// event.
						foreach (Transform toggleTransform in toggleGroup.transform)
						{
							if (toggleTransform.TryGetComponent<Toggle>(out var toggle))
							{
								RegisterToggle(toggle, action, extraActions, "sndButtonClick");
							}
						}
						break;
					case Dropdown dropdown:
						dropdown.onValueChanged.AddListener(_ => action(extraActions, "sndListClick"));
						break;
					case Toggle toggle:
						toggle.onValueChanged.AddListener(_ => action(extraActions, "sndButtonRadio"));
						break;
					case Slider slider:
						// A slider saves with no sound at the end of a drag, and with
						// sndSliderGrab on a click. Both are skipped when the current frame equals
						// eventTrigger.lastEventFrame.
						var eventTrigger = slider.GetOrAddComponent<RDEventTrigger>();
						eventTrigger.onEndDrag += _ =>
						{
							if (Time.frameCount != eventTrigger.lastEventFrame)
							{
								action(extraActions);
							}
						};
						eventTrigger.onClick += _ =>
						{
							if (Time.frameCount != eventTrigger.lastEventFrame)
							{
								action(extraActions, "sndSliderGrab");
							}
						};
						break;
					case Button button:
						button.onClick.AddListener(() => action(extraActions, "sndButtonClick"));
						break;
					case CharacterPicker picker:
						picker.onEndEdit += (_, _, _) => action(extraActions, "sndButtonClick");
						break;
					case LetterMovementPicker _:
						break;
					default:
						print(string.Format("{0} is not supported yet.", obj));
						break;
				}
			}
		}

		public virtual void PreExtraActions() {}

		/// <summary>
		/// Does nothing while the panel is hidden, has no event, or the event's panel is filling
		/// its UI. Otherwise it plays the sound, saves, then runs the extras, so the extras see
		/// saved data.
		/// </summary>
		public void RegisterForChangeAction(Action extraActions, string sound = null, string group = null)
		{
			if ( !gameObject.activeSelf || currentLevelEvent is null )
			{
				return;
			}

			if (currentLevelEvent.inspectorPanel.isUpdatingUI)
			{
				return;
			}

			PreExtraActions();

			if (sound is not null)
			{
				LevelEditorPlaySound(sound, group ?? defaultGroup);
			}

			if (currentEventControl != null)
			{
				currentEventControl.SaveAndUpdateUI();
			}
			else
			{
				currentLevelEvent.SaveData();
			}

			if (extraActions is not null)
			{
				// The end-drag slider call passes no sound; null differs from sndSliderRelease, so
				// playSoundOnEdit becomes true.
				playSoundOnEdit = sound != sndSliderRelease;
				extraActions();
			}
		}

		/// <summary>
		/// Runs extras before saving so their changes are included in the save. It plays no sound
		/// and has no active or null-event check.
		/// </summary>
		private void RegisterForChangeActionSaveLast(Action extraActions, string sound = null, string group = null)
		{
			if (currentLevelEvent.inspectorPanel.isUpdatingUI)
			{
				return;
			}
			PreExtraActions();
			if (extraActions is not null)
			{
				extraActions();
			}

			if (currentEventControl != null)
			{
				currentEventControl.SaveAndUpdateUI();
			}
			else
			{
				currentLevelEvent.SaveData();
			}
		}

		private void RegisterForChangeActionNoSave(Action extraActions, string sound = null, string group = null)
		{
			if (extraActions is not null)
			{
				extraActions();
			}
		}

		/// <summary>
		/// Replaces PointerClick with a new UnityEvent, so registering the same toggle again
		/// replaces the earlier listener instead of stacking it.
		/// </summary>
		public static void RegisterToggle(Toggle toggle, ChangeAction action, Action extraActions = null, string sfxName = null, string group = null)
		{
			var b = toggle.gameObject.GetOrAddComponent<ClickEvent>();
			b.PointerClick = new UnityEngine.Events.UnityEvent();
			b.PointerClick.AddListener(() =>
			{
				action(extraActions, sfxName, group);
			});
		}

		public void AddLocalizationToInputFields(params InputField[] inputFields)
		{
			foreach (var inputField in inputFields)
			{
				// Each text change reapplies the text to the field's text component through
				// RDEditorUtils.UpdateUIText.
				inputField.onValueChanged.AddListener(s => RDEditorUtils.UpdateUIText(inputField.textComponent, s));
			}
		}
		#endregion

		#region Localization
		protected      bool              localize         = true;
		/// <summary>
		/// Filled during localization so SetToggleAndHoverColor can recolor them when the tab
		/// changes.
		/// </summary>
		private readonly List<RDColorHoverEventTrigger> colorHovers = new List<RDColorHoverEventTrigger>();
		private readonly List<Toggle>                   toggles     = new List<Toggle>();

		public void Localize()
		{
			if (auto)
			{
				return;
			}

			if (!localize)
			{
				return;
			}
			localize = false;

			// Panels not listed here get their tab from their class name. Enum.Parse throws if the
			// name is not a LevelEventType, and First throws if no tab lists that type.
			switch (this)
			{
				case InspectorPanel_MakeRow                     _:
				case InspectorPanel_CharacterTemplateGenerator _:
					tab = Tab.Rows;
					break;
				case InspectorPanel_MakeSprite _:
					tab = Tab.Sprites;
					break;
				case InspectorPanel_LevelSettings _:
					tab = Tab.Song;
					break;
				default:
					var i = GetType().ToString().Replace("RDLevelEditor.InspectorPanel_", "");
					var levelEventType = Enum.Parse<LevelEventType>(i);
					tab = RDEditorConstants.levelEventTabs.Keys.First(t => RDEditorConstants.levelEventTabs[t].Contains(levelEventType));
					break;
			}

			Localize(propertiesParent);
			if (extraParent)
			{
				Localize(extraParent);
			}
		}

		/// <summary>
		/// Labels each direct child Text from the child's name. In its ToggleGroups, it labels
		/// toggles whose "text" child lacks RDStringToUIText and tints them unless the group name
		/// contains "noColor" or the panel is a free-time-beat panel. It also localizes dropdowns.
		/// </summary>
		public void Localize(Transform t)
		{
			foreach (Transform property in t)
			{
				string propertyName = property.gameObject.name;
				var propertyText = property.GetComponent<Text>();
				if (propertyText != null)
				{
					string str = GetLocalizedString(propertyName);

					RDStringToUIText.Apply(propertyText);
					propertyText.text = str;
					var hover = propertyText.GetComponent<RDColorHoverEventTrigger>();
					if ( hover != null )
					{
						hover.enterColor = gc.colorPalette[(int)tab];
						colorHovers.Add(hover);
					}
				}
				foreach (Transform propertyControl in property)
				{
					if (propertyControl.GetComponent<ToggleGroup>() != null)
					{
						foreach (Transform toggle in propertyControl)
						{
							var toggleName = toggle.gameObject.name;
							var label = toggle.Find("text");
							if (label != null && !label.TryGetComponent<RDStringToUIText>(out _))
							{
								var labelText = label.GetComponent<Text>();
								labelText.text = GetLocalizedString(toggleName);
								RDStringToUIText.Apply(labelText);
							}

							if (!propertyControl.gameObject.name.Contains("noColor"))
							{
								var b1 = this is InspectorPanel_AddFreeTimeBeat;
								var b2 = this is InspectorPanel_PulseFreeTimeBeat;
								var toggleComp = toggle.GetComponent<Toggle>();
								if (!b1 && !b2 && toggleComp != null)
								{
									toggleComp.graphic.color = gc.colorPalette[(int)tab];
									toggles.Add(toggleComp);
								}
							}
						}
					}

					var dropdown = propertyControl.GetComponent<Dropdown>();
					if (dropdown != null)
					{
						LocalizeDropdown(dropdown);
					}
				}
			}
		}

		/// <summary>
		/// Like one pass of Localize(Transform), but labels go through LocalizeLabel, which trims a
		/// trailing colon, and toggle labels are set even if they already have RDStringToUIText.
		/// </summary>
		private void LocalizeSingleProperty(Transform property)
		{
			string propertyName = property.gameObject.name;
			var propertyText = property.GetComponent<Text>();
			if (propertyText != null)
			{
				LocalizeLabel(propertyText, propertyName);
			}
			foreach (Transform propertyControl in property)
			{
				var toggleGroup = propertyControl.GetComponent<ToggleGroup>();
				if (toggleGroup != null)
				{
					LocalizeToggleGroup(propertyControl, toggleGroup);
				}
				var dropdown = propertyControl.GetComponent<Dropdown>();
				if (dropdown != null)
				{
					LocalizeDropdown(dropdown);
				}
			}
		}

		/// <summary>
		/// fromKey treats propertyName as a full key. A trailing ASCII or full-width colon is
		/// removed, e.g. "Duration:" becomes "Duration".
		/// </summary>
		public void LocalizeLabel(Text label, string propertyName, bool fromKey = false)
		{
			var str = fromKey ? RDString.Get(propertyName) : GetLocalizedString(propertyName);
			if (str.EndsWith(":") || str.EndsWith("：")) {
				str = str.Substring(0, str.Length - 1);
			}
			RDStringToUIText.Apply(label);
			label.text = str;
			var hover = label.GetComponent<RDColorHoverEventTrigger>();
			if ( hover != null )
			{
				hover.enterColor = gc.colorPalette[(int)tab];
				colorHovers.Add(hover);
			}
		}


		public void LocalizeToggleGroup(Transform toggleGroupTransform, ToggleGroup toggleGroup)
		{
			foreach (Transform toggle in toggleGroupTransform)
			{
				var toggleName = toggle.gameObject.name;
				var label = toggle.Find("text");
				if (label != null)
				{
					var labelText = label.GetComponent<Text>();
					labelText.text = GetLocalizedString(toggleName);
					RDStringToUIText.Apply(labelText);
				}

				if (!toggleGroupTransform.gameObject.name.Contains("noColor"))
				{
					var b1 = this is InspectorPanel_AddFreeTimeBeat;
					var b2 = this is InspectorPanel_PulseFreeTimeBeat;
					var toggleComp = toggle.GetComponent<Toggle>();
					if ( !b1 && !b2 && toggleComp != null )
					{
						toggleComp.graphic.color = gc.colorPalette[ (int) tab ];
						toggles.Add( toggleComp );
					}
				}
			}
		}
		
		/// <summary>
		/// Only tints the toggles and collects them; no text is changed.
		/// </summary>
		private void SetupToggles(Transform toggleGroupTransform)
		{
			foreach (Transform toggle in toggleGroupTransform)
			{
				if (!toggleGroupTransform.gameObject.name.Contains("noColor"))
				{
					var b1 = this is InspectorPanel_AddFreeTimeBeat;
					var b2 = this is InspectorPanel_PulseFreeTimeBeat;
					var toggleComp = toggle.GetComponent<Toggle>();
					if ( !b1 && !b2 && toggleComp != null )
					{
						toggleComp.graphic.color = gc.colorPalette[ (int) tab ];
						toggles.Add( toggleComp );
					}
				}
			}
		}

		/// <summary>
		/// it sets the color n stuff when it's not localized on start
		/// </summary>
		public void SetupPropertyControl(Transform property)
		{
			foreach (Transform propertyControl in property)
			{
				if (propertyControl.GetComponent<ToggleGroup>() != null)
				{
					SetupToggles(propertyControl);
				}
			}
		}

		public void LocalizeDropdown(Dropdown dropdown)
		{
			// Reaches the item label through a fixed child path (0,0,0,2) in the dropdown
			// template, so it depends on that hierarchy.
			RDStringToUIText.Apply(dropdown.template.GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetComponent<Text>());
			RDStringToUIText.Apply(dropdown.captionText);
		}

		/// <summary>
		/// For panel "P" and key "k" it tries "editor.P.k", then "editor.k". If neither exists it
		/// logs and returns "no key: editor.P.k".
		/// </summary>
		public string GetLocalizedString(string key)
		{
			var fullKeyClass = EditorKey + panelName + "." + key;
			var result = RDString.GetWithCheck(fullKeyClass, out var exists);
			if (exists)
			{
				return result;
			}
			var fullKey = EditorKey + key;
			result = RDString.GetWithCheck(fullKey, out exists);
			if (exists)
			{
				return result;
			}
			RDBaseDllDummy.printesw("localizedStringKey " + fullKeyClass + " or " + fullKey + " doesn't exist");
			result = "no key: " + fullKeyClass;
			return result;
		}
		#endregion

		#region Auto

		public void UpdateUIAuto(LevelEvent_Base levelEvent)
		{
			if (levelEventInfo.showsRowControl)
			{
				row.dropdownContainer.SetActive(theresRows);
				row.noRowsDescription.gameObject.SetActive(!theresRows);
				row.UpdateHeight();

				if (theresRows)
				{
					row.dropdown.ClearOptions();
					// With defaultRow -1, entry 0 is "all rows" and row n sits at entry n+1.
					if (levelEventInfo.attribute.defaultRow == -1)
						row.dropdown.AddOptions(new List<string>{ RDString.Get("editor.TintRows.rows.allRows") });	
					RDEditorUtils.AddOptionsWithRowsList(row.dropdown);
					if (levelEventInfo.attribute.defaultRow == -1)
					{
						// E.g. row 2 gives value 3. Row -1, or a row at or beyond rowsData.Count,
						// falls back to "all rows".
						if (levelEvent.row == -1)
							row.dropdown.value = 0;
						else if (levelEvent.row < editor.rowsData.Count)
							row.dropdown.value = levelEvent.row + 1;
						else
							row.dropdown.value = 0;
					}
					else
						row.dropdown.value = Mathf.Clamp(levelEvent.row, 0, row.dropdown.options.Count - 1);
				}
			}
			UpdateUIProperties(levelEvent);
		}

		public void SaveAuto(LevelEvent_Base levelEvent)
		{
			if (levelEventInfo.showsRowControl)
			{
				// Reverses the dropdown mapping: with defaultRow -1, value 0 gives row -1 and
				// value 3 gives row 2; with defaultRow 0 the value is the row.
				levelEvent.row = row.dropdown.value + levelEventInfo.attribute.defaultRow;
			}

			SaveProperties(levelEvent);
		}

		public virtual void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			foreach (var property in properties) {
				property.UpdateUI(levelEvent);
			}
		}
		#endregion

		#region Saving

		public virtual void SaveProperties(LevelEvent_Base levelEvent)
		{
			foreach (var property in properties)
			{
				property.Save(levelEvent);
			}
		}
		#endregion

		/// <summary>
		/// if the input field value differs from the current one, it is copied to the slider and returned,
		/// otherwise the rounded slider value is written to the input field and returned
		/// </summary>
		public int GetNewValue(int current, InputField text, Slider slider)
		{
			// Convert.ToInt32 throws on non-numeric text. E.g. current 5, text "8": the slider
			// moves to 8 and 8 is returned. With text "5" and slider 6.4, the text becomes "6" and
			// 6 is returned.
			var textValue = Convert.ToInt32(text.text);
			var sliderValue = Mathf.RoundToInt(slider.value);
			if (current != textValue)
			{
				slider.value = textValue;
				return textValue;
			}

			text.text = sliderValue.ToString();
			return sliderValue;
		}

		/// <summary>
		/// Recolors every toggle and hover trigger collected during localization.
		/// </summary>
		private void SetToggleAndHoverColor(Color color)
		{
			foreach (var toggle in toggles)
			{
				toggle.graphic.color = color;
			}

			foreach (var hover in colorHovers)
			{
				hover.enterColor = color;
			}
		}
	}
}
