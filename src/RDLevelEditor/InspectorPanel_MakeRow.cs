/*
 * Edits one LevelEvent_MakeRow in the inspector. UpdateUIInternal copies the row's type, player,
 * visibility, characters, pulse sound settings, room and length into the widgets. SaveInternal
 * reads the widgets back into the event and then calls UpdateUIInternal, so the panel always shows
 * the stored result. Awake wires the edit listeners: every edit refreshes the rows tab, and sound
 * edits also replay the row's beat sound. Room changes go through RoomDropdownWasUpdated, which
 * moves the row's event controls to the new room. Custom characters come from a picked json file
 * or from the shared custom-characters folder, and both paths end in LoadCustomCharacterFromPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RDTools;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel_MakeRow : InspectorPanel
	{
		public ToggleGroup rowTypeToggleGroup;

		public ToggleGroup playerToggleGroup;

		public CharacterPicker character;

		public CharacterPicker cpuMarker;

		public Dropdown pulseSound;
		public Dropdown room;

		public InputField volume;
		public InputField offset;
		public InputField pitch;
		public InputField pan;

		public Slider volumeSlider;
		public Slider pitchSlider;
		public Slider panSlider;

		public ToggleGroup visibilityToggleGroup;

		public Text pulseSoundStatus;
		public RectTransform container;
		public InputField length;
		public Text rowTypeLabel;
		public Text characterErrorText;
		public Image cpuMarkerImage;
		public RectTransform cpuLabelTrans;

		/// <summary>
		/// Full panel height, read once in Awake before any ToggleLengthPicker call, so it still
		/// includes the length group.
		/// </summary>
		public float rectSize;

		/// <summary>
		/// When false, the next UpdateUIInternal skips rebuilding the room dropdown. Only
		/// SaveInternal sets it false, and every UpdateUIInternal sets it back to true.
		/// </summary>
		private bool updateRoomDropdown;

		private void Awake()
		{
			base.Awake();

			// These widgets only refresh the rows tab; they play no sound.
			AddOnEditListeners(() => tabSection_rows.UpdateUI(),
				rowTypeToggleGroup, playerToggleGroup,
				visibilityToggleGroup, character,
				cpuMarker, pulseSound,
				length
			);

			// Offset and volume edits also replay the beat sound so the change can be heard.
			// MixerPath.BeatsoundsRows is indexed by the row number.
			AddOnEditListeners(() =>
			{
				tabSection_rows.UpdateUI();

				if (currentLevelEvent != null)
				{
					LevelEvent_MakeRow levelEvent = currentLevelEvent as LevelEvent_MakeRow;
					string soundFile = MixerPath.BeatsoundsRows[levelEvent.row];
					levelEvent.pulseSound.PlayImmediately(soundFile);
				}
			},
				offset, volume);

			// Pitch, pan and the sliders replay the sound only while the panel is active and
			// playSoundOnEdit is set, and they do not refresh the rows tab.
			AddOnEditListeners(() =>
			{
				if (gameObject.activeSelf && playSoundOnEdit)
				{
					LevelEvent_MakeRow levelEvent = currentLevelEvent as LevelEvent_MakeRow;
					string soundFile = MixerPath.BeatsoundsRows[levelEvent.row];
					levelEvent.pulseSound.PlayImmediately(soundFile);
				}
			},
				pitch, pan,
				volumeSlider, pitchSlider,
				panSlider);

			AddOnEditListeners(RoomDropdownWasUpdated, room);

			character.availableCharacters = RDEditorConstants.AvailableCharacters;

			cpuMarker.availableCharacters = RDEditorConstants.AvailableCPUCharacters;

			RDEditorUtils.AddOptionsWithEnumArray<SoundEffect>(pulseSound, RDEditorConstants.BeatSounds);

			// Set true so the first UpdateUIInternal builds the room dropdown.
			updateRoomDropdown = true;

			character.onEndEdit += (Character character, string expression, string customCharacter) =>
			{
				// Picking Custom loads the character by name from the shared custom-characters
				// folder.
				if (character == Character.Custom)
				{
					LoadCustomCharacterFromCharactersFolder(customCharacter);
					return;
				}

				// New opens the template generator aimed at this row. An empty openedFilePath
				// means the level has not been saved, so the user is asked to save first.
				if (character == Character.New)
				{
					if (string.IsNullOrEmpty(editor.openedFilePath))
					{
						RDEditorUtils.AskUserToSaveLevel(RDString.Get("editor.dialog.saveBeforeImporting"));
						return;
					}

					InspectorPanel_CharacterTemplateGenerator templateGenerator = editor.inspectorPanelManager.Get<InspectorPanel_CharacterTemplateGenerator>();
					InspectorPanel.ShowPanel(templateGenerator.transform, RDString.Get("editor.CharacterTemplateGenerator"), Tab.Rows);
					templateGenerator.generator.targetRow = (currentLevelEvent as LevelEvent_MakeRow).row;
					templateGenerator.UpdateUI(null);
				}
			};

			cpuMarker.onEndEdit += (Character character, string expression, string customCharacter) =>
			{
				if (character == Character.Otto)
				{
					editor.ShowOttoHeart();
				}
			};

			RectTransform rectTransform = GetComponent<RectTransform>();
			rectSize = rectTransform.sizeDelta.y;
		}

		public void ToggleLengthPicker(bool active)
		{
			GameObject lengthGroup = length.transform.parent.gameObject;
			// Hiding subtracts the length group's height from the full height (rectSize 300 with a
			// group of 30 gives 270); showing restores rectSize.
			RDUtils.SizeDeltaY(GetComponent<RectTransform>(), active ? (rectSize) : (rectSize - lengthGroup.GetComponent<RectTransform>().sizeDelta.y));
			lengthGroup.SetActive(active);
		}

		private void LoadCustomCharacterFromCharactersFolder(string customCharName)
		{
			string customCharacterFolder = Path.Combine(LevelValidation.CustomCharactersPath, customCharName);

			// A missing folder is ignored without any message.
			if (!RDDirectory.Exists(customCharacterFolder)) { return; }

			string customCharacterJson = Path.Combine(customCharacterFolder, customCharName + ".json");
			LoadCustomCharacterFromPath(customCharacterJson, placeFilesInSubFolder: true, fromCustomCharactersFolder: true);
		}

		public void RoomDropdownWasUpdated()
		{
			int prevRoom = currentLevelEvent.room;
			int newRoom = room.value;
			// Selecting the room the row is already in does nothing. If reverting the dropdown
			// value below fires this listener again, this check returns early.
			if (prevRoom == newRoom) { return; }

			using (new SaveStateScope())
			{
				int rowsInNewRoom = 0;

				foreach (LevelEvent_MakeRow levelEvent in editor.rowsData)
				{
					if (levelEvent.room == newRoom)
					{
						rowsInNewRoom++;
					}
				}

				// A room holds at most 4 rows. The current row is not counted because its room
				// differs from newRoom. When the room is full, the dropdown is reverted and
				// nothing moves.
				if (rowsInNewRoom >= 4)
				{
					room.value = prevRoom;
					printe("room is full");
					return;
				}

				// eventControls_rows is indexed in step with rowsData, so the row's position in
				// rowsData picks its controls.
				int rowIndex = editor.rowsData.IndexOf(currentLevelEvent as LevelEvent_MakeRow);
				List<LevelEventControl_Base> levelEventControls = editor.eventControls_rows[rowIndex];
				currentLevelEvent.room = newRoom;

				foreach (LevelEventControl_Base levelEventControl in levelEventControls)
				{
					levelEventControl.levelEvent.room = newRoom;
					// Each control is reparented into the new room's container with
					// worldPositionStays false, so it keeps its local layout there.
					levelEventControl.transform.SetParent(tabSection_rows.container[newRoom].transform, worldPositionStays: false);
				}

				while (editor.MoveRowVertically(currentLevelEvent as LevelEvent_MakeRow, VerticalDirection.Down)) ;

				// After the repeated MoveRowVertically(Down) calls, which run until one returns
				// false, the controls of every row are refreshed, not only this row's.
				foreach (List<LevelEventControl_Base> levelEventControlList in editor.eventControls_rows)
				{
					foreach (LevelEventControl_Base control in levelEventControlList)
					{
						control.UpdateUI();
					}
				}

				// The rows tab switches to the new room's page so the moved row stays visible.
				editor.tabSection_rows.ChangePage(newRoom);

				tabSection_rows.UpdateUI();
				UpdateRoomDropdown();
			}
		}

		public void UpdateRoomDropdown()
		{
			room.ClearOptions();
			int newRoom = currentLevelEvent.room;

			// Counts rows per room. Rooms are indexed 0 to 3.
			int[] rowsInRooms = new int[4];

			foreach (LevelEvent_MakeRow levelEvent in editor.rowsData)
			{
				rowsInRooms[levelEvent.room]++;
			}

			List<string> roomNames = new List<string>();

			for (int i = 0; i < 4; i++)
			{
				string fullSufix = "";
				// A room with exactly 4 rows gets the full suffix. E.g. counts [4,1,0,0] mark only
				// the first option. Labels are 1-based through the [index] placeholder.
				if (rowsInRooms[i] == 4)
				{
					fullSufix = RDString.Get("editor.MakeRow.fullRoomSuffix");
				}
				string roomText = RDString.Get("editor.roomIndex").Replace("[index]", (i + 1).ToString());
				roomNames.Add(roomText + " " + fullSufix);
			}

			room.AddOptions(roomNames);
			// The options were just cleared and rebuilt, so the row's current room is selected
			// again.
			room.value = newRoom;
		}

		public override void UpdateUIInternal(LevelEvent_Base levelEvent)
		{
			LevelEvent_MakeRow row = (LevelEvent_MakeRow)currentLevelEvent;
			RDEditorUtils.SetValue(rowTypeToggleGroup, row.rowType.ToString());
			RDEditorUtils.SetValue(playerToggleGroup, row.player.ToString());
			RDEditorUtils.SetValue(visibilityToggleGroup, row.hideAtStart ? "hide" : "show");
			character.SetCharacter(row.character, row.customCharacterName);
			cpuMarker.SetCharacter(row.cpuMarker);
			UpdateCPUMarkerImage();

			// On a failed custom load, the error text names the character and the container moves
			// down to -69 instead of -54 to make room for it.
			if (row.failedLoadingCustomCharacter)
			{
				characterErrorText.text = RDString.Get("editor.MakeRow.customCharacter.failedLoading") + " " + row.customCharacterName;
				characterErrorText.font = RDString.GetAppropiateFontForString(characterErrorText.text);
				container.anchoredPosition = new Vector2(container.anchoredPosition.x, -69f);
			}
			else
			{
				characterErrorText.text = string.Empty;
				container.anchoredPosition = new Vector2(container.anchoredPosition.x, -54f);
			}

			volume.text = row.pulseSound.volume.ToString();
			offset.text = row.pulseSound.offset.ToString();

			// The sound settings popup's offset control is toggled by whether the pulse sound is
			// an external clip.
			editor.soundSettingsPopup.ToggleOffset(row.pulseSound.IsExternalClip());

			pitch.text = row.pulseSound.pitch.ToString();
			pan.text = row.pulseSound.pan.ToString();

			volumeSlider.value = row.pulseSound.volume;
			pitchSlider.value = row.pulseSound.pitch;
			panSlider.value = row.pulseSound.pan;

			RDEditorUtils.SetValueForEnumArray<SoundEffect>(pulseSound, RDEditorConstants.BeatSounds, row.pulseSound.filename);

			pulseSoundStatus.text = string.Empty;

			// Skipped once when SaveInternal calls this, because the dropdown already holds the
			// user's choice.
			if (updateRoomDropdown)
			{
				UpdateRoomDropdown();
			}

			updateRoomDropdown = true;

			// A null length is shown as 7.
			length.text = (row.length ?? 7).ToString();
		}

		protected override void SaveInternal(LevelEvent_Base levelEvent)
		{
			// While the panel is hidden, nothing is written to the event.
			if (!gameObject.activeInHierarchy) { return; }

			LevelEvent_MakeRow data = (LevelEvent_MakeRow)levelEvent;

			// Classic is used when no row-type toggle is active.
			RowType rowTypeInToggle = RDEditorUtils.GetEnumValueFromActiveToggle<RowType>(rowTypeToggleGroup, RowType.Classic);

			// If the selected row still has event controls, changing its type needs confirmation.
			// The dialog answers later, so the rest of this method runs at once with the old
			// rowType.
			if (data.rowType != rowTypeInToggle)
			{
				List<LevelEventControl_Base> rowControlsList = editor.eventControls_rows[editor.selectedRowIndex];

				if (rowControlsList.Count > 0)
				{
					string prompt;
					if (rowTypeInToggle == RowType.Classic)
					{
						prompt = RDString.Get("editor.MakeRow.classic");
					}
					else
					{
						prompt = RDString.Get("editor.MakeRow.oneshot");
					}
					prompt = "<color=#1161FFFF>" + prompt + "</color>";
					string message = RDString.Get("editor.MakeRow.dialog.changeRowType").Replace("[rowType]", prompt);
					string button = RDString.Get("editor.MakeRow.dialog.change").Replace("[rowType]", prompt);

					string cancel = RDString.Get("editor.dialog.cancel");

					// Option indices follow the array order: 0 is cancel and 1 is change. Change
					// deletes the row's controls one by one from index 0 until the list is empty,
					// then sets the type. Cancel restores the toggle.
					editor.dialog.Show(message, new string[] { cancel, button }, option =>
					{
						editor.dialog.Hide(delegate
						{
							if (option == 1)
							{
								using (new SaveStateScope())
								{
									while (rowControlsList.Count > 0)
									{
										editor.DeleteEventControl(rowControlsList[0], false, false);
									}
								}

								data.rowType = rowTypeInToggle;

								tabSection_rows.UpdateUI();
							}
							else
							{
								RDEditorUtils.SetValue(rowTypeToggleGroup, data.rowType.ToString());
							}
						});
					});
				}
				else
				{
					data.rowType = rowTypeInToggle;
				}
			}

			data.player = RDEditorUtils.GetEnumValueFromActiveToggle(playerToggleGroup, RDPlayer.P1);
			data.hideAtStart = RDEditorUtils.GetValueFromActiveToggle(visibilityToggleGroup) == "hide";
			data.cpuMarker = cpuMarker.character;

			Character prevCharacter = data.character;

			// Custom in the picker takes effect only if the event already has a custom name;
			// otherwise data.character keeps its value.
			if (character.character != Character.Custom)
			{
				data.character = (Character)character.character;
			}
			else
			{
				if (!string.IsNullOrEmpty(data.customCharacterName))
				{
					data.character = Character.Custom;
				}
			}

			// After a character change, a pulse sound still set to the old character's default
			// follows to the new one. Default keys lose their first 3 characters (sndShaker
			// becomes Shaker), and characters without an entry fall back to sndShaker. The
			// dropdown is set with isUpdatingUI raised.
			if (prevCharacter != data.character)
			{
				string prevDefaultPPKey = GC.defaultCharacterPulseSounds.ContainsKey(prevCharacter) ? GC.defaultCharacterPulseSounds[prevCharacter] : "sndShaker";
				prevDefaultPPKey = prevDefaultPPKey.Remove(0, 3);

				string newDefaultPPKey = GC.defaultCharacterPulseSounds.ContainsKey(data.character) ? GC.defaultCharacterPulseSounds[data.character] : "sndShaker";
				newDefaultPPKey = newDefaultPPKey.Remove(0, 3);

				if (data.pulseSound.filename == prevDefaultPPKey && prevDefaultPPKey != newDefaultPPKey)
				{
					isUpdatingUI = true;

					data.pulseSound.filename = newDefaultPPKey;
					RDEditorUtils.SetValueForEnumArray<SoundEffect>(pulseSound, RDEditorConstants.BeatSounds, data.pulseSound.filename);

					isUpdatingUI = false;
				}
			}
			else
			{
				// With the character unchanged, the sound comes from the dropdown; after a change,
				// the dropdown's value is ignored.
				data.pulseSound.filename = RDEditorUtils.GetCurrentSound(pulseSound, RDEditorConstants.BeatSounds);
			}

			// A non-integer offset leaves the stored offset as it was.
			if (int.TryParse(offset.text, out int offsetVal))
			{
				data.pulseSound.offset = offsetVal;
			}

			data.pulseSound.volume = GetNewValue(data.pulseSound.volume, volume, volumeSlider);
			data.pulseSound.pitch = GetNewValue(data.pulseSound.pitch, pitch, pitchSlider);
			data.pulseSound.pan = GetNewValue(data.pulseSound.pan, pan, panSlider);
			data.pulseSound.Validate();

			// Only 1 to 6 is stored; 7, 0, negatives or text become null, which the UI and the row
			// treat as 7. E.g. "3" gives 3 and "7" gives null.
			data.length = int.TryParse(length.text, out int lengthVal) && lengthVal < 7 && lengthVal > 0 ? lengthVal : (int?)null;

			// Keeps the following refresh from rebuilding the room dropdown.
			updateRoomDropdown = false;

			UpdateUIInternal(levelEvent);
		}

		public void ShowSelectorForPulseSound()
		{
			string pulseSoundPath = RDEditorUtils.ShowFileSelectorForAudio(RDString.Get("editor.dialog.selectBeatSound"));

			// An empty result leaves the pulse sound unchanged.
			if (!string.IsNullOrEmpty(pulseSoundPath))
			{
				(currentLevelEvent as LevelEvent_MakeRow).pulseSound.filename = pulseSoundPath;

				UpdateUI(currentLevelEvent);
			}
		}

		public void ShowSelectorForCustomCharacter()
		{
			// Importing needs a saved level, known by a non-empty openedFilePath.
			if (string.IsNullOrEmpty(editor.openedFilePath))
			{
				RDEditorUtils.AskUserToSaveLevel(RDString.Get("editor.dialog.saveBeforeImporting"));
				return;
			}

			scnEditor.PauseIfUnpaused();

			string ccJsonPath = UnityFileDialog.FileBrowser.PickFile(scnEditor.GetLastUsedFolder(), RDString.Get("editor.dialog.jsonFileFormat"), GC.SupportedJSONFiles, RDString.Get("editor.dialog.selectCustomCharacter"));

			LoadCustomCharacterFromPath(ccJsonPath);
		}

		public void UpdateCPUMarkerImage()
		{
			Dictionary<string, Sprite> markers = RowEntity.markersDict;
			// Sprite keys are the character name plus "1", e.g. Otto gives Otto1. A missing key
			// keeps the previous sprite.
			string key = cpuMarker.character + "1";
			if (markers.ContainsKey(key))
			{
				cpuMarkerImage.sprite = markers[key];
				cpuMarkerImage.rectTransform.sizeDelta = cpuMarkerImage.sprite.rect.size;
			}

			// BlankCPU lets the label reach the right edge; any other marker leaves 20 units for
			// the image.
			cpuLabelTrans.offsetMax = cpuLabelTrans.offsetMax.WithX(cpuMarker.character == Character.BlankCPU ? 0 : -20f);
		}

		public void LoadCustomCharacterFromPath(string ccJsonPath, bool placeFilesInSubFolder = false, bool fromCustomCharactersFolder = false)
		{
			// If initialization fails, the row is left unchanged.
			if (!RDEditorUtils.InitializeCustomCharacterFromPath(ccJsonPath, placeFilesInSubFolder: placeFilesInSubFolder,
				fromCustomCharactersFolder: fromCustomCharactersFolder)) { return; }

			LevelEvent_MakeRow row = currentLevelEvent as LevelEvent_MakeRow;
			row.character = Character.Custom;
			// The name is the json file name without its extension, e.g. Bob.json gives Bob.
			row.customCharacterName = Path.GetFileNameWithoutExtension(ccJsonPath);
			row.UpdateCustomCharacter(false, editorRowHeader: true);
			(currentLevelEvent as LevelEvent_MakeRow).muteBeats = false;

			editor.tabSection_rows.UpdateUI();
			UpdateUI(currentLevelEvent);
		}
	}
}
