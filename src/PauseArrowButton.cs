/*
 * Pause menu option whose left and right arrow objects are shown only while it has focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseArrowButton : GeneralPauseButton
{
	public Text valueLabel;

	public GameObject rightArrow;

	public GameObject leftArrow;

	private Vector2 buttonImageStartSize;

	/// <summary>
	/// GetComponentInChildren also searches the arrow object itself, so this caches the size of the
	/// arrow's own RectTransform if it has one.
	/// </summary>
	private void Initialize()
	{
		rectTransform = GetComponent<RectTransform>();
		buttonImageStartSize = rightArrow.GetComponentInChildren<RectTransform>().sizeDelta;
	}

	public override void SetFocus(bool focus)
	{
		PauseMenu pauseMenu = game.pauseMenu;
		rightArrow.SetActive(focus);
		leftArrow.SetActive(focus);
	}

	public void PlayArrowAnimation(bool isRight)
	{
		PauseMenu pauseMenu = game.pauseMenu;
		RectTransform componentInChildren = (isRight ? rightArrow : leftArrow).GetComponentInChildren<RectTransform>();
	}

	public override void Select()
	{
	}
}
