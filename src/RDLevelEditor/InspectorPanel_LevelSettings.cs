/*
 * Edits a level's settings in an editor inspector panel split into a General tab and an Export
 * tab. UpdateUI copies editor.levelSettings and the color palette into the controls. Control
 * listeners call Save, which parses, clamps and writes the values back inside a SaveStateScope,
 * and the shared blockSave flag stops those listeners from saving while values are being loaded. A
 * coroutine loads the preview song so Save can clamp the preview window to its length, and the 2P
 * pair dropdown is rebuilt from the other level files in the same folder. Typing an artist name
 * searches the web service artist list and shows a suggestion popup with an approval badge, while
 * LateUpdate sizes the content to the active tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
 
namespace RDLevelEditor {
    public class InspectorPanel_LevelSettings : InspectorPanel {
 
        /// <summary>
        /// Localization keys read through RDString.Get; NoneSelectedToken and MissingSelectedToken
        /// label the 2P dropdown's 'none' and 'missing' entries, and the previewSongTotalDuration
        /// and seconds keys build the preview song length message.
        /// </summary>
        private const string OnlyOnePlayerModeToken = "editor.LevelSettings.onlyOnePlayerMode";
        private const string OnlyTwoPlayerModeToken = "editor.LevelSettings.onlyTwoPlayerMode";
        private const string BothModesToken = "editor.LevelSettings.bothModes";
        private const string NoneSelectedToken = "editor.LevelSettings.noneSelected";
        private const string MissingSelectedToken = "editor.LevelSettings.missing";
        private const string SecondsToken = "editor.LevelSettings.seconds";
        private const string previewSongTotalDurationToken = "editor.LevelSettings.previewSongTotalDuration";
        /// <summary>
        /// addArtistKey names the localized 'add artist' text, and addArtistToken is the
        /// placeholder inside that text which ToggleArtistPopup replaces with the trimmed name the
        /// user typed.
        /// </summary>
        private const string addArtistKey = "editor.LevelSettings.addArtist";
        private const string addArtistToken = "[ArtistName]";
        private const float padding_y = 8f;
        private const float height = 68f;
        /// <summary>
        /// Height of one artist row and the extra padding of the popup; ToggleArtistPopup sizes the
        /// list as rows × 16 + 4, so three rows give 52.
        /// </summary>
        private const float artistPrefabHeight = 16f;
        private const float artistPopupPaddingHeight = 4f;

        // Toggle settings
        [Header("Toggle Settings")]
        public GameObject general;
        public GameObject export;
        public Toggle generalToggle;
        public Toggle exportToggle;
        /// <summary>
        /// Content heights for the two tabs: generalHeight is set in the Inspector, while
        /// exportHeight is recomputed every LateUpdate from the export holder's last child.
        /// </summary>
        public float generalHeight;
        public float exportHeight;
        /// <summary>
        /// When false, the first UpdateUI that changes the active panel opens the Export tab and
        /// then sets this to true, so every later call opens the General tab.
        /// </summary>
        public bool showingGeneralFirst;

        // General settings
        [Header("General Settings")]
        public List<InputField> maxMistakesList;
        public List<InputField> rankDescriptionList;
        public Toggle horizontalStripsOn;
        public Toggle horizontalStripsOff;
        public Text totalHits;
        public InputField levelVolume;
        public Transform colorPaletteHolder;
        /// <summary>
        /// One picker per child of colorPaletteHolder, in child order; picker i is written to and
        /// read from editor.colorPalette[i], and ToggleSettings indexes 21 of them.
        /// </summary>
        private List<ColorPicker> colorPalettePickers;
        public RectTransform artistPopup;
        public RectTransform artistContainer;
        public GameObject artistPrefab;
        public GameObject addArtist;
        public Text addArtistText;
        public ArtistUIDisclaimer artistUIDisclaimer;
        /// <summary>
        /// Upper bound on the artist popup's visible height; the inner container can still grow
        /// taller than this.
        /// </summary>
        public float artistRectMaxHeight;
        public GameObject approvalLevelPrefab;
        [HideInInspector]
        public ApprovalLevelBadge approvalLevelBadge;
        /// <summary>
        /// The artist whose name matches the current search exactly, ignoring case, or null; the
        /// popup blocker callback opens the disclaimer for it.
        /// </summary>
        private ArtistData currentArtist;
        private bool showingArtistPanel;
        /// <summary>
        /// Set by HideArtistDropdown and cleared at the end of every LateUpdate, so for the rest of
        /// that frame ToggleArtistPopup updates its data but does not reopen the popup.
        /// </summary>
        private bool forceCloseArtistPanel;
        [HideInInspector]
        public Action currentArtistDisclaimerAction;
        /// <summary>
        /// Last level path seen by ToggleArtistPopup; its starting value does not equal the path of
        /// a real opened level, so the first search after opening a level counts as a level change.
        /// </summary>
        private string levelPath = "anyRandomTempText";

        /// <summary>
        /// Six hue stops used to build hueSprite in Awake; the index wraps with i % 6, so the
        /// seventh pixel repeats red.
        /// </summary>
        public Color[] hueColors = new Color[] { Color.red, new Color(1f, 1f, 0f, 1f), Color.green, Color.cyan, Color.blue, Color.magenta };
        /// <summary>
        /// Each of these arrays fixes the option order of its dropdown: UpdateUI maps an enum to a
        /// dropdown index with Array.IndexOf, and Save maps the index back by subscripting, so the
        /// array order and the dropdown options must stay in step.
        /// </summary>
        LevelPlayMode[] availablePlayModes = new LevelPlayMode[]
        {
            LevelPlayMode.OnePlayerOnly,
            LevelPlayMode.TwoPlayerOnly,
            LevelPlayMode.BothModes,
        };
        LevelDifficulty[] availableDifficulties = new LevelDifficulty[]
        {
            LevelDifficulty.Easy,
            LevelDifficulty.Medium,
            LevelDifficulty.Tough,
            LevelDifficulty.VeryTough
        };
        /// <summary>
        /// SpecialArtistType.None is the only entry for which the artist permission file row is
        /// shown.
        /// </summary>
        SpecialArtistType[] availableArtistTypes = new SpecialArtistType[]
        {
            SpecialArtistType.None,
            SpecialArtistType.AuthorIsArtist,
            SpecialArtistType.PublicLicense,
        };

        // Export settings
        [Header("Export Settings")]
        public PreviewSongPlayer previewSongPlayer;
        public Image previewSongPlayerImage;
        public Image previewSongLoopImage;
        public RectTransform previewSongContainer;
        public GameObject browseButton;
        public GameObject previewLoopButton;
        public InputField artist;
        public InputField song;
        public InputField artistPermission;
        public InputField artistLinks;
        public InputField author;
        public InputField previewImage;
        public InputField syringeIcon;
        public InputField previewSongStartTime;
        public InputField previewSongDuration;
        public InputField description;
        public InputField tags;
        public InputField previewSongName;
        public Text previewSongMessage;
        public Slider songLabelHue;
        public Toggle songLabelGrayscale;
        public Dropdown canBePlayedOn;
        public Dropdown separate2PLevel;
        public Dropdown difficulty;
        public Dropdown specialArtistType;
        public Toggle seizureOnToggle;
        public Toggle seizureOffToggle;
        public Text songLabelHueText;
        public Text songLabelHueLabel;
        public Image songLabelHueBackground;
        public Image songLabelHueResult;
        public Text separate2PLevelErrorText;
        public RectTransform separate2PLevelContainer;
        /// <summary>
        /// These labels get a red asterisk appended once, in the first LateUpdate after the Export
        /// tab has been shown.
        /// </summary>
        public Text[] requiredFieldLabels;
        public Sprite hueSprite;
        public Sprite valueSprite;

        // Private vars
        private RectTransform separate2PLevelErrorRect;
        /// <summary>
        /// Height of the 2P level row without its error label; the row grows by the error label's
        /// height when the chosen pair level has validation errors.
        /// </summary>
        private float separate2PLevelRectDefaultHeight;
        private List<string> separate2PLevelOptions;
        /// <summary>
        /// True once the 2P dropdown's value has changed since the last UpdateUI; while false,
        /// LoadSeparate2PLevelOptions selects the 'missing' entry for a stored file name that was
        /// not found.
        /// </summary>
        private bool hasSelectedSeparate2PLevel;
        private bool hasAddedAsterisks;
        private bool hasSelectedExportOnce;
        /// <summary>
        /// While true, Save returns at once; it is set during bulk UI updates so the listeners
        /// fired by assigning control values do not write half-loaded values back into the level
        /// settings.
        /// </summary>
        private bool blockSave;
        /// <summary>
        /// Length in seconds of the last successfully loaded preview clip, used by Save to clamp
        /// the preview start time and duration.
        /// </summary>
        private float previewSongLength;
        /// <summary>
        /// Preview container heights with and without the message label, measured once in Awake.
        /// </summary>
        private float previewSongMaxHeight;
        private float previewSongMinHeight;
        /// <summary>
        /// Clip played by the preview player; while it is null, the play and live-update methods
        /// return early.
        /// </summary>
        private AudioClip loadedClip;

        // Return the instance of the editor web services object
        public EditorWebServices editorWebServices { get => editor.webServices; }

        private void Awake() {
            base.Awake();

            // Sizing for the preview song container for when it needs an error label or not
            this.previewSongMinHeight = this.previewSongContainer.sizeDelta.y;
            // The max height is the container plus the message label, for example 40 + 20 = 60,
            // and is used whenever the preview song message is shown.
            this.previewSongMaxHeight = this.previewSongContainer.sizeDelta.y + this.previewSongMessage.rectTransform.sizeDelta.y;

            this.separate2PLevelErrorRect = this.separate2PLevelErrorText.GetComponent<RectTransform>();
            this.separate2PLevelRectDefaultHeight = this.separate2PLevelContainer.sizeDelta.y;
            // General

            foreach (InputField element in this.maxMistakesList) {
                // Numeric and text fields save on end of edit rather than on every keystroke, so
                // Save's parsing and clamping run on the finished value.
                element.onEndEdit.AddListener((_) => { Save(); });
            }
            foreach (InputField element in this.rankDescriptionList) {
                element.onEndEdit.AddListener((_) => { Save(); });
                // onValueChanged only refreshes the displayed text through UpdateUIText and does
                // not save.
                element.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(element.textComponent, s); });
            }

            this.levelVolume.onEndEdit.AddListener((_) => { Save(); });
            this.levelVolume.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(this.levelVolume.textComponent, s); });

            this.colorPalettePickers = new List<ColorPicker>();
            // Iterating a Transform visits its direct children in sibling order, and that order
            // becomes the palette index order.
            foreach (Transform paletteObject in this.colorPaletteHolder) {
                ColorPicker picker = paletteObject.GetComponent<ColorPicker>();
                this.colorPalettePickers.Add(picker);
                // After a palette color changes, every event control redraws, because their UI can
                // show palette colors.
                picker.onEndEdit += (s) => {
                    this.Save();

                    // Update all color palette UI
                    foreach (LevelEventControl_Base eventControl in this.editor.eventControls) {
                        eventControl.UpdateUI();
                    }
                };
            }

            // Export
            this.artist.onEndEdit.AddListener((_) => { Save(); });
            this.artist.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(this.artist.textComponent, s); });

            this.artistLinks.onEndEdit.AddListener((_) => { Save(); });
            this.artistLinks.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(this.artistLinks.textComponent, s); });

            this.song.onEndEdit.AddListener((_) => { Save(); });
            this.song.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(this.song.textComponent, s); });

            this.author.onEndEdit.AddListener((_) => { Save(); });
            this.author.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(this.author.textComponent, s); });

            this.description.onEndEdit.AddListener((_) => { Save(); });
            this.description.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(this.description.textComponent, s); });

            this.tags.onEndEdit.AddListener((_) => { Save(); });
            this.tags.onValueChanged.AddListener((s) => { RDEditorUtils.UpdateUIText(this.tags.textComponent, s); });

            // Options are filled from the enum arrays here, and UpdateUI and Save select and read
            // them by index into the same arrays.
            RDEditorUtils.AddOptionsWithEnumArray(this.canBePlayedOn, this.availablePlayModes);
            this.canBePlayedOn.onValueChanged.AddListener((_) => { Save(); });

            RDEditorUtils.AddOptionsWithEnumArray(this.difficulty, this.availableDifficulties);
            this.difficulty.onValueChanged.AddListener((_) => { Save(); });

            RDEditorUtils.AddOptionsWithEnumArray(this.specialArtistType, this.availableArtistTypes);
            this.specialArtistType.onValueChanged.AddListener((_) => { Save(); });

            // The flag is set after Save so that an explicit change overrides the automatic
            // selection of a missing pair file on the next option rebuild.
            this.separate2PLevel.onValueChanged.AddListener((_) => { Save(); this.hasSelectedSeparate2PLevel = true; });

            this.songLabelHue.onValueChanged.AddListener((_) => { Save(); });
            this.songLabelGrayscale.onValueChanged.AddListener((_) => { Save(); });

            this.horizontalStripsOn.onValueChanged.AddListener((_) => { Save(); });
            this.seizureOnToggle.onValueChanged.AddListener((_) => { Save(); });

            // Saves on every change of the preview song name, including the assignment made in
            // ShowSelectorForSong while saving is blocked.
            this.previewSongName.onValueChanged.AddListener((_) => { Save(); });
            this.previewSongStartTime.onEndEdit.AddListener((_) => { Save(); });
            // Start time and duration edits also restart a playing preview with the new window
            // through UpdatePlayPreviewSong, while Save's clamping runs only on end of edit.
            this.previewSongStartTime.onValueChanged.AddListener((s) => { 
								RDEditorUtils.UpdateUIText(this.previewSongStartTime.textComponent, s);
								UpdatePlayPreviewSong();
	          });
            this.previewSongDuration.onEndEdit.AddListener((_) => { Save(); });
            this.previewSongDuration.onValueChanged.AddListener((s) => { 
								RDEditorUtils.UpdateUIText(this.previewSongDuration.textComponent, s);
								UpdatePlayPreviewSong();
            	});

            // Localize dropdown text
            LocalizeDropdown(this.canBePlayedOn);
            LocalizeDropdown(this.separate2PLevel);
            LocalizeDropdown(this.difficulty);
            LocalizeDropdown(this.specialArtistType);

            // Song label hue sprite
            Texture2D texture = new Texture2D(1, 7);
            // Builds a 1×7 strip: pixels 0 to 5 are the six hue stops and pixel 6 repeats red.
            for (int i = 0; i < 7; i++) {
                texture.SetPixel(0, i, hueColors[i % 6]);
            }
            texture.Apply();

            // The sprite rect starts at y 0.5 and is 6 pixels tall, so it runs from the center of
            // the first red pixel to the center of the last one and the filtered gradient wraps
            // from red back to red.
            this.hueSprite = Sprite.Create(texture, new Rect(0, 0.5f, 1, 6), new Vector2(0.5f, 0.5f));

            // Song label value sprite
            Texture2D valueTexture = new Texture2D(1, 2);
            valueTexture.SetPixel(0, 0, Color.black);
            valueTexture.SetPixel(0, 1, Color.white);
            valueTexture.Apply();

			// The same half-pixel inset on a 1×2 texture gives a black-to-white ramp between the
			// two pixel centers, shown when grayscale is on.
			this.valueSprite = Sprite.Create(valueTexture, new Rect(0, 0.5f, 1, 1), new Vector2(0.5f, 0.5f));

            // Artist dropwdown
            
            this.artist.onValueChanged.AddListener((s) =>  
            {
                this.ToggleArtistPopup(s, this.artist.transform.position.y, this.artist);
            });
            
        }

        void OnEnable() {

            // Each time the panel is enabled, the preview button shows the play icon.
            this.previewSongPlayerImage.sprite = this.editor.playSprite;
        }

        void LateUpdate() {

						// Add asterisk to labels on first select
						if (this.hasSelectedExportOnce && !this.hasAddedAsterisks) {
							foreach (Text label in this.requiredFieldLabels) {
								label.text += " <color=#FF0000>*</color>";
							}
							this.hasAddedAsterisks = true;
						}
	
						// The General tab uses its fixed Inspector height; the Export tab measures
						// itself each frame because rows such as the preview song message and the
						// 2P error label change size.
						if (this.general.activeSelf) {
	                       RDUtils.SizeDeltaY(this.content, this.generalHeight);
	                   } else {
	
	                       // Get the end position of the bottom most element
	                       RectTransform exportHolder = (RectTransform) this.export.transform;
	                       RectTransform bottomMostElement = exportHolder.GetChild(exportHolder.childCount - 1) as RectTransform;
	                       // Bottom edge of the last child relative to the holder, plus a 10-unit
	                       // margin: anchoredPosition.y -400, height 30 and holder y -50 give 400
	                       // + 30 + 50 + 10 = 490.
	                       this.exportHeight = -bottomMostElement.anchoredPosition.y + bottomMostElement.sizeDelta.y - exportHolder.anchoredPosition.y + 10f;
	                       RDUtils.SizeDeltaY(this.content, this.exportHeight);
	                   }
	
	                   // Clearing the flag here limits a forced close from HideArtistDropdown to
	                   // the frame in which it happened.
	                   this.forceCloseArtistPanel = false;
    }

        public void UpdateUI(bool changeActivePanel = true) {
            // Every control assignment below can fire a listener that calls Save; blocking saves
            // keeps those calls from writing partly loaded state back.
            this.blockSave = true;

            if (changeActivePanel) {
	             if (this.showingGeneralFirst) {
	                    this.generalToggle.isOn = true;
	                } else {
	                    this.exportToggle.isOn = true;
	                    this.showingGeneralFirst = true;
	                }
            }

            RDLevelSettings settings = editor.levelSettings;

            // General

            for (int i = 0; i < settings.rankMaxMistakes.Length; i++) {
                // The settings arrays set the loop length, so the UI lists need at least as many
                // fields as the settings arrays have entries.
                this.maxMistakesList[i].text = settings.rankMaxMistakes[i].ToString();
            }
            for (int i = 0; i < settings.rankDescription.Length; i++) {
                InputField inputFieldJ = this.rankDescriptionList[i];
                inputFieldJ.text = settings.rankDescription[i];
                RDEditorUtils.UpdateUIText(inputFieldJ.textComponent, inputFieldJ.textComponent.text);
            }

            // Stored as a factor and shown as a percent clamped to 0..200, so 1.25 shows 125 and
            // 2.5 shows 200.
            int levelVolumeValue = Mathf.RoundToInt(settings.levelVolume * 100f);
            this.levelVolume.text = Mathf.Clamp(levelVolumeValue, 0, 200).ToString();


            string[] colorPalette = editor.colorPalette;
            for (int i = 0; i < colorPalette.Count(); i++) {
                this.colorPalettePickers[i].color = colorPalette[i];
            }

            bool appearanceType = settings.multiplayerAppearance == MultiplayerAppearance.HorizontalStrips;
            this.horizontalStripsOn.isOn = appearanceType;
            this.horizontalStripsOff.isOn = !appearanceType;

            bool seizureType = settings.seizureWarning;
            this.seizureOnToggle.isOn = seizureType;
            this.seizureOffToggle.isOn = !seizureType;

            this.artist.text = !string.IsNullOrEmpty(settings.artist) ? settings.artist : string.Empty;
            this.song.text = !string.IsNullOrEmpty(settings.song) ? settings.song : string.Empty;

            this.specialArtistType.value = Array.IndexOf(this.availableArtistTypes, settings.specialArtistType);
            this.artistPermission.text = !string.IsNullOrEmpty(settings.artistPermissionFileName) ? settings.artistPermissionFileName : string.Empty;
            this.artistLinks.text = !string.IsNullOrEmpty(settings.artistLinks) ? settings.artistLinks : string.Empty;

            this.author.text = !string.IsNullOrEmpty(settings.author) ? settings.author : string.Empty;
            this.previewImage.text = !string.IsNullOrEmpty(settings.previewImageName) ? settings.previewImageName : string.Empty;
            this.syringeIcon.text = !string.IsNullOrEmpty(settings.syringeIconName) ? settings.syringeIconName : string.Empty;

            this.description.text = !string.IsNullOrEmpty(settings.description) ? settings.description : string.Empty;
            this.tags.text = !string.IsNullOrEmpty(settings.tags) ? settings.tags : string.Empty;

            // A stored preview song is loaded again asynchronously to check that it still loads
            // and to learn its length; ShowSelectorForSong finishes by calling Save.
            if (!string.IsNullOrEmpty(settings.previewSongName)) {
                    // Check if preview song exists at that path
                    StartCoroutine(
                        this.ShowSelectorForSong(settings.previewSongName)
                    );
                } else {
                    // With no song, the name is normalized to empty and the container shrinks to
                    // drop the message row.
                    settings.previewSongName = string.Empty;
                    this.previewSongName.text = string.Empty;
                    this.previewSongContainer.sizeDelta = new Vector2(this.previewSongContainer.sizeDelta.x, this.previewSongMinHeight);
                    this.previewSongMessage.gameObject.SetActive(false);
                }
                // Start and duration are shown as stored; Save clamps them later against the
                // loaded clip length.
                this.previewSongStartTime.text = (settings.previewSongStartTime).ToString();
                this.previewSongDuration.text = (settings.previewSongDuration).ToString();

            // Make sure options for the strings are correct based on their respective arrays
            // Use the arrays as the ints for the dropdown value
            this.canBePlayedOn.value = Array.IndexOf(this.availablePlayModes, settings.canBePlayedOn);
            this.difficulty.value = Array.IndexOf(this.availableDifficulties, settings.difficulty);

            // Stored as 0..1 and shown on the slider as a percent, so 0.35 becomes 35.
            this.songLabelHue.value = settings.songLabelHue * 100;
            this.songLabelGrayscale.isOn = settings.songLabelGrayscale;

            this.UpdateLabelHueControls();

            // Only set up this setting when the appropriate level type is selected
            if (settings.canBePlayedOn == LevelPlayMode.BothModes) {
                this.hasSelectedSeparate2PLevel = false;
                this.separate2PLevel.interactable = true;

                this.LoadSeparate2PLevelOptions();
            } else {
                // Other play modes have no pair level, so the dropdown is disabled and reset to
                // the 'none' entry.
                this.separate2PLevel.interactable = false;
                this.separate2PLevel.value = 0;
            }


            // The permission file row is shown only when no special artist type is chosen.
            bool shouldShowPermissionUI = settings.specialArtistType == SpecialArtistType.None;
            this.artistPermission.transform.parent.gameObject.SetActive(shouldShowPermissionUI);

            // ToggleSettings also recomputes the hit total and the palette usage stars for the
            // General tab.
            this.ToggleSettings();
            this.blockSave = false;
        }

		// Update static labels
		private void UpdateLabelHueControls() {
			// In grayscale mode the slider picks a brightness instead of a hue: 35 gives gray at V
			// 0.35, while in hue mode it gives HSV(0.35, 0.6, 0.95).
			this.songLabelHueLabel.text = this.songLabelGrayscale.isOn ? RDString.Get("editor.LevelSettings.songLabelValue") : RDString.Get("editor.LevelSettings.songLabelHue");
			this.songLabelHueText.text = $"{this.songLabelHue.value}%";
			this.songLabelHueResult.color = this.songLabelGrayscale.isOn ? Color.HSVToRGB(0f, 0f, this.songLabelHue.value / 100f) : Color.HSVToRGB(this.songLabelHue.value / 100f, 0.6f, 0.95f);
			this.songLabelHueBackground.sprite = this.songLabelGrayscale.isOn ? this.valueSprite : this.hueSprite;
		}

        public void Save() {
            if (this.blockSave) {
                return;
            }

            // All writes below happen inside a SaveStateScope, which is disposed only after the 2P
            // options have been rebuilt at the end.
            using (new SaveStateScope(true, false, false)) {
                RDLevelSettings settings = editor.levelSettings;

                // General

                for (int i = 0; i < settings.rankMaxMistakes.Length; i++) {
                    // A field that is not a non-negative integer is reset to the stored value, so
                    // '-3' or 'abc' restores the previous number.
                    int newValue = -1;
                    if (int.TryParse(this.maxMistakesList[i].text, out newValue) && newValue >= 0) {
                        settings.rankMaxMistakes[i] = newValue;
                    } else {
                        this.maxMistakesList[i].text = settings.rankMaxMistakes[i].ToString();
                    }
                }

                for (int i = 0; i < settings.rankDescription.Length; i++) {
                    settings.rankDescription[i] = this.rankDescriptionList[i].text;
                }

                settings.multiplayerAppearance = this.horizontalStripsOn.isOn ? MultiplayerAppearance.HorizontalStrips : MultiplayerAppearance.Rooms;
                settings.seizureWarning = this.seizureOnToggle.isOn;

                // An empty or unparsable volume falls back to 100, and the value is clamped to
                // 0..200 before being stored as a factor: '350' becomes 200 and 2.0, and 'abc'
                // becomes 100 and 1.0.
                if (string.IsNullOrEmpty(levelVolume.text)) {
                    levelVolume.text = "100";
                }
                int levelVolumeValue = 100;
                levelVolumeValue = int.TryParse(this.levelVolume.text, out levelVolumeValue) ? levelVolumeValue : 100;
                levelVolumeValue = Mathf.Clamp(levelVolumeValue, 0, 200);
                this.levelVolume.text = levelVolumeValue.ToString();
                settings.levelVolume = Mathf.Clamp(((float) levelVolumeValue / 100), 0, 2);

                // Picker colors are written back by index into editor.colorPalette.
                for (int i = 0; i < this.colorPalettePickers.Count; i++) {
                    editor.colorPalette[i] = this.colorPalettePickers[i].color;
                }

                // Export
                settings.author = this.author.text;
                settings.artist = this.artist.text;
                settings.song = this.song.text;
                settings.artistPermissionFileName = this.artistPermission.text;
				settings.artistLinks = this.artistLinks.text;
                settings.previewImageName = this.previewImage.text;
                settings.syringeIconName = this.syringeIcon.text;

                settings.description = this.description.text;
                settings.tags = this.tags.text;

                settings.songLabelHue = this.songLabelHue.value / 100f;
                settings.songLabelGrayscale = this.songLabelGrayscale.isOn;
                this.UpdateLabelHueControls();

                // Without a preview song, the timing fields are locked and reset to a 0-second
                // start and a 10-second duration.
                if (string.IsNullOrEmpty(previewSongName.text)) {
                    settings.previewSongName = string.Empty;
                    this.previewSongStartTime.interactable = false;
                    this.previewSongDuration.interactable = false;
                    this.previewSongStartTime.text = (0).ToString();
                    this.previewSongDuration.text = (10).ToString();
                } else {
                    settings.previewSongName = this.previewSongName.text;
                    this.previewSongStartTime.interactable = true;
                    this.previewSongDuration.interactable = true;

                    // Clamp values
                    float time = 0f;
                    // The start must parse and lie in 0..length - 1 seconds, otherwise it becomes
                    // 0; with a 30-second clip, 29.5 resets to 0.
                    if (string.IsNullOrEmpty(this.previewSongStartTime.text) || !float.TryParse(this.previewSongStartTime.text, out time) || time < 0f || time > this.previewSongLength - 1f) {
                        time = 0f;
                        this.previewSongStartTime.text = (0).ToString();
                        settings.previewSongStartTime = 0f;
                    } else {
                        settings.previewSongStartTime = time;
                    }

                    float duration = 0f;
                    // A duration outside 1..20 or one that does not parse becomes 10, and it is
                    // then cut to what remains of the clip after the start: length 30, start 25
                    // and duration 15 give 5.
                    duration = string.IsNullOrEmpty(this.previewSongDuration.text) || !float.TryParse(this.previewSongDuration.text, out duration) || duration < 1f || duration > 20f ? 10f : duration;
                    duration = duration < this.previewSongLength - time ? duration : this.previewSongLength - time;

                    this.previewSongDuration.text = duration.ToString();
                    settings.previewSongDuration = duration;
                }

                // The arrays of values are used as a reference here
                settings.difficulty = this.availableDifficulties[this.difficulty.value];
                settings.specialArtistType = this.availableArtistTypes[this.specialArtistType.value];
                settings.canBePlayedOn = this.availablePlayModes[this.canBePlayedOn.value];

                // Leaving BothModes clears any pair level and collapses the error row.
                if (settings.canBePlayedOn != LevelPlayMode.BothModes) {

                    // Reset the 2P level name to be empty and the dropdown index to be at 0
                    settings.separate2PLevelFilename = string.Empty;
                    this.separate2PLevel.value = 0;

                    // Update UI
                    this.separate2PLevel.interactable = false;
                    this.separate2PLevelErrorText.gameObject.SetActive(false);
                    // Reset size fitter back to what it was at start
                    this.separate2PLevelContainer.sizeDelta = new Vector2(this.separate2PLevelContainer.sizeDelta.x, this.separate2PLevelRectDefaultHeight);
                } else {
                        this.separate2PLevel.interactable = true;
                        // The pair file name is cleared first and set again only when a real entry
                        // is selected and that file exists next to the opened level, so a 'none'
                        // or 'missing' selection stores an empty name.
                        settings.separate2PLevelFilename = string.Empty;

                    if (this.separate2PLevel.options.Count > 0) {
                        string ourLevelPathDirWithoutFileName = Path.GetDirectoryName(editor.openedFilePath);
                        // The option text is used as a file name in the opened level's folder.
                        string possiblePair2PFileName = this.separate2PLevel.options[this.separate2PLevel.value].text;
                        string possiblePair2PFilePath = Path.Combine(ourLevelPathDirWithoutFileName, possiblePair2PFileName);
                        
                        // If index is 0, None is selected
                        if (this.separate2PLevel.value == 0 || !RDFile.Exists(possiblePair2PFilePath)) {
                            this.separate2PLevelErrorText.gameObject.SetActive(false);
                            this.separate2PLevelContainer.sizeDelta = new Vector2(this.separate2PLevelContainer.sizeDelta.x, this.separate2PLevelRectDefaultHeight);
                        } else {
                            settings.separate2PLevelFilename = possiblePair2PFileName;
                        }
                    }
                }

                bool shouldShowPermissionUI = settings.specialArtistType == SpecialArtistType.None;
                this.artistPermission.transform.parent.gameObject.SetActive(shouldShowPermissionUI);

                // The settings are assigned back while still inside the save scope.
                editor.levelSettings = settings;

                if (settings.canBePlayedOn == LevelPlayMode.BothModes) {
                    // Rebuilding the options can fire the dropdown listener, but blockSave is set
                    // during the rebuild, so any Save it triggers returns at once.
                    this.LoadSeparate2PLevelOptions();
                }
            }
        }

        public void ToggleSettings() {
            // Tab visibility follows the two toggles; showing Export once enables the
            // required-field asterisks in LateUpdate.
            this.general.SetActive(this.generalToggle.isOn);
            this.export.SetActive(this.exportToggle.isOn);

            if (this.export.activeSelf) {
                this.hasSelectedExportOnce = true;
            }

            if (this.generalToggle.isOn) {
                // One flag per palette slot; the 21 slots match the picker count indexed at the
                // end of this block.
                bool[] colorPaletteUsed = new bool[21];

                List<LevelEvent_Base> currentEvents = new List<LevelEvent_Base>();
                foreach (var eventControl in editor.eventControls) {
                    currentEvents.Add(eventControl.levelEvent);
                }

                // Bar lengths are computed on the current event list before hits are counted from
                // the same list.
                game.currentLevel.CalculateCrotchetsInEachBar(currentEvents);

                foreach (var levelEvent_Base in currentEvents) {
                    if (levelEvent_Base.active && levelEvent_Base != null) {
                        Tab tab = levelEvent_Base.tab;
                        // Only events on these four tabs are scanned for the palette colors they
                        // use.
                        if (tab == Tab.Actions || tab == Tab.Rooms || tab == Tab.Sprites || tab == Tab.Windows) {
                            levelEvent_Base.GetPaletteColorsUsed(colorPaletteUsed);
                        }
                    }
                }

                // The total is prefixed with the localized label, and the font is chosen to fit
                // the resulting string.
                int totalHits = game.currentLevel.CountHits(currentEvents);
                this.totalHits.text = RDString.Get("editor.LevelSettings.totalHits") + " " + totalHits;
                this.totalHits.font = RDString.GetAppropiateFontForString(this.totalHits.text);

                // A star appears next to each palette color used by at least one scanned active
                // event.
                for (int i = 0; i < 21; i++) {
                    this.colorPalettePickers[i].star.gameObject.SetActive(colorPaletteUsed[i]);
                }
            }
        }

        /// <summary>
        /// Type 0 selects the preview image with a limit of 2,000,000 bytes, type 1 the syringe
        /// icon with 20,000, and any other value the artist permission file with -1 passed as the
        /// limit.
        /// </summary>
        public void ShowSelectorForImage(int type) {
            int maxImageFileSize = -1;
            InputField fileNameInputField;
            if (type == 0) {
                maxImageFileSize = 2000000;
                fileNameInputField = this.previewImage;
            } else if (type == 1) {
                maxImageFileSize = 20000;
                fileNameInputField = this.syringeIcon;
            } else {
                fileNameInputField = this.artistPermission;
            }

            string path = RDEditorUtils.ShowFileSelectorForImage(RDString.Get("editor.dialog.selectImage"), maxImageFileSize);
            
            if (!string.IsNullOrEmpty(path)) {
                // The selected path is treated as relative to the opened level's folder.
                string workingDirectory = Path.GetDirectoryName(editor.openedFilePath);

                FileInfo fileInfo = new FileInfo(workingDirectory + Path.DirectorySeparatorChar + path);
                long fileSize = fileInfo.Length;
                // The size is only logged here; the limit itself is passed to the file selector.
                printe("image size: " + fileSize + " bytes");

                fileNameInputField.text = path;
                this.Save();
            }
        }

        /// <summary>
        /// Rebuilds the 2P dropdown with 'none' at index 0, then every other .rdlevel file in the
        /// opened level's folder except the level itself and backup.rdlevel, and then a 'missing'
        /// entry when the stored pair name is not among the files.
        /// </summary>
        public void LoadSeparate2PLevelOptions() {
            // Stop saving
            this.blockSave = true;
            this.separate2PLevel.ClearOptions();
            this.separate2PLevelOptions = new List<string>();
            
        		// Insert None at index 0 every time
            this.separate2PLevelOptions.Add(RDString.Get(NoneSelectedToken));

            bool wasFound = false;
            int newIndex = 0;

            if (!string.IsNullOrEmpty(this.editor.openedFilePath)) {
                string ourLevelPathDirWithoutFileName = Path.GetDirectoryName(this.editor.openedFilePath);
                string ourFileName = Path.GetFileName(this.editor.openedFilePath);

                string[] files = RDUtils.GetFilesWithExtension(ourLevelPathDirWithoutFileName, "rdlevel");

                // backup file which is initially loaded when app opens
                string blankBackupFileName = "backup.rdlevel";

                foreach (var variable in files) {
                    string fileName = Path.GetFileName(variable);
                    if (fileName != blankBackupFileName && fileName != ourFileName) {
                        this.separate2PLevelOptions.Add(fileName);
                    }

                    // Matching is checked against every file in the folder, and newIndex is the
                    // last option index at the moment of the match.
                    if (fileName == this.editor.levelSettings.separate2PLevelFilename) {
                        wasFound = true;
                        newIndex = this.separate2PLevelOptions.Count - 1;
                    }
                }

                // If the name saved wasn't found, show it, then they can change it back
                if (!String.IsNullOrEmpty(this.editor.levelSettings
                    .separate2PLevelFilename) && !wasFound) {
                    this.separate2PLevelOptions.Add(this.editor.levelSettings.separate2PLevelFilename + " " + RDString.Get(MissingSelectedToken));
                }
            }

            this.separate2PLevel.AddOptions(this.separate2PLevelOptions);

            // The 'missing' entry is selected only while the dropdown has not been changed since
            // the last UpdateUI.
            if (!this.hasSelectedSeparate2PLevel && !wasFound && !string.IsNullOrEmpty(this.editor.levelSettings.separate2PLevelFilename)) {
                
                // Set the last index to be the file name which wasn't found, so that the user can change it back to what it was
               this.separate2PLevel.value = this.separate2PLevel.options.Count - 1;
            }

            if (wasFound) {
                this.separate2PLevel.value = newIndex;

                float newSize = this.separate2PLevelRectDefaultHeight;
                // When the stored pair file is present, it is validated, and the row grows by the
                // error label's height if any error is found.
                if (LevelValidation.GetSeparate2PLevelErrors(Path.GetDirectoryName(editor.openedFilePath), editor.levelSettings.separate2PLevelFilename) != LevelErrorName.None) {
                    this.separate2PLevelErrorText.gameObject.SetActive(true);
                    newSize += this.separate2PLevelErrorRect.sizeDelta.y;
                } else {
                    this.separate2PLevelErrorText.gameObject.SetActive(false);
                }
                this.separate2PLevelContainer.sizeDelta = new Vector2(this.separate2PLevelContainer.sizeDelta.x, newSize);
            }
            
            // Start saving
            this.blockSave = false;
        }

        /// <summary>
        /// Stops any preview before opening the audio dialog; ShowSelectorForSong then loads and
        /// checks the chosen file.
        /// </summary>
        public void BrowsePreviewSong() {
            this.previewSongPlayerImage.sprite = editor.playSprite;
            this.previewSongPlayer.Stop();
            string soundFile = RDEditorUtils.ShowFileSelectorForAudio(RDString.Get("editor.dialog.selectSound"));

            if (!string.IsNullOrEmpty(soundFile)) {
                StartCoroutine(this.ShowSelectorForSong(soundFile));
            }
        }

        /// <summary>
        /// Loads the clip, shows its length or a load error in the message row, and then saves
        /// once.
        /// </summary>
        IEnumerator ShowSelectorForSong(string audioFilename) {

            // Block settings UI from saving each time its values are set here if things are set up wrong
            // We save manually after this if everything went right
            this.blockSave = true;
            // The message row stays visible whether loading succeeds or fails, so the container is
            // expanded to the max height first.
            this.previewSongContainer.sizeDelta = new Vector2(this.previewSongContainer.sizeDelta.x, this.previewSongMaxHeight);
            this.previewSongMessage.gameObject.SetActive(true);

            var loadAudio = new CoroutineWithData(this, RDEditorUtils.AudioClipFromFilename(audioFilename));
            yield return loadAudio.coroutine;
            RDAudioLoadResult result = (RDAudioLoadResult) loadAudio.result;

            this.blockSave = true;
            // On success the name goes into the field and the clip is kept for playback; on
            // failure the browse and loop buttons are hidden, and loadedClip keeps its previous
            // value.
            if (result.type == RDAudioLoadType.Okay) {
                this.previewSongLength = result.clip.length;
                this.previewSongMessage.text = $"{RDString.Get(previewSongTotalDurationToken)}: {this.previewSongLength}{RDString.Get(SecondsToken)}";

                this.previewSongName.text = audioFilename;
                loadedClip = result.clip;
                this.browseButton.SetActive(true);
                this.previewLoopButton.SetActive(true);

            } else {
                this.previewSongMessage.text = RDString.GetEnumValue(result.type);
                this.browseButton.SetActive(false);
                this.previewLoopButton.SetActive(false);
            }
            // The Save that follows reads previewSongName and clamps the start and duration
            // against the new previewSongLength.
            this.blockSave = false;

            // Save manually once finished checking the song and it being valid or not
            this.Save();
        }

		/// <summary>
		/// Play/stop toggle for the preview; it does nothing until a clip is loaded and both timing
		/// fields parse as numbers.
		/// </summary>
		public void TogglePlayPreviewSong() {

			if (this.loadedClip == null || !float.TryParse(this.previewSongStartTime.text, out float time) || !float.TryParse(this.previewSongDuration.text, out float duration)) {
				return;
			}

			if (this.previewSongPlayer.Playing) {
				this.previewSongPlayerImage.sprite = editor.playSprite;
				this.previewSongPlayer.Stop();
				return;
			}

            // Plays the loaded clip from the start time for the given duration, and the icon
            // switches to pause.
            this.previewSongPlayerImage.sprite = editor.pauseSprite;
			this.previewSongPlayer.Play(this.loadedClip, time, duration);

            // Pause the main level song when playing the preview
            if (editor.isPlaying) {
                editor.PlayPauseButtonClick();
            }
		}

		/// <summary>
		/// Starts playback first if needed, so that SeekToEnd acts on a playing preview.
		/// </summary>
		public void SeekPlayPreviewSongLoop() {
            if (!this.previewSongPlayer.Playing) {
                this.TogglePlayPreviewSong();
            }
            this.previewSongPlayer.SeekToEnd();
        }

		/// <summary>
		/// Runs on each keystroke in the timing fields and restarts a playing preview with the new
		/// window only when the start is within 0..length - 1 and the duration within 1..20, the
		/// same ranges Save enforces.
		/// </summary>
		void UpdatePlayPreviewSong() {
			if (this.loadedClip == null || !float.TryParse(this.previewSongStartTime.text, out float time) || !float.TryParse(this.previewSongDuration.text, out float duration)) {
				return;
			}

			if (this.previewSongPlayer.Playing && time >= 0f && time <= this.loadedClip.length - 1f && duration >= 1f && duration <= 20f) {
				this.previewSongPlayer.Play(this.loadedClip, time, duration);
			}
		}

        /// <summary>
        /// Refreshes the artist suggestion popup for the current text; it does nothing until the
        /// web service artist list is available.
        /// </summary>
        public void ToggleArtistPopup(string search, float yPos, InputField artistField) {
            
            if (EditorWebServices.artists == null) {
                return;
            }
            
            // When the opened level has changed since the last call, no popup rows are built and
            // the popup is not shown, though the badge and the exact match are still updated.
            bool shouldHideDisclaimer = this.levelPath != this.editor.openedFilePath;
            this.levelPath = this.editor.openedFilePath;
            // Create a level approval badge in the artist field if there isn't one
            if (this.approvalLevelBadge == null) {
                GameObject go = Instantiate(approvalLevelPrefab, this.artist.transform);
                this.approvalLevelBadge = go.GetComponent<ApprovalLevelBadge>();
                this.approvalLevelBadge.rectTransform.AnchorPosX(-3);
                this.approvalLevelBadge.UpdateUI(ApprovalLevel.Pending, true);
            }
            
            // Save the search string to level settings
            this.editor.levelSettings.artist = search;
            
            string trimmedSearch = search.Trim();
            // Blank input hides the popup and resets the badge to pending.
            if (trimmedSearch == "") {
                this.artistPopup.gameObject.SetActive(false);
                this.approvalLevelBadge.UpdateUI(ApprovalLevel.Pending, true);
                return;
            }
            search = trimmedSearch.ToLower();

            
            // Candidates exclude pending artists and match the lowercased search as a substring,
            // so 'ab' matches both 'Abc' and 'Tab'.
            var list = (from item in EditorWebServices.artists.AsParallel() where item.approvalLevel != ApprovalLevel.Pending && item.name.ToLower().Contains(search) select item).ToList();

            // remove all the current options
            foreach (Transform item in this.artistContainer.transform) {
                // The add-artist row lives in the same container and is kept for reuse.
                if (item.gameObject != this.addArtist) {
                    Destroy(item.gameObject);
                }
            }
            
            bool addArtistActive = false;
            bool foundNameMatch = false;
            int arrayLength = 0;
            currentArtist = null;
            addArtist.SetActive(false);
            currentArtistDisclaimerAction = null;
	        if (list != null && list.Count > 0) {
                    
                    // Get artist data of the item that was exactly typed, tweak UI based off of that
                    foreach (var item in list) {
                        // Only the first exact name match, ignoring case, sets the badge,
                        // currentArtist and the disclaimer action.
                        if (!foundNameMatch && item.name.ToLower() == search) {
                            this.approvalLevelBadge.UpdateUI(item.approvalLevel, true);
                            currentArtist = item;
                            foundNameMatch = true;
                            currentArtistDisclaimerAction = () => {
                                this.artistUIDisclaimer.SetData(item, artistField, true);
                            };
                        }
                        
                        if (!shouldHideDisclaimer) {
                            GameObject go = Instantiate(this.artistPrefab, this.artistContainer);
                            ArtistUISettings data = go.GetComponent<ArtistUISettings>();
                            data.SetData(item.name, item.approvalLevel);
                        
                            // Clicking a suggestion closes the popup and opens the disclaimer for
                            // that artist.
                            data.button.onClick.AddListener(() =>
                            {
                                HideArtistDropdown();
                                this.artistUIDisclaimer.SetData(item, artist, false);
                            });
                        }
                    }
                    
		            arrayLength = list.Count;
                    
                    // Add an extra name option ("Add (name)") if the artist typed doesn't exist yet
	                    if (!foundNameMatch) {
	                        // Without an exact match, an extra 'add' row is counted, so two
	                        // matches give three rows.
	                        arrayLength += 1;
                            this.approvalLevelBadge.UpdateUI(ApprovalLevel.Pending, true);
	                    }
	                
	                    if (!shouldHideDisclaimer) {
	                        addArtist.SetActive(!foundNameMatch);
	                        addArtistActive = !foundNameMatch;
	                    }
	        } else if (!shouldHideDisclaimer) {
	            addArtist.SetActive(true);
	            addArtistActive = true;
	            arrayLength += 1;
	        }
            
            // After a level change, or a forced close in this frame, the data above is updated but
            // the popup stays closed.
            if (shouldHideDisclaimer || this.forceCloseArtistPanel) {
                return;
            }

            if (addArtistActive) {
                // The placeholder in the localized text is replaced with the typed name, which
                // keeps its original case.
                addArtistText.text = RDString.Get(addArtistKey).Replace(addArtistToken, trimmedSearch);
                addArtistText.font = RDString.GetAppropiateFontForString(addArtistText.text);
                // The add row is moved last so that it appears after the suggestion rows.
                addArtist.transform.SetAsLastSibling();
            }

		    // Content height is rows × 16 + 4, so 3 rows give 52; the popup itself is capped at
		    // artistRectMaxHeight, while the container can be taller.
		    float myList = arrayLength * artistPrefabHeight + artistPopupPaddingHeight;

		    // Aligns the popup with the field's world y, then moves it 17 units down in anchored
		    // space so it sits below the field.
		    this.artistPopup.position = this.artistPopup.position.WithY(yPos);
		    this.artistPopup.anchoredPosition = this.artistPopup.anchoredPosition.WithY(this.artistPopup.anchoredPosition.y - 17f);
            
		    this.artistContainer.sizeDelta = new Vector2(this.artistContainer.sizeDelta.x, myList);

		    float myHeight = Mathf.Min(myList, this.artistRectMaxHeight);

		    this.artistPopup.sizeDelta = new Vector2(this.artistPopup.sizeDelta.x, myHeight);
		    this.artistPopup.gameObject.SetActive(true);

            // On a click outside the popup: nothing happens if the disclaimer is already open, the
            // disclaimer opens for an exact match if there is one, and otherwise both are closed.
            editor.ShowPopupBlocker(() =>
            {
                if (this.artistUIDisclaimer.gameObject.activeSelf) {
                    return;
                }
                if (currentArtist != null) {
                    this.artistUIDisclaimer.SetData(currentArtist, artist, false);
                } else {
                    this.artistUIDisclaimer.gameObject.SetActive(false);
                    this.HideArtistDropdown();
                }
            });
        }

        /// <summary>
        /// Hides the popup and its blocker and keeps ToggleArtistPopup from reopening it until the
        /// next LateUpdate.
        /// </summary>
        public void HideArtistDropdown() {
            this.artistPopup.gameObject.SetActive(false);
            this.editor.popupBlocker.gameObject.SetActive(false);
            
            this.forceCloseArtistPanel = true;
        }

        /// <summary>
        /// Adding a new artist only closes the dropdown here.
        /// </summary>
        public void NewArtist() {
            HideArtistDropdown();
        }
    }
}
