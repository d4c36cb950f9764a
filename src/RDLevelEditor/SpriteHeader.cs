/*
 * Drives one row header in the editor's sprite list, tied by its index to a sprite on the selected
 * room page. TabSection_Sprites calls UpdateUI on each header with that page's sprite or null, and
 * the header after the last sprite only shows an add button. Clicking a header or adding a sprite
 * goes through Select to the static ShowPanel, which sets the editor's selected sprite and loads
 * it into the MakeSprite inspector panel. The static lookups walk the editor's global sprite list,
 * converting between page-relative header positions, global indices and sprite ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using static RDLevelEditor.RDEditorConstants;
using static RDLevelEditor.TabSection_Sprites;

using Tab = RDLevelEditor.Tab;
using Toggle = UnityEngine.UI.Toggle;

namespace RDLevelEditor {
  public class SpriteHeader : RDEditorBase {
    /// <summary>
    /// Zero-based position among the current page's headers, set when TabSection_Sprites creates
    /// the header; it is not an index into the global sprite list.
    /// </summary>
    public int index;

    [Header("Objects")]
    public Image background;
    public Button addButton;
    public Text rowNumberText;
    public RawImage spriteImage;

    public Sprite normalBackground;
    public Sprite checkeredBackground;

    public void Awake() {
    }

    /// <summary>
    /// Only the header after the last sprite shows this button, so its index equals the page's
    /// sprite count before the add; Select then looks up the sprite at that position.
    /// </summary>
    public void AddButtonClick() {
      LevelEvent_MakeSprite spriteData = new LevelEvent_MakeSprite();
      spriteData.rooms = new int[] {editor.selectedSpritesTabPageIndex};
      editor.DeselectAllEventControls();

      editor.AddNewSprite(spriteData);
      tabSection_sprites.UpdateUI();

      LevelEditorPlaySound("sndEditorPanelCreate", "LevelEditorActive", 1, 1, 0);
      Select();
    }

    public void ShowButtonClick() {
      Select();
    }

    public void Select() {
      ShowPanel(GetSpriteData(index, editor.selectedSpritesTabPageIndex).spriteId);
    }

    /// <summary>
    /// The selected sprite is set even when no sprite has the id; in that case the panel opens
    /// unfilled and only a message is printed.
    /// </summary>
    public static void ShowPanel(string spriteId) {
      scnEditor editor = scnEditor.instance;
      InspectorPanel_MakeSprite ipm_sprite = editor.inspectorPanelManager.Get<InspectorPanel_MakeSprite>();
      InspectorPanel.ShowPanel(ipm_sprite.transform, RDString.Get("editor.MakeSprite"), Tab.Sprites);

      editor.selectedSprite = spriteId;

      LevelEvent_MakeSprite spriteData = GetSpriteData(spriteId);
      if (spriteData != null) {
        ipm_sprite.currentLevelEvent = spriteData;
        ipm_sprite.UpdateUI(ipm_sprite.currentLevelEvent);
        editor.tabSections[(int) Tab.Sprites].UpdateUI();
      } else
        RDBaseDllDummy.printem("it's null!");
    }

    public void UpdateUI(LevelEvent_MakeSprite spriteData, bool isActive, bool isNextToLastSprite) {
      // One-based position in the whole sprite list, not within the page, so a page's first row
      // can read e.g. "3.".
      int spriteDataIndex = editor.spritesData.IndexOf(spriteData) + 1;

      if(isActive) {
        spriteImage.enabled = false;
        background.enabled = true;
        background.sprite = spriteData.visible ? normalBackground : checkeredBackground;
        
        string beansKey = "Beans";
        // Custom characters are keyed by file name, falling back to the Beans key when it is
        // empty; built-in characters use their localized short name.
        string characterKey = spriteData.character == Character.Custom ? (RDUtils.IsNullOrEmpty(spriteData.filename) ? beansKey : spriteData.filename) : RDString.Get("enum.Character."+spriteData.character+".short");
        string labelText = characterKey;

        Dictionary<string, CustomAnimationData> customCharacterData = editor.customCharacterData;

        if(!customCharacterData.ContainsKey(beansKey) && characterKey == beansKey) {
          spriteData.UpdateCustomCharacter(false, true); // no override, but log output
        }

        // Without loaded custom data the preview is skipped and the label keeps the character key.
        if (spriteData.character == Character.Custom && !customCharacterData.ContainsKey(characterKey)) {
          RDBaseDllDummy.printem("Custom character data for "+characterKey+" hasn't been loaded.");
        } else {
          CustomAnimationData animationData;
          if (spriteData.character == Character.Custom)
            animationData = customCharacterData[characterKey];
          else
            animationData = scrChar.baseCharacterAnimations[spriteData.character];

          if (spriteData.preview) {
            Texture2D mainTexture = animationData.mainTexture;
            List<Vector2> animFrames = animationData.GetUVsForSheetFrame(animationData.rowPreviewFrame);

            spriteImage.texture = animationData.mainTexture;
            // Pixel offsets and size are divided by texture size to give normalized UVs; e.g. a
            // 32-pixel frame on a 512-wide sheet gives a width of 0.0625.
            float previewOffsetX = animationData.rowPreviewOffset.x*1f/mainTexture.width;
            float previewOffsetY = animationData.rowPreviewOffset.y*1f/mainTexture.height;
            float spriteSizeX = animationData.spriteSize.x*1f/mainTexture.width;
            float spriteSizeY = animationData.spriteSize.y*1f/mainTexture.height;
            spriteImage.uvRect = new Rect(animFrames[0].x + previewOffsetX, animFrames[0].y + previewOffsetY, spriteSizeX, spriteSizeY);

            spriteImage.enabled = true;
            spriteImage.rectTransform.sizeDelta = (Vector2) animationData.spriteSize;

            // Shifts half a pixel along each odd dimension: a 33×32 sprite is anchored at (-0.5,
            // 0).
            float offsetX = animationData.spriteSize.x % 2 == 0 ? 0 : -0.5f;
            float offsetY = animationData.spriteSize.y % 2 == 0 ? 0 : -0.5f;
            spriteImage.rectTransform.anchoredPosition = new Vector2(offsetX, offsetY);

            // Scale 0 shrinks sprites taller than 48 to 48 high in proportion, e.g. 96×96 becomes
            // 48×48; any other value multiplies both sides.
            if (animationData.rowPreviewScale == 0f) {
              // preview not scaled, default behaviour
              if (animationData.spriteSize.y > 48)
                spriteImage.rectTransform.sizeDelta /= animationData.spriteSize.y/48f;
            } else
              spriteImage.rectTransform.sizeDelta *= animationData.rowPreviewScale;

            labelText = "";
          }
        }

        spriteImage.material.SetInt("_HasPalette", 0);

        rowNumberText.text = $"{spriteDataIndex}. {labelText}";
        rowNumberText.enabled = true;

      } else {
        background.enabled = false;
        rowNumberText.enabled = false;
      }

      // A header stays active only for a sprite or for the trailing add slot.
      gameObject.SetActive(isActive | isNextToLastSprite);
      rowNumberText.gameObject.SetActive(isActive);
      addButton.gameObject.SetActive(isNextToLastSprite);
      spriteImage.gameObject.SetActive(isActive);

      UpdateBackgroundColor(spriteData);
    }

    public void UpdateBackgroundColor(LevelEvent_MakeSprite spriteData) {
      // A null sprite (the add slot) is never highlighted and gets the dim black tint.
      bool isSelected = spriteData != null && editor.lastUsedSprite == spriteData.spriteId;
      background.color = isSelected ? RXUtils.HexToColor("A8E3C3").WithAlpha(0.68235294117647058823529411764706f) : Color.black.WithAlpha(0.23529411764705882352941176470588f);
    }

    /// <summary>
    /// Counts only sprites in the given room. E.g. with rooms [0,1,0,1], page 1 and header 1 give
    /// 3. If the page has too few sprites, the list's count is returned.
    /// </summary>
    public static int GetSpriteDataIndex(int spriteHeaderIndex, int page) {
      int i = 0;
      int pageRowIndex = 0;
      foreach (LevelEvent_MakeSprite spriteData in scnEditor.instance.spritesData) {
        if (spriteData.room == page) {
          if (spriteHeaderIndex == pageRowIndex) break;
          pageRowIndex++;
        }
        i++;
      }
      return i;
    }

    /// <summary>
    /// Returns -1 when no sprite has the id.
    /// </summary>
    public static int GetSpriteDataIndex(string spriteId) {
      int i = 0;
      foreach (LevelEvent_MakeSprite spriteData in scnEditor.instance.spritesData) {
        if (spriteData.spriteId == spriteId) return i;
        i++;
      }

      return -1;
    }

    /// <summary>
    /// Same walk as the index version, but returns the sprite, or null when the page has fewer
    /// sprites.
    /// </summary>
    public static LevelEvent_MakeSprite GetSpriteData(int spriteHeaderIndex, int page) {
      int i = 0;
      foreach (LevelEvent_MakeSprite spriteData in scnEditor.instance.spritesData) {
        if (spriteData.room == page) {
          if(spriteHeaderIndex == i) return spriteData;
          i++;
        }
      }
      return null;
    }

    public static LevelEvent_MakeSprite GetSpriteData(string spriteId) {
      foreach (LevelEvent_MakeSprite spriteData in scnEditor.instance.spritesData) {
        if (spriteData.spriteId == spriteId) return spriteData;
      }

      return null;
    }
  }
}
