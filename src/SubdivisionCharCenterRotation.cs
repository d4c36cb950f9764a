/*
 * Each frame cancels its parent's and grandparent's Z rotation to stay upright, and mirrors
 * horizontally past mid-screen.
 */
using UnityEngine;

public class SubdivisionCharCenterRotation : RDBase {
	private void Update() {
		float parentRot = transform.parent.parent.localEulerAngles.z;
		float rot = transform.parent.localEulerAngles.z;

		transform.localEulerAngles = new Vector3(0, 0, -parentRot - rot);
		float flipX = transform.position.x > Vfx.RDWidth * .5f ? -1 : 1;
		transform.localScale = new Vector3(flipX, 1 , 1);
	}
}
