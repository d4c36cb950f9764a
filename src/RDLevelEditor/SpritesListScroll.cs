/*
 * Forwards scroll-wheel events over the sprite list to the timeline's vertical scroll rect.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using static RDLevelEditor.TabSection_Rows;

namespace RDLevelEditor {
  public class SpritesListScroll : RDEditorBase, IScrollHandler {
    public void OnScroll(PointerEventData data) {
      timeline.verticalScrollRect.BaseScroll(data);
    }
  }
}
