/*
 * Drives the visuals of a baseball-themed environment, which switches between a ward scene and a
 * stadium. It also runs the stadium's seven-segment scoreboard. For each bar, PrepareBaseballs
 * creates one hidden ball per hittable oneshot beat and schedules its pitch through ThrowBaseball.
 * HitBaseball then swaps that beat's pitch sequence for a hit flight, and DestroyBaseball clears
 * both dictionaries when a flight ends. Hit results feed UpdateScoreboard, which changes the
 * score, run and ball/strike/out counters. Those counters are drawn through SetScoreboardLights*,
 * which do nothing unless usingLights is on; while glitchyLights is on, a looping tween overwrites
 * the display instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System;

public class RDAthleteWard : RDEnvironment
{
    [Header("Baseball Components")]
    public Perspective2DRoom perspective2DRoom;
    public GameObject baseballPrefab;
    public GameObject specialBaseballPrefab;
    public Transform baseballStartMarker;
    public Transform baseballEndMarker;
    public Transform baseballScreenMarker;
    public Transform baseballHolder;
    /// <summary>
    /// Bounds in degrees for Field-trajectory hits, set by SetBaseballAngleRange; random picks and
    /// subdivision lerps both stay inside them.
    /// </summary>
    float baseballAngleMin;
    float baseballAngleMax;
    /// <summary>
    /// The last Field angle used, so the next random hit can be pushed away from it.
    /// </summary>
    float prevBaseballAngle;
    BaseballTrajectoryType baseballTrajectory;
    /// <summary>
    /// Live balls keyed by their beat. An entry is added as soon as the ball is created in
    /// PrepareBaseballs and removed only by DestroyBaseball.
    /// </summary>
    Dictionary<Beat, Transform> baseballDict = new Dictionary<Beat, Transform>();
    /// <summary>
    /// The tween currently moving each beat's ball: first the pitch, then the hit flight if one
    /// replaces it. Entries are added when the pitch starts and are not removed.
    /// </summary>
    Dictionary<Beat, Sequence> sequenceDict = new Dictionary<Beat, Sequence>();

    [Header("Components")]
    public GameObject physioWardContainer;
    public GameObject stadiumContainer;
    public GameObject stadiumDayContainer;
    public GameObject stadiumStormContainer;
    public RDEnvironment stadiumEnvironment;
    public tk2dSpriteAnimator grass;
    public tk2dSpriteAnimator bird;
    public tk2dSpriteAnimator scoreboard;
    public tk2dSpriteAnimator stormClouds;
    public tk2dSpriteAnimator lightning;
    public tk2dSpriteAnimator team;
    public BaseballRainSpawner rain;
    public Color stormTint;
    public tk2dSprite physioBg;
    public tk2dSprite physioFg;
    public tk2dSprite physioEdega;
    public tk2dSprite[] physioLightingSprites;
    /// <summary>
    /// Each lighting sprite's starting alpha, captured in Awake, so that TweenPhysioLightingAlpha
    /// scales relative to these rather than compounding.
    /// </summary>
    float[] physioLightingAlphas;
    public GameObject physioTheathreFg;
    public GameObject physioTheatreFgDark;

    [Header("Scoreboard Components")]
    public SevSegLight[] homeLights;
    public SevSegLight[] guestLights;
    public GameObject[] otherLights;
    public GameObject[] lightContainers;
    bool _trackingScore;
    bool _usingLights;
    bool _glitchyLights;
    /// <summary>
    /// One blink tween per counter: index 0 is balls, 1 is strikes and 2 is outs, matching the
    /// valMode values in UpdateScoreboardToCurrentValue.
    /// </summary>
    Tween[] lightBlinkingTweens = new Tween[3];
    const float blinkDur = 0.2f;
    const int blinkLoopCount = 3;
    const float glitchDur = .3846f;
    /// <summary>
    /// Digit positions in homeLights and guestLights: 0 to 8 are innings, two digits from 9 hold
    /// runs, two digits from 11 hold hits and 13 is the highest index accepted.
    /// </summary>
    [NonSerialized] public const int LAST_INNING_LIGHT_INDEX = 8;
    [NonSerialized] public const int RUN_LIGHTS_INDEX = 9;
    [NonSerialized] public const int HIT_LIGHTS_INDEX = 11;
    [NonSerialized] public const int ERR_LIGHT_INDEX = 13;
    int currentHomeScore;
    int currentHomeRuns;
    int currentGuestScore;
    int currentGuestRuns;
    int currentInningIndex;
    int ballCount;
    int strikeCount;
    int outCount;

    Tween glitchTween;

    public enum Winner
    {
        Home,
        Guest,
        Tie
    }

    public void HitBaseball(HitType hittype, Beat beat)
    {
        // Only perfect hits send the ball away; any other result leaves the pitch sequence running
        // to its own bounce, fade and destroy.
        if (hittype != HitType.Perfect)
        {
            return;
        }
        // Grass and bird react to every perfect hit, even when the beat has no ball of its own.
        AnimateGrass();
        AnimateBird();

        Transform ball;

        // If beat is not in the dictionary, it's probably a pitch. Return...
        if (!baseballDict.TryGetValue(beat, out ball))
        {
            return;
        }

        BeatOneshot oneshot = beat as BeatOneshot;

        ball.GetComponent<SpeedTrail>().enabled = true;
        Perspective2DSprite ball3D = ball.GetComponent<Perspective2DSprite>();
        // The character's position relative to the room, shifted by a fixed offset, becomes the
        // launch point projected into the room.
        Vector2 characterPosition = (Vector2) beat.row.ent.character.transform.position - (Vector2) perspective2DRoom.transform.position;
        characterPosition += new Vector2(13f, -4f);
        Vector3 ballStart = perspective2DRoom.GetProjectedPosition(ball3D, characterPosition, Vector3.one);
        Vector3 ballTarget;
        float rotationTarget = 0;
        // Flight time is 0.5 s divided by playback speed and multiplied by visual speed; for
        // example, at speed 2 and visual speed 1 it is 0.25 s. Screen hits replace it with one
        // beat.
        float hitDuration = 0.5f / RDTime.speed * game.visualSpeed;
        TweenCallback tweenCallback = () => DestroyBaseball(beat);

        switch (baseballTrajectory)
        {
            case BaseballTrajectoryType.Screen:
                ballTarget = perspective2DRoom.GetProjectedPosition(ball3D, baseballScreenMarker.localPosition, baseballScreenMarker.localScale);
                rotationTarget = -300;
                // The delegate is appended with +=, so DestroyBaseball runs first and the tagged
                // level events run after it.
                tweenCallback += () => game.currentLevel.RunEventsWithTag("hitScreen");
                hitDuration = conductor.crotchet;
                break;
            case BaseballTrajectoryType.Foul:
                // Foul balls land at the end marker, jittered by up to ±20 on Y and ±10 on Z.
                Vector3 randomOffset = new Vector3(0,UnityEngine.Random.Range(-20f, 20f), UnityEngine.Random.Range(-10f, 10f));
                ballTarget = perspective2DRoom.GetProjectedPosition(ball3D, baseballEndMarker.localPosition, baseballEndMarker.localScale) + randomOffset;
                rotationTarget = -360 * 8;
                break;
            default:
                float angle = 0;
                if (oneshot.subdivCount >= 3)
                {
                    // Beat is a subdiv, time ball according to subdiv progress
                    float subdivProgress = (oneshot.subdivIndex + 1f) / oneshot.subdivCount;
                    angle = Mathf.Lerp(baseballAngleMin, baseballAngleMax, subdivProgress);
                }
                else
                {
                    float angleRange = (baseballAngleMax - baseballAngleMin);
                    // A random angle is re-rolled until it differs from the previous hit by at
                    // least a third of the range. With a range of 0 to 90 that gap is 29.7°, so
                    // consecutive hits spread out.
                    float angleOffset = 0.33f * angleRange;
                    float nextAngle;
                    do
                    {
                        nextAngle = UnityEngine.Random.Range(baseballAngleMin, baseballAngleMax);
                    } while (Mathf.Abs(nextAngle - prevBaseballAngle) < angleOffset);
                    angle = nextAngle;
                }

                // The angle is offset by 140° and turned into a direction on a horizontal circle
                // of radius 352 around the launch point, raised by 100.
                float targetRadian = (angle + 140) * Mathf.Deg2Rad;

                ballTarget = new Vector3
                    (
                        Mathf.Sin(targetRadian) * 352f,
                        100,
                        Mathf.Cos(targetRadian) * 352f
                    ) + ballStart;
                rotationTarget = -360 * 8;
                prevBaseballAngle = angle;
                break;
        }

        ball3D.position = ballStart;
        // The pitch sequence is killed first, so its own OnComplete destroy cannot fire and its
        // movement does not fight the hit tween.
        sequenceDict[beat].Kill();

        Sequence s = DOTween.Sequence()
                            .Append
                            (
                                ball3D.DOMove(ballTarget, hitDuration)
                                    .SetEase(Ease.Linear)
                            )
                            .Join
                            (
                                ball.DORotate
                                        (
                                            Vector3.forward * rotationTarget,
                                            hitDuration,
                                            RotateMode.LocalAxisAdd
                                        )
                                        .SetEase(Ease.Linear)
                            )
                            .OnComplete(tweenCallback);
        // The hit sequence replaces the pitch under the same beat key, so a later SetStorm or hit
        // finds the current tween.
        sequenceDict[beat] = s;
    }


    public void PrepareBaseballs(int bar)
    {
        // Scans every beat in the game and prepares balls only for hittable oneshots in the
        // requested bar.
        foreach (Beat beat in game.beats)
        {
            if (beat is BeatOneshot)
            {
                BeatOneshot oneshot = beat as BeatOneshot;
                if (oneshot.bar == bar && !oneshot.unhittable)
                {
                    // The ball is created now but kept inactive until its scheduled pitch time.
                    Transform ball = Instantiate(baseballPrefab, baseballHolder).transform;

                    Perspective2DSprite ball3D = ball.GetComponent<Perspective2DSprite>();
                    ball.name = "Baseball";
                    ball.gameObject.SetActive(false);
                    float entityFlip = 390;
                    float offset = 65;
                    // Flight length is (390 + 65) / 1000 = 0.455 s before speed scaling. The pitch
                    // is scheduled 0.39 s / speed before the beat's chak time, so the ball arrives
                    // just after that moment.
                    float dur = (entityFlip + offset) / 1000f;
                    scrExecuteOnCertainTime.Add(() => {
                        ball.gameObject.SetActive(true);
                        Sequence s = ThrowBaseball(ball3D, beat.row.ent, dur)
                            .OnComplete(() => DestroyBaseball(oneshot));
                        // Dictionary.Add throws on a duplicate key, so a beat must not be thrown
                        // or prepared twice.
                        sequenceDict.Add(beat, s);
                    }, oneshot.chakTimeAbs - ((entityFlip / 1000f) / (RDTime.speed)));
                    baseballDict.Add(beat, ball);
                }
            }
        }
    }

    public Sequence ThrowBaseball(Perspective2DSprite ball3D, RowEntity targetCharacter, float duration)
    {
        // Only the first arc is scaled by playback and visual speed; the trailing 0.25 s bounce
        // and 0.5 s fade use fixed times.
        duration = duration / RDTime.speed * game.visualSpeed;

        Transform ball = ball3D.transform;
        float height = 40;
        float rollAmount = 360 * 5;

        Vector3 ballStart = perspective2DRoom.GetProjectedPosition(ball3D,
            baseballStartMarker.localPosition, baseballStartMarker.localScale);
        // A random start roll plus a fixed five full turns during the flight keep balls from
        // looking identical.
        Vector3 ballRotationStart = Vector3.forward * UnityEngine.Random.Range(0f, 360f);

        Vector3 rotateVariance = new Vector3(
            UnityEngine.Random.Range(-2.0f, 2.0f), 0, UnityEngine.Random.Range(-2.0f, 2.0f));

        Vector3 ballRotationEnd = Vector3.forward * rollAmount;

        ball3D.position = ballStart;
        ball.eulerAngles = ballRotationStart;

        float targetYOffset;
        // Athlete characters get a lower target offset of −16 instead of −13.
        switch (targetCharacter.character.character)
        {
            case Character.Athlete:
            case Character.AthleteAlt:
                targetYOffset = -16;
                break;
            default:
                targetYOffset = -13;
                break;
        }
        Vector2 characterPosition = (Vector2) targetCharacter.character.transform.position - (Vector2) perspective2DRoom.transform.position;
        characterPosition += new Vector2(17f, targetYOffset);
        Vector3 ballTarget = perspective2DRoom.GetProjectedPosition(ball3D, characterPosition, Vector2.one) + rotateVariance;

        // The pitch arcs 40 units high to the character and makes a small 4-unit bounce offset by
        // (−8, 0, 20). It then fades to transparent, and the caller attaches the destroy step.
        return DOTween.Sequence()
                    .Append
                    (
                        ball3D.DOJump(ballTarget, height, 1, duration)
                            .SetEase(Ease.Linear)
                            .Join
                                (
                                    ball.DORotate
                                        (
                                            ballRotationEnd,
                                            duration,
                                            RotateMode.LocalAxisAdd
                                        )
                                        .SetEase(Ease.Linear)
                                )
                    )
                    .Append
                    (
                        ball3D.DOJump(ballTarget + new Vector3(-8, 0, 20), 4, 1, 0.25f)
                            .SetEase(Ease.OutBounce)
                    )
                    .Append
                    (
                        ball.GetComponent<tk2dSprite>().DOFade(0, 0.5f).SetEase(Ease.Linear)
                    );
    }

    public void SetBaseballAngleRange(float minAngle, float maxAngle)
    {
        this.baseballAngleMin = minAngle;
        this.baseballAngleMax = maxAngle;
    }

    public void SetBaseballTrajectory(string trajectoryString)
    {
        // Matching is case-sensitive. On an unrecognised string, TryParse writes the enum's
        // default value, so the trajectory becomes Field.
        Enum.TryParse(trajectoryString, false, out baseballTrajectory);
    }

    private void DestroyBaseball(Beat beat)
    {
        // Called from both pitch and hit completions; the beat must still be in baseballDict, or
        // the indexer throws.
        Destroy(baseballDict[beat].gameObject);
        baseballDict.Remove(beat);
    }

    /// <summary>
    /// Plays a one-off ball outside the beat system. It moves and spins independently and is
    /// destroyed when the jump completes.
    /// </summary>
    public void CustomBaseball(
        Vector3 startPos, Vector3 endPos, float height, float rotation, float baseballAlpha, float duration, string easeString)
    {
        Transform ball = Instantiate(baseballPrefab, baseballHolder).transform;
        Perspective2DSprite ball3D = ball.GetComponent<Perspective2DSprite>();
        ball.name = "Custom Baseball";
        ball.gameObject.SetActive(true);
        // An unrecognised ease name leaves the default Ease value.
        Enum.TryParse(easeString, out Ease ease);
        ball3D.sprite.color = ball3D.sprite.color.WithAlpha(baseballAlpha);
        ball3D.position = startPos;
        ball3D.DOJump(endPos, height, 1, duration).SetEase(ease)
            .OnComplete(() => Destroy(ball.gameObject));
        ball.eulerAngles = Vector3.forward * UnityEngine.Random.Range(0f, 360f);
        ball.DORotate
        (
            Vector3.forward * rotation,
            duration,
            RotateMode.LocalAxisAdd
        );
    }

    void Awake()
    {
        // A disabled component skips capturing the baseline alphas.
        if (!enabled)
        {
            return;
        }
        int len = physioLightingSprites.Length;
        physioLightingAlphas = new float[len];
        for (int i = 0; i < len; i++)
        {
            physioLightingAlphas[i] = physioLightingSprites[i].color.a;
        }
    }

    public void TweenPhysioLightingAlpha(float alpha, float dur)
    {
        for (int i = 0; i < physioLightingSprites.Length; i++)
        {
            tk2dSprite sprite = physioLightingSprites[i];
            // The target alpha is the baseline times the factor; for example, baseline 0.8 with
            // alpha 0.5 gives 0.4.
            float a = physioLightingAlphas[i] * alpha;
            // Running fades are killed first, so an earlier tween cannot override the new target.
            sprite.DOKill();
            // A duration of zero sets the alpha immediately instead of starting a tween.
            if (dur != 0)
            {
                sprite.DOFade(a, dur);
            }
            else
            {
                sprite.color = sprite.color.WithAlpha(a);
            }
        }
    }

    public void SetStadium(bool stadium)
    {
        physioWardContainer.SetActive(!stadium);
        stadiumContainer.SetActive(stadium);
        // One scene's ambiences start while the other's stop with a 1 s fade, depending on which
        // container is now active.
        if (stadium)
        {
            stadiumEnvironment.StartAmbiences(blinkDur);
            StopAmbiences(1f);
        }
        else
        {
            stadiumEnvironment.StopAmbiences(1f);
            StartAmbiences(blinkDur);
        }
    }

    public void SetScoreboard(int stage)
    {
        scoreboard.SetFrame(stage);
    }

    public void AnimateGrass()
    {
        grass.PlayFrom(0);
    }

    public void AnimateBird()
    {
        bird.PlayFrom(0);
    }

    public void AnimateLightning(bool showTeam)
    {
        lightning.PlayFrom(0);
        if (showTeam)
        {
            team.PlayFrom(0);
        }
    }

    public void SetTeamStare(bool stare)
    {
        // Staring freezes the team on frame 10 and hides clouds, lightning and scoreboard;
        // otherwise the team resets to frame 0.
        team.SetFrame(stare ? 10 : 0);
        if (stare)
        {
            team.Pause();
        }
        stormClouds.gameObject.SetActive(!stare);
        lightning.gameObject.SetActive(!stare);
        scoreboard.gameObject.SetActive(!stare);
    }

    public void AnimateClouds()
    {
        stormClouds.PlayFrom(0);
    }

    public void SetRain(float baseballsPerSecond)
    {
        rain.ballsPerSecond = baseballsPerSecond;
    }

    public void KillRain()
    {
        rain.Kill();
    }

    public void SetNightMode(bool night)
    {
        Color day = Color.white;
        // The dimmer colour is used when night is true, and white otherwise.
        Color dayBright = new Color(0.392f, 0.392f, 0.51f, 1f);
        Color nightColor = night ? dayBright : day;

        physioFg.color = nightColor;
        physioBg.color = nightColor;
        physioTheathreFg.SetActive(!night);
        physioTheatreFgDark.SetActive(night);
    }

    public void SetStorm(bool storm, bool animate, bool preStorm = false)
    {
        bool _storm = storm;
        stadiumDayContainer.SetActive(!_storm);
        stadiumStormContainer.SetActive(_storm);
        // A real storm either plays the cloud animation or jumps straight to its last frame. The
        // pre-storm state instead resets the clouds to their first frame.
        if (!preStorm && _storm)
        {
            if (animate)
            {
                AnimateClouds();
            }
            else
            {
                int clip = stormClouds.DefaultClip.frames.Length - 1;
                stormClouds.PlayFromFrame(clip);
            }
        }
        if (preStorm)
        {
            stormClouds.StopAndResetFrame();
        }
        Color tint = (_storm) ? stormTint : Color.white;
        
        // Set shadow for standard baseballs
        baseballShadowColor(baseballPrefab, tint, _storm, shadowOnly : true);

        // Set color and shadow for rain
        baseballShadowColor(rain.baseballPrefab, tint, _storm ,shadowOnly : false);

        // Set shadow for baseballs in play
        foreach (Transform ba in baseballDict.Values)
        {
            baseballShadowColor(ba.gameObject, tint, _storm, shadowOnly : true);
        }
        
        // Change color and shadow for all rain in scene
        foreach (GameObject ba in rain.objList)
        {
            baseballShadowColor(ba.gameObject, tint, _storm, shadowOnly : false);
        }
    }


    /// <summary>
    /// With shadowOnly, the sprite colour is left alone; otherwise the tint is applied while
    /// keeping the current alpha. Shadows are rendered only outside a storm.
    /// </summary>
    private static void baseballShadowColor(GameObject obj, Color tint, bool _storm, bool shadowOnly = false)
    {
        tk2dSprite baseball = obj.GetComponent<tk2dSprite>();
        if(!shadowOnly)
        {
            baseball.color = tint.WithAlpha(baseball.color.a);
        }
        baseball.GetComponent<Perspective2DSprite>().renderShadow = _storm ? false : true;
    }

    public void ToggleEdega(bool visible, float fadeDuration = 0f)
    {
        physioEdega.gameObject.SetActive(visible);
        // The object is activated or deactivated at once, and the alpha then tweens to fully
        // opaque or fully transparent over fadeDuration.
        int a = visible ? 1 : 0;
        physioEdega.DOFade(a, fadeDuration).Done();
    }

    // Scoreboard Public Methods

    public bool trackingScore
    {
        get => _trackingScore;
        // Turning tracking on also turns the lights on and blanks them the first time, before
        // writing the current hit score.
        set
        {
            _trackingScore = value;
            if (value && !usingLights)
            {
                usingLights = true;
                ClearAllLights();
            }
            UpdateScoreboardToCurrentScore();
        }
    }

    public bool usingLights
    {
        get => _usingLights;
        // Toggles every light container together; all scoreboard write methods check this flag and
        // do nothing while it is false.
        set
        {
            _usingLights = value;
            foreach (GameObject obj in lightContainers)
            {
                obj.SetActive(_usingLights);
            }
        }
    }

    public bool glitchyLights
    {
        get => _glitchyLights;
        set
        {
            _glitchyLights = value;
            // Any earlier glitch loop is stopped before a new one starts. Turning the flag off
            // leaves whatever random pattern was last shown.
            glitchTween?.Kill();
            if (value)
            {
                if (!usingLights)
                {
                    usingLights = true;
                }

                // Randomises every light each 0.3846 s, looping forever until killed.
                glitchTween = DOTween.Sequence()
                    .AppendCallback(() => RandomizeLights())
                    .AppendInterval(glitchDur)
                    .SetLoops(-1);
            }
        }
    }


    public void UpdateScoreboard(HitType hitType, Beat beat, bool home)
    {
        // Perfect counts as a hit, JustMiss as a strike and BigMiss as a ball; other hit types
        // change nothing.
        if (hitType == HitType.Perfect)
        {
            AddScore(home);
        }
        else if (hitType == HitType.JustMiss)
        {
            AddStrike();
        }
        else if (hitType == HitType.BigMiss)
        {
            AddBall();
        }
    }

    public void AddScore(bool home)
    {
        if (home)
        {
            currentHomeScore++;
        }
        else
        {
            currentGuestScore++;
        }

        // if glitching, let glitch tween handle displaying the data
        if (!glitchyLights)
        {
            UpdateScoreboardToCurrentScore();
        }
    }

    public void AddRun(bool home)
    {
        if (home)
        {
            currentHomeRuns++;
        }
        else
        {
            currentGuestRuns++;
        }

        // if glitching, let glitch tween handle displaying the data
        if (!glitchyLights)
        {
            UpdateScoreboardToCurrentRuns();
        }
    }

    public void AddBall()
    {
        ballCount++;
        if (!glitchyLights)
        {
            UpdateScoreboardToCurrentValue(0);
        }
    }

    public void AddStrike()
    {
        strikeCount++;
        if (!glitchyLights)
        {
            UpdateScoreboardToCurrentValue(1);
        }
    }

    public void AddOut()
    {
        outCount++;
        if (!glitchyLights)
        {
            UpdateScoreboardToCurrentValue(2);
        }
    }

    /// <summary>
    /// Hits are shown modulo 100, padded to two digits from index 11; for example, 123 is shown as
    /// "23" and 5 as "05". Guest hits are drawn only in two-player mode.
    /// </summary>
    void UpdateScoreboardToCurrentScore()
    {
        int score = currentHomeScore % 100;
        string str = score.ToString("D2");
        SetScoreboardLightsWithString(true, str, HIT_LIGHTS_INDEX);
        if (GC.twoPlayerMode)
        {
            int score2 = currentGuestScore % 100;
            string str2 = score2.ToString("D2");
            SetScoreboardLightsWithString(false, str2, HIT_LIGHTS_INDEX);
        }
    }

    void UpdateScoreboardToCurrentRuns()
    {
        if (!GC.twoPlayerMode)
        {
            return;
        }

        int runs = currentHomeRuns % 100;
        int runs2 = currentGuestRuns % 100;

        SetScoreboardLightsWithString(true, runs.ToString("D2"), RUN_LIGHTS_INDEX);
        SetScoreboardLightsWithString(false, runs2.ToString("D2"), RUN_LIGHTS_INDEX);
    }

    void UpdateScoreboardToCurrentValue(int valMode)
    {
        // valMode selects the counter: 0 is balls with max 4, 1 is strikes with max 3, and 2 is
        // outs with max 3.
        Tween tween = lightBlinkingTweens[valMode];
        LightMethod targetMethod =
            valMode == 2 ? SetOutLight :
            valMode == 1 ? SetStrikeLight :
            valMode == 0 ? SetBallLight :
            (LightMethod) SetOutLight;
        AllLightMethod targetAllLightMethod =
            valMode == 2 ? SetAllOutLights :
            valMode == 1 ? SetAllStrikeLights :
            valMode == 0 ? SetAllBallLights :
            (AllLightMethod) SetAllOutLights;
        int count = valMode == 2 ? outCount :
            valMode == 1 ? strikeCount :
            valMode == 0 ? ballCount :
            outCount;
        int max = valMode == 0 ? 4 : 3;

        // Example: a strike count of 2 gives index 2, which lights strike lamps 0 and 1. A count
        // of 3 gives index 0 with count > 0, so both lamps blink three times and an out is added.
        int index = count % max;
        // The counters are never reset. The cycle repeats through the modulo, so 4 strikes shows
        // one lamp again.
        if (index == 0 && count > 0)
        {
            // Start blinking lights
            tween = DOTween.Sequence()
                .AppendCallback(() => targetAllLightMethod(true))
                .AppendInterval(RDAthleteWard.blinkDur)
                .AppendCallback(() => targetAllLightMethod(false))
                .AppendInterval(RDAthleteWard.blinkDur)
                .SetLoops(blinkLoopCount);
            lightBlinkingTweens[valMode] = tween;
            if (valMode == 1)
            {
                // A third strike adds an out, which runs this method again with valMode 2.
                AddOut();
            }
        }
        else
        {
            // Kill blinking
            if (tween != null)
            {
                tween.Kill();
            }

            // Only light lights in range [0, index)
            for (int i = 0; i < max - 1; i++)
            {
                targetMethod(i, i < index);
            }
        }
    }

    public void SetScoreboardLightWithChar(bool home, int index, char value)
    {
        // Indexes outside 0 to 13 are ignored.
        if (!usingLights || index < 0 || index > ERR_LIGHT_INDEX)
        {
            return;
        }
        SevSegLight[] lights = home ? homeLights : guestLights;
        lights[index].SetLightWithChar(value);
    }

    public void SetScoreboardLightWithInt(bool home, int index, int value)
    {
        if (!usingLights || value < 0 || value >= 8)
        {
            return;
        }
        // Only single digits pass the check above, so the first character of the number is the
        // whole digit.
        SetScoreboardLightWithChar(home, index, value.ToString()[0]);
    }

    public void SetScoreboardLightsWithString(bool home, string value, int startIndex = 0, bool eraseLightsToRight = true)
    {
        if (!usingLights)
        {
            return;
        }
        SevSegLight[] lights = home ? homeLights : guestLights;
        // With eraseLightsToRight, every light from startIndex to the end is written, and
        // positions past the string are cleared. Otherwise the loop stops at the string length.
        int toIndex = eraseLightsToRight ? lights.Length : Math.Min(value.Length, lights.Length);
        for (int i = startIndex; i < toIndex; i++)
        {
            int stringIndex = i - startIndex;
            if (stringIndex < value.Length)
            {
                lights[i].SetLightWithChar(value[stringIndex]);
            }
            else
            {
                lights[i].ClearLight();
            }
        }
    }

    public void SetBallLight(int index, bool on)
    {
        if (!usingLights || index < 0 || index > 2)
        {
            return;
        }
        // otherLights is laid out as balls at 0 to 2, strikes at 3 to 4 and outs at 5 to 6.
        otherLights[index].SetActive(on);
    }

    public void SetAllBallLights(bool on)
    {
        if (!usingLights)
        {
            return;
        }
        for (int i = 0; i < 3; i++)
        {
            otherLights[i].SetActive(on);
        }
    }

    public void SetStrikeLight(int index, bool on)
    {
        if (!usingLights || index < 0 || index > 1)
        {
            return;
        }
        otherLights[3 + index].SetActive(on);
    }

    public void SetAllStrikeLights(bool on)
    {
        if (!usingLights)
        {
            return;
        }
        for (int i = 0; i < 2; i++)
        {
            otherLights[3 + i].SetActive(on);
        }
    }

    public void SetOutLight(int index, bool on)
    {
        if (!usingLights || index < 0 || index > 1)
        {
            return;
        }
        otherLights[5 + index].SetActive(on);
    }

    public void SetAllOutLights(bool on)
    {
        if (!usingLights)
        {
            return;
        }
        for (int i = 0; i < 2; i++)
        {
            otherLights[5 + i].SetActive(on);
        }
    }

    public void AdvanceScoreboardInning()
    {
        // Innings are only scored in two-player mode.
        if (!GC.twoPlayerMode)
        {
            return;
        }
        Winner winner;
        // The side with more hits that inning gains a run, and both sides gain one on a tie. For
        // example, home 5 and guest 3 gives home a run and inning digits home 1 and guest 0. Hits
        // then reset to zero.
        if (currentHomeScore > currentGuestScore)
        {
            winner = Winner.Home;
            AddRun(true);
        }
        else if (currentHomeScore < currentGuestScore)
        {
            winner = Winner.Guest;
            AddRun(false);
        }
        else
        {
            winner = Winner.Tie;
            AddRun(true);
            AddRun(false);
        }
        SetInningLights(winner);
        currentHomeScore = 0;
        currentGuestScore = 0;
        UpdateScoreboardToCurrentScore();
    }

    public void SetInningLights(Winner winner)
    {
        SetScoreboardLightWithInt(true, currentInningIndex, winner == Winner.Guest ? 0 : 1);
        SetScoreboardLightWithInt(false, currentInningIndex, winner == Winner.Home ? 0 : 1);
        currentInningIndex++;
        // The inning position wraps after index 8 back to 0, reusing the nine inning digits.
        if (currentInningIndex > LAST_INNING_LIGHT_INDEX)
        {
            currentInningIndex -= 9;
        }
    }

    public void RandomizeLights()
    {
        if (!usingLights)
        {
            return;
        }
        foreach (SevSegLight l in homeLights.Concat(guestLights))
        {
            // Each seven-segment light gets a random pattern value from 0 to 127.
            l.SetLight(UnityEngine.Random.Range(0, 128));
        }

        // otherLights - randomize bits
        int val = UnityEngine.Random.Range(0, 128);
        for (int i = 0; i < otherLights.Length; i++)
        {
            // Each lamp follows one bit of a 7-bit random number, so lamps past index 6 always end
            // up off.
            otherLights[i].SetActive(((val >> i) & 1) != 0);
        }
    }

    public void ClearScoreboardLights(bool home)
    {
        if (!usingLights)
        {
            return;
        }
        SevSegLight[] lights = home ? homeLights : guestLights;
        foreach (SevSegLight l in lights)
        {
            l.ClearLight();
        }
    }

    public void ClearAllLights()
    {
        // Clears both digit rows and every indicator lamp. The digit rows are skipped while
        // usingLights is off, but the lamps are always switched off.
        ClearScoreboardLights(true);
        ClearScoreboardLights(false);
        foreach (GameObject o in otherLights)
        {
            o.gameObject.SetActive(false);
        }
    }

    private delegate void AllLightMethod(bool on);
    private delegate void LightMethod(int index, bool on);

    private enum BaseballTrajectoryType
    {
        Field,
        Screen,
        Foul
    }
}
