using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
#if UNITY_STEAM
using Steamworks;
#endif
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using DG.Tweening;
using UnityEngine.SceneManagement;
using SFB;
using Rewired;
using Newtonsoft.Json;
using MultiWindow;

namespace RDLevelEditor
{
    // ReSharper disable once InconsistentNaming
    public partial class scnEditor : RDEditorBase
    {
        public void PreviousButtonClick()
        {
            if (eyedropperActive) {
                CancelCrosshairSelection();
            }
            var barAndBeat = timeline.GetBarAndBeatWithPosX(timeline.playhead.anchoredPosition.x, null);
            if (barAndBeat.bar > 1 && barAndBeat.beat == 1 && !isPlaying)
            {
                barAndBeat.bar--;
            }
            LevelEditorPlaySound("sndEditorTransportScrub");
            ScrubToBar(barAndBeat.bar, isPlaying);
        }

        public void AutoplayButtonClick()
        {
            debugSettings.Auto = !debugSettings.Auto;

            string sound = debugSettings.Auto ? "sndOttoActivate" : "sndOttoDeactivate";
            LevelEditorPlaySound(sound, "LevelEditorOtto");
        }

        public void TwoPlayerButtonClick() {
            GC.twoPlayerMode = !GC.twoPlayerMode;
            tabSection_rows.UpdateUI();
            if (game != null) {
                game.EnsureSwitchPlayersState();
            }

            if (GC.twoPlayerMode)
            {
                LevelEditorPlaySound("sndTwoPlayersActivateR", "LevelEditorActive", 1f, 1f, GC.PanP1);
                LevelEditorPlaySound("sndTwoPlayersActivateL", "LevelEditorActive", 1f, 1f, GC.PanP2);
            }
            else
            {
                LevelEditorPlaySound("sndTwoPlayersDeactivate");
            }

            if (game != null)
            {
                game.OnChangedPlayerMode();
            }
        }

        public void MetronomeButtonClick()
        {
            metronomeActive = !metronomeActive;
            if (!metronomeActive) {
                RDUtils.SetMixerVolume("MetronomeClicksVolume", 0f);
                LevelEditorPlaySound("sndMetronomeClickLow");

                if (metronomeFlashTween != null)
                {
                    metronomeFlashTween.Kill(true);
                    metronomeFlashTween = null;
                }

                // The metronome clicks are destroyed after unloading the game scene,
                // so we have to manually set its volume if we don't want to wait until we load the scene again to get the change.
                if (game != null)
                {
                    foreach (AudioSource source in game.currentLevel.metronomeAudioSources)
                    {
                        if (source != null)
                        {
                            source.volume = 0f;
                        }
                    }
                }
            }
            else {
                RDUtils.SetMixerVolume("MetronomeClicksVolume", 1f);
                LevelEditorPlaySound("sndMetronomeClickHigh");

                // Same as above
                if (game != null)
                {
                    foreach (AudioSource source in game.currentLevel.metronomeAudioSources)
                    {
                        if (source != null)
                        {
                            source.volume = scrConductor.songOffsets.Get(source.clip.name).volume;
                        }
                    }
                }
            }
            metronome.color = metronomeActive ? metronomeOnColor : metronomeOffColor;
        }

        public void PlayPauseButtonClick()
        {
            if (eyedropperActive)
            {
                CancelCrosshairSelection();
            }

            if (!isPlaying && levelSettingsPanel.previewSongPlayer.Playing)
            {
                levelSettingsPanel.previewSongPlayerImage.sprite = playSprite;
                levelSettingsPanel.previewSongPlayer.Stop();
            }

            if (game == null)
            {
                speedToPlayAfterLoading = this.LevelSpeed;
                this.ReloadGameScene(true);
                LevelEditorPlaySound("sndEditorTransportPlay");
            }
            else
            {
                if (game.gameState == GameState.NOTSTARTED && !game.paused && game.levelFinishedLoading)
                {
                    StartPlaying(this.LevelSpeed);
                }

                var gameStarted = game.started;

                if (gameStarted)
                {
                    game.TogglePauseGame();
                    LevelEditorPlaySound("sndEditorTransportPause");
                    UpdateUI_PlayPauseButton();
                }
                else  // Game not started
                {
                    if (timeline.bookmarks.Count > 0)
                    {
                        var firstBookmark = timeline.bookmarks[0];
                        foreach (var bookmark in timeline.bookmarks)
                        {
                            if (bookmark.rt.localPosition.x < firstBookmark.rt.localPosition.x)
                            {
                                firstBookmark = bookmark;
                            }
                        }

                        var barAndBeat = timeline.GetBarAndBeatWithPosX(firstBookmark.rt.localPosition.x, null);
                        var barAndBeatFake = new BarAndBeat(barAndBeat.bar, 1);

                        this.ScrubToBar(barAndBeatFake.bar, true);
                    }
                }
            }
        }

