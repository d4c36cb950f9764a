/*
 * Drives one arm and its button: it slides the arm in and out, raises and lowers it, plays press
 * and release animations from input, and sets the skin palette, button style and draw order.
 * Toggle is the entry point for movement. It records its arguments for ToggleLast, kills running
 * tweens and starts X or Y tweens through DOMoveX and DOMoveY. Their setters, SetX and SetY, also
 * move the button when moveButtonWithArm is true. The arm object is active only while both isShown
 * and isRaised hold; Show and Raise set these at once, Hide and Lower only when their tween
 * completes.
 */
using DG.Tweening;

using System;
using UnityEngine;

public class RDArm : RDBase
{
    /// <summary>
    /// Turns an offset measured from the arm's own edge into a local X: mirrored arms (x scale -1)
    /// count from the left, the others count back from width. A scaled room camera or first window
    /// dancer adds half the extra width on the outer side. At scaleX 1.5, OnePlayerX 282 becomes
    /// 1.25·width - 282 on the right and 282 - 0.25·width on the left.
    /// </summary>
    private float ProcessXOffset(float offset) // for when the offset differs depending on which side the arm is on
    {
        var isRight = transform.localScale.x != -1;
        var room = controller.room;
        float width = RDBase.Vfx.RDWidth;
        float scaleX = 1f;
        if (room < 4) scaleX = game.rooms[room].rdCamera.customScale.x;
        else if (game.windowDancing) scaleX = game.windowChoreographer.dancers[0].windowScale.x;
        var scaledWidthDiff = width * (scaleX - 1) / 2;
        return isRight
            ? width + scaledWidthDiff - offset
            : offset - scaledWidthDiff;
    }

    public const string PressAnimation = "press";
    public const string NotPressAnimation = "notpress";

    public const float HandButtonDiffY = 6f; // the hand button is 6 units below the hand with respect to y
    public const float OnePlayerX = 282f; // how far to the right in the game world the one player X position is
    public const float TwoPlayerX = 200f; //ibid
    /// <summary>
    /// Negative, so ProcessXOffset puts the hidden arm beyond its own edge of the width.
    /// </summary>
    public const float HiddenX = -20f;

    /// <summary>
    /// Starts as Hide, so the first Show snaps the arm to hiddenX before it slides in.
    /// </summary>
    [NonSerialized] public HandAction currentAction = HandAction.Hide;
    public scrHandController controller;

    [NonSerialized] public bool
        cpuCanUse = true,
        playerCanUse = true;

    public RDPlayer player = RDPlayer.P1;
    public Entity hand, button, buttonEffect;
    public Renderer drawing;
    public Entity[] allSprites;
    [NonSerialized] public Entity[] dontOutline;
    private Vector2 drawingCatchOffset = new Vector2(-10f, 1f);
    private Vector2 drawingPos;

    private struct VisibilityProperties
    {
        public int layer;
        public string sortingLayer;
        public int renderQueue;
    }

    /// <summary>
    /// Arguments of the latest Toggle, kept so ToggleLast can replay it; Unset means there is
    /// nothing to replay.
    /// </summary>
    private HandAction lastAction;
    private float lastDuration;
    private bool lastTogglingBothHands;
    private bool handPressed;
    /// <summary>
    /// Counts down in unscaled seconds from 0.05 after each press; in taps-only mode a held press
    /// is released when it reaches 0.
    /// </summary>
    private float holdTime;
    private bool isRaised;
    private bool isShown;
    private bool isCatching;

    [NonSerialized] public Character cpuOwner = Character.Otto;
    [NonSerialized] public Texture2D basePaletteTex;

    private Material handMat;
    private Tween xTween, yTween;

    // because arm awake, can't load in time before level, for ex. edega canvas palette

    private bool setup = false;

