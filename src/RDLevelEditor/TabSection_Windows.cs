/*
 * Windows tab section with a labelled live preview for each virtual window. Setup numbers the
 * labels and adds hover triggers on the previews that swap the editor's game view as the rooms tab
 * does. It also adds label triggers that colour every window border while the pointer is over any
 * label. Update mirrors each simulated window view into its preview and greys the labels of
 * missing or hidden windows.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using static RDLevelEditor.RDEditorConstants;

namespace RDLevelEditor {
  public class TabSection_Windows : TabSection {
    public Text[] labels;

    public RawImage[] previews;
    public Image[] previewBorders;

    public RectTransform listRect;

    [NonSerialized] public bool coloredWindows;

    public override void Setup() {
      var i = 0;
      foreach(Text label in labels) {
        label.text = RDString.Get("editor.windowIndex").Replace("[index]", (i+1).ToString());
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

          VirtualWindowChoreographer vwc = (game.windowChoreographer as VirtualWindowChoreographer);

          if (vwc != null)
            camera = vwc.controller.camera;
          else
            camera = sc.hudCamera;

          previewRawImage.texture = camera.targetTexture;
        };
        i++;
      }

      foreach(Text label in labels) {
        RDEventTrigger trigger = label.gameObject.AddComponent<RDEventTrigger>();
        trigger.onPointerEnter = (PointerEventData data) => {
          TurnColoredWindows(true);
        };
        trigger.onPointerExit = (PointerEventData data) => {
          TurnColoredWindows(false);
        };
      }
    }

    /// <summary>
    /// Sets the editor's flag and recolours each label outline and preview border, matched by
    /// position, with that window's colour, or a shared default when turned off.
    /// </summary>
    void TurnColoredWindows(bool enabled) {
      editor.coloredWindows = enabled;

      int i = 0;
      foreach(Text label in labels) {
        Color borderColor = enabled ? RDEditorConstants.windowColors[i] : RXUtils.HexToColor("316169");
        label.GetComponent<EightSidedOutline>().effectColor = borderColor;
        previewBorders[i].color = borderColor;
        i++;
      }
    }

    void Update() {
      // Does nothing unless the simulated window display is active, the choreographer is virtual
      // and views exist.
      if (game == null || !game.simulateWD.gameObject.activeSelf || game.windowChoreographer == null || !(game.windowChoreographer is VirtualWindowChoreographer) || game.simulateWD.views == null) return;

      var i = 0;
      foreach(RawImage previewRI in previews) {
        VirtualWindowView[] views = game.simulateWD.views;

        // Previews beyond the number of views go black; because && stops early, dancers is read
        // only for windows that have a view.
        bool viewExists = i < views.Length;

        if (viewExists) {
          VirtualWindowView view = views[i];
          previewRI.texture = view.rawImage.texture;
          previewRI.color = Color.white;
        } else {
          previewRI.texture = null;
          previewRI.color = Color.black;
        }

        labels[i].color = viewExists && game.windowChoreographer.dancers[i].visible ? Color.white : Color.grey;
        i++;
      }
    }

    public override string DefaultControlName() {
      return "Window";
    }
  }
}
