/*
 * Runs a coffee-shop level. During a stack, each hit on row 0 or 1 throws the next cup from the
 * barista into place. A hit that is not Perfect throws lower, flashes room 0's bubble and
 * collapses the stack. The shop is loaded twice, once as background only and once as foreground
 * only. Resting cup positions are read from the background's cups and applied to the foreground's
 * cups by index. tiredness and startedStack together choose row 2's animation names through
 * SetExpressions. The beep hooks change the shop lights. StartStack must come before throws, and
 * EndStack resets the cup count.
 */
using System.Collections;
using DG.Tweening;
using RDLevelEditor;
using RDTools;
using UnityEngine;

public class Level_Smokin : LevelBase
{
    /// <summary>
    /// Backing field for tiredness; its setter reapplies the expressions.
    /// </summary>
    private int _tiredness;
    /// <summary>
    /// Set by BeepReady and cleared by BeepGo. BeepGet uses it to pick light 3 instead of 2.
    /// </summary>
    private bool doingLongCue;
    /// <summary>
    /// The first BeepReady before a BeepGo sets light 1, and later ones set light 2.
    /// </summary>
    private bool playedRea;

    /// <summary>
    /// Limits throws to one per frame and is reset in Update. This way two rows hit in the same
    /// frame throw only one cup.
    /// </summary>
    private bool  playedHitActionThisFrame;
    public int  tiredness { 
        get => _tiredness; 
        set {
            _tiredness = value;
            SetExpressions(startedStack);
        } 
    }
    
    private RDCoffeeShop coffeeShopBg;
    private RDCoffeeShop coffeeShopFg;

    private tk2dSprite[] currentStack;
    /// <summary>
    /// Index of the next cup to throw. Only EndStack resets it.
    /// </summary>
    private int currentCup = 0;
    
    /// <summary>
    /// Resting positions that match currentStack index by index.
    /// </summary>
    Vector2[] currentStackPos;

    private bool startedStack = false;

    Vector2[] cupPos_4;
    Vector2[] cupPos_8;
    Vector2[] cupPos_12;

    /// <summary>
    /// Copies each cup's local position into a Vector2, dropping z. The result has the same length
    /// and order as the cups.
    /// </summary>
    private static Vector2[] GetCupPositions(tk2dSprite[] cups)
    {
        Vector2[] cupPos = new Vector2[cups.Length];
        for (int i = 0; i < cupPos.Length; i++)
        {
            cupPos[i] = cups[i].transform.localPosition;
        }

        return cupPos;
    }
    
    public override IEnumerator LoadBigAssets()
    {
        coffeeShopBg = LoadLevelAsset<RDCoffeeShop>();
        coffeeShopBg.transform.MoveX(coffeeShopBg.transform.position.x + 3000);
        coffeeShopBg.OnlyBackground();

        coffeeShopFg = LoadLevelAsset<RDCoffeeShop>();
        // Measured from the background's already shifted x, so the foreground ends up 3000 units
        // to its right.
        coffeeShopFg.transform.MoveX(coffeeShopBg.transform.position.x + 3000);
        coffeeShopFg.OnlyForeground();

        // Light 0 is also the value BeepGo restores.
        coffeeShopFg.SetLights(0);

        cupPos_4 = GetCupPositions(coffeeShopBg.cups_4);
        cupPos_8 = GetCupPositions(coffeeShopBg.cups_8);
        cupPos_12 = GetCupPositions(coffeeShopBg.cups_12);
        
        
        yield return null;
    }

    public Level_Smokin(RDLevelData data) : base(data)
    {
    }

    public override void OnMistake(RowEntity ent = null)
    {
        
    }

    public override void OnHit(HitType hitType, Beat beat)
    {
        int rowId = beat.rowID;

        // Rows above 1 never throw, and neither does a second hit in the same frame.
        if (playedHitActionThisFrame || rowId > 1)
        {
            return;
        }

        playedHitActionThisFrame = true;
        // Any result other than Perfect, including Barely, counts as a miss here.
        bool miss = hitType != HitType.Perfect;
        
        ThrowCoffee(miss);

        if (miss)
        {
            FlashBubble();
        }
    }

    public void SetTiredness(int t)
    {
        tiredness = t;
    }

    public void ChangeCountertopLayer()
    {
        coffeeShopFg.countertop.SetActive(false);
        coffeeShopFg.countertopSpecial.SetActive(true);
        coffeeShopBg.countertopBackground.SetActive(true);
    }
    
