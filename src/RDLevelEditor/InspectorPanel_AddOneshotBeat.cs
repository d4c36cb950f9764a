/*
 * Edits one-shot beat events in the level editor inspector. UpdateUIInternal copies an event's
 * fields into the toggles, inputs and row layout, and SaveInternal parses them back, validates the
 * event and re-renders, so layout-dependent state stays in step. The other public actions work on
 * the selected event control and the editor. They clone the beat one interval later, split a loop
 * into single beats, switch the event type, or generate nurse count-in cues. The showingSubdivTick
 * flag decides whether the tick field reads and writes tick or subdivTickOverride.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor {
    public class InspectorPanel_AddOneshotBeat : InspectorPanel {
        /// <summary>
        /// Content height when neither the subdivision row nor the hold cue row is shown.
        /// </summary>
        private const float DefaultHeight = 104f;
        /// <summary>
        /// Extra height and downward shift added when the hold cue row is visible.
        /// </summary>
        private const float PropertyHeight = 17f;
        /// <summary>
        /// Starting Y anchor for both the break/wave button holder and the hold cue field, before
        /// the optional rows push them down.
        /// </summary>
        private const float SubdivAnchorY = -69f;

        public Toggle useSubdiv;
        public Toggle skipshot;
        public Toggle heartshot;
        public Toggle freezeshot;
        public Toggle burnshot;
        public Toggle heldshot;
        public Image subdivIcon;
        public Sprite[] subdivIconSprites;
        public InputField tick;
        public Button tickLabel;
        public InputField loops;
        public InputField loopInterval;
        public GameObject loopIntervalProperty;
        public GameObject subdivisionsContainer;
        public InputField subdivisions;
        public RDEventTrigger[] subdivButtons;
        public Image firstSubdivButtonIcon;
        public Color subdivButtonOnColor;
        public Color subdivButtonOffColor;
        public Color subdivButtonExtraColor;
        public InputField delay;
        public GameObject delayProperty;
        public GameObject heart;
        public GameObject subdivSoundField;
        public GameObject holdCueField;
        public ToggleGroup subdivSound;
        public ToggleGroup holdCue;
        public GameObject breakButton;
        public GameObject switchToSetWave;
        public RectTransform breakWaveHolder;
        public GameObject beatsoundContainer;
        public InputField beatsound;

        /// <summary>
        /// When true, the tick field shows and edits subdivTickOverride instead of tick. Clicking
        /// tickLabel flips it, and UpdateUIInternal clears it unless the event is a triangle
        /// burnshot.
        /// </summary>
        private bool showingSubdivTick;

        private void Awake() {
            base.Awake();
            // Edits to these controls also show the current event control's borders; the second
            // group below passes no extra action.
            AddOnEditListeners(() => { currentEventControl.ShowBorders(true); }, loops, loopInterval, delay, freezeshot, burnshot, heldshot, useSubdiv, subdivisions);
            AddOnEditListeners(null, tick, skipshot, heartshot, subdivSound, holdCue, beatsound);
            for (int i = 0; i < subdivButtons.Length; i++) {
                // Copied into a per-iteration local so each closure keeps its own count: button 0
                // selects 1 subdivision, button 1 selects 2, and so on.
                int subdiv = i + 1;
                var subdivButton = subdivButtons[i];
                subdivButton.onPointerDown = (e) => { if (e.button == PointerEventData.InputButton.Left) SelectSubdiv(subdiv); };
                // Dragging with the left button across the buttons selects the hovered count; an
                // unchanged count is skipped so the sound and save don't repeat.
                subdivButton.onPointerEnter = (e) => { LevelEvent_AddOneshotBeat evt = (LevelEvent_AddOneshotBeat)currentLevelEvent; if (e.dragging && e.button == PointerEventData.InputButton.Left && evt.subdivisions != subdiv) SelectSubdiv(subdiv); };
            }
            tickLabel.onClick.AddListener(() => {
                showingSubdivTick = !showingSubdivTick;
                // Re-render so the tick field swaps to the other value and the label colour
                // updates.
                UpdateUI(currentLevelEvent as LevelEvent_AddOneshotBeat);
            });
            // The custom beat sound field is only shown when RDBase.isDev is set.
            beatsoundContainer.SetActive(RDBase.isDev);
        }

        public override void UpdateUIInternal(LevelEvent_Base levelEvent) {
            LevelEvent_AddOneshotBeat evt = (LevelEvent_AddOneshotBeat)levelEvent;

            position.barAndBeat = evt.barAndBeat;

            // The &= below drops showingSubdivTick whenever the event stops being a triangle
            // burnshot. Otherwise a stale flag would make SaveInternal write the tick field into
            // subdivTickOverride.
            bool canHaveSubdiv = evt.freezeBurnMode == FreezeBurnMode.Burnshot && evt.pulseType == OneshotPulseType.Triangle;
            showingSubdivTick &= canHaveSubdiv;
            Text tickLabelText = tickLabel.GetComponent<Text>();
            tickLabelText.raycastTarget = canHaveSubdiv;
            tickLabelText.color = showingSubdivTick ? gc.colorPalette[1] : Color.white;
            // Keeps the hover-exit colour equal to the current label colour, so moving the pointer
            // off doesn't revert the highlight.
            tickLabel.GetComponent<RDColorHoverEventTrigger>().exitColor = tickLabelText.color;

            tick.text = showingSubdivTick ? evt.subdivTickOverride.ToString() : evt.tick.ToString();
            loops.text = evt.loops.ToString();
            loopInterval.text = evt.interval.ToString();

            // Square and Triangle both count as subdivided pulses; Triangle is simply the form
            // with more than one subdivision.
            useSubdiv.isOn = evt.pulseType == OneshotPulseType.Square || evt.pulseType == OneshotPulseType.Triangle;
            skipshot.isOn = evt.skipshot;
            heartshot.isOn = evt.pulseType == OneshotPulseType.Heart;
            
            // mutual exclusives
            bool isFreezeshot = evt.freezeBurnMode == FreezeBurnMode.Freezeshot;
            bool isBurnshot = evt.freezeBurnMode == FreezeBurnMode.Burnshot;
            freezeshot.isOn = isFreezeshot;
            burnshot.isOn = isBurnshot;
            
            heldshot.isOn = evt.hold;

            // The loop interval row is shown whenever any mode that uses the interval is active:
            // loops, freeze, burn, hold or skip.
            loopIntervalProperty.SetActive(evt.loops > 0 || isFreezeshot || isBurnshot || evt.hold || evt.skipshot);
            bool isSubdiv = evt.pulseType == OneshotPulseType.Square || evt.pulseType == OneshotPulseType.Triangle;
            subdivSoundField.gameObject.SetActive(isSubdiv);
            subdivSound.SetValue(evt.subdivSound ? "on" : "off");
            holdCueField.gameObject.SetActive(evt.hold);
            holdCue.SetValue(evt.holdCue.ToString());

            delayProperty.SetActive(isFreezeshot);
            delay.text = evt.delay.ToString();
            // Breaking into beats is offered only for looping events, while converting to a wave
            // is offered only for single beats.
            breakButton.SetActive(evt.loops > 0);
            switchToSetWave.SetActive(evt.loops == 0);

            // UI geometry
            float subdivAnchorY = SubdivAnchorY, cueAnchorY = SubdivAnchorY, contentHeight = DefaultHeight;

            // Worked example: a square pulse with hold gives subdivAnchorY -69-34-17 = -120,
            // cueAnchorY -103 and contentHeight 104+34+17 = 155. The hold cue field sits under the
            // subdivision row, and the break/wave holder sits under both.
            if (isSubdiv) {
                subdivAnchorY -= 34;
                cueAnchorY -= 34;
                contentHeight += 34;
            }
            if (evt.hold) {
                subdivAnchorY -= PropertyHeight;
                contentHeight += PropertyHeight;
            }

            bool isTriangle = evt.pulseType == OneshotPulseType.Triangle;
            subdivisionsContainer.SetActive(isSubdiv);
            // Sprites 0 and 1 are the square and triangle header icons; UpdateSubdivButtons uses
            // indices 2 and 3.
            subdivIcon.sprite = subdivIconSprites[isTriangle ? 1 : 0];

            if (isSubdiv) {
                UpdateSubdivButtons(evt.subdivisions);
                subdivisions.text = evt.subdivisions.ToString();
            }

            // move input fields around
            RDUtils.AnchorPosY(breakWaveHolder, subdivAnchorY);
            RDUtils.AnchorPosY(holdCueField.GetComponent<RectTransform>(), cueAnchorY);
            content.sizeDelta = content.sizeDelta.WithY(contentHeight);

            // With no custom sound, the field gets a null text.
            beatsound.text = evt.sound?.filename;
        }

        protected override void SaveInternal(LevelEvent_Base levelEvent) {
            LevelEvent_AddOneshotBeat evt = (LevelEvent_AddOneshotBeat)levelEvent;

            // The tick field is written back to whichever value it was displaying.
            if (showingSubdivTick)
                evt.subdivTickOverride = float.Parse(tick.text);
            else
                evt.tick = float.Parse(tick.text);

            // exclusive types
            evt.pulseType = useSubdiv.isOn ? OneshotPulseType.Square : heartshot.isOn ? OneshotPulseType.Heart : OneshotPulseType.Regular;
            // If both toggles are on, freezeshot takes precedence over burnshot.
            evt.freezeBurnMode = freezeshot.isOn ? FreezeBurnMode.Freezeshot : burnshot.isOn ? FreezeBurnMode.Burnshot : FreezeBurnMode.None;
            int parsedSubdivisions;
            // Subdivided events are first stored as Square, and more than one subdivision upgrades
            // them to Triangle. For example, 1 gives Square and 3 gives Triangle. Heartshot
            // applies only when useSubdiv is off.
            if (useSubdiv.isOn) {
                parsedSubdivisions = int.Parse(subdivisions.text);
                evt.subdivisions = parsedSubdivisions;
                if (parsedSubdivisions > 1)
                    evt.pulseType = OneshotPulseType.Triangle;
            } else {
                // Non-subdivided events always store 0 subdivisions.
                evt.subdivisions = 0;
            }

            // one-property states
            evt.skipshot = skipshot.isOn;
            evt.hold = heldshot.isOn;
            evt.interval = float.Parse(loopInterval.text);
            // The interval was just read from its field, but turning a single beat into a loop
            // overrides it with twice the tick. For example, tick 1 and loops 0 to 2 gives
            // interval 2. evt.tick here already holds the value parsed above.
            int loopCount = int.Parse(loops.text);
            if (loopCount > 0 && evt.loops == 0) // making a previously single-press event into a loop? sure, why not
                evt.interval = evt.tick * 2;
            evt.loops = loopCount;
            evt.delay = float.Parse(delay.text);

            // The subdivision sound and hold cue are only read when their rows are visible, based
            // on the last UpdateUIInternal pass; hidden settings keep their previous values.
            if (subdivSoundField.gameObject.activeSelf)
                evt.subdivSound = subdivSound.GetBoolValueFromActiveToggle();
            if (holdCueField.gameObject.activeSelf)
                evt.holdCue = holdCue.GetEnumValueFromActiveToggle(HoldCueType.Auto);

            // Called only after every field is assigned, so both steps see the final combination
            // of modes and timings.
            evt.Validate();
            evt.CapXPosForPositiveFreezeBurnCueTime();

            // An empty sound field clears the custom sound; otherwise a SoundDataStruct is built
            // from the filename with fixed arguments.
            evt.sound = RDUtils.IsNullOrEmpty(beatsound.text) ? null : new SoundDataStruct(beatsound.text, 100, 100, 0, 0, true);
            UpdateUIInternal(levelEvent); // for subdivisions state
        }

        /// <summary>
        /// Duplicates the selected event one loop interval later. The source position is converted
        /// to timeline X, moved by interval times cellWidth and converted back to bar and beat. For
        /// example, interval 2 moves it two cell widths right. The copy is then selected.
        /// </summary>
        public void Clone() {
            LevelEvent_AddOneshotBeat newLevelEvent = new LevelEvent_AddOneshotBeat();
            newLevelEvent.CopyFrom(currentEventControl.levelEvent, false);
            newLevelEvent.bar = currentEventControl.levelEvent.bar;
            float interval = float.Parse(loopInterval.text);
            newLevelEvent.beat = currentEventControl.levelEvent.beat;
            float posX = timeline.GetPosXFromBarAndBeat(newLevelEvent.barAndBeat);
            posX += interval * cellWidth;
            newLevelEvent.barAndBeat = timeline.GetBarAndBeatWithPosX(posX);

            LevelEventControl_Base newEventControl = editor.CreateEventControl(newLevelEvent, Tab.Rows, false);
            editor.SelectEventControl(newEventControl, false);
            newEventControl.UpdateUI();

            // Writes the parsed interval back into the field after the new control has been
            // selected.
            loopInterval.text = interval.ToString();
        }

        private void Update() {
            // The heart object is visible only while H and Left Shift are both held; zero scale
            // hides it without deactivating it.
            bool shiftHeld = Input.GetKey(KeyCode.H) && Input.GetKey(KeyCode.LeftShift);
            heart.GetComponent<RectTransform>().localScale = shiftHeld ? Vector3.one : Vector3.zero;
        }

        /// <summary>
        /// Counts above 5 colour every button with the extra colour. Otherwise the first subdiv
        /// buttons are on and the rest are off, so 3 lights buttons 0 to 2. The first button icon
        /// uses sprite 2 for a single subdivision and sprite 3 for more.
        /// </summary>
        public void UpdateSubdivButtons(int subdiv) {
            bool isExtraSubdiv = subdiv > 5;
            for (int i = 0; i < subdivButtons.Length; i++) {
                Image subdivButtonImage = subdivButtons[i].GetComponent<Image>();
                if (isExtraSubdiv)
                    subdivButtonImage.color = subdivButtonExtraColor;
                else {
                    bool selected = i < subdiv;
                    subdivButtonImage.color = selected ? subdivButtonOnColor : subdivButtonOffColor;
                }
            }
            firstSubdivButtonIcon.sprite = subdivIconSprites[(subdiv > 1 ? 1 : 0) + 2];
        }

        /// <summary>
        /// The sound name for count 1 is "sndSquareshot", and higher counts append the number, so 3
        /// gives "sndTriangleshot3". The count goes through the subdivisions field and
        /// SaveInternal, so it follows the same parse and validate path as a typed edit.
        /// </summary>
        private void SelectSubdiv(int buttonIndex) {
            string soundName = buttonIndex == 1 ? "sndSquareshot" : "sndTriangleshot" + buttonIndex;
            LevelEditorPlaySound(soundName, "LevelEditorActive");
            subdivisions.text = buttonIndex.ToString();
            SaveInternal(currentLevelEvent);
            currentEventControl.UpdateUI();
            currentEventControl.ShowBorders(true);
        }

        /// <summary>
        /// Plays the create sound and switches the selected control's event type inside a
        /// SaveStateScope.
        /// </summary>
        public void SwitchControlToSetOneshotWave() {
            using (new SaveStateScope())
            {
                LevelEditorPlaySound("sndEditorEventCreate");
                editor.SetLevelEventControlType(LevelEventType.SetOneshotWave);
            }
        }

        /// <summary>
        /// Replaces a looping event with loops + 1 single events, one for the original hit and one
        /// per repetition. For example, loops 2 with interval 2 gives offsets 0, 2 and 4 beats. The
        /// interval is copied only for freeze or burn beats with a nonzero delay. The original
        /// control is deleted afterwards.
        /// </summary>
        public void BreakIntoOneshotBeats() {
            using (new SaveStateScope())
            {
                LevelEditorPlaySound("sndEditorEventBreak");

                LevelEvent_AddOneshotBeat evt = (LevelEvent_AddOneshotBeat)currentEventControl.levelEvent;

                for (int i = 0; i < evt.loops + 1; i++) {
                    LevelEvent_AddOneshotBeat newEvt = new LevelEvent_AddOneshotBeat();
                    newEvt.CopyBasePropertiesFrom(evt, true, true);
                    newEvt.tick = evt.tick;
                    newEvt.freezeBurnMode = evt.freezeBurnMode;
                    newEvt.delay = evt.delay;
                    if (newEvt.freezeBurnMode != FreezeBurnMode.None && newEvt.delay != 0)
                        newEvt.interval = evt.interval;
                    newEvt.pulseType = evt.pulseType;
                    if (newEvt.pulseType == OneshotPulseType.Square || newEvt.pulseType == OneshotPulseType.Triangle)
                        newEvt.subdivisions = evt.subdivisions;
                    // The sound comes from the beatsound field text rather than from evt.sound.
                    newEvt.sound = RDUtils.IsNullOrEmpty(beatsound.text) ? null : new SoundDataStruct(beatsound.text, 100, 100, 0, 0, true);
                    LevelEventControl_Base newEventControl = editor.CreateEventControl(newEvt, Tab.Rows, false);
                    float offset = i * evt.interval;
                    newEvt.beat += offset;
                    // Converting to X and back turns a beat offset past the bar's end into a
                    // proper bar and beat.
                    float posX = timeline.GetPosXFromBarAndBeat(newEventControl.levelEvent.barAndBeat);
                    newEventControl.levelEvent.barAndBeat = timeline.GetBarAndBeatWithPosX(posX);

                    newEventControl.UpdateUI();
                }
                editor.DeleteEventControl(currentEventControl, false);
            }
        }

        /// <summary>
        /// Builds SayReadyGetSetGo events in room 4 on the Song tab, placed before the beat. A tick
        /// of zero or less, or a loop whose interval is shorter than its tick, plays an error sound
        /// and creates nothing.
        /// </summary>
        public void CreateNurseCue() {
            using (new SaveStateScope())
            {
                LevelEvent_AddOneshotBeat data = (LevelEvent_AddOneshotBeat)currentEventControl.levelEvent;
                bool looping = data.loops > 0;

                // A subdivision sound is only counted for non-looping square pulses with
                // subdivSound on.
                bool hasSubdivSound = data.pulseType == OneshotPulseType.Square && data.subdivSound && !looping;
                if (data.tick <= 0 || (looping && data.interval < data.tick)) {
                    LevelEditorPlaySound("sndEditorErrorSmall");
                    return;
                }

                // Worked example: with tick 1, interval 2 and loops 3, this branch says
                // SayTwoThreeFourNOW 2 beats early. With tick 0.5 on a single beat, tickness picks
                // a Ready phrase 0.5 × 4 = 2 beats early.
                if (!looping || data.tick * 2 == data.interval) {
                    // single count-in, loop count-in
                    bool tickness = data.tick < 1f;
                    var phrase = tickness ? (hasSubdivSound ? OneshotPhraseToSay.SayReadyGetSetGo : OneshotPhraseToSay.JustSayReady) : (hasSubdivSound ? OneshotPhraseToSay.SayTwoThreeFourGetSetGo : OneshotPhraseToSay.SayTwoThreeFourNOW);
                    HelperCreateNurseCue(phrase, data.tick * (tickness ? 4 : 2));
                }
                else if (looping && data.tick == data.interval) {
                    // doubletime count-in
                    HelperCreateNurseCue(OneshotPhraseToSay.SayReaDyGetSetGoNew, data.tick * 1.5f, 0.5f);
                    // In the doubletime case, tick 1 puts the half-tick phrase 1.5 beats early, Dy
                    // at 2 beats and Rea at 2.5 beats early.
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSayDy, data.tick * 2);
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSayRea, data.tick * 2.5f);
                }
                else {
                    // separate triple-time go-set and get-dy-rea
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSayGo, 0);
                    // For example, tick 1 and interval 3 place Go at 0, Set at 2, Get at 3, Dy at
                    // 5 and Rea at 6 beats early.
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSaySet, data.interval - data.tick);
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSayGet, data.interval);
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSayDy, data.interval * 2 - data.tick);
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSayRea, data.interval * 2);
                }

                if (looping) {
                    // A negative offset places Stop after the event, at interval × loops + tick.
                    // For example, 2 × 3 + 1 puts it 7 beats later.
                    HelperCreateNurseCue(OneshotPhraseToSay.JustSayStop, -1 * (data.interval * data.loops + data.tick));
                }

                LevelEditorPlaySound("sndEditorEventCreate");
                editor.ShowTabSection(Tab.Song);

                // Local helper that captures data. It copies the beat's base properties, moves the
                // cue to row 0 of room 4 and scales the tick. It then subtracts the offset from
                // the beat and converts through timeline X into bar and beat. A result of exactly
                // bar 1, beat 1 is moved 0.001 beat later.
                void HelperCreateNurseCue(OneshotPhraseToSay phrase, float beatOffset, float tickMultiplier = 1) {
                    LevelEvent_SayReadyGetSetGo evt = new LevelEvent_SayReadyGetSetGo();
                    evt.CopyBasePropertiesFrom(data, true, false);
                    evt.y = 0;
                    evt.phraseToSay = phrase;
                    evt.tick = data.tick * tickMultiplier;
                    evt.room = 4;

                    float beat = evt.beat - beatOffset;
                    LevelEventControl_Base newEventControl = editor.CreateEventControl(evt, Tab.Song, false);
                    float posX = timeline.GetPosXFromBarAndBeat(newEventControl.levelEvent.bar, beat);
                    newEventControl.levelEvent.barAndBeat = timeline.GetBarAndBeatWithPosX(posX);
                    if (newEventControl.levelEvent.barAndBeat.bar == 1 && newEventControl.levelEvent.barAndBeat.beat == 1) {
                        newEventControl.levelEvent.barAndBeat.beat += 0.001f;
                    }

                    newEventControl.UpdateUI();
                }
            }
        }
    }
}