        public void PlaySound(string sound)
        {
            LevelEditorPlaySound(sound, "LevelEditorParent");
        }

        public void FullscreenButtonClick()
        {
            if (copyrightPopup.activeInHierarchy) return;
            fullscreen = !fullscreen;
            
            float minSemitones = -2f;
            float maxSemitones =  3f;
            var semitones = fullscreen ? maxSemitones : minSemitones;
            var percent = RDUtils.PitchSemitonesToPercent(semitones);
            LevelEditorPlaySound("sndEditorToggleFullscreen", "LevelEditorPassive", 1f, percent);

            if (fullscreen) {
                ClosePopup();
            } else {
                timeline.scrollRect.enabled = true;
                timeline.verticalScrollRect.enabled = true;

                tabPanelsCanvasGroup.alpha = tabPanelsHidden? 0 : 1;
                Cursor.visible = true;
            }

            RectTransform rectTransform = gameView.rectTransform;
            var canvasSize = canvasRectTransform.sizeDelta;
            float scaleAmount = Mathf.Min(canvasSize.y / rectTransform.sizeDelta.y, canvasSize.x / rectTransform.sizeDelta.x);
            Vector3 panelScale = fullscreen ? new Vector3(scaleAmount, scaleAmount, 1) : Vector3.one;
            Vector2 scaleOrigin = (uiOffset + (canvasSize - uiOffset) / 2) / canvasSize; //a to b - a is the offset, b is the maximum size
            panel.pivot = new Vector2(0.5f + (scaleOrigin.x - 0.5f) * (1 + 1 / (scaleAmount - 1)), 0.5f + (scaleOrigin.y - 0.5f) * (1 + 1 / (scaleAmount - 1))); //Calculate new pivot point
            panel.DOScale(panelScale, fullscreenAnimationDuration).SetEase(fullscreenAnimationEaseScale).SetUpdate(true).SetId("noKillOnReload").OnComplete(() => {
                if (fullscreen) {
                    // Disable highlight logic on timeline
                    timeline.scrollRect.enabled = false; 
                    timeline.verticalScrollRect.enabled = false;

                    tabPanelsCanvasGroup.alpha = 0;
                    Cursor.visible = false;
                }
            });
        }

        public void ReloadGameScene(bool playAsSoonItReloads = false, bool isNewlyOpenedFile = false)
        {
            if (game != null)
            {
                if (!game.levelFinishedLoading) {
                    Debug.LogWarning("reloading game already!");
                    return;
                }
            }

            reloadingGame = true;
            previewNeedsReload = false;

            SaveWindowDance();

            this.playAsSoonItReloads = playAsSoonItReloads;
            rdlevelText = EncodeData();

            levelPlayMode = levelSettings.canBePlayedOn;

            if (isNewlyOpenedFile)
            {
                // We can run this only when it is opened, because turning off 2p mode
                // by uncheckig the setting should not turn off 2p mode when hitting play.
                switch (levelPlayMode)
                {
                    case LevelPlayMode.OnePlayerOnly:
                        GC.twoPlayerMode = false;
                        break;
                    case LevelPlayMode.TwoPlayerOnly:
                        GC.twoPlayerMode = true;
                        break;
                }

                if (GetLastUsedFilePath().ToLower().Contains("2p"))
                {
                    GC.twoPlayerMode = true;
                }
            }

            UnloadGameScene(true);
        }

