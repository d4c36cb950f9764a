/*
 * Serializable settings for one game sound: type, file name, volume, pitch range and pan.
 */
using System;
using UnityEngine;

[Serializable]
public struct RDGameSoundData
{
	public RDGameSoundData(GameSoundType type, string sound, float volume)
	{
		this.type = type;
		this.filename = sound;
		this.volume = volume;
		// The pitch range starts fixed at 1 and pan starts centred at 0.
		this.minPitch = (this.maxPitch = 1f);
		this.pan = 0f;
	}

	public GameSoundType type;

	public string filename;

	[Range(0f, 3f)]
	public float volume;

	public float minPitch;

	public float maxPitch;

	public float pan;
}
