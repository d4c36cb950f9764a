using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// A modal message with one button per option; the chosen option's index goes to the callback. The caller hides it.
public class RDDialog : MonoBehaviour
{
	public Text message;
	public Button[] buttons = new Button[0];
	public CanvasGroup group;
	public GameObject overlay;
	public bool hideOnEnterPressed;
	public Action<RDDialog> onHideComplete;

	Action<int> onOption;
	int selected;

	public void Show(string text, string[] options, Action<int> onOption)
	{
		this.onOption = onOption;
		gameObject.SetActive(true);
		message.text = text;
		for (int i = 0; i < buttons.Length; i++)
		{
			Button button = buttons[i];
			button.gameObject.SetActive(i < options.Length);
			if (i >= options.Length) continue;
			button.GetComponentInChildren<Text>().text = options[i];
			int index = i;
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => Choose(index));
		}
		selected = options.Length - 1;
		group.DOKill();
		group.DOFade(1f, 0.15f).SetUpdate(true);
	}

	public void Hide(Action onComplete = null)
	{
		onOption = null;
		group.DOKill();
		group.DOFade(0f, 0.15f).SetUpdate(true).OnComplete(() =>
		{
			gameObject.SetActive(false);
			onComplete?.Invoke();
			onHideComplete?.Invoke(this);
		});
	}

	public void ShowOverlay() => overlay.SetActive(true);

	public void HideOverlay() => overlay.SetActive(false);

	void Choose(int index) => onOption?.Invoke(index);

	// Keys: left and right move between the options; Enter picks the highlighted one when hideOnEnterPressed is set.
	void Update()
	{
		if (onOption == null) return;
		int count = Array.FindAll(buttons, b => b.gameObject.activeSelf).Length;
		if (Input.GetKeyDown(KeyCode.LeftArrow)) selected = Mathf.Max(0, selected - 1);
		if (Input.GetKeyDown(KeyCode.RightArrow)) selected = Mathf.Min(count - 1, selected + 1);
		if (hideOnEnterPressed && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) Choose(selected);
	}
}