        private void UnloadGameScene(bool loadGameSceneAfterwards)
        {
            if (SceneManager.sceneCount > 1)
            {
                if (game?.windowChoreographer != null)
                {
                    game.windowChoreographer.enabled = false;
                }

                scnGameUnload = SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("scnGame"));
                loadGameSceneAfterUnloading = loadGameSceneAfterwards;
                
                Singleton<AudioManager>.Instance.DestroyAllAudioSources();
            }
            else
            {
                LoadGameScene();
            }
        }

        private void LoadGameScene()
        {
            scnGame.levelToLoadSource = LevelSource.ExternalPath;
            scnGameLoad = SceneManager.LoadSceneAsync("scnGame", LoadSceneMode.Additive);
            gameStatus.gameObject.SetActive(true);
            gameStatus.text = RDString.Get("editor.loading");
            ipm.UpdateBlankPanel(false);
        }

        public void SelectEventControl(LevelEventControl_Base newControl, bool sound = false)
        {
            if (selectedControl == newControl)
            {
                return;
            }

            if (currentTab == Tab.Sprites && newControl.levelEvent.type != LevelEventType.MakeRow)
            {
                lastUsedSprite = newControl.levelEvent.target;
            }
            else
            {
                lastUsedRow = newControl.levelEvent.row;
            }
            // DeselectAllEventControls removes all selected events, so we need to call this before the AddEventControlToSelection.
            DeselectAllEventControls(false);
            AddEventControlToSelection(newControl, sound);
        }

        public void AddEventControlToSelection(LevelEventControl_Base newControl, bool sound = false)
        {
            if (!selectedControls.Contains(newControl))
            {
                newControl.ShowAsSelected();
                selectedControls.Add(newControl);
            }
            else
            {
                DeselectEventControl(newControl);
            }

            if (sound)
            {
                string sound1 = selectedControls.Count > 1 ? "sndEditorEventSelectAdditional" : "sndEditorEventSelect";
                LevelEditorPlaySound(sound1);
            }

            InspectorPanel_UpdateUI();
        }

        public void SelectEventControls(List<LevelEventControl_Base> controls)
        {
            DeselectAllEventControls(false);
            foreach (var control in controls)
            {
                AddEventControlToSelection(control);
            }
        }

        private void InspectorPanel_UpdateUI()
        {
            int n = selectedControls.Count;

            if (n == 0)
            {
                currentTabSection.ShowNothingSelectedPanel();
            }
            else if (n == 1)
            {
                selectedControl.ShowDataOnInspector();
            }
            else // > 1
            {
                currentTabSection.ShowMultipleSelectedPanel();
            }
        }

        public void ToggleExpandLeftPanel()
        {
            leftPanelIsExpanded = !leftPanelIsExpanded;

            float minSemitones = -2f;
            float maxSemitones =  3f;
            var semitones = leftPanelIsExpanded ? maxSemitones : minSemitones;
            var percent = RDUtils.PitchSemitonesToPercent(semitones);
            LevelEditorPlaySound("sndEditorTogglePanelExpand", "LevelEditorActive", 1f, percent);

            float minY = leftPanelIsExpanded ? 2 : (bottomPanel.sizeDelta.y + 4);
            leftPanel.offsetMin = leftPanel.offsetMin.WithY(minY);
            bottomPanel.offsetMin = bottomPanel.offsetMin.WithX(leftPanelIsExpanded ? 172 : 0);
        }

        public void DeselectEventControl(LevelEventControl_Base eventControl)
        {
            if (eventControl.isBase)
            {
                DeleteEventControl(eventControl, false);
            }
            else
            {
                eventControl.SaveData();
                eventControl.ShowAsDeselected();
                selectedControls.Remove(eventControl);
            }
        }

        public void DeselectAllEventControls(bool updateInspectorUI = true, bool sound = false)
        {
            var base_eventControls = new List<LevelEventControl_Base>();
            if (sound)
            {
                LevelEditorPlaySound("sndEditorEventDeselect");
            }

            foreach (var c in selectedControls)
            {
                if (c.isBase)
                {
                    base_eventControls.Add(c);
                }
                else
                {
                    c.SaveData();
                    c.ShowAsDeselected();
                }
            }

            while (base_eventControls.Count > 0)
            {
                var control = base_eventControls[0];
                DeleteEventControl(control, false);
                base_eventControls.Remove(control);
            }

            selectedControls.Clear();

            if (updateInspectorUI)
            {
                InspectorPanel_UpdateUI();
            }
        }

