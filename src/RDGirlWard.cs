/*
 * Makes the boy seen through the ward window play his run animation while moving linearly to local
 * x 150 over 2 seconds.
 */
using DG.Tweening;
using UnityEngine;

public class RDGirlWard : RDBase
{
	public GameObject windowBoy;

	public tk2dSpriteAnimator windowBoyAnim;

	public void BoyRun()
	{
		windowBoyAnim.Play("GirlWard_Boy_Run", true);
		windowBoy.transform.DOLocalMoveX(150f, 2f).SetEase(Ease.Linear);
	}
}
