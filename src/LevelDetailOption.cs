/*
 * Drives one menu option's look through its selected, deselected and pressed states, with an
 * optional confirm/cancel pair that can replace its content. Select and Deselect swap the
 * background sprite, move the content, start or stop animations, and Select also places a selector
 * rect that lives under the parent. Press starts the Pressed coroutine, and canBePressed keeps a
 * second coroutine from starting while the first is busy. For an option that uses options, the
 * first press crossfades to the confirm/cancel pair, and the next press forwards to whichever
 * child is chosen and then calls Select again after 0.2 seconds of real time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class LevelDetailOption : RDBase
{
	public LevelDetail.DetailOptionName optionName;
	public CLSAnimation[] animations;
	[Header("Press Actions")]
	public Image backgroundImage;
	public Sprite defaultBackgroundSprite;
	public Sprite selectedBackgroundSprite;
	public Sprite pressedBackgroundSprite;
	private const float pressedSpriteDuration = 0.2f;
	[Header("Selector")]
	public bool usesSelector = true;
	public RectTransform optionSelector;
	public Vector2 selectorPosition;
	public Vector2 selectorSize;
	[Header("Content")]
	public RectTransform contentContainer;
	public Vector2 contentSelectedPos;
	public Vector2 contentUnselectedPos;
	[Header("Confirm Options")]
	public bool usesOptions;
	public CanvasGroup contentContainerCanvas;
	public CanvasGroup optionsContainerCanvas;
	public LevelDetailOption confirmOption;
	public LevelDetailOption cancelOption;
	public bool confirmSelectedByDefault;
	public RectTransform selector;
	public float selectorConfirmXPos;
	public float selectorCancelXPos;
	private bool _confirmOptionIsSelected;
	private bool _showingOptions;
	[Header("Main Label")]
	public Text mainLabel;
	public Image labelIcon;
	public string mainLabelDefaultKey;
	public string mainLabelPressedKey;
	public float labelCJKHeight;
	public const float mainLabelTextChangeDuration = 0.5f;
	private bool canBePressed = true;
	public bool ConfirmOptionIsSelected
	{
		get { return _confirmOptionIsSelected; }
		set
		{
			// With usesOptions false the setter does nothing, so confirmOption, cancelOption and
			// selector are only touched for options that use them.
			if (!usesOptions) return;

			_confirmOptionIsSelected = value;
			if (_confirmOptionIsSelected)
			{
				// Moves the selector to the confirm x position. The two child options are then
				// selected and deselected, so both must be assigned whenever usesOptions is true.
				if (selector != null) selector.anchoredPosition = selector.anchoredPosition.WithX(selectorConfirmXPos);
				confirmOption.Select();
				cancelOption.Deselect();
			}
			else
			{
				if (selector != null) selector.anchoredPosition = selector.anchoredPosition.WithX(selectorCancelXPos);
				cancelOption.Select();
				confirmOption.Deselect();
			}
		}
	}
	public bool ShowingOptions {
		get
		{
			return _showingOptions;
		}
		set
		{
			if (!usesOptions) return;

			_showingOptions = value;
			if (selector != null) selector.gameObject.SetActive(_showingOptions);
			if (_showingOptions)
			{
				// SetUpdate(true) runs the fades on unscaled time, so they still play while
				// Time.timeScale is 0. The same reason applies to WaitForSecondsRealtime below.
				DOTweenModuleUI.DOFade(contentContainerCanvas, 0, pressedSpriteDuration).SetEase(Ease.OutExpo).SetUpdate(true);
				DOTweenModuleUI.DOFade(optionsContainerCanvas, 1, pressedSpriteDuration).SetEase(Ease.OutExpo).SetUpdate(true);
			}
			else
			{
				DOTweenModuleUI.DOFade(contentContainerCanvas, 1, pressedSpriteDuration).SetEase(Ease.OutExpo).SetUpdate(true);
				DOTweenModuleUI.DOFade(optionsContainerCanvas, 0, pressedSpriteDuration).SetEase(Ease.OutExpo).SetUpdate(true);
			}
		}
	}
	private void Awake()
	{
		// A labelCJKHeight of 0 leaves the label where it is. Otherwise the shift is applied once:
		// for example, a y of 10 with a height of 4 becomes 14.
		if (mainLabel != null && labelCJKHeight != 0 && RDString.isCJK)
		{
			var rt = mainLabel.GetComponent<RectTransform>();
			rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y + labelCJKHeight);
		}
	}
	public void Select()
	{
		// Reselecting always closes the confirm/cancel pair, so the main content shows again.
		ShowingOptions = false;
		backgroundImage.sprite = selectedBackgroundSprite;
		contentContainer.anchoredPosition = contentSelectedPos;
		if (usesSelector)
		{
			// Finishes any running tween on the selector first, so the tween can't move it after
			// it is placed here.
			optionSelector.DOComplete(true);
			// The selector is parented to this option so that anchoredPosition is relative to it.
			// It is then returned to the shared parent, and SetParent keeps its world position by
			// default.
			optionSelector.SetParent(transform);
			optionSelector.anchoredPosition = selectorPosition;
			optionSelector.SetParent(transform.parent);
			optionSelector.sizeDelta = selectorSize;
		}
		for (int i = 0; i < animations.Length; i++)
		{
			animations[i].Play();
		}
	}
	public void Press(bool showOptions = false)
	{
		// Unity can't start coroutines on an inactive GameObject, so presses on hidden options are
		// ignored.
		if (canBePressed && gameObject.activeInHierarchy)
		{
			StartCoroutine(Pressed(showOptions));
		}
	}
	private IEnumerator Pressed(bool showOptions)
	{
		canBePressed = false;
		backgroundImage.sprite = pressedBackgroundSprite;
		if (usesOptions & showOptions)
		{
			// On the first press the pair opens with the default choice, and pressing is enabled
			// again at once.
			if (!ShowingOptions)
			{
				ConfirmOptionIsSelected = confirmSelectedByDefault;
				ShowingOptions = true;
				canBePressed = true;
				backgroundImage.sprite = selectedBackgroundSprite;
			}
			else
			{
				// On the second press the chosen child gets a plain Press, which briefly shifts
				// its content. After the wait, Select closes the pair.
				if (ConfirmOptionIsSelected)
				{
					confirmOption.Press();
				}
				else
				{
					cancelOption.Press();
				}
				yield return new WaitForSecondsRealtime(pressedSpriteDuration);
				Select();
				canBePressed = true;
			}
		}
		else
		{
			// canBePressed is restored before the wait, so quick repeated presses in this branch
			// each restart the shift.
			canBePressed = true;
			contentContainer.anchoredPosition = contentUnselectedPos;
			yield return new WaitForSecondsRealtime(pressedSpriteDuration);
			contentContainer.anchoredPosition = contentSelectedPos;
			backgroundImage.sprite = selectedBackgroundSprite;
		}
	}
	public void Deselect()
	{
		backgroundImage.sprite = defaultBackgroundSprite;
		contentContainer.anchoredPosition = contentUnselectedPos;
		for (int i = 0; i < animations.Length; i++)
		{
			animations[i].Stop();
		}
		// A deselected option always comes back with the pair closed and the default choice set.
		if (usesOptions)
		{
			ShowingOptions = false;
			ConfirmOptionIsSelected = confirmSelectedByDefault;
		}
	}
}
