/*
 * Drives a mirrored particle backdrop: a set of particle systems whose materials, speed, emission,
 * gravity and rotation are set together, plus a Mirror effect on a separate camera whose repeat,
 * offset, roll and symmetry are set here. Each frame the kaleidoscope camera copies the room
 * camera's background colour and enabled state. Colour, offset and roll changes tween over a
 * duration given in beats, which the conductor converts to seconds. An optional volume tracker
 * repeatedly recolours the first two particle materials from a level value.
 */
using Kino;
using RDTools;
using DG.Tweening;
using UnityEngine;

public class RDKaleidoscope : MonoBehaviour {
    public float speed;

    public ParticleSystem[] particleSystems;

    public float colorPowerA = 30;
    public float colorPowerB = 30;
    public Color colorA = new Color(1, 0, 0.4f, 1);
    public Color colorB = new Color(0, 0.4f, 1, 1);

    /// <summary>
    /// One material per particle system, at the same index, taken from Renderer.material, which
    /// gives each renderer its own instance, so colour changes leave the shared asset alone.
    /// </summary>
    private Material[] particleMats;
    
    private scrVolumeTracker volumeTracker;
    public Camera kaleidoCam;

    private Mirror mirrorComp;

    Tween offsetTween, rollTween;
    Tween colorATween, colorBTween;

    public RDRoom room;

    void Awake () {
        mirrorComp = kaleidoCam.GetComponent<Mirror>();
        particleMats = new Material[particleSystems.Length];
        for(int i=0; i<particleSystems.Length; i++){
            particleMats[i] = particleSystems[i].GetComponent<Renderer>().material;
        }
    }

    void Update () {
        SetBgColor(room.camera.backgroundColor);
    }

    void LateUpdate () {
        // Runs after every Update, so the enabled state copied is the room camera's state after
        // this frame's updates.
        kaleidoCam.enabled = room.camera.enabled;
    }

    public void ToggleVolumeTracker(bool on) {
        // Any existing tracker is deleted before a new one may be added.
        if (volumeTracker != null) {
            volumeTracker.Delete(1f);
        }
        if (on) {
            var instance = scnGame.instance;
            bool reducedFlash = instance?.reducedFlash ?? false;
            // Reduced flash uses 0.035 and 0.18 instead of 0.03 and 0.3 for the tracker's two
            // settings.
            float scale = reducedFlash ? 0.035f : 0.03f;
            float decay = reducedFlash ? 0.18f : 0.3f;
            // The callback reads colorA and colorB each time it runs, so tweens from SetColorA and
            // SetColorB show through it. With x = 0.1, colorA (1, 0, 0.4) times 0.1 × 10 stays (1,
            // 0, 0.4) with alpha 1, and brightness is 0.1 × 30 = 3.
            volumeTracker = scrVolumeTracker.Add((float x) => {
                Color adjColorA = (x * colorA * 10).WithAlpha(1);
                Color adjColorB = (x * colorB * 10).WithAlpha(1);
                SetColor(0, adjColorA, x * colorPowerA);
                SetColor(1, adjColorB, x * colorPowerB);
            }, scale, decay);
        }
    }

    public void SetColor (int index, Color color, float brightness) {
        // Indexes past the material count are ignored.
        if(index >= particleMats.Length){
            return;
        }
        Material mat = particleMats[index];
        mat.color = color;

        // Emission is the colour scaled by brightness, with alpha left at the constructor's
        // default of 1: colour (1, 0, 0.4) at brightness 3 gives (3, 0, 1.2).
        var emissionColor = new Color(color.r * brightness, color.g * brightness, color.b * brightness);
        mat.SetColor("_EmissionColor", emissionColor);
    }

    public void SetColorA (Color color, float durationBeats, Ease ease) {
        // Kills any running tween without jumping it to its end, so the new tween starts from the
        // current, partly blended colour.
        colorATween?.Kill(false);
        float durInSec = scrConductor.instance.DurationBeatsToTime(durationBeats);
        colorATween = DOTween.To(()=>colorA, x=>colorA = x, color, durInSec).SetEase(ease).Done();
    }

