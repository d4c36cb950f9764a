/*
 * Moves a custom sprite at a set beat. It looks up the target sprite and tweens its position,
 * scale, angle and pivot over a duration converted from beats to time. Each property is optional
 * and each axis gets its own tween, so one event can change a single axis while the others keep
 * their motion. Decode adjusts pivots from older level files before Run uses them. GetTooltipText
 * summarises the properties that are set.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;


namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, true, -10, false)]
    public class LevelEvent_Move : LevelEvent_Base, IDurationHaver
    {
        [JsonProperty("position")]
        [ExpPositionPicker(true, false, false)]
        public FloatExpression2? spritePosition { get; set; } = new FloatExpression2(50f, 50f);
        [JsonProperty]
        [Off]
        public FloatExpression2? scale { get; set; } = new FloatExpression2(1f, 1f);
        [JsonProperty]
        [InputField(suffix: "°", preferredWidth: 40, fontSize: 14)]
        [Off]
        public FloatExpression? angle { get; set; } = new FloatExpression(0f);
        [JsonProperty]
        [Off]
        public Float2? pivot { get; set; } = new Float2(50f, 50f);
        [JsonProperty]
        [InputField(suffix: "beats", preferredWidth: 40, fontSize: 14)]
        public float duration { get; set; } = 1f;
        [JsonProperty]
        public Ease ease { get; set; } = Ease.Linear;

        /// <summary>
        /// Sprite-creation event consulted by Decode; when it is null, no pivot adjustment happens.
        /// </summary>
        public LevelEvent_MakeSprite makeSprite;

        public override void Decode(Dictionary<string, object> dict)
        {
            // Pivot is a nullable struct, so pivotVal is a copy; the adjusted copy must be written
            // back to pivot at the end.
            base.Decode(dict);

            if (pivot is not Float2 pivotVal)
                return;

            // Only files saved before version 65, for a sprite whose character is Character.Beans,
            // are adjusted.
            if (makeSprite == null || RDLevelData.current.settings.version >= 65 || makeSprite.character != Character.Beans)
                return;

            // Scales the offset from the centre (50) by a fixed factor; x = 100 becomes 50 ×
            // 0.84210527 + 50 ≈ 92.1, and x = 50 stays 50.
            if (pivotVal.xUsed)
                pivotVal.x = (pivotVal.x - 50f) * 0.84210527f + 50f;

            if (pivotVal.yUsed)
                pivotVal.y = (pivotVal.y - 50f) * 0.8378378f + 50f;

            pivot = pivotVal;
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {

                // A missing id is logged and the whole event is skipped for that run.
                if (!level.sprites.ContainsKey(target))
                {
                    Debug.Log("Move R - didn't found matching id " + target);
                    return;
                }
                CustomSprite ent = level.sprites[target];
                if (ent == null) return;

                // Beat counts become time starting from beat − 1, so one value serves every
                // property below.
                float duration = conductor.DurationBeatsToTime(beat - 1, this.duration);

                if (spritePosition != null)
                {
                    (float? x, float? y) = spritePosition.Value.Unbox(level);

                    if (x != null)
                    {
                        // Position is a percentage of the room size, so x = 50 moves to half of
                        // RDWidth.
                        float posx = vfx.RDWidth * x.Value / 100f;
                        // The previous tween on this axis is killed first, so two moves never
                        // fight over the same axis.
                        ent.positionTweenX?.Kill();
                        ent.positionTweenX = ent.transform.DOLocalMoveX(posx, duration).SetEase(ease).Done();
                    }
                    if (y != null)
                    {
                        float posy = vfx.RDHeight * y.Value / 100f;
                        ent.positionTweenY?.Kill();
                        ent.positionTweenY = ent.transform.DOLocalMoveY(posy, duration).SetEase(ease).Done();
                    }
                }

                if (scale != null)
                {
                    (float? x, float? y) = scale.Value.Unbox(level);

                    Transform transform = ent.transform;
                    _ = ent.customAnimation;

                    if (x != null)
                    {
                        ent.scaleTweenX?.Kill();
                        // Scale values are used as raw scale factors, not percentages.
                        ent.scaleTweenX = transform.DOScaleX(x.Value, duration).SetEase(ease).Done();
                    }
                    if (y != null)
                    {
                        ent.scaleTweenY?.Kill();
                        ent.scaleTweenY = transform.DOScaleY(y.Value, duration).SetEase(ease).Done();
                    }
                }

                if (angle != null)
                {
                    // The angle is applied only when the expression yields a number.
                    if (angle.Value.Unbox(level) is float val)
                    {
                        ent.Rotate(val, duration, ease);
                    }
                }

                if (pivot is Float2 pivotVal)
                {
                    if (pivotVal.xUsed)
                    {
                        // Pivot percentages become 0–1 fractions: 50 gives 0.5.
                        float val = pivotVal.x / 100f;
                        CustomAnimation anim = ent.customAnimation;

                        ent.pivotTweenX?.Kill();
                        // The pivot is a plain field with no tween support, so DOTween drives it
                        // through a getter and setter. The mesh is rebuilt on each update so the
                        // sprite follows the moving pivot.
                        ent.pivotTweenX = DOTween.To(() => anim.pivotX, s => anim.pivotX = s, val, duration).OnUpdate(() =>
                        {
                            ent.customAnimation.UpdateMesh();
                        }).SetEase(ease).Done();
                    }
                    if (pivotVal.yUsed)
                    {
                        float val = pivotVal.y / 100f;
                        CustomAnimation anim = ent.customAnimation;

                        ent.pivotTweenY?.Kill();
                        ent.pivotTweenY = DOTween.To(() => anim.pivotY, s => anim.pivotY = s, val, duration).OnUpdate(() =>
                        {
                            ent.customAnimation.UpdateMesh();
                        }).SetEase(ease).Done();


                    }
                }
            });
        }

        public override string GetTooltipText()
        {
            List<string> lines = new List<string>();
            // The explicit bool cast decides which values count as set; only those get a tooltip
            // line.
            if (spritePosition.HasValue && (bool)spritePosition.Value)
                lines.Add($"{RDString.Get("editor.Move.spritePosition")} {spritePosition}");
            if (scale.HasValue && (bool)scale.Value)
                lines.Add($"{RDString.Get("editor.Move.scale")} {scale}");
            if (angle.HasValue && (bool)angle.Value)
                lines.Add($"{RDString.Get("editor.Move.angle")} {angle}");
            if (pivot.HasValue && (bool)pivot.Value)
                lines.Add($"{RDString.Get("editor.Move.pivot")} {pivot}");

            // Returns an empty string when no property is set.
            return string.Join('\n', lines);
        }

    }
}
