using RhythmWeightlifter;
using UnityEngine;

// A Rhythm Weightlifter sound: the AudioSource set up in the scene (clip, volume, pan) is played through TempoStudio's engine,
// as the scene's sound controller is (RWSoundController_Tempo).
public class RWSound : AudioSource
{
	RWSoundHandler handler;

	public float Volume { get => handler.Volume; set => handler.Volume = value; }
	public float Pan { get => handler.Pan; set => handler.Pan = value; }

	public void Setup()
	{
		handler = new RWSoundHandler_Tempo();
		handler.Setup(clip, volume, panStereo, transform);
	}

	public new void Play() => handler.Play();

	public void Schedule(double time) => handler.Schedule(time);

	public void Unschedule() => handler.Unschedule();
}
