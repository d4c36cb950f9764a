/*
 * Level event that changes a custom sprite's texture tiling at its beat. Tile amount and offset
 * tween to new values, and scroll speed is passed to the sprite with the tiling type, interval and
 * duration. Each Float2? field can be null (off), and each axis has its own used flag, so only the
 * set axes change. The EnableIf methods show tiling type, interval and help text only while speed
 * is on. Decode negates position for levels older than version 60.
 */
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, true)]
    public class LevelEvent_Tile : LevelEvent_Base, IDurationHaver
    {
        [JsonProperty("")]
        [PositionPicker(false, false)]
        public Float2? tiling { get; set; } = new Float2(2, 2);

        [JsonProperty("")]
        [PositionPicker(false, false)]
        [Off]
        public Float2? position { get; set; } = new Float2(0, 0);

        [JsonProperty("")]
        [PositionPicker(false, false)]
        [Off]
        public Float2? speed { get; set; } = new Float2(0, 0);

        [JsonProperty("", EnableIf = "EnableTilingIf")]
        [ToggleGroup(false, null, null, null, false, 14)]
        public TilingType tilingType { get; set; }

        [JsonProperty("", EnableIf = "EnableIntervalIf")]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        [FloatInfo(0.01f, float.PositiveInfinity)]
        public float interval { get; set; } = 1;

        [JsonProperty("")]
        [InputField("beats", UnityEngine.UI.InputField.LineType.SingleLine, 40, 14, false, false)]
        [FloatInfo(0f, float.PositiveInfinity)]
        public float duration { get; set; } = 0f;

        [JsonProperty("")]
        public Ease ease { get; set; } = Ease.Linear;

        /// <summary>
        /// Tiling type only matters when speed is set, since only SetTileSpeedX/Y use it.
        /// </summary>
        public bool EnableTilingIf() => speed is { };

        /// <summary>
        /// Interval is shown only in pulse mode with speed on.
        /// </summary>
        public bool EnableIntervalIf()
        {
            return EnableTilingIf() && tilingType == TilingType.Pulse;
        }

        [JsonProperty("", EnableIf = "EnableSpeedDescriptionIf")]
        [Description("editor.SetBackgroundColor.speedDescription", 14, 0, TextAnchor.UpperCenter)]
        public bool speedDescription => false;
        
        [JsonProperty("", EnableIf = "EnablePulseDescriptionIf")]
        [Description("editor.SetBackgroundColor.pulseDescription", 14, 0, TextAnchor.UpperCenter)]
        public bool pulseDescription => false;

        public bool EnableSpeedDescriptionIf()
        {
            return EnableTilingIf() && tilingType == TilingType.Scroll;
        }

        public bool EnablePulseDescriptionIf()
        {
            return EnableTilingIf() && tilingType == TilingType.Pulse;
        }

        public override void Decode(Dictionary<string, object> dict)
        {
            base.Decode(dict);
            // Applied after base.Decode, so the loaded value is negated; e.g. (0.3, -1) becomes
            // (-0.3, 1). A null position stays null under the lifted operator.
            if (RDLevelData.current.settings.version < 60)
            {
                position *= -1;
            }
        }

        public override void Run()
        {
            RunOnBeat(delegate
            {
                // An unknown target logs and ends the callback without changing anything.
                if (!LevelEvent_Base.level.sprites.ContainsKey(target))
                {
                    Debug.Log("Tile R - didn't found matching id " + target);
                    return;
                }
                CustomSprite sprite = LevelEvent_Base.level.sprites[target];
                var spriteMaterial = sprite.renderer.material;
                float duration = conductor.DurationBeatsToTime(beat - 1, this.duration);
                // A material with no texture gets the sprite's animation texture, so wrapMode
                // below has a texture to act on.
                if (spriteMaterial.mainTexture == null)
                {
                    spriteMaterial.mainTexture = sprite.customAnimation.data.mainTexture;
                }
                // Repeat wrap makes offsets and amounts outside 0 to 1 repeat the texture instead
                // of clamping it.
                if (tiling != null || position != null || speed != null)
                {
                    spriteMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
                }
                if (position is { } posValue)
                {
                    if (posValue.xUsed)
                    {
                        // Any earlier tween on this axis is killed first so two tile events don't
                        // fight. The new tween starts from the current offset.
                        sprite.positionTweenX?.Kill();
                        sprite.positionTweenX = DOTween.To(() => sprite.tileOffset.x, delegate (float s)
                        {
                            sprite.tileOffset.x = s;
                        }, posValue.x, duration).SetEase(ease).Done();
                    }
                    if (posValue.yUsed)
                    {
                        sprite.positionTweenY?.Kill();
                        sprite.positionTweenY = DOTween.To(() => sprite.tileOffset.y, delegate (float s)
                        {
                            sprite.tileOffset.y = s;
                        }, posValue.y, duration).SetEase(ease).Done();
                    }
                }

                if (tiling is { } tileValue)
                {
                    if (tileValue.xUsed)
                    {
                        // Tiling tweens are kept per axis, like the offset tweens above, so
                        // changing one axis leaves the other's tween running.
                        sprite.tilingTweenX?.Kill();
                        sprite.tilingTweenX = DOTween.To(() => sprite.tileAmount.x, delegate (float s)
                        {
                            sprite.tileAmount.x = s;
                        }, tileValue.x, duration).SetEase(ease).Done();
                    }
                    if (tileValue.yUsed)
                    {
                        sprite.tilingTweenY?.Kill();
                        sprite.tilingTweenY = DOTween.To(() => sprite.tileAmount.y, delegate (float s)
                        {
                            sprite.tileAmount.y = s;
                        }, tileValue.y, duration).SetEase(ease).Done();
                    }
                }

                if (speed is { } speedValue)
                {
                    if (speedValue.xUsed)
                    {
                        // Scrolling or pulsing is handled by the sprite; it receives the interval
                        // and this event's beat shifted down by one.
                        sprite.SetTileSpeedX(speedValue.x, tilingType, duration, ease, interval, beat - 1);
                    }
                    if (speedValue.yUsed)
                    {
                        sprite.SetTileSpeedY(speedValue.y, tilingType, duration, ease, interval, beat - 1);
                    }
                }
            });
        }

        public override string GetTooltipText()
        {
            var text = new List<string>();
            // A field is listed only when it is set and its Float2 converts to true.
            if (tiling.HasValue && (bool)tiling.Value)
            {
                text.Add($"{RDString.Get("editor.Tile.tiling")} {tiling}");
            }

            if (position.HasValue && (bool)position.Value)
            {
                text.Add($"{RDString.Get("editor.Tile.position")} {position}");
            }

            if (speed.HasValue && (bool)speed.Value)
            {
                text.Add($"{RDString.Get("editor.Tile.speed")} {speed}");
            }

            // Returns an empty string when no field qualifies.
            return string.Join('\n', text);
        }
    }
}