        public void DeselectEverything(bool sound = true)
        {
            colorPickerPopup.Hide();
            characterPickerPopup.Hide();
            letterMovementPickerPopup.Hide();
            soundSettingsPopup.Show(false);
            CloseCurrentActiveDropdown();
            CancelCrosshairSelection();
            DeselectAllEventControls(true, sound);
        }

        public void BackButtonClick()
        {
            Debug.LogWarning("Back not implemented");
        }

        private void SetOpenRecentText(string filePath)
        {
            string tapOrClickString = RDString.Get(openRecentSaysShow ? "editor.showRecent" : "editor.openRecent");

            const int openRecentShowPathMaxLetters = 25;
            const int openRecentSaysShowPathMaxLetters = openRecentShowPathMaxLetters - 10;
            int maxLetters = openRecentShortcutOn ? openRecentSaysShowPathMaxLetters : openRecentShowPathMaxLetters;

            var fileName = Path.GetFileNameWithoutExtension(filePath);
            if (fileName == "main" || fileName == "main.night" || fileName == "level" || fileName == "tutorial") {
                string parentDir = string.Empty;
                try {
                    parentDir = new DirectoryInfo(Path.GetDirectoryName(filePath)).Name;
                }
                catch (Exception i) {
                    Debug.Log($"Most recent name error: {i}");
                }
                if (!parentDir.IsNullOrEmpty()) {
                    fileName = Path.Combine(parentDir, fileName);
                }
            }
            if (fileName.Length > maxLetters) {
                fileName = fileName.Substring(0, maxLetters - 1) + "...";
            }
            
            var fileNameText = "<color=#00ddee>" + fileName + "</color>";
            mostRecentFile.text = tapOrClickString.Replace("[file]", fileNameText);
        }

        public void MenuButtonClick()
        {
            if (!mainMenu.activeSelf)
            {
                ShowMenuDropdown();
                return;
            }
            HideMenuDropdown();
        }

        public int denominator => denominatorValues[denominatorIndex];
        public void CycleSnapValues(int direction)
        {
            denominatorIndex = (denominatorIndex + direction).Wrap(denominatorValues.Length);
            UpdateSnapLabel();
            
            string sound = denominatorIndex == (denominatorValues.Length-1) ? "sndEditorToggleGridFreetime" : "sndEditorToggleGrid";
            int index = denominatorIndex - 4;
            var ratio = denominatorIndex == (denominatorValues.Length - 1) ? 1 : RDUtils.PitchSemitonesToPercent(index);
            LevelEditorPlaySound(sound, "LevelEditorTimeline", 1f, ratio);
        }

        public void UpdateSnapLabel()
        {
            bool isCustomMode = denominatorIndex == (denominatorValues.Length - 1);

            snapValueUI.text = "1/" + denominator.ToString();
            snapValueUI.gameObject.SetActive(!isCustomMode);
            snapValueInput.gameObject.SetActive(isCustomMode);
        }

        public void UpdateFreetimeSnapValue(string s)
        {
            if (int.TryParse(s, out int i))
            {
                if (i > 0)
                    denominatorValues[denominatorValues.Length - 1] = i;
                else
                    snapValueInput.text = denominatorValues[denominatorValues.Length - 1].ToString();
            }
        }

        public void LevelSettingsClick()
        {
            InspectorPanel.ShowPanel(rankSettingsPanel, RDString.Get("editor.LevelSettings"), Tab.Song);
            rankSettingsPanel.GetComponent<InspectorPanel_LevelSettings>().UpdateUI(true);
        }

        public void AllConditionalsClick() {
            conditionalsPanel.currentPanel = null;
            InspectorPanel.ShowPanel(conditionalsPanel.transform, RDString.Get("editor.Conditionals"), Tab.Actions);
        }

        public void SetLastConditionalToSelectedEvents() {
            int conditionalId = conditionalsPanel.editingId;
            foreach (var eventControl in selectedControls) {
                if (eventControl is LevelEventControl_Action || eventControl is LevelEventControl_Room) {
                    if (!eventControl.levelEvent.conditionals.Contains(conditionalId)) {
                        eventControl.levelEvent.conditionals.Add(conditionalId);
                        eventControl.UpdateUIInternal();
                    }
                }
            }
        }

