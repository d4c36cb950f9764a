/*
 * Builds a line of background text that scrolls horizontally across one room's area over a set
 * number of beats. Create instantiates the prefab inactive under the game's parent container.
 * Setup then sets the text, font, size, start position and color, and it still leaves the object
 * inactive. Run activates the object, tweens its X to a point past the far edge, and hides it once
 * the tween completes.
 */
using DG.Tweening;
using UnityEngine;
using static RDTools.RXColorExtensions;

public class RDScrollyText : RDBase
{
    private TextMesh textMesh;
    private float xOffset;
    private float scaleValue;
    private Ease ease = Ease.Linear;
    private float beatsToTravel;
    private bool reverse = false;
    private const string BackgroundSortingLayer = "Background";
    
    /// <summary>
    /// Returns this, so the call can be chained straight into Run.
    /// </summary>
    public RDScrollyText Setup(string text, float y, float beatsToTravel, Ease easeType, float randomOffset, float randomScale, bool randomColors, Color? color, int roomIndex = 0, bool reverse = false) {
        this.name = "ScrollyText: " + text;
        this.gameObject.SetActive(false);
        textMesh = GetComponent<TextMesh>();
        textMesh.text = text;
        if (reverse)
        {
            // With right anchoring, the text extends left of its start x. A reversed line placed
            // at the room's left edge therefore begins out of view and moves right.
            textMesh.anchor = TextAnchor.MiddleRight;
        }

        FontPack fontPack = RDString.GetAppropiateFontPackForString(text);
        textMesh.font = fontPack.font;
        
        // stupid bug in unity: https://issuetracker.unity3d.com/issues/fontsize-returns-0-but-font-size-is-not-actually-0
        // (probably everywhere this font is referenced)
        textMesh.GetComponent<Renderer>().material = textMesh.font.material;

        // Scale is 1 plus a uniform jitter of ±randomScale/2. For example, randomScale 0.4 gives a
        // scale between 0.8 and 1.2.
        scaleValue = 1 + (Random.value * randomScale  - randomScale / 2);
        float scaleMult = 1;
        if (!fontPack.usePixelFont)
        {
            int fontSize = fontPack.font.fontSize;
            float roomScale = GC.RoomRenderTextureScale;
            // Non-pixel fonts render at the font size times the room texture scale, so 40 × 2
            // gives 80. The transform is then scaled by 0.1.
            textMesh.fontSize = Mathf.RoundToInt(fontSize * roomScale);
            scaleMult = 0.1f;
        }

        // Each room index shifts the text 3000 units along x, so room 2 starts at 6000.
        xOffset = 3000f * roomIndex;

        Vector2 resolution = new Vector2(Vfx.RDWidth, Vfx.RDHeight);
        
        this.transform.localScale = new Vector3(scaleValue * scaleMult, scaleValue * scaleMult, 1);
        // Forward text starts at the room's right edge. y is measured down from the top, with a
        // jitter of ±randomOffset/2.
        this.transform.position = new Vector3(xOffset + (reverse ? 0 : resolution.x), resolution.y - (y + Random.Range(0f, randomOffset) - randomOffset / 2), 0);
        Renderer renderer = this.GetComponent<Renderer>();
        renderer.sortingLayerName = BackgroundSortingLayer;
        renderer.sortingOrder = -100;
        // Random colors take precedence over color, and gray is used when neither is given.
        textMesh.color = randomColors ? Vfx.GetRandomColor().WithAlpha(0.8f) : color != null ? color.Value : Color.gray;
        this.ease = easeType;
        this.beatsToTravel = beatsToTravel;
        this.reverse = reverse;
        return this;
    }

    public void Run()
    {
        this.gameObject.SetActive(true);

        // Estimated rather than measured: 1.5 screen widths times the scale. It is used to carry
        // the end point well past the edge.
        float textWidth = Vfx.RDWidth * scaleValue * 1.5f;
        float targetPos;
        if (reverse)
        {
            targetPos = xOffset + Vfx.RDWidth + textWidth;
        }
        else
        {
            targetPos = xOffset - textWidth;
        }
        
        // beatsToTravel multiplied by conductor.crotchet gives the tween duration.
        float time = beatsToTravel * conductor.crotchet;
        textMesh.transform.DOMoveX(targetPos, time, false).SetEase(ease).OnComplete(() =>
        {
            this.gameObject.SetActive(false);
        });
    }

    public static RDScrollyText Create()
    {
        GameObject obj = GameObject.Instantiate(Vfx.scrollyTextPrefab, scrGameManager.instance.parentContainer);
        obj.SetActive(false);
        return obj.GetComponent<RDScrollyText>();
    }
}
