using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityFileDialog;

using Debug = UnityEngine.Debug;
using Directory = System.IO.Directory;
using Environment = System.Environment;
using File = System.IO.File;
using Path = System.IO.Path;

using RDLevelEditor.Online;

namespace RDLevelEditor
{
	public partial class scnEditor : RDEditorBase
	{
		public static scnGame gameInstance;

		[Header("Editor")]

		public bool debug;
		[NonSerialized]  public bool proMode;

		// Cache some components to reduce GetComponent<>() calls
		[Header("Canvas")]

		public Canvas canvas;
		public RectTransform canvasRectTransform;
		public CanvasScaler canvasScaler;
		public EventSystem eventSystem;

		public Material PreviewMaterial;
		private LevelPlayMode levelPlayMode = LevelPlayMode.Playing;
		public RawImage gameView;

		public RectTransform panel;
		public RectTransform movementPanel;
		public RDDialog dialog;
		public GameObject snowParticles;

		// Ink
		public RDInk inkEditor;
		public TutorialMask mask;

		public GameObject switchLanguageSection;
		public Dropdown languages;
		public AudioListener audioListener;
		public Transform audioSourcesContainer;

		public Button popupBlocker;
		public GameObject copyrightPopup;
		public RectTransform copyrightContent;
		public Text copyrightAgreeText;
		public Text copyrightReturnText;
		public TMP_Text copyrightText;

		public GameObject hamburgerAsterisk;

		[Header("Crosshair")]

		public RectTransform crosshair;
		public Text crosshairLabel;
		public Text crosshairStatus;
		public EightSidedOutline crosshairOutline;
		public GameObject roomPerspectivePreview;
		public Camera roomPerspCam;
		public LineRenderer roomPerspLine;
		[NonSerialized]  public RDEditorBase pickerUsingCrosshair;
		[NonSerialized]  public Texture2D textureForCrosshair;

		[Header("Playback")]

		public Button rewindButton;
		public Button playPauseButton;
		public Button backwardButton;
		public Button forwardButton;
		private bool editorZoomButtonWasClickedThisFrame;
		public Sprite playSprite;
		public Sprite pauseSprite;
		public RectTransform gameArea;
		public Text gameStatus;
		private bool levelFinishedLoadingCache;
		[NonSerialized]  public bool playAsSoonItReloads;
		public Button gamePreviewScaleButton;
		public Text gamePreviewScaleText;
		public int startBar = 0;
		public bool scrubbing;

		public Image autoplay;
		public Image metronome;
		public Image mute;
		public Image metronomeXmas;
		public Image twoPlayer;
		[NonSerialized]  public bool muteActive;
		[NonSerialized]  public bool metronomeActive;
		[NonSerialized]  public bool xmasSeason;

		// Otto
		[Header("Otto")]

		public Sprite autoplayOffSprite;
		public Sprite autoplayOnSprite;
		public Sprite autoplayP1PressedSprite;
		public Sprite autoplayP2PressedSprite;
		public Sprite autoplayP1P2PressedSprite;
		public Sprite autoplayHeartSprite;
		public Sprite twoPlayerOffSprite;
		public Sprite twoPlayerOnSprite;
        public Image toolsSleeping;
        private bool areToolsSleeping;
        [NonSerialized] public float ottoHeartTime;
		[NonSerialized] public float ottoPetTime;
		private bool mouseIsOverOtto;
		private bool ottoBeingPet;

		// Timeline
		[Header("Timeline")]

		public Timeline timelineScript;

		// Menu
		[Header("Menu")]

		public GameObject mainMenu;
		public Text mostRecentFile;
		public Text[] keyShortcuts;

		private DG.Tweening.Tween menuButtonFlash;
		private float lastClickTime;

		// Pause Menu
		public PauseMenu settingsMenu;

		// Language Menu
		public GameObject languageSwitcher;

		// URL

		[Header("URL")]

