/*
 * Runs the main menu scene, which has a title screen, a vertical list of options, a save-slot menu
 * and paged credits. Update reads input every frame and acts according to the current MenuSection.
 * GoToSection animates panels between sections and keeps changingSection true until a tween
 * callback clears it, so input is ignored while panels move. Awake filters the option list by
 * platform before Localize sets fonts, strings and positions. Selection arrows are placed from the
 * glyph vertices of the generated text. Conductor beats pulse the arrows and notes, and
 * TransitionToScene fades to black before any other scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using RDLevelEditor;
using SceneNames;
using SeizureWarning;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// The menu scene's controller, reachable through the static instance property once Awake has
/// stored itself in the inherited _instance field.
/// </summary>
public class scnMenu : scnBase
{
	/// <summary>
	/// Panels the menu can show; the value held in section decides which branch of Update handles
	/// input.
	/// </summary>
	private enum MenuSection
	{
		TitleScreen,
		MainMenu,
		SlotMenu,
		Credits
	}

	/// <summary>
	/// Actions offered while a save slot is open. Down and up move between SelectSlot and CopySlot,
	/// and left and right move between CopySlot and EraseSlot.
	/// </summary>
	private enum OpenSlotOption
	{
		SelectSlot,
		EraseSlot,
		CopySlot
	}

	/// <summary>
	/// Start reads this flag, clears it and hides the bar transition, so the effect is consumed by
	/// one scene load.
	/// </summary>
	public static bool doBarTransitionOnStart;

	private const float songBPM = 82f;

	private const string songName = "sndIntro2";

	/// <summary>
	/// Anchored Y of the slot options panel when shown and when hidden; ShowSlotOptions tweens
	/// between these two values.
	/// </summary>
	private const float slotOptionsPosY_visible = 42f;

	private const float slotOptionsPosY_hidden = -10f;

	/// <summary>
	/// Horizontal limits for the scrolling ward background; Update reverses wardScrollingSpeed
	/// whenever the ward passes either limit.
	/// </summary>
	private const float minWardX = 750f;

	private const float maxWardX = 1860f;

	private const float steamDeckOptionsTextOffsetY = -15f;

	private const float windowsXPAOptionsTextOffsetY = -20f;

	private const float consoleOptionsTextOffsetY = -25f;

	/// <summary>
	/// Vertical shift applied to the options container, chosen per platform in Awake.
	/// FocusArrowsOnText adds it only to the main-menu arrows so they stay level with the shifted
	/// text.
	/// </summary>
	private float optionsTextOffsetY;

	/// <summary>
	/// Camera X used while the main menu is visible; OnToggleSettings moves the camera right of
	/// this value by ratioDistance to reveal settings.
	/// </summary>
	private const float MainCameraStartXPos = 176f;

	public static scnMenu instance => _instance as scnMenu;

	/// <summary>
	/// Reads the canvas height from the RectTransform on every access, so it reflects the current
	/// layout. Vertical slides and the camera's Y position are derived from it.
	/// </summary>
	private float canvasHeight => GetComponent<RectTransform>().sizeDelta.y;

	[Header("UI")]
	public Text gamerTagText;

	public RectTransform mainMenu;

	public RectTransform logoRectTransform;

	public Logo logo;

	public Text logoInstructions;

	public RectTransform options;

	public RectTransform optionsContainer;

	public RectTransform mainLeftArrow;

	public RectTransform mainRightArrow;

	public AudioSource song;

	public RectTransform slotMenu;

	public Text title;

	public Image leftNote;

	public Image rightNote;

	public Text slotInstructions;

	public RectTransform slotOptions;

	public Text erase;

	public Text copy;

	public RectTransform slotLeftArrow;

	public RectTransform slotRightArrow;

	public Text eraseMessage;

	public Text eraseCancel;

	public Text eraseConfirm;

	/// <summary>
	/// Save slot widgets in on-screen order. The copy layout assumes three of them, because the two
	/// non-current slots fill the two copySlotPositionsX entries.
	/// </summary>
	public SlotUI[] slots;

	/// <summary>
	/// X positions for the two slots that can receive a copy while the current slot is being
	/// copied.
	/// </summary>
	private readonly float[] copySlotPositionsX = new float[2] { -70f, 70f };

	/// <summary>
	/// Logo X per state. Index 0 is used on the title screen and index 1 in the main menu;
	/// GoToSection never uses index 2.
	/// </summary>
	private readonly float[] logoPositionsX = new float[3] { 0f, -56f, -80f };

	public Image overlay;

	public PauseMenu settingsMenu;

	public BarTransition barTransition;

	[Header("Other")]
	public Transform mainWard;

	public Transform basement;

	public GameObject prefabTestPixel;

	public Camera mainCamera;

	public GameObject fanArtLoaderPrefab;

	public RedeemCode redeemCode;

	[Header("Sprites")]
	public Sprite[] titleNoteFrames;

	public CreditsScroller[] creditsPages;

	public RectTransform creditsTransform;

	[Header("Variables")]
	public float optionsOffset;

	public Color optionHighlightColor;

	public float wardScrollingSpeed = 1f;

	/// <summary>
	/// Index into optionsText of the highlighted option. It stays at -1 until HighlightOption
	/// succeeds, which happens only once the option's text has generated characters.
	/// </summary>
	private int currentOption = -1;

	/// <summary>
	/// Only the options still visible after platform filtering, in container order; indexes from
	/// currentOption and the narration list size both refer to this array.
	/// </summary>
	private UnityEngine.UI.Text[] optionsText;

	private MenuSection section;

	private int currentSlotIndex;

	private bool slotOpen;

	/// <summary>
	/// Unscaled time of the most recent beat. It starts far in the past so the beat pulse cannot
	/// look active before the first real beat.
	/// </summary>
	private float lastBeatTime = -100f;

	/// <summary>
	/// True from OnBeat until Update sees that a quarter of a beat has passed; Update then restores
	/// the non-beat sprites and text.
	/// </summary>
	private bool onBeatRecentlyCalled;

	/// <summary>
	/// Once set, menu input is ignored, further TransitionToScene calls do nothing, and OnPreBar
	/// stops restarting the song.
	/// </summary>
	private bool transitioningToAnotherScene;

	/// <summary>
	/// Set by GoToSection while panels animate and cleared by tween or delayed callbacks. Update
	/// ignores input while it is true.
	/// </summary>
	private bool changingSection;

	private OpenSlotOption openSlotSelectedOption;

	private bool selectingSlotToCopy;

	private bool confirmingSlotToErase;

	/// <summary>
	/// Empty on purpose so that the title screen shows no shortcut keys in the key info panel.
	/// </summary>
	private readonly KeyCode[] titleScreenKeys = new KeyCode[0];

	private readonly KeyCode[] mainMenuKeys = new KeyCode[2]
	{
		KeyCode.Space,
		KeyCode.Escape
	};

	/// <summary>
	/// Choice inside the erase confirmation: 0 is cancel and 1 is confirm. ShowEraseConfirmUI
	/// resets it to 0, so cancel is the default each time the dialog opens.
	/// </summary>
	private int confirmUIOption;

	/// <summary>
	/// Target slot for a copy; GetCopySlotIndex keeps it different from currentSlotIndex.
	/// </summary>
	private int copySlotIndex;

	private bool showingPauseMenu;

	private int currentCreditPageIndex;

	/// <summary>
	/// Horizontal distance that pushes a panel fully off screen: screen aspect ratio times canvas
	/// height. For example, at 1920x1080 with a canvas height of 180 the value is 320.
	/// </summary>
	private float ratioDistance;

	private bool firstTimeUpdatingRatioDistances = true;

	private bool showingSettings;

	/// <summary>
	/// Last screen size that UpdateRatioDistances applied, compared against each frame to detect a
	/// resize.
	/// </summary>
	private int lastScreenWidth;

	private int lastScreenHeight;

	private bool saidFirstText;

	private bool justCopiedSlot;

	private bool justErasedSlot;

	/// <summary>
	/// Frame on which a detected resize may be applied. UpdateRatioDistances sets it to the next
	/// frame and returns, so the layout is recalculated one frame after the size change.
	/// </summary>
	private int resolutionChangedFrame;

	/// <summary>
	/// Editor-only markers created on demand to show glyph vertices. debug_showTestPixels enables
	/// them.
	/// </summary>
	private List<RectTransform> testPixels = new List<RectTransform>();

	private bool debug_showTestPixels;

	private void Awake()
	{
		base.Awake();
		_instance = this;
		// Mutes while unfocused and marks speedrun timing as out of game, because the menu is
		// outside any level.
		muteWhenGameUnfocused = true;
		SpeedrunValues.inGame = false;
		mainMenu.gameObject.SetActive(value: true);
		// Both panels are activated here and stay active; sections are switched by sliding them on
		// and off screen, never by toggling them.
		slotMenu.gameObject.SetActive(value: true);
		ShowSlotOptions(on: false, animated: false);
		// Steam Deck gives -15, consoles -25, other Microsoft builds -20, and every remaining
		// platform 0. The order matters, so a Steam Deck never falls through to the console value.
		optionsTextOffsetY = ((scnBase.isSteamDeck) ? (-15f) : ((scnBase.isConsole) ? (-25f) : ((!scnBase.isMicrosoft) ? 0f : (-20f))));
		optionsContainer.offsetMax = new Vector2(optionsContainer.offsetMax.x, optionsTextOffsetY);
		List<UnityEngine.UI.Text> visibleOptions = new List<UnityEngine.UI.Text>();
		bool hasExpoMenu = false;
		// Searches the build settings for a scene file named scnExpoMenu; the expo and
		// weightlifter options are shown only when it exists.
		for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
		{
			if (Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)) == "scnExpoMenu")
			{
				hasExpoMenu = true;
				break;
			}
		}
		// Each child's GameObject name identifies the option. Children hidden here are deactivated
		// and left out of optionsText, so later option indexes count only visible entries.
		foreach (RectTransform item in optionsContainer)
		{
			GameObject optionObject = item.gameObject;
			string optionName = optionObject.name;
			bool hide;
			if (optionName == "levelEditor" && (scnBase.isConsole || scnBase.isMicrosoft))
			{
				hide = true;
			}
			else if (optionName == "customLevels" && (scnBase.isXbox || scnBase.isMicrosoft || scnBase.isSwitch))
			{
				hide = true;
			}
			else if (optionName == "music" && (scnBase.isConsole || scnBase.isMicrosoft))
			{
				hide = true;
			}
			else if (optionName == "rhythmWeightlifter" && !hasExpoMenu)
			{
				hide = true;
			}
			else if (optionName == "expoMode" && !hasExpoMenu)
			{
				hide = true;
			}
			else
			{
				// For any name not matched above, only quit is hidden, and only on Xbox and
				// Switch. Every other option stays visible.
				hide = optionName == "quit" && (scnBase.isXbox || scnBase.isSwitch);
			}
			if (hide)
			{
				optionObject.SetActive(value: false);
				continue;
			}
			UnityEngine.UI.Text component = item.GetComponent<UnityEngine.UI.Text>();
			visibleOptions.Add(component);
		}
		optionsText = visibleOptions.ToArray();
		// Run before the options X is set. Whether it applies anything at this point depends on
		// the frame check inside it.
		UpdateRatioDistances();
		logoRectTransform.AnchorPosX(logoPositionsX[0]);
		// Places the options panel off screen to the right by the aspect-derived width. The title
		// screen starts with the menu hidden, and GoToSection later slides it to 88.
		float optionsPosX = (float)(Screen.width * 1f / (float)Screen.height * canvasHeight);
		options.AnchorPosX(optionsPosX);
		Localize();
		// Focuses slot 0 without a sound. Narration is skipped here because saidFirstText is still
		// false.
		HighlightSlot(0, sound: false);
		settingsMenu.Initialize();
	}

	private void Start()
	{
		base.Start();
		RDBase.Vfx.hudCameraOverlay.gameObject.SetActive(value: false);
		// Sets the menu tempo to 82 BPM in 4/4 before starting the intro track, so beat and bar
		// callbacks follow the music.
		conductor.SetBPM(82f, true);
		conductor.crotchetsPerBar = 4;
		song = conductor.PlaySong("sndIntro2", RDUtils.GetMixerGroup("MenuMusic"));
		// Subscribes so that opening or closing the settings menu slides the main menu and camera
		// through OnToggleSettings.
		settingsMenu.toggleVisibility += OnToggleSettings;
		if (doBarTransitionOnStart)
		{
			doBarTransitionOnStart = false;
			barTransition.Hide();
		}
		RDRichPresence.Instance?.UpdatePresence();
		KeyInfoPanel.instance.UpdateShortcutsRow(titleScreenKeys);
		mainWard.GetComponent<RDMainWard>().EnableBackgroundCharacters();
	}

	/// <summary>
	/// Reapplies the current language's font and strings. It also re-filters optionsText to the
	/// options that are still active and restacks them 15 units apart, so the order and spacing
	/// match what Update navigates.
	/// </summary>
	public override void Localize()
	{
		Text[] texts = new Text[8] { logoInstructions, title, copy, erase, eraseMessage, eraseCancel, eraseConfirm, slotInstructions };
		foreach (Text localizedText in texts)
		{
			localizedText.font = RDString.currentLanguageFont;
		}
		SlotUI[] slotArray = slots;
		foreach (SlotUI slotUI in slotArray)
		{
			slotUI.Localize();
		}
		foreach (RectTransform item in optionsContainer)
		{
			UnityEngine.UI.Text component = item.GetComponent<UnityEngine.UI.Text>();
			component.font = RDString.currentLanguageFont;
		}
		KeyInfoPanel instance = KeyInfoPanel.instance;
		// Hides every shortcut helper and clears its enabledOnce flag before rebuilding the row
		// with the main-menu keys, so keys from an earlier language or state do not linger.
		if ((bool)instance)
		{
			KeyHelper[] keyHelpers = instance.shortcutKeyHelpers;
			foreach (KeyHelper keyHelper in keyHelpers)
			{
				keyHelper.gameObject.SetActive(value: false);
				keyHelper.enabledOnce = false;
			}
			instance.UpdateShortcutsRow(mainMenuKeys);
		}
		// Drops any option whose GameObject has been deactivated, so a localize pass cannot bring
		// back options that were hidden for this platform.
		List<UnityEngine.UI.Text> activeOptions = new List<UnityEngine.UI.Text>();
		UnityEngine.UI.Text[] allOptions = optionsText;
		foreach (UnityEngine.UI.Text text in allOptions)
		{
			if (text.gameObject.activeSelf)
			{
				activeOptions.Add(text);
			}
		}
		optionsText = activeOptions.ToArray();
		int index = 0;
		UnityEngine.UI.Text[] shownOptions = optionsText;
		foreach (UnityEngine.UI.Text optionText in shownOptions)
		{
			// Options stack downward at 15 units per visible entry: the first at 0, the second at
			// -15, the third at -30, and so on.
			optionText.rectTransform.anchoredPosition = optionText.rectTransform.anchoredPosition.WithY(-15 * index);
			index++;
			// This option borrows its label from the level select strings. Every other option
			// looks up "mainMenu." followed by its GameObject name.
			if (optionText.name == "rhythmWeightlifter")
			{
				optionText.text = RDString.Get("levelSelect.RhythmWeightlifter");
			}
			else
			{
				optionText.text = RDString.Get("mainMenu." + optionText.name);
			}
		}
		logoInstructions.text = RDString.Get("mainMenu.pressAnyButton");
		title.text = RDString.Get("mainMenu.storyMode");
		copy.text = RDString.Get("slotMenu.copy");
		erase.text = RDString.Get("slotMenu.erase");
		eraseMessage.text = RDString.Get("slotMenu.eraseMessage");
		eraseCancel.text = RDString.Get("slotMenu.eraseCancel");
		eraseConfirm.text = RDString.Get("slotMenu.eraseConfirm");
		slotInstructions.text = RDString.Get("slotMenu.instructions.selectSlot");
		// Re-centres the arrows on the highlighted option because the new font changes the text
		// width; before the first highlight, currentOption is -1 and this step is skipped.
		if (currentOption >= 0)
		{
			UnityEngine.UI.Text target = optionsText[currentOption];
			FocusArrowsOnText(mainLeftArrow, mainRightArrow, target, animated: false);
		}
		// Forces text generation now so the FocusArrowsOnText call below can read glyph vertices
		// without waiting for a layout pass. The title notes use a wider 12-unit gap.
		PopulateText(eraseCancel);
		PopulateText(title);
		FocusArrowsOnText(leftNote.rectTransform, rightNote.rectTransform, title, animated: false, 12f);
	}

	/// <summary>
	/// Fills cachedTextGenerator for the text's current string and size; FocusArrowsOnText and
	/// HighlightOption both stop early while that generator has no characters.
	/// </summary>
	private void PopulateText(UnityEngine.UI.Text text)
	{
		TextGenerationSettings generationSettings = text.GetGenerationSettings(text.rectTransform.sizeDelta);
		text.cachedTextGenerator.Populate(text.text, generationSettings);
	}

	/// <summary>
	/// Opening uses a 0.4 s OutExpo rise to 42, closing uses a 0.2 s InQuint drop to -10, and a
	/// non-animated call snaps at once. DOKill first stops any tween still running.
	/// </summary>
	private void ShowSlotOptions(bool on, bool animated)
	{
		float endValue = ((on) ? 42f : (-10f));
		float duration = ((!animated) ? 0f : (on ? 0.4f : 0.2f));
		slotOptions.DOKill();
		slotOptions.DOAnchorPosY(endValue, duration).SetEase(on ? Ease.OutExpo : Ease.InQuint);
	}

	public override void OnPreBar()
	{
		base.OnPreBar();
		// Restarts the intro track on bars 18, 35, 52 and so on, where (bar - 1) is a multiple of
		// 17. Bar 1 also passes the modulo test but is excluded by the bar > 3 check. No restart
		// happens once a scene transition has begun.
		if (!transitioningToAnotherScene && (conductor.barNumber - 1) % 17 == 0 && conductor.barNumber > 3)
		{
			song = conductor.PlaySong("sndIntro2", RDUtils.GetMixerGroup("MenuMusic"));
		}
	}

	/// <summary>
	/// Editor hook: changing optionsOffset in the inspector respaces the option children at once.
	/// </summary>
	private void OnValidate()
	{
		UpdateOptionsPositions();
	}

	/// <summary>
	/// Spaces every child of the container, hidden ones included, by optionsOffset. Localize uses a
	/// fixed -15 spacing over visible options only.
	/// </summary>
	private void UpdateOptionsPositions()
	{
		int index = 0;
		foreach (RectTransform item in optionsContainer)
		{
			item.anchoredPosition = item.anchoredPosition.WithY(optionsOffset * (float)index);
			index++;
		}
	}

	/// <summary>
	/// Re-lays out panels for a new screen size. It does nothing when the size is unchanged after
	/// the first call. When a change is seen, it records the next frame and returns, and applies
	/// the change only on a call made in that recorded frame.
	/// </summary>
	private void UpdateRatioDistances()
	{
		int screenWidth = Screen.width;
		int screenHeight = Screen.height;
		if (!firstTimeUpdatingRatioDistances && lastScreenWidth == screenWidth && lastScreenHeight == screenHeight)
		{
			return;
		}
		firstTimeUpdatingRatioDistances = false;
		if (resolutionChangedFrame < Time.frameCount)
		{
			resolutionChangedFrame = Time.frameCount + 1;
			return;
		}
		lastScreenWidth = screenWidth;
		lastScreenHeight = screenHeight;
		ratioDistance = (float)(screenWidth * 1f / (float)(screenHeight) * canvasHeight);
		// Updates the settings menu's hidden positions so its phone sits just off screen and the
		// level detail sits 172 units further out.
		settingsMenu.phoneHidePos.x = ratioDistance;
		settingsMenu.levelDetailHidePos.x = ratioDistance + 172f;
		// Snaps every panel to where the current state needs it. DOKill comes first so that a
		// running tween cannot later overwrite the snapped position.
		if (showingSettings)
		{
			mainMenu.DOKill();
			mainMenu.AnchorPosX(0f - ratioDistance);
		}
		else
		{
			settingsMenu.phoneRect.DOKill();
			settingsMenu.phoneRect.AnchorPosX(ratioDistance);
			settingsMenu.levelDetailContainer.DOKill();
			settingsMenu.levelDetailContainer.AnchorPosX(settingsMenu.levelDetailHidePos.x);
			if (section == MenuSection.TitleScreen || section == MenuSection.MainMenu)
			{
				creditsTransform.DOKill();
				creditsTransform.AnchorPosX(0f - ratioDistance);
				CreditsScroller[] pages = creditsPages;
				foreach (CreditsScroller creditsScroller in pages)
				{
					creditsScroller.gameObject.SetActive(value: false);
				}
				creditsTransform.gameObject.SetActive(value: false);
			}
			else if (section == MenuSection.Credits)
			{
				// The credits slide is killed here, so its completion callback will not run;
				// changingSection is cleared here so that input does not stay blocked.
				changingSection = false;
				mainMenu.DOKill();
				mainMenu.AnchorPosX(ratioDistance);
			}
		}
		// The ward sits half a canvas above centre and the basement half a canvas below. The
		// camera looks at the basement only while the slot menu is showing.
		mainWard.LocalMoveY(canvasHeight / 2f);
		basement.LocalMoveY((0f - canvasHeight) / 2f);
		float y = ((section == MenuSection.SlotMenu) ? ((0f - canvasHeight) / 2f) : (canvasHeight / 2f));
		mainCamera.transform.LocalMoveY(y);
		mainMenu.anchoredPosition = mainMenu.anchoredPosition.WithY(0f);
		slotMenu.anchoredPosition = slotMenu.anchoredPosition.WithY(0f - canvasHeight);
	}

	private void Update()
	{
		// Resize handling comes first so that the rest of the frame works with current off-screen
		// distances.
		UpdateRatioDistances();
		base.Update();
		// Keeps trying to highlight option 0 each frame until its text has been generated. The
		// first successful highlight lets narration speak the title screen text once on a later
		// frame.
		bool noOptionHighlighted = currentOption == -1;
		if (noOptionHighlighted)
		{
			HighlightOption(0, animated: false, sound: false);
		}
		else if (!saidFirstText)
		{
			Narration.Say(RDString.Get("narration.titleScreen").Replace("[pressAnyKey]", logoInstructions.text), NarrationCategory.Navigation);
			saidFirstText = true;
			Narration.SetInstructions(logoInstructions.text, NarrationActionName.ForContextInstructions, NarrationActionName.ToRepeatLastMessage, NarrationActionName.ToToggleNarration);
		}
		// The beat pulse lasts a quarter of conductor.crotchet, measured in unscaled time, and is
		// switched off here once that time has passed.
		float beatHighlightDuration = conductor.crotchet * 0.25f;
		if (onBeatRecentlyCalled && Time.unscaledTime - lastBeatTime > beatHighlightDuration)
		{
			OnBeatInternal(on: false);
		}
		// Scrolls the ward in unscaled time. After passing a limit it clamps to the limit,
		// reverses direction and moves back inside the limit within the same frame.
		mainWard.TranslateX(wardScrollingSpeed * Time.unscaledDeltaTime);
		float x = mainWard.localPosition.x;
		if (x < 750f || x > 1860f)
		{
			wardScrollingSpeed *= -1f;
			mainWard.MoveX(Mathf.Clamp(x, 750f, 1860f));
			mainWard.TranslateX(wardScrollingSpeed * Time.unscaledDeltaTime);
		}
		// Input is ignored while the redeem code panel is open, during a scene transition, while
		// settings are showing, during a section change, or before any option is highlighted.
		if (redeemCode.isEnabled || transitioningToAnotherScene || showingPauseMenu || changingSection || noOptionHighlighted)
		{
			return;
		}
		bool leftPress = RDInput.leftPress;
		bool rightPress = RDInput.rightPress;
		bool upPress = RDInput.upPress;
		bool downPress = RDInput.downPress;
		bool anyPlayerPress = RDInput.anyPlayerPress;
		bool cancelPress = RDInput.cancelPress;
		if (section == MenuSection.TitleScreen)
		{
			// On the title screen any key or player press opens the main menu.
			if (anyPlayerPress || RDInput.anyKeyDown)
			{
				GoToSection(MenuSection.MainMenu);
				PlayButtonSound("MainMenu", RDUtils.PitchSemitonesToPercent(-3f));
			}
			return;
		}
		if (section == MenuSection.MainMenu)
		{
			if (downPress)
			{
				// HighlightOption wraps through CycleInt, so pressing down on the last option
				// moves to the first and pressing up on the first moves to the last.
				HighlightOption(currentOption + 1);
			}
			else if (upPress)
			{
				HighlightOption(currentOption - 1);
			}
			else if (anyPlayerPress)
			{
				SelectOption();
			}
			else if (cancelPress)
			{
				// Arrows are snapped onto the current option before leaving, so they are already
				// in place when the main menu comes back.
				FocusArrowsOnText(mainLeftArrow, mainRightArrow, optionsText[currentOption], animated: false);
				GoToSection(MenuSection.TitleScreen);
				PlayHammerSound("MainMenu", RDUtils.PitchSemitonesToPercent(-4f));
			}
			return;
		}
		if (section == MenuSection.Credits)
		{
			if (cancelPress)
			{
				GoToSection(MenuSection.MainMenu);
			}
			else if (creditsPages[currentCreditPageIndex].finished)
			{
				if (currentCreditPageIndex < creditsPages.Length - 1)
				{
					currentCreditPageIndex++;
					creditsPages[currentCreditPageIndex].gameObject.SetActive(value: true);
				}
				else
				{
					currentCreditPageIndex = 0;
					GoToSection(MenuSection.MainMenu);
				}
			}
			return;
		}
		// Wraps index+direction over the slot count and skips the current slot. Example with three
		// slots and current slot 0: GetCopySlotIndex(-1, 1) wraps 0 to 0, which is the current
		// slot, so it steps again and returns 1.
		int GetCopySlotIndex(int index, int direction)
		{
			int i = CycleInt(index + direction, slots.Length);
			if (currentSlotIndex != i)
			{
				return i;
			}
			return CycleInt(i + direction, slots.Length);
		}
		if (section == MenuSection.SlotMenu)
		{
			// With no slot open, left and right change the focused slot, cancel goes back to the
			// main menu, and a press opens the focused slot.
			if (!slotOpen)
			{
				if (rightPress)
				{
					HighlightSlot(currentSlotIndex + 1);
				}
				else if (leftPress)
				{
					HighlightSlot(currentSlotIndex - 1);
				}
				else if (cancelPress)
				{
					PlayHammerSound("MainMenu");
					GoToSection(MenuSection.MainMenu);
				}
				else if (anyPlayerPress)
				{
					PlayButtonSound("MainMenu", RDUtils.PitchSemitonesToPercent(3f));
					slotOpen = true;
					ShowCurrentSlotAsSelected();
				}
			}
			else
			{
				// Cancel backs out one level at a time: from choosing a copy target back to the
				// open slot, from the erase confirmation back to the erase option, and otherwise
				// closes the slot.
				if (cancelPress)
				{
					if (openSlotSelectedOption == OpenSlotOption.CopySlot && selectingSlotToCopy)
					{
						PlayHammerSound("MainMenu", RDUtils.PitchSemitonesToPercent(5f));
						ShowCurrentSlotAsSelected();
						slotInstructions.text = RDString.Get("slotMenu.instructions.copy");
						selectingSlotToCopy = false;
					}
					else if (openSlotSelectedOption == OpenSlotOption.EraseSlot && confirmingSlotToErase)
					{
						PlayHammerSound("MainMenu", RDUtils.PitchSemitonesToPercent(5f));
						ShowEraseConfirmUI(on: false);
					}
					else
					{
						PlayHammerSound("MainMenu", RDUtils.PitchSemitonesToPercent(3f));
						slotOpen = false;
						slots[currentSlotIndex].SetOpen(false);
						ShowSlotOptions(on: false, animated: true);
						slotInstructions.text = RDString.Get("slotMenu.instructions.selectSlot");
						MoveSlotsToOriginalPositions();
					}
					return;
				}
				if (anyPlayerPress)
				{
					if (openSlotSelectedOption == OpenSlotOption.SelectSlot)
					{
						// Commits the focused slot as the active save and marks speedrun timing as
						// in game before leaving the menu.
						Persistence.currentSlotIndex = currentSlotIndex;
						SpeedrunValues.inGame = true;
						slots[currentSlotIndex].PressButton();
						currentLevelSelect = "scnLevelSelect";
						bool didCalibration = Persistence.GetDidCalibration();
						bool firstTimePlaying = Persistence.GetFirstTimePlaying();
						// Without a completed calibration the game goes to calibration first.
						// Afterwards it continues to the level select, or with an empty next scene
						// name on a first playthrough. With calibration done, a first playthrough
						// goes to the Intro level and any other goes to the level select.
						if (!didCalibration)
						{
							scnCalibration.nextSceneName = ((!firstTimePlaying) ? "scnLevelSelect" : string.Empty);
							TransitionToScene("scnCalibration");
						}
						else
						{
							string scene = (firstTimePlaying ? "Intro" : "scnLevelSelect");
							TransitionToScene(scene);
						}
					}
					else if (openSlotSelectedOption == OpenSlotOption.CopySlot)
					{
						if (!selectingSlotToCopy)
						{
							PlayButtonSound("MainMenu", RDUtils.PitchSemitonesToPercent(5f));
							selectingSlotToCopy = true;
							// Starts with the first slot that is not the one being copied;
							// GetCopySlotIndex(-1, 1) begins its search at index 0.
							copySlotIndex = GetCopySlotIndex(-1, 1);
							MoveSlotsToCopyPositions();
							slots[currentSlotIndex].SetOpen(false);
							MoveCurrentSlotOnTopOfCopySlot();
							ShowSlotOptions(on: false, animated: true);
						}
						else
						{
							PlayButtonSound("MainMenu", RDUtils.PitchSemitonesToPercent(7f));
							// Copies the open slot's data into the target slot, then reloads the
							// target's display so it shows the copied data.
							Persistence.Copy(currentSlotIndex, copySlotIndex, true);
							// Read by MoveSlotsToOriginalPositions, which appends the copy success
							// message to its narration and then clears the flag.
							justCopiedSlot = true;
							MoveSlotsToOriginalPositions();
							slotOpen = false;
							selectingSlotToCopy = false;
							SlotUI copiedSlot = slots[copySlotIndex];
							copiedSlot.Flash();
							copiedSlot.LoadSlotData();
							slotInstructions.text = RDString.Get("slotMenu.instructions.selectSlot");
						}
					}
					else if (openSlotSelectedOption == OpenSlotOption.EraseSlot)
					{
						if (!confirmingSlotToErase)
						{
							PlayButtonSound("MainMenu", RDUtils.PitchSemitonesToPercent(5f));
							RDBase.PlaySound("sndLevelDetailsDeleteWarning", 1f, RDUtils.GetMixerGroup("MainMenu"));
							ShowEraseConfirmUI(on: true);
						}
						else if (confirmUIOption == 0)
						{
							PlayButtonSound("MainMenu", RDUtils.PitchSemitonesToPercent(7f));
							ShowEraseConfirmUI(on: false);
						}
						else
						{
							Persistence.DeleteSlotData(currentSlotIndex);
							SlotUI erasedSlot = slots[currentSlotIndex];
							erasedSlot.Flash();
							erasedSlot.LoadSlotData();
							ShowEraseConfirmUI(on: false);
							// Read by SelectOpenSlotOption on the next line, which adds the erase
							// success message to its narration and clears the flag.
							justErasedSlot = true;
							SelectOpenSlotOption(OpenSlotOption.SelectSlot);
							RDBase.PlaySound("sndMistakeBig", 1f, RDUtils.GetMixerGroup("MainMenu"));
							PlayHammerSound("MainMenu", RDUtils.PitchSemitonesToPercent(-4f));
						}
					}
				}
				else if (!selectingSlotToCopy && !confirmingSlotToErase && downPress)
				{
					if (openSlotSelectedOption == OpenSlotOption.SelectSlot)
					{
						PlayValueSound("MainMenu");
						SelectOpenSlotOption(OpenSlotOption.CopySlot);
					}
				}
				else if (!selectingSlotToCopy && !confirmingSlotToErase && upPress)
				{
					if (openSlotSelectedOption != OpenSlotOption.SelectSlot)
					{
						PlayCursorSound("MainMenu");
						SelectOpenSlotOption(OpenSlotOption.SelectSlot);
					}
				}
				else if (leftPress)
				{
					// From Erase, left moves to Copy unless the confirmation is open. Inside the
					// confirmation, left selects cancel, and pressing it again only plays the
					// border sound.
					if (openSlotSelectedOption == OpenSlotOption.EraseSlot)
					{
						if (!confirmingSlotToErase)
						{
							PlayValueSound("MainMenu");
							SelectOpenSlotOption(OpenSlotOption.CopySlot);
							return;
						}
						if (confirmUIOption != 0)
						{
							PlayValueSound("MainMenu");
							confirmUIOption = 0;
							Narration.Say(eraseCancel.text, NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToConfirm, NarrationActionName.ToEraseSlot, NarrationActionName.ToGoBack);
						}
						else
						{
							PlayBorderSound("MainMenu");
						}
						FocusArrowsOnText(slotLeftArrow, slotRightArrow, eraseCancel, animated: true);
					}
					else if (openSlotSelectedOption == OpenSlotOption.CopySlot)
					{
						if (selectingSlotToCopy)
						{
							copySlotIndex = GetCopySlotIndex(copySlotIndex, -1);
							// The cursor pitch falls from +4 semitones at slot 0 to -6 at the last
							// slot. With three slots, slot 1 gives 4 - 10 * 1 / 2 = -1.
							PlayCursorSound("MainMenu", RDUtils.PitchSemitonesToPercent(4f - 10f * (float)copySlotIndex / (float)(slots.Length - 1)));
							MoveCurrentSlotOnTopOfCopySlot();
						}
						else
						{
							PlayBorderSound("MainMenu");
						}
					}
				}
				else if (rightPress)
				{
					if (openSlotSelectedOption == OpenSlotOption.CopySlot)
					{
						if (selectingSlotToCopy)
						{
							copySlotIndex = GetCopySlotIndex(copySlotIndex, 1);
							PlayCursorSound("MainMenu", RDUtils.PitchSemitonesToPercent(4f - 10f * (float)copySlotIndex / (float)(slots.Length - 1)));
							MoveCurrentSlotOnTopOfCopySlot();
						}
						else
						{
							// From Copy with no copy target being chosen, right moves to Erase;
							// from Erase, right selects the confirm button only while the
							// confirmation is open.
							RDBase.PlaySound("sndLevelDetailsDeleteHover", 1f, RDUtils.GetMixerGroup("MainMenu"));
							SelectOpenSlotOption(OpenSlotOption.EraseSlot);
						}
					}
					else if (openSlotSelectedOption == OpenSlotOption.EraseSlot)
					{
						if (confirmingSlotToErase)
						{
							if (confirmUIOption != 1)
							{
								RDBase.PlaySound("sndLevelDetailsDeleteHover", 1f, RDUtils.GetMixerGroup("MainMenu"));
								confirmUIOption = 1;
								Narration.Say(eraseConfirm.text, NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToConfirm, NarrationActionName.ToGoBack);
							}
							else
							{
								PlayBorderSound("MainMenu");
							}
							FocusArrowsOnText(slotLeftArrow, slotRightArrow, eraseConfirm, animated: true);
						}
						else
						{
							PlayBorderSound("MainMenu");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Switches the erase confirmation on or off: it swaps the copy and erase labels for the
	/// message and its two buttons, resets the choice to cancel, snaps the arrows onto the default
	/// target, and sets the matching narration.
	/// </summary>
	private void ShowEraseConfirmUI(bool on)
	{
		confirmingSlotToErase = on;
		copy.enabled = !on;
		erase.enabled = !on;
		eraseMessage.enabled = on;
		eraseCancel.enabled = on;
		eraseConfirm.enabled = on;
		confirmUIOption = 0;
		UnityEngine.UI.Text target = (on ? eraseCancel : erase);
		FocusArrowsOnText(slotLeftArrow, slotRightArrow, target, animated: false);
		if (on)
		{
			Narration.Set(eraseMessage.text, -1, 2, ElementType.HorizontalList);
			Narration.Say(RDString.Get("slotMenu.eraseCancel"), NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToCancelSpace, NarrationActionName.ToEraseSlot, NarrationActionName.ToGoBack);
		}
		else
		{
			string slotActionTemplate = RDString.Get("narration.slotAction");
			string eraseText = RDString.Get("slotMenu.erase");
			string message = slotActionTemplate.Replace("[slotAction]", eraseText).Replace("[actionDescription]", slotInstructions.text);
			Narration.Set(RDString.Get("narration.copyOrErase"), ElementType.HorizontalList, 2);
			Narration.Say(message, NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToConfirm, NarrationActionName.ToNavigateHorizontal, NarrationActionName.ToCancelErase, NarrationActionName.ToGoBack);
		}
	}

	/// <summary>
	/// Slides the slots before the current one 400 units left and the slots after it 400 units
	/// right of their original X, and moves the current slot to X 0. It then opens the current slot
	/// and resets its options to SelectSlot.
	/// </summary>
	private void ShowCurrentSlotAsSelected()
	{
		for (int i = 0; i < slots.Length; i++)
		{
			SlotUI slotUI = slots[i];
			float duration = 0.28f;
			float x = 0f;
			if (i < currentSlotIndex)
			{
				x = slotUI.originalPosX - 400f;
			}
			else if (i > currentSlotIndex)
			{
				x = slotUI.originalPosX + 400f;
			}
			Vector2 endValue = new Vector2(x, 0f);
			slotUI.rectTransform.DOKill();
			slotUI.rectTransform.DOAnchorPos(endValue, duration).SetEase(Ease.InQuad);
		}
		slots[currentSlotIndex].SetOpen(true);
		SelectOpenSlotOption(OpenSlotOption.SelectSlot);
		slotInstructions.text = RDString.Get("slotMenu.instructions.selectConfirm");
		ShowSlotOptions(on: true, animated: true);
	}

	/// <summary>
	/// Tweens every slot back to its originalPosX and stores each tween in moveTween. The narration
	/// includes the copy success message only when justCopiedSlot was set.
	/// </summary>
	private void MoveSlotsToOriginalPositions()
	{
		for (int i = 0; i < slots.Length; i++)
		{
			SlotUI slotUI = slots[i];
			float duration = 0.4f;
			Vector2 endValue = new Vector2(slotUI.originalPosX, 0f);
			slotUI.moveTween = slotUI.rectTransform.DOAnchorPos(endValue, duration).SetEase(Ease.OutQuad);
		}
		string actionSuccess = string.Empty;
		if (justCopiedSlot)
		{
			justCopiedSlot = false;
			actionSuccess = RDString.Get("narration.copySuccess");
		}
		NarrateSlot(includeSlotSelection: true, actionSuccess);
	}

	/// <summary>
	/// Spreads the slots other than the current one across the two copySlotPositionsX entries in
	/// index order, skipping the current slot. For example, with current slot 1, slot 0 goes to -70
	/// and slot 2 to 70.
	/// </summary>
	private void MoveSlotsToCopyPositions()
	{
		int positionIndex = 0;
		for (int i = 0; i < slots.Length; i++)
		{
			if (i != currentSlotIndex)
			{
				SlotUI slotUI = slots[i];
				float duration = 0.4f;
				float x = copySlotPositionsX[positionIndex];
				printem(Ease.OutQuad);
				slotUI.moveTween = slotUI.rectTransform.DOAnchorPosX(x, duration).SetEase(Ease.OutQuad);
				positionIndex++;
			}
		}
	}

	private void MoveCurrentSlotOnTopOfCopySlot()
	{
		Vector2 stackOffset = new Vector2(15f, -15f);
		SlotUI targetSlot = slots[copySlotIndex];
		// Converts the target slot index into its copy position: targets before the current slot
		// keep their index, later targets drop by one. With current slot 0 and target 2, position
		// 1 gives X 70.
		int positionIndex = ((copySlotIndex < currentSlotIndex) ? copySlotIndex : (copySlotIndex - 1));
		float x = copySlotPositionsX[positionIndex];
		// The moving slot lands 15 units right of and 15 units below the target's copy position,
		// so it appears stacked on top of the target.
		Vector2 endValue = targetSlot.rectTransform.anchoredPosition.WithX(x) + stackOffset;
		SlotUI currentSlot = slots[currentSlotIndex];
		RectTransform rectTransform = currentSlot.rectTransform;
		// Kills the previous move so a fast left or right press retargets at once;
		// SetAsLastSibling draws this slot above the others.
		currentSlot.moveTween.Kill();
		currentSlot.moveTween = rectTransform.DOAnchorPos(endValue, 0.1f).SetEase(Ease.OutCubic);
		rectTransform.SetAsLastSibling();
		// Slot numbers are shown counting from one, so index 0 appears as slot 1.
		int sourceNumber = currentSlotIndex + 1;
		int targetNumber = copySlotIndex + 1;
		slotInstructions.text = RDString.Get("slotMenu.instructions.copyConfirm").Replace("[number1]", sourceNumber.ToString()).Replace("[number2]", targetNumber.ToString());
		Narration.Say(slotInstructions.text + RDString.Get("narration.shortPause") + RDString.Get("slotMenu.instructions.selectConfirm"), NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToNavigateHorizontal, NarrationActionName.ToGoBack);
	}

	/// <summary>
	/// Makes an open-slot option current: it moves the slot arrows, changes the slot outline only
	/// when the option really changes, sets the instruction text and narrates it.
	/// </summary>
	private void SelectOpenSlotOption(OpenSlotOption newOption)
	{
		OpenSlotOption previousOption = openSlotSelectedOption;
		openSlotSelectedOption = newOption;
		UnityEngine.UI.Text text = null;
		if (newOption == OpenSlotOption.CopySlot)
		{
			text = copy;
		}
		else if (newOption == OpenSlotOption.EraseSlot)
		{
			text = erase;
		}
		// Copy and erase have labels for the arrows to frame. SelectSlot has none, so the arrows
		// are parked at fixed positions and hidden further down.
		if ((bool)text)
		{
			FocusArrowsOnText(slotLeftArrow, slotRightArrow, text, animated: true);
		}
		else
		{
			slotLeftArrow.anchoredPosition = new Vector2(-20f, 40f);
			slotRightArrow.anchoredPosition = new Vector2(20f, 40f);
		}
		if (previousOption != newOption)
		{
			bool active = newOption == OpenSlotOption.SelectSlot;
			slotLeftArrow.gameObject.SetActive(!active);
			slotRightArrow.gameObject.SetActive(!active);
			// The open slot's outline is drawn fully opaque while SelectSlot is chosen and fades
			// to 0.3 alpha while Copy or Erase is chosen.
			float outlineAlpha = ((newOption == OpenSlotOption.SelectSlot) ? 1f : 0.3f);
			Image outline = slots[currentSlotIndex].outline;
			outline.color = outline.color.WithAlpha(outlineAlpha);
		}
		string instructionsKey = "";
		switch (newOption)
		{
		case OpenSlotOption.CopySlot:
			instructionsKey = "slotMenu.instructions.copy";
			break;
		case OpenSlotOption.SelectSlot:
			instructionsKey = "slotMenu.instructions.selectConfirm";
			break;
		case OpenSlotOption.EraseSlot:
			instructionsKey = "slotMenu.instructions.erase";
			break;
		}
		slotInstructions.text = RDString.Get(instructionsKey);
		if (newOption == OpenSlotOption.SelectSlot)
		{
			string actionSuccess = (justErasedSlot ? RDString.Get("narration.eraseSuccess") : string.Empty);
			justErasedSlot = false;
			Narration.Say(RDString.Get("narration.slotSelected").Replace("[actionSuccess]", actionSuccess).Replace("[index]", (currentSlotIndex + 1).ToString())
				.Replace("[pressToConfirm]", slotInstructions.text), NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToCopyOrEraseSaveFile, NarrationActionName.ToGoBack);
		}
		else
		{
			// The copy and erase list is announced only when coming from SelectSlot, so moving
			// between Copy and Erase does not re-announce the list.
			if (previousOption == OpenSlotOption.SelectSlot)
			{
				Narration.Set(RDString.Get("narration.copyOrErase"), ElementType.HorizontalList, 2);
			}
			string slotActionTemplate = RDString.Get("narration.slotAction");
			string actionText = ((newOption == OpenSlotOption.CopySlot) ? RDString.Get("slotMenu.copy") : RDString.Get("slotMenu.erase"));
			string message = slotActionTemplate.Replace("[slotAction]", actionText).Replace("[actionDescription]", slotInstructions.text);
			NarrationActionName nextActionName = ((newOption != OpenSlotOption.CopySlot) ? NarrationActionName.ToCancelErase : NarrationActionName.ToCancelCopy);
			Narration.Say(message, NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToConfirm, NarrationActionName.ToNavigateHorizontal, nextActionName, NarrationActionName.ToGoBack);
		}
	}

	/// <summary>
	/// Slides the main menu left by ratioDistance and the camera right of 176 by the same amount in
	/// unscaled time, using the settings menu's duration. Because the tweens run in unscaled time
	/// they keep moving while time is scaled.
	/// </summary>
	private void OnToggleSettings(bool show)
	{
		showingSettings = show;
		logo.Rewind();
		logo.playSounds = false;
		float menuEndValue = (showingSettings ? (0f - ratioDistance) : 0f);
		mainMenu.DOKill();
		// SetUpdate(true) keeps these tweens running on unscaled time.
		mainMenu.DOAnchorPosX(menuEndValue, settingsMenu.toggleAnimDuration).SetUpdate(isIndependentUpdate: true).SetEase(Ease.OutExpo);
		float cameraEndValue = (showingSettings ? (176f + ratioDistance) : 176f);
		mainCamera.transform.DOKill();
		mainCamera.transform.DOMoveX(cameraEndValue, settingsMenu.toggleAnimDuration).SetUpdate(isIndependentUpdate: true).SetEase(Ease.OutExpo)
			.OnComplete(delegate
			{
				// When the settings close, the main-menu state is restored only after the camera
				// arrives: arrows shown, focus back on the current option, and the settings flag
				// that blocks input cleared.
				if (!showingSettings)
				{
					mainLeftArrow.gameObject.SetActive(value: true);
					mainRightArrow.gameObject.SetActive(value: true);
					UnityEngine.UI.Text target = optionsText[currentOption];
					FocusArrowsOnText(mainLeftArrow, mainRightArrow, target, animated: false);
					showingPauseMenu = false;
					Narration.Set(RDString.Get("narration.mainMenu"), -1, optionsText.Length, ElementType.VerticalList, null, RDString.Get("narration.pressF1"));
					Narration.Say(optionsText[currentOption].text, NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToNavigateVertical, NarrationActionName.ToSelect, NarrationActionName.ToGoBack, NarrationActionName.ForContextInstructions, NarrationActionName.ToRepeatLastMessage, NarrationActionName.ToToggleNarration);
				}
			});
		// On opening, the arrows are hidden and input is blocked at once, without waiting for the
		// slide to finish.
		if (showingSettings)
		{
			mainLeftArrow.gameObject.SetActive(value: false);
			mainRightArrow.gameObject.SetActive(value: false);
			showingPauseMenu = true;
		}
	}

	/// <summary>
	/// Wraps index into the visible options and moves the highlight there. If that option's text
	/// has not been generated yet, it returns early and currentOption is left unchanged.
	/// </summary>
	private void HighlightOption(int index, bool animated = true, bool sound = true)
	{
		int optionIndex = CycleInt(index, optionsText.Length);
		UnityEngine.UI.Text text = optionsText[optionIndex];
		if (text.cachedTextGenerator.characters.Count == 0)
		{
			return;
		}
		currentOption = optionIndex;
		if (sound)
		{
			PlayCursorSound("MainMenu", RDUtils.PitchSemitonesToPercent(4f - 10f * (float)currentOption / (float)(optionsText.Length - 1)));
		}
		FocusArrowsOnText(mainLeftArrow, mainRightArrow, text, animated);
		if (saidFirstText)
		{
			string message = text.text;
			string optionName = optionsText[currentOption].gameObject.name;
			// The narration adds an unavailable note to these two options, but SelectOption still
			// acts on both of them.
			if (optionName == "levelEditor" || optionName == "credits")
			{
				message = message + RDString.Get("narration.shortPause") + RDString.Get("narration.unavailable");
			}
			Narration.Say(message, NarrationCategory.Navigation, currentOption + 1, optionsText.Length, ElementType.None, null, null, interrupt: false, NarrationActionName.ToNavigateVertical, NarrationActionName.ToSelect, NarrationActionName.ToGoBack);
		}
	}

	/// <summary>
	/// Places the two arrows offset units outside the leftmost and rightmost glyph vertices of the
	/// text, relative to the text's anchored position. The move is a 0.15 s tween, or instant when
	/// not animated.
	/// </summary>
	private void FocusArrowsOnText(RectTransform leftArrow, RectTransform rightArrow, UnityEngine.UI.Text text, bool animated, float offset = 7f)
	{
		float LeftmostVertex(IList<UIVertex> vertices)
		{
			float min = float.MaxValue;
			foreach (UIVertex vertex in vertices)
			{
				UIVertex uIVertex = vertex;
				min = Mathf.Min(min, uIVertex.position.x);
			}
			return min;
		}
		float RightmostVertex(IList<UIVertex> vertices)
		{
			float max = float.MinValue;
			foreach (UIVertex vertex in vertices)
			{
				UIVertex uIVertex = vertex;
				max = Mathf.Max(max, uIVertex.position.x);
			}
			return max;
		}
		TextGenerator cachedTextGenerator = text.cachedTextGenerator;
		// Without generated glyphs there are no vertices to measure, so the arrows stay where they
		// are.
		if (cachedTextGenerator.characters.Count == 0)
		{
			printesw(text.gameObject.name + " \"" + text.text + "\": characters.count is 0");
			return;
		}
		IList<UIVertex> verts = cachedTextGenerator.verts;
		// Dynamic font vertices are produced at canvas scale, so they are divided by scaleFactor
		// to get canvas units. For example, with a scale factor of 2, an X of 40 becomes 20.
		float scale = (text.font.dynamic ? text.canvas.scaleFactor : 1f);
		float leftX = LeftmostVertex(verts) / scale;
		float rightX = RightmostVertex(verts) / scale;
		if (debug_showTestPixels && Application.isEditor)
		{
			foreach (RectTransform testPixel in testPixels)
			{
				testPixel.gameObject.SetActive(value: false);
			}
			// Editor-only debug view. It reuses existing markers and creates one more each time
			// the vertex count passes the pool size. Colours change every four vertices, one glyph
			// quad at a time.
			for (int i = 0; i < verts.Count; i++)
			{
				RectTransform rectTransform;
				if (i == testPixels.Count)
				{
					Transform transform = UnityEngine.Object.Instantiate(prefabTestPixel).transform;
					transform.SetParent(options, worldPositionStays: true);
					transform.gameObject.name = $"Vertex {i}";
					rectTransform = transform.GetComponent<RectTransform>();
					testPixels.Add(rectTransform);
					Color color = ((i < 4) ? Color.red : ((i < 8) ? Color.yellow : ((i < 12) ? Color.green : ((i < 16) ? Color.cyan : ((i < 20) ? Color.blue : ((i < 24) ? Color.magenta : Color.white))))));
					transform.GetComponent<UnityEngine.UI.Image>().color = color;
				}
				else
				{
					rectTransform = testPixels[i];
				}
				rectTransform.gameObject.SetActive(value: true);
				rectTransform.AnchorPosX(verts[i].position.x / scale);
				rectTransform.AnchorPosY(verts[i].position.y / scale + text.rectTransform.anchoredPosition.y);
			}
		}
		float duration = (animated ? 0.15f : 0f);
		Vector2 anchoredPosition = text.rectTransform.anchoredPosition;
		// Only the main-menu arrows get the platform Y shift, matching the shift applied to the
		// options container in Awake.
		if (leftArrow == mainLeftArrow)
		{
			anchoredPosition.y += optionsTextOffsetY;
		}
		leftArrow.DOKill();
		rightArrow.DOKill();
		Vector2 leftEndValue = new Vector2(anchoredPosition.x + leftX - offset, anchoredPosition.y);
		Vector2 rightEndValue = new Vector2(anchoredPosition.x + rightX + offset, anchoredPosition.y);
		leftArrow.DOAnchorPos(leftEndValue, duration).SetEase(Ease.OutExpo).SetUpdate(isIndependentUpdate: true);
		rightArrow.DOAnchorPos(rightEndValue, duration).SetEase(Ease.OutExpo).SetUpdate(isIndependentUpdate: true);
	}

	/// <summary>
	/// Dispatches on the highlighted option's GameObject name to the local functions below; a name
	/// with no case does nothing.
	/// </summary>
	private void SelectOption()
	{
		FocusArrowsOnText(mainLeftArrow, mainRightArrow, optionsText[currentOption], animated: false);
		string optionName = optionsText[currentOption].gameObject.name;
		switch (optionName)
		{
		case "storyMode":
			storyMode();
			break;
		case "expoMode":
			expoMode();
			break;
		case "customLevels":
			customLevels();
			break;
		case "levelEditor":
			levelEditor();
			break;
		case "calibration":
			calibration();
			break;
		case "settings":
			settings();
			break;
		case "credits":
			credits();
			break;
		case "music":
			music();
			break;
		case "rhythmWeightlifter":
			rhythmWeightlifter();
			break;
		case "quit":
			quit();
			break;
		}
		void calibration()
		{
			PlayConfirmSound();
			scnCalibration.nextSceneName = "scnMenu";
			TransitionToScene("scnCalibration");
		}
		void credits()
		{
			PlayButtonSound("MainMenu");
			GoToSection(MenuSection.Credits);
		}
		void customLevels()
		{
			PlayConfirmSound();
			TransitionToScene("scnCLS");
		}
		void expoMode()
		{
			// Expo mode always uses slot 0 and sets RDC.booth before loading the expo scene.
			Persistence.currentSlotIndex = 0;
			RDC.booth = true;
			TransitionToScene("scnExpoMenu");
		}
		void levelEditor()
		{
			PlayConfirmSound();
			TransitionToScene("scnEditor");
		}
		void music()
		{
			PlayButtonSound("MainMenu");
			Application.OpenURL(RDString.Get("mainMenu.musicLink"));
		}
		void quit()
		{
			PlayHammerSound("MainMenu");
			Application.Quit();
		}
		void rhythmWeightlifter()
		{
			// The weightlifter option always uses slot 2.
			Persistence.currentSlotIndex = 2;
			TransitionToScene("scnRhythmWeightlifter");
		}
		void settings()
		{
			PlayButtonSound("MainMenu");
			settingsMenu.Show();
		}
		void storyMode()
		{
			PlayButtonSound("MainMenu");
			GoToSection(MenuSection.SlotMenu);
		}
	}

	/// <summary>
	/// Starts the only path this menu uses to load another scene: it fades the song and an overlay
	/// to black, flashes the current option and its arrows, and loads on completion. Calls made
	/// after the first are ignored.
	/// </summary>
	private void TransitionToScene(string scene)
	{
		if (!transitioningToAnotherScene)
		{
			PlayConfirmSound();
			transitioningToAnotherScene = true;
			// The fast menu setting shortens both the song fade and the black fade from 1.3 s to
			// 0.51 s.
			float duration = (Persistence.GetFastMenu() ? 0.51f : 1.3f);
			song.DOFade(0f, duration);
			UnityEngine.UI.Text target = optionsText[currentOption];
			target.color = optionHighlightColor;
			target.DOColor(Color.white, 0.5f);
			UnityEngine.UI.Text leftArrowText = mainLeftArrow.GetComponent<UnityEngine.UI.Text>();
			Color leftColor = leftArrowText.color;
			leftArrowText.color = optionHighlightColor;
			leftArrowText.DOColor(leftColor, 0.5f);
			UnityEngine.UI.Text rightArrowText = mainRightArrow.GetComponent<UnityEngine.UI.Text>();
			Color rightColor = rightArrowText.color;
			rightArrowText.color = optionHighlightColor;
			rightArrowText.DOColor(rightColor, 0.5f);
			overlay.enabled = true;
			overlay.color = Color.clear;
			overlay.DOKill();
			overlay.DOColor(Color.black, duration).SetEase(Ease.InExpo).OnComplete(delegate
			{
				// Level speed is reset to normal before loading. "Intro" is a level rather than a
				// scene, so it goes through GoToLevelWithEnum.
				scnGame.levelSpeed = 1f;
				if (scene == "Intro")
				{
					GoToLevelWithEnum(Level.Intro);
				}
				else
				{
					GoToScene(scene);
				}
			});
		}
	}

	/// <summary>
	/// Wraps slotIndex over the slot count, unfocuses every slot and focuses only the chosen one.
	/// For example, with three slots, HighlightSlot(-1) selects slot 2.
	/// </summary>
	private void HighlightSlot(int slotIndex, bool sound = true)
	{
		currentSlotIndex = CycleInt(slotIndex, slots.Length);
		SlotUI[] slotArray = slots;
		foreach (SlotUI slotUI in slotArray)
		{
			slotUI.SetFocused(false);
		}
		if (sound)
		{
			PlayCursorSound("MainMenu", RDUtils.PitchSemitonesToPercent(4f - 10f * (float)currentSlotIndex / (float)(slots.Length - 1)));
		}
		slots[currentSlotIndex].SetFocused(true);
		if (saidFirstText)
		{
			NarrateSlot(includeSlotSelection: false, string.Empty);
		}
	}

	/// <summary>
	/// Wraps number into 0..total-1, including negatives. For -1 with total 3: (0 % 3) + 2 = 2. For
	/// -2: (-1 % 3) + 2 = 1, because C# % keeps the sign of the dividend. A total of zero would
	/// divide by zero.
	/// </summary>
	private int CycleInt(int number, int total)
	{
		if (number < 0)
		{
			return (number + 1) % total + (total - 1);
		}
		return number % total;
	}

	/// <summary>
	/// Narrates the target section, then starts its animation. The current section, held in
	/// this.section, together with the target selects one of four transitions: credits to main
	/// menu, to or from the slot menu, main menu to credits, or title screen to main menu and back.
	/// </summary>
	private void GoToSection(MenuSection section)
	{
		if (section == MenuSection.TitleScreen)
		{
			Narration.Set(RDString.Get("narration.titleAndVersion").Replace("[versionNumber]", Application.version));
			Narration.Say(logoInstructions.text, NarrationCategory.Navigation, interrupt: false, NarrationActionName.ForContextInstructions, NarrationActionName.ToRepeatLastMessage, NarrationActionName.ToToggleNarration);
		}
		else if (section == MenuSection.MainMenu)
		{
			Narration.Set(RDString.Get("narration.mainMenu"), -1, optionsText.Length, ElementType.VerticalList, null, RDString.Get("narration.pressF1"));
			Narration.Say(optionsText[currentOption].text, NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToNavigateVertical, NarrationActionName.ToSelect, NarrationActionName.ToGoBack, NarrationActionName.ForContextInstructions, NarrationActionName.ToRepeatLastMessage, NarrationActionName.ToToggleNarration);
		}
		else if (section == MenuSection.SlotMenu)
		{
			NarrateSlot(includeSlotSelection: true, string.Empty);
		}
		// Set before any tween so Update ignores input until one of the callbacks below clears it.
		changingSection = true;
		if (section == MenuSection.MainMenu && this.section == MenuSection.Credits)
		{
			this.section = section;
			creditsTransform.DOKill();
			creditsTransform.DOAnchorPosX(0f - ratioDistance, 0.5f).SetEase(Ease.OutExpo).OnComplete(delegate
			{
				CreditsScroller[] pages = creditsPages;
				foreach (CreditsScroller creditsScroller in pages)
				{
					creditsScroller.gameObject.SetActive(value: false);
				}
				creditsTransform.gameObject.SetActive(value: false);
			});
			mainMenu.DOKill();
			mainMenu.DOAnchorPosX(0f, 0.5f).SetEase(Ease.OutExpo).OnComplete(delegate
			{
				changingSection = false;
			});
			PlayHammerSound("InterfaceSoundsParent");
		}
		else
		{
			if (section != MenuSection.TitleScreen && this.section != MenuSection.TitleScreen)
			{
				// Moving to or from the slot menu slides both panels vertically by one canvas
				// height over 1 s. Input comes back after 0.5 s in unscaled time, before the slide
				// has finished.
				if (section == MenuSection.SlotMenu || this.section == MenuSection.SlotMenu)
				{
					this.section = section;
					bool toMainMenu = section == MenuSection.MainMenu;
					float mainMenuY = (toMainMenu ? 0f : canvasHeight);
					float slotMenuY = (toMainMenu ? (0f - canvasHeight) : 0f);
					float cameraY = (toMainMenu ? (canvasHeight / 2f) : ((0f - canvasHeight) / 2f));
					Ease ease = Ease.OutExpo;
					mainMenu.DOKill();
					mainMenu.DOAnchorPosY(mainMenuY, 1f).SetEase(ease);
					slotMenu.DOKill();
					slotMenu.DOAnchorPosY(slotMenuY, 1f).SetEase(ease);
					wrldCamera.transform.DOKill();
					wrldCamera.transform.DOMoveY(cameraY, 1f).SetEase(ease);
					DOVirtual.DelayedCall(0.5f, delegate
					{
						changingSection = false;
					}, ignoreTimeScale: true);
					RectTransform rect = (toMainMenu ? mainMenu : slotMenu);
					KeyInfoPanel instance = KeyInfoPanel.instance;
					// Re-parents the key info panel to the panel that is coming on screen, so its
					// shortcut row moves with that panel.
					instance.rect.SetParent(rect);
					instance.rect.anchoredPosition = instance.rect.anchoredPosition.WithY(0f);
					if (section == MenuSection.SlotMenu)
					{
						slotLeftArrow.gameObject.SetActive(value: false);
						slotRightArrow.gameObject.SetActive(value: false);
					}
				}
				else if (section == MenuSection.Credits)
				{
					this.section = section;
					creditsTransform.DOKill();
					creditsTransform.gameObject.SetActive(value: true);
					// Opening the credits always restarts from the first page: every page is
					// hidden and only page 0 is activated.
					foreach (CreditsScroller creditsScroller2 in creditsPages)
					{
						creditsScroller2.gameObject.SetActive(value: false);
					}
					currentCreditPageIndex = 0;
					creditsPages[currentCreditPageIndex].gameObject.SetActive(value: true);
					creditsTransform.DOAnchorPosX(0f, 0.5f).SetEase(Ease.OutExpo);
					mainMenu.DOKill();
					mainMenu.DOAnchorPosX(ratioDistance, 0.5f).SetEase(Ease.OutExpo).OnComplete(delegate
					{
						changingSection = false;
					});
				}
				return;
			}
			// Title screen to main menu and back: the logo moves between logoPositionsX 0 and 1,
			// the options slide between 88 and off screen, and the gamer tag moves between -9 and
			// 170.
			this.section = section;
			bool showMainMenu = section == MenuSection.MainMenu;
			Ease ease2 = Ease.OutExpo;
			logoRectTransform.DOKill();
			logoRectTransform.DOAnchorPosX(logoPositionsX[showMainMenu ? 1 : 0], 0.3f).SetEase(ease2);
			options.DOKill();
			options.DOAnchorPosX(showMainMenu ? 88f : ratioDistance, 0.3f).SetEase(ease2).OnComplete(delegate
			{
				changingSection = false;
			});
			gamerTagText.rectTransform.DOAnchorPosX(showMainMenu ? 170f : (-9f), 0.3f).SetEase(ease2);
			logoInstructions.gameObject.SetActive(!showMainMenu);
			KeyCode[] shortcutKeys = (showMainMenu ? mainMenuKeys : titleScreenKeys);
			KeyInfoPanel.instance.UpdateShortcutsRow(shortcutKeys);
		}
	}

	public override void OnBeat()
	{
		base.OnBeat();
		OnBeatInternal(on: true);
	}

	/// <summary>
	/// Sets the beat pulse state: arrow text gains a leading space and the title notes switch
	/// frames, which makes the arrows and notes pulse. The press-any-button text is hidden during
	/// the pulse, so it blinks on each beat.
	/// </summary>
	private void OnBeatInternal(bool on)
	{
		if (on)
		{
			// Only the start of a pulse records the time; Update measures the quarter-beat timeout
			// from this value.
			lastBeatTime = Time.unscaledTime;
		}
		onBeatRecentlyCalled = on;
		string arrowText = (on ? " >" : ">");
		mainLeftArrow.GetComponent<UnityEngine.UI.Text>().text = arrowText;
		mainRightArrow.GetComponent<UnityEngine.UI.Text>().text = arrowText;
		slotLeftArrow.GetComponent<UnityEngine.UI.Text>().text = arrowText;
		slotRightArrow.GetComponent<UnityEngine.UI.Text>().text = arrowText;
		SlotUI[] slotArray = slots;
		foreach (SlotUI slotUI in slotArray)
		{
			slotUI.OnBeat(on);
		}
		Sprite sprite = titleNoteFrames[on ? 1 : 0];
		leftNote.sprite = sprite;
		rightNote.sprite = sprite;
		logoInstructions.enabled = !on;
	}

	private void PlayConfirmSound()
	{
		scrConductor.PlayImmediately("sndMenuSelect", 1f, RDUtils.GetMixerGroup("MainMenu"), 1f, 0f);
	}

	/// <summary>
	/// Speaks the focused slot's index, the slot count, and its stars, scrolls and percentage, with
	/// the % sign removed from the percentage. When includeSlotSelection is set, it first sets the
	/// slot list context with an optional success message.
	/// </summary>
	private void NarrateSlot(bool includeSlotSelection, string actionSuccess)
	{
		if (includeSlotSelection)
		{
			Narration.Set(RDString.Get("narration.slotSelection").Replace("[actionSuccess]", actionSuccess).Replace("[selectSlot]", RDString.Get("slotMenu.instructions.selectSlot")), ElementType.HorizontalList, slots.Length);
		}
		Narration.Say(RDString.Get("narration.slotDescription").Replace("[index]", (currentSlotIndex + 1).ToString()).Replace("[slotsLength]", slots.Length.ToString()).Replace("[starsNumber]", slots[currentSlotIndex].stars.text)
			.Replace("[scrollsNumber]", slots[currentSlotIndex].scrolls.text)
			.Replace("[percentage]", slots[currentSlotIndex].percent.text.Replace("%", string.Empty)), NarrationCategory.Navigation, interrupt: false, NarrationActionName.ToSelect, NarrationActionName.ToNavigateHorizontal, NarrationActionName.ToGoBack);
	}

	/// <summary>
	/// Editor-only: pressing F3 resets the player window position whenever a player window is
	/// available.
	/// </summary>
	private void LateUpdate()
	{
		if (!Application.isEditor)
		{
			return;
		}
		UnityPlayerWindow playerWindow = PlatformHelper.instance.playerWindow;
		if ((object)playerWindow != null && Input.GetKeyDown(KeyCode.F3))
		{
			playerWindow.ResetPosition(null);
		}
	}
}
