/*
 * Bobs a UI element between its starting Y and one unit higher, switching every second after level
 * load.
 */
using UnityEngine;

public class DownArrow : RDBase {
	RectTransform rt;
	float initialY;
	bool isUp;

	private void Start() {
		rt = GetComponent<RectTransform>();
		initialY = rt.anchoredPosition.y;
	}

	private void Update() {
		isUp = Time.timeSinceLevelLoad % 2 < 1;
		RDUtils.AnchorPosY(rt, initialY + (isUp ? 1 : 0));
	}
}
