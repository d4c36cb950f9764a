/*
 * Drives one header cell beside the editor's row list. Each instance is bound to a header slot by
 * index, and GetRowDataIndex maps that slot plus the selected page (room) to a position in
 * editor.rowsData. UpdateUI fills the cell from a row's data in one of two ways: as a live row
 * with a character preview, number label and player colour, or as the empty slot after the last
 * row that only shows the add button. AddButtonClick builds a new MakeRow event for the current
 * page and hands it to the editor. Select then opens it through the static ShowPanel, which stores
 * the row as editor.selectedRowIndex and editor.lastUsedRow; UpdateBackgroundColor uses
 * lastUsedRow for highlighting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class RowHeader : RDEditorBase
    {
        /// <summary>
        /// Slot position of this header within the selected page, counted only over rows whose room
        /// matches that page; it is not an index into editor.rowsData.
        /// </summary>
        public int index;

        [Header("Objects")]
        public Image background;
        public Button addButton;
        public Text rowNumberText;
        public RawImage characterImage;
        public Image rowTypeIcon;
        public Image muteBeats;
        public Sprite classicIcon;
        public Sprite oneshotIcon;
        public Sprite normalBackground;
        public Sprite checkeredBackground;

        /// <summary>
        /// The material is copied per header so that setting _HasPalette on one header's preview
        /// image does not change the material used by the others.
        /// </summary>
        public void Awake()
        {
            // Set the material for UIPalette
            characterImage.material = new Material(gc.UIPaletteMaterial);
        }

        public void AddButtonClick()
        {
            // Builds a row placed in the currently selected page, with a random character and a
            // pulse sound taken from that character's default or, failing that, from a random beat
            // sound.
            LevelEvent_MakeRow data = new LevelEvent_MakeRow();

            // Get row properties
            data.rooms = new int[] { editor.selectedRowsTabPageIndex };

            data.character = RDUtils.GetRandomItem(RDEditorConstants.AvailableRandomCharacters);
            string defaultPulseSoundForCharacter = RDUtils.GetDefaultPulseSoundForCharacter(data.character, true);
            // When the character has no default pulse sound, a random beat sound is used, and a
            // random pick of "None" is replaced by "Shaker" so the new row always gets a named
            // sound.
            if (RDUtils.IsNullOrEmpty(defaultPulseSoundForCharacter))
            {
                defaultPulseSoundForCharacter = RDUtils.GetRandomItem(RDEditorConstants.BeatSounds).ToString();
                if (defaultPulseSoundForCharacter == "None")
                {
                    defaultPulseSoundForCharacter = "Shaker";
                }
            }
            data.pulseSound = new SoundData(defaultPulseSoundForCharacter, "pulseSound", "pulseSoundVolume", "pulseSoundPitch", "pulseSoundPan", "pulseSoundOffset", "groupSubtype", "used");

            // Deselect beat/cond/play/tile event selection
            editor.DeselectAllEventControls();

            // After the row is added, the rows tab is refreshed and Select opens the inspector
            // from this header's slot index. That slot points at the new row when this header is
            // the trailing slot that shows the add button.
            editor.AddNewRow(data);
            tabSection_rows.UpdateUI();
            LevelEditorPlaySound("sndEditorPanelCreate", "LevelEditorActive");
            Select();
        }

        public void ShowButtonClick()
        {
            Select();
        }

        public void Select()
        {
            // GetRowDataIndex turns the slot and page into a rowsData position before the panel is
            // shown.
            RowHeader.ShowPanel(GetRowDataIndex(index, editor.selectedRowsTabPageIndex));
        }

        public void MuteBeatsClick()
        {
            // The flag is flipped on the row data itself and the icon mirrors the new value
            // immediately, without a full UpdateUI.
            int rowIndex = GetRowDataIndex(index, editor.selectedRowsTabPageIndex);

            LevelEvent_MakeRow rowData = editor.rowsData[rowIndex];
            rowData.muteBeats = !rowData.muteBeats;
            muteBeats.enabled = rowData.muteBeats;
        }

        /// <summary>
        /// Always shows the MakeRow inspector and stores the index as both selected and last used
        /// row. It only loads the row into the panel and refreshes the rows tab when the index is
        /// below rowsData.Count. GetRowDataIndex returns rowsData.Count when the page has no row at
        /// that slot, so such a call opens the panel without filling it.
        /// </summary>
        public static void ShowPanel(int rowIndex)
        {
            scnEditor editor = scnEditor.instance;

            var inspectorPanel = editor.inspectorPanelManager.Get<InspectorPanel_MakeRow>();
            InspectorPanel.ShowPanel(inspectorPanel.transform, RDString.Get("editor.MakeRow"), Tab.Rows);

            editor.selectedRowIndex = rowIndex;
            editor.lastUsedRow = rowIndex;

            // Update panel UI
            if (rowIndex < editor.rowsData.Count)
            {
                inspectorPanel.currentLevelEvent = editor.rowsData[rowIndex];
                inspectorPanel.UpdateUI(inspectorPanel.currentLevelEvent);
                ((TabSection_Rows)editor.tabSections[(int)Tab.Rows]).UpdateUI(); // highlight selected row
            }
        }

        public void UpdateUI(LevelEvent_MakeRow rowData, bool isActive, bool isNextToLastRow)
        {
            // 1-based position of rowData in the whole editor.rowsData list, not within the page;
            // it becomes the shown number and, minus one, the index into game.rows.
            int indexInRoom = editor.rowsData.IndexOf(rowData) + 1;

            // Sync active status
            if (isActive)
            {
                // The preview image starts hidden and is re-enabled only once animation data is
                // found. Oneshot rows get the oneshot icon and all others the classic one, and
                // rows hidden at start get the checkered background.
                muteBeats.enabled = rowData.muteBeats;
                characterImage.enabled = false;
                background.enabled = true;
                rowTypeIcon.enabled = true;
                rowTypeIcon.sprite = rowData.rowType == RowType.Oneshot ? oneshotIcon : classicIcon;
                background.sprite = rowData.hideAtStart ? checkeredBackground : normalBackground;

                Character character = rowData.character;
                string characterName = (rowData.character == Character.Custom ? rowData.customCharacterName : rowData.character.ToString());
                string texLabel = characterName;
                CustomAnimationData data;
                bool shouldShowText = true;

                // Custom characters are looked up by customCharacterName in
                // editor.customCharacterData. When that data is missing, a message is printed, no
                // preview is drawn and the name stays in texLabel so the label shows it as text.
                // Built-in characters read from scrChar.baseCharacterAnimations.
                if (character == Character.Custom)
                {
                    if (!editor.customCharacterData.TryGetValue(characterName, out data))
                    {
                        RDBaseDllDummy.printem($"Custom character data for {characterName} hasn't been loaded.");
                        shouldShowText = false;
                    }
                }
                else
                {
                    data = scrChar.baseCharacterAnimations[character];
                }

                if (shouldShowText)
                {
                    Texture2D tex = data.mainTexture;
                    var uv = data.GetUVsForSheetFrame(data.rowPreviewFrame);

                    characterImage.texture = data.mainTexture;
                    // Pixel offsets and sprite size are divided by the texture size to get UV
                    // units added to the frame's corner; e.g. an x offset of 16 on a 512-wide
                    // texture adds 0.03125 to u.
                    float offsetX = data.rowPreviewOffset.x * 1f / tex.width;
                    float offsetY = data.rowPreviewOffset.y * 1f / tex.height;
                    float width = data.spriteSize.x * 1f / tex.width;
                    float height = data.spriteSize.y * 1f / tex.height;
                    characterImage.uvRect = new Rect(uv[0].x + offsetX, uv[0].y + offsetY, width, height);
                    characterImage.enabled = true;

                    // Size the RawImage to the sprite rather than the whole texture.
                    characterImage.rectTransform.sizeDelta = data.spriteSize;

                    // Odd numbers are off center.
                    float checkX = data.spriteSize.x % 2 == 0 ? 0f : -0.5f;
                    float checkY = data.spriteSize.y % 2 == 0 ? 0f : -0.5f;
                    // An odd sprite dimension shifts the image half a pixel along that axis, e.g.
                    // a 33x48 sprite is placed at (-0.5, 0).
                    characterImage.rectTransform.anchoredPosition = new Vector2(checkX, checkY);

                    // A scale of 0 means fit automatically: sprites taller than 48 pixels shrink
                    // so their height becomes 48 (a 96-tall sprite is halved), and shorter ones
                    // keep native size. Any other scale multiplies the sprite size.
                    if (data.rowPreviewScale == 0)
                    {
                        if (data.spriteSize.y > 48) // If higher than default editor row size
                            characterImage.rectTransform.sizeDelta /= (data.spriteSize.y / 48f);
                    }
                    else
                        characterImage.rectTransform.sizeDelta *= data.rowPreviewScale;

                    // With the picture drawn, the character name is dropped from the label.
                    texLabel = ""; // Don't show in text
                }

                characterImage.material.SetInt("_HasPalette", 0);

                rowNumberText.text = indexInRoom.ToString() + ".";
                // The number gets a bracketed 1-based partner row. When not scrubbing and a game
                // exists, a shadow row shows its host from the running game; otherwise a mimicking
                // row shows the row it mimics. E.g. row 3 mimicking row index 0 reads "3.(1)".
                if (!editor.scrubbing && game && game.rows[indexInRoom - 1].isShadow)
                    rowNumberText.text += $"({game.rows[indexInRoom - 1].shadowOrHostID + 1})";
                else if (rowData.mimicsRow)
                    rowNumberText.text += $"({rowData.rowToMimic + 1})";

                // The label ends with a space and the name, or only a space when the preview is
                // shown.
                rowNumberText.text += $" {texLabel}";
                rowNumberText.enabled = true;
            }
            else
            {
                // Inactive slots hide their label, icons and background; the preview is hidden by
                // deactivating its GameObject further down.
                background.enabled = false;
                rowNumberText.enabled = false;
                rowTypeIcon.enabled = false;
                muteBeats.enabled = false;
            }

            if (isActive)
            {
                Color blue = RXUtils.HexToColor("00cdff");
                Color red = RXUtils.HexToColor("ff0000");
                Color gray = RXUtils.HexToColor("808080");

                // In two-player mode the number is blue for P1, red for P2 and gray for any other
                // player. In single-player mode only CPU rows are gray and the rest are white.
                // Inactive slots keep their previous colour.
                if (GC.twoPlayerMode)
                {
                    if (rowData.player == RDPlayer.P1)
                    {
                        rowNumberText.color = blue;
                    }
                    else if (rowData.player == RDPlayer.P2)
                    {
                        rowNumberText.color = red;
                    }
                    else
                    {
                        rowNumberText.color = gray;
                    }
                }
                else
                {
                    if (rowData.player == RDPlayer.CPU)
                    {
                        rowNumberText.color = gray;
                    }
                    else
                    {
                        rowNumberText.color = Color.white;
                    }
                }
            }

            // Also show next to last
            gameObject.SetActive(isActive || isNextToLastRow);
            // The header object stays on for the slot after the last row so its add button remains
            // clickable. The label and preview show only for live rows, and the add button only on
            // that trailing slot.
            rowNumberText.gameObject.SetActive(isActive);
            addButton.gameObject.SetActive(isNextToLastRow);
            characterImage.gameObject.SetActive(isActive);

            UpdateBackgroundColor(rowData);
        }

        public void UpdateBackgroundColor(LevelEvent_MakeRow rowData)
        {
            // A header is highlighted when its row's position equals editor.lastUsedRow; a null
            // row is never highlighted.
            bool isSelected = (rowData != null &&
                               editor.lastUsedRow == editor.rowsData.IndexOf(rowData));
            background.color = isSelected ? RXUtils.HexToColor("00D5FF").WithAlpha(0.68235296f) : Color.black.WithAlpha(0.23529412f);
        }

        /// <summary>
        /// Walks rowsData counting only rows in the given page and returns the overall position of
        /// the rowHeaderIndex-th one; e.g. rooms [0,1,0,1] with slot 1 on page 1 returns 3. If the
        /// page has fewer rows, the loop runs out and rowsData.Count is returned.
        /// </summary>
        public static int GetRowDataIndex(int rowHeaderIndex, int page)
        {
            int index = 0;
            int indexInRoom = 0;
            foreach (LevelEvent_MakeRow rowData in scnEditor.instance.rowsData)
            {
                if (rowData.room == page)
                {
                    if (rowHeaderIndex == indexInRoom) break;
                    indexInRoom++;
                }
                index++;
            }

            return index;
        }

        /// <summary>
        /// Looks up the tk2d clip named "&lt;character&gt;_&lt;expression&gt;" from the character's
        /// expressionPassed and returns the sprite id of its last frame, or -1 when no clip has
        /// that name.
        /// </summary>
        public static int CharacterToSpriteId(Character character)
        {
            RDConstants rDConstants = RDConstants.data;
            tk2dSpriteAnimation anim = rDConstants.animations_char;

            string chara = character.ToString();
            string expression = GC.characterExpressions[character].expressionPassed;

            string name = chara + '_' + expression;

            tk2dSpriteAnimationClip clip = anim.GetClipByName(name);
            if (clip == null) return -1;

            tk2dSpriteAnimationFrame[] frames = clip.frames;
            return frames[frames.Length - 1].spriteId;
        }
    }
}
