/*
 * Draws song-track events. Crotchets-per-bar markers show a number, spoken countdown phrases
 * become text blocks whose width depends on the phrase and tick, and other events show an icon,
 * two cells wide for PlaySong. Start adds a waveform object to the timeline for PlaySong and
 * remembers the label's initial text for countdown events. Every redraw ends by placing the
 * control at its bar and beat, on row levelEvent.y.
 */
using UnityEngine;

namespace RDLevelEditor {
	public class LevelEventControl_Song : LevelEventControl_Base {
		public UnityEngine.UI.Text nurseSay;
		public UnityEngine.UI.Image icon;
		public Sprite cpbIcon;
		public UnityEngine.UI.Text cpbCrotchets;
		private string defaultNurseSay;

		void Start () {
			if (levelEvent is LevelEvent_PlaySong) {
				var plugin = Instantiate(timeline.wavePrefab);
				plugin.transform.SetParent(timeline.wavesContainer, false);
			}

			if (levelEvent is LevelEvent_SayReadyGetSetGo) {
				// Kept so that a redraw while the label still shows this text does not shift the
				// beat.
				defaultNurseSay = nurseSay.text;
			}
		}

		public override void UpdateUIInternal () {
			base.UpdateUIInternal();

			RectTransform rt = GetComponent<RectTransform>();
			var pos = rt.anchoredPosition;
			// Hidden by default; only the countdown branch turns it back on.
			nurseSay.gameObject.SetActive(false);

			if (levelEvent is LevelEvent_SetCrotchetsPerBar) {
				var csBar = levelEvent as LevelEvent_SetCrotchetsPerBar;
				icon.sprite = cpbIcon;
				cpbCrotchets.gameObject.SetActive(true);
				// Counts above 9 show a dash instead of the number, and the font shrinks to 3 when
				// the control is under 14 units.
				cpbCrotchets.text = (csBar.crotchetsPerBar > 9) ? "-" : "" + csBar.crotchetsPerBar;
				rt.sizeDelta = new Vector2(Mathf.Min(14, cellWidth), cellHeight);
				float size = Mathf.Min(rt.sizeDelta.x, rt.sizeDelta.y);
				cpbCrotchets.fontSize = (size >= 14f) ? 8 : 3;
			} else if (levelEvent is LevelEvent_SayReadyGetSetGo) {
				var sayReady = (LevelEvent_SayReadyGetSetGo)levelEvent;

				// destWidth is the width in cells. Four-step phrases span 4*tick+1 and two-step
				// ones 2*tick+1, so tick 0.5 gives 3 and 2; single words take one cell.
				float destWidth = 0f;
				string nurseText = "";

				switch (sayReady.phraseToSay) {
					case OneshotPhraseToSay.SayReaDyGetSetGoNew:
						nurseText = "Rea, Dy, Get, Set, Go!";
						destWidth = 4 * sayReady.tick + 1f;
						break;
					case OneshotPhraseToSay.SayReadyGetSetGo:
						nurseText = "Ready, Get, Set, Go!";
						destWidth = 4 * sayReady.tick + 1f;
						break;
					case OneshotPhraseToSay.SayGetSetOne:
						nurseText = "Get, Set, One!";
						destWidth = 2 * sayReady.tick + 1f;
						break;
					case OneshotPhraseToSay.SayReaDyGetSetOne:
						nurseText = "Rea, Dy, Get, Set, One!";
						destWidth = 4 * sayReady.tick + 1f;
						break;
					case OneshotPhraseToSay.SayGetSetGo:
						nurseText = "Get, Set, Go!";
						destWidth = 2 * sayReady.tick + 1f;
						break;
					case OneshotPhraseToSay.JustSayRea:
						nurseText = "Rea";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSayDy:
						nurseText = "Dy";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSayReady:
						nurseText = "Ready";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSayGet:
						nurseText = "Get";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSaySet:
						nurseText = "Set";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSayGo:
						nurseText = "Go!";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSayStop:
						nurseText = "Stop!";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSayAnd:
						nurseText = "And";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.JustSayAndStop:
						nurseText = "And Stop!";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.SayWatch:
						nurseText = "Watch!";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.SaySwitch:
						nurseText = "Switch!";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.SayListen:
						nurseText = "Listen!!";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count1:
						nurseText = "1";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count2:
						nurseText = "2";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count3:
						nurseText = "3";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count4:
						nurseText = "4";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count5:
						nurseText = "5";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count6:
						nurseText = "6";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count7:
						nurseText = "7";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count8:
						nurseText = "8";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count9:
						nurseText = "9";
						destWidth = 1;
						break;
					case OneshotPhraseToSay.Count10:
						nurseText = "10";
						destWidth = 1;
						break;
					default:
						destWidth = 1;
						break;
				}

				// UPDATE BEAT POSITION

				float originalWidth = rt.sizeDelta.x / cellWidth;
				// When a multi-cell phrase is swapped for one of another width, the start moves so
				// the end stays put, treating cells as beats: going from width 3 to width 2 adds 1
				// to the beat. This runs only if the label shows a different, non-default phrase
				// and the control still sits at the event's x. Bar and beat are then copied back
				// and the inspector is refreshed.
				if (originalWidth > 1f && destWidth > 1f && originalWidth != destWidth && nurseSay.text != nurseText && nurseSay.text != defaultNurseSay && timeline.GetPosXFromBarAndBeat(sayReady.bar, sayReady.beat) == rt.anchoredPosition.x) {
					float destPos = timeline.GetPosXFromBarAndBeat(sayReady.bar, sayReady.beat + originalWidth - destWidth);
					sayReady.barAndBeat = timeline.GetBarAndBeatWithPosX(destPos);
					this.bar = sayReady.bar;
					this.beat = sayReady.beat;
					levelEvent.inspectorPanel.UpdateUI(levelEvent);
				}

				// For countdowns, the text replaces the icon.
				rt.sizeDelta = new Vector2(cellWidth * destWidth, cellHeight);

				nurseSay.gameObject.SetActive(true);
				nurseSay.text = nurseText;
				icon.gameObject.SetActive(false);
			} else {
				// Other events get a single icon cell, widened to two cells for PlaySong.
				icon.sprite = iconSprite;
				icon.gameObject.SetActive(true);
				rt.sizeDelta = new Vector2(Mathf.Min(14, cellWidth), cellHeight);
				if (levelEvent is LevelEvent_PlaySong) {
					rt.sizeDelta = new Vector2(cellWidth * 2f, cellHeight);
				}

			}

			// Uses the control's bar and beat, which the shift above may have just changed.
			pos.x = timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat));
			pos.y = timeline.GetPosYFromRowIndex(levelEvent.y);
			rt.anchoredPosition = pos;
		}
	}
}
