/*
 * Each frame, sets the canvas scaler's dynamic pixels per unit to screen height divided by 198,
 * truncated.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoWorldCanvasScaler : RDBase {
	private CanvasScaler canvasScaler;

	private void Awake() {
		canvasScaler = GetComponent<CanvasScaler>();
	}
	
	private void Update() {
		canvasScaler.dynamicPixelsPerUnit = Screen.height / 198;
	}
}
