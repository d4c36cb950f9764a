/*
 * Two timeline button triggers: one centres the timeline on the playhead on right-click only; the
 * other cycles the snap value, backward on right-click and forward on any other button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor {
  public class FollowPlayheadEventTrigger : RDEventTrigger {
    public override void OnPointerClick(PointerEventData data) {
      if (data.button == PointerEventData.InputButton.Right) {
        timeline.CenterOnPlayhead();
      }
    }
  }

  public class SnapButtonEventTrigger : RDEventTrigger {
    public override void OnPointerClick(PointerEventData data) {
      if (data.button == PointerEventData.InputButton.Right) {
        editor.CycleSnapValues(-1);
      } else {
        editor.CycleSnapValues(1);
      }
    }
  }
}
