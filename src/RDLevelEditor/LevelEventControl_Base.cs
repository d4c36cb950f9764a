/*
 * Base for the timeline controls that each draw one level event in the editor. Awake caches the
 * image, RectTransform and trigger, and derives a base colour from the palette. A redraw is
 * requested through UpdateUI, which only raises shouldUpdateUI; UpdateUIInternal later recolours
 * the control for selection, conditionals, tags and palette use, then clears that flag.
 * ShowAsSelected and ShowAsDeselected apply the selection look and toggle the duration strip.
 * Helper members map the event to its editor list, its visual row within a room, a snapped beat
 * and a timeline position, and subclasses override UpdateUIInternal to place and size themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using DG.Tweening;

namespace RDLevelEditor {
	public abstract class LevelEventControl_Base : RDEditorBase {
		[Header("GameObjects")]

		public int paletteColor;
		/// <summary>
		/// Set in Awake from the palette entry at paletteColor, keeping the image's own alpha; the
		/// selection looks reuse this colour with their own alpha, or use grey when the event is
		/// inactive.
		/// </summary>
		[NonSerialized]
		public Color initialColor;
		public GameObject go;
		public UnityEngine.UI.Image image;
		public UnityEngine.UI.Image border;
		public UnityEngine.UI.Image conditional;
		public UnityEngine.UI.Image tagIndicator;

		/// <summary>
		/// Badge colours for conditionals: positives only use anyConditionsColor, negatives only
		/// use negatedConditionsColor, and both kinds use mixedConditionsColor.
		/// </summary>
		public Color anyConditionsColor;
		public Color negatedConditionsColor;
		public Color mixedConditionsColor;

		public GameObject paletteIndicators;
		/// <summary>
		/// Slots for the palette colours the event uses; UpdateUIInternal fills them from the last
		/// slot backwards and clears the slots left over.
		/// </summary>
		public UnityEngine.UI.Image[] paletteIndicatorImgs;

		public RectTransform leftBorder;
		public RectTransform rightBorder;
		public RectTransform topLeftCorner;

		/// <summary>
		/// Strip that extends past the control to show an IDurationHaver's length; when
		/// durationBorder is null, UpdateDurationBar does nothing.
		/// </summary>
		public UnityEngine.UI.Image durationBorder;
		public UnityEngine.UI.Image durationFill;

		/// <summary>
		/// Fill alphas applied by ShowAsSelected and ShowAsDeselected respectively.
		/// </summary>
		[Header("Variables")]
		public float selectedAlpha = 0.75f;
		public float focusedAlpha = 0.45f;
		public float deselectedAlpha = 0.35f;

		[NonSerialized]
		public TabSection tabSection;
		[NonSerialized]
		public RectTransform rt;
		/// <summary>
		/// Starts as a plain LevelEvent_Base, which isBase reports as type None; subclasses replace
		/// it in Awake, and ShowDataOnInspector treats the plain base type as having no inspector.
		/// </summary>
		[NonSerialized]
		public LevelEvent_Base levelEvent = new LevelEvent_Base();
		[NonSerialized]
		public LevelEventControlEventTrigger trigger;
		[NonSerialized]
		public bool selected;
		[NonSerialized]
		public bool visible = true;
		/// <summary>
		/// True when ShowAsSelected ran with notBeingActuallySelected, so the control looks
		/// selected without being raised; ShowAsDeselected resets it.
		/// </summary>
		[NonSerialized]
		public bool isShownAsSelected;
		/// <summary>
		/// Raised by UpdateUI and cleared at the end of UpdateUIInternal, so a redraw request is
		/// pending while it is true.
		/// </summary>
		[NonSerialized]
		public bool shouldUpdateUI;
		[NonSerialized]
		public bool showingBorders;

		public Tab tab {
			get { return tabSection.tab; }
		}
		public int bar {
			get { return levelEvent.bar; }
			set { levelEvent.bar = value; }
		}
		public float beat {
			get { return levelEvent.beat; }
			set { levelEvent.beat = value; }
		}
		public bool isBase {
			get { return levelEvent.type == LevelEventType.None; }
		}

		public float rightPosition {
			get { return rt.anchoredPosition.x + rt.sizeDelta.x; }
		}
		public float bottomPosition {
			get { return rt.anchoredPosition.y - rt.sizeDelta.y; }
		}
		/// <summary>
		/// Icon resolved through GetIconFromName, trying a name_Primary sprite first; the secondary
		/// icon below skips that step but still falls back to Default.
		/// </summary>
		public Sprite iconSprite {
			get {
				return GetIconFromName(levelEvent.name, true);
			}
		}
		public Sprite secondaryIconSprite {
			get {
				string name = levelEvent.name + "_Secondary";
				return GetIconFromName(name, false);
			}
		}

		/// <summary>
		/// The image is resolved before initialColor because that colour copies the image's alpha.
		/// Subclasses that declare their own Awake call this first and then swap levelEvent.
		/// </summary>
		public void Awake () {
			if (image == null) {
				image = GetComponent<UnityEngine.UI.Image>();
			}
			rt = GetComponent<RectTransform>();
			initialColor = RDConstants.data.colorPalette[paletteColor].WithAlpha(image.color.a);
			go = this.gameObject;
			trigger = GetComponent<LevelEventControlEventTrigger>();
		}

		public void SaveAndUpdateUI () {
			SaveData();
			UpdateUI();
		}
		/// <summary>
		/// Writes the event's data only when exactly one control is selected and changingState is
		/// None, so nothing is saved this way during multi-selection.
		/// </summary>
		public void SaveData () {
			if (editor.selectedControls.Count == 1 && editor.changingState == ChangingStates.None) {
				levelEvent.SaveData();
			}
		}
		/// <summary>
		/// An event of a LevelEvent_Base subclass opens its own inspector panel if it has one; the
		/// plain base event instead hides the conditionals panel and the event selector panel.
		/// </summary>
		public void ShowDataOnInspector () {
			if (levelEvent.GetType().IsSubclassOf(typeof(LevelEvent_Base))) {
				InspectorPanel panel = levelEvent.inspectorPanel;
				if (panel != null) {
					panel.Show(this);
				}
			} else {
				editor.conditionalsPanel.gameObject.SetActive(false);
				editor.ShowLevelEventSelectorPanel(false);
			}
		}
		public void UpdateUI () {
			shouldUpdateUI = true;
		}

		/// <summary>
		/// Stretches the strip to cover the event's length beyond the control. Example: duration 2,
		/// cellWidth 14 and control width 14 give 2*14-14+1 = 15, so it shows; duration 1 gives 1,
		/// which is not above 1, so it hides. Non-duration events and show=false hide it.
		/// </summary>
		public void UpdateDurationBar (bool show) {
			if (durationBorder == null) {
				return;
			}
			bool visible = false;
			if (show) {
				IDurationHaver durationEvent = levelEvent as IDurationHaver;
				if (durationEvent != null) {
					float durationDelta = durationEvent.duration * cellWidth - image.rectTransform.sizeDelta.x + 1f;
					durationBorder.rectTransform.SizeDeltaX(durationDelta);
					visible = durationDelta > 1f;
				}
			}
			durationBorder.gameObject.SetActive(visible);
			if (visible) {
				durationBorder.color = image.color.WithAlpha(durationFill.color.a);
				durationFill.color = image.color.WithAlpha(durationFill.color.a);
			}
		}

		public virtual void UpdateUIInternal () {
			// Completes any running tween on the image first, so the tween cannot overwrite the
			// colours set below.
			image.DOKill(true);
			if (editor.selectedControls.Contains(this)) {
				ShowAsSelected();
			} else {
				ShowAsDeselected();
			}
			if (conditional != null) {
				bool ifVersionOfEventHasConditionals = levelEvent.HasAnyConditionals();
				if (ifVersionOfEventHasConditionals) {
					Color newConditionalColor = anyConditionsColor;
					bool hasPositives = levelEvent.HasPositiveConditionals();
					bool hasNegatives = levelEvent.HasNegativeConditionals();
					// If both checks come back false while HasAnyConditionals is true, the colour
					// stays anyConditionsColor.
					if (hasPositives && hasNegatives) {
						newConditionalColor = mixedConditionsColor;
					} else if (hasPositives && !hasNegatives) {
						newConditionalColor = anyConditionsColor;
					} else if (!hasPositives && hasNegatives) {
						newConditionalColor = negatedConditionsColor;
					}
					conditional.color = newConditionalColor;
				}
				conditional.gameObject.SetActive(ifVersionOfEventHasConditionals);
			}
			if (tagIndicator != null) {
				// The strip is shown only for a non-null, non-empty tag; its colour follows
				// tagRunNormally either way.
				bool showTagIndicator = levelEvent.tag != null && levelEvent.tag != "";
				tagIndicator.color = levelEvent.tagRunNormally
					? gc.eventTagRunStripColor
					: gc.eventTagStripColor;
				tagIndicator.gameObject.SetActive(showTagIndicator);
			}
			if (paletteIndicators != null) {
				List<Color> activeColors = levelEvent.GetPaletteColorsUsed();
				bool showPaletteIndicators = activeColors.Count > 0;
				paletteIndicators.SetActive(showPaletteIndicators);
				if (showPaletteIndicators) {
					// Example with 2 colours and 4 slots: startingI = -2, so i=-2 and i=-1 clear
					// slots 3 and 2, i=0 puts colour 0 in slot 1, and i=1 puts colour 1 in slot 0.
					// More colours than slots only logs a message and leaves the slots unchanged.
					int numColors = activeColors.Count;
					int supportedColors = paletteIndicatorImgs.Length;
					if (numColors > supportedColors) {
						RDBaseDllDummy.printesw("this event has too many colors???");
					} else {
						int startingI = numColors - supportedColors;
						for (int i = startingI; i < numColors; i++) {
							UnityEngine.UI.Image img = paletteIndicatorImgs[supportedColors - (i - startingI) - 1];
							if (i < 0) {
								img.color = Color.clear;
							} else {
								img.color = activeColors[i];
							}
						}
					}
				}
			}

			shouldUpdateUI = false;
		}
		/// <summary>
		/// Recolours at selectedAlpha with a white border, or grey when the event is inactive. The
		/// beat-event branches cast this to LevelEventControl_AddClassicBeat, so those event types
		/// expect that control class. Unless notBeingActuallySelected is set, the control moves to
		/// the last sibling so it draws above the others.
		/// </summary>
		public virtual void ShowAsSelected (bool notBeingActuallySelected = false) {
			selected = true;
			Color finalColor = (levelEvent.active ? initialColor : Color.gray).WithAlpha(selectedAlpha);
			image.color = finalColor;
			border.color = Color.white;

            
			Color faded = Color.gray.WithAlpha(selectedAlpha);

            if (levelEvent is LevelEvent_AddClassicBeat || levelEvent is LevelEvent_AddFreeTimeBeat || levelEvent is LevelEvent_PulseFreeTimeBeat) {
				LevelEventControl_AddClassicBeat addClassicBeat = this as LevelEventControl_AddClassicBeat;
				addClassicBeat.heldbeatFill.color = levelEvent.active ? addClassicBeat.heldbeatFillColor : faded;
				addClassicBeat.heldbeatBorder.color = levelEvent.active ? addClassicBeat.heldbeatBorderColor : faded;
            } else if (levelEvent is LevelEvent_AddOneshotBeat) {
				LevelEventControl_AddClassicBeat addClassicBeat = this as LevelEventControl_AddClassicBeat;
				addClassicBeat.skipshotFill.color = levelEvent.active ? addClassicBeat.skipshotFillColor : faded;
				addClassicBeat.skipshotBorder.color = levelEvent.active ? addClassicBeat.skipshotBorderColor : faded;

				addClassicBeat.subdivFill.color = levelEvent.active ? addClassicBeat.subdivFillColor : faded;
				addClassicBeat.subdivBorder.color = levelEvent.active ? addClassicBeat.subdivBorderColor : faded;

				addClassicBeat.heldbeatFill.color = levelEvent.active ? addClassicBeat.heldbeatFillColor : faded;
				addClassicBeat.heldbeatBorder.color = levelEvent.active ? addClassicBeat.heldbeatBorderColor : faded;
			}

			if (notBeingActuallySelected) {
				isShownAsSelected = true;
			} else {
				transform.SetAsLastSibling();
			}
			UpdateDurationBar(true);
		}
		/// <summary>
		/// Reverts to deselectedAlpha and hides the duration strip; the held-beat parts of active
		/// beat events drop to half alpha.
		/// </summary>
		public virtual void ShowAsDeselected () {
			selected = false;
			isShownAsSelected = false;
			image.DOKill(true);

			Color finalColor = (levelEvent.active ? initialColor : Color.gray).WithAlpha(deselectedAlpha);
			image.color = finalColor;

			if (levelEvent is LevelEvent_AddClassicBeat || levelEvent is LevelEvent_AddFreeTimeBeat || levelEvent is LevelEvent_PulseFreeTimeBeat) {
				LevelEventControl_AddClassicBeat addClassicBeat = this as LevelEventControl_AddClassicBeat;

				Color faded = Color.gray.WithAlpha(deselectedAlpha);
				addClassicBeat.heldbeatFill.color = levelEvent.active ? addClassicBeat.heldbeatFillColor.WithAlpha(0.5f) : faded;
				addClassicBeat.heldbeatBorder.color = levelEvent.active ? addClassicBeat.heldbeatBorderColor.WithAlpha(0.5f) : faded;
			}

			// An active event's border takes the fill's hue, with saturation replaced by a fixed
			// low value and brightness scaled down; an inactive event gets plain grey.
			if (levelEvent.active) {
				float h, s, v;
				Color.RGBToHSV(image.color, out h, out s, out v);
				s = 0.15f * 0.392156863f;
				v *= 0.7843137254901961f;
				border.color = Color.HSVToRGB(h, s, v);
			} else {
				border.color = Color.gray;
			}
			UpdateDurationBar(false);
		}

		/// <summary>
		/// Looks up sprites under Resources/LevelEventIcons in this order: name_Primary when
		/// tryGetPrimary is set, then the plain name, then Default.
		/// </summary>
		public static Sprite GetIconFromName (string levelEventName, bool tryGetPrimary = false) {
			Sprite icon;
			if (tryGetPrimary) {
				Sprite primaryCandidate = Resources.Load<Sprite>("LevelEventIcons/" + levelEventName + "_Primary");
				if (primaryCandidate != null) {
					return primaryCandidate;
				}
			}
			icon = Resources.Load<Sprite>("LevelEventIcons/" + levelEventName);
			if (icon == null) {
				icon = Resources.Load<Sprite>("LevelEventIcons/Default");
			}
			return icon;
		}

		public virtual void ShowBorders (bool show) {
			showingBorders = show;
			if (leftBorder) {
				leftBorder.gameObject.SetActive(show);
			}
			if (rightBorder) {
				rightBorder.gameObject.SetActive(show);
			}
			if (topLeftCorner) {
				topLeftCorner.gameObject.SetActive(show);
			}
		}

		/// <summary>
		/// Editor list that holds this control's peers. Tab indices 0, 2, 3 and 5 map to shared
		/// lists, while 1 and 4 index per-row and per-sprite lists by levelEvent.row; any other
		/// index returns null.
		/// </summary>
		public List<LevelEventControl_Base> container {
			get {
				int t = tabSection.tabIndex;
				int y = levelEvent.row;
				List<LevelEventControl_Base> container = null;
				switch (t) {
					case 0:
						container = editor.eventControls_sounds;
						break;
					case 2:
						container = editor.eventControls_actions;
						break;
					case 1:
						container = editor.eventControls_rows[y];
						break;
					case 3:
						container = editor.eventControls_rooms;
						break;
					case 4:
						container = editor.eventControls_sprites[y];
						break;
					case 5:
						container = editor.eventControls_windows;
						break;
				}
				return container;
			}
		}

		public virtual void OnDelete () { }
		public virtual void OnDoubleClick () { }

		/// <summary>
		/// Position of the event's row among the rows in the same room. Example: rows in rooms [0,
		/// 1, 0] with the event on row 2 give room 0; row 0 counts 1, row 1 is skipped, and row 2
		/// breaks the loop, so the result is 1.
		/// </summary>
		public int visualRowIndex {
			get {
				int visualRowIndex = 0;
				int actualRowIndex = 0;
				int room = editor.rowsData[levelEvent.row].room;
				foreach (LevelEvent_MakeRow rd in editor.rowsData) {
					if (rd.room == room) {
						if (actualRowIndex == levelEvent.row) {
							break;
						}
						visualRowIndex++;
					}
					actualRowIndex++;
				}
				return visualRowIndex;
			}
		}

        /// <summary>
        /// Rounds beat to the nearest 1/denominator step. Example: denominator 4 and beat 1.3 give
        /// 1.3/0.25 = 5.2, which rounds to 5, so the beat becomes 1.25.
        /// </summary>
        public void SnapBeatToGrid() {
			if (!levelEvent.usesBeat) {
				return;
			}
			float step = 1f / editor.denominator;
			beat = Mathf.Round(beat / step) * step;
		}

        /// <summary>
        /// Sets x from bar and beat. MoveTrack uses levelEvent.y as its row. Other events find the
        /// sprite whose spriteId equals target, where the last match wins because the loop does not
        /// stop, and use its position among the sprites of the same room. With no match, y keeps
        /// its old value. Width is capped at 14.
        /// </summary>
        public void SetPosWithSpriteTarget() {
            RectTransform thisRT = GetComponent<RectTransform>();
			Vector2 rtPos = thisRT.anchoredPosition;
			rtPos.x = timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat));
			if (levelEvent.type == LevelEventType.MoveTrack) {
				rtPos.y = timeline.GetPosYFromRowIndex(levelEvent.y);
			} else {
				int spriteIndex = 0;
				int renderingRoom = -1;
				LevelEvent_MakeSprite thisSprite = null;
				foreach (LevelEvent_MakeSprite spriteData in editor.spritesData) {
					if (spriteData.spriteId == levelEvent.target) {
						renderingRoom = spriteData.room;
						thisSprite = spriteData;
					}
					spriteIndex++;
				}
				if (renderingRoom != -1) {
					int visualRowIndex = 0;
					foreach (LevelEvent_MakeSprite spriteData in editor.spritesData) {
						if (renderingRoom == spriteData.room) {
							if (thisSprite == spriteData) {
								rtPos.y = timeline.GetPosYFromRowIndex(visualRowIndex);
								break;
							}
							visualRowIndex++;
						}
					}
				}
			}
			thisRT.anchoredPosition = rtPos;
			thisRT.sizeDelta = new Vector2(Mathf.Min(14, cellWidth), cellHeight);
        }

	}
}
