/*
 * Resizes and repositions one game window on the event's beat through its WindowDancer, optionally
 * zooming that window's camera to follow the new scale. scale and pivot are nullable so either
 * part can be left unchanged, and pivotMode chooses between a free center pivot and anchoring the
 * resize to an edge. The Enable...If methods at the end are named in the JsonProperty attributes
 * to show zoomMode, pivot and anchorType only where they apply.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_WindowResize : LevelEvent_Base, IDurationHaver
    {
        /// <summary>
        /// Index into the choreographer's dancers: y only when tab is Tab.Windows, otherwise window
        /// 0.
        /// </summary>
        public int window => tab == Tab.Windows ? y : 0;
        [JsonProperty("", "", null, "")]
        [Vector2Info(0f, 0f, 2f, 2f)]
        public FloatExpression2? scale { get; set; } = new FloatExpression2(1f, 1f);
        [JsonProperty("", "", null, "", false, true, "EnableIfScale")]
        [ToggleGroup(false, null, null, null, true)]
        public ZoomMode zoomMode { get; set; }

        [JsonProperty("", "", null, "", false, true, "EnablePivotIf")]
        [Off]
        public Float2? pivot { get; set; } = new Float2(50, 50);
        [JsonProperty("", "", null, "")]
        [ToggleGroup(false, null, null, null, true)]
        public PivotMode pivotMode { get; set; }
        [JsonProperty("", "", null, "", false, true, "EnableAnchorTypeIf")]
        [Dropdown(new[] { nameof(PivotAnchorType.LeftEdge), nameof(PivotAnchorType.RightEdge), nameof(PivotAnchorType.BottomEdge), nameof(PivotAnchorType.TopEdge) })]
        public PivotAnchorType anchorType { get; set; } = PivotAnchorType.LeftEdge;
        [JsonProperty("", "", null, "")]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, characterLimit: 40)]
        public new float duration { get; set; } = 1f;
        [JsonProperty("", "", null, "")]
        public Ease ease { get; set; } = Ease.Linear;

        public override void Decode(Dictionary<string, object> dict)
        {
            base.Decode(dict);

            // An event that stores a scale but no zoomMode gets ZoomMode.None, so loading it never
            // changes camera zoom.
            if (!dict.ContainsKey(nameof(zoomMode)) && dict.ContainsKey(nameof(scale)))
                zoomMode = ZoomMode.None;
        }

        public override void Run()
        {
            // Without a window choreographer nothing is scheduled at all.
            if (game.windowChoreographer is null)
                return;

            RunOnBeat(() =>
            {
                WindowDancer window = game.windowChoreographer.dancers[this.window];
                float durationSeconds = conductor.DurationBeatsToTime(beat - 1f, duration);

                // Apply scale and pivot
                if (scale is FloatExpression2 scale2)
                {
                    // The scale expression is evaluated against the level only when the beat
                    // fires.
                    Float2 scale = scale2.UnboxToFloat2(level);
                    // Outside AnchorEdge mode the resize always anchors at LeftEdge.
                    PivotAnchorType anchor = pivotMode == PivotMode.AnchorEdge ? anchorType : PivotAnchorType.LeftEdge;

                    // Clamp to maximum scale
                    scale.x = UnityEngine.Mathf.Min(scale.x, 2f);
                    scale.y = UnityEngine.Mathf.Min(scale.y, 2f);

                    // Set window scale
                    window.SetScale(scale, durationSeconds, ease, anchor);

                    // Update camera zoom
                    if (zoomMode != ZoomMode.None)
                    {
                        // An axis the expression leaves unused falls back to the window's current
                        // scale. Max zooms to the larger axis and any other mode to the smaller: x
                        // 1.5, y 0.8 with Max gives a zoom of 150.
                        float xVal = scale.xUsed ? scale.x : window.windowScale.x;
                        float yVal = scale.yUsed ? scale.y : window.windowScale.y;
                        float newZoom = zoomMode == ZoomMode.Max ? UnityEngine.Mathf.Max(xVal, yVal) : UnityEngine.Mathf.Min(xVal, yVal);
                        window.SetCamZoom(newZoom * 100f, durationSeconds, ease);
                    }
                }

                // Set center pivot
                if (pivotMode == PivotMode.Default && pivot is Float2 pivotVal)
                {
                    // The pivot is stored in percent and passed as a 0..1 fraction: 50,50 becomes
                    // 0.5,0.5, the center.
                    window.SetPivot(pivotVal / 100f, ReferenceType.Center, ReferenceType.Center, durationSeconds, ease);
                }

                // Runs when either value is set, including a pivot that was not applied because
                // pivotMode is AnchorEdge.
                if (scale is not null || pivot is not null)
                    window.UpdatePreset();
            });
        }

        public override string GetTooltipText()
        {
            var lines = new List<string>();

            // The scale line appears only when scale is set and its bool conversion is true; the
            // zoom mode is added only if it is not None.
            if (scale is FloatExpression2 scaleValue && (bool)scaleValue)
            {
                lines.Add($"{RDString.Get("editor.WindowResize.scale")} {scale}");
                if (zoomMode != ZoomMode.None)
                    lines.Add(RDString.GetEnumValue(zoomMode));
            }
            // Any non-null pivot is listed, whatever the pivotMode.
            if (pivot is Float2 pivotValue)
                lines.Add($"{RDString.Get("editor.WindowResize.pivot")} {pivot}");

            return string.Join('\n', lines);
        }
        public bool EnableIfScale() => scale != null;
        public bool EnablePivotIf() => pivotMode == PivotMode.Default;
        public bool EnableAnchorTypeIf() => pivotMode == PivotMode.AnchorEdge;
    }
}
