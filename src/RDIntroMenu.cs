/*
 * Sets up and dismisses the intro menu's logo and prompts. Awake uses scnBase.isMobile to pick the
 * mobile or desktop text switch, start prompt and tip. It hides the first two and caches the tip's
 * TextMesh. FadeOut hides the prompts and both tips, raises the logo by 40 units and fades both
 * logo sprites to transparent over the given duration.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class RDIntroMenu : RDBase
{
	public Transform LogoContainer;
	public tk2dSprite LogoStatic;
	public tk2dSpriteAnimator LogoAnimated;
	public Transform TextSwitchMobile;
	public Transform TextSwitchDesktop;
	public GameObject DoThisToStartDekstop;
	public GameObject DoThisToStartMobile;
	public GameObject TipDesktop;
	public GameObject TipMobile;
	[NonSerialized]
	public TextMesh tip;
	
	public TextSwitch textSwitch;
	public GameObject doThisToStart;

	void Awake()
	{
		bool isMobile = scnBase.isMobile;
		Transform textSwitchChild = isMobile ? TextSwitchMobile : TextSwitchDesktop;
		textSwitch = textSwitchChild.GetComponent<TextSwitch>();
		textSwitch.gameObject.SetActive(false);
		
		doThisToStart = isMobile ? DoThisToStartMobile : DoThisToStartDekstop;
		doThisToStart.SetActive(false);

		tip = (isMobile ? TipMobile : TipDesktop).GetComponent<TextMesh>();
	}

    public void FadeOut(float duration = 1.8f)
	{
		StartCoroutine(FadeOutCoroutine(duration));
	}

	System.Collections.IEnumerator FadeOutCoroutine(float duration)
	{
		textSwitch.gameObject.SetActive(false);

		// These tweens run on their own; the coroutine yields one frame and ends without waiting
		// for them.
		LogoContainer.DOLocalMoveY(LogoContainer.localPosition.y + 40f, duration);
		LogoAnimated.GetComponent<tk2dSprite>().DOColor(RDPresetColors.WhiteZeroAlpha, duration);
		LogoStatic.DOColor(RDPresetColors.WhiteZeroAlpha, duration);

		(scnBase.isMobile ? DoThisToStartMobile : DoThisToStartDekstop).gameObject.SetActive(false);
		TipDesktop.gameObject.SetActive(false);
		TipMobile.gameObject.SetActive(false);

		yield return null;
	}
}