		public Button urlMenuButton;
		public GameObject insertUrlContainer;
		public InputField urlInput;
		public Text downloadButtonLabel;
		public Button downloadButton;
		public Button cancelButton;
		private RectTransform insertUrlRect;
		private bool _openingLevel;
		private bool openingLevel
		{
			get
			{
				return _openingLevel;
			}
			set
			{
				_openingLevel = value;

				// Set callback for cancel button
				cancelButton.onClick.RemoveAllListeners();
				if(value)
					cancelButton.onClick.AddListener(() => { CancelOpeningUrl(); });
				else
					cancelButton.onClick.AddListener(() => { ToggleInsertFromUrlPopup(false); });
			}
		}

		// Editor size

		private const int DefaultScaleFactor = -1;
		public int scaleFactor;
		private int maxScaleFactor;

		private IEnumerator openUrlCoroutine;

		// Inspector

		[Header("Inspector")]
		public RectTransform leftPanel;
		public RectTransform bottomPanel;
		public RectTransform rightPanel;
		public RDInspectorPanelManager inspectorPanelManager;

		public Image inspectorTopPanel;
		public Button menuButton;
		public Text saveButtonText;

		public bool unsavedIndicatorCheck = false;

		public Text inspectorTitle;
		public Button deleteEventButton;
		public RDRoomsSelectionPopup roomsSelectionPopup;
		public RDColorPickerPopup colorPickerPopup;
		public RDCharacterPickerPopup characterPickerPopup;
		public RDLetterMovementPickerPopup letterMovementPickerPopup;
		public RDPublishPopup publishPopup;

		public Sprite emojiSprite;
		public Sprite doctahSprite;

		// Game view
		
		[Header("Game View")]
		
		public Button fullscreenButton;
		
		public GameObject cameraButton;
		public GameObject cycleWindowDanceButton;
		public GameObject muteButton;
		public GameObject windowDanceRatioButton;
		public Image windowDanceButtonImage;
		public Text currentRatioText;
		
		public Sprite currentScreenWindowDance;
		public Sprite simulateWindowDance;
		public Sprite noneWindowDance;
		
		public Image muteButtonImage;
		public Sprite muteOnSprite;
		public Sprite muteOffSprite;
		
		public Sprite rowViewSprite;
		public Sprite gridViewSprite;
		
		// Level settings
		
		public InspectorPanel_LevelSettings levelSettingsPanel;

		// Hover stuff
		public Text tagPreview;
		public Text eventTooltip;
		public EventRoomsTooltip eventRoomsTooltip;
		
		// Inspector Panel
		public bool tagFieldMode;
		public SoundSettingsPopup soundSettingsPopup;
		
		// Conditionals
		public Conditionals conditionalsPanel;
		public ConditionalsPreview conditionalsPreview;

		// Other
		[Header("Other")]

		public EditorWebServices webServices;
		private WindowMovement currentWindowMovement;
		private bool openRecentShortcutOn, openRecentSaysShow;
		[NonSerialized]  public bool coloredWindows;
		public GameObject[] spoilers;

		// Tabs
		[Header("Tabs")]
		
		public List<TabSection> tabSections;
		[NonSerialized] public Tab currentTab = Tab.Rows;
		public TabSection currentTabSection
		{
			get { return tabSections[(int)currentTab]; }
		}
		
		// Window tab button
		public GameObject windowTabButton;

		// Cache
		[NonSerialized]  public string selectedSprite;
		[NonSerialized]  public List<LevelEventControl_Base> selectedControls;
		
		public List<Conditional> allConditionals
		{
			get { return globalConditionals.Concat(conditionals).ToList(); }
		}

		private string _lastSavedData;
		private const string LevelsFolder = "EditorLevels";
		private const int InvalidRowIndex = -10;
		private const int NoneSelected = -1;
		[NonSerialized]  public List<LevelEvent_Base> clipboard;
		public Vector2 uiOffset
		{
			get
			{
				float panelIncrease = bottomPanel.sizeDelta.y - 72f;
				return new Vector2(172f, 95f + panelIncrease);
			}
		}
		[NonSerialized] public string openedFilePath;
		
