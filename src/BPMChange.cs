/*
 * Holds one tempo change: the beat where a new bpm applies, with an optional bar and time.
 */
using UnityEngine;

public class BPMChange
{
    /// <summary>
    /// Leaves bar and time at 0.
    /// </summary>
    public BPMChange(float beat, float bpm)
    {
        this.beat = beat;
        this.bpm = bpm;
    }

    public BPMChange(int bar, float beat, float bpm, float time)
    {
        this.bar = bar;
        this.beat = beat;
        this.bpm = bpm;
        this.time = time;
    }

    public int bar;

    public float beat;

    public float bpm;

    public float time;
}
