/*
 * Builds and runs one page of the pause menu from its content data, and can split that page into
 * categories that share a selector row at index 0. Initialize creates one row per content entry
 * from prefabs and records each row under its content name in the current Category. The
 * CurrentContentIndex setter handles all navigation: it wraps the index, skips inactive rows,
 * moves the highlight, tweens the scrollbar, plays cursor sounds, refreshes the level detail panel
 * and narrates the row. The SelectContent coroutine locks input, flashes the highlight, waits,
 * then runs the action for the pressed row. contentsDataList, contentsDict and contentArrowsDict
 * all read through currentCategoryIndex, so Initialize must run before Show or any navigation.
 */
using RDLevelEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One page of the pause menu; the parent PauseMenu switches between instances by calling Show and
/// Hide and sends navigation to CurrentContentIndex, ChangeContentValue and SelectContent.
/// </summary>
public class PauseMenuMode : RDBase {
	/// <summary>
	/// Height of one row in pixels. Row rects, the highlight, the category containers, the
	/// separator spacing and the scroll height are all sized in multiples of this value.
	/// </summary>
	private const float ContentHeight = 24f;
	private const float SeparatorHeight = 1f;
	private const float CategoryIconSize = 16f;
	private const float ModeChangerArrowSize = 7f;
	public const float ChangeModeAnimationDuration = 0.1f;
	private const Ease ChangeModeAnimationEase = Ease.OutExpo;
	/// <summary>
	/// The scrolling maths in the CurrentContentIndex setter uses the same value, 3, written as a
	/// literal.
	/// </summary>
	private const int MinContentIndexToScroll = 3;
	public const float SelectedContentAnimDuration = 0.2f;
	/// <summary>
	/// One-shot mute flag. When a caller sets it to false, the next index change plays no cursor
	/// sound, and the setter then sets it back to true.
	/// </summary>
	[NonSerialized] public bool changeIndexWithSound;
	
	[NonSerialized] public float modeWidth;
	[NonSerialized] public RectTransform rectTransform;
	[NonSerialized] public PauseMenu parentPauseMenu;
	/// <summary>
	/// When true, the next index change snaps the scrollbar and highlight into place instead of
	/// tweening them. MoveSelectedContentRect clears it after a snap.
	/// </summary>
	[NonSerialized] public bool moveSelectorInstantly;
	[NonSerialized] public PauseModeName lastModeName;
	/// <summary>
	/// Maps every localized Text to its key so Show can re-localize all of them, for example after
	/// the language changes. Show gives the title the current category's key rather than the key
	/// stored here.
	/// </summary>
	[NonSerialized] public Dictionary<Text, string> textsKeysDict;
	[NonSerialized] public List<Category> categories;
	[NonSerialized] public int currentCategoryIndex;
	/// <summary>
	/// Number of rows that CheckButtonsVisibility switched off on its last run. Narration subtracts
	/// it from the list length so the spoken item count matches the visible rows.
	/// </summary>
	[NonSerialized] public int hiddenContent;
	public RectTransform contentContainer;
	public RectTransform separatorContainer;
	public RectTransform selectedContent;
	public GameObject contentPrefab;
	public GameObject contentArrowsPrefab;
	public GameObject contentCategorySelectorPrefab;
	public GameObject separatorPrefab;
	public Image selectedContentImage;
	public Sprite modeChangerArrow;
	public Text titleText;
	public Color selectedContentDefaultColor;
	public Color selectedContentPressedColor;
	public Scrollbar verticalScrollbar;
	public ScrollRect scrollRect;
	public RectTransform scrollRectContainer;
	/// <summary>
	/// Index into the current category's contentsDataList. When categories are used, index 0 is the
	/// shared selector row.
	/// </summary>
	private int _currentContentIndex;
	private PauseModeName modeName;
	private GameObject skip;
	private GameObject restart;
	private GameObject restartFromCheckpoint;
	private GameObject quit;
	private GameObject windowMovement;
	private GameObject streamerMode;
	private bool usesLevelDetail;
	/// <summary>
	/// Kept so the next index change can kill a scroll tween that is still running before it starts
	/// a new one.
	/// </summary>
	private Tweener scrollbarTween;
	public float ScrollbarValue {
		get { return verticalScrollbar.value; }
		set { verticalScrollbar.value = value; }
	}
	public int CurrentContentIndex {
		get { return _currentContentIndex; }
		set {
			// Remembered before anything changes. At the end of the setter it is compared with the
			// new index, so narration only happens on a real move.
			lastIndex = CurrentContentIndex;
			// Leaving a row whose change waits for confirmation: its arrows are re-initialized
			// from the content data before the highlight moves away.
			if (CurrentContentArrows != null && CurrentContentArrows.canChangeContentValue && usesLevelDetail &&
			    CurrentContentArrows.contentData.needsConfirmation) {
				CurrentContentArrows.Initialize(this, CurrentContentArrows.contentData);
			}

			// Dims the category icons when the highlight leaves the selector row. Further down,
			// they are brightened again if the new row is the selector.
			if (contentsDataList[CurrentContentIndex].name == PauseContentName.CategorySelector) {
				SetCategoriesIcon(false);
			}

			// A difference of exactly one counts as a step. The loop keeps moving in that
			// direction, wrapping at both ends, until it reaches a row whose GameObject is active.
			// For example, with 5 entries at index 4 and value 5, num is -1, so the index becomes
			// 5 and wraps to 0. If row 0 is inactive, the loop carries on to row 1.
			int num = CurrentContentIndex - value;
			if (num == 1 || num == -1) {
				do {
					_currentContentIndex -= num;
					if (CurrentContentIndex > contentsDataList.Count - 1) {
						_currentContentIndex = 0;
					} else if (CurrentContentIndex < 0) {
						_currentContentIndex = contentsDataList.Count - 1;
					}

					PauseContentName name = CurrentContentData.name;
					GameObject value2 = contentsDict[name];
					if (value2.activeSelf) break;
				} while (true);
			} else {
				// Any jump other than one step is stored as given. There is no wrap and no check
				// that the row is active.
				_currentContentIndex = value;
			}

			if (contentsDataList[CurrentContentIndex].name == PauseContentName.CategorySelector) {
				SetCategoriesIcon(true);
			}

			// Rows whose value is locked show the disabled icon the first time they are reached,
			// and play the glitch animation on every visit.
			if (CurrentContentArrows != null && !CurrentContentArrows.canChangeContentValue) {
				if (!CurrentContentArrows.showedGlitchOnce) {
					CurrentContentArrows.showedGlitchOnce = true;
					CurrentContentArrows.ShowDisabledIcon();
				}

				CurrentContentArrows.PlayGlitchAnimation();
			}

			// The cursor pitch falls as the index rises, from +4 semitones at index 0 to -6 at the
			// last index. For example, with 11 entries, index 5 gives 4 - 50/10 = -1 semitone. The
			// selector row uses a fixed +4 plus its category sound.
			if (changeIndexWithSound) {
				if (CurrentContentData.name == PauseContentName.CategorySelector) {
					PlayCategorySFX(CurrentCategory.modeName);
					scrConductor.PlayImmediatelyIgnoringTimeScale("sndPagerCursorMove", 1f, RDUtils.GetMixerGroup("PauseMenu"),
						RDUtils.PitchSemitonesToPercent(4f), 0f);
				} else {
					scrConductor.PlayImmediatelyIgnoringTimeScale("sndPagerCursorMove", 1f, RDUtils.GetMixerGroup("PauseMenu"), RDUtils.PitchSemitonesToPercent(4f - 10f * CurrentContentIndex / (contentsDataList.Count - 1)), 0f);
				}
			} else {
				changeIndexWithSound = true;
			}

			// Scroll target: 1 (top) while the index is 3 or less, 0 (bottom) once the index
			// reaches the active row count minus 3, and linear in between. For example, with 12
			// active rows the bottom starts at 9. Index 6 then gives num5 = 6 and num6 = 3, so the
			// value is 1 - 0.5 = 0.5.
			int lengthToStartScrolling = CurrentActiveContentsLength - 3;
			float num3 = 1f;
			if (CurrentContentIndex >= lengthToStartScrolling) {
				num3 = 0.0f;
			} else if (CurrentContentIndex > 3) {
				int num4 = 3;
				int num5 = lengthToStartScrolling - num4;
				int num6 = CurrentContentIndex - num4;
				num3 = 1f - num6 / (float)num5;
			}

			void ScrollbarValueCHanged(float x) {
				ScrollbarValue = x;
			}

			// Killing the earlier tween stops two tweens from writing the scrollbar at once.
			// SetUpdate(true) makes DOTween use unscaled time, so the scroll still animates while
			// the game is paused.
			scrollbarTween?.Kill();
			if (moveSelectorInstantly) {
				ScrollbarValue = num3;
			} else {
				scrollbarTween = DOTween.To(() => ScrollbarValue, ScrollbarValueCHanged, num3, 0.2f)
					.SetEase(Ease.OutExpo)
					.SetUpdate(true);
			}

			// Each index change repositions the highlight and refreshes the detail panel, but
			// button visibility and narration are only redone when the index really changed and
			// this mode is the one being shown.
			MoveSelectedContentRect(CurrentContentData.name, moveSelectorInstantly);
			PrepareDataToUpdateLevelDetail();
			if (lastIndex != CurrentContentIndex && parentPauseMenu.currentModeName == modeName) {
				CheckButtonsVisibility();
				SayCurrentContent(CurrentContentData, CurrentContentIndex + 1, contentsDataList.Count - hiddenContent);
			}
		}
	}
	/// <summary>
	/// Counts the rows that are active right now. With more than one category, it counts the
	/// current category container's children and adds one for the selector row, which sits outside
	/// that container. Scrolling, separators and the scroll target all depend on this count.
	/// </summary>
	public int CurrentActiveContentsLength {
		get {
			int num = 0;
			if (categories.Count > 1) {
				foreach (RectTransform item in CurrentCategory.container) {
					if (item.gameObject.activeSelf) {
						num++;
					}
				}

				num++;
			} else {
				foreach (RectTransform item2 in contentContainer) {
					if (item2.gameObject.activeSelf) {
						num++;
					}
				}
			}

			return num;
		}
	}
	private PauseMenuContentData CurrentContentData => contentsDataList[CurrentContentIndex];
	/// <summary>
	/// Null for rows that have no value arrows: plain buttons, mode changers and the selector.
	/// </summary>
	private PauseModeContentArrows CurrentContentArrows {
		get {
			if (!contentArrowsDict.ContainsKey(CurrentContentData.name)) {
				return null;
			}

			return contentArrowsDict[CurrentContentData.name];
		}
	}
	public Category CurrentCategory {
		get {
			return categories[currentCategoryIndex];
		}
		set {
			categories[currentCategoryIndex] = value;
		}
	}
	/// <summary>
	/// These three forward to the current category, so they point at different collections as soon
	/// as currentCategoryIndex changes.
	/// </summary>
	public List<PauseMenuContentData> contentsDataList => CurrentCategory.contentsDataList;
	public Dictionary<PauseContentName, GameObject> contentsDict => CurrentCategory.contentsDict;
	public Dictionary<PauseContentName, PauseModeContentArrows> contentArrowsDict => CurrentCategory.contentArrowsDict;
	private const string DogModeSound = "sndDogToy";
	private const float SelectedContentPressedDuration = 0.2f;
	/// <summary>
	/// Lets Show snap the highlight onto row 0 without a tween the first time the mode appears.
	/// </summary>
	private bool firstTimeBeingShown = true;
	[NonSerialized] public bool skipNarration;
	