		private const int MaxUndoSteps = 100;
		[NonSerialized] public bool savingState;
		[NonSerialized] public int changingState;
		[NonSerialized] public bool changingFile;
		
		[NonSerialized] public bool reloadingGame;
		private AsyncOperation scnGameLoad;
		private AsyncOperation scnGameUnload;
		public bool fullscreen;
		private bool loadGameSceneAfterUnloading;
		
		// The rect transform that contains all the tab panels
		public RectTransform tabPanels;
		public Image tabPanelsBackground;
		public CanvasGroup tabPanelsCanvasGroup;
		private bool tabPanelsHidden;
		
		// Auto save
		private float timeSinceLastBackup;
		private const float timeBetweenBackups = 5 * 60;
		
		// Level settings
		[NonSerialized] public RDLevelSettings levelSettings = new RDLevelSettings();
		[NonSerialized] public bool leftPanelIsExpanded;
		public Transform rankSettingsPanel;
		public Transform calibrationPanel;

		// Help menu
		[Header("Help Menu")]
		public Toggle undoEnabledToggle;
		public bool undoEnabled;
		public Toggle sfxEnabledToggle;
		public bool sfxEnabled;
		public Toggle alwaysShowTooltipsToggle;
		public bool alwaysShowTooltips;
		public Toggle commentPlaybackEnabledToggle;
		[NonSerialized] public bool commentPlaybackEnabled;

		// Localization
		public Transform localizationSection;
		public Button fetchLocButton;
		public Button fetchInkButton;
		public InputField localizationPasswordInput;

		// Fake doctah
		public Text ianSoft;
		
		public UnityEngine.UI.Image advancedOttoIcon;
		
		public static bool cameFromCustomLevelSelect;
		public static string customLevelPath;

		private int ottoClicks = 0;

		public Image fadeTransitionImage;

		private bool skipPreviewReloadUpdate = false;
		[NonSerialized] public float gamePreviewScale;

		private bool didNotSaveCustomLevelOnce;
		
		private bool openedMainMenuThisFrame;

		// Snap
		public Text snapValueUI;
		public InputField snapValueInput;

		public bool filterMode;
		[NonSerialized] public SelectLevelEventPanel actionEventPanel;

		private bool canReceiveInput;
		private bool forceQuit;
		
		private int currentRatioIndex;
		public GameObject popupBackground;
		
		private bool theresChangesToSave;

		private int tutorialStep;
		
		private Tween metronomeFlashTween;
		private Color metronomeOnColor;
		private Color metronomeOffColor;
		
		public int navigationalStateIndex;
		
		private bool populatingLanguagesDropdown = false;
		
		[NonSerialized] public LevelEventControl_Base hoveredLevelEventControl;
		[NonSerialized] public LevelEventControl_Base hoveredLevelEventControlDisplayingTooltip;

		private bool tutorialMode;
		private bool initialized;
		public GameObject languageDropdown;
		
		private const float FadeTransitionDuration = 1.0f;

		public void AcceptCopyrightAgreement()
		{
			Persistence.SetAcceptedAgreement(true);
			copyrightPopup.SetActive(false);
		}

		private static scnEditor _instance;
		public static scnEditor instance
		{
			get
			{
				return _instance;
			}
		}
    
		public bool isPlaying
		{
			get
			{
				return game != null && game.started && !game.paused && game.levelFinishedLoading;
			}
		}

		private bool eyedropperActive
		{
			get
			{
				return pickerUsingCrosshair != null && pickerUsingCrosshair is ColorPicker;
			}
		}

		public LevelEventControl_Base selectedControl
		{
			get
			{
				if (selectedControls.Count != 1)
					return null;
				return selectedControls[0];
			}
		}

		public int selectedRowsTabPageIndex
		{
			get { return tabSection_rows.pageIndex; }
		}

		public int selectedSpritesTabPageIndex
		{
			get { return tabSection_sprites.pageIndex; }
		}

