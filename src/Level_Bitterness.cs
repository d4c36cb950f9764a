/*
 * Drives a boss level spread over four rooms set 3000 units apart in x, with public methods that
 * change the wards, lights, coffee-shop customers, icon particles and background alpha. The ward
 * and shop components are fetched from the rooms on first use and cached. Bar 1 of preactions
 * splits the hospital layers, allocates the broken-light flags and sets the miss limit.
 * StartBrokenLights depends on that allocation. Failing schedules a timed game-over sequence with
 * DOTween delayed calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RDLevelEditor;
using RDTools;
using UnityEngine;

public class Level_Bitterness : LevelBase {
    private RDHoodieBoyWard _coleWard;
    /// <summary>
    /// Fetched from room 0's ward object on first use and then cached. Unity's null check also
    /// treats a destroyed component as null, so the getter fetches it again in that case. The other
    /// three getters work the same way.
    /// </summary>
    private RDHoodieBoyWard coleWard {
        get {
            if (_coleWard == null) {
                _coleWard = room0.coleWard.GetComponent<RDHoodieBoyWard>();
            }
            return _coleWard;
        }
    }

    private RDCoffeeShop _coffeeShop;
    private RDCoffeeShop coffeeShop {
        get {
            if (_coffeeShop == null) {
                _coffeeShop = room1.coffeeShop.GetComponent<RDCoffeeShop>();
            }
            return _coffeeShop;
        }
    }
    
    private RDMainWard _frontHospital;
    private RDMainWard frontHospital {
        get {
            if (_frontHospital == null) {
                _frontHospital = room2.hospitalWard.GetComponent<RDMainWard>();
            }
            return _frontHospital;
        }
    }
    
    private RDMainWard _backHospital;
    private RDMainWard backHospital {
        get {
            if (_backHospital == null) {
                _backHospital = room3.hospitalWard.GetComponent<RDMainWard>();
            }
            return _backHospital;
        }
    }

    private RDBossStageText bossText;

    /// <summary>
    /// Seconds until the next broken light. It starts at 0, so the first light fires on the first
    /// frame after StartBrokenLights.
    /// </summary>
    private float brokenLightTimer;
    /// <summary>
    /// One flag per ward light, true while that light's flicker sequence runs. It is allocated at
    /// bar 1 in preactions.
    /// </summary>
    private bool[] brokenLightsInUse;
    private int lightsNumber => coleWard.lights.Length;
    private scrExecuteOnUpdate brokenLightUpdate;
    
    private scrBitternessParticles iconParticles;

    /// <summary>
    /// -1 means the original sorting order has not been saved yet. MoveNicoleLayer saves it on its
    /// first call.
    /// </summary>
    private int nicoleSortOrder = -1;
    
    private List<tk2dSprite> bgSprites = new List<tk2dSprite>();
    private Tween bgAlphaTween;
    /// <summary>
    /// Setting the value stores it and pushes it to every active sprite in bgSprites. Inactive
    /// sprites keep whatever alpha they already had.
    /// </summary>
    private float bgAlpha {
        get => _bgAlpha;
        set {
            _bgAlpha = value;
            foreach (var sprite in bgSprites) {
                if (sprite.gameObject.activeSelf) {
                    sprite.color = sprite.color.WithAlpha(value);
                }
            }
        }
    }
    private float _bgAlpha = 1f;

    public Level_Bitterness(RDLevelEditor.RDLevelData data) : base(data) {
    }

    public override void Init() {
        checkpointBarsDesc = new[] { 97 };
        game.barToSkipToOnSlash = 90;
        game.hpController.gameObject.SetActive(false);
    }

    public override bool FailLevel(RowEntity ent) {
        Persistence.SetLevelRank(game.levelIdentifier, Rank.NF);
        // A row ID of 4 uses the character of row 0, and 5 uses the character of row 2. Any other
        // row uses its own character for the game-over animation.
        var mainCharacter = (
            ent.rowID switch {
                4 => game.rows[0].ent,
                5 => game.rows[2].ent,
                _ => ent
            }
        ).character;
        failedLevel = true;
        RDClass.Vfx.KillFlashTextUIAnimations();
        scrExecuteOnPeriodicBeat.Clear();
        // All running tweens are killed before the delayed calls below are created, so those calls
        // are not caught by it.
        DG.Tweening.DOTween.KillAll(false);
        mainCharacter.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.Time;
        // After failing: the heart cracks and the gameover expression plays at 2 s, the spotlight
        // at 3 s, and the restart text and game-over dialogue at 5 s.
        DOVirtual.DelayedCall(2f, () => {
            ent.heart.DoFinalCrack();
            ent.heart.transform.Rotate2D(0f);
            mainCharacter.PlayExpression("gameover");
        });
        DOVirtual.DelayedCall(3f, () => {
            RDClass.Vfx.SpotlightFocusFromCenter(
                mainCharacter.transform.position.x, 0.5f, true,
                RDUtils.GetMixerGroup("FeedbackSoundsParent")
            );
        });
        DOVirtual.DelayedCall(5f, () => {
            game.statusText.Show("status.bossFailRestart");
            var bitternessBarInfo = new GameOverBarInfo(-1, new[] { 1, 1, 1, 1, 1, 1, 1 });
            var hoodieBoyBarInfo = new List<GameOverBarInfo> {
                new GameOverBarInfo(97, new[] { 1, 1, 1, 1, 1, 1 }),
            };
            PlayGameOverDialogue(hoodieBoyBarInfo, bitternessBarInfo);
        });
        // The tagged FailLevel events run right away, before any of the delayed calls above.
        RunEventsWithTag("FailLevel");
        return true;
    }

    public override IEnumerator LoadBigAssets() {
        iconParticles = LoadLevelAsset("RDHoodieBoyWard/Bitterness/BitternessParticles").GetComponent<scrBitternessParticles>();
        // Both rain systems sit horizontally centred in room 1 (3000 plus half the width) and 8
        // units above the top edge. All systems then start inactive until toggled.
        iconParticles.rainSystem.transform.LocalMoveXY(3000f + RDClass.Vfx.RDWidth  * 0.5f, RDClass.Vfx.RDHeight + 8f);
        iconParticles.fastRainSystem.transform.LocalMoveXY(3000f + RDClass.Vfx.RDWidth * 0.5f, RDClass.Vfx.RDHeight + 8f);
        iconParticles.ToggleAllSystemsActive(false);
        bossText = LoadLevelAsset<RDBossStageText>();
        bossText.gameObject.SetActive(false);
        levelType = LevelType.Boss;
        dontKillWindowDanceOnGameOverUntilExit = true;
        glitchObstructionOnGameOverExit = true;
        
        ink.Load("diaBitterness");
        yield return null;
    }

    public override void OnMistake(RowEntity ent = null) {
        // Fails only once mistakes exceed missesToCrackHeart, which preactions sets to
        // rankLowerBounds[1]. With a limit of 5, the sixth mistake fails. A null entity falls back
        // to row 0.
        if (numMistakes > missesToCrackHeart) {
            game.FailLevel(ent == null ? game.rows[0].ent : ent);
        }
    }

    public override void preactions() {
        // Room 2's ward keeps only its Foreground-layer renderers, and room 3's ward keeps
        // everything except them.
        if (conductor.barNumber == 1) {
            foreach (var mr in frontHospital.GetComponentsInChildren<MeshRenderer>()) {
                if (mr.sortingLayerName != "Foreground") {
                    mr.gameObject.SetActive(false);
                }
            }
            foreach (var sr in frontHospital.GetComponentsInChildren<SpriteRenderer>()) {
                if (sr.sortingLayerName != "Foreground") {
                    sr.gameObject.SetActive(false);
                }
            }
            foreach (var mr in backHospital.GetComponentsInChildren<MeshRenderer>()) {
                if (mr.sortingLayerName == "Foreground") {
                    mr.gameObject.SetActive(false);
                }
            }
            foreach (var sr in backHospital.GetComponentsInChildren<SpriteRenderer>()) {
                if (sr.sortingLayerName == "Foreground") {
                    sr.gameObject.SetActive(false);
                }
            }
            
            brokenLightsInUse = new bool[lightsNumber];
            missesToCrackHeart = rankLowerBounds[1];

            if (game.windowChoreographer != null) {
                var wc = game.windowChoreographer;
                // Mirrored dancing is turned off when the window at 30% of the dance width, pushed
                // right by half its width, passes the window at 70% pulled left. Example: width
                // 1000 and scale 1.25 give 440, so 300+220=520 > 700-220=480 and the flag is true.
                var halfWindowWidth = Mathf.RoundToInt((float)(352 * wc.GetWindowScaleForDancing()));
                var halfResWidth = wc.WindowDanceResolution.x;
                var positiveWindowX = Mathf.RoundToInt(halfResWidth * 0.3f) + halfWindowWidth / 2f;
                var negativeWindowX = Mathf.RoundToInt(halfResWidth * 0.7f) - halfWindowWidth / 2f;
                dontDanceWindowsWithMirrored = positiveWindowX > negativeWindowX;
            }
        }
    }
    
    /// <summary>
    /// xPerc and yPerc are percentages of the screen size, and each room adds 3000 to x. For
    /// example, room 1 with xPerc 50 gives RDWidth/2 + 3000. Nothing happens while scrubbing.
    /// </summary>
    public void ShowBossText(int room, float xPerc, float yPerc) {
        if (conductor.isScrubbing) return;
        bossText.gameObject.SetActive(true);
        var x = RDClass.Vfx.RDWidth * xPerc / 100f;
        x += 3000f * room;
        var y = RDClass.Vfx.RDHeight * yPerc / 100f;
        bossText.transform.localPosition = new Vector3(x, y, 20f);
        bossText.Play(1f, 0.05f, 1f);
    }

    public void HideBossText() {
        bossText.gameObject.SetActive(false);
    }

    public void InfectAll() {
        // Rows without an entity are skipped.
        foreach (var row in rows) {
            if (row.ent != null) {
                row.ent.heart.QuickInfect();
            }
        }
    }

    public void PlayGlitchNoise() {
        scrConductor.PlayImmediately("sndNoiseMed", 0.5f);
    }

    public void ToggleColeSpectrum(bool on) {
        coleWard.showSpectrum = on;
    }

    public void ToggleColeLights(bool on) {
        coleWard.ToggleAllLights(on);
    }
    
    public void TurnOnColeLight(int index) {
        coleWard.TurnOnLight(index);
    }

    public void IncrementColeLightCounter(bool lightOn) {
        coleWard.IncrementLight(lightOn);
    }

    public void SetColeLightCounter(int index, bool lightOn) {
        coleWard.SetIncrementalLightCounter(index, lightOn);
    }

    public void StartBrokenLights() {
        // Each frame counts the timer down. When it runs out, a light that is not already
        // flickering is animated, and the next wait is a random 0.5 to 4 seconds.
        brokenLightUpdate = scrExecuteOnUpdate.Add(() => {
            brokenLightTimer -= Time.deltaTime;
            if (brokenLightTimer <= 0f) {
                // The int Range excludes its upper bound, so indices run from 0 to lightsNumber -
                // 1. Draws repeat while the chosen light is busy. After more than 1000 redraws the
                // loop stops and uses the last draw.
                var rand = UnityEngine.Random.Range(0, lightsNumber);
                var lim = 0;
                while (brokenLightsInUse[rand]) {
                    rand = UnityEngine.Random.Range(0, lightsNumber);
                    if (++lim > 1000) {
                        Debug.Log("Loop broke >:(");
                        break;
                    }
                }
                AnimateBrokenLight(rand);
                brokenLightTimer = UnityEngine.Random.Range(0.5f, 4f);
            }
        });
    }

    /// <summary>
    /// Flickers one ward light on, holds it for 1 to 2 seconds, then flickers it off. The light
    /// stays marked busy until the sequence completes, so StartBrokenLights passes over it.
    /// </summary>
    private void AnimateBrokenLight(int index) {
        if (index >= lightsNumber) return;
        brokenLightsInUse[index] = true;
        var lightSpr = coleWard.lights[index].GetComponent<tk2dSprite>();
        lightSpr.gameObject.SetActive(true);
        lightSpr.color = lightSpr.color.WithAlpha(0f);
        var fadeTime = UnityEngine.Random.Range(0.33f, 0.66f);
        // Range(3, 6) yields 3, 4 or 5, so the Flash amplitude is 7, 9 or 11. An odd flash count
        // with the Flash ease ends each fade on its target: fully on, then fully off.
        var numFlashes = UnityEngine.Random.Range(3, 6);
        DOTween.Sequence()
            .Append(
                lightSpr
                    .DOFade(1, fadeTime)
                    .SetEase(
                        Ease.Flash,
                        amplitude: 2*numFlashes + 1,
                        period: 0f
                    )
            )
            .AppendInterval(UnityEngine.Random.Range(1f, 2f))
            .Append(
                lightSpr
                    .DOFade(0f, fadeTime)
                    .SetEase(
                        Ease.Flash,
                        amplitude: 2*numFlashes + 1,
                        period: 0f
                    )
            )
            .OnComplete(() => {
                lightSpr.gameObject.SetActive(false);
                brokenLightsInUse[index] = false;
            });
    }

    public void StopBrokenLights() {
        // The null-conditional covers a call made before StartBrokenLights. Flicker sequences
        // already running still finish and clear their flags.
        brokenLightUpdate?.Remove();
        ToggleColeLights(false);
    }

    private void ShowOrHideCustomers(int from, int to, bool hide) {
        coffeeShop.ShowOrHideCustomers(from, to, hide);
    }

    public void HideCustomers(int from, int count) {
        // count becomes an inclusive end index. For example, from 2 with count 3 covers customers
        // 2 to 4. ShowCustomers and RandomizeCustomers convert it the same way.
        var to = from + count - 1;
        ShowOrHideCustomers(from, to, hide: true);
    }
    
    public void ShowCustomers(int from, int count) {
        var to = from + count - 1;
        ShowOrHideCustomers(from, to, hide: false);
    }

    public void RandomizeCustomers(int from, int count) {
        var to = from + count - 1;
        coffeeShop.RandomizeCustomers(from, to);
    }

    public void MoveNicoleLayer(bool bg) {
        // Uses row 2's character sprite. The first call saves its sorting order. Passing true
        // moves it to order 6 on the Background layer, and false restores the saved order on
        // Default.
        var nicole = rows[2].ent.character.sprite;
        if (nicoleSortOrder == -1) {
            nicoleSortOrder = nicole.SortingOrder;
        }
        nicole.SortingOrder = bg ? 6 : nicoleSortOrder;
        nicole.GetComponent<MeshRenderer>().sortingLayerName = bg ? "Background" : "Default";
    }

    public void ToggleCoffeeNightLights(bool on) {
        coffeeShop.lights_night.gameObject.SetActive(on);
    }

    public void ToggleIconRain(bool toggle) {
        var system = iconParticles.rainSystem;
        // Turning the rain off deactivates the object first, so visible particles disappear at
        // once.
        system.gameObject.SetActive(toggle);
        if (toggle) {
            system.Play();
        } else {
            system.Stop();
        }
    }

    public void ToggleFastIconRain(bool toggle) {
        var system = iconParticles.fastRainSystem;
        system.gameObject.SetActive(toggle);
        if (toggle) {
            system.Play();
        } else {
            system.Stop();
        }
    }

    public void DeactivateFastIconRain() {
        // Only stops emission and leaves the object active, so particles already emitted play out,
        // unlike ToggleFastIconRain(false).
        iconParticles.fastRainSystem.Stop();
    }

    public void SetIconBurstPos(float xPerc, float yPerc) {
        // Percentages of the screen size, with no room offset added.
        iconParticles.burstSystem.transform.LocalMoveXY(RDClass.Vfx.RDWidth * xPerc / 100f, RDClass.Vfx.RDHeight * yPerc / 100f);
    }

    public void ToggleIconBurst(bool toggle) {
        iconParticles.burstSystem.gameObject.SetActive(toggle);
    }

    public void EmitIconBurst(int amount) {
        iconParticles.burstSystem.Emit(amount);
    }

    public void KillAllIconParticles() {
        iconParticles.ToggleAllSystemsActive(false);
    }

    public void TweenBGAlpha(float alphaPercent, float durBeats) {
        // Killing the previous tween stops two tweens from writing bgAlpha at once. The list is
        // rebuilt on every call, including inactive sprites but not coffee-shop customers.
        // alphaPercent 50 tweens from the current bgAlpha to 0.5.
        bgAlphaTween?.Kill();
        bgSprites.Clear();
        foreach (var cache in coleWard.GetComponentsInChildren<tk2dSprite>(includeInactive: true)) {
            bgSprites.Add(cache);
        }
        foreach (var cache in coffeeShop.GetComponentsInChildren<tk2dSprite>(includeInactive: true)) {
            if (!coffeeShop.customers.Contains(cache)) {
                bgSprites.Add(cache);
            }
        }
        // The beat count is converted to seconds starting from the current beat.
        var durSeconds = conductor.DurationBeatsToTime(conductor.currentBeat, durBeats);
        bgAlphaTween = DOTween
            .To(() => bgAlpha, a => bgAlpha = a, alphaPercent / 100f, durSeconds)
            .Done();
    }

    public void SetHospitalX(float x) {
        // Moves the hospital wards of rooms 0 to 3 to x plus 3000 per room index. SetColeHospitalX
        // and SetNicoleHospitalX each move only room 0 or only room 1.
        for (int i = 0; i < 4; i++) {
            game.rooms[i].hospitalWard.transform.localPosition = new Vector3(x + 3000f*i, 99f, -50f);
        }
    }
    
    public void SetColeHospitalX(float x) {
        game.rooms[0].hospitalWard.transform.localPosition = new Vector3(x, 99f, -50f);
    }
    
    public void SetNicoleHospitalX(float x) {
        game.rooms[1].hospitalWard.transform.localPosition = new Vector3(x + 3000f, 99f, -50f);
    }

    public void SneakyKaleidoscope(int room) {
        game.rooms[room].ShowThemeBackgrounds(RDTheme.Kaleidoscope, false, false, false, false, false, 0);
    }
}