    private void Awake()
    {
        // SetSkin also calls Awake, so this flag makes the setup run once, whichever call comes
        // first.
        if (setup) return;
        setup = true;

        foreach (var sprite in allSprites)
        {
            sprite.Setup();
        }

        buttonEffect.usesOwnShaderData = true;

        dontOutline = new[] { buttonEffect };

        // Resting position that Press, Depress and the catching toggles offset from.
        drawingPos = drawing.transform.localPosition;

        // isShown and isRaised are still false here, so UpdateVisibility deactivates the arm.
        Toggle(HandAction.Hide, 0f);
        UpdateVisibility();

        handMat = hand.shaderRenderer.material;
        handMat.SetFloat("_UsesPalette", 1);
        // The unmodified palette is kept because SetSkin builds every skinned palette from a copy
        // of its pixels.
        basePaletteTex = Resources.Load<Texture2D>("Palettes/Palette_Hand");
        handMat.SetTexture("_PaletteTex", basePaletteTex);

        hand.animPrefixName = GenericPrefix;
        var defibMode = player == RDPlayer.P2 ? scnGame.p2DefibMode : scnGame.p1DefibMode;
        SetDefibMode(defibMode);
    }

    /// <summary>
    /// These are recomputed on every read, since the room, the arm side and the camera scale can
    /// change.
    /// </summary>
    public float onePlayerX => ProcessXOffset(OnePlayerX);
    public float twoPlayerX => ProcessXOffset(TwoPlayerX);
    public float hiddenX => ProcessXOffset(HiddenX);

    public const string GenericPrefix = "HandGrey_Hand_Indexed";
    public const string EdegaPrefix = "HandEdega";
    public const string PaigePrefix = "HandPaige";

    [NonSerialized] public string armAnimSuffix = "";

    public void SetDefibMode(DefibMode defibMode)
    {
        // Gold replaces Normal, and any other unlisted mode, only after full completion and only
        // on an arm the player can use.
        var gc1 = Persistence.GetGameCompletion().percentCompletion >= 100f && playerCanUse;

        var str = defibMode switch
        {
            DefibMode.Easy => "Easy",
            DefibMode.Hard => "Hard",
            _ => gc1 ? "Gold" : "Normal",
        };

        button.animPrefixName = "HandGreyButton_" + str;
        buttonEffect.animPrefixName = "HandGreyButtonEffect_" + str;

        foreach (var sprite in allSprites)
        {
            if (sprite != buttonEffect)
            {
                sprite.PlayAnim(NotPressAnimation);
            }
        }

        game.LoadPlayerHandPopSounds();
    }

    public void ShowHandButtons(float x)
    {
        var buttonTrans = button.transform;
        RDUtils.LocalMoveXY(buttonTrans, x, 0);
        // This Y tween is not stored in yTween, so KillMovementTweens does not stop it.
        buttonTrans.DOLocalMoveY(controller.currentVisibleY, 0.5f);
    }

    public void HideInstant()
    {
        KillMovementTweens();
        Toggle(HandAction.Hide, 0f);
    }

    private void Update()
    {
        if (!playerCanUse) return;
        var levelFinishedLoading = game.levelFinishedLoading;

        // Parsed as paused, or not receptive while the level is still loading.
        if (game.paused || !game.receptive && !levelFinishedLoading) return;
        {
            var twoPlayerMode = GC.twoPlayerMode;

            var p2Hit = twoPlayerMode && RDInput.p2Press;
            // In one-player mode either press key drives P1; in two-player mode the P2 key drives
            // only the P2 arm.
            var p1Hit = RDInput.p1Press || RDInput.p2Press && !twoPlayerMode;

            var p2Miss = twoPlayerMode && RDInput.p2Release;
            var p1Miss = RDInput.p1Release || RDInput.p2Release && !twoPlayerMode;

            // New key code settings
            var emuState = RDInput.emuStates[1];
            var altP1IsDown = emuState.GetKey(RDInput.PlayerEmuKey.Down) || p2Hit;
            var altP1IsUp = emuState.GetKey(RDInput.PlayerEmuKey.Up) || p2Miss;

            var handPress = player == RDPlayer.P1 ? p1Hit : altP1IsDown;
            var handDepress = player == RDPlayer.P1 ? p1Miss : altP1IsUp;

            holdTime = Mathf.Max(holdTime - Time.unscaledDeltaTime, 0f);

            var holdAssist = false;
            // Hold assist on any player box blocks every release below, both from input and from
            // the taps-only auto release.
            foreach (var playerBox in scrPlayerbox.ListAll())
            {
                holdAssist = holdAssist || playerBox.holdAssist;
            }

            if (handPress && !handPressed) Press();
            // A press registers only from the released state. In taps-only mode a press that is
            // still held is released once holdTime runs out, about 0.05 s after it began.
            if ((handDepress || handPressed && scnGame.tapsOnly && holdTime == 0f) && !holdAssist) Depress();
        }
    }

