/*
 * Animates a looping desert train scene. After one frame's wait, infinite DOTween loops scroll the
 * ground layers, bob the train, pulse the sky and headlight sprites and cycle the wheel links,
 * while Update launches one randomized tumbleweed run at a time. Horizontal tweens are kept in
 * xTweens and linkTweens so that setting xReversed can run them backward without losing their
 * phase. SetNightMode and ToggleTrain change tints and visibility, and both end in
 * CheckForBumpyRows, which keeps the optional row container bobbing in step with the train only
 * while the train is active in day mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class RDTrain : RDEnvironment
{
    /// <summary>
    /// Length of one animation frame in seconds; used for the constellation stagger and to turn
    /// tumbleweed frame counts into seconds.
    /// </summary>
    const float FrameDuration = 0.15f;

    public bool isDay;
    public bool trainActive;
    bool _xReversed = false;
    /// <summary>
    /// The setter compares against prevReversed, so UpdateReversedStatus runs only on a real
    /// change; assigning the same value twice does not re-reverse the tweens.
    /// </summary>
    public bool xReversed {
        get => _xReversed;
        set {
            _xReversed = value;

            if(_xReversed != prevReversed) {
                UpdateReversedStatus();
            }

            prevReversed = _xReversed;
        }
    }
    bool prevReversed = false;

    [Header("Day Night")]
    public Color nightColor;
    public GameObject dayContainer, nightContainer;
    public tk2dSprite[] nightTintSprites;
    public tk2dTiledSprite[] nightTintTiledSprites;

    [Header("Train")]
    public Transform trainDay;
    public Transform trainNight;

    public float trainYDistance;

    [Header("Wheels Link")]
    public Transform[] wheelsLink;
    public float wheelsLinkAnimDuration;
    public float wheelsLinkXDistance, wheelsLinkYDistance;
    public AnimationCurve wheelsLinkXCurve, wheelsLinkYCurve;

    public Transform wheels;

    [Header("Tracks")]
    public Transform tracks;
    public float tracksXDistance;

    [Header("Sand")]
    public Transform sand;
    public float sandXDistance;

    [Header("Forefround container")]
    public Transform foregroundContainer;
    public float foregroundContainerXDistance;

    [Header("Tumbleweed")]
    public Transform tumbleweed;
    public float tumbleweedXDistance;
    public float tumbleweedMinFrameAnimDuration, tumbleweedMaxFrameAnimDuration;
    public float tumbleweedMinY, tumbleweedMaxY;
    public float tumbleweedMinScale, tumbleweedMaxScale;
    public float tumbleweedMinDelay, tumbleweedMaxDelay;
    /// <summary>
    /// Cached in Start: every run begins at the tumbleweed's scene X and ends tumbleweedXDistance
    /// further along.
    /// </summary>
    float tumbleweedStartX, tumbleweedTargetX;
    /// <summary>
    /// Time.time at or after which Update may launch the next tumbleweed run; 0 lets the first run
    /// start on the first Update.
    /// </summary>
    float tumbleweedtimeToPlay = 0;
    bool tumbleweedAnimated = false;

    [Header("Sandhills")]
    public Transform sandhills;
    public float sandhillsXDistance;
    public AnimationCurve sandhillsAnimCurve;

    [Header("Constellations")]
    public tk2dSprite[] constellations;
    public AnimationCurve constellationsAnimCurve;

    [Header("Sky")]
    public tk2dSprite daySky;
    public tk2dSprite nightSky;

    [Header("HeadlightGlows")]
    public tk2dSprite headlightGlows;
    public AnimationCurve headlightGlowsAnimCurve;

    [System.NonSerialized]
    public Transform rowContainer;

    /// <summary>
    /// Train bob loop; it is not in xTweens, so reversing never changes its direction, and
    /// CheckForBumpyRows treats null as the animation not having started.
    /// </summary>
    Tween trainTween;
    [System.NonSerialized]
    public Tween rowTween;

    Tween tumbleweedTween;

    /* For tracking tweens */
    List<Tween> xTweens = new List<Tween>();
    /// <summary>
    /// Both lists hold only infinitely looping tweens, which UpdateReversedStatus re-phases
    /// whenever the direction changes.
    /// </summary>
    List<Tween> linkTweens = new List<Tween>();

    protected override void Start() {
        base.Start();
        tumbleweedStartX = tumbleweed.localPosition.x;
        tumbleweedTargetX = tumbleweed.localPosition.x + tumbleweedXDistance;
        StartCoroutine(PlayAnimation());
    }

    int startFrame = 0;
    /// <summary>
    /// Coroutine started from Start; it waits one frame before creating the looping tweens, so
    /// trainTween stays null until then.
    /// </summary>
    IEnumerator PlayAnimation()
    {
        /* Wait and do nothing for 1 frame */
        yield return null;

        float startTime = 0;

        // Each constellation fades to clear over 3s on its own loop, offset by one more
        // FrameDuration: delays 0, 0.15, 0.3 and so on.
        foreach(var constellation in constellations) {
            DOTween.To(
                () => constellation.color,
                x => constellation.color = x,
                Color.clear,
                3f
            )
            .SetEase(constellationsAnimCurve)
            .SetLoops(-1).SetDelay(startTime);

            startTime += FrameDuration;
        }

            DOTween.To(
                () => headlightGlows.color,
                x => headlightGlows.color = x,
                Color.clear,
                3f
            )
            .SetEase(headlightGlowsAnimCurve)
            .SetLoops(-1);

        float p0, p1, p2, p3;

        /* Sand, Sandhills, Train track */
        p0 = sandhills.localPosition.x + sandhillsXDistance;
        // Each layer moves its configured distance, then snaps back to its starting X on every
        // restart; the true argument snaps positions to whole units.
        xTweens.Add(
            sandhills.DOLocalMoveX(p0, 1.5f, true)
            .SetLoops(-1)
        );

        p1 = tracks.localPosition.x + tracksXDistance;
        xTweens.Add(
            tracks.DOLocalMoveX(p1, .3f, true)
            .SetLoops(-1)
        );

        p2 = sand.localPosition.x + sandXDistance;
        xTweens.Add(
            sand.DOLocalMoveX(p2, 1.5f, true)
            .SetEase(Ease.Linear)
            .SetLoops(-1)
        );

        p3 = foregroundContainer.localPosition.x + foregroundContainerXDistance;
        xTweens.Add(
            foregroundContainer.DOLocalMoveX(p3, 1.5f, true)
            .SetEase(Ease.Linear)
            .SetLoops(-1)
        );

        /* Tumbleweed */
        Vector3 p4 = new Vector3(0f, 0f, -360f);
        xTweens.Add(
            tumbleweed.DORotate(p4, 0.75f, RotateMode.LocalAxisAdd)
            .SetEase(Ease.Linear)
            .SetLoops(-1)
        );

        /* Train */
        float p5 = trainDay.localPosition.y - trainYDistance;
        // The train bobs down by trainYDistance and snaps back every 0.3s, the same period as the
        // track scroll.
        trainTween = trainDay.DOLocalMoveY(p5, .3f, true)
        .SetLoops(-1);

        // The row bobs with the same distance and period only if it is already assigned while it
        // is day and the train is active; later changes go through CheckForBumpyRows.
        if(rowContainer != null && isDay && trainActive) {
            rowTween = rowContainer.DOLocalMoveY(
            rowContainer.localPosition.y - trainYDistance,
            .3f, true)
            .SetLoops(-1);
        }

        // Wheel links are staggered in groups of three: with a 0.9s duration the delays run 0,
        // 0.3, 0.6, then back to 0 for the fourth link.
        float frameOffset = wheelsLinkAnimDuration / 3f;
        float nextTime = 0f;
        int n = 0;

        foreach(var wheelLink in wheelsLink) {
            float p6 = wheelLink.localPosition.x - wheelsLinkXDistance;
            linkTweens.Add(
                wheelLink.DOLocalMoveX(p6, wheelsLinkAnimDuration, true)
                .SetEase(wheelsLinkXCurve)
                .SetLoops(-1).SetDelay(nextTime)
            );

            float p7 = wheelLink.localPosition.y + wheelsLinkYDistance;
            linkTweens.Add(
                wheelLink.DOLocalMoveY(p7, wheelsLinkAnimDuration, true)
                .SetEase(wheelsLinkYCurve)
                .SetLoops(-1).SetDelay(nextTime)
            );

            nextTime += frameOffset;
            n++;

            if(n == 3) {
                nextTime = 0;
                n = 0;
            }
        }
    }

    /// <summary>
    /// Starts a tumbleweed run once its scheduled time has passed; tumbleweedAnimated blocks
    /// overlapping runs until the run's completion resets it.
    /// </summary>
    void Update() {
        if(Time.time >= tumbleweedtimeToPlay && !tumbleweedAnimated) {
            AnimateTumbleweed();
        }
    }

    void AnimateTumbleweed() {
        tumbleweedAnimated = true;

        // Each run restarts from the cached start X, with a fresh random Y and a scale derived
        // from that Y.
        tumbleweed.localPosition = tumbleweed.localPosition.WithX(tumbleweedStartX);

        float targetY = Random.Range(tumbleweedMinY, tumbleweedMaxY);
        tumbleweed.localPosition = tumbleweed.localPosition.WithY(targetY);

        float var = tumbleweedMaxY - tumbleweedMinY;
        float diff = targetY - tumbleweedMinY;
        // Trace: Y range 0..10, scale range 1..2 and targetY 5 give var 10, diff 5, factor 0.5 and
        // scale 1 + (2 - 0.5) = 2.5; var must be nonzero.
        float scale = tumbleweedMinScale + (tumbleweedMaxScale - tumbleweedMinScale * ((var - diff) / var));
        tumbleweed.localScale = Vector3.one * scale;

        // A random frame count times FrameDuration: 10 frames gives a 1.5s run.
        float duration = (Random.Range(tumbleweedMinFrameAnimDuration, tumbleweedMaxFrameAnimDuration)) * FrameDuration;
        tumbleweedTween = tumbleweed.DOLocalMoveX(tumbleweedTargetX, duration)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                // Schedules the next run after a random delay and releases the Update gate.
                tumbleweedtimeToPlay = Time.time + Random.Range(tumbleweedMinDelay, tumbleweedMaxDelay);
                tumbleweedAnimated = false;
            }).OnRewind(() =>
            {
                    // Reached when a backward run arrives at its start; the tween is completed and
                    // killed rather than left parked there.
                    tumbleweedTween.Kill(true);
            });

        // When reversed, the run starts near its end and plays backward, so the tumbleweed travels
        // from target X toward start X.
        if (xReversed)
        {
                tumbleweedTween.fullPosition = duration * 0.99f;
                tumbleweedTween.Flip();
        }

    }

    /// <summary>
    /// Tints all listed sprites and swaps the day and night containers, then rechecks the row bob,
    /// since that depends on isDay.
    /// </summary>
    public void SetNightMode(bool night) {
        isDay = !night;
        Color col = night ? nightColor : Color.white;

        foreach(var i in nightTintSprites) {
            i.color = col;
        }

        foreach(var i in nightTintTiledSprites) {
            i.color = col;
        }

        nightContainer.gameObject.SetActive(night);
        dayContainer.gameObject.SetActive(!night);

        CheckForBumpyRows();
    }

    /// <summary>
    /// Shows or hides the tracks, the wheels and every container child except the sky sprites, so
    /// turning the train off leaves only the skies visible in those containers.
    /// </summary>
    public void ToggleTrain(bool activeTrain)
    {
        trainActive = activeTrain;
        tracks.gameObject.SetActive(activeTrain);

        // Enumerating a Transform yields its children, so each wheel child is toggled rather than
        // the wheels object itself.
        foreach(var i in wheels) {
            ((Transform)i).gameObject.SetActive(activeTrain);
        }
        
        foreach(Transform child in dayContainer.transform) {
            if(child.GetComponent<tk2dSprite>() == null || child.GetComponent<tk2dSprite>() != daySky) {
                child.gameObject.SetActive(activeTrain);            
            }
        }
        
        foreach(Transform child in nightContainer.transform) {
            if(child.GetComponent<tk2dSprite>() == null || child.GetComponent<tk2dSprite>() != nightSky) {
                child.gameObject.SetActive(activeTrain);
            }
        }
        CheckForBumpyRows();   
    }

    /// <summary>
    /// Rebuilds the row tween whenever day or active state changes, but only after the train tween
    /// exists, so the row stays in step with the train.
    /// </summary>
    public void CheckForBumpyRows() {
        if(trainTween != null && trainActive && isDay && rowContainer != null) {
            // Rewind returns the row to its original Y before the kill, so the new tween measures
            // trainYDistance from the base height rather than from a mid-bob offset.
            if(rowTween != null && rowTween.IsActive()) {
                rowTween.Rewind();
                rowTween.Kill();
            }
            rowTween = rowContainer.DOLocalMoveY(
                rowContainer.localPosition.y - trainYDistance,
                .3f, true)
                .SetLoops(-1);

            // Jumps the new tween to the train's current elapsed time, so both bob in phase.
            rowTween.Goto(trainTween.position, true);
        } else {
            // Night, an inactive train, a missing row container or no train tween yet: the row bob
            // stops.
            if(rowTween != null) {
                rowTween.Kill();
            }
        }
    }

    void UpdateReversedStatus()
    {
        if (xReversed){
            foreach(Tween tween in xTweens)
            {
                float lastPosition = tween.fullPosition;
                tween.PlayBackwards();
                // Whole cycles don't change phase, so pushing the position 100000 cycles ahead
                // gives backward playback that many cycles before it can reach zero; for example,
                // duration 0.3 and position 0.1 becomes 30000.1.
                tween.fullPosition = lastPosition + (tween.Duration(false) * 100000f);
            }

            foreach(Tween tween in linkTweens)
            {
                float lastPosition = tween.fullPosition;
                tween.PlayBackwards();
                tween.fullPosition = lastPosition + (tween.Duration(false) * 100000f);
            }

            if(tumbleweedTween != null)
            {
                // The tumbleweed's single run just changes direction in place; a backward run that
                // ends at its start is handled by OnRewind.
                float lastPosition = tumbleweedTween.fullPosition;
                tumbleweedTween.PlayBackwards();
            }
        } else {
            foreach(Tween tween in xTweens)
            {
                float lastPosition = tween.fullPosition;
                tween.PlayForward();
                // Modulo folds the inflated position back into the first cycle with the same
                // phase; for example, 30000.1 % 0.3 gives about 0.1.
                tween.fullPosition = lastPosition % tween.Duration(false);
            }

            foreach(Tween tween in linkTweens)
            {
                float lastPosition = tween.fullPosition;
                tween.PlayForward();
                tween.fullPosition = lastPosition % tween.Duration(false);
            }

            if(tumbleweedTween != null)
            {
                float lastPosition = tumbleweedTween.fullPosition;
                tumbleweedTween.PlayForward();
            }
        }
    }
}
