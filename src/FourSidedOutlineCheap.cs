/*
 * Draws an outline around a Text using four copies offset right, up, left and down by
 * effectDistance. LateUpdate refreshes each copy every frame from the main text's position,
 * alignment, font size and alpha, while SetText changes only the copies' strings.
 */
using UnityEngine;
using UnityEngine.UI;

public class FourSidedOutlineCheap : RDBase
{
	private const int CopiesCount = 4;

	public RectTransform[] outlines;

	public Color effectColor = new Color(0f, 0f, 0f, 0.5f);

	public Vector2 effectDistance = new Vector2(1f, 1f);

	public bool useGraphicAlpha;

	private Text text;

	private Text[] textComponents = new Text[4];

	private void Awake()
	{
		text = GetComponent<Text>();
		// outlines needs at least four entries, and each of them must carry a Text.
		for (int i = 0; i < 4; i++)
		{
			textComponents[i] = outlines[i].GetComponent<Text>();
		}
	}

	private void LateUpdate()
	{
		Vector3[] array = new Vector3[4]
		{
			new Vector2(1f, 0f) * effectDistance.x,
			new Vector2(0f, 1f) * effectDistance.y,
			new Vector2(-1f, 0f) * effectDistance.x,
			new Vector2(0f, -1f) * effectDistance.y
		};
		for (int i = 0; i < 4; i++)
		{
			outlines[i].anchoredPosition3D = (transform as RectTransform).anchoredPosition3D + array[i];
			Text text = textComponents[i];
			// Multiplying effectColor by the main text's alpha makes the outline fade along with
			// the main text.
			text.color = effectColor * this.text.color.a;
			text.alignment = this.text.alignment;
			text.fontSize = this.text.fontSize;
		}
	}

	public void SetText(string text)
	{
		for (int i = 0; i < 4; i++)
		{
			textComponents[i].text = text;
		}
	}
}
