/*
 * Sizes a category strip and splits its width evenly among the mode's categories, then slides a
 * highlight selector to the current category's slot. Initialize must run before UpdateSelector,
 * which reads the slot width and mode set there.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseModeCategorySelector : RDBase
{
	public void Initialize(float width, float height, PauseMenuMode mode)
	{
		this.rectTransform = base.GetComponent<RectTransform>();
		this.layoutRect = this.layout.GetComponent<RectTransform>();
		this.mode = mode;
		this.contentWidth = width;
		// Width 600 with 3 categories gives 200-wide slots.
		this.selectorSpaceWidth = width / (float)mode.categories.Count;
		this.selector.sizeDelta = new Vector2(this.selectorSpaceWidth, height);
		this.rectTransform.sizeDelta = new Vector2(width, height);
	}

	public void UpdateSelector()
	{
		float endValue = this.selectorSpaceWidth * (float)this.mode.currentCategoryIndex;
		// Stops any running slide so rapid changes don't overlap.
		this.selector.DOKill(false);
		// Runs on unscaled time, so it still animates while the game is paused.
		this.selector.DOAnchorPosX(endValue, 0.2f, false).SetEase(Ease.OutExpo).SetUpdate(true);
	}

	public RectTransform selector;

	public HorizontalLayoutGroup layout;

	[NonSerialized]
	public RectTransform rectTransform;

	[NonSerialized]
	public RectTransform layoutRect;

	private PauseMenuMode mode;

	private float contentWidth;

	private float selectorSpaceWidth;
}
