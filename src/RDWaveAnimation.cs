/*
 * Asset for one wave animation: its name, duration and time scale, curves for position, speed,
 * sine and triangle shape, and optional decaying height.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "RhythmDoctor/Wave Animation", order = 1)]
public class RDWaveAnimation : ScriptableObject
{
	public string name;

	public float duration;
	public float timeScale;

	public AnimationCurve waveTime;
	public AnimationCurve waveSpeed;
	public AnimationCurve sineWidth;
	public AnimationCurve sineHeight;
	public AnimationCurve triangleOffset;
	public AnimationCurve triangleFrequency;

	[Range(0, 1)] public float triangleLock;

	public bool heightDecays;
	public float decayConstant;
	public float angularFrequency;
}
