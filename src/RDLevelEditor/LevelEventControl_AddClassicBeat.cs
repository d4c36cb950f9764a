/*
 * Draws one beat event as a block on the editor timeline and keeps its markers in step with the
 * event's settings. The control starts with a classic-beat event, and the runtime type of
 * `levelEvent` picks the drawing path: classic, oneshot, freetime or pulse-freetime.
 * `UpdateUIInternal` places and sizes the control from bar, beat and row, then lays out pooled
 * marker transforms in units of `cellWidth`. It grows the pools by cloning element 0.
 * `ShowBorders` and `UpdateHeldbeatBar` read the `showingBorders` and `selected` state, so the
 * update path and the selection handlers call them again afterwards. The pointer handlers only
 * swap colours and sprites on existing markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class LevelEventControl_AddClassicBeat : LevelEventControl_Base
    {
        /// <summary>
        /// Row index wrapped into 0..3, so row 6 gives 2. C# `%` keeps the sign, so a negative row
        /// would give a negative result.
        /// </summary>
        private int rowY {
            get {
                return this.levelEvent.row % 4;
            }
        }

        /// <summary>
        /// Runs the base setup first, then installs a fresh classic-beat event and calls its
        /// `OnCreate`. `hitPulse` becomes an alias of `yellowPulses[0]`, so moving one moves the
        /// other. `yellowPulses` must therefore hold at least one element at this point.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            this.levelEvent = new LevelEvent_AddClassicBeat();
            this.levelEvent.OnCreate();
            this.hitPulse = this.yellowPulses[0];
            if (this.loop != null)
            {
                this.loopImage = this.loop.GetComponent<Image>();
                // The material is copied before the stencil floats are set, so the change lands on
                // this loop image's own material and not on the material it started with.
                this.loopImage.material = UnityEngine.Object.Instantiate<Material>(this.loopImage.material);
                this.loopImage.material.SetFloat("_StencilComp", 3f);
                this.loopImage.material.SetFloat("_Stencil", 1f);
                this.loopImage.material.SetFloat("_StencilReadMask", 1f);
            }
            // Each original colour is cached only when its image is assigned; a missing image
            // leaves that colour field at its default value.
            if (this.heldbeatBorder != null)
            {
                this.heldbeatBorderColor = this.heldbeatBorder.color;
            }
            if (this.heldbeatFill != null)
            {
                this.heldbeatFillColor = this.heldbeatFill.color;
            }
            if (this.skipshotBorder != null)
            {
                this.skipshotBorderColor = this.skipshotBorder.color;
            }
            if (this.skipshotFill != null)
            {
                this.skipshotFillColor = this.skipshotFill.color;
            }
            if (this.subdivBorder != null)
            {
                this.subdivBorderColor = this.subdivBorder.color;
            }
            if (this.subdivFill != null)
            {
                this.subdivFillColor = this.subdivFill.color;
            }
        }

        /// <summary>
        /// Writes the event's current values through its inspector panel. Nothing happens when the
        /// event has no panel.
        /// </summary>
        public void SaveData()
        {
            InspectorPanel inspectorPanel = this.levelEvent.inspectorPanel;
            if (inspectorPanel != null)
            {
                inspectorPanel.Save(this.levelEvent, false);
            }
        }

        /// <summary>
        /// Stores the flag so that `UpdateUIInternal` can apply it again after rebuilding the
        /// markers. Classic events toggle only the green pulses. Oneshot events also toggle the cue
        /// markers. Any other event type only reaches the loop step at the end.
        /// </summary>
        public override void ShowBorders(bool show)
        {
            this.showingBorders = show;
            if (this.levelEvent is LevelEvent_AddClassicBeat)
            {
                foreach (RectTransform greenPulse in this.greenPulses)
                {
                    greenPulse.gameObject.SetActive(show);
                }
            }
            else
            {
                LevelEvent_AddOneshotBeat levelEvent_AddOneshotBeat = this.levelEvent as LevelEvent_AddOneshotBeat;
                if (levelEvent_AddOneshotBeat != null)
                {
                    // Relies on enum order: any freeze/burn mode ranked above `None` counts.
                    // `flag2` also turns on first cues for a held beat whose cue is not `Late`.
                    // Second cues need a freeze/burn mode.
                    bool flag = levelEvent_AddOneshotBeat.freezeBurnMode > FreezeBurnMode.None;
                    bool flag2 = flag || (levelEvent_AddOneshotBeat.hold && levelEvent_AddOneshotBeat.holdCue != HoldCueType.Late);
                    bool flag3 = flag;
                    foreach (RectTransform rectTransform in this.greenPulses)
                    {
                        rectTransform.gameObject.SetActive(show);
                    }
                    foreach (RectTransform firstCue in this.firstCues)
                    {
                        firstCue.gameObject.SetActive(show && flag2);
                    }
                    foreach (RectTransform secondCue in this.secondCues)
                    {
                        secondCue.gameObject.SetActive(show && flag3);
                    }
                }
            }
            // The loop is shown or hidden here only while the control is selected. Hiding it on
            // deselection is left to `ShowAsDeselected`.
            if (this.loop && this.selected)
            {
                this.loop.gameObject.SetActive(show);
            }
        }

        public override void ShowAsSelected(bool notBeingActuallySelected = false)
        {
            // The held-beat bar is refreshed after selection because freetime bars only show while
            // selected, unless the pulse is 6.
            base.ShowAsSelected(notBeingActuallySelected);
            this.UpdateHeldbeatBar();
        }

        public override void ShowAsDeselected()
        {
            base.ShowAsDeselected();
            // Oneshot loops are hidden on deselection, because `ShowBorders` stops touching the
            // loop once `selected` is false.
            if (this.levelEvent is LevelEvent_AddOneshotBeat)
            {
                this.loop.gameObject.SetActive(false);
            }
            this.UpdateHeldbeatBar();
        }

        /// <summary>
        /// Only an exact `LevelEvent_AddFreeTimeBeat` reacts; the `GetType` equality excludes
        /// subclasses. It adds the row's later pulse events to the selection in `sortOrder`,
        /// tracking the running pulse count. It stops right after the event that brings the count
        /// to 6. Example: starting at pulse 3, three Increments give 4, 5 and 6; the third is
        /// selected, then the loop breaks.
        /// </summary>
        public override void OnDoubleClick()
        {
            if (this.levelEvent.GetType() == typeof(LevelEvent_AddFreeTimeBeat))
            {
                this.printe("freetime doubleclicked");
                LevelEvent_AddFreeTimeBeat levelEvent_AddFreeTimeBeat = (LevelEvent_AddFreeTimeBeat)this.levelEvent;
                int num = levelEvent_AddFreeTimeBeat.pulse;
                // The row's controls are sorted by `sortOrder` so the count follows timeline
                // order. The selection sound plays once, before any events are added.
                List<LevelEventControl_Base> list = this.editor.eventControls_rows[levelEvent_AddFreeTimeBeat.row].OrderBy((LevelEventControl_Base i) => i.levelEvent.sortOrder).ToList<LevelEventControl_Base>();
                scrConductor.PlayImmediately("sndEditorEventSelectMultiple", 1f, RDUtils.GetMixerGroup("LevelEditorActive"), 1f, 0f, false, true, false);
                foreach (LevelEventControl_Base levelEventControl_Base in list)
                {
                    LevelEvent_Base levelEvent = levelEventControl_Base.levelEvent;
                    // Earlier events and non-pulse events are skipped without ending the loop. A
                    // later add-freetime event does not stop it either.
                    if (levelEvent.sortOrder > levelEvent_AddFreeTimeBeat.sortOrder && levelEvent is LevelEvent_PulseFreeTimeBeat)
                    {
                        LevelEvent_PulseFreeTimeBeat levelEvent_PulseFreeTimeBeat = (LevelEvent_PulseFreeTimeBeat)levelEvent;
                        this.editor.AddEventControlToSelection(levelEventControl_Base, false);
                        if (levelEvent_PulseFreeTimeBeat.action == PulseAction.Increment)
                        {
                            num++;
                        }
                        else if (levelEvent_PulseFreeTimeBeat.action == PulseAction.Decrement)
                        {
                            num--;
                        }
                        else
                        {
                            // Any action other than Increment or Decrement, Remove included, sets
                            // the count straight to `customPulse`.
                            num = levelEvent_PulseFreeTimeBeat.customPulse;
                        }
                        // If the count never reaches 6, every later pulse event on the row ends up
                        // selected.
                        if (num == 6)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Branches on the event type. Each branch places the control at its bar/beat and row, sets
        /// its width in beats times `cellWidth`, and arranges its markers. After every branch,
        /// including unknown types, the width is clamped to at least 2.
        /// </summary>
        public override void UpdateUIInternal()
        {
            base.UpdateUIInternal();
            RectTransform component = base.GetComponent<RectTransform>();
            if (this.levelEvent is LevelEvent_AddClassicBeat)
            {
                LevelEvent_AddClassicBeat levelEvent_AddClassicBeat = this.levelEvent as LevelEvent_AddClassicBeat;
                // Beats minus one gives the number of tick spans. For example, a length of 7 has 6
                // spans, with the hit at the end of the last one.
                int num = levelEvent_AddClassicBeat.GetLength() - 1;
                int num2 = -1;
                this.syncoOffset = 0f;
                bool flag = false;
                // The nearest row-modifier event decides syncopation. A `syncoBeat` of -1 means
                // none. Syncopation only counts when `syncoBeat` is below the last beat index. The
                // offset is then `-syncoSwing` when `syncoSwing` is positive, else -0.5, so
                // `syncoOffset` is never above 0.
                LevelEvent_SetRowXs closestSetBeatModifiersEventWithRow = this.timeline.GetClosestSetBeatModifiersEventWithRow(this.levelEvent.row, this.levelEvent.barAndBeat);
                if (closestSetBeatModifiersEventWithRow != null)
                {
                    num2 = closestSetBeatModifiersEventWithRow.syncoBeat;
                    flag = (num2 != -1 && num2 < num);
                    if (flag)
                    {
                        float syncoSwing = closestSetBeatModifiersEventWithRow.syncoSwing;
                        if (syncoSwing > 0f)
                        {
                            this.syncoOffset = -syncoSwing;
                        }
                        else
                        {
                            this.syncoOffset = -0.5f;
                        }
                    }
                }
                Vector2 anchoredPosition = component.anchoredPosition;
                anchoredPosition.x = this.timeline.GetPosXFromBarAndBeat(new BarAndBeat(this.bar, this.beat), false);
                anchoredPosition.y = this.timeline.GetPosYFromRowIndex(this.visualRowIndex);
                component.anchoredPosition = anchoredPosition;
                // Width in pixels. Example: `cellWidth` 20, tick 1, 6 spans and an offset of -0.5
                // give 20 × 5.5 = 110.
                float num3 = cellWidth * (((float)num + this.syncoOffset) * levelEvent_AddClassicBeat.tick);
                component.sizeDelta = new Vector2(num3, (float)cellHeight);
                this.UpdateHeldbeatBar();
                this.hitPulse.gameObject.SetActive(true);
                // The hit marker sits 2 px before the control's right edge, so the shortened width
                // from syncopation moves it too.
                this.hitPulse.anchoredPosition = this.hitPulse.anchoredPosition.WithX(cellWidth * (((float)num + this.syncoOffset) * levelEvent_AddClassicBeat.tick) - 2f);
                // Places each existing green marker. A swing of 0 uses even ticks; otherwise the
                // legacy or new swing helper chosen by `legacy` gives the offset. Beats after
                // `syncoBeat` shift by `syncoOffset × tick`. Example: tick 1, no swing,
                // `syncoBeat` 3, offset -0.5: i = 4 sits at 3.5 cells. This branch never grows the
                // pool.
                for (int i = 0; i < this.greenPulses.Count; i++)
                {
                    RectTransform rectTransform = this.greenPulses[i];
                    float num4 = 0f;
                    if (levelEvent_AddClassicBeat.swing == 0f)
                    {
                        num4 = (float)i * levelEvent_AddClassicBeat.tick;
                    }
                    else if (levelEvent_AddClassicBeat.legacy)
                    {
                        num4 = (float)LevelEvent_AddClassicBeat.GetOffsetFromSwing(i, levelEvent_AddClassicBeat);
                    }
                    else
                    {
                        num4 = (float)LevelEvent_AddClassicBeat.GetOffsetFromSwingNew(i, levelEvent_AddClassicBeat);
                    }
                    if (flag && i > num2)
                    {
                        num4 += this.syncoOffset * levelEvent_AddClassicBeat.tick;
                    }
                    rectTransform.anchoredPosition = this.hitPulse.anchoredPosition.WithX(cellWidth * num4 - 1f);
                    // The image at index `num` and above is hidden, because the final beat is
                    // drawn by `hitPulse`.
                    rectTransform.GetComponent<Image>().enabled = (i < num);
                }
                // Applied again because green marker activity belongs to `ShowBorders`, not to
                // this layout pass.
                this.ShowBorders(this.showingBorders);
            }
            else if (this.levelEvent is LevelEvent_AddOneshotBeat)
            {
                LevelEvent_AddOneshotBeat levelEvent_AddOneshotBeat = this.levelEvent as LevelEvent_AddOneshotBeat;
                Vector2 anchoredPosition2 = component.anchoredPosition;
                anchoredPosition2.x = this.timeline.GetPosXFromBarAndBeat(new BarAndBeat(this.bar, this.beat), false);
                anchoredPosition2.y = this.timeline.GetPosYFromRowIndex(this.visualRowIndex);
                bool flag2 = levelEvent_AddOneshotBeat.freezeBurnMode == FreezeBurnMode.Freezeshot;
                bool flag3 = levelEvent_AddOneshotBeat.freezeBurnMode == FreezeBurnMode.Burnshot;
                bool hold = levelEvent_AddOneshotBeat.hold;
                // Hits = loops + 1, and `num6` is the first hit's offset from the start. Width =
                // interval × loops + `num6`. Example: interval 2, loops 2, tick 1, `actualDelay`
                // 0.5: 3 hits and 4 + 1.5 = 5.5 cells.
                int num5 = levelEvent_AddOneshotBeat.loops + 1;
                float num6 = levelEvent_AddOneshotBeat.tick + levelEvent_AddOneshotBeat.actualDelay;
                component.anchoredPosition = anchoredPosition2;
                float num7 = levelEvent_AddOneshotBeat.interval * (float)levelEvent_AddOneshotBeat.loops + num6;
                component.sizeDelta = new Vector2(cellWidth * num7, (float)cellHeight);
                bool skipshot = levelEvent_AddOneshotBeat.skipshot;
                bool flag4 = levelEvent_AddOneshotBeat.subdivisions > 1;
                // Span that the subdivisions spread across. A subdivided burnshot uses
                // `subdivTickOverride` when positive, else half the interval. Every other case
                // uses the tick.
                float num8 = (flag4 && flag3) ? ((levelEvent_AddOneshotBeat.subdivTickOverride > 0f) ? levelEvent_AddOneshotBeat.subdivTickOverride : (levelEvent_AddOneshotBeat.interval / 2f)) : levelEvent_AddOneshotBeat.tick;
                // Every marker is first switched off, and all but the yellows get their images
                // disabled. Markers left over from a larger loop count stay invisible this way,
                // even after `ShowBorders` reactivates every green GameObject.
                foreach (RectTransform rectTransform2 in this.yellowPulses)
                {
                    rectTransform2.gameObject.SetActive(false);
                }
                foreach (RectTransform rectTransform3 in this.bluePulses.Concat(this.orangePulses).Concat(this.greenPulses).Concat(this.firstCues).Concat(this.secondCues))
                {
                    rectTransform3.gameObject.SetActive(false);
                    rectTransform3.GetComponent<Image>().enabled = false;
                }
                // One green marker per subdivision per loop, at flat index subdivisions × loop +
                // sub. Index 0 is handled first and re-enabled, so clones of `greenPulses[0]`
                // start with an enabled image. They are parented to `rt` and kept in the pool.
                int num9 = flag4 ? levelEvent_AddOneshotBeat.subdivisions : 1;
                for (int j = 0; j < num5; j++)
                {
                    for (int k = 0; k < num9; k++)
                    {
                        int num10 = num9 * j + k;
                        RectTransform rectTransform4;
                        if (num10 >= this.greenPulses.Count)
                        {
                            rectTransform4 = UnityEngine.Object.Instantiate<RectTransform>(this.greenPulses[0], this.rt).GetComponent<RectTransform>();
                            rectTransform4.name = "greenPulse" + num10;
                            this.greenPulses.Add(rectTransform4);
                        }
                        else
                        {
                            rectTransform4 = this.greenPulses[num10];
                            rectTransform4.GetComponent<Image>().enabled = true;
                        }
                        rectTransform4.gameObject.SetActive(true);
                        float num11 = levelEvent_AddOneshotBeat.interval * (float)j;
                        // Example: interval 2, tick 1, 3 subdivisions, j = 1, k = 2 gives 2 + 2/3
                        // ≈ 2.67 cells.
                        num11 += (float)levelEvent_AddOneshotBeat.tick * ((float)k / (float)num9);
                        rectTransform4.anchoredPosition = rectTransform4.anchoredPosition.WithX(cellWidth * num11 - 1f);
                    }
                }
                // Freezeshots add one blue marker per hit, at tick + interval × loop. Unlike the
                // yellow hit markers, this ignores the delay.
                if (flag2)
                {
                    for (int l = 0; l < num5; l++)
                    {
                        RectTransform rectTransform5;
                        if (l >= this.bluePulses.Count)
                        {
                            rectTransform5 = UnityEngine.Object.Instantiate<RectTransform>(this.bluePulses[0], this.rt).GetComponent<RectTransform>();
                            rectTransform5.name = "bluePulse" + l;
                            this.bluePulses.Add(rectTransform5);
                        }
                        else
                        {
                            rectTransform5 = this.bluePulses[l];
                            rectTransform5.GetComponent<Image>().enabled = true;
                        }
                        rectTransform5.gameObject.SetActive(true);
                        float num12 = levelEvent_AddOneshotBeat.tick + levelEvent_AddOneshotBeat.interval * (float)l;
                        rectTransform5.anchoredPosition = rectTransform5.anchoredPosition.WithX(cellWidth * num12 - 2f);
                    }
                }
                // Orange markers spread `num8` evenly after each hit. Example: burnshot, interval
                // 2, no override (`num8` = 1), 2 subdivisions, tick 1, no delay: loop 0 puts them
                // at 1 and 1.5.
                if (flag4)
                {
                    for (int m = 0; m < num5; m++)
                    {
                        for (int n = 0; n < levelEvent_AddOneshotBeat.subdivisions; n++)
                        {
                            int num13 = levelEvent_AddOneshotBeat.subdivisions * m + n;
                            RectTransform rectTransform6;
                            if (num13 >= this.orangePulses.Count)
                            {
                                rectTransform6 = UnityEngine.Object.Instantiate<RectTransform>(this.orangePulses[0], this.rt).GetComponent<RectTransform>();
                                rectTransform6.name = "orangePulse" + num13;
                                this.orangePulses.Add(rectTransform6);
                            }
                            else
                            {
                                rectTransform6 = this.orangePulses[num13];
                                rectTransform6.GetComponent<Image>().enabled = true;
                            }
                            rectTransform6.gameObject.SetActive(true);
                            float num14 = num6 + levelEvent_AddOneshotBeat.interval * (float)m;
                            num14 += num8 * ((float)n / (float)levelEvent_AddOneshotBeat.subdivisions);
                            rectTransform6.AnchorPosX(cellWidth * num14 - 2f);
                        }
                    }
                }
                // One yellow hit marker per loop, at `num6` + interval × loop. The colour is reset
                // to normal, which clears a leftover hover highlight. The outline shows only for
                // burnshots. Moving it last in the sibling order draws it above the other markers.
                for (int num15 = 0; num15 < num5; num15++)
                {
                    RectTransform rectTransform7;
                    if (num15 >= this.yellowPulses.Count)
                    {
                        rectTransform7 = UnityEngine.Object.Instantiate<RectTransform>(this.yellowPulses[0], this.rt).GetComponent<RectTransform>();
                        rectTransform7.name = "yellowPulse" + num15;
                        this.yellowPulses.Add(rectTransform7);
                    }
                    else
                    {
                        rectTransform7 = this.yellowPulses[num15];
                    }
                    rectTransform7.GetComponent<Image>().color = this.yellowPulseNormalColor;
                    rectTransform7.GetComponent<Outline>().enabled = flag3;
                    rectTransform7.gameObject.SetActive(true);
                    float num16 = num6 + levelEvent_AddOneshotBeat.interval * (float)num15;
                    rectTransform7.anchoredPosition = rectTransform7.anchoredPosition.WithX(cellWidth * num16 - 2f);
                    rectTransform7.SetAsLastSibling();
                }
                RectTransform rectTransform8 = this.subdivBorder.rectTransform;
                // `1f / subdivisions` is float division. Example: `num8` 1, 2 subdivisions,
                // `cellWidth` 20 gives a 10 px border. Without subdivisions the width is treated
                // as 0, so the later bars start at x = 0.
                float num17 = num8 * (1f - 1f / levelEvent_AddOneshotBeat.subdivisions) * cellWidth;
                if (flag4)
                {
                    rectTransform8.SizeDeltaX(num17);
                }
                else
                {
                    num17 = 0f;
                }
                rectTransform8.gameObject.SetActive(flag4);
                RectTransform rectTransform9 = this.heldbeatBorder.rectTransform;
                // The held-beat bar starts after the subdivision border and runs to the next hit.
                // Example: interval 3, tick 1, delay 0, `cellWidth` 20, `num17` 10 gives 60 − 10 =
                // 50 px. It only shows for held beats with a positive width; otherwise it counts
                // as 0.
                float num18 = (levelEvent_AddOneshotBeat.interval - (levelEvent_AddOneshotBeat.tick + levelEvent_AddOneshotBeat.delay)) * cellWidth - num17;
                rectTransform9.AnchorPosX(num17);
                if (levelEvent_AddOneshotBeat.hold && num18 > 0f)
                {
                    rectTransform9.SizeDeltaX(num18);
                }
                else
                {
                    num18 = 0f;
                }
                rectTransform9.gameObject.SetActive(num18 > 0f);
                RectTransform rectTransform10 = this.skipshotBorder.rectTransform;
                // The skipshot border fills the rest of the interval after the other two bars.
                // Continuing the example: 60 − 10 − 50 = 0 px, starting at x = 60.
                rectTransform10.SizeDeltaX((levelEvent_AddOneshotBeat.interval - levelEvent_AddOneshotBeat.delay) * cellWidth - num17 - num18);
                rectTransform10.AnchorPosX(num17 + num18);
                rectTransform10.gameObject.SetActive(skipshot);
                this.bombPulse.gameObject.SetActive(skipshot);
                if (skipshot)
                {
                    // The bomb sits one interval past the last loop, plus the tick. Example:
                    // interval 2, loops 2, tick 1 gives 2 × 3 + 1 = 7 cells.
                    float num19 = levelEvent_AddOneshotBeat.interval * (float)num5 + levelEvent_AddOneshotBeat.tick;
                    this.bombPulse.anchoredPosition = this.bombPulse.anchoredPosition.WithX(cellWidth * num19 - 1f);
                    this.bombPulse.SetAsLastSibling();
                }
                if (flag2 || flag3 || (hold && levelEvent_AddOneshotBeat.holdCue != HoldCueType.Late))
                {
                    // Lead of the first cue before each hit: the full interval for burnshots,
                    // otherwise interval minus tick. The pair is created for freeze, burn or
                    // early-cued holds; `ShowBorders` later hides second cues unless a freeze/burn
                    // mode is set.
                    float num20 = flag3 ? levelEvent_AddOneshotBeat.interval : (levelEvent_AddOneshotBeat.interval - levelEvent_AddOneshotBeat.tick);
                    for (int num21 = 0; num21 < num5; num21++)
                    {
                        RectTransform rectTransform11;
                        RectTransform rectTransform12;
                        // Only `firstCues.Count` is checked, so both cue lists are grown together
                        // and have to stay the same length.
                        if (num21 >= this.firstCues.Count)
                        {
                            rectTransform11 = UnityEngine.Object.Instantiate<RectTransform>(this.firstCues[0], this.rt).GetComponent<RectTransform>();
                            rectTransform12 = UnityEngine.Object.Instantiate<RectTransform>(this.secondCues[0], this.rt).GetComponent<RectTransform>();
                            rectTransform11.name = "firstCue" + num21;
                            rectTransform12.name = "secondCue" + num21;
                            this.firstCues.Add(rectTransform11);
                            this.secondCues.Add(rectTransform12);
                        }
                        else
                        {
                            rectTransform11 = this.firstCues[num21];
                            rectTransform11.GetComponent<Image>().enabled = true;
                            rectTransform12 = this.secondCues[num21];
                            rectTransform12.GetComponent<Image>().enabled = true;
                        }
                        rectTransform11.gameObject.SetActive(true);
                        rectTransform12.gameObject.SetActive(true);
                        float num22 = levelEvent_AddOneshotBeat.interval * (float)num21 - num20;
                        // The second cue follows the first by the tick for burnshots, otherwise by
                        // the delay. Example: interval 2, tick 1, delay 0.5, loop 0: first cue at
                        // −1, second at −0.5, so both sit left of the control's origin.
                        float num23 = num22 + (flag3 ? levelEvent_AddOneshotBeat.tick : levelEvent_AddOneshotBeat.delay);
                        rectTransform11.AnchorPosX(cellWidth * num22 - 1f);
                        rectTransform12.AnchorPosX(cellWidth * num23 - 1f);
                        rectTransform11.SetAsLastSibling();
                        rectTransform12.SetAsLastSibling();
                    }
                }
                if (this.description != null)
                {
                    // The oneshot branch hides the text label, which only the freetime types use.
                    this.description.gameObject.SetActive(false);
                }
                this.ShowBorders(this.showingBorders);
                this.loop.SetAsLastSibling();
            }
            else if (this.levelEvent is LevelEvent_AddFreeTimeBeat)
            {
                // Freetime markers are a narrow block of at most 7 px. The hit marker appears only
                // at pulse 6. The label shows pulse + 1, so pulse 6 reads "7".
                LevelEvent_AddFreeTimeBeat levelEvent_AddFreeTimeBeat = (LevelEvent_AddFreeTimeBeat)this.levelEvent;
                Vector2 anchoredPosition3 = component.anchoredPosition;
                anchoredPosition3.x = this.timeline.GetPosXFromBarAndBeat(new BarAndBeat(this.bar, this.beat), false);
                anchoredPosition3.y = this.timeline.GetPosYFromRowIndex(this.visualRowIndex);
                component.anchoredPosition = anchoredPosition3;
                component.sizeDelta = new Vector2(Mathf.Min((float)cellWidth, 7f), (float)cellHeight);
                // Called after `sizeDelta` is set, because the freetime bar subtracts the
                // control's current width.
                this.UpdateHeldbeatBar();
                this.hitPulse.gameObject.SetActive(levelEvent_AddFreeTimeBeat.pulse == 6);
                this.hitPulse.anchoredPosition = this.hitPulse.anchoredPosition.WithX(-2f);
                this.initialColor = this.gc.addFreetimeControlColor;
                this.description.gameObject.SetActive(true);
                this.description.text = (levelEvent_AddFreeTimeBeat.pulse + 1).ToString();
                if (this.levelEvent.active)
                {
                    // The type colour is applied only to active events, and the image's current
                    // alpha is kept.
                    float a = this.image.color.a;
                    this.image.color = this.initialColor.WithAlpha(a);
                }
            }
            else if (this.levelEvent is LevelEvent_PulseFreeTimeBeat)
            {
                LevelEvent_PulseFreeTimeBeat levelEvent_PulseFreeTimeBeat = (LevelEvent_PulseFreeTimeBeat)this.levelEvent;
                Vector2 anchoredPosition4 = component.anchoredPosition;
                anchoredPosition4.x = this.timeline.GetPosXFromBarAndBeat(new BarAndBeat(this.bar, this.beat), false);
                anchoredPosition4.y = this.timeline.GetPosYFromRowIndex(this.visualRowIndex);
                component.anchoredPosition = anchoredPosition4;
                // Pulse events use a fixed 12 px height scaled by vertical zoom instead of the row
                // height.
                component.sizeDelta = new Vector2(Mathf.Min((float)cellWidth, 7f), 12f * timeline.zoomVertFactor);
                this.UpdateHeldbeatBar();
                this.initialColor = this.gc.pulseFreetimeControlColor;
                if (this.levelEvent.active)
                {
                    float a = this.image.color.a;
                    this.image.color = this.initialColor.WithAlpha(a);
                }
                this.description.gameObject.SetActive(true);
                if (levelEvent_PulseFreeTimeBeat.action == PulseAction.Increment)
                {
                    this.description.text = ">";
                }
                else if (levelEvent_PulseFreeTimeBeat.action == PulseAction.Decrement)
                {
                    this.description.text = "<";
                }
                else if (levelEvent_PulseFreeTimeBeat.action == PulseAction.Remove)
                {
                    this.description.text = "x";
                }
                else
                {
                    this.description.text = (levelEvent_PulseFreeTimeBeat.customPulse + 1).ToString();
                }
                // The hit marker depends only on `customPulse`, whatever the action.
                this.hitPulse.gameObject.SetActive(levelEvent_PulseFreeTimeBeat.customPulse == 6);
                this.hitPulse.anchoredPosition = this.hitPulse.anchoredPosition.WithX(-2f);
            }
            // The held-beat bar above was sized before this clamp, so it used the unclamped width.
            component.sizeDelta = component.sizeDelta.WithX(Math.Max(2f, component.sizeDelta.x));
        }

        /// <summary>
        /// Returns the yellow hit image that hover should tint. For non-oneshot events that is
        /// `yellowPulses[0]`. For oneshots it is the image at index `loops`, clamped to the pool,
        /// so loops 5 with 3 pooled markers picks index 2.
        /// </summary>
        private Image LastAvailablePulse()
        {
            RectTransform rectTransform;
            if (!(this.levelEvent is LevelEvent_AddOneshotBeat))
            {
                rectTransform = this.yellowPulses[0];
            }
            else
            {
                int loops = (this.levelEvent as LevelEvent_AddOneshotBeat).loops;
                int num = Math.Min(this.yellowPulses.Count - 1, loops);
                rectTransform = this.yellowPulses[num];
            }
            return rectTransform.GetComponent<Image>();
        }

        public void HitPulsePointerEnter()
        {
            this.LastAvailablePulse().color = this.yellowPulseHighlightColor;
        }

        public void HitPulsePointerExit()
        {
            // For oneshots, `UpdateUIInternal` also resets every yellow to this colour.
            this.LastAvailablePulse().color = this.yellowPulseNormalColor;
        }

        public void LoopPointerEnter()
        {
            // `loopImage` is only cached when `loop` was assigned at `Awake`, so these handlers do
            // nothing without it.
            if (this.loopImage != null)
            {
                this.loopImage.sprite = this.loopMouseOverStart;
            }
        }

        public void LoopPointerExit()
        {
            if (this.loopImage != null)
            {
                this.loopImage.sprite = this.loopMouseOverEnd;
            }
        }

        public void LeftPointerEnter()
        {
            // Tints the first green marker, the event's starting beat.
            this.greenPulses[0].GetComponent<Image>().color = this.greenPulseHighlightColor;
        }

        public void LeftPointerExit()
        {
            this.greenPulses[0].GetComponent<Image>().color = this.greenPulseNormalColor;
        }

        /// <summary>
        /// Sizes `heldbeatBorder` to the hold length in beats times `cellWidth`. Freetime types
        /// subtract the control's own width, because the bar is measured from its right edge.
        /// Classic bars show whenever positive. Freetime bars need selection or pulse 6, and pulse
        /// bars must also not be Remove. Example: hold 2, `cellWidth` 20, freetime width 7: 33 px.
        /// </summary>
        public void UpdateHeldbeatBar()
        {
            float num = 0f;
            bool flag = false;
            bool flag2 = false;
            LevelEvent_AddClassicBeat levelEvent_AddClassicBeat = this.levelEvent as LevelEvent_AddClassicBeat;
            if (levelEvent_AddClassicBeat != null)
            {
                num = levelEvent_AddClassicBeat.hold;
                flag = true;
            }
            else
            {
                LevelEvent_AddFreeTimeBeat levelEvent_AddFreeTimeBeat = this.levelEvent as LevelEvent_AddFreeTimeBeat;
                if (levelEvent_AddFreeTimeBeat != null)
                {
                    num = levelEvent_AddFreeTimeBeat.hold;
                    flag = (this.selected || levelEvent_AddFreeTimeBeat.pulse == 6);
                    flag2 = true;
                }
                else
                {
                    LevelEvent_PulseFreeTimeBeat levelEvent_PulseFreeTimeBeat = this.levelEvent as LevelEvent_PulseFreeTimeBeat;
                    if (levelEvent_PulseFreeTimeBeat == null)
                    {
                        // Oneshot events return here; their `heldbeatBorder` is laid out in
                        // `UpdateUIInternal`.
                        return;
                    }
                    num = levelEvent_PulseFreeTimeBeat.hold;
                    flag = ((this.selected || levelEvent_PulseFreeTimeBeat.customPulse == 6) && levelEvent_PulseFreeTimeBeat.action != PulseAction.Remove);
                    flag2 = true;
                }
            }
            float num2 = flag2 ? base.GetComponent<RectTransform>().sizeDelta.x : 0f;
            float num3 = num * cellWidth - num2;
            RectTransform rectTransform = this.heldbeatBorder.rectTransform;
            rectTransform.sizeDelta = new Vector2(num3, rectTransform.sizeDelta.y);
            rectTransform.gameObject.SetActive(flag && num3 > 0f);
        }

        /// <summary>
        /// Cue marker pool. Element 0 is the clone template, so the list has to be non-empty before
        /// a cue is added.
        /// </summary>
        public List<RectTransform> firstCues;

        public List<RectTransform> secondCues;

        /// <summary>
        /// Beat marker pool. Element 0 is the clone template, and the oneshot path appends clones
        /// here.
        /// </summary>
        public List<RectTransform> greenPulses;

        public List<RectTransform> bluePulses;

        public List<RectTransform> orangePulses;

        /// <summary>
        /// Hit marker pool. Element 0 is also `hitPulse` after `Awake`.
        /// </summary>
        public List<RectTransform> yellowPulses;

        public RectTransform freezePulse;

        /// <summary>
        /// The same transform as `yellowPulses[0]`.
        /// </summary>
        public RectTransform hitPulse;

        public RectTransform bombPulse;

        public Text debugText;

        /// <summary>
        /// The loop handle is only toggled by `ShowBorders` while selected, and is hidden on
        /// deselection for oneshots.
        /// </summary>
        public RectTransform loop;

        public Image heldbeatFill;

        /// <summary>
        /// Shared between the classic/freetime hold bar and the oneshot held-beat bar.
        /// </summary>
        public Image heldbeatBorder;

        public Image skipshotFill;

        public Image skipshotBorder;

        public Image subdivBorder;

        public Image subdivFill;

        public Text description;

        [NonSerialized]
        public float syncoOffset;

        [NonSerialized]
        public Color heldbeatBorderColor;

        [NonSerialized]
        public Color heldbeatFillColor;

        [NonSerialized]
        public Color skipshotBorderColor;

        [NonSerialized]
        public Color skipshotFillColor;

        [NonSerialized]
        public Color subdivBorderColor;

        [NonSerialized]
        public Color subdivFillColor;

        /// <summary>
        /// Set in `Awake` only when `loop` exists. The pointer handlers check it for null.
        /// </summary>
        private Image loopImage;

        /// <summary>
        /// Resting hit colour. It is restored by pointer exit and by every oneshot layout.
        /// </summary>
        public Color yellowPulseNormalColor;

        public Color yellowPulseHighlightColor;

        public Color greenPulseNormalColor;

        public Color greenPulseHighlightColor;

        /// <summary>
        /// Swapped onto the loop image by the loop pointer handlers.
        /// </summary>
        public Sprite loopMouseOverStart;

        public Sprite loopMouseOverEnd;
    }
}