	private PauseModeCategorySelector categorySelector;
	private List<GameObject> separators;
	private GameObject categorySelectorContainer;
	private int lastIndex;

	private void Awake() {
		firstTimeBeingShown = true;
	}

	private void Start() {
		changeIndexWithSound = true;
	}

	private void OnEnable() {
		CheckButtonsVisibility();
	}

	/// <summary>
	/// Recomputes hiddenContent from zero on every call. In Game and DogMode modes it only acts
	/// while a level is loaded. There, it shows skip, restart and quit according to the game's
	/// flags, and counts a hidden row only if that row exists.
	/// </summary>
	private void CheckButtonsVisibility() {
		hiddenContent = 0;
		switch (modeName) {
			case PauseModeName.Game:
			case PauseModeName.DogMode:
				if (game?.currentLevel != null) {
					skip?.SetActive(game.levelIsSkippable);
					if (!game.levelIsSkippable && skip != null) {
						hiddenContent++;
					}

					restart?.SetActive(game.levelIsRestartable);
					if (!game.levelIsRestartable && restart != null) {
						hiddenContent++;
					}

					quit?.SetActive(game.levelIsQuittable);
					if (!game.levelIsQuittable && quit != null) {
						hiddenContent++;
					}

					// The checkpoint row is shown only when the conductor's bar number is greater
					// than the final entry of checkpointBarsDesc. A null or empty array keeps it
					// hidden.
					var checkpoints = game.currentLevel.checkpointBarsDesc;
					bool flag = false;
					if (checkpoints != null && checkpoints.Length > 0) {
						flag = conductor.barNumber > checkpoints[checkpoints.Length - 1];
					}
					
					restartFromCheckpoint?.SetActive(flag);
					if (!flag && restartFromCheckpoint != null) {
						hiddenContent++;
					}
				}
				break;
			case PauseModeName.FirstTimeSetup:
				// With console window movement, both rows are hidden and counted twice. Otherwise
				// exactly one of the two rows is shown, chosen by the persisted first-time-setup
				// flag, so one row is counted.
				if (PauseMenuContentData.usesConsoleWindowMovement) {
					streamerMode?.SetActive(false);
					hiddenContent++;
					windowMovement?.SetActive(false);
					hiddenContent++;
				}
				else {
					bool forceFirstTimeSetup = !Persistence.GetForceFirstTimeSetup();
					streamerMode?.SetActive(forceFirstTimeSetup);
					windowMovement?.SetActive(!forceFirstTimeSetup);
					hiddenContent++;
				}

				break;
		}
	}

