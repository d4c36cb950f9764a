/*
 * Component that needs a ParticleSystem on its object and stores a preset index.
 */
using UnityEngine;

[
	RequireComponent(typeof(ParticleSystem))
]
public class UnityParticleSystem : MonoBehaviour {
	public int selectedPreset;
}
