/*
 * Shows a popup listing letter movement types and passes the chosen type back to the
 * LetterMovementPicker that opened it. ShowLetterMovementTypes opens the window, replaces the
 * buttons with one per type and remembers the picker. SelectLetterMovementType writes the choice
 * to that picker, fires its onEndEdit event and closes the popup. Opening scales the panel up from
 * zero with a tween that ignores time scale.
 */
using UnityEngine;
using DG.Tweening;

namespace RDLevelEditor
{
    public class RDLetterMovementPickerPopup : RDEditorBase
    {
        public GameObject buttonPrefab;
        public Transform letterMovementContainer;
        public RectTransform panel;

        /// <summary>
        /// Buttons from the last call to ShowLetterMovementTypes; null until the first call.
        /// </summary>
        LetterMovementButton[] letterMovementButtons;
        LetterMovementPicker letterMovementPicker;

        void ClearButtons()
        {
            if (letterMovementButtons != null)
            {
                foreach (LetterMovementButton button in letterMovementButtons)
                {
                    Destroy(button.gameObject);
                }
            }

            // Resetting to an empty array means a second call will not try to destroy buttons that
            // were already destroyed.
            letterMovementButtons = new LetterMovementButton[0];
        }

        /// <summary>
        /// Buttons are created in array order, and each one's yPosition is its index, so the first
        /// type gets 0.
        /// </summary>
        public void ShowLetterMovementTypes(LetterMovementPicker letterMovementPicker, LetterMovementType[] movementTypes)
        {
            ShowWindow();
            ClearButtons();

            int maxLen = movementTypes.Length;
            letterMovementButtons = new LetterMovementButton[maxLen];

            for (int i = 0; i < letterMovementButtons.Length; i++)
            {
                // Each button is a new prefab instance under letterMovementContainer; ClearButtons
                // has already destroyed the previous set.
                LetterMovementButton btn = Instantiate(buttonPrefab, letterMovementContainer).GetComponent<LetterMovementButton>();
                
                int idx = i;
                if (idx >= 0 && idx < maxLen)
                {
                    btn.Setup(movementTypes[idx]);
                }
                
                btn.yPosition = i;
                letterMovementButtons[i] = btn;
            }

            // SelectLetterMovementType calls into this picker, so a selection needs a prior call
            // to this method or to AssignLetterMovementPicker.
            this.letterMovementPicker = letterMovementPicker;
        }

        public void SelectLetterMovementType(LetterMovementType movementType)
        {
            // The value is set on the picker before onEndEdit fires, so listeners read the new
            // type.
            letterMovementPicker.SetLetterMovementType(movementType);
            letterMovementPicker.onEndEdit.Invoke(movementType);
            
            Hide();
        }

        void ShowWindow()
        {
            gameObject.SetActive(true);

            editor.popupBackground.SetActive(true);
            LevelEditorPlaySound("sndEditorPopupLarge", "LevelEditorInspectorPanel");

            // Completing any running tween on the panel first keeps it from fighting the new one
            // after the scale is reset to zero.
            panel.DOKill(true);
            panel.localScale = Vector3.zero;
            // Scales from 0 to 1 using the duration and ease from gc; the true argument lets it
            // run while Time.timeScale is 0, and the id tags the tween as noKillOnReload.
            panel.DOScale(Vector3.one, gc.roomsSelectionPopup_showAnimDuration)
                .SetEase(gc.roomsSelectionPopup_showAnimEase)
                .SetUpdate(UpdateType.Normal, true)
                .SetId("noKillOnReload");
        }

        public void Hide()
        {
            // The shared popup background is hidden even when this popup is already closed; the
            // close sound plays only if it was open.
            editor.popupBackground.SetActive(false);

            if (!gameObject.activeSelf) return;
            
            gameObject.SetActive(false);
            LevelEditorPlaySound("sndEditorPopdownLarge", "LevelEditorInspectorPanel");
        }

        void Update()
        {
        }

        public void AssignLetterMovementPicker(LetterMovementPicker letterMovementPicker)
        {
            this.letterMovementPicker = letterMovementPicker;
        }
    }
}