	/// <summary>
	/// Builds every row and category container for this mode, sizes them from the RectTransform
	/// width, and sets the title. It must run once before Show, navigation or selection.
	/// </summary>
	public void Initialize(PauseMenu mainPauseMenu, PauseMenuModeData modeData, PauseMenuData pauseMenuData) {
		separators = new List<GameObject>();
		textsKeysDict = new Dictionary<Text, string>();
		parentPauseMenu = mainPauseMenu;
		modeName = modeData.name;
		usesLevelDetail = modeData.useLevelDetail;
		gameObject.name = modeName.ToString();
		rectTransform = GetComponent<RectTransform>();
		modeWidth = rectTransform.sizeDelta.x;
		selectedContent.sizeDelta = new Vector2(modeWidth, ContentHeight);
		VerticalLayoutGroup component = separatorContainer.GetComponent<VerticalLayoutGroup>();
		// A top padding of 23 plus spacing of 23 with 1-pixel separators gives a 24-pixel pitch.
		// This puts each separator on the bottom edge of its row.
		component.padding.top = Mathf.FloorToInt(ContentHeight - 1f);
		component.spacing = 23f;
		categories = new List<Category>();
		List<PauseMenuContentData> modeContents = pauseMenuData.GetModeContents(modeName);
		string localizationKey = modeData.localizedText;
		// Categories mode: every ModeChanger entry becomes its own category, built from the target
		// mode's contents. All other entries form the default category. The same selector entry
		// object is placed first in every category's list.
		if (modeData.useCategories) {
			PauseMenuContentData item = new PauseMenuContentData {
				name = PauseContentName.CategorySelector
			};
			List<PauseMenuContentData> contentsDataList = new List<PauseMenuContentData> { item };
			List<PauseMenuContentData> list = new List<PauseMenuContentData>();
			foreach (PauseMenuContentData item2 in modeContents) {
				if (item2.valueType == PauseContentValueType.ModeChanger) {
					list.Add(item2);
				} else {
					contentsDataList.Add(item2);
				}
			}

			Category item3 = new Category(PauseModeName.DefaultCategory, modeData.defaultCategoryLocalizationKey, contentsDataList);
			categories.Add(item3);
			foreach (PauseMenuContentData item4 in list) {
				PauseModeName modeName = item4.targetMode;
				List<PauseMenuContentData> modeContents2 = pauseMenuData.GetModeContents(modeName);
				modeContents2.Insert(0, item);
				string empty = string.Empty;
				// Each ModeChanger target needs an entry in pauseMenuData.modes. If there is none,
				// Array.Find returns null and reading localizedText throws.
				PauseMenuModeData pauseMenuModeData = Array.Find(pauseMenuData.modes, (PauseMenuModeData mode) => mode.name == modeName);
				empty = pauseMenuModeData.localizedText;
				Category item5 = new Category(modeName, empty, modeContents2);
				categories.Add(item5);
			}

			// A single selector row instance is shared by all categories. It is added to each
			// category's contentsDict so MoveSelectedContentRect can find its position whichever
			// category is current.
			categorySelectorContainer = Instantiate(contentCategorySelectorPrefab, contentContainer);
			categorySelector = categorySelectorContainer.GetComponent<PauseModeCategorySelector>();
			categorySelector.Initialize(modeWidth, ContentHeight, this);
			foreach (Category category in categories) {
				RemoveSteamDeckOptions(category.contentsDataList);
				category.contentsDict.Add(PauseContentName.CategorySelector, categorySelectorContainer);
				// The default category shows the icon of this mode itself. Every other category
				// shows the icon of its own mode.
				var categoryModeName = category.modeName == PauseModeName.DefaultCategory ? modeName : category.modeName;
				var categoryModeNameIcon = new GameObject($"{categoryModeName} Icon",
					typeof(Image));
				categoryModeNameIcon.transform.SetParent(categorySelector.layoutRect, false);
				RectTransform orAddComponent = RDUtils.GetOrAddComponent<RectTransform>(categoryModeNameIcon);
				orAddComponent.sizeDelta = new Vector2(CategoryIconSize, CategoryIconSize);
				orAddComponent.anchoredPosition3D = orAddComponent.anchoredPosition3D.WithZ(0f);
				category.icon = categoryModeNameIcon.GetComponent<Image>();
				category.icon.sprite = Array.Find(pauseMenuData.modes, (PauseMenuModeData mode) => mode.name == categoryModeName).categoryIcon;
				category.icon.preserveAspect = true;
				category.iconShadow = categoryModeNameIcon.AddComponent<Shadow>();
				category.iconShadow.effectDistance = new Vector2(0, -1f);
				category.iconShadow.effectColor = Color.black.WithAlpha(0.2f);
				// Clicking an icon switches category without the cursor sound.
				void ModeContainerClicked() {
					changeIndexWithSound = false;
					ChangeCategory(category.modeName);
				}

				categoryModeNameIcon.AddComponent<Button>().onClick.AddListener(ModeContainerClicked);
			}

			// Holds one vertical-layout container per category. Every container starts offset one
			// width to the right. Its top padding of one row leaves the first slot for the shared
			// selector row.
			RectTransform orAddComponent2 = RDUtils.GetOrAddComponent<RectTransform>(new GameObject("Categories Container"));
			orAddComponent2.SetParent(contentContainer, false);
			orAddComponent2.anchoredPosition3D = orAddComponent2.anchoredPosition3D.WithZ(0f);
			orAddComponent2.sizeDelta = new Vector2(modeWidth, ContentHeight);
			foreach (Category category2 in categories) {
				GameObject modeContainer = new GameObject(category2.modeName + " Container", typeof(VerticalLayoutGroup));
				RectTransform orAddComponent3 = RDUtils.GetOrAddComponent<RectTransform>(modeContainer);
				category2.container = orAddComponent3;
				orAddComponent3.SetParent(orAddComponent2, false);
				orAddComponent3.anchorMax = Vector2.up;
				orAddComponent3.anchorMin = Vector2.up;
				orAddComponent3.pivot = Vector2.up;
				orAddComponent3.anchoredPosition3D = new Vector3(modeWidth, ContentHeight, 0f);
				orAddComponent3.sizeDelta = new Vector2(modeWidth, ContentHeight * category2.contentsDataList.Count);
				VerticalLayoutGroup component2 = modeContainer.GetComponent<VerticalLayoutGroup>();
				component2.padding.top = (int)ContentHeight;
				SetupCategory(category2.modeName, modeContainer.transform, category2.contentsDataList);
				// SetupCategory writes into CurrentCategory's dictionaries, so the index is
				// advanced in step with the loop while each category is built, then reset to 0
				// afterwards.
				currentCategoryIndex++;
			}

			currentCategoryIndex = 0;
			// Only the first category is slid to x = 0 and so becomes visible. The others stay one
			// width to the right until ChangeCategory brings them in.
			CurrentCategory.container.anchoredPosition = CurrentCategory.container.anchoredPosition.WithX(0f);
			localizationKey = CurrentCategory.localizationKey;
		} else {
			// Without categories there is a single category, and its rows are placed directly in
			// contentContainer.
			Category item6 = new Category(modeData.name, modeData.localizedText, modeContents);
			RemoveSteamDeckOptions(item6.contentsDataList);
			categories.Add(item6);
			SetupCategory(item6.modeName, contentContainer, modeContents);
		}

		CheckButtonsVisibility();
		textsKeysDict.Add(titleText, localizationKey);
		titleText.text = RDString.Get(localizationKey);
		CheckCJKText(titleText);
	}

	/// <summary>
	/// Called before any rows are built, so removed entries never get a row. Resolution, Fullscreen
	/// and VSync are dropped on a Steam Deck in Big Picture mode. ForceDesktopFeatureSet is kept
	/// only on a Steam Deck while the main menu scene is active.
	/// </summary>
	private static void RemoveSteamDeckOptions(List<PauseMenuContentData> data)
	{
		if (debugSettings.RunningOnSteamDeck && SteamIntegration.IsSteamInBigPictureMode && scnBase.isSteamDeck) {
			data.RemoveAll(contentData => contentData.name is PauseContentName.Resolution or PauseContentName.Fullscreen or PauseContentName.VSync);
		}

		if (!debugSettings.RunningOnSteamDeck || SceneManager.GetActiveScene().name != "scnMenu") {
			data.RemoveAll(contentData => contentData.name is PauseContentName.ForceDesktopFeatureSet);
		}
	}

