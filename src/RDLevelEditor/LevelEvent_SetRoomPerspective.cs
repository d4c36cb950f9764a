/*
 * Room event that, on its beat, tweens a room's four corners toward new positions to warp its
 * perspective. Each corner has an enable flag, and its x and y can be set separately. Positions
 * are percentages of the room, converted into offsets from the centre. For each axis that is set,
 * the running tween on that axis is killed, the target is recorded in the room's corner arrays,
 * and a new DOTween tween using the event's duration and ease replaces it. The room is flagged as
 * custom-transformed only when at least one axis was set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_SetRoomPerspective : LevelEvent_Base, IDurationHaver
    {
        [JsonProperty]
        [SetRoomPerspective(-10000, 10000)]
        public Float2[] cornerPositions { get; set; } = new Float2[]
        {
            new Float2(0, 0),
            new Float2(100, 0),
            new Float2(0, 100),
            new Float2(100, 100)
        };

        /// <summary>
        /// Parallel to cornerPositions: a false entry leaves that corner untouched. It has no
        /// JsonProperty attribute, and the inspector panel fills it from the control.
        /// </summary>
        public bool[] cornerPositionsUsed = new bool[]
        {
            true, true, true, true
        };

        [JsonProperty]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
        public float duration { get; set; } = 1;

        [JsonProperty]
        public Ease ease { get; set; } = Ease.Linear;

        public override void Run()
        {
            RunOnBeat(() => {
                // The conductor converts the duration from beats to seconds, starting at beat - 1.
                var durationSecs = conductor.DurationBeatsToTime(beat - 1, duration);
                var room = game.rooms[y];
                var anyCornerUsed = false;

                for (int i = 0; i < 4; i++)
                {
                    if (cornerPositionsUsed[i])
                    {
                        Float2 nullableCorner = cornerPositions[i];

                        if (nullableCorner.xUsed)
                        {
                            room?.vertexTweensX[i].Kill();
                            // Converts percent to a centre offset: 0 gives -0.5, 50 gives 0 and
                            // 100 gives 0.5.
                            float corner = (nullableCorner.x / 100f) - 0.5f;
                            room.perspectiveRoomCornersUsed[i] = true;
                            room.perspectiveRoomCorners[i].x = corner;
                            // Copies i, because C# for-loop closures share one variable; without
                            // the copy, every tween would read the index as 4 once the loop ends.
                            int targetIndex = i;
                            // The tween drives currentVertexPositions, the live value, while
                            // perspectiveRoomCorners already holds the final target.
                            room.vertexTweensX[i] = DOTween.To(() => room.currentVertexPositions[targetIndex].x, x => room.currentVertexPositions[targetIndex].x = x, corner, durationSecs)
                                .SetEase(ease)
                                .Done();
                            
                            anyCornerUsed = true;
                        }

                        if (nullableCorner.yUsed)
                        {
                            room.vertexTweensY[i]?.Kill();
                            float corner = (nullableCorner.y / 100f) - 0.5f;
                            room.perspectiveRoomCornersUsed[i] = true;
                            room.perspectiveRoomCorners[i].y = corner;
                            int targetIndex = i;
                            room.vertexTweensY[i] = DOTween.To(() => room.currentVertexPositions[targetIndex].y, y => room.currentVertexPositions[targetIndex].y = y, corner, durationSecs)
                                .SetEase(ease)
                                .Done();
                            
                            anyCornerUsed = true;
                        }
                    }
                }

                // If every corner or axis is unset, neither UpdateVertices nor the customTransform
                // flag runs, and the room stays as it was.
                if (anyCornerUsed)
                {
                    room.UpdateVertices();
                    room.customTransform = true;
                }
            });
        }

        public override string CustomControlName()
        {
            return "Room";
        }

        public override string GetTooltipText()
        {
            var conrnerNames = new string[]
            {
                "bottomLeft",
                "bottomRight",
                "topLeft",
                "topRight",
            };

            var strings = new List<String>();
            for (int i = 0; i < cornerPositions.Length; i++)
            {
                var corner = cornerPositions[i];
                // Lists a corner only when it is enabled and passes Float2's explicit bool
                // conversion.
                if (cornerPositionsUsed[i] && (bool)corner)
                {
                    strings.Add($"{RDString.Get($"editor.SetRoomPerspective.{conrnerNames[i]}")} {corner}");
                }
            }
            
            return String.Join('\n', strings);
        }
    }
}
