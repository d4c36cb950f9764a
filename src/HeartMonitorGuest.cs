/*
 * Fills one guest row with a label made of the localized guest type plus the name, and an icon
 * chosen by link kind. When the guest has a link, the row's button opens it and the icon is slid
 * to sit just after the rendered text. Otherwise the icon is hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeartMonitorGuest : MonoBehaviour
{
	[Header("Components")]
	public Image icon;
	public Text nameText;
	public Button button;

	public void Setup(GuestData data)
	{
		string name = RDString.Get("enum.GuestType." + data.type) + " " + data.name;
		icon.sprite = Resources.Load<Sprite>("CLS/MediaIcons/" + data.linkType);
		// A link kind with no matching sprite falls back to the generic icon.
		if (icon.sprite == null)
		{
			icon.sprite = Resources.Load<Sprite>("CLS/MediaIcons/Other");
		}
		nameText.text = name;
		RDStringToUIText.Apply(nameText, true, false);
		if (RDString.isCJK || Persistence.GetReducePixelFontUsage())
		{
			nameText.fontSize = 6;
		}
		// Layout is forced first so that the text rect size used for measuring below is current.
		Canvas.ForceUpdateCanvases();
		if (!RDUtils.IsNullOrEmpty(data.link))
		{
			button.onClick.AddListener(() => Application.OpenURL(data.link));
			var textGenerator = nameText.cachedTextGenerator;
			textGenerator.Populate(name, nameText.GetGenerationSettings(nameText.rectTransform.rect.size));
			IList<UIVertex> verts = textGenerator.verts;
			float num = float.MinValue;
			UIVertex uivertex;
			foreach (UIVertex uivertex2 in verts)
			{
				uivertex = uivertex2;
				num = Mathf.Max(num, uivertex.position.x);
			}
			// For dynamic fonts the vertex positions are in scaled pixels, so dividing by the
			// canvas scale factor turns the rightmost x back into canvas units. The icon then goes
			// 9 units past that point.
			float num2 = ((!nameText.font.dynamic) ? 1f : nameText.canvas.scaleFactor);
			float num3 = num / num2;
			RDUtils.MoveX(icon.transform, nameText.transform.position.x + num3 + 9f);
			return;
		}
		icon.gameObject.SetActive(false);
	}
}
