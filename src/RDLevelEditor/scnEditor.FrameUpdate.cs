/*
 * Drives the level editor's per-frame behaviour: Update reads keyboard and mouse input and turns
 * it into editor commands, and LateUpdate refreshes audio, overlays and indicators once those
 * commands have run. Update returns early while the settings menu is open or input is blocked.
 * When it runs, it handles the idle "sleeping tools" animation, detects when a game-scene load
 * finishes, and dispatches shortcut combos before the selection, tab and scrolling keys. It also
 * finishes scene unload/reload cycles and triggers timed backups. LateUpdate calls UpdateCrosshair
 * while a picker is active, and CancelCrosshairSelection ends that mode by clearing the picker and
 * hiding its overlays.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using RDBlueprint;
using RDLevelEditor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ADOFAI;
using DG.Tweening;
using ItchGoatBridge_CSharp;
using OggVorbisEncoder.Setup;
using RDTools;
using RDTools.Audio.Loader;
using RDTools.Audio;
using RDTools.Audio.Decoders;
using SFB;
using Steamworks;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using RDTools.RDText.CustomTags;
using System.Collections.Immutable;
using TempoStudio.Utils;

namespace RDLevelEditor {
    public partial class scnEditor : RDEditorBase {
        #region TimelineMethods

        /// <summary>
        /// Moves the playhead to the start of the bar, then reloads the game scene so playback
        /// restarts from there. The current LevelSpeed is stored first, because Update passes
        /// speedToPlayAfterLoading to StartPlaying once the reload reports it has finished loading.
        /// </summary>
        public void ScrubToBar(int bar, bool playAfterScrubbing = true) {
            speedToPlayAfterLoading = LevelSpeed;
            RDBaseDllDummy.printem("<color=green>To bar " + bar + "</color> with speed " + speedToPlayAfterLoading.ToString());
            // The playhead is placed at beat 1 of the requested bar, so scrubbing always lands on
            // a bar boundary rather than the exact previous beat.
            timeline.playhead.anchoredPosition = timeline.playhead.anchoredPosition.WithX(timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, 1)));
            scrubbing = true;
            startBar = bar;
            // The timeline view is only scrolled to the new playhead position when it is set to
            // follow the playhead; otherwise the view stays where the user left it.
            if (timeline.followPlayhead) {
                timeline.UpdateWhereToGo();
                timeline.UpdateContentX();
            }
            ReloadGameScene(playAfterScrubbing);
            editor.tabSection_rows.UpdateUI();
        }
        #endregion

        #region UI Methods

        /// <summary>
        /// Briefly tints the menu button to signal that a keyboard shortcut fired, then restores
        /// the normal colour after 0.05 seconds.
        /// </summary>
        private void FlashMenuButton() {
            string normalColor = "545454FF";
            string flashColor = "34B4BAFF";

            // Killing with completion makes the previous flash's OnComplete run now, which
            // restores the normal colour before the new flash starts. Overlapping flashes
            // therefore cannot leave the button stuck in the flash colour.
            if (menuButtonFlash != null) menuButtonFlash.Kill(true);

            // Button colors is a struct, so it is copied, modified and assigned back for the
            // change to take effect.
            var colors = menuButton.colors;
            colors.normalColor = RXUtils.HexToColor(flashColor);
            menuButton.colors = colors;

            menuButtonFlash = DOVirtual.DelayedCall(0.05f, null).OnComplete(delegate {
                var colors = menuButton.colors;
                colors.normalColor = RXUtils.HexToColor(normalColor);
                menuButton.colors = colors;
            });
        }
        #endregion

        #region AExtTEXTDebug
        /// <summary>
        /// Appends a red asterisk to the localized save label and shows the hamburger-menu asterisk
        /// when there are unsaved changes. LateUpdate decides the flag by comparing encoded data
        /// with the last saved data.
        /// </summary>
        private void UpdateUnsavedIndicator(bool showUnsaved) {
            var saveText = RDString.Get("editor.save");
            saveButtonText.text = saveText + (showUnsaved ? "<color=red>*</color>" : "");
            hamburgerAsterisk.SetActive(showUnsaved);
        }

        /// <summary>
        /// Swaps the autoplay and two-player buttons for the sleeping-tools image, or back again,
        /// and records the state in areToolsSleeping, which Update reads to animate and wake it.
        /// </summary>
        private void ShowToolsSleeping(bool sleeping) {
            areToolsSleeping = sleeping;
            if (sleeping) {
                autoplay.gameObject.SetActive(false);
                twoPlayer.gameObject.SetActive(false);
                toolsSleeping.gameObject.SetActive(true);
            }
            else {
                autoplay.gameObject.SetActive(true);
                twoPlayer.gameObject.SetActive(true);
                toolsSleeping.gameObject.SetActive(false);
            }
        }
        
        #endregion

        void Update() {
            if (copyrightPopup.activeInHierarchy) {
                var child = copyrightContent.GetChild(0).GetComponent<RectTransform>();
                copyrightContent.SizeDeltaY(child.sizeDelta.y + 10f);
            }
            // Everything below is skipped while settings are open or input is blocked, including
            // finishing scene loads, tooltips from this method and timed backups.
            if (settingsMenu.showing)
                return;
            if (!canReceiveInput)
                return;
            
            // Any key or mouse button wakes the tools. The sprite changes to the third frame and
            // the flag clears, but the sleeping image stays visible until a second has passed and
            // the check below hides it.
            if (areToolsSleeping) {
                if (RDInput.anyKeyDown
                    || Input.GetMouseButtonDown(0)
                    || Input.GetMouseButtonDown(1)
                    || Input.GetMouseButtonDown(2)) {
                    lastClickTime = Time.unscaledTime;
                    toolsSleeping.sprite = gc.toolsSleepingFrames[2];
                    areToolsSleeping = false;
                }
            }

            float sinceLastClick = Time.unscaledTime - lastClickTime;
            // Once a second has passed since the last click, the sleeping image is hidden every
            // frame. During playback the click time keeps being reset, so the sleep timeout below
            // can never be reached while playing.
            if (sinceLastClick > 1f) {
                ShowToolsSleeping(false);
                if (isPlaying) {
                    lastClickTime = Time.unscaledTime;
                }
            }

            // When both checks pass in the same frame, the tools are first hidden and then shown
            // again, so the net result is sleeping.
            if (sinceLastClick > gc.timeForToolsToSleep && !isPlaying) {
                ShowToolsSleeping(true);
            }

            if (areToolsSleeping) {
                // Example: at 5.0 s the remainder is 1.5, so frame 0 is shown; at 6.0 s it is 2.5,
                // so frame 1 is shown.
                int frame = Time.unscaledTime % 3.5f > 1.75f ? 1 : 0; // Alternate every 1.75 seconds
                toolsSleeping.sprite = gc.toolsSleepingFrames[frame];
            }

            gameInstance = scnGame.instance;

            // Computed before lastMousePosition is overwritten; the Otto petting logic later in
            // this method uses it.
            bool mouseMoved = mousePosition != lastMousePosition;
            lastMousePosition = mousePosition;

            if (game != null) {
                // The play/pause button is disabled while the game runs and the level is still
                // loading, so playback cannot be toggled mid-load.
                if (game.gameState == GameState.Playing && !game.paused && !game.levelFinishedLoading)
                    playPauseButton.interactable = false;

                // Detects the frame where levelFinishedLoading switches from false to true, using
                // the cached value from the previous frame. That moment is the only point where a
                // pending play request starts and the button is re-enabled.
                if (!levelFinishedLoadingCache && game.levelFinishedLoading) {
                    if (playAsSoonItReloads) {
                        StartPlaying(speedToPlayAfterLoading);
                    }

                    playPauseButton.interactable = true;
                }
                levelFinishedLoadingCache = game.levelFinishedLoading;
            }

            UpdateUI_PlayPauseButton();

            // Tab cycles focus between UI selectables, like form navigation in a browser.
            if (Input.GetKeyDown(KeyCode.Tab)) {
                ottoClicks = 0;

                GameObject currentSelectedGameObject = eventSystem.currentSelectedGameObject;
                if (currentSelectedGameObject != null) {
                    // True when no Shift key is held, so plain Tab moves focus down and Shift+Tab
                    // moves it up.
                    bool isShiftHeld = !(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
                    Selectable current = currentSelectedGameObject.GetComponent<Selectable>();
                    Selectable selectable = isShiftHeld ? current.FindSelectableOnDown() : current.FindSelectableOnUp();
                    if (selectable != null) {
                        var inputField = selectable.GetComponent<InputField>();
                        if (inputField != null) {
                            inputField.OnPointerClick(new PointerEventData(eventSystem)); // Required to actually select text field
                        }
                        eventSystem.SetSelectedGameObject(selectable.gameObject, new BaseEventData(eventSystem));
                    }
                }
            }
            
            // The global shortcuts form one else-if chain, so at most one fires per frame. Combos
            // that differ only in their flags, such as the two O, S or Z variants, each get their
            // own branch.
            if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.N)) {
                FlashMenuButton();
                NewFile();
            } else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.O)) {
                FlashMenuButton();
                OpenMostRecentFile(forceOpenInEditor: true);
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.O)) {
                FlashMenuButton();
                OpenFile();
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.U)) {
                FlashMenuButton();
                OpenWithURL();
            } else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.R)) {
                RunAsStandaloneCustomLevel();
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.S, true)) {
                FlashMenuButton();
                SaveFile();
            } else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.S)) {
                FlashMenuButton();
                SaveFileAs();
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.Z, true)) {
                Undo();
            } else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.Z)) {
                Redo();
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.Y)) {
                Redo();
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.J)) {
                NavigationalUndo();
            } else if (Input.GetMouseButtonDown(3)) {
                NavigationalUndo();
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.K)) {
                NavigationalRedo();
            } else if (Input.GetMouseButtonDown(4)) {
                NavigationalRedo();
            } else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.P)) {
                FlashMenuButton();
                ShowPublishUI();
            } else if (RDEditorUtils.CheckForKeyCombo(false, true, false, KeyCode.S)) {
                ShowSettings();
            } else if (RDEditorUtils.CheckForKeyCombo(false, true, false, KeyCode.Q)) {
                FlashMenuButton();
                Quit(false);
            } else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.End)) {
                SelectAllSubsequentEvents(false);
            } else if (RDEditorUtils.CheckForKeyCombo(false, true, KeyCode.End)) {
                SelectAllSubsequentEvents(true);
            } else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.Home)) {
                SelectAllPrecedingEvents(false);
            } else if (RDEditorUtils.CheckForKeyCombo(false, true, KeyCode.Home)) {
                SelectAllPrecedingEvents(true);
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.Equals)
                || RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.KeypadPlus)) { // Plus
                EditorSizePlus();
            } else if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.Minus)
                || RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.KeypadMinus)) {
                EditorSizeMinus();
            }

            // Runs only when no game scene is loaded.
            if (game == null)
                scnBase.CheckShowPersistentDataPath();

            if (Application.isEditor && RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.E)) {
                List<string> filePaths = new List<string>();
                RDPublishPopup.GetFilesForLevel(editor.openedFilePath, ref filePaths);
            }

            // Editor-only helper that snaps each oneshot beat in row 0 to the end of the sound
            // event in row 1 that ends nearest to its right. The crotchets-per-bar value comes
            // from the last SetCrotchetsPerBar control in the sound list and defaults to 8.
            if (Application.isEditor && RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.A)) {
                var rowIndex = 0;
                var soundIndex = 1;

                var crotchetsPerBar = 8f;

                foreach (var control in eventControls_sounds)
                    if (control.levelEvent is LevelEvent_SetCrotchetsPerBar)
                        crotchetsPerBar = ((LevelEvent_SetCrotchetsPerBar) control.levelEvent).crotchetsPerBar;

                foreach (var moveableBeat in eventControls_rows[rowIndex]) {
                    int indexToMove = -1;
                    var shortestDistance = float.MaxValue;
                    // Despite its name, shortestDistance holds the smallest end x seen so far.
                    // Only sounds ending to the right of the beat's x are considered, so the sound
                    // chosen is the first one to end after the beat starts.
                    foreach (var sound in eventControls_rows[soundIndex]) {
                        var soundEndX = sound.rt.anchoredPosition.x + sound.rt.sizeDelta.x;
                        if (soundEndX > moveableBeat.rt.anchoredPosition.x && soundEndX < shortestDistance) {
                            shortestDistance = soundEndX;
                            indexToMove = eventControls_rows[soundIndex].IndexOf(sound);
                        }
                    }

                    if (indexToMove >= 0) {
                        var move = (LevelEvent_AddOneshotBeat) moveableBeat.levelEvent;
                        var anchor = (LevelEvent_AddOneshotBeat) eventControls_rows[soundIndex][indexToMove].levelEvent;
                        // The beat's tick becomes the anchor's absolute beat position minus the
                        // beat's own bar/beat position. Example with 8 crotchets per bar: anchor
                        // bar 2, beat 3, tick 0.5 gives 19.5; the beat at bar 2, beat 1 gives 17;
                        // the tick is set to 2.5.
                        move.tick = anchor.bar * crotchetsPerBar + anchor.beat + anchor.tick -
                                    (move.bar * crotchetsPerBar + move.beat);
                        move.Validate();
                        (move.inspectorPanel as InspectorPanel_AddOneshotBeat).UpdateUI(move);
                        (moveableBeat as LevelEventControl_AddClassicBeat).UpdateUI();
                    }
                }
            }

            // Clipboard, toggle and tab shortcuts below are skipped while a base event is
            // selected. The remaining shortcuts need the user not to be typing in an input field,
            // so letters reach the field instead of the editor.
            bool haveSelectedBaseEvent = selectedControl != null && selectedControl.isBase;
            if (!userIsEditingAnInputField) {
              if (!haveSelectedBaseEvent) {
                if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.X)) {
                    Cut();
                }
                if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.C)) {
                    Copy();
                }
                if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.D)) {
                    Clone();
                }
                if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.V, true)) {
                    Paste();
                }

                if (RDEditorUtils.CheckForKeyCombo(true, false, KeyCode.B) ||
                    RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.V))
                    Paste(true);
                if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.T))
                    SyncLyricsToBeats();

                // Toggles tag-field mode for the selection. A single selected event refreshes its
                // own inspector position UI; several open the bulk panel instead.
                if (RDEditorUtils.CheckForKeyCombo(false, true, KeyCode.Alpha0) && selectedControls.Count >= 1) {
                    tagFieldMode = !tagFieldMode;
                    if (selectedControls.Count == 1)
                        selectedControl.levelEvent.inspectorPanel.position.UpdateUI();
                    else
                        ipm.ShowBulkPanel();
                }
                if (RDEditorUtils.CheckForKeyCombo(false, true, KeyCode.F1) && !fullscreen) {
                    copyrightPopup.SetActive(true);
                }

                // Single-letter shortcuts only apply with no modifier held, so they do not clash
                // with the Ctrl/Shift combos handled above.
                if (!RDEditorUtils.ModifierKeyIsPressed()) {
                    if (RDInput.CheckForStateInKey(KeyCode.A, RDButtonState.WentDown))
                        AutoplayButtonClick();
                    else if (RDInput.CheckForStateInKey(KeyCode.M, RDButtonState.WentDown))
                        MetronomeButtonClick();
                    else if (RDInput.CheckForStateInKey(KeyCode.F, RDButtonState.WentDown))
                        FullscreenButtonClick();
                    else if (Input.GetKeyDown(KeyCode.J))
                        timeline.PreviousPage();
                    else if (Input.GetKeyDown(KeyCode.K))
                        timeline.NextPage();
                    else if (Input.GetKeyDown(KeyCode.G))
                        timeline.PreviousBookmark();
                    else if (Input.GetKeyDown(KeyCode.H))
                        timeline.NextBookmark();
                    else if (RDInput.CheckForStateInKey(KeyCode.P, RDButtonState.WentDown))
                        PlayPauseButtonClick();
                    else if (RDInput.CheckForStateInKey(KeyCode.Home, RDButtonState.WentDown))
                        RewindButtonClick();
                    else if (RDInput.CheckForStateInKey(KeyCode.PageUp, RDButtonState.WentDown))
                        PreviousButtonClick();
                    else if (RDInput.CheckForStateInKey(KeyCode.PageDown, RDButtonState.WentDown))
                        NextButtonClick();
                }

                // The language switcher is shown only while Tab is held down and hides as soon as
                // it is released.
                languageSwitcher.gameObject.SetActive(Input.GetKey(KeyCode.Tab));

                if (languageSwitcher.activeSelf)
                    advancedOttoIcon.color = ianSoft.color;
              }

              // The resolution scale is read before and after the key check, and the timeline is
              // redrawn only when the check actually changed it.
              var oldPixelScale = Persistence.GetResolutionScale();
              scrVfxControl.CheckKeyComboForResolutionChange();
              var newPixelScale = Persistence.GetResolutionScale();
              if (oldPixelScale != newPixelScale) {
                  timeline.UpdateUI(true);
              }

              if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
                  DeleteAllSelectedEventControls();

              if (Input.GetKeyDown(KeyCode.Escape)) {
                  if (fullscreen)
                      FullscreenButtonClick();
                  else
                    DeselectEverything();
              }

              // Arrow keys move the selection to the neighbouring event control. The view stops
              // following the playhead and centres on the midpoint of the new control over 0.3
              // seconds; the vertical value is negated before centring.
              if (RDInput.leftPress) {
                    var controlToLeft = GetControlToTheLeft(selectedControl);
                    if (controlToLeft != null) {
                        SelectEventControl(controlToLeft);
                        timeline.UnfollowPlayhead();
                        timeline.CenterOnPosition((controlToLeft.rt.anchoredPosition.x + controlToLeft.rightPosition) / 2, 0.3f);
                        timeline.CenterOnVertPosition(-(controlToLeft.rt.anchoredPosition.y + controlToLeft.bottomPosition) / 2, 0.3f);
                    }
              } else if (RDInput.rightPress) {
                    var controlToRight = GetControlToTheRight(selectedControl);
                    if (controlToRight != null) {
                        SelectEventControl(controlToRight);
                        timeline.UnfollowPlayhead();
                        timeline.CenterOnPosition((controlToRight.rt.anchoredPosition.x + controlToRight.rightPosition) / 2, 0.3f);
                        timeline.CenterOnVertPosition(-(controlToRight.rt.anchoredPosition.y + controlToRight.bottomPosition) / 2, 0.3f);
                    }
              }

              // On the main menu, pressing or releasing Ctrl switches the "open recent" text
              // between its two forms. This only happens when a last-used path exists on disk.
              if (mainMenu.activeSelf) {
                  string openRecentPath = GetLastUsedFilePath();

                  if (!string.IsNullOrEmpty(openRecentPath) && RDFile.Exists(openRecentPath)) {
                      bool controlPressed = Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl);
                      bool controlReleased = Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl);

                      if (controlPressed) {
                          openRecentSaysShow = true;
                          SetOpenRecentText(openRecentPath);
                      } else if (controlReleased) {
                          openRecentSaysShow = false;
                          SetOpenRecentText(openRecentPath);
                      }
                  }
              }

              // If any event-list panel is open, the grid-view label is shown and the number keys
              // below are left alone, so they do not switch tabs or pages.
              GameObject[] eventListPanels = inspectorPanelManager.eventListPanels;
              bool showGridViewLabel = false;
              foreach (var panel in eventListPanels) {
                  if (panel != null && panel.activeSelf) {
                    showGridViewLabel = true;
                    break;
                  }
              }
              inspectorPanelManager.gridViewLabel.gameObject.SetActive(showGridViewLabel);
              if (!showGridViewLabel) {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                    // With Ctrl held, keys 1–4 change page in the sprites tab section when the
                    // Sprites tab is current, and in the rows section otherwise. Without Ctrl,
                    // keys 1–6 switch the main tab; 6 works only while the windows tab button is
                    // visible.
                    TabSection tab = currentTab != Tab.Sprites
                        ? editor.tabSection_rows
                        : editor.tabSection_sprites;
                    if (Input.GetKeyDown(KeyCode.Alpha1))
                        tab.ChangePage(0);
                    else if (Input.GetKeyDown(KeyCode.Alpha2))
                        tab.ChangePage(1);
                    else if (Input.GetKeyDown(KeyCode.Alpha3))
                        tab.ChangePage(2);
                    else if (Input.GetKeyDown(KeyCode.Alpha4))
                        tab.ChangePage(3);
                } else if (Input.GetKeyDown(KeyCode.Alpha1)) {
                    ShowTabSection_Song();
                } else if (Input.GetKeyDown(KeyCode.Alpha2)) {
                    ShowTabSection_Rows();
                } else if (Input.GetKeyDown(KeyCode.Alpha3)) {
                    ShowTabSection_Actions();
                } else if (Input.GetKeyDown(KeyCode.Alpha4)) {
                    ShowTabSection_Rooms();
                } else if (Input.GetKeyDown(KeyCode.Alpha5)) {
                    ShowTabSection_Sprites();
                } else if (Input.GetKeyDown(KeyCode.Alpha6) && windowTabButton.activeSelf) {
                    ShowTabSection_Windows();
                }
              }
              // While Ctrl or Alt is held, the timeline's scroll rects are switched off so the
              // wheel goes to ScrollMouseActions instead of scrolling the view. Releasing the keys
              // re-enables normal scrolling.
              if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) {
                  timeline.scrollRect.horizontal = false;
                  timeline.verticalScrollRect.vertical = false;
                  if (RDEditorUtils.GetScrollWheel() != 0)
                      ScrollMouseActions();
              }
              else {
                  timeline.scrollRect.horizontal = true;
                  timeline.verticalScrollRect.vertical = true;
              }
            }

            // Finishes an unload once the operation is done and only one scene remains loaded. The
            // handle is cleared so this runs once, and the game scene is loaded again if a reload
            // was requested.
            if (scnGameUnload != null && scnGameUnload.isDone && SceneManager.sceneCount == 1) {
                scnGameUnload = null;
                StopAllCoroutines();
                if (loadGameSceneAfterUnloading) {
                    LoadGameScene();
                }
            }

            // Refreshes the play/pause button once a scene load completes, then clears the handle
            // so the refresh happens a single time.
            if (scnGameLoad != null && scnGameLoad.isDone) {
                UpdateUI_PlayPauseButton();
                scnGameLoad = null;
            }

            bool eventsSelected = selectedControls.Count > 0;
            deleteEventButton.gameObject.SetActive(eventsSelected);

            autoplay.color = RDEditorBase.debugSettings.Auto ? gc.autoplay_onColor : gc.autoplay_offColor;
            // Petting Otto: while the pointer is over Otto with autoplay on and the level stopped,
            // frame time builds up only on frames where the mouse moved. At 1.5 seconds the happy
            // sound plays and the petted state latches; leaving any condition resets both.
            if (mouseIsOverOtto && RDEditorBase.debugSettings.Auto && !isPlaying) {
                if (mouseMoved && !ottoBeingPet) {
                    ottoPetTime += Time.deltaTime;
                }
                if (ottoPetTime >= 1.5f) {
                    ottoBeingPet = true;
                    ottoPetTime = 0f;
                    LevelEditorPlaySound("sndOttoHappy", "LevelEditorOtto", 1f, 1f);
                }
            } else {
                ottoPetTime = 0f;
                ottoBeingPet = false;
            }

            // Reads as (not playing and heart time left) or being petted. The heart sprite counts
            // down ottoHeartTime and takes priority over the autoplay-off and pressed-key sprites.
            if (!isPlaying && ottoHeartTime > 0f || ottoBeingPet) {
                ottoHeartTime -= Time.unscaledDeltaTime;
                autoplay.sprite = autoplayHeartSprite;
            }
            else if (!RDEditorBase.debugSettings.Auto) {
                autoplay.sprite = autoplayOffSprite;
            }
            else if (!userIsEditingAnInputField) {
                // In one-player mode a player-2 press counts as player 1. Player 2 is pressed
                // through its emulated key state, or its real input in two-player mode.
                bool p1IsPressed = RDInput.p1IsPressed || (RDInput.p2IsPressed && !GC.twoPlayerMode);
                bool p2IsPressed = RDInput.emuStates[1].GetKey(RDInput.PlayerEmuKey.IsDown) || (GC.twoPlayerMode && RDInput.p2IsPressed);
                // In one-player mode any player-1 press shows the combined P1/P2 sprite.
                if ((p1IsPressed && p2IsPressed) || !GC.twoPlayerMode && p1IsPressed)
                    autoplay.sprite = autoplayP1P2PressedSprite;
                else if (p1IsPressed)
                    autoplay.sprite = autoplayP1PressedSprite;
                else if (p2IsPressed)
                    autoplay.sprite = autoplayP2PressedSprite;
                else
                    autoplay.sprite = autoplayOnSprite;
            }

            twoPlayer.color = GC.twoPlayerMode ? gc.twoPlayer_onColor : gc.twoPlayer_offColor;
            twoPlayer.sprite = GC.twoPlayerMode ? twoPlayerOnSprite : twoPlayerOffSprite;

            // Both side panels stop 4 units above the bottom panel's top edge. Example: a bottom
            // panel height of 120 sets their lower offset to 124. The left panel is left alone
            // while expanded.
            var offsetY = bottomPanel.sizeDelta.y + 4;
            rightPanel.offsetMin = rightPanel.offsetMin.WithY(offsetY);

            if (!leftPanelIsExpanded)
                leftPanel.offsetMin = leftPanel.offsetMin.WithY(offsetY);

            UpdateGamePreviewScale();

            // Audio routed through this mixer group is silenced during playback and restored when
            // it stops.
            if (game != null)
                RDUtils.SetMixerVolume("LevelEditorMuteWhilePlayingVolume", isPlaying ? 0f : 1f);

            // timeSinceLastBackup holds the realtime of the last backup; a value of zero turns
            // timed backups off. Otherwise a backup runs each time more than timeBetweenBackups
            // seconds have passed.
            if (timeSinceLastBackup != 0f && Time.realtimeSinceStartup - timeSinceLastBackup > timeBetweenBackups) {
                timeSinceLastBackup = Time.realtimeSinceStartup;
                BackupSave();
            }
        }

        // Every frame after update
        void LateUpdate() {
            // Master volume is the game volume scaled by 0.1, or zero when muted. Example: a
            // volume of 5 gives 0.5.
            float volume = muteActive ? 0 : scrGameManager.volume * 0.1f;

            RDUtils.SetMixerVolume("MasterVolume", volume);

            muteButtonImage.sprite = muteActive ? muteOnSprite : muteOffSprite;

            // The menu dropdown closes on a mouse release or Escape, except on the frame it was
            // opened or the zoom button was clicked, so the click that opened it does not close it
            // again.
            if (mainMenu.activeSelf && !openedMainMenuThisFrame && !editorZoomButtonWasClickedThisFrame) {
                if (Input.GetMouseButtonUp(0) || Input.GetKeyDown(KeyCode.Escape)) {
                    HideMenuDropdown();
                }
            }
            // Both one-frame flags are cleared here, after the check, so each only protects the
            // frame in which it was set.
            openedMainMenuThisFrame = false;

            if (pickerUsingCrosshair != null) {
                UpdateCrosshair();
            }

            // The UI event system is disabled in fullscreen, so editor UI does not react while
            // only the game is shown.
            eventSystem.enabled = !fullscreen;

            bool mouseOverGamePreview = false;
            // The mouse is converted into the game area's local space and tested against its rect.
            // The camera, window-dance and mute buttons appear only while the pointer is over the
            // preview.
            if (game != null && !fullscreen) {
                Vector3 pos = gameArea.InverseTransformPoint(Input.mousePosition);
                mouseOverGamePreview = gameArea.rect.Contains(pos);
            }
            cameraButton.SetActive(mouseOverGamePreview);

            bool showCycleWindowDanceButton = mouseOverGamePreview && LevelUsesWindowDance;
            cycleWindowDanceButton.SetActive(showCycleWindowDanceButton);
            windowDanceRatioButton.SetActive(showCycleWindowDanceButton);

            muteButton.SetActive(mouseOverGamePreview);

            SetCanvasScaleFactor();

            editorZoomButtonWasClickedThisFrame = false;

            // The save data is encoded and compared only on frames where the check flag was
            // raised, then the flag is cleared.
            if(unsavedIndicatorCheck) {
                UpdateUnsavedIndicator(!EncodeData().Equals(lastSavedData));
                unsavedIndicatorCheck = false;
            }

            localizationSection.gameObject.SetActive(RDBase.isDev);
            
            UpdateEventControlTooltip();
            UpdateEventControlTooltipPosition();
        }

        /// <summary>
        /// Tracks the mouse over the game preview for the active picker. It labels the pointer
        /// position or the colour under it, previews room-perspective corners, and commits or
        /// cancels on a click.
        /// </summary>
        private void UpdateCrosshair() {
            RectTransform gameViewRecTransform = gameView.rectTransform;
            Vector2 gameViewSize = new Vector2(gameViewRecTransform.rect.width, gameViewRecTransform.rect.height);

            Vector2 mousePos = Input.mousePosition.xy();
            Vector2 canvasSize = canvasRectTransform.sizeDelta;

            // Converts screen pixels to canvas units. Example: a screen height of 1080 with a
            // canvas height of 540 gives a factor of 2, so mouse (800, 400) becomes (400, 200).
            float mouseScaleFactor = (float)Screen.height / canvasRectTransform.sizeDelta.y;
            Vector2 mousePosIncludingBorders = mousePos / mouseScaleFactor;

            // The game view is centred in the canvas area left after uiOffset. Subtracting its
            // corner and dividing by its size gives coordinates from 0 to 1 inside the view;
            // values outside that range mean the pointer is off the game.
            Vector2 gameViewTopLeft = uiOffset + (canvasSize - uiOffset - gameViewSize) / 2;
            Vector2 relativeMousePos = (mousePosIncludingBorders - gameViewTopLeft) / gameViewSize;

            bool pickerInGameBounds = relativeMousePos.x >= 0 && relativeMousePos.x <= 1 && relativeMousePos.y >= 0 && relativeMousePos.y <= 1;
            Vector2 percentOffset = relativeMousePos * 100f;

            crosshair.gameObject.SetActive(pickerInGameBounds);
            crosshairStatus.gameObject.SetActive(true);

            // Positions are also reported on a 352×198 pixel grid. Example: relative (0.5, 0.3)
            // gives 50.0, 30.0 percent and 176, 59 pixels in the label.
            Vector2 pixelOffset = relativeMousePos * new Vector2(352f, 198f);
            var hex = "000000";

            var tilemapPicker = pickerUsingCrosshair as PositionPicker;
            var colorPicker = pickerUsingCrosshair as ColorPicker;

            bool usingPositionPicker = tilemapPicker != null;

            bool usingColorPicker = colorPicker != null;

            if (pickerInGameBounds) {
                crosshair.anchoredPosition = relativeMousePos * gameViewSize;

                var crosshairLabelOutlineColor = Color.black;
                if (usingPositionPicker) {

                    crosshairLabel.text = $"{percentOffset.x:F1}{"<color=#ffffff99>"},{"</color>"}{percentOffset.y:F1}{"<color=#ffffff99>"}%{"</color>"}" +
                        $"{'\n'} {Mathf.RoundToInt(pixelOffset.x)}{"<color=#ffffff99>"},{"</color>"}{Mathf.RoundToInt(pixelOffset.y)}{"<color=#ffffff99>"}px{"</color>"}";
                } else if (usingColorPicker) {
                    // Samples the texture at the same relative position. The first character of
                    // ToHex's result is removed and the rest is used as the hex digits; it stays
                    // "000000" when no texture is set.
                    if (textureForCrosshair != null) {
                        var texturepos = relativeMousePos * new Vector2(textureForCrosshair.width, textureForCrosshair.height);
                        hex = textureForCrosshair.GetPixel(Mathf.RoundToInt(texturepos.x), Mathf.RoundToInt(texturepos.y)).ToHex().Remove(0,1);
                    }

                    // On dark colours the label gets a white outline and a dark "#" prefix, so it
                    // stays readable over the sampled colour.
                    bool darkColor = RDEditorUtils.ColorIsDark(hex.HexToColor());
                    if (darkColor) crosshairLabelOutlineColor = Color.white;

                    var hexColor = $"{'<'}color={'#'}{hex}{'>'}";
                    crosshairLabel.text = $"{(darkColor ? "<color=#00000099>" : "<color=#ffffff99>")}{'#'}{"</color>"}{hexColor}{hex}{'<'}{'/'}{'c'}{'o'}{'l'}{'o'}{'r'}{'>'}";
                }

                crosshairOutline.effectColor = crosshairLabelOutlineColor;
            }

            // Used while placing one corner of a room perspective, shown by perspectiveCorner not
            // being -1. The preview only appears once every corner has been set at least once.
            if (usingPositionPicker && tilemapPicker.perspectiveCorner != -1) {
                if (selectedControl != null) { // selectedControl is for the event - very bad naming
                    LevelEvent_SetRoomPerspective evt = (LevelEvent_SetRoomPerspective) selectedControl.levelEvent;

                    bool allCornersUsed = true;
                    foreach (var cornerPosUsed in evt.cornerPositionsUsed) {
                        if (!cornerPosUsed) {
                            allCornersUsed = false;
                            break;
                        }
                    }

                    if (allCornersUsed) {
                        roomPerspectivePreview.SetActive(true);
                        // A clone is edited so the preview can move the corner under the pointer
                        // without changing the event's stored corner positions before the click.
                        Float2[] cornerPositions = (Float2[])evt.cornerPositions.Clone();

                        if (pickerInGameBounds) {
                            var perspectivePos = relativeMousePos * 100f;
                            cornerPositions[tilemapPicker.perspectiveCorner] = new Float2(perspectivePos.x, perspectivePos.y);
                        }

                        UpdateRoomPerspectivePreview(cornerPositions);
                    } else {
                        roomPerspectivePreview.SetActive(false);
                    }
                }
            }

            // A left click commits the value only when it lands inside the game view, but it ends
            // picking either way. A right click or entering fullscreen cancels without committing.
            if (Input.GetMouseButtonDown(0)) {
                if (pickerInGameBounds) {
                    if (usingPositionPicker) {
                        if (tilemapPicker.usingPercentUnits) {
                            tilemapPicker.percent = new Float2(percentOffset.x, percentOffset.y);
                        } else {
                            tilemapPicker.pixels = new Float2(pixelOffset.x, pixelOffset.y);
                        }
                    } else if (usingColorPicker) {
                        // Appends an opaque alpha byte for pickers that store 8-digit colours.
                        if (colorPicker.storesAlpha) {
                            hex += "FF";
                        }

                        if (colorPickerPopup != null) {
                            colorPickerPopup.color = hex;
                        }
                    }
                }
                CancelCrosshairSelection();
            }
            else if (Input.GetMouseButtonDown(1)) {
                CancelCrosshairSelection();
            }

            if (fullscreen) {
                CancelCrosshairSelection();
            }
        }

        /// <summary>
        /// Clearing pickerUsingCrosshair stops LateUpdate from calling UpdateCrosshair, and the
        /// crosshair, status and perspective preview are hidden together.
        /// </summary>
        public void CancelCrosshairSelection() {
            pickerUsingCrosshair = null;
            crosshair.gameObject.SetActive(false);
            crosshairStatus.gameObject.SetActive(false);
            roomPerspectivePreview.SetActive(false);
        }
    }
}