    public void ToggleLast()
    {
        // Replays with forceRaise at its default of true, since that argument is not stored.
        if (lastAction != HandAction.Unset)
        {
            Toggle(lastAction, lastDuration, lastTogglingBothHands);
        }
    }

    public void UnsetLast()
    {
        lastAction = HandAction.Unset;
    }

    public void Toggle(HandAction action, float duration, bool togglingBothHands = false, bool forceRaise = true)
    {
        // The arguments are stored before the early return, so a Toggle skipped during the
        // starting animation can still be applied later with ToggleLast.
        lastDuration = duration;
        lastTogglingBothHands = togglingBothHands;
        lastAction = action;

        // do not allow manipulation of hand animation while it is starting - only for second one (with fade-in) which ends up over the first one (with slide-in) when there's multiple
        if (game != null && game.handControllerOnTop.startingAnimation && controller.room != 4) return;

        // Killing the sprite tweens and both movement tweens keeps an older move from fighting the
        // new one; a killed tween does not run its OnComplete.
        foreach (var sprite in allSprites)
        {
            sprite.DOKill();
        }

        KillMovementTweens();

        switch (action)
        {
            case HandAction.Show:
                // Coming from Lower or Hide, the arm is snapped to hiddenX, and with forceRaise to
                // the visible height, so it slides in from off-screen.
                var wasHidden = currentAction is HandAction.Lower or HandAction.Hide;

                if (wasHidden)
                {
                    SetX(hiddenX);
                    if (forceRaise)
                    {
                        isRaised = true;
                        SetY(controller.currentVisibleY);
                    }
                }

                var targetX = togglingBothHands ? twoPlayerX : onePlayerX;
                xTween = DOMoveX(targetX, duration).SetEase(Ease.OutExpo).Done();
                // Marked shown at once, so the arm stays visible for the whole slide in.
                isShown = true;
                UpdateVisibility();

                break;

            case HandAction.Hide:
                // Visibility is dropped only when the slide out finishes.
                xTween = DOMoveX(hiddenX, duration).SetEase(Ease.OutExpo).OnComplete(() =>
                {
                    isShown = false;
                    UpdateVisibility();
                }).Done();
                break;

            case HandAction.Raise:
                yTween = DOMoveY(controller.currentVisibleY, duration).Done();
                isRaised = true;
                UpdateVisibility();
                break;

            case HandAction.Lower:
                // During the starting animation, SetUpdate(true) makes this tween ignore
                // Time.timeScale. The arm counts as raised until the tween completes.
                yTween = DOMoveY(0f, duration).SetUpdate(game.handControllerOnTop.startingAnimation).OnComplete(
                    () =>
                    {
                        isRaised = false;
                        UpdateVisibility();
                    }).Done();
                break;
        }

        // Set after the switch, so the Show case still sees the previous action.
        currentAction = action;
    }

    public void SetX(float x)
    {
        RDUtils.LocalMoveX(transform, x);
        if (moveButtonWithArm) RDUtils.LocalMoveX(button.transform, x);
    }

    public void SetY(float y)
    {
        // y is the button height, and the arm sits HandButtonDiffY lower: SetY(50) puts the arm at
        // 44 and the button at 50.
        RDUtils.LocalMoveY(transform, y - HandButtonDiffY);
        if (moveButtonWithArm) RDUtils.LocalMoveY(button.transform, y);
    }

    public Tween DOMoveX(float xTarget, float duration)
    {
        return xTween = DOTween.To(() => transform.localPosition.x, SetX, xTarget, duration);
    }

    public Tween DOMoveY(float yTarget, float duration)
    {
        // The getter adds HandButtonDiffY back, so the tween runs in the same button-height units
        // that SetY expects.
        return yTween = DOTween.To(() => transform.localPosition.y + HandButtonDiffY, SetY, yTarget, duration);
    }

    public void KillMovementTweens()
    {
        xTween?.Kill();
        yTween?.Kill();
    }

