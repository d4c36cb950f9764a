/*
 * Zooms the camera of each selected room in short pulses, starting at the event's beat. Run waits
 * for the event beat, then schedules one callback per pulse per room. The pulses are spaced
 * `frequency` beats apart, and their size comes from `strength`.
 */
using HeavyDutyInspector;
using RDLevelEditor;
using System;
using UnityEngine;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rooms = RoomsUsage.ManyRoomsAndOnTop)]
    public class LevelEvent_PulseCamera : LevelEvent_Base
    {
        [JsonProperty("", "")]
        [Slider(noValue: false)]
        [IntInfo(0, 2)]
        public int strength { get; set; } = 1;

        [JsonProperty("", "")]
        [InputField("pulses")]
        [IntInfo(0, int.MaxValue)]
        public int count { get; set; } = 1;
        [JsonProperty("", "")]
        [InputField("beats")]
        [FloatInfo(0, float.PositiveInfinity)]
        public float frequency { get; set; } = 1f;

        public override void Run()
        {
            RunOnBeat(() =>
            {
                // Caps the pulse length at 0.3. It is read before frequency is clamped below, so a
                // frequency of 0 gives a pulse time of 0.
                var pulseTime = Mathf.Min(0.3f, frequency);
                // Maps strength 0, 1 and 2 to zoom amounts. Any other value throws.
                var zoom = strength switch
                {
                    0 => 0.03f,
                    1 => 0.1f,
                    2 => 0.2f,
                    _ => throw new ArgumentOutOfRangeException()
                };
                // Overwrites the stored frequency with at least 0.001, so the pulses never land on
                // the same beat.
                frequency = Mathf.Max(0.001f, frequency);
                bool onTop = (beat + 1 >= conductor.crotchetsPerBar && !conductor.isScrubbingRefreshOnBar);

                float endBeat = beat - 1;
                foreach (int i in rooms)
                {
                    var cam = vfx.GetCamera(i).GetComponent<RDCamera>();
                    string idPulseCamera = "PulseCamera" + i.ToString();
                    // Schedules count pulses starting at beat minus one. For example, beat 5,
                    // frequency 0.5 and count 3 give pulses at beats 4, 4.5 and 5.
                    for (int j = 0; j < count; j++)
                        scrExecuteOnCertainBeat.Add(() =>
                        {
                            cam.PulseCamera(zoom, pulseTime);
                        }, endBeat + frequency * j, idPulseCamera, onTop: onTop);
                }
            });
        }
    }
    public class InspectorPanel_PulseFreeTimeBeat : InspectorPanel
    {
    }
}
