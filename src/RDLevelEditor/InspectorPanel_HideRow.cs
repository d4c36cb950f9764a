/*
 * Keeps the "transition" toggle group in the hide-row inspector in step with the event's
 * visibility mode. When show is Visible the group offers Smooth, Instant and Full; every other
 * mode offers only Smooth and Instant. Refreshing the UI and saving both rebuild the toggles
 * whenever their count differs from the set wanted, then hand each property to its own UpdateUI or
 * Save.
 */
using UnityEngine;

namespace RDLevelEditor
{
    public class InspectorPanel_HideRow : InspectorPanel
    {
        /// <summary>
        /// Full is offered only while show is Visible; defaultOptions is the same list without it.
        /// </summary>
        private readonly TransitionType[] visibleOptions = new[] { TransitionType.Smooth, TransitionType.Instant, TransitionType.Full };
        private readonly TransitionType[] defaultOptions = new[] { TransitionType.Smooth, TransitionType.Instant };
    
        public override void UpdateUIProperties(LevelEvent_Base levelEvent)
        {
            LevelEvent_HideRow rowEvent = (LevelEvent_HideRow)levelEvent;

            foreach (var property in properties)
            {
                if (property.name == "transition")
                {
                    var control = (PropertyControl_ToggleGroup) property.control;
                    var options = rowEvent.show == RowVisibilityMode.Visible ? visibleOptions : defaultOptions;
                    // Comparing lengths is enough because the two option arrays differ only in
                    // size (3 against 2), so a length match means the right set is already shown.
                    if (control.toggleOptions.Length != options.Length)
                    {
                        control.SetToggleOptions(options);
                    }
                }
                property.UpdateUI(levelEvent);
            }
        }
        
        public override void SaveProperties(LevelEvent_Base levelEvent)
        {
            LevelEvent_HideRow rowEvent = (LevelEvent_HideRow)levelEvent;
            foreach (var property in properties)
            {
                if (property.name == "transition")
                {
                    var control = (PropertyControl_ToggleGroup) property.control;
                    var options = rowEvent.show == RowVisibilityMode.Visible ? visibleOptions : defaultOptions;
                    if (control.toggleOptions.Length != options.Length)
                    {
                        // The active index is read before the options are rebuilt. For example,
                        // with Full selected (index 2), switching show to Hidden leaves two
                        // toggles; 2 >= 2, so the selection falls back to options[0], Smooth.
                        int index = RDEditorUtils.GetIndexFromActiveToggle(control.toggleGroup);
                        control.SetToggleOptions(options);
                        if (index >= control.toggleOptions.Length)
                        {
                            // Set to Smooth
                            RDEditorUtils.SetValue(control.toggleGroup, options[0].ToString());
                        }
                    }
                }
                // Saving happens after the fallback, so the stored transition is always one of the
                // options currently offered.
                property.Save(levelEvent);
            }
        }
    }
}
