/*
 * Drives a sliding sign that shows one line of text. Setting the text regenerates its layout,
 * sizes the background to the measured text width and tweens the sign to showYPos; Hide tweens it
 * to hiddenYPos. SetStatusText also starts a countdown that Update runs down, in scaled or
 * unscaled time, before hiding the sign. Update also retries the width measurement while the text
 * generator has no vertices yet. The static status and statusColor setters route through the
 * game's status sign.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LEDSign : RDBase
{
    public Text message;

    public RectTransform messageBackground;

    public Ease showEase;

    public Ease hideEase;

    public float animDuration;

    public float hiddenYPos;

    public float showYPos;

    [System.NonSerialized]
    public bool hideTextAfterSomeTime;

    private RectTransform rect;

    private RectTransform messageRect;

    private bool useUnscaledDeltaTime;

    private const float StatusTextTime = 4f;

    /// <summary>
    /// Seconds left before Update hides the sign; they count down only while hideTextAfterSomeTime
    /// is set.
    /// </summary>
    private float remainingStatusTextTime;

    private int scaleFactor;

    private bool needsWidthUpdate;

    public static bool showMarginError;

    public static string status
    {
        set
        {
            // Uses the same 4 second duration as the SetStatusText default, with scaled time and
            // no narration.
            scnGame.instance.statusText.SetStatusText(value, null, 4f, false, false);
        }
    }

    public static Color statusColor
    {
        set
        {
            scnGame.instance.statusText.message.color = value;
        }
    }

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        messageRect = message.GetComponent<RectTransform>();
    }

    private void Update()
    {
        if (needsWidthUpdate)
        {
            UpdateWidth(message.cachedTextGenerator.verts);
        }
        if (hideTextAfterSomeTime && remainingStatusTextTime > 0f)
        {
            remainingStatusTextTime -= (useUnscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime);
            if (remainingStatusTextTime <= 0f)
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// Measures the text span as the sum of the absolute x values of the leftmost and rightmost
    /// vertices, which equals the width only when the text spans x = 0. Example: vertices from -40
    /// to 50 at scale 2 give (40 + 50 - 6) / 2 = 42 for the background and 132 for the sign. A
    /// per-level statusSignWidth other than -1 replaces the measured width.
    /// </summary>
    private void UpdateWidth(System.Collections.Generic.IList<UIVertex> verts)
    {
        // With no vertices yet, the text has not been laid out, so the flag makes Update try again
        // on the next frame.
        if (verts != null && verts.Count == 0)
        {
            needsWidthUpdate = true;
            return;
        }
        needsWidthUpdate = false;
        scaleFactor = PopulateText(message);
        float num = verts[0].position.x;
        float num2 = verts[0].position.x;
        foreach (UIVertex vert in verts)
        {
            UIVertex current = vert;
            if (num > current.position.x)
            {
                num = current.position.x;
            }
            if (num2 < current.position.x)
            {
                num2 = current.position.x;
            }
        }
        float num3 = (Mathf.Abs(num) + Mathf.Abs(num2) - 3f * (float)scaleFactor) / (float)scaleFactor;
        float num4 = -1f;
        if (game != null)
        {
            num4 = game.currentLevel.statusSignWidth;
        }
        if (num4 != -1f)
        {
            num3 = num4;
        }
        messageBackground.sizeDelta = new Vector2(num3, messageBackground.sizeDelta.y);
        // Killing running tweens first stops a half-finished Hide from fighting this show tween,
        // and SetUpdate(true) lets the tween run even when the time scale is zero.
        rect.DOKill();
        rect.DOAnchorPosY(showYPos, animDuration).SetEase(showEase).SetUpdate(true);
        rect.sizeDelta = rect.sizeDelta.WithX(90f + num3);
    }

    private void SetText(string value)
    {
        message.text = value;
        message.font = RDString.GetAppropiateFontForString(value);
        scaleFactor = PopulateText(message);
        // At scale factor 2 the text sits at y = -3, and at any other scale at y = -4.
        float y = scaleFactor == 2 ? -3 : -4;
        messageRect.anchoredPosition = new Vector2(messageRect.anchoredPosition.x, y);
        UpdateWidth(message.cachedTextGenerator.verts);
    }

    private void Narrate(string str)
    {
        Narration.Say(RDUtils.RemoveRichTextColorTags(str), NarrationCategory.Notification);
    }

    /// <summary>
    /// Regenerates the cached layout for the current text and rect size, and returns the generation
    /// scale factor rounded to an integer.
    /// </summary>
    private int PopulateText(Text text)
    {
        TextGenerationSettings generationSettings = text.GetGenerationSettings(text.rectTransform.sizeDelta);
        text.cachedTextGenerator.Populate(text.text, generationSettings);
        return Mathf.RoundToInt(generationSettings.scaleFactor);
    }

    /// <summary>
    /// Looks up the token through RDString and shows the result without starting the auto-hide
    /// countdown.
    /// </summary>
    public void Show(string textToken, bool narrate = false)
    {
        string text = RDString.Get(textToken);
        SetText(text);
        if (narrate)
        {
            Narrate(text);
        }
    }

    public void Hide()
    {
        rect.DOKill();
        rect.DOAnchorPosY(hiddenYPos, animDuration).SetEase(hideEase).SetUpdate(true);
    }

    /// <summary>
    /// Null or empty text hides the sign instead. Otherwise the sign stays up for duration seconds,
    /// counted in unscaled time if asked, and the color is left unchanged when none is given.
    /// </summary>
    public void SetStatusText(string text, Color? color = null, float duration = 4f, bool narrate = false, bool useUnscaledTime = false)
    {
        if (string.IsNullOrEmpty(text))
        {
            Hide();
            return;
        }
        SetText(text);
        useUnscaledDeltaTime = useUnscaledTime;
        remainingStatusTextTime = duration;
        hideTextAfterSomeTime = true;
        if (color.HasValue)
        {
            message.color = color.Value;
        }
        if (narrate)
        {
            Narrate(text);
        }
    }
}