		public int lastUsedRow
		{
			get
			{
				return selectedRowIndex;
			}
			set
			{
				if (selectedRowIndex != value)
				{
					selectedRowIndex = value;
					editor.tabSection_rows.UpdateUIInternal(true);
				}
			}
		}

		public string lastUsedSprite
		{
			get
			{
				return selectedSprite;
			}
			set
			{
				if (selectedSprite != value)
				{
					selectedSprite = value;
					editor.tabSection_sprites.UpdateUIInternal(true);
				}
			}
		}

		public Vector3 mousePosition
		{
			get { return Input.mousePosition / (float)scaleFactor; }
		}

		public bool userIsEditingAnInputField
		{
			get
			{
				return eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject.GetComponent<InputField>() != null;
			}
		}

		public List<LevelEvent_MakeRow> currentPageRowsData
		{
			get
			{
				List<LevelEvent_MakeRow> pageRows = new List<LevelEvent_MakeRow>();
				foreach (LevelEvent_MakeRow rowData in rowsData)
				{
					if (rowData.room == selectedRowsTabPageIndex)
						pageRows.Add(rowData);
				}
				return pageRows;
			}
		}

		public List<LevelEvent_MakeSprite> currentPageSpritesData
		{
			get
			{
				List<LevelEvent_MakeSprite> pageSprites = new List<LevelEvent_MakeSprite>();
				foreach (LevelEvent_MakeSprite spriteData in spritesData)
				{
					if (spriteData.room == selectedSpritesTabPageIndex)
						pageSprites.Add(spriteData);
				}
				return pageSprites;
			}
		}

		private float LevelSpeed
		{
			get
			{
				float speed = 1f;
				if (Input.GetKey(KeyCode.LeftShift))
					speed = 1.5f;
				if (Input.GetKey(KeyCode.LeftControl))
					speed = 0.75f;
				return speed;
			}
		}

		private bool LevelUsesWindowDance
		{
			get
			{
				foreach (LevelEventControl_Base control in eventControls)
				{
					if (control.levelEvent.usesWindowDance)
						return true;
				}
				return false;
			}
		}

		#region Internal
		
		private void Awake()
		{
			_instance = this;
			
			// Configure what scene will be loaded
			scnGame.levelToLoadSource = LevelSource.ExternalPath;
			
			// Enable fullscreen button
			fullscreenButton.interactable = true;
			
			// Setup fade-in transition
			fadeTransitionImage.color = new Color(0, 0, 0, 1);
			
			// Language
			if (Application.productName == "Rhythm Doctor Editor" || Application.isEditor)
			{
				List<SystemLanguage> availableLanguages = RDString.AvailableLanguages;
				
				// Populate dropdown with all available languages
				languages.ClearOptions();
				List<string> languageNames = new List<string>();
				foreach (var languageEnum in availableLanguages)
				{
					languageNames.Add(RDString.GetNativeLanguageName(languageEnum));
				}

				populatingLanguagesDropdown = true;
				languages.AddOptions(languageNames);
				
				// Default dropdown to system language
				int languageIndex = availableLanguages.IndexOf(RDString.language);
				languages.value = languageIndex;
				populatingLanguagesDropdown = false;
			}
			else
			{
				// On the web, we can't have the OS native language selector
				languageSwitcher.SetActive(false);
			}

			int index = 0;
			foreach(TabSection tabSection in tabSections)
			{
				tabSection.Setup();

				// Color
				var color = gc.colorPalette[index];
				tabSection.tabRT.GetComponent<Image>().color = color;
				tabSection.tabPanel.GetComponent<Image>().color = color;
				index ++;
			}
			
			// Size of editor, preview scale
			scaleFactor = Persistence.GetLevelEditorScaleFactor();
			SetCanvasScaleFactor();
			
			timeline.rowCellCount = Persistence.GetLevelEditorTimelineHeight();

			preferredPreviewScale = gamePreviewScale = Persistence.GetLevelEditorGamePreviewScale();
			timeline.UpdateUI(true);
			
			// Listeners
			fetchInkButton.onClick.AddListener(FetchInkLocalization);
			fetchLocButton.onClick.AddListener(FetchLocalization);
			settingsMenu.Initialize();
			settingsMenu.toggleVisibility += delegate(bool show) 
			{
				if (show)
				{
					dialog.ShowOverlay();
				}
				else
				{
					dialog.HideOverlay();
				}
			};
			TryHideWindowTab();
		}
		
