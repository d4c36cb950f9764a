using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// A one-line option picker (booth menu): left and right change the option, the select button picks it.
public class TextSwitch : MonoBehaviour
{
	public TextMesh label;
	public string[] options = new string[0];
	public int currentOption;
	public Action<int> optionSelected;

	void OnEnable() => UpdateText();

	public void UpdateText() => label.text = options.Length == 0 ? "" : options[currentOption];

	void Update()
	{
		int step = RDInput.rightPress ? 1 : RDInput.leftPress ? -1 : 0;
		if (step != 0 && options.Length > 0)
		{
			currentOption = (currentOption + step + options.Length) % options.Length;
			UpdateText();
		}
		else if (RDInput.anyPlayerPress) optionSelected?.Invoke(currentOption);
	}
}

// The bars that close over the screen when leaving a menu scene and open again in the next one.
public class BarTransition : MonoBehaviour
{
	public RectTransform topBar;
	public RectTransform bottomBar;
	public float closedY;
	public float openY = 200f;
	public float duration = 0.4f;

	public void Show(Action onComplete)
	{
		gameObject.SetActive(true);
		topBar.DOKill();
		bottomBar.DOKill();
		topBar.AnchorPosY(openY);
		bottomBar.AnchorPosY(-openY);
		topBar.DOAnchorPosY(closedY, duration).SetEase(Ease.InCubic).SetUpdate(true);
		bottomBar.DOAnchorPosY(-closedY, duration).SetEase(Ease.InCubic).SetUpdate(true).OnComplete(() => onComplete?.Invoke());
	}

	public void Hide()
	{
		gameObject.SetActive(true);
		topBar.DOKill();
		bottomBar.DOKill();
		topBar.AnchorPosY(closedY);
		bottomBar.AnchorPosY(-closedY);
		topBar.DOAnchorPosY(openY, duration).SetEase(Ease.OutCubic).SetUpdate(true);
		bottomBar.DOAnchorPosY(-openY, duration).SetEase(Ease.OutCubic).SetUpdate(true).OnComplete(() => gameObject.SetActive(false));
	}
}

// A credits page that scrolls up from its start when shown; finished once all of it has gone by.
public class CreditsScroller : MonoBehaviour
{
	public float speed = 30f;
	public float length = 600f;
	float startY;
	bool started;
	RectTransform content => (RectTransform)transform;

	public bool finished => content.anchoredPosition.y - startY >= length;

	void OnEnable()
	{
		if (!started)
		{
			startY = content.anchoredPosition.y;
			started = true;
		}
		content.AnchorPosY(startY);
	}

	void Update()
	{
		if (!finished) content.AnchorPosY(content.anchoredPosition.y + speed * Time.unscaledDeltaTime);
	}
}

// The credits text block of RDCredits (main menu credits, and the credits roll of Helping Hands, which plays inside a level
// and so uses the pixel font of the current language).
public class Credits : MonoBehaviour
{
	public bool isHelpingHands;

	public void UpdateFont()
	{
		FontPack pack = RDString.currentFontPack;
		Font font = isHelpingHands ? pack.pixelFont?.font : pack.font;
		foreach (Text text in GetComponentsInChildren<Text>(true))
			text.font = font ?? RDString.GetAppropiateFontForString(text.text);
	}
}

// The duration and ease of an inspector-set animation (booth and demo scene transitions).
[Serializable]
public class AnimationData
{
	public float duration = 1f;
	public Ease ease = Ease.OutCubic;
}

// The panel for typing a redeem code on the main menu; while it is open the menu takes no input. No code store exists here.
public class RedeemCode : MonoBehaviour
{
	public bool isEnabled => gameObject.activeInHierarchy;
}
