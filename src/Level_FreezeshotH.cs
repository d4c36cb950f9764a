/*
 * Spawns short trails of sprite copies that appear one after another and fade out, and plays a
 * wipe on handwriting sprites when they are made visible. DoBurst feeds an increasing counter into
 * DoBurstSeeded, whose seeded generator fixes each burst's count, start point and path. The Set
 * methods change the parameters read by later bursts. SetBurstSprite or SetBurstSpriteByIndex must
 * supply the template sprite before a burst runs. LevelEventWasRun handles SetVisible events
 * separately from bursts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static GC;

public class Level_FreezeshotH : LevelBase
{
    private float particlesPerBeat = 10f;
    private int burstLengthMin = 3;
    private int burstLengthMax = 8;
    private float burstDistanceMin = 20f;
    private float burstDistanceMax = 50f;
    private float burstAngleVariation = 45f;
    private float particleFadeBeats = 3f;
    private CustomSprite burstSprite;
    public HashSet<string> alreadyAnimatedTargets = new HashSet<string>();

    /// <summary>
    /// Seed of the next DoBurst call; starting at 0, the first burst gets seed 0 and the second
    /// gets seed 1.
    /// </summary>
    private int currentBurst;

    public Level_FreezeshotH(RDLevelData data) : base(data) { }

    public void DoBurst()
    {
        DoBurstSeeded(currentBurst);
        currentBurst++;
    }

    public void DoBurstSeeded(int seed)
    {
        // The same seed gives the same burst. The order of the random calls below is part of that,
        // so reordering them changes every seeded result.
        System.Random random = new System.Random(seed);
        // The upper bound of Next is exclusive, hence the +1: the defaults 3 and 8 give 3 to 8
        // particles.
        int count = random.Next(burstLengthMin, burstLengthMax + 1);
        // Spacing between particles. At 10 particles per beat, each appears 0.1 beat after the
        // previous one, converted to seconds at the current beat.
        float particleBeatDelay = conductor.DurationBeatsToTime(conductor.currentBeat, 1 / particlesPerBeat);
        float particleFadeTime = conductor.DurationBeatsToTime(conductor.currentBeat, particleFadeBeats);
        // Start x falls in 0..352 and y in 0..198; the target below is the midpoint of that range.
        Vector2 position = new Vector2(random.Next(0, 353), random.Next(0, 199));
        Vector2 targetPosition = new Vector2(176, 99);
        float angle = Mathf.Atan2(targetPosition.y - position.y, targetPosition.x - position.x) * Mathf.Rad2Deg;
        angle += Mathf.Lerp(-90, 90, (float)random.NextDouble()); //angle: -90 to 90 degrees pretending towards black character
        for (int i = 0; i < count; i++)
        {
            // Copies are parented beside the template, so their local positions share its space.
            var sprite = UnityEngine.Object.Instantiate(burstSprite.gameObject, burstSprite.transform.parent);
            var customSprite = sprite.GetComponent<CustomSprite>();
            customSprite.transform.localPosition = position;
            float angleRad = angle * Mathf.Deg2Rad;
            float distance = Mathf.Lerp(burstDistanceMin, burstDistanceMax, (float)random.NextDouble());
            // Each particle is placed before the step, so particle 0 sits on the start point and
            // the next lies 20 to 50 units further along by default.
            position += new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad)) * distance;
            // The jitter accumulates, so the trail can bend by up to ±45 degrees more at each step
            // by default.
            angle += Mathf.Lerp(-burstAngleVariation, burstAngleVariation, (float)random.NextDouble());

            var material = customSprite.renderer.material;
            // Starts invisible so queued particles stay hidden until their turn.
            material.SetFloat(RDShaderProperties.OpacityID, 0f);
            customSprite.opacityTween = material.DOFloat(0f, RDShaderProperties.OpacityID, particleFadeTime).SetEase(Ease.Linear);
            // Particle i waits i times the spacing, jumps to full opacity, fades linearly over
            // particleFadeBeats (converted to seconds when the burst starts), then is destroyed.
            // For 5 particles at 10 per beat, the last appears 0.4 beat after the first.
            DOTween.Sequence()
                .AppendInterval(i * particleBeatDelay)
                .AppendCallback(delegate { material.SetFloat(RDShaderProperties.OpacityID, 1f); })
                .Append(customSprite.opacityTween)
                .AppendCallback(delegate { UnityEngine.Object.Destroy(customSprite.gameObject); });
        }
    }

    public void SetBurstAngleVariation(float burstAngleVariation){
        this.burstAngleVariation = burstAngleVariation;
    }

    public void SetBurstDistance(float burstDistanceMin, float burstDistanceMax){
        this.burstDistanceMin = burstDistanceMin;
        this.burstDistanceMax = burstDistanceMax;
    }

    public void SetBurstFadeTime(float particleFadeBeats){
        this.particleFadeBeats = particleFadeBeats;
    }

    public void SetBurstSpeed(float particlesPerBeat){
        this.particlesPerBeat = particlesPerBeat;
    }

    /// <summary>
    /// Both ends are inclusive when a burst picks its count.
    /// </summary>
    public void SetBurstLength(int burstLengthMin, int burstLengthMax){
        this.burstLengthMin = burstLengthMin;
        this.burstLengthMax = burstLengthMax;
    }

    public void SetBurstSprite(string spriteName){
        sprites.TryGetValueAs(spriteName, out burstSprite);
    }

    public void SetBurstSpriteByIndex(int id){
        // Picks by position in the enumeration order of sprites.
        burstSprite = sprites.ElementAtOrDefault(id).Value;
    }
    
    public override void LevelEventWasRun(LevelEvent_Base levelEvent)
    {
        if (levelEvent is LevelEvent_SetVisible setVisible)
        {
            if (setVisible.visible)
            {
                string target = setVisible.target;
                CustomSprite customSprite = sprites[target];
                string spriteName = customSprite.customAnimation.data.name;
                // Only sprites whose animation data name contains "handwrite" get the wipe, and
                // their target is recorded in alreadyAnimatedTargets.
                if (spriteName.Contains("handwrite"))
                {
                    alreadyAnimatedTargets.Add(target);
                    printe($"{spriteName} -> SetVisible {setVisible.visible}");
                    Vector4 start = new Vector4(-1.35f, 1.00f, 0.35f, 0f);
                    Vector4 mid = new Vector4(0.00f, 1.00f, 0.35f, 0f);
                    Vector4 end = new Vector4(1.35f, 1.00f, 0.35f, 0f);
                    Material material = customSprite.renderer.material;
                    // The fade vector's x runs from -1.35 to 0 in 0.05 s, holds for 0.7 s, then
                    // runs to 1.35 in 0.3 s, about 1.05 s in all. The start value is applied
                    // immediately.
                    DOTween.Sequence()
                        .Append(material.DOVector(mid, "_SpecialFade", 0.05f).SetEase(Ease.Linear).From(start, true))
                        .AppendInterval(0.7f)
                        .Append(material.DOVector(end, "_SpecialFade", 0.3f).SetEase(Ease.Linear));
                    material.SetColor(RDShaderProperties.OverlayColorID, new Color(0.9f, 0.9f, 0.9f, 1f));
                }
            }
        }
    }
}