    private void FlashBubble()
    {
        Material bubble = game.rooms[0].quadMaterial;
        bubble.DOKill();
        bubble.SetFloat("_Opacity", 1);
        bubble.DOFloat(0, "_Opacity", 2).SetEase(Ease.InSine);
    }

    public void StartStack(int newStack = -1)
    {
        RDCoffeeShop l = coffeeShopFg;

        // Turns on the spring-style one-shot waves used for the whole stack.
        FastBeatTrigger(true);
        
        if (currentStack != null)
        {
            // Completes the old cups' tweens before hiding them, so no tween can re-show or move a
            // hidden cup.
            for (int i = 0; i < currentStack.Length; i++)
            {
                var cup = currentStack[i];
                cup.DOComplete();
                cup.gameObject.SetActive(false);
            }
        }

        // Only 4, 8 or 12 switch stacks. Any other value, including the default -1, keeps the
        // previous stack even though its cups were just hidden.
        switch (newStack)
        {
            case 4: 
                currentStack = l.cups_4;
                currentStackPos = cupPos_4;
                break;
            case 8: 
                currentStack = l.cups_8;
                currentStackPos = cupPos_8;
                break;
            case 12: 
                currentStack = l.cups_12;
                currentStackPos = cupPos_12;
                break;
        }
        l.SlideCoffeeMan(true);
        startedStack = true;
        SetExpressions(true);
    }

    private void ShowOrHideCustomers(int from, int to, bool hide, float dur = -1)
    {
        // -1 is the default and means 2 seconds.
        if (dur == -1)
            dur = 2;
        coffeeShopBg.ShowOrHideCustomers(from, to, hide, dur);
        coffeeShopFg.ShowOrHideCustomers(from, to, hide, dur);
    }
    
    public void HideCustomers(int from, int count)
    {
        // The range is inclusive, so from 3 with count 2 covers customers 3 and 4.
        var to = from + count - 1;
        ShowOrHideCustomers(from, to, true);
    }

    public void HideCole(int from)
    {
        var to = from;
        ShowOrHideCustomers(from, to, true, 4.5f);
    }
    
    public void ShowCustomers(int from, int count)
    {
        var to = from + count - 1;
        ShowOrHideCustomers(from, to, false);
    }
    
    public void EndStack()
    {
        // The coffee man slides out after 0.15 seconds, but the state resets right away.
        DOVirtual.DelayedCall(0.15f, delegate
        {
            coffeeShopFg.SlideCoffeeMan(false);
        });
        startedStack = false;
        currentCup = 0;
        FastBeatTrigger(false);
        SetExpressions(false);
    }

    public void TransitionToNight()
    {
        coffeeShopFg.TransitionToNight();
        coffeeShopBg.TransitionToNight();
    }

    public void DisableNightLights()
    {
        coffeeShopFg.lights_night.gameObject.SetActive(false);
    }

    private void SetExpressions(bool stacking)
    {
        // A tiredness of 0 adds no suffix, 1 adds Tired, and any other value adds VeryTired. For
        // example, tiredness 2 while stacking gives neutralVeryTired and throwVeryTired.
        string tiredSuffix = tiredness == 0 ? "" : tiredness == 1 ? "Tired" : "VeryTired";
        string neutral = "neutral" + tiredSuffix;
        string happy = stacking ? "throw" + tiredSuffix : neutral;
        // Outside a stack, happy uses the neutral name and happy reactions are off. When tired,
        // miss reactions are off.
        oneshotRow.character.noHappy = !stacking;
        oneshotRow.character.noMiss = tiredness != 0;
        oneshotRow.character.neutralAnimName = neutral;
        oneshotRow.character.happyAnimName = happy;
    }

    private void ThrowCoffee(bool miss)
    {
        // A miss clears startedStack, so the rest of that stack's hits throw nothing until
        // StartStack runs again.
        if (!startedStack) return;
        
        // Falls back to the 4-cup stack if no stack was chosen.
        if (currentStack == null)
        {
            currentStack = coffeeShopFg.cups_4;
            currentStackPos = cupPos_4;
        }

        // Once every cup is thrown, more hits are ignored until EndStack resets currentCup.
        if (currentCup >= currentStack.Length) return;
        var cup = currentStack[currentCup];
        
        Vector2 origPosition = currentStackPos[currentCup];
        var baristaPosition = new Vector2(15, 16);
        // A miss jumps only half as high, 30 instead of 60.
        var height = miss ? 30 : 60;

        // After 1/6 of a second the cup jumps from the barista's point to its resting place while
        // spinning 720 degrees. currentCup moves on at once, and the closure keeps its own cup.
        DOVirtual.DelayedCall(0.16666667f, delegate
        {
            cup.gameObject.SetActive(true);
            cup.transform.localPosition = baristaPosition;
            cup.transform.DOLocalJump(origPosition, height, 1, 0.5f).SetEase(Ease.Linear).OnComplete(delegate
            {
                cup.transform.DOShakePosition(0.2f, 1, 10, 90, true, true);
            });
            cup.Rotate2D(0);
            cup.transform.DORotate(new Vector3(0, 0, 720), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.InOutCubic);
            if (miss)
            {
                // The collapse waits 0.5 seconds, the same length as the jump, so the missed cup
                // lands first.
                startedStack = false;
                DOVirtual.DelayedCall(0.5f, delegate
                {
                    CollapseStack();
                });
                SetExpressions(false);
            }
        });
        currentCup++;
    }

