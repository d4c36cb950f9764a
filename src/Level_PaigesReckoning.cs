/*
 * Runs a boss level made of two sets of eyes, a boss title card and player arms that level events
 * move and restyle. LoadBigAssets places the assets and puts the level into boss mode. The public
 * methods are event hooks that turn ease names into Ease values and tween eyes, arms and buttons,
 * or set the rank-screen text. Mistakes are checked against missesToCrackHeart. preactions sets
 * that limit from rankLowerBounds at bar 1, and actions raises it to 999 at bar 128. Once the
 * count passes the limit, OnMistake calls game.FailLevel, and the FailLevel override here runs the
 * failure sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using RDTools;
using UnityEngine;

public class Level_PaigesReckoning : LevelBase
{
    /// <summary>
    /// Main set of eyes; most eye events act only on this one.
    /// </summary>
    RDManyEyes eyesBig;
    /// <summary>
    /// Set up with Setup(true). It follows angle and vertical-shift changes but scrolls at half
    /// speed.
    /// </summary>
    RDManyEyes eyesSmall;
    RDBossStageText bossText;

    // LEVEL SETUP

    public Level_PaigesReckoning(RDLevelData data) : base(data) {}
    
    public override IEnumerator LoadBigAssets()
    {
        
        // Setup many eyes
        eyesBig = LoadLevelAsset<RDManyEyes>();
        eyesSmall = LoadLevelAsset<RDManyEyes>();
        eyesBig.Setup(false);
        eyesSmall.Setup(true);

        // Each set is centred in its own screen-sized area, 6000 or 9000 units along x, and at
        // half the screen height.
        eyesBig.transform.LocalMoveXY(6000 + RDClass.Vfx.RDWidth / 2, RDClass.Vfx.RDHeight / 2);
        eyesSmall.transform.LocalMoveXY(9000 + RDClass.Vfx.RDWidth / 2, RDClass.Vfx.RDHeight / 2);

        // Setup boss stuff
        bossText = LoadLevelAsset<RDBossStageText>();
        // Boss settings: player 2 gets no boss bar, player 1's health counts mistakes, and this is
        // boss act 6.
        noBossFail = true;
        game.hpController.noP2BossBar = true;
        game.hpController.player1HP.useMistakes = true;
        levelType = LevelType.Boss;
        bossActNum = 6;
        cutsceneBarsDesc = new (int, int)[]
        {
            (33, 60),
            (2,  13)
        };
        
        // Everything above loads synchronously; the single yield only makes the method an
        // iterator.
        yield return null;
    }

    public override void OnMistake(RowEntity ent = null)
    {
        // The check is strictly greater than, so with a limit of 3 the fourth mistake fails the
        // level. After bar 128 the limit is 999.
        if (numMistakes > missesToCrackHeart) {
            game.FailLevel(game.rows[0].ent);
        }
    }
    
    // EYE ACTIONS

    public void EyeAngle(float angle, float duration, string easeStr)
    {
        // Enum.Parse<Ease> matches names case-sensitively and throws if the string is not an Ease
        // member. Every ease-string method in this class relies on this.
        Ease ease = Enum.Parse<Ease>(easeStr);
        eyesBig.SetScrollAngle(angle, duration, ease);
        eyesSmall.SetScrollAngle(angle, duration, ease);
    }

    public void EyeScroll(float amount, float duration, string easeStr)
    {
        Ease ease = Enum.Parse<Ease>(easeStr);
        eyesBig.SetScrollSpeed(amount, duration, ease);
        // The small set scrolls at half the amount, so an amount of 10 becomes 5.
        eyesSmall.SetScrollSpeed(amount / 2, duration, ease);
    }

    public void EyesClose(float percent)
    {
        eyesBig.EyesClose(percent);
    }

    public void EyesToggleSmall(bool open)
    {
        foreach (var eye in eyesSmall.eyes)
        {
            // Each small eye blinks shut when open is false. The returned animation's timeScale of
            // 4 makes the blink play four times as fast.
            eye.DoBlink(!open, false).timeScale = 4f;
        }
    }

    public void EyesToggle(float percent)
    {
        eyesBig.EyesToggle(percent);
    }

    public void EyesToggleEqually(float percent)
    {
        eyesBig.EyesToggleEqually(percent);
    }

    public void EyesBlink(float percent)
    {
        eyesBig.EyesBlink(percent);
    }

    public void StareAtMark()
    {
        eyesBig.StareAtRow(0);
    }

    public void StareAtPlayer(bool p2)
    {
        var handCon = game.handController0;
        // DoesEnumTargetLeftHand decides which arm of handController0 belongs to the chosen
        // player. The eyes then track that arm's button with a (37, 16) offset, whose x is
        // mirrored to -37 for player 2.
        var arm = handCon.DoesEnumTargetLeftHand(p2 ? Hand.PlayerTwo : Hand.PlayerOne) ? handCon.leftArm : handCon.rightArm;
        eyesBig.StareAtTransform(arm.button.transform, new Vector3(37 * (p2 ? -1 : 1), 16));
    }

    public void ShowBossText(int room, float xPerc, float yPerc)
    {
        // Skipped while scrubbing, so seeking through the level does not replay the title card.
        if (!conductor.isScrubbing)
        {
            bossText.gameObject.SetActive(true);
            // Rooms are spaced 3000 units apart on x. For example, room 2 with xPerc 50 gives x =
            // 6000 + RDWidth * 0.5.
            float x = 3000 * room + RDClass.Vfx.RDWidth * (xPerc / 100f);
            float y = RDClass.Vfx.RDHeight * (yPerc / 100f);
            bossText.transform.localPosition = new Vector3(x, y, 20);
            bossText.Play();
        }
    }

    public void SetVerticalShiftSpeed(float speed)
    {
        eyesBig.SetVerticalShiftSpeed(speed);
        eyesSmall.SetVerticalShiftSpeed(speed);
    }
    
    public void SetEnding(bool paigeStays)
    {
        // Only levels loaded from InternalPath set the ending text and save the Paige ending.
        if (scnGame.levelToLoadSource != LevelSource.InternalPath)
        {
            return;
        }
        skippableRankScreen = false; // Disable skip on FinishLevel
        customGameoverDescription = RDString.Get(
            paigeStays
                ? "PaigesReckoning.rankscreen.paigeStays"
                : "PaigesReckoning.rankscreen.paigeLeaves");
        Persistence.SetPaigeEnding(paigeStays);
    }

    public void SetLevelFailed()
    {
        // Replaces the rank-screen header and description with failure text.
        customGameoverHeader = RDString.Get("rankscreen.levelFailed");
        customGameoverDescription = RDString.Get("PaigesReckoning.rankscreen.tryAgain");
    }

    public override bool FailLevel(RowEntity ent)
    {
        // Saves NotFinished for this level, then stops flash-text animations, periodic-beat
        // callbacks and every DOTween tween.
        Persistence.SetLevelRank(game.levelIdentifier, Rank.NotFinished, false, true);
        scrChar P1 = this.rowEnt0.character;
        this.failedLevel = true;
        RDClass.Vfx.KillFlashTextUIAnimations();
        scrExecuteOnPeriodicBeat.Clear();
        // KillAll comes before the two DelayedCalls below, because those calls are tweens
        // themselves and would be cancelled if scheduled first.
        DOTween.KillAll();
        // The character animation switches to scaled delta time, so it follows the time scale.
        P1.animator.deltaTimeStyle = tk2dSpriteAnimator.DeltaTimeStyle.ScaledDeltaTime;
        // The final true makes the delay use unscaled time. After 2 seconds the restart status
        // shows, the spotlight focuses on player 1's x position, and the FailLevelSpotlight events
        // run.
        DOVirtual.DelayedCall(2f, delegate()
        {
            this.game.statusText.Show("status.bossFailRestart", true);
            RDClass.Vfx.SpotlightFocusFromCenter(P1.transform.position.x, 0.5f, true, RDUtils.GetMixerGroup("FeedbackSoundsParent"), 1f);
            RunEventsWithTag("FailLevelSpotlight", -1f, false, false, TaggedEventType.All, false);
        }, true);
        // After 3.5 seconds the game-over dialogue plays with an empty bar list and one bar entry.
        DOVirtual.DelayedCall(3.5f, delegate()
        {
            this.game.statusText.Show("status.bossFailRestart", true);
            GameOverBarInfo item = new GameOverBarInfo(-1, new int[] {1, 1, 1, 1, 1, 1, 1});
            this.PlayGameOverDialogue(new List<GameOverBarInfo>(), item, "GameOver");
        }, true);
        // The FailLevel tagged events run immediately, before either delayed call.
        RunEventsWithTag("FailLevel", -1f, false, false, TaggedEventType.All, false);
        return true;
    }

    public void SetRankScreenSkippable()
    {
        // Turns rank-screen skipping back on after SetEnding turned it off.
        skippableRankScreen = true;
    }

    public override void Init()
    {
        // Layer 5 is Unity's built-in UI layer.
        game.canvas.gameObject.layer = 5;
    }

    public override void preactions()
    {
        if (conductor.barNumber == 1)
        {
            this.missesToCrackHeart = rankLowerBounds[1];
        }
    }

    public override void actions()
    {
        if (conductor.barNumber == 128)
        {
            this.missesToCrackHeart = 999f;
        }
    }

    /// <summary>
    /// Left empty and does not call the base version, so entering low health triggers nothing in
    /// this level.
    /// </summary>
    public override void OnEnterLowHealth()
    {
        
    }

    public RDArm GetArm(int room, bool leftArm)
    {
        // The room index selects the hand controller, and leftArm picks its left or right arm.
        var handCon = game.GetHandControllerFromInt(room);
        return leftArm ? handCon.leftArm : handCon.rightArm;
    }


    public void MoveArmX(int room, bool leftArm, float x, float duration, string easeString)
    {
        Ease ease = Enum.Parse<Ease>(easeString);
        var handCon = game.GetHandControllerFromInt(room);
        var arm = GetArm(room, leftArm);
        arm.SetVisible(true, true);
        // DOKill(true) completes any running tweens, so their OnComplete runs first. This clears
        // slidingIn before the new move starts.
        arm.transform.DOKill(true);
        // Only the right arm marks the controller as slidingIn while the tween runs.
        arm.transform.DOLocalMoveX(x, duration).SetEase(ease).OnStart((delegate
        {
            if (!leftArm)
                handCon.slidingIn = true;
        })).OnComplete((delegate
        {
            if (!leftArm) 
                handCon.slidingIn = false;
        })).Done();
    }

    public void ChangeArmCharacter(int room, bool leftArm, bool paige, bool isP1)
    {
        var arm = GetArm(room, leftArm);
        // Switching back to the player assigns the arm to player 1 or 2 and resets that player's
        // scene-wide defib mode. Switching to Paige leaves the player assignment as it is.
        if (!paige)
        {
            arm.player         = isP1 ? RDPlayer.PlayerOne : RDPlayer.PlayerTwo;
            if (isP1)
            {
                scnGame.p1DefibMode = DefibMode.Normal;
            }
            else
            {
                scnGame.p2DefibMode = DefibMode.Normal;
            }
        }
        arm.SetToCharacter(paige ? Character.Paige : Character.Player);
        // The arm's own defib mode becomes Normal in both cases.
        arm.SetDefibMode(DefibMode.Normal);
    }

    public void MoveArmY(int room, bool leftArm, float y, float duration, string easeString)
    {
        Ease ease = Enum.Parse<Ease>(easeString);
        var arm = GetArm(room, leftArm);
        arm.SetVisible(true, true); 
        // DOKill(false) stops tweens without completing them, so the new move starts from the
        // current position.
        arm.transform.DOKill(false);
        arm.transform.DOLocalMoveY(y, duration).SetEase(ease).Done();
    }

    public void SetArmZ(int room, bool leftArm, float z)
    {
        var arm = GetArm(room, leftArm);
        // Stops running tweens first, then sets z directly while keeping x and y.
        arm.transform.DOKill(false);
        arm.transform.localPosition = arm.transform.localPosition.WithZ(z);
    }

    public void MoveButtonX(int room, bool leftArm, int x, float duration, string easeString)
    {
        Ease ease = Enum.Parse<Ease>(easeString);
        var arm = GetArm(room, leftArm);
        arm.SetVisible(true, true);
        
        // Button moves tween the button's own transform, separately from the arm.
        arm.button.transform.DOKill(false);
        arm.button.transform.DOLocalMoveX(x, duration).SetEase(ease).Done();
    }
    
    public void MoveButtonY(int room, bool leftArm, int y, float duration, string easeString)
    {
        Ease ease = Enum.Parse<Ease>(easeString);
        var arm = GetArm(room, leftArm);
        arm.SetVisible(true, true);
        
        arm.button.transform.DOKill(false);
        arm.button.transform.DOLocalMoveY(y, duration).SetEase(ease).Done();
    }

    public void ToggleNervous(int room, bool leftArm, bool on)
    {
        GetArm(room, leftArm).ToggleNervous(on);
    }
    
    public void PlayArmAnim(int room, bool leftArm, string anim)
    {
        // The animation name goes straight to the hand's PlayAnim.
        GetArm(room, leftArm).hand.PlayAnim(anim);
    }
}
