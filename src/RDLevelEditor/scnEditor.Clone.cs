/*
 * Duplicates each selected event, creates timeline controls for the copies and moves the selection
 * onto them, all inside one save-state scope. Floating and advance text copies go to
 * PasteFloatingAndAdvanceTextEvents, which returns their controls. The remaining copies get their
 * controls here. When a drag trigger is passed in, it is moved onto the copy of the control it was
 * holding.
 */
using System.Collections.Generic;
using System.Linq;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void Clone(LevelEventControlEventTrigger eventTrigger = null, bool skipSaveState = false)
        {
            using (new SaveStateScope())
            {
                List<LevelEvent_Base> evs = new List<LevelEvent_Base>();
                // Holds the copy of the control the trigger points at, so the trigger can be moved
                // onto it once the new controls exist.
                LevelEvent_Base trigger = null;
                foreach (LevelEventControl_Base lc in selectedControls)
                {
                    LevelEvent_Base clone = lc.levelEvent.Clone();
                    if (eventTrigger != null && lc == eventTrigger.control)
                        trigger = clone;
                    evs.Add(clone);
                }

                List<LevelEvent_Base> floatingTextEvents;
                List<LevelEventControl_Base> controls = PasteFloatingAndAdvanceTextEvents(evs, out floatingTextEvents, false);
                foreach (LevelEvent_Base ev in evs)
                {
                    // Copies that the paste helper already handled, and base events, get no
                    // control here, so no control is created twice.
                    if (!(floatingTextEvents.Contains(ev) || ev.isBaseEvent))
                    {
                        LevelEventControl_Base control = CreateEventControl(ev, ev.defaultTab, skipSaveState);
                        controls.Add(control);
                    }
                }
                if (controls.Count > 0)
                {
                    // Clearing first leaves the copies as the only selection, while the originals
                    // stay where they are.
                    DeselectAllEventControls(false, false);
                    // A single copy plays the single-create sound, and two or more play the
                    // multiple one.
                    string soundToPlay = controls.Count > 1 ? "sndEditorEventCreateMultiple" : "sndEditorEventCreate";
                    LevelEditorPlaySound(soundToPlay);
                    foreach (LevelEventControl_Base control in controls)
                    {
                        control.UpdateUI();
                        control.UpdateUIInternal();
                        if (eventTrigger != null && trigger != null && control.levelEvent == trigger)
                        {
                            // Points the trigger at the copy's transform and recomputes its cell,
                            // so it carries on with the clone rather than the original.
                            eventTrigger.currentTransform = control.transform;
                            eventTrigger.RecalculateCurrentCell();
                        }
                        AddEventControlToSelection(control, false);
                    }
                }
            }
        }
    }
}
