/*
 * Applies the mouse wheel to the selected events. Alt moves each event along the timeline, and
 * Ctrl changes the tick of classic and oneshot beats. Each step is 1 / editor.denominator, signed
 * by the wheel direction.
 */
using UnityEngine;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void ScrollMouseActions()
        {
            if (selectedControls.Count == 0)
                return;
            float scrollValue = RDEditorUtils.GetScrollWheel();
            if (scrollValue == 0f)
                return;

            // With a denominator of 4, each step is 0.25.
            float rowHeights = 1f / editor.denominator;
            float scrollSign = Mathf.Sign(scrollValue) * rowHeights;
            bool altModifier = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            bool ctrlModifier = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

            for (int i = 0; i < selectedControls.Count; i++)
            {
                LevelEventControl_Base selectedControl = selectedControls[i];
                var levelEvent = selectedControl.levelEvent;
                LevelEvent_AddClassicBeat classicBeat = levelEvent as LevelEvent_AddClassicBeat;
                LevelEvent_AddOneshotBeat oneshotBeat = levelEvent as LevelEvent_AddOneshotBeat;
                bool somethingModified = false;

                if (altModifier)
                {
                    // Moves by that fraction of cellWidth from the control's current x, then snaps
                    // to the grid.
                    BarAndBeat bab = timeline.GetBarAndBeatWithPosX(selectedControl.transform.localPosition.x + scrollSign * cellWidth);
                    levelEvent.barAndBeat = bab;
                    selectedControl.SnapBeatToGrid();
                    somethingModified = true;
                }
                if(classicBeat != null)
                {
                    if (ctrlModifier)
                    {
                        // Rounds to the step grid and stops at 0. A tick of 0.5 scrolled up gives
                        // 0.75. A tick of 0.1 scrolled down gives -0.15 / 0.25 = -0.6, which
                        // rounds to -1, giving -0.25, which is clamped to 0.
                        classicBeat.tick = Mathf.Round((classicBeat.tick + scrollSign) / rowHeights) * rowHeights;
                        classicBeat.tick = Mathf.Max(classicBeat.tick, 0f);
                        somethingModified = true;
                    }
                }
                else if (oneshotBeat != null)
                {
                    if (ctrlModifier)
                    {
                        oneshotBeat.tick = Mathf.Round((oneshotBeat.tick + scrollSign) / rowHeights) * rowHeights;
                        oneshotBeat.tick = Mathf.Max(oneshotBeat.tick, 0f);
                        somethingModified = true;
                    }
                }
                // Only changed events refresh their control and their inspector panel.
                if (somethingModified)
                {
                    selectedControl.UpdateUI();
                    levelEvent.inspectorPanel.UpdateUI(levelEvent);
                }
            }
        }
    }
}
