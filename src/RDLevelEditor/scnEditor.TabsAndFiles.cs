/*
 * Editor code for tab switching, for making, replacing and moving event controls, for starting
 * playback and for the file cycle of new, open, save, save-as and backup. lastSavedData holds the
 * encoded text of the last save or load, and CheckIfNeedsToSaveFile compares a fresh EncodeData
 * with it to decide whether to ask. Opening sets changingFile while decoding, then reloads the
 * game scene and resets the view through ShowUIAsNewFile, which also takes a new lastSavedData
 * baseline. A level inside the custom levels folder is flagged didNotSaveCustomLevelOnce, so its
 * first save asks whether to overwrite or clone.
 */
using System;
using System.Linq;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace RDLevelEditor
{
	public partial class scnEditor : RDEditorBase
	{
		public void UpdateRoomPerspectivePreview(Float2[] corners)
		{
			// Corners come in percent of the preview camera's view: x 0 is the left edge, 100 the
			// right, and (50, 50) maps to the centre.
			float camHeight = roomPerspCam.orthographicSize * 2f;
			float camWidth = camHeight * roomPerspCam.aspect;

			Vector3[] cornerPositions = new Vector3[corners.Length];
			//Topleft -> cornerPositions[0], topright -> [1], bottomleft -> [2], bottomright -> [3]
			for (int i = 0; i < corners.Length; i++)
			{
				Float2 corner = corners[i];
				float x = (corner.x / 100f) * camWidth - (camWidth / 2f),
					y = (corner.y / 100f) * camHeight - (camHeight / 2f);
				cornerPositions[i] = new Vector3(x, y, 0f);
			}

			// The reordering makes the line run around the quad's edge instead of crossing it.
			Vector3[] linePositions = new Vector3[cornerPositions.Length];
			linePositions[0] = cornerPositions[0];   //topleft
			linePositions[1] = cornerPositions[2];   //bottomleft
			linePositions[2] = cornerPositions[3];   //bottomright
			linePositions[3] = cornerPositions[1];   //topright
			roomPerspLine.SetPositions(linePositions);
		}

		void OnGUI()
		{
			// With debug on, draws a label at the top left showing where the level was loaded
			// from.
			if (!debug) return;

			Rect rect = new Rect(0, 0, 400, 600);
			string textString = "";
			int i = 0;

			string n = "\n";
			foreach (List<LevelEventControl_Base> row in eventControls_rows)
			{
				textString += "eventControls_rows[" + i + "].Count = " + row.Count + n;
				foreach (LevelEventControl_Base levelEventControl in row)
				{
					textString += "> " + levelEventControl.levelEvent.row + " | " + levelEventControl.levelEvent + n;
				}
				i++;
			}

			textString = "";
			i = 0;
			foreach (LevelEvent_MakeRow row in rowsData)
			{
				string o = selectedRowIndex == i ? "> ": "";
				textString += o + i + " room: " + row.room + " | " + row.character + " rowOrderInItsRoom: " + RowOrderInItsRoom(row) + n;
				i++;
			}

			textString = scnGame.levelToLoadSource.ToString();

			GUI.Label(rect, textString);
		}

		/// <summary>
		/// Button handlers animate and play a sound; the sound flag also marks the click as the
		/// user's.
		/// </summary>
		public void ShowTabSection_Song() { ShowTabSection(Tab.Song, true, true); }
		public void ShowTabSection_Rows() { ShowTabSection(Tab.Rows, true, true); }
		public void ShowTabSection_Actions() { ShowTabSection(Tab.Actions, true, true); }
		public void ShowTabSection_Rooms() { ShowTabSection(Tab.Rooms, true, true); }
		public void ShowTabSection_Sprites() { ShowTabSection(Tab.Sprites, true, true); }
		public void ShowTabSection_Windows() { ShowTabSection(Tab.Windows, true, true); }

		public void ShowTabSection(Tab tab, bool animateTab = true, bool playSound = false)
		{
			bool wasShowExpand = false;

			// Clicking the current tab with sound collapses or expands the tab panels instead of
			// switching tabs.
			if (currentTab == tab && playSound)
			{
				tabPanelsHidden = !tabPanelsHidden;

				// Collapsed, the timeline starts at 24 and the panels are 4 wide; expanded, 92 and
				// 72.
				timeline.rectTransform.offsetMin = timeline.rectTransform.offsetMin.WithX(
					tabPanelsHidden ? 24.0f : 92.0f
				);

				RDUtils.SizeDeltaX(tabPanels, tabPanelsHidden ? 4.0f : 72.0f);
				tabPanelsCanvasGroup.alpha = tabPanelsHidden ? 0.0f : 1.0f;
				tabPanelsCanvasGroup.interactable = !tabPanelsHidden;
				tabPanelsCanvasGroup.blocksRaycasts = !tabPanelsHidden;

				wasShowExpand = true;
			}
			else
			{
				ClearHoveredEventControl();

				using (new SaveStateScope())
				{
					// tabSections is indexed by the Tab value, so its order must match the enum.
					TabSection tabFrom = tabSections[(int)currentTab];
					TabSection tabTo = tabSections[(int)tab];

					tabFrom.Hide(animateTab);
					tabTo.Show(animateTab);
					tabPanelsBackground.color = tabTo.color;

					currentTab = tab;
					
					timeline.UpdateMaxUsedY();
				}
			}

			if (playSound)
			{
				string sfx = "";
				float pitch = 1.0f;

				if (wasShowExpand)
				{
					sfx = "sndEditorTogglePanelExpand";
					// Collapsing plays the sound 3 semitones lower; expanding plays it 2 semitones
					// higher.
					pitch = tabPanelsHidden ? RDUtils.PitchSemitonesToPercent(-3.0f) : RDUtils.PitchSemitonesToPercent(2.0f);
				}
				else
				{
					// For example, the Rooms tab plays sndEditorTabClickRooms.
					sfx = "sndEditorTabClick" + tab.ToString();
				}

				LevelEditorPlaySound(sfx, "LevelEditorTabClicks", 1.0f, pitch, 0.0f);
			}

			TryHideWindowTab();
		}

		public void TryHideWindowTab()
		{
			// Shown while on the Windows tab, when any window events exist, when the setting is
			// on, or when running in the Unity editor.
			windowTabButton.SetActive(currentTab == Tab.Windows || eventControls_windows.Count > 0 || Persistence.GetWindowTabEnabled() || Application.isEditor);
		}

		public void MoveToWindowTab(bool createWindowDance = false)
		{
			// The first visit goes through the warning, whose OK button calls back into this
			// method.
			if (!Persistence.GetSawWindowTab() && !Persistence.GetWindowTabEnabled())
			{
				ShowFirstTimeWindowWarning(createWindowDance);
				return;
			}
			
			windowTabButton.SetActive(true);
			ShowTabSection_Windows();

			if (!selectedControl) return;
			var barAndBeat = selectedControl.levelEvent.barAndBeat;

			// The selected event is deleted. With createWindowDance, a new window dance at the
			// same bar and beat takes its place and is selected.
			DeleteEventControl(selectedControl, false, false);

			if (createWindowDance)
			{
				var win = CreateEventControl(new LevelEvent_NewWindowDance(), Tab.Windows, false);
				win.levelEvent.barAndBeat = barAndBeat;
				win.UpdateUI();
				SelectEventControl(win, false);
			}
		}

		public void ShowFirstTimeWindowWarning(bool createWindowDance = false)
		{
			dialog.Show(RDString.Get("editor.WindowTabWarning"), new[] { RDString.Get("editor.ok"), RDString.Get("editor.dialog.cancel") }, (int x) => {
				editor.dialog.Hide();
				// Option 1 is cancel. OK records that the tab was seen, so the re-entry passes the
				// check.
				if (x == 1) return;
				
				Persistence.SetSawWindowTab(true);
				
				MoveToWindowTab(createWindowDance);
			});
		}

		public LevelEventControl_Base CreateEventControl(LevelEvent_Base levelEvent, Tab tab, bool skipSaveState = false)
		{
			using (new SaveStateScope(skipSaving: skipSaveState))
			{
				// The prefab is "LevelEventControl_" plus the event's custom name, or the tab's
				// default name when there is none.
				string customControlName = levelEvent.CustomControlName();
				if (customControlName == null) customControlName = tabSections[(int)tab].DefaultControlName();

				var levelEventControl = ((GameObject)Instantiate(Resources.Load("LevelEventControl_" + customControlName), Vector3.zero, Quaternion.identity)).GetComponent<LevelEventControl_Base>();
				levelEventControl.levelEvent = levelEvent;
				levelEvent.tab = tab;

				AddNewEventControl(levelEventControl, tab);

				levelEventControl.ShowAsDeselected();
				return levelEventControl;
			}
		}

		public void AddNewEventControl(LevelEventControl_Base eventControl, Tab tab)
		{
			TabSection tabSection = tabSections[(int)tab];
			eventControl.tabSection = tabSection;

			//Add to container list
			eventControl.container.Add(eventControl);
			eventControl.UpdateUI();

			//Add to full event list
			eventControls.Add(eventControl);

			//Parent event control to container
			Transform eventParent;

			if (tab == Tab.Rows)
			{
				// Row events are parented under the container of their row's room.
				int room = rowsData[eventControl.levelEvent.row].room;
				eventParent = tabSection.container[room].transform;
			}
			else if (tab == Tab.Sprites)
			{
				var lvlEvent = eventControl.levelEvent;

				if (lvlEvent.type == LevelEventType.MakeSprite)
				{
					int room = spritesData[lvlEvent.row].room;
					eventParent = tabSection.container[room].transform;
				}
				else //MakeDecoration
				{
					// Decorations find their room through the sprite whose id matches the event's
					// target.
					int room = -1;

					foreach (LevelEvent_MakeSprite sprite in spritesData)
					{
						if (sprite.spriteId == lvlEvent.target)
						{
							room = sprite.room;
							break;
						}
					}

					if (room == -1)
					{
						// The error is logged and the method returns before the control is
						// parented.
						Debug.LogError("Room was not found for Decoration level event.");
						return;
					}

					eventParent = tabSection.container[room].transform;
				}
			}
			else
			{
				eventParent = tabSection.containerTransform;
			}

			eventControl.GetComponent<RectTransform>().SetParent(eventParent, false);
		}

		//controls the button from the select level event button representing the level event type you have selected
		public void SetLevelEventControlType(LevelEventType levelEventType, bool copyRow = false)
		{
			// In filter mode, the click toggles the type's filter button, and Ctrl clears every
			// other button first.
			if (filterMode)
			{
				if (RDEditorUtils.ControlIsPressed())
				{
					actionEventPanel.events.ForEach(levelEvent => { levelEvent.selected = false; });
				}

				var levelEventButton = editor.inspectorPanelManager.eventListPanels[(int)currentTab].GetComponent<SelectLevelEventPanel>().events.Find(levelEvent => levelEvent.type == levelEventType);
				levelEventButton.selected = !levelEventButton.selected;
			}
			else
			{
				var existingLevelEvent = selectedControl.levelEvent;
				// The new event's class is found by name from the event type.
				var newLevelEvent = (LevelEvent_Base)Activator.CreateInstance(Type.GetType("RDLevelEditor.LevelEvent_" + levelEventType));

				newLevelEvent.CopyBasePropertiesFrom(existingLevelEvent, true, copyRow);
				newLevelEvent.OnCreate();

				var currentTab = selectedControl.tab;

				// On the Sprites tab, events other than MakeSprite target the sprite on the
				// current page's row given by y.
				if (currentTab == Tab.Sprites && newLevelEvent.type != LevelEventType.MakeSprite)
				{
					var sprite = editor.currentPageSpritesData[newLevelEvent.y];
					newLevelEvent.target = sprite.spriteId;
				}

				// The old control is deleted before the new one is made, then the new one is
				// selected.
				DeleteEventControl(selectedControl, false, false);
				var newEventControl = CreateEventControl(newLevelEvent, currentTab, false);
				newEventControl.UpdateUI();
				UpdateTimelineAccordingToLevelEventType(levelEventType);
				SelectEventControl(newEventControl, false);
			}
			
		}

		public void StartPlaying(float speed = 1f)
		{
			game.barToScrubTo = startBar;

			// Starting after bar 1 marks the conductor as scrubbing toward barToScrubTo.
			if (startBar <= 1)
			{
				conductor.isScrubbing = false;
			}
			else
			{
				conductor.isScrubbing = true;
			}

			StartCoroutine(game.StartTheGame(speed, RDString.Get("status.starting")));
			scrubbing = false;
		}

		//mainly used to turn the icon into either the play sprite, or the pause sprite. used when the game status doesnt, but the game should be playing / paused
		public void UpdateUI_PlayPauseButton()
		{
			if (game != null)
			{
				(playPauseButton.GetComponent<Button>().targetGraphic as Image).sprite = isPlaying ? pauseSprite : playSprite;
				// The status text stays visible until the level has finished loading.
				gameStatus.gameObject.SetActive(!game.levelFinishedLoading);
			}
		}

		public static string GetLastUsedFilePath()
		{
			// Returns an empty string when no file was stored.
			return PlayerPrefs.GetString("LastFilePathKey", "");
		}

		public static string GetLastUsedFolder()
		{
			string lastFilePath = GetLastUsedFilePath();

			// Returns the folder of the last file if it still exists, otherwise an empty string;
			// for example, a/Levels/x.rdlevel gives a/Levels.
			if (!string.IsNullOrEmpty(lastFilePath))
			{
				string directoryPath = Path.GetDirectoryName(lastFilePath);

				if (Directory.Exists(directoryPath))
				{
					return directoryPath;
				}
			}

			return string.Empty;
		}

		public static void SaveLastUsedFile(string path)
		{
			PlayerPrefs.SetString("LastFilePathKey", path);
		}

		public void NewFile()
		{
			PauseIfUnpaused();
			HideMenuDropdown();

			CheckIfNeedsToSaveFile(() => {
				// saveEmptyFile true makes the save panel clear the editor and write a fresh
				// template level.
				ShowSavePanel(RDString.Get("editor.dialog.newFile"), true);
			});
		}

		public void OpenFile()
		{
			PauseIfUnpaused();

			CheckIfNeedsToSaveFile(() => {
				StartCoroutine(OpenFileCoroutine());
			});
		}

		public IEnumerator OpenFileCoroutine()
		{
			HideMenuDropdown();
			string openDirectoryPath = GetLastUsedFolder();

			List<string> extensions = new List<string>()
			{
				"rdlevel",
				"rdzip",
				"zip"
			};

			// JSON files can be opened only in dev builds.
			if (RDBase.isDev)
			{
				extensions.Add("json");
			}

			string filePath = UnityFileDialog.FileBrowser.PickFile(openDirectoryPath, RDString.Get("editor.dialog.levelFileFormat"), extensions.ToArray(), RDString.Get("editor.dialog.openFile"));

			// A cancelled picker returns nothing, so nothing happens.
			if (string.IsNullOrEmpty(filePath)) yield break;

			// if user opens a .rdzip file
			string extension = Path.GetExtension(filePath).Replace(".", string.Empty).ToLowerInvariant();

			if (extension == "rdzip" || extension == "zip")
			{
				// Packages get the file: prefix removed and URL escapes undone before they are
				// opened.
				StartCoroutine(OpenLevelPackage(Uri.UnescapeDataString(filePath.Replace("file:",""))));
			}
			else // opens a .rdlevel or .json
			{
				OpenFileWithPath(filePath);
			}
		}

		public static void PauseIfUnpaused()
		{
			if (gameInstance != null)
			{
				if (!gameInstance.paused)
				{
					gameInstance.TogglePauseGame();
				}
			}
		}

		/// <summary>
		/// Every assignment refreshes the unsaved-changes indicator.
		/// </summary>
		string lastSavedData { get { return _lastSavedData; } set { _lastSavedData = value; UpdateUnsavedIndicator(false); } }

		public void CheckIfNeedsToSaveFile(Action succeed)
		{
			// When the encoded level equals the last saved text, succeed runs at once with no
			// dialog.
			if (EncodeData().Equals(lastSavedData))
			{
				succeed();
				return;
			}

			//Show the user a dialog, and ask whether they want to discard changes
			string dialogText = RDString.Get("editor.dialog.unsavedChanges");
			string button_cancel = RDString.Get("editor.dialog.cancel");
			string button_discard = RDString.Get("editor.dialog.discard");
			string button_save = RDString.Get("editor.save");

			dialog.Show(dialogText, new[] { button_save, button_discard, button_cancel }, (int option) =>
			{
				dialog.Hide(() =>
				{
					// Option 0 saves, 1 discards, and 2 (cancel) does nothing. An unsaved custom
					// level goes to the overwrite-or-clone popup, which calls succeed itself.
					if (option == 0)
					{
						if (didNotSaveCustomLevelOnce)
						{
							CustomLevelSavingPopup(succeed);
							return;
						}

						SaveFile();
						succeed();
					}
					else if (option == 1)
					{
						succeed();
					}
				});
			});
		}

		void OpenFileWithPath(string filePath)
		{
			skipPreviewReloadUpdate = true;

			changingState = 0;
			changingFile = true;

			openedFilePath = Uri.UnescapeDataString(filePath.Replace("file:", ""));
			// The grandparent folder is compared with the custom levels path:
			// <custom>/MyLevel/level.rdlevel is flagged.
			var customLevelsPath = Path.GetDirectoryName(Path.GetDirectoryName(editor.openedFilePath));
			didNotSaveCustomLevelOnce = LevelValidation.CustomLevelsPath == customLevelsPath;

			try
			{
				var directoryPath = Path.GetDirectoryName(editor.openedFilePath);
				string dataString = RDFile.ReadAllText(openedFilePath, RDEditorConstants.DefaultLevelEncoding);
				lastSavedData = dataString;
				DecodeData(dataString, false);
				LevelValidation.ForceSettingsValidation(directoryPath, ref levelSettings);
			}
			catch (Exception e)
			{
				Debug.LogError("Error opening file "+ filePath  +":\n"  +  e.Message + "\n" + e.StackTrace);
				openedFilePath = null;

				dialog.Show(RDString.Get("editor.openFailed"), new[] { RDString.Get("editor.PublishLevel.dialogOK") }, (int option) => {
					editor.dialog.Hide();
				});
			}

			SaveLastUsedFile(openedFilePath);

			// The game scene is reloaded whether or not decoding succeeded.
			ReloadGameScene(false, true);

			timeSinceLastBackup = Time.realtimeSinceStartup;

			changingFile = false;

			CheckIfEditorIsOlderVersion();

			ShowUIAsNewFile();
		}

		/// <summary>
		/// template.rdlevel in a game folder under the user's Documents folder.
		/// </summary>
		static string DefaultLevelPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Rhythm Doctor", "template.rdlevel");

		void LoadDefaultLevel()
		{
			skipPreviewReloadUpdate = true;

			changingState = 0;
			changingFile = true;

			// Without a template, builds one row with a song, a classic beat and a theme, all at
			// bar 1, beat 1.
			if (File.Exists(DefaultLevelPath))
			{
				try
				{
					var directoryPath = Path.GetDirectoryName(DefaultLevelPath);
					string dataString = RDFile.ReadAllText(DefaultLevelPath, RDEditorConstants.DefaultLevelEncoding);
					DecodeData(dataString, true);
					LevelValidation.ForceSettingsValidation(directoryPath, ref levelSettings);
				}
				catch (Exception e)
				{
					Debug.LogError("Error opening default template file " + DefaultLevelPath + ":\n" + e.Message + "\n" + e.StackTrace);

					dialog.Show(RDString.Get("editor.openFailed"), new[] { RDString.Get("editor.PublishLevel.dialogOK") }, (int _) => {
						editor.dialog.Hide();
					});
				}

				CheckIfEditorIsOlderVersion();
			}
			else
			{
				AddNewRow(new LevelEvent_MakeRow());

				var createdEvents = new LevelEvent_Base[]{
					new LevelEvent_PlaySong() { bar = 1, beat = 1f },
					new LevelEvent_AddClassicBeat() { bar = 1, beat = 1f, row = 0 },
					new LevelEvent_SetTheme() { bar = 1, beat = 1f, preset = RDTheme.OrientalTechno }
				};

				foreach (var levelEvent in createdEvents)
				{
					levelEvent.OnCreate();
					CreateEventControl(levelEvent, levelEvent.defaultTab, false).UpdateUI();
				}
			}

			ReloadGameScene(false, true);
			ShowUIAsNewFile();
			changingFile = false;
		}

		void ShowUIAsNewFile()
		{
			// Resets the view to the Song tab at bar 0 with the timeline scrolled to the start.
			ClearStateCache();

			ShowTabSection(Tab.Song, true);

			startBar = 0;

			tabSections[0].ShowNothingSelectedPanel();

			timeline.whereToGo = 0;
			RDUtils.LocalMoveX(timeline.scrollviewContent, 0);
			timeline.followPlayhead = true;

			// The freshly loaded level becomes the baseline, so it counts as saved.
			lastSavedData = EncodeData();

			if (actionEventPanel != null)
			{
				actionEventPanel.lastSelectedEventsNumber = -1;
				// Every action-event filter button is selected again.
				actionEventPanel.events.ForEach(levelEvent => { levelEvent.selected = true; });
				actionEventPanel.ShowAllEvents();
			}
		}

		public void OpenMostRecentFile(bool forceOpenInEditor = false)
		{
			string mostRecentFile = GetLastUsedFilePath();

			if (!string.IsNullOrEmpty(mostRecentFile) && RDFile.Exists(mostRecentFile))
			{
				//Reveal in explorer if holding ctrl
				if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && !forceOpenInEditor)
				{
					RDUtils.RevealInExplorer(mostRecentFile);
				}
				else
				{
					CheckIfNeedsToSaveFile(() => {
						OpenFileWithPath(mostRecentFile);
					});
				}
			}
		}

		public void BackupSave()
		{
			// Writes backup.rdlevel next to the opened file, replacing any earlier backup.
			// lastSavedData is left as it is, and a level never saved writes nothing.
			if (openedFilePath != null && openedFilePath != "")
			{
				var backupSave = EncodeData();

				var backupPath = Path.Combine(Path.GetDirectoryName(openedFilePath), "backup.rdlevel");

				RDFile.WriteAllText(backupPath, backupSave, RDEditorConstants.DefaultLevelEncoding);
			}
		}

		public void SaveFile_Public()
		{
			SaveFile();
		}

		//returns true if the file had no path yet and the save panel was shown
		public bool SaveFile()
		{
			HideMenuDropdown();

			// A custom level's first save goes through the overwrite-or-clone popup.
			if (didNotSaveCustomLevelOnce)
			{
				CustomLevelSavingPopup();
				return false;
			}

			if (openedFilePath == "" || openedFilePath == null)
			{
				ShowSavePanel(RDString.Get("editor.dialog.saveFile"), false);
				return true;
			}

			PlaySaveSfx();

			//Set last save data to this so that it knows to ask if you actually want to save on quit/open file
			var text = EncodeData();
			lastSavedData = text;

			RDFile.WriteAllText(openedFilePath, text, RDEditorConstants.DefaultLevelEncoding);
			theresChangesToSave = false;

			return false;
		}

		//this forcibly saves a file. this is used to convert .json files into .rdlevel files
		public void ForceSave(string rdlevelPath, RDLevelData rdLevelData = null)
		{
			RDBaseDllDummy.printes("ForceSave " + rdlevelPath);

			//potentially dangerous code here
			var savedRowsData = editor.rowsData;
			if (rdLevelData != null)
			{
				// rowsData is replaced while the given data is encoded and restored afterwards.
				editor.rowsData = rdLevelData.rows;
			}

			string data = string.Empty;

			if (rdLevelData == null)
			{
				// Without given data, the editor's own level is written and becomes the saved
				// baseline.
				lastSavedData = data = EncodeData();
			}
			else
			{
				data = rdLevelData.Encode();
			}

			RDFile.WriteAllText(rdlevelPath, data, RDEditorConstants.DefaultLevelEncoding);

			editor.rowsData = savedRowsData;
		}

		void CustomLevelSavingPopup(Action succeed = null)
		{
			// Options are overwrite (0), clone (1) and cancel (2); either of the first two clears
			// the flag so later saves go straight through.
			dialog.Show(RDString.Get("editor.dialog.saveCustomLevel"), new[] { RDString.Get("editor.dialog.customLevelOverwrite"), RDString.Get("editor.dialog.customLevelClone"), RDString.Get("editor.dialog.cancel") }, (int option) => {
				dialog.Hide(() =>
				{
					if (option != 2)
					{
						didNotSaveCustomLevelOnce = false;

						if (option == 0)
						{
							var text = EncodeData();
							lastSavedData = text;

							RDFile.WriteAllText(openedFilePath, text, RDEditorConstants.DefaultLevelEncoding);
							theresChangesToSave = false;

							if (succeed != null) succeed();
						}
						else
						{
							SaveFileAs(succeed, true);
						}
					}
				});
			});
		}

		public void SaveFileAs_Public()
		{
			SaveFileAs();
		}

		void PlaySaveSfx()
		{
			// Plays at normal pitch while the unsaved asterisk shows, otherwise at pitch 2.2.
			if (hamburgerAsterisk.activeSelf)
			{
				LevelEditorPlaySound("sndEditorSave", "LevelEditorParent");
			}
			else
			{
				LevelEditorPlaySound("sndEditorSave", "LevelEditorParent", 1.0f, 2.2f);
			}
		}

		public void SaveFileAs(Action succeed = null, bool cloning = false)
		{
			PauseIfUnpaused();
			HideMenuDropdown();

			string saveDirectoryPath = GetLastUsedFolder();
			var filePath = UnityFileDialog.FileBrowser.SaveFile(saveDirectoryPath, "level", RDString.Get("editor.dialog.levelFileFormat"), new string[] { "rdlevel" }, RDString.Get("editor.dialog.saveFileAs"));
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}

			var currentDirectoryPath = Path.GetDirectoryName(editor.openedFilePath);
			var newDirectoryPath = Path.GetDirectoryName(filePath);

			printe("Saving from " + newDirectoryPath + "  to  " + currentDirectoryPath);

			var conditionalFiles = new List<string>();
			// levelFiles[0] is the level file itself, so more than one entry means the level uses
			// other files.
			var levelFiles = RDPublishPopup.GetFilesForLevel(editor.openedFilePath, ref conditionalFiles);

			//levelFiles[0] is rdlevel file path
			if (newDirectoryPath != currentDirectoryPath && levelFiles.Length > 1)
			{
				// Cloning copies the level's files without asking.
				if (cloning)
				{
					CopyRequiredFilesToNewDirectory(filePath, currentDirectoryPath, newDirectoryPath, succeed);
					return;
				}

				dialog.Show(RDString.Get("editor.dialog.saveAsDifferentDirectory"), new[] { RDString.Get("editor.dialog.saveAsDiffDirectoryYes"), RDString.Get("editor.dialog.saveAsDiffDirectoryNo"), RDString.Get("editor.dialog.cancel") }, (int option) => {
					dialog.Hide(() =>
					{
						// Option 1 writes only the level file at the new place; option 0 copies
						// its files there as well.
						if (option == 1) //only change the clone
						{
							var text = EncodeData();
							lastSavedData = text;

							RDFile.WriteAllText(filePath, text, RDEditorConstants.DefaultLevelEncoding);
							openedFilePath = filePath;

							SaveLastUsedFile(openedFilePath);

							if (succeed != null) succeed();

							return;
						}
						else if (option == 0) //copy the required files to the new directory
						{
							CopyRequiredFilesToNewDirectory(filePath, currentDirectoryPath, newDirectoryPath, succeed);
						}
					});
				});
			}
			else
			{
				var text = EncodeData();
				lastSavedData = text;

				RDFile.WriteAllText(filePath, text, RDEditorConstants.DefaultLevelEncoding);
				openedFilePath = filePath;

				SaveLastUsedFile(openedFilePath);
				theresChangesToSave = false;

				if (succeed != null) succeed();
			}
		}

		void CopyRequiredFilesToNewDirectory(string mainRDLevelPath, string currentDirectoryPath, string newDirectoryPath, Action succeed)
		{
			// Separators are appended so that the level's relative file names can be joined on
			// directly.
			currentDirectoryPath = currentDirectoryPath + Path.DirectorySeparatorChar;
			newDirectoryPath = newDirectoryPath + Path.DirectorySeparatorChar;

			//REST of the files
			var conditionalFiles = new List<string>();
			var levelFiles = RDPublishPopup.GetFilesForLevel(openedFilePath, ref conditionalFiles);
			// Starts at 1 to skip the level file, which is written from the editor below.
			for (int i = 1; i < levelFiles.Length; i++)
			{
				var copyFrom = currentDirectoryPath + levelFiles[i];
				var copyTo = newDirectoryPath + levelFiles[i];
				// Files already at the destination are kept, not overwritten.
				if (!File.Exists(copyTo))
				{
					File.Copy(copyFrom, copyTo);
				}
			}
			RDBaseDllDummy.printem(mainRDLevelPath);
			//Save main file and set openedFilePath to renamed file path
			string content = EncodeData();
			RDFile.WriteAllText(mainRDLevelPath, content, RDEditorConstants.DefaultLevelEncoding);
			openedFilePath = mainRDLevelPath;
			SaveLastUsedFile(openedFilePath);

			// in case we are saving and running the game
			if (succeed != null) succeed();
		}

		/// <summary>
		/// Returns false if the user cancels. With saveEmptyFile, clears the editor and loads the
		/// default level first, so the new file holds that level.
		/// </summary>
		public bool ShowSavePanel(string title, bool saveEmptyFile)
		{
			PauseIfUnpaused();

			string saveDirectoryPath = GetLastUsedFolder();

			var filePath = UnityFileDialog.FileBrowser.SaveFile(saveDirectoryPath, "level", RDString.Get("editor.dialog.levelFileFormat"), new string[] { "rdlevel" }, title);

			if (string.IsNullOrEmpty(filePath))
			{
				printe("Didn't save because user canceled when choosing panel");
				return false;
			}

			if (saveEmptyFile)
			{
				changingState = 0;

				skipPreviewReloadUpdate = true;
				changingFile = true;

				DeleteAllData();
				LoadDefaultLevel();

				changingFile = false;
			}

			PlaySaveSfx();

			var text = EncodeData();
			lastSavedData = text;

			RDFile.WriteAllText(filePath, text, RDEditorConstants.DefaultLevelEncoding);
			openedFilePath = filePath;
			timeSinceLastBackup = Time.realtimeSinceStartup;

			SaveLastUsedFile(openedFilePath);

			return true;
		}

		int GetFinishLevelEventNumber()
		{
			int result = 0;

			foreach (var eventControl in eventControls)
			{
				if (eventControl.levelEvent is LevelEvent_FinishLevel)
				{
					result++;
				}
			}

			return result;
		}

		string EncodeData()
		{
			var flattenedEventList = new List<LevelEvent_Base>();

			foreach (var control in eventControls)
			{
				flattenedEventList.Add(control.levelEvent);
			}

			// Events are written in sortOrder; OrderBy keeps control order among equal values.
			flattenedEventList = flattenedEventList.OrderBy(o => o.sortOrder).ToList();

			var bookmarkDataList = new List<BookmarkData>();

			foreach (var bookmark in timeline.bookmarks)
			{
				// Bookmarks are stored as a bar and beat taken from their timeline x, plus a
				// colour index.
				bookmarkDataList.Add(new BookmarkData(timeline.GetBarAndBeatWithPosX(bookmark.rt.anchoredPosition.x), bookmark.currentColorIndex));
			}

			var data = new RDLevelData(levelSettings, rowsData, flattenedEventList, conditionals, spritesData, bookmarkDataList, colorPalette);
			var encoded = data.Encode();

			return encoded;
		}

		private void DeleteAllData()
		{
			selectedControls.Clear();
			eventControls_sounds.Clear();
			eventControls_rows.Clear();
			rowsData.Clear();
			eventControls_actions.Clear();
			eventControls_rooms.Clear();
			eventControls_windows.Clear();
			eventControls_sprites.Clear();
			spritesData.Clear();
			eventControls.Clear();

			foreach (TabSection tab in tabSections)
			{
				foreach (var container in tab.container)
				{
					foreach (Transform child in container.transform)
					{
						// Destroys every control object under every container of every tab.
						Destroy(child.gameObject);
					}
				}
			}

			levelSettings = new RDLevelSettings(67);
			conditionals = new List<Conditional>();
			UpdateUI_AllTabSections();
			UpdateUI_PlayPauseButton();

			timeline.ClearBookmarks();
			timeline.UpdateUI(true);

			// The game scene is unloaded and the custom level data in Vfx is flushed.
			UnloadGameScene(false);

			scrVfxControl.FlushCustomLevelData();

			UpdateCustomCharactersCache();

			ClearStateCache();
		}

		/// <summary>
		/// Drops cached data of custom characters that no row uses; after DeleteAllData no rows
		/// remain, so every entry goes.
		/// </summary>
		private void UpdateCustomCharactersCache()
		{
			HashSet<string> charactersInUse = new HashSet<string>();
			foreach(LevelEvent_MakeRow row in rowsData)
			{
				if (row.character == Character.Custom)
					charactersInUse.Add(row.customCharacterName);
			}
			HashSet<string> charactersToRemove = new HashSet<string>();
			foreach(var data in customCharacterData)
			{
				if(!charactersInUse.Contains(data.Key))
				{
					charactersToRemove.Add(data.Key);
				}
			}
			// Keys are gathered first and removed afterwards, since changing a Dictionary while
			// enumerating it throws.
			foreach(string data in charactersToRemove)
			{
				customCharacterData.Remove(data);
			}
		}
	}
}
