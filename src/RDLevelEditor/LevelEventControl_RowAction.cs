/*
 * Places a row event as one icon cell, with width capped at 14, at its bar and beat and at minus
 * its visual row times cellHeight, so rows stack downward.
 */
using UnityEngine;

namespace RDLevelEditor {
	public class LevelEventControl_RowAction : LevelEventControl_Base {
        public UnityEngine.UI.Image icon;

		public override void UpdateUIInternal () {
			base.UpdateUIInternal();
			RectTransform rt = GetComponent<RectTransform>();
			Vector2 pos = rt.anchoredPosition;

			icon.sprite = iconSprite;

			rt.sizeDelta = new Vector2(Mathf.Min(14, cellWidth), cellHeight);
			pos.x = timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat));
			pos.y = -visualRowIndex * cellHeight;
			rt.anchoredPosition = pos;
		}
	}
}
