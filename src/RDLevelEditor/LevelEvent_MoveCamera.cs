/*
 * Moves, rotates and zooms the camera of each selected room at a set beat. It uses one of two
 * paths. One moves the RDCamera transform, and is taken for room −1 or for real movement without a
 * window. The other tweens shader properties on a room's render quad or a window's material.
 * Validate clamps the stored values before each run. Decode sets the room and flags legacy
 * behaviour for older level files. All tweens live in per-axis slots on the camera, so a new event
 * replaces the running one for that axis in either path.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
    public class LevelEvent_MoveCamera : LevelEvent_Base, IDurationHaver
    {
        [JsonProperty]
        [PositionPicker(true, true, null, false)]
        [Float2Info(-100f, -100f, 200f, 200f)]
        public Float2? cameraPosition { get; set; } = new Float2(50f, 50f);
        [JsonProperty]
        [InputField(suffix: "%", preferredWidth: 40, fontSize: 14)]
        [IntInfo(1, 9999)]
        [Off]
        public int? zoom { get; set; } = 100;
        [JsonProperty]
        [InputField(suffix: "°", preferredWidth: 40, fontSize: 14)]
        [FloatInfo(-9999f, 9999f)]
        [Off]
        public float? angle { get; set; } = 0f;
        [JsonProperty]
        [InputField(suffix: "beats", preferredWidth: 40, fontSize: 14)]
        public float duration { get; set; } = 1f;
        [JsonProperty]
        public Ease ease { get; set; }
        /// <summary>
        /// Saved under "real"; editable only in advanced mode, and written only when true.
        /// </summary>
        [JsonProperty("real", longName: "editor.MoveCamera.realMovement", subEnableIf: nameof(EnableRealMovementIf), subSaveIf: nameof(SaveRealMovementIf))]
        public bool realMovement { get; set; } = false;
        [JsonProperty(subEnableIf: nameof(EnableRealMovementWindowIf))]
        public int window { get; set; } = -1;

        public bool EnableRealMovementIf() => RDBase.isAdvanced;
        public bool EnableRealMovementWindowIf() => realMovement && window != -1;
        public bool SaveRealMovementIf() => realMovement;

        /// <summary>
        /// Clamps the stored values in place: a zoom of 0 becomes 1 and 12000 becomes 9999.
        /// Position is clamped only when real movement is off.
        /// </summary>
        public void Validate()
        {
            if (zoom is int _zoom)
            {
                zoom = RDUtils.Clamp(_zoom, 1, 9999);
            }

            // Float2 is a struct, so the clamped copy is written back to cameraPosition.
            if (cameraPosition is Float2 _cameraPosition && !realMovement)
            {
                _cameraPosition.x = Mathf.Clamp(_cameraPosition.x, -100f, 200f);
                _cameraPosition.y = Mathf.Clamp(_cameraPosition.y, -100f, 200f);
                cameraPosition = _cameraPosition;
            }

            if (angle is float _angle)
            {
                angle = Mathf.Clamp(_angle, -9999f, 9999f);
            }
        }

        public bool legacyOnTopMovement;

        public override void Decode(Dictionary<string, object> dict)
        {
            base.Decode(dict);
            // Level files older than version 25 always target room 4.
            if (RDLevelData.current.settings.version < 25)
            {
                room = 4;
            }

            // Older files (before version 53) keep the behaviour where a new move kills every
            // tween on the camera transform.
            legacyOnTopMovement = RDLevelData.current.settings.version < 53;
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                // Runs at the beat, so values edited after loading are clamped before use.
                Validate();

                //Each room
                foreach (int room in rooms)
                {
                    RDCamera camera = vfx.GetCamera(room);
                    // The duration is the same for every room; it is computed inside the loop
                    // because it needs the room's camera only for context.
                    float duration = conductor.DurationBeatsToTime(beat - 1, this.duration);

                    if (room == -1 || (realMovement && window == -1))
                    {
                        //Position
                        if (cameraPosition is Float2 pos)
                        {
                            // Converts percentages to local units and keeps the camera's current
                            // z.
                            Vector3 position = new Vector3(vfx.RDWidth * pos.x / 100, vfx.RDHeight * pos.y / 100, camera.transform.localPosition.z);

                            if (legacyOnTopMovement)
                            {
                                // DOKill(false) stops all transform tweens without completing
                                // them, including any rotation or zoom tweens.
                                camera.transform.DOKill(false);
                            }
                            if (pos.xUsed)
                            {
                                camera.quad_MoveXTween?.Kill();
                                camera.quad_MoveXTween = camera.transform.DOLocalMoveX(position.x, duration).SetEase(ease).Done();
                            }
                            if (pos.yUsed)
                            {
                                camera.quad_MoveYTween?.Kill();
                                camera.quad_MoveYTween = camera.transform.DOLocalMoveY(position.y, duration).SetEase(ease).Done();
                            }
                        }

                        //Angle
                        if (angle is float _angle)
                        {
                            // Rotation and zoom are delegated to the camera; zoom 150 becomes a
                            // factor of 1.5.
                            camera.Rotate(_angle, duration, ease);
                        }

                        //Zoom
                        if (zoom is int _zoom)
                        {
                            float amount = _zoom / 100f;
                            camera.Zoom(amount, duration, ease);
                        }

                    }
                    else
                    {
                        //Shader properties
                        Material mat = window == -1 ? vfx.rooms[room].renderQuad.GetComponent<Renderer>().material : game.windowChoreographer.dancers[window].window.material;

                        //Position
                        if (cameraPosition is Float2 pos)
                        {
                            if (pos.xUsed)
                            {
                                // This shares the tween slot with the transform path, so switching
                                // paths still stops the earlier motion.
                                camera.quad_MoveXTween?.Kill();
                                // Centres the shader offset: 50 gives 0, 100 gives 0.5 and −100
                                // gives −1.5.
                                float val = (pos.x / 100) - 0.5f;
                                camera.quad_MoveXTween = mat.DOFloat(val, "_PosX", duration).SetEase(ease).Done();
                            }
                            if (pos.yUsed)
                            {
                                camera.quad_MoveYTween?.Kill();
                                float val = (pos.y / 100) - 0.5f;
                                camera.quad_MoveYTween = mat.DOFloat(val, "_PosY", duration).SetEase(ease).Done();
                            }
                        }

                        //Angle
                        if (angle is float _angle)
                        {
                            camera.quad_AngleTween?.Kill();
                            // The shader expects radians: 90° becomes about 1.5708.
                            float ang = _angle * Mathf.PI / 180f;
                            camera.quad_AngleTween = mat.DOFloat(ang, "_Angle", duration).SetEase(ease).Done();
                        }

                        //Zoom
                        if (zoom is int _zoom)
                        {
                            float amount = _zoom / 100f;
                            camera.quad_ZoomTween?.Kill();
                            // Zoom percent becomes a shader scale: 100 gives 1.
                            camera.quad_ZoomTween = mat.DOFloat(amount, "_Scale", duration).SetEase(ease).Done();
                        }
                    }
                }
            });
        }
        public override string GetTooltipText()
        {
            List<string> lines = new List<string>();

            // The real-movement flag is listed first. Position needs a value that casts to true,
            // while zoom and angle appear whenever they are set.
            if (realMovement)
                lines.Add(RDString.Get("editor.MoveCamera.realMovement"));
            if (cameraPosition.HasValue && (bool)cameraPosition.Value)
                lines.Add($"{RDString.Get("editor.MoveCamera.cameraPosition")} {cameraPosition}");
            if (zoom is not null)
                lines.Add($"{RDString.Get("editor.MoveCamera.zoom")} {zoom}");
            if (angle is not null)
                lines.Add($"{RDString.Get("editor.MoveCamera.angle")} {angle}");

            return string.Join('\n', lines);
        }
    }
}
