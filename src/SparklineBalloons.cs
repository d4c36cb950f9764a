/*
 * Spawns a balloon every spawnDelay seconds at a random point on the line between two spawn
 * markers. Each balloon is tweened by the vector from that line's midpoint to directionPoint and
 * destroyed when the tween ends. The balloons list tracks every live balloon, and PopBalloons,
 * Clear and the stutter methods act on it. A random progression value ties together each balloon's
 * duration, brightness and depth. Stutter and Resume measure time from the points SetStutterPoint
 * records.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class SparklineBalloons : RDBase
{
    public float spawnDelay = 0.25f;
    public float minSpawnDistance = 20f;
    /// <summary>
    /// Starts at positive infinity, so the distance from any candidate to it exceeds
    /// minSpawnDistance.
    /// </summary>
    private Vector2 lastSpawnPosition = Vector2.positiveInfinity;
    private List<tk2dSpriteAnimator> balloons = new List<tk2dSpriteAnimator>();

    [Header("Params")]
    public Vector2 minMaxDuration;

    [Header("References")]
    public GameObject[] balloonPrefabs;
    public Transform spawnPointLeftmost;
    public Transform spawnPointRightmost;
    public Transform directionPoint;
    public Transform balloonsContainer;

    [Header("Private")]
    private float lastSpawnTime;
    private float time;
    private float stutterPoint;
    private float lastStutter;

    private void Update()
    {
        time += Time.deltaTime;

        // At most one balloon spawns per frame, so a delay shorter than a frame still gives one
        // balloon per frame.
        if (time - lastSpawnTime >= spawnDelay)
        {
            SpawnBalloon();

            lastSpawnTime = time;
        }
    }

    private void SpawnBalloon()
    {
        Vector2 newPos;
        var distance = 0f;

        // Candidates are drawn uniformly along the spawn line until one lies at least
        // minSpawnDistance from lastSpawnPosition.
        do
        {
            newPos = Vector2.Lerp(
                spawnPointLeftmost.position,
                spawnPointRightmost.position, 
                Random.Range(0f, 1f));
            distance = Vector2.Distance(newPos, lastSpawnPosition);
        } while (distance < minSpawnDistance);

        var variant = balloonPrefabs[Random.Range(0, balloonPrefabs.Length)];
        var newBalloon = Instantiate(variant, balloonsContainer).GetComponent<tk2dSpriteAnimator>();
        // The integer Range maximum is exclusive, so the balloon starts on frame 0 or 1 and stays
        // paused on that frame.
        newBalloon.PlayFromFrame(Random.Range(0, 2));
        newBalloon.Pause();

        var rn = (Renderer) newBalloon.GetComponent<MeshRenderer>();
        var prefabRenderer = variant.GetComponent<MeshRenderer>();

        // Sorting order and layer are copied explicitly from the prefab renderer, which
        // SetSortingOrder edits.
        rn.sortingOrder = prefabRenderer.sortingOrder;
        rn.sortingLayerID = prefabRenderer.sortingLayerID;

        // progression 0 gives duration minMaxDuration.x, brightness 1 and z 0; progression 1 gives
        // minMaxDuration.y, brightness 0.5 and z -1. At 0.5 the duration is halfway between the
        // two, the InSine brightness is about 0.85, and z is -0.5.
        var progression = Random.Range(0f, 1f);
        var duration = Mathf.Lerp(minMaxDuration.x, minMaxDuration.y, progression);
        var color = DOVirtual.EasedValue(1f, 0.5f, progression, Ease.InSine);
        var newBalloonColor = new Color(color, color, color);

        newBalloon.Sprite.color = newBalloonColor;

        var newZ = -progression;
        balloons.Add(newBalloon);

        newBalloon.transform.position = newPos.WithZ(newZ);

        var mid = Vector2.Lerp(
            spawnPointLeftmost.position, 
            spawnPointRightmost.position, 
            0.5f
        );
        // Every balloon moves by the same vector and keeps its z.
        var direction = (Vector2) directionPoint.position - mid;
        var newPosDirectional = newPos + direction;

        newBalloon.transform.DOMove(newPosDirectional.WithZ(newZ), duration, false)
            .SetEase(Ease.OutCubic)
            .OnComplete(() =>
            {
                balloons.Remove(newBalloon);
                Destroy(newBalloon.gameObject);
            });
    }

    public void PopBalloons(float percentage)
    {
        // Pops balloons spread evenly through the list: index i pops when it equals
        // (int)(count*spacing). With percentage 0.5 the spacing is 2, so indices 0, 2, 4 and so on
        // pop and the rest are kept.
        var spacing = 1f / percentage;
        var tempBalloons = new List<tk2dSpriteAnimator>();

        var count = 0;
        for (var i = 0; i < balloons.Count; i++)
        {
            var balloon = balloons[i];

            if (i == (int) (count * spacing))
            {
                // Resume undoes the pause set at spawn, so the _pop clip can animate; the balloon
                // is destroyed when that clip completes.
                balloon.Resume();
                balloon.Play(balloon.currentClip.name + "_pop", true);
                balloon.AnimationCompleted += (sprite, clip) => Destroy(balloon.gameObject);

                count++;
            }
            else
            {
                tempBalloons.Add(balloon);
            }
        }

        // Popped balloons leave the list at once, before their pop animation ends.
        balloons = tempBalloons;
    }

    public void SetSpawnDelay(float delay)
    {
        spawnDelay = delay;
    }

    public void SetSortingOrder(int layer, int order)
    {
        foreach (var variant in balloonPrefabs)
        {
            var prefabRenderer = (Renderer) variant.GetComponent<MeshRenderer>();

            prefabRenderer.sortingOrder = order;
            prefabRenderer.sortingLayerID = layer;
        }
    }

    /// <summary>
    /// Each move tween is killed without completing, so its OnComplete no longer runs for a balloon
    /// destroyed here.
    /// </summary>
    public void Clear()
    {
        foreach (var balloon in balloons)
        {
            var tween = GetTween(balloon.transform);
            tween?.Kill();

            Destroy(balloon.gameObject);
        }
        
        balloons.Clear();
    }

    public void SetStutterPoint()
    {
        stutterPoint = Time.timeSinceLevelLoad;
        lastStutter = stutterPoint;
    }
    
    /// <summary>
    /// Moves each tween back by the time since the last Stutter or SetStutterPoint and keeps it
    /// playing, so balloons roughly return to where they were at that previous call.
    /// </summary>
    public void Stutter()
    {
        var diff = Time.timeSinceLevelLoad - lastStutter;
        
        foreach (var balloon in balloons)
        {
            var tween = GetTween(balloon.transform);
            tween?.Goto(tween.position - diff, true);
        }

        lastStutter = Time.timeSinceLevelLoad;
    }
    
    public void Resume()
    {
        // Moves each tween forward by the whole time since SetStutterPoint, capped 0.01 s before
        // its end so the jump itself does not finish the tween.
        var diff = Time.timeSinceLevelLoad - stutterPoint;
        
        foreach (var balloon in balloons)
        {
            var tween = GetTween(balloon.transform);
            tween?.Goto(Mathf.Min(tween.position + diff, tween.Duration()-0.01f), true);
        }
    }

    /// <summary>
    /// Returns the first tween DOTween lists for the target, or null when there is none.
    /// </summary>
    private Tween GetTween(object obj)
    {
        var tweens = DOTween.TweensByTarget(obj);

        if (tweens == null || tweens.Count == 0) return null;

        return tweens[0];
    }
}
