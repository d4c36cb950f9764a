/*
 * Runs the popup for a sound's volume, pitch, pan and offset settings. Show opens it beside a
 * button with a scale tween, records which inspector panel type and control it belongs to, and
 * shifts the panel to keep it in view. Update closes it on a click outside the panel unless a
 * different control of the same panel type was selected. UpdateData and UpdateInputFieldText copy
 * values into the sliders and text fields. ToggleOffset and SetPanelHeight resize the panel from
 * whichever optional sections are active.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class SoundSettingsPopup : RDEditorBase
    {
        public Slider volumeSlider, pitchSlider, panSlider;
        public InputField volumeInputField, pitchInputField, panInputField, audioOffsetInputField;
        public RectTransform panel; // main part of the popup

        public RectTransform messageRect;
        public Text messageText;
        public ContentSizeFitter messageContentSizeFitter;

        RectTransform rectTransform;
        Type currentType;
        /// <summary>
        /// Id of the control the popup was opened for, compared in Update to detect a new
        /// selection.
        /// </summary>
        int currentLevelEventControlID;

        string successExternalMessage, successInternalMessage;
        public PropertyControl_SoundInput soundInput;
        [NonSerialized] public Tween toggleTween;
        /// <summary>
        /// Preview sources that are stopped when the popup hides; entries destroyed elsewhere are
        /// pruned in Update.
        /// </summary>
        [NonSerialized] public List<AudioSource> audioSources = new List<AudioSource>();

        public GameObject offsetContainer;

        // for this height the message will be exactly flush with the bottom
        const float msgYOffsetOn = -78;
        const float msgYOffsetOff = -60;

        public RectTransform offsetRT;

        /// <summary>
        /// Uses the selected control's instance id when one exists, otherwise the selected row
        /// index.
        /// </summary>
        public int GetSelectedLevelEventControlID { get
            {
                if (editor.selectedControl != null)
                    return editor.selectedControl.GetInstanceID();
                return editor.selectedRowIndex;
            } }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            successExternalMessage = RDString.GetEnumValue(RDAudioLoadType.SuccessExternalClipLoaded);
            successInternalMessage = RDString.GetEnumValue(RDAudioLoadType.SuccessInternalClipLoaded);
        }

        private void Update()
        {
            // clicking outside the popup closes it, unless another control of the same type was selected

            if (Input.GetMouseButtonUp(0))
            {
                var clickPos = panel.transform.InverseTransformPoint(Input.mousePosition);

                if (!panel.rect.Contains(clickPos))
                {
                    var current = editor.inspectorPanelManager.GetCurrent();
                    var newLevelEventControlId = GetSelectedLevelEventControlID;

                    bool noCurrent = current == null;
                    bool typeMismatch = currentType != current?.GetType();
                    bool currentChanged = currentLevelEventControlID != newLevelEventControlId;

                    // A click outside keeps the popup open only when the same panel type is
                    // current and the selected control changed. It then retargets the popup to
                    // that control.
                    if (noCurrent || typeMismatch || !currentChanged)
                    {
                        Show(false);
                    }
                    else
                    {
                        currentLevelEventControlID = newLevelEventControlId;
                    }
                }
            }

            // remove sounds that no longer exist from the audioSources
            if (audioSources.Count > 0)
            {
                for (int i = 0; i < audioSources.Count; i++)
                {
                    if (audioSources[i] == null)
                    {
                        audioSources.RemoveAt(i);
                        // Stepping back keeps the entry that shifted into slot i from being
                        // skipped.
                        i--;
                    }
                }
            }
        }

        public void Toggle(RectTransform button)
        {
            Show(!gameObject.activeSelf, button);
        }

        // Sounds menu to the left
        public void Show(bool show, RectTransform button = null)
        {
            // A hide request on an inactive popup is ignored, and so is any call while the open or
            // close tween is still running.
            if ((!gameObject.activeSelf && !show) || (toggleTween != null && toggleTween.active))
                return;

            if (show)
            {
                gameObject.SetActive(true);
                LevelEditorPlaySound("sndEditorPopupSmall");

                var current = editor.inspectorPanelManager.GetCurrent();
                currentType = current.GetType();
                currentLevelEventControlID = GetSelectedLevelEventControlID;
            }
            else
            {
                // kill any attempted remix sounds if still playing

                if (audioSources.Count > 0)
                {
                    for (int i = 0; i < audioSources.Count; i++)
                    {
                        if (audioSources[i] != null)
                            audioSources[i].Stop();
                    }

                    // With sources present, no popdown sound is played; the stopped sources are
                    // simply dropped.
                    audioSources = new List<AudioSource>();
                }
                else
                    LevelEditorPlaySound("sndEditorPopdownSmall");
            }

            rectTransform.DOKill();
            rectTransform.localScale = show ? Vector3.zero : Vector3.one;
            var targetScale = show ? Vector3.one : Vector3.zero;

            float duration = show ? gc.roomsSelectionPopup_showAnimDuration : gc.roomsSelectionPopup_hideAnimDuration;
            Ease easing = show ? gc.roomsSelectionPopup_showAnimEase : gc.roomsSelectionPopup_hideAnimEase;

            toggleTween = rectTransform.DOScale(targetScale, duration).SetId("noKillOnReload").SetEase(easing).SetUpdate(true)
                .OnComplete(() =>
                {
                    if (!show)
                    {
                        gameObject.SetActive(false);
                    }
                });

            if (!show)
                return;

            // Success messages for loaded clips count as no message, so the message row is shown
            // only for other, non-empty text.
            var messageActive = messageText.text != string.Empty && messageText.text != successExternalMessage && messageText.text != successInternalMessage;

            messageText.gameObject.SetActive(messageActive);
            // Forces the fitter to size the message now, so SetPanelHeight reads the updated
            // height.
            messageContentSizeFitter.SetLayoutVertical();
            messageText.font = RDString.GetAppropiateFontForString(messageText.text);

            SetPanelHeight();

            if (button != null)
            {
                // Converts the button width plus one from canvas units to screen pixels. For
                // example, width 99 with screen width 1920 and reference width 960 gives 100 × 2 =
                // 200 pixels.
                float buttonWidth = (button.sizeDelta.x + 1) * Screen.width / editor.canvas.GetComponent<CanvasScaler>().referenceResolution.x;
                transform.position = button.position.AddX(buttonWidth);
            }

            // shift sound popup if going out of bounds
            var anchoredPos = rectTransform.anchoredPosition;
            float newY = 0f;
            // Half the height by which the panel exceeds the popup rectangle, less 6, caps how far
            // the panel may shift either way.
            float half = (panel.sizeDelta.y - rectTransform.sizeDelta.y - 6) / 2f;
            if (anchoredPos.y < -130f)
            {
                // Below -130 the panel moves up by the overshoot, capped at half. With y = -150
                // and half = 20, the shift is min(20, 20) = 20.
                newY = Mathf.Min(-130 - anchoredPos.y, half);
            }
            else if (anchoredPos.y > -44f)
            {
                float NewYY = -44 - anchoredPos.y;
                half *= -1f;
                // Above -44 it moves down. With y = -30 and half = 20, the shift is max(-14, -20)
                // = -14.
                newY = Mathf.Max(NewYY, half);
            }

            panel.AnchorPosY(newY);
        }

        public void UpdateData(SoundDataStruct soundData)
        {
            volumeSlider.value = soundData.volume;
            pitchSlider.value = soundData.pitch;
            panSlider.value = soundData.pan;

            volumeInputField.text = soundData.volume.ToString();
            pitchInputField.text = soundData.pitch.ToString();
            panInputField.text = soundData.pan.ToString();

            // Slider values are set first and the input fields then show the raw data values.
            audioOffsetInputField.text = soundData.offset.ToString();
        }

        public void UpdateInputFieldText()
        {
            volumeInputField.text = volumeSlider.value.ToString();
            pitchInputField.text = pitchSlider.value.ToString();
            panInputField.text = panSlider.value.ToString();
        }

        public void ToggleOffset(bool show)
        {
            offsetContainer.SetActive(show);

            // The message sits lower when the offset section is visible, so it stays below that
            // section.
            var offsetY = show ? msgYOffsetOn : msgYOffsetOff;
            messageRect.anchoredPosition = messageRect.anchoredPosition.WithY(offsetY);

            // Runs after offsetContainer is toggled, because the height is computed from its
            // active state.
            SetPanelHeight();
        }

        public void SetPanelHeight()
        {
            bool messageActive = messageText.gameObject.activeSelf;
            bool offsetActive = offsetContainer.activeSelf;

            // 62 is the base height
            float ySize = 62;

            if (offsetActive)
            {
                // Each visible section adds its height plus 4. With an offset section 20 high and
                // a message 30 high, the total is 62 + 24 + 34 = 120.
                ySize += offsetRT.sizeDelta.y + 4;
            }

            if (messageActive)
            {
                ySize += messageRect.sizeDelta.y + 4;
            }

            panel.sizeDelta = panel.sizeDelta.WithY(ySize);
        }
    }
}
