/*
 * Asset holding a particle system reference, creatable from the editor's asset menu.
 */
using UnityEngine;

[
	CreateAssetMenu(fileName = "UnityPSPreset", menuName = "RhythmDoctor/Particle Presets", order = 1)
]
public class UnityPS_Scriptable : ScriptableObject {
	public ParticleSystem 	ps;
}
