using RhythmWeightlifter;
using UnityEngine;

// A Rhythm Weightlifter sound: the AudioSource set up in the scene (clip, volume, pan) is played through TempoStudio's engine,
// as the scene's sound controller is (RWSoundController_Tempo).
public class RWSound : MonoBehaviour
{
	RWSoundHandler handler;

	/// <summary>
	/// Both throw until Setup has created the handler.
	/// </summary>
	public float Volume { get => handler.Volume; set => handler.Volume = value; }
	public float Pan { get => handler.Pan; set => handler.Pan = value; }

	public void Setup()
	{
		AudioSource source = GetComponent<AudioSource>();
		handler = new RWSoundHandler_Tempo();
		handler.Setup(source.clip, source.volume, source.panStereo, transform);
	}

	/// <summary>
	/// Lets an RWSound be passed where an AudioSource is wanted. It gives its own AudioSource
	/// component.
	/// </summary>
	public static implicit operator AudioSource(RWSound sound) => sound.GetComponent<AudioSource>();

	public void Play() => handler.Play();

	public void Schedule(double time) => handler.Schedule(time);

	public void Unschedule() => handler.Unschedule();
}
