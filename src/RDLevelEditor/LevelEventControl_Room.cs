/*
 * Draws a room-move event at its bar and beat, on the row given by levelEvent.y. For a
 * LevelEvent_MoveRoom, the icon is squashed to the room's aspect ratio, rotated by its angle and
 * overlaid with a pivot marker; any other event gets an icon inset 2 units inside the control.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RDLevelEditor {
	public class LevelEventControl_Room : LevelEventControl_Base {
		public UnityEngine.UI.Image icon;
		public Text label;
		public RectTransform pivot;

		/// <summary>
		/// Hides the base Awake, runs it, then replaces the placeholder event with a
		/// LevelEvent_MoveRoom.
		/// </summary>
		void Awake () {
			base.Awake();
			levelEvent = new LevelEvent_MoveRoom();
		}

		public override void UpdateUIInternal () {
			base.UpdateUIInternal();

			RectTransform rt = GetComponent<RectTransform>();
			rt.anchoredPosition = new Vector2(timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat)), timeline.GetPosYFromRowIndex(levelEvent.y));

			icon.sprite = iconSprite;

			var moveRoom = levelEvent as LevelEvent_MoveRoom;
			if (moveRoom != null) {
				icon.color = Color.white;
				var iconRT = icon.rectTransform;

				// Normalises scale so the longer axis is 1. Example: scale (200, 50) gives a ratio
				// of 0.25 and a localScale of (1, 0.25, 1); each axis is floored at 0.01 first.
				if (moveRoom.scale != null) {
					var s = moveRoom.scale.GetValueOrDefault();
					float sx = Mathf.Max(s.x, 0.01f);
					float sy = Mathf.Max(s.y, 0.01f);
					float scaleMax = Mathf.Max(sx, sy);
					float scaleMin = Mathf.Min(sx, sy) / scaleMax;
					iconRT.localScale = (sy > sx ? new Vector3(scaleMin, 1f, 1f) : new Vector3(1f, scaleMin, 1f));
				} else {
					iconRT.localScale = Vector3.one;
				}
				iconRT.eulerAngles = Vector3.forward * (moveRoom.angle ?? 0f);

				// Maps the pivot percentage into a 12 by 7 area inset by 0.6, so (50, 50) becomes
				// (6, 3.5). The result shrinks when the control is under 14 units, and the marker
				// gets the inverse of the icon's scale.
				if (moveRoom.pivot != null) {
					var p = moveRoom.pivot.GetValueOrDefault();
					const float offset = 0.6f;
					var pos = new Vector2(Mathf.LerpUnclamped(offset, 12f - offset, p.x / 100f), Mathf.LerpUnclamped(offset, 7f - offset, p.y / 100f));
					float f = Mathf.Min(rt.sizeDelta.x / 14f, rt.sizeDelta.y / 14f);
					pos *= Mathf.Min(f, 1f);
					pivot.anchoredPosition = pos;
					if (iconRT.localScale.x == 0 || iconRT.localScale.y == 0) {
                		pivot.gameObject.SetActive(false);
						return;
            		}
					pivot.localScale = new Vector3(1 / iconRT.localScale.x, 1 / iconRT.localScale.y, 1f);
					pivot.gameObject.SetActive(true);
            	} else {
					pivot.gameObject.SetActive(false);
				}
            } else {
				var iconRT = icon.rectTransform;
				iconRT.anchorMin = new Vector2(0f, 0f);
				iconRT.anchorMax = new Vector2(1f, 1f);
				iconRT.offsetMin = new Vector2(2f, 2f);
				iconRT.offsetMax = new Vector2(-2f, -2f);
			}
		}

		void Update () {
		}
	}
}
