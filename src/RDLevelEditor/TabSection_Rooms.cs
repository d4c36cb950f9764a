/*
 * Rooms tab section with a labelled live preview for each room. Setup localizes the labels and
 * adds hover triggers: entering a preview shows its texture in the editor's main game view, and
 * leaving restores the texture of the camera that normally feeds it. Update copies each room's
 * render texture into its preview every frame.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;
using static RDLevelEditor.RDEditorConstants;

namespace RDLevelEditor {
  public class TabSection_Rooms : TabSection {
    [Header("Tab-Specific")]
    public UnityEngine.UI.Text[] labels;

    public RawImage[] previews;

    public RectTransform listRect;

    public override void Setup() {
      int i = 0;
      foreach(Text label in labels) {
        // Labels are numbered from 1 by replacing the [index] placeholder.
        label.text = RDString.Get("editor.roomIndex").Replace("[index]", (i+1).ToString());
        RDStringToUIText.Apply(label, true);
        i++;
      }

      base.Setup();

      i = 0;

      foreach(RawImage previewRI in previews) {
        RDEventTrigger trigger = previewRI.gameObject.AddComponent<RDEventTrigger>();

        RawImage previewRawImage = editor.gameView;

        trigger.onPointerEnter = (PointerEventData data) => {
          if (previewRI.texture != null) previewRawImage.texture = previewRI.texture;
        };

        trigger.onPointerExit = (PointerEventData data) => {
          scrVfxControl sc = scrVfxControl.instance;

          if (sc == null) return;
          Camera camera;

          // Restores the virtual window controller's camera when a virtual choreographer is in
          // use, otherwise the HUD camera.
          VirtualWindowChoreographer vwc = (game.windowChoreographer as VirtualWindowChoreographer);

          if (vwc != null)
            camera = vwc.controller.camera;
          else
            camera = sc.hudCamera;

          previewRawImage.texture = camera.targetTexture;
        };
        i++;
      }
    }

    void Update() {
      if (game == null) return;
      if (game.rooms == null) return;

      var i = 0;
      // Rooms are paired with previews by position; a room whose camera is disabled gets a black,
      // empty preview.
      foreach(RDRoom room in game.rooms) {
        RawImage rawImage = previews[i];
        if (room.camera.enabled) {
          rawImage.texture = room.renderTexture;
          rawImage.texture.filterMode = FilterMode.Point;
          rawImage.color = Color.white;
        } else {
          rawImage.texture = null;
          rawImage.color = Color.black;
        }

        i++;
      }
    }

    public override string DefaultControlName() {
      return "ShowRooms";
    }
  }
}