        public void ShowPanelConditionals(InspectorPanel panel) {
            conditionalsPanel.currentPanel = panel;
            conditionalsPanel.transform.SetAsLastSibling(); // Set it to be at top of hierarchy, rendering "before" the tab popup
            conditionalsPanel.gameObject.SetActive(true);
        }

        public void CalibrationClick()
        {
            InspectorPanel.ShowPanel(calibrationPanel, RDString.Get("editor.Calibration"), Tab.Song);
            calibrationPanel.GetComponent<InspectorPanel_Calibration>().UpdateUI();
        }

        public void ActionsShowClick()
        {
            bool alreadyVisible = inspectorPanelManager.eventListPanels[currentTabSection.tabIndex].activeSelf;
            DeselectAllEventControls();
            if (alreadyVisible)
            {
                return;
            }

            ShowLevelEventSelectorPanel(true);
        }

        public void ShowLevelEventSelectorPanel(bool filterMode = false)
        {
            this.filterMode = filterMode;

            inspectorPanelManager.HideAll();

            inspectorTitle.text = RDString.Get("editor.events");
            inspectorTitle.color = currentTabSection.color;

            var eventPanelGO = inspectorPanelManager.eventListPanels[currentTabSection.tabIndex];
            eventPanelGO.SetActive(true);
            eventPanelGO.transform.SetAsLastSibling();
            if (filterMode)
            {
                actionEventPanel = eventPanelGO.GetComponent<SelectLevelEventPanel>();
            }

            inspectorPanelManager.background.color = currentTabSection.color;
            inspectorPanelManager.UpdateContentHeight(eventPanelGO.GetComponent<RectTransform>());
        }

