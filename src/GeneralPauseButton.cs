/*
 * Abstract base for pause menu buttons that can take focus and be selected.
 */
using UnityEngine;

public abstract class GeneralPauseButton : RDBase
{
	public int index;

	protected RectTransform rectTransform;

	public abstract void SetFocus(bool value);

	public abstract void Select();
}