		private void SetCanvasScaleFactor()
		{
			int resWidth = Screen.width;
			int resHeight = Screen.height;
			int baseWidth = 352;
			int baseHeight = 198;
			int widthMultiplier = Mathf.FloorToInt(resWidth / (float)baseWidth);
			int heightMultiplier = Mathf.FloorToInt(resHeight / (float)baseHeight);

			maxScaleFactor = Mathf.Max(1, Mathf.Min(widthMultiplier, heightMultiplier));
			if (scaleFactor == DefaultScaleFactor)
			{
				scaleFactor = maxScaleFactor;
			}
			ValidateScaleFactor();
			canvasScaler.scaleFactor = scaleFactor;
		}

		public void ValidateScaleFactor()
		{
			scaleFactor = Mathf.Clamp(scaleFactor, 2, maxScaleFactor);
		}
		
		public void EditorSizePlus()
		{
			StartCoroutine(UpdateEditorSizeCo(true));
		}

		public void EditorSizeMinus()
		{
			StartCoroutine(UpdateEditorSizeCo(false));
		}
		
		private IEnumerator UpdateEditorSizeCo(bool plus)
		{
			// Button
			string soundName = plus ? "sndButtonClickOn" : "sndButtonClick";
			LevelEditorPlaySound(soundName, "LevelEditorInspectorPanel");
			
			editorZoomButtonWasClickedThisFrame = true;
			
			// Set the scale factor
			scaleFactor += plus ? 1 : -1;
			ValidateScaleFactor();

			Persistence.SetLevelEditorScaleFactor(scaleFactor);

			// Wait one frame for canvasRectTransform to be updated
			yield return null;
			timeline.UpdateUI(false);
		}