    public void SetColorB (Color color, float durationBeats, Ease ease) {
        colorBTween?.Kill(false);
        float durInSec = scrConductor.instance.DurationBeatsToTime(durationBeats);
        colorBTween = DOTween.To(()=>colorB, x=>colorB = x, color, durInSec).SetEase(ease).Done();
    }

    public void SetSpeed(float speed) {
        this.speed = speed;
        foreach(ParticleSystem particleSystem in particleSystems){
            var v = particleSystem.velocityOverLifetime;
            v.z = new ParticleSystem.MinMaxCurve(-speed);

            // The curve change only affects particles spawned later, so particles alive now have
            // their velocity rewritten too; the buffer has one spare slot and only the n returned
            // particles are written back.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount+1];
            var n = particleSystem.GetParticles(particles);

            for(int i=0; i<n; i++){
                particles[i].velocity = new Vector3(0, 0, -speed);
            }
            particleSystem.SetParticles(particles, n);
        }
    }

    public void SetEmissionRate(float rate = 100) {
        foreach(ParticleSystem particleSystem in particleSystems){
            var minMaxCurve = new ParticleSystem.MinMaxCurve(rate);
            var e = particleSystem.emission;
            e.rateOverTime = minMaxCurve;
        }
    }

    public void SetGravity(float grav){
        foreach(ParticleSystem particleSystem in particleSystems){
            var main = particleSystem.main;
            main.gravityModifier = new ParticleSystem.MinMaxCurve(grav);
        }
    }

    public void SetSimulationSpeed(float speed){
        foreach(ParticleSystem particleSystem in particleSystems){
            var main = particleSystem.main;
            main.simulationSpeed = speed;
        }
    }

    public void EnableRotationOverLifetime(bool activ){
        foreach(ParticleSystem particleSystem in particleSystems){
            var rot = particleSystem.rotationOverLifetime;
            rot.enabled = activ;
        }
    }

    public void SetBgColor(Color color) {
        kaleidoCam.backgroundColor = color;
    }
    
    public void SetRepeat (int repeat) {
        mirrorComp._repeat = repeat;
    }
    public void SetOffset (float offset, float durationBeats, Ease ease) {
        offsetTween?.Kill(false);
        float durInSec = scrConductor.instance.DurationBeatsToTime(durationBeats);
        // Tweens the Mirror's offset field directly; SetRoll below works the same way on the roll
        // field.
        offsetTween = DOTween.To(()=>mirrorComp._offset, x=>mirrorComp._offset = x, offset, durInSec).SetEase(ease);
    }

    public void SetRoll (float roll, float durationBeats, Ease ease) {
        rollTween?.Kill(false);
        float durInSec = scrConductor.instance.DurationBeatsToTime(durationBeats);
        rollTween = DOTween.To(()=>mirrorComp._roll, x=>mirrorComp._roll = x, roll, durInSec).SetEase(ease);
    }

    public bool ToggleSymmetry (bool on) {
        // Returns the value just assigned.
        return mirrorComp._symmetry = on;
    }

    public void SyncSeed (RDKaleidoscope other) {
        // Walks this component's systems by index, so other must have at least as many. Each
        // system is cleared, given the other's random seed and simulated forward to the other's
        // time while both are paused, so the two resume from the same seed and time.
        for (int i = 0; i < particleSystems.Length; i++) {
            ParticleSystem particle = particleSystems[i];
            ParticleSystem otherParticle = other.particleSystems[i];
            otherParticle.Pause();
            particle.Pause();
            particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            particle.randomSeed = otherParticle.randomSeed;
            particle.Simulate(otherParticle.time);
            particle.Play();
            otherParticle.Play();
        }
    }
}
