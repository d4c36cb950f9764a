/*
 * Runs the popup for opening a level from a web address. OpenWithURL scales the popup in. OpenUrl
 * locks the input field, the download button and editor input, then starts OpenLevelPackage as a
 * coroutine and keeps its handle. CancelOpeningUrl stops that coroutine and restores every control
 * it locked. The download coroutine calls CancelOpeningUrl itself when it fails and when it
 * finishes loading.
 */
using DG.Tweening;
using RDLevelEditor;
using SFB;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Ookii.Dialogs;
using StudioCore;
using Steamworks;
using RDTools;
using Newtonsoft.Json;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        public void CancelOpeningUrl()
        {
            // The handle is null until OpenUrl has run once, so the stop call only happens when a
            // download may be running.
            if (openUrlCoroutine != null) StopCoroutine(openUrlCoroutine);
            canReceiveInput = true;
            urlInput.interactable = true;
            downloadButton.interactable = true;
            downloadButtonLabel.text = RDString.Get("editor.openURL.download");
            openingLevel = false;
        }

        public void OpenWithURL() => ToggleInsertFromUrlPopup(true);

        void ToggleInsertFromUrlPopup(bool show)
        {
            // The RectTransform is looked up on first use and cached, so later toggles reuse it.
            if (insertUrlRect == null) insertUrlRect = insertUrlContainer.GetComponent<RectTransform>();
            if (show)
            {
                urlInput.text = string.Empty;
                insertUrlContainer.SetActive(true);
                popupBackground.SetActive(true);
                LevelEditorPlaySound("sndEditorPopupSmall", "LevelEditorInspectorPanel");
            }

            // Showing grows the popup from zero scale to full size, and hiding shrinks it back;
            // both use the rooms-selection popup's timing and easing.
            Vector3 from = show ? Vector3.zero : Vector3.one;
            Vector3 to = show ? Vector3.one : Vector3.zero;
            float duration = show ? gc.roomsSelectionPopup_showAnimDuration : gc.roomsSelectionPopup_hideAnimDuration;
            Ease easing = show ? gc.roomsSelectionPopup_showAnimEase : gc.roomsSelectionPopup_hideAnimEase;

            // The pop-down sound plays only if the popup is still active, so hiding a popup that
            // is already closed stays silent.
            if (!show && insertUrlContainer.activeSelf)
            {
                LevelEditorPlaySound("sndEditorPopdownSmall", "LevelEditorInspectorPanel");
            }

            // Passing true completes any running scale tween at once before the new one starts, so
            // a fast show/hide pair cannot leave two tweens fighting over the scale.
            insertUrlRect.DOKill(true);
            insertUrlRect.localScale = from;
            // SetUpdate with true makes the tween ignore Unity's time scale, so the popup still
            // animates while the game is paused; the container and backdrop are deactivated only
            // after the shrink finishes.
            insertUrlRect.DOScale(to, duration).SetEase(easing).SetUpdate(UpdateType.Normal, true).OnComplete(delegate {
                if (!show)
                {
                    insertUrlContainer.SetActive(false);
                    popupBackground.SetActive(false);
                }
            });
        }

        public void OpenUrl()
        {
            if (!string.IsNullOrEmpty(urlInput.text))
            {
                canReceiveInput = false;
                downloadButtonLabel.text = RDString.Get("editor.openURL.downloading");
                downloadButton.interactable = false;
                urlInput.interactable = false;
                openingLevel = true;
                // An empty package path tells OpenLevelPackage to download from the text in
                // urlInput instead of reading a local file.
                openUrlCoroutine = OpenLevelPackage(string.Empty);
                StartCoroutine(openUrlCoroutine);
            }
        }
    }
}
