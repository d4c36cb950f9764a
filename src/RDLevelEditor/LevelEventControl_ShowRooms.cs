/*
 * Draws room visibility and room-order events at the top of the timeline, four cells tall. Show
 * events set each room icon's transition, reorder events show one sprite per slot, and any other
 * event hides both sets.
 */
using System;
using UnityEngine;

namespace RDLevelEditor {
	public class LevelEventControl_ShowRooms : LevelEventControl_Base {
		public RoomTransitionIcon[] roomIcons;

		public UnityEngine.UI.Image[] orderIcons;
		public Sprite[] orderSprites;

		public override void UpdateUIInternal () {
			base.UpdateUIInternal();

			Vector2 pos = rt.anchoredPosition;
			pos.x = timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat));
			pos.y = 0f;
			rt.anchoredPosition = pos;

			var showRooms = levelEvent as LevelEvent_ShowRooms;
			if (showRooms != null) {
				foreach (UnityEngine.UI.Image img in orderIcons) {
					img.gameObject.SetActive(false);
				}

				int i = 0;
				foreach (RoomTransitionIcon icon in roomIcons) {
					// Rooms listed in rooms get None; unlisted rooms get MoveRight.
					RoomTransitionType type = (System.Array.IndexOf(showRooms.rooms, i) == -1) ? RoomTransitionType.MoveRight : RoomTransitionType.None;
					icon.Show(type, timeline.zoomVertFactor);
					i++;
				}
			} else if (levelEvent is LevelEvent_ReorderRooms) {
				foreach (RoomTransitionIcon icon in roomIcons) {
					icon.gameObject.SetActive(false);
				}

				int i = 0;
				// Slot i shows the sprite of the room whose order value is i, so order [2, 0, 1,
				// 3] puts sprite 1 in slot 0; order must therefore contain every slot number.
				foreach (UnityEngine.UI.Image img in orderIcons) {
					int roomNo = System.Array.IndexOf((levelEvent as LevelEvent_ReorderRooms).order, i);
					img.GetComponent<UnityEngine.UI.Image>().sprite = orderSprites[roomNo];
					img.gameObject.SetActive(true);
					i++;
				}
			} else {
				foreach (UnityEngine.UI.Image img in orderIcons) {
					img.gameObject.SetActive(false);
				}
				foreach (RoomTransitionIcon icon in roomIcons) {
					icon.gameObject.SetActive(false);
				}
			}
			rt.sizeDelta = new Vector2(cellWidth, cellHeight * 4);
		}
	}
}
