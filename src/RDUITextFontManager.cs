/*
 * On Start, unless inactive is set, passes the sibling Text and its language and status flags to
 * RDStringToUIText.Apply.
 */
using UnityEngine;
using UnityEngine.UI;

public class RDUITextFontManager : RDBase
{
	private void Start()
	{
		if (this.inactive)
		{
			return;
		}
		RDStringToUIText.Apply(base.GetComponent<Text>(), this.changeFontForLanguage, this.isStatusText, 0f);
	}

	public bool inactive;
	public bool changeFontForLanguage;
	public bool isStatusText;
	public bool isLevelEditor;
}
