using DG.Tweening;
using UnityEngine;

// The abandoned ward of the level select (Montage): the void items to collect and the door that opens onto the void.
public class RDAbandonedWard : RDEnvironment
{
	public GameObject foreground;
	public SpriteRenderer[] voidItems = new SpriteRenderer[0];
	public SpriteRenderer doorClosed;
	public SpriteRenderer doorOpened;

	public void SetDoorOpened(bool opened, float duration)
	{
		doorOpened.DOKill();
		doorClosed.DOKill();
		doorOpened.DOFade(opened ? 1f : 0f, duration);
		doorClosed.DOFade(opened ? 0f : 1f, duration);
	}
}
