/*
 * Checks the open level for blocking errors, shows a summary of its settings, and exports it
 * either as a zip archive saved through a file dialog or as a Steam Workshop upload, which can be
 * new or replace one of the user's published items. Show runs the validation and fills the
 * summary. ForcePublish, PrepareToPublish and the Steam update list lead through confirmation
 * dialogs into the Publish coroutine. Publish collects asset names with GetFilesForLevel, copies
 * them into a temp folder with CloneFiles, may convert the preview song to Ogg and temporarily
 * rename sound references with ReplaceSongEventsFilename, then saves main.rdlevel, zips or
 * uploads, and puts the renamed references back. levelToUpdateIndex is shared state: -1 means a
 * new upload, and any other value selects the SteamWorkshop.resultItems entry to overwrite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RDTools;
using System.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using DG.Tweening;
using Steamworks;
using RDLevelEditor;
using UnityFileDialog;
using MiniJSON;
using Object = UnityEngine.Object;

namespace RDLevelEditor
{

/// <summary>
/// Inspector references are assigned in the scene. Awake caches the two rect transforms and the row
/// list that later methods use, so those methods must not run before Awake.
/// </summary>
public class RDPublishPopup : RDEditorBase
{
	/// <summary>
	/// Placeholder in localized strings that is replaced with a file name. It is used by the
	/// missing-file, invalid-name, converting and publish-as-1P messages.
	/// </summary>
	private const string FileToken = "[filename]";
	/// <summary>
	/// Placeholder in the artist disclaimer string that is replaced with LevelSettings.artist.
	/// </summary>
	private const string ArtistToken = "[artist]";

	/// <summary>
	/// Summary panel. It is shown when the level has no blocking errors, and hidden while
	/// publishing or while the published-items list is open.
	/// </summary>
	public GameObject levelDataContainer;
	/// <summary>
	/// Holds the list of the user's published Workshop items, shown when updating an existing item.
	/// </summary>
	public GameObject steamUpdateContainer;
	public Text levelName;
	public Text previewSongName;
	public Text description;
	public Text tags;
	public Text levelMode;
    public Button rdzipButton;
    public Button steamPublishButton;
	/// <summary>
	/// Opens the published-items list. It is visible on the summary screen and hidden while that
	/// list is shown.
	/// </summary>
	public Button steamUpdateExistingButton;
	/// <summary>
	/// Confirms the update for the selected published item. It is visible only while the
	/// published-items list is open.
	/// </summary>
	public Button steamUpdateSelectedButton;
    public Button editButton;
	public Button backButton;
	/// <summary>
	/// Visible when blocking errors exist and a file is open. Its active state also switches the
	/// export extension from "rdzip" to "zip", and it stops Publish from re-showing the summary
	/// afterwards.
	/// </summary>
	public Button forcePublishButton;
	/// <summary>
	/// The two page arrows for the published-items list are toggled in LoadPublishedItemsPageNumber
	/// from the item count and the current page.
	/// </summary>
	public Button changePublishedItemPageNumberLeft;
	public Button changePublishedItemPageNumberRight;
	public InspectorPanel_LevelSettings levelSettings;
	/// <summary>
	/// Header shown above the error list when the level has blocking errors.
	/// </summary>
	public Text incompleteSettingsText;
    public RawImage previewImage;
	public GameObject loadingScreen;
    /// <summary>
    /// Its raycastTarget is turned on while the missing-2P-file or artist-proof dialogs are open,
    /// and turned off again from their callbacks once the dialog has hidden.
    /// </summary>
    public Image onDialogScreenBlocker;
    public Text progressText;
    public LevelErrorPresentation levelErrorPresentation;
    /// <summary>
    /// Re-encodes a non-Ogg preview song to an .ogg file inside the temp publish folder.
    /// </summary>
    public AudioclipToOggEncoder oggEncoder;
    /// <summary>
    /// Template for one row of the published-items list. Its height is also used to size the scroll
    /// content.
    /// </summary>
    public GameObject publishedItemPrefab;
    public RectTransform publishedItemsContainer;
	public Text selectedPublishedLevelText;
    public RawImage selectedPublishedLevelImage;
	public GameObject selectedPublishedLevelImageContainer;
    public RectTransform publishedLevelsScrollViewContainer;
	public Text currentPageText;

	/// <summary>
	/// Reads through to the editor's live settings. Changes Publish makes here, such as
	/// canBePlayedOn or previewSongName, therefore change the open level until Publish restores
	/// them.
	/// </summary>
	private RDLevelSettings LevelSettings => editor.levelSettings;
    /// <summary>
    /// -1 means a new Workshop item. ShowPublicSteamLevel sets it to the selected row, and Show and
    /// ToggleSteamUpdate reset it to -1.
    /// </summary>
    private int levelToUpdateIndex;
	/// <summary>
	/// 1-based page of the published-items list. Each page holds up to 50 items.
	/// </summary>
	private int currentPublishedItemsPageNumber;
	private int maxPublishedItemsPageNumber;
    /// <summary>
    /// Pooled row labels. The list grows to the largest page seen, and rows beyond the current page
    /// are deactivated rather than destroyed.
    /// </summary>
    private List<Text> publishedLevels;
	/// <summary>
	/// Its width is reset to 122 on each Show and widened to 280 when the separate-2P-file text is
	/// displayed.
	/// </summary>
	private RectTransform levelModeRect;
	private RectTransform rectTransform;

    /// <summary>
    /// True when the level is playable in both modes, names a separate 2P level file, and that file
    /// is not found next to the opened level. For example, opened file C:/L/a.rdlevel with separate
    /// name b.rdlevel checks C:/L/b.rdlevel.
    /// </summary>
    private bool Separate2PLevelFileIsMissing
    {
        get
        {
            if (LevelSettings.canBePlayedOn == LevelPlayMode.BothModes &&
                !string.IsNullOrEmpty(LevelSettings.separate2PLevelFilename))
            {
                // The separate file name is resolved relative to the directory of the opened level
                // file.
                string separate2PLevelPath = Path.Combine(Path.GetDirectoryName(editor.openedFilePath), LevelSettings.separate2PLevelFilename);
                if (!string.IsNullOrEmpty(separate2PLevelPath) && !RDFile.Exists(separate2PLevelPath))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Used by Show to leave the Steam buttons visible but not clickable. Zip export stays
    /// available.
    /// </summary>
    private bool ArtistHasDeclined => editor.ApprovalLevelForArtist(LevelSettings.artist) == ApprovalLevel.Declined;

	/// <summary>
	/// True when all three hold: no permission file name, artist approval Unknown, and no special
	/// artist type. Any one of them being set means proof is present.
	/// </summary>
	private bool ArtistProofIsMissing
	{
		get
		{
			ApprovalLevel approvalLevel = editor.ApprovalLevelForArtist(LevelSettings.artist);
			// The name is compared with the empty string using ==, so a null permission file name
			// does not count as absent here.
			return LevelSettings.artistPermissionFileName == "" && approvalLevel == ApprovalLevel.Unknown && LevelSettings.specialArtistType == SpecialArtistType.None;
		}
	}

    /// <summary>
    /// Caches components and creates the pooled row list before any Show or page load uses them.
    /// </summary>
    private void Awake()
    {
        levelModeRect = levelMode.GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
        publishedLevels = new List<Text>();
    }
	
	/// <summary>
	/// Update runs while this object is active. While Steam is initialized, it polls Steam
	/// callbacks and upload info every frame.
	/// </summary>
	private void Update()
	{
		if (SteamIntegration.initialized)
		{
			SteamIntegration.CheckCallbacks();
			SteamWorkshop.CheckUploadInfo();
		}
	}

	/// <summary>
	/// Clears showingGeneralFirst before hiding this popup, so the flag is already set when the
	/// editor opens the level settings panel.
	/// </summary>
	public void ShowLevelSettings()
	{
		this.levelSettings.showingGeneralFirst = false;
		this.Hide();
		editor.LevelSettingsClick();
	}

	/// <summary>
	/// The progress text is reset to the generic loading string only when showing. Later steps
	/// overwrite it with more specific progress.
	/// </summary>
	public void ToggleLoadingScreen(bool show)
	{
		loadingScreen.SetActive(show);
		if (show)
		{
			progressText.text = RDString.Get("editor.loading");
			// A font is chosen for each new string, so localized text is drawn with a matching
			// font.
			progressText.font = RDString.GetAppropiateFontForString(progressText.text);
		}
	}

	/// <summary>
	/// Both paths clear levelToUpdateIndex, so a publish counts as a new upload until a row is
	/// chosen. Showing starts at page 1. The list screen is switched on later by
	/// LoadPublishedItemsPageNumber, once the page has loaded.
	/// </summary>
	public void ToggleSteamUpdate(bool show)
	{
		levelToUpdateIndex = -1;
		if (!show)
		{
			ToggleSteamUpdateScreen(false);
			return;
		}
		currentPublishedItemsPageNumber = 1;
		ToggleLoadingScreen(true);
		StartCoroutine(LoadPublishedItemsPageNumber(currentPublishedItemsPageNumber));
    }

	/// <summary>
	/// Swaps between the published-items list (true) and the summary with its export buttons
	/// (false). The two sets of widgets are switched in opposite directions.
	/// </summary>
	private void ToggleSteamUpdateScreen(bool show)
	{
		steamUpdateContainer.SetActive(show);
        backButton.gameObject.SetActive(show);
        steamUpdateSelectedButton.gameObject.SetActive(show);
        steamUpdateExistingButton.gameObject.SetActive(!show);
        levelDataContainer.SetActive(!show);
        rdzipButton.gameObject.SetActive(!show);
        steamPublishButton.gameObject.SetActive(!show);
	}

	/// <summary>
	/// Adds direction to the page number as given; the arrows pass -1 or +1. The arrows are hidden
	/// at the first and last pages, which keeps the page number in range.
	/// </summary>
	public void ChangePublishedItemsPageNumber(int direction)
	{
        currentPublishedItemsPageNumber += direction;
        ToggleLoadingScreen(true);
        StartCoroutine(LoadPublishedItemsPageNumber(currentPublishedItemsPageNumber));
	}

	/// <summary>
	/// Queries one 50-item page of the user's published items and updates the loading text as each
	/// item arrives. It then either shows an error or empty-list dialog, or fills the pooled rows,
	/// resizes the scroll content, and selects the first row.
	/// </summary>
	private IEnumerator LoadPublishedItemsPageNumber(int pageNumber)
	{
        yield return SteamWorkshop.GetPublishedItems(pageNumber, (int levelToLoadIndex) =>
        {
			// The progress total is capped at 50 because a page holds at most 50 items. With 120
			// items in total, the text reads "(k/50)".
			var levelsToLoad = SteamWorkshop.totalPublishedItems > 50 ? 50 : SteamWorkshop.totalPublishedItems;
            progressText.text = $"{RDString.Get("editor.PublishLevel.loadingPublishedLevels")} ({levelToLoadIndex + 1}/{levelsToLoad})";
        });
        // On failure, the first recorded Steam error code is appended to "editor.PublishLevel." to
        // pick the localized message.
        if (!SteamWorkshop.OperationSucceeded)
        {
            this.ToggleLoadingScreen(false);
            string dialogMessage = RDString.Get("editor.PublishLevel." + SteamWorkshop.errors[0].ToString());
            this.editor.dialog.Show(dialogMessage, new string[]
            {
                RDString.Get("editor.PublishLevel.dialogOK"),
            }, (int option) =>
            {
                this.editor.dialog.Hide(null);
            });
            yield break;
        }

        else if(SteamWorkshop.totalPublishedItems == 0)
		{
			// With no published items, a dialog is shown and the list screen is not switched on.
			this.ToggleLoadingScreen(false);
			string dialogMessage = RDString.Get("editor.PublishLevel.noPublishedLevels");
			string[] buttons = {RDString.Get("editor.PublishLevel.dialogOK")};
			this.editor.dialog.Show(dialogMessage, buttons, option =>
			{
				this.editor.dialog.Hide(null);
			});
			yield break;
		}
		try
		{
			// The left arrow appears when there is more than one page and this is not page 1.
			changePublishedItemPageNumberLeft.gameObject.SetActive(SteamWorkshop.totalPublishedItems > 50 && currentPublishedItemsPageNumber != 1);
		  // The right arrow appears when items exist beyond this page. With 120 items, page 2
		  // shows it (100 < 120) and page 3 hides it (150 ≥ 120).
		  changePublishedItemPageNumberRight.gameObject.SetActive(SteamWorkshop.totalPublishedItems > 50 && SteamWorkshop.totalPublishedItems > 50*pageNumber);
		  // Rounds the page count up. 120 items give 120/50 = 2 plus remainder 1, so 3 pages; 100
		  // items give 2 plus 0, so 2 pages.
		  var remainder = SteamWorkshop.totalPublishedItems % 50 > 0f ? 1 : 0;
		  currentPageText.text = $"{pageNumber}/{(SteamWorkshop.totalPublishedItems/50)+remainder}";
		  // The list screen is switched on before the rows are filled, so they are laid out inside
		  // an active container.
		  this.ToggleSteamUpdateScreen(true);
          
		  // Rows are reused by position. A new prefab instance is created only when this page has
		  // more items than the pool holds.
		  var i = 0;
		  foreach (var level in SteamWorkshop.resultItems)
		  {
			  if (i >= publishedLevels.Count)
			  {
			      var levelGO = Instantiate(publishedItemPrefab, publishedItemsContainer);
              // The row's Text sits in a child of the prefab. Its parent object is the row that
              // later gets activated or hidden.
              publishedLevels.Add(levelGO.GetComponentInChildren<Text>());
			  }
        else
        {
            // Reactivates a pooled row that a shorter earlier page had hidden.
            publishedLevels[i].transform.parent.gameObject.SetActive(true);
        }
        Text text = publishedLevels[i];
        text.text = SteamWorkshop.resultItems[i].title;
        text.font = RDString.GetAppropiateFontForString(text.text);

        var btn = text.GetComponentInParent<Button>();
				// Copying i into a local gives each click handler its own index. Capturing i
				// directly would give every handler the loop's final value.
				var levelIndex = i;
        // Clicking a row makes that item the update target and shows its title and preview.
        btn.onClick.AddListener(() =>
				{
					ShowPublicSteamLevel(levelIndex);
				});
        
				i++;
		  }
      var previewImageHeight = publishedItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
      var spacing = publishedLevelsScrollViewContainer.GetComponent<VerticalLayoutGroup>().spacing;
          // The content height is the number of rows times (row height + spacing). For example, 3
          // rows of height 40 with spacing 10 give 150.
          publishedLevelsScrollViewContainer.sizeDelta = new Vector2(publishedLevelsScrollViewContainer.sizeDelta.x, i * (previewImageHeight + spacing));
          // Hides pooled rows left over from a longer earlier page.
          for (var j = i; j < publishedLevels.Count; j++)
          {
              publishedLevels[j].transform.parent.gameObject.SetActive(false);
          }

          // Selecting the first row sets levelToUpdateIndex to 0 and closes the loading screen
          // inside ShowPublicSteamLevel.
          ShowPublicSteamLevel(0);

          // Gives UI focus to the first row so keyboard or controller navigation starts there.
          UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(publishedLevels[0].transform.parent.gameObject);
		}
		catch (Exception e)
		{
		  // An exception while filling rows is handled like a failed query: it is logged, the
		  // loading screen is hidden, and a dialog keyed by the first Steam error is shown.
		  Debug.Log("Error loading levels to update "+e.Message);
		  this.ToggleLoadingScreen(false);
		  string dialogMessage = RDString.Get("editor.PublishLevel." + SteamWorkshop.errors[0].ToString());
		  this.editor.dialog.Show(dialogMessage, new string[]
		  {
			  RDString.Get("editor.PublishLevel.dialogOK"),
		  }, (int option) =>
		  {
			  this.editor.dialog.Hide(null);
		  });
		  yield break;
		}
	}

	/// <summary>
	/// Records the chosen item as the update target, shows its title, and loads its preview image
	/// from the local path Steam reported into a new texture.
	/// </summary>
	public void ShowPublicSteamLevel(int index)
	{
		levelToUpdateIndex = index;
		selectedPublishedLevelText.text = SteamWorkshop.resultItems[index].title;
		selectedPublishedLevelText.font = RDString.GetAppropiateFontForString(selectedPublishedLevelText.text);
		byte[] fileData = RDFile.ReadAllBytes(SteamWorkshop.resultItems[index].previewImagePath);
        // The 2×2 size is a starting size. Unity's LoadImage resizes the texture to the decoded
        // image's dimensions.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(fileData);
        selectedPublishedLevelImage.texture = tex;
		
        // Display the image twice as big, since steam images are downscaled
        var imageSize = LevelValidation.GetImageFixedSize(previewImage.texture,
            LevelValidation.PreviewImageRecommendedDimensions);
        // Both axes are doubled; for example, 320×180 becomes 640×360.
        imageSize *= 2;
        selectedPublishedLevelImage.GetComponent<RectTransform>().sizeDelta = imageSize;
        
		selectedPublishedLevelImageContainer.SetActive(true);
		// Hiding the loading screen here finishes both a page load and a row click.
		this.ToggleLoadingScreen(false);
	}

	/// <summary>
	/// Opens the popup. It connects to Steam, gathers level errors, and shows either the error list
	/// with Edit and Force Publish, or the level summary with the export buttons.
	/// </summary>
	public void Show()
	{
		levelToUpdateIndex = -1; // Reset this value on show
        this.TogglePublishPopup(true);
        editor.popupBackground.SetActive(true);
        this.LevelEditorPlaySound("sndEditorPopupLarge", "LevelEditorInspectorPanel", 1, 1, 0);
        // The connection is opened on every Show. Workshop setup runs only when Steam came up.
        SteamIntegration.OpenConnection();
        if (SteamIntegration.initialized)
        {
            SteamWorkshop.Initialize();
        }

        // Settings errors are checked against files in the opened level's directory.
        var levelSettingsErrors = LevelValidation.GetLevelSettingsErrors(Path.GetDirectoryName(editor.openedFilePath), this.LevelSettings);

        var levelEvents = new List<LevelEvent_Base>();
        foreach (var line in editor.eventControls)
        {
            levelEvents.Add(line.levelEvent);
        }
        // The finish-event result is added even when it is None. The intersection below keeps only
        // names the error container is set to check.
        var finishLevelEventError = LevelValidation.GetFinishLevelEventError(levelEvents);

        var allErrorsInLevel = new List<LevelErrorName>();
        allErrorsInLevel.AddRange(levelSettingsErrors);
        allErrorsInLevel.Add(finishLevelEventError);

        var errorsToCheck = levelErrorPresentation.errorContainer.GetErrorsToCheck();
		// Intersect also removes duplicate names. Any name left counts as blocking.
		var errorsInLevelToShow = allErrorsInLevel.Intersect(errorsToCheck).ToList();
		var blockingErrorsExiststs = errorsInLevelToShow.Count > 0;
		
		levelErrorPresentation.gameObject.SetActive(blockingErrorsExiststs);
        editButton.gameObject.SetActive(blockingErrorsExiststs);
        // Force Publish needs an opened file path because Publish reads files next to it.
        forcePublishButton.gameObject.SetActive(blockingErrorsExiststs && !String.IsNullOrEmpty(editor.openedFilePath));
        incompleteSettingsText.gameObject.SetActive(blockingErrorsExiststs);
		
        levelDataContainer.SetActive(!blockingErrorsExiststs);
        rdzipButton.gameObject.SetActive(!blockingErrorsExiststs);
        steamPublishButton.gameObject.SetActive(SteamIntegration.initialized && !blockingErrorsExiststs);
        steamUpdateExistingButton.gameObject.SetActive(SteamIntegration.initialized && !blockingErrorsExiststs);

        // A declined artist leaves both Steam buttons visible but not clickable.
        var artistHasDeclined = ArtistHasDeclined;
        steamPublishButton.interactable = !artistHasDeclined;
        steamUpdateExistingButton.interactable = !artistHasDeclined;

        // Widgets of the update list are reset so the popup opens on the summary screen.
        steamUpdateSelectedButton.gameObject.SetActive(false);
        backButton.gameObject.SetActive(false);
        steamUpdateContainer.SetActive(false);

        // The error view returns before the summary fields are filled. The zip button stays
        // hidden, so export in this state goes through Force Publish.
        if (blockingErrorsExiststs)
        {
            incompleteSettingsText.text = RDString.Get("editor.PublishLevel.incompleteSettings") + "\n";
            incompleteSettingsText.font = RDString.GetAppropiateFontForString(incompleteSettingsText.text);
			levelErrorPresentation.ShowErrors(errorsInLevelToShow, this.LevelSettings, null);
			rdzipButton.gameObject.SetActive(false);
            return;
        }

        // Formats as "Artist - Song", then a grey "by" label and the author on a second line.
        levelName.text = LevelSettings.artist + " - " + LevelSettings.song +
                         "\n" + "<color=#888>" + RDString.Get("editor.PublishLevel.byLabel") + "</color> " +
                         LevelSettings.author;
        levelName.font = RDString.GetAppropiateFontForString(levelName.text);

        // Start and end are shown as mm:ss, with hours folded into minutes. A start of 75.5 s and
        // a duration of 30 s give "01:15 - 01:45", and 3700 s gives "61:40".
        var previewSongStartTimeSpan =
            TimeSpan.FromSeconds(LevelSettings.previewSongStartTime);
        var previewSongDurationSpan = TimeSpan.FromSeconds(LevelSettings.previewSongStartTime +
                                                           LevelSettings.previewSongDuration);
        var previewSongStart =
            $"{previewSongStartTimeSpan.Hours * 60 + previewSongStartTimeSpan.Minutes:D2}:{previewSongStartTimeSpan.Seconds:D2}";
        var previewSongEnd =
            $"{previewSongDurationSpan.Hours * 60 + previewSongDurationSpan.Minutes:D2}:{previewSongDurationSpan.Seconds:D2}";

        var previewSongHeader = "<color=#888>" + RDString.Get("editor.LevelSettings.previewSong") + "</color>";
        var previewSongData = LevelSettings.previewSongName + " (" + previewSongStart + " - " + previewSongEnd + ")";

        previewSongName.text = previewSongHeader + "\n" + previewSongData;
        previewSongName.font = RDString.GetAppropiateFontForString(previewSongName.text);

        // The preview image is loaded by name and sized to GetImageFixedSize's result for the
        // recommended preview dimensions.
        previewImage.texture =
            RDEditorUtils.GetCustomTextureWithName(LevelSettings.previewImageName, "", false, false);
        var imageSize =
            LevelValidation.GetImageFixedSize(previewImage.texture, LevelValidation.PreviewImageRecommendedDimensions);
        previewImage.GetComponent<RectTransform>().sizeDelta = imageSize;

        var descriptionHeader = "<color=#888>" + RDString.Get("editor.LevelSettings.description") + "</color>";
        var descriptionData = string.IsNullOrEmpty(LevelSettings.description)
            ? RDString.Get("editor.PublishLevel.none")
            : LevelSettings.description;
        description.text = descriptionHeader + "\n" + descriptionData;
        description.font = RDString.GetAppropiateFontForString(description.text);

        var tagsHeader = "<color=#888>" + RDString.Get("editor.LevelSettings.tags") + ":</color> ";
        var tagsData = string.IsNullOrEmpty(LevelSettings.tags)
            ? RDString.Get("editor.PublishLevel.none")
            : LevelSettings.tags;
        tags.text = tagsHeader + tagsData;
        tags.font = RDString.GetAppropiateFontForString(tags.text);

        // The width is reset on each Show so a wide label from an earlier Show does not carry
        // over.
        levelModeRect.sizeDelta = new Vector2(122, levelModeRect.sizeDelta.y);
        if (LevelSettings.canBePlayedOn == LevelPlayMode.BothModes)
        {
            if (!string.IsNullOrEmpty(LevelSettings.separate2PLevelFilename))
            {
                levelMode.text = RDString.Get("editor.PublishLevel.1and2pSeparateLevel") + " " + LevelSettings.separate2PLevelFilename;
                levelModeRect.sizeDelta = new Vector2(280, levelModeRect.sizeDelta.y);

                if (Separate2PLevelFileIsMissing)
                {
                    // A yellow "missing" marker is appended when the separate 2P file is not found
                    // next to the level.
                    levelMode.text += "<color=#FFC60B>" + RDString.Get("editor.LevelSettings.missing") + "</color>";
                }
            }
            else
            {
                levelMode.text = RDString.Get("editor.PublishLevel.BothLevels");
            }
        }
        else if (LevelSettings.canBePlayedOn == LevelPlayMode.TwoPlayerOnly)
        {
            levelMode.text = RDString.Get("editor.PublishLevel.2pOnlyLevel");
        }
        else
        {
            levelMode.text = RDString.Get("editor.PublishLevel.1pOnlyLevel");
        }

        levelMode.font = RDString.GetAppropiateFontForString(levelMode.text);
    }

    /// <summary>
    /// The shared popup background is turned off even if this popup is already inactive. The close
    /// sound and animation run only when it is active.
    /// </summary>
    public void Hide()
    {
        editor.popupBackground.SetActive(false);
        if (!gameObject.activeSelf)
        {
            return;
        }
        this.TogglePublishPopup(false);
        this.LevelEditorPlaySound("sndEditorPopdownLarge", "LevelEditorInspectorPanel", 1, 1, 0);
    }

    /// <summary>
    /// Activates the object before scaling in from zero, and deactivates it only after scaling out
    /// completes, so the hide animation stays visible.
    /// </summary>
    private void TogglePublishPopup(bool show)
    {
        if (show)
        {
            gameObject.SetActive(true);
        }

        var scaleStart = show ? Vector3.zero : Vector3.one;
        var scaleEnd = show ? Vector3.one : Vector3.zero;
        var animationDuration =
            show ? this.gc.roomsSelectionPopup_showAnimDuration : this.gc.roomsSelectionPopup_hideAnimDuration;
        var animationEase =
            show ? this.gc.roomsSelectionPopup_showAnimEase : this.gc.roomsSelectionPopup_hideAnimEase;

        // Any running scale tween is stopped before the start scale is set.
        this.rectTransform.DOKill(true);
        this.rectTransform.localScale = scaleStart;
        // SetUpdate with true makes the tween independent of Time.timeScale, so it still animates
        // while the game is paused.
        this.rectTransform.DOScale(scaleEnd, animationDuration).SetEase(animationEase).SetUpdate(UpdateType.Normal, true).OnComplete(() => {
            if (!show)
            {
                gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Asks for confirmation first. Option 1 (OK) starts a zip export, which runs after the dialog
    /// has finished hiding.
    /// </summary>
    public void ForcePublish()
    {
        editor.dialog.Show(RDString.Get("editor.ConfirmForceExport"), new string[]
        {
            RDString.Get("editor.PublishLevel.dialogCancel"),
            RDString.Get("editor.PublishLevel.dialogOK")
        }, (int option) =>
        {
            editor.dialog.Hide(() =>
            {
                if (option == 1)
                {
                    this.PrepareToPublish(false);
                }
            });
        });
    }

    /// <summary>
    /// Routes an export through its checks. If the separate 2P file is missing, the user can cancel
    /// or continue as 1P only. Steam uploads then go through the artist-proof check and
    /// confirmation, and zip exports go to the save dialog.
    /// </summary>
    public void PrepareToPublish(bool publishingToSteam)
    {
        if (Separate2PLevelFileIsMissing)
        {
            // Blocks other input while the missing-file dialog is up.
            onDialogScreenBlocker.raycastTarget = true;
            var zipWithMissingFileDialogText = RDString.Get("editor.PublishLevel.ZipWithMissingFile");
            zipWithMissingFileDialogText = zipWithMissingFileDialogText.Replace(FileToken, LevelSettings.separate2PLevelFilename);
            var optionsDialogButtons = new[]
            {
                RDString.Get("editor.PublishLevel.dialogCancel"),
                RDString.Get("editor.PublishLevel.PublishAs1POnly")
            };
            // Option 1 continues with missing2PSeparateLevel set to true. Publish then skips the
            // separate file and packages the level as 1P only. The input blocker is released after
            // hiding whichever option was chosen.
            void DialogCallback(int option)
            {
                editor.dialog.Hide(() =>
                {
                    if (option == 1)
                    {
                        if (publishingToSteam)
                        {
                            ArtistProofCheck(true);
                        } else
                        {
                            BrowsePublishedRDZipPath(true);
                        }
                    }
                    onDialogScreenBlocker.raycastTarget = false;
                });
            }
            editor.dialog.Show(zipWithMissingFileDialogText, optionsDialogButtons, DialogCallback);
            return;
        }
        if (publishingToSteam)
        {
            ArtistProofCheck(false);
            return;
        }
        BrowsePublishedRDZipPath(false);
    }

    /// <summary>
    /// When proof is missing, this shows a notice with a single OK button and stops without
    /// publishing. Otherwise it continues to the upload confirmation.
    /// </summary>
    private void ArtistProofCheck(bool missing2PSeparateLevel)
    {
	    if (ArtistProofIsMissing)
	    {
		    onDialogScreenBlocker.raycastTarget = true;
		    
		    string artistProofDialogText = RDString.Get("editor.ArtistDisclaimer.artistNewRequirement");
		    artistProofDialogText = artistProofDialogText.Replace(ArtistToken, LevelSettings.artist);
		    var optionsDialogButtons = new[]
		    {
			    RDString.Get("editor.PublishLevel.dialogOK")
		    };

		    void DialogCallback(int option)
		    {
				editor.dialog.Hide(() => onDialogScreenBlocker.raycastTarget = false);
		    }

		    editor.dialog.Show(artistProofDialogText, optionsDialogButtons, DialogCallback);
		    return;
	    }

	    ConfirmPublishToSteam(missing2PSeparateLevel);
    }

    /// <summary>
    /// A null zip path tells Publish to upload to Steam. Steam initialization is checked again when
    /// the user confirms.
    /// </summary>
    private void ConfirmPublishToSteam(bool missing2PSeparateLevel)
    {
        
        editor.dialog.Show(RDString.Get("editor.PublishLevel.steamConfirmationDialog"), new string[]
        {
            RDString.Get("editor.PublishLevel.dialogCancel"),
            RDString.Get("editor.PublishLevel.dialogUpload")
        }, (int option) =>
        {
            editor.dialog.Hide(() =>
            {
                if (option == 1 && SteamIntegration.initialized)
                {
                    StartCoroutine(Publish(null, missing2PSeparateLevel));
                }
            });
        });
    }

    /// <summary>
    /// Builds a default file name and opens a save dialog; a non-empty chosen path starts Publish.
    /// </summary>
    private void BrowsePublishedRDZipPath(bool missing2PSeparateLevel)
    {
        var levelName = RDUtils.SanitizeFileName(LevelSettings.levelName);
        // A sanitized name of exactly " - " falls back to the opened file's name, and then to
        // "level" if that is empty.
        if (levelName == " - ")
        {
            levelName = Path.GetFileNameWithoutExtension(editor.openedFilePath);
            if (RDUtils.IsNullOrEmpty(levelName))
            {
                levelName = "level";
            }
        }
        // A level with blocking errors (Force Publish visible) is saved as .zip; otherwise it is
        // saved as .rdzip.
        var extension = !forcePublishButton.gameObject.activeSelf ? "rdzip" : "zip";
        // Removes each pair of spaces, so "A  B" becomes "AB".
        levelName = levelName.Replace("  ", String.Empty);
        var path = String.Empty;
        // If the dialog throws with this default name, the error is logged and the dialog is
        // opened again with an empty default name.
        try
        {
            path = FileBrowser.SaveFile(scnEditor.GetLastUsedFolder(), levelName, RDString.Get("customLevelSelect.import.rdzipFiles"), new[]{extension}, RDString.Get("editor.PublishLevel.saveRDZip"));
        }
        catch (Exception e)
        {
            Debug.Log($"{this.LevelSettings.levelName} was sanitized to {levelName} with errors: {e.Message}");
            path = FileBrowser.SaveFile(scnEditor.GetLastUsedFolder(), "", RDString.Get("customLevelSelect.import.rdzipFiles"), new[]{extension}, RDString.Get("editor.PublishLevel.saveRDZip"));
        }
        // A cancelled dialog gives an empty path, and nothing is published.
        if (!String.IsNullOrEmpty(path))
        {
            StartCoroutine(Publish(path, missing2PSeparateLevel));
        }
    }

    /// <summary>
    /// Copies the level and every referenced file into a temp folder and packages it. The coroutine
    /// may convert the preview song, rename sound references, force 1P mode or rewrite the separate
    /// 2P file, and it reverses those changes on each later exit path once they have been made.
    /// </summary>
    private IEnumerator Publish(string rdZipPath, bool missingSeparate2PLevelFile)
    {
        this.ToggleLoadingScreen(true);

        // An empty or null zip path means a Steam upload.
        bool publishingToSteam = string.IsNullOrEmpty(rdZipPath);
        // Any row index other than -1 turns the upload into an update of that Workshop item.
        bool updating = levelToUpdateIndex != -1;
        string loadingScreenTextToken = string.Empty;
        if (updating)
        {
	        loadingScreenTextToken = "editor.PublishLevel.updating";
        }
        else
        {
	        loadingScreenTextToken = publishingToSteam ? "editor.PublishLevel.publishing" : "editor.PublishLevel.exporting";
        }
        progressText.text = RDString.Get(loadingScreenTextToken);
        progressText.font = RDString.GetAppropiateFontForString(progressText.text);
        levelDataContainer.SetActive(false);
        // So the loading screen is shown before the save
        Canvas.ForceUpdateCanvases();
        // Waiting one frame lets the loading screen render before the blocking file work starts.
        yield return null;

        string levelPath = editor.openedFilePath;
        string levelDirectoryName = Path.GetDirectoryName(levelPath);
        // The separate path stays empty when the user chose 1P only or no separate file is named.
        // Later steps test it for emptiness.
        string separateLevelPath = missingSeparate2PLevelFile || String.IsNullOrEmpty(LevelSettings.separate2PLevelFilename)
                ? string.Empty
                : Path.Combine(levelDirectoryName, LevelSettings.separate2PLevelFilename);

        string originalPreviewSongPath = Path.Combine(levelDirectoryName, LevelSettings.previewSongName);

        bool levelFileMissing = !RDFile.Exists(levelPath);
        bool previewSongFileMissing = !RDUtils.IsNullOrEmpty(LevelSettings.previewSongName) && !RDFile.Exists(originalPreviewSongPath);
        bool separate2PLevelFileMissing = !RDUtils.IsNullOrEmpty(separateLevelPath) && !RDFile.Exists(separateLevelPath);
        // Only the first missing file is reported, checked in this order: the level file, the
        // preview song, then the separate 2P file.
        if (levelFileMissing || previewSongFileMissing || separate2PLevelFileMissing)
        {
            this.ToggleLoadingScreen(false);
            levelDataContainer.SetActive(true);
			string missingFileName = string.Empty;
			if (levelFileMissing)
			{
				missingFileName = Path.GetFileName(levelPath);
			} else if (previewSongFileMissing)
			{
				missingFileName = LevelSettings.previewSongName;
			}
			else
			{
				missingFileName = LevelSettings.separate2PLevelFilename;
			}
			printe("File missing: " + missingFileName);
            // Passing false selects the generic missing-file message, even when the missing file
            // is the separate 2P level.
            ShowFileNotFoundDialog(missingFileName, false);
            yield break;
        }

        // Stop playing music before the files get cloned
        // otherwise it might fail with "The process cannot access the file ..."
        if (editor.levelSettingsPanel.previewSongPlayer.Playing)
        {
            editor.levelSettingsPanel.TogglePlayPreviewSong();
        }
        if (editor.isPlaying)
        {
            editor.PlayPauseButtonClick();
        }

        // The temp folder is named after the level's folder. For example, C:/Levels/MySong gives
        // the candidate TempLevelsFolder/MySong, which is passed to GetAvailableDirectoryName
        // before being created.
        var publishTempDirectory = RDUtils.GetAvailableDirectoryName(Path.Combine(LevelValidation.TempLevelsFolder, new DirectoryInfo(levelDirectoryName).Name));
        Directory.CreateDirectory(publishTempDirectory);

        var optionalFilesName = new List<string>();
        // optionalFilesName collects character extras that may be absent without failing the
        // export.
        var files = RDPublishPopup.GetFilesForLevel(levelPath, ref optionalFilesName);

        var separate2PLevelData = new RDLevelData();
        // A null result means CloneFiles has already shown a dialog and restored the summary. For
        // the main level, the separate2PLevelData argument is not read.
        var filesToPublish = CloneFiles(files, optionalFilesName, levelDirectoryName, publishTempDirectory, false, ref separate2PLevelData);
        if (filesToPublish == null)
        {
            yield break;
        }

        // The syringe icon is copied when it exists. A missing icon is skipped without a dialog.
        var icon = Path.Combine(levelDirectoryName, LevelSettings.syringeIconName);
        if (!string.IsNullOrEmpty(LevelSettings.syringeIconName) && RDFile.Exists(icon))
        {
            var cloneIconFilePath = Path.Combine(publishTempDirectory, LevelSettings.syringeIconName);
            if (!RDFile.Exists(cloneIconFilePath))
            {
                File.Copy(icon, cloneIconFilePath);
            }
            filesToPublish.Add(cloneIconFilePath);
        }
        
        var usingPreviewSong = !RDUtils.IsNullOrEmpty(LevelSettings.previewSongName);
        var clonePreviewSongFilePath = String.Empty;
        var otherPreviewSongFileName = String.Empty;
        var oggPreviewSongFileName = String.Empty;
        // The extension test ignores case, so "Song.OGG" counts as Ogg.
        var previewSongIsOgg = Path.GetExtension(LevelSettings.previewSongName).ToLowerInvariant() == ".ogg";
        if (usingPreviewSong)
        {
            if (previewSongIsOgg)
            {
                oggPreviewSongFileName = LevelSettings.previewSongName;
                clonePreviewSongFilePath = Path.Combine(publishTempDirectory, oggPreviewSongFileName);
            }
            else
            {
                otherPreviewSongFileName = LevelSettings.previewSongName;
                // A non-Ogg preview song is decoded into an AudioClip and then re-encoded as Ogg.
                var loadAudio = new CoroutineWithData(this, RDEditorUtils.AudioClipFromFilename(otherPreviewSongFileName, false));
                yield return loadAudio.coroutine;
                var result = (RDAudioLoadResult) loadAudio.result;
                if (result.type == RDAudioLoadType.NoError)
                {
                    var audioClip = result.clip;
                    // Removes every collected path containing the original song name, so the
                    // non-Ogg file is not packaged.
                    filesToPublish.RemoveAll(file => file.Contains(otherPreviewSongFileName));
                    // For example, "intro.mp3" becomes "intro.ogg" in the temp folder.
                    oggPreviewSongFileName = Path.GetFileNameWithoutExtension(otherPreviewSongFileName) + ".ogg";
                    clonePreviewSongFilePath = Path.Combine(publishTempDirectory, oggPreviewSongFileName);

                    var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    // Encodes the whole clip from 0 to its length. Progress is shown with no
                    // decimals, so 42.7 displays as "43%".
                    yield return oggEncoder.EncodeToOgg(audioClip, 0, audioClip.length, clonePreviewSongFilePath, (percentage, stream) =>
                    {
                        var converting = RDString.Get("editor.PublishLevel.Converting");
                        converting = converting.Replace(FileToken, otherPreviewSongFileName);
                        progressText.text = $"{converting} {percentage.ToString("F0")}%";
                        progressText.font = RDString.GetAppropiateFontForString(progressText.text);
                    });
                    var after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    RDBaseDllDummy.printem($"Took {after-before} seconds to convert");
                    
                    progressText.text = RDString.Get(loadingScreenTextToken);
                    progressText.font = RDString.GetAppropiateFontForString(progressText.text);

                    // References in the open level are switched to the Ogg name so the saved
                    // main.rdlevel points at the converted file. Later exits switch them back.
                    ReplaceSongEventsFilename(otherPreviewSongFileName, oggPreviewSongFileName);
                    editor.levelSettings.previewSongName = oggPreviewSongFileName;
                }
                else
                {
                    // If decoding fails, the dialog shows the song name and the localized
                    // load-error type, and publishing stops before any references are renamed.
                    this.ToggleLoadingScreen(false);
                    levelDataContainer.SetActive(true);
                    var dialogMessage = otherPreviewSongFileName + ": " +
                                        RDString.GetEnumValue<RDAudioLoadType>(result.type);
                    string[] buttons = {RDString.Get("editor.PublishLevel.dialogOK")};
                    editor.dialog.Show(dialogMessage, buttons, option => { editor.dialog.Hide(null); });
                    yield break;
                }
            }
            // An Ogg preview song is copied from the original here. A converted song already
            // exists in the temp folder, so it is not copied.
            if (!RDFile.Exists(clonePreviewSongFilePath))
            {
                File.Copy(originalPreviewSongPath, clonePreviewSongFilePath);
            }
            filesToPublish.Add(clonePreviewSongFilePath);
        }

        // The mode is forced to 1P only so the saved main level and the Steam tags match the
        // 1P-only choice. It is set back to both modes after packaging.
        if (missingSeparate2PLevelFile)
        {
            editor.levelSettings.canBePlayedOn = LevelPlayMode.OnePlayerOnly;
        }
        else if (!string.IsNullOrEmpty(separateLevelPath))
        {
            var separate2PLevelJsonText = RDFile.ReadAllText(separateLevelPath);
            // The separate level's JSON goes through FlipScreenFix before it is parsed with
            // MiniJSON.
            separate2PLevelJsonText = LevelBase.FlipScreenFix(separate2PLevelJsonText);

            Dictionary<string, object> levelDictionary;
            // On a parse failure, this shows the separate-level error dialog, puts the preview
            // song name back, and stops.
            try
            {
                levelDictionary = Json.Deserialize(separate2PLevelJsonText) as Dictionary<string, object>;
            }
            catch
            {
                RDBaseDllDummy.printem("Error desearializing json");
                this.ShowSeparate2PLevelErrorsDialog();
                if (usingPreviewSong && !previewSongIsOgg)
                {
                    ReplaceSongEventsFilename(oggPreviewSongFileName, otherPreviewSongFileName);
                    editor.levelSettings.previewSongName = otherPreviewSongFileName;
                }
                yield break;
            }

            separate2PLevelData = new RDLevelData(levelDictionary, true);
            // Validation errors in the separate level stop publishing in the same way as a parse
            // failure.
            if (LevelValidation.GetSeparate2PLevelErrors(levelDirectoryName, LevelSettings.separate2PLevelFilename) != LevelErrorName.None)
            {
                this.ShowSeparate2PLevelErrorsDialog();
                if (usingPreviewSong && !previewSongIsOgg)
                {
                    ReplaceSongEventsFilename(oggPreviewSongFileName, otherPreviewSongFileName);
                    editor.levelSettings.previewSongName = otherPreviewSongFileName;
                }
                yield break;
            }
            if (usingPreviewSong && !previewSongIsOgg)
            {
                // The separate level's references are renamed to the converted Ogg song as well.
                separate2PLevelData = ReplaceSongEventsFilename(otherPreviewSongFileName, oggPreviewSongFileName, separate2PLevelData);
            }
            // optionalFilesName still holds the main level's entries. The separate level's entries
            // are added to the same list.
            files = RDPublishPopup.GetFilesForLevel(separateLevelPath, ref optionalFilesName, separate2PLevelData);
            var separateLevelFiles = CloneFiles(files, optionalFilesName, levelDirectoryName, publishTempDirectory, true, ref separate2PLevelData);
            if (separateLevelFiles == null)
            {
                if (usingPreviewSong && !previewSongIsOgg)
                {
                    ReplaceSongEventsFilename(oggPreviewSongFileName, otherPreviewSongFileName);
                    editor.levelSettings.previewSongName = otherPreviewSongFileName;
                }
                yield break;
            }
            filesToPublish.AddRange(separateLevelFiles);
            // The separate level is rewritten in place before it is copied, so the packaged copy
            // carries the renamed references. After packaging it is saved again with the original
            // names.
            editor.ForceSave(separateLevelPath, separate2PLevelData);
            var clonedSeparateLevelPath = Path.Combine(publishTempDirectory, LevelSettings.separate2PLevelFilename);
            File.Copy(separateLevelPath, clonedSeparateLevelPath);
            filesToPublish.Add(clonedSeparateLevelPath);
        }

        var targetLevelPath = Path.Combine(publishTempDirectory, "main.rdlevel");
        // The main level is saved from editor state into the temp folder under a fixed name. This
        // is why CloneFiles leaves out .rdlevel files.
        editor.ForceSave(targetLevelPath);
        filesToPublish.Add(targetLevelPath);

        // Removes duplicate paths, for example a file collected by both levels.
        filesToPublish = filesToPublish.Distinct().ToList();

        bool errorsPublishing = false;
        bool warningPopupShowing = false;
        if (publishingToSteam)
        {
            CustomLevelData levelToUpload = new CustomLevelData();
            levelToUpload.settings = this.LevelSettings;
            levelToUpload.path = publishTempDirectory;
            // Tags are split on commas and empty entries are dropped: "a,,b" gives "a" and "b".
            // Spaces are kept, so "a, b" gives "a" and " b".
            levelToUpload.tags = new List<string>(this.LevelSettings.tags.Split(new[]{","}, StringSplitOptions.RemoveEmptyEntries));
            string difficultyTag;
            // Any difficulty other than Medium, Tough or VeryTough is tagged as Easy.
            switch (LevelSettings.difficulty)
            {
                default:
                    difficultyTag = "Easy";
                    break;
                case LevelDifficulty.Medium:
                    difficultyTag = "Medium";
                    break;
                case LevelDifficulty.Tough:
                    difficultyTag = "Tough";
                    break;
                case LevelDifficulty.VeryTough:
                    difficultyTag = "Very Tough";
                    break;
            }
            levelToUpload.tags.Add(difficultyTag);
            if (LevelSettings.seizureWarning)
            {
                levelToUpload.tags.Add("Seizure Warning");
            }

            var artistHasApproved = editor.ApprovalLevelForArtist(LevelSettings.artist);
            var specialArtistType = LevelSettings.specialArtistType;
            
            // A known approval level adds no licence tag. Other levels add a tag from the special
            // artist type, if one is set.
            switch (artistHasApproved)
            {
                case ApprovalLevel.PartiallyAllowed:
                case ApprovalLevel.Allowed:
                case ApprovalLevel.PartiallyDeclined:
                    break;
                default:
                    switch (specialArtistType)
                    {
                        case SpecialArtistType.AuthorIsArtist:
                        {
                            levelToUpload.tags.Add("Composed by me");
                            break;
                        }
                        case SpecialArtistType.PublicLicense:
                        {
                            levelToUpload.tags.Add("Public License");
                            break;
                        }
                    }
                    break;
            }
            // An artist with Unknown approval and no special type is tagged "New Artist".
            if (artistHasApproved == ApprovalLevel.Unknown && specialArtistType == SpecialArtistType.None)
            {
                levelToUpload.tags.Add("New Artist");
            }

            var modeRequirement = LevelSettings.canBePlayedOn;
            // Both modes give "Multiplayer" and "Singleplayer"; TwoPlayerOnly gives "Multiplayer";
            // OnePlayerOnly gives "Singleplayer". A level forced to 1P only above is tagged as
            // singleplayer.
            var is1pSupported = modeRequirement == LevelPlayMode.BothModes;
            if (modeRequirement == LevelPlayMode.BothModes || modeRequirement == LevelPlayMode.TwoPlayerOnly)
            {
                levelToUpload.tags.Add("Multiplayer");
            }
            if (is1pSupported || modeRequirement == LevelPlayMode.OnePlayerOnly)
            {
                levelToUpload.tags.Add("Singleplayer");
            }

            // The preview image is read from the temp folder, where GetFilesForLevel and
            // CloneFiles placed it.
            string previewImagePath = Path.Combine(levelToUpload.path, LevelSettings.previewImageName);

            // A default id uploads a new item; when updating, the selected item's id is used.
            PublishedFileId_t fileId = !updating ? new PublishedFileId_t() : SteamWorkshop.resultItems[levelToUpdateIndex].id;

            yield return SteamWorkshop.UploadToWorkshop(levelToUpload.settings.levelName, levelToUpload.path, previewImagePath, levelToUpload.settings.description, levelToUpload.tags.ToArray(), fileId);
            // A failed upload sets errorsPublishing, so the success dialog is skipped.
            if (!SteamWorkshop.OperationSucceeded)
            {
                errorsPublishing = true;
                string dialogMessage = RDString.Get("editor.PublishLevel." + SteamWorkshop.errors[0].ToString());
                this.editor.dialog.Show(dialogMessage, new string[]
                {
                    RDString.Get("editor.PublishLevel.dialogOK")
                }, (int _) =>
                {
                    this.editor.dialog.Hide(null);
                });
            }
            else if (SteamWorkshop.warnings.Count > 0)
            {
                // Each warning code is localized, and the messages are joined one per line after
                // "Warning: ".
                string dialogWarnings = "Warning: " + string.Join("\n", SteamWorkshop.warnings.Select(s => RDString.Get("editor.PublishLevel." + s)));
                this.editor.dialog.Show(dialogWarnings, new string[]
                {
                    RDString.Get("editor.PublishLevel.dialogOK")
                }, (int _) =>
                {
                    this.editor.dialog.Hide(null);
                });
                warningPopupShowing = true;
                // Clearing the flag when the warning dialog finishes hiding lets the WaitUntil
                // below continue.
                editor.dialog.onHideComplete = _ => { warningPopupShowing = false; };
            }
        }
        else
        {
            try
            {
                // Zips the temp copies listed in filesToPublish to the chosen path.
                ZipUtils.Zip(rdZipPath, filesToPublish.ToArray());
            }
            catch (Exception e)
            {
                Debug.Log("error zipping level when exporting: " + e.Message);
                errorsPublishing = true;
                string dialogMessage = RDString.Get("editor.PublishLevel.errorExporting") + " " + e.Message;
                editor.dialog.Show(dialogMessage, new string[]
                {
                    RDString.Get("editor.PublishLevel.dialogOK")
                }, (int option) => { editor.dialog.Hide(null); });
            }
        }

        // Restores the mode that was forced to 1P only above.
        if (missingSeparate2PLevelFile)
        {
            editor.levelSettings.canBePlayedOn = LevelPlayMode.BothModes;
        }
        
        // Puts the original song name back in the open level and, if present, in the separate
        // level file on disk.
        if (usingPreviewSong && !previewSongIsOgg)
        {
            if (!string.IsNullOrEmpty(separateLevelPath))
            {
                separate2PLevelData = ReplaceSongEventsFilename(oggPreviewSongFileName, otherPreviewSongFileName, separate2PLevelData);
                editor.ForceSave(separateLevelPath, separate2PLevelData);
            }
            ReplaceSongEventsFilename(oggPreviewSongFileName, otherPreviewSongFileName);
            editor.levelSettings.previewSongName = otherPreviewSongFileName;
        }

        this.ToggleLoadingScreen(false);
        // The summary is shown again unless the update list is open or the popup is in its error
        // view.
        if (!steamUpdateContainer.activeInHierarchy && !forcePublishButton.gameObject.activeSelf)
        {
	        levelDataContainer.SetActive(true);
        }

        // Restoration has already run above, so an error exit leaves the level unchanged.
        if (errorsPublishing)
        {
            yield break;
        }

        // With a warning dialog open, waits until the user dismisses it before showing the success
        // dialog.
        yield return new WaitUntil(() => !warningPopupShowing);

        var dialogFinishPublishExport = RDString.Get(publishingToSteam
            ? "editor.PublishLevel.finishPublish"
            : "editor.PublishLevel.finishExport");

        string[] options = new string[0];
        if (publishingToSteam)
        {
	        options = new[]
	        {
		        RDString.Get("editor.PublishLevel.done"),
		        RDString.Get("editor.PublishLevel.viewInWorkshop"),
		        RDString.Get("editor.PublishLevel.agreement")
	        };
	        // Option 1 opens the uploaded item on the Workshop and option 2 opens the agreement.
	        // All options close the dialog.
	        editor.dialog.Show(dialogFinishPublishExport, options, option =>
	        {
		        editor.dialog.Hide(null);
		        if (option == 1)
		        {
			        SteamWorkshop.ShowLastUploadedItemOnWorkshop();
		        }
		        if (option == 2)
		        {
			        SteamWorkshop.OpenAgreement();
		        }
	        });
        }
        else
        {
	        options = new[]
	        {
		        RDString.Get("editor.PublishLevel.dialogOK"),
		        RDString.Get("customLevelSelect.showInFolder")
	        };
	        editor.dialog.Show(dialogFinishPublishExport, options, option =>
	        {
		        editor.dialog.Hide(null);
		        if (option == 1)
		        {
			        // Option 1 reveals the saved archive in the system file browser.
			        RDUtils.RevealInExplorer(rdZipPath);
		        }
	        });
        }
    }
    
    /// <summary>
    /// Copies each listed file from the level directory into the temp folder, flattening subfolder
    /// paths. It returns the copied paths, or null after showing a dialog when a required file is
    /// missing or a name is invalid.
    /// </summary>
    private List<string> CloneFiles(string[] fileToPublish, List<string> optionalFiles, string levelDirectory, string targetDirectory, bool isForSeparate2PLevel, ref RDLevelData separate2PLevelData)
    {
        var filesToPublish = new List<string>();
        // When exporting in separate 2P Level, the level file doesn't need to be copied since it will be resaved by the Editor
        fileToPublish = Array.FindAll(fileToPublish, (file) => Path.GetExtension(file).Replace(".", String.Empty).ToLowerInvariant() != "rdlevel");
        foreach (var file in fileToPublish)
        {
            var originalFilePath = Path.Combine(levelDirectory, file);
            RDBaseDllDummy.printem(originalFilePath);
            // A missing file is a failure unless it is listed as optional, in which case it is
            // only logged.
            if (!RDFile.Exists(originalFilePath))
            {
	            if (!optionalFiles.Contains(file))
	            {
		            this.ToggleLoadingScreen(false);
		            levelDataContainer.SetActive(true);
		            this.ShowFileNotFoundDialog(file, isForSeparate2PLevel);
		            RDBaseDllDummy.printem("File missing: " + originalFilePath);
		            return null;
	            }
	            RDBaseDllDummy.printem("Didn't find optional file: " + originalFilePath);
            }
            else
            {
	            var cloneFileName = file;
	            // A relative path such as "Bob/Bob.png" is copied as "Bob.png" when the folder
	            // "Bob" exists, so the temp folder stays flat.
	            if (file.Contains(Path.DirectorySeparatorChar))
	            {
		            var separatorIndex = originalFilePath.LastIndexOf(Path.DirectorySeparatorChar);
		            if (separatorIndex != -1)
		            {
			            var potentialFolder = originalFilePath.Substring(0, separatorIndex);
			            if (RDDirectory.Exists(potentialFolder))
			            {
				            cloneFileName = originalFilePath.Substring(separatorIndex + 1);
			            }
		            }
	            }
	            // Encoding.ASCII turns non-ASCII characters into '?' (0x3F), so this byte check
	            // catches control characters 0x00–0x1F in the relative path.
	            var fileBytes = Encoding.ASCII.GetBytes(file);
	            bool filenameIsValid = true;
	            // A name is rejected if it is longer than 250 characters, starts with a dot,
	            // consists only of spaces and dots, or contains a control character.
	            if (cloneFileName.Length > 250 ||
	                cloneFileName.StartsWith(".") ||
	                String.IsNullOrEmpty(cloneFileName.Trim(new[]{' ', '.'})) ||
	                fileBytes.Any(a =>
	                {
		                bool controlChar = a <= 0x1F;
		                if (controlChar)
		                {
			                string letter = Encoding.ASCII.GetString(new[] {a});
			                Debug.Log($"Invalid char: {letter}, {a}" );
		                }
		                return controlChar;
	                }))
	            {
		            Debug.Log($"{cloneFileName.Length}, {cloneFileName.StartsWith(".")}, {String.IsNullOrEmpty(cloneFileName.Trim(new[] {' ', '.'}))}");
		            filenameIsValid = false;
	            }
	            if (filenameIsValid)
	            {
		            // Each entry in InvalidFileNameChars is checked with Contains, and the first
		            // hit rejects the name.
		            foreach (var invalidChar in LevelValidation.InvalidFileNameChars)
		            {
			            if (cloneFileName.Contains(invalidChar))
			            {
				            Debug.Log($"Invalid filename: {cloneFileName} contains \"{invalidChar}\"");
				            filenameIsValid = false;
				            break;
			            }
		            }
	            }
	            if (filenameIsValid)
	            {
		            // The name is also rejected when it equals any entry of InvalidFileNames
		            // exactly.
		            foreach (var invalidFileName in LevelValidation.InvalidFileNames)
		            {
			            if (cloneFileName == invalidFileName)
			            {
				            Debug.Log($"Invalid filename: {cloneFileName} == {invalidFileName}");
				            filenameIsValid = false;
				            break;
			            }
		            }
	            }
	            if (!filenameIsValid)
	            {
		            this.ToggleLoadingScreen(false);
		            levelDataContainer.SetActive(true);
		            string dialogMessage = RDString.Get("editor.PublishLevel.fileNameInvalid").Replace(FileToken, file);
		            string[] buttons = {RDString.Get("editor.PublishLevel.dialogOK")};
		            editor.dialog.Show(dialogMessage, buttons, option =>
		            {
			            editor.dialog.Hide(null);
		            });
		            return null;
	            }

	            // With the same name passed as old and new, matching sound references are
	            // reassigned with their file name unchanged.
	            if (isForSeparate2PLevel)
	            {
		            separate2PLevelData = ReplaceSongEventsFilename(file, file, separate2PLevelData);
	            }
	            else
	            {
		            ReplaceSongEventsFilename(file, file);
	            }

	            var clonedLevelFilePath = Path.Combine(targetDirectory, cloneFileName);
	            // Only files copied here are added to the returned list, so a name already in the
	            // temp folder is neither copied nor listed again.
	            if (!File.Exists(clonedLevelFilePath)) // Multiple files can share the same name, so don't copy them again
	            {
		            File.Copy(originalFilePath, clonedLevelFilePath);
		            filesToPublish.Add(clonedLevelFilePath);
	            }
            }
        }
        return filesToPublish;
    }

    /// <summary>
    /// Replaces the file name in matching sound references of the open level: row and MakeRow pulse
    /// sounds, PlaySong, PlaySound, SetBeatSound, both clap sounds and each game sound. Matching is
    /// exact and case-sensitive.
    /// </summary>
    private void ReplaceSongEventsFilename(string currentFilename, string newFileName)
    {
        foreach (var row in this.editor.rowsData)
        {
            if (row.pulseSound.filename == currentFilename)
            {
                row.pulseSound.filename = newFileName;
            }
        }
        foreach (var eventControl in this.editor.eventControls)
        {
            if (eventControl.levelEvent is LevelEvent_PlaySong)
            {
                var playSong = (LevelEvent_PlaySong)eventControl.levelEvent;
                if (playSong.song.filename == currentFilename)
                {
                    // WithNewFilename returns a value that is assigned back to the event, which is
                    // how the change is stored.
                    playSong.song = playSong.song.WithNewFilename(newFileName);
                }
            }
            else if (eventControl.levelEvent is LevelEvent_PlaySound)
            {
                var playSound = (LevelEvent_PlaySound)eventControl.levelEvent;
                if (playSound.sound.filename == currentFilename)
                {
                    playSound.sound = playSound.sound.WithNewFilename(newFileName);
                }
            }
            else if (eventControl.levelEvent is LevelEvent_SetBeatSound)
            {
                var setBeatSound = (LevelEvent_SetBeatSound)eventControl.levelEvent;
                if (setBeatSound.sound.filename == currentFilename)
                {
                    setBeatSound.sound = setBeatSound.sound.WithNewFilename(newFileName);
                }
            }
            else if (eventControl.levelEvent is LevelEvent_SetClapSounds)
            {
                var setClapSounds = (LevelEvent_SetClapSounds) eventControl.levelEvent;
                // Clap sounds are nullable. An unset player sound is skipped, and a set one is
                // copied out, renamed and assigned back.
                SoundDataStruct? sound = setClapSounds.p1Sound;
                if (sound.HasValue)
                {
                    var soundContent = sound.Value;
                    if (soundContent.filename == currentFilename)
                    {
                        setClapSounds.p1Sound = soundContent.WithNewFilename(newFileName);
                    }
                }

                sound = setClapSounds.p2Sound;
                if (sound.HasValue)
                {
                    var soundContent = sound.Value;
                    if (soundContent.filename == currentFilename)
                    {
                        setClapSounds.p2Sound = soundContent.WithNewFilename(newFileName);
                    }
                }
            }
            else if (eventControl.levelEvent is LevelEvent_SetGameSound)
            {
                var setGameSound = (LevelEvent_SetGameSound)eventControl.levelEvent;
                for (int i = 0; i < setGameSound.sounds.Length; i++)
                {
                    var sound = setGameSound.sounds[i];
                    if (sound.filename == currentFilename)
                    {
                        // Writes the renamed value back into the array slot so the event's array
                        // holds it.
                        setGameSound.sounds[i] = sound.WithNewFilename(newFileName);
                    }
                }
            }
            else if (eventControl.levelEvent is LevelEvent_MakeRow)
            {
                LevelEvent_MakeRow row = (LevelEvent_MakeRow)eventControl.levelEvent;
                if (row.pulseSound.filename == currentFilename)
                {
                    row.pulseSound.filename = newFileName;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same renaming to loaded level data, plus its preview song name. It changes the
    /// object passed in and returns that same object.
    /// </summary>
    private RDLevelData ReplaceSongEventsFilename(string currentFilename, string newFileName, RDLevelData separate2PLevelData)
    {
        if (separate2PLevelData.settings.previewSongName == currentFilename)
        {
            separate2PLevelData.settings.previewSongName = newFileName;
        }

        foreach (var row in separate2PLevelData.rows)
        {
            if (row.pulseSound.filename == currentFilename)
            {
                row.pulseSound.filename = newFileName;
            }
        }
        foreach (var levelEvent in separate2PLevelData.levelEvents)
        {
            if (levelEvent is LevelEvent_PlaySong)
            {
                var playSong = (LevelEvent_PlaySong)levelEvent;
                if (playSong.song.filename == currentFilename)
                {
                    playSong.song = playSong.song.WithNewFilename(newFileName);
                }
            }
            else if (levelEvent is LevelEvent_PlaySound)
            {
                var playSound = (LevelEvent_PlaySound)levelEvent;
                if (playSound.sound.filename == currentFilename)
                {
                    playSound.sound = playSound.sound.WithNewFilename(newFileName);
                }
            }
            else if (levelEvent is LevelEvent_SetBeatSound)
            {
                var setBeatSound = (LevelEvent_SetBeatSound) levelEvent;
                if (setBeatSound.sound.filename == currentFilename)
                {
                    setBeatSound.sound = setBeatSound.sound.WithNewFilename(newFileName);
                }
            }
            else if (levelEvent is LevelEvent_SetClapSounds)
            {
                var setClapSounds = (LevelEvent_SetClapSounds) levelEvent;
                SoundDataStruct? sound = setClapSounds.p1Sound;
                if (sound.HasValue)
                {
                    var soundContent = sound.Value;
                    if (soundContent.filename == currentFilename)
                    {
                        setClapSounds.p1Sound = soundContent.WithNewFilename(newFileName);
                    }
                }

                sound = setClapSounds.p2Sound;
                if (sound.HasValue)
                {
                    var soundContent = sound.Value;
                    if (soundContent.filename == currentFilename)
                    {
                        setClapSounds.p2Sound = soundContent.WithNewFilename(newFileName);
                    }
                }
            }
            else if (levelEvent is LevelEvent_SetGameSound)
            {
                var setGameSound = (LevelEvent_SetGameSound)levelEvent;
                for (int i = 0; i < setGameSound.sounds.Length; i++)
                {
                    var sound = setGameSound.sounds[i];
                    if (sound.filename == currentFilename)
                    {
                        setGameSound.sounds[i] = sound.WithNewFilename(newFileName);
                    }
                }
            }
            else if (levelEvent is LevelEvent_MakeRow)
            {
                var row = (LevelEvent_MakeRow)levelEvent;
                if (row.pulseSound.filename == currentFilename)
                {
                    row.pulseSound.filename = newFileName;
                }
            }
        }
        return separate2PLevelData;
    }

    /// <summary>
    /// Shows a single-button dialog with the file name in place of the token. The second argument
    /// selects the message for the separate 2P level.
    /// </summary>
    private void ShowFileNotFoundDialog(string filename, bool isSeparate2PLevelFile)
    {
	    string dialogMessage =
		    RDString.Get(isSeparate2PLevelFile
				    ? "editor.PublishLevel.separate2PMissingFile"
				    : "editor.PublishLevel.missingFile")
			    .Replace(FileToken, filename);
        string[] buttons = { RDString.Get("editor.PublishLevel.dialogOK") };
        editor.dialog.Show(dialogMessage, buttons, option =>
        {
            editor.dialog.Hide(null);
        });
    }

    /// <summary>
    /// Besides the dialog, hides the loading screen and shows the summary again so the popup can be
    /// used.
    /// </summary>
    private void ShowSeparate2PLevelErrorsDialog()
    {
        editor.dialog.Show(RDString.Get("editor.PublishLevel.Separate2PLevelErrors"), new [] { RDString.Get("editor.PublishLevel.dialogOK") }, option =>
        {
            editor.dialog.Hide(null);
        });
        this.ToggleLoadingScreen(false);
        levelDataContainer.SetActive(true);
    }

	// This method should match exactly how we check for used assets when loading a level
	public static string[] GetFilesForLevel(string levelPath, ref List<string> optionalFilesName, RDLevelData levelData = null)
	{
        // Builds the list of relative asset names a level uses: the level file, event images and
        // sounds, custom characters, row pulse sounds, sprites, the preview image and, without a
        // special artist type, the permission file. The open editor is read when levelData is
        // null; otherwise the supplied data is used.
        scnEditor editor = scnEditor.instance;
        List<string> filesForLevel = new List<string>();

        // A folder named after the character in the current level folder is used as a path prefix.
        // Otherwise the files are looked up beside the level. The .json and .png are required; the
        // outline, glow and freeze images and the sounds are marked optional.
        void CheckForCharacter(string name, List<string> optionalFilesName)
        {
            // First look for a local override
            var customLevelPath = RDEditorUtils.GetCurrentLevelFolderPath();
            var folder = RDDirectory.Exists(customLevelPath + Path.DirectorySeparatorChar + name) ? name : "";
            string folderWithSeparator = string.IsNullOrEmpty(folder) ? "" : folder + Path.DirectorySeparatorChar;

            CheckFile(filesForLevel, folderWithSeparator + name + ".json");
            CheckFile(filesForLevel, folderWithSeparator + name + ".png");
            CheckFile(filesForLevel, folderWithSeparator + name + "_outline.png");
            CheckFile(filesForLevel, folderWithSeparator + name + "_glow.png");
            CheckFile(filesForLevel, folderWithSeparator + name + "_freeze.png");
            optionalFilesName.Add(folderWithSeparator + name + "_outline.png");
            optionalFilesName.Add(folderWithSeparator + name + "_glow.png");
            optionalFilesName.Add(folderWithSeparator + name + "_freeze.png");

            // Each animation clip name adds optional sounds. For example, clip "happy" of "Bob"
            // adds "Bob_happy.wav" and "Bob_happy.ogg".
            var subTypes = RDEditorUtils.AnimationClipNamesFromCustomCharacterName(name, folder);
            var extraFiles = new List<string> { name };
            foreach (var type in subTypes)
            {
                extraFiles.Add(name + "_" + type);
            }

            foreach (var extraFile in extraFiles)
            {
				CheckFile(filesForLevel, folderWithSeparator + extraFile + ".wav");
                optionalFilesName.Add(folderWithSeparator + extraFile + ".wav");
				CheckFile(filesForLevel, folderWithSeparator + extraFile + ".ogg");
                optionalFilesName.Add(folderWithSeparator + extraFile + ".ogg");
            }
        }

        string filenameForJson = Path.GetFileName(levelPath);
        // The level file is listed first. CloneFiles later drops .rdlevel entries because the
        // editor re-saves the level.
        CheckFile(filesForLevel, filenameForJson);

        // Get everything from the events
        List<LevelEvent_Base> events;
        List<LevelEvent_MakeRow> rows;
        List<LevelEvent_MakeSprite> sprites;
        string previewImageName;
        bool isApproved;
        string levelPermissionFileName = "";
        // Both branches read isApproved from the open editor's settings, including when separate
        // level data is given.
        if (levelData == null)
        {
            events = new List<LevelEvent_Base>();
            
            foreach (var ec in editor.eventControls)
            {
                events.Add(ec.levelEvent);
            }
            rows = editor.rowsData;
            sprites = editor.spritesData;
            previewImageName = editor.levelSettings.previewImageName;
            levelPermissionFileName = editor.levelSettings.artistPermissionFileName;
            isApproved = editor.levelSettings.specialArtistType != SpecialArtistType.None;
        }
        else
        {
	        events = levelData.levelEvents;
            rows = levelData.rows;
            sprites = levelData.sprites;
            previewImageName = levelData.settings.previewImageName;
            levelPermissionFileName = levelData.settings.artistPermissionFileName;
            isApproved = editor.levelSettings.specialArtistType != SpecialArtistType.None;
        }

        foreach (var le in events)
        {
            string filename = null;

            if (le is LevelEvent_SetBackgroundColor)
            {
                foreach (var image in ((LevelEvent_SetBackgroundColor)le).images)
                    CheckFile(filesForLevel, image);
            }
            else if (le is LevelEvent_SetForeground)
            {
                foreach (var image in ((LevelEvent_SetForeground)le).images)
                    CheckFile(filesForLevel, image);
            }
            else if (le is LevelEvent_MaskRoom)
            {
                foreach (var image in ((LevelEvent_MaskRoom)le).images)
                    CheckFile(filesForLevel, image);
            }
            else if (le is LevelEvent_PlaySong)
            {
                filename = ((LevelEvent_PlaySong)le).song.filename;
                CheckFile(filesForLevel, filename);
            }
            else if (le is LevelEvent_PlaySound)
            {
                filename = ((LevelEvent_PlaySound)le).sound.filename;
                CheckFile(filesForLevel, filename);
            }
            else if (le is LevelEvent_SetBeatSound)
            {
                filename = ((LevelEvent_SetBeatSound)le).sound.filename;
                CheckFile(filesForLevel, filename);
            }
            else if (le is LevelEvent_SetClapSounds)
            {
                var setClapSounds = (LevelEvent_SetClapSounds)le;
                // The null-conditional gives null for an unset clap sound, and CheckFile ignores
                // null names.
                filename = setClapSounds.p1Sound?.filename;
                CheckFile(filesForLevel, filename);
                filename = setClapSounds.p2Sound?.filename;
                CheckFile(filesForLevel, filename);
            }
            else if (le is LevelEvent_SetGameSound)
            {
                foreach (var sound in ((LevelEvent_SetGameSound)le).sounds)
                    CheckFile(filesForLevel, sound.filename);
            }
            else if (le is LevelEvent_SetCountingSound)
            {
                foreach (var sound in ((LevelEvent_SetCountingSound)le).sounds)
                    CheckFile(filesForLevel, sound.filename);
            }
            else if (le is LevelEvent_ChangeCharacter)
            {
                string characterName = ((LevelEvent_ChangeCharacter)le).customCharacter;
                if (!RDUtils.IsNullOrEmpty(characterName))
                {
                    CheckForCharacter(characterName, optionalFilesName);
                }
            }
            else if (le is LevelEvent_ShowDialogue)
            {
                // Each dialogue line is read as "name: text". The part before the colon is kept
                // when it has an image extension, so "face.png: Hi" lists "face.png". The first
                // line without a colon ends the scan.
                var character_name_and_text = ((LevelEvent_ShowDialogue)le).text.Split('\n');
                foreach (string character_name_and_text_str in character_name_and_text)
                {
                    int colonIndex = character_name_and_text_str.IndexOf(':');
                    if (colonIndex == -1) break; // not a valid character name and text line
                    string character_name = character_name_and_text_str.Substring(0, colonIndex).Trim();
                    if (RDUtils.HasImageFileExtension(character_name))
                    {
                        CheckFile(filesForLevel, character_name);
                    }
                }
            }
        }

        foreach (var r in rows)
        {
            var customCharacterName = r.customCharacterName;

            CheckFile(filesForLevel, r.pulseSound.filename);

            // Row character files are collected only for custom characters that have a name.
            if (r.character == Character.Custom && !string.IsNullOrEmpty(customCharacterName))
            {
                CheckForCharacter(customCharacterName, optionalFilesName);
            }
        }

        foreach (var s in sprites)
        {
            // A sprite name without an image extension is treated as a character name. For
            // example, "Bob" is looked up through CheckForCharacter.
            bool isPath = !RDUtils.HasImageFileExtension(s.filename);

            if (!RDUtils.IsNullOrEmpty(s.filename))
            {
                if (isPath)
                {
	                CheckForCharacter(Path.GetFileNameWithoutExtension(s.filename), optionalFilesName);
                }
                else
                {
	                CheckFile(filesForLevel, s.filename);
                }
            }
        }

        CheckFile(filesForLevel, previewImageName);

        // Without a special artist type, the permission file is packaged with the level.
        if (!isApproved) {
            CheckFile(filesForLevel, levelPermissionFileName);
        }

        return filesForLevel.ToArray();
	}
        
	/// <summary>
	/// Adds the name once if it has an audio or image extension or ends in "rdlevel" or "json",
	/// ignoring case. Null or empty names are skipped. The last two checks do not require a dot
	/// before the ending.
	/// </summary>
	private static void CheckFile(List<string> list, string name)
	{
        if (string.IsNullOrEmpty(name)) return;

		if ((RDUtils.HasAudioFileExtension(name) ||
             RDUtils.HasImageFileExtension(name) || 
             name.EndsWith("rdlevel", StringComparison.InvariantCultureIgnoreCase) ||
             name.EndsWith("json", StringComparison.InvariantCultureIgnoreCase)
                ) 
			&& !list.Contains(name))
		{
			list.Add(name);
		}
	}
}


}
