/*
 * Edits a make-sprite level event from the inspector. Awake wires the visibility, preview, depth
 * and room controls and fills the character picker, whose end-edit handler loads either a custom
 * character from the characters folder or a built-in one. UpdateUIInternal pushes the event's
 * values into the widgets; SaveInternal reads them back and re-renders, using the shared
 * updateRoomDropdown flag so a save does not rebuild the room dropdown. Changing the room moves
 * the event's timeline controls into the new room's container. Image files chosen from disk are
 * copied beside the opened level file, with an overwrite prompt when a file of that name is
 * already there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;

namespace RDLevelEditor
{
	public class InspectorPanel_MakeSprite : InspectorPanel
	{
		public Text filename;
		public CharacterPicker character;
		public Dropdown room;
		public ToggleGroup visibility;
		public ToggleGroup previewToggle;
		/// <summary>
		/// Moved down to -35 when a load error line is shown and back to -20 when it is not.
		/// </summary>
		public RectTransform container;
		public InputField depth;

		public Text characterErrorText;
		
		
		/// <summary>
		/// SaveInternal sets this false just before calling UpdateUIInternal, so a save-triggered
		/// refresh keeps the dropdown as it is; UpdateUIInternal sets it back to true at its end.
		/// </summary>
		private bool updateRoomDropdown;

		private void Awake()
		{
			base.Awake();

			// Visibility and preview edits also refresh the sprites tab; depth registers with no
			// extra callback.
			AddOnEditListeners(tabSection_sprites.UpdateUI, visibility);
			AddOnEditListeners(tabSection_sprites.UpdateUI, previewToggle);
			AddOnEditListeners(null, depth);
			AddOnEditListeners(RoomDropdownWasUpdated, room);

			// The picker lists Beans first, then the available dialogue characters, then the
			// sprite-only characters.
			List<Character> characters = RDEditorUtils.GetAvailableDialogueCharacters();
			characters.Insert(0, Character.Beans);
			characters.AddRange(RDEditorConstants.AvailableSpriteCharacters);
			character.availableCharacters = characters.ToArray();

			// The lambda's character parameter hides the field of the same name; a Custom choice
			// is resolved by the picker's custom name, and any other choice clears the filename.
			character.onEndEdit += delegate(Character character, string expression, string customCharacter)
			{
				if (character == Character.Custom)
				{
					LoadCustomCharacterFromCharactersFolder(customCharacter);
				}
				else
				{
					LoadDefaultCharacter(character);
				}
			};

			// Makes the first UpdateUIInternal build the room dropdown.
			updateRoomDropdown = true;
		}

		/// <summary>
		/// Returns without changes when the dropdown value equals the event's room; otherwise all
		/// steps run inside one SaveStateScope.
		/// </summary>
		public void RoomDropdownWasUpdated()
		{
			int previousRoom = currentLevelEvent.room;
			int newRoom = room.value;

			if (previousRoom != newRoom)
			{
				using (new SaveStateScope())
				{
					LevelEvent_MakeSprite makeSprite = currentLevelEvent as LevelEvent_MakeSprite;
					// The event's index in spritesData selects its control list in
					// eventControls_sprites, so the two collections must stay in the same order.
					int makeSpriteIndex = editor.spritesData.IndexOf(makeSprite);
					List<LevelEventControl_Base> controlList = editor.eventControls_sprites[makeSpriteIndex];

					currentLevelEvent.room = newRoom;

					foreach (LevelEventControl_Base control in controlList)
					{
						control.levelEvent.room = newRoom;
						// Passing false keeps each control's local layout relative to its new room
						// container.
						control.transform.SetParent(tabSection_sprites.container[newRoom].transform,false);
					}
					// Repeats the downward move until the editor returns false, so the sprite ends
					// as low in its new room as that call allows.
					while (editor.MoveSpriteVertically(currentLevelEvent as LevelEvent_MakeSprite,VerticalDirection.Down)) {}
					// Every sprite's controls are refreshed, since the move can shift the others
					// too.
					foreach (List<LevelEventControl_Base> list in editor.eventControls_sprites)
					{
						foreach (LevelEventControl_Base control in list)
						{
							control.UpdateUI();
						}
					}
					// Switches the sprites tab to the new room's page so the moved sprite is in
					// view.
					editor.tabSection_sprites.ChangePage(newRoom);
					tabSection_sprites.UpdateUI();
					UpdateRoomDropdown();
				}
			}
		}

		/// <summary>
		/// Rebuilds the four room options and then reselects the event's own room.
		/// </summary>
		public void UpdateRoomDropdown()
		{
			room.ClearOptions();
			
			int originalRoomValue = currentLevelEvent.room;

			// Room values must be 0 to 3; any other room on a sprite event throws
			// IndexOutOfRangeException here.
			int[] spritesInRoom = new int[4];

			foreach (LevelEvent_MakeSprite levelEvent in editor.spritesData)
			{
				spritesInRoom[levelEvent.room]++;
			}

			List<string> optionNames = new List<string>();

			for (int i = 0; i < 4; i++)
			{
				// The localized template's "[index]" is replaced with 1 to 4, so room 0 is shown
				// as index 1.
				string option = RDString.Get("editor.roomIndex").Replace("[index]",(i + 1).ToString());
				optionNames.Add(option);
			}

			room.AddOptions(optionNames);
			// If this assignment reaches RoomDropdownWasUpdated, that method finds the room
			// unchanged and returns.
			room.value = originalRoomValue;
		}

		/// <summary>
		/// Reads the event from currentLevelEvent, not the parameter; the "show"/"hide" and
		/// "on"/"off" values must match those SaveInternal compares against.
		/// </summary>
		public override void UpdateUIInternal(LevelEvent_Base levelEvent)
		{
			LevelEvent_MakeSprite makeSprite = (LevelEvent_MakeSprite) currentLevelEvent;

			RDEditorUtils.SetValue(visibility,makeSprite.visible ? "show" : "hide");
			RDEditorUtils.SetValue(previewToggle,makeSprite.preview ? "on" : "off");

			// Built-in characters show the localized key "enum.Character.<name>.short"; custom
			// ones show the filename, or the localized "none" when it is empty.
			if (makeSprite.character != Character.Custom)
			{
				filename.text = RDString.Get("enum.Character." + makeSprite.character + ".short");
			}
			else
			{
				filename.text = makeSprite.filename;

				if (RDUtils.IsNullOrEmpty(filename.text))
				{
					filename.text = RDString.Get("editor.none");
				}
				if (makeSprite.failedLoadingCustomCharacter)
				{
					characterErrorText.text = RDString.Get("editor.MakeSprite.spriteData.failedLoading") + " " + makeSprite.filename;
					characterErrorText.font = RDString.GetAppropiateFontForString(characterErrorText.text);
					container.anchoredPosition = new Vector2(container.anchoredPosition.x,-35f);
				}
				else
				{
					characterErrorText.text = string.Empty;
					container.anchoredPosition = new Vector2(container.anchoredPosition.x,-20f);
				}
			}

			if (updateRoomDropdown)
			{
				UpdateRoomDropdown();
			}


			depth.text = makeSprite.depth.ToString();

			updateRoomDropdown = true;
		}

		protected override void SaveInternal(LevelEvent_Base levelEvent)
		{
			// don't save if the inspector isn't active, as some of the tag inputs wont have updated
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			LevelEvent_MakeSprite makeSprite = (LevelEvent_MakeSprite) levelEvent;

			makeSprite.visible = (RDEditorUtils.GetValueFromActiveToggle(visibility) == "show");
			makeSprite.preview = (RDEditorUtils.GetValueFromActiveToggle(previewToggle) == "on");

			int newDepth;
			// When parsing fails newDepth stays 0, so text such as "abc" saves depth 0.
			Int32.TryParse(depth.text,out newDepth);
			makeSprite.depth = newDepth;

			updateRoomDropdown = false;

			UpdateUIInternal(levelEvent);
		}

		
		/// <summary>
		/// A path ending in ".json" is passed to InitializeCustomCharacterFromPath and stored
		/// without its extension; any other path is treated as an image file and stored with its
		/// extension.
		/// </summary>
		public void LoadCustomCharacterFromPath(string spritePath, bool placeFilesInSubFolder = false, bool fromCustomCharactersFolder = false)
		{
			bool loadedCustomCharacterWithJson = spritePath.EndsWith(".json");
			
			LevelEvent_MakeSprite levelEvent = currentLevelEvent as LevelEvent_MakeSprite;
			
			string characterFilename = loadedCustomCharacterWithJson ? Path.GetFileNameWithoutExtension(spritePath) : Path.GetFileName(spritePath);;
			bool success = false;
			
			if (loadedCustomCharacterWithJson)
			{
				success = RDEditorUtils.InitializeCustomCharacterFromPath(spritePath,placeFilesInSubFolder,fromCustomCharactersFolder,true);
				
				if (success)
				{
					levelEvent.filename = characterFilename;
					levelEvent.character = Character.Custom;
				}
			}
			else
			{
				// If the level sits in folder A and B/cat.png is chosen, newPath is A/cat.png, and
				// "cat.png" is stored as the filename.
				string openedFileFolder = Path.GetDirectoryName(editor.openedFilePath);
				string chosenFileFolder = Path.GetDirectoryName(spritePath);
				
				string newPath = Path.Combine(openedFileFolder,characterFilename);

				if (openedFileFolder != chosenFileFolder)
				{
					// An existing target opens a dialog, and the method returns at once; only
					// option 0 (overwrite) copies the file and applies the same updates as the
					// success path below, while cancel leaves the event unchanged.
					if (RDFile.Exists(newPath))
					{
						editor.dialog.Show(RDString.Get("editor.dialog.overwriteFiles").Replace("[files]",Path.GetFileName(newPath)), new string[2] {
							RDString.Get("editor.dialog.overwrite"),
							RDString.Get("editor.PublishLevel.dialogCancel")
						}, delegate (int option)
						{
							editor.dialog.Hide(delegate
							{
								switch (option)
								{
									case 0:
										File.Copy(spritePath,newPath,true);
										levelEvent.filename = characterFilename;
										levelEvent.character = Character.Custom;
										levelEvent.UpdateCustomCharacter(false,true);
										editor.tabSection_sprites.UpdateUI();
										UpdateUI(currentLevelEvent);
										break;
								}
							});
						});
						return;
					}
					else
					{
						// Plain copy, used only when no file of that name exists yet.
						File.Copy(spritePath,newPath);
					}
				}

				// An image already in the level's folder is used in place without copying.
				levelEvent.filename = characterFilename;
				levelEvent.character = Character.Custom;
				success = true;
			}

			
			
			// Reloads the character into the editor's character data, then refreshes the sprites
			// tab and this panel.
			if (success)
			{
				levelEvent.UpdateCustomCharacter(false,true);
				editor.tabSection_sprites.UpdateUI();
				
				UpdateUI(currentLevelEvent);
			}
		}

		/// <summary>
		/// Does nothing unless the folder CustomCharactersPath/&lt;name&gt; exists.
		/// </summary>
		private void LoadCustomCharacterFromCharactersFolder(string customCharName)
		{
			string customCharFolderPath = Path.Combine(LevelValidation.CustomCharactersPath,customCharName);

			if (RDDirectory.Exists(customCharFolderPath))
			{
				// The json must share the folder's name, for example cat/cat.json.
				string jsonPath = Path.Combine(customCharFolderPath,customCharName + ".json");
				LoadCustomCharacterFromPath(jsonPath,true,true);
			}
		}

		private void LoadDefaultCharacter(Character character)
		{
			LevelEvent_MakeSprite levelEvent = currentLevelEvent as LevelEvent_MakeSprite;
			
			// The filename is cleared because a non-empty filename makes the event count as custom
			// in Decode and EnableCharacterIf.
			levelEvent.filename = string.Empty;

			levelEvent.character = character;
			
			editor.tabSection_sprites.UpdateUI();
			UpdateUI(currentLevelEvent);
		}

		/// <summary>
		/// Requires a saved level, since image files are copied next to openedFilePath; a cancelled
		/// or empty pick changes nothing.
		/// </summary>
		public void OpenFileSelector()
		{
			if (string.IsNullOrEmpty(editor.openedFilePath))
			{
				RDEditorUtils.AskUserToSaveLevel(RDString.Get("editor.dialog.saveBeforeImporting"));
				return;
			}
			
			scnEditor.PauseIfUnpaused();

			string chosenPath = UnityFileDialog.FileBrowser.PickFile(scnEditor.GetLastUsedFolder(), RDString.Get("editor.dialog.jsonFileFormat"), GC.SupportedSpriteFiles, RDString.Get("editor.dialog.selectSprite"));
			
			if (!RDUtils.IsNullOrEmpty(chosenPath))
			{
				LoadCustomCharacterFromPath(chosenPath);
			}
		}
	}
}
