/*
 * Runs a boss level across rooms spaced 3000 units in x. Loading sets the boss parameters and
 * places the hoodie ward and the main ward. Init places the boss text and three coffee-shop
 * copies, and actions changes scenery and poses on fixed bars. From bar 91, a per-frame callback
 * scrolls room 3's camera at the speed set by the Room*CamScrollX methods and keeps the main ward
 * tiled under it. Boss HP drops once per oneshot boom time.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using RDTools;
using UnityEngine;

public class Level_Boss2 : LevelBase {
    GameObject hoodieWard;

    RDMainWard mainWard;
    const float mainWardOffsetX = 1205f;

    RDBossStageText bossText;
    RDCoffeeShop coffeeShopBg, coffeeShopFg, coffeeShopIntro;

    VideoBloom videoBloom;


    /// <summary>
    /// Static, so its value is shared by every instance of this level. preactions reads it at bar
    /// 1.
    /// </summary>
    public static bool passedCheckpoint;
    

    public Level_Boss2(RDLevelEditor.RDLevelData data) : base(data) {
    }
    public override void Init() {
        base.Init();
        bossText = LoadLevelAsset<RDBossStageText>();
        // 9000 plus half the native width centres the text horizontally in room 3.
        bossText.transform.LocalMoveX(9000f + RDClass.Vfx.hudCamera.RDFullNativeResolution().x * 0.5f);
        bossText.transform.LocalMoveY(99f);
        bossText.transform.LocalMoveZ(20f);
        bossText.gameObject.SetActive(false);
        coffeeShopBg = LoadLevelAsset<RDCoffeeShop>();
        // The background copy moves 6000 from its loaded x. The foreground copy is then placed
        // 3000 right of that shifted copy. Both stay hidden until EnableRoom3CoffeeShop.
        coffeeShopBg.transform.MoveX(coffeeShopBg.transform.position.x + 6000f);
        coffeeShopBg.OnlyBackground();
        coffeeShopFg = LoadLevelAsset<RDCoffeeShop>();
        coffeeShopFg.transform.MoveX(coffeeShopBg.transform.position.x + 3000f);
        coffeeShopFg.OnlyForeground();
        DisableRoom3CoffeeShop();
        coffeeShopIntro = LoadLevelAsset<RDCoffeeShop>();
        coffeeShopIntro.transform.MoveX(coffeeShopIntro.transform.position.x + 3000f);
        videoBloom = RDClass.Vfx.hudCamera.GetComponent<VideoBloom>();
        game.barToSkipToOnSlash = 94;
    }
    public override IEnumerator LoadBigAssets() {
        if (game.currentLevel == null)
            RDTools.RDClassDll.printem("current level is null!");
        // This fixed limit of 16 is what the checkpoint damage in preactions works from.
        missesToCrackHeart = 16;
        levelType = LevelType.Boss;
        bossActNum = 2;
        runFirstActionBarInPreactions = true;
        charsOnlyOnStart = true;

        hoodieWard = LoadLevelAsset("RDHoodieBoyWard/RDHoodieBoyWard");
        hoodieWard.GetComponent<RDHoodieBoyWard>().room = room0;
        hoodieWard.transform.LocalMoveX(0f);

        mainWard = LoadLevelAsset("RDMainWard/RDMainWard").GetComponent<RDMainWard>();
        // 10205 is 9000 plus mainWardOffsetX, the offset LateUpdate2 measures the ward against.
        // The ward stays inactive until bar 91.
        mainWard.transform.LocalMoveX(10205f);
        mainWard.transform.LocalMoveY(RDClass.Vfx.hudCamera.RDFullNativeResolution().y * 0.5f);
        mainWard.ToggleSeamless(true);
        mainWard.ToggleLamps(false);
        mainWard.gameObject.SetActive(false);

        SetUpFlashMarginFeedback(RowType.Oneshot, 1f, false);
        yield return null;
    }

    public override void preactions() {
        if (conductor.barNumber == 1) {
            if (GC.twoPlayerMode)
                game.MoveWorldSpaceToRoom(-1);
            if (passedCheckpoint) {
                // Resuming from the checkpoint damages rows 0 and 1. With 16, floor(5.28)=5 gives
                // barHP 5/16 and chunkDamage 5, so each row advances 5.5. Together they take 11
                // and leave 5 of 16.
                float maxHP = missesToCrackHeart;
                float barHP = Mathf.FloorToInt(maxHP * 0.33f) / maxHP;
                float chunkDamage = missesToCrackHeart * barHP;
                float damageEach = (missesToCrackHeart - chunkDamage) / 2;

                rows[0].ent.CrackAdvance(damageEach);
                rows[1].ent.CrackAdvance(damageEach);
            }
            SetBgStyle(1);
        }
    }

    public override void actions() {
        if (conductor.barNumber == 1 && conductor.lastBarScrubbed < 1) {
            scrExecuteOnCertainBeat.Add(() => {
                bossText.gameObject.SetActive(true);
                bossText.Play(1f, 1f, 1f);
            }, 10.5f);
        }
        if (conductor.barNumber == 3) {
            var hpController = game.hpController;
            hpController.Show(true, 1f);
            // Max HP comes from CountHits(null) at bar 3. OnHit later removes one point per
            // distinct oneshot.
            hpController.bossHP.SetMaxHP(CountHits(null), true);
        }
        if (conductor.barNumber == 4) {
            hoodieWard.SetActive(false);
        }
        if (conductor.barNumber == 52) {
            game.ReviveDeadRows();
        }
        if (conductor.barNumber == 85) {
            hoodieWard.SetActive(true);
        }
        if (conductor.barNumber == 91) {
            // Bar 91 swaps the hoodie ward for the scrolling main ward and puts row 0's character
            // into its running pose at beat 3.25. It also starts LateUpdate2 each frame. Bar 101
            // undoes the pose and hides the ward.
            hoodieWard.SetActive(false);
            mainWard.gameObject.SetActive(true);
            scrExecuteOnCertainBeat.Add(() => {
                var scr = rows[0].ent.character;
                scr.noBeat = true;
                scr.noHappy = true;
                scr.noBeep = true;
                scr.neutralAnimName = "running";
            }, 3.25f);
            scrExecuteOnUpdate.Add(()=>LateUpdate2(), true);
        }
        if (conductor.barNumber == 101) {
            var scr = rows[0].ent.character;
            scr.noBeat = false;
            scr.noHappy = false;
            scr.neutralAnimName = "neutral";
            mainWard.gameObject.SetActive(false);
        }
        if (conductor.barNumber == 105 && conductor.lastBarScrubbed < 105) {
            room0.stutter.AddStutter(3f, 3f, 0.1666f, 5, true, 1);
        }
    }

    void SetBgStyle(int ID) {
        // Applies a fixed bloom look only when hi-res video bloom is on. Otherwise videoBloom is
        // left as it is.
        if (RDClass.Vfx.hiResVideoBloom) {
            videoBloom.enabled = true;
            videoBloom.Tint = RXUtils.HexToColor("6C93BFFF");
            videoBloom.Threshold = 0.74f;
            videoBloom.KernelSize = 59f;
            videoBloom.MasterAmount = 2.18f;
            videoBloom.MediumKernelScale = 2.8f;
            videoBloom.HighQuality = false;
        }
    }

    public override bool FailLevel(RowEntity ent) {
        Persistence.SetLevelRank(game.levelIdentifier, Rank.NF);
        var mainCharacter = ent.character;
        failedLevel = true;
        RDClass.Vfx.Flash(-1, 0.5f, 1f);
        RDClass.Vfx.ShakeCam(30, 20, 0);
        RDClass.Vfx.KillFlashTextUIAnimations();
        mainCharacter.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.Time;
        // After failing: the heart cracks at 2 s, the spotlight and narration come at 3 s, and the
        // gameover expression plays at 5 s. The restart text and game-over dialogue appear at 8 s.
        DOVirtual.DelayedCall(2f, () => {
            ent.heart.DoFinalCrack();
            ent.heart.transform.Rotate2D(0f);
        });
        DOVirtual.DelayedCall(3f, () => {
            RDClass.Vfx.SpotlightFocusFromCenter(mainCharacter.transform.position.x, 0.5f, true, RDUtils.GetMixerGroup("FeedbackSoundsParent"));
            NarrateDescription("Boss2.GameOver");
        });
        DOVirtual.DelayedCall(5f, () => {
            mainCharacter.PlayExpression("gameover");
        });
        DOVirtual.DelayedCall(8f, () => {
            game.statusText.Show("status.bossFailRestart");
            var bitternessBarInfo = new GameOverBarInfo(-1, new[] { 1, 1, 1, 1, 1, -2, -2, -2, -2, 1, -2, 1, 2 });
            var boss2BarInfo = new GameOverBarInfo(94, new[] { 1, 1, 3 });
            PlayGameOverDialogue(new List<GameOverBarInfo> { boss2BarInfo }, bitternessBarInfo);
        });
        scrExecuteOnPeriodicBeat.Clear();
        return true;
    }

    /// <summary>
    /// Each frame moves room 3's camera right by the scroll value times 120 per second. It then
    /// steps the main ward by 510 until its x minus 1205 is between 510 below the camera and level
    /// with it. Example: camera 10000, ward 11300 gives diff 95; one step left puts the ward at
    /// 10790 with diff -415.
    /// </summary>
    void LateUpdate2() {
        if (!mainWard.gameObject.activeInHierarchy)
            return;

        room3.camera.transform.position += new Vector3(room3CamScrollX * Time.deltaTime * runningSpeed, 0, 0);
        var diff = mainWard.transform.position.x - mainWardOffsetX - room3.camera.transform.position.x;
        int loopLimit = 0;
        if (diff > 0) {
            while (diff > 0) {
                mainWard.transform.LocalMoveX(mainWard.transform.position.x - 510f);
                diff = mainWard.transform.position.x - mainWardOffsetX - room3.camera.transform.position.x;
                // The 1000-step cap limits the work done in one frame if the camera jumps far.
                if (++loopLimit > 1000) {
                    Debug.Log("Loop exploded :(");
                    return;
                }
            }
        }
        else if (diff < -510f) {
            while (diff < -510f) {
                mainWard.transform.LocalMoveX(mainWard.transform.position.x + 510f);
                diff = mainWard.transform.position.x - mainWardOffsetX - room3.camera.transform.position.x;
                if (++loopLimit > 1000) {
                    Debug.Log("Loop exploded :(");
                    return;
                }
            }
        }
    }

    public void EnableRoom3CoffeeShop() {
        coffeeShopFg.gameObject.SetActive(true);
        coffeeShopBg.gameObject.SetActive(true);
    }

    public void DisableRoom3CoffeeShop() {
        coffeeShopFg.gameObject.SetActive(false);
        coffeeShopBg.gameObject.SetActive(false);
    }

    public void TransitionRoom3CoffeeShopToNight() {
        coffeeShopFg.TransitionToNight();
        coffeeShopBg.TransitionToNight();
    }
    
    public void TransitionIntroCoffeeShopToNight() {
        coffeeShopIntro.TransitionToNight();
    }
    
    public void ToggleIntroCoffeeShop(bool enable) {
        coffeeShopIntro.gameObject.SetActive(enable);
    }

    public void OpenRoom3Door() {
        coffeeShopFg.OpenDoor(true, false);
    }
    
    public void CloseRoom3Door() {
        coffeeShopFg.OpenDoor(false, false);
    }

    public void ToggleBloom(bool enableBloom) {
        if (RDClass.Vfx.hiResVideoBloom) {
            videoBloom.enabled = enableBloom;
        }
    }

    /// <summary>
    /// A z of -1000 marks that no camera position has been saved yet. The first Room2CamScrollX or
    /// Room3CamScrollX call saves one, and both Return methods restore that same saved value.
    /// </summary>
    Vector3 originalPos = new Vector3(0f,0f,-1000f);
    public void Room2CamScrollX(float scroll) {
        if (originalPos.z == -1000f)
            originalPos = room2.camera.transform.position;
        // Sets the same speed field that LateUpdate2 applies to room 3's camera.
        room3CamScrollX = scroll;
    }
    
    public void ReturnRoom2Cam() {
        room3CamScrollX = 0f;
        if (originalPos.z != -1000f)
            room2.camera.transform.position = originalPos;
    }

    public void Room3CamScrollX(float x) {
        if (originalPos.z == -1000f)
            originalPos = room3.camera.transform.position;
        room3CamScrollX = x;
    }

    public void ReturnRoom3Cam() {
        room3CamScrollX = 0f;
        if (originalPos.z != -1000f)
            room3.camera.transform.position = originalPos;
    }

    const float runningSpeed = 120f;
    float room3CamScrollX;

    public BeatOneshot lastOneshot;

    public override void OnHit(HitType hitType, Beat beat = null) {
        var oneshot = (beat as BeatOneshot);
        // Damage is dealt once per boom time: a hit whose oneshot has the same boomTimeAbs as the
        // last one deals none. The first hit deals damage because lastOneshot starts null.
        if (oneshot.boomTimeAbs != lastOneshot?.boomTimeAbs)
            game.hpController.bossHP.DealDamage(hitType, 1);
        lastOneshot = oneshot;
    }
}
