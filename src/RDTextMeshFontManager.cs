/*
 * When changeFontForLanguage is set and the language is CJK, switches a TextMesh to the language
 * font and its material. The size comes from sizeIfCJK unless that is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class RDTextMeshFontManager : RDBase
{
	private void Awake()
	{
		if (this.changeFontForLanguage)
		{
			this.text = base.GetComponent<TextMesh>();
			MeshRenderer component = base.GetComponent<MeshRenderer>();
			float num = (this.sizeIfCJK != 0f) ? this.sizeIfCJK : this.text.characterSize;
			if (RDString.isCJK)
			{
				this.text.font = RDString.currentLanguageFont;
				component.material = this.text.font.material;
				this.text.characterSize = num;
			}
		}
	}

	public bool enlargeForMobile;
	public bool changeFontForLanguage;
	public float sizeIfCJK;
	private TextMesh text;
}
