/*
 * Draws a row's beat pattern. After the base redraw the control sits on its visual row and is 28
 * units wide, and each pattern character toggles one slot's X, syncopation arrow and line segment.
 */
using UnityEngine;

namespace RDLevelEditor {
	public class LevelEventControl_SetRowXs: LevelEventControl_Base {
		public UnityEngine.UI.Image[] Xs;

		// SYNCOPATION
		public UnityEngine.UI.Image[] syncoArrows;
		public UnityEngine.UI.Image[] LineSegments;


		public GameObject inspectorPanel {
			get { return GameObject.Find(levelEvent.GetType().Name); }
		}

		void Awake () {
			base.Awake();
			levelEvent = new LevelEvent_SetRowXs();
		}

		public override void UpdateUIInternal () {
			base.UpdateUIInternal();
			LevelEvent_SetRowXs levelEventCasted = (LevelEvent_SetRowXs)levelEvent;
			RectTransform rt = GetComponent<RectTransform>();
			Vector2 pos = rt.anchoredPosition;
			pos.x = timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat));
			pos.y = -visualRowIndex * cellHeight;
			rt.anchoredPosition = pos;
			rt.sizeDelta = new Vector2(28, cellHeight);
			int i = 0;
			string pattern = levelEventCasted.pattern;
			// Slot i shows an X only for 'x', and shows an arrow instead of its line segment when
			// syncoBeat equals i; the pattern length must not exceed the three arrays.
			foreach (char c in pattern) {
				Xs[i].enabled = ( c == 'x' );

				// SYNCOPATION
				syncoArrows[i].enabled = (levelEventCasted.syncoBeat == i);
				LineSegments[i].enabled = (!(levelEventCasted.syncoBeat == i));


				i++;
			}
		}
	}
}
