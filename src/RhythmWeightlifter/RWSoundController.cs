/*
 * Defines an audio clock and volume controller and a per-clip sound handler, with two backends:
 * one on TempoStudio and one on Unity's AudioSource with AudioSettings.dspTime as the clock. A
 * handler's Setup creates its sound object, so it must run before any other member. Scheduled
 * playback uses times on the controller's Clock, and the Unity handler also needs context set
 * before Schedule or Unschedule, since its cleanup runs as coroutines there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RhythmWeightlifter {
	/// <summary>
	/// Basic abstraction for a sound controller
	/// </summary>
	public abstract class RWSoundController {
		public abstract double Clock { get; }

		public abstract float Volume { set; }

		public abstract void Setup();
	}

	/// <summary>
	/// Basic abstraction for a sound handler
	/// </summary>
	public abstract class RWSoundHandler {
		public MonoBehaviour context;

		public abstract float Volume { get; set; }
		public abstract float Pan { get; set; }

		public abstract void Setup(AudioClip audioClip, float volume, float pan, Transform soundsParent = null);

		public abstract void Play();

		/// <summary>
		/// time is an absolute point on the matching controller's Clock, not a delay.
		/// </summary>
		public abstract void Schedule(double time);
		public abstract void Unschedule();
	}

// The following are implementations using different framework.

// -1- TempoStudio
// The two classes RWSoundController_Tempo and RWSoundHandler_Tempo
// implements RWSoundController and RWSoundHandler using TempoStudio
	public class RWSoundController_Tempo : RWSoundController {
		public override double Clock => TempoStudio.TempoAudio.Clock;

		public override float Volume { //volume is a double from 0 to 1
			set => TempoStudio.TempoAudio.Volume = value;
		}

		public override void Setup() {
			// Starts the TempoStudio clock at 0, so scheduled times count from this call.
			TempoStudio.TempoAudio.StartClock(0);
		}
	}

	public class RWSoundHandler_Tempo : RWSoundHandler {
		private TempoStudio.TempoSound tempoSound;

		public override float Volume { //volume is a double from 0 to 1
			get => tempoSound.Volume;
			set => tempoSound.Volume = value;
		}

		public override float Pan { //pan is a double from -1 to 1
			get => tempoSound.Pan;
			set => tempoSound.Pan = value;
		}

		public override void Setup(AudioClip audioClip, float volume, float pan, Transform soundsParent = null) {
			GameObject soundObject = new("RWSoundTempo_" + audioClip.name);
			// Adding and initializing the component while the object is inactive means Init runs
			// before the component's Awake and OnEnable, which Unity delays until activation.
			soundObject.SetActive(false);
			if (soundsParent != null) {
				soundObject.transform.parent = soundsParent;
			}

			tempoSound = soundObject.AddComponent<TempoStudio.TempoSound>();
			tempoSound.Init(audioClip);
			soundObject.SetActive(true);

			tempoSound.Volume = volume;
			tempoSound.Pan = pan;
		}

		public override void Play() {
			tempoSound.Play();
		}

		public override void Schedule(double time) {
			tempoSound.Schedule(time);
		}

		public override void Unschedule() {
			tempoSound.Unschedule();
		}
	}

// -2- Unity
// The two classes RWSoundController_Unity and RWSoundHandler_Unity
// implements RWSoundController and RWSoundHandler using Unity's AudioSettings and AudioSource
	public class RWSoundController_Unity : RWSoundController {
		public override double Clock => UnityEngine.AudioSettings.dspTime;

		public override float Volume {
			set {
				// not implemented
			}
		}

		public override void Setup() {
		}
	}

	public class RWSoundHandler_Unity : RWSoundHandler {
		private AudioSource audioSource;

		/// <summary>
		/// Holds the extra sources created by Schedule so Unschedule can stop them before they
		/// finish.
		/// </summary>
		private List<AudioSource> activeAudioSources = new();

		public override float Volume { //volume is a float from 0 to 1 (default should be 1)
			get => audioSource.volume;
			set => audioSource.volume = value;
		}

		public override float Pan { //pan is a float from -1 to 1 (default should be 0)
			get => audioSource.panStereo;
			set => audioSource.panStereo = value;
		}

		public override void Setup(AudioClip audioClip, float volume, float pan, Transform soundsParent = null) {
			GameObject soundObject = new("RWSoundUnity_" + audioClip.name);
			soundObject.SetActive(false);

			if (soundsParent != null) {
				soundObject.transform.parent = soundsParent;
			}

			audioSource = soundObject.AddComponent<AudioSource>();
			// With playOnAwake off, activating the object does not start playback.
			audioSource.playOnAwake = false;
			audioSource.clip = audioClip;
			audioSource.outputAudioMixerGroup = RDUtils.GetMixerGroup("MasterPrivate");

			soundObject.SetActive(true);

			audioSource.volume = volume;
			audioSource.panStereo = pan;
		}

		public override void Play() {
			audioSource.Play();
		}

		public override void Schedule(double time) {
			// Each scheduled play gets its own AudioSource on the same object, so overlapping
			// plays do not cut each other off. The copy takes the current volume and pan; later
			// Volume or Pan changes reach only the main source.
			AudioSource nextaudioSource = audioSource.gameObject.AddComponent<AudioSource>();
			nextaudioSource.playOnAwake = false;
			nextaudioSource.clip = audioSource.clip;
			nextaudioSource.outputAudioMixerGroup = RDUtils.GetMixerGroup("MasterPrivate");

			nextaudioSource.volume = Volume;
			nextaudioSource.panStereo = Pan;

			nextaudioSource.PlayScheduled(time);

			activeAudioSources.Add(nextaudioSource);

			// The copy is destroyed after the wait until its start, plus the clip length, plus 0.1
			// seconds. Example: a start 2 seconds ahead and a 1.5 second clip give 3.6 seconds.
			context.StartCoroutine(DestroyCopyAudioSource(nextaudioSource, (float)(time - UnityEngine.AudioSettings.dspTime) + nextaudioSource.clip.length + 0.1f));
		}

		private IEnumerator DestroyCopyAudioSource(AudioSource copyAudioSource, float delay) {
			yield return new WaitForSeconds(delay);
			if (activeAudioSources.Contains(copyAudioSource)) {
				activeAudioSources.Remove(copyAudioSource);
			}

			// Unity's null check skips a copy that has already been destroyed.
			if (copyAudioSource != null) {
				UnityEngine.Object.Destroy(copyAudioSource);
			}
		}

		public override void Unschedule() {
			// StopAllCoroutines halts every coroutine on context, including the pending destroy
			// timers, so the copies are stopped and destroyed here instead.
			context.StopAllCoroutines();
			foreach (AudioSource copyAudioSource in activeAudioSources) {
				if (copyAudioSource != null) {
					copyAudioSource.Stop();
					UnityEngine.Object.Destroy(copyAudioSource);
				}
			}

			activeAudioSources.Clear();

			// Also stops the main source, so playback started with Play ends too.
			audioSource.Stop();
		}
	}
}
