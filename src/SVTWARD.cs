/*
 * Animates a ward backdrop. Start loops the blue and vending-machine light sprites toward
 * transparent along curves set in the inspector, SetNightMode tints the listed sprites and the
 * clock, and halloweenMode shows the seasonal objects. The light color depends on both flags: the
 * halloween color appears only at night with the mode on.
 */
using UnityEngine;
using DG.Tweening;


public class SVTWard : RDEnvironment {

    public tk2dSprite[] tk2dSprites;
    public tk2dSprite blueLights;
    public tk2dSprite vendingMachineLights;

    public AnimationCurve blueLightsCurve, vendingMachineLightsCurve;
    public float blueLightsDuration, vendingMachineLightsDuration;

    public WallClock clock;

    public tk2dSprite[] lights;
    public Color baseLightColor, halloweenLightColor;

    public tk2dSpriteAnimator windowMan;

    public GameObject[] halloweenObjects;

    bool nightMode;
    bool _halloweenMode;
    public bool halloweenMode {
        get => _halloweenMode;
        set {
            // With no level-select instance, the halloween objects stay hidden even when the mode
            // is on.
            bool isNotLevelEditor = scnLevelSelect.instance != null;
            foreach (var i in halloweenObjects)
            {
                i.SetActive(value && isNotLevelEditor);
            }

            Color col = nightMode && value ? halloweenLightColor : baseLightColor;
            foreach(var i in lights) {
                i.color = col;
            }

            _halloweenMode = value;
        }
    }

    public void SetNightMode(bool night) {
        Color day = Color.white;
        Color n = new Color(0.392f, 0.392f, 0.51f, 1);

        Color col = night ? n : day;
        foreach(var i in tk2dSprites) {
            if(i != null) {
                i.color = col;
            }
        }

        clock.Tint(col);

        Color lightCol = night && halloweenMode ? halloweenLightColor : baseLightColor;
        foreach(var i in lights) {
            i.color = lightCol;
        }

        // Stored last, so later halloweenMode assignments read the new night state.
        nightMode = night;
    }

    protected override void Start() {
        base.Start();

        AnimateSpriteAlpha(blueLights, blueLightsDuration, blueLightsCurve);
        AnimateSpriteAlpha(vendingMachineLights, vendingMachineLightsDuration, vendingMachineLightsCurve);
    }

    /// <summary>
    /// Fades the sprite to transparent white over the given duration, restarting from its current
    /// color on each loop, with the curve shaping the fade.
    /// </summary>
    public void AnimateSpriteAlpha(tk2dSprite sprite, float duration, AnimationCurve curve) {
        Color colorTarget = new Color(1, 1, 1, 0);
        
        sprite.DOColor(colorTarget, duration)
        .SetEase(curve)
        .SetLoops(-1, LoopType.Restart);
    }
}
