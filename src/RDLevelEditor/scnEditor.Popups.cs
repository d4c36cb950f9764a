/*
 * Closes every editor popup in one call, including any open uGUI dropdown found from the currently
 * selected object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void ClosePopup()
        {
            roomsSelectionPopup.Hide();
            colorPickerPopup.Hide();
            publishPopup.Hide();
            characterPickerPopup.Hide();
            letterMovementPickerPopup.Hide();
            conditionalsPanel.TogglePopup(false);
            // The sound settings popup is closed through Show(false) rather than Hide.
            soundSettingsPopup.Show(false);
            CloseCurrentActiveDropdown();
            ToggleInsertFromUrlPopup(false);
        }

        private void CloseCurrentActiveDropdown()
        {
            if (eventSystem.currentSelectedGameObject != null)
            {
                // Searches the selected object and its parents, since the selected object can be
                // an item inside the dropdown's list.
                Dropdown dropdown = eventSystem.currentSelectedGameObject.GetComponentInParent<Dropdown>();
                if (dropdown != null)
                {
                    dropdown.Hide();
                }
            }
        }
    }
}