	/// <summary>
	/// Creates one clickable row per entry, skipping the selector entry. Each row is registered in
	/// CurrentCategory's dictionaries, so the caller must point currentCategoryIndex at the target
	/// category first. Names that repeat within a category, or Texts that are already registered,
	/// make Dictionary.Add throw.
	/// </summary>
	private void SetupCategory(PauseModeName categoryName, Transform categoryContainer, List<PauseMenuContentData> modeContentsData) {
		int num = 0;
		foreach (PauseMenuContentData contentData in modeContentsData) {
			if (contentData.name == PauseContentName.CategorySelector) {
				continue;
			}

			GameObject gameObject = Instantiate(contentPrefab, categoryContainer);
			gameObject.name = contentData.name.ToString();
			RectTransform component = gameObject.GetComponent<RectTransform>();
			component.sizeDelta = new Vector2(modeWidth, ContentHeight);
			CurrentCategory.contentsDict.Add(contentData.name, gameObject);
			Text componentInChildren = gameObject.GetComponentInChildren<Text>();
			RectTransform textRectTransform = componentInChildren.GetComponent<RectTransform>();
			string text = "pauseMenu." + contentData.name;
			textsKeysDict.Add(componentInChildren, text);
			componentInChildren.text = RDString.Get(text);
			CheckCJKText(componentInChildren);
			float contentHeight = ContentHeight;
			// Text width starts at the row width minus 4 and shrinks for a leading icon and for
			// trailing controls. For example, with width 200, a 10-pixel icon and value arrows:
			// 196 - 13 - 61 = 122 wide, starting at x = 3 + 13 = 16.
			Vector2 vector = new Vector2(modeWidth - 4f, contentHeight);
			float x = 3f;
			if (contentData.icon != null) {
				GameObject gameObject2 = new GameObject("Icon Parent", typeof(RectTransform));
				gameObject2.transform.SetParent(component, false);
				gameObject2.transform.SetAsFirstSibling();
				gameObject2.layer = 16;
				RectTransform component2 = gameObject2.GetComponent<RectTransform>();
				component2.sizeDelta = new Vector2(contentData.iconSize, ContentHeight);
				component2.anchorMin = new Vector2(0f, 0.5f);
				component2.anchorMax = new Vector2(0f, 0.5f);
				component2.pivot = new Vector2(0f, 0.5f);
				component2.AnchorPosX(3f);
				GameObject gameObject3 = new GameObject("Icon", typeof(Image), typeof(Shadow));
				gameObject3.transform.SetParent(gameObject2.transform, false);
				gameObject3.layer = 16;
				Image component3 = gameObject3.GetComponent<Image>();
				Shadow component4 = gameObject3.GetComponent<Shadow>();
				component3.preserveAspect = true;
				component3.raycastTarget = false;
				component3.sprite = contentData.icon;
				component3.color = Color.black;
				component3.rectTransform.localScale = Vector3.one;
				component3.rectTransform.sizeDelta = new Vector2(contentData.iconSize, contentData.iconSize);
				component3.rectTransform.localPosition = Vector3.one;
				component3.rectTransform.anchoredPosition = Vector2.zero;
				component4.effectColor = new Color(0f, 0f, 0f, 0.17f);
				component4.effectDistance = new Vector2(0f, -1f);
				vector.x -= contentData.iconSize + 3f;
				x += contentData.iconSize + 3f;
			}

			// The clear Image gives the Button a graphic that receives pointer clicks without
			// drawing anything.
			gameObject.AddComponent<Image>().color = Color.clear;
			Button button = gameObject.AddComponent<Button>();
			// Keeps the rows that CheckButtonsVisibility toggles. If several categories contain
			// the same kind of row, the last one built is the one kept.
			switch (contentData.name) {
				case PauseContentName.Skip:
				case PauseContentName.Dog_Skip:
					skip = gameObject;
					break;
				case PauseContentName.Restart:
				case PauseContentName.Dog_Restart:
					restart = gameObject;
					break;
				case PauseContentName.Quit:
				case PauseContentName.Dog_Quit:
					quit = gameObject;
					break;
				case PauseContentName.RestartFromCheckpoint:
					restartFromCheckpoint = gameObject;
					break;
				case PauseContentName.WindowMovement:
					windowMovement = gameObject;
					break;
				case PauseContentName.StreamerMode:
					streamerMode = gameObject;
					break;
			}

			// A click is ignored while inputs are locked. Otherwise it selects the row by name and
			// activates it at once, without the cursor sound.
			void ContentClicked() {
				if (PauseMenu.inputsLocked) {
					return;
				}

				changeIndexWithSound = false;
				SelectFirstContentWithName(contentData.name);
			}

			button.onClick.AddListener(ContentClicked);
			switch (contentData.valueType) {
				// Mode changers get a small arrow sprite at the right edge, and the text loses 8
				// pixels of width.
				case PauseContentValueType.ModeChanger:
					GameObject gameObject4 = new GameObject("ModeArrowContainer", typeof(RectTransform));
					gameObject4.transform.SetParent(component, false);
					RectTransform component7 = gameObject4.GetComponent<RectTransform>();
					component7.localScale = Vector3.one;
					component7.anchoredPosition = Vector2.zero;
					component7.sizeDelta = new Vector2(modeWidth, ContentHeight);
					GameObject gameObject5 = new GameObject("Arrow", typeof(Image), typeof(Shadow));
					gameObject5.transform.SetParent(gameObject4.transform, false);
					gameObject5.layer = 16;
					RectTransform rectTransform = (RectTransform)gameObject5.transform;
					rectTransform.localScale = Vector3.one;
					rectTransform.sizeDelta = new Vector2(7f, 7f);
					rectTransform.anchorMin = new Vector2(0f, 0.5f);
					rectTransform.anchorMax = new Vector2(0f, 0.5f);
					rectTransform.pivot = new Vector2(0f, 0.5f);
					rectTransform.anchoredPosition = new Vector2(modeWidth - 8f, 0.5f);
					Image component8 = gameObject5.GetComponent<Image>();
					component8.preserveAspect = true;
					component8.raycastTarget = false;
					Sprite sprite2 = modeChangerArrow;
					component8.sprite = sprite2;
					component8.color = Color.black;
					Shadow component9 = gameObject5.GetComponent<Shadow>();
					component9.effectColor = new Color(0f, 0f, 0f, 0.17f);
					component9.effectDistance = new Vector2(0f, -1f);
					vector.x -= 8f;
					break;
				case PauseContentValueType.None:
					break;
				// Every other value type gets the arrows widget, 60 pixels wide and placed 61
				// pixels from the right. Resolution and Fullscreen are locked while the game uses
				// a RealWindowChoreographer. The disabled icon is the first child of the value
				// text.
				default:
					GameObject arrowsGameObject = Instantiate(contentArrowsPrefab, component);
					RectTransform arrowsRectTransform = arrowsGameObject.GetComponent<RectTransform>();
					arrowsRectTransform.sizeDelta = new Vector2(60f, ContentHeight);
					arrowsRectTransform.AnchorPosX(modeWidth - 61f);
					PauseModeContentArrows pauseModeContentArrow = arrowsGameObject.GetComponentInChildren<PauseModeContentArrows>();
					RectTransform rectTransform2 = pauseModeContentArrow.valueText.GetComponent<RectTransform>();
					bool flag = contentData.name is PauseContentName.Resolution or PauseContentName.Fullscreen && game != null && game.windowChoreographer is RealWindowChoreographer;
					pauseModeContentArrow.canChangeContentValue = !flag;
					pauseModeContentArrow.disabledImage = rectTransform2.GetChild(0).gameObject;
					pauseModeContentArrow.disabledImage.SetActive(false);
					pauseModeContentArrow.Initialize(this, contentData);
					CurrentCategory.contentArrowsDict.Add(contentData.name, pauseModeContentArrow);
					vector.x -= 61f;
					// A locked row never gets arrow input, so its value is filled in once here.
					if (!pauseModeContentArrow.canChangeContentValue) {
						pauseModeContentArrow.UpdateValue();
					}

					break;
			}

			textRectTransform.sizeDelta = vector;
			textRectTransform.AnchorPosX(x);
			// Forcing a canvas update makes cachedTextGenerator report the line count at the new
			// width before the line spacing is chosen.
			Canvas.ForceUpdateCanvases();
			componentInChildren.lineSpacing = GetLineSpacing(componentInChildren);
			// Separators are shared by all categories. A new one is created only when this
			// category has more rows than any category built before, so the final count matches
			// the largest category.
			if (num >= separators.Count) {
				GameObject gameObject6 = Instantiate(separatorPrefab, separatorContainer, false);
				gameObject6.GetComponent<RectTransform>().sizeDelta = new Vector2(modeWidth, 1f);
				separators.Add(gameObject6);
			}

			num++;
		}
	}
	
	/// <summary>
	/// Text that wraps to four or more lines is tightened to 0.8 line spacing. Anything shorter
	/// keeps normal spacing.
	/// </summary>
	private float GetLineSpacing(Text text) { return text.cachedTextGenerator.lineCount >= 4 ? 0.8f : 1f; }
	/// <summary>
	/// Refreshes all localized text and arrow values, then slides the mode in from the right, or
	/// from the left when isReversed is set, unless moveWithinOneFrame asks for a snap. It then
	/// sets up separators, scrolling, the level detail panel and narration for the current row.
	/// </summary>
	public void Show(bool moveWithinOneFrame = false, bool isReversed = false) {
		foreach (KeyValuePair<Text, string> item in textsKeysDict) {
			Text key = item.Key;
			if (key == titleText) {
				key.text = RDString.Get(CurrentCategory.localizationKey);
			} else {
				key.text = RDString.Get(item.Value);
			}

			key.lineSpacing = GetLineSpacing(key);
			CheckCJKText(key);
		}

		// Editable rows reread their stored values. Locked rows have their glitch sprites turned
		// off so no earlier animation stays visible.
		foreach (KeyValuePair<PauseContentName, PauseModeContentArrows> item2 in contentArrowsDict) {
			if (item2.Value.canChangeContentValue) {
				item2.Value.UpdateValue();
			} else {
				foreach (SpriteAnimation glitch in item2.Value.glitches) {
					glitch.gameObject.SetActive(false);
				}
			}
		}

		// The first time the mode is shown, the highlight is placed on row 0 at once instead of
		// tweened. It is skipped while the GameObject is inactive.
		if (firstTimeBeingShown && gameObject.activeSelf) {
			PauseContentName contentName = contentsDataList[0].name;
			MoveSelectedContentRect(contentName, true);
			firstTimeBeingShown = false;
		}

		if (moveWithinOneFrame) {
			rectTransform.anchoredPosition = Vector2.zero;
		} else {
			float x = isReversed ? modeWidth * -1f : modeWidth;
			rectTransform.anchoredPosition = new Vector2(x, 0f);
			rectTransform.DOKill();
			rectTransform.DOAnchorPosX(0f, ChangeModeAnimationDuration).SetEase(ChangeModeAnimationEase).SetUpdate(true);
		}

		// Turns on the first N separators, where N is the active row count, and turns off the
		// rest.
		int num = CurrentActiveContentsLength;
		foreach (Transform item2 in separatorContainer) {
			bool flag = num > 0;
			item2.gameObject.SetActive(flag);
			num--;
		}

		CheckScrollingFunctionality();
		PauseMenuModeData modeByName = parentPauseMenu.pauseMenuData.GetModeByName(modeName);
		bool flag2 = true;
		// The second argument to ShowAnimated is false only when this mode uses level detail and
		// is the parent's first mode.
		if (modeByName.useLevelDetail && modeName == parentPauseMenu.firstModeName) {
			flag2 = false;
		}

		bool instantHide = false;
		parentPauseMenu.ShowAnimated(usesLevelDetail, flag2, instantHide);
		PrepareDataToUpdateLevelDetail();
		CheckButtonsVisibility();
		SayCurrentContent(CurrentContentData, CurrentContentIndex + 1, contentsDataList.Count - hiddenContent);
	}
	
	/// <summary>
	/// Builds the detail key from the current row's name. For example, Back under main-menu
	/// settings gives "pauseMenu.levelDetail.backMainMenu". Other rows append their enum name. It
	/// does nothing unless this mode uses level detail and is the mode being shown.
	/// </summary>
	private void PrepareDataToUpdateLevelDetail() {
		if (usesLevelDetail && parentPauseMenu.currentModeName == modeName) {
			string localizationKeySetting = "pauseMenu.levelDetail.";
			if (CurrentContentData.name == PauseContentName.Back) {
				localizationKeySetting += parentPauseMenu.firstModeName == PauseModeName.MainMenuSettings ? "backMainMenu" : "backPauseMenu";
			}
			else if (CurrentContentData.name == PauseContentName.WindowMovement) {
				localizationKeySetting += PauseMenuContentData.usesConsoleWindowMovement ? "WindowMovementConsole" : "WindowMovement";
			}
			else {
				localizationKeySetting += CurrentContentData.name;
			}

			string settingDetailValue = parentPauseMenu.GetSettingDetailValue(CurrentContentData, CurrentContentArrows);
			parentPauseMenu.UpdateLevelDetail(RDString.Get(localizationKeySetting), settingDetailValue, CurrentContentData.needsConfirmation);
		}
	}
	
