/*
 * Plain value struct holding the parameters of one window dance preset step: target position,
 * motion amounts and easing. Default gives a Move preset with position (0.5, 0.5), Keep behaviour,
 * Repeat easing, linear eases and zeros elsewhere. CopyFrom overwrites all twelve fields from
 * another instance.
 */
using DG.Tweening;
using UnityEngine;

public struct WindowDancePresetInfo
{
public WindowDancePreset preset;

public SamePresetBehavior samePresetBehavior;

public Vector2 pos;

public Vector2 amplitude;

public float speed;

public float angle;

public float frequency;

public float period;

public EasingType easeType;

public Ease subEase;

public float easeDur;

public Ease ease;

public static WindowDancePresetInfo Default() => new WindowDancePresetInfo
{
preset = WindowDancePreset.Move,
samePresetBehavior = SamePresetBehavior.Keep,
pos = new Vector2(0.5f, 0.5f),
speed = 0,
amplitude = Vector2.zero,
angle = 0f,
frequency = 0f,
period = 0f,
easeType = EasingType.Repeat,
subEase = Ease.Linear,
easeDur = 0,
ease = Ease.Linear
};

/// <summary>
/// Assigns each field in turn, equivalent to assigning the whole struct.
/// </summary>
public void CopyFrom(WindowDancePresetInfo other)
{
preset = other.preset;
samePresetBehavior = other.samePresetBehavior;
pos = other.pos;
angle = other.angle;
speed = other.speed;
amplitude = other.amplitude;
frequency = other.frequency;
period = other.period;
easeType = other.easeType;
subEase = other.subEase;
easeDur = other.easeDur;
ease = other.ease;
}
}
