/*
 * Part of the level editor class covering menu, settings and app-level flow: the metronome beat
 * flash, language switching, quitting, the main menu dropdown, popup blocker, artist approval
 * lookup, version warning and the hidden advanced-features toggle. It also declares the
 * per-category event-control lists, level data lists and undo/redo stacks of LevelState snapshots
 * used by the rest of the class. Quitting and running a level turn input off, and quitting fades
 * the screen through DoSceneChange before it leaves.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public partial class scnEditor : RDEditorBase
	{
		[NonSerialized]
		public List<LevelEventControl_Base> eventControls = new List<LevelEventControl_Base>();

		[NonSerialized]
		public List<LevelEventControl_Base> eventControls_sounds = new List<LevelEventControl_Base>();

		[NonSerialized]
		public List<LevelEventControl_Base> eventControls_rooms = new List<LevelEventControl_Base>();

		[NonSerialized]
		public List<LevelEventControl_Base> eventControls_windows = new List<LevelEventControl_Base>();

		[NonSerialized]
		public List<List<LevelEventControl_Base>> eventControls_rows = new List<List<LevelEventControl_Base>>();

		[NonSerialized]
		public List<LevelEventControl_Base> eventControls_actions = new List<LevelEventControl_Base>();

		[NonSerialized]
		public List<List<LevelEventControl_Base>> eventControls_sprites = new List<List<LevelEventControl_Base>>();

		public List<Conditional> conditionals = new List<Conditional>();

		public List<Conditional> globalConditionals = new List<Conditional>();

		[NonSerialized]
		public List<LevelEvent_MakeRow> rowsData = new List<LevelEvent_MakeRow>();

		[NonSerialized]
		public List<LevelEvent_MakeSprite> spritesData = new List<LevelEvent_MakeSprite>();

		[NonSerialized]
		public string[] colorPalette = RDEditorConstants.defaultColorPalette;

		[NonSerialized]
		public Dictionary<string, AudioClip> audioClipCache = new Dictionary<string, AudioClip>();

		[NonSerialized]
		public int selectedRowIndex = -1;

		[NonSerialized]
		public string rdlevelText = "";

		[NonSerialized]
		public Dictionary<string, CustomAnimationData> customCharacterData = new Dictionary<string, CustomAnimationData>();

		/// <summary>
		/// Snapshots for undo and redo; each LevelState stores the serialized level text with the
		/// selection, tab and timeline scroll needed to restore the view.
		/// </summary>
		private List<LevelState> undoStates = new List<LevelState>();

		private List<LevelState> redoStates = new List<LevelState>();

		private Vector3 lastMousePosition = Vector3.zero;

		private float maxGamePreviewScale = 1f;

		private float preferredPreviewScale = 1f;

		public float fullscreenAnimationDuration = 0.3f;

		public Ease fullscreenAnimationEaseMove = Ease.OutQuad;

		public Ease fullscreenAnimationEaseScale = Ease.OutQuad;

		private float speedToPlayAfterLoading = 1f;

		/// <summary>
		/// Index into denominatorValues, so the starting denominator is 4.
		/// </summary>
		private int denominatorIndex = 3;

		private int[] denominatorValues = new int[9] { 1, 2, 3, 4, 6, 8, 12, 16, 100 };

		/// <summary>
		/// Aspect ratios paired by index with ratioText, e.g. index 2 is 4/3 shown as 4:3.
		/// </summary>
		private readonly float[] ratios = new float[4] { 16f / 9f, 22f / 9f, 4f / 3f, 1.6f };

		private readonly string[] ratioText = new string[4] { "16:9", "22:9", "4:3", "16:10" };

		public void OnBeat()
		{
			// Skips the flash when the crotchet is infinite, since it serves as the tween
			// duration.
			if (metronomeActive && !float.IsInfinity(conductor.crotchet))
			{
				RectTransform component = metronome.GetComponent<RectTransform>();
				RDUtils.ScaleX(component, component.localScale.x * -1f);
				// Kills the previous flash so each beat starts bright instead of stacking tweens.
				if (metronomeFlashTween != null)
				{
					metronomeFlashTween.Kill();
					metronomeFlashTween = null;
				}
				metronome.color = Color.Lerp(metronomeOnColor, Color.white, 0.7f);
				// Starts 70% of the way toward white and tweens back to the on colour over one
				// beat, in unscaled time.
				metronomeFlashTween = metronome.DOColor(metronomeOnColor, conductor.crotchet).SetUpdate(isIndependentUpdate: true);
			}
		}

		public void SwitchLanguageButton()
		{
			// Ignores value changes raised while the dropdown is being filled.
			if (!populatingLanguagesDropdown)
			{
				SystemLanguage language = RDString.AvailableLanguages[languages.value];
				SwitchLanguageAndRestart(language);
			}
		}

		private void SwitchLanguageAndRestart(SystemLanguage language)
		{
			RDString.ChangeLanguage(language, restartMenu: true);
			scnBase.GoToLevelEditor();
		}

		public void Quit(bool quittingFromWantsToQuit)
		{
			// Input stays off through the save prompt and fade; the rest of the quit runs in the
			// callback given to CheckIfNeedsToSaveFile.
			canReceiveInput = false;
			CheckIfNeedsToSaveFile(delegate
			{
				SaveWindowDance();
				// Scale factor and timeline height are saved unless the level is known to use
				// window dance; a null game, level or data counts as not using it.
				if (game?.currentLevel?.data?.usesWindowDance != true)
				{
					Persistence.SetLevelEditorScaleFactor(scaleFactor);
					Persistence.SetLevelEditorTimelineHeight(timeline.rowCellCount);
				}
				fadeTransitionImage.raycastTarget = true;
				DoSceneChange(delegate
				{
					RDUtils.SetMixerVolume("LevelMasterVolume", 1f);
					Application.wantsToQuit -= ShowQuitDialog;
					// Editor builds and quits started by the application's quit request close the
					// app; otherwise the editor goes to the custom level select or the main menu.
					if (GC.editorBuild || quittingFromWantsToQuit)
					{
						forceQuit = true;
						Application.Quit();
					}
					else if (cameFromCustomLevelSelect)
					{
						scnBase.GoToCustomLevelSelect();
					}
					else if (scrVfxControl.CheckForWindowDanceChanges())
					{
						// With window dance changes pending, waits the windowed switch time plus
						// 0.1 s before leaving.
						DOVirtual.DelayedCall(RealWindowChoreographer.WindowedSwitchTime + 0.1f, delegate
						{
							scnBase.GoToMainMenu();
						});
					}
					else
					{
						scnBase.GoToMainMenu();
					}
				});
			});
		}

		public void ShowSettings()
		{
			PauseIfUnpaused();
			settingsMenu.Show();
		}

		private void ShowMenuDropdown()
		{
			// Hides every keyboard shortcut label while the menu is open, skipping null entries.
			Text[] array = keyShortcuts;
			foreach (Text text in array)
			{
				if (text != null)
				{
					text.gameObject.SetActive(value: false);
				}
			}
			string lastUsedFilePath = GetLastUsedFilePath();
			// The recent file is offered only if the path is non-empty and the file still exists.
			if (!string.IsNullOrEmpty(lastUsedFilePath) && RDFile.Exists(lastUsedFilePath))
			{
				openRecentSaysShow = false;
				SetOpenRecentText(lastUsedFilePath);
			}
			else
			{
				mostRecentFile.text = RDString.Get("editor.noRecentFile");
			}
			openedMainMenuThisFrame = true;
			mainMenu.SetActive(value: true);
			LevelEditorPlaySound("sndEditorPopupLarge");
		}

		private void HideMenuDropdown()
		{
			if (mainMenu.activeSelf)
			{
				LevelEditorPlaySound("sndEditorPopdownLarge");
			}
			mainMenu.SetActive(value: false);
		}

		public void OffsetSelectedEventsByBar(int offset)
		{
			foreach (LevelEventControl_Base selectedControl in selectedControls)
			{
				selectedControl.bar += offset;
				timeline.UpdateUI();
			}
		}

		public void ShowOttoHeart()
		{
			if (!isPlaying)
			{
				// Shows the heart for half a second; the happy sound plays only in auto mode, and
				// nothing happens during playback.
				ottoHeartTime = 0.5f;
				if (debugSettings.Auto)
				{
					LevelEditorPlaySound("sndOttoHappy", "LevelEditorOtto");
				}
			}
		}

		public void SetMouseIsOverOtto(bool overOtto)
		{
			mouseIsOverOtto = overOtto;
		}

		public void ShowPopupBlocker(Action onClickAction)
		{
			popupBlocker.gameObject.SetActive(value: true);
			Button component = popupBlocker.GetComponent<Button>();
			// Clears earlier listeners so only the latest action runs, and the blocker hides
			// itself before calling it.
			component.onClick.RemoveAllListeners();
			component.onClick.AddListener(delegate
			{
				popupBlocker.gameObject.SetActive(value: false);
				onClickAction();
			});
		}

		public ApprovalLevel ApprovalLevelForArtist(string artistName)
		{
			// Returns Pending until the artist list is loaded, and for names not found.
			if (EditorWebServices.artists == null)
			{
				return ApprovalLevel.Pending;
			}
			// Matching ignores case and surrounding whitespace, e.g. " Foo " matches an entry
			// whose nameLowercase is "foo".
			artistName = artistName.ToLower().Trim();
			ArtistData[] array = EditorWebServices.artists;
			foreach (ArtistData artistData in array)
			{
				if (artistName == artistData.nameLowercase)
				{
					return artistData.approvalLevel;
				}
			}
			return ApprovalLevel.Pending;
		}

		private void CheckIfEditorIsOlderVersion()
		{
			int version = levelSettings.version;
			int num = 67;
			// Shows an OK dialog when the level's version number is higher than this constant;
			// equal or lower versions pass silently.
			if (version > num)
			{
				printe($"levelVersion {version}, editorVersion {num}");
				string text = RDString.Get("editor.dialog.levelWasSavedOnNewerVersion");
				dialog.Show(text, new string[1] { RDString.Get("editor.PublishLevel.dialogOK") }, delegate
				{
					editor.dialog.Hide();
				});
			}
		}

		public void OpenPelveniaTutorialWebsite()
		{
			// Chooses between two tutorial sites depending on whether the current language is
			// Chinese.
			Application.OpenURL(RDString.isChinese ? "https://rd.rdlevel.cn/" : "https://rd-editor-docs.github.io/intro/");
		}

		public void OnAdvancedOttoClick()
		{
			if (!Persistence.GetAdvancedEditorFeatures())
			{
				ottoClicks++;
				// Each of the first six clicks only plays a click sound; from the seventh on,
				// every click opens the confirmation dialog.
				if (ottoClicks < 7)
				{
					LevelEditorPlaySound("sndButtonClick");
					return;
				}
				dialog.Show(RDString.Get("editor.ConfirmAdvancedFeatures"), new string[2]
				{
					RDString.Get("editor.ok"),
					RDString.Get("editor.dialog.cancel")
				}, delegate(int x)
				{
					editor.dialog.Hide();
					// Button 1 is Cancel; any other choice enables the features and shows the row
					// length picker.
					if (x != 1)
					{
						Persistence.SetAdvancedEditorFeatures(value: true);
						LevelEditorPlaySound("sndOttoHappy");
						DeselectEverything();
						CheckAdvancedFeatures();
						inspectorPanelManager.Get<InspectorPanel_MakeRow>().ToggleLengthPicker(true);
					}
				});
			}
			else
			{
				Persistence.SetAdvancedEditorFeatures(value: false);
				LevelEditorPlaySound("sndOttoDeactivate");
				DeselectEverything();
				CheckAdvancedFeatures();
				// Turning the features off also resets the click count, so enabling them again
				// takes seven clicks.
				ottoClicks = 0;
			}
		}

		public void CheckAdvancedFeatures()
		{
			bool advancedEditorFeatures = Persistence.GetAdvancedEditorFeatures();
			advancedOttoIcon.sprite = (advancedEditorFeatures ? autoplayHeartSprite : autoplayOnSprite);
			inspectorPanelManager.Get<InspectorPanel_MakeRow>().ToggleLengthPicker(advancedEditorFeatures);
		}

		public void FetchLocalization()
		{
			RDString.FetchLocalization(RDString.LocalizationSheet.Strings);
			scnBase.GoToLevelEditor();
		}

		public void FetchInkLocalization()
		{
			RDString.FetchLocalization(RDString.LocalizationSheet.Dialogues);
			scnBase.GoToLevelEditor();
		}

		public void RunAsStandaloneCustomLevel()
		{
			if (!SaveFile())
			{
				scnBase.currentLevelSelect = "scnEditor";
				customLevelPath = openedFilePath;
				scnBase.GoToLevel(openedFilePath, loadGameScene: true);
			}
		}

		public void DoSceneChange(Action action)
		{
			canReceiveInput = false;
			// Kills any running fade, then fades to opaque over one second in unscaled time and
			// runs action once the fade completes.
			fadeTransitionImage.DOKill();
			fadeTransitionImage.DOFade(1f, 1f).SetEase(Ease.OutQuint).SetUpdate(isIndependentUpdate: true)
				.OnComplete(delegate
				{
					action();
				});
		}

		/// <summary>
		/// Plain record of one editor state; the constructor keeps the given selectedIds list
		/// itself, not a copy.
		/// </summary>
		private class LevelState
		{
			public string data;

			public Tab tab;

			public int rowsTabIndex;

			public int rowSelected;

			public int spritesTabIndex;

			public string spriteSelected;

			public float timelinePosX;

			public float timelinePosY;

			public List<int> selectedIds = new List<int>();

			public LevelState(string data, List<int> selectedIds, Tab tab, int rowsTabIndex, int rowSelected, int spritesTabIndex, string spriteSelected, float timelinePosX, float timelinePosY)
			{
				this.data = data;
				this.selectedIds = selectedIds;
				this.tab = tab;
				this.rowsTabIndex = rowsTabIndex;
				this.rowSelected = rowSelected;
				this.spritesTabIndex = spritesTabIndex;
				this.spriteSelected = spriteSelected;
				this.timelinePosX = timelinePosX;
				this.timelinePosY = timelinePosY;
			}
		}
	}
}