	/// <summary>
	/// Scrolling turns on only with more than 5 active rows. The scroll area is then the row count
	/// times 24 pixels high. The handle size is the visible height (mode height minus 72) over that
	/// height. For example, 10 rows in a 192-pixel mode gives 120 / 240 = 0.5.
	/// </summary>
	private void CheckScrollingFunctionality() {
		bool flag = CurrentActiveContentsLength > 5;
		scrollRect.enabled = flag;
		verticalScrollbar.gameObject.SetActive(flag);
		// Moving the scrollbar to the last sibling draws it above the rows.
		verticalScrollbar.transform.SetAsLastSibling();
		if (!flag) {
			return;
		}

		float y = CurrentActiveContentsLength * ContentHeight;
		scrollRectContainer.sizeDelta = scrollRectContainer.sizeDelta.WithY(y);
		float num = 72f;
		verticalScrollbar.size = (rectTransform.sizeDelta.y - num) / y;
	}
	
	/// <summary>
	/// Slides the mode out, to the left by default or to the right when reversed. A reversed hide
	/// also resets the highlight and index to row 0 silently once the slide finishes, so the mode
	/// reopens at the top.
	/// </summary>
	public void Hide(bool isReversed = false)
	{
		float x = isReversed ? modeWidth : modeWidth * -1f;
		rectTransform.DOKill();
		rectTransform.DOAnchorPosX(x, ChangeModeAnimationDuration).SetEase(ChangeModeAnimationEase).SetUpdate(true).OnComplete(() =>
			{
				if (isReversed) {
					PauseContentName contentName = contentsDataList[0].name;
					MoveSelectedContentRect(contentName, true);

					changeIndexWithSound = false;
					CurrentContentIndex = 0;
				}
			});
	}

	/// <summary>
	/// Aligns the highlight with the named row's y position, either at once or with a 0.2-second
	/// tween. The name must be in the current category's contentsDict, or the lookup throws.
	/// </summary>
	public void MoveSelectedContentRect(PauseContentName selectedContentName, bool moveWithinOneFrame) {
		float y = contentsDict[selectedContentName].GetComponent<RectTransform>().anchoredPosition.y;
		if (moveWithinOneFrame) {
			selectedContent.anchoredPosition = new Vector2(0f, y);
			moveSelectorInstantly = false;
		} else {
			selectedContent.DOKill();
			selectedContent.DOAnchorPosY(y, 0.2f).SetEase(Ease.OutExpo).SetUpdate(true);
		}
	}
	
