/*
 * Makes the girl seen through the ward window play her run animation while moving linearly to
 * local x 150 over 2 seconds.
 */
using DG.Tweening;
using UnityEngine;

public class RDBoyWard : RDBase
{
	public GameObject windowGirl;

	public tk2dSpriteAnimator windowGirlAnim;

	public void GirlRun()
	{
		windowGirlAnim.Play("BoyWard_Girl_Run", true);
		windowGirl.transform.DOLocalMoveX(150f, 2f).SetEase(Ease.Linear);
	}
}
