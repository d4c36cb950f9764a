/*
 * Resizes the bars of an icon to picture a room transition. On the first Show, each bar's height
 * from the layout is stored in sizes.
 */
using UnityEngine;

public class RoomTransitionIcon : MonoBehaviour {
	float[] sizes;
	public RectTransform[] bars;

	bool setup;

	float minSize => sizes[0];
	float maxSize => sizes[sizes.Length - 1];

	void Setup() {
		sizes = new float[bars.Length];
		var index = 0;
		foreach (var bar in bars) {
			sizes[index] = bar.sizeDelta.y;
			index++;
		}

		setup = true;
	}

	public void Show(RoomTransitionType transitionType, float scale = 1f) {
		if (!setup) {
			Setup();
		}

		gameObject.SetActive(true);

		var newSizes = new float[sizes.Length];
		for (int i = 0; i < newSizes.Length; i++)
		{
			var delta = 0f;
			switch (transitionType) {
				case RoomTransitionType.Show:
					delta = sizes[i];
					break;
				case RoomTransitionType.Hide:
					delta = sizes[newSizes.Length - i - 1];
					break;
				case RoomTransitionType.KeepVisible:
					delta = maxSize;
					break;
				case RoomTransitionType.KeepHidden:
					delta = minSize;
					break;
			}

			var min = minSize;
			// Every bar gets the first bar's height added: with sizes [2, 4, 6], Hide and a scale
			// of 1, bar 0 becomes 2 + 6 = 8. A scale of 0 puts every bar at 2.
			delta = min + (delta * scale);

			newSizes[i] = delta;
		}

		var barIndex = 0;
		foreach (var bar in bars) {
			bar.sizeDelta = bar.sizeDelta.WithY(newSizes[barIndex]);
			barIndex++;
		}
	}
}