	/// <summary>
	/// Runs the action for the current row. It returns at once for the selector row and for value
	/// rows that don't need confirmation, since those rows apply their value when it changes.
	/// Because &amp;&amp; binds tighter than ||, the three value-type tests form one condition.
	/// </summary>
	public IEnumerator SelectContent(int forceIndex = -1) {
		if (CurrentContentData.name == PauseContentName.CategorySelector ||
		    CurrentContentData.valueType != PauseContentValueType.ModeChanger &&
		    CurrentContentData.valueType != PauseContentValueType.None &&
		    !CurrentContentData.needsConfirmation)
			yield break;

		if (CurrentContentArrows != null && !CurrentContentArrows.canChangeContentValue) {
			CurrentContentArrows.PlayGlitchAnimation();
			yield break;
		}
		// Input stays locked until the end of the coroutine. It is unlocked only if the menu is
		// still shown, not going to a scene and still enabled, so restart, skip and quit leave it
		// locked.
		PauseMenu.inputsLocked = true;
		moveSelectorInstantly = false;
		// A forced index snaps the highlight straight onto the pressed row before it flashes.
		if (forceIndex >= 0) {
			moveSelectorInstantly = true;
			CurrentContentIndex = forceIndex;
		}

		selectedContentImage.color = selectedContentPressedColor;
		selectedContentImage.DOKill();
		selectedContentImage.DOColor(selectedContentDefaultColor, 0.2f).SetEase(Ease.InQuad).SetUpdate(true);
		// In the sound glossary only Back plays the button sound, because the other rows play
		// their own preview. In dog mode the Settings row plays the dog toy sound instead.
		if (modeName != PauseModeName.SoundGlossary || CurrentContentData.name == PauseContentName.Back) {
			scrConductor.PlayImmediatelyIgnoringTimeScale(parentPauseMenu.dogMode && CurrentContentData.name == PauseContentName.Dog_Settings ? DogModeSound : "sndPagerButton", 1f, RDUtils.GetMixerGroup("PauseMenu"));
		}

		// The name is read before the 0.2-second real-time wait, which matches the highlight fade,
		// and the switch below uses that saved name.
		PauseContentName currentContentName = CurrentContentData.name;
		yield return new WaitForSecondsRealtime(0.2f);
		switch (currentContentName) {
			// Continue resumes the game if there is one, otherwise closes the level select menu.
			// If neither exists, it only hides this mode.
			case PauseContentName.Continue:
			case PauseContentName.Dog_Continue:
				if (game != null) {
					game.TogglePauseGame();
				}
				else if (parentPauseMenu.levelSelect != null) {
					parentPauseMenu.levelSelect.HidePauseMenu();
				}
				else {
					Hide();
				}

				break;
			case PauseContentName.Restart:
			case PauseContentName.Dog_Restart:
			case PauseContentName.RestartFromCheckpoint:
				parentPauseMenu.enabled = false;
				bool forceCheckpointRestart = currentContentName == PauseContentName.RestartFromCheckpoint;
				game.Restart(forceCheckpointRestart);
				break;
			case PauseContentName.Skip:
			case PauseContentName.Dog_Skip:
				parentPauseMenu.enabled = false;
				game.WinLevel();
				break;
			case PauseContentName.Settings:
			case PauseContentName.Dog_Settings:
				// Mode changes are yielded, so this coroutine resumes, and input unlocks, only
				// after the parent finishes the change.
				yield return parentPauseMenu.ChangeMode(PauseModeName.GameSettings);
				break;
			case PauseContentName.Quit:
			case PauseContentName.Dog_Quit:
				parentPauseMenu.enabled = false;
				if (game != null) {
					game.Quit();
				}
				else if (parentPauseMenu.levelSelect != null) {
					parentPauseMenu.levelSelect.StopAllAmbiences();
					parentPauseMenu.levelSelect.MusicFadeOut();
					DoSceneChange(()=> parentPauseMenu.GoToScene("scnMenu"));
				}

				break;
			case PauseContentName.Back:
				PauseMenuAudioPreview.StopPreviewAudio();
				// Back with no earlier mode closes the whole pause menu. Otherwise it returns to
				// lastModeName with the reversed animation.
				if (lastModeName == PauseModeName.none) {
					parentPauseMenu.Hide();
				} else {
					yield return parentPauseMenu.ChangeMode(lastModeName, true);
				}
				break;
			case PauseContentName.StartGame:
				skipNarration = true;
				Narration.LoadNarration();
				parentPauseMenu.Hide();
				break;
			case PauseContentName.GeneralSettings:
				// The general settings page differs between level select (no game) and a running
				// game.
				PauseModeName targetModeName = (game == null) ? PauseModeName.LevelSelectGeneralSettings : PauseModeName.GameGeneralSettings;
				yield return parentPauseMenu.ChangeMode(targetModeName);
				break;
			case PauseContentName.AccessibilitySettings:
				yield return parentPauseMenu.ChangeMode(PauseModeName.AccessibilitySettings);
				break;
			case PauseContentName.AudioSettings:
				yield return parentPauseMenu.ChangeMode(PauseModeName.AudioSettings);
				break;
			case PauseContentName.AdvancedAudioSettings:
				PauseMenuAudioPreview.StopPreviewAudio();
				yield return parentPauseMenu.ChangeMode(PauseModeName.AdvancedAudioSettings);
				break;
			case PauseContentName.AdvancedSettings:
				yield return parentPauseMenu.ChangeMode(PauseModeName.AdvancedSettings);
				break;
			case PauseContentName.NarrationSettings:
				yield return parentPauseMenu.ChangeMode(PauseModeName.NarrationSettings);
				break;
			case PauseContentName.SoundGlossary:
				yield return parentPauseMenu.ChangeMode(PauseModeName.SoundGlossary);
				break;
			case PauseContentName.Narration:
				Persistence.SetNarration(CurrentContentData.CurrentBoolValue);
				Narration.LoadNarration(true);
				break;
			case PauseContentName.NarrationDelayed:
				Persistence.SetNarration(CurrentContentData.CurrentBoolValue);
				Narration.PlayNarrationFeedback(CurrentContentData.CurrentBoolValue);
				break;
			case PauseContentName.ForceSAPINarration:
				Persistence.SetForceSAPINarration(CurrentContentData.CurrentBoolValue);
				Narration.ToggleSAPI(CurrentContentData.CurrentBoolValue);
				break;
			// Restores defaults for the page being shown. The narration branch tests the mode
			// itself, while the other branches test the current category, since those pages appear
			// as categories. Each branch writes the defaults, then refreshes only the arrows of
			// the settings it reset.
			case PauseContentName.RestoreDefaultSettings:
				RDBaseDllDummy.printem($"menu mode name: {modeName}, category name: {CurrentCategory.modeName}");
				if (modeName == PauseModeName.NarrationSettings) {
					Persistence.SetNarration(true);
					Persistence.SetSpeechRate(0);
					Persistence.SetSpeechVolume(11);
					Persistence.SetNarrateSubtitles(true);
					Persistence.SetNarrateDescriptions(true);
					Persistence.SetLevelSelectReportPosition(ReportPosition.Once);
					Persistence.SetOtherMenusReportPosition(ReportPosition.Once);
					Persistence.SetForceNarrateCustomLevels(false);
					Persistence.SetForceSAPINarration(false);
					foreach (KeyValuePair<PauseContentName, PauseModeContentArrows> keyValuePair in contentArrowsDict) {
						PauseModeContentArrows value2 = keyValuePair.Value;
						if (value2.contentData.name == PauseContentName.Narration ||
						    value2.contentData.name == PauseContentName.SpeechRate ||
						    value2.contentData.name == PauseContentName.SpeechVolume ||
						    value2.contentData.name == PauseContentName.NarrateSubtitles ||
						    value2.contentData.name == PauseContentName.NarrateDescriptions ||
						    value2.contentData.name == PauseContentName.LevelSelectReportPosition ||
						    value2.contentData.name == PauseContentName.OtherMenusReportPosition ||
						    value2.contentData.name == PauseContentName.ForceNarrateCustomLevels||
						    value2.contentData.name == PauseContentName.ForceSAPINarration)
							value2.UpdateValue();
					}

					Narration.LoadNarration(true);
					Narration.ToggleSAPI(false);
					parentPauseMenu.PlayStaticAnimation();
				}
				else if (CurrentCategory.modeName == PauseModeName.AudioSettings) {
					PauseMenuAudioPreview.StopPreviewAudio();
					Persistence.SetGlobalVolume(7);
					Persistence.SetMusicVolume(10);
					Persistence.SetGameplayVolume(10);
					Persistence.SetInterfaceVolume(10);
					Persistence.SetDialogueVolume(10);
					Persistence.SetAmbienceVolume(7);
					Persistence.SetBeatsoundsVolume(10);
					Persistence.SetHitsoundsVolume(10);
					Persistence.SetCountingVoiceVolume(10);
					Persistence.SetCuesoundsVolume(10);
					Persistence.SetFeedbackVolume(10);
					scrGameManager.LoadSavedVolumes();
					Persistence.SetMuteInBackground(false);
					scrConductor.LoadSavedAudioSettings();
					foreach (KeyValuePair<PauseContentName, PauseModeContentArrows> keyValuePair2 in contentArrowsDict) {
						PauseModeContentArrows value3 = keyValuePair2.Value;
						if (value3.contentData.name == PauseContentName.Volume ||
						    value3.contentData.name == PauseContentName.MusicVolume ||
						    value3.contentData.name == PauseContentName.GameplayVolume ||
						    value3.contentData.name == PauseContentName.InterfaceVolume ||
						    value3.contentData.name == PauseContentName.DialogueVolume ||
						    value3.contentData.name == PauseContentName.AmbienceVolume ||
						    value3.contentData.name == PauseContentName.BeatsoundsVolume ||
						    value3.contentData.name == PauseContentName.HitsoundsVolume ||
						    value3.contentData.name == PauseContentName.CountingVoiceVolume ||
						    value3.contentData.name == PauseContentName.CuesoundsVolume ||
						    value3.contentData.name == PauseContentName.FeedbackVolume ||
						    value3.contentData.name == PauseContentName.MuteInBackground)
							value3.UpdateValue();
					}

					parentPauseMenu.PlayStaticAnimation();
				}
				else if (CurrentCategory.modeName == PauseModeName.AdvancedAudioSettings) {
					PauseMenuAudioPreview.StopPreviewAudio();
					Persistence.SetPanningStrength(100);
					Persistence.SetPanningStrength2P(80);
					Persistence.SetPanningInvert(false);
					Persistence.SetBeatsoundPitchVariance(5);
					Persistence.SetBeatsoundPitchMode(false);
					scrConductor.LoadSavedAudioSettings();
					foreach (KeyValuePair<PauseContentName, PauseModeContentArrows> keyValuePair3 in contentArrowsDict) {
						PauseModeContentArrows value4 = keyValuePair3.Value;
						if (value4.contentData.name == PauseContentName.PanningStrength ||
						    value4.contentData.name == PauseContentName.PanningStrength2P ||
						    value4.contentData.name == PauseContentName.PanningInvert ||
						    value4.contentData.name == PauseContentName.BeatsoundPitchVariance ||
						    value4.contentData.name == PauseContentName.BeatsoundPitchMode)
							value4.UpdateValue();
					}

					parentPauseMenu.PlayStaticAnimation();
				}
				else if (CurrentCategory.modeName == PauseModeName.AccessibilitySettings) {
					// ReloadFonts(false) also stores reduced pixel font usage as false. Outside
					// first-time setup, it then reloads the scene.
					Persistence.SetExtraDifficultyOptions(false);
					Persistence.SetWindowMovement(WindowMovement.Full);
					Persistence.SetAudibleSkipBeats(false);
					Persistence.SetFlashIntensity(100);
					Persistence.SetBackgroundDimming(0);
					foreach (KeyValuePair<PauseContentName, PauseModeContentArrows> keyValuePair4 in contentArrowsDict) {
						PauseModeContentArrows value5 = keyValuePair4.Value;
						if (value5.contentData.name == PauseContentName.EnableExtraDifficultyOptions ||
						    value5.contentData.name == PauseContentName.WindowMovement ||
						    value5.contentData.name == PauseContentName.ReducePixelFontUsage ||
						    value5.contentData.name == PauseContentName.AudibleSkipBeats ||
						    value5.contentData.name == PauseContentName.FlashIntensity||
						    value5.contentData.name == PauseContentName.BackgroundDimming)
							value5.UpdateValue();
					}

					parentPauseMenu.PlayStaticAnimation(1f);
					ReloadFonts(false);
				}

				break;
			case PauseContentName.ResetCalibrationDialogue:
				Persistence.SetDidCalibration(false);
				break;
			// Fullscreen reads the resolution scale from the Resolution row, so both rows must be
			// in the same category or the lookup throws. The one-frame yield lets the new screen
			// mode take effect before every arrow value is refreshed.
			case PauseContentName.Fullscreen:
				int currentResolutionScale = contentArrowsDict[PauseContentName.Resolution].contentData.CurrentResolutionScale;
				FullScreenMode mode = CurrentContentData.CurrentBoolValue ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
				scrVfxControl.SetResolutionWithScale(currentResolutionScale, mode);
				yield return null;

				foreach (KeyValuePair<PauseContentName, PauseModeContentArrows> keyValuePair in contentArrowsDict) {
					keyValuePair.Value.UpdateValue();
				}

				break;
			case PauseContentName.Resolution:
				scrVfxControl.SetResolutionWithScale(CurrentContentData.CurrentResolutionScale, Screen.fullScreenMode);
				break;
			// Tells calibration which scene to return to, based on the kind of scene that is
			// running now.
			case PauseContentName.CalibrationScreen:
				if (scnCurrent is scnLevelSelect) {
					scnCalibration.nextSceneName = "scnLevelSelect";
				}
				else if (scnCurrent is scnGame) {
					scnCalibration.nextSceneName = "scnGame";
				}
				else if (scnCurrent is scnMenu) {
					scnCalibration.nextSceneName = "scnMenu";
				}

				Debug.Log("Next scene to go to after Calibration: " + scnCalibration.nextSceneName);
				DoSceneChange(() => scnBase.GoToCalibration());
				break;
			// The language is switched only when the chosen one differs from the stored one. After
			// that, the menu and the scene are re-localized.
			case PauseContentName.Language:
				if (CurrentContentData.CurrentLanguage != Persistence.GetLanguage()) {
					RDString.ChangeLanguage(CurrentContentData.CurrentLanguage, false);
					parentPauseMenu.UpdateCurrentMode();
					scnBase.instance.Localize();
				}
				break;
			// Both font rows reload fonts only when the chosen value differs from the stored one.
			case PauseContentName.ReducePixelFontUsage:
				bool reducedPixelFontUsage = CurrentContentData.CurrentBoolValue;
				if (CurrentContentData.CurrentBoolValue != Persistence.GetReducePixelFontUsage()) {
					ReloadFonts(reducedPixelFontUsage);
				}
				break;
			case PauseContentName.InstantReducePixelFontUsage:
				bool reducedPixelFontUsage2 = CurrentContentData.CurrentBoolValue;
				if (reducedPixelFontUsage2 != Persistence.GetReducePixelFontUsage()) {
					ReloadFonts(reducedPixelFontUsage2);
				}
				break;
			// The accessibility scope is saved and written to disk only when it changes.
			case PauseContentName.AccessibilityScope:
				AccessibilityScope accessibilityScope = CurrentContentData.currentAccessibilityScopeValue;
				if (accessibilityScope != Persistence.GetAccessibilityScope()) {
					Persistence.SetAccessibilityScope(accessibilityScope);
					Persistence.generalPrefs.Save();
				}
				break;
			// Changing the feature set stores the new value and then returns to the main menu
			// scene.
			case PauseContentName.ForceDesktopFeatureSet:
				if (CurrentContentData.CurrentBoolValue != Persistence.GetForceDesktopFeatureSet()) {
					Persistence.SetForceDesktopFeatureSet(CurrentContentData.CurrentBoolValue);
					DoSceneChange(() => scnBase.GoToScene("scnMenu"));
				}
				break;
			case PauseContentName.ReenterFirstTimeSetup:
				ReenterFirstTimeSetup();
				break;
			case PauseContentName.HeartExplosionsGlossary:
			case PauseContentName.RowInfoCuesGlossary:
			case PauseContentName.BeatsoundsGlossary:
			case PauseContentName.HitsoundsGlossary:
			case PauseContentName.HeartCracksGlossary:
			case PauseContentName.ClassicCuesGlossary:
			case PauseContentName.OneshotCuesGlossary:
				PauseMenuAudioPreview.PlayPreviewAudio(currentContentName, CurrentContentData.CurrentStringValue);
				break;
			default:
				Debug.Log($"The content {CurrentContentData.name} was not found inside the pause mode {modeName}");
				break;
		}

		// See the input lock above: actions that disabled the menu or started a scene change keep
		// input locked.
		if (parentPauseMenu.showing && !parentPauseMenu.goingToScene && parentPauseMenu.enabled) {
			PauseMenu.inputsLocked = false;
		}
	}