    public void Press()
    {
        hand.PlayAnim(PressAnimation + armAnimSuffix);
        handPressed = true;
        holdTime = 0.05f;
        // While pressed, the sleeve drawing moves up 1 unit; in catching mode it stays at the
        // catch offset instead.
        if (!isCatching)
        {
            var y = drawingPos.y + 1f;
            RDUtils.LocalMoveXY(drawing.transform, drawingPos.x, y);
        }
        else
        {
            drawing.transform.localPosition = drawingPos + drawingCatchOffset;
        }

        // Button animations are skipped while this controller or the top hand controller is
        // sliding in.
        var gameState = !game.handControllerOnTop.slidingIn && !controller.slidingIn;

        if (gameState)
        {
            button.PlayAnim(PressAnimation);
            buttonEffect.PlayAnim(PressAnimation);
        }
    }

    public void Depress()
    {
        // Ignoring a release with no press stops repeated release input from replaying the
        // animation.
        if (!handPressed) return;
        hand.PlayAnim(NotPressAnimation + armAnimSuffix);
        handPressed = false;
        holdTime = 0;
        if (!isCatching)
        {
            drawing.transform.localPosition = drawingPos;
        }
        else
        {
            drawing.transform.localPosition = drawingPos + drawingCatchOffset;
        }

        var gameState = !game.handControllerOnTop.slidingIn && !controller.slidingIn;

        if (gameState)
        {
            // Only the button plays the release animation; the effect is left as it is.
            button.PlayAnim(NotPressAnimation);
        }
    }

    // used for catching during space tunnel
    public void ToggleCatching(bool on)
    {
        isCatching = on;
        armAnimSuffix = on ? "_catch" : "";
        hand.PlayAnim(NotPressAnimation + armAnimSuffix);
        if (!on)
        {
            drawing.transform.localPosition = drawingPos;
        }
        else
        {
            drawing.transform.localPosition = drawingPos + drawingCatchOffset;
        }
    }

    // used for paige nervousness
    public void ToggleNervous(bool on)
    {
        // Only an arm owned by Paige gets the nervous suffix; any other call clears the suffix,
        // including _catch.
        armAnimSuffix = on && cpuOwner == Character.Paige ? "_nervous" : "";
        hand.PlayAnim(NotPressAnimation + armAnimSuffix);
    }

    public void SetHandsInFront(bool inFront, bool beforeGameStart = false)
    {
        // Layer 18 before the game starts overrides the front/back choice. 3000 and 2000 are
        // Unity's Transparent and Geometry render queues.
        var targetProperties = new VisibilityProperties
        {
            layer = beforeGameStart ? 18 : inFront ? 11 : 0,
            sortingLayer = (inFront ? RDSortingLayer.Front : RDSortingLayer.Back).ToString(),
            renderQueue = inFront ? 3000 : 2000,
        };

        foreach (var sprite in allSprites)
        {
            var spriteRenderer = sprite.GetComponent<Renderer>();
            SetRendererProperties(spriteRenderer, targetProperties);
        }
        SetRendererProperties(drawing, targetProperties); // container for sleeve drawing outside of sprites (like tunnel room)
    }

    private void SetRendererProperties(Renderer renderer, VisibilityProperties props)
    {
        renderer.gameObject.layer = props.layer;
        renderer.sortingLayerName = props.sortingLayer;
        // renderer.material gives this renderer its own material instance, so the queue change
        // stays on this renderer.
        renderer.material.renderQueue = props.renderQueue;
    }