        public bool EventIsVisible(LevelEvent_Base levelEvent)
        {
            if (currentTab == Tab.Actions)
            {
                if (actionEventPanel == null)
                {
                    var eventPanelGO = inspectorPanelManager.eventListPanels[(int)Tab.Actions];
                    actionEventPanel = eventPanelGO.GetComponent<SelectLevelEventPanel>();
                }

                if (actionEventPanel.events.Count == 0)
                {
                    return true;
                }
                else
                {
                    if (ActionTypeIsVisible(levelEvent.type))
                    {
                        if (levelEvent.roomsUsage == LevelEvent_BaseRoomsUsage.AllRooms)
                        {
                            return true;
                        }
                        else
                        {
                            if (eventControls_rooms.Count == 0)
                            {
                                return true;
                            }

                            if (Array.Exists(levelEvent.rooms, r => actionEventPanel.rooms.Contains(r)))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            return true; // Always visible on other tabs
        }

        public bool ActionTypeIsVisible(LevelEventType type)
        {
            var level_event = actionEventPanel.events.Find(levelEvent => levelEvent.type == type);
            if (level_event != null)
            {
                return level_event.selected;
            }
            else
            {
                switch (type)
                {
                    case LevelEventType.AdvanceText:
                        return actionEventPanel.events.Find(levelEvent => levelEvent.type == LevelEventType.FloatingText).selected; 
                    default:
                        return true;
                }
            }
        }

        bool ShowQuitDialog()
        {
            if (!theresChangesToSave) {
                return true;
            }
            if (!forceQuit) {
                Quit(true);
                return false;
            }

            return true;
        }

        #region Standard Editing

        public void Cut()
        {
            Copy(false, true, true);
            DeleteAllSelectedEventControls(false);
            HideMenuDropdown();
        }

        public void Copy(bool copyEffect = true, bool isCut = false, bool sound = false)
        {
            if (selectedControls.Count == 0)
            {
                if(sound)
                {
                    LevelEditorPlaySound("sndEditorErrorSmall");
                }
                return;
            }

            clipboard.Clear();
            if (sound)
            {
                string sound1 = isCut ? "sndEditorEventCut" : "sndEditorEventCopy";
                LevelEditorPlaySound(sound1);
            }
            int n = 0;
            foreach (var eventControl in selectedControls)
            {
                if (!eventControl.isBase)
                {
                    clipboard.Add(eventControl.levelEvent.Clone());
                }
                n++;
            }

            if (clipboard.Count > 0)
            {
                StartCoroutine(CopyEffect());
            }

            HideMenuDropdown();
        }

        IEnumerator CopyEffect()
        {
            yield return null;
            float minX = Single.MaxValue, maxX = Single.MinValue, maxY = Single.MinValue;
            foreach (var eventControl in selectedControls)
            {
                if (!eventControl.isBase)
                {
                    var img = eventControl.image;
                    img.DOKill(true);
                    Color oldColor = img.color;
                    img.color = Color.white.WithAlpha(0.75f);
                    img.DOColor(oldColor.WithAlpha(eventControl.selectedAlpha), 0.3f).SetUpdate(true);

                    RectTransform eventRT = eventControl.GetComponent<RectTransform>();
                    float x = eventRT.anchoredPosition.x + eventRT.sizeDelta.x * 0.5f;
                    float y = eventRT.anchoredPosition.y + eventRT.sizeDelta.y;
                    minX = Mathf.Min(minX, x);
                    maxX = Mathf.Max(maxX, x);
                    maxY = Mathf.Max(maxY, y);
                }
            }

            float duration = constants.copiedLabel_animDuration;
            float distance = constants.copiedLabel_animDistance;

            var copyLabel = timeline.copiedLabel;
            copyLabel.gameObject.SetActive(true);
            Transform tf = copyLabel.transform;
            tf.SetParent(currentTabSection.containerTransform);
            tf.SetAsLastSibling();
            Vector2 position = new Vector2((minX + maxX) / 2, maxY);

            tf.DOKill(false);
            RectTransform rt_ = copyLabel.GetComponent<RectTransform>();
            rt_.anchoredPosition = position;
            rt_.SetParent(timeline.transform, true);
            float width = timeline.GetComponent<RectTransform>().rect.width;
            float halfWidth = rt_.rect.width / 2;
            rt_.anchoredPosition = new Vector2(Mathf.Clamp(rt_.anchoredPosition.x, halfWidth, width - halfWidth),
                                               timeline.usedRowCount * timeline.cellHeight + rt_.anchoredPosition.y);
            rt_.DOAnchorPosY(rt_.anchoredPosition.y + distance, duration)
            .SetEase(Ease.Linear).SetUpdate(true);

            copyLabel.DOKill(false);
            copyLabel.color = copyLabel.color.WithAlpha(1);
            copyLabel.DOColor(copyLabel.color.WithAlpha(0), duration)
            .SetEase(constants.copiedLabel_animEase).SetUpdate(true);
        }

        public void Paste()
        {
            Paste(false);
        }

        void Paste(bool onNextBar) {
            HideMenuDropdown();
            if (clipboard.Count == 0) {
                printe("nothing to paste.");
                LevelEditorPlaySound("sndEditorErrorSmall");
                return;
            }

            string sound = clipboard.Count > 1 ? "sndEditorEventCreateMultiple" : "sndEditorEventCreate";
            LevelEditorPlaySound(sound);

            LevelEvent_Base earliest = clipboard[0];
            LevelEvent_Base latest = clipboard[0];
            foreach (var eventBase in clipboard) {
                if (eventBase.sortOrder < earliest.sortOrder) {
                    earliest = eventBase;
                }
                else if (eventBase.sortOrder > latest.sortOrder) {
                    latest = eventBase;
                }
            }

            BarAndBeat targetBar;
            if (onNextBar) {
                var first = selectedControls[0].levelEvent;
                foreach (var control in selectedControls) {
                    if (control.levelEvent.sortOrder < first.sortOrder) {
                        first = control.levelEvent;
                    }
                }
                int selectionLength = latest.bar - earliest.bar + 1; // + 1 because latest - earliest is 0 when we paste a single event
                targetBar = new BarAndBeat(first.bar + selectionLength, 1);
                timeline.ScrollTo(timeline.GetPosXFromBarAndBeat(first.barAndBeat));
            }
            else {
                float contentWidth = timeline.scrollview.rect.width;
                float playheadPosition = -timeline.scrollviewContent.anchoredPosition.x + contentWidth / 2; // By default, playhead puts the element in the center unless it's disabled
                targetBar = timeline.GetBarAndBeatWithPosX(playheadPosition, null);
            }

            bool usedLastRow = false;
            bool usedLastSprite = false;
            foreach (var event_base in clipboard) {
                if (event_base.row == lastUsedRow) {
                    usedLastRow = true;
                }
                if (event_base.target == this.lastUsedSprite) {
                    usedLastSprite = true;
                }
            }
            lastUsedRow = Math.Min(lastUsedRow, rowsData.Count-1);

            using (new SaveStateScope()) {
                var controls = PasteFloatingAndAdvanceTextEvents(clipboard, out var clipboardEventsCloned, true);
                int invalidPastes = 0;
                foreach (var event_base in clipboard) {
                    // Notice floating text and advance text are already handled above
                    if (!clipboardEventsCloned.Contains(event_base)) {

                        if (event_base.isClassicRowEvent || event_base.isOneshotRowEvent) {
                            if (lastUsedRow != InvalidRowIndex && !usedLastRow) {
                                event_base.row = lastUsedRow;
                            }
                            if (event_base.row >= rowsData.Count) {
                                continue;
                            }
                            var row = rowsData[event_base.row];
                            if (row.rowType == RowType.Oneshot && event_base.isClassicRowEvent) {
                                invalidPastes++;
                                continue;
                            }
                            else if (row.rowType == RowType.Classic && event_base.isOneshotRowEvent) {
                                invalidPastes++;
                                continue;
                            }
                        }

                        if (event_base.isSpriteTabEvent && SpriteHeader.GetSpriteData(lastUsedSprite) != null && !usedLastSprite) {
                            event_base.target = lastUsedSprite;
                        }

                        LevelEvent_Base event1 = event_base.Clone();
                        event1.GenerateNewUID();
                        LevelEventControl_Base novoControlo = CreateEventControl(event1, event_base.defaultTab);
                        controls.Add(novoControlo);
                    }
                }

                foreach (var control in controls) {
                    control.bar = control.bar - earliest.bar + targetBar.bar;
                    control.UpdateUI();
                }

                SelectEventControls(controls);
            }
        }
        #endregion

        /// <summary> To support cloned, notice that we lose the reference to the controls, so when undoing this you'll not see these events disappear </summary>
        public List<LevelEventControl_Base> PasteFloatingAndAdvanceTextEvents(List<LevelEvent_Base> currentClipboard, out List<LevelEvent_Base> clipboardEventsCloned, bool cloneEvents) {
            var controls = new List<LevelEventControl_Base>();
            var usedFloatingTextIds = new Dictionary<int, int>();
            clipboardEventsCloned = new List<LevelEvent_Base>();
            foreach (var event_base in currentClipboard) {
                // Paste floating text events first if any
                if (event_base is LevelEvent_FloatingText) {
                    int oldId = (event_base as LevelEvent_FloatingText).id;
                    var actionEvent = (cloneEvents ? event_base.Clone() : event_base) as LevelEvent_FloatingText;
                    actionEvent.GenerateNewUID(); // Don't forget this one
                    actionEvent.GenerateNewID();
                    var control = CreateEventControl(actionEvent, event_base.defaultTab);
                    int newId = actionEvent.id;
                    printe($"FloatingText oldId {oldId} newId {newId}");

                    usedFloatingTextIds.Add(oldId, newId);
                    clipboardEventsCloned.Add(event_base);
                    controls.Add(control);
                }
            }

            foreach (var event_base in currentClipboard) {
                // Now edit advance text events, if any, with those new floating text ids
                if (event_base is LevelEvent_AdvanceText) {
                    LevelEvent_Base levelEvent = cloneEvents ? event_base.Clone() : event_base;
                    var control = CreateEventControl(levelEvent, event_base.defaultTab);
                    var advTextData = levelEvent as LevelEvent_AdvanceText;
                    int oldId = advTextData.id;

                    if (usedFloatingTextIds.ContainsKey(oldId)) {
                        advTextData.id = usedFloatingTextIds[oldId];
                    }

                    clipboardEventsCloned.Add(event_base);
                    controls.Add(control);
                }
            }
            return controls;
        }
    }
}
