/*
 * Defines a level event that, on its beat, animates one room's position, scale, angle and pivot
 * with DOTween over a duration given in beats. Run clamps the values through Validate, converts
 * percentages into local units from the vfx screen size, and stores each target and an "Used" flag
 * on the RDRoom. Per-axis tween handles are also kept on the room, so a later event can kill an
 * axis still in flight. Only axes or fields that are set are touched; the rest keep whatever
 * earlier events left.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_MoveRoom : LevelEvent_Base, IDurationHaver
    {
        /// <summary>
        /// Percent of the screen size: by the formula in Run, 50 maps to 0 (centre), 0 to minus
        /// half the width or height, and 100 to plus half.
        /// </summary>
        [JsonPropertyAttribute]
        [PositionPicker]
        [Float2Info(-10000f, -10000f, 10000f, 10000f)]
        public Float2? roomPosition { get; set; } = new Float2(50f, 50f);
        /// <summary>
        /// Percent scale, where 100 becomes a local scale of 1.
        /// </summary>
        [JsonPropertyAttribute]
        [Off]
        public Float2? scale { get; set; } = new Float2(100f, 100f);

        [JsonPropertyAttribute]
        [InputField("°", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
        [FloatInfo(-9999f, 9999f)]
        [Off]
        public float? angle { get; set; } = 0f;
        [JsonPropertyAttribute]
        [Off]
        public Float2? pivot { get; set; } = new Float2(50f, 50f);

        /// <summary>
        /// Length in beats; Run converts it to seconds for every tween.
        /// </summary>
        [JsonPropertyAttribute]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14)]
        public float duration { get; set; } = 1f;
        [JsonPropertyAttribute]
        public Ease ease { get; set; } = Ease.Linear;

        /// <summary>
        /// Clamps to the same ranges the Float2Info and FloatInfo attributes declare and assigns
        /// the result back, so values typed outside the inspector are bounded too.
        /// </summary>
        public void Validate()
        {
            if (roomPosition is Float2 rp)
            {
                rp.x = Mathf.Clamp(rp.x, -10000f, 10000f);
                rp.y = Mathf.Clamp(rp.y, -10000f, 10000f);
                this.roomPosition = rp;
            }

            if (angle is float a) this.angle = Mathf.Clamp(a, -9999f, 9999f);
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                Validate();

                // One shared length in seconds, so all tweens started by this event run for the
                // same time.
                float secLength = conductor.DurationBeatsToTime(this.beat - 1, this.duration);

                RDRoom rdRoom = game.rooms[this.y];

                // Position and scale tween the pivot parent, while the pivot offset tweens the
                // render quad inside it, so the two never drive the same transform.
                Transform roomGameobject = rdRoom.renderQuad.transform;
                Transform parentGameobject = rdRoom.renderQuadPivot;

                if (roomPosition is Float2 roomPosFlt)
                {
                    if (roomPosFlt.xUsed)
                    {
                        // Killing the running tween first stops the old and new tweens from
                        // fighting over the same axis.
                        if (rdRoom.positionTweenX != null) rdRoom.positionTweenX.Kill();

                        // Example: with x = 25, the result is RDWidth/4 - RDWidth/2 = -RDWidth/4,
                        // a quarter width left of centre.
                        float newPosX = (vfx.RDWidth * roomPosFlt.x) / 100f - vfx.RDWidth / 2f;
                        // u have no idea how much it pains me to write hacky code like this
                        rdRoom.moveRoomPositionXUsed = true;
                        rdRoom.moveRoomPosition.x = newPosX;
                        rdRoom.positionTweenX = parentGameobject.DOLocalMoveX(newPosX, secLength).SetEase(this.ease).Done();
                    }
                    if (roomPosFlt.yUsed)
                    {
                        if (rdRoom.positionTweenY != null) rdRoom.positionTweenY.Kill();

                        float newPosY = (vfx.RDHeight * roomPosFlt.y) / 100f - vfx.RDHeight / 2f;
                        rdRoom.moveRoomPositionYUsed = true;
                        rdRoom.moveRoomPosition.y = newPosY;
                        rdRoom.positionTweenY = parentGameobject.DOLocalMoveY(newPosY, secLength).SetEase(this.ease).Done();
                    }
                }

                if (scale is Float2 scaleFlt)
                {
                    if (scaleFlt.xUsed)
                    {
                        if (rdRoom.scaleTweenX != null) rdRoom.scaleTweenX.Kill();

                        float newScaleX = (scaleFlt.x / 100f);
                        rdRoom.moveRoomScaleXUsed = true;
                        rdRoom.moveRoomScale.x = newScaleX;
                        rdRoom.scaleTweenX = parentGameobject.DOScaleX(newScaleX, secLength).SetEase(this.ease).Done();
                    }
                    if (scaleFlt.yUsed)
                    {
                        if (rdRoom.scaleTweenY != null) rdRoom.scaleTweenY.Kill();

                        float newScaleY = (scaleFlt.y / 100f);
                        rdRoom.moveRoomScaleYUsed = true;
                        rdRoom.moveRoomScale.y = newScaleY;
                        rdRoom.scaleTweenY = parentGameobject.DOScaleY(newScaleY, secLength).SetEase(this.ease).Done();
                    }
                }

                // Any non-null angle counts, including 0, so an angle of 0 still rotates the room
                // back to level.
                if (angle is float a)
                {
                    rdRoom.moveRoomAngleUsed = true;
                    rdRoom.moveRoomAngle = a;
                    rdRoom.Rotate(a, secLength, this.ease);
                }
                
                if (pivot is Float2 pivotFlt)
                {
                    // Levels saved before version 64 tween both pivot axes together and stop every
                    // tween on the quad, ignoring xUsed and yUsed. Newer levels tween each set
                    // axis on its own.
                    if (RDLevelData.current.settings.version < 64)
                    {
                        // The sign is inverted: pivot x = 0 gives +0.5 * RDWidth, 50 gives 0, and
                        // 100 gives -0.5 * RDWidth, which shifts the quad against the pivot point.
                        Vector3 target = new Vector3((.5f - pivotFlt.x / 100f) * RDClass.Vfx.RDWidth, (.5f - pivotFlt.y / 100f) * RDClass.Vfx.RDHeight, 0);
                        roomGameobject.DOKill();
                        rdRoom.moveRoomPivotUsed = true;
                        rdRoom.moveRoomPivot = target;
                        roomGameobject.DOLocalMove(target, secLength).SetEase(this.ease).Done();
                    }
                    else
                    {
                        if (pivotFlt.xUsed)
                        {
                            if (rdRoom.pivotTweenX != null) rdRoom.pivotTweenX.Kill();

                            float newPivotX = (.5f - pivotFlt.x / 100f) * RDClass.Vfx.RDWidth;
                            rdRoom.moveRoomPivotUsed = true;
                            rdRoom.moveRoomPivot.x = newPivotX;
                               rdRoom.pivotTweenX = roomGameobject.DOLocalMoveX(newPivotX, secLength).SetEase(this.ease).Done();
                        }
                        if (pivotFlt.yUsed)
                        {
                            if (rdRoom.pivotTweenY != null) rdRoom.pivotTweenY.Kill();

                            float newPivotY = (.5f - pivotFlt.y / 100f) * RDClass.Vfx.RDHeight;
                            rdRoom.moveRoomPivotUsed = true;
                            rdRoom.moveRoomPivot.y = newPivotY;
                            rdRoom.pivotTweenY = roomGameobject.DOLocalMoveY(newPivotY, secLength).SetEase(this.ease).Done();
                        }
                    }
                }
                
                // The OR with the current value makes this flag sticky: once any event has
                // transformed the room, it stays true even if a later event sets nothing.
                rdRoom.customTransform = rdRoom.customTransform || this.roomPosition?.xUsed == true || this.roomPosition?.yUsed == true || this.scale?.xUsed == true || this.scale?.yUsed == true || this.angle != null || this.pivot != null;
                if (rdRoom.customTransform)
                {
                    rdRoom.roomMovedByLevelEvent = true;
                }
            });
        }

        public override string CustomControlName() => "Room";

        public override string GetTooltipText()
        {
            List<string> lines = new();

            // Only set fields add a line, so the tooltip is an empty string when none is set.
            if (roomPosition is Float2 rp && rp) lines.Add($"{RDString.Get("editor.MoveRoom.roomPosition")} {roomPosition}");
            if (scale is Float2 sf && sf) lines.Add($"{RDString.Get("editor.MoveRoom.scale")} {scale}");
            if (angle != null) lines.Add($"{RDString.Get("editor.MoveRoom.angle")} {angle}");
            if (pivot is Float2 pf && pf) lines.Add($"{RDString.Get("editor.MoveRoom.pivot")} {pivot}");

            return string.Join('\n', lines);
        }
    }
}
