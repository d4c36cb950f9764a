/*
 * Level event that drives the spinning-rows system at its beat. Connect attaches the row to
 * toRow's SpinningRows controller, creating that controller as a child object on first use, and
 * Disconnect detaches it. The rotation actions tween the row's own spinning data, found through
 * the controller reached via the row's targetCharacterRowEnt. The EnableIf methods choose which
 * inspector fields apply to the current action, and the tooltip lists the same fields. Durations
 * are converted from beats to seconds starting at this event's beat.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, 0)]
    public class LevelEvent_SpinningRows : LevelEvent_Base, IDurationHaver
    {
        [JsonProperty("")]
        public SpinningRowsAction action { get; set; }
        [JsonProperty("", EnableIf = "EnableOtherRowIf")]
        [Row(false)]
        public int toRow { get; set; }
        [JsonProperty("", EnableIf = "EnableAngleIf")]
        [InputField("°", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        public float angle { get; set; }
        [JsonProperty("", EnableIf = "EnableDoEffectsIf")]
        public bool doEffects { get; set; } = false;
        /// <summary>
        /// Nullable with [Off]: null means the amplitude is switched off, and Run then leaves the
        /// current wave amplitude untouched.
        /// </summary>
        [JsonProperty("", "", "editor.NewWindowDance.amplitude", EnableIf = "EnableFrequencyAndAmplitudeIf")]
        [InputField("°", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        [Off]
        public float? amplitude { get; set; } = 0;

        /// <summary>
        /// Cycles per beat, as the "/beat" unit says; null means off and leaves the current
        /// frequency untouched.
        /// </summary>
        [JsonProperty("", "", "editor.NewWindowDance.frequency", EnableIf = "EnableFrequencyAndAmplitudeIf")]
        [InputField("/beat", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        [Off]
        public float? frequency { get; set; } = 0;

        [JsonProperty("", EnableIf = "EnableDurationIf")]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        public float duration { get; set; }

        [JsonProperty("", EnableIf = "EnableDurationIf")]
        public Ease ease { get; set; } = Ease.Linear;

        /// <summary>
        /// Always false; the property exists to carry the Description attribute that shows the
        /// warning text in the inspector.
        /// </summary>
        [JsonProperty("")]
        [Description("editor.SpinningRows.warning", 42, 16, TextAnchor.MiddleCenter)]
        public bool description => false;

        /// <summary>
        /// Angle is used by Rotate, ConstantRotation, Split and Merge; Connect, Disconnect and
        /// WavyRotation ignore it.
        /// </summary>
        public bool EnableAngleIf()
        {
            var currentAction = action;
            return currentAction is SpinningRowsAction.Rotate or SpinningRowsAction.ConstantRotation or SpinningRowsAction.Split or SpinningRowsAction.Merge;
        }

        public bool EnableOtherRowIf() => action == SpinningRowsAction.Connect;

        public bool EnableFrequencyAndAmplitudeIf() => action == SpinningRowsAction.WavyRotation;

        public bool EnableDoEffectsIf() => action == SpinningRowsAction.Merge;

        /// <summary>
        /// Duration and ease apply to the angle actions and WavyRotation; Connect and Disconnect
        /// take effect immediately.
        /// </summary>
        public bool EnableDurationIf() => EnableAngleIf() || EnableFrequencyAndAmplitudeIf();

        public override void Run()
        {
            RunOnBeat(() =>
            {
                var rowEnt = game.rows[row].ent;
                var toRowEnt = game.rows[toRow].ent;
                // The controller comes from the row's targetCharacterRowEnt, not from toRow, and
                // is null when that row has no controller.
                SpinningRows spinningRowsController = rowEnt.targetCharacterRowEnt.spinningRowsController;
                // Null whenever there is no controller; each rotation case checks this and returns
                // early.
                var spinningRowData = spinningRowsController?.spinningRows[rowEnt];
                // Computed before the switch for every action, even Connect and Disconnect, which
                // don't use it.
                float durationInS = conductor.DurationBeatsToTime(beat - 1, duration);

                switch (action)
                {
                    case SpinningRowsAction.Connect:
                        // The controller is created lazily on the target row. SetParent with false
                        // keeps its local transform relative to the row, and Setup's return value
                        // is stored as the row's controller.
                        if (toRowEnt.spinningRowsController == null)
                        {
                            GameObject spinningRowsGo = new GameObject("Spinning Rows Controller");
                            spinningRowsGo.transform.SetParent(toRowEnt.transform, false);
                            toRowEnt.spinningRowsController = spinningRowsGo.AddComponent<SpinningRows>().Setup(toRowEnt);
                        }

                        toRowEnt.spinningRowsController.Connect(rowEnt);
                        break;
                    case SpinningRowsAction.Disconnect:
                        if (spinningRowsController != null)
                            spinningRowsController.Disconnect(rowEnt);
                        break;
                    case SpinningRowsAction.Rotate:
                    case SpinningRowsAction.Merge:
                    case SpinningRowsAction.Split:
                    {
                        // The return leaves the whole beat callback, so no rotation happens for a
                        // row without spinning data.
                        if (spinningRowData == null)
                            return;

                        spinningRowData.Rotate(angle, durationInS, ease);

                        // Merge rotates both this row and the controller's main row by the same
                        // angle and flattens both wave amplitudes to 0. The actual Merge is
                        // delayed by durationInS so it fires once those tweens end.
                        if (action == SpinningRowsAction.Merge)
                        {
                            var toSpinningRowData = spinningRowsController.spinningRows[spinningRowsController.mainRow];
                            toSpinningRowData.Rotate(angle, durationInS, ease);
                            toSpinningRowData.SetWavyAmpltiude(0, durationInS, ease);
                            spinningRowData.SetWavyAmpltiude(0, durationInS, ease);
                            DOVirtual.DelayedCall(durationInS, delegate
                            {
                                spinningRowsController.Merge(rowEnt, doEffects);
                            });
                        }
                        else if (action == SpinningRowsAction.Split)
                        {
                            // Split is called at once, while the rotation tween that just started
                            // is still running.
                            spinningRowsController.Split(rowEnt);
                        }
                        break;
                    }
                    case SpinningRowsAction.ConstantRotation:
                    {
                        if (spinningRowData == null)
                            return;

                        // Dividing by conductor.crotchet turns degrees per beat into a per-second
                        // rate; e.g. angle 90 with crotchet 0.5 gives 180.
                        spinningRowData.SetConstantRotation(angle / conductor.crotchet, durationInS, ease);
                        break;
                    }
                    case SpinningRowsAction.WavyRotation:
                    {
                        if (spinningRowData == null)
                            return;

                        // Amplitude and frequency are applied independently, so either can be
                        // changed while the other is off.
                        if (amplitude is { } ampl)
                        {
                            spinningRowData.SetWavyAmpltiude(ampl, durationInS, ease);
                        }

                        if (frequency is { } freq)
                        {
                            // One cycle lasts 1/freq beats, which is converted to seconds and
                            // inverted into cycles per second. Example: freq 2 gives 0.5 beats; if
                            // that is 0.25 s, the rate is 4.
                            spinningRowData.SetWavyFrequency(1 / conductor.DurationBeatsToTime(1f / freq), durationInS, ease);
                        }

                        break;
                    }
                }
            });
        }

        public override string GetTooltipText()
        {
            var rowText = editor.rowsData[row].GetRowString(false);
            var text = new List<string>
            {
                RDString.GetEnumValue(action),
            };

            // Connect shows "row -> toRow"; the other actions show the row plus only the fields
            // their EnableIf methods turn on.
            if (action == SpinningRowsAction.Connect)
            {
                var toRowText = editor.rowsData[toRow].GetRowString(false);
                text.Add($"{rowText} -> {toRowText}");
            }
            else
            {
                text.Add(rowText);
                if (EnableAngleIf())
                {
                    text.Add($"{RDString.Get("editor.SpinningRows.angle")} {angle}");
                }

                if (EnableFrequencyAndAmplitudeIf())
                {
                    if (amplitude != null)
                    {
                        text.Add($"{RDString.Get("editor.NewWindowDance.amplitude")} {amplitude}");
                    }

                    if (frequency != null)
                    {
                        text.Add($"{RDString.Get("editor.NewWindowDance.frequency")} {frequency}");
                    }
                }
            }

            // Lines are joined with newlines, starting with the localized action name.
            return string.Join('\n', text);
        }
    }
}
