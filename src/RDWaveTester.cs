using RDTools;
using UnityEngine;

/// <summary>
/// An editor-only utility for testing RDWave effects.
/// </summary>
[ExecuteInEditMode]
public class RDWaveTester : MonoBehaviour {
	public RDWaveAnimation waveAnimation; // Wave animator to be previewed
	public float timeScale = 1;           // Scales the testing time
	public bool  loopTime = true;         // Whether the wave animation should loop
	public float playbackEditorTime;      // current playback time if paused

	private RDWave rdwave; // Reference to the RDWave on the same game object

	void Update() {
#if UNITY_EDITOR
		UpdateWave();
#endif
	}

	void OnValidate() {
#if UNITY_EDITOR
		UpdateWave();
#endif
	}

	void UpdateWave() {
		float time = Application.isPlaying ? (Time.timeSinceLevelLoad * timeScale) : (playbackEditorTime * timeScale);

		if (waveAnimation != null) {
			// Loop time if enabled
			float waveAnimationDuration = waveAnimation.duration;
			if (loopTime && waveAnimationDuration != 0)
				time = time % waveAnimationDuration;

			// Get material instance
			Material mat = GetComponent<Renderer>().sharedMaterial;

			// Apply properties
			mat.SetFloat("_WaveTime",              waveAnimation.waveTime.Evaluate(time));
			mat.SetFloat("_SineWidth",             waveAnimation.sineWidth.Evaluate(time));

			// Also handle sine height decay so the editor is working consistently with the playbackEditor
			float currentSinHeight = waveAnimation.sineHeight.Evaluate(time);
			if (waveAnimation.heightDecays) {
				currentSinHeight *= Mathf.Exp(-waveAnimation.decayConstant * time) * Mathf.Cos(waveAnimation.angularFrequency * time);
				if (Mathf.Abs(currentSinHeight) < 1) currentSinHeight = 0;
			}
			mat.SetFloat("_SineHeight",            currentSinHeight);

			mat.SetFloat("_TriangleOffset",        waveAnimation.triangleOffset.Evaluate(time));
			mat.SetFloat("_TriangleFrequency",     waveAnimation.triangleFrequency.Evaluate(time));
			mat.SetFloat("_TriangleOffsetLock",    waveAnimation.triangleLock);
		}
	}
}