	/// <summary>
	/// Outside first-time setup, the font change is stored and the editor or the main menu scene is
	/// reloaded, passing through the editor's save check when the editor is open. During first-time
	/// setup, it is applied in place and the menu is re-localized.
	/// </summary>
	private void ReloadFonts(bool reducedPixelFontUsage) {
		if (parentPauseMenu.currentModeName != PauseModeName.FirstTimeSetup) {
			DoSceneChange(() => {
				Persistence.SetReducePixelFontUsage(reducedPixelFontUsage);
				RDString.UpdateFontPack();
				scrVfxControl.CheckForWindowDanceChanges();
				parentPauseMenu.GoToScene(currentSceneName == "scnEditor" ? "scnEditor" : "scnMenu");
			});
		} else {
			Persistence.SetReducePixelFontUsage(reducedPixelFontUsage);
			RDString.UpdateFontPack();
			scrVfxControl.CheckForWindowDanceChanges();
			parentPauseMenu.UpdateCurrentMode();
			scnBase.instance.Localize();
		}
	}

	/// <summary>
	/// Sets the first-time-setup flag and goes to the logo scene, passing through the editor's save
	/// check when the editor is open.
	/// </summary>
	private void ReenterFirstTimeSetup() {
		DoSceneChange(() => {
			Persistence.SetForceFirstTimeSetup(true);
			RDString.UpdateFontPack();
			scrVfxControl.CheckForWindowDanceChanges();
			parentPauseMenu.GoToScene("scnLogo");
		});
	}

	/// <summary>
	/// Horizontal input goes to the row's arrows first. On the selector row it cycles categories
	/// with wrapping. For example, with 4 categories, index 3 plus 1 gives 0 and index 0 minus 1
	/// gives 3.
	/// </summary>
	public void ChangeContentValue(int direction, bool finerChange) {
		if (CurrentContentArrows != null) {
			CurrentContentArrows.ChangeContentValue(direction, finerChange);
			return;
		}

		if (CurrentContentData.name == PauseContentName.CategorySelector) {
			int index = (currentCategoryIndex + direction >= categories.Count) ? 0 :
				(currentCategoryIndex + direction < 0) ? categories.Count - 1 : 
				currentCategoryIndex + direction;
			ChangeCategory(categories[index].modeName);
		}
	}

	/// <summary>
	/// Switches category with a slide and does nothing if the target is already current. The old
	/// container slides off toward the side opposite the target, and the new one slides in from the
	/// target's side.
	/// </summary>
	private void ChangeCategory(PauseModeName categoryName) {
		if (CurrentCategory.modeName == categoryName) {
			return;
		}
		changeIndexWithSound = false;
		// Subtracting the index from itself assigns 0 through the setter while the old category is
		// still current. This moves the highlight to the shared selector row silently.
		CurrentContentIndex -= CurrentContentIndex;
		int num = categories.FindIndex((Category c) => c.modeName == categoryName);
		int num2 = num > currentCategoryIndex ? 1 : -1;
		CurrentCategory.container.DOKill();
		CurrentCategory.container.DOAnchorPosX(rectTransform.sizeDelta.x * num2 * -1f, ChangeModeAnimationDuration).SetEase(ChangeModeAnimationEase).SetUpdate(true);
		currentCategoryIndex = num;
		PlayCategorySFX(CurrentCategory.modeName);
		// The audio category is rebuilt every time it is entered. Its rows are deactivated before
		// Destroy, which only removes them at the end of the frame; without this they would still
		// count as active rows. Their Texts are removed from textsKeysDict, and the list,
		// dictionaries and rows are created again.
		if (CurrentCategory.modeName == PauseModeName.AudioSettings) {
			foreach (RectTransform item in CurrentCategory.container) {
				foreach (Text itemText in item.GetComponentsInChildren<Text>(true)) textsKeysDict.Remove(itemText);
				item.gameObject.SetActive(false);
				Destroy(item.gameObject);
			}
			CurrentCategory.contentsDataList = parentPauseMenu.pauseMenuData.GetModeContents(CurrentCategory.modeName);
			PauseMenuContentData item2 = new PauseMenuContentData {
				name = PauseContentName.CategorySelector
			};
			CurrentCategory.contentsDataList.Insert(0, item2);

			CurrentCategory.container.sizeDelta = new Vector2(modeWidth, ContentHeight * CurrentCategory.contentsDataList.Count);
			CurrentCategory.contentsDict = new Dictionary<PauseContentName, GameObject>();
			CurrentCategory.contentsDict.Add(PauseContentName.CategorySelector, categorySelectorContainer);
			CurrentCategory.contentArrowsDict = new Dictionary<PauseContentName, PauseModeContentArrows>();
			SetupCategory(CurrentCategory.modeName, CurrentCategory.container, CurrentCategory.contentsDataList);
		}

		// The new container is placed one width to the side it comes from, then tweened to 0.
		RDUtils.AnchorPosX(CurrentCategory.container, rectTransform.sizeDelta.x * num2);
		CurrentCategory.container.DOKill();
		CurrentCategory.container.DOAnchorPosX(0f, ChangeModeAnimationDuration).SetEase(ChangeModeAnimationEase).SetUpdate(true);
		CheckScrollingFunctionality();
		titleText.text = RDString.Get(CurrentCategory.localizationKey);
		UpdateSeparators();
		categorySelector.UpdateSelector();
		CheckButtonsVisibility();
		// Narrates the row at index 0, which at this point is the selector row.
		SayCurrentContent(CurrentContentData, CurrentContentIndex + 1, contentsDataList.Count - hiddenContent);
	}

