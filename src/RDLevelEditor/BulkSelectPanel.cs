/*
 * Edits the shared bar offset, tag and run-normally flag of all events selected together in the
 * editor. Initialize reads the current selection into the tag field and toggle; while it runs, the
 * initializing flag makes the change handlers return early, so filling the fields does not write
 * back to the events or play sounds. After that, each handler writes its value into every selected
 * event's LevelEvent_Base and calls SaveAndUpdateUI on that event's control.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class BulkSelectPanel : RDEditorBase
    {
        public GameObject barInput, tagInput;
        public InputField tagText;
        public Text tagMixedText;
        public Toggle tagRunToggle;
        public Button barPlusButton, barMinusButton;
        bool initializing;

        void Start()
        {
            barPlusButton.onClick.AddListener(()=>editor.OffsetSelectedEventsByBar(1));
            barMinusButton.onClick.AddListener(()=>editor.OffsetSelectedEventsByBar(-1));
        }


        /// <summary>
        /// Reads selectedControls[0] with no check, so at least one control must be selected.
        /// </summary>
        public void Initialize()
        {
            initializing = true;
            ShowTagInput(editor.tagFieldMode);

            // Treats a null tag as empty, so an untagged event and one with an empty tag count as
            // the same.
            string tag = editor.selectedControls[0].levelEvent.tag ?? "";

            bool allHaveSameTag = true;
            bool allRunNormally = editor.selectedControls[0].levelEvent.tagRunNormally;
            for(int i = 1; i < editor.selectedControls.Count; i++)
            {
                LevelEvent_Base ev = editor.selectedControls[i].levelEvent;
                if(((ev.tag ?? "") != tag)) allHaveSameTag = false;
                if (!ev.tagRunNormally) allRunNormally = false;
                // Stops scanning once both the tag and the run flag are known to differ, since
                // later events cannot change either result.
                if(!allHaveSameTag && !allRunNormally) break;
            }
            tagText.text = allHaveSameTag ? tag : "";
            tagMixedText.gameObject.SetActive(!allHaveSameTag);
            // When tags differ, the field is cleared and the mixed-value text becomes its
            // placeholder; otherwise no placeholder is set.
            tagText.placeholder = !allHaveSameTag ? tagMixedText : null;

            tagRunToggle.isOn = allRunNormally;

            tagInput.GetComponent<RDColorHoverEventTrigger>().enterColor = editor.inspectorTitle.color;
            barInput.GetComponent<RDColorHoverEventTrigger>().enterColor = editor.inspectorTitle.color;

            initializing = false;
        }

        public void ShowTagInput(bool active)
        {
            barInput.SetActive(!active);
            tagInput.SetActive(active);
            // Keeps the editor-wide tag mode in step with which input is showing.
            editor.tagFieldMode = active;
            if (!initializing) LevelEditorPlaySound("sndButtonClick");
        }

        public void UpdateTag(string tag)
        {
            if (initializing) return;
            foreach (LevelEventControl_Base control in editor.selectedControls)
            {
                control.levelEvent.tag = tag;
                control.SaveAndUpdateUI();
            }
            LevelEditorPlaySound("sndEditorValueChange");
        }


        public void UpdateTagRunNormally(bool active)
        {
            // Returns early unless the application is running, so editor-time toggle callbacks
            // change no events.
            if (!Application.isPlaying) return;
            if (initializing) return;
            foreach (LevelEventControl_Base control in editor.selectedControls)
            {
                control.levelEvent.tagRunNormally = active;
                control.SaveAndUpdateUI();
            }
            LevelEditorPlaySound("sndButtonRadio");
        }
    }
}
