/*
 * Flips the object's mesh renderer on every OnBeat call, so the text is shown on every other beat.
 */
using UnityEngine;

public class BlinkingText : InvisibleEntity
{
	public override void OnBeat()
	{
		MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
		meshRenderer.enabled = !meshRenderer.enabled;
	}
}
