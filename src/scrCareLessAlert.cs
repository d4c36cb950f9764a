/*
 * Sets the sprites and text colors of an alert box. SetBox picks the box sprite and which button
 * labels exist. SetButtons picks the button sprite and highlight for none, the confirm side, or
 * the cancel side.
 */
using UnityEngine;
using UnityEngine.UI;

public class scrCareLessAlert : MonoBehaviour
{
	public RectTransform canvasRect;
	public Image boxImg;
	public Image buttonsImg;
	public Sprite[] boxSpr;
	public Sprite[] buttonsNeutSpr;
	public Sprite[] buttonsYesSpr;
	public Sprite[] buttonsNoSpr;
	public Text ok1Text;
	public Text ok2Text;
	public Text cancelText;
	public Color unselectedColor;
	public Color selectedColor;
	/// <summary>
	/// mode 0 highlights nothing, 1 the ok labels, 2 cancel; other modes change nothing. type
	/// indexes all three button sprite arrays.
	/// </summary>
	public void SetButtons(int mode, int type)
	{
		switch (mode)
		{
		case 0:
			buttonsImg.sprite = buttonsNeutSpr[type];
			ok1Text.color = unselectedColor;
			ok2Text.color = unselectedColor;
			cancelText.color = unselectedColor;
			break;
		case 1:
			buttonsImg.sprite = buttonsYesSpr[type];
			ok1Text.color = selectedColor;
			ok2Text.color = selectedColor;
			cancelText.color = unselectedColor;
			break;
		case 2:
			buttonsImg.sprite = buttonsNoSpr[type];
			ok1Text.color = unselectedColor;
			ok2Text.color = unselectedColor;
			cancelText.color = selectedColor;
			break;
		}
	}
	public void SetBox(int type)
	{
		boxImg.sprite = boxSpr[type];
		// Type 0 shows ok1 with cancel, type 1 shows only ok2, and any other type hides all three
		// labels.
		ok1Text.gameObject.SetActive(type == 0);
		ok2Text.gameObject.SetActive(type == 1);
		cancelText.gameObject.SetActive(type == 0);
	}
}
