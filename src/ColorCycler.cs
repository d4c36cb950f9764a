/*
 * Cycles a text's color through the array, holding each entry for colorDuration seconds of
 * unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorCycler : RDBase {
	public Text text;
	public Color[] colors;
	public float colorDuration;
	
	private void Update() {
		if(colors.Length == 0)
			return;
		int colorIndex = Mathf.FloorToInt(Time.unscaledTime % (colorDuration * colors.Length) / colorDuration);
		text.color = colors[colorIndex];
	}
}