		private void Start()
		{
			Application.wantsToQuit += ShowQuitDialog;

			// Remove "Editing: ..." from Discord
			var presence = RDRichPresence.Instance;
			if (presence != null) {
				presence.cachedSong = "";
				presence.UpdatePresence();
			}
			
			UpdateSnapLabel();

			// Init editor
			selectedControls = new List<LevelEventControl_Base>();
			clipboard = new List<LevelEvent_Base>();
			selectedRowIndex = InvalidRowIndex;
			timeline.Setup();
			InitiateRowHeaders();
			ShowTabSection(Tab.Rows, false, false);
			currentTabSection.ShowNothingSelectedPanel();
			levelSettings = new RDLevelSettings();
			roomsSelectionPopup.gameObject.SetActive(false);
			crosshair.gameObject.SetActive(false);
			crosshairStatus.gameObject.SetActive(false);
			roomPerspectivePreview.SetActive(false);
			cameraButton.SetActive(false);
			muteButton.SetActive(false);
			cycleWindowDanceButton.SetActive(false);
			currentWindowMovement = Persistence.GetLevelEditorWindowMovement();
			
			if (currentWindowMovement == WindowMovement.OneScreen || currentWindowMovement == WindowMovement.AllScreensAtOnce)
			{
				currentWindowMovement = Persistence.GetWindowMovement();
			}
			
			windowDanceButtonImage.sprite = currentWindowMovement == WindowMovement.Simulate ? simulateWindowDance : currentWindowMovement == WindowMovement.Off ? noneWindowDance : currentScreenWindowDance;

			// Christmas season
			int month = DateTime.Now.Month;
			int day = DateTime.Now.Day;
			xmasSeason = (month == 12 && day >= 21);

			if (xmasSeason)
			{
				metronome.transform.parent.gameObject.SetActive(false);
				metronomeXmas.transform.parent.gameObject.SetActive(true);

				metronome = metronomeXmas;
				metronomeOnColor = gc.metronomeXmas_onColor;
				metronomeOffColor = gc.metronomeXmas_offColor;
			}
			else
			{
				metronomeOnColor = gc.metronome_onColor;
				metronomeOffColor = gc.metronome_offColor;
			}

			RDUtils.SetMixerVolume("MetronomeClicksVolume", 0);

			keyShortcuts[0].text = RDEditorUtils.KeyComboToString(true, false, KeyCode.N);
			keyShortcuts[1].text = RDEditorUtils.KeyComboToString(true, false, KeyCode.O);
			keyShortcuts[2].text = RDEditorUtils.KeyComboToString(true, true, KeyCode.O);
			keyShortcuts[3].text = RDEditorUtils.KeyComboToString(true, false, KeyCode.S);
			keyShortcuts[4].text = RDEditorUtils.KeyComboToString(true, true, KeyCode.S);
			keyShortcuts[5].text = RDEditorUtils.KeyComboToString(true, false, KeyCode.Minus);
			keyShortcuts[6].text = RDEditorUtils.KeyComboToString(true, false, KeyCode.Plus);
			keyShortcuts[7].text = RDEditorUtils.KeyComboToString(true, false, KeyCode.U);
			keyShortcuts[8].text = RDEditorUtils.KeyComboToString(true, true, KeyCode.P);
			keyShortcuts[9].text = RDEditorUtils.KeyComboToString(false, true, false, KeyCode.S);
			keyShortcuts[10].text = RDEditorUtils.KeyComboToString(false, true, false, KeyCode.Q);

			// Time
			lastClickTime = Time.unscaledTime;
			
			RDStringToUIText.Apply(mostRecentFile, true, false, 0);
			
			// Tutorial
			if (tutorialMode)
			{
				inkEditor.overlay.SetActive(true);
				
				DOVirtual.DelayedCall(0.5f, () =>
				{
					inkEditor.Run("Scene0", () =>
					{
						mask.@set(4, 248, 670, 112);
					});
				});
			}

			fadeTransitionImage.DOKill();
			fadeTransitionImage.DOFade(0, FadeTransitionDuration).SetEase(Ease.OutQuint).SetUpdate(true).SetId("noKillOnReload").OnComplete(() =>
			{
				// Check if there is a custom level we should load
				if (!string.IsNullOrEmpty(customLevelPath))
				{
					OpenFileWithPath(customLevelPath);
					customLevelPath = string.Empty;
				}
#if !(UNITY_STANDALONE_LINUX || UNITY_STANDALONE_OSX)
				else
				{
					ExtensionAssociation.CheckExtensionAssociation();
					
					/* checks if attempting .rdlevel extensions */
					string rdLevelPath = ExtensionAssociation.CheckForFileExtension(".rdlevel");
					if (!string.IsNullOrEmpty(rdLevelPath))
					{
						OpenFileWithPath(rdLevelPath);
					}
					if (!string.IsNullOrEmpty(ExtensionAssociation.CheckForFileExtension(".rdzip")))
					{
						Debug.Log("Do something with the rdzipfile");
						Debug.Log(SceneManager.GetActiveScene().name);
					}
				}
#endif
			});

			if (string.IsNullOrEmpty(openedFilePath) && !cameFromCustomLevelSelect)
			{
				LoadDefaultLevel();
			}

			openingLevel = false;
			canReceiveInput = true;
			
			initialized = true;
			
			CheckAdvancedFeatures();
			
			// Undo
			undoEnabled = Persistence.GetUndoEnabled();
			undoEnabledToggle.isOn = undoEnabled;
			undoEnabledToggle.onValueChanged.AddListener(delegate(bool enabled)
			{
				undoEnabled = enabled;
				Persistence.SetUndoEnabled(undoEnabled);
				LevelEditorPlaySound("sndButtonRadio");
			});
			
			sfxEnabled = Persistence.GetLevelEditorVolume() > 0;
			sfxEnabledToggle.isOn = sfxEnabled;
			sfxEnabledToggle.onValueChanged.AddListener(enabled =>
			{
				sfxEnabled = enabled;
				Persistence.SetLevelEditorVolume(sfxEnabled ? 10 : 0);
				scrGameManager.LoadSavedVolumes();
				LevelEditorPlaySound("sndButtonRadio");
			});
			
			// Comment sound playback
			commentPlaybackEnabled = Persistence.GetCommentPlaybackEnabled();
			commentPlaybackEnabledToggle.isOn = commentPlaybackEnabled;
			commentPlaybackEnabledToggle.onValueChanged.AddListener(enabled =>
			{
				commentPlaybackEnabled = enabled;
				Persistence.SetCommentPlaybackEnabled(enabled);
				LevelEditorPlaySound("sndButtonRadio");
			});
			
			// Tooltips
			alwaysShowTooltips = Persistence.GetLevelEditorAlwaysShowTooltips();
			alwaysShowTooltipsToggle.isOn = alwaysShowTooltips;
			alwaysShowTooltipsToggle.onValueChanged.AddListener(enabled =>
			{
				alwaysShowTooltips = enabled;
				Persistence.SetLevelEditorAlwaysShowTooltips(enabled);
				LevelEditorPlaySound("sndButtonRadio");
			});

			// Localization
			localizationPasswordInput.text = Persistence.GetLocalizationPassword();
			localizationPasswordInput.onEndEdit.AddListener(Persistence.SetLocalizationPassword);
			
			// Snap
			snapValueInput.onEndEdit.AddListener(UpdateFreetimeSnapValue);
			
			lastSavedData = EncodeData();
			webServices.LoadAllArtists(null); // pre-load all artists
			
			copyrightPopup.SetActive(!Persistence.GetAcceptedAgreement());
			
			copyrightAgreeText.text = RDString.Get("editor.agreementAgree");
			copyrightAgreeText.font = RDString.GetAppropiateFontForString(copyrightAgreeText.text);
			copyrightReturnText.text = RDString.Get("editor.agreementReturn");
			copyrightReturnText.font = RDString.GetAppropiateFontForString(copyrightReturnText.text);
		}

