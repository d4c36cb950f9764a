/*
 * Controls a music-note swarm built from an upper and a lower particle system, plus rain and
 * spiral systems. Awake gives the upper and lower systems the same random seed from 0 to 49, so
 * both draw the same random sequence. ReplaceSwarmSprite swaps one texture-sheet sprite in both
 * systems. DropSwarm stops emission and tweens the living particles downward, then deactivates
 * each system when its tween ends.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class scrCareLessParticles : MonoBehaviour
{
	public ParticleSystem upperSystem;
	public ParticleSystem lowerSystem;
	public ParticleSystem rainSystem;
	public ParticleSystem[] spiralSystems;
	public Transform spiralTrans;
	public Sprite[] musicSprites;
	
	void Awake()
	{
		uint id = Convert.ToUInt32(UnityEngine.Random.Range(0, 50));
		upperSystem.randomSeed = id;
		lowerSystem.randomSeed = id;
	}
	
	private void ReplaceSystemSprite(ParticleSystem targetSystem, int index)
	{
		// The sprite slot and the musicSprites entry share the same index.
		targetSystem.textureSheetAnimation.SetSprite(index, musicSprites[index]);
		// Simulate, with its default restart, rebuilds the system up to its current time so that
		// living particles pick up the new sprite. Play then resumes it, because Simulate leaves
		// it paused.
		targetSystem.Simulate(targetSystem.time, true);
		targetSystem.Play();
	}
	
	public void ReplaceSwarmSprite(int index)
	{
		ReplaceSystemSprite(upperSystem, index);
		ReplaceSystemSprite(lowerSystem, index);
	}
	
	private void DropSystem(ParticleSystem targetSystem, float finalSpeed, float duration)
	{
		// The buffer is sized to the maximum particle count, and GetParticles fills only its first
		// count entries.
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[targetSystem.main.maxParticles];
		bool xVelSet = false;
		bool settingXVel = false;

        DOVirtual.Float(0f, 1f, duration, (float t) =>
        {
            int count = targetSystem.GetParticles(particles);
            for (int i = 0; i < particles.Length; i++)
            {
                // The vertical speed ramps with tween progress; for example, with finalSpeed 100
                // at t = 0.5 it is -50.
                particles[i].velocity = particles[i].velocity.WithY(-finalSpeed * t);
                // The random sideways push is applied only on the first tween update, because
                // xVelSet latches after that pass. Later updates change only y.
                if (!xVelSet)
                {
                    particles[i].velocity += Vector3.right * UnityEngine.Random.Range(-40f, 40f);
                    settingXVel = true;
                }
            }
            if (settingXVel)
            {
                xVelSet = true;
                settingXVel = false;
            }
            targetSystem.SetParticles(particles, count);
        }).OnComplete(() =>
        {
            targetSystem.gameObject.SetActive(false);
        });
        // Stop halts new emission right away, while the tween keeps moving the particles already
        // alive.
        targetSystem.Stop();
	}
	
	public void DropSwarm(float finalSpeed, float duration)
	{
		DropSystem(upperSystem, finalSpeed, duration);
		DropSystem(lowerSystem, finalSpeed, duration);
	}
	
	public void ToggleAllSystemsActive(bool toggleActive)
	{
		upperSystem.gameObject.SetActive(toggleActive);
		lowerSystem.gameObject.SetActive(toggleActive);
		rainSystem.gameObject.SetActive(toggleActive);
		
		foreach (ParticleSystem system in spiralSystems)
			system.gameObject.SetActive(toggleActive);
	}
}