	/// <summary>
	/// Each category plays the category sound at its own pitch. Unlisted categories play it
	/// unshifted. The editor scene uses a separate table that also includes GameGeneralSettings.
	/// </summary>
	private void PlayCategorySFX(PauseModeName categoryName) {
		float pitch = categoryName switch {
			PauseModeName.DefaultCategory => RDUtils.PitchSemitonesToPercent(-6f),
			PauseModeName.AudioSettings => RDUtils.PitchSemitonesToPercent(-2f),
			PauseModeName.AccessibilitySettings => RDUtils.PitchSemitonesToPercent(1f),
			PauseModeName.AdvancedSettings => RDUtils.PitchSemitonesToPercent(6f),
			_ => 1f
		};
		if (currentSceneName == "scnEditor") {
			pitch = categoryName switch {
				PauseModeName.DefaultCategory => RDUtils.PitchSemitonesToPercent(-9f),
				PauseModeName.GameGeneralSettings => RDUtils.PitchSemitonesToPercent(-6f),
				PauseModeName.AudioSettings => RDUtils.PitchSemitonesToPercent(-2f),
				PauseModeName.AccessibilitySettings => RDUtils.PitchSemitonesToPercent(1f),
				PauseModeName.AdvancedSettings => RDUtils.PitchSemitonesToPercent(6f),
				_ => 1f
			};
		}

		scrConductor.PlayImmediately("sndPagerCategory", 1f, RDUtils.GetMixerGroup("PauseMenu"), pitch);
	}

	/// <summary>
	/// Returns false when the name is not in the current category or its row is missing or
	/// inactive. Otherwise it moves to the row and starts SelectContent for it. Back sets
	/// skipNarration, so the next narration call is skipped.
	/// </summary>
	public bool SelectFirstContentWithName(PauseContentName contentName) {
		int index = contentsDataList.FindIndex(0, contentsDataList.Count, contentData => contentData.name == contentName);
		if (index == -1) {
			return false;
		}

		if (!categories[currentCategoryIndex].contentsDict.TryGetValue(contentName, out GameObject gameObject) || !gameObject.activeSelf) {
			return false;
		}

		if (contentName == PauseContentName.Back) skipNarration = true;
		CurrentContentIndex = index;
		StartCoroutine(SelectContent(index));

		return true;
	}

	/// <summary>
	/// Selecting brightens every icon and lightens its shadow. Deselecting dims every icon except
	/// the current category's, which keeps its full colour to mark the current category.
	/// </summary>
	private void SetCategoriesIcon(bool selected) {
		float colorValue = selected ? 1f : 0.75f;
		float shadowValue = selected ? 0.2f : 0.5f;
		for (int i = 0; i < categories.Count; i++) {
			if (selected || i != currentCategoryIndex) {
				categories[i].icon.color = new Color(colorValue, colorValue, colorValue, 1f);
				categories[i].iconShadow.effectColor = Color.black.WithAlpha(shadowValue);
			}
		}
	}

	/// <summary>
	/// Names that are not in the current category are ignored. Separators are recounted afterwards.
	/// </summary>
	public void ToggleContents(bool enable, params PauseContentName[] contents) {
		foreach (PauseContentName name in contents)
			if (contentsDict.ContainsKey(name))
				contentsDict[name].SetActive(enable);

		UpdateSeparators();
	}
	
	/// <summary>
	/// Shows the first N separators, where N is the active row count, and hides the rest.
	/// </summary>
	private void UpdateSeparators() {
		int index = 0;
		int activeContentsLength = CurrentActiveContentsLength;
		foreach (GameObject separator in separators) {
			separator.SetActive(index < activeContentsLength);
			index++;
		}
	}

	/// <summary>
	/// Picks a font that can display the text. Latin text uses size 8, while other scripts use size
	/// 7 with geometry-based alignment.
	/// </summary>
	public static void CheckCJKText(Text text) {
		text.font = RDString.GetAppropiateFontForString(text.text);
		bool isLatinFont = text.font == RDConstants.data.latinFontPack.font; 
		text.fontSize = isLatinFont ? 8 : 7;
		text.alignByGeometry = !isLatinFont;
	}

	/// <summary>
	/// Sends the row to the narrator with its position, value, hint and valid actions.
	/// skipNarration is a one-shot flag that suppresses exactly one call.
	/// </summary>
	public void SayCurrentContent(PauseMenuContentData contentData, int itemIndex = -1, int itemsLength = -1) {
		if (skipNarration) {
			skipNarration = false;
			return;
		}
		
		ElementType type = ElementType.None;
		string text = string.Empty;
		object value = null;
		bool hint = true;
		NarrationActionName[] validActions = Array.Empty<NarrationActionName>();
		
		// The selector row is narrated as a tab: its position is the category number among all
		// categories and its text is the title.
		if (contentData.name == PauseContentName.CategorySelector) {
			itemIndex = currentCategoryIndex + 1;
			itemsLength = categories.Count;
			hint = false;
			text = titleText.text;
			type = ElementType.Tab;
			validActions = new[] 
			    {
				    NarrationActionName.ToChangeHorizontal, 
				    NarrationActionName.ToNavigateVertical, 
				    NarrationActionName.ToGoBack
			    };
		} else {
			text = RDString.Get("pauseMenu." + contentData.name);
			// Callers pass CurrentContentIndex + 1 and a count that includes the selector row, so
			// both are reduced by one here. For example, the first real row at index 1 is
			// announced as item 1 rather than 2.
			if (parentPauseMenu.pauseMenuData.GetModeByName(modeName).useCategories) {
				itemIndex--;
				itemsLength--;
			}

			switch (contentData.valueType) {
				case PauseContentValueType.None:
				case PauseContentValueType.ModeChanger:
					validActions = new[] 
					    {
						    NarrationActionName.ToSelect, 
						    NarrationActionName.ToGoBack, 
						    NarrationActionName.ToNavigateVertical
					    };
					type = ElementType.Button;
					break;
				
				case PauseContentValueType.String:
				case PauseContentValueType.Int:
				case PauseContentValueType.Bool:
				case PauseContentValueType.LanguageLocalization:
				case PauseContentValueType.Resolution:
				case PauseContentValueType.Defibrillator:
				case PauseContentValueType.WindowMovement:
				case PauseContentValueType.AccessibilityScope:
				case PauseContentValueType.NarrationReportPosition:
				case PauseContentValueType.DiscordPresence:
					validActions = contentData.needsConfirmation ? 
						new[] 
						{
							NarrationActionName.ToConfirm,
							NarrationActionName.ToChangeHorizontal, 
							NarrationActionName.ToNavigateVertical, 
							NarrationActionName.ToGoBack
						} 
						: 
						new[] 
						{
							NarrationActionName.ToChangeHorizontal, 
							NarrationActionName.ToNavigateVertical, 
							NarrationActionName.ToGoBack
						};
					type = ElementType.Selection;
					// When the option detail panel is in use, the value is read from its text with
					// colour tags removed. Otherwise it comes from the row's arrows.
					if (parentPauseMenu.usingOptionDetail) {
						value = RDUtils.RemoveRichTextColorTags(parentPauseMenu.detailValue.text);
						break;
					}
					value = CurrentContentArrows.valueText.text;
					break;
				default:
					Debug.LogError($"New value type {contentData.valueType} was not added");
					break;
			}
		}

		// The hint is the level detail description, but only when this mode uses level detail and
		// the row is not the selector. With option detail, the value text is removed from the hint
		// so it is not spoken twice.
		string hintValue = (usesLevelDetail && hint) ? RDUtils.RemoveRichTextColorTags(parentPauseMenu.detailDescription.text) : null;
		
		if (parentPauseMenu.usingOptionDetail) {
			hintValue = hintValue.Replace(value.ToString(), string.Empty);
		}

		// Rows that need confirmation get the localized press-to-confirm phrase appended to the
		// hint.
		string confirmHint = contentData.needsConfirmation ? (" " + RDString.Get("pauseMenu.levelDetail.pressToConfirm")) : null;
		Narration.Say(text, NarrationCategory.Navigation, itemIndex, itemsLength, type, value, $"{hintValue}{confirmHint}", false, validActions);
	}
	
	/// <summary>
	/// Outside the editor the action runs at once. In the editor the menu is hidden first, and the
	/// action runs through the editor's save check and its own scene change.
	/// </summary>
	private void DoSceneChange(Action action) {
		scnEditor editor = scnEditor.instance;
		if (editor == null) {
			action();
		} else {
			parentPauseMenu.Hide();
			editor.CheckIfNeedsToSaveFile(() => editor.DoSceneChange(() => action()));
		}
	}

	/// <summary>
	/// One group of rows on the page. It holds its data list, the row objects and arrows keyed by
	/// content name, its layout container and its selector icon.
	/// </summary>
	public class Category {
		public PauseModeName modeName;
		public string localizationKey;
		public RectTransform container;
		public List<PauseMenuContentData> contentsDataList;
		public Dictionary<PauseContentName, GameObject> contentsDict;
		public Dictionary<PauseContentName, PauseModeContentArrows> contentArrowsDict;
		public Image icon;
		public Shadow iconShadow;

		public Category(PauseModeName modeName, string localizationKey, List<PauseMenuContentData> contentsDataList) {
			this.modeName = modeName;
			this.contentsDataList = contentsDataList;
			this.localizationKey = localizationKey;
			contentsDict = new Dictionary<PauseContentName, GameObject>();
			contentArrowsDict = new Dictionary<PauseContentName, PauseModeContentArrows>();
		}
	}
}