    public void SetSkin(ArmSkin armSkin = null)
    {
        // can't do in Awake due to order
        Awake();

        // Without a skin, the palette is switched off and the sleeve drawing is hidden.
        bool useSkin = armSkin != null;

        handMat.SetFloat("_UsesPalette", useSkin ? 1 : 0);
        drawing.gameObject.SetActive(useSkin);

        if (!useSkin)
        {
            return;
        }

        var drawingTex = armSkin.drawing;

        if (drawingTex != null)
        {
            drawingTex.filterMode = FilterMode.Point;
            drawing.material.SetTexture("_Drawing", drawingTex);
        }
        else
        {
            drawing.material.SetTexture("_Drawing", gc.emptyTexture);
        }

        drawing.material.SetColor("_TintColor", armSkin.sleeveColor);

        // Indices 1-6 are tinted by skinColor. Indices 7-10 multiply the base pixel again by its
        // own tinted, lightness-boosted value. Indices 11-12 take nailsColor. Each keeps the base
        // alpha, and index 0 and 14 onward stay unchanged.
        var pixels = basePaletteTex.GetPixels();

        // skin screen
        for (int i = 1; i < 13; i++)
        {
            var px = pixels[i];

            if (i < 7)
            {
                pixels[i] = (px * armSkin.skinColor).WithAlpha(px.a);
            }
            else if (i < 11)
            {
                pixels[i] *= (px * armSkin.skinColor).WithAlpha(px.a).WithLightnessBoost(armSkin.palmLightness);
            }
            else
            {
                pixels[i] = armSkin.nailsColor.WithAlpha(pixels[i].a);
            }
        }

        // set wrist outline color
        pixels[13] = Color.black.WithAlpha(1f / 255f);

        // SetPixels fills the whole 256×1 texture from this array, so the base palette must hold
        // 256 pixels. Point filtering keeps neighbouring palette entries from blending.
        var finPalette = new Texture2D(256, 1, TextureFormat.ARGB32, false);
        finPalette.SetPixels(pixels);
        finPalette.Apply();
        finPalette.filterMode = FilterMode.Point;

        hand.shaderRenderer.material.SetTexture("_PaletteTex", finPalette);
    }

    public void SetToCharacter(Character character = Character.Player)
    {
        // CPU characters turn off player input before SetDefibMode runs, so Normal never becomes
        // Gold for them; the Player case sets playerCanUse first for the same reason.
        switch (character)
        {
            case Character.Ian:
            {
                playerCanUse = false;
                cpuCanUse = true;
                hand.sprite.FlipX = false;
                hand.animPrefixName = GenericPrefix;
                SetSkin(gc.armSkin_ian);
                SetDefibMode(DefibMode.Hard);
                cpuOwner = Character.Ian;
                break;
            }

            case Character.Paige:
            {
                playerCanUse = false;
                cpuCanUse = true;
                hand.sprite.FlipX = false;
                hand.animPrefixName = PaigePrefix;
                SetSkin();
                SetDefibMode(DefibMode.Easy);
                cpuOwner = Character.Paige;
                break;
            }

            case Character.Edega:
            {
                playerCanUse = false;
                cpuCanUse = true;
                hand.sprite.FlipX = true;
                hand.animPrefixName = EdegaPrefix;
                SetSkin();
                SetDefibMode(DefibMode.Normal);
                cpuOwner = Character.Edega;
                break;
            }

            case Character.Politician:
            {
                playerCanUse = false;
                cpuCanUse = true;
                hand.sprite.FlipX = false;
                hand.animPrefixName = GenericPrefix;
                SetSkin(gc.armSkin_politician);
                SetDefibMode(player == RDPlayer.P1 ? scnGame.p1DefibMode : scnGame.p2DefibMode);
                cpuOwner = Character.Otto;
                break;
            }

            case Character.Player:
            {
                playerCanUse = true;
                cpuCanUse = false;
                SetSkin(player == RDPlayer.P1 ? Persistence.p1Skin : Persistence.p2Skin);
                SetDefibMode(player == RDPlayer.P1 ? scnGame.p1DefibMode : scnGame.p2DefibMode);
                hand.sprite.FlipX = false;
                hand.animPrefixName = GenericPrefix;
                cpuOwner = Character.Otto;
                break;
            }
        }

        // Clears any catching or nervous suffix and shows the plain released pose.
        armAnimSuffix = "";
        hand.PlayAnim(NotPressAnimation);
    }

    /// <summary>
    /// When false, SetX, SetY and SetVisible leave the button untouched.
    /// </summary>
    [NonSerialized] public bool moveButtonWithArm = true;

    private void UpdateVisibility()
    {
        var addBackVisible = isRaised && isShown;
        SetVisible(addBackVisible);
    }

    public void SetVisible(bool visible, bool force = false)
    {
        if (force)
        {
            // force also overwrites both flags, so a later UpdateVisibility agrees with this
            // state.
            isRaised = isShown = visible;
        }

        // Deactivating this GameObject also stops Update, so no input is read while the arm is
        // hidden.
        gameObject.SetActive(visible);
        if (moveButtonWithArm) button.gameObject.SetActive(visible);
    }
}
