/*
 * On the frame the field gains focus, moves the caret to the end of its text.
 */
using UnityEngine.UI;

public class CustomInputField : InputField
{
	private bool lastFocusState;

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (!this.lastFocusState && base.isFocused)
		{
			base.MoveTextEnd(true);
		}
		this.lastFocusState = base.isFocused;
	}
}
