/*
 * Lets the user drag a handle to change how many timeline rows are shown, or click it to cycle the
 * expanded state. OnPointerDown stores the starting mouse y and row count. Each OnDrag then sets
 * the row count from those stored values, not step by step, so rounding errors do not build up.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using TouchPhase = UnityEngine.TouchPhase;

namespace RDLevelEditor
{
    public class TimelineHeightEventTrigger : RDEventTrigger
    {
        float dragStartY;
        int dragStartRows;

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            // The starting values are stored on pointer down, so OnDrag is only valid after a
            // press on this handle.
            dragStartY = editor.mousePosition.y;
            dragStartRows = timeline.rowCellCount;

            scrConductor.PlayImmediately("sndSliderGrab", 1f, RDUtils.GetMixerGroup("LevelEditorPassive"), 1f, 0f, false, true, false);
        }
        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);

            // Every 14 units of mouse y change one row. For example, a change of +30 gives
            // round(2.14) = 2 extra rows, and -20 gives round(-1.43) = -1.
            int additionalRows = Mathf.RoundToInt((editor.mousePosition.y - dragStartY) / 14);

            int prevRows = timeline.rowCellCount;
            timeline.rowCellCount = dragStartRows + additionalRows;
            timeline.UpdateUI(true);
            // The row count is read back after it is assigned, so the tick sound plays only when
            // the stored value actually changed.
            if (timeline.rowCellCount != prevRows) scrConductor.PlayImmediately("sndSliderTick", 1f, RDUtils.GetMixerGroup("LevelEditorPassive"), 1f, 0f, false, true, false);
        }
        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            scrConductor.PlayImmediately("sndSliderRelease", 1f, RDUtils.GetMixerGroup("LevelEditorPassive"), 1f, 0f, false, true, false);
        }
        public override void OnPointerClick(PointerEventData eventData)
        {
            //Dragging
            if (eventData.dragging) return;

            base.OnPointerClick(eventData);

            timeline.CycleExpanded(true);
        }
    }
}
