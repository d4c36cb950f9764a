/*
 * Runs the custom level select screen. It opens on a ward menu (library, workshop, import, exit)
 * and, once the library is chosen, lays out up to eleven pooled syringe objects around the current
 * level while a LevelDetail panel shows that level. Update routes input by state in a fixed order:
 * ward menu, empty library, search, browsing, then a selected level. Changing level shifts the
 * syringes on a wrapping layout and restarts SendLevelDataToLevelDetail, which loads the level's
 * files into a small ordered cache keyed by path. CachedData keeps static copies of list, search
 * and current level so a later scene load can restore them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The scene component; Awake stores it in scnBase._instance, so the static instance property and
/// the nested WardOption callbacks reach it through that field.
/// </summary>
public class scnCLS : scnBase {

	// Custom Colors
	[Header("Colors")]
	public Color SearchBorderUnselectedColor = new Color(0f, 0.7960785f, 0.5686275f, 1f);
	public Color SearchExteriorBorderBrightColor = new Color(0.7058824f, 1f, 0.937255f, 1f);
	public Color SearchExteriorBorderDarkColor = new Color(0f, 0.7921569f, 0.5647059f, 1f);
	public Color SearchExteriorBorderDefaultColor = new Color(0f, 0.5333334f, 0.4313726f, 1f);
	public Color DetailOptionSquareColorSelected = new Color(0.3843138f, 0.4588236f, 0.7411765f, 1f);
	public Color DetailOptionSquareColorUnselected = new Color(0.7411765f, 0.7607844f, 0.8705883f, 1f);

	//Const values
	public const float TimeToMoveLevel = 0.1f;
	/// <summary>
	/// Wait before SendLevelDataToLevelDetail loads a level. It is also the syringe slide time in
	/// search mode, the stagger factor in ToggleLevels and the fade time of the scroll bar when
	/// levels hide.
	/// </summary>
	private const float TimeToUpdateDetail = 0.2f;
	/// <summary>
	/// Size of the syringe pool built in Awake. Lists with at least this many levels use the
	/// wrapping layout, in which syringes at the edges take new data as the list scrolls.
	/// </summary>
	public const int MaxVisibleLevels = 11;
	public const float SearchModeLevelXPos = -31f;
	/// <summary>
	/// Lists of this many levels or fewer do not wrap in ShowSyringes or ChangeLevel. Each level
	/// keeps one syringe, and the whole column slides so that the current level sits in the middle
	/// slot.
	/// </summary>
	public const int FewLevelsLimit = 8;
	public const float ToggleLevelSelectionDuration = 0.6f;
	private const float FadeTransitionDuration = 0.6f;
	private const float DetailFallAnimDelay = 0.3f;
	private const float WardSelectionAnimDuration = 0.5f;
	/// <summary>
	/// Distance syringes move left when the level list hides, and the offset at which they start
	/// before ToggleLevels slides them in.
	/// </summary>
	public const float HiddenXPosOffset = 200f;
	public const float SyringeTextMaxWidth = 109f;
	public const float LevelDetailAuthorMaxWidth = 83f;
	/// <summary>
	/// Page size for left and right jumps in ChangeManyLevels. Update only allows those jumps when
	/// the list has more than this many levels.
	/// </summary>
	private const int ChangeLevelPageQuantity = 6;
	/// <summary>
	/// Ten spaces placed between the two copies of a scrolling label. Its length times
	/// TimeToMoveLevel (10 × 0.1 = 1 s) is also the delay set on the scroll tween.
	/// </summary>
	public const string ArtistSongHorizontalSeparator = "          ";

	/// <summary>
	/// Shortcut rows passed to infoPanel.UpdateShortcutsRow for each screen state: library
	/// browsing, empty library, a selected level, search and ward menu.
	/// </summary>
	public static readonly KeyCode[] LibraryDefaultShortcuts = new KeyCode[]{
		KeyCode.Tab,
		KeyCode.Escape,
		KeyCode.S,
		KeyCode.Space
	};
	public static readonly KeyCode[] LibraryEmptyShortcuts = new KeyCode[]{
		KeyCode.Tab,
		KeyCode.Escape,
		KeyCode.Space
	};
	public static readonly KeyCode[] LibraryDetailShortcuts = new KeyCode[]{
		KeyCode.Tab,
		KeyCode.Escape,
		KeyCode.Space
	};
	public static readonly KeyCode[] SearchShortcuts = new KeyCode[]{
		KeyCode.Tab,
		KeyCode.Escape,
		KeyCode.Return,
	};
	public static readonly KeyCode[] WardShortcuts = new KeyCode[]{
		KeyCode.Tab,
		KeyCode.Escape,
		KeyCode.I,
		KeyCode.Space
	};

	/// <summary>
	/// The as-cast yields null when the registered scene object is a different scnBase subclass.
	/// </summary>
	public static scnCLS instance
	{
		get {
			return scnBase._instance as scnCLS;
		}
	}

	/// <summary>
	/// Static state that survives a scene change. SaveData copies the live screen into it. Start
	/// treats hasSavedData as "coming back", and LoadLevelsData reads the data and then calls
	/// ClearData.
	/// </summary>
	[Serializable]
	public static class CachedData
	{
		public static List<CustomLevelData> levelsData;
		public static CustomLevelData currentLevelData;
		public static string currentLevelPath;
		public static LevelPendingData levelFileData;
		public static string searchInput;
		public static bool hasSavedData = false;
		public static LevelDetail.LevelSpeed levelSpeed;
		public static bool selectedSearchedLevel;

		public static void SaveData()
		{
			scnCLS instance = scnCLS.instance;
			levelsData = instance.levelsData;
			currentLevelPath = instance.levelDetail.CurrentLevelData.path;
			levelFileData = instance.CurrentLevelPendingData;
			currentLevelData = instance.levelDetail.CurrentLevelData;
			// A search term is kept only while search results are on screen, so coming back
			// restores the search only if the player left from a searched level.
			searchInput = instance.showingSearchContent ? instance.lastSearchInput : string.Empty;
			levelSpeed = instance.levelDetail.CurrentLevelSpeedName;
			selectedSearchedLevel = instance.showingSearchContent;
			hasSavedData = true;
		}

		/// <summary>
		/// Resets everything except selectedSearchedLevel. ToggleSearchMode clears that flag itself
		/// when it uses it.
		/// </summary>
		public static void ClearData()
		{
			scnCLS instance = scnCLS.instance;
			levelsData = new List<CustomLevelData>();
			currentLevelPath = string.Empty;
			levelFileData = null;
			currentLevelData = new CustomLevelData();
			searchInput = string.Empty;
			levelSpeed = LevelDetail.LevelSpeed.Normal;
			hasSavedData = false;
		}
	}

	/// <summary>
	/// Per-level cache entry in lastLevelsPendingData: preview image, preview clip and the level
	/// hash. AddLevelFileDataToCache creates entries with a null clip, so the clip can arrive
	/// later.
	/// </summary>
	[Serializable]
	public class LevelPendingData
	{
        public Texture previewImage;
		public AudioClip clip;
		public string hash;
	}

	/// <summary>
	/// First and Last come from PageUp and PageDown. NextPage and PreviousPage come from right and
	/// left, moving ChangeLevelPageQuantity levels.
	/// </summary>
	enum ChangeManyLevelsOption
	{
		First,
		Last,
		NextPage,
		PreviousPage
	}

	/// <summary>
	/// One sign in the ward menu. CurrentWardOptionIndex calls Hide on the old option and Show on
	/// the new one.
	/// </summary>
	[Serializable]
	public class WardOption
	{
		public WardOptionName name;
		public RectTransform rect;
		public GameObject signSilhouette;
		public GameObject detailContainer;
		public string detailTitleToken;
		public string detailDescriptionToken;
		public Image signImage;
		public Image signBaseImage;
		public Image signFlashImage;
		public SpriteAnimation spriteAnimation;
		public Sprite DefaultSprite;
		public SpriteAnimation.SpriteAnimationData introAnimData;
		public SpriteAnimation.SpriteAnimationData idleAnimData;

		/// <summary>
		/// Delayed call that swaps the intro animation for the idle loop. It is kept so Hide can
		/// cancel it if the option loses focus within 0.4 s.
		/// </summary>
		Tween idleTween;

		const float WardOptionUnselectedX = -13f;
		const float WardOptionAnimDuration = 0.3f;

		/// <summary>
		/// Slides the sign back to x = -13 with an overshoot ease that runs on unscaled time, hides
		/// the detail, greys the base and resets the sprite to its default.
		/// </summary>
		public void Hide()
		{
			if (idleTween != null) idleTween.Kill();
			rect.DOKill();
			rect.DOAnchorPosX(WardOptionUnselectedX, WardOptionAnimDuration).SetEase(Ease.OutBack).SetUpdate(true);
			detailContainer.SetActive(false);
			signSilhouette.SetActive(true);
			signBaseImage.color = new Color(0.7f, 0.7f, 0.7f);
			spriteAnimation.Stop();
			signImage.sprite = DefaultSprite;
		}

		/// <summary>
		/// Slides the sign to x = 0. When the slide ends it turns off the static noise that
		/// CurrentWardOptionIndex turned on, but only after Start has marked the first index as
		/// set.
		/// </summary>
		public void Show()
		{
			rect.DOKill();
			rect.DOAnchorPosX(0f, WardOptionAnimDuration).SetEase(Ease.OutBack).SetUpdate(true)
				.OnComplete(() =>
				{
					if (instance.SetFirstCurrentWardOptionIndex)
						instance.ShowDetailStaticNoise = false;
				});

            // When the workshop overlay is unavailable, the workshop detail panel stays hidden;
            // the setter shows a replacement description in its place.
            bool visible = true;
            if (name == WardOptionName.OpenSteamWorkshop && !SteamWorkshop.OverlayEnabled())
                visible = false;
            detailContainer.SetActive(visible);
            signSilhouette.SetActive(false);
			signBaseImage.color = Color.white;
			spriteAnimation.currentAnimationData = introAnimData;
			spriteAnimation.Play();
			// After 0.4 s the intro animation is stopped and the idle animation data is played in
			// its place.
			idleTween = DOVirtual.DelayedCall(0.4f, () =>
			{
				spriteAnimation.Stop();
				spriteAnimation.currentAnimationData = idleAnimData;
				spriteAnimation.Play();
			});
		}
	}

	public enum WardOptionName
	{
		Library,
		OpenSteamWorkshop,
		ImportLevels,
		Exit,
	}

	/// <summary>
	/// Set by Update after a change key has been held for 0.5 s of non-moving time. It lets a held
	/// key call ChangeLevel again as soon as the previous move ends, and makes ChangeLevel fade all
	/// overlays.
	/// </summary>
	[NonSerialized]
	public bool scrollingFaster;
	[NonSerialized]
	public bool showingSearchContent;
	/// <summary>
	/// Indices into levelsData of the levels matching the current search. A position in the
	/// searched list maps back to a levelsData index through this list.
	/// </summary>
	[NonSerialized]
	public List<int> searchLevelsDataIndex;
	[NonSerialized]
	[Header("General")]
	public bool hasLoadedAnyLevel;
    [NonSerialized]
	public List<CustomLevelSyringe> showableLevels;
	[NonSerialized]
	public List<CustomLevelSyringe> visibleLevels;
	[NonSerialized]
	public List<CustomLevelData> levelsData;
	public GameObject customLevelPrefab;
	public RectTransform levelListContainer;
	public Image raycastBlocker;
	public LevelImporter levelImporter;
	public PreviewSongPlayer previewSongPlayer;
	public Image fadeTransitionImage;
	/// <summary>
	/// Each coroutine field is replaced with a fresh enumerator before it is restarted, so
	/// StopCoroutine always targets the instance last started.
	/// </summary>
	public IEnumerator sendLevelDataToLevelDetailCoroutine;
	public IEnumerator loadLevelPendingFilesCoroutine;
	public IEnumerator playLevelPreviewAudioClipCoroutine;
	public IEnumerator selectLevelCoroutine;
	public IEnumerator deselectLevelCoroutine;
	public GameObject detailStaticNoiseAnimation;
	public RDDialog dialog;
	public KeyInfoPanel infoPanel;
	public List<LevelErrorName> currentLevelErrors;

	[Header("Level Detail")]
	public LevelDetail levelDetail;
	public GameObject levelNeverSelectedDetail;
	public Text levelNeverSelectedDetailText;

	[Header("Ward")]
	public LEDSign wardLEDSign;
	public GameObject wardContainer;
	public GameObject wardDetailContainer;
	public List<WardOption> wardOptions;
	public RectTransform wardOptionsContainer;
	public RectTransform wardArrowsContainer;
	public RectTransform wardDetailTitleDescriptionRect;
	public Text wardDetailTitleText;
	public Text wardDetailTitleDescription;

	[Header("Change Level")]
	public Scrollbar levelsScrollBar;
	public CanvasGroup levelsScrollBarCanvasGroup;
	/// <summary>
	/// Insertion-ordered cache of LevelPendingData keyed by level path. Index 0 is the oldest entry
	/// and is the one evicted.
	/// </summary>
	public OrderedDictionary lastLevelsPendingData;

	[Header("Level Selection")]
	public AnimationCurve SelectedLevelPushCurve;
	public AnimationCurve SelectedLevelReleaseCurve;
	public AnimationCurve SyringeDetailPushCurve;
	public AnimationCurve SyringeDetailReleaseCurve;

	[Header("Search Bar")]
	public RectTransform searchBarContainer;
	public InputField searchBarInputField;
	public Button searchBarCloseButton;
	public Button searchBarBackgroundButton;
	public Image searchBarBorder;
	public Image searchBarExteriorBorder;
	public RectTransform searchBarBackground;

	[NonSerialized]
	public int beforeSearchLevelIndex;

	[Header("Search Detail Screen")]
	public GameObject searchDetailContainer;
	public SpriteAnimation searchingIconAnim;
	public Text levelsFoundText;

	[Header("Audio")]
	public AudioSource backgroundMusicAudioSrc;
	public AudioSource staticNoiseAudioSrc;
	/// <summary>
	/// Tween that fades the scroll bar. It is kept so a new show can cancel a pending delayed hide.
	/// </summary>
	private DG.Tweening.Tweener scrollbarTween;
	private string lastSearchInput;
	private bool hidingLevels;
	/// <summary>
	/// Number of ChangeLevel steps since the keys were last released. Update resets it to 0 and
	/// then loads the level detail once.
	/// </summary>
	private int levelsScrolled;
	/// <summary>
	/// True while a ChangeLevel move animation runs. A delayed call clears it after the move
	/// duration.
	/// </summary>
	private bool isChangingLevel;
	private bool fadedLevels;
	private bool finishedSyringeDetailFirstPartAnim;
	private bool searchedOnce;
	private bool _searching;
	private bool _selectedLevel;
	private bool _canReceiveInput;
	private bool _showDetailStaticNoise;
	private bool _showingWard;
	/// <summary>
	/// False until Start has set the first ward option. Until then the CurrentWardOptionIndex
	/// setter neither skips equal values nor starts static noise.
	/// </summary>
	private bool SetFirstCurrentWardOptionIndex;
	private bool pressingChangeLevelKey;
	private bool lastChangeLevelKeyWasDown;
	/// <summary>
	/// Cleared while a level changes and set again when SendLevelDataToLevelDetail finishes.
	/// Selecting, page jumps, random pick and entering search all wait for it.
	/// </summary>
	private bool canSelectLevel;
	private float fastScrollingTime;
	private int _currentLevelIndex;
	private int _currentWardOptionIndex;
	private GameObject lastFocusedGameObject;

	/// <summary>
	/// Looks up the cache entry for the level shown in the detail panel. It returns null when that
	/// path is not cached, and the setter only replaces entries that already exist; it never adds
	/// one.
	/// </summary>
	public LevelPendingData CurrentLevelPendingData
	{
		get
		{
			string key = levelDetail.CurrentLevelData.path;
			if (lastLevelsPendingData.Contains(key))
				return (LevelPendingData)lastLevelsPendingData[key];
			return null;
		}
		set
		{
			string key = levelDetail.CurrentLevelData.path;
			if (lastLevelsPendingData.Contains(key))
				lastLevelsPendingData[key] = value;
		}
	}

	/// <summary>
	/// Half the visible syringes, rounded down: 11 visible gives 5, 9 gives 4.
	/// </summary>
	public int MaxHalfLength {
		get { return Mathf.FloorToInt(visibleLevels.Count / 2f); }
	}

	/// <summary>
	/// The text, the detail container and the focused object are updated on every set. The bar
	/// animations below run only when the value actually changes.
	/// </summary>
	public bool Searching {
		get { return _searching; }
		set {
			bool sameVal = _searching == value;
			_searching = value;
			if (!_searching)
				levelsFoundText.text = string.Empty;
			else
				canSelectLevel = false;
			searchDetailContainer.SetActive(_searching);
			// The input field gets focus only when searching and the level list has been shown at
			// least once. Otherwise nothing is selected.
			GameObject selected = _searching && showedAnyLevel ? searchBarInputField.gameObject : null;
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(selected);
			if (sameVal)
				return;

			float yPos = _searching ? 0f : -14f;
			searchBarBackground.DOKill();
			searchBarBackground.DOAnchorPosY(yPos, DetailFallAnimDelay)
				.SetEase(Ease.OutQuint)
				.SetUpdate(true);

			Color borderColor = _searching ? Color.white : SearchBorderUnselectedColor;
			searchBarBorder.DOKill();
			searchBarBorder.DOColor(borderColor, DetailFallAnimDelay)
				.SetEase(Ease.InCirc)
				.SetUpdate(true);

			searchBarExteriorBorder.DOKill();
			if (_searching)
			{
				// The exterior border fades to the dark tint in 0.15 s, then yoyos forever between
				// dark and bright until DOKill stops it when searching ends.
				searchBarExteriorBorder.DOColor(SearchExteriorBorderDarkColor, 0.15f)
					.SetEase(Ease.InCirc)
					.SetUpdate(true)
					.OnComplete(() =>
					{
						searchBarExteriorBorder.DOColor(SearchExteriorBorderBrightColor, 0.15f)
							.SetEase(Ease.InCirc)
							.SetUpdate(true)
							.SetLoops(-1, LoopType.Yoyo);
					});
			}
			else
			{
				searchBarExteriorBorder.DOColor(SearchExteriorBorderDefaultColor, DetailFallAnimDelay)
					.SetEase(Ease.InCirc)
					.SetUpdate(true);
			}
		}
	}

	public bool SelectedLevel
	{
		get { return _selectedLevel; }
		// Clearing the selection also resets the detail panel's chicken sleep timer.
		set {
			_selectedLevel = value;
			if (!_selectedLevel)
				levelDetail.currentChickenSleepTime = 0f;
		}
	}

	/// <summary>
	/// The raycast blocker catches pointer clicks exactly while input is disabled.
	/// </summary>
	public bool CanReceiveInput
	{
		get { return _canReceiveInput; }
		set {
			_canReceiveInput = value;
			raycastBlocker.raycastTarget = !value;
		}
	}

	public int CurrentLevelIndex
	{
		get { return _currentLevelIndex; }
		// Scrolling stops on the old syringe before the index changes, because CurrentLevel is
		// looked up from this index. It then restarts on the new syringe unless search mode is
		// active.
		set {
			ToggleCurrentSyringeScrolling(false);
			_currentLevelIndex = value;
			if (!Searching)
				ToggleCurrentSyringeScrolling(true);

			// Maps the index onto the scroll bar: with 5 levels, index 2 gives 1/4 × 2 = 0.5. A
			// single level puts the bar at 1.
			if (levelDetail.CurrentLevelsData.Count > 1)
				levelsScrollBar.value = (1f / (levelDetail.CurrentLevelsData.Count - 1)) * _currentLevelIndex;
			else
				levelsScrollBar.value = 1f;
		}
	}

	public CustomLevelSyringe CurrentLevel
	{
		get {
			List<int> values = new List<int>();
			if (visibleLevels != null)
				foreach (var item in visibleLevels)
					values.Add(item.currentDataIndex);
			// Returns the visible syringe holding the current data index, or null when none holds
			// it or no layout exists yet.
			return visibleLevels == null ? null : visibleLevels.Find(level => level.currentDataIndex == CurrentLevelIndex);
		}
	}

	WardOption CurrentWardOption {
		get { return wardOptions[CurrentWardOptionIndex]; }
	}

	/// <summary>
	/// Hides the old option, shows the new one, moves the arrows onto it and sets its localized
	/// title and description. Once the first index is set, assigning the same value does nothing
	/// and any real change starts the static noise.
	/// </summary>
	int CurrentWardOptionIndex
	{
		get { return _currentWardOptionIndex; }
		set {
			if (SetFirstCurrentWardOptionIndex)
			{
				if (_currentWardOptionIndex == value)
					return;
				else
					ShowDetailStaticNoise = true;
			}
			
			CurrentWardOption.Hide();
			_currentWardOptionIndex = value;
			CurrentWardOption.Show();
			wardArrowsContainer.SetParent(CurrentWardOption.rect);
			wardArrowsContainer.anchoredPosition = Vector2.zero;
			wardDetailTitleText.text = RDString.Get(CurrentWardOption.detailTitleToken);
			wardDetailTitleText.font = RDString.GetAppropiateFontForString(wardDetailTitleText.text);

			string textToken = CurrentWardOption.detailDescriptionToken;
			float descriptionPosY = -59f;
			// With the workshop overlay unavailable, a different description token is used and the
			// description's top edge moves from -59 to -22.
			if (CurrentWardOption.name == WardOptionName.OpenSteamWorkshop && !SteamWorkshop.OverlayEnabled())
            {
				textToken = "customLevelSelect.ward.workshopDisabledDescription";
				descriptionPosY = -22f;
			}
			wardDetailTitleDescriptionRect.offsetMax = wardDetailTitleDescriptionRect.offsetMax.WithY(descriptionPosY);
			wardDetailTitleDescription.text = RDString.Get(textToken);
			wardDetailTitleDescription.font = RDString.GetAppropiateFontForString(wardDetailTitleDescription.text);
		}
	}

	public bool ShowDetailStaticNoise
	{
		get { return _showDetailStaticNoise; }
		set
		{
			// Setting the current value again does nothing, so repeated calls while scrolling do
			// not restart the fade.
			if (_showDetailStaticNoise == value)
				return;
			
			_showDetailStaticNoise = value;
			staticNoiseAudioSrc.DOKill();
			// Turning noise on fades the static audio up to 0.03 over 0.15 s. Turning it off
			// silences the audio at once.
			if (_showDetailStaticNoise)
			{
				detailStaticNoiseAnimation.SetActive(true);
				staticNoiseAudioSrc.DOFade(0.03f, 0.15f).SetEase(Ease.InCirc).SetUpdate(true);
			}
			else
			{
				staticNoiseAudioSrc.volume = 0f; 
				detailStaticNoiseAnimation.SetActive(false);
			}
		}
	}

	public bool ShowingWard
	{
		get { return _showingWard; }
		set
		{
			_showingWard = value;

			// With Steam running, each change of the ward state resets the workshop's count of
			// unsubscribed items.
			if (SteamIntegration.initialized)
				SteamWorkshop.itemsUnsubscribed = 0;
		}
	}

	/// <summary>
	/// Static, so it lasts across scene loads. ToggleLevels sets it after its first animation, and
	/// from then on search mode may focus the input field and move syringes.
	/// </summary>
	public static bool showedAnyLevel;
	/// <summary>
	/// When set at Start, the importer opens with this value typed into its URL field in place of
	/// the idle ward animation.
	/// </summary>
	public static string urlProtocolArg;
    /// <summary>
    /// One-shot flag: Start clears it and shows an error dialog.
    /// </summary>
    public static bool errorLoadingLevel;

    /// <summary>
    /// Registers the instance, builds the syringe pool and primes each coroutine field with an
    /// enumerator. It then removes ward options that cannot be used, so wardOptions indices refer
    /// only to the options that remain.
    /// </summary>
    private void Awake()
	{
		base.Awake();
		_instance = this;
		muteWhenGameUnfocused = true;
        if (RDBase.Vfx == null)
            RDBase.Vfx = scrVfxControl.instance;
        RDRichPresence.Instance?.UpdatePresence();
		scnBase.currentLevelSelect = "scnCLS";
		DesktopLevelLoader.InitializeCacheLevelsDict();

		// Eleven syringes are created and named Level0 to Level10, all under levelListContainer.
		showableLevels = new List<CustomLevelSyringe>();
		for (int i = 0; i < MaxVisibleLevels; i++)
		{
			GameObject newSyringe = Instantiate(customLevelPrefab, levelListContainer);
			showableLevels.Add(newSyringe.GetComponent<CustomLevelSyringe>());
			showableLevels[i].name = "Level" + i.ToString();
		}

		sendLevelDataToLevelDetailCoroutine = SendLevelDataToLevelDetail();
		loadLevelPendingFilesCoroutine = DesktopLevelLoader.LoadPendingLevelFiles(null, false);
		playLevelPreviewAudioClipCoroutine = PlayLevelPreviewAudioClip(0f, 0f);
		selectLevelCoroutine = SelectLevel();
		deselectLevelCoroutine = DeselectLevel();
		searchLevelsDataIndex = new List<int>();

		// The close button always leaves search. Clicking the background leaves it only when no
		// level is selected.
		searchBarCloseButton.onClick.AddListener(() => { ToggleSearchMode(false); });
		searchBarBackgroundButton.onClick.AddListener(() =>
		{
			if (showingSearchContent && !SelectedLevel)
				ToggleSearchMode(false);
		});
		// Every edit re-runs the search live, except on a frame where cancel was pressed. A typing
		// sound plays on each change.
		searchBarInputField.onValueChanged.AddListener((string text) =>
		{
			RDEditorUtils.UpdateUIText(searchBarInputField.textComponent, searchBarInputField.text);
			if (!RDInput.cancelPress)
				Search(false);
			PlayTypingSound("CustomLevelSelect");
		});

		// Making the scroll bar the last child draws it above the syringes added earlier.
		levelsScrollBar.transform.SetAsLastSibling();

		pressingChangeLevelKey = false;

		fadeTransitionImage.color = Color.black;
		lastLevelsPendingData = new OrderedDictionary();
		levelImporter.Initialize();

		// Without Steam, the workshop option is removed both from the list and from the screen by
		// hiding its parent object.
		if (!SteamIntegration.initialized)
        {
			WardOption openSteamWorkshopOption = wardOptions.Find(wardOption => wardOption.name == WardOptionName.OpenSteamWorkshop);
			openSteamWorkshopOption.rect.transform.parent.gameObject.SetActive(false);
			wardOptions.Remove(openSteamWorkshopOption);
        }
		if (isSteamDeck)
		{
			WardOption importLevelsOption = wardOptions.Find(wardOption => wardOption.name == WardOptionName.ImportLevels);
			importLevelsOption.rect.transform.parent.gameObject.SetActive(false);
			wardOptions.Remove(importLevelsOption);
		}
		GC.twoPlayerMode = false;
		dialog.hideOnEnterPressed = true;
	}

	/// <summary>
	/// Shows the ward menu at option 0 and then sets SetFirstCurrentWardOptionIndex, so that first
	/// assignment runs without static noise. It then fades in from black and either restores saved
	/// data or starts the ward fresh.
	/// </summary>
	protected void Start()
	{
		base.Start();
        RDBase.Vfx.hudCameraOverlay.gameObject.SetActive(false);

		var mainWard = FindObjectOfType<RDMainWard>(true);
		mainWard?.EnableBackgroundCharacters();

		levelsData = new List<CustomLevelData>();
		wardContainer.SetActive(true);
		wardDetailContainer.SetActive(true);
		levelDetail.loadingDetailContainer.SetActive(false);
		ShowingWard = true;
		CurrentWardOptionIndex = 0;
		SetFirstCurrentWardOptionIndex = true;

		wardLEDSign.Show("customLevelSelect.ward");
		infoPanel.UpdateShortcutsRow(WardShortcuts);

		// When returning, input is left for LoadLevelsData to enable. On a fresh entry it is
		// enabled when the fade ends, after 0.3 s of delay plus 0.6 s of fading.
		bool comingback = CachedData.hasSavedData;
		fadeTransitionImage.DOFade(0f, FadeTransitionDuration)
			.SetEase(Ease.InQuint)
			.SetDelay(DetailFallAnimDelay)
			.SetUpdate(true)
			.OnComplete(() =>
			{
				if (!comingback)
					CanReceiveInput = true;
			});

		if (comingback)
			StartCoroutine(LoadLevelsData());
		else
		{
			try
			{
				// Level previews are preloaded on a fresh entry. A failure is logged and the ward
				// still opens.
				DesktopLevelLoader.LoadLevelsPreviewFromPath(LevelValidation.CustomLevelsPath);
			}
			catch (Exception e)
			{
				Debug.LogError("Error in DesktopLevelLoader.LoadLevelsPreviewFromPath. See exception below");
				Debug.LogException(e);
			}

			// With no URL argument, the ward music starts and the detail panel sits idle beside
			// the menu. With one, the importer opens and validates that URL straight away.
			if (string.IsNullOrEmpty(urlProtocolArg))
			{
				PlayPauseWardBackgroundMusic(true);
				levelDetail.rect.anchoredPosition = LevelDetail.IdleWardPos;
				levelDetail.canReceiveInputs = false;
				searchBarBackground.transform.SetAsFirstSibling();
				levelDetail.AnimateDetailIdle();
			}
			else
			{
				levelImporter.Showing = true;
				levelImporter.ToggleInsertUrlContainer(true, true);
				levelImporter.urlInput.text = urlProtocolArg;
				levelImporter.ValidateUrl();
			}
			
			NarrateWardName(true);
		}

        // Reports a failed level load from earlier once, with a single OK option that just hides
        // the dialog.
        if (errorLoadingLevel)
        {
            errorLoadingLevel = false;
            string[] options = { RDString.Get("editor.PublishLevel.dialogOK") };
            cls.dialog.onHideComplete = null;
            cls.dialog.Show(RDString.Get("customLevelSelect.errorLoadingLevel"), options, (int option) => { cls.dialog.Hide(); });
        }
    }

    /// <summary>
    /// The order of the checks matters: Steam callbacks, end-of-scroll refresh and the fast-scroll
    /// timer run every frame. After the input gate, exactly one of ward, empty library, search,
    /// browse or selected-level handling acts on the frame.
    /// </summary>
    private void Update()
	{
		base.Update();

		if (SteamIntegration.initialized)
		{
			SteamIntegration.CheckCallbacks();
			if (SteamWorkshop.isDownloadingItem)
				SteamWorkshop.CheckDownloadInfo();
		}

		// Once up and down are both released after at least one ChangeLevel step, the scroll bar
		// hides after a delay and the level detail loads once. Loading is put off this way so that
		// held scrolling never loads files on every step.
		if (!SelectedLevel 
            && levelsData.Count > 1 
            && levelsScrolled > 0
            && !RDInput.upIsPressed 
            && !RDInput.downIsPressed)
		{
			levelsScrolled = 0;
			ToggleScrollbar(false);
			if (!Searching && !hidingLevels)
			{
				StopCoroutine(sendLevelDataToLevelDetailCoroutine);
				sendLevelDataToLevelDetailCoroutine = SendLevelDataToLevelDetail();
				StartCoroutine(sendLevelDataToLevelDetailCoroutine);
				foreach (var item in visibleLevels)
				{
					item.PlayPlungerIdle(item.currentDataIndex == CurrentLevelIndex);
					if (fadedLevels)
						item.FadeOverlay(item.currentDataIndex == CurrentLevelIndex);
				}
				fadedLevels = false;
			}
		}

		// The hold timer counts only frames between moves. Reaching 0.5 s switches to fast
		// scrolling, and releasing both keys turns it off.
		if (pressingChangeLevelKey)
		{
			if (RDInput.downIsPressed || RDInput.upIsPressed)
			{
				if (!isChangingLevel && !scrollingFaster)
				{
					fastScrollingTime += RDTime.unscaledDeltaTime;
					if (fastScrollingTime >= 0.5f)
					{
						scrollingFaster = true;
						fastScrollingTime = 0f;
					}
				}
			}
			else if (!RDInput.downIsPressed && !RDInput.upIsPressed)
				scrollingFaster = false;
		}

		// Drops focus from the search field whenever input is blocked or search is not active, so
		// typed keys do not go into a hidden field.
		if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name == searchBarInputField?.name)
		{
			if (!CanReceiveInput || !showingSearchContent || !Searching)
				UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		}
		
		// All navigation below stops while errors, the importer or a dialog is open.
		if (!CanReceiveInput || levelDetail.showingErrorsContainer || levelImporter.Showing || dialog.gameObject.activeInHierarchy)
			return;

		if (ShowingWard)
		{
			// Down moves one option forward and up one back, with wrapping. A press is ignored
			// while the opposite key is held.
			if ((RDInput.downPress && !RDInput.upIsPressed) || (RDInput.upPress && !RDInput.downIsPressed))
			{
				int direction = RDInput.downPress ? 1 : -1;
                ChangeWardOption(direction);
			}
			else if (Input.GetKeyDown(KeyCode.I) && !showingSearchContent && wardOptions.Exists(wardOption => wardOption.name == WardOptionName.ImportLevels))
			{
				ChangeToImportOption();
				WardOptionSelectedFeedback();
				levelImporter.Showing = true;
			}
			else if (RDInput.anyPlayerPress)
				SelectWardOption();
			else if (RDInput.cancelPress)
			{
				// The first cancel jumps to the Exit option; a cancel while Exit is already
				// current leaves the scene.
				if (CurrentWardOption.name == WardOptionName.Exit)
				{
					WardOptionSelectedFeedback();
					Exit();
				}
				else
				{
					ChangeToExitOption();
					WardOptionSelectedFeedback(false);
				}
			}
			return;
		}

		// With no levels loaded, cancel is the only key handled and it returns to the ward.
		if (!hasLoadedAnyLevel)
		{
			if (RDInput.cancelPress)
				ToggleLevels(false);

			return;
		}

		if (showingSearchContent)
		{
			if (RDInput.cancelPress)
			{
				if (SelectedLevel)
					levelDetail.CheckCancelOptions();
                else
                    ToggleSearchMode(false);
				return;
            }
			else if (Input.GetKeyDown(KeyCode.Return) && Searching)
			{
				// Return accepts a search only with a non-empty term and at least one match. It
				// then collapses the one-column view and loads the chosen level; otherwise the
				// panel shakes with an error sound.
				if (searchLevelsDataIndex.Count > 0 && !string.IsNullOrEmpty(searchBarInputField.text))
				{
					ShowDetailStaticNoise = true;
					ToggleLevelsSearchMode(false);
					StopCoroutine(sendLevelDataToLevelDetailCoroutine);
					sendLevelDataToLevelDetailCoroutine = SendLevelDataToLevelDetail();
					StartCoroutine(sendLevelDataToLevelDetailCoroutine);
					searchedOnce = true;
				}
				else
				{
					if (!levelDetail.isShaking)
					{
						levelDetail.ShakeContainer();
						CLSPlaySound("sndError");
					}
				}
				return;
			}
			else if (!Searching)
			{
				// Focus search bar
				if (Input.GetKeyDown(KeyCode.S) || UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name == searchBarInputField?.name && lastFocusedGameObject != searchBarInputField)
				{
					// Focusing the bar while a level is open first closes the level detail and
					// restores the library shortcuts.
					if (SelectedLevel)
					{
						SelectedLevel = false;
						infoPanel.UpdateShortcutsRow(LibraryDefaultShortcuts);
						levelDetail.ChangeContentHeight(0f);
						levelDetail.AnimateDetailIdle();
						levelDetail.ExpandDescription(false);
					}
					ToggleLevelsSearchMode(true);
				}
			}

			lastFocusedGameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

			if (Searching)
				return;
		}

		// Down calls ChangeLevel(-1), which raises the index because ChangeLevel subtracts the
		// direction. Up lowers it. A held key repeats only while scrollingFaster is set.
		if (!SelectedLevel)
		{
			if (levelDetail.CurrentLevelsData.Count > 1 && !isChangingLevel)
			{
				if (!RDInput.upIsPressed && (RDInput.downPress || (scrollingFaster && RDInput.downIsPressed)))
				{
					ChangeLevel(-1);
					return;
				}
				else if (!RDInput.downIsPressed && (RDInput.upPress || (scrollingFaster && RDInput.upIsPressed)))
				{
					ChangeLevel(1);
					return;
				}
			}
			
			if (canSelectLevel)
			{
				// Left and right page through the list only when it is longer than one page.
				if (levelDetail.CurrentLevelsData.Count > ChangeLevelPageQuantity)
				{
					if (RDInput.leftPress || RDInput.rightPress)
					{
						ChangeManyLevels(RDInput.leftPress ? ChangeManyLevelsOption.PreviousPage : ChangeManyLevelsOption.NextPage);
						return;
					}
				}
				// PageUp goes to the first level and PageDown to the last. Each is ignored when
				// already there.
				if (levelDetail.CurrentLevelsData.Count > 1 && 
					(CurrentLevelIndex != 0 && Input.GetKeyDown(KeyCode.PageUp) || 
					CurrentLevelIndex != levelDetail.CurrentLevelsData.Count - 1 && Input.GetKeyDown(KeyCode.PageDown)))
				{
					ChangeManyLevelsOption option = Input.GetKeyDown(KeyCode.PageUp) ? ChangeManyLevelsOption.First : ChangeManyLevelsOption.Last;
					ChangeManyLevels(option);
					return;
				}
			}

			if (canSelectLevel)
			{
				// Focus search bar
				if (!showingSearchContent && Input.GetKeyDown(KeyCode.S))
				{
					// S opens search only from the plain library view; while search content is
					// shown, the search block above handles S.
					ToggleSearchMode(true);
					return;
				}
				else if (Input.GetKeyDown(KeyCode.R) && levelDetail.CurrentLevelsData.Count > 1)
				{
					// Picks any index, the current one included, and loads its detail at once with
					// no static-noise wait.
					int randomIndex = UnityEngine.Random.Range(0, levelDetail.CurrentLevelsData.Count);
					ShowSyringesWithIndex(levelDetail.CurrentLevelsData, randomIndex);
					sendLevelDataToLevelDetailCoroutine = SendLevelDataToLevelDetail(false, 0f);
					StartCoroutine(sendLevelDataToLevelDetailCoroutine);
					return;
				}
			}

			// Any cancelled DeselectLevel is stopped first so the two animations cannot
			// interleave.
			if (RDInput.anyPlayerPress && canSelectLevel)
			{
				StopCoroutine(deselectLevelCoroutine);
				selectLevelCoroutine = SelectLevel();
				StartCoroutine(selectLevelCoroutine);
				return;
			}
			else if (RDInput.cancelPress)
			{
				ToggleLevels(false);
				return;
			}			
		}
		else if (levelDetail.currentOptionScreenName != LevelDetail.ScreenName.NoLevelsFound)
			if (RDInput.cancelPress)
				levelDetail.CheckCancelOptions();
	}

	/// <summary>
	/// After a Return that Update rejected (no matches or an empty term), the field is activated
	/// again so typing can continue.
	/// </summary>
	private void LateUpdate()
	{
		if (showingSearchContent && Input.GetKeyDown(KeyCode.Return) && Searching)
		{
			if (searchLevelsDataIndex.Count == 0 || string.IsNullOrEmpty(searchBarInputField.text))
				searchBarInputField.ActivateInputField();
		}
	}

	/// <summary>
	/// Moves the selection one step with wrapping and slides every visible syringe. It throttles
	/// itself through isChangingLevel and puts off detail loading until Update sees the keys
	/// released.
	/// </summary>
	void ChangeLevel(int direction)
	{
		if (isChangingLevel)
			return;
		isChangingLevel = true;

		// An audio request still in progress is aborted, together with the coroutine waiting for
		// it, so its clip cannot play for the level being left.
		var www = DesktopLevelLoader.uwrAudio;
		if (www != null && !www.isDone)
		{
			StopCoroutine(playLevelPreviewAudioClipCoroutine);
			www.Abort();
		}

		canSelectLevel = false;
		previewSongPlayer.Stop();
		levelDetail.nonPlayableDetailContainer.SetActive(false);
		ShowDetailStaticNoise = true;
		StopCoroutine(playLevelPreviewAudioClipCoroutine);

		CurrentLevel.ToggleSyringeUsb(false);

		// Only the first step of a scroll run stops the loaders and shows the scroll bar; later
		// steps find them already stopped.
		if (levelsScrolled == 0)
		{
			StopCoroutine(sendLevelDataToLevelDetailCoroutine);
			StopCoroutine(loadLevelPendingFilesCoroutine);
			ToggleScrollbar(true);
		}

		// Wraps at both ends: with 20 levels, going down from index 19 gives 20, which becomes 0;
		// going up from 0 gives 19.
		CurrentLevelIndex -= direction;
		if (CurrentLevelIndex > levelDetail.CurrentLevelsData.Count - 1)
			CurrentLevelIndex = 0;
		else if (CurrentLevelIndex < 0)
			CurrentLevelIndex = levelDetail.CurrentLevelsData.Count - 1;

		levelsScrolled++;

		float scrollingTimePower = 1f;
		// The first step of a run animates over 0.1 s; each later step, with levelsScrolled above
		// 1, takes 0.04 s.
		float animationDuration = levelsScrolled > scrollingTimePower ? 0.04f : TimeToMoveLevel;
		int minIndex = 0, maxIndex = 0;
		// For 9 or 10 levels, syringes move within a window [minIndex, maxIndex] smaller than the
		// pool. For 9: emptyCount 2, middleOffset 1, remaining 1, so the window is 1..9. For 10 it
		// is 0..9.
		if (levelDetail.CurrentLevelsData.Count < MaxVisibleLevels && 
			levelDetail.CurrentLevelsData.Count > FewLevelsLimit)
		{
			// Syringes -> 11  
			// Levels -> 9 (11 - 9) -> 2 /2 = 1 each side
			// Levels -> 8 (11 - 8) -> 3 / 2 = 1 each side | Plus one in middle
			int emptyCount = MaxVisibleLevels - levelDetail.CurrentLevelsData.Count;

			int middleOffset = Mathf.CeilToInt(emptyCount / 2f);
			int remainingCount = emptyCount - middleOffset;
			maxIndex = MaxVisibleLevels - 1 - middleOffset;
			minIndex += remainingCount;
		}
		else
			maxIndex = MaxVisibleLevels - 1;

		// Three layouts. Up to 8 levels, the column slides, jumping back when the index wraps.
		// With 9 or 10, syringes rotate inside the window. With 11 or more, the syringe leaving
		// one edge reappears at the other edge with new level data.
		foreach (var level in visibleLevels)
		{
			bool posIndicatesChange = false;
			int newPositionIndex = level.currentPositionIndex;
			int move = direction;
			if (levelDetail.CurrentLevelsData.Count < MaxVisibleLevels)
			{
				if (levelDetail.CurrentLevelsData.Count <= FewLevelsLimit)
				{
					// When the index has just wrapped, the whole column moves the other way by
					// count - 1 slots. With 5 levels, wrapping from 4 to 0 (direction -1) moves
					// each syringe 4 positions up, so level 0 lands in the middle.
					if (CurrentLevelIndex == 0 && direction == -1 || 
						CurrentLevelIndex == levelDetail.CurrentLevelsData.Count - 1 && direction == 1)
					{
						move = direction * -1;
						newPositionIndex += -1 * ((levelDetail.CurrentLevelsData.Count - 1) * (direction));
						if ((direction == 1 && newPositionIndex < 0) ||
							(direction == -1 && newPositionIndex >= MaxVisibleLevels))
						{
							posIndicatesChange = true;
							newPositionIndex += MaxVisibleLevels * direction;
						}
					}
					else
					{
						// A normal step moves the syringe one slot. Passing an end of the eleven
						// slots puts it back inside and flags an instant reposition.
						newPositionIndex += direction;
						if (newPositionIndex < 0 && direction == -1)
						{
							posIndicatesChange = true;
							newPositionIndex = MaxVisibleLevels + newPositionIndex;
						}
						else if (newPositionIndex >= MaxVisibleLevels && direction == 1)
						{
							posIndicatesChange = true;
							newPositionIndex = MaxVisibleLevels - newPositionIndex;
						}
					}
				}
				else
				{
					// In the 9 to 10 level window, a syringe leaving one side reappears at the
					// opposite edge with the same data.
					newPositionIndex += direction;
					if (newPositionIndex < minIndex || newPositionIndex > maxIndex)
					{
						posIndicatesChange = true;
						newPositionIndex = newPositionIndex < minIndex ? maxIndex : minIndex;
					}
				}
			}
			else if (newPositionIndex + direction >= minIndex && newPositionIndex + direction <= maxIndex)
				newPositionIndex += direction;
			else
			{
				// The edge syringe gets new data. With 20 levels and the new index 7, leaving the
				// low side puts level 7 + 5 = 12 at maxIndex. Leaving the high side with index 2
				// puts level 2 - 5 = -3, wrapped to 17, at minIndex.
				int newDataIndex = level.currentDataIndex;
				if (newPositionIndex + direction < minIndex)
				{
					newPositionIndex = maxIndex;
					newDataIndex = CurrentLevelIndex + MaxHalfLength;
					if (newDataIndex >= levelDetail.CurrentLevelsData.Count)
						newDataIndex -= levelDetail.CurrentLevelsData.Count;
				}
				else
				{
					newPositionIndex = minIndex;
					int minLevelIndex = MaxHalfLength % 2 == 0 ? MaxHalfLength - 1 : MaxHalfLength;
					newDataIndex = CurrentLevelIndex - minLevelIndex;
					if (newDataIndex <= -1)
						newDataIndex = levelDetail.CurrentLevelsData.Count + newDataIndex;
				}
				posIndicatesChange = true;
				level.currentDataIndex = newDataIndex;
				level.UpdateInfo(levelDetail.CurrentLevelsData[newDataIndex]);
			}

			level.currentPositionIndex = newPositionIndex;
			// During fast scrolling all overlays are faded once, and fadedLevels stops repeats.
			// Otherwise only the current syringe is highlighted.
			if (scrollingFaster)
			{
				if (!fadedLevels)
					level.FadeOverlay(true);
			}
			else
				level.FadeOverlay(level.currentDataIndex == CurrentLevelIndex);
			// Repositioned syringes pass -1 to Move in place of the animated duration.
			float usedAnimationDuration = posIndicatesChange ? -1 : animationDuration;
			level.Move(move, usedAnimationDuration);
		}

		lastChangeLevelKeyWasDown = direction == -1 ? true : false;
		// Arms the hold timer in Update and records whether the overlays are already in their
		// fast-scroll state.
		pressingChangeLevelKey = true;
		fadedLevels = scrollingFaster;

		// Unopened levels use a different selection sound. The pitch shifts one semitone in the
		// direction of travel.
		string syringeTextSoundName = CurrentLevel.CurrentRank == Rank.NeverSelected ? "sndLibrarySelectWrapper" : "sndLibrarySelectSyringe";
		float musicPitch = RDUtils.PitchSemitonesToPercent(direction);
		CLSPlaySound(syringeTextSoundName, 1f, "CustomLevelSelect", musicPitch);
		NarrateCurrentLevel();

		// The guard is cleared after the move duration, not when Move finishes, so a held key can
		// step again right away.
		DOVirtual.DelayedCall(animationDuration, () =>
		{
			isChangingLevel = false;
		});
	}

	/// <summary>
	/// Showing cancels any pending hide. A non-instant hide waits 1 s before its 0.3 s fade, which
	/// keeps the bar visible briefly after scrolling stops.
	/// </summary>
	private void ToggleScrollbar(bool show, bool instant = false)
	{
		float duration = show ? DetailFallAnimDelay : DetailFallAnimDelay;
		float alphaValue = show ? 1f : 0f;
		Ease ease = show ? Ease.OutExpo : Ease.InExpo;
		if (show)
		{
			if (scrollbarTween != null) scrollbarTween.Kill();
			levelsScrollBarCanvasGroup.DOKill();
		}
		if (instant) levelsScrollBarCanvasGroup.alpha = alphaValue;
		else scrollbarTween = levelsScrollBarCanvasGroup.DOFade(alphaValue, duration).SetEase(ease).SetUpdate(true);

		if (!show && !instant)
			scrollbarTween.SetDelay(1f);
	}

	/// <summary>
	/// The level path must be in the current list and not already cached, since
	/// OrderedDictionary.Add rejects duplicate keys. The entry starts with no clip. Once the count
	/// reaches 10 the oldest entry is evicted, so at most 9 stay.
	/// </summary>
	public void AddLevelFileDataToCache(Texture image, string levelPath)
	{
		int currentLevelIndex = levelDetail.CurrentLevelsData.FindIndex(levelData => levelData.path == levelPath);
		var item = new LevelPendingData();
		item.clip = null;
		item.previewImage = image;
		item.hash = levelDetail.CurrentLevelsData[currentLevelIndex].Hash;
		lastLevelsPendingData.Add(levelDetail.CurrentLevelsData[currentLevelIndex].path, item);
		if (lastLevelsPendingData.Count >= 10)
			lastLevelsPendingData.RemoveAt(0);
	}

	/// <summary>
	/// Jumps to the first or last level or by a page, then rebuilds the syringes around the new
	/// index instead of animating step by step. The detail loads at once and the scroll bar
	/// flashes.
	/// </summary>
	void ChangeManyLevels(ChangeManyLevelsOption option)
	{
		StopCoroutine(sendLevelDataToLevelDetailCoroutine);
		StopCoroutine(playLevelPreviewAudioClipCoroutine);

		previewSongPlayer.Stop();

		int maxIndex = levelDetail.CurrentLevelsData.Count - 1;
		// PageUp from the last level and PageDown from the first are single wrapping steps, so
		// they animate like a normal move.
		if (option == ChangeManyLevelsOption.First && CurrentLevelIndex == maxIndex)
		{
			ChangeLevel(-1);
			return;
		}
		else if (option == ChangeManyLevelsOption.Last && CurrentLevelIndex == 0)
		{
			ChangeLevel(1);
			return;
		}

		int newIndex = 0;
		switch (option)
		{
			case ChangeManyLevelsOption.First:
				newIndex = 0;
				break;
			case ChangeManyLevelsOption.Last:
				newIndex = maxIndex;
				break;
			case ChangeManyLevelsOption.NextPage:
			case ChangeManyLevelsOption.PreviousPage:
				// Page arithmetic, with 20 levels (maxIndex 19): next page from 16 gives 22, then
				// 22 - 19 = 3. Previous page from 2 gives -4, then 19 - 4 = 15.
				int operation = option == ChangeManyLevelsOption.NextPage ? -1 : 1;
				operation *= ChangeLevelPageQuantity;
				newIndex = CurrentLevelIndex;
				newIndex -= operation;
				if (newIndex > maxIndex)
				{
					newIndex -= maxIndex;
				}
				else if (newIndex < 0)
				{
					newIndex = maxIndex - newIndex * -1;
				}
				break;
		}
		ShowSyringesWithIndex(levelDetail.CurrentLevelsData, newIndex);
		sendLevelDataToLevelDetailCoroutine = SendLevelDataToLevelDetail(false, 0f);
		StartCoroutine(sendLevelDataToLevelDetailCoroutine);
		// Shows the bar at once, then starts the delayed fade-out.
		ToggleScrollbar(true, true);
		ToggleScrollbar(false);
	}

	/// <summary>
	/// Keeps only the setting errors that the error container is set to check.
	/// </summary>
	List<LevelErrorName> FindCurrentLevelErrors()
    {
		var levelErrors = LevelValidation.GetLevelSettingsErrors(levelDetail.CurrentLevelData.path, levelDetail.CurrentLevelData.settings);
		var errorsToCheck = levelDetail.levelErrorPresentation.errorContainer.GetErrorsToCheck();
		return levelErrors.Intersect(errorsToCheck).ToList();
    }

	/// <summary>
	/// Loads and shows the current level's detail. It optionally waits with static noise, skips
	/// unopened and legacy levels, checks errors, loads missing files, then starts the preview
	/// audio. Every path that finishes sets canSelectLevel.
	/// </summary>
	public IEnumerator SendLevelDataToLevelDetail(bool loadingLevelsData = false, float timeToUpdate = TimeToUpdateDetail)
	{
		// A zero or negative wait skips both the delay and the noise; ChangeManyLevels and
		// LoadLevelsData rely on this.
		if (timeToUpdate > 0f)
		{
			ShowDetailStaticNoise = true;
			yield return new WaitForSecondsRealtime(timeToUpdate);
		}

		CurrentLevel.ToggleSyringeUsb(true);
		levelDetail.ChangeChickenAnimation(LevelDetail.ChickenAnimName.Idle);

		previewSongPlayer.Stop();
		StopCoroutine(playLevelPreviewAudioClipCoroutine);

		// Unopened levels show a placeholder and load no files.
		if (CurrentLevel.CurrentRank == Rank.NeverSelected)
		{
			levelNeverSelectedDetail.SetActive(true);
			ShowDetailStaticNoise = false;
			canSelectLevel = true;
			levelDetail.ToggleRankTicket(Rank.NotAvailable);
			yield break;
		}

		if (!levelDetail.CurrentLevelData.isLegacyLevel)
		{
			bool levelHasErrors = false;
            // Errors are checked only when nothing is cached for the level, so a cached entry
            // skips validation.
            if (CurrentLevelPendingData == null)
			{
				currentLevelErrors = FindCurrentLevelErrors();
				levelHasErrors = currentLevelErrors.Count > 0;
			}

            // Files load when there are no errors and either no entry exists or its clip is still
            // missing. alreadyHasImage tells the loader the image is already in the cache.
            if (!levelHasErrors && 
				(CurrentLevelPendingData == null || 
				CurrentLevelPendingData != null && CurrentLevelPendingData.clip == null))
			{
				StopCoroutine(loadLevelPendingFilesCoroutine);
				bool alreadyHasImage = CurrentLevelPendingData != null;
				loadLevelPendingFilesCoroutine = DesktopLevelLoader.LoadPendingLevelFiles(levelDetail.CurrentLevelData, alreadyHasImage);
				yield return loadLevelPendingFilesCoroutine;
			}

			// Still having no cache entry after the load is treated the same as a settings error.
			if (CurrentLevelPendingData == null || levelHasErrors)
			{
                levelDetail.ShowErrorLoadingData();
				canSelectLevel = true;
				ShowDetailStaticNoise = false;
				yield break;
			}

			RDLevelSettings levelSettings = levelDetail.CurrentLevelData.settings;
			playLevelPreviewAudioClipCoroutine = PlayLevelPreviewAudioClip(levelSettings.previewSongStartTime, levelSettings.previewSongDuration);
			StartCoroutine(playLevelPreviewAudioClipCoroutine);
		}

		levelDetail.ShowLevelData(CurrentLevelPendingData);
		levelNeverSelectedDetail.SetActive(false);
		// While the list is loading, the noise is left on for LoadLevelsData and ToggleLevels to
		// finish the transition.
		if (!loadingLevelsData)
			ShowDetailStaticNoise = false;
		canSelectLevel = true;
	}

	/// <summary>
	/// Polls each frame until the cached clip exists, then plays the preview section and sets the
	/// BPM animation to the current syringe. A cache entry must exist while it waits; it is stopped
	/// on every level change.
	/// </summary>
	IEnumerator PlayLevelPreviewAudioClip(float startTime, float duration)
	{
		while (CurrentLevelPendingData.clip == null)
			yield return null;
		previewSongPlayer.Stop();
		previewSongPlayer.Play(CurrentLevelPendingData.clip, startTime, duration);
		BpmAnimationManager.instance.SetBpm(CurrentLevel.bpm, CurrentLevel.offset);
	}

	#region Select & Deselect Level

	/// <summary>
	/// The first press on an unopened level only unwraps it: the rank is saved as NeverPlayed and
	/// the labels restart scrolling. A later press opens the detail.
	/// </summary>
	IEnumerator SelectLevel()
	{
		CanReceiveInput = false;

		if (CurrentLevel.CurrentRank == Rank.NeverSelected)
		{
			Persistence.SetCustomLevelRank(levelDetail.CurrentLevelData.Hash, Rank.NeverPlayed, 1f);
			CurrentLevel.CurrentRank = Rank.NeverPlayed;
			CurrentLevel.PlayUnwrapAnimation();
			RDLevelSettings levelSettings = levelDetail.CurrentLevelData.settings;
            CurrentLevel.SetTextAnchoredPosition(CurrentLevel.artistText, CurrentLevel.artistRect);
            CheckTextScrolling(CurrentLevel.artistRect, CurrentLevel.artistText, levelSettings.artist, SyringeTextMaxWidth);
            CurrentLevel.SetTextAnchoredPosition(CurrentLevel.songText, CurrentLevel.songRect);
            CheckTextScrolling(CurrentLevel.songRect, CurrentLevel.songText, levelSettings.song, SyringeTextMaxWidth);
			Narration.Set(RDString.Get("customLevelSelect.unwrapping"), ElementType.VerticalList, levelsData.Count);
			NarrateCurrentLevel();
			yield break;
		}

		// Otherwise the other syringes move aside and the detail opens. Input returns after the
		// 0.6 s selection animation.
		SelectedLevel = true;
		infoPanel.UpdateShortcutsRow(LibraryDetailShortcuts);
		
		MoveLevelsSyringe(true);
		levelDetail.SelectLevel();
		yield return new WaitForSecondsRealtime(ToggleLevelSelectionDuration);
		CanReceiveInput = true;
		levelDetail.MoveDescription();
	}

	/// <summary>
	/// Closes the detail and restores browsing. After a deletion, the current syringe is not moved
	/// back and nothing is narrated.
	/// </summary>
	public IEnumerator DeselectLevel(bool deletedLevel = false)
	{
		CanReceiveInput = false;
		SelectedLevel = false;
		infoPanel.UpdateShortcutsRow(LibraryDefaultShortcuts);
		levelDetail.CurrentOptionIndex = 0;

		MoveLevelsSyringe(false, !deletedLevel);
		levelDetail.DeselectLevel(false);
		if (!deletedLevel)
		{
			Narration.Set(RDString.Get("customLevelSelect.ward.library"), ElementType.VerticalList, levelsData.Count);
			NarrateCurrentLevel();
		}
		
		yield return new WaitForSecondsRealtime(ToggleLevelSelectionDuration);
		CanReceiveInput = true;
	}

	/// <summary>
	/// Selecting moves the other syringes 60 units left with a stagger of 0.05 s per slot from the
	/// current one (3 slots away waits 0.15 s). The current syringe moves right toward the detail
	/// panel.
	/// </summary>
	public void MoveLevelsSyringe(bool selectingLevel, bool moveCurrentSyringe = true)
	{
		foreach (var level in visibleLevels)
		{
			level.StopMove();
			Vector2 targetPos = level.GetPosition();
			if (level.currentDataIndex != CurrentLevelIndex)
			{
				if (selectingLevel)
					targetPos.x -= 60f;
				float amount = Mathf.Abs(CurrentLevel.currentPositionIndex - level.currentPositionIndex) * 0.05f;
				
				level.rect.DOKill();
				level.rect.DOAnchorPos(targetPos, ToggleLevelSelectionDuration).SetEase(Ease.OutBack).SetDelay(amount).SetUpdate(true);
			}
			else if (moveCurrentSyringe)
			{
				if (selectingLevel)
				{
					finishedSyringeDetailFirstPartAnim = false;
					// Wider screens push the syringe further. At 21:9 (about 2.333) the extra is
					// (2.333 - 1.778) × 198 / 2, about 55, so the offset becomes about 81.
					float screenRatio = (float)Screen.width / Screen.height;
					float originalRatio = 1.7777778f;
					float extraSizePerSide = (screenRatio - originalRatio) * 198 / 2;
					printe(string.Format("Screen ratio: {0}, Extra: {1}", screenRatio, extraSizePerSide));
					float detailExtraOffset = 26f + extraSizePerSide;
					targetPos.x += detailExtraOffset;
				}
				else if (finishedSyringeDetailFirstPartAnim)
				{
					level.ToggleLiquidPressing(false);
					SyringeDetailMovement(levelDetail.rect, LevelDetail.IdleLevelsPos.x, DetailFallAnimDelay, false);
				}
				level.rect.DOKill();
				Ease easeToUse = selectingLevel ? Ease.InBack : Ease.OutBack;
				// After the syringe arrives, both it and the detail panel do the push bump and the
				// liquid starts pressing.
				level.rect.DOAnchorPos(targetPos, DetailFallAnimDelay).SetEase(easeToUse, 6f).SetUpdate(true)
					.OnComplete(() =>
					{
						if (selectingLevel)
						{
							SyringeDetailMovement(level.rect, targetPos.x, DetailFallAnimDelay, true);
							SyringeDetailMovement(levelDetail.rect, LevelDetail.IdleLevelsPos.x, DetailFallAnimDelay, true);
							level.ToggleLiquidPressing(true);
						}
					});
			}
		}
	}

	/// <summary>
	/// Pushes the rect 15 units in the given direction over 30% of the duration, then eases back
	/// over 70%. With 0.3 s that is 0.09 s out and 0.21 s back. Its start marks the first part of
	/// the animation as begun.
	/// </summary>
	void SyringeDetailMovement(RectTransform rect, float startXPos, float duration, bool goingRight)
	{
		int direction = goingRight ? 1 : -1;
		rect.DOAnchorPosX(startXPos + 15f * direction, duration * DetailFallAnimDelay)
			.SetEase(SyringeDetailPushCurve)
			.SetUpdate(true)
			.OnStart(() => { finishedSyringeDetailFirstPartAnim = true; })
			.OnComplete(() =>
			{
				rect.DOAnchorPosX(startXPos, duration * 0.7f).SetUpdate(true).SetEase(SyringeDetailReleaseCurve);
			});
	}

	#endregion

	#region Searching

	/// <summary>
	/// Entering search lists every level, remembers the index and resets it to 0. Leaving search
	/// picks a level index, rebuilds the full list around it and reloads the detail. With
	/// skipAnimations the column layout is left alone.
	/// </summary>
	void ToggleSearchMode(bool showing, bool skipAnimations = false)
	{
		showingSearchContent = showing;
		Searching = showing;

		StopCoroutine(sendLevelDataToLevelDetailCoroutine);
		ToggleSearchBar(showing, skipAnimations);

		if (showing)
		{
			ShowDetailStaticNoise = false;
			
			// Add all Levels to search list
			searchLevelsDataIndex = new List<int>();
			for (int i = 0; i < levelsData.Count; i++)
				searchLevelsDataIndex.Add(i);

			infoPanel.UpdateShortcutsRow(SearchShortcuts);
		}

		if (showing)
		{
			// The pre-search index is kept so leaving without a confirmed search returns to the
			// same level.
			beforeSearchLevelIndex = CurrentLevelIndex;
			StopCoroutine(playLevelPreviewAudioClipCoroutine);
			CurrentLevelIndex = 0;
		}
		else
		{
			levelsFoundText.text = string.Empty;
			SelectedLevel = false;
			infoPanel.UpdateShortcutsRow(LibraryDefaultShortcuts);

			// Check if custom data index is valid. Will use index of custom data list if users hasnt searched once
			int dataIndex = beforeSearchLevelIndex;
			// After a confirmed search, or when returning from a saved searched level, the search
			// position maps back to a levelsData index. Otherwise the pre-search index is used.
			if ((searchedOnce && searchLevelsDataIndex.Count > CurrentLevelIndex) || CachedData.selectedSearchedLevel)
			{
				dataIndex = searchLevelsDataIndex[CurrentLevelIndex];
				CachedData.selectedSearchedLevel = false;
			}
			searchedOnce = false;

			// Current Syringe can sometimes be null
			if (CurrentLevel != null)
				CurrentLevel.ToggleSyringeUsb(false, true);
			
			// The full list is rebuilt around that index, and the current syringe is then lit and
			// idled.
			ShowSyringes(levelDetail.CurrentLevelsData, dataIndex);
			CurrentLevel.FadeOverlay(true);
			CurrentLevel.ToggleSyringeUsb(true);
			CurrentLevel.ToggleLiquidPressing(false);
			CurrentLevel.PlayPlungerIdle(true);

			StopCoroutine(sendLevelDataToLevelDetailCoroutine);
			sendLevelDataToLevelDetailCoroutine = SendLevelDataToLevelDetail();
			StartCoroutine(sendLevelDataToLevelDetailCoroutine);
			infoPanel.UpdateShortcutsRow(LibraryDefaultShortcuts);
		}

		if (!skipAnimations)
			ToggleLevelsSearchMode(showing);
	}

	/// <summary>
	/// Slides the bar to y = -4 when shown and y = 17 when hidden, over 0.7 s or at once. Showing
	/// clears the text, which fires the input field's change listener.
	/// </summary>
	void ToggleSearchBar(bool showing, bool skipAnimation)
	{
		float posY = showing ? -4f : 17f;

		searchBarContainer.DOKill();

		// Clearing here triggers the live search with all levels, since showingSearchContent is
		// already set.
		if (showing)
			searchBarInputField.text = string.Empty;

		if (skipAnimation)
			searchBarContainer.anchoredPosition = new Vector2(searchBarContainer.anchoredPosition.x, posY);
		else
			searchBarContainer.DOAnchorPosY(posY, 0.7f).SetEase(Ease.OutExpo).SetUpdate(true);
	}

	/// <summary>
	/// One-column mode moves every syringe to x = -31 and dims them all. Leaving it restores the
	/// positions and lights only the current syringe; during a search that syringe is also set
	/// animating.
	/// </summary>
	public void ToggleLevelsSearchMode(bool oneColumnMode, bool skipAnimations = false)
	{
		if (oneColumnMode) levelDetail.ToggleRankTicket(Rank.NotAvailable);
		ToggleCurrentSyringeScrolling(!oneColumnMode);

		if (!skipAnimations)
		{
			string musicName = oneColumnMode ? "sndLibrarySearchOpen" : "sndLibrarySearchClose";
			CLSPlaySound(musicName);
		}

		Searching = oneColumnMode;

		// Syringes move only after the list has been shown once; before that only overlays and
		// plunger states change.
		foreach (var syringe in visibleLevels)
		{
			if (showedAnyLevel)
			{
				Vector2 target = syringe.GetPosition();
				if (oneColumnMode)
					target.x = SearchModeLevelXPos;

				syringe.rect.DOKill();
				if (skipAnimations)
					syringe.rect.anchoredPosition = target;
				else
					syringe.rect.DOAnchorPos(target, TimeToUpdateDetail).SetEase(Ease.OutBack).SetUpdate(true);
			}
			
			if (oneColumnMode)
				syringe.FadeOverlay(true, !skipAnimations);
			else
			{
				bool fadeOverlay = (showingSearchContent && syringe.currentDataIndex == CurrentLevelIndex) || (!showingSearchContent && levelsData.Count > 0 && syringe.currentDataIndex == CurrentLevelIndex);
				syringe.FadeOverlay(fadeOverlay, !skipAnimations);
			}

			if (!oneColumnMode && syringe.currentDataIndex == CurrentLevelIndex && showingSearchContent) //If user is searching gets syringe to animating state.
			{
				syringe.ToggleLiquidPressing(false);
				syringe.PlayPlungerIdle(true);
			}
			else
			{
				syringe.ToggleSyringeUsb(false);
				syringe.PlayPlungerIdle(false);
			}
		}
		
		if (oneColumnMode)
			searchingIconAnim.Play();
		else
			searchingIconAnim.Stop();
		// The background button, which leaves search, is clickable only in one-column mode.
		searchBarBackgroundButton.enabled = oneColumnMode;

		if (oneColumnMode)
		{
			Narration.Say(RDString.Get("customLevelSelect.searchMode"), NarrationCategory.Navigation, -1, -1, ElementType.Inputfield, null, null, false);
			Narration.SetInstructions(RDString.Get("customLevelSelect.searchInstructions"), NarrationActionName.ToViewSearchResults, NarrationActionName.ToGoBack);
		}
		else NarrateCurrentLevel();
	}

	/// <summary>
	/// Filters levelsData by the lower-cased input, announces the count and lays out the matches.
	/// Input ending in a space is ignored unless the filter is skipped, as when restoring a saved
	/// search.
	/// </summary>
	void Search(bool skippingBlankSpacesFilter, CustomLevelData customLevelToSelect = null)
	{
		string input = searchBarInputField.text.ToLower();
		if (!skippingBlankSpacesFilter)
		{
			if (input.EndsWith(" ") || !showingSearchContent)
				return;
		}

		SetSearchData(input);
		levelsFoundText.text = RDString.Get("customLevelSelect.searchLevelsFound");
		levelsFoundText.text = levelsFoundText.text.Replace("[levels]", searchLevelsDataIndex.Count.ToString());
		levelsFoundText.font = RDString.GetAppropiateFontForString(levelsFoundText.text);
		Narration.Say(input + " " + levelsFoundText.text, NarrationCategory.Navigation, false);
		Narration.SetInstructions(RDString.Get("customLevelSelect.searchInstructions"), NarrationActionName.ToViewSearchResults, NarrationActionName.ToGoBack);

		// customLevelToSelect becomes its position in the filtered list. If it is absent, the -1
		// makes ShowSyringes start at 0.
		var searchedLevelsData = new List<CustomLevelData>();
		int customIndex = -1;
		foreach (int index in searchLevelsDataIndex)
		{
			searchedLevelsData.Add(levelsData[index]);
			if (customLevelToSelect != null && levelsData[index] == customLevelToSelect)
				customIndex = searchedLevelsData.Count - 1;
		}

		ShowSyringes(searchedLevelsData, customIndex);
	}

	/// <summary>
	/// Case-insensitive substring match over song, artist and author (with colour tags removed) and
	/// over tags. Only the level text is lower-cased here, so callers pass a lower-case term.
	/// </summary>
	public void SetSearchData(string textToSearch)
	{
		lastSearchInput = textToSearch;
		searchLevelsDataIndex = new List<int>();
		int index = 0;
		foreach (CustomLevelData levelData in levelsData)
		{
			if (RDUtils.RemoveRichTextColorTags(levelData.settings.song.ToLower()).Contains(textToSearch) ||
				RDUtils.RemoveRichTextColorTags(levelData.settings.artist.ToLower()).Contains(textToSearch) ||
				RDUtils.RemoveRichTextColorTags(levelData.settings.author.ToLower()).Contains(textToSearch) ||
				levelData.settings.tags.ToLower().Contains(textToSearch))
			{
				searchLevelsDataIndex.Add(index);
			}
			index++;
		}
	}
	#endregion

	#region Ward options

	/// <summary>
	/// Wraps around the remaining options, plays the shared sound plus the option's own sound, and
	/// narrates the new option.
	/// </summary>
	public void ChangeWardOption(int direction)
    {
		int newIndex = CurrentWardOptionIndex + direction;
		if (newIndex > wardOptions.Count - 1)
			CurrentWardOptionIndex = 0;
		else if (newIndex < 0)
			CurrentWardOptionIndex = wardOptions.Count - 1;
		else
			CurrentWardOptionIndex = newIndex;
		
		string signSoundName = "";
		switch (CurrentWardOption.name)
		{
			case WardOptionName.Library:
				signSoundName = "sndWardSelectLibrary";
				break;
			case WardOptionName.OpenSteamWorkshop:
				signSoundName = "sndWardSelectWorkshop";
				break;
			case WardOptionName.ImportLevels:
				signSoundName = "sndWardSelectImport";
				break;
			case WardOptionName.Exit:
				signSoundName = "sndWardSelectExit";
				break;
		}
		CLSPlaySound("sndWardSelect");
		CLSPlaySound(signSoundName);
		NarrateWardName();
	}

	/// <summary>
	/// Flashes the sign white and fades the flash over 1 s. The shared button sound plays, plus an
	/// extra sound for the workshop and exit options.
	/// </summary>
	void WardOptionSelectedFeedback(bool sound = true)
	{
		CurrentWardOption.signFlashImage.color = Color.white;
		CurrentWardOption.signFlashImage.DOKill();
		CurrentWardOption.signFlashImage.DOFade(0, 1f).SetEase(Ease.OutQuint).SetUpdate(true);
		
		if (sound)
        {
			string soundName = "";
			switch (CurrentWardOption.name)
			{
				case WardOptionName.OpenSteamWorkshop:
					soundName = "sndWardButtonWorkshop";
					break;
				case WardOptionName.Exit:
					soundName = "sndWardButtonExit";
					break;
			}
			CLSPlaySound("sndWardButton");
			if (!RDUtils.IsNullOrEmpty(soundName))
				CLSPlaySound(soundName);
        }
    }

	/// <summary>
	/// Input is disabled first. Each option's flow, or the browser fallback, decides when to enable
	/// it again.
	/// </summary>
	void SelectWardOption()
	{
		WardOptionSelectedFeedback();
		CanReceiveInput = false;

		switch (CurrentWardOption.name)
		{
			case WardOptionName.Library:
				if (SteamIntegration.initialized)
					SteamWorkshop.ClearItemsInfoCache();
				StartCoroutine(LoadLevelsData());
				break;
			// With the overlay disabled, the workshop page opens in the default browser and input
			// comes back at once.
			case WardOptionName.OpenSteamWorkshop:
				if (SteamIntegration.initialized)
                {
					if (SteamWorkshop.OverlayEnabled())
						SteamWorkshop.OpenWorkshop();
					else
                    {
						Application.OpenURL("https://steamcommunity.com//workshop/browse?appid=STEAM_APP_ID");
						CanReceiveInput = true;
                    }
				}
				break;
			case WardOptionName.ImportLevels:
				levelImporter.Showing = true;
				break;
			case WardOptionName.Exit:
				Exit();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// FindIndex returns -1 if the option was removed, so Update checks that it exists before
	/// calling this.
	/// </summary>
	void ChangeToImportOption()
	{
		int index = wardOptions.FindIndex(wardOption => wardOption.name == WardOptionName.ImportLevels);
		CurrentWardOptionIndex = index;
	}

	void ChangeToExitOption()
    {
		CLSPlaySound("sndWardSelectExit");
		int exitIndex = wardOptions.FindIndex(wardOption => wardOption.name == WardOptionName.Exit);
		CurrentWardOptionIndex = exitIndex;
	}

	/// <summary>
	/// Slides the menu and the detail out over 0.6 s, fades to black after a 0.3 s delay and goes
	/// to the main menu when the fade ends.
	/// </summary>
	public void Exit()
	{
		CanReceiveInput = false;
		PlayPauseWardBackgroundMusic(false);

		wardLEDSign.Hide();
		wardOptionsContainer.DOKill();
		wardOptionsContainer.DOAnchorPosX(-129f, 0.6f).SetEase(Ease.OutCubic).SetUpdate(true);
		levelDetail.rect.DOKill();
		levelDetail.rect.DOAnchorPosX(352f, 0.6f).SetEase(Ease.OutCubic).SetUpdate(true);
		fadeTransitionImage.DOKill();
		fadeTransitionImage.DOFade(1f, 0.6f).SetEase(Ease.InCubic).SetDelay(DetailFallAnimDelay).SetUpdate(true)
			.OnComplete(() => { GoToMainMenu(); });
	}

	/// <summary>
	/// Hides the ward, waits for its slide, fills levelsData (cache, workshop or disk) and orders
	/// it. It then restores the cached level or search, and shows either the empty screen or the
	/// list.
	/// </summary>
	public IEnumerator LoadLevelsData(float timeToLoadLevels = -1f)
	{
		ShowingWard = false;
		wardDetailContainer.SetActive(false);
		levelDetail.loadingDetailContainer.SetActive(true);

		Narration.Say(RDString.Get("customLevelSelect.loading"), NarrationCategory.Navigation, false);
		bool endedWardSelectionAnimation = false;
		wardLEDSign.Hide();
		wardOptionsContainer.DOKill();
		wardOptionsContainer.DOAnchorPosX(-129f, DetailFallAnimDelay).SetEase(Ease.InExpo).SetUpdate(true)
			.OnComplete(() => { endedWardSelectionAnimation = true; });
		// Waits for the slide-out; input is then disabled for the whole load.
		yield return new WaitUntil(() => endedWardSelectionAnimation);
		CanReceiveInput = false;

		if (timeToLoadLevels > 0f)
		{
			levelDetail.noLevelsFound.SetActive(false);
			yield return new WaitForSecondsRealtime(timeToLoadLevels);
		}

		// The cache branch replaces the list directly. The workshop and disk branches go through
		// the loaders.
		levelsData = new List<CustomLevelData>();
		if (CachedData.hasSavedData)
		{
			levelsData = CachedData.levelsData;
		}
		else if (SteamIntegration.initialized)
		{
			// Workaround for Steam's GetSubscribedItems, this function wont return items if the user doesnt login before
			yield return SteamWorkshop.GetLocalItems();
		}
		else
        {
			try
			{
				DesktopLevelLoader.LoadLevelsPreviewFromPath(LevelValidation.CustomLevelsPath);
			}
			catch (Exception e)
			{
				Debug.LogError("Error in DesktopLevelLoader.LoadLevelsPreviewFromPath. See exception below.");
				Debug.LogException(e);
				levelsData = new List<CustomLevelData>();
			}
		}

		// The level cache dictionary is pruned and saved only after a fresh load, not after
		// restoring from CachedData.
		if (!CachedData.hasSavedData)
        {
			DesktopLevelLoader.RemoveUnusedLevelsCacheFromDict();
			DesktopLevelLoader.SaveCacheLevelsDict();
		}
			

		// Non-legacy levels whose rank is NotAvailable or NeverSelected move to the front. Each
		// group is sorted by song title without colour tags.
		List<CustomLevelData> doneWorkshopItems = new List<CustomLevelData>();
		for (int i = 0; i < levelsData.Count; i++)
		{
			if (!levelsData[i].isLegacyLevel)
			{
				Rank levelRank = (Rank)Persistence.GetCustomLevelRank(levelsData[i].Hash, 1f);
				if (levelRank == Rank.NotAvailable || levelRank == Rank.NeverSelected)
				{
					doneWorkshopItems.Add(levelsData[i]);
					// i-- after RemoveAt keeps the loop on the element that moved into slot i.
					levelsData.RemoveAt(i);
					i--;
				}
			}
		}
		doneWorkshopItems = doneWorkshopItems.OrderBy(l => RDUtils.RemoveRichTextColorTags(l.settings.song)).ToList();
		levelsData = levelsData.OrderBy(l => RDUtils.RemoveRichTextColorTags(l.settings.song)).ToList();
		levelsData.InsertRange(0, doneWorkshopItems);

        RDLevelEditor.scnEditor.cameFromCustomLevelSelect = false;
        hasLoadedAnyLevel = levelsData.Count > 0;

        // A cached level's files go back into the cache so it does not reload. lastIndex stays -1
        // when nothing was cached, and ShowSyringes reads -1 as index 0.
        int lastIndex = -1;
        if (CachedData.levelFileData != null)
        {
            lastLevelsPendingData.Add(CachedData.currentLevelPath, CachedData.levelFileData);
            lastIndex = levelsData.IndexOf(CachedData.currentLevelData);
        }

		// A saved search comes back without animation: enter search, restore the text, search with
		// the cached level selected, then collapse the column.
		if (!string.IsNullOrEmpty(CachedData.searchInput))
		{
			searchedOnce = false;
			ToggleSearchMode(true, true);
			searchBarInputField.text = CachedData.searchInput;
			Search(true, CachedData.currentLevelData);
			ToggleLevelsSearchMode(false, true);
		}
		else
			ShowSyringes(levelDetail.CurrentLevelsData, lastIndex, true);

		CachedData.ClearData();

		// With no levels, the NoLevelsFound screen is shown and input returns when the panel has
		// slid to the centre.
		levelDetail.noLevelsFound.SetActive(!hasLoadedAnyLevel);
		if (!hasLoadedAnyLevel)
		{
			levelDetail.currentOptionScreenName = LevelDetail.ScreenName.NoLevelsFound;
			levelDetail.CurrentOptionIndex = 0;
			foreach (var item in levelDetail.selectorFrameCorners)
				item.Play();
			infoPanel.UpdateShortcutsRow(LibraryEmptyShortcuts);
			ShowingWard = false;
			wardDetailContainer.SetActive(false);
			levelDetail.rect.DOKill();
			Vector2 noLevelsPos = new Vector2(0f, LevelDetail.IdleWardPos.y);
			levelDetail.rect.DOAnchorPos(noLevelsPos, 0.5f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
			{
				levelDetail.loadingDetailContainer.SetActive(false);
				CanReceiveInput = true;
				levelDetail.canReceiveInputs = true;
				levelDetail.AnimateDetailIdle();
			});
			levelDetail.NarrateIntro();
			yield break;
		}

		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		foreach (var item in levelDetail.selectorFrameCorners)
			item.Stop();
		
		levelDetail.chickenAnimation.Stop();
		BpmAnimationManager.instance.SetBpm(CurrentLevel.bpm, 0f);

		
		// Loads the detail with no wait and keeps the noise on, then after 0.1 s slides the list
		// in.
		yield return SendLevelDataToLevelDetail(true, -1f);
		yield return new WaitForSecondsRealtime(TimeToMoveLevel);
		CurrentLevel.PlayPlungerIdle(true);
		ToggleLevels(true);
	}

	/// <summary>
	/// Slides the level list in or out and swaps the ward menu, music and detail position to match.
	/// State flags, input and shortcuts are set when the detail panel's 0.48 s slide ends.
	/// </summary>
	void ToggleLevels(bool showLevels)
	{
		hidingLevels = !showLevels;
		if (hidingLevels)
		{
			// Hiding stops detail loading and preview audio so nothing shows up on the ward.
			if (sendLevelDataToLevelDetailCoroutine != null)
				StopCoroutine(sendLevelDataToLevelDetailCoroutine);
			if (playLevelPreviewAudioClipCoroutine != null)
				StopCoroutine(playLevelPreviewAudioClipCoroutine);
		}

		ToggleCurrentSyringeScrolling(showLevels);
		if (!showLevels)
		{
			if (scrollbarTween != null) scrollbarTween.Kill();
			levelsScrollBarCanvasGroup.DOKill();
			levelsScrollBarCanvasGroup.DOFade(0f, TimeToUpdateDetail).SetEase(Ease.InExpo).SetUpdate(true);
			ShowDetailStaticNoise = true;
		}
		else
		{
			levelDetail.loadingDetailContainer.SetActive(true);
			CLSPlaySound("sndLibraryOpen");
		}

		CanReceiveInput = false;
		PlayPauseWardBackgroundMusic(!showLevels);
		
		float animTimeToUse = showLevels ? 0.8f : 0.4f;
		if (visibleLevels != null && visibleLevels.Count > 0)
		{
			foreach (var level in visibleLevels)
			{
				// Move levels syringes syringe
				int orginalMinDistance = 0;
				// Syringes farther from the current level animate faster. Above 8 levels the
				// distance is measured around the wrap: with 20 levels, 18 slots apart counts as
				// 2.
				int distance = Mathf.Abs(CurrentLevelIndex - level.currentDataIndex);
				if (levelsData.Count <= FewLevelsLimit)
					orginalMinDistance = distance;
				else
				{
					int distanceReversed = levelsData.Count - distance;
					orginalMinDistance = distance < distanceReversed ? distance : distanceReversed;
				}

				// The time shrinks by distance × 20% of the base time: when showing (base 0.8), a
				// distance of 2 gives 0.8 - 0.32 = 0.48 s.
				float reducedTime = orginalMinDistance * (animTimeToUse * TimeToUpdateDetail);
				float currentSyringeAnimDuration = animTimeToUse - reducedTime;

				Vector2 targetPos = level.GetPosition();
				if (!showLevels)
					targetPos.x -= HiddenXPosOffset;

				level.rect.DOKill();
				// The current syringe overshoots to x = 5.5 over 60% of its time after a 0.1 s
				// delay, then settles over the remaining 40%.
				if (showLevels && level.currentDataIndex == CurrentLevelIndex) //Some cool animation here
				{
					level.rect.DOAnchorPosX(5.5f, currentSyringeAnimDuration * 0.6f)
						.SetEase(Ease.OutQuad).SetDelay(TimeToMoveLevel).SetUpdate(true).OnComplete(() =>
						{
							level.rect.DOAnchorPosX(targetPos.x, currentSyringeAnimDuration * 0.4f)
								.SetEase(Ease.InOutQuad).SetUpdate(true);
						});
				}
				else
					level.rect.DOAnchorPosX(targetPos.x, currentSyringeAnimDuration).SetEase(Ease.OutBack, 0.95f).SetUpdate(true);
			}
		}

		// Hiding brings the ward menu back once the syringes are out and unplugs the current
		// syringe as that slide starts.
		if (!showLevels)
		{
			CLSPlaySound("sndLibraryExit");
			previewSongPlayer.Stop(TimeToUpdateDetail);
			wardLEDSign.Show("customLevelSelect.ward");
			wardOptionsContainer.DOKill();

			if (CurrentLevel != null)
			{
				wardOptionsContainer.DOAnchorPosX(0f, WardSelectionAnimDuration).SetEase(Ease.OutExpo).SetUpdate(true)
				.SetDelay(animTimeToUse)
				.OnStart(() => { CurrentLevel.ToggleSyringeUsb(false); });
			}
			else
				wardOptionsContainer.DOAnchorPosX(0f, WardSelectionAnimDuration).SetEase(Ease.OutExpo).SetUpdate(true);

			levelDetail.chickenBpmAnimation.OnStopAction = null;
			levelDetail.chickenBpmAnimation.Stop();
			levelDetail.chickenAnimation.Play();
		}

		levelDetail.rect.DOKill();
		float levelDetailPosX = showLevels ? LevelDetail.IdleLevelsPos.x : LevelDetail.IdleWardPos.x;
		// Input returns only after this slide. showedAnyLevel is set here, which enables
		// search-mode movement later.
		levelDetail.rect.DOAnchorPosX(levelDetailPosX, 0.8f * 0.6f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
		{
			levelDetail.canReceiveInputs = showLevels;
			CanReceiveInput = true;
			if (showLevels)
				levelDetail.loadingDetailContainer.SetActive(false);
			else
			{
				levelDetail.ToggleRankTicket(Rank.NotAvailable);
				ShowDetailStaticNoise = false;
				if (CurrentLevel != null) CurrentLevel.PlayPlungerIdle(false);
			}
			StopCoroutine(playLevelPreviewAudioClipCoroutine);
			showedAnyLevel = true;
			ShowingWard = !showLevels;
			levelDetail.AnimateDetailIdle();
			wardDetailContainer.SetActive(!showLevels);
			var shortcutToSet = showLevels ? LibraryDefaultShortcuts : WardShortcuts;
			infoPanel.UpdateShortcutsRow(shortcutToSet);
			if (SteamIntegration.initialized)
				infoPanel.canRestart = true;
		});

		if (showLevels)
		{
			Narration.Set(RDString.Get("customLevelSelect.ward.library"), ElementType.VerticalList, levelsData.Count);
			NarrateCurrentLevel();
		}
		else
		{
			Narration.Set(RDString.Get("customLevelSelect.ward"), ElementType.VerticalMenu, wardOptions.Count);
			NarrateWardName();
		}
	}

	/// <summary>
	/// Fades the ward music to 0.45 or to silence over 0.5 s. The source is stopped only after a
	/// fade-out ends.
	/// </summary>
	void PlayPauseWardBackgroundMusic(bool play)
	{
		float volumeToUse = play ? 0.45f : 0f;
		backgroundMusicAudioSrc.DOKill();
		if (play)
			backgroundMusicAudioSrc.Play();
		backgroundMusicAudioSrc.DOFade(volumeToUse, TimeToMoveLevel * 5).SetEase(Ease.OutExpo).SetUpdate(true)
			.OnComplete(() =>
			{
				if (!play)
					backgroundMusicAudioSrc.Stop();
			});
	}
	#endregion

	#region
	/// <summary>
	/// After the rebuild, only the current syringe keeps its plunger, USB and highlight.
	/// </summary>
	void ShowSyringesWithIndex(List<CustomLevelData> levelsData, int customDataIndex)
	{
		ShowSyringes(levelsData, customDataIndex);
		foreach (CustomLevelSyringe item in visibleLevels)
		{
			bool jumpCurrent = item == CurrentLevel;
			item.PlayPlungerIdle(jumpCurrent);
			item.ToggleSyringeUsb(jumpCurrent);
			item.FadeOverlay(jumpCurrent);
		}
	}

	/// <summary>
	/// Lays the syringe pool out around customDataIndex. An out-of-range value, including -1,
	/// becomes index 0. With loadingLevelsData the syringes are placed off screen for ToggleLevels
	/// to slide in.
	/// </summary>
	private void ShowSyringes(List<CustomLevelData> levelsData, int customDataIndex, bool loadingLevelsData = false)
	{
		CurrentLevelIndex = customDataIndex < 0 || customDataIndex > levelsData.Count - 1 ? 0 : customDataIndex;
		ToggleCurrentSyringeScrolling(false);

		//No levels
		if (levelsData.Count == 0)
		{
			// An empty list hides every syringe and leaves visibleLevels as it was.
			foreach (var syringe in showableLevels)
				syringe.gameObject.SetActive(false);
			return;
		}

		//Count
		int actualIndex = 0, dataIndex = 0, syringeIndex = 0;
		int loopMax = showableLevels.Count <= levelsData.Count ? showableLevels.Count : levelsData.Count;
		int middleIndex = Mathf.FloorToInt(showableLevels.Count / 2f);

		visibleLevels = new List<CustomLevelSyringe>();

		dataIndex = customDataIndex == -1 ? 0 : customDataIndex;
		// With up to 8 levels, data starts at 0 and the first slot is chosen so the selected level
		// sits in the middle: 4 levels with index 3 start at slot 2, putting levels 0 to 3 in
		// slots 2 to 5.
		if (loopMax <= FewLevelsLimit)
		{
			syringeIndex = middleIndex - dataIndex;
			dataIndex = 0;
		}
		else
		{
			// Otherwise data starts half a window before the selection: 20 levels with index 1
			// start at 1 - 5 = -4, wrapped to 16, so slots 0 to 10 hold levels 16 to 19 and 0 to
			// 6, with level 1 in slot 5.
			if (customDataIndex >= 0)
				dataIndex = customDataIndex - Mathf.FloorToInt(loopMax / 2f);
			else
				dataIndex = levelsData.Count - Mathf.FloorToInt(loopMax / 2f);

			if (dataIndex < 0)
				dataIndex = levelsData.Count + dataIndex;

			syringeIndex = middleIndex - Mathf.FloorToInt(loopMax / 2f);
		}

		int minIndex = middleIndex;
		int maxIndex = minIndex;
		foreach (var syringe in showableLevels)
		{
			if (dataIndex >= levelsData.Count)
				dataIndex = 0;
			if (actualIndex < loopMax)
			{
				if (syringeIndex > maxIndex)
					maxIndex = syringeIndex;
				if (syringeIndex < minIndex)
					minIndex = syringeIndex;
				syringe.gameObject.SetActive(true);
				visibleLevels.Add(syringe);
				syringe.currentPositionIndex = syringeIndex;
				syringe.currentDataIndex = dataIndex;
				syringe.UpdateInfo(levelsData[dataIndex]);
				Vector2 targetAnchPos = syringe.GetPosition();
				if (!loadingLevelsData)
				{
					syringe.rect.DOKill();
					syringe.rect.DOAnchorPos(targetAnchPos, TimeToMoveLevel).SetEase(Ease.OutBack, 0.95f).SetUpdate(true);
				}
				else
				{
					targetAnchPos.x -= HiddenXPosOffset;	
					syringe.rect.anchoredPosition = targetAnchPos;
				}

				// In an active search, a syringe moved here slides on to the search column.
				if (Searching && showedAnyLevel)
				{
					Vector2 target = syringe.GetPosition();
					target.x = SearchModeLevelXPos;

					syringe.rect.DOKill();
					syringe.rect.DOAnchorPos(target, TimeToMoveLevel).SetEase(Ease.OutExpo).SetUpdate(true);
				}
			}
			else
			{
				syringe.gameObject.SetActive(false);
			}
			actualIndex++;
			dataIndex++;
			syringeIndex++;
			// Slot numbers wrap from 10 back to 0, matching the data wrap above.
			if (showableLevels.Count > FewLevelsLimit && syringeIndex >= showableLevels.Count)
				syringeIndex = 0;
		}

		ToggleCurrentSyringeScrolling(true);
		// The scroll thumb is 1/count of the bar, never below 0.04: 4 levels give 0.25, and 25 or
		// more share the minimum.
		levelsScrollBar.size = Mathf.Max(0.04f, (1f / (levelsData.Count)));
	}
	#endregion

	#region Text Scrolling
	/// <summary>
	/// Starts or stops label scrolling on the current syringe. Unopened levels use the box labels
	/// and others the plain labels. It does nothing until a syringe and level data exist.
	/// </summary>
	public void ToggleCurrentSyringeScrolling(bool scroll)
	{
		if (CurrentLevel == null || levelDetail.CurrentLevelData == null)
			return;

		if (scroll)
		{
			RDLevelSettings levelSettings = levelDetail.CurrentLevelData.settings;
			if (CurrentLevel.CurrentRank == Rank.NeverSelected)
			{
                CurrentLevel.SetTextAnchoredPosition(CurrentLevel.artistText, CurrentLevel.artistRect);
                CheckTextScrolling(CurrentLevel.boxArtistRect, CurrentLevel.boxArtistText, levelSettings.artist, SyringeTextMaxWidth);
                CurrentLevel.SetTextAnchoredPosition(CurrentLevel.songText, CurrentLevel.songRect);
                CheckTextScrolling(CurrentLevel.boxSongRect, CurrentLevel.boxSongText, levelSettings.song, SyringeTextMaxWidth);
			}
			else
			{
                CurrentLevel.SetTextAnchoredPosition(CurrentLevel.artistText, CurrentLevel.artistRect);
                CheckTextScrolling(CurrentLevel.artistRect, CurrentLevel.artistText, levelSettings.artist, SyringeTextMaxWidth);
                CurrentLevel.SetTextAnchoredPosition(CurrentLevel.songText, CurrentLevel.songRect);
                CheckTextScrolling(CurrentLevel.songRect, CurrentLevel.songText, levelSettings.song, SyringeTextMaxWidth);
			}
		}
		else
		{
			// Stopping slides overflowing labels back to x = -109 over 0.1 s. Labels that fit were
			// never moved.
			if (CurrentLevel.CurrentRank == Rank.NeverSelected)
			{
				CheckStopTextScrolling(CurrentLevel.boxArtistRect, CurrentLevel.boxArtistText, SyringeTextMaxWidth, TimeToMoveLevel, -109f);
				CheckStopTextScrolling(CurrentLevel.boxSongRect, CurrentLevel.boxSongText, SyringeTextMaxWidth, TimeToMoveLevel, -109f);
			}
			else
			{
				CheckStopTextScrolling(CurrentLevel.artistRect, CurrentLevel.artistText, SyringeTextMaxWidth, TimeToMoveLevel, -109f);
				CheckStopTextScrolling(CurrentLevel.songRect, CurrentLevel.songText, SyringeTextMaxWidth, TimeToMoveLevel, -109f);
			}
		}
	}

	/// <summary>
	/// Scrolls a label that is wider than maxWidth forever.
	/// </summary>
	public void CheckTextScrolling(RectTransform textRect, Text text, string textData, float maxWidth)
	{
		if (text.preferredWidth <= maxWidth)
			return;

		text.text = ArtistSongHorizontalSeparator;
		textData = RDUtils.RemoveNewLines(textData);
		// The text becomes copy, gap, copy. endPos is the width of the first copy plus the gap, so
		// moving left by exactly that brings the second copy to where the first began, and the
		// restart loop looks seamless.
		text.text = textData + ArtistSongHorizontalSeparator;
		float endPos = text.preferredWidth;
		text.text += textData;

		float newPosX = textRect.anchoredPosition.x - endPos;
		// Time is 0.1 s per character of the doubled text: a 20-character title gives 50
		// characters, so 5 s per loop.
		float timeToEnd = text.text.Length * TimeToMoveLevel;
		textRect.DOAnchorPosX(newPosX, timeToEnd)
			.SetEase(Ease.Linear)
			.SetDelay(ArtistSongHorizontalSeparator.Length * TimeToMoveLevel)
			.SetUpdate(true)
			.SetLoops(-1, LoopType.Restart);
	}

	/// <summary>
	/// Only overflowing labels are stopped and sent back to defaultPos, since only they were ever
	/// given a scroll tween.
	/// </summary>
	public void CheckStopTextScrolling(RectTransform textRect, Text text, float maxWidth, float duration, float defaultPos) 
    {
        if (text.preferredWidth > maxWidth)
        {
			textRect.DOKill();
			textRect.DOAnchorPosX(defaultPos, duration).SetEase(Ease.InExpo).SetUpdate(true);
		}
    }
	#endregion

	/// <summary>
	/// Plays a sound at once through the named mixer group.
	/// </summary>
	public AudioSource CLSPlaySound(string sound = "sndMenuPop", float volume = 1f, string groupPath = "CustomLevelSelect", float pitch = 1f, float pan = 0f)
	{
		return scrConductor.PlayImmediately(sound, volume, RDUtils.GetMixerGroup(groupPath), pitch, pan, false, true);
	}

	/// <summary>
	/// Narrates the current ward option with a 1-based position, its description and its actions.
	/// With fullContext the menu name and size are set first.
	/// </summary>
	public void NarrateWardName(bool fullContext = false)
    {
		if (fullContext)
			Narration.Set(RDString.Get("customLevelSelect.ward"), ElementType.VerticalMenu, wardOptions.Count);
		string optionText = "";
		switch (CurrentWardOption.name)
		{
			case WardOptionName.Library:
				optionText = RDString.Get("customLevelSelect.ward.library");
				break;
			case WardOptionName.OpenSteamWorkshop:
				optionText = RDString.Get("customLevelSelect.ward.workshop");
				break;
			case WardOptionName.ImportLevels:
				optionText = RDString.Get("customLevelSelect.ward.import");
				break;
			case WardOptionName.Exit:
				optionText = RDString.Get("customLevelSelect.ward.exit");
				break;
		}
		// The description comes from the option's token even when the workshop setter showed a
		// different text.
		Narration.Say(optionText, NarrationCategory.Navigation, CurrentWardOptionIndex + 1,
			wardOptions.Count, ElementType.None, null, RDString.Get(wardOptions[CurrentWardOptionIndex].detailDescriptionToken), 
			false, NarrationActionName.ToSelect, NarrationActionName.ToNavigateVertical, NarrationActionName.ToImport, NarrationActionName.ToGoBack);
	}

	/// <summary>
	/// Narrates one of three templates: unopened, failed to load, or opened with difficulty, rank,
	/// author and play modes. Positions count against the full levelsData size.
	/// </summary>
	public void NarrateCurrentLevel()
	{
		var levelSettings = levelDetail.CurrentLevelData.settings;
		string narrationText;
		string cleanSongTitle = RDUtils.RemoveRichTextColorTags(levelSettings.song);
		string cleanArtist = RDUtils.RemoveRichTextColorTags(levelSettings.artist);
		string cleanAuthor = RDUtils.RemoveRichTextColorTags(levelSettings.author);
		if (CurrentLevel.CurrentRank == Rank.NeverSelected)
		{
			narrationText = RDString.Get("customLevelSelect.unopenedLevel");
			narrationText = narrationText.Replace("[song]", cleanSongTitle);
			narrationText = narrationText.Replace("[artist]", cleanArtist);
			narrationText = narrationText.Replace("[pressToOpen]", levelNeverSelectedDetailText.text);
			Narration.Say(narrationText, NarrationCategory.Navigation, CurrentLevelIndex + 1, levelsData.Count, ElementType.None, null, "", false, NarrationActionName.ToUnwrap, NarrationActionName.ToNavigateVertical, NarrationActionName.ToGoBack);
			return;
		}
		
		// Errors are checked only when nothing is cached, as in SendLevelDataToLevelDetail.
		if (!levelDetail.CurrentLevelData.isLegacyLevel)
		{
			if (CurrentLevelPendingData == null)
			{
				var levelErrors = FindCurrentLevelErrors();
				bool foundErrors = levelErrors.Count > 0;
				if (foundErrors)
				{
					narrationText = RDString.Get("customLevelSelect.errorLevel");
					narrationText = narrationText.Replace("[song]", cleanSongTitle);
					narrationText = narrationText.Replace("[artist]", cleanArtist);
					narrationText = narrationText.Replace("[error]", RDString.Get("customLevelSelect.errorLoadingLevel") + " " + RDString.Get("customLevelSelect.checkDetails"));
					Narration.Say(narrationText, NarrationCategory.Navigation, CurrentLevelIndex + 1, levelsData.Count, ElementType.None, null, "", false, NarrationActionName.ToSelect, NarrationActionName.ToNavigateVertical, NarrationActionName.ToSearchCustomLevels, NarrationActionName.ToGoBack);
					return;
				}
			}
		}

		narrationText = RDString.Get("customLevelSelect.unwrappedLevel");
		narrationText = narrationText.Replace("[song]", cleanSongTitle);
		narrationText = narrationText.Replace("[artist]", cleanArtist);
		narrationText = narrationText.Replace("[difficulty]", RDString.Get("enum.LevelDifficulty." + levelSettings.difficulty.ToString()));
		// Rank is read for the speed chosen in the detail panel.
		Rank levelRank = (Rank)Persistence.GetCustomLevelRank(levelDetail.CurrentLevelData.Hash, levelDetail.GetCurrentLevelSpeed());
		if (levelRank == Rank.NeverPlayed)
			narrationText = narrationText.Replace("[rank]", RDString.Get("customLevelSelect.unplayed"));
		else
		{
			// The second Replace has an effect only if the best-rank string itself contains a
			// [rank] placeholder.
			narrationText = narrationText.Replace("[rank]", RDString.Get("customLevelSelect.bestRank"));
			narrationText = narrationText.Replace("[rank]", RDString.Get("narration.rank." + levelRank.ToString()));
		}
		narrationText = narrationText.Replace("[author]", cleanAuthor);
		narrationText = narrationText.Replace("[playerModes]", RDString.Get("enum.LevelPlayMode." + levelSettings.canBePlayedOn.ToString()));
		Narration.Say(narrationText, NarrationCategory.Navigation, CurrentLevelIndex + 1, levelsData.Count, ElementType.None, null, "", false, NarrationActionName.ToSelect, NarrationActionName.ToNavigateVertical, NarrationActionName.ToSearchCustomLevels, NarrationActionName.ToGoBack);
	}
}