    private void CollapseStack()
    {
        // Every cup in the stack is handled, thrown or not. Each one drops to a random y from -60
        // to -31 with a random turn and fades over 0.1 to 0.5 seconds.
        for (var index = 0; index < currentStack.Length; index++)
        {
            tk2dSprite cup = currentStack[index];
            cup.DOComplete();
            Vector2 origPosition = currentStackPos[index];
            var duration = Random.Range(0.1f, 0.5f);
            var negheight = Random.Range(-60, -30);
            var randRot = Random.Range(90, 7 * 60);
            cup.transform.DOLocalJump(origPosition.WithY(negheight), 10, 1, duration).SetEase(Ease.Linear);
            cup.transform.DORotate(new Vector3(0, 0, randRot), duration).SetEase(Ease.Linear);
            cup.DOFade(0, duration).SetEase(Ease.Linear).OnComplete(delegate
            {
                // Restores the position, alpha and rotation before hiding, so the cup can be
                // thrown cleanly again.
                cup.transform.LocalMoveY(origPosition.y);
                cup.color = cup.color.WithAlpha(1);
                cup.Rotate2D(0);
                cup.gameObject.SetActive(false);
            });
            
            coffeeShopFg.coffeeMan.Play("Coffeeman_miss");
        }
    }

    /// <summary>
    /// Clears the one-throw-per-frame guard at the start of each frame.
    /// </summary>
    public override void Update()
    {
        playedHitActionThisFrame = false;
    }

    public override void BeepGet(float beepPeriod, bool fromTop = false, int[] rooms = null)
    {
        coffeeShopFg.SetLights(doingLongCue ? 3 : 2);
    }

    public override void BeepSet(float beepPeriod, bool fromTop = false, int[] rooms = null)
    {
        coffeeShopFg.SetLights(4);
    }

    public override void BeepGo(float beepPeriod, bool fromTop = false, int[] rooms = null)
    {
        coffeeShopFg.SetLights(0);
        doingLongCue = false;
        playedRea = false;
    }

    public void OpenDoor()
    {
        coffeeShopFg.OpenDoor(true);
    }

    private IEnumerator EnableHitAction()
    {
        // Clears the throw guard at the end of the current frame instead of the next Update.
        yield return new WaitForEndOfFrame();
        playedHitActionThisFrame = false;
    }

    public override void BeepReady(float beepPeriod, bool fromTop = false, int[] rooms = null)
    {
        doingLongCue = true;
        coffeeShopFg.SetLights(playedRea ? 2 : 1);
        playedRea = true;
    }

    /// <summary>
    /// Rows 2 and 3 hold the one-shot characters; SetExpressions drives row 2.
    /// </summary>
    public RowEntity oneshotRow => game.rows[2].ent;
    public RowEntity otherOneshotRow => game.rows[3].ent;

    public void SetWaveSize(float width, float height)
    {
        // Both one-shot rows always share the same wave size.
        oneshotRow.oneshotRowController.waveHeightMultiplier = height;
        oneshotRow.oneshotRowController.waveWidthMultiplier = width;
        
        otherOneshotRow.oneshotRowController.waveHeightMultiplier = height;
        otherOneshotRow.oneshotRowController.waveWidthMultiplier = width;
    }

    public void FastBeatTrigger(bool isFast)
    {
        if (isFast)
        {
            // Fast stacks use smaller waves (0.75) and the Spring one-shot type, while normal play
            // uses full size and BoomAndRush.
            SetWaveSize(0.75f, 0.75f);
            SetOneshotType(2, "Spring"); // 2 is the room ID
            SetOneshotType(3, "Spring");
        }
        else
        {
            SetWaveSize(1f, 1f);
            SetOneshotType(2, "BoomAndRush"); // 2 is the room ID
            SetOneshotType(3, "BoomAndRush");
        }
    }
    
}
