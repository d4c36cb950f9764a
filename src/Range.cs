/*
 * A float interval that returns random values from within itself.
 */
using System;
using UnityEngine;

public struct Range
{
    public float min;

    public float max;

    /// <summary>
    /// With a single value, RandomValue always returns that value.
    /// </summary>
    public Range(float value)
    {
        this.max = value;
        this.min = value;
    }

    public Range(float min, float max)
    {
        this.min = min;
        this.max = max;
    }

    /// <summary>
    /// Unity's float Random.Range includes both endpoints.
    /// </summary>
    public float RandomValue()
    {
        return UnityEngine.Random.Range(this.min, this.max);
    }
}