		public void ShowShortcut(int index)
		{
			keyShortcuts[index]?.gameObject.SetActive(true);
			// index 0 is new - ignore
			// index 1 is open
			if (index == 2) // Open recent
			{
				openRecentShortcutOn = true;
				var path = GetLastUsedFilePath();
				if (!String.IsNullOrEmpty(path) && RDFile.Exists(path))
				{
					SetOpenRecentText(path);
				}
			}
			// index 2 is open recent
			// index 3 is save
			// index 4 is save as
			// index 5 is smaller timeline
			// index 6 is larger timeline (shortcut keys overlap, so having both shown would just look confusing)
			// index 7 is undo
			// index 8 is quickplay (this shortcut should be useful, so it shouldn't overlap with Hot Reload)
			// index 9 is hot reload (overlaps with ctrl-S when shift isn't pressed to show normal Save shortcut)
			// index 10 is quit
		}

		public void HideShortcut(int index)
		{
			keyShortcuts[index]?.gameObject.SetActive(false);
			if (index == 2) // Open Recent
			{
				openRecentShortcutOn = false;
				var path = GetLastUsedFilePath();
				if (!String.IsNullOrEmpty(path) && RDFile.Exists(path))
				{
					SetOpenRecentText(path);
				}
				
			}
		}
		
		public void TutorialAdvance()
		{
			inkEditor.overlay.SetActive(true);
			
			tutorialStep++;

			DOVirtual.DelayedCall(0.5f, () =>
			{
				switch (tutorialStep)
				{
					case 1:
						inkEditor.Run("Scene1", () =>
						{
							mask.@set(185, 280, 4, 4, false);
						});
						break;
					case 2:
						inkEditor.Run("Scene2", () =>
						{
							Persistence.SetPlayTutorial(false);
						});
						break;
				}
			}, true);
		}
		#endregion
	}
}
