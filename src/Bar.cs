/*
 * A UI bar whose position, size and color are animated with DOTween tweens, taking its shared
 * settings from its manager. PreInitialize snaps the bar to a collapsed, tightly spaced state.
 * Initialize then tweens it out to full spacing and to its start size, with each bar delayed
 * according to its index. The anchorY value is tweened on its own and applied to the vertical
 * anchored position on every LateUpdate. Awake has to run first, because every other method uses
 * the cached image and rectTransform.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

public class Bar : MonoBehaviour
{
    public int index;
    [NonSerialized]
    public float tapTime;
    [NonSerialized]
    public float anchorY = 0.5f;
    public TempresManager manager;
    [NonSerialized]
    public RectTransform rectTransform;
    [NonSerialized]
    public Image image;
    [NonSerialized]
    public Vector3 completedPosition;
    [NonSerialized]
    private Tween anchorYTween;
    public int barCount => manager.bars.Length;
    public float barSpacing => manager.barSpacing;
    public Vector2 startSize => manager.startSize;
    public float startScaleTime => manager.startScaleTime;
    public AnimationCurve startScaleEase => manager.startScaleEase;
    public Color defaultColor => manager.defaultColor;
    public AnimationCurve changeColorEase => manager.changeColorEase;

    private void Awake()
    {
        image = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void CancelAnimations()
    {
        // Kills every tween on the transform and on the image, then the anchorY tween, so a new
        // animation does not compete with an old one.
        rectTransform.DOKill();
        image.DOKill();
        Tween tween = anchorYTween;
        if (tween != null)
        {
            tween.Kill();
        }
    }

    public void MoveUsingAnchoredPosition(Vector2 anchoredPosition, float duration, AnimationCurve ease)
    {
        rectTransform.DOAnchorPos(anchoredPosition, duration).SetUpdate(isIndependentUpdate: true).SetEase(ease);
    }

    public void PreInitialize()
    {
        // With a 1x1 sizeDelta, the localScale set through Scale becomes the bar's on-screen size.
        rectTransform.sizeDelta = Vector2.one;
        ScaleInstant(new Vector2(startSize.x, 0f));
        SetColor(defaultColor, 0f, changeColorEase);
        SetSpacedPosition(0f, barSpacing / 4f, index, barCount);
    }

    public void Initialize()
    {
        SetSpacedPosition(1.25f, barSpacing, index, barCount, Ease.OutCubic);
        // Each bar waits 0.1 s longer than the one before it, so with index 3 the delay is 0.3 s.
        Scale(startSize, startScaleTime, startScaleEase, 0.1f * (float)index);
    }

    public void Scale(Vector2 size, float duration, AnimationCurve ease, float delay = 0f)
    {
        rectTransform.DOScale(size, duration).SetDelay(delay).SetUpdate(isIndependentUpdate: true).SetEase(ease)
            .Done();
    }

    public void ScaleInstant(Vector2 size)
    {
        // A zero duration makes the tween apply the size right away, so the linear curve only
        // fills the required argument.
        Scale(size, 0f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
    }

    public void SetColor(Color color, float duration, AnimationCurve ease)
    {
        image.DOColor(color, duration).SetUpdate(isIndependentUpdate: true).SetEase(ease);
    }

    public void SetSpacedPosition(float duration, float spacing, int index, int count, Ease ease = Ease.Linear)
    {
        // This centres the row on x = 0. With count 4 and spacing 10, index 0 goes to (0 - 1.5) *
        // 10 = -15 and index 3 goes to 15.
        float endValue = ((float)index - (float)(count - 1) / 2f) * spacing;
        rectTransform.DOAnchorPosX(endValue, duration).SetEase(ease).Done();
    }

    public void AnimateAnchorY(bool bottom, float duration, AnimationCurve ease)
    {
        Tween tween = anchorYTween;
        if (tween != null)
        {
            tween.Kill();
        }
        // A bottom anchor is 0 and the centred anchor is 0.5, which matches anchorY's starting
        // value.
        float endValue = ((!bottom) ? 0.5f : 0f);
        anchorYTween = DOTween.To(() => anchorY, delegate (float y)
        {
            anchorY = y;
        }, endValue, duration).SetUpdate(isIndependentUpdate: true).SetEase(ease);
    }

    private void LateUpdate()
    {
        // At anchorY 0.5 this gives Lerp = 0 plus scale * 0, so y = 0. At anchorY 0 it gives -25 +
        // 0.5 * localScale.y.
        float y = Mathf.Lerp(-25f, 0f, anchorY * 2f) + rectTransform.localScale.y * (0.5f - anchorY);
        RDUtils.AnchorPosY(rectTransform, y);
    }
}
