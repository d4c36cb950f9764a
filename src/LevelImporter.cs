/*
 * Runs the level import panel, which queues level packages from drag and drop, a file picker or
 * pasted URLs and then installs them one at a time into the custom levels folder. Showing plays
 * the open and close animations, and CurrentContentName switches between the five screens and
 * decides which top buttons are active. Update sends keyboard input and mouse hover to the
 * matching actions. AddContent puts rows into the to-install section. The Install coroutine
 * downloads, checks, unzips, validates, moves and caches each row, and any failure sends the row
 * to the errors section and sets a shared flag that skips the rest of that row's steps. Initialize
 * must run before the panel is shown, because it creates the section lists and the raycast
 * pointer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// All UI parts come from the inspector fields at the bottom of the class. Update dereferences
/// pointer every frame, so it relies on Initialize having run.
/// </summary>
public class LevelImporter : RDBase
{
	/// <summary>
	/// Setting the same value does nothing. Any real change blocks input, rebuilds the screen state
	/// and restarts every tween.
	/// </summary>
	public bool Showing
	{
		get
		{
			return this._showing;
		}
		set
		{
			if (this._showing == value)
			{
				return;
			}
			// The three sections are cleared on both opening and closing, so no queued, failed or
			// installed row survives a reopen.
			this._showing = value;
			this.cls.CanReceiveInput = false;
			this.toInstallIS.Clear();
			this.errorsIS.Clear();
			this.installedIS.Clear();
			this.ToggleInsertUrlContainer(false, false, false);
			this.CurrentContentName = LevelImporter.ContentName.InstallLevelsDraggable;
			if (this._showing)
			{
				// The object is switched on before its browse button is selected. On close it
				// stays active until the screen slide-out tween finishes.
				base.gameObject.SetActive(true);
				this.Select(this.draggableBrowseButton);
			}
			// The callback reads _showing when it fires, not when it is scheduled. If the panel is
			// toggled again before then, it refreshes the shortcut row for the newer state, and
			// both pending callbacks turn input back on.
			DOVirtual.DelayedCall(this._showing ? 0.8f : 0.24f, delegate
			{
				if (this._showing)
				{
					this.cls.infoPanel.UpdateShortcutsRow(this.shortcuts.ToArray());
				}
				else if (this.cls.ShowingWard)
				{
					this.cls.infoPanel.UpdateShortcutsRow(scnCLS.WardShortcuts);
				}
				this.cls.CanReceiveInput = true;
			}, true);
			// The background fades to alpha 0.5 when opening and 0 when closing. Each tween is
			// killed first so that quick toggles never leave two tweens fighting over the same
			// property.
			float num = this._showing ? 0.5f : 0f;
			this.fadeBackground.DOKill(false);
			if (this._showing)
			{
				// The fade waits 0.64s so it starts after the detail panel has almost finished its
				// 0.56s move out of the way.
				this.fadeBackground.DOFade(num, 0.16f).SetUpdate(true).SetEase(Ease.OutCubic).SetDelay(0.64f);
			}
			else
			{
				this.fadeBackground.DOFade(num, 0.8f).SetUpdate(true).SetEase(Ease.OutCubic);
			}
			// Opening lifts the level detail panel to y 200. Closing returns it to the idle ward
			// or idle level position, depending on which list is showing.
			float num2 = this._showing ? 200f : (this.cls.ShowingWard ? LevelDetail.IdleWardPos.y : LevelDetail.IdleLevelsPos.y);
			RectTransform rect = this.cls.levelDetail.rect;
			rect.DOKill(false);
			if (this._showing)
			{
				rect.DOAnchorPosY(num2, 0.56f, false).SetUpdate(true).SetEase(Ease.InBack, 1.2f);
			}
			else
			{
				rect.DOAnchorPosY(num2, 0.8f, false).SetUpdate(true).SetEase(Ease.OutBack, 1.2f);
			}
			// The close arrow sits at x 4 when shown and slides to x -20 when hidden.
			float num3 = this._showing ? 4f : -20f;
			this.closeArrow.DOKill(false);
			if (this._showing)
			{
				this.closeArrow.DOAnchorPosX(num3, 0.4f, false).SetUpdate(true).SetEase(Ease.OutBack, 1.1f).SetDelay(0.56f);
			}
			else
			{
				this.closeArrow.DOAnchorPosX(num3, 0.8f, false).SetUpdate(true).SetEase(Ease.OutBack);
			}
			// The screen container sits at y 0 when shown and drops to y -200 when hidden.
			float num4 = this._showing ? 0f : -200f;
			this.screenContainer.DOKill(false);
			if (this._showing)
			{
				this.screenContainer.DOAnchorPosY(num4, 0.4f, false).SetUpdate(true).SetEase(Ease.OutBack, 1.1f).SetDelay(0.56f);
			}
			else
			{
				// The panel is switched off only in this OnComplete. If a reopen kills the tween
				// first (DOKill without completing), the deactivation never runs and the panel
				// stays active.
				this.screenContainer.DOAnchorPosY(num4, 0.8f, false).SetUpdate(true).SetEase(Ease.OutBack, 1.05f)
					.OnComplete(delegate
					{
						base.gameObject.SetActive(false);
						if (!this.cls.ShowDetailStaticNoise)
						{
							this.cls.levelDetail.AnimateDetailIdle(true);
						}
					});
			}
			string name = this._showing ? "sndImportPanelOpen" : "sndImportPanelClose";
			this.cls.CLSPlaySound(name, 1f, "CustomLevelSelect", 1f, 0f);
			// Opening narrates the current screen. Closing hands narration back to the ward name
			// or the level intro, whichever view is showing.
			if (this._showing)
			{
				this.NarrateContext();
				return;
			}
			if (this.cls.ShowingWard)
			{
				this.cls.NarrateWardName(true);
				return;
			}
			this.cls.levelDetail.NarrateIntro();
		}
	}

	/// <summary>
	/// Sets up callbacks, cached components and the empty section lists. It must run once before
	/// Showing, Update or any section method is used.
	/// </summary>
	public void Initialize()
	{
		// Each dropped path gets its own AddContent coroutine with a null filename, so it is
		// treated as a local file and not a URL.
		this.dragAndDrop.GetComponent<FileDragAndDrop>().OnFilesDropped = delegate(string[] filesPath)
		{
			RDBaseDllDummy.printem(filesPath.Length);
			foreach (string zipPath in filesPath)
			{
				base.StartCoroutine(this.AddContent(zipPath, null));
			}
		};
		this.CanToggleClearButton = true;
		this.removeButtonRect = this.removeButton.GetComponent<RectTransform>();
		this.checkIssuesButtonRect = this.checkIssuesButton.GetComponent<RectTransform>();
		this.infoScrollViewContent = this.infoScrollView.content;
		// The three sections start with fresh lists; Clear, Add and the Count checks elsewhere
		// assume these lists already exist.
		this.errorsIS.levels = new List<ImportLevel>();
		this.installedIS.levels = new List<ImportLevel>();
		this.toInstallIS.levels = new List<ImportLevel>();
		Text placeholderText = this.urlInput.placeholder.GetComponent<Text>();
		Font placeholderFont = RDString.GetAppropiateFontForString(placeholderText.text);
		// The placeholder font is swapped for one that suits its text, and it is resized to 8 only
		// when a swap happens.
		if (placeholderText.font != placeholderFont)
		{
			placeholderText.font = placeholderFont;
			placeholderText.fontSize = 8;
		}
		// Each edit picks a font from the current text, using size 8 for the font named
		// RDLatinFontPoint and size 6 for any other font.
		this.urlInput.onValueChanged.AddListener(delegate(string text)
		{
			this.urlInput.textComponent.font = RDString.GetAppropiateFontForString(this.urlInput.text);
			this.urlInput.textComponent.fontSize = (this.urlInput.textComponent.font.name == "RDLatinFontPoint") ? 8 : 6;
		});
		// The panel starts hidden; setting Showing to true activates it again.
		base.gameObject.SetActive(false);
		// Inactive children are included, so topButtons keeps a fixed order, and the
		// CurrentTopButton lookups skip whichever buttons are inactive at that moment.
		this.topButtons = this.options.GetComponentsInChildren<Button>(true);
		this.pointer = new PointerEventData(this.eventSystem);
	}

	/// <summary>
	/// Runs hover handling every frame, then keyboard handling only while input is allowed. Each
	/// key action returns at once, so at most one action runs per frame.
	/// </summary>
	private void Update()
	{
		// LateUpdate sets this frame number when a paste is detected. On the next frame focus
		// moves to the add button, and the paste and confirm prompts are spoken.
		if (this.frameToSelectAddButton == Time.frameCount)
		{
			this.Select(this.addButton);
			Narration.Stop();
			Narration.Say(RDString.Get("narration.pasteSuccess"), NarrationCategory.Notification, false, Array.Empty<NarrationActionName>());
			Narration.Say(RDString.Get("narration.pressEnterToConfirm"), NarrationCategory.Instruction, false, Array.Empty<NarrationActionName>());
		}
		// Raycasts the mouse through the UI every frame, even while input is blocked, so the
		// remove, check-issues and clear buttons follow the hovered row or section.
		this.pointer.position = Input.mousePosition;
		this.eventSystem.RaycastAll(this.pointer, this.raycastResult);
		bool flag = false;
		foreach (RaycastResult raycastResult in this.raycastResult)
		{
			ImportLevel component = raycastResult.gameObject.GetComponent<ImportLevel>();
			LevelImporterInfoSection component2 = raycastResult.gameObject.GetComponent<LevelImporterInfoSection>();
			if (component != null || component2 != null)
			{
				flag = true;
				// Hovering the same object as before keeps its buttons as they are, which avoids
				// replaying the highlight sound every frame.
				if (this.lastToggleableButtonContent == raycastResult.gameObject)
				{
					break;
				}
				this.lastToggleableButtonContent = raycastResult.gameObject;
				this.HideToggleableButtons();
				if (component != null)
				{
					this.ShowLevelToggleableButtons(component);
				}
				else if (component2 != null)
				{
					this.ShowSectionClearButton(component2);
				}
			}
		}
		// When nothing relevant is under the cursor, the buttons from the last hovered object are
		// taken away.
		if (!flag && this.lastToggleableButtonContent != null)
		{
			this.lastToggleableButtonContent = null;
			this.HideToggleableButtons();
		}
		if (!this.cls.CanReceiveInput)
		{
			return;
		}
		// F is ignored while the URL box is open, so the letter can be typed into the field.
		if (Input.GetKeyDown(KeyCode.F) && !this.insertURlContainer.activeSelf)
		{
			scrVfxControl.SetFullscreen(!Screen.fullScreen);
			return;
		}
		// Cancel closes the panel only while the close button is visible; the Installing screen
		// hides it. Cancel is also ignored while the URL box is open.
		if (RDInput.cancelPress && this.closeButton.gameObject.activeSelf && !this.insertURlContainer.activeSelf)
		{
			this.Showing = false;
			return;
		}
		if ((this.CurrentContentName == LevelImporter.ContentName.InstallLevelsList || this.CurrentContentName == LevelImporter.ContentName.InstallLevelsDraggable) && this.insertURlContainer.activeSelf)
		{
			if (RDInput.cancelPress)
			{
				this.ToggleInsertUrlContainer(false, true, true);
				return;
			}
			// Plain Return submits only when the add button has focus. Holding control with Return
			// submits from anywhere, including from inside the text field.
			if ((Input.GetKeyDown(KeyCode.Return) && this.es.currentSelectedGameObject == this.addButton.gameObject) || (RDInput.controlIsPressed && Input.GetKeyDown(KeyCode.Return)))
			{
				this.ValidateUrl();
				this.cls.CLSPlaySound("sndImportMainButtonClick", 1f, "CustomLevelSelect", 1f, 0f);
				return;
			}
		}
		else if (this.CurrentContentName == LevelImporter.ContentName.InstallLevelsDraggable)
		{
			// The draggable screen has just two targets: up or left moves to browse, and down or
			// right moves to add-from-URL. Pressing toward the end that already has focus plays
			// the border sound instead.
			if (RDInput.upPress || RDInput.leftPress)
			{
				if (this.es.currentSelectedGameObject == this.draggableBrowseButton.gameObject)
				{
					this.cls.CLSPlaySound("sndPagerCursorBorder", 1f, "CustomLevelSelect", 1f, 0f);
					return;
				}
				this.Select(this.draggableBrowseButton);
				// The highlight sound is pitched up 2 semitones for browse and down 2 for
				// add-from-URL, and the items are narrated as positions 1 and 2.
				this.cls.CLSPlaySound("sndImportMainButtonHighlight", 1f, "CustomLevelSelect", RDUtils.PitchSemitonesToPercent(2f), 0f);
				this.NarrateItem(1);
				return;
			}
			else if (RDInput.downPress || RDInput.rightPress)
			{
				if (this.es.currentSelectedGameObject == this.addFromUrlButton.gameObject)
				{
					this.cls.CLSPlaySound("sndPagerCursorBorder", 1f, "CustomLevelSelect", 1f, 0f);
					return;
				}
				this.Select(this.addFromUrlButton);
				this.cls.CLSPlaySound("sndImportMainButtonHighlight", 1f, "CustomLevelSelect", RDUtils.PitchSemitonesToPercent(-2f), 0f);
				this.NarrateItem(2);
				return;
			}
			else if (Input.GetKeyDown(KeyCode.Return))
			{
				// Return opens the file picker only when browse has focus; any other focus opens
				// the URL box.
				if (this.es.currentSelectedGameObject == this.draggableBrowseButton.gameObject)
				{
					this.Browse();
					return;
				}
				this.ToggleInsertUrlContainer(true, true, true);
				return;
			}
		}
		else if (RDInput.upPress || RDInput.leftPress)
		{
			// The flag tells the CurrentTopButtonIndex setter that the user caused this change, so
			// it plays a sound and narrates. The setter undoes any step past either end.
			this.didCurrentTopButtonIndexChangeByUserInput = true;
			this.CurrentTopButtonIndex--;
			return;
		}
		else if (RDInput.downPress || RDInput.rightPress)
		{
			this.didCurrentTopButtonIndexChangeByUserInput = true;
			this.CurrentTopButtonIndex++;
			return;
		}
		else if (Input.GetKeyDown(KeyCode.Return))
		{
			// Return runs whichever active top button is currently selected by index.
			if (this.CurrentTopButton == this.browseButton)
			{
				this.Browse();
				return;
			}
			if (this.CurrentTopButton == this.insertUrl)
			{
				this.ToggleInsertUrlContainer(true, true, true);
				return;
			}
			if (this.CurrentTopButton == this.installButton)
			{
				base.StartCoroutine(this.Install());
				return;
			}
			if (this.CurrentTopButton == this.stopButton)
			{
				this.Stop();
				return;
			}
			if (this.CurrentTopButton == this.startOverButton)
			{
				this.StartOver();
				return;
			}
			if (this.CurrentTopButton == this.backToLevelsInstalledButton)
			{
				this.BackToLevelsInstalled();
			}
		}
	}

	/// <summary>
	/// Compares the URL field's length with the previous frame to spot pastes, and logs content and
	/// selection changes only when they change.
	/// </summary>
	public void LateUpdate()
	{
		// A jump of more than 6 characters in one frame counts as a paste. Going from empty to a
		// 40-character URL gives a jump of 40, while typing adds about 1 per frame and never
		// triggers it.
		if (!RDUtils.IsNullOrEmpty(this.urlInput.text) && this.urlInput.text.Length - this.lastUrlInputTextLength > 6)
		{
			this.frameToSelectAddButton = Time.frameCount + 1;
		}
		this.lastUrlInputTextLength = this.urlInput.text.Length;
		if (this.CurrentContentName != this.lastContentName)
		{
			RDBaseDllDummy.printem("current content name: " + this.CurrentContentName.ToString());
			this.lastContentName = this.CurrentContentName;
		}
		if (this.es.currentSelectedGameObject != this.lastSelected)
		{
			RDBaseDllDummy.printem("selected gameobject: " + this.es.currentSelectedGameObject);
			this.lastSelected = this.es.currentSelectedGameObject;
		}
	}

	/// <summary>
	/// OnSelect is also called directly so the selectable runs its own selection handling even when
	/// the event system already had it selected and would send no event.
	/// </summary>
	private void Select(Selectable selectable)
	{
		selectable.Select();
		selectable.OnSelect(null);
	}

	public void Close()
	{
		this.Showing = false;
	}

	/// <summary>
	/// Attaches the single shared clear button to the hovered section. This is skipped while
	/// CanToggleClearButton is false, which Install sets for the duration of an install.
	/// </summary>
	private void ShowSectionClearButton(LevelImporterInfoSection infoSection)
	{
		if (!this.CanToggleClearButton)
		{
			return;
		}
		this.cls.CLSPlaySound("sndImportClearButtonHighlight", 1f, "CustomLevelSelect", 1f, 0f);
		this.clearButton.gameObject.SetActive(true);
		this.clearButton.transform.SetParent(infoSection.transform);
		// Listeners are replaced each time, so clicking clears only the section most recently
		// hovered.
		this.clearButton.onClick.RemoveAllListeners();
		this.clearButton.onClick.AddListener(delegate
		{
			infoSection.Clear();
			this.cls.CLSPlaySound("sndImportClearButtonClick", 1f, "CustomLevelSelect", 1f, 0f);
			// Once all three sections are empty, the panel returns to the draggable start screen.
			if (this.toInstallIS.levels.Count == 0 && this.installedIS.levels.Count == 0 && this.errorsIS.levels.Count == 0)
			{
				this.CurrentContentName = LevelImporter.ContentName.InstallLevelsDraggable;
			}
		});
	}

	/// <summary>
	/// Moves all three shared buttons back under the default parent. This keeps them from being
	/// destroyed with a row and stops old listeners from firing on a later click.
	/// </summary>
	public void HideToggleableButtons()
	{
		this.clearButton.gameObject.SetActive(false);
		this.clearButton.transform.SetParent(this.toggleButtonsDefaultParent);
		this.clearButton.onClick.RemoveAllListeners();
		this.removeButton.gameObject.SetActive(false);
		this.removeButton.transform.SetParent(this.toggleButtonsDefaultParent);
		this.removeButton.onClick.RemoveAllListeners();
		this.checkIssuesButton.gameObject.SetActive(false);
		this.checkIssuesButton.transform.SetParent(this.toggleButtonsDefaultParent);
		this.checkIssuesButton.onClick.RemoveAllListeners();
	}

	public void BackToLevelsInstalled()
	{
		this.CurrentContentName = LevelImporter.ContentName.LevelsInstalled;
		this.cls.PlayHammerSound("InterfaceSoundsParent", 1f);
	}

	/// <summary>
	/// Only sets flags. Install checks stoppedInstallCoroutine after a download and after each
	/// level, and puts the Stop label and interactable state back when it stops.
	/// </summary>
	public void Stop()
	{
		this.stoppedInstallCoroutine = true;
		RDPackageInstaller.cancelDownload = true;
		this.stopButton.interactable = false;
		this.stopButtonLabel.text = RDString.Get("customLevelSelect.import.stopping");
		this.stopButtonLabel.font = RDString.GetAppropiateFontForString(this.stopButtonLabel.text);
		this.cls.PlayHammerSound("InterfaceSoundsParent", 1f);
	}

	/// <summary>
	/// Opens a file picker at the last-used folder filtered to rdzip and zip, then queues every
	/// picked file that has a valid extension.
	/// </summary>
	public void Browse()
	{
		string title = RDString.Get("customLevelSelect.import.rdzipFiles");
		this.ToggleInsertUrlContainer(false, false, false);
		string[] array = UnityFileDialog.FileBrowser.PickFiles(RDLevelEditor.scnEditor.GetLastUsedFolder(), title, new []{"rdzip", "zip"}, title);
		// A cancelled picker that returns null becomes an empty array, so nothing is queued.
		if (array == null)
		{
			array = Array.Empty<string>();
		}
		List<string> list = new List<string>();
		bool flag = true;
		foreach (string text in array)
		{
			string text2 = Path.GetExtension(Path.GetFileName(text)).Replace(".", "");
			if (flag)
			{
				// Only the first picked file is remembered as the last-used path.
				RDLevelEditor.scnEditor.SaveLastUsedFile(text);
			}
			if (this.ValidExtensions.Contains(text2.ToLowerInvariant()))
			{
				// A "file:" prefix is removed and percent escapes are decoded; for example
				// "file:/a/My%20Level.rdzip" becomes "/a/My Level.rdzip".
				string item = Uri.UnescapeDataString(text.Replace("file:", ""));
				list.Add(item);
			}
			flag = false;
		}
		foreach (string zipPath in list)
		{
			// StartCoroutine runs AddContent up to its first yield straight away, so the rows
			// already exist when the to-install section is narrated below.
			base.StartCoroutine(this.AddContent(zipPath, null));
		}
		this.NarrateContext();
		this.NarrateInfoSection(this.toInstallIS);
	}

	/// <summary>
	/// Queued rows can show the remove button, and that takes priority. Rows that failed to install
	/// can show the check-issues button instead.
	/// </summary>
	public void ShowLevelToggleableButtons(ImportLevel level)
	{
		if (level.canToggleRemoveButton)
		{
			this.cls.CLSPlaySound("sndImportClearButtonHighlight", 1f, "CustomLevelSelect", 1f, 0f);
			this.removeButton.gameObject.SetActive(true);
			// The button becomes a child of the row and its y offset is set to 0 so it lines up
			// with that row.
			this.removeButton.transform.SetParent(level.transform);
			this.removeButtonRect.anchoredPosition = new Vector2(this.removeButtonRect.anchoredPosition.x, 0f);
			this.removeButton.onClick.RemoveAllListeners();
			this.removeButton.onClick.AddListener(delegate
			{
				this.RemoveImportedLevel(level);
				this.cls.CLSPlaySound("sndImportClearButtonClick", 1f, "CustomLevelSelect", 1f, 0f);
			});
			return;
		}
		if (level.canToggleCheckIssuesButton)
		{
			this.cls.CLSPlaySound("sndImportIssuesButtonHighlight", 1f, "CustomLevelSelect", 1f, 0f);
			this.checkIssuesButton.gameObject.SetActive(true);
			this.checkIssuesButton.transform.SetParent(level.transform);
			this.checkIssuesButtonRect.anchoredPosition = new Vector2(this.removeButtonRect.anchoredPosition.x, 0f);
			this.checkIssuesButton.onClick.RemoveAllListeners();
			this.checkIssuesButton.onClick.AddListener(delegate
			{
				this.CheckLevelsIssues(level);
				this.cls.CLSPlaySound("sndImportIssuesButtonClick", 1f, "CustomLevelSelect", 1f, 0f);
			});
		}
	}

	/// <summary>
	/// The remove button is taken off the row before the row is destroyed, because the button is a
	/// child of that row and would be destroyed with it.
	/// </summary>
	public void RemoveImportedLevel(ImportLevel level)
	{
		this.toInstallIS.Remove(level);
		this.removeButton.transform.SetParent(this.toggleButtonsDefaultParent);
		this.removeButton.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(level.gameObject);
		this.UpdateInfoContentHeight();
		// Removing the last row of every section sends the panel back to the draggable start
		// screen.
		if (this.toInstallIS.levels.Count == 0 && this.installedIS.levels.Count == 0 && this.errorsIS.levels.Count == 0)
		{
			this.CurrentContentName = LevelImporter.ContentName.InstallLevelsDraggable;
		}
	}

	/// <summary>
	/// Wrapper so a UI event can start the install coroutine, which it cannot start directly.
	/// </summary>
	public void Install_Public()
	{
		base.StartCoroutine(this.Install());
	}

	/// <summary>
	/// Installs the queued rows one by one, with each step skipped once errorsImportingLevel is set
	/// for that row. Plain zip archives are moved as the folder that holds their .rdlevel file.
	/// Rdzip archives are unzipped, parsed from main.rdlevel, checked for duplicate hashes and
	/// settings errors, then moved.
	/// </summary>
	private IEnumerator Install()
	{
		this.cls.CLSPlaySound("sndImportInstallButtonClick", 1f, "CustomLevelSelect", 1f, 0f);
		this.ToggleInsertUrlContainer(false, true, false);
		this.CurrentContentName = LevelImporter.ContentName.Installing;
		// A snapshot copy is used for the loop, because rows are removed from toInstallIS during
		// the loop and enumerating the live list would fail.
		this.levelsToInstall = new List<ImportLevel>(this.toInstallIS.levels);
		this.stoppedInstallCoroutine = false;
		Narration.Say(RDString.Get("customLevelSelect.import.installingLevels").Replace("[number]", this.levelsToInstall.Count.ToString()), NarrationCategory.Notification, false, Array.Empty<NarrationActionName>());
		this.CanToggleClearButton = false;
		foreach (ImportLevel importLevel in this.levelsToInstall)
		{
			importLevel.canToggleRemoveButton = false;
		}
		// Waits one frame so the Installing screen and disabled buttons appear before the heavy
		// work starts.
		yield return null;
		using (List<ImportLevel>.Enumerator enumerator = this.levelsToInstall.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ImportLevel level = enumerator.Current;
				bool shouldDeleteFile = false;
				// The error flag is reset for each row; AddLevelToErrorSection is the only place
				// that sets it again.
				this.errorsImportingLevel = false;
				level.progressImage.SetActive(true);
				if (level.isUrl)
				{
					string filename = string.Empty;
					bool alreadyDownloadedFile = false;
					level.progressText.SetActive(true);
					// The callback provides the file name and, when a default file path comes
					// back, an already-downloaded copy; the row then points at that copy and the
					// download is skipped.
					yield return RDPackageInstaller.GetFileNameFromUrl(level.path, delegate(string _filename, string _defaultFilePath)
					{
						filename = _filename;
						if (!string.IsNullOrEmpty(_defaultFilePath))
						{
							alreadyDownloadedFile = true;
							level.path = _defaultFilePath;
						}
					});
					if (!alreadyDownloadedFile)
					{
						// The name is cleaned of illegal characters and replaced by a random name
						// if nothing is left. It is then made unique inside the temp folder so
						// existing files are not overwritten.
						filename = this.MakeValidFileName(filename ?? string.Empty);
						if (string.IsNullOrEmpty(filename))
						{
							filename = Path.GetRandomFileName();
						}
						string resultFilePath = Path.Combine(LevelValidation.TempLevelsFolder, filename);
						resultFilePath = RDUtils.GetAvailableFilename(resultFilePath, Path.GetExtension(resultFilePath));
						yield return RDPackageInstaller.DownloadPackage(level.path, resultFilePath, level.progress);
						// Stopping mid-download resets this row's progress display and the Stop
						// button and leaves the loop before this row is removed, so it and the
						// remaining rows stay queued.
						if (this.stoppedInstallCoroutine)
						{
							level.isUrl = true;
							level.progressText.SetActive(false);
							level.progress.text = "0%";
							level.progressImage.SetActive(false);
							this.stopButton.interactable = true;
							this.stopButtonLabel.text = RDString.Get("customLevelSelect.import.stop");
							this.stopButtonLabel.font = RDString.GetAppropiateFontForString(this.stopButtonLabel.text);
							break;
						}
						if (RDPackageInstaller.anyErrors)
						{
							this.AddLevelToErrorSection(level, RDPackageInstaller.errorMessage);
						}
						else
						{
							level.path = resultFilePath;
						}
					}
					level.progressText.SetActive(false);
				}
				// The existence check covers local rows; URL rows rely on the download error check
				// above.
				if (!RDFile.Exists(level.path) && !level.isUrl)
				{
					RDBaseDllDummy.printesw("The file no longer exists at path: " + level.path);
					this.AddLevelToErrorSection(level, RDString.Get("customLevelSelect.import.levelPackageNotFound"));
				}
				if (!this.errorsImportingLevel)
				{
					RDPackageInstaller.CheckFileIsZip(level.path);
					if (RDPackageInstaller.anyErrors)
					{
						this.AddLevelToErrorSection(level, RDPackageInstaller.errorMessage);
					}
				}
				bool isRDzipFile = false;
				string unzippedFolderPath = LevelValidation.TempLevelsFolder;
				if (!this.errorsImportingLevel)
				{
					try
					{
						// Archives unzip into a temp folder named after the file, made unique. For
						// example "/x/Song.rdzip" unzips into TempLevelsFolder/Song or the next
						// free variant of that name.
						unzippedFolderPath = Path.Combine(unzippedFolderPath, Path.GetFileNameWithoutExtension(level.path));
						unzippedFolderPath = RDUtils.GetAvailableDirectoryName(unzippedFolderPath);
						ZipUtils.Unzip(level.path, unzippedFolderPath);
						if (level.isUrl)
						{
							// Downloaded archives are deleted after unzipping; the attributes are
							// reset first so read-only files can be deleted too.
							File.SetAttributes(level.path, FileAttributes.Normal);
							File.Delete(level.path);
						}
						// For rdzip rows the path now points at the unzipped folder. For plain zip
						// rows it still points at the archive, and the temp folder is used only
						// through unzippedFolderPath.
						isRDzipFile = (Path.GetExtension(level.path).Replace(".", string.Empty).ToLowerInvariant() == "rdzip");
						if (isRDzipFile)
						{
							level.path = unzippedFolderPath;
						}
					}
					catch (Exception ex)
					{
						Debug.LogError("1: " + ex.Message);
						this.AddLevelToErrorSection(level, RDString.Get("customLevelSelect.import.unzippingError").Replace("[error]", ex.Message));
					}
				}
				string rdLevelPath = string.Empty;
				if (!this.errorsImportingLevel)
				{
					rdLevelPath = RDPackageInstaller.FindRDLevel(unzippedFolderPath);
					if (RDPackageInstaller.anyErrors)
					{
						this.AddLevelToErrorSection(level, RDPackageInstaller.errorMessage);
					}
				}
				// Plain zip branch: the folder that contains the found .rdlevel is moved into the
				// custom levels folder. The row is labelled "folder - file" with its original info
				// in brackets, such as "Pack - song\n(Pack.zip)".
				if (!this.errorsImportingLevel && !isRDzipFile)
				{
					string sourceLevelPath = Path.GetDirectoryName(rdLevelPath);
					level.path = RDPackageInstaller.MoveRDLevelFolder(sourceLevelPath, LevelValidation.CustomLevelsPath);
					if (RDPackageInstaller.anyErrors)
					{
						this.AddLevelToErrorSection(level, RDPackageInstaller.errorMessage);
					}
					else
					{
						string str = new DirectoryInfo(sourceLevelPath).Name;
						string text = str + " - " + Path.GetFileNameWithoutExtension(rdLevelPath) + "\n(" + level.infoText.text + ")";
						// Index plus one puts the row directly after the installed section's
						// header.
						int sibling = this.installedIS.transform.GetSiblingIndex() + 1;
						this.installedIS.Add(level, text, sibling, false);
						this.cls.CLSPlaySound("sndImportInstallSuccess", 1f, "CustomLevelSelect", 1f, 0f);
					}
				}
				// For plain zip rows rdlevelData stays null here, and the level file is parsed
				// later in the caching step.
				CustomLevelData customLevelData = new CustomLevelData();
				RDLevelEditor.RDLevelData rdlevelData = null;
				// The non-short-circuit & evaluates both sides, which has no effect here because
				// both operands are plain booleans.
				if (!this.errorsImportingLevel & isRDzipFile)
				{
					string path = Path.Combine(level.path, "main.rdlevel");
					Dictionary<string, object> rootDict = new Dictionary<string, object>();
					string mainDesErrorString = string.Empty;
					if (RDFile.Exists(path))
					{
						try
						{
							rootDict = (Json.Deserialize(RDFile.ReadAllText(path, null)) as Dictionary<string, object>);
							// A parsed root with one entry or none counts as an empty main file.
							if (rootDict != null && rootDict.Count > 1)
							{
								customLevelData = new CustomLevelData(false);
								rdlevelData = new RDLevelEditor.RDLevelData(rootDict, true, false, false);
								customLevelData.settings = rdlevelData.settings;
							}
							else
							{
								Debug.LogError("2: rootDict null or empty:  " + path);
								mainDesErrorString = RDString.Get("customLevelSelect.import.mainFileEmptyError");
							}
						}
						catch (Exception ex2)
						{
							Debug.LogError(string.Concat(new string[]
							{
								"3: Error desearializing json: ",
								path,
								"\nException: ",
								ex2.Message
							}));
							mainDesErrorString = RDString.Get("customLevelSelect.import.mainFileCorruptError") + " " + ex2.Message;
						}
					}
					else
					{
						Debug.LogError("4: The main.rdlevel file was not found at path:  " + path);
						mainDesErrorString = RDString.Get("customLevelSelect.import.mainFileNotFoundError");
					}
					if (!string.IsNullOrEmpty(mainDesErrorString))
					{
						this.AddLevelToErrorSection(level, mainDesErrorString);
						// Failures after unzipping mark the unzipped folder for deletion at the
						// end of this row.
						shouldDeleteFile = true;
					}
				}
				if (!this.errorsImportingLevel & isRDzipFile)
				{
					level.customLevel = customLevelData;
					level.settings = customLevelData.settings;
					// A hash that matches any level already loaded is rejected as a duplicate.
					if (this.cls.levelsData.Find((CustomLevelData levelData) => levelData.Hash == level.customLevel.Hash) != null)
					{
						RDBaseDllDummy.printesw("Found same hash :  " + level.path);
						this.AddLevelToErrorSection(level, RDString.Get("customLevelSelect.import.sameHashError"));
						shouldDeleteFile = true;
					}
				}
				if (!this.errorsImportingLevel & isRDzipFile)
				{
					// errorsName is narrowed to the errors the container checks for, and the
					// Issues screen later lists these.
					level.errorsName = LevelValidation.GetLevelSettingsErrors(level.path, level.settings);
					if (!LevelValidation.CheckLevelForErrors(this.levelErrorContainer.GetErrorsToCheck(), level.errorsName))
					{
						level.errorsName = LevelValidation.GetSharedErrors(this.levelErrorContainer.GetErrorsToCheck(), level.errorsName);
						RDBaseDllDummy.printesw("Has settings errors - " + level.path);
						this.AddLevelToErrorSection(level, RDString.Get("customLevelSelect.import.checkErrors"));
						shouldDeleteFile = true;
					}
					this.toInstallIS.Remove(level);
				}
				if (!this.errorsImportingLevel & isRDzipFile)
				{
					try
					{
						level.path = RDPackageInstaller.MoveRDLevelFolder(level.path, LevelValidation.CustomLevelsPath);
						string text2 = level.settings.levelName + "\n(" + level.infoText.text + ")";
						int sibling2 = this.installedIS.transform.GetSiblingIndex() + 1;
						this.installedIS.Add(level, text2, sibling2, false);
						this.cls.CLSPlaySound("sndImportInstallSuccess", 1f, "CustomLevelSelect", 1f, 0f);
						// For this hash, a stored rank of -2 is replaced with -3 before the level
						// is added.
						if (Persistence.GetCustomLevelRank(level.customLevel.Hash, 1f) == -2)
						{
							Persistence.SetCustomLevelRank(level.customLevel.Hash, (Rank)(-3), 1f);
						}
					}
					catch (Exception ex3)
					{
						Debug.LogError(string.Concat(new string[]
						{
							"5: from ",
							level.path,
							" to ",
							LevelValidation.CustomLevelsPath,
							". ",
							ex3.Message
						}));
						this.AddLevelToErrorSection(level, RDString.Get("customLevelSelect.import.movingToCLSPathError") + " " + ex3.Message);
						shouldDeleteFile = true;
					}
				}
				if (!this.errorsImportingLevel)
				{
					// Every row that gets here is added to the loaded levels, whether it came from
					// a zip or an rdzip.
					this.cls.levelsData.Add(level.customLevel);
					string fileName = Path.GetFileName(rdLevelPath);
					// The level file is found again inside its new folder, using the file name
					// FindRDLevel returned.
					string path2 = Path.Combine(level.path, fileName);
					string mainDesErrorString2 = string.Empty;
					if (rdlevelData == null)
					{
						try
						{
							Dictionary<string, object> rootDict2 = Json.Deserialize(RDFile.ReadAllText(path2, null)) as Dictionary<string, object>;
							if (rootDict2 != null && rootDict2.Count > 1)
							{
								rdlevelData = new RDLevelEditor.RDLevelData(rootDict2, true, false, false);
							}
							else
							{
								Debug.LogError("7: rootDict null or empty:  " + path2);
								mainDesErrorString2 = RDString.Get("customLevelSelect.import.mainFileEmptyError");
							}
						}
						catch (Exception ex4)
						{
							Debug.LogError(string.Concat(new string[]
							{
								"8: Error desearializing json: ",
								path2,
								"\nException: ",
								ex4.Message
							}));
							mainDesErrorString2 = RDString.Get("customLevelSelect.import.mainFileCorruptError") + " " + ex4.Message;
						}
					}
					if (!string.IsNullOrEmpty(mainDesErrorString2))
					{
						this.AddLevelToErrorSection(level, mainDesErrorString2);
						shouldDeleteFile = true;
					}
					else if (rdlevelData != null)
					{
						// The cache entry stores the first song file, the BPM of the preview song,
						// the file's UTC write time and the relative level path, under "Local/"
						// plus the folder name.
						RDLevelEditor.RDLevelSettings settingsToCache = rdlevelData.settings;
						settingsToCache.firstSongFileName = rdlevelData.GetFirstSongFileName();
						string songName = level.settings.previewSongName;
						settingsToCache.bpm = rdlevelData.GetSongBPM(songName);
						settingsToCache.lastModifiedTime = new FileInfo(path2).LastWriteTimeUtc.ToString();
						settingsToCache.mainRDLevelRelativePath = Path.GetFileName(rdLevelPath);
						string name = new DirectoryInfo(level.path).Name;
						DesktopLevelLoader.AddOrUpdateLevelCache("Local/" + name, settingsToCache);
					}
				}
				if (shouldDeleteFile)
				{
					try
					{
						Debug.Log("Deleting level path " + level.path);
						// Deletes the unzipped folder of a rejected rdzip. A failure here is only
						// logged and does not stop the loop.
						Directory.Delete(level.path, true);
						Debug.Log("Deleted level path successfully");
					}
					catch (Exception ex5)
					{
						Debug.LogError("9: IOException: " + ex5.Message);
					}
				}
				level.progressImage.SetActive(false);
				this.toInstallIS.Remove(level);
				// Waits one frame between rows so the UI can update; the stop flag is checked
				// after every finished row.
				yield return null;
				if (this.stoppedInstallCoroutine)
				{
					this.stopButton.interactable = true;
					this.stopButtonLabel.text = RDString.Get("customLevelSelect.import.stop");
					this.stopButtonLabel.font = RDString.GetAppropiateFontForString(this.stopButtonLabel.text);
					break;
				}
				this.UpdateInfoContentHeight();
			}
		}
		// Runs after both a finished loop and a stop: it saves the level cache and deletes the
		// whole temp folder, including any leftovers.
		DesktopLevelLoader.SaveCacheLevelsDict();
		try
		{
			Directory.Delete(LevelValidation.TempLevelsFolder, true);
		}
		catch (Exception ex6)
		{
			Debug.LogError("10: IOException: " + ex6.Message);
		}
		this.CanToggleClearButton = true;
		// Rows left queued after a stop become removable again.
		foreach (ImportLevel importLevel2 in this.toInstallIS.levels)
		{
			importLevel2.canToggleRemoveButton = true;
		}
		this.CurrentContentName = LevelImporter.ContentName.LevelsInstalled;
		// Waits one frame so the Levels Installed layout is rebuilt before the scroll position is
		// reset.
		yield return null;
		this.infoContentVerticalScrollBar.value = 1f;
		this.cls.CLSPlaySound("sndImportInstallFinish", 1f, "CustomLevelSelect", 1f, 0f);
		this.NarrateInfoSection(this.errorsIS);
		this.NarrateInfoSection(this.installedIS);
		Narration.Say(RDString.Get("narration.pressEnterToConfirm"), NarrationCategory.Instruction, false, Array.Empty<NarrationActionName>());
		yield break;
	}

	/// <summary>
	/// Marks the row as failed for the rest of its pipeline and lets it show the check-issues
	/// button. The error line is appended to its text and the row is moved under the errors header.
	/// </summary>
	private void AddLevelToErrorSection(ImportLevel level, string subtitleToken)
	{
		level.canToggleCheckIssuesButton = true;
		this.errorsImportingLevel = true;
		string text = level.infoText.text;
		// Saves the already-localized message so the Issues screen can show it when there are no
		// settings errors to list.
		level.errorToken = subtitleToken;
		if (!string.IsNullOrEmpty(subtitleToken))
		{
			text = text + "\n<color=#FF0404>" + subtitleToken + "</color>";
		}
		int sibling = this.errorsIS.transform.GetSiblingIndex() + 1;
		this.errorsIS.Add(level, text, sibling, true);
		this.cls.CLSPlaySound("sndImportInstallError", 1f, "CustomLevelSelect", 1f, 0f);
		Narration.Say(RDUtils.RemoveRichTextColorTags(level.infoText.text), NarrationCategory.Notification, false, Array.Empty<NarrationActionName>());
	}

	/// <summary>
	/// Empties all sections and returns to the draggable start screen.
	/// </summary>
	public void StartOver()
	{
		this.errorsIS.Clear();
		this.installedIS.Clear();
		this.toInstallIS.Clear();
		this.CurrentContentName = LevelImporter.ContentName.InstallLevelsDraggable;
		this.cls.PlayHammerSound("InterfaceSoundsParent", 1f);
		this.NarrateContext();
	}

	/// <summary>
	/// Fills the Issues screen for one failed row. If there are no settings errors, it shows the
	/// saved error message; otherwise it lists each matching showable error under its setting name.
	/// </summary>
	public void CheckLevelsIssues(ImportLevel level)
	{
		this.CurrentContentName = LevelImporter.ContentName.Issues;
		this.issuesLevelText.text = level.infoText.text;
		this.issuesLevelText.font = RDString.GetAppropiateFontForString(this.issuesLevelText.text);
		this.issuesErrorText.text = RDString.Get("customLevelSelect.import.issuesWithLevel");
		if (level.errorsName == null || level.errorsName.Count <= 0)
		{
			this.issuesErrorText.text = this.issuesErrorText.text + "\n - " + level.errorToken;
			this.issuesErrorText.font = RDString.GetAppropiateFontForString(this.issuesErrorText.text);
			return;
		}
		// The return value is ignored here; only the container's state after the check is used.
		LevelValidation.CheckLevelForErrors(this.levelErrorContainer.GetErrorsToCheck(), level.errorsName);
		foreach (SettingErrorLocalization settingErrorLocalization in this.levelErrorContainer.showableErrors)
		{
			foreach (SettingCondition settingCondition in settingErrorLocalization.errors)
			{
				if (level.errorsName.Contains(settingCondition.name))
				{
					string notFountFileName = string.Empty;
					// File-not-found errors are given the missing file name from the row's
					// settings so the message can include it.
					if (settingCondition.type == LevelErrorType.FileNotFound)
					{
						if (settingCondition.name == LevelErrorName.PreviewImageFileNotFound)
						{
							notFountFileName = level.settings.previewImageName;
						}
						else if (settingCondition.name == LevelErrorName.SyringeIconFileNotFound)
						{
							notFountFileName = level.settings.syringeIconName;
						}
						else if (settingCondition.name == LevelErrorName.PreviewSongFileNotFound)
						{
							notFountFileName = level.settings.previewSongName;
						}
					}
					// Each entry adds a line in the form "\n - <setting name>: <message>".
					this.issuesErrorText.text = this.issuesErrorText.text + "\n - " + RDString.Get(settingErrorLocalization.settingNameToken) + ": " + settingCondition.GetLocalized(notFountFileName);
				}
			}
		}
		this.issuesErrorText.font = RDString.GetAppropiateFontForString(this.issuesErrorText.text);
	}

	public void ToggleInsertUrlContainer_Public(bool show)
	{
		this.ToggleInsertUrlContainer(show, true, true);
	}

	/// <summary>
	/// Shows or hides the URL box, switches the F shortcut off while it is open, clears the field
	/// on open, and hides the parts of the screen the box covers.
	/// </summary>
	public void ToggleInsertUrlContainer(bool show, bool select = true, bool playSound = false)
	{
		this.cls.infoPanel.UpdateShortcutsRow(this.shortcuts.ToArray());
		this.insertURlContainer.SetActive(show);
		if (playSound)
		{
			if (show)
			{
				this.cls.CLSPlaySound("sndImportMainButtonClick", 1f, "CustomLevelSelect", 1f, 0f);
				LevelImporter.NarrateURLInput();
			}
			else
			{
				this.cls.PlayHammerSound("InterfaceSoundsParent", 1f);
				this.NarrateContext();
			}
		}
		if (show)
		{
			if (select)
			{
				this.Select(this.urlInput);
			}
			this.urlInput.text = string.Empty;
			// F is removed from the shortcut list while typing so the row doesn't advertise
			// fullscreen; it comes back when the box closes.
			if (this.shortcuts.IndexOf(KeyCode.F) != -1)
			{
				this.shortcuts.Remove(KeyCode.F);
			}
		}
		else if (this.shortcuts.IndexOf(KeyCode.F) == -1)
		{
			this.shortcuts.Add(KeyCode.F);
		}
		if (this.CurrentContentName == LevelImporter.ContentName.InstallLevelsDraggable)
		{
			// On the draggable screen the box replaces the draggable container; on other screens
			// it replaces the scroll view and three top buttons.
			this.draggableContainer.SetActive(!show);
			if (select)
			{
				this.Select(this.addFromUrlButton);
				return;
			}
		}
		else
		{
			this.infoScrollViewContainer.SetActive(!show);
			this.insertUrl.gameObject.SetActive(!show);
			this.browseButton.gameObject.SetActive(!show);
			this.installButton.gameObject.SetActive(!show);
			if (select)
			{
				// Counts active top buttons to recompute CurrentTopButtonIndex for the URL button.
				int num = 0;
				for (int i = 0; i < this.topButtons.Length; i++)
				{
					if (this.topButtons[i].gameObject.activeSelf)
					{
						if (this.topButtons[num] == this.insertUrl)
						{
							this.CurrentTopButtonIndex = num;
							return;
						}
						num++;
					}
				}
			}
		}
	}

	private static void NarrateURLInput()
	{
		Narration.Say(RDString.Get("editor.PublishLevel.addURLInstructions"), NarrationCategory.Navigation, -1, -1, ElementType.Inputfield, null, null, false, new[]
		{
			NarrationActionName.ToConfirmMultiline,
			NarrationActionName.ToCancelEscape
		});
	}

	/// <summary>
	/// Handles each non-empty line of the field as its own URL. Invalid lines show an error dialog,
	/// and valid lines are queued as download rows.
	/// </summary>
	public void ValidateUrl()
	{
		foreach (string text in this.urlInput.text.Split(new string[]
		{
			"\n"
		}, StringSplitOptions.RemoveEmptyEntries))
		{
			Uri uri;
            // Lines that are not absolute URIs open a dialog that blocks input until it is hidden,
            // then focus and narration go back to the field. Each invalid line replaces the
            // previous hide handler.
            if (!Uri.TryCreate(text, UriKind.Absolute, out uri))
            {
                RDBaseDllDummy.printesw("Couldn't create a valid absolute url from " + text);
                this.cls.CanReceiveInput = false;
                this.cls.dialog.onHideComplete = delegate (RDDialog _)
                {
                    this.cls.CanReceiveInput = true;
                    this.Select(this.urlInput);
                    LevelImporter.NarrateURLInput();
                };
                this.cls.dialog.Show(RDString.Get("customLevelSelect.import.addFromURLError"), new string[]
                {
                    RDString.Get("editor.PublishLevel.dialogOK")
                }, delegate (int option)
                {
                    this.cls.dialog.Hide(null);
                });
            }
            else
            {
                // The file name comes from the URI's local path, so "/files/a.rdzip" gives
                // "a.rdzip" and the extension "rdzip".
                string text2 = Path.GetFileName(uri.LocalPath);
                string text3 = Path.GetExtension(text2).Replace(".", string.Empty).ToLowerInvariant();
                if (string.IsNullOrEmpty(text3))
                {
                    RDBaseDllDummy.printesw("The file name " + text2 + " has no extension");
                    // Without an extension the full URL text is used as the display name; an
                    // unknown extension is only logged, and the line is still queued.
                    text2 = text;
                }
                else if (!this.ValidExtensions.Contains(text3))
                {
                    RDBaseDllDummy.printesw("The extension " + text3 + " is not a valid one");
                }
                this.ToggleInsertUrlContainer(false, true, false);
                // Passing a non-null filename is what marks the row as a URL in AddContent.
                base.StartCoroutine(this.AddContent(text, text2));
                this.NarrateContext();
                this.NarrateInfoSection(this.toInstallIS);
            }
        }
		this.urlInput.text = string.Empty;
	}

    /// <summary>
    /// Adds one row unless the same path is already queued, switches to the list screen, then
    /// scrolls once the layout has updated a frame later.
    /// </summary>
    private IEnumerator AddContent(string zipPath, string filename = null)
	{
		if (this.toInstallIS.levels.FindAll((ImportLevel level) => level.path == zipPath).Count == 0)
		{
			ImportLevel import = UnityEngine.Object.Instantiate<GameObject>(this.importLevelPrefab, this.infoScrollViewContent).GetComponent<ImportLevel>();
			string text = Uri.UnescapeDataString(zipPath.Replace("file:", ""));
			import.path = text;
			// A null filename means a local file named after its path; any other value marks the
			// row as a URL and is shown as-is.
			if (string.IsNullOrEmpty(filename))
			{
				filename = Path.GetFileName(text);
			}
			else
			{
				import.isUrl = true;
			}
			// The row is registered right after the to-install header and then moved to the end of
			// the scroll content.
			this.toInstallIS.Add(import, filename, this.toInstallIS.transform.GetSiblingIndex() + 1, false);
			import.transform.SetAsLastSibling();
			this.CurrentContentName = LevelImporter.ContentName.InstallLevelsList;
		}
		this.UpdateInfoContentHeight();
		yield return null;
		this.infoContentVerticalScrollBar.value = 1f;
		yield break;
	}

	/// <summary>
	/// Removes runs of illegal file-name characters and any trailing dots. For example
	/// "my/level.rdzip.." becomes "mylevel.rdzip", since "/" is illegal on every platform.
	/// </summary>
	private string MakeValidFileName(string name)
	{
		string arg = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
		string pattern = string.Format("([{0}]*\\.+$)|([{0}]+)", arg);
		return Regex.Replace(name, pattern, string.Empty);
	}

	/// <summary>
	/// Sets the content height to 18 units per active child. Five children with one inactive give 4
	/// × 18 = 72.
	/// </summary>
	private void UpdateInfoContentHeight()
	{
		int num = this.infoScrollViewContent.childCount;
		foreach (object child in this.infoScrollViewContent)
		{
			if (!((RectTransform)child).gameObject.activeSelf)
			{
				num--;
			}
		}
		this.infoScrollViewContent.sizeDelta = new Vector2(this.infoScrollViewContent.sizeDelta.x, (float)num * 18f);
	}

	/// <summary>
	/// Narrates the screen title with a list type and position. Screens not covered by the switch
	/// use no type and index -1.
	/// </summary>
	private void NarrateContext()
	{
		ElementType elementType = ElementType.None;
		int index = -1;
		switch (this.CurrentContentName)
		{
		case LevelImporter.ContentName.InstallLevelsDraggable:
			elementType = ElementType.VerticalList;
			index = 2;
			break;
		case LevelImporter.ContentName.InstallLevelsList:
			elementType = ElementType.HorizontalList;
			index = 3;
			break;
		case LevelImporter.ContentName.LevelsInstalled:
			elementType = ElementType.HorizontalList;
			index = 1;
			break;
		}
		Narration.Set(this.contentTitleText.text, elementType, index);
		this.NarrateItem(-1);
	}

	private void NarrateInfoSection(LevelImporterInfoSection liis)
	{
		if (liis.levels.Count > 0)
		{
			Narration.Say(liis.titleText.text, NarrationCategory.Notification, false, Array.Empty<NarrationActionName>());
		}
	}

	/// <summary>
	/// Reads the first Text under the selected object. Without one, it borrows the label of the
	/// matching draggable-screen button when the current top button is browse or insert-URL.
	/// </summary>
	private void NarrateItem(int currentIndex = -1)
	{
		if (this.es.currentSelectedGameObject == null)
		{
			return;
		}
		string text = string.Empty;
		if (this.es.currentSelectedGameObject.GetComponentInChildren<Text>() != null)
		{
			text = this.es.currentSelectedGameObject.GetComponentInChildren<Text>().text;
		}
		else if (this.topButtons.Length != 0)
		{
			if (this.CurrentTopButton == this.browseButton)
			{
				text = this.draggableBrowseButton.GetComponentInChildren<Text>().text;
			}
			if (this.CurrentTopButton == this.insertUrl)
			{
				text = this.addFromUrlButton.GetComponentInChildren<Text>().text;
			}
		}
		Narration.Say(text, NarrationCategory.Navigation, currentIndex, -10, ElementType.Button, null, null, false, new[]
		{
			NarrationActionName.ToSelect,
			NarrationActionName.ToNavigateVertical
		});
	}

	/// <summary>
	/// Always the current event system, which is separate from the eventSystem field used for hover
	/// raycasts.
	/// </summary>
	private EventSystem es
	{
		get
		{
			return EventSystem.current;
		}
	}

	/// <summary>
	/// A new index that matches no active button is undone and plays the border sound. With 3
	/// active buttons, stepping from 2 to 3 (or from 0 to -1) restores the old index. The resulting
	/// button is always selected again.
	/// </summary>
	private int CurrentTopButtonIndex
	{
		get
		{
			return this._currentTopButtonIndex;
		}
		set
		{
			int num = this._currentTopButtonIndex;
			this._currentTopButtonIndex = value;
			bool flag = false;
			if (this.CurrentTopButton == null)
			{
				this._currentTopButtonIndex = num;
				this.cls.CLSPlaySound("sndPagerCursorBorder", 1f, "CustomLevelSelect", 1f, 0f);
				flag = true;
			}
			this.Select(this.CurrentTopButton);
			if (this.didCurrentTopButtonIndexChangeByUserInput && !flag)
			{
				if (this.CurrentTopButton == this.browseButton)
				{
					this.cls.CLSPlaySound("sndImportMainButtonHighlight", 1f, "CustomLevelSelect", RDUtils.PitchSemitonesToPercent(2f), 0f);
					this.NarrateItem(1);
				}
				else if (this.CurrentTopButton == this.insertUrl)
				{
					this.cls.CLSPlaySound("sndImportMainButtonHighlight", 1f, "CustomLevelSelect", RDUtils.PitchSemitonesToPercent(-2f), 0f);
					this.NarrateItem(2);
				}
				else if (this.CurrentTopButton == this.installButton)
				{
					this.cls.CLSPlaySound("sndImportInstallButtonHighlight", 1f, "CustomLevelSelect", 1f, 0f);
					this.NarrateItem(3);
				}
			}
			// The user-input flag is always cleared, so setting the index from code, as in
			// CurrentContentName, stays silent.
			this.didCurrentTopButtonIndexChangeByUserInput = false;
		}
	}

	/// <summary>
	/// Returns the Nth active button in topButtons order, counting only active ones, or null when N
	/// is out of range.
	/// </summary>
	private Button CurrentTopButton
	{
		get
		{
			int num = 0;
			for (int i = 0; i < this.topButtons.Length; i++)
			{
				if (this.topButtons[i].gameObject.activeSelf)
				{
					if (num == this.CurrentTopButtonIndex)
					{
						return this.topButtons[i];
					}
					num++;
				}
			}
			return null;
		}
	}

	public bool CanDragAndDrop
	{
		get
		{
			return this.dragAndDrop.activeSelf;
		}
		set
		{
			this.dragAndDrop.SetActive(value);
		}
	}

	/// <summary>
	/// Turning this off also hides all hover buttons at once, so none stay attached during an
	/// install.
	/// </summary>
	private bool CanToggleClearButton
	{
		get
		{
			return this._canToggleClearButton;
		}
		set
		{
			this._canToggleClearButton = value;
			if (!this._canToggleClearButton)
			{
				this.HideToggleableButtons();
			}
		}
	}

	/// <summary>
	/// Rebuilds the screen: sets the title, decides which containers and top buttons show, adds or
	/// removes the Escape shortcut to match the close button, and selects the first active top
	/// button.
	/// </summary>
	public LevelImporter.ContentName CurrentContentName
	{
		get
		{
			return this._currentContentName;
		}
		set
		{
			this._currentContentName = value;
			// The flags drive the buttons set active below, in order: stop, close, browse,
			// install, start over, back to installed and insert URL. active drives the add label.
			bool flag = false;
			bool flag2 = true;
			bool flag3 = false;
			bool flag4 = false;
			bool flag5 = false;
			bool flag6 = false;
			bool flag7 = false;
			bool active = false;
			this.CanDragAndDrop = false;
			this.infoScrollView.gameObject.SetActive(true);
			this.draggableContainer.SetActive(false);
			this.issuesContainer.SetActive(false);
			this.options.SetActive(true);
			if (this._currentContentName == LevelImporter.ContentName.InstallLevelsDraggable)
			{
				this.contentTitleText.text = RDString.Get("customLevelSelect.import.installLevels");
				// The start screen shows the draggable container with its own browse and
				// add-from-URL buttons and hides the whole top options bar.
				flag7 = (flag3 = true);
				this.infoScrollView.gameObject.SetActive(false);
				this.draggableContainer.SetActive(true);
				this.CanDragAndDrop = true;
				this.instructions_Draggable.gameObject.SetActive(this.CanDragAndDrop);
				this.instructions_NonDraggable.gameObject.SetActive(!this.CanDragAndDrop);
				this.options.SetActive(false);
			}
			else if (this._currentContentName == LevelImporter.ContentName.InstallLevelsList)
			{
				this.contentTitleText.text = RDString.Get("customLevelSelect.import.installLevels");
				bool flag8 = true;
				active = flag8;
				flag3 = flag8;
				flag7 = flag8;
				this.CanDragAndDrop = true;
				// Install appears only when rows are queued; this also applies on Levels
				// Installed, where rows left by a stop can still be installed.
				if (this.toInstallIS.levels.Count > 0)
				{
					this.toInstallIS.gameObject.SetActive(true);
					flag4 = true;
				}
				if (this.insertURlContainer.activeSelf)
				{
					this.ToggleInsertUrlContainer(false, true, false);
				}
			}
			else if (this._currentContentName == LevelImporter.ContentName.Installing)
			{
				this.contentTitleText.text = RDString.Get("customLevelSelect.import.installing");
				flag = true;
				// Installing shows only Stop; hiding Close also makes Update ignore cancel until
				// the install finishes.
				flag2 = false;
			}
			else if (this._currentContentName == LevelImporter.ContentName.LevelsInstalled)
			{
				this.contentTitleText.text = RDString.Get("customLevelSelect.import.levelsInstalled");
				flag5 = true;
				if (this.toInstallIS.levels.Count > 0)
				{
					flag4 = true;
				}
			}
			else if (this._currentContentName == LevelImporter.ContentName.Issues)
			{
				this.contentTitleText.text = RDString.Get("customLevelSelect.import.issues");
				flag6 = true;
				this.infoScrollView.gameObject.SetActive(false);
				this.issuesContainer.SetActive(true);
			}
			this.contentTitleText.font = RDString.GetAppropiateFontForString(this.contentTitleText.text);
			this.insertUrl.gameObject.SetActive(flag7);
			this.browseButton.gameObject.SetActive(flag3);
			this.stopButton.gameObject.SetActive(flag);
			this.closeButton.gameObject.SetActive(flag2);
			this.installButton.gameObject.SetActive(flag4);
			this.startOverButton.gameObject.SetActive(flag5);
			this.backToLevelsInstalledButton.gameObject.SetActive(flag6);
			this.addLabel.gameObject.SetActive(active);
			if (flag2)
			{
				if (this.shortcuts.IndexOf(KeyCode.Escape) == -1)
				{
					this.shortcuts.Add(KeyCode.Escape);
				}
			}
			else if (this.shortcuts.IndexOf(KeyCode.Escape) != -1)
			{
				this.shortcuts.Remove(KeyCode.Escape);
			}
			this.cls.infoPanel.UpdateShortcutsRow(this.shortcuts.ToArray());
			// Resets selection to the first active top button each time the screen changes.
			this.CurrentTopButtonIndex = 0;
		}
	}

    [Header("Top Panel Buttons")]
	public GameObject options;

    public Text addLabel;

    public Button closeButton;

    public Button insertUrl;

    public Button browseButton;

    public Button stopButton;

    public Text stopButtonLabel;

    public Button installButton;

    public Button startOverButton;

    public Button backToLevelsInstalledButton;
    [Header("Content Info Buttons")]
    public Transform toggleButtonsDefaultParent;

    public Button removeButton;

    public Button checkIssuesButton;

    public Button clearButton;

    public EventSystem eventSystem;
    [Header("Info Scroll View Content")]
    public ScrollRect infoScrollView;

    public LevelImporterInfoSection errorsIS;

    public LevelImporterInfoSection installedIS;

    public LevelImporterInfoSection toInstallIS;

    public Scrollbar infoContentVerticalScrollBar;
    [Header("Insert URL")]
    public GameObject insertURlContainer;

    public GameObject infoScrollViewContainer;

    public InputField urlInput;

    public RectTransform screenContainer;

    public RectTransform closeArrow;

    public Image fadeBackground;

    public GameObject dragAndDrop;

    public Text contentTitleText;

    public GameObject issuesContainer;

    public Text issuesLevelText;

    public Text issuesErrorText;

    public GameObject importLevelPrefab;

    public LevelErrorContainer levelErrorContainer;
    [Header("Draggable Content")]
    public GameObject draggableContainer;

    public GameObject instructions_Draggable;

    public GameObject instructions_NonDraggable;

    public Button draggableBrowseButton;

    public Button addFromUrlButton;

    public Button addButton;

    private bool _showing;

    private LevelImporter.ContentName _currentContentName;

    private int _currentTopButtonIndex;

    private bool _canToggleClearButton;

    private RectTransform removeButtonRect;

    private RectTransform checkIssuesButtonRect;

    private RectTransform infoScrollViewContent;

    /// <summary>
    /// Keys shown in the shortcut row; F and Escape are added and removed as the URL box and close
    /// button change.
    /// </summary>
    private List<KeyCode> shortcuts = new List<KeyCode>
    {
        KeyCode.Tab,
        KeyCode.Escape,
        KeyCode.F
    };

    /// <summary>
    /// Set by Stop and read by Install; Install clears it when a new install starts.
    /// </summary>
    private bool stoppedInstallCoroutine;

    private List<ImportLevel> levelsToInstall;

    /// <summary>
    /// Set for the current row by AddLevelToErrorSection; it gates every later step of that row.
    /// </summary>
    private bool errorsImportingLevel;

    /// <summary>
    /// Row height used by UpdateInfoContentHeight, which writes the same 18 as a literal.
    /// </summary>
    private const float ContentHeight = 18f;

    private const string InvalidUrlToken = "customLevelSelect.import.addFromURLError";

    private const string LevelPackageNotFoundError = "customLevelSelect.import.levelPackageNotFound";

    private const string UnzippingError = "customLevelSelect.import.unzippingError";

    private const string MainSettingsError = "customLevelSelect.import.checkErrors";

    private const string MainEmptyError = "customLevelSelect.import.mainFileEmptyError";
    private const string MainCorruptError = "customLevelSelect.import.mainFileCorruptError";

    private const string MainNotFoundError = "customLevelSelect.import.mainFileNotFoundError";

    private const string MovingToCLSPathError = "customLevelSelect.import.movingToCLSPathError";

    /// <summary>
    /// Last frame's URL field length, compared in LateUpdate to spot pastes.
    /// </summary>
    private int lastUrlInputTextLength;

    private Button[] topButtons;

    private int frameToSelectAddButton;

    /// <summary>
    /// Lower-case extensions accepted from the picker; URL lines are checked too, but only logged.
    /// </summary>
    private readonly List<string> ValidExtensions = new List<string>
    {
        "rdzip",
        "zip"
    };

    private PointerEventData pointer;

    /// <summary>
    /// Reused each frame to hold the hover raycast hits.
    /// </summary>
    private List<RaycastResult> raycastResult = new List<RaycastResult>();

    /// <summary>
    /// The row or section whose hover buttons are showing, used to avoid redoing the same
    /// attachment.
    /// </summary>
    private GameObject lastToggleableButtonContent;

    private bool didCurrentTopButtonIndexChangeByUserInput;

    /// <summary>
    /// Last values logged by LateUpdate, so changes are logged once.
    /// </summary>
    private LevelImporter.ContentName lastContentName;

    private GameObject lastSelected;

    public enum ContentName
	{
		InstallLevelsDraggable,
		InstallLevelsList,
		Installing,
		LevelsInstalled,
		Issues
	}
}
