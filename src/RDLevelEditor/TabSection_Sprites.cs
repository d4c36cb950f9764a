/*
 * Sprites tab section whose header list is rebuilt for each room page, with one SpriteHeader per
 * sprite on the page plus a trailing add slot. UpdateUIInternal first matches the headers to the
 * selected page, then gives each header its sprite or null. LateUpdate keeps the header list's
 * vertical position in step with the timeline's scrolled content.
 */
using System.Collections.Generic;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;
using static RDLevelEditor.RDEditorConstants;

namespace RDLevelEditor {
  public class TabSection_Sprites : TabSection {
    [Header("Tab-Specific")]
    public Text roomPagesLabel;

    public RectTransform headersListRect;
    public GameObject headerPrefab;
    public List<GameObject> spriteHeaders;
    /// <summary>
    /// NaN never equals a number, so the first LateUpdate always syncs the position.
    /// </summary>
    private float verticalScrollRectLastY = float.NaN;

    public override void Setup() {
      base.Setup();

      roomPagesLabel.text = RDString.Get("editor.room");
      RDStringToUIText.Apply(roomPagesLabel);
    }

    public override void UpdateUI() {
      UpdateUIInternal(false);
    }
    

    public void UpdateUIInternal(bool justUpdateBackgroundColor) {
      UpdateHeadersToPage(editor.selectedSpritesTabPageIndex);

      var pageRowsData = editor.currentPageSpritesData;
      var rowCount = pageRowsData.Count;

      // Runs rowCount + 1 times; the last pass is the add slot.
      for (var i = 0; i < rowCount+1; i++) {
        bool isActive = i < rowCount;
        bool isNextToLastSprite = i == rowCount;

        LevelEvent_MakeSprite spriteData = isActive ? pageRowsData[i] as LevelEvent_MakeSprite : null;

        SpriteHeader header = spriteHeaders[i].GetComponent<SpriteHeader>();

        if (justUpdateBackgroundColor)
          header.UpdateBackgroundColor(spriteData); // used in editor.SetSelectedEventControls()
        else
          header.UpdateUI(spriteData, isActive, isNextToLastSprite);
      }
    }

    public void UpdateHeadersToPage(int index) {
      List<LevelEvent_MakeSprite> spritesInPage = new List<LevelEvent_MakeSprite>();
      foreach(LevelEvent_MakeSprite spriteData in editor.spritesData) {
        if (spriteData.room == index) {
          spritesInPage.Add(spriteData);
        }
      }

      int spriteCount = spritesInPage.Count;
      int headersCount = spriteHeaders.Count;

      // Only the count is compared, so moving to a page with the same number of sprites keeps the
      // existing headers.
      if (spriteCount + 1 == headersCount) return;

      // poorly optimized but i think it's fine to destroy them because
      // they were either created from the codeless preset being resized
      // (which rarely happens), or from UpdateHeaderToPage where
      // the amount of spriteHeaders needs to be changed because
      // spriteHeaders aren't saved between pages, each page will create
      // new ones
      for (int i = 0; i < headersCount; i++) {
        Destroy(spriteHeaders[i]);
      }
      spriteHeaders.Clear();

      // New headers get their page position as index, and the list height becomes cellHeight ×
      // (sprites + 1), e.g. 4 cells for 3 sprites.
      for (int i = 0; i < spriteCount+1; i++) {
        var instanceObj = Instantiate(headerPrefab, headersListRect);
        instanceObj.name = "rowHeader" + i;
        instanceObj.GetComponent<SpriteHeader>().index = i;
        spriteHeaders.Add(instanceObj);
      }

      RDUtils.SizeDeltaY(headersListRect, timeline.cellHeight*(spriteCount+1));
      timeline.UpdateMaxUsedY();
    }

    public override void LateUpdate() {
      base.LateUpdate();

      var newY = timeline.scrollViewVertContent.anchoredPosition.y;
      // Skips the update when the scroll position hasn't moved.
      if (newY == verticalScrollRectLastY) return;
      verticalScrollRectLastY = newY;

      RDUtils.AnchorPosY(headersListRect, newY);
    }

    public override string DefaultControlName() {
      return "Sprite";
    }
  }
}
